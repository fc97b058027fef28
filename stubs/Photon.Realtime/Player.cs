// Stand-in for Photon.Realtime.Player (the Photon client library is not here): a client in a room. The
// single offline client is the only player: actor number 1 in a room, -1 outside.
using System.Linq;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber { get; internal set; }
        public bool IsLocal { get; }
        public string NickName { get; set; } = "";
        public object TagObject { get; set; }
        public Hashtable CustomProperties { get; } = new Hashtable();

        public bool IsMasterClient =>
            Pun.PhotonNetwork.CurrentRoom != null && Pun.PhotonNetwork.CurrentRoom.MasterClientId == ActorNumber;

        internal Player(int actorNumber, bool isLocal)
        {
            ActorNumber = actorNumber;
            IsLocal = isLocal;
        }

        /// <summary>Merges the given properties into this player's (a null value removes the key).</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null) return false;
            foreach (var entry in propertiesToSet.ToList())
            {
                if (entry.Value == null) CustomProperties.Remove(entry.Key);
                else CustomProperties[entry.Key] = entry.Value;
            }
            return true;
        }

        public override string ToString() => $"#{ActorNumber:00} '{NickName}'";
    }
}
