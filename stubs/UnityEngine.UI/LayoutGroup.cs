// Stand-in for UnityEngine.UI.LayoutGroup (the Unity UI package is not here): the base of the
// groups that lay out their children; the settings are kept.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }
}
