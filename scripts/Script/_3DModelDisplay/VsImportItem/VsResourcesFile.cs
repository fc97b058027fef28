using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Script.Formation.Data;
using Script.General.Managers;
using Script.Segmentation;
using UnityEngine;
using VS.Util;

namespace Script._3DModelDisplay.VsImportItem
{
    /// <summary>
    /// One resources folder (the project's own, a shared folder or a training package), described
    /// by its "resources.vsres" file: an id, a display name and, per kind of data, the sub-folders
    /// that hold it ("Key::value" lines). It keeps in memory the folder's model table (the items of
    /// "resources_instances.msz"), the models, segmentations, documents, audio files and trainings
    /// read from it, and the folder's lock file, which lets one user at a time write to a shared
    /// folder.
    /// </summary>
    public class VsResourcesFile : IDisposable
    {
        public enum DataType { InternalObjects, InternalDocuments, Formations }

        public const string FILE_NAME = "resources.vsres";
        private const string MODEL_TABLE_NAME = "resources_instances.msz";
        private const string LOCK_FILE_NAME = "resources.lock";
        private const string UUID_KEY = "Uuid";
        private const string NAME_KEY = "Name";
        private const int LOCK_POLLING_MS = 5000;

        /// <summary>Raised when a model is added to a folder.</summary>
        public static event Action OnAddImportItem;
        /// <summary>Raised when this user takes or loses a folder's lock.</summary>
        public static event Action OnLockChange;

        /// <summary>This program's mark in the lock files it writes.</summary>
        private static readonly string s_lockOwner = $"{Environment.MachineName}|{Environment.UserName}|{Guid.NewGuid()}";

        private DirectoryInfo m_directory;
        private FileInfo m_file;
        private string m_uuid;
        private string m_name;
        private bool m_authToWrite;
        private DateTime m_lastTimeInstanceUpdate;
        private Timer m_lockWatcher;
        private readonly Dictionary<DataType, List<string>> m_dataTypePaths = new Dictionary<DataType, List<string>>();

        /// <summary>Every model read from the folder, by origin path.</summary>
        public Dictionary<string, List<VsImportItem>> VsImportItemsDictionary { get; } = new Dictionary<string, List<VsImportItem>>();
        /// <summary>The model table: one model per origin path.</summary>
        public Dictionary<string, VsImportItem> ModelImportedInDeDataBaseDictionary { get; } = new Dictionary<string, VsImportItem>();

        private readonly List<VsImportItem> m_userModels = new List<VsImportItem>();
        private readonly List<VsImportItem> m_nonUserModels = new List<VsImportItem>();
        private readonly List<VsDeSegmentationItem> m_segmentationItems = new List<VsDeSegmentationItem>();
        private readonly List<RvAnnotation3DItem> m_annotationDocumentItems = new List<RvAnnotation3DItem>();
        private readonly List<RvAudioSourceItem> m_audioSourceItems = new List<RvAudioSourceItem>();
        /// <summary>The audio items using each file of the documents folder, by path in that folder.</summary>
        private readonly Dictionary<string, List<RvAudioSourceItem>> m_audioFiles = new Dictionary<string, List<RvAudioSourceItem>>();
        private readonly List<FormationUnit> m_formationUnits = new List<FormationUnit>();

        /// <summary>False when the .vsres file could not be read.</summary>
        public bool IsValid { get; private set; }

        /// <summary>
        /// True when this user took the lock only after another user released it: what was read
        /// before may be stale, so nothing is saved over it until the folder is read again.
        /// </summary>
        public bool HadControl { get; private set; }

        /// <summary>The project's own resources, in the current project folder.</summary>
        public VsResourcesFile() : this(GlobalManager.Instance.SessionManager.GetCurrentDE().FullName, true)
        {
        }

        /// <summary>Reads the .vsres file at path; IsValid tells whether it could.</summary>
        public VsResourcesFile(string path) : this(path, false)
        {
        }

