// Stand-in for Valve.VR.InteractionSystem.FallbackCameraController (SteamVR's Interaction System: the
// mouse-and-keyboard camera used when no headset is there). It keeps the move speeds, the drag start and
// the clock that its subclass reads; the subclass does the moving.
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    [RequireComponent(typeof(Camera))]
    public class FallbackCameraController : MonoBehaviour
    {
        public float speed = 4f;
        public float shiftSpeed = 16f;
        public bool showInstructions = true;

        protected Vector3 startEulerAngles;
        protected Vector3 startMousePosition;
        protected float realTime;

        protected virtual void OnEnable() => realTime = Time.realtimeSinceStartup;

        protected virtual void Update() { }

        protected virtual void OnGUI() { }
    }
}
