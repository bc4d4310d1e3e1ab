/*
 * A touch-gesture state machine that writes to a debug log. In step 0 it waits for a no-touch
 * period longer than stepMinDuration; step 1 waits for a single touch to end; step 2 waits
 * stepMinDuration again, prints "Single Touch" and returns to step 0. Any two-finger touch resets
 * to step 0 and pans or pinch-zooms the main camera. The slider sets stepMinDuration through
 * ChangeStepMinDuration.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapTouchControl : MonoBehaviour {
    [SerializeField] Text info;
    [SerializeField] Slider slider;
    int touchStep = 0;
    public float stepMinDuration;
    float stepCounter = 0;

    public void ChangeStepMinDuration()
    {
        stepMinDuration = slider.value;
        Print("slider:" + stepMinDuration);
    }
    // Update is called once per frame
    void Update () {
        if(touchStep == 0)
        {
            if (Input.touchCount == 0)
            {
                // The counter is capped just above the threshold. For example, with
                // stepMinDuration 0.3 it caps at 0.31, and any value over 0.3 moves on to step 1.
                stepCounter = Mathf.Clamp(stepCounter + Time.deltaTime, 0, stepMinDuration + 0.01f);
                if (stepCounter > stepMinDuration)
                {
                    stepCounter = 0;
                    touchStep = 1;
                }
            }
        }else if(touchStep == 1)
        {
			// Only a lone finger lifting counts as the end of a tap; a second finger leads to the
			// two-touch reset below.
			if(Input.touchCount == 1)
            {
                if(Input.GetTouch(0).phase == TouchPhase.Ended)
                {
                    touchStep = 2;
                }
            }
        }else if(touchStep == 2)
        {
            // Step 2 counts time whether or not fingers are down, so a new single touch during
            // this wait does not cancel it; only two fingers do.
            stepCounter = Mathf.Clamp(stepCounter + Time.deltaTime, 0, stepMinDuration + 0.1f);
            if (stepCounter > stepMinDuration)
            {
                stepCounter = 0;
                touchStep = 0;
                Print("Single Touch");
            }
        }


		if(Input.touchCount == 2)
        {
            touchStep = 0;
            stepCounter = 0;

            Touch t1 = Input.GetTouch(0);
            Touch t2 = Input.GetTouch(1);
            if (t1.phase == TouchPhase.Moved && t2.phase == TouchPhase.Moved)
            {

                float dis = Vector2.Distance(t2.position - t2.deltaPosition, t1.position - t1.deltaPosition) - Vector2.Distance(t2.position, t1.position);
                float angle = Vector2.Angle(t1.deltaPosition, t2.deltaPosition);

                if(Mathf.Abs(angle)<30)
                {
                    //pan

                    Vector3 pan = Camera.main.ScreenToWorldPoint(t1.position) - Camera.main.ScreenToWorldPoint(t1.position - t1.deltaPosition);
                    pan.z = 0;
                    // Unlike MapController, the pan here is not scaled, so the view moves by
                    // exactly the finger's world-space delta.
                    Camera.main.transform.position -= pan;
                }else
                {
                    //dis zoom
                    Camera.main.orthographicSize = Mathf.Clamp(Camera.main.orthographicSize + dis / 100, 1, 6);
                }
            }
        }
	}

    void Print(string msg)
    {
        info.text += msg + "\n";
        // Once the text passes 100 characters, the whole log is cleared, including the message
        // just added.
        if(info.text.Length > 100)
        {
            info.text = string.Empty;
        }
    }
}
