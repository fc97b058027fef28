/*
 * Loads Ready Player Me avatars at runtime from a URL, from a saved avatar folder, or from a local
 * .glb model file. URL imports and local model imports also save the model, a metadata JSON and an
 * Extra.json holding the model URL. These go into a folder picked from the body type and the
 * outfit gender. A URL load goes through ProcessUrl, the metadata download, MetadataDownloaded
 * (which picks the folder and saves metadata), then DownloadModel, which ends in ImportModel.
 * Local loads read the bytes themselves and call ImportModel directly. m_mainPath is shared state:
 * choosing a folder overwrites it, and ProcessUrl hands it on as the saving path.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using ReadyPlayerMe;
using Script.General.Managers;
using UnityEngine;
using WebSocketSharp;

namespace Script.Avatars
{
    /// <summary>
    /// 
    /// /!\ This class is a copy of the AvatarLoader class of the ReadyPlayerMe SDK /!\
    /// /!\ It has been modified to be used during the Runtime.                    /!\
    /// 
    /// Loads avatar to the scene so that you can preview it.
    /// </summary>
    public class VsAvatarLoaderRuntime : AvatarLoader
    {
        /// <summary>
        /// Folder name used when the caller passes a null or empty name.
        /// </summary>
        private const string DefaultName = "NewAvatar";
        private const string MetaDataPath = "/metaData.json";
        /// <summary>
        /// Name of the avatar's own folder inside its body-type folder. It is set before loading
        /// starts and read in MetadataDownloaded.
        /// </summary>
        private string m_savingName = "";
        
        /// <summary>
        /// Latest URL processor. LastAvatarPath falls back to its last URL, and LoadExtras creates
        /// one if none exists so that it can record an Extra.json URL.
        /// </summary>
        private VsUrlProcessor m_currentLoadOperation = null;
        /// <summary>
        /// Base folder for saving. GetCorrectPathBasedOnGenderAndBodyType replaces it with the
        /// chosen avatar folder, and LoadAvatarFromLocalFile replaces it with the grandparent of
        /// the given folder.
        /// </summary>
        private string m_mainPath;
        private string m_importMaleFullBodyPath;
        private string m_importHalfBodyPath;
        private string m_importFemaleFullBodyPath;

        /// <summary>
        /// Set only by the local model import. ImportAvatarAndSaveAt clears it, so later reads fall
        /// back to the URL processor.
        /// </summary>
        private string m_lastAvatarPath = "";

        public string LastAvatarPath
        {
            get
            {
                // Order of preference: the URL recorded by a local model import, then the
                // processor's last URL, then null when no processor exists yet.
                if (!m_lastAvatarPath.IsNullOrEmpty()) return m_lastAvatarPath;
                return m_currentLoadOperation?.LastLoadedUrl;
            }
        }
        
        public VsAvatarLoaderRuntime(string mainPath, string maleFullBody, string femaleFullBody, string halfBody)
        {
            m_mainPath = mainPath;
            m_importFemaleFullBodyPath = femaleFullBody;
            m_importMaleFullBodyPath = maleFullBody;
            m_importHalfBodyPath = halfBody;
            
            // Replaces the base metadata downloader so that saving metadata creates the target
            // folder first.
            metadataDownloader = new VsMetadataDownloader();
        }
        
        /// <summary>
        /// Downloads an avatar from Ready Player Me based on URL given.
        /// </summary>
        /// <param name="url">URL of an avatar.</param>
        /// <param name="pathToSaveAs">Path to save the avatar</param>
        /// <param name="onAvatarImported">Callback to be invoked when avatar is imported and all work on the
        /// gameObject done.</param>
        /// <param name="onAvatarLoaded">Callback to be invoked when avatar is instantiated and contains Metadata of
        /// the avatar.</param>
        public void ImportAvatarAndSaveAt(string url, string pathToSaveAs, string nameToSaveAs, Action<GameObject> onAvatarImported = null, Action<GameObject, AvatarMetadata> onAvatarLoaded = null)
        {
            m_lastAvatarPath = "";
            // avatarMetadata is read when the event fires, not when the handler is added, so
            // onAvatarLoaded gets the metadata set during this load.
            OnCompleted += delegate(object _, CompletionEventArgs args)
            {
                onAvatarImported?.Invoke(args.Avatar);
                onAvatarLoaded?.Invoke(args.Avatar, avatarMetadata);
            };
            // For example, a null name saves under the NewAvatar folder.
            m_savingName = nameToSaveAs.IsNullOrEmpty() ? DefaultName : nameToSaveAs;
            LoadAvatar(url);
        }
        
        /// <summary>
        /// Import the avatar from a local file. The file needs to have a .glb extension.
        /// The path needs to point toward the directory that has the .glb file
        /// </summary>
        /// <param name="path"></param>
        /// <param name="onAvatarImported"></param>
        /// <param name="onAvatarLoaded"></param>
        public void LoadAvatarFromLocalFile(string path, Action<GameObject> onAvatarImported = null, Action<GameObject, AvatarMetadata> onAvatarLoaded = null)
        {
            if (path.IsNullOrEmpty())
            {
                Debug.LogError("[AVATAR RPM] Loading during runtime from localFile : Path is null or empty");
                return;
            }
            OnCompleted += delegate(object _, CompletionEventArgs args)
            {
                onAvatarImported?.Invoke(args.Avatar);
                onAvatarLoaded?.Invoke(args.Avatar, avatarMetadata);
            };

            // The path is split on the system's directory separator. Dropping the last two segments makes the main
            // path the grandparent of the given folder. For example, "C:\A\B\C" gives "C/A".
            var splittedString = path.Split(Path.DirectorySeparatorChar);
            // A trailing separator adds an empty last segment: "C:\A\B\" drops "B" and "" and
            // keeps "C:\A" as the main path.
            int correctNumberOfElements = splittedString.Length - 2;
            int startIndex = 0;
            string[] correctedString = splittedString.SubArray(startIndex, correctNumberOfElements);

            if (Sirenix.Utilities.LinqExtensions.IsNullOrEmpty(correctedString))
            {
                Debug.LogError("[AVATAR RPM] Loading during runtime from localFile : corrected split string is " +
                               "null or empty");
                return;
            }
            
            // Segments are joined with forward slashes whatever the platform's separator is.
            m_mainPath = correctedString[0];
            for (int i = 1; i < correctedString.Length; i++)
            {
                m_mainPath = m_mainPath + "/" + correctedString[i];
            }

            // GetFiles lists only the top level of the folder; subfolders are not searched.
            var dirInfo = new DirectoryInfo(path);
            var files = dirInfo.GetFiles();

            // This check only logs; the .glb search runs whatever the file count is.
            if (files.Length == 2)
            {
                Debug.Log("[DEBUG AVATARS] On Loading local file :: 2 files were found, " +
                             "which is good");
            }

            string glbPath = "";
            // The first .glb in the listing is used, and GetFiles does not promise any order.
            foreach (var file in files)
            {
                if (file.Extension == ".glb")
                {
                    glbPath = file.FullName;
                    break;
                }
            }

            if (RvUtil.IsEmpty(glbPath))
            {
                Debug.LogError("[DEBUG AVATAR] Error while getting local .glb file");
                return;
            }

            byte[] data = ReadFileData(glbPath);
            var metaDataPath = path + MetaDataPath;
            // Records the avatar's URL on the URL processor from Extra.json, or from one built
            // from the folder, so LastAvatarPath can report it after a local load.
            LoadExtras(path);
            
            // Without a metaData.json the avatar starts from a fresh AvatarMetadata; PrepareAvatar
            // fills in body type and gender when either is None.
            if (File.Exists(metaDataPath))
            {
                avatarMetadata = metadataDownloader.LoadFromFile(metaDataPath);
            }
            else
            {
                avatarMetadata = new AvatarMetadata();
            }
            
            // Goes straight to model import, so the URL and download steps of the base loader are
            // skipped.
            ImportModel(data);
        }

        public void ImportAvatarFromLocalModelFileAndSaveAt(string modelPath, string pathToSaveAs, 
            string nameToSaveAs, Action<GameObject> onAvatarImported = null, 
            Action<GameObject, AvatarMetadata> onAvatarLoaded = null)
        {
            if (RvUtil.IsEmpty(modelPath))
            {
                Debug.LogError("[AvatarLoader] local path is empty. Can't import avatar.");
                return;
            }

            if (!File.Exists(modelPath))
            {
                Debug.LogError("[AvatarLoader] No file found at " + modelPath + ". Can't import avatar.");
                return;
            }

            var modelFileInfo = new FileInfo(modelPath);
            // The comparison is case-sensitive, so a file ending in ".GLB" is rejected.
            if (!modelFileInfo.Extension.Equals(".glb"))
            {
                Debug.LogError("[AvatarLoader] Wrong extension of " + modelPath + ". Expected '.glb' but is " + 
                               modelFileInfo.Extension + ". Can't import avatar.");
                return;
            }
            
            Action<GameObject> upgradedOnAvatarImported = delegate(GameObject avatar)
            {
                onAvatarImported?.Invoke(avatar);
            };

            Action<GameObject, AvatarMetadata> upgradedOnAvatarLoaded = 
                delegate(GameObject avatar, AvatarMetadata metadata)
                {
                    // avatarMetadata was set from the model by the OnCompleted handler just before
                    // this runs. Picking the folder also overwrites m_mainPath.
                    var dirPath = GetCorrectPathBasedOnGenderAndBodyType(avatarMetadata, nameToSaveAs);

                    // "abc123.glb" gives the GUID "abc123". A name without a dot has one part, so
                    // the avatar is destroyed and onAvatarLoaded is never called.
                    var splittedFileName = modelFileInfo.Name.Split('.');
                    if (splittedFileName.Length < 2)
                    {
                        Debug.LogError("[AvatarLoader] Importing from local file. File " + modelFileInfo.Name
                                                                                      + " has a wrong format of name.");
                        VS.Util.GameObjectUtil.Destroy(avatar);
                        return;
                    }
                    avatarUri.Guid = splittedFileName[0];
                    var localPath = dirPath + "/" + avatarUri.Guid;
                    avatarUri.LocalMetadataPath = dirPath + MetaDataPath;
                    avatarUri.LocalModelPath = localPath + ".glb";
                    // The model URL is rebuilt from the file name as a Ready Player Me avatar
                    // address, and is kept as LastAvatarPath.
                    avatarUri.ModelUrl = "https://api.readyplayer.me/v1/avatars/" + modelFileInfo.Name;

                    m_lastAvatarPath = avatarUri.ModelUrl;
                    
                    // If any of the three saves fails, for example File.Copy finding a file
                    // already at the target, the error is written to the console and
                    // onAvatarLoaded still runs.
                    try
                    {
                        metadataDownloader.SaveToFile(metadata, avatarUri.LocalMetadataPath, dirPath,
                            base.SaveInProjectFolder);
                        SaveExtras(avatarUri, dirPath);
                        File.Copy(modelFileInfo.FullName, avatarUri.LocalModelPath);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                    
                    onAvatarLoaded?.Invoke(avatar, metadata);
                };

            // Metadata is always worked out from the imported model here, since a lone model file
            // brings none with it.
            OnCompleted += delegate(object _, CompletionEventArgs args)
            {
                upgradedOnAvatarImported?.Invoke(args.Avatar);
                avatarMetadata = CreateMetaDataBasedOnModel(args.Avatar);
                upgradedOnAvatarLoaded?.Invoke(args.Avatar, avatarMetadata);
            };

            var data = ReadFileData(modelPath);
            ImportModel(data);
        }

        [Obsolete]
        public void ImportAvatarAndDontSave(string url, Action<GameObject> onAvatarImported = null, 
            Action<GameObject, AvatarMetadata> onAvatarLoaded = null)
        {
            LoadAvatar(url, onAvatarImported, onAvatarLoaded);
        }

        public static void LoadFromLocalPath(string path, Action<GameObject> onAvatarImported = null, 
            Action<GameObject, AvatarMetadata> onAvatarLoaded = null)
        {
            // Empty folders are enough here, because the local load rebuilds m_mainPath from the
            // given path and saves nothing.
            VsAvatarLoaderRuntime tmp = new VsAvatarLoaderRuntime("", "", "", "");
            tmp.LoadAvatarFromLocalFile(path, onAvatarImported, onAvatarLoaded);
        }

        public static void LoadFromUrlAndDontSave(string url, Action<GameObject> onAvatarImported = null, 
            Action<GameObject, AvatarMetadata> onAvatarLoaded = null)
        {
            var root = Application.streamingAssetsPath;
            var tempDir = root + "/Temp";

            // All three body-type folders point at Temp, so the download lands in a folder of its
            // own, streamingAssets/Temp/DistantUsersAvatar<unique id>, and DontKeepFile deletes it
            // after completion without touching another load's files.
            VsAvatarLoaderRuntime loaderRuntime = new VsAvatarLoaderRuntime(root, tempDir, tempDir, 
                tempDir);
            // Passed on to the URL processor and to metadata saving.
            loaderRuntime.SaveInProjectFolder = false;
            
            loaderRuntime.OnCompleted += delegate(object sender, CompletionEventArgs args)
            {
                onAvatarImported?.Invoke(args.Avatar);
                var metadata = loaderRuntime.avatarMetadata;
                onAvatarLoaded?.Invoke(args.Avatar, metadata);
                // Runs after both callbacks, so the downloaded files are deleted as soon as they
                // return.
                loaderRuntime.DontKeepFile();
            };

            // The "N" format gives 32 hex digits without hyphens, so each call gets its own folder
            // name.
            loaderRuntime.m_savingName = "DistantUsersAvatar" + Guid.NewGuid().ToString("N");
            loaderRuntime.LoadAvatar(url);
        }

        protected override void ProcessUrl(string url)
        {
            // A new processor for each URL keeps LastLoadedUrl tied to this load. Its OnCompleted
            // continues the chain by downloading metadata.
            m_currentLoadOperation = new VsUrlProcessor();
            m_currentLoadOperation.SavingPath = m_mainPath;
            m_currentLoadOperation.SaveInProjectFolder = SaveInProjectFolder;
            m_currentLoadOperation.OnFailed = Failed;
            m_currentLoadOperation.OnCompleted = delegate(AvatarUri uri)
            {
                avatarUri = uri;
                // Progress runs 0.1 after the URL, 0.2 after the metadata, and then 0.2 to 0.55
                // while the model downloads.
                ProgressChanged(.1f, ProgressType.ProcessUrl);
                DownloadMetadata();
            };
            m_currentLoadOperation.Create(url);
        }

        protected override void PrepareAvatar(GameObject avatar)
        {
            // Metadata whose body type or gender is None is filled in from the model, with
            // LastModified set to the current time, before the base preparation runs.
            if (avatarMetadata.BodyType == BodyType.None || avatarMetadata.OutfitGender == OutfitGender.None)
            {
                avatarMetadata.BodyType = (AvatarManager.IsAvatarFullBody(avatar)) ?
                    BodyType.FullBody : BodyType.HalfBody;
                avatarMetadata.OutfitGender = (AvatarManager.GetGenderByEvaluatingTheAvatar(avatar));
                avatarMetadata.LastModified = DateTime.Now;
            }
            
            base.PrepareAvatar(avatar);
        }

        protected override void DownloadModel()
        {
            var downloader = new AvatarDownloader
            {
                OnFailed = Failed,
                OnProgressChanged = delegate(float progress)
                {
                    // Maps download progress from 0–1 to 0.2–0.55; halfway through gives 0.5 *
                    // 0.35 + 0.2 = 0.375.
                    ProgressChanged(progress * .35f + .2f, ProgressType.ModelDownload);
                },
                OnCompleted = ImportModel
            };
            // The model is written straight to the local .glb path chosen in MetadataDownloaded.
            // When the download completes it goes to ImportModel.
            downloader.DownloadIntoFile(avatarUri.ModelUrl, avatarUri.Guid, avatarUri.LocalModelPath).Run();
        }

        private byte[] ReadFileData(string modelPath)
        {
            using (FileStream modelFile = new FileStream(modelPath, FileMode.Open, FileAccess.Read))
            {
                // The cast to int limits this to files under 2 GB. Reads repeat until the whole
                // buffer is filled.
                int fileLength = (int) modelFile.Length;
                byte[] fileData = new byte[modelFile.Length];
                Script.Util.StreamUtil.ReadFully(modelFile, fileData, fileLength);
                return fileData;
            }
        }

        protected override void MetadataDownloaded(AvatarMetadata metadata)
        {
            ProgressChanged(.2f, ProgressType.Metadata);
            avatarMetadata = metadata;
            // The folder is the body-type folder plus m_savingName; for example, feminine
            // full-body metadata with the default name gives the female full-body folder plus
            // "/NewAvatar". It holds the GUID-named .glb, metaData.json and Extra.json.
            var dirPath = GetCorrectPathBasedOnGenderAndBodyType(metadata, m_savingName);
            var localPath = dirPath + "/" + avatarUri.Guid;
            avatarUri.LocalMetadataPath = dirPath + MetaDataPath;
            avatarUri.LocalModelPath = localPath + ".glb";

            // SaveToFile creates the folder. SaveExtras relies on it existing and only logs a
            // write error.
            metadataDownloader.SaveToFile(metadata, avatarUri.LocalMetadataPath, dirPath, SaveInProjectFolder);
            DownloadModel();
            SaveExtras(avatarUri, dirPath);
        }

        private void SaveExtras(AvatarUri newUri, string path)
        {
            var dirPath = path + "/Extra.json";
            var avatarExtra = new AvatarManager.AvatarIdentifier
            {
                AvatarUrl = newUri.ModelUrl
            };

            var json = JsonUtility.ToJson(avatarExtra);
            
            try
            {
                File.WriteAllText(dirPath, json);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        private void LoadExtras(string path)
        {
            var dirPath = path + "/Extra.json";
            var avatarExtra = new AvatarManager.AvatarIdentifier();

            if (!File.Exists(dirPath))
            {
                if (Directory.Exists(path))
                {
                    // Without Extra.json, the avatar manager builds one from the folder's
                    // contents, and its result is recorded on the processor.
                    var test = AvatarManager.CreateExtraBasedOnModelIfNotPresent(new DirectoryInfo(path), dirPath);
                    if (m_currentLoadOperation is null)
                        m_currentLoadOperation = new VsUrlProcessor();
                    m_currentLoadOperation.CreateFromExtra(test);
                }
                else
                {
                    Debug.LogError("[VsAvatarLoader] Trying to load extras at " + dirPath + " but no folder " +
                                   "exists at " + path + ".");
                }

                return;
            }
            
            // Unreadable or malformed JSON is only written to the console; the load goes on
            // without a recorded URL.
            try
            {
                var json = File.ReadAllText(dirPath);
                avatarExtra = JsonUtility.FromJson<AvatarManager.AvatarIdentifier>(json);
                
                if (m_currentLoadOperation is null)
                    m_currentLoadOperation = new VsUrlProcessor();
                
                m_currentLoadOperation.CreateFromExtra(avatarExtra.AvatarUrl);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            
        }

        private AvatarMetadata CreateMetaDataBasedOnModel(GameObject avatar)
        {
            return new AvatarMetadata
            {
                BodyType = (AvatarManager.IsAvatarFullBody(avatar)) ?
                    BodyType.FullBody : BodyType.HalfBody,
                OutfitGender = (AvatarManager.GetGenderByEvaluatingTheAvatar(avatar)),
                LastModified = DateTime.Now
            };
        }

        /// <summary>
        /// Outfit gender picks the male or female full-body folder. Half-body always uses the
        /// half-body folder, and None is handled like masculine. The name is then appended and the
        /// result is stored in m_mainPath. Neutral appends the name to the current m_mainPath, so
        /// after a call that gave "X/NewAvatar" it yields "X/NewAvatar/NewAvatar". Any other gender
        /// value throws ArgumentOutOfRangeException.
        /// </summary>
        private string GetCorrectPathBasedOnGenderAndBodyType(AvatarMetadata metadata, string name)
        {
            var correctPath = m_mainPath;
            switch (metadata.OutfitGender)
            {
                case OutfitGender.None:
                {
                    Debug.Log("[DEBUG] RPM : half-body detected. No gender linked to half-body type yet.");
                    correctPath = (metadata.BodyType == BodyType.FullBody) ?
                        m_importMaleFullBodyPath : m_importHalfBodyPath;
                    goto case OutfitGender.Neutral;
                }
                case OutfitGender.Masculine:
                    correctPath = (metadata.BodyType == BodyType.FullBody) ?
                        m_importMaleFullBodyPath : m_importHalfBodyPath;
                    goto case OutfitGender.Neutral;
                case OutfitGender.Feminine:
                    correctPath = (metadata.BodyType == BodyType.FullBody) ?
                        m_importFemaleFullBodyPath : m_importHalfBodyPath;
                    goto case OutfitGender.Neutral;
                case OutfitGender.Neutral:
                    correctPath = correctPath + "/" + name;
                    m_mainPath = correctPath;
                    return m_mainPath;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// To not keep a file created from a local version, after using it.
        /// We use this method to destroy the newly created file used in the "LocalFile".
        /// We destroy the file by deleting the folder in which it is put.
        /// </summary>
        private void DontKeepFile()
        {
            // Removes the model's whole folder, with its metadata and Extra.json, or just the file
            // if no folder exists. Nothing happens when there is no model file.
            var fileInfo = new FileInfo(avatarUri.LocalModelPath);
            if (fileInfo.Exists)
            {
                var parentFolder = fileInfo.Directory;
                if (parentFolder != null && parentFolder.Exists)
                    parentFolder.Delete(true);
                else
                    fileInfo.Delete();
            }
        }

        /// <summary>
        /// Called when avatar is imported on the main thread with all the operations on the GameObject performed.
        /// </summary>
        protected void OnImportFinished(GameObject avatar)
        {
            Debug.Log("Import finished");
        }
    }
}
