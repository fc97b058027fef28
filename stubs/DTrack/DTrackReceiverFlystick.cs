// Stand-in for DTrack.DTrackReceiverFlystick (the DTrack tracker is not here): the receiver of a tracked
// flystick, its joystick and its eight buttons. No tracker is connected: its events are raised by whoever
// drives the device (a test).
using UnityEngine;
using UnityEngine.Events;

namespace DTrack
{
    public class DTrackReceiverFlystick : MonoBehaviour
    {
        /// <summary>Flystick id, local position, local rotation.</summary>
        public UnityEvent<int, Vector3, Quaternion> flystickTransformUpdateEvent = new UnityEvent<int, Vector3, Quaternion>();
        /// <summary>Joystick x, y, flystick id.</summary>
        public UnityEvent<float, float, int> joystickChangedEvent = new UnityEvent<float, float, int>();
        /// <summary>Each button: button id, pressed, flystick id.</summary>
        public UnityEvent<int, bool, int> button1ChangedEvent_Trigger = new UnityEvent<int, bool, int>();
        public UnityEvent<int, bool, int> button2ChangedEvent_Red = new UnityEvent<int, bool, int>();
        public UnityEvent<int, bool, int> button3ChangedEvent_Black = new UnityEvent<int, bool, int>();
        public UnityEvent<int, bool, int> button4ChangedEvent_Blue = new UnityEvent<int, bool, int>();
        public UnityEvent<int, bool, int> button5ChangedEvent_Gray = new UnityEvent<int, bool, int>();
        public UnityEvent<int, bool, int> button6ChangedEvent_JoystickButton = new UnityEvent<int, bool, int>();
        public UnityEvent<int, bool, int> button7ChangedEvent_WhiteLeft = new UnityEvent<int, bool, int>();
        public UnityEvent<int, bool, int> button8ChangedEvent_WhiteRight = new UnityEvent<int, bool, int>();
    }
}
