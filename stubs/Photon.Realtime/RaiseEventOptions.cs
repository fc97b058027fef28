// Stand-in for Photon.Realtime.RaiseEventOptions (the Photon client library is not here): the receivers and caching of a raised event.
namespace Photon.Realtime
{
    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
        public EventCaching CachingOption;
        public int[] TargetActors;
    }
}
