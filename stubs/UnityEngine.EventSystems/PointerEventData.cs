// Stand-in for UnityEngine.EventSystems.PointerEventData (the Unity UI package is not here): a
// pointer event: which button and where.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
    }
}
