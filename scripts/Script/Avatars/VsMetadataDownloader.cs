using System.IO;
using Newtonsoft.Json;
using ReadyPlayerMe;
using UnityEngine;

namespace Script.Avatars
{
    /// <summary>
    /// 
    /// This class is a copy of the ReadyPlayerMe Meta Data Downloader for runtime use.
    /// 
    /// </summary>
    public class VsMetadataDownloader : MetadataDownloader
    {
        private const string TAG = nameof(VsMetadataDownloader);
        
        /// <summary>
        /// Only filePath and folderPath are used, and saveInProject is ignored. The file is
        /// overwritten if it exists.
        /// </summary>
        public override void SaveToFile(AvatarMetadata metadata, string filePath, string folderPath, bool saveInProject)
        {
            VsDirectoryUtility.ValidateAvatarSaveDirectory(folderPath);
            var metadataJson = JsonConvert.SerializeObject(metadata);
            File.WriteAllText(filePath, metadataJson);
        }
    }
}
