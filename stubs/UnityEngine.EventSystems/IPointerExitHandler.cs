// Stand-in for UnityEngine.EventSystems.IPointerExitHandler (the Unity UI package is not here): what the
// event system calls on OnPointerExit.
namespace UnityEngine.EventSystems
{
    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
