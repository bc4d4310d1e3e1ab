/*
 * Declares the cmd_vel topic with the geometry_msgs/Twist type for ROSBridge publishing; the class
 * builds no messages itself.
 */
using ROSBridgeLib;
using UnityEngine;
public class TeleopPublisher : ROSBridgePublisher
{
    public new static string GetMessageTopic()
    {
        return "cmd_vel";
    }

    public new static string GetMessageType()
    {
        return "geometry_msgs/Twist";
    }
}
