// Stand-in for ReadyPlayerMe.EyeAnimationHandler (the Ready Player Me avatar SDK is not here): blinks an avatar's eyes; plain here, there is no face rig.
using UnityEngine;

namespace ReadyPlayerMe
{
    public class EyeAnimationHandler : MonoBehaviour
    {
    }
}
