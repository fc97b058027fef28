// Stand-in for Sirenix.OdinInspector.SerializedMonoBehaviour (Odin Serializer): a MonoBehaviour whose
// non-Unity fields Odin serializes in the editor; at run time it is a plain MonoBehaviour.
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public class SerializedMonoBehaviour : MonoBehaviour { }
}
