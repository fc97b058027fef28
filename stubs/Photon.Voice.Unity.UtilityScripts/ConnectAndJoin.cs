// Stand-in for Photon.Voice.Unity.UtilityScripts.ConnectAndJoin (the Photon Voice library is not here): the voice room to join, kept; it connects to nothing.
using UnityEngine;

namespace Photon.Voice.Unity.UtilityScripts
{
    public class ConnectAndJoin : MonoBehaviour
    {
        public string RoomName { get; set; }
    }
}
