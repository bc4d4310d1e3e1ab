// Replacement for ROSBridgeLib, a rosbridge v2 client: a websocket connection (over WebSocketSharp) that subscribes,
// advertises and publishes by topic, and the ROS messages the scripts use, with ROS x, y, z as Unity x, y, z.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using ROSBridgeLib.geometry_msgs;
using ROSBridgeLib.std_msgs;
using SimpleJSON;
using UnityEngine;
using WebSocketSharp;

public class ROSBridgeMsg { }

namespace ROSBridgeLib
{
    public class ROSBridgeSubscriber
    {
        public static string GetMessageTopic() => null;
        public static string GetMessageType() => null;
        public static ROSBridgeMsg ParseMessage(JSONNode msg) => null;
        public static void CallBack(ROSBridgeMsg msg) { }
    }

    public class ROSBridgePublisher
    {
        public static string GetMessageTopic() => null;
        public static string GetMessageType() => null;
    }

    public class ROSBridgeWebSocketConnection
    {
        public event Action onConnnect, onError, onDisconnect;
        readonly WebSocket socket;
        // subscribe and advertise operations, sent once the socket is open
        readonly List<string> operations = new List<string>();
        readonly Dictionary<string, Action<JSONNode>> handlers = new Dictionary<string, Action<JSONNode>>();
        // what Render runs on the main thread
        readonly ConcurrentQueue<Action> pending = new ConcurrentQueue<Action>();

        public ROSBridgeWebSocketConnection(string host, int port)
        {
            socket = new WebSocket(host + ":" + port);
            socket.Log.Output = (data, file) => { };
            socket.OnOpen += (s, e) =>
            {
                operations.ForEach(socket.Send);
                pending.Enqueue(() => onConnnect?.Invoke());
            };
            socket.OnError += (s, e) => pending.Enqueue(() => onError?.Invoke());
            socket.OnClose += (s, e) => pending.Enqueue(() => onDisconnect?.Invoke());
            socket.OnMessage += (s, e) =>
            {
                JSONNode packet = JSONNode.Parse(e.Data);
                Action<JSONNode> handler;
                lock (handlers) handlers.TryGetValue(packet["topic"].Value, out handler);
                handler?.Invoke(packet);
            };
        }

        // a subscriber type's static ParseMessage runs on arrival, its CallBack in Render
        public void AddSubscriber(Type subscriber)
        {
            MethodInfo parse = subscriber.GetMethod("ParseMessage"), callBack = subscriber.GetMethod("CallBack");
            Subscribe(Call(subscriber, "GetMessageTopic"), Call(subscriber, "GetMessageType"), packet =>
            {
                object msg = parse.Invoke(null, new object[] { packet["msg"] });
                pending.Enqueue(() => callBack.Invoke(null, new[] { msg }));
            });
        }

        public void AddPublisher(Type publisher) => Advertise(Call(publisher, "GetMessageTopic"), Call(publisher, "GetMessageType"));
        static string Call(Type type, string method) => (string)type.GetMethod(method).Invoke(null, null);

        // the handler gets each whole packet on the topic, on the network thread
        public void Subscribe(string topic, string type, Action<JSONNode> handler)
        {
            lock (handlers) handlers[topic] = handlers.TryGetValue(topic, out Action<JSONNode> h) ? h + handler : handler;
            operations.Add(JsonConvert.SerializeObject(new { op = "subscribe", topic, type }));
        }

        public void Advertise(string topic, string type) => operations.Add(JsonConvert.SerializeObject(new { op = "advertise", topic, type }));
        public void Connect() => socket.ConnectAsync();
        public void Disconnect() => socket.CloseAsync();
        public bool isAlive() => socket.ReadyState == WebSocketState.Open;

        public void Publish(string topic, ROSBridgeMsg msg)
        {
            if (isAlive()) socket.Send(JsonConvert.SerializeObject(new { op = "publish", topic, msg }));
        }

        public void Render()
        {
            while (pending.TryDequeue(out Action action)) action();
        }
    }
}

namespace ROSBridgeLib.std_msgs
{
    public class HeaderMsg : ROSBridgeMsg
    {
        [JsonProperty("frame_id")] public string _frame_id = "";
    }
}

