/*
 * Applies tf messages to scene objects. Start sets the topic and type and maps each Frame's
 * frame_id to its Transform. Each message is parsed into a TransformsMsg, and every transform
 * whose parent and child ids are both known places the child relative to the parent.
 */
using ROSBridgeLib.geometry_msgs;
using SimpleJSON;
using UnityEngine;
using System.Collections;

public class TFSubscriber : BaseSubscriber
{
    /// <summary>
    /// all transform frame in this coord
    /// </summary>
    public Frame[] frames;
    /// <summary>
    /// transforms for tf
    /// </summary>
    private Hashtable frameTransforms;

    // Use this for initialization
    void Start()
    {
        topic = "tf";
        messageType = "tf/tfMessage";
        frameTransforms = new Hashtable();
        frames = FindObjectsOfType<Frame>();
        foreach (Frame item in frames)
        {
            // Duplicate or null frame_id values make Add throw and stop the table from being
            // built.
            frameTransforms.Add(item.frame_id, item.transform);
        }
    }


    public override ROSBridgeMsg Parse(JSONNode msg)
    {
        return new TransformsMsg(msg["msg"]);
    }

    public override void OnMessage()
    {
        TransformsMsg transformsMsg = (TransformsMsg)GetTopParsedPackage();
        if(transformsMsg == null)
        {
            return;
        }
        UpdateTransform(transformsMsg);

    }
    void UpdateTransform(TransformsMsg transforms)
    {
        foreach (TransformMsg t in transforms.transforms)
        {
            // Skips entries while the table has not been built, for example when a message arrives
            // before Start.
            if (frameTransforms == null)
                continue;
            Transform parent = (Transform)frameTransforms[t.frameId];
            Transform child = frameTransforms[t.childFrameId] as Transform;
            if (parent != null && child != null)
            {
                // Example: with an unrotated, unscaled parent at (1,0,0) and a translation of
                // (0,2,0), the child lands at world (1,2,0). The child's rotation is the parent's
                // rotation times the tf rotation.
                child.position = parent.TransformPoint(t.translation.ToVector3());
                child.rotation = parent.rotation * t.rotation.ToQuaternion();
            }
        }
    }
}
