// Stand-in for Photon.Pun.PhotonMessageInfo (the Photon PUN library is not here): who sent a message, when, for which view.
using Photon.Realtime;

namespace Photon.Pun
{
    public struct PhotonMessageInfo
    {
        public readonly Player Sender;
        public readonly PhotonView photonView;
        public readonly double SentServerTime;

        public PhotonMessageInfo(Player player, double sentServerTime, PhotonView view)
        {
            Sender = player;
            SentServerTime = sentServerTime;
            photonView = view;
        }
    }
}
