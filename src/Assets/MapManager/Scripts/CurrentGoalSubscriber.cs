/*
 * Moves its own object to goal poses from move_base/current_goal, parsed from the packet's msg
 * field; each OnMessage call applies at most one queued goal, so a backlog is worked off one per
 * frame.
 */
using ROSBridgeLib.geometry_msgs;
using SimpleJSON;
using UnityEngine;

public class CurrentGoalSubscriber : BaseSubscriber
{
    void Start()
    {
        topic = "move_base/current_goal";
        messageType = "geometry_msgs/PoseStamped";
    }

    public override ROSBridgeMsg Parse(JSONNode msg)
    {
        return new PoseStampedMsg(msg["msg"]);
    }

    public override void OnMessage()
    {
        PoseStampedMsg goal = (PoseStampedMsg)GetTopParsedPackage();
        if (goal == null)
        {
            return;
        }
        transform.localPosition = goal.pose.position.ToVector3();
        transform.localRotation = goal.pose.orientation.ToQuaternion();
    }
}
