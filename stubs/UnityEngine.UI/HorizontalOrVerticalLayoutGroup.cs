// Stand-in for UnityEngine.UI.HorizontalOrVerticalLayoutGroup (the Unity UI package is not here).
namespace UnityEngine.UI
{
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }
}
