using ROSBridgeLib.nav_msgs;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Subscribes to the map topic and draws each OccupancyGrid into a texture shown by this object's
/// sprite.
/// </summary>
public class MapSubscriber : BaseSubscriber
{
    // texture used to display map
    private Texture2D mapTexture;
    // last received map width
    private int lastmapWidth;
    // last received map height
    private int lastmapheight;
    // color of obstacle
    public Color32 obstacleColor;
    // color of unknowed
    public Color32 unknowColor;
    // color of walkable
    public Color32 walkableColor;

    private Color32[] colorsOnMap;
    private bool mapInitilized = false;
    [SerializeField] private UnityEvent OnFirstGetMap;
    void Start()
    {
        topic = "map";
        messageType = "nav_msgs/OccupancyGrid";
        OnReset();
    }
    /// <summary>
    /// reset map subscriber, all map grids will return to unknow state
    /// </summary>
    public override void OnReset()
    {
        base.OnReset();  
        // Clearing the flag makes the next map rebuild the texture and fire OnFirstGetMap again.
        mapInitilized = false;
        if (colorsOnMap != null)
        {
            for (int i = 0; i < colorsOnMap.Length; i++)
            {
                colorsOnMap[i] = unknowColor;
            }
        }

    }

    public override ROSBridgeMsg Parse(JSONNode msg)
    {
        return new OccupancyGrid(msg["msg"]);
    }

    public override void OnMessage()
    {
        OccupancyGrid msg = (OccupancyGrid)GetTopParsedPackage();
        if(msg == null)
        {
            return;
        }
        MapDisplay(msg);
        
    }
    /// <summary>
    /// update map 
    /// </summary>
    /// <param name="map">map</param>
    private void UpdateMap(OccupancyGrid map)
    {
        // Cell values: -1 is unknown, 0 is free, and anything else is drawn as an obstacle. Cell i
        // becomes pixel i of the texture.
        int num = map.width * map.height;

        for (int i = 0; i < num; i++)
        {

            int value = map.data[i];
            Color32 color;
            if (value == -1)
            {
                color = unknowColor;
            }
            else if (value == 0)
            {
                color = walkableColor;
            }
            else
            {
                color = obstacleColor;
            }
            colorsOnMap[i] = color;

        }
        mapTexture.SetPixels32(colorsOnMap);

        // Uploads the pixels without generating mipmaps.
        mapTexture.Apply(false);
    }
    /// <summary>
    /// map data recieved
    /// </summary>
    /// <param name="map">map</param>
    public void MapDisplay(OccupancyGrid map)
    {
        Debug.Log("Update map");
        // Drops grids whose data cannot cover width*height. The product is taken in long so that
        // large sizes cannot overflow int; 65536*65536 would wrap to 0 in int.
        if (map.width <= 0 || map.height <= 0 || map.data == null
            || (long)map.width * map.height > map.data.Length)
        {
            Debug.LogWarning("Ignoring map with inconsistent size");
            return;
        }
        // State is captured before any re-initialisation, so the first-map notice fires only on
        // the change from uninitialised to initialised.
        bool lastInitilized = mapInitilized;
        if (!mapInitilized || lastmapWidth != map.width || lastmapheight != map.height)
        {
            //first map or map size changed -> re-initialize lastmap
            InitializeMap(map);
        }
        UpdateMap(map);
        if(!lastInitilized && mapInitilized)
        {
            MessageBox.ShowMessage("地图已收到");
            OnFirstGetMap.Invoke();
        }
    }

    /// <summary>
    /// initialize map texture and sprite
    /// </summary>
    /// <param name="map">map</param>
    private void InitializeMap(OccupancyGrid map)
    {
        mapInitilized = true;
        lastmapWidth = map.width;
        lastmapheight = map.height;
        // The buffer length must equal the texture's pixel count for SetPixels32.
        colorsOnMap = new Color32[map.width * map.height];
        // On a size change, the previous sprite and texture are destroyed so they are not left
        // behind.
        if (mapTexture != null)
        {
            // free the texture and sprite of the last map
            Destroy(GetComponent<SpriteRenderer>().sprite);
            Destroy(mapTexture);
        }
        mapTexture = new Texture2D(map.width, map.height);
        Sprite sprite = Sprite.Create(mapTexture, new Rect(0, 0, map.width, map.height), new Vector2(0, 0), 1.0f / map.resolution);
        GetComponent<SpriteRenderer>().sprite = sprite;
        transform.localPosition = map.info.GetOrigin().position.ToVector3();

    }
}
