// Stand-in for UnityEngine.UI.Mask (the Unity UI package is not here): clips children to its
// graphic; here it only keeps its setting.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
    }
}
