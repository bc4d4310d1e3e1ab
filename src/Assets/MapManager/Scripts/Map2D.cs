/*
 * Shows an occupancy grid as a sprite. On the first MapDisplay call it creates a texture the size
 * of the grid and moves this object to the map origin; UpdateMap is then called for every message.
 */
using UnityEngine;
using UnityEngine.UI;
using ROSBridgeLib.nav_msgs;

public class Map2D : MonoBehaviour {
    public int globalWidth = 4096;
    public int globalHeight = 4096;
    Texture2D mapTexture;
    bool mapInitialized = false;
    public Color obstacleColor;
    public Color unknowColor;
    public Color walkableColor;


    void UpdateMap(OccupancyGrid map)
    {
       
    }

    public void MapDisplay(OccupancyGrid map)
    {
        if (!mapInitialized)
        {
            InitializeMap(map);
        }
        UpdateMap(map);
    }

    private void InitializeMap(OccupancyGrid map)
    {
        mapTexture = new Texture2D(map.width, map.height);
        // Pixels per unit is 1/resolution, so one texture pixel spans one cell. For example, 0.05
        // m cells give 20 pixels per unit. The bottom-left pivot puts the grid corner at the
        // origin.
        Sprite sprite =Sprite.Create(mapTexture, new Rect(0, 0, mapTexture.width, mapTexture.height), new Vector2(0.0f, 0.0f), 1.0f / map.resolution);
        GetComponent<SpriteRenderer>().sprite = sprite;
        transform.localPosition = map.info.GetOrigin().position.ToVector3();
        mapInitialized = true;
    }
}
