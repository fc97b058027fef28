// Stand-in for Photon.Realtime.DisconnectCause (the Photon client library is not here): why the client got disconnected.
namespace Photon.Realtime
{
    public enum DisconnectCause
    {
        None,
        DisconnectByClientLogic
    }
}
