/*
 * Subscribes to the ROS tf topic, wraps each incoming message as a TransformsMsg and forwards it
 * to the scene's RosConnector component.
 */
using ROSBridgeLib;
using SimpleJSON;
using ROSBridgeLib.geometry_msgs;
using UnityEngine;

public class TransformsSubscriber : ROSBridgeSubscriber {
    /// <summary>
    /// Static, so the scene lookup is done on the first successful callback and reused afterwards.
    /// </summary>
    private static RosConnector connector = null;
    public TransformsSubscriber()
    {

    }

    public new static string GetMessageTopic()
    {
        return "tf";
    }

    public new static string GetMessageType()
    {
        return "tf/tfMessage";
    }

    public new static ROSBridgeMsg ParseMessage(JSONNode msg)
    {
        return new TransformsMsg(msg);
    }

    public new static void CallBack(ROSBridgeMsg msg)
    {
        if(connector==null)
        {
            // On failure the message is dropped and the lookup is retried on the next callback,
            // since connector stays null.
            GameObject go = GameObject.Find("RosConnector");
            if (go == null)
            {
                Debug.LogError("Can't find RosConnector GameObject, There must be a RosConnector in senese");
                return;
            }
            connector = go.GetComponentInChildren<RosConnector>();
            if(connector==null)
            {
                Debug.LogError("Can't find RosConnector Compoment , There must be a RosConnector Compoment on RosConnector GameObject");
                return ;
            }
        }
        connector.OnGetTranforms((TransformsMsg)msg);
    }


}
