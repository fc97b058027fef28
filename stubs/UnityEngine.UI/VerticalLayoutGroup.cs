// Stand-in for UnityEngine.UI.VerticalLayoutGroup (the Unity UI package is not here).
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
