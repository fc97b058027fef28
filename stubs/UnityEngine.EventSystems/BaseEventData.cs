// Stand-in for UnityEngine.EventSystems.BaseEventData (the Unity UI package is not here): the data
// of a UI event, made for an event system.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        private readonly EventSystem m_eventSystem;
        public BaseEventData(EventSystem eventSystem) { m_eventSystem = eventSystem; }

        public bool used { get; private set; }
        public void Use() => used = true;
        public GameObject selectedObject
        {
            get => m_eventSystem?.currentSelectedGameObject;
            set => m_eventSystem?.SetSelectedGameObject(value);
        }
    }
}
