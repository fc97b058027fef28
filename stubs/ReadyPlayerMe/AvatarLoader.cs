// Stand-in for ReadyPlayerMe.AvatarLoader (the Ready Player Me avatar SDK is not here): loads an avatar
// by URL: URL → metadata → model → import. The web is not reachable here, so a load by URL fails at the
// metadata download. Importing model bytes (ImportModel) reads the binary glTF (.glb) node tree into the
// avatar's GameObjects (names, local transforms, a skinned or plain renderer where a node has a mesh: the
// meshes themselves are not rendered here), gives a full-bodied avatar its Animator (a half-bodied one has
// none), and completes the load.
using System;
using System.Text;
using Newtonsoft.Json.Linq;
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
            JObject gltf = ReadGlbJson(bytes);
            if (gltf == null)
            {
                Failed(FailureType.ModelDownloadError, "The avatar model is not a binary glTF (.glb) file.");
                return;
            }
            avatarMetadata ??= new AvatarMetadata();
            var avatar = new GameObject(string.IsNullOrEmpty(avatarUri.Guid) ? "Avatar" : avatarUri.Guid);
            var nodes = (JArray)gltf["nodes"] ?? new JArray();
            var scene = (JObject)gltf["scenes"]?[(int?)gltf["scene"] ?? 0];
            foreach (JToken root in (JArray)scene?["nodes"] ?? new JArray())
                CreateNode(nodes, (int)root, avatar.transform);
            PrepareAvatar(avatar);
            OnCompleted?.Invoke(this, new CompletionEventArgs { Avatar = avatar, Url = avatarUri.ModelUrl, Metadata = avatarMetadata });
        }

        /// <summary>The JSON chunk of a .glb (magic "glTF", then chunks of length, type and data), or null.</summary>
        private static JObject ReadGlbJson(byte[] bytes)
        {
            if (bytes.Length < 20 || Encoding.ASCII.GetString(bytes, 0, 4) != "glTF" || BitConverter.ToUInt32(bytes, 16) != 0x4E4F534A)
                return null;
            int length = (int)BitConverter.ToUInt32(bytes, 12);
            try { return JObject.Parse(Encoding.UTF8.GetString(bytes, 20, Math.Min(length, bytes.Length - 20))); }
            catch (Newtonsoft.Json.JsonException) { return null; }
        }

        /// <summary>A node and its children, from glTF's right-handed axes to the engine's left-handed ones (x mirrored).</summary>
        private static void CreateNode(JArray nodes, int index, Transform parent)
        {
            var node = (JObject)nodes[index];
            var go = new GameObject((string)node["name"] ?? "Node" + index);
            go.transform.SetParent(parent, false);
            if (node["translation"] is JArray t) go.transform.localPosition = new Vector3(-(float)t[0], (float)t[1], (float)t[2]);
            if (node["rotation"] is JArray r) go.transform.localRotation = new Quaternion((float)r[0], -(float)r[1], -(float)r[2], (float)r[3]);
            if (node["scale"] is JArray s) go.transform.localScale = new Vector3((float)s[0], (float)s[1], (float)s[2]);
            if (node["mesh"] != null)
            {
                if (node["skin"] != null) go.AddComponent<SkinnedMeshRenderer>();
                else go.AddComponent<MeshRenderer>();
            }
            foreach (JToken child in (JArray)node["children"] ?? new JArray())
                CreateNode(nodes, (int)child, go.transform);
        }

        protected virtual void PrepareAvatar(GameObject avatar)
        {
            if (avatarMetadata.BodyType == BodyType.FullBody) avatar.AddComponent<Animator>();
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
