// The start: does the Unity host's part for one scene (nav, teleop, webcam or touch): builds it from the app's
// classes as the editor would, runs about 30 frames a second and applies one typed command a frame.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using CnControls;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// All scene work happens on the main thread inside Step: apart from printing the help text, the
/// stdin reader thread only splits lines and enqueues closures.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Filled by the reader thread and drained one item per frame by Step; the concurrent queue
    /// lets both threads share it without locks.
    /// </summary>
    static readonly ConcurrentQueue<Action> commands = new ConcurrentQueue<Action>();
    /// <summary>
    /// Cleared only by the queued quit command, which Step runs on the main thread, so Main's loop
    /// ends after that frame.
    /// </summary>
    static bool running;

    static void Main(string[] args)
    {
        Console.OutputEncoding = new UTF8Encoding(false);
        Build(args.Length > 0 ? args[0] : "nav");
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) Command(line);
            // End of input queues a quit, so a piped script ends the process once every earlier
            // command has had its frame.
            Command("quit");
        }) { IsBackground = true }.Start();
        while (running)
        {
            Step();
            // Roughly 30 frames a second of wall time; game time itself advances by a fixed 1/30 s
            // per frame however long the frame took.
            Thread.Sleep(33);
        }
        PlayerLoop.Quit();
        Environment.Exit(0);
    }

    static T Add<T>(string name, Component parent = null) where T : Component, new()
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent?.transform;
        return go.AddComponent<T>();
    }

    // as the inspector sets a serialized field
    static void Set(object target, string field, object value)
    {
        // NonPublic reaches private serialized fields; a misspelled name makes GetField return
        // null, so SetValue throws NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    public static void Build(string name)
    {
        running = true;
        // Drops commands still queued so none runs against the scene being built.
        while (commands.TryDequeue(out Action a)) { }
        Add<Camera>("Main Camera").transform.localPosition = new Vector3(0, 0, -10);
        SimpleJoystick joystick = Add<SimpleJoystick>("Joystick");
        // Any other name, including an unknown one, falls through to the nav scene.
        if (name == "teleop")
        {
            RosTest1 teleop = Add<RosTest1>("RosTest1");
            teleop.ip = "127.0.0.1";
            Slider linear = Add<Slider>("MaxLinearSpeed"), angular = Add<Slider>("MaxAngularSpeed");
            linear.value = 0.5f;
            angular.value = 1;
            Set(teleop, "maxLinearSpeed", linear);
            Set(teleop, "maxAngularSpeed", angular);
        }
        else if (name == "webcam")
        {
            Add<WebCamera>("WebCamera").rawimage = Add<RawImage>("RawImage");
        }
        else if (name == "touch")
        {
            MapTouchControl touch = Add<MapTouchControl>("MapTouchControl");
            touch.stepMinDuration = 0.2f;
            Set(touch, "info", Add<Text>("Info"));
            Set(touch, "slider", Add<Slider>("Slider"));
        }
        else
        {
            RosConnector connector = Add<RosConnector>("RosConnector");
            connector.ip = "127.0.0.1";
            Set(connector, "displayMessage", Add<Text>("Status"));
            Set(connector, "txtBtnConnect", Add<Text>("BtnConnect"));
            ConnectionManager manager = Add<ConnectionManager>("ConnectionManager");
            Set(manager, "rosconnector", connector);
            Set(manager, "displayMessage", Add<Text>("Beacon"));
            Text boxText = Add<Text>("MessageBox");
            Set(boxText.gameObject.AddComponent<MessageBox>(), "mainMessage", boxText);

            // the launch holds the map, the robot, the goal and the path; its publishers and tf sit on it
            NavLaunch launch = Add<NavLaunch>("NavLaunch");
            Set(launch, "joystick", joystick);
            // BaseLaunch's Start collects subscribers and publishers with GetComponentsInChildren,
            // which includes the launch's own object, so these three and the children added below
            // must all exist before the first frame.
            launch.gameObject.AddComponent<TFSubscriber>();
            launch.gameObject.AddComponent<NavGoalPublisher>();
            launch.gameObject.AddComponent<CmdVelPublisher>();
            MapSubscriber map = Add<MapSubscriber>("Map", launch);
            map.obstacleColor = new Color32(0, 0, 0, 255);
            map.unknowColor = new Color32(128, 128, 128, 255);
            map.walkableColor = new Color32(255, 255, 255, 255);
            map.gameObject.AddComponent<SpriteRenderer>();
            MapController controller = map.gameObject.AddComponent<MapController>();
            ((UnityEvent)map.GetType().GetField("OnFirstGetMap", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(map)).AddListener(controller.AimCameraToRobot);
            connector.map2d = map;
            NavPathSubscriber path = Add<NavPathSubscriber>("Path", launch);
            path.gameObject.AddComponent<LineRenderer>();
            path.robotPoseSubscriber = Add<RobotposeSubscriber>("Robot", launch);
            path.goalSubscriber = Add<CurrentGoalSubscriber>("Goal", launch);
            path.navFinishNotify = new[] { path.goalSubscriber.gameObject };
            // Show looks up Robot, Goal, map and base_link by these object names, so renaming them
            // drops them from its output.
            Add<Frame>("map", launch).frame_id = "map";
            Add<Frame>("base_link", launch).frame_id = "base_link";
        }
    }

    static float Number(string word)
    {
        // Invariant culture parses a decimal point the same in any locale; a bad word throws
        // FormatException inside the queued command, where Step logs it.
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    static Vector2 Point(string[] words, int at)
    {
        return new Vector2(Number(words[at]), Number(words[at + 1]));
    }

    /// <summary>
    /// queue a typed command; each applies at its frame
    /// </summary>
    public static void Command(string line)
    {
        // Repeated spaces give no empty words, and an empty line gives no words at all, so
        // FirstOrDefault is null and nothing is queued.
        string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        switch (w.FirstOrDefault())
        {
            case "press":
                // Words are read inside the lambda, so a missing word or an object GameObject.Find
                // cannot find throws at that command's frame and is logged, without stopping the
                // reader thread.
                commands.Enqueue(() => GameObject.Find(w[1]).SendMessage(w[2]));
                break;
            case "click":
                commands.Enqueue(() => { Input.mousePosition = Point(w, 1); Input.mouseButtonDown[0] = Input.mouseButton[0] = true; });
                break;
            case "drag":
                // A drag spans two frames on button 2: pressed at x0 y0, then held at x1 y1.
                commands.Enqueue(() => { Input.mousePosition = Point(w, 1); Input.mouseButtonDown[2] = Input.mouseButton[2] = true; });
                commands.Enqueue(() => { Input.mousePosition = Point(w, 3); Input.mouseButton[2] = true; });
                break;
            case "scroll":
                commands.Enqueue(() => Input.scrollWheel = Number(w[1]));
                break;
            case "touch":
                // Each touch takes five words after the keyword, hence w.Length / 5: "touch began
                // 10 20 0 0" has six words and gives one touch, phase Began, position (10, 20),
                // delta (0, 0); phase names parse ignoring case.
                commands.Enqueue(() => Input.touches = Enumerable.Range(0, w.Length / 5).Select(i => new Touch
                {
                    phase = (TouchPhase)Enum.Parse(typeof(TouchPhase), w[5 * i + 1], true),
                    position = Point(w, 5 * i + 2),
                    deltaPosition = Point(w, 5 * i + 4)
                }).ToArray());
                break;
            case "axis":
                commands.Enqueue(() => Object.FindObjectOfType<SimpleJoystick>().axis = Point(w, 1));
                break;
            case "slider":
                commands.Enqueue(() =>
                {
                    GameObject.Find(w[1]).GetComponent<Slider>().value = Number(w[2]);
                    if (w.Length > 4) GameObject.Find(w[3]).SendMessage(w[4]);
                });
                break;
            case "show":
                // Show runs before this frame's scripts, so it prints the state left by the frames
                // before it.
                commands.Enqueue(() => Console.Write(Show()));
                break;
            case "quit":
                commands.Enqueue(() => running = false);
                break;
            case null:
                break;
            default:
                Console.WriteLine("commands: press <object> <method> | click <x> <y> | drag <x0> <y0> <x1> <y1> | scroll <v> | "
                    + "touch (<phase> <x> <y> <dx> <dy>)... | axis <h> <v> | slider <object> <value> [<object> <method>] | show | quit");
                break;
        }
    }

    /// <summary>
    /// run frames: this frame's input, the next command, then every script
    /// </summary>
    public static void Step(int frames = 1)
    {
        for (int i = 0; i < frames; i++)
        {
            // Input lasts one frame: touches, buttons and scroll are reset before the next command
            // may set them.
            Input.touches = new Touch[0];
            Input.mouseButtonDown = new bool[3];
            Input.mouseButton = new bool[3];
            Input.scrollWheel = 0;
            // At most one command per frame, so a burst of lines plays out over as many frames.
            if (commands.TryDequeue(out Action command))
            {
                try
                {
                    command();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                }
            }
            PlayerLoop.Frame(1 / 30f);
        }
    }

    /// <summary>
    /// the screen: texts, where the robot, goal and frames stand, the path, the camera, images and the map
    /// </summary>
    public static string Show()
    {
        StringBuilder screen = new StringBuilder();
        foreach (Text text in Object.FindObjectsOfType<Text>())
        {
            screen.AppendLine(text.gameObject.name + ": " + text.text.Replace("\n", " "));
        }
        foreach (GameObject go in new[] { "Robot", "Goal", "map", "base_link" }.Select(GameObject.Find).Where(g => g != null))
        {
            Quaternion q = go.transform.rotation;
            // For a rotation about z alone, q is (0, 0, sin θ/2, cos θ/2), so 2·atan2(z, w) gives
            // θ: a 90° turn has z = w ≈ 0.707, atan2 gives 45°, doubled to 90°.
            screen.AppendLine(go.name + " at " + go.transform.position + " heading " + Math.Round(2 * Math.Atan2(q.z, q.w) * Mathf.Rad2Deg) + "°");
        }
        foreach (LineRenderer line in Object.FindObjectsOfType<LineRenderer>())
        {
            screen.AppendLine(line.gameObject.name + ": " + string.Join(" ", line.positions));
        }
        if (Camera.main)
        {
            screen.AppendLine("Camera at " + Camera.main.transform.position + " size " + Camera.main.orthographicSize);
        }
        foreach (RawImage image in Object.FindObjectsOfType<RawImage>())
        {
            screen.AppendLine(image.gameObject.name + ": " + image.texture + ((image.texture as WebCamTexture)?.isPlaying == true ? " playing" : ""));
        }
        // the map, top row first: # obstacle, ? unknown, . walkable
        foreach (SpriteRenderer sprite in Object.FindObjectsOfType<SpriteRenderer>().Where(s => s.sprite != null))
        {
            Texture2D t = sprite.sprite.texture;
            for (int y = t.height - 1; y >= 0; y--)
            {
                // Row y is the width pixels from index y * width; r / 86 picks the mark, giving 0,
                // 1 and 2 for the red values 0, 128 and 255 that the nav scene sets as map colors.
                screen.AppendLine(new string(t.pixels.Skip(y * t.width).Take(t.width).Select(p => "#?."[p.r / 86]).ToArray()));
            }
        }
        return screen.ToString();
    }
}
