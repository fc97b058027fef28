// Stand-in for Photon.Realtime.Room (the Photon client library is not here): the room the single offline
// client is in, held locally; the client that created it is its master client.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public class Room : RoomInfo
    {
        private readonly Dictionary<int, Player> m_players = new Dictionary<int, Player>();
        private string[] m_propertiesListedInLobby = new string[0];

        public int MasterClientId { get; internal set; }
        public Dictionary<int, Player> Players => m_players;
        public override int PlayerCount => m_players.Count;

        internal Room(string name, RoomOptions options) : base(name, options?.MaxPlayers ?? 0, 0, null)
        {
        }

        internal void AddPlayer(Player player) => m_players[player.ActorNumber] = player;
        internal void RemovePlayer(Player player) => m_players.Remove(player.ActorNumber);

        public Player GetPlayer(int actorNumber) => m_players.TryGetValue(actorNumber, out Player player) ? player : null;

        /// <summary>Merges the given properties into the room's (a null value removes the key).</summary>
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

        public bool SetPropertiesListedInLobby(string[] listedProperties)
        {
            m_propertiesListedInLobby = listedProperties ?? new string[0];
            return true;
        }

        /// <summary>The room as the lobby shows it: only the properties listed in the lobby.</summary>
        internal RoomInfo ToLobbyInfo()
        {
            var listed = new Hashtable();
            foreach (string key in m_propertiesListedInLobby.Where(CustomProperties.ContainsKey))
                listed[key] = CustomProperties[key];
            return new RoomInfo(Name, MaxPlayers, PlayerCount, listed);
        }
    }
}
