/*
 * Contract for an object networked through a Photon PUN PhotonView, with an attach state.
 */
namespace Script.Network.Photon
{
    public interface IPhotonInteractable
    {
        bool IsNetworkedAttached();

        void NetworkAttach(bool state);

        global::Photon.Pun.PhotonView GetPhotonView();
    }
}
