/*
 * Draws the planned path from move_base/NavfnROS/plan with a LineRenderer and detects arrival.
 * Each path message replaces the line's points and sets inNav. While inNav is set, Update compares
 * the world positions of the goal marker and the robot marker. Within 0.17 units, it clears the
 * line and sends OnNavFinish to every object in navFinishNotify.
 */
using ROSBridgeLib.nav_msgs;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;

public class NavPathSubscriber : BaseSubscriber
{
    /// <summary>
    /// display navPath
    /// </summary>
    private LineRenderer navPath;
    public CurrentGoalSubscriber goalSubscriber;
    public RobotposeSubscriber robotPoseSubscriber;
    public GameObject[] navFinishNotify;
    private bool inNav;
    void Start()
    {
        topic = "move_base/NavfnROS/plan";
        messageType = "nav_msgs/Path";
        navPath = GetComponent<LineRenderer>();
    }

    public override void OnReset()
    {
        base.OnReset();
        if (navPath)
        {
            // Setting the position count to 0 empties the drawn path; the null check covers a
            // reset before Start has run.
            navPath.numPositions = 0;
        }
    }

    void Update()
    {  
        if(inNav)
        {
            float dis = Vector3.Distance(goalSubscriber.transform.position, robotPoseSubscriber.transform.position);
            // Arrival is reported once per path. inNav is cleared right after OnNavFinish and is
            // set again only by a new path message.
            if (dis < 0.17f)
            {
                OnNavFinish();
                inNav = false;
            }
        }
    }


    public override ROSBridgeMsg Parse(JSONNode msg)
    {
        return new PathMsg(msg["msg"]);
    }

    public override void OnMessage()
    {
        PathMsg pathMsg = (PathMsg)GetTopParsedPackage();
        if(pathMsg == null)
        {
            return;
        }
        inNav = true;      
        // The line is resized to the pose count and then filled point by point; an empty path
        // gives an empty line but still sets inNav.
        navPath.numPositions = pathMsg.poses.Length;
        for (int i = 0; i < pathMsg.poses.Length; i++)
        {
            navPath.SetPosition(i, pathMsg.poses[i].pose.position.ToVector3());
        }
    }
    public override void OnNavFinish()
    {
        navPath.numPositions = 0;
        foreach (var item in navFinishNotify)
        {
            // Calls a method named OnNavFinish on each listed object through SendMessage, passing
            // 0.1f as its argument.
            item.SendMessage("OnNavFinish", 0.1f);
        }

    }
}
