// Stand-in for ExitGames.Client.Photon.DeserializeMethod (the Photon client library is not here): reads a custom type registered with PhotonPeer.RegisterType.
namespace ExitGames.Client.Photon
{
    public delegate object DeserializeMethod(byte[] serializedCustomObject);
}
