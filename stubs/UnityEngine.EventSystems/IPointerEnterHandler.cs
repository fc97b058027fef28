// Stand-in for UnityEngine.EventSystems.IPointerEnterHandler (the Unity UI package is not here): what the
// event system calls on OnPointerEnter.
namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }
}
