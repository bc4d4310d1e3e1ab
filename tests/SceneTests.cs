/*
 * Runs the nav, teleop, webcam and touch scenes against a Robot started once at a fixed local
 * address, each test on a fresh scene with console output captured. A test builds its scene,
 * drives it through Scene commands (presses, clicks, axes, drags, touches, sliders) and steps
 * frames until the UI, the scene objects or the packets recorded in Robot.Received show the
 * expected state. Until is the shared wait: it steps and sleeps, then asserts. Dispose quits the
 * player loop and closes ConnectionManager's static UDP client so the next test can bind the same
 * port.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// the ports are fixed by the code: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds a scene as the example does, types its commands and steps its frames, beside the robot stand-in.
public class SceneTests : IDisposable
{
    /// <summary>
    /// Captures everything the scene writes to the console, so a test can wait for log lines such
    /// as the WWW results of the emergency button.
    /// </summary>
    readonly StringWriter log = new StringWriter();

    /// <summary>
    /// Runs once, before the first test, so every test shares one Robot at this address instead of
    /// restarting it per scene.
    /// </summary>
    static SceneTests()
    {
        Robot.Start("127.0.0.1:20591");
    }

    public SceneTests()
    {
        // Each test gets its own writer, so earlier tests' log lines can't satisfy a later test's
        // wait; the synchronized wrapper lets writes from other threads land safely.
        Console.SetOut(TextWriter.Synchronized(log));
    }

    public void Dispose()
    {
        PlayerLoop.Quit();
        // ConnectionManager keeps its beacon port for the process: free it for the next scene
        ((UdpClient)typeof(ConnectionManager).GetField("udp", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))?.Close();
    }

    /// <summary>
    /// Added to Goal by the path test; heard turns true only when some code invokes OnNavFinish on
    /// that object.
    /// </summary>
    class NavFinishProbe : MonoBehaviour
    {
        public bool heard;
        void OnNavFinish() => heard = true;
    }

    // the scene as it stands after its first frame, when a user can first press anything
    static void Build(string scene)
    {
        Scene.Build(scene);
        Scene.Step();
    }

    /// <summary>
    /// Throws if the object is missing, so a renamed scene object fails the test at the lookup.
    /// </summary>
    static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();
    static string Text(string name) => Find<Text>(name).text;
    static Vector3 RobotPosition => new Vector3((float)Robot.x, (float)Robot.y, 0);

    static JObject[] Heard(string topic)
    {
        // Copies the matching packets into an array under the list's lock, so later counting and
        // skipping work on a fixed snapshot.
        lock (Robot.Received) return Robot.Received.Where(p => (string)p["op"] == "publish" && (string)p["topic"] == topic).ToArray();
    }

    /// <summary>
    /// Waits for at most 500 rounds of one step plus a 10 ms sleep (at least about 5 s), then
    /// asserts the condition; a timeout fails here rather than hanging.
    /// </summary>
    static void Until(Func<bool> condition)
    {
        for (int i = 0; i < 500 && !condition(); i++)
        {
            Scene.Step();
            Thread.Sleep(10);
        }
        Assert.True(condition());
    }

    static void Connect()
    {
        Scene.Command("press RosConnector OnBtnConnectClick");
        // The connect button's label changing to the disconnect text is taken as the sign that the
        // connection is up.
        Until(() => Text("BtnConnect") == "断开连接");
    }

    static void SetGoal(Vector3 goal)
    {
        Vector3 camera = Camera.main.transform.position;
        Scene.Command("press Map SetGoal");
        // Converts a world point to a click on the assumption that the camera sits at pixel (320,
        // 240) with 48 pixels per unit: a goal 0.5 right of the camera clicks at x = 320 + 0.5 ×
        // 48 = 344. Invariant formatting keeps the decimal point a dot.
        Scene.Command(FormattableString.Invariant($"click {320 + (goal.x - camera.x) * 48} {240 + (goal.y - camera.y) * 48}"));
    }

    [Fact]
    public void FindsTheRobotByItsBeacon()
    {
        Build("nav");
        Until(() => Text("Beacon") == "发现Norvilin\nIP:127.0.0.1");
        Assert.Equal("127.0.0.1", Find<RosConnector>("RosConnector").ip);
    }

    [Fact]
    public void EmergencyRestartLogsTheErrorBeforeTheRobotIsFoundThenItsAnswer()
    {
        Build("nav");
        // Pressed before the beacon has found the robot, the restart request is expected to fail
        // and log an error; the second press, after foundNorvilin, must log the done answer.
        Scene.Command("press ConnectionManager OnBtnEmegryClick");
        Until(() => log.ToString().Contains("WWW Error: "));
        Until(() => Find<ConnectionManager>("ConnectionManager").foundNorvilin);
        Scene.Command("press ConnectionManager OnBtnEmegryClick");
        Until(() => log.ToString().Contains("WWW Ok!: restart createmap: done"));
    }

    [Fact]
    public void ConnectsAndDisconnectsButNotWhereNothingListens()
    {
        Build("nav");
        RosConnector connector = Find<RosConnector>("RosConnector");
        // Nothing listens on port 9, so the attempt must fail; stepping, sleeping 500 ms and
        // stepping again gives it time, and the label must still read the connect text.
        connector.port = 9;
        Scene.Command("press RosConnector OnBtnConnectClick");
        Scene.Step(2);
        Thread.Sleep(500);
        Scene.Step(2);
        Assert.Equal("连接", Text("BtnConnect"));
        connector.port = 9090;
        Connect();
        Assert.True(connector.isAlive());
        Assert.Equal("Connected", Text("Status"));
        Scene.Command("press RosConnector OnBtnConnectClick");
        Until(() => Text("BtnConnect") == "连接" && !connector.isAlive());
    }

    [Fact]
    public void ShowsTheRobotsMapAtItsOrigin()
    {
        Build("nav");
        Connect();
        Until(() => Text("MessageBox") == "地图已收到");
        Color32[] map = Find<SpriteRenderer>("Map").sprite.texture.pixels;
        Assert.Equal(new Color32(0, 0, 0, 255), map[0]);
        // The map texture is 60 pixels wide, so index 20 × 60 + 30 is row 20, column 30.
        Assert.Equal(new Color32(255, 255, 255, 255), map[20 * 60 + 30]);
        Assert.Equal(new Color32(128, 128, 128, 255), map[35 * 60 + 55]);
        Assert.Equal(new Vector3(-3, -2, 0), GameObject.Find("Map").transform.localPosition);
    }

    [Fact]
    public void MapIgnoresShortDataSaysReceivedOnceAndResetsToUnknown()
    {
        Build("nav");
        MapSubscriber map = Find<MapSubscriber>("Map");
        Func<int, string, JSONNode> grid = (width, data) => JSONNode.Parse("{\"op\":\"publish\",\"topic\":\"map\",\"msg\":{\"info\":{\"width\":" + width + ",\"height\":2,"
            + "\"resolution\":0.5,\"origin\":{\"position\":{\"x\":1,\"y\":2}}},\"data\":" + data + "}}");
        Camera.main.transform.position = new Vector3(5, 5, -10);
        // Width 2 × height 2 needs four cells; three are too few and must leave the sprite unset.
        map.OnPacket(grid(2, "[-1,0,100]"));
        Scene.Step();
        Assert.Null(Find<SpriteRenderer>("Map").sprite);
        map.OnPacket(grid(2, "[-1,0,100,5]"));
        Scene.Step();
        // Cell values map -1 to unknown, 0 to walkable, and both 100 and 5 to obstacle; the first
        // accepted map also moves the camera to (0, 0) while keeping its z of -10.
        Assert.Equal(new[] { map.unknowColor, map.walkableColor, map.obstacleColor, map.obstacleColor }, Find<SpriteRenderer>("Map").sprite.texture.pixels);
        Assert.Equal("地图已收到", Text("MessageBox"));
        Assert.Equal(new Vector3(0, 0, -10), Camera.main.transform.position);
        Sprite first = Find<SpriteRenderer>("Map").sprite;
        Find<Text>("MessageBox").text = "";
        map.OnPacket(grid(2, "[0,0,0,0]"));
        Scene.Step();
        // A second map must not repeat the received message.
        Assert.Equal("", Text("MessageBox"));
        // the same size keeps its texture; another size frees it for a new one
        Assert.Same(first, Find<SpriteRenderer>("Map").sprite);
        map.OnPacket(grid(1, "[100,0]"));
        Scene.Step();
        // Unity objects compare false once destroyed, so both the old sprite and its texture must
        // be gone after the size changed from 2×2 to 1×2.
        Assert.False(first);
        Assert.False(first.texture);
        Assert.Equal(new[] { map.obstacleColor, map.walkableColor }, Find<SpriteRenderer>("Map").sprite.texture.pixels);
        map.OnReset();
        // Reads the private colour buffer to check that OnReset turned every cell back to unknown;
        // afterwards the next map counts as the first again and shows the message.
        Assert.All((Color32[])typeof(MapSubscriber).GetField("colorsOnMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(map),
            c => Assert.Equal(map.unknowColor, c));
        map.OnPacket(grid(1, "[0,0]"));
        Scene.Step();
        Assert.Equal("地图已收到", Text("MessageBox"));
    }

    [Fact]
    public void RobotFollowsRobotPose()
    {
        Build("nav");
        Connect();
        Until(() => Vector3.Distance(GameObject.Find("Robot").transform.position, RobotPosition) < 0.02f);
    }

    [Fact]
    public void FramesFollowTf()
    {
        Build("nav");
        Connect();
        Until(() => Vector3.Distance(GameObject.Find("base_link").transform.position, RobotPosition) < 0.01f);
    }

    [Fact]
    public void PathAndGoalShowUntilTheRobotIsThere()
    {
        Build("nav");
        Connect();
        NavFinishProbe probe = GameObject.Find("Goal").AddComponent<NavFinishProbe>();
        Until(() => Vector3.Distance(GameObject.Find("Robot").transform.position, RobotPosition) < 0.02f);
        Vector3 goal = RobotPosition + new Vector3(0.5f, 0, 0);
        SetGoal(goal);
        LineRenderer path = Find<LineRenderer>("Path");
        // The path is expected to be 11 points with the goal as its last; it must empty, and
        // OnNavFinish reach the goal, only when the robot arrives.
        Until(() => path.numPositions == 11);
        Assert.True(Vector3.Distance(goal, path.positions[10]) < 0.01f);
        Assert.True(Vector3.Distance(goal, GameObject.Find("Goal").transform.position) < 0.01f);
        Assert.False(probe.heard);
        Until(() => path.numPositions == 0 && probe.heard);
    }

    [Fact]
    public void ClickOnTheMapSendsAGoalFacingFromTheRobot()
    {
        Build("nav");
        Connect();
        Transform robot = GameObject.Find("Robot").transform;
        Until(() => Vector3.Distance(robot.position, RobotPosition) < 0.002f);
        int sent = Heard("move_base_simple/goal").Length;
        // A plain click without pressing SetGoal first must send nothing; Single later fails if it
        // did.
        Scene.Command("click 400 300");
        Vector3 goal = robot.position + new Vector3(0.3f, 0.4f, 0);
        SetGoal(goal);
        Until(() => Heard("move_base_simple/goal").Length > sent);
        // The extra 100 ms lets any duplicate goal arrive, so Single catches it.
        Thread.Sleep(100);
        JToken msg = Heard("move_base_simple/goal").Skip(sent).Single()["msg"];
        Assert.Equal("/map", (string)msg["header"]["frame_id"]);
        Assert.Equal(goal.x, (double)msg["pose"]["position"]["x"], 3);
        Assert.Equal(goal.y, (double)msg["pose"]["position"]["y"], 3);
        // For a rotation about z the yaw is 2·atan2(z, w); the goal lies (0.3, 0.4) from the
        // robot, so the heading must be atan2(0.4, 0.3) ≈ 0.927 rad.
        Assert.Equal(Math.Atan2(0.4, 0.3), 2 * Math.Atan2((double)msg["pose"]["orientation"]["z"], (double)msg["pose"]["orientation"]["w"]), 2);
    }

    [Fact]
    public void JoystickDrivesOverCmdVelFromAFifthOfItsRange()
    {
        Build("nav");
        Connect();
        int sent = Heard("cmd_vel").Length;
        // Both axes stay below a fifth of their range, so after ten frames and 200 ms no cmd_vel
        // may have been published.
        Scene.Command("axis 0.1 0.15");
        Scene.Step(10);
        Thread.Sleep(200);
        Assert.Equal(sent, Heard("cmd_vel").Length);
        Scene.Command("axis 0.6 0.8");
        Until(() => Heard("cmd_vel").Length > sent);
        JToken twist = Heard("cmd_vel")[sent]["msg"];
        // Axes (0.6, 0.8) must give linear 0.4 and angular -0.6.
        Assert.Equal(0.4, (double)twist["linear"]["x"], 3);
        Assert.Equal(-0.6, (double)twist["angular"]["z"], 3);
    }

    [Fact]
    public void ViewPansZoomsWithinOneAndSixAndAimsAtTheRobot()
    {
        Build("nav");
        Camera camera = Camera.main;
        // A drag of 24 pixels on each axis at 48 pixels per unit moves the camera by -0.5 on both
        // x and y.
        Scene.Command("drag 320 240 344 264");
        Scene.Step(3);
        Assert.True(Vector3.Distance(new Vector3(-0.5f, -0.5f, -10), camera.transform.position) < 0.001f);
        for (int i = 0; i < 4; i++) Scene.Command("scroll 1");
        Scene.Step(5);
        // Four scroll steps up must stop at the limit of 6 and twelve down at 1.
        Assert.Equal(6, camera.orthographicSize);
        for (int i = 0; i < 12; i++) Scene.Command("scroll -1");
        Scene.Step(13);
        Assert.Equal(1, camera.orthographicSize);
        Scene.Command("touch Moved 300 240 10 0 Moved 340 240 -10 0");
        Scene.Step(2);
        // This two-touch move changes the orthographic size from 1 to 1.2.
        Assert.Equal(1.2f, camera.orthographicSize, 3);
        Scene.Command("press Map AimCameraToRobot");
        Scene.Step(2);
        Assert.Equal(new Vector3(0, 0, -10), camera.transform.position);
    }

    [Fact]
    public void TeleopPublishesTheJoystickTimesItsSpeedSliders()
    {
        Build("teleop");
        int sent = Heard("cmd_vel").Length;
        Scene.Command("slider MaxAngularSpeed 2");
        Scene.Command("axis 0.5 1");
        // With MaxAngularSpeed at 2, axes (0.5, 1) must give linear 0.5 and angular -1.
        Until(() => Heard("cmd_vel").Skip(sent).Any(p => (double)p["msg"]["linear"]["x"] == 0.5 && (double)p["msg"]["angular"]["z"] == -1));
        // Returns the joystick to rest and steps twice before Dispose quits the scene.
        Scene.Command("axis 0 0");
        Scene.Step(2);
    }

    [Fact]
    public void WebCameraPlaysInItsRawImage()
    {
        Build("webcam");
        Assert.True(((WebCamTexture)Find<RawImage>("RawImage").texture).isPlaying);
    }

    [Fact]
    public void TouchSaysSingleTouchOnlyAfterALoneTap()
    {
        Build("touch");
        Scene.Command("slider Slider 0.1 MapTouchControl ChangeStepMinDuration");
        Scene.Step(10);
        Scene.Command("touch Ended 0 0 0 0");
        Scene.Command("touch Moved 0 0 0 0 Moved 9 9 0 0");
        Scene.Step(20);
        // The tap that ends right after the slider change and the two-touch move must not count as
        // a single touch; only the lone Ended that follows adds the line.
        Assert.Equal("slider:0.1\n", Text("Info"));
        Scene.Command("touch Ended 0 0 0 0");
        Scene.Step(20);
        Assert.Equal("slider:0.1\nSingle Touch\n", Text("Info"));
    }
}
