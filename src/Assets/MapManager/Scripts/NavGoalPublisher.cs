/*
 * Builds goals for the move_base_simple/goal topic. PackageMsg fills a PoseStamped in the "/map"
 * frame with the given pose and leaves sending to the caller, as NavLaunch does.
 */
using ROSBridgeLib.geometry_msgs;
using UnityEngine;

public class NavGoalPublisher : BasePublisher
{
    void Start()
    {
        topic = "move_base_simple/goal";
        messageType = "geometry_msgs/PoseStamped";
    }
    public PoseStampedMsg PackageMsg(Vector3 position, Quaternion rotation)
    {
        PoseStampedMsg msg = new PoseStampedMsg();
        msg.pose.position.FromVector3(position);
        msg.pose.orientation.FromQuaternion(rotation);
        msg.header._frame_id = "/map";
        return msg;
    }
}
