// Stand-in for UnityEngine.EventSystems.IEventSystemHandler (the Unity UI package is not here): the
// marker of every UI event handler interface.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
}
