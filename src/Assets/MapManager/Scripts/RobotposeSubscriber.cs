/*
 * Moves this object toward the latest robot_pose. OnMessage stores the pose as the target, Update
 * eases position and rotation toward it, and OnReset returns the target to the origin with
 * identity rotation.
 */
using ROSBridgeLib.geometry_msgs;
using SimpleJSON;
using UnityEngine;

public class RobotposeSubscriber : BaseSubscriber
{
    void Start()
    {
        topic = "robot_pose";
        messageType = "geometry_msgs/PoseStamped";
    }
    private Vector3 targetPosition;
    private Quaternion targetRotation;

    public override void OnReset()
    {
        base.OnReset();

        targetPosition = Vector3.zero;
        targetRotation = Quaternion.identity;

    }
    public override ROSBridgeMsg Parse(JSONNode msg)
    {
        return new PoseStampedMsg(msg["msg"]);
    }
    public override void OnMessage()
    {
        PoseStampedMsg pose = (PoseStampedMsg)GetTopParsedPackage();
        if(pose == null)
        {
            return;
        }
        targetPosition = pose.pose.position.ToVector3();
        targetRotation = pose.pose.orientation.ToQuaternion();
    }

    private void Update()
    {
        // A Lerp with t = deltaTime covers a fraction of the remaining gap each frame, about 1/60
        // at 60 fps, so the motion slows as it nears the target instead of snapping to it.
        transform.localPosition = Vector3.Lerp(transform.localPosition, targetPosition, Time.deltaTime);
        transform.localRotation = Quaternion.Lerp(transform.localRotation, targetRotation, Time.deltaTime);
    }
}
