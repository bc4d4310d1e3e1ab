/*
 * Handles camera control and goal picking over the map view. Each frame, input over UI is ignored.
 * A two-finger touch either pans or pinch-zooms the camera and disarms goal picking. When SetGoal
 * has armed setGoal, one click or touch start is turned into a point in the parent's local space,
 * passed to BaseLaunch.OnClickMap, and then disarmed. A middle-mouse drag pans the camera, and the
 * scroll wheel zooms it. Orthographic size is kept between 1 and 6.
 */
using UnityEngine;
using UnityEngine.UI;
using ROSBridgeLib.nav_msgs;
using ROSBridgeLib.geometry_msgs;

public class MapController : MonoBehaviour {
    private BaseLaunch launch;
    private Vector3 mouseDownPosition;
    public bool setGoal = false;

    void Start()
    {
        // BaseLaunch must be on this object or a parent; otherwise launch stays null and a goal
        // click fails.
        launch = GetComponentInParent<BaseLaunch>();
    }

    public void SetGoal()
    {
        setGoal = true;
    }

    void Update () {
        if(UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            //ui
            return;
        }
		if(Input.touchCount == 2)
        {
            Touch t1 = Input.GetTouch(0);
            Touch t2 = Input.GetTouch(1);
            if (t1.phase == TouchPhase.Moved && t2.phase == TouchPhase.Moved)
            {

                // dis is the previous finger distance minus the current one, so spreading the
                // fingers gives a negative value and shrinks the orthographic size (zoom in). For
                // example, fingers moving from 300 to 400 px apart give dis = -100, and the size
                // drops by 1.
                float dis = Vector2.Distance(t2.position - t2.deltaPosition, t1.position - t1.deltaPosition) - Vector2.Distance(t2.position, t1.position);
                // The angle between the two fingers' motion vectors runs from 0 to 180 degrees.
                // Below 30, both fingers move roughly the same way, and the gesture is treated as
                // a pan instead of a pinch.
                float angle = Vector2.Angle(t1.deltaPosition, t2.deltaPosition);
                if (Mathf.Abs(angle) < 30)
                {
                    //pan

                    Vector3 pan = Camera.main.ScreenToWorldPoint(t1.position) - Camera.main.ScreenToWorldPoint(t1.position - t1.deltaPosition);
                    pan.z = 0;
                    // pan is the first finger's world-space movement this frame. It is multiplied
                    // by 4 and subtracted, so the view moves opposite to the camera and follows
                    // the finger.
                    Camera.main.transform.position -= pan * 4;
                }
                else
                {
                    //dis zoom
                    Camera.main.orthographicSize = Mathf.Clamp(Camera.main.orthographicSize + dis / 100, 1, 6);
                }
            }
            // Any two-finger touch cancels a pending goal pick, even if neither finger moved.
            setGoal = false;
            return;
        }

        bool clicked = Input.GetMouseButtonDown(0);
        bool touched = false;
        
        if(Input.touchCount == 1)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                if(setGoal)
                {
                    touched = true;
                }
            }         
        }
        
        if (touched || clicked)
        {
            if(setGoal)
            {
                Vector2 screenPos;            
                if(touched)
                {
                    screenPos = Input.GetTouch(0).position;
                }else
                {
                    screenPos = Input.mousePosition;
                }
                Vector3 effectorPosition = Camera.main.ScreenToWorldPoint(screenPos);
                // The world point under the pointer sits on the camera plane. It is expressed in
                // the parent's local coordinates before going to the launch; NavLaunch zeroes its
                // z.
                launch.OnClickMap(transform.parent.InverseTransformPoint(effectorPosition));
                setGoal = false;
                return;
            }         
        }if(Input.GetMouseButtonDown(2))
        {
            // Pressing the middle button stores an anchor. While it is held, each frame pans by
            // the world delta from the anchor and then moves the anchor, which gives drag panning.
            mouseDownPosition = Input.mousePosition;
        }else if(Input.GetMouseButton(2))
        {
            Vector3 pan = Camera.main.ScreenToWorldPoint(Input.mousePosition) - Camera.main.ScreenToWorldPoint(mouseDownPosition);
            mouseDownPosition = Input.mousePosition;
            pan.z = 0;
            Camera.main.transform.position -=  pan;
        }else if(Input.GetAxis("Mouse ScrollWheel") < 0)
        {
            // The wheel is read only when the middle button is not involved. Scrolling down
            // shrinks the size by 0.5, to no less than 1; scrolling up grows it to no more than 6.
            Camera.main.orthographicSize = Mathf.Max(Camera.main.orthographicSize - 0.5f, 1);
        }else if(Input.GetAxis("Mouse ScrollWheel") > 0)
        {
            Camera.main.orthographicSize = Mathf.Min(Camera.main.orthographicSize + 0.5f, 6);
        }


	}
    /// <summary>
    /// 将相机对准机器人坐标
    /// </summary>
    public void AimCameraToRobot()
    {
        // Finds the robot by the GameObject name "Robot". Only x and y are copied, so the camera
        // keeps its z distance; nothing happens if no such object exists.
        GameObject robot = GameObject.Find("Robot");
        if(robot != null)
        {
            Vector3 camPosition = Camera.main.transform.position;
            camPosition.x = robot.transform.position.x;
            camPosition.y = robot.transform.position.y;
            Camera.main.transform.position = camPosition;
        }
    }
}
