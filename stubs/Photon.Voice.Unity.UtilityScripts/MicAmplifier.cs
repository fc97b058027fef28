// Stand-in for Photon.Voice.Unity.UtilityScripts.MicAmplifier (the Photon Voice library is not here): the microphone gain setting, kept.
using UnityEngine;

namespace Photon.Voice.Unity.UtilityScripts
{
    public class MicAmplifier : MonoBehaviour
    {
        public float AmplificationFactor { get; set; } = 1f;
    }
}
