/*
 * Finds the documents imported into the current session and prepares them for use. It sorts the
 * file paths in the import folder into image, sound, video and PDF lists by extension, requests a
 * vignette for each one, and then loads annotation sprites from the imported and internal folders.
 * Initialized becomes true only when that sprite load calls back through
 * OnFileLoaderManagerInitialized. Audio clips are loaded on demand with UnityWebRequest and shared
 * through a reference-counted dictionary, so each GetClipAndAddUsage call should be matched by one
 * RemoveClipUsage call.
 */
using System;
using System.Collections.Generic;
using Script.AbstractClasses;
using Script.Interfaces;
using Script.Tools.Import;
using Script.Util;
using System.IO;
using System.Threading.Tasks;
using Script.Tools.Annotation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace Script.General.Managers
{
    /// <summary>
    /// Pairs a loaded clip with its current number of users. Because this is a struct, the
    /// dictionary hands out copies, so both callers write the changed value back into the
    /// dictionary after IncrementUse or DecrementUse.
    /// </summary>
    struct AudioClipUsage
    {
        public AudioClip Clip;
        public int UseCount;

        public AudioClipUsage(AudioClip audioClip)
        {
            this.Clip = audioClip;
            // The count starts at zero. GetClipAndAddUsage increments it right after loading, so
            // the first caller holds a count of 1.
            this.UseCount = 0;
        }

        public void IncrementUse()
        {
            this.UseCount += 1;
        }

        public void DecrementUse()
        {
            this.UseCount -= 1;
        }
    }

    [Serializable]
    /*
     * Description: Manage the loading of import files in ViSu for app and in the editor
     * also serve as a gateway to check import files path before importing with documentImportManager
     */
    public class FileLoaderManager : VSGenericManager
    {
        /// <summary>
        /// Set by the first Initialize call. Any later instance finds it already set, calls Destroy
        /// and stops.
        /// </summary>
        public static FileLoaderManager Instance;

        // Imported files path
        public List<string> ImportedPdfPath = new List<string>();
        public List<string> ImportedVideoPath = new List<string>();
        public List<string> ImportedImagesPath = new List<string>();
        public List<string> ImportedSoundPath = new List<string>();

        //Helper class to load sound content

        
        private Dictionary<string, AudioClipUsage> m_audioClipDictionnary = new Dictionary<string, AudioClipUsage>();

        private GlobalManager m_globalParameters;

        //External listeners

        public static UnityAction ImportListUpdated;

        /// <summary>
        /// Initialize adds a handler that sets Initialized. The handler runs once the first sprite
        /// load finishes.
        /// </summary>
        public UnityAction OnFileLoaderManagerInitialized;


        public FileLoaderManager(GlobalManager manager)
        {
            m_globalParameters = manager;
            m_globalParameters.Register(this);
        }

        /**
         * Fills ImportedPath lists with files path contained in the import folder
         */
        public override void Initialize()
        {
            // Guard against duplicates: a second manager only resets its own Initialized flag and
            // loads nothing.
            if (Instance)
            {
                Destroy();
                return;
            }

            Instance = this;

            // This must be subscribed before the sprite load starts, so that the completion
            // callback marks the manager as initialized.
            OnFileLoaderManagerInitialized += () => { Initialized = true; };

            // The path lists must be filled first, because InitVignettes walks them.
            LoadImportedDocumentsPath();
            // Every later ImportListUpdated event reloads the sprites through the parameterless
            // overload, which passes no completion callback.
            ImportListUpdated += GetAllImportedImagesSprites;
            
            InitVignettes();
            
            GetAllImportedImagesSprites(ExecuteFileLoaderEndOfInit);
        }

        private void ExecuteFileLoaderEndOfInit()
        {
            OnFileLoaderManagerInitialized?.Invoke();
        }

        /// <summary>
        /// Requests one import-document vignette per path with a null second argument, going
        /// through images, then PDFs, then videos, then sounds.
        /// </summary>
        private void InitVignettes()
        {
            foreach (string path in ImportedImagesPath)
            {
                DocumentStruct docs = new DocumentStruct {FilePath = path, Type = DocumentType.Image};
                GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.ImportDocument, null, docs);
            }
            
            foreach (string path in ImportedPdfPath)
            {
                DocumentStruct docs = new DocumentStruct {FilePath = path, Type = DocumentType.Pdf};
                GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.ImportDocument, null, docs);
            }
            
            foreach (string path in ImportedVideoPath)
            {
                DocumentStruct docs = new DocumentStruct {FilePath = path, Type = DocumentType.Video};
                GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.ImportDocument, null, docs);
            }
            
            foreach (string path in ImportedSoundPath)
            {
                DocumentStruct docs = new DocumentStruct {FilePath = path, Type = DocumentType.Sound};
                GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.ImportDocument, null, docs);
            }
        }

        private void LoadImportedDocumentsPath()
        {
            // Only the top-level files of the folder are read. The extension is lowercased, so
            // "Scan.JPG" yields ".jpg" and goes to the image list; files with any other extension
            // are skipped.
            DirectoryInfo info = new DirectoryInfo(GlobalManager.Instance.SessionManager.GetImportedDocumentsFolder());
            
            foreach (FileInfo file in info.GetFiles())
            {
                switch (file.Extension.ToLower())
                {
                    case ".png":
                    case ".jpg":
                        ImportedImagesPath.Add(file.FullName);
                        break;
                    case ".mp3":
                    case ".wav":
                        ImportedSoundPath.Add(file.FullName);
                        break;
                    case ".mp4":
                    case ".avi":
                        ImportedVideoPath.Add(file.FullName);
                        break;
                    case ".pdf":
                        ImportedPdfPath.Add(file.FullName);
                        break;
                }
            }
        }

        /// <summary>
        /// Unlike LoadImportedDocumentsPath, this also scans the internal documents folder (called
        /// with false) and filters with the IsJPG and IsPNG helpers rather than a switch on the
        /// extension.
        /// </summary>
        public List<FileInfo> GetAllImportedImagesPaths()
        {
            List<FileInfo> fileInfos = new List<FileInfo>();

            List<DirectoryInfo> listDirectory = new List<DirectoryInfo>();

            listDirectory.Add(new DirectoryInfo(GlobalManager.Instance.SessionManager.GetImportedDocumentsFolder()));
            listDirectory.Add(new DirectoryInfo(GlobalManager.Instance.SessionManager.GetInternalDocumentsFolderPath(false)));

            foreach (DirectoryInfo directoryInfo in listDirectory)
            {
                foreach (FileInfo file in directoryInfo.GetFiles())
                {
                    if (file.IsJPG() || file.IsPNG())
                    {
                        fileInfos.Add(file);
                    }
                }
            }

            return fileInfos;
        }

        /// <summary>
        /// This overload has the parameterless UnityAction shape, which lets it be subscribed to
        /// ImportListUpdated.
        /// </summary>
        private void GetAllImportedImagesSprites()
        {
            GetAllImportedImagesSprites(null);
        }
        private void GetAllImportedImagesSprites(UnityAction actionOnLoad)
        {
            AnnotationImages.LoadAnnotationsImportedImages(GetAllImportedImagesPaths().ToArray(), actionOnLoad);
        }

        /// <summary>
        /// Only resets the Initialized flag. Initialize also calls this on a duplicate instance.
        /// </summary>
        public override void Destroy()
        {
            Initialized = false;
        }
        /// <summary>
        /// Loads the clip the first time it is requested, then increments its count and returns it.
        /// For example, the first call loads the clip and sets the count to 1, and a second call
        /// returns the same clip with the count at 2. Returns null if loading failed. filename
        /// should be a full path, because LoadAudio stores the clip under FileInfo.FullName and the
        /// lookup here uses filename as given.
        /// </summary>
        public async Task<AudioClip> GetClipAndAddUsage(string filename)
        {
            FileInfo file = new FileInfo(filename);
            if (!m_audioClipDictionnary.ContainsKey(filename))
            {
                await LoadAudio(file);
            }

            if (m_audioClipDictionnary.ContainsKey(filename))
            {
                AudioClipUsage usage = m_audioClipDictionnary[filename];
                usage.IncrementUse();
                m_audioClipDictionnary[filename] = usage;
                return usage.Clip;
            }

            return null;
        }

        private async Task LoadAudio(FileInfo file)
        {
            // An ".mp3" extension, in any letter case, is requested as MPEG; every other extension is
            // requested as WAV.
            AudioType type = (file.Extension.ToLower() == ".mp3" ? AudioType.MPEG : AudioType.WAV);
            // The local path is turned into a file URI so that UnityWebRequest can read it from
            // disk.
            UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(new System.Uri(file.FullName).AbsoluteUri, type);
            await request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                // On failure nothing is stored, so GetClipAndAddUsage finds no entry and returns
                // null. On success any existing entry for the path is replaced with a new one
                // whose count is zero.
                m_audioClipDictionnary[file.FullName] = new AudioClipUsage(DownloadHandlerAudioClip.GetContent(request));
            }
        }

        /// <summary>
        /// Filenames that are not in the dictionary are ignored. Once the count drops to zero or
        /// below, the entry is removed, and the next GetClipAndAddUsage call loads the clip again.
        /// For example, two users followed by two removals leaves a count of 0, and the entry is
        /// removed.
        /// </summary>
        public void RemoveClipUsage(string filename)
        {
            if (m_audioClipDictionnary.ContainsKey(filename))
            {
                AudioClipUsage usage = m_audioClipDictionnary[filename];
                usage.DecrementUse();
                m_audioClipDictionnary[filename] = usage;
                if (m_audioClipDictionnary[filename].UseCount <= 0)
                {
                    m_audioClipDictionnary.Remove(filename);
                }
            }
        }
    }
}
