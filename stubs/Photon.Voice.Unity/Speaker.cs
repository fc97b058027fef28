// Stand-in for Photon.Voice.Unity.Speaker (the Photon Voice library is not here): plays a remote player's
// voice; with the single offline client no remote voice comes, so Actor stays unset.
using Photon.Realtime;
using UnityEngine;

namespace Photon.Voice.Unity
{
    public class Speaker : MonoBehaviour
    {
        public Player Actor { get; internal set; }
    }
}
