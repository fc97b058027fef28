// Stand-in for UnityEngine.EventSystems.IDeselectHandler (the Unity UI package is not here): what the
// event system calls on OnDeselect.
namespace UnityEngine.EventSystems
{
    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }
}
