// Stand-in for UnityEngine.EventSystems.EventSystem (the Unity UI package is not here): it keeps the
// selected object, telling the old one OnDeselect and the new one OnSelect. No pointer is tracked:
// nothing is under the pointer unless a test says so.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem s_current;
        public static EventSystem current
        {
            get => s_current != null ? s_current : (s_current = FindObjectOfType<EventSystem>());
            set => s_current = value;
        }

        public GameObject currentSelectedGameObject { get; private set; }
        public bool sendNavigationEvents { get; set; } = true;
        /// <summary>What the pointer is over; the stand-in has no pointer, so tests set it.</summary>
        public GameObject pointerOverGameObject { get; set; }

        public bool IsPointerOverGameObject() => pointerOverGameObject != null;

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject) return;
            var data = new BaseEventData(this);
            GameObject old = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            if (old != null) foreach (var h in old.GetComponents<IDeselectHandler>()) h.OnDeselect(data);
            if (selected != null) foreach (var h in selected.GetComponents<ISelectHandler>()) h.OnSelect(data);
        }
    }
}
