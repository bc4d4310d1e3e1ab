/*
 * Static ROSBridge subscriber definition for robot_pose as geometry_msgs/PoseStamped. The callback
 * finds and caches the RosConnector through the "RosConnector" GameObject and passes each pose to
 * OnGetRobotPoseStamped.
 */
using ROSBridgeLib;
using ROSBridgeLib.geometry_msgs;
using SimpleJSON;
using UnityEngine;

public class RobotPoseSubscribiler2 : ROSBridgeSubscriber
{
    private static RosConnector connector = null;
    public static new string GetMessageTopic()
    {
        return "robot_pose";
    }

    public static new string GetMessageType()
    {
        return "geometry_msgs/PoseStamped";
    }

    public static new ROSBridgeMsg ParseMessage(JSONNode msg)
    {
        return new PoseStampedMsg(msg);
    }

    public static new void CallBack(ROSBridgeMsg msg)
    {
        // The lookup is repeated on every message until it succeeds. Messages that arrive while it
        // fails are logged as errors and dropped.
        if(connector == null)
        {
            GameObject connectorGameObject = GameObject.Find("RosConnector");
            if (connectorGameObject == null)
            {
                Debug.LogError("Can't find RosConnector GameObject, There must be a RosConnector in senese");
                return;
            }
            connector = connectorGameObject.GetComponentInChildren<RosConnector>();
            if(connector == null)
            {
                Debug.LogError("Can't find RosConnector Compoment , There must be a RosConnector Compoment on RosConnector GameObject");
                return;
            }
        }
        connector.OnGetRobotPoseStamped( (PoseStampedMsg)msg);
    }
}
