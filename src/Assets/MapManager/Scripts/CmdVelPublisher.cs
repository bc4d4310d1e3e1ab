/*
 * Maps a 2D input to a Twist for cmd_vel: with the default limits, (0.5, 1) gives linear x 0.5 and
 * angular z -0.5, y driving and x turning.
 */
using ROSBridgeLib.geometry_msgs;
using UnityEngine;

public class CmdVelPublisher : BasePublisher
{
    [SerializeField] private float maxLinearSpeed = 0.5f;
    [SerializeField] private float maxAngularSpeed = 1.0f;

    void Start()
    {
        topic = "cmd_vel";
        messageType = "geometry_msgs/Twist";
    }

    public TwistMsg PackageMsg(Vector2 input)
    {
        return new TwistMsg(
            new Vector3Msg(input.y * maxLinearSpeed, 0, 0),
            new Vector3Msg(0, 0, -input.x * maxAngularSpeed));
    }
}
