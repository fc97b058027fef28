/*
 * A configuration file type with no behaviour of its own. Both constructors pass the path or
 * FileInfo to the base reader.
 */
using System.IO;

namespace Script.General.Config
{
    public class AssetsConfig : ConfigurationFile
    {
        public AssetsConfig(string path) : base(path)
        {
        }
        
        public AssetsConfig(FileInfo currentFile) : base(currentFile)
        {
        }

    }
}
