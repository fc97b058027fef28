// Stand-in for UnityEngine.EventSystems.IPointerUpHandler (the Unity UI package is not here): what the
// event system calls on OnPointerUp.
namespace UnityEngine.EventSystems
{
    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}
