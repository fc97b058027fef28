// Stand-in for Photon.Pun.IPunObservable (the Photon PUN library is not here): a component that writes and reads its state through a PhotonStream.
namespace Photon.Pun
{
    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }
}
