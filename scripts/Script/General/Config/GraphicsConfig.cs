using System.IO;

namespace Script.General.Config
{
    /// <summary>
    /// A configuration file type adding nothing to its base. Both constructors forward the path or
    /// FileInfo.
    /// </summary>
    public class GraphicsConfig : ConfigurationFile
    {   
        public GraphicsConfig(string path) : base(path)
        {
        }
        
        public GraphicsConfig(FileInfo currentFile) : base(currentFile)
        {
        }

 
    }
}
