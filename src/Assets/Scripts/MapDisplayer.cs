/*
 * Shows a fixed 200×200 grid in a RawImage and runs its own ROSBridge connection. Start creates
 * the texture and fills mapData with -1. When needUpdate is set, Update paints cells of 100 black
 * and cells of 0 gray, leaves other pixels as they were, and applies the texture. Update also
 * calls Render on the connection, and Connect registers MapSuscribler, whose callback forwards
 * maps to RosConnector.
 */
using ROSBridgeLib;
using ROSBridgeLib.nav_msgs;
using UnityEngine;
using UnityEngine.UI;

public class MapDisplayer : MonoBehaviour
{
    private ROSBridgeWebSocketConnection ros = null;
    private ROSBridgeSubscriber mapSubscriber;
    public RawImage mapImage;
    private Texture2D texture;
    const int mapSize = 200;
    private int[,] mapData;
    private bool needUpdate = false;

    // Use this for initialization
    void Start()
    {
        texture = new Texture2D(mapSize, mapSize);

        mapData = new int[mapSize, mapSize];

        mapImage.material.mainTexture = texture;

        for (int i = 0; i < mapSize; i++)
        {
            for (int j = 0; j < mapSize; j++)
            {
                mapData[i, j] = -1;
            }
        }

    }

    private void Update()
    {
        if (needUpdate)
        {
            for (int i = 0; i < mapSize; i++)
            {
                for (int j = 0; j < mapSize; j++)
                {
                    // Texture column i reads grid row mapSize-1-i, so the grid is flipped on that
                    // axis. For example, mapData[199, 5] is drawn at pixel (0, 5).
                    int value = mapData[mapSize - 1 - i, j];

                    if (value == 100)
                        texture.SetPixel(i, j, Color.black);
                    if (value == 0)
                        texture.SetPixel(i, j, Color.gray);
                }
            }
            texture.Apply();
            needUpdate = false;
        }

        if (ros != null)
        {
            ros.Render();
        }
    }

    public void Connect()
    {
        ros = new ROSBridgeWebSocketConnection("ws://192.168.1.38", 9090);

        ros.AddSubscriber(typeof(MapSuscribler));

        ros.Connect();
    }

    public void CheckAndRefresh()
    {
    }

    /// <summary>
    /// Closes the connection on quit only if Connect has created one.
    /// </summary>
    private void OnApplicationQuit()
    {
        if (ros != null)
        {
            ros.Disconnect();
        }
    }
}
