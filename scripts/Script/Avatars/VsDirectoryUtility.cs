using System.IO;

namespace Script.Avatars
{
    /// <summary>
    /// 
    /// This class is a copy of the ReadyPlayerMe DirectoryUtility class adapted for
    /// runtime use of the assets.
    /// 
    /// </summary>
    public static class VsDirectoryUtility
    {
        public static string DefaultAvatarFolder { get; set; } = "Avatars";
        /// <summary>
        /// Creates the folder, including missing parents, if it does not already exist.
        /// </summary>
        public static void ValidateAvatarSaveDirectory(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        }
        
        /// <summary>
        /// The result is always under Assets/, whatever the runtime save path is.
        /// </summary>
        public static string GetRelativeProjectPath(string guid)
        {
            return "Assets/" + DefaultAvatarFolder + "/" + guid;
        }
    }
}
