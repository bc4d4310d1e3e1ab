/*
 * Static ROSBridge subscriber definition for the "map" topic of type nav_msgs/OccupancyGrid. The
 * parser wraps the JSON node in an OccupancyGrid. The callback looks up the RosConnector through
 * the GameObject named "RosConnector", caches it in a static field, and forwards each map to
 * RosConnector.OnGetMap.
 */
using ROSBridgeLib;
using SimpleJSON;
using ROSBridgeLib.nav_msgs;
public class MapSuscribler : ROSBridgeSubscriber
{
    private static RosConnector connector = null;
    public static new string GetMessageTopic()
    {
        return "map";
    }

    public static new string GetMessageType()
    {
        return "nav_msgs/OccupancyGrid";
    }

    public static new ROSBridgeMsg ParseMessage(JSONNode msg)
    {
        return new OccupancyGrid(msg);
    }

    public static new void CallBack(ROSBridgeMsg msg)
    {
        // A failed lookup logs an error, leaves connector null and drops the message, so the
        // lookup is tried again on the next message.
        if (connector == null)
        {
            UnityEngine.GameObject connectorGameObject = UnityEngine.GameObject.Find("RosConnector");
            if (connectorGameObject == null)
            {
                UnityEngine.Debug.LogError("Can't find RosConnector GameObject, There must be a RosConnector in senese");
                return;
            }
            connector = connectorGameObject.GetComponentInChildren<RosConnector>();
            if (connector == null)
            {
                UnityEngine.Debug.LogError("Can't find RosConnector Compoment , There must be a RosConnector Compoment on RosConnector GameObject");
                return;
            }
        }
        OccupancyGrid map = (OccupancyGrid)msg;
        connector.OnGetMap(map);
    }


}
