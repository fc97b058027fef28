// Stand-in for UnityEngine.EventSystems.IPointerDownHandler (the Unity UI package is not here): what the
// event system calls on OnPointerDown.
namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}
