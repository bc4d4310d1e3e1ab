using UnityEngine;

/// <summary>
/// Marks a scene object as a tf frame. TFSubscriber keys these by frame_id, so each id must be
/// unique.
/// </summary>
public class Frame : MonoBehaviour {
    //The ID of this frame
    public string frame_id;
}
