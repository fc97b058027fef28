// Stand-in for ExitGames.Client.Photon.SerializeMethod (the Photon client library is not here): writes a custom type registered with PhotonPeer.RegisterType.
namespace ExitGames.Client.Photon
{
    public delegate byte[] SerializeMethod(object customObject);
}
