// Stand-in for UnityEngine.EventSystems.ISelectHandler (the Unity UI package is not here): what the
// event system calls on OnSelect.
namespace UnityEngine.EventSystems
{
    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }
}
