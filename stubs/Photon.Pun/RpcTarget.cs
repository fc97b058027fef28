// Stand-in for Photon.Pun.RpcTarget (the Photon PUN library is not here): who an RPC goes to.
namespace Photon.Pun
{
    public enum RpcTarget
    {
        All,
        Others,
        MasterClient,
        AllBuffered,
        OthersBuffered
    }
}
