/*
 * Keeps formations as folders in a "Formations" subfolder of the current session pack, and keeps
 * an in-memory list of FormationUnit objects that CreateFormation adds to and UnloadAllModels
 * walks. Initialize finds or creates that subfolder and hooks Photon room events, so a formation
 * opened over the network is closed when this client joins or leaves a room or when the master
 * client leaves. CutFormation and CopyFormation copy a formation folder into a shared folder's
 * "Formations" subfolder with the recursive CopyDirectoryAsync. They then register the copy with
 * the shared folder's resource file and refresh the vignette list, and a cut also deletes the
 * source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Photon.Pun;
using Photon.Realtime;
using Script.AnalyzingTools;
using Script.Formation.IHM;
using Script.General;
using Script.General.Managers;
using static Script.General.Project.ProjectReader;
using Script.Interfaces.Adapters;
using Script.Network.Photon;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace Script.Formation.Data
{
    /// <summary>
    /// Registers itself with the global manager when built. Initialize must run before
    /// CreateFormation, because m_packPath is only set there.
    /// </summary>
    [System.Serializable]
    public class FormationManager : VSGenericManager
    {
        /// <summary>
        /// The default name of the formation
        /// </summary>
        public static string FORMATION_DEFAULT_NAME = "Formation";

        /// <summary>
        /// The path in which all the formations are located
        /// </summary>
        private DirectoryInfo m_packPath;

        /// <summary>
        /// The manager of the whole software
        /// </summary>
        private GlobalManager m_globalManager;

        /// <summary>
        /// The number of the formation that has the focus (the one shown on the plateau)
        /// </summary>
        private int m_formationNumber;

        /// <summary>
        /// The name of the formation folder
        /// </summary>
        private string m_name;
        /// <summary>
        /// Initialize sets this to the session pack folder's name, not to the name of the
        /// Formations subfolder.
        /// </summary>
        public string Name { get => m_name; set => m_name = value; }

        /// <summary>
        /// The list of all existing formations available
        /// </summary>
        public List<FormationUnit> FormationUnits { get => m_formationUnits; private set => m_formationUnits = value; }
        /// <summary>
        /// Starts empty. CreateFormation and LoadFormationUnits append to it in call order, and
        /// RemoveFormation takes units out.
        /// </summary>
        private List<FormationUnit> m_formationUnits = new List<FormationUnit>();

        public FormationManager(GlobalManager instance)
        {
            m_globalManager = instance;
            // Registration uses the instance passed in, while Initialize and the other methods
            // read GlobalManager.Instance.
            m_globalManager.Register(this);
        }

        public override void Initialize()
        {
            // Room handlers are hooked before the folder checks, so they stay registered even if
            // folder creation fails and Initialize returns early.
            InitializeNetworkEvents();
            
            DirectoryInfo sessionPackPath = GlobalManager.Instance.SessionManager.GetCurrentDE();
            DirectoryInfo dirInfo = new DirectoryInfo(System.IO.Path.Combine(sessionPackPath.FullName, "Formations"));
            
            // An existing folder is reused. Otherwise it is created, and an IOException is logged
            // and ends Initialize, which leaves m_packPath unset and Name unchanged.
            if (dirInfo.Exists)
            {
                m_packPath = dirInfo;
            }
            else
            {
                try
                {
                    m_packPath = Directory.CreateDirectory(dirInfo.FullName);
                }
                catch (IOException e)
                {
                    Debug.LogError($"[Learnings] Could not create directory at {sessionPackPath.FullName}\n {e}");
                    return;
                }
            }

            // For example, a session pack at ".../PackA" gives Name "PackA", while the formations
            // live in ".../PackA/Formations".
            Name = sessionPackPath.Name;
        }
        
        private void InitializeNetworkEvents()
        {
            // When no PhotonNetworkManager instance exists, the call is skipped and no room
            // handlers are registered.
            PhotonNetworkManager.Instance?.RegisterToRoomEvents(OnJoinedNetworkRoom, OnLeftNetworkRoom);
        }
        
        void OnJoinedNetworkRoom()
        {
            // Joining a room resets every tablet locally. Unlike the leave path, it does not send
            // a Close action.
            CloseOpenedFormation();
            
            PhotonNetworkInstanceBehaviour instance = PhotonNetworkManager.Instance.PhotonNetworkInstance;
            // Each call to this handler adds one more subscription to the delayed leave event.
            instance.OnOtherLeavingRoomDelayed += OnOtherUserLeavingNetworkRoom;
        }

        void OnLeftNetworkRoom()
        {
            CloseNetworkOpenedFormation();
        }

        void OnOtherUserLeavingNetworkRoom(Player otherPlayer)
        {
            // There are three cases. If the leaving player is the master client, the formation
            // closes. If the player is not the master now but PhotonNetworkManager reports it was,
            // the formation also closes. Any other player is only logged by actor number.
            if (!otherPlayer.IsMasterClient)
            {
                if (PhotonNetworkManager.WasOtherPlayerMasterClient(otherPlayer))
                {
                    CloseNetworkOpenedFormation();
                    return;
                }
                
                Debug.Log("[Network][Formation][Debug] OtherUser actor number : " + otherPlayer.ActorNumber);
                return;
            }

            CloseNetworkOpenedFormation();
        }

        static void CloseNetworkOpenedFormation()
        {
            // A formation closes only if one is active and this tablet is not the one that opened
            // it, so the opening tablet keeps its formation.
            if (FormationUnit.ActiveFormation != null &&
                !FormationMenu.TabletThatOpenedTheCurrentFormation)
            {
                // The Close action carries no payload.
                FormationUnit.ActiveFormation.ProcessSerializableAction(FormationData.FormationSerializableAction.Close,
                    null);
            }
        }

        public static void CloseOpenedFormation()
        {
            // Resets all tablets through FormationMenu, with no check for an active formation.
            FormationMenu.StaticResetAllTablets();
        }

        public override void Update()
        {
            // nothing
        }

        public override void Destroy()
        {
            // nothing
        }

        /// <summary>
        /// Create a formation
        /// </summary>
        /// <param name="name"></param>
        public void CreateFormation(string name)
        {
            // An open API connection is closed before the new formation is built.
            if (GlobalManager.Instance.APIManager.IsConnected)
            {
                GlobalManager.Instance.APIManager.CloseConnection();
            }
            
            // The new unit's folder path is m_packPath combined with the given name. For example,
            // "Demo" becomes ".../Formations/Demo".
            var newFormationFile = new FormationUnit(new DirectoryInfo(System.IO.Path.Combine(m_packPath.FullName, name)));
            
            // The new unit's parent resource is the session resource pack's default resource.
            newFormationFile.SetParentResFile(GlobalManager.Instance.SessionManager.GetResPackFile().GetDefaultRes());
            AddToFormations(newFormationFile);
            
        }

        /// <summary>
        /// Add a formation into the existing formations list
        /// </summary>
        /// <param name="unit"></param>
        private void AddToFormations(FormationUnit unit)
        {
            // List.Add does not check for duplicates, so the same unit can be listed twice.
            FormationUnits.Add(unit);
        }

        /// <summary>
        /// Remove a formation from the existing formations list
        /// </summary>
        /// <param name="unit"></param>
        public void RemoveFormation(FormationUnit unit)
        {
            // Removes the first entry equal to the unit, and does nothing if it is absent.
            FormationUnits.Remove(unit);
        }

        /// <summary>
        /// Gets the DirectoryInfo of the directories within the formation path and create FormationUnits
        /// </summary>
        private void LoadFormationUnits()
        {
            // Only direct subfolders are scanned. A subfolder is loaded only if it holds a file
            // whose name exactly matches FORMATION_MSZ_NAME, and the rest are skipped.
            foreach (DirectoryInfo subDir in m_packPath.GetDirectories())
            {
                FileInfo mszFile = null;
                foreach (FileInfo fileInfo in subDir.GetFiles())
                {
                    if (fileInfo.Name.Equals(FormationUnit.FORMATION_MSZ_NAME))
                    {
                        mszFile = fileInfo;
                        break;
                    }
                }

                if (mszFile == null)
                {
                    continue;
                }

                //We create the formationUnit
                VSImportMSZ mszLoader = new VSImportMSZ(false, null, false);
                // Loading is synchronous. The group must hold exactly one item, which is cast to
                // RvDEFormationItem, so an item of another type throws InvalidCastException.
                RvDEItemGroup itemGroup = mszLoader.LoadSynchronously(mszFile, null);

                if (itemGroup.GetItems().Count == 1)
                {
                    RvDEFormationItem fItem = (RvDEFormationItem)itemGroup.GetItems()[0];
                    FormationUnits.Add(fItem.GetFormationUnit());
                }
                else
                {
                    // A folder whose file yields zero or several items is logged and left out of
                    // the list.
                    Debug.LogError("Invalid number of children in file " + mszFile.FullName);
                }
            }
        }

        /// <summary>
        /// Unload all models of all formations
        /// </summary>
        public void UnloadAllModels()
        {
            foreach (FormationUnit unit in m_formationUnits)
            {
                // Elements are unloaded only when something is loaded or loading, but QuitEpisode
                // runs for every unit.
                if (unit.IsSomethingLoadedOrLoading())
                {
                    unit.UnloadAllElements();
                }

                unit.QuitEpisode();
            }
        }
        
       ///<summary>
       ///Cut a formation from the current folder and paste it to the Formations folder 
       ///</summary>
       ///<param name="unit"></param>
        public async Task CutFormation(FormationUnit unit, ISharedFolders refSharedFolders)
        {
            
            DirectoryInfo directory = refSharedFolders.GetDirectory();
            // Reuses a subfolder named exactly "Formations" or creates one.
            DirectoryInfo formationsFolder = directory.GetDirectories().FirstOrDefault(d => d.Name == "Formations") ?? directory.CreateSubdirectory("Formations");
            
            // For example, source ".../Formations/Intro" and shared folder ".../Shared" give the
            // target ".../Shared/Formations/Intro".
            DirectoryInfo targetDir = new DirectoryInfo(System.IO.Path.Combine(formationsFolder.FullName, unit.DirPath.Name));
            // If the target already exists, the user is notified and nothing is copied or deleted.
            if (targetDir.Exists == true)
            {
                NotificationManager.Get()?.CreateNotification(LocalizationUtil.GetLocalizedString("Tooltips", "ErrorCopyFormation")); 
                return;
            }
            
            try
            {
                // The exception is swallowed here because CopyDirectoryAsync has already logged
                // it, removed the partial copy and notified the user. The source therefore
                // survives a failed cut.
                await CopyDirectoryAsync(unit.DirPath, targetDir);
            }
            catch (Exception)
            {
                return;
            }
            // The copied folder is registered with the shared folder's resource file before the
            // source is removed.
            refSharedFolders.GetResFile().ReadAndCreateFormation(targetDir); 

            List<FormationVignette> vignettes = GlobalManager.Instance.VignetteGestionManager.GetListFormationVignettes();
            foreach (FormationVignette vignette in vignettes)
            {
                // Matching is by reference, and the loop breaks after the first removal.
                // Continuing the foreach after changing the list would throw
                // InvalidOperationException.
                if(ReferenceEquals(vignette.RefFormation,unit))
                {
                    vignettes.Remove(vignette);
                    break;
                }
            }
            
            // The source is deleted only after the copy and its registration have succeeded.
            unit.DeleteFormation();
            
            GlobalManager.Instance.VignetteGestionManager.RefreshListFormation();
            
            
        }
        
        ///<summary>
        ///Copy a formation from the current folder and paste it to the Formations folder 
        ///</summary>
        ///<param name="unit"></param>
        public async Task CopyFormation(FormationUnit unit,ISharedFolders refSharedFolders)
        {
            
            DirectoryInfo directory = refSharedFolders.GetDirectory();
            DirectoryInfo formationsFolder = directory.GetDirectories().FirstOrDefault(d => d.Name == "Formations") ?? directory.CreateSubdirectory("Formations");
            
            DirectoryInfo targetDir = new DirectoryInfo(System.IO.Path.Combine(formationsFolder.FullName, unit.DirPath.Name));
            if (targetDir.Exists == true)
            {
                NotificationManager.Get()?.CreateNotification(LocalizationUtil.GetLocalizedString("Tooltips", "ErrorCopyFormation")); 
                return;
            }
            
            try
            {
                await CopyDirectoryAsync(unit.DirPath, targetDir);
            }
            catch (Exception)
            {
                return;
            }
            // The source unit's internal resource file is given the target folder before the
            // shared resource file reads the copy. The cut path skips this step and keeps the
            // copied files as they are.
            unit.InternalResourceFile.CreateUuidAndWriteFile(targetDir); 
            refSharedFolders.GetResFile().ReadAndCreateFormation(targetDir); 
            
            GlobalManager.Instance.VignetteGestionManager.RefreshListFormation();
            
        }
        
        /// <summary>
        /// Copy a directory recursively
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <returns></returns>
        private async Task CopyDirectoryAsync(DirectoryInfo source, DirectoryInfo destination)
        {
            // Creates the destination before any file is copied. Each recursive call does the same
            // for its own subfolder. If a copy throws, the folder at each recursion level is
            // deleted and the error is rethrown, so CutFormation and CopyFormation stop before
            // registering the target folder.
            destination.Create();
            
            try
            {
                // The buffer size goes to the destination stream, which the last FileStream
                // argument opens in asynchronous mode.
                const int bufferSize = 4096;
                
                foreach (FileInfo file in source.GetFiles())
                {
                    // A file named "instances.lock" is skipped at every folder level.
                    if (file.Name == "instances.lock")
                    {
                        continue;
                    }
                    string targetPath = System.IO.Path.Combine(destination.FullName, file.Name);
                    using (var sourceStream = file.OpenRead())
                    using (var destinationStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize, true))
                    {
                        await sourceStream.CopyToAsync(destinationStream);
                    }
                }
                
                // Files are copied before subfolders, and recursion depth follows the source
                // folder nesting.
                foreach (DirectoryInfo subDir in source.GetDirectories())
                {
                    DirectoryInfo newSubDir = new DirectoryInfo(System.IO.Path.Combine(destination.FullName, subDir.Name));
                    await CopyDirectoryAsync(subDir, newSubDir);
                }
            }
            catch (Exception exception)
            {
                // Each recursion level the error passes through logs it and shows a notification.
                // For example, a failure two subfolders deep gives three logs and three
                // notifications before CutFormation or CopyFormation catches it.
                Debug.LogError($"Error while copying directory: {exception.Message}");
                try
                {
                    // A failed cleanup is only logged. The original exception is still rethrown.
                    destination.Delete(true);
                }
                catch (Exception deleteException)
                {
                    Debug.LogError($"Failed to clean up destination directory: {deleteException.Message}");
                }

                NotificationManager.Get()?.CreateNotification(LocalizationUtil.GetLocalizedString("Tooltips", "ErrorCopyFolder")); 
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }

    }
}
