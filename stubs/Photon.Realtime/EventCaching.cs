// Stand-in for Photon.Realtime.EventCaching (the Photon client library is not here): whether the room keeps an event for later joiners.
namespace Photon.Realtime
{
    public enum EventCaching : byte
    {
        DoNotCache = 0,
        AddToRoomCache = 4
    }
}
