/*
 * Navigation launch mode. A map click becomes a goal pose, and each frame joystick input above a
 * dead zone is published as a velocity command through CmdVelPublisher.
 */
using CnControls;
using ROSBridgeLib.geometry_msgs;
using ROSBridgeLib.std_msgs;
using UnityEngine;


public class NavLaunch : BaseLaunch
{
    [SerializeField] SimpleJoystick joystick;
   

    public override void OnClickMap(Vector3 positionInMap)
    {  
        positionInMap.z = 0;
        RobotposeSubscriber robotPoseSubscriber = (RobotposeSubscriber)GetSubscriber(typeof(RobotposeSubscriber));
        NavGoalPublisher navGoalPublisher = (NavGoalPublisher)GetPublisher(typeof(NavGoalPublisher));

        if (robotPoseSubscriber != null && navGoalPublisher != null)
        {
            Vector3 pos = robotPoseSubscriber.transform.localPosition;
            Vector3 delta = positionInMap - pos;
            // Heading in degrees along the line from the robot's local position to the clicked
            // point, used as a rotation about z. For example, delta (1, 1) gives 45°, and delta
            // (-1, 0) gives 180°.
            float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
            Publish(navGoalPublisher.topic, navGoalPublisher.PackageMsg(positionInMap, Quaternion.Euler(0, 0, angle)));
        }

    }

    public override void OnEveryUpdate()
    {
        Vector2 input = new Vector2(CnInputManager.GetAxis("Horizontal"), CnInputManager.GetAxis("Vertical"));
        // Stick deflections with magnitude below 0.2 send nothing, so a nearly centred joystick
        // stays silent.
        if(input.magnitude < 0.2f)
        {
            return;
        }
        CmdVelPublisher cmdVelPublisher = (CmdVelPublisher)GetPublisher(typeof(CmdVelPublisher));
        Publish(cmdVelPublisher.topic, cmdVelPublisher.PackageMsg(input));
    }
}
