// Stand-in for Photon.Pun.IPunInstantiateMagicCallback (the Photon PUN library is not here): told when PhotonNetwork.Instantiate made its object.
namespace Photon.Pun
{
    public interface IPunInstantiateMagicCallback
    {
        void OnPhotonInstantiate(PhotonMessageInfo info);
    }
}
