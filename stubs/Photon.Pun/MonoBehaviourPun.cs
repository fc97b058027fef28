// Stand-in for Photon.Pun.MonoBehaviourPun (the Photon PUN library is not here): a script with quick access to its PhotonView.
using UnityEngine;

namespace Photon.Pun
{
    public class MonoBehaviourPun : MonoBehaviour
    {
        private PhotonView m_photonView;

        public PhotonView photonView => m_photonView ? m_photonView : (m_photonView = PhotonView.Get(this));
    }
}
