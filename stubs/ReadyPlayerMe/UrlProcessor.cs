// Stand-in for ReadyPlayerMe.UrlProcessor (the Ready Player Me avatar SDK is not here): turns an avatar's
// model URL into its AvatarUri (web and local paths).
using System;
using System.IO;

namespace ReadyPlayerMe
{
    public class UrlProcessor
    {
        public bool SaveInProjectFolder;
        public Action<AvatarUri> OnCompleted;
        public Action<FailureType, string> OnFailed;

        public void Create(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                Fail(FailureType.UrlProcessError, "Invalid avatar URL: it is empty.");
                return;
            }
            CreateFromUrl(url.Trim());
        }

        protected virtual void CreateFromUrl(string url)
        {
            var uri = new AvatarUri { Guid = Path.GetFileNameWithoutExtension(url.Split('?')[0]), ModelUrl = url };
            string local = Path.Combine(DirectoryUtility.GetAvatarSaveDirectory(uri.Guid, SaveInProjectFolder), uri.Guid);
            uri.LocalModelPath = local + ".glb";
            uri.MetadataUrl = Path.ChangeExtension(url, ".json");
            uri.LocalMetadataPath = local + ".json";
            OnCompleted?.Invoke(uri);
        }

        protected void Fail(FailureType type, string message) => OnFailed?.Invoke(type, message);
    }
}
