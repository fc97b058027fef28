// Stand-in for Photon.Realtime.LoadBalancingPeer (the Photon client library is not here): the client's peer.
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public class LoadBalancingPeer : PhotonPeer
    {
    }
}