        /// <summary>
        /// path is a .vsres file or the folder holding it. With create, a missing file is not an
        /// error: the folder gets a new id and the usual sub-folders, and is written by WriteFile.
        /// </summary>
        public VsResourcesFile(string path, bool create)
        {
            bool isFolder = Directory.Exists(path) || !Path.GetExtension(path).Equals(".vsres", StringComparison.OrdinalIgnoreCase);
            m_directory = new DirectoryInfo(isFolder ? path : Path.GetDirectoryName(Path.GetFullPath(path)));
            m_file = new FileInfo(Path.Combine(m_directory.FullName, FILE_NAME));
            IsValid = ReadFile();
            if (IsValid || !create) return;

            m_uuid = Guid.NewGuid().ToString();
            AddInternalObjects(DataType.InternalObjects, "InternalObjects");
            AddInternalObjects(DataType.InternalDocuments, "InternalDocuments");
            AddInternalObjects(DataType.Formations, GetFormationFolderName());
            IsValid = true;
        }

        public static string GetFormationFolderName() => "Formations";

        #region The .vsres file

        private bool ReadFile()
        {
            if (!m_file.Exists) return false;
            try
            {
                foreach (string line in File.ReadAllLines(m_file.FullName))
                {
                    if (RvUtil.IsEmpty(line) || line.StartsWith('#')) continue;
                    string[] keyValue = line.Split(new[] { "::" }, 2, StringSplitOptions.None);
                    if (keyValue.Length != 2) continue;
                    string key = keyValue[0].Trim();
                    string value = keyValue[1].Trim();
                    if (key == UUID_KEY) m_uuid = value;
                    else if (key == NAME_KEY) m_name = value;
                    else if (Enum.TryParse(key, out DataType dataType)) AddInternalObjects(dataType, value);
                }
                m_uuid ??= Guid.NewGuid().ToString();
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"[VsResourcesFile] Couldn't read {m_file.FullName}: {e.Message}");
                return false;
            }
        }

        public void WriteFile()
        {
            List<string> lines = new List<string> { "# Resources folder", $"{UUID_KEY}::{m_uuid}" };
            if (!string.IsNullOrEmpty(m_name)) lines.Add($"{NAME_KEY}::{m_name}");
            foreach (KeyValuePair<DataType, List<string>> paths in m_dataTypePaths)
                lines.AddRange(paths.Value.Select(path => $"{paths.Key}::{path}"));
            m_directory.Create();
            File.WriteAllLines(m_file.FullName, lines);
        }

        /// <summary>Writes the .vsres file into another folder, which becomes this one's.</summary>
        public void WriteFile(string folder)
        {
            UpdateDirectory(folder);
            WriteFile();
        }

        /// <summary>Writes into folder, a copy of this one's, its .vsres file under a new id; this one stays as it is.</summary>
        public void CreateUuidAndWriteFile(DirectoryInfo folder)
        {
            var copy = (VsResourcesFile)MemberwiseClone();
            copy.m_uuid = Guid.NewGuid().ToString();
            copy.WriteFile(folder.FullName);
        }

        public void UpdateDirectory(string folder)
        {
            m_directory = new DirectoryInfo(folder);
            SetActiveFileInfo();
        }

        /// <summary>Points the .vsres file at the folder's current place (after a move or a rename).</summary>
        public void SetActiveFileInfo()
        {
            m_directory = new DirectoryInfo(m_directory.FullName);
            m_file = new FileInfo(Path.Combine(m_directory.FullName, FILE_NAME));
        }

        public void AddInternalObjects(DataType dataType, string localPath)
        {
            if (!m_dataTypePaths.TryGetValue(dataType, out List<string> paths))
                m_dataTypePaths[dataType] = paths = new List<string>();
            if (!paths.Contains(localPath)) paths.Add(localPath);
        }

        public List<string> GetPathsFromDataType(DataType dataType)
        {
            return m_dataTypePaths.TryGetValue(dataType, out List<string> paths) ? paths : new List<string>();
        }

        /// <summary>The first sub-folder of that kind, relative to the folder.</summary>
        public string GetDataTypeLocalPath(DataType dataType)
        {
            List<string> paths = GetPathsFromDataType(dataType);
            return paths.Count > 0 ? paths[0] : dataType.ToString();
        }

        private string GetDataTypeFolderPath(DataType dataType)
        {
            string path = FileUtil.GetAbsolutePath(GetDataTypeLocalPath(dataType), m_directory.FullName);
            Directory.CreateDirectory(path);
            return path;
        }

