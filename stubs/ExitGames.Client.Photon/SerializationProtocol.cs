// Stand-in for ExitGames.Client.Photon.SerializationProtocol (the Photon client library is not here): the wire protocol setting, kept only.
namespace ExitGames.Client.Photon
{
    public enum SerializationProtocol
    {
        GpBinaryV16,
        GpBinaryV18
    }
}
