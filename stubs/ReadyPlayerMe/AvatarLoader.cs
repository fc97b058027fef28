// Stand-in for ReadyPlayerMe.AvatarLoader (the Ready Player Me avatar SDK is not here): loads an avatar
// by URL: URL → metadata → model → import. The web is not reachable here, so a load by URL fails at the
// metadata download. Importing model bytes (ImportModel) makes the avatar's GameObject, empty since the
// glTF model importer is not here, and completes the load.
using System;
using UnityEngine;

namespace ReadyPlayerMe
{
    public class AvatarLoader
    {
        protected MetadataDownloader metadataDownloader = new MetadataDownloader();
        protected AvatarMetadata avatarMetadata;
        protected AvatarUri avatarUri;

        public bool SaveInProjectFolder { get; set; }

        public event EventHandler<CompletionEventArgs> OnCompleted;

        public void LoadAvatar(string url) => ProcessUrl(url);

        [Obsolete("Use LoadAvatar(url) and OnCompleted.")]
        public void LoadAvatar(string url, Action<GameObject> onAvatarImported, Action<GameObject, AvatarMetadata> onAvatarLoaded)
        {
            OnCompleted += (_, args) =>
            {
                onAvatarImported?.Invoke(args.Avatar);
                onAvatarLoaded?.Invoke(args.Avatar, args.Metadata);
            };
            LoadAvatar(url);
        }

        protected virtual void ProcessUrl(string url)
        {
            var processor = new UrlProcessor
            {
                SaveInProjectFolder = SaveInProjectFolder,
                OnFailed = Failed,
                OnCompleted = uri =>
                {
                    avatarUri = uri;
                    ProgressChanged(.1f, ProgressType.ProcessUrl);
                    DownloadMetadata();
                }
            };
            processor.Create(url);
        }

        protected void DownloadMetadata()
        {
            Failed(FailureType.MetadataDownloadError, $"Can't download the avatar metadata '{avatarUri.MetadataUrl}': the web is not reachable here.");
        }

        protected virtual void MetadataDownloaded(AvatarMetadata metadata)
        {
            avatarMetadata = metadata;
            ProgressChanged(.2f, ProgressType.Metadata);
            DownloadModel();
        }

        protected virtual void DownloadModel()
        {
            new AvatarDownloader { OnFailed = Failed, OnCompleted = ImportModel }
                .DownloadIntoFile(avatarUri.ModelUrl, avatarUri.Guid, avatarUri.LocalModelPath).Run();
        }

        protected void ImportModel(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                Failed(FailureType.ModelDownloadError, "The avatar model is empty.");
                return;
            }
            avatarMetadata ??= new AvatarMetadata();
            var avatar = new GameObject(string.IsNullOrEmpty(avatarUri.Guid) ? "Avatar" : avatarUri.Guid);
            PrepareAvatar(avatar);
            OnCompleted?.Invoke(this, new CompletionEventArgs { Avatar = avatar, Url = avatarUri.ModelUrl, Metadata = avatarMetadata });
        }

        protected virtual void PrepareAvatar(GameObject avatar)
        {
        }

        protected void ProgressChanged(float progress, ProgressType type)
        {
        }

        protected void Failed(FailureType type, string message)
        {
            Debug.LogError($"[AvatarLoader] {type}: {message}");
        }
    }
}
