// Stand-in for ExitGames.Client.Photon.SendOptions (the Photon client library is not here): how an event is sent.
namespace ExitGames.Client.Photon
{
    public struct SendOptions
    {
        public bool Reliability;
    }
}
