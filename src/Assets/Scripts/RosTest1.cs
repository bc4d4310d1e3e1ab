/*
 * Teleoperates a ROS robot: Start connects to rosbridge with a TeleopPublisher, and each frame
 * Update scales the on-screen joystick axes by two sliders into a Twist and publishes it.
 */
using CnControls;
using ROSBridgeLib;
using ROSBridgeLib.geometry_msgs;
using UnityEngine;
using UnityEngine.UI;

public class RosTest1 : MonoBehaviour {

    public string ip = "192.168.1.38";

    private ROSBridgeWebSocketConnection ros = null;

    private ROSBridgeSubscriber odomSubscriber = null;

    private SimpleJoystick joystick = null;


    [SerializeField]
    private Slider maxLinearSpeed = default(Slider);
    [SerializeField]
    private Slider maxAngularSpeed = default(Slider);

    // Use this for initialization
    void Start () {
        Connect();
	}

    private void Connect()
    {
        this.ros = new ROSBridgeWebSocketConnection("ws://" + ip, 9090);
        this.ros.AddPublisher(typeof(TeleopPublisher));
        this.ros.Connect();
    }

    // Update is called once per frame
    void Update () {

        Vector2 axis = new Vector2(CnInputManager.GetAxis("Horizontal"),CnInputManager.GetAxis("Vertical"));

        double speed = axis.y * maxLinearSpeed.value;
        // Horizontal axis is negated, so pushing right gives a negative yaw rate about z.
        double rotate = -axis.x * maxAngularSpeed.value;

        TwistMsg msg = 
            new TwistMsg(
                new Vector3Msg(speed,0,0),
                new Vector3Msg(0,0,rotate));

        // Published every frame, including zero twists when the stick is centred.
        this.ros.Publish(TeleopPublisher.GetMessageTopic(), msg);

        this.ros.Render();
    }

    void OnApplicationQuit()
    {
        // Skips disconnecting when Start never ran.
        if (this.ros != null)
        {
            this.ros.Disconnect();
        }
    }
}
