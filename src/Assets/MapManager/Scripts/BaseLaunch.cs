/*
 * Gathers the subscriber and publisher components on its object and its children once, at Start,
 * and later subscribes and advertises each on the rosbridge connection it is given. Every Update
 * lets each subscriber handle its queued messages, then calls the subclass's OnEveryUpdate;
 * Publish does nothing until a connection is set.
 */
using System;
using ROSBridgeLib;
using UnityEngine;

public abstract class BaseLaunch : MonoBehaviour
{
    private BaseSubscriber[] subscribers;
    private BasePublisher[] publishers;
    private ROSBridgeWebSocketConnection conn = null;

    void Start()
    {
        subscribers = GetComponentsInChildren<BaseSubscriber>();
        publishers = GetComponentsInChildren<BasePublisher>();
    }

    /// <summary>
    /// ride on RosConnector's connection: reset, subscribe and advertise on it
    /// </summary>
    public void SetConnection(ROSBridgeWebSocketConnection connection)
    {
        conn = connection;
        // Requires Start to have run, as subscribers is null until then; OnReset drops messages
        // queued from an earlier connection.
        foreach (BaseSubscriber subscriber in subscribers)
        {
            subscriber.OnReset();
            conn.Subscribe(subscriber.topic, subscriber.messageType, subscriber.OnPacket);
        }
        foreach (BasePublisher publisher in publishers)
        {
            conn.Advertise(publisher.topic, publisher.messageType);
        }
    }

    public BaseSubscriber GetSubscriber(Type type)
    {
        // First match or null; subclasses of the type match too.
        return Array.Find(subscribers, s => type.IsInstanceOfType(s));
    }

    public BasePublisher GetPublisher(Type type)
    {
        return Array.Find(publishers, p => type.IsInstanceOfType(p));
    }

    public void Publish(string topic, ROSBridgeMsg msg)
    {
        if (conn != null)
        {
            conn.Publish(topic, msg);
        }
    }

    void Update()
    {
        foreach (BaseSubscriber subscriber in subscribers)
        {
            subscriber.OnMessage();
        }
        OnEveryUpdate();
    }

    public abstract void OnClickMap(Vector3 positionInMap);

    public abstract void OnEveryUpdate();
}
