// Stand-in for UnityEngine.UI.Shadow (the Unity UI package is not here): a shadow effect on a
// graphic; its settings are kept and nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Shadow : UIBehaviour
    {
    }
}
