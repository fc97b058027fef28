// Stand-in for UnityEngine.Networking.DownloadHandler (the Unity engine is not here): what a web request received.
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; private set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);

        /// <summary>Keeps the bytes; returns a problem with them, or null.</summary>
        internal virtual string Receive(byte[] bytes)
        {
            data = bytes;
            return null;
        }
    }
}