        public string GetModelFolderPath() => GetDataTypeFolderPath(DataType.InternalObjects);

        public string GetInternalDocumentsFolderPath() => GetDataTypeFolderPath(DataType.InternalDocuments);

        /// <summary>The model table file of the folder.</summary>
        public string GetModelDbPath() => Path.Combine(m_directory.FullName, MODEL_TABLE_NAME);

        public DirectoryInfo GetDirectory() => m_directory;

        public string GetDirectoryName() => m_directory.Name;

        public string GetUuid() => m_uuid;

        public string GetName() => string.IsNullOrEmpty(m_name) ? m_directory.Name : m_name;

        /// <summary>Sets the name shown for a shared folder, and saves it when the folder may be written.</summary>
        public void InitializeAndSetNameVariableForSharedFolder(string name, bool canWriteFile)
        {
            if (string.IsNullOrEmpty(name)) return;
            m_name = name;
            if (canWriteFile && m_authToWrite) WriteFile();
        }

        public void SetDateTimeInstance(DateTime lastWriteTimeUtc) => m_lastTimeInstanceUpdate = lastWriteTimeUtc;

        public DateTime GetLastTimeInstanceUpdate() => m_lastTimeInstanceUpdate;

        #endregion

        #region Writing rights and lock

        public void SetAuthToWrite(bool authorised) => m_authToWrite = authorised;

        /// <summary>Writable when allowed and, for a folder that uses a lock, when this user holds it.</summary>
        public bool IsWriteable() => m_authToWrite && (m_lockWatcher == null || IsLockedByMe());

        private string LockFilePath => Path.Combine(m_directory.FullName, LOCK_FILE_NAME);

