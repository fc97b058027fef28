// Stand-in for UnityEngine.UI.LayoutElement (the Unity UI package is not here): the sizes a layout
// group gives an element; kept as set.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
    }
}
