// Stand-in for UnityEngine.UI.GraphicRaycaster (the Unity UI package is not here): finds the
// graphics under the pointer on its canvas; no pointer is tracked here, so it finds none.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour { }
}
