using UnityEngine;

/// <summary>
/// This has no behaviour, so attaching it to a GameObject changes nothing.
/// </summary>
public class UDPTestForROS : MonoBehaviour {

    // Use this for initialization
    void Start () {
    	
    }
	
	// Update is called once per frame
	void Update () {
    	
    }
}
