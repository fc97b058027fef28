// Stand-in for Photon.Pun.ServerSettings (the Photon PUN library is not here): holds the AppSettings, kept only.
using Photon.Realtime;

namespace Photon.Pun
{
    public class ServerSettings
    {
        public AppSettings AppSettings = new AppSettings();
    }
}
