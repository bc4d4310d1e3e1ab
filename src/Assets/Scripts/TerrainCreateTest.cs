/*
 * Renders a grid of integer cell values as terrain heights: while mapNeedUpdate is set, Update
 * copies a 2048x2048 cache into a float heightmap sized to the terrain's heightmap resolution and
 * pushes it to the terrain. Start allocates both arrays, then connects to rosbridge with a
 * MapSuscribler subscriber.
 */
using ROSBridgeLib;
using UnityEngine;

public class TerrainCreateTest : MonoBehaviour {
    public Terrain mapTerrain;

    private ROSBridgeWebSocketConnection ros = null;
    private int[,] cacheMap;
    private const int cacheMapWidth = 2048;
    private const int cacheMapHeight = 2048;
    private int lastMapWidth;
    private int lastMapHeight;
    private int lastMapOrginX;
    private int lastMapOrginY;
    private bool mapNeedUpdate=false;

    private float[,] globalMap;
    private int globalWidth;
    private int globalHeight;
    private int globalMapResolution;
    public void Start()
    {
        cacheMap = new int[cacheMapWidth, cacheMapHeight];
        globalMapResolution= mapTerrain.terrainData.heightmapResolution;
        Debug.Log("globalMapSize:"+globalMapResolution+"x"+globalMapResolution);
        globalMap = new float[globalMapResolution, globalMapResolution];
        Connect();

    }

    // Update is called once per frame
    void Update()
    {
        if (mapNeedUpdate)
        {
            UpdateMap();
        }

    }

    void UpdateMap()
    {
        for (int i = 0; i < lastMapWidth; i++)
        {
            for (int j = 0; j < lastMapHeight; j++)
            {
                int mapVal = cacheMap[i, j];
                float val = 0;
                // -1 stays at height 0, 0 becomes 0.3, and other values also give 0.
                if (mapVal == -1)
                {
                    val = 0;
                }
                else if (mapVal == 0)
                {
                    val = 0.3f;
                }
                // Cells are placed relative to the heightmap centre: with resolution 513 and
                // origin (0,0), cell (i=2, j=5) lands at row 261, column 254, so i runs backwards
                // along columns.
                globalMap[(globalMapResolution / 2+ lastMapOrginY) + j, (globalMapResolution / 2+ lastMapOrginX) - i] = val;
            }
        }

        mapTerrain.terrainData.SetHeights(0, 0, globalMap);

        // Cleared so each flagged change is written once.
        mapNeedUpdate = false;
    }

    public void Connect()
    {
        this.ros = new ROSBridgeWebSocketConnection("ws://192.168.1.38", 9090);
        this.ros.AddSubscriber(typeof(MapSuscribler)); 
        this.ros.Connect();
    }

    void OnApplicationQuit()
    {
        if (this.ros != null)
        {
            this.ros.Disconnect();
        }
    }
}
