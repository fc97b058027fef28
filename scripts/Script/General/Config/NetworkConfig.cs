using System.IO;

namespace Script.General.Config
{
    /// <summary>
    /// A configuration file type with no members of its own. Its constructors forward the path or
    /// FileInfo.
    /// </summary>
    public class NetworkConfig : ConfigurationFile
    {
        public NetworkConfig(string path) : base(path)
        {
        }
        
        public NetworkConfig(FileInfo currentFile) : base(currentFile)
        {
        }
    }
}