        /// <summary>A folder that uses no lock (the project's own) is this user's while it may be written.</summary>
        public bool IsLockedByMe()
        {
            try
            {
                return File.Exists(LockFilePath) ? File.ReadAllText(LockFilePath) == s_lockOwner : m_authToWrite && m_lockWatcher == null;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the folder's lock when it is free (or always, with force), then keeps watching
        /// it: a lock released by another user is taken over.
        /// </summary>
        public void CreateLockFile(bool force)
        {
            if (force || !File.Exists(LockFilePath)) TakeLock();
            m_lockWatcher ??= new Timer(_ => WatchLock(), null, LOCK_POLLING_MS, LOCK_POLLING_MS);
        }

        private bool TakeLock()
        {
            try
            {
                File.WriteAllText(LockFilePath, s_lockOwner);
                OnLockChange?.Invoke();
                return true;
            }
            catch (IOException e)
            {
                Debug.LogError($"[VsResourcesFile] Couldn't lock {m_directory.FullName}: {e.Message}");
                return false;
            }
        }

        private void WatchLock()
        {
            if (File.Exists(LockFilePath)) return;
            HadControl = TakeLock();
        }

        public void StopLookingAtFile()
        {
            m_lockWatcher?.Dispose();
            m_lockWatcher = null;
        }

        public void DestroyLockFile()
        {
            if (!File.Exists(LockFilePath) || !IsLockedByMe()) return;
            File.Delete(LockFilePath);
            OnLockChange?.Invoke();
        }

        public void Dispose()
        {
            StopLookingAtFile();
            DestroyLockFile();
        }

        #endregion

        #region Models

        /// <summary>
        /// Records a model read from the folder. With reset the models already known from the same
        /// origin are forgotten first; with overrideCreation the new one replaces them.
        /// </summary>
        public void OnNewImportItemRead(VsImportItem item, bool overrideCreation = false, bool reset = false)
        {
            string origin = item.OriginPath ?? "";
            lock (VsImportItemsDictionary)
            {
                if (reset || overrideCreation || !VsImportItemsDictionary.TryGetValue(origin, out List<VsImportItem> items))
                    VsImportItemsDictionary[origin] = items = new List<VsImportItem>();
                if (!items.Contains(item)) items.Add(item);
            }
            OnAddImportItem?.Invoke();
        }

        public void AddImportItemToModelTable(VsImportItem item)
        {
            lock (ModelImportedInDeDataBaseDictionary) ModelImportedInDeDataBaseDictionary[item.OriginPath ?? ""] = item;
        }

        public void RemoveImportItemFromModelTable(VsImportItem item)
        {
            lock (ModelImportedInDeDataBaseDictionary) ModelImportedInDeDataBaseDictionary.Remove(item.OriginPath ?? "");
            m_userModels.Remove(item);
            m_nonUserModels.Remove(item);
        }

        /// <summary>Puts every model of the list in the model table and among the models read.</summary>
        public void AddItemToModelDataBaseAndImportedItems(List<VsImportItem> items)
        {
            foreach (VsImportItem item in items)
            {
                AddImportItemToModelTable(item);
                OnNewImportItemRead(item);
            }
        }

        /// <summary>The model table becomes the items of group (as saved to the model table file).</summary>
        public void SetModelTable(RvDEItemGroup group)
        {
            lock (ModelImportedInDeDataBaseDictionary)
            {
                ModelImportedInDeDataBaseDictionary.Clear();
                foreach (VsImportItem item in group.GetItems().OfType<VsImportItem>())
                    ModelImportedInDeDataBaseDictionary[item.OriginPath ?? ""] = item;
            }
        }

        /// <summary>Forgets everything read from the folder, before it is read again.</summary>
        public void InitializeModelTableReferences()
        {
            ClearAllModels();
            m_userModels.Clear();
            m_nonUserModels.Clear();
            m_segmentationItems.Clear();
            m_annotationDocumentItems.Clear();
        }

        public void ClearAllModels()
        {
            lock (VsImportItemsDictionary) VsImportItemsDictionary.Clear();
            lock (ModelImportedInDeDataBaseDictionary) ModelImportedInDeDataBaseDictionary.Clear();
        }

        public List<VsImportItem> GetResAllImportItems()
        {
            lock (ModelImportedInDeDataBaseDictionary) return ModelImportedInDeDataBaseDictionary.Values.ToList();
        }

        public VsImportItem GetImportItemByUuid(string uuid)
        {
            return GetResAllImportItems().FirstOrDefault(item => item.GetUuid() == uuid);
        }

        public List<VsImportItem> GetUserModelsInLocalDataBase() => m_userModels;

        public List<VsImportItem> GetNonUserModelsInLocalDataBase() => m_nonUserModels;

        public void AddToUserModelsInLocalDataBase(VsImportItem item)
        {
            if (!m_userModels.Contains(item)) m_userModels.Add(item);
        }

        public void AddToNonUserModelsInLocalDataBase(VsImportItem item)
        {
            if (!m_nonUserModels.Contains(item)) m_nonUserModels.Add(item);
        }

        /// <summary>
        /// True when a model of this kind was already imported from that file: fileInfoToLoad is
        /// then the folder's copy of it, else the file itself.
        /// </summary>
        public bool CheckIfFileAlreadyKnown(FileInfo file, VsImportItem.VSItemDataType dataType, out FileInfo fileInfoToLoad)
        {
            fileInfoToLoad = file;
            string origin = GlobalManager.Instance.GetRelativePathToProject(file.FullName);
            VsImportItem known = GetResAllImportItems().FirstOrDefault(item => item.ItemDataType == dataType && item.OriginPath == origin);
            if (known == null) return false;
            FileInfo copy = new FileInfo(FileUtil.GetAbsolutePath(known.ModelPath, GetModelFolderPath()));
            if (copy.Exists) fileInfoToLoad = copy;
            return true;
        }

        #endregion

        #region Segmentations, documents and audio files

        public void AddSegmentationItem(VsDeSegmentationItem item, bool keep)
        {
            if (keep && !m_segmentationItems.Contains(item)) m_segmentationItems.Add(item);
        }

        public List<VsDeSegmentationItem> GetResSegmentationItems() => m_segmentationItems;

        public void AddAnnotationInstantiatedDocumentItem(RvAnnotation3DItem item)
        {
            if (!m_annotationDocumentItems.Contains(item)) m_annotationDocumentItems.Add(item);
        }

        public List<RvAnnotation3DItem> GetResAnnotationInstantiatedDocumentsItems() => m_annotationDocumentItems;

        /// <summary>Records an audio item read from the folder, and the file it plays when fillDictionary.</summary>
        public void AddAudioSourceItem(RvAudioSourceItem item, bool fillDictionary)
        {
            if (!m_audioSourceItems.Contains(item)) m_audioSourceItems.Add(item);
            if (fillDictionary) FillAudioDictionaryOnReloadingItems(item);
        }

        /// <summary>Counts the item among the users of its audio file.</summary>
        public void FillAudioDictionaryOnReloadingItems(RvAudioSourceItem item)
        {
            string file = item.AudioFileLocalPath;
            if (string.IsNullOrEmpty(file)) return;
            lock (m_audioFiles)
            {
                if (!m_audioFiles.TryGetValue(file, out List<RvAudioSourceItem> users))
                    m_audioFiles[file] = users = new List<RvAudioSourceItem>();
                if (!users.Contains(item)) users.Add(item);
            }
        }

        /// <summary>
        /// Counts item among the users of its audio file; given a copy (made for this folder from
        /// an item of another folder), the file is copied into this folder's documents first.
        /// </summary>
        public bool TryAddAudioSourceExternalFileFromData(RvAudioSourceItem item, RvAudioSourceItem copy)
        {
            if (copy == null)
            {
                FillAudioDictionaryOnReloadingItems(item);
                return true;
            }
            if (!File.Exists(item.AudioFileGlobalPath)) return false;
            string target = Path.Combine(GetInternalDocumentsFolderPath(), Path.GetFileName(item.AudioFileGlobalPath));
            if (!File.Exists(target)) File.Copy(item.AudioFileGlobalPath, target);
            copy.UpdateDefaultAudioPath(target, false);
            FillAudioDictionaryOnReloadingItems(copy);
            return true;
        }

        /// <summary>Copies an audio file into the documents folder, under a free name.</summary>
        public bool TryAddAudioSourceExternalFileFromPath(string importedFile, out string internalFile)
        {
            internalFile = null;
            if (!File.Exists(importedFile)) return false;
            internalFile = FileUtil.CheckIfAlreadyExistsAndIncrementIfNeedBe(Path.Combine(GetInternalDocumentsFolderPath(), Path.GetFileName(importedFile)));
            File.Copy(importedFile, internalFile);
            return true;
        }

        /// <summary>The item no longer uses its audio file; a file nobody uses is deleted.</summary>
        public bool TryRemoveAudioSourceExternalFileFromData(RvAudioSourceItem item)
        {
            string file = item.AudioFileLocalPath;
            lock (m_audioFiles)
            {
                if (string.IsNullOrEmpty(file) || !m_audioFiles.TryGetValue(file, out List<RvAudioSourceItem> users)) return false;
                users.Remove(item);
                if (users.Count > 0) return true;
                m_audioFiles.Remove(file);
            }
            if (File.Exists(item.AudioFileGlobalPath)) File.Delete(item.AudioFileGlobalPath);
            return true;
        }

        #endregion

        #region Trainings

        public void AddFormationUnit(FormationUnit unit)
        {
            if (!m_formationUnits.Contains(unit)) m_formationUnits.Add(unit);
        }

        public void RemoveFormationUnit(FormationUnit unit) => m_formationUnits.Remove(unit);

        public void ReadAndCreateFormation(DirectoryInfo formationFolder)
        {
            ReadAndCreateFormation(new FileInfo(Path.Combine(formationFolder.FullName, FormationUnit.FORMATION_MSZ_NAME)));
        }

        /// <summary>Reads a training package's file and adds its trainings to this folder.</summary>
        public void ReadAndCreateFormation(FileInfo formationMsz)
        {
            RvDEItemGroup group = new VSImportMSZ().LoadSynchronously(formationMsz);
            if (group == null) return;
            foreach (RvDEFormationItem item in group.GetItems().OfType<RvDEFormationItem>())
            {
                FormationUnit unit = item.GetFormationUnit();
                unit.DirPath = formationMsz.Directory;
                unit.SetFiles(this);
                // Each episode reads its own folder once the formation holds the hazards it shares.
                foreach (FormationStep step in unit.m_steps) step.SetFiles(new DirectoryInfo(Path.Combine(unit.DirPath.FullName, step.GetName())));
            }
        }

        #endregion
    }
}
