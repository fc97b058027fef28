// Stand-in for Photon.Realtime.AppSettings (the Photon client library is not here): the server settings,
// kept only: the single offline client connects to no server.
namespace Photon.Realtime
{
    public class AppSettings
    {
        public string Server;
        public int Port;
        public bool UseNameServer = true;
        public string FixedRegion;
    }
}
