// Stand-in for the Norvilin robot, on 127.0.0.1 only: its rosbridge server (websocket, port 9090) with a small
// occupancy grid, robot_pose and tf, goals answered with a straight path and driven to, and cmd_vel; its task server
// (HTTP, port 9000); and its "norvilin is here!" beacon, sent each second to host:port (first argument,
// 127.0.0.1:20591 by default).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

public class Robot : WebSocketBehavior
{
    // every operation the robot was sent, in order; also the lock of the robot's state
    public static readonly List<JObject> Received = new List<JObject>();
    static readonly List<Robot> clients = new List<Robot>();
    // where the robot stands; it starts away from the map's origin
    public static double x = -1, y = 1;
    static double heading, linear, angular;
    static DateTime lastCmdVel;
    static double[] goal;
    static string lastHeard;
    readonly HashSet<string> topics = new HashSet<string>();

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "127.0.0.1:20591");
        Console.WriteLine("Robot stand-in: rosbridge ws://127.0.0.1:9090, tasks http://127.0.0.1:9000/task");
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Start(string beacon)
    {
        WebSocketServer server = new WebSocketServer(IPAddress.Loopback, 9090);
        server.Log.Output = (data, file) => { };
        server.AddWebSocketService<Robot>("/");
        server.Start();
        HttpListener http = new HttpListener();
        http.Prefixes.Add("http://127.0.0.1:9000/");
        http.Start();
        new Thread(() => { while (true) Answer(http.GetContext()); }) { IsBackground = true }.Start();
        string[] to = beacon.Split(':');
        UdpClient udp = new UdpClient();
        byte[] hello = Encoding.ASCII.GetBytes("norvilin is here!");
        new Thread(() =>
        {
            for (int tick = 0; ; tick++)
            {
                lock (Received) Move(0.1);
                if (tick % 10 == 0) udp.Send(hello, hello.Length, to[0], int.Parse(to[1]));
                Thread.Sleep(100);
            }
        }) { IsBackground = true }.Start();
    }

    static void Answer(HttpListenerContext context)
    {
        string cmd = context.Request.QueryString["cmd"], launch = context.Request.QueryString["launch"];
        bool task = context.Request.Url.AbsolutePath == "/task";
        Console.WriteLine("task " + cmd + " " + launch);
        byte[] body = Encoding.UTF8.GetBytes(task ? cmd + " " + launch + ": done" : "no such path");
        context.Response.StatusCode = task ? 200 : 404;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    // drives while cmd_vel keeps coming (half a second), else toward the goal; then tells where it is
    static void Move(double dt)
    {
        if (DateTime.Now - lastCmdVel < TimeSpan.FromSeconds(0.5))
        {
            heading += angular * dt;
            x += linear * Math.Cos(heading) * dt;
            y += linear * Math.Sin(heading) * dt;
        }
        else if (goal != null)
        {
            double dx = goal[0] - x, dy = goal[1] - y, distance = Math.Sqrt(dx * dx + dy * dy), step = Math.Min(distance, 0.5 * dt);
            if (distance > 0)
            {
                heading = Math.Atan2(dy, dx);
                x += dx / distance * step;
                y += dy / distance * step;
            }
        }
        Publish("robot_pose", Pose(x, y));
        Publish("tf", new { transforms = new[] { new { header = new { frame_id = "map" }, child_frame_id = "base_link",
            transform = new { translation = new { x, y, z = 0.0 }, rotation = Rotation(heading) } } } });
    }

    static object Pose(double x, double y) => new { header = new { frame_id = "map" },
        pose = new { position = new { x, y, z = 0.0 }, orientation = Rotation(heading) } };

    static object Rotation(double angle) => new { x = 0.0, y = 0.0, z = Math.Sin(angle / 2), w = Math.Cos(angle / 2) };

    // 6 m x 4 m at 0.1 m: walls round it and a block inside (100), free space (0), an unknown corner (-1)
    static object Map()
    {
        const int width = 60, height = 40;
        sbyte[] data = new sbyte[width * height];
        for (int i = 0; i < data.Length; i++)
        {
            int cx = i % width, cy = i / width;
            bool wall = cx == 0 || cy == 0 || cx == width - 1 || cy == height - 1 || cx >= 40 && cx < 45 && cy < 25;
            data[i] = (sbyte)(wall ? 100 : cx >= 50 && cy >= 30 ? -1 : 0);
        }
        return new { header = new { frame_id = "map" }, data, info = new { resolution = 0.1, width, height,
            origin = new { position = new { x = -3.0, y = -2.0, z = 0.0 }, orientation = Rotation(0) } } };
    }

    static void Publish(string topic, object msg)
    {
        string packet = JsonConvert.SerializeObject(new { op = "publish", topic, msg });
        foreach (Robot client in clients.Where(c => c.State == WebSocketState.Open && c.topics.Contains(topic)))
        {
            client.Send(packet);
        }
    }

    protected override void OnOpen()
    {
        lock (Received) clients.Add(this);
    }

    protected override void OnClose(CloseEventArgs e)
    {
        lock (Received) clients.Remove(this);
    }

    protected override void OnMessage(MessageEventArgs e)
    {
        JObject packet = JObject.Parse(e.Data);
        string topic = (string)packet["topic"];
        JToken msg = packet["msg"];
        lock (Received)
        {
            Received.Add(packet);
            if (e.Data != lastHeard) Console.WriteLine(e.Data);
            lastHeard = e.Data;
            if ((string)packet["op"] == "subscribe" && topics.Add(topic) && topic == "map")
            {
                Send(JsonConvert.SerializeObject(new { op = "publish", topic, msg = Map() }));
            }
            else if (topic == "cmd_vel" && msg != null)
            {
                linear = (double)msg["linear"]["x"];
                angular = (double)msg["angular"]["z"];
                lastCmdVel = DateTime.Now;
                goal = null;
            }
            else if (topic == "move_base_simple/goal" && msg != null)
            {
                goal = new[] { (double)msg["pose"]["position"]["x"], (double)msg["pose"]["position"]["y"] };
                Publish("move_base/current_goal", msg);
                Publish("move_base/NavfnROS/plan", new { header = new { frame_id = "map" },
                    poses = Enumerable.Range(0, 11).Select(i => Pose(x + (goal[0] - x) * i / 10, y + (goal[1] - y) * i / 10)).ToArray() });
            }
        }
    }
}
