using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public abstract class BaseSubscriber : MonoBehaviour
{
    public string topic;
    public string messageType;
    // messages parsed on the network thread, waiting for OnMessage
    private Queue<ROSBridgeMsg> parsedPackages = new Queue<ROSBridgeMsg>();

    /// <summary>
    /// drop what is queued
    /// </summary>
    public virtual void OnReset()
    {
        lock (parsedPackages)
        {
            parsedPackages.Clear();
        }
    }

    /// <summary>
    /// parse a whole rosbridge packet, the message is in packet["msg"]
    /// </summary>
    public abstract ROSBridgeMsg Parse(JSONNode packet);

    public abstract void OnMessage();

    public void OnPacket(JSONNode packet)
    {
        ROSBridgeMsg msg = Parse(packet);
        lock (parsedPackages)
        {
            parsedPackages.Enqueue(msg);
        }
    }

    public ROSBridgeMsg GetTopParsedPackage()
    {
        lock (parsedPackages)
        {
            return parsedPackages.Count > 0 ? parsedPackages.Dequeue() : null;
        }
    }

    public virtual void OnNavFinish()
    {
    }
}
