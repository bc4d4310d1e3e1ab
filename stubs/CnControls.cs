// Stand-in for CN Controls' joystick: the host sets the axes of the scene's SimpleJoystick.
using UnityEngine;

namespace CnControls
{
    public class SimpleJoystick : MonoBehaviour
    {
        public Vector2 axis;
    }

    public static class CnInputManager
    {
        public static float GetAxis(string axisName)
        {
            SimpleJoystick joystick = Object.FindObjectOfType<SimpleJoystick>();
            return joystick == null ? 0 : axisName == "Horizontal" ? joystick.axis.x : joystick.axis.y;
        }
    }
}
