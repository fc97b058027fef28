// Stand-in for ExitGames.Client.Photon.DebugLevel (the Photon client library is not here): a log level setting, kept only.
namespace ExitGames.Client.Photon
{
    public enum DebugLevel : byte
    {
        OFF = 0,
        ERROR = 1,
        WARNING = 2,
        INFO = 3,
        ALL = 5
    }
}
