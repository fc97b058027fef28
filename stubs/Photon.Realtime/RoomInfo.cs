// Stand-in for Photon.Realtime.RoomInfo (the Photon client library is not here): a room as the lobby lists it.
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public class RoomInfo
    {
        public string Name { get; }
        public virtual int PlayerCount { get; protected set; }
        public byte MaxPlayers { get; protected set; }
        public Hashtable CustomProperties { get; } = new Hashtable();

        public RoomInfo(string name, byte maxPlayers, int playerCount, Hashtable customProperties)
        {
            Name = name;
            MaxPlayers = maxPlayers;
            PlayerCount = playerCount;
            if (customProperties != null)
                foreach (var entry in customProperties) CustomProperties[entry.Key] = entry.Value;
        }

        public override string ToString() => $"Room: '{Name}' {PlayerCount}/{MaxPlayers} players";
    }
}
