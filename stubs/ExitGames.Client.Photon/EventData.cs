// Stand-in for ExitGames.Client.Photon.EventData (the Photon client library is not here): an event as received.
namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;
        public int Sender;
        public object CustomData;
    }
}
