using System.IO;

namespace Script.General.Config
{
    /// <summary>
    /// A configuration file type with no extra behaviour. Its constructors forward the path or
    /// FileInfo to the base.
    /// </summary>
    public class UserConfig : ConfigurationFile
    {
        public UserConfig(string path) : base(path)
        {
        }
        
        public UserConfig(FileInfo currentFile) : base(currentFile)
        {
        }
    }
}
