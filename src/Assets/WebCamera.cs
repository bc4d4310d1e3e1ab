using UnityEngine;
using UnityEngine.UI;

public class WebCamera : MonoBehaviour {
    public RawImage rawimage = null;
	// Use this for initialization
	void Start () {
        // These are requested values; the device may use its nearest supported mode.
        WebCamTexture webcamTexture=new WebCamTexture(640, 480, 30);
        rawimage.texture = webcamTexture;
        rawimage.material.mainTexture = webcamTexture;
        webcamTexture.Play();
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
