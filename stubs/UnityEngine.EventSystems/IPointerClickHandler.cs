// Stand-in for UnityEngine.EventSystems.IPointerClickHandler (the Unity UI package is not here): what the
// event system calls on OnPointerClick.
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
