/*
 * Static ROSBridge subscriber definition for the cmd_vel topic of type geometry_msgs/Twist; each
 * message is parsed into a TwistMsg and written to the Unity log.
 */
using ROSBridgeLib;
using SimpleJSON;
using ROSBridgeLib.geometry_msgs;

public class OdomSubscribler : ROSBridgeSubscriber
{
    public new static string GetMessageTopic()
    {
        return "cmd_vel";
    }

    public new static string GetMessageType()
    {
        return "geometry_msgs/Twist";
    }

    public new static ROSBridgeMsg ParseMessage(JSONNode msg)
    {
        return new TwistMsg(msg);
    }

    public new static void CallBack(ROSBridgeMsg msg)
    {
        UnityEngine.Debug.Log(msg);
    }
}
