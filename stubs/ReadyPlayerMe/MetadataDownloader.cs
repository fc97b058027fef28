// Stand-in for ReadyPlayerMe.MetadataDownloader (the Ready Player Me avatar SDK is not here): reads and
// writes an avatar's metadata as JSON files (nothing is downloaded here).
using System.IO;
using Newtonsoft.Json;

namespace ReadyPlayerMe
{
    public class MetadataDownloader
    {
        public virtual void SaveToFile(AvatarMetadata metadata, string filePath, string folderPath, bool saveInProject)
        {
            Directory.CreateDirectory(folderPath);
            File.WriteAllText(filePath, JsonConvert.SerializeObject(metadata));
        }

        public AvatarMetadata LoadFromFile(string path) =>
            JsonConvert.DeserializeObject<AvatarMetadata>(File.ReadAllText(path)) ?? new AvatarMetadata();
    }
}
