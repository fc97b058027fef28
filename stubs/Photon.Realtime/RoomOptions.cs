// Stand-in for Photon.Realtime.RoomOptions (the Photon client library is not here): the options a room is created with.
namespace Photon.Realtime
{
    public class RoomOptions
    {
        public byte MaxPlayers;
        public bool CleanupCacheOnLeave = true;
    }
}
