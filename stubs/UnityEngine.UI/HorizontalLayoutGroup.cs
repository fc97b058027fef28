// Stand-in for UnityEngine.UI.HorizontalLayoutGroup (the Unity UI package is not here).
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}
