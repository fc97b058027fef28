// Stand-in for Photon.Realtime.ReceiverGroup (the Photon client library is not here): who an event goes to.
namespace Photon.Realtime
{
    public enum ReceiverGroup : byte
    {
        Others = 0,
        All = 1,
        MasterClient = 2
    }
}
