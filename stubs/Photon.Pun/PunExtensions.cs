// Stand-in for Photon.Pun.PunExtensions (Photon PUN is not here): the PhotonView of a GameObject.
using UnityEngine;

namespace Photon.Pun
{
    public static class PunExtensions
    {
        /// <summary>The PhotonView on the object itself, or null.</summary>
        public static PhotonView GetPhotonView(this GameObject go) => go ? go.GetComponent<PhotonView>() : null;
    }
}
