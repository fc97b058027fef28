// Stand-in for UnityEngine.UI.Outline (the Unity UI package is not here): an outline effect on a
// graphic; its settings are kept and nothing is drawn.
namespace UnityEngine.UI
{
    public class Outline : Shadow { }
}