namespace ROSBridgeLib.geometry_msgs
{
    public class PointMsg : ROSBridgeMsg
    {
        public double x, y, z;
        public PointMsg() { }
        public PointMsg(JSONNode msg) { x = msg["x"].AsDouble; y = msg["y"].AsDouble; z = msg["z"].AsDouble; }
        public Vector3 ToVector3() => new Vector3((float)x, (float)y, (float)z);
        public void FromVector3(Vector3 v) { x = v.x; y = v.y; z = v.z; }
    }

    public class Vector3Msg : PointMsg
    {
        public Vector3Msg(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public Vector3Msg(JSONNode msg) : base(msg) { }
    }

    public class QuaternionMsg : ROSBridgeMsg
    {
        public double x, y, z, w = 1;
        public QuaternionMsg() { }
        public QuaternionMsg(JSONNode msg) { x = msg["x"].AsDouble; y = msg["y"].AsDouble; z = msg["z"].AsDouble; w = msg["w"].AsDouble; }
        public Quaternion ToQuaternion() => new Quaternion((float)x, (float)y, (float)z, (float)w);
        public void FromQuaternion(Quaternion q) { x = q.x; y = q.y; z = q.z; w = q.w; }
    }

    public class PoseMsg : ROSBridgeMsg
    {
        public PointMsg position = new PointMsg();
        public QuaternionMsg orientation = new QuaternionMsg();
        public PoseMsg() { }
        public PoseMsg(JSONNode msg) { position = new PointMsg(msg["position"]); orientation = new QuaternionMsg(msg["orientation"]); }
    }

    public class PoseStampedMsg : ROSBridgeMsg
    {
        public HeaderMsg header = new HeaderMsg();
        public PoseMsg pose = new PoseMsg();
        public PoseStampedMsg() { }
        public PoseStampedMsg(JSONNode msg) { pose = new PoseMsg(msg["pose"]); }
    }

    public class TwistMsg : ROSBridgeMsg
    {
        public Vector3Msg linear, angular;
        public TwistMsg(Vector3Msg linear, Vector3Msg angular) { this.linear = linear; this.angular = angular; }
        public TwistMsg(JSONNode msg) : this(new Vector3Msg(msg["linear"]), new Vector3Msg(msg["angular"])) { }
    }

    // one geometry_msgs/TransformStamped
    public class TransformMsg : ROSBridgeMsg
    {
        public string frameId, childFrameId;
        public Vector3Msg translation;
        public QuaternionMsg rotation;

        public TransformMsg(JSONNode msg)
        {
            frameId = msg["header"]["frame_id"].Value;
            childFrameId = msg["child_frame_id"].Value;
            translation = new Vector3Msg(msg["transform"]["translation"]);
            rotation = new QuaternionMsg(msg["transform"]["rotation"]);
        }
    }

    // tf/tfMessage
    public class TransformsMsg : ROSBridgeMsg
    {
        public TransformMsg[] transforms;

        public TransformsMsg(JSONNode msg)
        {
            transforms = new TransformMsg[msg["transforms"].Count];
            for (int i = 0; i < transforms.Length; i++) transforms[i] = new TransformMsg(msg["transforms"][i]);
        }
    }
}

namespace ROSBridgeLib.nav_msgs
{
    public class MapMetaDataMsg : ROSBridgeMsg
    {
        readonly PoseMsg origin;
        public MapMetaDataMsg(JSONNode msg) { origin = new PoseMsg(msg["origin"]); }
        public PoseMsg GetOrigin() => origin;
    }

    public class OccupancyGrid : ROSBridgeMsg
    {
        public int width, height;
        public float resolution;
        public MapMetaDataMsg info;
        public sbyte[] data;

        public OccupancyGrid(JSONNode msg)
        {
            info = new MapMetaDataMsg(msg["info"]);
            width = msg["info"]["width"].AsInt;
            height = msg["info"]["height"].AsInt;
            resolution = msg["info"]["resolution"].AsFloat;
            data = new sbyte[msg["data"].Count];
            for (int i = 0; i < data.Length; i++) data[i] = (sbyte)msg["data"][i].AsInt;
        }
    }

    public class PathMsg : ROSBridgeMsg
    {
        public PoseStampedMsg[] poses;

        public PathMsg(JSONNode msg)
        {
            poses = new PoseStampedMsg[msg["poses"].Count];
            for (int i = 0; i < poses.Length; i++) poses[i] = new PoseStampedMsg(msg["poses"][i]);
        }
    }
}
