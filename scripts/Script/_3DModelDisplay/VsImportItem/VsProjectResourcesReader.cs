/*
 * Reads resource-pack files named resources.vsrespack and turns their entries into VsResourcesFile
 * objects, sorted into lists by write access. After construction on a folder,
 * CreateVsResForProject reads the project's own pack first, then the pack in the constructor's
 * folder. It then builds the default resources file and every registered path, loading their
 * formations, locking writable folders and requesting a SharedFolders vignette for most of them.
 * Folders created or added later are registered the same way and may be appended to the project
 * pack. DestroyAllUsedLocFilesAndTimers and DestroyResFile release them again.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.IO;
using System.Text.RegularExpressions;
using Nova;
using Script.General.Managers;
using Script.General.Project;
using Script.IHM;
using SharedFolders = Script.IHM.SharedFolders;
using UnityEngine;
using VS.Util;
using static Script.General.Managers.GlobalManager;
using Path = System.IO.Path;

namespace Script._3DModelDisplay.VsImportItem
{
    public class VsProjectResourcesReader
    {
        public enum ProjectFileTags { Default, ReadOnly, DefaultWrite }

        /// <summary>
        /// Both are keyed by the full path of a resources.vsres file. The value holds a flag (true
        /// for entries from the project pack or AddExistingResources, false for the pack in the
        /// constructor's folder) and a display name, which is null when the entry has no fourth
        /// field.
        /// </summary>
        private readonly Dictionary<string, (bool, string)> m_readOnlyPath = new();
        private readonly Dictionary<string, (bool, string)> m_defaultWritePath = new();

        /// <summary>
        /// Pack in the constructor's folder. m_customPathPack is the project's pack, assigned only
        /// in ProjectResourcesFileReading, so it stays null until CreateVsResForProject has run.
        /// </summary>
        private FileInfo m_execPathPack;
        private FileInfo m_customPathPack;

        /// <summary>
        /// Set to "resources.vsres" during project reading. A resources path exactly equal to it
        /// counts as already added.
        /// </summary>
        private string m_defaultPath;

        private const string RES_CONF = "resources.vsrespack";

        private SessionManager m_sessionManager;
        private VsResourcesFile m_defaultRes;
        
        /// <summary>
        /// The first list holds every loaded file, including the default one; the default file is
        /// in neither of the other two lists.
        /// </summary>
        private List<VsResourcesFile> m_resourcesFiles = new();
        private List<VsResourcesFile> m_writableResourcesFiles = new();
        private List<VsResourcesFile> m_nonWritableResourcesFiles = new();

        /// <summary>
        /// Must run once after construction and before GetDefaultRespack or CreateNewResourceFolder
        /// with its default argument, since those rely on the project pack read here.
        /// </summary>
        public void CreateVsResForProject()
        {
            m_sessionManager = Instance.SessionManager;
            // The project pack goes first, so its entries claim their keys; entries in the
            // exec-path pack that are already known are then logged and skipped.
            ProjectResourcesFileReading(m_sessionManager.GetCurrentDE());
            ReadFromExecPath();
            // The parameterless default file is writable and always first in m_resourcesFiles.
            VsResourcesFile defaultRes = new VsResourcesFile();
            m_defaultRes = defaultRes;
            FindAndLoadFormationVsMsz(m_defaultRes);
            m_defaultRes.SetAuthToWrite(true);
            m_resourcesFiles.Add(defaultRes);
            // An invalid read-only entry is dropped without any log.
            foreach (KeyValuePair<string, (bool isCustomFolder, string displayName)> kvp in m_readOnlyPath)
            {
                string resPath = kvp.Key;
                var (isCustomFolder, displayName) = kvp.Value;
                VsResourcesFile res = new VsResourcesFile(resPath);
                if (res.IsValid)
                {
                    m_nonWritableResourcesFiles.Add(res);
                    FindAndLoadFormationVsMsz(res);
                    Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.SharedFolders, null, new SharedFolders.SharedFoldersAdapter(res, isCustomFolder, displayName, false));
                    m_resourcesFiles.Add(res);
                    res.SetAuthToWrite(false);
                }
            }

            foreach (KeyValuePair<string, (bool isCustomFolder, string displayName)> kvp in m_defaultWritePath)
            {
                string resPath = kvp.Key;
                var (isCustomFolder, displayName) = kvp.Value;
                VsResourcesFile res = new VsResourcesFile(resPath);
                // A missing or invalid writable folder is created in the directory that holds
                // resources.vsres, without being appended to the project pack. If creation fails,
                // the entry is skipped.
                if (!res.IsValid)
                {
                    DirectoryInfo directory = new(resPath);
                    if (CreateNewResourceFolder(directory.Parent.FullName, false))
                    {
                        // CreateNewResourceFolder already listed, locked and showed its own object
                        // for this folder; the object built here is listed too, but gets no lock
                        // file, vignette or formation loading.
                        res = new(resPath);
                        m_writableResourcesFiles.Add(res);
                        m_resourcesFiles.Add(res);
                        res.SetAuthToWrite(true);
                        continue;
                    }
                }
                else
                {
                    m_writableResourcesFiles.Add(res);
                    Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.SharedFolders, null, new SharedFolders.SharedFoldersAdapter(res, isCustomFolder, displayName, true));
                    m_resourcesFiles.Add(res);
                    FindAndLoadFormationVsMsz(res);
                    // A valid writable folder is locked by this session;
                    // DestroyAllUsedLocFilesAndTimers releases the lock.
                    res.CreateLockFile(false);
                    res.SetAuthToWrite(true);
                }
            }

            // Runs after every folder is registered.
            m_sessionManager.TryCreateDEEmptyResourcesFiles();
        }
        
        /// <summary>
        /// Each direct subfolder of the formation folder that holds a formation.msz is read into
        /// resFile; deeper folders are ignored.
        /// </summary>
        private void FindAndLoadFormationVsMsz(VsResourcesFile resFile)
        {
            DirectoryInfo directory = new(Path.Combine(resFile.GetDirectory().FullName, VsResourcesFile.GetFormationFolderName()));

            // A missing formation folder is created, and the method returns because a new folder
            // has no formations. A creation error is only logged.
            if (!directory.Exists)
            {
                try
                {
                    directory.Create();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError(e);
                }
                return;
            }

            foreach (DirectoryInfo formationDir in directory.GetDirectories())
            {
                FileInfo formationMsz = new FileInfo(Path.Combine(formationDir.FullName,"formation.msz"));

                if (formationMsz.Exists)
                {
                    resFile.ReadAndCreateFormation(formationMsz);
                }
            }
            
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made by callers affect the duplicate
        /// checks here.
        /// </summary>
        public Dictionary<string, (bool,string)> GetWriteableDict()
        {
            return m_defaultWritePath;
        }

        public FileInfo GetDefaultRespack()
        {
            return m_customPathPack;
        }

        /// <summary>
        /// Only ensures that a pack exists in dir, writing the default two-line pack if none does.
        /// Nothing is read until CreateVsResForProject.
        /// </summary>
        public VsProjectResourcesReader(DirectoryInfo dir)
        {
            string resConfPath = Path.Combine(dir.FullName, RES_CONF);
            FileInfo fileInfo = new FileInfo(resConfPath);
            if (!fileInfo.Exists)
            {
                CreateResourceConf(resConfPath);
            }

            m_execPathPack = fileInfo;
        }

        /// <summary>
        /// Lets callers test for a pack without constructing a reader, which would create one.
        /// </summary>
        public static bool VsProjectResourcesReaderExistsAt(DirectoryInfo dir)
        {
            return new FileInfo(Path.Combine(dir.FullName, RES_CONF)).Exists;
        }

        private void ReadFromExecPath()
        {
            ProjectResourcesPackFileReading(m_execPathPack.Directory);
        }

        public VsResourcesFile GetDefaultRes()
        {
            return m_defaultRes;
        }

        public List<VsResourcesFile> GetAllResFiles()
        {
            return m_resourcesFiles;
        }

        /// <summary>
        /// Returns the live writable list, which also holds folders that come from the project
        /// pack.
        /// </summary>
        public List<VsResourcesFile> GetNonProjectWritableFiles()
        {
            return m_writableResourcesFiles;
        }

        /// <summary>
        /// A new list with the writable files first and then the read-only ones; the default file
        /// is excluded.
        /// </summary>
        public List<VsResourcesFile> GetNonProjectFiles()
        {
            List<VsResourcesFile> files = new List<VsResourcesFile>();
            files.AddRange(m_writableResourcesFiles);
            files.AddRange(m_nonWritableResourcesFiles);
            return files;
        }

        public List<VsResourcesFile> GetNonWritableFiles()
        {
            return m_nonWritableResourcesFiles;
        }

        /// <summary>
        /// Exact, case-sensitive string match on GetModelDbPath; the first match in load order
        /// wins, or null.
        /// </summary>
        public VsResourcesFile GetResFileByPath(string path)
        {
            foreach (VsResourcesFile res in m_resourcesFiles)
            {
                if (res.GetModelDbPath() == path)
                {
                    return res;
                }
            }

            return null;
        }

        /// <summary>
        /// Parses the project pack in path, creating the folder and the pack when they are missing.
        /// A missing folder also marks the session's project as old and empty.
        /// </summary>
        private void ProjectResourcesFileReading(DirectoryInfo path)
        {
            try
            {
                if(!path.Exists)
                {
                    Directory.CreateDirectory(path.FullName);
                    Instance.SessionManager.SetOldAndEmptyProject(true);
                }

                string resConfPath = Path.Combine(path.FullName,RES_CONF);
                FileInfo fileInfo = new FileInfo(resConfPath);
                m_customPathPack = fileInfo;
                if (!fileInfo.Exists)
                {
                    CreateResourceConf(resConfPath);
                }
                using StreamReader reader = new StreamReader(resConfPath);
                m_defaultPath = "resources.vsres";

                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Empty lines and whole-line comments starting with '*' or '#' are skipped.
                    if (RvUtil.IsEmpty(line) || line.StartsWith('*') || line.StartsWith('#') )
                    {
                        continue;
                    }
                    // Text after "##" is cut off, and the rest is split on "::". For example,
                    // "Resources::D:\Lib::READ_ONLY::Team" gives keyword, path, tag and display
                    // name.
                    string[] uncomment_line = Regex.Split(Regex.Split(line, "##")[0], "::");
                    // The DefaultResources line written by CreateResourceConf is ignored; the
                    // default file is created in code instead.
                    if (uncomment_line[0].ToLower().Equals("defaultresources"))
                    {
                        continue;
                    }
                    // Keywords match in any case. A keyword line without "::" has no second field,
                    // and the resulting exception surfaces as the IOException below.
                    if (uncomment_line[0].ToLower().Equals("resources") || uncomment_line[0].ToLower().Equals("resourcespack"))
                    {
                        string currentPath = ProjectReader.ReplaceProjectVariable(uncomment_line[1],true);
                        if (CheckIfResourcesNotAlreadyAdded(currentPath))
                        {
                            UnityEngine.Debug.LogError("Resource " + currentPath+ " already added. Check resources.vsrespack at "+path.FullName);
                        }
                        else if(uncomment_line.Length > 2)
                        {
                            // With a tag, FindTags decides the list; the key is the folder path
                            // plus resources.vsres, flagged as a project entry.
                            FindTags(uncomment_line, Path.Combine(currentPath,"resources.vsres"), true);
                        }
                        else
                        {
                            // Two fields only: writable, with no display name.
                            m_defaultWritePath.TryAdd(Path.Combine(currentPath, "resources.vsres"), (true, null)); //If no tags found, by default it will be a writable folder
                        }
                        
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, parse or IO, is rethrown as an IOException carrying the original
                // exception's text.
                throw new IOException(string.Format("Error During the project.conf file reading: + {0}", e));
            }
        }

        /// <summary>
        /// Same format as the project pack, with some differences. A missing pack only logs and
        /// adds nothing. Paths are trimmed and passed to FileUtil.GetAbsolutePath with this folder.
        /// Entries are flagged false. DefaultResources lines fall through because their keyword is
        /// not matched.
        /// </summary>
        private void ProjectResourcesPackFileReading(DirectoryInfo path)
        {
            try
            {
                if(!path.Exists)
                {
                    Directory.CreateDirectory(path.FullName);
                    Instance.SessionManager.SetOldAndEmptyProject(true);
                }
                string resConfPath = Path.Combine(path.FullName,RES_CONF);
                FileInfo fileInfo = new FileInfo(resConfPath);

                if (!fileInfo.Exists)
                {
                    UnityEngine.Debug.LogError("[CONF] No VSREPACK in exec path, please add one");
                    return;
                }

                using StreamReader reader = new StreamReader(resConfPath);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (RvUtil.IsEmpty(line) || line.StartsWith('*') || line.StartsWith('#') )
                    {
                        continue;
                    }
                    string[] uncomment_line = Regex.Split(Regex.Split(line, "##")[0], "::");
                    if (uncomment_line[0].ToLower().Equals("resources") || uncomment_line[0].ToLower().Equals("resourcespack"))
                    {
                        string currentPath = ProjectReader.ReplaceProjectVariable(uncomment_line[1],true).Trim();
                        
                        if (CheckIfResourcesNotAlreadyAdded(currentPath))
                        {
                            UnityEngine.Debug.LogError("Resource " + currentPath+ " already added. Check resources.vsrespack at "+path.FullName);
                        }
                        else if(uncomment_line.Length > 2)
                        {
                            FindTags(uncomment_line, FileUtil.GetAbsolutePath(Path.Combine(currentPath,"resources.vsres"),path.FullName), false);
                        }
                        else
                        {
                            m_defaultWritePath.TryAdd(FileUtil.GetAbsolutePath(Path.Combine(currentPath,"resources.vsres"),path.FullName), (false,null)); 
                            //If no tags found, by default it will be a writable folder
                        }
                        
                    }
                }
            }
            catch (Exception e)
            {
                throw new IOException(string.Format("Error During the project.conf file reading: + {0}", e));
            }
        }

        /// <summary>
        /// Overwrites resConfPath with a comment line and the DefaultResources line, which both
        /// readers skip.
        /// </summary>
        private void CreateResourceConf(string resConfPath)
        {
            using StreamWriter sw = new StreamWriter(resConfPath);
            sw.WriteLine("#Default is default local user resources");
            sw.WriteLine("DefaultResources::resources.vsres::DEFAULT_WRITE");
            sw.Close();
        }

        
        
        /// <summary>
        /// Returns true when the path is already known, that is, equal to m_defaultPath or a key of
        /// either dictionary. Callers treat true as a duplicate.
        /// </summary>
        private bool CheckIfResourcesNotAlreadyAdded(string path)
        {
            if (!string.IsNullOrEmpty(m_defaultPath) && m_defaultPath.Equals(path))
            {
                return true;
            }
            if (m_readOnlyPath.ContainsKey(path))
            {
                return true;
            }
            if (m_defaultWritePath.ContainsKey(path))
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// The tag is the third field, trimmed and compared case-sensitively. "default" and any
        /// unknown tag drop the entry. A repeated key keeps its first value because of TryAdd.
        /// </summary>
        private void FindTags(string[] tags, string path, bool isCustomFolder)
        {
            string tag = tags[2].Trim();
            string displayName = null;
            if (tags.Length > 3)
            {
                displayName = tags[3].Trim();
            }
            switch (tag)
            {
                case "default": return;
                case "READ_ONLY": m_readOnlyPath.TryAdd(path, (isCustomFolder, displayName)); return;
                case "DEFAULT_WRITE": m_defaultWritePath.TryAdd(path, (isCustomFolder, displayName)); return;
            }

        }

        /// <summary>
        /// Only writable folders are released. Each one stops watching its file, and its lock file
        /// is deleted only if this session holds it.
        /// </summary>
        public void DestroyAllUsedLocFilesAndTimers()
        {
            foreach (VsResourcesFile res in m_writableResourcesFiles)
            {
                res.StopLookingAtFile();
                  
                if (res.IsLockedByMe())
                {
                    res.DestroyLockFile();
                }
            }
        }
        
        /// <summary>
        /// Create a resources folder indicated
        /// </summary>
        /// <returns>The bool indicate if it's done or not</returns>
        public bool CreateNewResourceFolder(string input, bool addToDefaultRespack = true)
        {
            // Creates the InternalObjects folder, writes and locks a new resources file, lists and
            // shows it, and saves an empty "Model Table" to resources_instances.msz. With
            // addToDefaultRespack, a "Resources::<input>::DEFAULT_WRITE" line is appended to the
            // project pack, which is null before CreateVsResForProject. On failure it logs and
            // returns false, and steps already done stay in place.
            try
            {
                string internalObjectsPath = Path.Combine(input, "InternalObjects");
                if (!Directory.Exists(internalObjectsPath))
                {
                    Directory.CreateDirectory(internalObjectsPath);
                }

                VsResourcesFile newRes = new VsResourcesFile(input,true);
                newRes.WriteFile(input);
                newRes.UpdateDirectory(input);
                m_writableResourcesFiles.Add(newRes);
                m_resourcesFiles.Add(newRes);
                newRes.CreateLockFile(false);
      
                Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.SharedFolders, null, new SharedFolders.SharedFoldersAdapter(newRes, addToDefaultRespack, newRes.GetName(), true));
                newRes.SetAuthToWrite(true);

                if (addToDefaultRespack)
                {
                    string content = File.ReadAllText(GetDefaultRespack().FullName);
                    content += "Resources::" + input + "::DEFAULT_WRITE\n";
                    File.WriteAllText(GetDefaultRespack().FullName, content);
                }
                
                FileInfo fileInfo = new FileInfo(Path.Combine(input, "resources_instances.msz"));
                new VSExportMSZ(new RvDEItemGroup()
                {
                    Name = "Model Table"
                }).SaveToFile(fileInfo);
                return true;
                
        
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                return false;
            }
      
        }

        /// <summary>
        /// Like CreateNewResourceFolder, but it also creates InternalDocuments and registers the
        /// three data folders. The result is not listed, locked or shown, so the caller owns it.
        /// Returns null on failure.
        /// </summary>
        public VsResourcesFile CreateNewResourceFolderFormation(string input)
        {
            try
            {
                string internalObjectsPath = Path.Combine(input, "InternalObjects");
                if (!Directory.Exists(internalObjectsPath))
                {
                    Directory.CreateDirectory(internalObjectsPath);
                }
                string internalDocumentsPath = Path.Combine(input, "InternalDocuments");
                if (!Directory.Exists(internalDocumentsPath))
                {
                    Directory.CreateDirectory(internalDocumentsPath);
                }

                VsResourcesFile newRes = new VsResourcesFile(input,true);
                newRes.AddInternalObjects(VsResourcesFile.DataType.InternalObjects, "InternalObjects");
                newRes.AddInternalObjects(VsResourcesFile.DataType.InternalDocuments, "InternalDocuments");
                newRes.AddInternalObjects(VsResourcesFile.DataType.Formations, "Formations");
                newRes.WriteFile(input);
                newRes.UpdateDirectory(input);
                newRes.SetAuthToWrite(true);
                FileInfo fileInfo = new FileInfo(Path.Combine(input, "resources_instances.msz"));
                new VSExportMSZ(new RvDEItemGroup()
                {
                    Name = "Model Table"
                }).SaveToFile(fileInfo);
                return newRes;
            
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                return null;
            }
        }
        
        /// <summary>
        /// Builds one Formation item per import item of every loaded file, keeping the model path
        /// and UUID. Each model is copied into the target's model folder unless a file is already
        /// there. Project items keep only their file name; other items keep their relative path. A
        /// failed copy throws out of the loop.
        /// </summary>
        private RvDEItemGroup GetAllUsedItemsForFormationDuplication(VsResourcesFile vsResourcesFile)
        {
            RvDEItemGroup result = new RvDEItemGroup()
            {
                Name = "Model Table"
            }; 
            foreach (VsResourcesFile resfile in m_resourcesFiles)
            {
                resfile.GetResAllImportItems().ForEach((VsImportItem item) =>
                {
                    VsImportItem itemTmp = new VsImportItem();

                    string pathOut;
                    if (item.ItemDataType == VsImportItem.VSItemDataType.Project)
                    {
                        // For a rooted ModelPath, Path.Combine on the source side returns
                        // ModelPath itself.
                        pathOut = Path.Combine(vsResourcesFile.GetModelFolderPath(), Path.GetFileName(item.ModelPath));
                    }
                    else
                    {
                        pathOut = Path.Combine(vsResourcesFile.GetModelFolderPath(), item.ModelPath);
                    }

                    if (!File.Exists(pathOut))
                    {
                        File.Copy(Path.Combine(item.GetResFile().GetModelFolderPath(),item.ModelPath), pathOut);
                    }
                    
                    
                    itemTmp.ItemDataType = VsImportItem.VSItemDataType.Formation;
                    itemTmp.ModelPath = item.ModelPath;
                    itemTmp.SetUuid(item.GetUuid());
                    
                    result.addChild(itemTmp);
                });
                
                UnityEngine.Debug.Log("[TEST]"+resfile.GetModelFolderPath());
            }
            return result;
        }
        
    
        
        /// <summary>
        /// A path already in either dictionary only shows a notification. Otherwise the file is
        /// registered, locked, shown and given its formations before the pack is written. If
        /// appending the folder to the project pack or importing it fails, the error is logged and
        /// rethrown, but the in-memory registration stays.
        /// </summary>
        public void AddExistingResources(FileInfo vsres, DirectoryInfo directoryInfo)
        {
            if (m_defaultWritePath.ContainsKey(vsres.FullName) || m_readOnlyPath.ContainsKey(vsres.FullName))
            {
                NotificationManager.Get().CreateNotification("Dossier déjà présent dans votre envirronement");
                UnityEngine.Debug.LogError("Already contained");
                return;
            }
            VsResourcesFile res = new VsResourcesFile(vsres.FullName, true);
            m_writableResourcesFiles.Add(res);
            m_defaultWritePath.Add(vsres.FullName, (true, res.GetName()));
            res.UpdateDirectory(directoryInfo.FullName);
            m_resourcesFiles.Add(res);
            FindAndLoadFormationVsMsz(res);
            res.CreateLockFile(false);
            Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.SharedFolders, null, new SharedFolders.SharedFoldersAdapter(res, true, res.GetName(), true));
            res.SetAuthToWrite(true);
            try
            {
                string content = File.ReadAllText(GetDefaultRespack().FullName);
                content += "Resources::" + directoryInfo.FullName + "::DEFAULT_WRITE\n";
                File.WriteAllText(GetDefaultRespack().FullName, content);
                Instance.SessionManager.ImportNewResFolder(res);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                throw;
            }
        }

        /// <summary>
        /// A folder being refreshed gives its resources file back to be read again: it is listed,
        /// locked and shown again, and its models are imported again, while the pack keeps its
        /// entry. Otherwise the folder is added as a new one.
        /// </summary>
        public void AddExistingResources(FileInfo vsres, DirectoryInfo directoryInfo, VsResourcesFile res, bool isRefresh)
        {
            // On refresh, neither the dictionaries nor the pack file change; the Contains checks
            // keep the lists free of a second copy of res.
            if (!isRefresh)
            {
                AddExistingResources(vsres, directoryInfo);
                return;
            }
            res.UpdateDirectory(directoryInfo.FullName);
            if (!m_writableResourcesFiles.Contains(res)) m_writableResourcesFiles.Add(res);
            if (!m_resourcesFiles.Contains(res)) m_resourcesFiles.Add(res);
            FindAndLoadFormationVsMsz(res);
            res.CreateLockFile(false);
            Instance.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.SharedFolders, null, new SharedFolders.SharedFoldersAdapter(res, true, res.GetName(), true));
            res.SetAuthToWrite(true);
            Instance.SessionManager.ImportNewResFolder(res);
        }

        /// <summary>Same, keeping the file usable (and its lock) when dispose is false.</summary>
        public void DestroyResFile(VsResourcesFile resFile, bool dispose)
        {
            if (dispose)
            {
                DestroyResFile(resFile);
                return;
            }
            // The dictionaries keep the path, so AddExistingResources would still report the
            // folder as present.
            m_resourcesFiles.Remove(resFile);
            m_writableResourcesFiles.Remove(resFile);
            m_nonWritableResourcesFiles.Remove(resFile);
        }

        public void DestroyResFile(VsResourcesFile resFile)
        {
            // Removing a file absent from a list does nothing. The dictionaries are not updated,
            // and after Dispose the object must not be reused.
            m_resourcesFiles.Remove(resFile);
            if(m_writableResourcesFiles.Contains(resFile)) m_writableResourcesFiles.Remove(resFile);   
            if(m_nonWritableResourcesFiles.Contains(resFile)) m_nonWritableResourcesFiles.Remove(resFile);   
            resFile.Dispose();
        }
    }
}
