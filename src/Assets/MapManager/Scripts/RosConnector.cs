/*
 * Owns the ROSBridge websocket connection and turns the data it receives into scene changes. Start
 * builds a frame_id to Transform table from every Frame in the scene. Connect creates the
 * connection to ip and port, registers MapSuscribler and TransformsSubscriber, gives the
 * connection to the scene's BaseLaunch, and hooks the connect, error and disconnect events that
 * set the connected flag. Update calls Render on the connection and updates the connect button's
 * label. Maps go to map2d, and OnGetTranforms places child frames relative to their parent frames.
 */
using System.Collections;
using ROSBridgeLib;
using ROSBridgeLib.geometry_msgs;
using ROSBridgeLib.nav_msgs;
using ROSBridgeLib.std_msgs;
using UnityEngine;




using UnityEngine.UI;

public class RosConnector : MonoBehaviour
{

    /// <summary>
    /// ConnectionManager overwrites this field when it finds a beacon. Connect reads it only when
    /// called, so a discovered address takes effect on the next Connect.
    /// </summary>
    public string ip = "192.168.1.38";
    public int port = 9090;

    ROSBridgeWebSocketConnection conn = null;

    public MapSubscriber map2d;
    public Transform robot, target;
    public LineRenderer navPath;
    public Frame[] frames;
    public Hashtable frameTransforms;
    [SerializeField] Text displayMessage;
    [SerializeField] Text txtBtnConnect;
    private bool connected = false;

    // Use this for initialization
    void Start()
    {
        InitTransforms();
    }

    void InitTransforms()
    {
        frameTransforms = new Hashtable();
        frames = FindObjectsOfType<Frame>();
        foreach (Frame item in frames)
        {
            // Hashtable.Add throws on a duplicate or null key, so each Frame needs a distinct
            // frame_id.
            frameTransforms.Add(item.frame_id, item.transform);
        }

    }


    public void OnBtnConnectClick()
    {
        if (connected)
        {
            Disconnect();
        }
        else
        {
            Connect();
        }
    }

    public void OnConnect()
    {
        displayMessage.text = "Connected";
        connected = true;
    }

    public void OnError()
    {
        connected = false;
    }
    public void OnDisconnect()
    {
        connected = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (conn != null)
        {
            conn.Render();
            // The button label follows the connected flag and changes only after a connection
            // object exists.
            if (connected)
            {
                txtBtnConnect.text = "断开连接";
            }
            else
            {
                txtBtnConnect.text = "连接";
            }
            
        }
    }

    public void Connect()
    {
        conn = new ROSBridgeWebSocketConnection("ws://" + ip, port);

        conn.AddSubscriber(typeof(MapSuscribler));
        // A BaseLaunch must exist in the scene, or this line throws. It receives the connection
        // before the connection is opened.
        FindObjectOfType<BaseLaunch>().SetConnection(conn);
        conn.AddSubscriber(typeof(TransformsSubscriber));


        conn.onConnnect += OnConnect;
        conn.onError += OnError;
        conn.onDisconnect += OnDisconnect;

        conn.Connect();
    }

    public void Disconnect()
    {
        if (conn != null)
        {
            conn.Disconnect();
        }
    }

    /// <summary>
    /// Moves the target marker to the given pose, but only while a connection object exists. The
    /// position goes through the message's position field and back.
    /// </summary>
    public void SetNavGoal(Vector3 position, Quaternion rotation)
    {
        if (conn != null)
        {
            PoseStampedMsg navGoalMsg = new PoseStampedMsg();
            navGoalMsg.pose.position.FromVector3(position);
            navGoalMsg.pose.orientation.FromQuaternion(rotation);
            navGoalMsg.header._frame_id = "/map";
            target.localPosition = navGoalMsg.pose.position.ToVector3();
            target.localRotation = rotation;
        }
    }

    public void OnGetRobotPoseStamped(PoseStampedMsg poseStamped)
    {

    }

    /// <summary>
    /// map data recieved
    /// </summary>
    /// <param name="map">map</param>
    public void OnGetMap(OccupancyGrid map)
    {
        if(map != null)
        {
            map2d.MapDisplay(map);
        }
    }
    public bool isAlive()
    {
        if(conn != null)
        {
            return conn.isAlive();
        }
        return false;
    }

    void OnApplicationQuit()
    {
        Disconnect();
    }
    public void OnNavPathReceived(PathMsg msg)
    {
        navPath.numPositions = msg.poses.Length;
        for (int i = 0; i < msg.poses.Length; i++)
        {
            navPath.SetPosition(i, msg.poses[i].pose.position.ToVector3());
        }
    }
    public void OnGetTranforms(TransformsMsg transforms)
    {
        foreach (TransformMsg t in transforms.transforms)
        {
            // The Hashtable indexer returns null for unknown ids, so transforms that name a frame
            // outside the table are skipped.
            Transform parent = (Transform)frameTransforms[t.frameId];
            Transform child = frameTransforms[t.childFrameId] as Transform;
            if (parent != null && child != null)
            {
                // The translation is applied in the parent's local space, including its scale, and
                // the rotations are composed. Transforms are applied in message order, so chains
                // resolve when parents come before children.
                child.position = parent.TransformPoint(t.translation.ToVector3());
                child.rotation = parent.rotation * t.rotation.ToQuaternion();
            }
        }
    }

}
