using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nova;
using Photon.Pun;
using Photon.Realtime;
using Script.AbstractClasses;
using Script.Creation;
using Script.Formation.Data;
using Script.Formation.IHM;
using Script.Interaction.UI;
using Script.InfoActions;
using Script.IHM.SharedFolders;
using Script.Interfaces;
using Script.Interfaces.Adapters;
using Script.Library3d;
using Script.Network.Photon;
using Script.Segmentation;
using Script.GalmeNoAPI;
using Script.ViSuAPI;
using Script.Tools.Annotation;
using Script.Tools.Import;
using Script.Util;
using Script.Vignettes;
using Script._3DModelDisplay.VsImportItem;
using UnityEngine;
using UnityEngine.Serialization;
using VS.Util;
using Component = UnityEngine.Component;
using GameObject = UnityEngine.GameObject;
using LogType = UnityEngine.LogType;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;


namespace Script.General.Managers
{
    /// <summary>
    /// Owns one hidden pool holder and one list per vignette type. Every vignette is instantiated
    /// under its holder and tracked in a list until one of the delete methods removes it. The
    /// public list getters return the live lists, not copies.
    /// </summary>
    [Serializable]
    public class VignetteGestionManager : VSGenericManager
    {
        #region Variables

        /// <summary>
        /// Global manager.
        /// </summary>
        private GlobalManager m_globalManager;

        /// <summary>
        /// Prefab of vignette of library 3d.
        /// </summary>
        [SerializeField] private GameObject m_prefabVignetteOfGestionLibrary3D;

        /// <summary>
        /// Prefab of vignette of info actions.
        /// </summary>
        [SerializeField] private GameObject m_prefabVignetteOfGestionInfoActions;

        /// <summary>
        /// Prefab of vignette of shared folders.
        /// </summary>
        [SerializeField] private GameObject m_prefabVignetteOfGestionSharedFolders;

        /// <summary>
        /// Prefab of vignette of shared library 3d.
        /// </summary>
        [SerializeField] private GameObject m_prefabVignetteOfGestionLibrary3dPartage;
        
        /// <summary>
        /// Prefab of vignette of shared formations.
        /// </summary>
        [SerializeField] private GameObject m_prefabVignetteOfGestionFormationPartage;

        /// <summary>
        /// Prefab of vignette of import document.
        /// </summary>
        [SerializeField] private GameObject m_prefabVignetteImportDocument;
        
        /// <summary>
        /// Prefab of vignette of API Object Instance.
        /// </summary>
        [SerializeField] private GameObject m_prefabVignetteOfGestionAPIObjectInstance;

        /// <summary>
        /// Prefab of vignette of GameObject.
        /// </summary>
        [FormerlySerializedAs("m_prefabVignetteOfGestionGameObject")] [SerializeField] private GameObject m_prefabVignetteOfGestionAPIGameObject;
        
        /// <summary>
        /// Prefab of vignette of annotation.
        /// </summary>
        [FormerlySerializedAs("m_prefabVignetteAnnotationImportedImage")] [SerializeField] private GameObject m_prefabVignetteAnnotationImportedDocument;
        
        /// <summary>
        /// Prefab of vignette of Segmentation Item.
        /// </summary>
        [SerializeField] private GameObject m_prefabVignetteOfGestionSegmentationItem;

        /// <summary>
        /// Prefab of vignette of Segmentation Model.
        /// </summary>
        [SerializeField] private GameObject m_prefabVignetteOfGestionSegmentationModel;

        /// <summary>
        /// Prefab of vignette of Creation GameObject.
        /// </summary>
        [SerializeField] private GameObject m_prefabVignetteOfCreationObjectVignette;
        
        /// <summary>
        /// Prefab of vignette of Segmentation Cloud.
        /// </summary>
        [SerializeField] private GameObject m_prefabVignetteOfGestionSegmentationCloud;
        
        /// <summary>
        /// Prefab of Formation vignette.
        /// </summary>
        [SerializeField] private GameObject m_prefabVignetteOfGestionFormation;

        /// <summary>
        /// Prefab of Episode vignette.
        /// </summary>
        [SerializeField] private GameObject m_prefabVignetteOfGestionEpisode;
        
        /// <summary>
        /// Prefab of Formation element vignette.
        /// </summary>
        [SerializeField] private GameObject m_prefabVignetteOfGestionFormationElement;
        
        /// <summary>
        /// Prefab of Formation user vignette.
        /// </summary>
        [SerializeField] private GameObject m_prefabVignetteOfGestionFormationUser;

        /// <summary>
        /// Index when creating a 3d model with the tablette.
        /// </summary>
        private int m_indexImported3DModelsWithTablette;

        /// <summary>
        /// The parent holder of pool of vignettes.
        /// </summary>
        private GameObject m_vignettesPoolRoot;

        /// <summary>
        /// The parent holder of pool of 3d models.
        /// </summary>
        private GameObject m_vignettesPool3DModels;

        /// <summary>
        /// The parent holder of pool of info actions.
        /// </summary>
        private GameObject m_vignettesPoolInfoActions;

        /// <summary>
        /// The parent holder of pool of shared folders.
        /// </summary>
        private GameObject m_vignettesPoolSharedFolders;

        /// <summary>
        /// The parent holder of pool of shared library 3d.
        /// </summary>
        private GameObject m_vignettesPoolLibrary3dPartage;

        /// <summary>
        /// The parent holder of pool of import document.
        /// </summary>
        private GameObject m_vignettesPoolImportedDocument;

        /// <summary>
        /// The parent holder of pool of annotation document.
        /// </summary>
        private GameObject m_vignettesPoolAnnotationImportedDocument;

        /// <summary>
        /// The parent holder of pool of segmentation items.
        /// </summary>
        private GameObject m_vignettesPoolSegmentationItems;

        /// <summary>
        /// The parent holder of pool of segmentation models.
        /// </summary>
        private GameObject m_vignettesPoolSegmentationModels;
        
        /// <summary>
        /// The parent holder of pool of segmentation cloud.
        /// </summary>
        private GameObject m_vignettesPoolSegmentationCloud;
        
        /// <summary>
        /// The parent holder of pool of API Object.
        /// </summary>
        private GameObject m_vignettesPoolAPIObjectInstance;

        /// <summary>
        /// The parent holder of pool of creation objects.
        /// </summary>
        private GameObject m_vignettesPoolCreationObject;

        /// <summary>
        /// The parent holder of pool of GameObject.
        /// </summary>
        private GameObject m_vignettesPoolAPIGameObject;

        /// <summary>
        /// The parent holder of pool of shared formations.
        /// </summary>
        private GameObject m_vignettesPoolFormationPartage;

        /// <summary>
        /// The parent holder of pool of formations.
        /// </summary>
        private GameObject m_vignettesPoolFormations;

        /// <summary>
        /// The parent holder of pool of episodes.
        /// </summary>
        private GameObject m_vignettesPoolEpisodes;
        
        /// <summary>
        /// The parent holder of pool of formation elements.
        /// </summary>
        private GameObject m_vignettesPoolFormationElements;
        
        /// <summary>
        /// The parent holder of pool of formation users.
        /// </summary>
        private GameObject m_vignettesPoolFormationUsers;

        /// <summary>
        /// The list of vignettes generated to 3d models that are imported.
        /// </summary>
        private List<Library3dModelVignette> m_listLibrary3dModelVignetteFromImported = new List<Library3dModelVignette>();

        /// <summary>
        /// The list of vignettes generated to 3d models that are from the project.
        /// </summary>
        private List<Library3dModelVignette> m_listLibrary3dModelVignetteFromProject = new List<Library3dModelVignette>();

        /// <summary>
        /// The list of all info actions vignettes.
        /// </summary>
        private List<InfoActionsVignette> m_listInfoActionsVignettes = new List<InfoActionsVignette>();

        /// <summary>
        /// The list of all shared folders vignettes that are from the network.
        /// </summary>
        private List<SharedFoldersVignette> m_listSharedFoldersVignettesPartagesOfficials = new List<SharedFoldersVignette>();

        /// <summary>
        /// The list of all shared folders vignettes that are from the local.
        /// </summary>
        private List<SharedFoldersVignette> m_listSharedFoldersVignettesPartagesPersonnalises = new List<SharedFoldersVignette>();

        /// <summary>
        /// The list of all lib3d shared folders vignettes that is created after import a file on perso.
        /// </summary>
        private List<Library3dPartageVignette> m_listNewlyAddedVignettesFromPerso = new List<Library3dPartageVignette>();

        /// <summary>
        /// The list of all lib3d shared folders vignettes that are from the network.
        /// </summary>
        private List<Library3dPartageVignette> m_listLibrary3dPartageVignettesPartagesOfficials = new List<Library3dPartageVignette>();

        /// <summary>
        /// The list of all lib3d shared folders vignettes that are from the local.
        /// </summary>
        private List<Library3dPartageVignette> m_listLibrary3dPartageVignettesPartagesPersonnalises = new List<Library3dPartageVignette>();

        /// <summary>
        /// The list of all document vignettes that are from the project.
        /// </summary>
        private List<ImportedDocumentVignette> m_listImportedDocumentVignettes = new List<ImportedDocumentVignette>();

        /// <summary>
        /// The list of all annotation vignettes that are from the project.
        /// </summary>
        private List<AnnotationImportedDocumentVignette> m_listIAnnotationImportedDocumentVignettes = new List<AnnotationImportedDocumentVignette>();

        /// <summary>
        /// The list of all lib3d API Object Instance vignettes.
        /// </summary>
        private List<APIObjectInstanceVignette> m_listAPIObjectInstanceVignettes = new List<APIObjectInstanceVignette>();

        /// <summary>
        /// The list of all lib3d API GameObject vignettes.
        /// </summary>
        private List<APIGameObjectVignette> m_listAPIGameObjectVignettes = new List<APIGameObjectVignette>();
        
        /// <summary>
        /// The list of all Segmentation Items vignettes.
        /// </summary>
        private List<SegmentationItemVignette> m_listSegmentationItemsVignette = new List<SegmentationItemVignette>();

        /// <summary>
        /// The list of all Segmentation Model vignettes.
        /// </summary>
        private List<SegmentationModelVignette> m_listSegmentationModelsVignette = new List<SegmentationModelVignette> ();

        /// <summary>
        /// The list of all Segmentation Cloud vignettes.
        /// </summary>
        private List<SegmentationCloudVignette> m_listSegmentationCloudVignette = new List<SegmentationCloudVignette>();

        /// <summary>
        /// The list of all creation object vignettes.
        /// </summary>
        private List<CreationObjectVignette> m_listCreationObjectVignettes = new List<CreationObjectVignette>();

        /// <summary>
        /// The list of all formation vignettes.
        /// </summary>
        private List<FormationVignette> m_listFormationVignettes = new List<FormationVignette>();

        /// <summary>
        /// The list of all shared formation vignettes that is created after import a file on perso.
        /// </summary>
        private List<FormationPartageVignette> m_listNewlyAddedFormationVignettesFromPerso = new List<FormationPartageVignette>();

        /// <summary>
        /// The list of all shared formation vignettes that are from the local.
        /// </summary>
        private List<FormationPartageVignette> m_listFormationPartageVignettesPartagesShared = new List<FormationPartageVignette>();

        /// <summary>
        /// The list of all shared formation vignettes that are from the network.
        /// </summary>
        private List<FormationPartageVignette> m_listFormationPartageVignettesPartagesOfficials = new List<FormationPartageVignette>();
        private readonly List<RefreshPartageVignettes> m_listDocumentsPartageVignettes = new List<RefreshPartageVignettes>();

        /// <summary>
        /// The list of all episode vignettes.
        /// </summary>
        private List<EpisodeVignette> m_listEpisodeVignettes = new List<EpisodeVignette>();

        /// <summary>
        /// The list of vignettes generated to formation element for CREATION and EDITION.
        /// </summary>
        private List<FormationElementVignette> m_listFormationElementVignettes = new List<FormationElementVignette>();
        
        /// <summary>
        /// The list of formation user vignettes generated for SHOW.
        /// </summary>
        private List<FormationUserVignette> m_listFormationUserVignettes = new List<FormationUserVignette>();
        
        #endregion

        #region Events
        
        /// <summary>
        /// Raised once per Initialize to run creation requests that arrived before the pools
        /// existed.
        /// </summary>
        private event Action OnVignetteGestionManagerInitialized;

        /// <summary>
        /// Message sent when add a vignette or delete a vignette of build info actions menu.
        /// </summary>
        public static event Action OnChangeToListInfoActions;

        /// <summary>
        /// Message sent when add a vignette or delete a vignette of build shared folders menu.
        /// </summary>
        public static event Action OnChangeToListSharedFoldersPartages;

        /// <summary>
        /// Message sent when adding a vignette to imported document or removing a vignette to imported document.
        /// </summary>
        public static event Action OnChangeToListImportedDocument;

        /// <summary>
        /// Message sent when update a vignette for the info action menu.
        /// </summary>
        public static event Action<InfoActionsVignette> OnUpdateToSingleInfoActionElement;
        
        /// <summary>
        /// Message sent when adding a vignette to segmentation element or removing a vignette to segmentation element.
        /// </summary>
        public static event Action OnChangeToListSegmentation;

        /// <summary>
        /// Message sent when adding a vignette to api object element or removing a vignette to api object element.
        /// </summary>
        public static event Action OnChangeToListAPIObjectInstance;

        /// <summary>
        /// Message sent when adding a vignette to api element or removing a vignette to api element.
        /// </summary>
        public static event Action OnChangeToListAPIGameObject;

        /// <summary>
        /// Message sent when adding a vignette to annotation image element or removing a vignette to annotation image element.
        /// </summary>
        public static event Action OnChangeToListAnnotationImportedDocument;

        /// <summary>
        /// Message sent when adding a vignette to creation model element or removing a vignette to creation model element.
        /// </summary>
        public static event Action OnChangeToListCreationObject;

        /// <summary>
        /// Message sent when adding a vignette to formation element or removing a vignette to formation element.
        /// </summary>
        public static event Action OnChangeToListFormation;

        /// <summary>
        /// Message sent when adding a vignette to episode element or removing a vignette to episode element.
        /// </summary>
        public static event Action OnChangeToListEpisode;

        /// <summary>
        /// Message sent when adding a vignette to formation element or removing a vignette to formation element.
        /// </summary>
        public static event Action OnChangeToListFormationElements;
        
        /// <summary>
        /// Message sent when adding a vignette to formation user element or removing a vignette to formation user element.
        /// </summary>
        public static event Action OnChangeToListFormationUsers;

        #endregion

        /// <summary>
        /// Vignette generation types.
        /// </summary>
        public enum TypeVignette
        {
            /// <summary>
            /// 3D Model is from the project.
            /// </summary>
            ProjectModel,
            
            /// <summary>
            /// 3D Model is imported by the user.
            /// </summary>
            ImportedModel,
            
            /// <summary>
            /// Info Action for building the info actions menu.
            /// </summary>
            InfoAction,
            
            /// <summary>
            /// Shared Folders for building the Shared Folders menu.
            /// </summary>
            SharedFolders,
            
            /// <summary>
            /// Importation of document from tablet.
            /// </summary>
            ImportDocument,
            
            /// <summary>
            /// Annotation.
            /// </summary>
            AnnotationImportedDocument,
            
            /// <summary>
            /// Segmentation item for building the segmentation tree.
            /// </summary>
            SegmentationItem,

            /// <summary>
            /// Segmentation Model for building the segmentation tree.
            /// </summary>
            SegmentationModel,
            
            /// <summary>
            /// Segmentation Cloud for building the segmentation tree.
            /// </summary>
            SegmentationCloud,

            /// <summary>
            /// API GameObject tree.
            /// </summary>
            APIGameObject,

            /// <summary>
            /// API Object Instance item tree.
            /// </summary>
            APIObjectInstanced,
            
            /// <summary>
            /// Creation Model item tree.
            /// </summary>
            CreationObject,
            
            /// <summary>
            /// Formation for building the formation menu.
            /// </summary>
            Formation,
            
            /// <summary>
            /// Episode for building the formation menu.
            /// </summary>
            Episode,

            /// <summary>
            /// Formation elements for creation and edition.
            /// </summary>
            FormationElements,
        }
        #region Functions

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public VignetteGestionManager(GlobalManager instance)
        {
            this.m_globalManager = instance;
            // The manager registers itself with the global manager as soon as it is built, before
            // Initialize runs.
            this.m_globalManager.Register(this);
        }

        /// <summary>
        /// Force calling OnChangeToListSharedFoldersPartages event.
        /// </summary>
        public void ForceOnChangeToListSharedFoldersPartages()
        {
            // Lets menus rebuild from the current shared folder lists without any creation or
            // deletion.
            OnChangeToListSharedFoldersPartages?.Invoke();
        }

        /// <summary>
        /// Initialization.
        /// </summary>
        public override void Initialize()
        {
            CreationOfGOsHolders();
            Initialized = true;
            OnVignetteGestionManagerInitialized?.Invoke();
            // The handler is attached once the holders exist, since a room change rebuilds user
            // vignettes into those pools. The event is static, so Destroy must detach it or the
            // manager stays referenced.
            PhotonNetworkInstanceBehaviour.OnChangeToListPlayersInRoom += DelayedOnChangeConnectedFormationUsers;
        }
        
        /// <summary>
        /// Destroy the Manager and then Unlink Photon events.
        /// </summary>
        public override void Destroy()
        {
            // Clearing the flag sends later RequestVignetteCreation calls back to the queue, to be
            // run on the next Initialize. The pools and lists are left in place.
            Initialized = false;
            PhotonNetworkInstanceBehaviour.OnChangeToListPlayersInRoom -= DelayedOnChangeConnectedFormationUsers;
        }

        /// <summary>
        /// Create the holders of pool of vignettes.
        /// </summary>
        private void CreationOfGOsHolders()
        {
            // The root is inactive, so every vignette instantiated under any pool is inactive in
            // the hierarchy. Its components' Awake and OnEnable do not run until it is placed
            // under an active parent. The setup calls made right after Instantiate therefore run
            // before those callbacks.
            m_vignettesPoolRoot = new GameObject("BRAVOVAN_VignettesPool_Root");
            m_vignettesPoolRoot.SetActive(false);
            
            m_vignettesPool3DModels = new GameObject("BRAVOVAN_VignettesPool_3DModels");
            m_vignettesPoolInfoActions = new GameObject("BRAVOVAN_VignettesPool_InfoActions");
            m_vignettesPoolSharedFolders = new GameObject("BRAVOVAN_VignettesPool_SharedFolders");
            m_vignettesPoolLibrary3dPartage = new GameObject("BRAVOVAN_VignettesPool_Library3dPartage");
            m_vignettesPoolImportedDocument = new GameObject("BRAVOVAN_VignettesPool_ImportedDocument");
            m_vignettesPoolAnnotationImportedDocument = new GameObject("BRAVOVAN_VignettesPool_AnnotationImportedDocument");
            m_vignettesPoolSegmentationItems = new GameObject("BRAVOVAN_VignettesPool_SegmentationItems");
            m_vignettesPoolSegmentationModels = new GameObject("BRAVOVAN_VignettesPool_SegmentationModels");
            m_vignettesPoolSegmentationCloud = new GameObject("BRAVOVAN_VignettesPool_SegmentationCloud");
            m_vignettesPoolAPIObjectInstance = new GameObject("BRAVOVAN_VignettesPool_APIObjectInstance");
            m_vignettesPoolAPIGameObject = new GameObject("BRAVOVAN_VignettesPool_APIGameObject");
            m_vignettesPoolCreationObject = new GameObject("VignettesPool_CreationObject");
            m_vignettesPoolFormations = new GameObject("BRAVOVAN_VignettesPool_Formations");
            m_vignettesPoolFormationPartage = new GameObject("BRAVOVAN_VignettesPool_FormationPartage");
            m_vignettesPoolEpisodes = new GameObject("BRAVOVAN_VignettesPool_Episodes");
            m_vignettesPoolFormationElements = new GameObject("BRAVOVAN_VignettesPool_FormationElements");
            m_vignettesPoolFormationUsers = new GameObject("BRAVOVAN_VignettesPool_FormationUsers");

            Transform root = m_vignettesPoolRoot.transform;
            m_vignettesPool3DModels.transform.SetParent(root);
            m_vignettesPoolInfoActions.transform.SetParent(root);
            m_vignettesPoolSharedFolders.transform.SetParent(root);
            m_vignettesPoolLibrary3dPartage.transform.SetParent(root);
            m_vignettesPoolImportedDocument.transform.SetParent(root);
            m_vignettesPoolAnnotationImportedDocument.transform.SetParent(root);
            m_vignettesPoolSegmentationItems.transform.SetParent(root);
            m_vignettesPoolSegmentationModels.transform.SetParent(root);
            m_vignettesPoolSegmentationCloud.transform.SetParent(root);
            m_vignettesPoolAPIObjectInstance.transform.SetParent(root);
            m_vignettesPoolAPIGameObject.transform.SetParent(root);
            m_vignettesPoolCreationObject.transform.SetParent(root);
            m_vignettesPoolFormations.transform.SetParent(root);
            m_vignettesPoolFormationPartage.transform.SetParent(root);
            m_vignettesPoolEpisodes.transform.SetParent(root);
            m_vignettesPoolFormationElements.transform.SetParent(root);
            m_vignettesPoolFormationUsers.transform.SetParent(root);
        }
        
        /// <summary>
        /// Request the creation of a single vignette
        /// </summary>
        /// <param name="typeVignette">The type of vignette.</param>
        /// <param name="menu">The menu it is on.</param>
        /// <param name="itemVignettable">The item that is vignettable.</param>
        public void RequestVignetteCreation(TypeVignette typeVignette, MenuVignettable menu, IItemVignettable itemVignettable)
        {
            if (Initialized)
            {
                PrivateRequestVignetteCreation(typeVignette, menu, itemVignettable);
            }
            else
            {
                // Requests made before Initialize are queued as handlers and run in the order they
                // were queued when Initialize raises the event. The handlers are never removed, so
                // they run again on every later Initialize. A queued request cannot return its
                // vignette to the caller.
                OnVignetteGestionManagerInitialized += () =>
                {
                    PrivateRequestVignetteCreation(typeVignette, menu, itemVignettable);
                };
            }
        }
        
        /// <summary>
        /// Request the creation of a single vignette
        /// </summary>
        /// <param name="typeVignette">The type of vignette.</param>
        /// <param name="menu">The menu it is on.</param>
        /// <param name="itemVignettable">The item that is vignettable.</param>
        /// <param name="overrideNameToDisplay">The name that is displayed in the vignette instend of the name in the library.</param>
        public ViewportVignettes RequestVignetteCreation(TypeVignette typeVignette, MenuVignettable menu, IItemVignettable itemVignettable, string overrideNameToDisplay)
        {
            // This overload does not defer. Called before Initialize, or after Destroy, it reaches
            // the holder checks with no pool root, logs an error and returns null.
            return PrivateRequestVignetteCreation(typeVignette, menu, itemVignettable, overrideNameToDisplay);
        }

        /// <summary>
        /// Private request for the creation of a single vignette
        /// </summary>
        /// <param name="typeVignette">The type of vignette.</param>
        /// <param name="menu">The menu it is on.</param>
        /// <param name="itemVignettable">The item that is vignettable.</param>
        /// <param name="overrideNameToDisplay">The name that is displayed in the vignette instend of the name in the library.</param>
        private ViewportVignettes PrivateRequestVignetteCreation(TypeVignette typeVignette, MenuVignettable menu, IItemVignettable itemVignettable, string overrideNameToDisplay="")
        {
            // Any missing holder stops the request before a vignette is created, so one missing
            // holder blocks every vignette type.
            if (!m_vignettesPoolRoot)
            {
                DebugUtil.Log(LogType.Error, "[VignetteGestionManager] No GameObject m_vignettesPoolRoot found!!!");
                return null;
            }
            
            if (!m_vignettesPool3DModels)
            {
                DebugUtil.Log(LogType.Error, "[VignetteGestionManager] No GameObject m_vignettesPool3DModels found!!!");
                return null;
            }
            
            if (!m_vignettesPoolInfoActions)
            {
                DebugUtil.Log(LogType.Error, "[VignetteGestionManager] No GameObject m_vignettesPoolInfoActions found!!!");
                return null;
            }
            
            if (!m_vignettesPoolSharedFolders)
            {
                DebugUtil.Log(LogType.Error, "[VignetteGestionManager] No GameObject m_vignettesPoolSharedFolders found!!!");
                return null;
            }
            
            if (!m_vignettesPoolImportedDocument)
            {
                DebugUtil.Log(LogType.Error, "[VignetteGestionManager] No GameObject m_vignettesPoolImportedDocument found!!!");
                return null;
            }
            
            if (!m_vignettesPoolAnnotationImportedDocument)
            {
                DebugUtil.Log(LogType.Error, "[VignetteGestionManager] No GameObject m_vignettesPoolAnnotationImportedDocument found!!!");
                return null;
            }
            
            if (!m_vignettesPoolSegmentationItems)
            {
                DebugUtil.Log(LogType.Error, "[VignetteGestionManager] No GameObject m_vignettesPoolSegmentationItems found!!!");
                return null;
            }
            
            if (!m_vignettesPoolSegmentationModels)
            {
                DebugUtil.Log(LogType.Error, "[VignetteGestionManager] No GameObject m_vignettesPoolSegmentationModels found!!!");
                return null;
            }
            
            if (!m_vignettesPoolSegmentationCloud)
            {
                DebugUtil.Log(LogType.Error, "[VignetteGestionManager] No GameObject m_vignettesPoolSegmentationCloud found!!!");
                return null;
            }
            
            if (!m_vignettesPoolAPIObjectInstance)
            {
                DebugUtil.Log(LogType.Error, "[VignetteGestionManager] No GameObject m_vignettesPoolAPIObjectInstance found!!!");
                return null;
            }
            
            if (!m_vignettesPoolAPIGameObject)
            {
                DebugUtil.Log(LogType.Error, "[VignetteGestionManager] No GameObject m_vignettesPoolAPIGameObject found!!!");
                return null;
            }
            
            if (!m_vignettesPoolCreationObject)
            {
                DebugUtil.Log(LogType.Error, "[VignetteGestionManager] No GameObject m_vignettesPoolCreationObject found!!!");
                return null;
            }
            
            if (!m_vignettesPoolFormations)
            {
                DebugUtil.Log(LogType.Error, "[VignetteGestionManager] No GameObject m_vignettesPoolFormations found!!!");
                return null;
            }
            
            if (!m_vignettesPoolEpisodes)
            {
                DebugUtil.Log(LogType.Error, "[VignetteGestionManager] No GameObject m_vignettesPoolEpisodes found!!!");
                return null;
            }
            
            if (!m_vignettesPoolFormationElements)
            {
                DebugUtil.Log(LogType.Error, "[VignetteGestionManager] No GameObject m_vignettesPoolFormationElements found!!!");
                return null;
            }

            // The segmentation tiles of this version take the older (…Behaviour) items: the cuts
            // of the newer envelopes (SegmentationItem) get none.
            if (itemVignettable is SegmentationModel3dGroupItem || itemVignettable is SegmentationCloudItem { Envelope: not null }) return null;

            ViewportVignettes vignette = null;
            // Each cast throws InvalidCastException when the item or menu is of another type,
            // while a null menu or item casts through as null. A type with no case here returns
            // null.
            switch (typeVignette)
            {
                case TypeVignette.ProjectModel:
                    {
                        vignette = CreatePoolVignetteLibrary3DModels(true, overrideNameToDisplay, (Library3dMenu)menu, (VsImportItem)itemVignettable);
                    } break;
                case TypeVignette.ImportedModel:
                    {
                        vignette = CreatePoolVignetteLibrary3DModels(false, overrideNameToDisplay, (Library3dMenu)menu, (VsImportItem)itemVignettable);
                    } break;
                case TypeVignette.InfoAction:
                    {
                        vignette = CreatePoolVignetteInfoAction((InfoActionsMenu) menu, (ToolTipModel3D) itemVignettable);
                    } break;
                case TypeVignette.SharedFolders:
                    {
                        // The folder vignette must exist first. Both shared vignettes created next
                        // copy its Index and read its RefSharedFolders. Only the folder vignette
                        // is returned to the caller; the other two are reachable through the
                        // getters.
                        var sharedFoldersVignette = CreatePoolVignetteSharedFolders((SharedFoldersMenu) menu, (ISharedFolders) itemVignettable);

                        CreatePoolVignetteLibrary3dPartage(sharedFoldersVignette);
                        CreatePoolVignetteFormationPartage(sharedFoldersVignette);
                        
                        vignette = sharedFoldersVignette;
                    } break;
                case TypeVignette.ImportDocument:
                    {
                        vignette = CreatePoolImportedDocumentVignette((DocumentStruct) itemVignettable);
                    } break;
                case TypeVignette.AnnotationImportedDocument:
                    {
                        vignette = CreatePoolAnnotationImportedDocumentVignette((AnnotationImportedDocument) itemVignettable);
                    } break;
                case TypeVignette.SegmentationItem:
                    {
                        vignette = CreatePoolSegmentationItemsVignette((SegmentationItemBehaviour)itemVignettable);
                    }
                    break;
                case TypeVignette.SegmentationModel:
                    {
                        vignette = CreatePoolSegmentationModelsVignette((SegmentationGroupItemBehaviour)itemVignettable);
                    }
                    break;
                case TypeVignette.SegmentationCloud:
                    {
                        vignette = CreatePoolSegmentationCloudVignette((SegmentationCloudItem)itemVignettable);
                    }
                    break;
                case TypeVignette.APIObjectInstanced:
                    {
                        vignette = CreatePoolVignetteAPIObjectInstance((GroupModel3dInfo) itemVignettable);
                    } break;
                case TypeVignette.APIGameObject:
                    {
                        vignette = CreatePoolVignetteAPIGameObject((GameObjectHolderForVignette) itemVignettable);
                    } break;
                case TypeVignette.CreationObject:
                    {
                        vignette = CreatePoolVignetteCreationGameObject((RvDEStrokeItem) itemVignettable);
                    } break;
                case TypeVignette.Formation:
                    {
                        vignette = CreatePoolVignetteFormation((FormationMenu) menu, (FormationUnit) itemVignettable);
                    } break;
                case TypeVignette.Episode:
                    {
                        vignette = CreatePoolVignetteEpisode((FormationMenu) menu, (FormationStep) itemVignettable);
                    } break;
                case TypeVignette.FormationElements:
                    {
                        vignette = CreatePoolVignetteFormationElement((FormationMenu)menu, itemVignettable);
                    } break;
            }

            return vignette;
        }

        #region Library 3d

        /// <summary>
        /// Return the list of vignettes generated to 3d models that are from the imported.
        /// </summary>
        public List<Library3dModelVignette> GetListLibrary3dModelVignettesFromImported()
        {
            return m_listLibrary3dModelVignetteFromImported;
        }
        
        /// <summary>
        /// Return the list of vignettes generated to 3d models that are from the project.
        /// </summary>
        public List<Library3dModelVignette> GetListLibrary3dModelVignettesFromProject()
        {
            return m_listLibrary3dModelVignetteFromProject;
        }

        /// <summary>
        /// Creation of vignette of type model.
        /// </summary>
        /// <param name="is3DModelOfTheProject">Is the 3D model of the project or from outside the project.</param>
        /// <param name="nameToDisplay">The name displayed in the vignette.</param>
        /// <param name="library3dMenu">The vignette 3d model menu.</param>
        /// <param name="vsImportItem">The vs import item that wraps the 3d model.</param>
        /// <returns></returns>
        private Library3dModelVignette CreatePoolVignetteLibrary3DModels(bool is3DModelOfTheProject, string nameToDisplay, Library3dMenu library3dMenu, VsImportItem vsImportItem)
        {
            if (!m_prefabVignetteOfGestionLibrary3D)
            {
                Debug.LogError("[VignetteGestionManager] No prefab for m_prefabVignetteOfGestionLibrary3D.");
                return null;
            }
            
            // The prefab must carry the vignette component. GetComponent returns null otherwise
            // and the next assignment fails.
            Library3dModelVignette vignette = Object.Instantiate(m_prefabVignetteOfGestionLibrary3D, m_vignettesPool3DModels.transform).GetComponent<Library3dModelVignette>();

            // If the 3d model is not in project (!Is3DModelOfTheProject) 
            // And the vs import item (vsImportItem == null), if the vsImportItem is not null 
            // We set the index for counting our 3d model imported from the tablette.
            if (!is3DModelOfTheProject && vsImportItem == null)
            {
                // The counter is shared with info action and shared folder vignettes, so indexes
                // interleave across types. For example, starting from 0, an info action gets 0, a
                // shared folder 1, and a tablet-imported model 2. Models from the project, or with
                // an import item, keep the prefab's Index.
                vignette.Index = m_indexImported3DModelsWithTablette++;
            }

            vignette.RefreshInfo(nameToDisplay);
            
            if (library3dMenu != null)
            {
                vignette.Menu = library3dMenu;
            }
            
            vignette.RefInPool = vignette;
            vignette.SetVsImportItem(vsImportItem);
            vignette.ActivateButtons(false);

            // Add all the 3d models from the project.
            if (is3DModelOfTheProject)
            {
                m_listLibrary3dModelVignetteFromProject.Add(vignette);
            }
            // Add all the 3d models from the imported.
            else
            {
                m_listLibrary3dModelVignetteFromImported.Add(vignette);
            }

            return vignette;
        }

        /// <summary>
        /// Return the library3dModelVignette found and removed in the imported list.
        /// </summary>
        /// <param name="inputLibrary3dModelVignette">The library3dModelVignette searched.</param>
        public Library3dModelVignette DeleteVignetteLibrary3DModelFromImported(Library3dModelVignette inputLibrary3dModelVignette)
        {
            // Vignettes are matched by TargetObject, not by identity, so the argument may be any
            // vignette of the same target; it must not be null. Only the list entry is removed.
            // Destroying the returned vignette's GameObject is left to the caller. Null is
            // returned when nothing matches.
            Library3dModelVignette library3dModelVignette = m_listLibrary3dModelVignetteFromImported.Find(import => import.TargetObject == inputLibrary3dModelVignette.TargetObject);

            if (library3dModelVignette != null)
            {
                m_listLibrary3dModelVignetteFromImported.Remove(library3dModelVignette);
            }

            return library3dModelVignette;
        }

        #endregion

        #region Info Actions

        /// <summary>
        /// Return the list of all info actions vignettes.
        /// </summary>
        public List<InfoActionsVignette> GetListInfoActionsVignettes()
        {
            return m_listInfoActionsVignettes;
        }

        /// <summary>
        /// Creation of vignette of type info action.
        /// </summary>
        /// <param name="infoActionsMenu">The info actions menu.</param>
        /// <param name="tooltip3D">The tooltip3D</param>
        private InfoActionsVignette CreatePoolVignetteInfoAction(InfoActionsMenu infoActionsMenu, ToolTipModel3D tooltip3D)
        {
            if (!m_prefabVignetteOfGestionInfoActions)
            {
                Debug.LogError("[VignetteGestionManager] No prefab for m_prefabVignetteOfGestionInfoActions.");
                return null;
            }
            
            InfoActionsVignette vignette= Object.Instantiate(m_prefabVignetteOfGestionInfoActions, m_vignettesPoolInfoActions.transform).GetComponent<InfoActionsVignette>();

            // Set a index for counting...
            vignette.Index = m_indexImported3DModelsWithTablette++;

            vignette.RefreshInfo(tooltip3D);
            
            if (infoActionsMenu != null)
            {
                vignette.Menu = infoActionsMenu;
            }
            
            vignette.RefInPool = vignette;
            vignette.TargetObject = tooltip3D;

            // Add all the info actions.
            m_listInfoActionsVignettes.Add(vignette);

            OnChangeToListInfoActions?.Invoke();
            
            return vignette;
        }


        /// <summary>
        /// Delete the info action vignette.
        /// </summary>
        /// <param name="tooltip3D">The tooltip to destroy</param>
        public void DeleteVignetteInfoAction(ToolTipModel3D tooltip3D)
        {
            // Camera drones are unlinked while the vignette still exists. The tooltip itself is
            // deleted even when no vignette was found for it.
            InfoActionsVignette vignette = m_listInfoActionsVignettes.Find(import => import.RefTooltip3D == tooltip3D);
            if (vignette != null)
            {
                vignette.UnlinkAllAttachedCameraDrones();
                m_listInfoActionsVignettes.Remove(vignette);
                VS.Util.GameObjectUtil.Destroy(vignette.RefPoolInfoActionsVignette.gameObject);
                OnChangeToListInfoActions?.Invoke();
            }

            // remove tooltip
            if (tooltip3D != null)
            {
                tooltip3D.DeleteTooltip();
            }
        }

        /// <summary>
        /// Send update message to the InfoActionsManager.
        /// </summary>
        /// <param name="tooltip3D">The tooltip to update</param>
        public void SendUpdateMyInfo(ToolTipModel3D tooltip3D)
        {
            InfoActionsVignette infoActionsVignette = m_listInfoActionsVignettes.Find(import => import.RefTooltip3D == tooltip3D);

            // The tooltip must already have an info action vignette. Find returns null otherwise,
            // and the refresh would fail before any listener is told.
            infoActionsVignette.RefreshInfo(tooltip3D);

            OnUpdateToSingleInfoActionElement?.Invoke(infoActionsVignette);
        }

        #endregion

        #region Shared Folders

        /// <summary>
        /// Return the list of all shared folders vignettes that are from the network.
        /// </summary>
        public List<SharedFoldersVignette> GetListSharedFoldersVignettesPartagesOfficials()
        {
            return m_listSharedFoldersVignettesPartagesOfficials;
        }

        /// <summary>
        /// Return of all shared folder vignettes that are from the local.
        /// </summary>
        public List<SharedFoldersVignette> GetListSharedFoldersVignettesPartagesPersonnalises()
        {
            return m_listSharedFoldersVignettesPartagesPersonnalises;
        }

        /// <summary>
        /// Creation of vignette of type shared folders.
        /// </summary>
        /// <param name="sharedFoldersMenu">The shared folders menu.</param>
        /// <param name="sharedFolder">The shared folder.</param>
        private SharedFoldersVignette CreatePoolVignetteSharedFolders(SharedFoldersMenu sharedFoldersMenu, ISharedFolders sharedFolder)
        {
            if (!m_prefabVignetteOfGestionSharedFolders)
            {
                Debug.LogError("[VignetteGestionManager] No prefab for m_prefabVignetteOfGestionSharedFolders.");
                return null;
            }
            
            SharedFoldersVignette vignette= Object.Instantiate(m_prefabVignetteOfGestionSharedFolders, m_vignettesPoolSharedFolders.transform).GetComponent<SharedFoldersVignette>();

            // Set a index for counting...
            vignette.Index = m_indexImported3DModelsWithTablette++;

            vignette.RefreshInfo(sharedFolder, false);
            
            if (sharedFoldersMenu != null)
            {
                vignette.Menu = sharedFoldersMenu;
            }
            
            vignette.RefInPool = vignette;
            vignette.TargetObject = sharedFolder;

            // Add all the shared folders that are from the local.
            if (sharedFolder.GetIsCustomFolder())
            {
                m_listSharedFoldersVignettesPartagesPersonnalises.Add(vignette);
            }
            // Add all the shared folders that are from the network.
            else
            {
                m_listSharedFoldersVignettesPartagesOfficials.Add(vignette);
            }

            // Listeners run as soon as the folder vignette is listed. For the SharedFolders
            // request type, this happens before its library 3d and formation shared vignettes are
            // created, so those are not yet in their lists when this event fires.
            OnChangeToListSharedFoldersPartages?.Invoke();

            return vignette;
        }
        
        /// <summary>
        /// Delete the shared folder vignettes.
        /// </summary>
        /// <param name="sharedFolder">The shared folders.</param>
        public void DeleteVignetteSharedFolders(ISharedFolders sharedFolder)
        {
            List<SharedFoldersVignette> listToUse;
            
            // Add by folder.
            if (sharedFolder.GetIsCustomFolder())
            {
                listToUse = m_listSharedFoldersVignettesPartagesPersonnalises;
            }
            else
            {
                listToUse = m_listSharedFoldersVignettesPartagesOfficials;
            }
            
            SharedFoldersVignette vignette = listToUse.Find(import => import.RefSharedFolders == sharedFolder);
            
            if (vignette != null)
            {
                listToUse.Remove(vignette);
                // Both shared vignettes are removed before the folder vignette is destroyed and
                // listeners are told, so the event never exposes orphaned shared vignettes.
                DeleteVignetteLibrary3dPartageVignette(sharedFolder);
                DeleteVignetteFormationPartageVignette(sharedFolder);

                VS.Util.GameObjectUtil.Destroy(vignette.RefPoolSharedFoldersVignette.gameObject);

                OnChangeToListSharedFoldersPartages?.Invoke();
            }
        }

        #endregion

        #region Library 3d partage

        /// <summary>
        /// Return of all library 3d shared models that are from the network.
        /// </summary>
        public List<Library3dPartageVignette> GetListLibrary3dPartageVignettesPartagesOfficials()
        {
            return m_listLibrary3dPartageVignettesPartagesOfficials;
        }

        /// <summary>
        /// Return of all library 3d shared models that are from the local.
        /// </summary>
        public List<Library3dPartageVignette> GetListLibrary3dPartageVignettesPartagesPersonnalises()
        {
            return m_listLibrary3dPartageVignettesPartagesPersonnalises;
        }

        /// <summary>
        /// Returns the library 3d shared vignettes that were created with a resources file.
        /// </summary>
        public List<Library3dPartageVignette> GetNewlyAddedListLibrary3dPartageVignettesPartagesPersonnalises()
        {
            return m_listNewlyAddedVignettesFromPerso;
        }

        /// <summary>
        /// Creation of vignette of type Library3d Share.
        /// </summary>
        /// <param name="sharedFolderVignette">The shared folder associated with this library 3d shared.</param>
        /// <param name="file"></param>
        private Library3dPartageVignette CreatePoolVignetteLibrary3dPartage(SharedFoldersVignette sharedFolderVignette, VsResourcesFile file = null)
        {
            if (!m_prefabVignetteOfGestionLibrary3dPartage)
            {
                Debug.LogError("[VignetteGestionManager] No prefab for m_prefabVignetteOfGestionLibrary3dPartage.");
                return null;
            }
            
            Library3dPartageVignette vignette = Object.Instantiate(m_prefabVignetteOfGestionLibrary3dPartage, m_vignettesPoolLibrary3dPartage.transform).GetComponent<Library3dPartageVignette>();

            // Set a index for counting...
            vignette.Index = sharedFolderVignette.Index;

            vignette.RefreshInfo(sharedFolderVignette.RefSharedFolders, false);
            
            vignette.RefInPool = vignette;
            vignette.TargetObject = sharedFolderVignette.RefSharedFolders;
            
            // Add all the shared folders.
            if (file != null)
            {
                m_listNewlyAddedVignettesFromPerso.Add(vignette);
            }
            else if (sharedFolderVignette.RefSharedFolders.GetIsCustomFolder())
            {
                m_listLibrary3dPartageVignettesPartagesPersonnalises.Add(vignette);
            }
            else
            {
                m_listLibrary3dPartageVignettesPartagesOfficials.Add(vignette);
            }
            
            return vignette;
        }

        /// <summary>
        /// Delete the library 3d shared vignettes.
        /// </summary>
        /// <param name="sharedFolder">The shared folders.</param>
        private void DeleteVignetteLibrary3dPartageVignette(ISharedFolders sharedFolder)
        {
            List<Library3dPartageVignette> listToUse;
            
            // Add by folder.
            if (sharedFolder.GetIsCustomFolder())
            {
                listToUse = m_listLibrary3dPartageVignettesPartagesPersonnalises;
            }
            else
            {
                listToUse = m_listLibrary3dPartageVignettesPartagesOfficials;
            }
            
            Library3dPartageVignette vignette = listToUse.Find(import => import.RefSharedFolders == sharedFolder);
            
            if (vignette != null)
            {
                listToUse.Remove(vignette);
                
                VS.Util.GameObjectUtil.Destroy(vignette.RefPoolLibrary3dSharedModelsVignette.gameObject);
            }
        }

        #endregion

        #region API Object Instance
        
        /// <summary>
        /// Return the list of all API Object Instance vignettes.
        /// </summary>
        public List<APIObjectInstanceVignette> GetListAPIObjectInstanceVignettes()
        {
            return m_listAPIObjectInstanceVignettes;
        }

        /// <summary>
        /// Creation of vignette of type API object instance.
        /// </summary>
        /// <param name="objectRef">The reference to GroupModel3dInfo.</param>
        private APIObjectInstanceVignette CreatePoolVignetteAPIObjectInstance(GroupModel3dInfo objectRef)
        {
            if (!m_prefabVignetteOfGestionAPIObjectInstance)
            {
                Debug.LogError("[VignetteGestionManager] No prefab for m_prefabVignetteOfGestionAPIObjectInstance.");
                return null;
            }
            
            APIObjectInstanceVignette vignette= Object.Instantiate(m_prefabVignetteOfGestionAPIObjectInstance, m_vignettesPoolAPIObjectInstance.transform).GetComponent<APIObjectInstanceVignette>();
            vignette.SetObjectReference(objectRef);
            m_listAPIObjectInstanceVignettes.Add(vignette);
            
            OnChangeToListAPIObjectInstance?.Invoke();
            
            return vignette;
        }
        
        /// <summary>
        /// Delete a API Object Instance vignettes.
        /// </summary>
        /// <param name="groupModel3d"></param>
        public void DeleteVignetteAPIObjectInstance(GroupModel3dInfo groupModel3d)
        {
            APIObjectInstanceVignette vignette = m_listAPIObjectInstanceVignettes.Find(objectInstanceVignette => objectInstanceVignette.ObjectInstance == groupModel3d);
            if (vignette != null)
            {
                m_listAPIObjectInstanceVignettes.Remove(vignette);
                
                VS.Util.GameObjectUtil.Destroy(vignette.gameObject);
            }

            // The event is raised whether or not a vignette was found.
            OnChangeToListAPIObjectInstance?.Invoke();
        }

        /// <summary>
        /// Clear all the vignettes of API Object Instance.
        /// </summary>
        private void ClearPoolVignetteAPIObjectInstance()
        {
            foreach (var t in m_listAPIObjectInstanceVignettes)
            {
                // Clears the whole pool at once and raises a single change event at the end.
                Object.Destroy(t.gameObject);
            }
            m_listAPIObjectInstanceVignettes.Clear();
            
            OnChangeToListAPIObjectInstance?.Invoke();
        }
        
        #endregion

        #region API GameObject
        
        /// <summary>
        /// Return the list of all GameObject vignettes.
        /// </summary>
        public List<APIGameObjectVignette> GetListAPIGameObjectVignettes()
        {
            return m_listAPIGameObjectVignettes;
        }

        /// <summary>
        /// Creation of vignette of type API game object.
        /// </summary>
        /// <param name="objectRef">The holder of the referenced GameObject.</param>
        private APIGameObjectVignette CreatePoolVignetteAPIGameObject(GameObjectHolderForVignette objectRef)
        {
            if (!m_prefabVignetteOfGestionAPIGameObject)
            {
                Debug.LogError("[VignetteGestionManager] No prefab for m_prefabVignetteOfGestionAPIGameObject.");
                return null;
            }
            
            APIGameObjectVignette vignette= Object.Instantiate(m_prefabVignetteOfGestionAPIGameObject, m_vignettesPoolAPIGameObject.transform).GetComponent<APIGameObjectVignette>();
            vignette.RefInPool = vignette;
            vignette.SetObjectReference(objectRef);
            m_listAPIGameObjectVignettes.Add(vignette);
            
            OnChangeToListAPIGameObject?.Invoke();
            
            return vignette;
        }
        
        /// <summary>
        /// Delete a GameObject vignettes.
        /// </summary>
        /// <param name="objectTarget"></param>
        public void DeleteVignetteAPIGameObject(GameObject objectTarget)
        {
            APIGameObjectVignette GameObjectVignette =
                m_listAPIGameObjectVignettes.Find(GameObjectVignette => GameObjectVignette.ObjectHolder.GOReference == objectTarget);

            if (GameObjectVignette == null)
            {
                return;
            }
            
            m_listAPIGameObjectVignettes.Remove(GameObjectVignette);

            VS.Util.GameObjectUtil.Destroy(GameObjectVignette.gameObject);
            
            OnChangeToListAPIGameObject?.Invoke();
        }

        /// <summary>
        /// Check the reference of the gameObject, if null, destroy the vignette.
        /// </summary>
        /// <returns></returns>
        public IEnumerator CheckAPIGameObjectRef()
        {
            // Object.Destroy takes effect only after the current frame's update, and
            // WaitForEndOfFrame resumes after rendering. By then a GameObject destroyed earlier in
            // this frame compares equal to null through Unity's overloaded ==, so it is caught
            // here. Without the wait, a reference destroyed in the same frame would still look
            // alive.
            yield return new WaitForEndOfFrame();
            // Walking from the last index down lets Remove shift later items without skipping the
            // next one. Destroy is deferred, so the element can still be read and removed by value
            // right after the call.
            for (int i = m_listAPIGameObjectVignettes.Count - 1; i >= 0; i--)
            {
                if (m_listAPIGameObjectVignettes[i].ObjectHolder.GOReference == null)
                {
                    Object.Destroy(m_listAPIGameObjectVignettes[i].gameObject);
                    m_listAPIGameObjectVignettes.Remove(m_listAPIGameObjectVignettes[i]);
                }
            }

            OnChangeToListAPIGameObject?.Invoke();
        }

        #endregion
        
        #region Imported Document

        
        /// <summary>
        /// Return the list of all document vignettes.
        /// </summary>
        public List<ImportedDocumentVignette> GetListImportedDocumentVignettes()
        {
            return m_listImportedDocumentVignettes;
        }

        /// <summary>
        /// Creation of vignette of type document.
        /// </summary>
        /// <param name="documentStruct">The document stucture.</param>
        private ImportedDocumentVignette CreatePoolImportedDocumentVignette(DocumentStruct documentStruct)
        {
            if (!m_prefabVignetteImportDocument)
            {
                Debug.LogError("[VignetteGestionManager] No prefab for m_prefabVignetteImportDocument.");
                return null;
            }
            
            ImportedDocumentVignette vignette= Object.Instantiate(m_prefabVignetteImportDocument, m_vignettesPoolImportedDocument.transform).GetComponent<ImportedDocumentVignette>();

            vignette.RefInPool = vignette;
            vignette.InitializeDocument(documentStruct);
            

            // Add all the documents.
            m_listImportedDocumentVignettes.Add(vignette);
            
            OnChangeToListImportedDocument?.Invoke();
            
            return vignette;
        }

        /// <summary>
        /// Delete the document vignettes.
        /// </summary>
        public void DeleteImportedDocumentVignette(ImportedDocumentVignette vignette)
        {
            // The pooled instance behind RefInPool is what is removed and destroyed, so the caller
            // may pass any vignette whose RefInPool points to it.
            m_listImportedDocumentVignettes.Remove((ImportedDocumentVignette)vignette.RefInPool);

            VS.Util.GameObjectUtil.Destroy(vignette.RefInPool.gameObject);

            OnChangeToListImportedDocument?.Invoke();
        }
        
        #endregion
        
        #region Document Annotation

        /// <summary>
        /// Return the list of all annotation vignettes.
        /// </summary>
        public List<AnnotationImportedDocumentVignette> GetListAnnotationImportedDocumentVignettes()
        {
            return m_listIAnnotationImportedDocumentVignettes;
        }
        
        /// <summary>
        /// Creation of vignette of document annotation.
        /// </summary>
        /// <param name="annotationImportedDocument">The image annotation.</param>
        private AnnotationImportedDocumentVignette CreatePoolAnnotationImportedDocumentVignette(AnnotationImportedDocument annotationImportedDocument)
        {
            if (!m_prefabVignetteAnnotationImportedDocument)
            {
                Debug.LogError("[VignetteGestionManager] No prefab for m_prefabVignetteAnnotationImportedDocument.");
                return null;
            }
            
            AnnotationImportedDocumentVignette vignette= Object.Instantiate(m_prefabVignetteAnnotationImportedDocument, m_vignettesPoolAnnotationImportedDocument.transform).GetComponent<AnnotationImportedDocumentVignette>();

            vignette.RefInPool = vignette;
            vignette.TargetObject = annotationImportedDocument;
            
            vignette.InitializeDocument(annotationImportedDocument);
            // Add all the annotations.
            m_listIAnnotationImportedDocumentVignettes.Add(vignette);
            
            OnChangeToListAnnotationImportedDocument?.Invoke();

            return vignette;
        }
        
        /// <summary>
        /// Delete the document annotation.
        /// </summary>
        public void DeleteAnnotationImportedDocumentVignetteWithoutDestroyingGo(AnnotationImportedDocumentVignette vignette)
        {
            // Removes the vignette and possibly the document file, while the annotation's own
            // GameObject is left to the caller.
            var annotation = (AnnotationImportedDocument) vignette.TargetObject;
            if (annotation != null)
            {
                annotation.MarkToDestroy();
            }

            // The path is read before the vignette leaves the list, because the vignette and its
            // annotation are torn down next.
            string fullPathDocument = annotation.Item.GetPathInInternalDocuments();
            m_listIAnnotationImportedDocumentVignettes.Remove((AnnotationImportedDocumentVignette)vignette.RefInPool);

            VS.Util.GameObjectUtil.Destroy(vignette.RefInPool.gameObject);
            OnChangeToListAnnotationImportedDocument?.Invoke();
            
            // This check runs only after this annotation's vignette has been removed from the
            // list. Otherwise the annotation would match its own path and the file would never be
            // deleted.
            TryDeleteDocumentInInternalDocuments(fullPathDocument);
        }

        /// <summary>
        /// Tries to delete the document in the pool of documents that we use of annotations.
        /// The file is kept while another annotation still uses the same file path.
        /// </summary>
        /// <param name="documentToDeletePath"></param>
        private void TryDeleteDocumentInInternalDocuments(string documentToDeletePath)
        {
            // The file is kept while any remaining annotation resolves to the exact same path
            // string. For example, two annotations on one imported document keep the file until
            // the second one is deleted. The comparison is an ordinal string equality, so two
            // spellings of the same path count as different files.
            foreach (var v in m_listIAnnotationImportedDocumentVignettes)
            {
                var a = (AnnotationImportedDocument) v.TargetObject;
                if (documentToDeletePath == a.Item.GetPathInInternalDocuments())
                {
                    return;
                }
            }

            if (File.Exists(documentToDeletePath))
            {
                File.Delete(documentToDeletePath);
            }
        }

        /// <summary>
        /// Without removeFromSession (a shared folder read again), only the tile goes: the session
        /// and the document file are left as they are.
        /// </summary>
        public void DeleteAnnotationImportedDocumentVignette(AnnotationImportedDocumentVignette vignette, bool removeFromSession)
        {
            if (removeFromSession)
            {
                DeleteAnnotationImportedDocumentVignette(vignette);
                return;
            }
            m_listIAnnotationImportedDocumentVignettes.Remove((AnnotationImportedDocumentVignette)vignette.RefInPool);
            VS.Util.GameObjectUtil.Destroy(vignette.RefInPool.gameObject);
            OnChangeToListAnnotationImportedDocument?.Invoke();
        }

        /// <summary>The tiles of the users' shared document folders.</summary>
        public List<RefreshPartageVignettes> GetCustomSharedDocumentVignetteList()
        {
            return m_listDocumentsPartageVignettes;
        }

        /// <summary>
        /// Delete the annotation image vignettes.
        /// </summary>
        /// <param name="vignette"></param>
        public void DeleteAnnotationImportedDocumentVignette(AnnotationImportedDocumentVignette vignette)
        {
            var annotation = (AnnotationImportedDocument) vignette.TargetObject;
            annotation.MarkToDestroy();
            // The session is told about the removal before the annotation object is destroyed,
            // while ToItem can still read it.
            m_globalManager.SessionManager.OnEditableUpdateDocuments((RvAnnotation3DItem)annotation.ToItem(),  SessionManager.ActionType.REMOVE,true);
            
            // Destroy the annotation.
            Object.Destroy(annotation.gameObject);
            DeleteAnnotationImportedDocumentVignetteWithoutDestroyingGo(vignette);
        }
        
        #endregion

        #region Segmentation

        /// <summary>
        /// Return the list of all segmentation items vignettes.
        /// </summary>
        public List<SegmentationItemVignette> GetListSegmentationItemsVignettes()
        {
            return m_listSegmentationItemsVignette;
        }
        
        /// <summary>
        /// Creation of vignette of segmentation item vignette.
        /// </summary>
        /// <param name="segmentationItem">The segmentation item for vignette.</param>
        /// <returns>The segmentation item vignette inited.</returns>
        private SegmentationItemVignette CreatePoolSegmentationItemsVignette(SegmentationItemBehaviour segmentationItem)
        {
            if (!m_prefabVignetteOfGestionSegmentationItem)
            {
                Debug.LogError("[VignetteGestionManager] No prefab for m_prefabVignetteOfGestionItemSegmentation.");
                return null;
            }
            
            SegmentationItemVignette vignette = Object.Instantiate(m_prefabVignetteOfGestionSegmentationItem, m_vignettesPoolSegmentationItems.transform).GetComponent<SegmentationItemVignette>();

            vignette.RefInPool = vignette;
            vignette.TargetObject = segmentationItem;
            
            vignette.SetLabelName(segmentationItem.Name);

            vignette.RefreshInfo();

            // Add all segmentation item vignettes.
            m_listSegmentationItemsVignette.Add(vignette);

            OnChangeToListSegmentation?.Invoke();
            
            return vignette;
        }
        
        /// <summary>
        /// Delete a segmentation item vignette.
        /// </summary>
        /// <param name="vignette">The targeted segmentation item vignette.</param>
        public void DeleteSegmentationItemVignette(SegmentationItemVignette vignette)
        {
            SegmentationItemBehaviour segmentationItem = (SegmentationItemBehaviour) vignette.TargetObject;
            
            // Destroy model vignettes.
            if (segmentationItem.Models3dGroups.Count > 0)
            {
                // The groups that still hold a vignette are copied first. The per-model deletion
                // changes the item's vignette collections, and working on a snapshot keeps this
                // walk independent of that. Each pass deletes and drops element 0, so exactly
                // count vignettes are deleted.
                List<SegmentationGroupItemBehaviour> listVigSeg = segmentationItem.Models3dGroups.Where(modelGroup => modelGroup.Vignette).ToList();
                int count = listVigSeg.Count;
                for (int i = 0; i < count; i++)
                {
                    DeleteSegmentationModelVignette(listVigSeg[0].Vignette);
                    listVigSeg.RemoveAt(0);
                }
            }
            
            // Destroy cloud vignettes.
            if (segmentationItem.CloudVignette != null)
            {
                DeleteSegmentationCloudVignette(segmentationItem.CloudVignette);
            }

            // The model and cloud vignettes are removed first; each model deletion may send a
            // CHANGE for this item. Only then is the REMOVE for the whole item sent to the
            // session.
            m_globalManager.SessionManager.OnEditableUpdateSegmentation(segmentationItem.VsDeSegmentationItem, SessionManager.ActionType.REMOVE, true);

            m_listSegmentationItemsVignette.Remove((SegmentationItemVignette)vignette.RefInPool);
            SegmentationManager.Instance.RemoveSegmentationItem(segmentationItem);

            // The item GameObject goes only after the segmentation manager has dropped it.
            // Object.Destroy is deferred, so the item stays readable until the frame ends.
            Object.Destroy(segmentationItem.gameObject);
            VS.Util.GameObjectUtil.Destroy(vignette.RefInPool.gameObject);
            
            OnChangeToListSegmentation?.Invoke();
        }
        
        /// <summary>
        /// Creation of vignette of segmentation model vignette.
        /// </summary>
        /// <param name="segmentationGroup">The segmentation model for vignette.</param>
        /// <returns>The segmentation model vignette inited.</returns>
        private SegmentationModelVignette CreatePoolSegmentationModelsVignette(SegmentationGroupItemBehaviour segmentationGroup)
        {
            if (!m_prefabVignetteOfGestionSegmentationModel)
            {
                Debug.LogError("[VignetteGestionManager] No prefab for m_prefabVignetteOfGestionSegmentationModel.");
                return null;
            }
            
            SegmentationModelVignette vignette = Object.Instantiate(m_prefabVignetteOfGestionSegmentationModel, m_vignettesPoolSegmentationModels.transform).GetComponent<SegmentationModelVignette>();

            vignette.RefInPool = vignette;
            vignette.TargetObject = segmentationGroup;
            
            // Init actions after populated.
            vignette.Initialize();
            
            // Linking vignette to segmentation model.
            segmentationGroup.Vignette = vignette;
            // The model vignette is linked in three places: on the group, in the parent item's
            // ModelVignettes, and in this manager's list. DeleteSegmentationModelVignette removes
            // it from the last two.
            segmentationGroup.SegmentationItem.ModelVignettes.Add(vignette);
            
            // Add all segmentation model vignettes.
            m_listSegmentationModelsVignette.Add(vignette);
            
            OnChangeToListSegmentation?.Invoke();
            
            return vignette;
        }
        
        /// <summary>
        /// Delete a segmentation model vignette.
        /// </summary>
        /// <param name="vignette">The targeted segmentation model vignette.</param>
        public void DeleteSegmentationModelVignette(SegmentationModelVignette vignette)
        {
            m_listSegmentationModelsVignette.Remove((SegmentationModelVignette)vignette.RefInPool);
            
            SegmentationGroupItemBehaviour segmentationModel = (SegmentationGroupItemBehaviour) vignette.TargetObject;
            SegmentationManager.Instance.RemoveSegmentationModel(segmentationModel);

            SegmentationItemBehaviour parent = segmentationModel.SegmentationItem;

            // If segmentation is for an import system (not APIs).
            if (segmentationModel.ImportItem != null)
            {
                VsDeSegmentationItem vsSegItem = parent.VsDeSegmentationItem;
                segmentationModel.ImportItem.RemoveSegmentationItem(vsSegItem);
                vsSegItem.RemoveFromSegmentedItemsByImportItem(segmentationModel.ImportItem.GetUuid());
                
                m_globalManager.SessionManager.OnEditableUpdateSegmentation(parent.VsDeSegmentationItem, SessionManager.ActionType.CHANGE, true);
            }
            
            parent.ModelVignettes.Remove((SegmentationModelVignette)vignette.RefInPool);
            // The envelope is recomputed after the model is unlinked from its parent and removed
            // from the segmentation manager, so the data type reflects what segmentation remains.
            DisplayBackSegmentationEnvelope(parent);
            
            VS.Util.GameObjectUtil.Destroy(vignette.RefInPool.gameObject);
            
            OnChangeToListSegmentation?.Invoke();
        }
        
        /// <summary>
        /// Creation of vignette of segmentation cloud vignette.
        /// </summary>
        /// <param name="cloudItem">The segmentation cloud item for vignette.</param>
        /// <returns>The segmentation cloud vignette inited.</returns>
        private SegmentationCloudVignette CreatePoolSegmentationCloudVignette(SegmentationCloudItem cloudItem)
        {
            if (!m_prefabVignetteOfGestionSegmentationCloud)
            {
                Debug.LogError("[VignetteGestionManager] No prefab for m_prefabVignetteOfGestionSegmentationCloud.");
                return null;
            }
            
            SegmentationCloudVignette vignette = Object.Instantiate(m_prefabVignetteOfGestionSegmentationCloud, m_vignettesPoolSegmentationCloud.transform).GetComponent<SegmentationCloudVignette>();

            vignette.RefInPool = vignette;
            vignette.TargetObject = cloudItem;
            
            // Init actions after populated.
            vignette.Initialize();
            
            // Linking vignette to segmentation cloud.
            cloudItem.SegmentationItem.CloudVignette = vignette;
            
            // Add all segmentation cloud vignettes.
            m_listSegmentationCloudVignette.Add(vignette);
            
            OnChangeToListSegmentation?.Invoke();
            
            return vignette;
        }
        
        /// <summary>
        /// Delete a segmentation cloud vignette.
        /// </summary>
        /// <param name="vignette">The targeted segmentation cloud vignette.</param>
        public void DeleteSegmentationCloudVignette(SegmentationCloudVignette vignette)
        {
            m_listSegmentationCloudVignette.Remove((SegmentationCloudVignette)vignette.RefInPool);

            SegmentationCloudItem segmentationCloud = (SegmentationCloudItem) vignette.TargetObject;

            segmentationCloud.SegmentationItem.DestroyCloudSegmentation();
            segmentationCloud.SegmentationItem.CloudVignette = null;
            // The cloud segmentation is destroyed and CloudVignette cleared before the recompute,
            // so the item no longer counts its cloud.
            DisplayBackSegmentationEnvelope(segmentationCloud.SegmentationItem);
            VS.Util.GameObjectUtil.Destroy(vignette.RefInPool.gameObject);
            
            OnChangeToListSegmentation?.Invoke();
        }
        #endregion

        #region Creation Object
        
        /// <summary>
        /// Return the list of all creation object vignettes.
        /// </summary>
        public List<CreationObjectVignette> GetListCreationObjectVignettes()
        {
            return m_listCreationObjectVignettes;
        }

        /// <summary>
        /// Creation of vignette of type creation model.
        /// </summary>
        /// <param name="objectRef">The reference to the stroke item.</param>
        private CreationObjectVignette CreatePoolVignetteCreationGameObject(RvDEStrokeItem objectRef)
        {
            if (!m_prefabVignetteOfCreationObjectVignette)
            {
                Debug.LogError("[VignetteGestionManager] No prefab for m_prefabVignetteOfCreationObjectVignette.");
                return null;
            }
            
            // Only one vignette is kept per stroke item. The Find result is tested through Unity's
            // Object-to-bool conversion, so a request for a stroke that already has a vignette
            // returns null and raises no event.
            if (m_listCreationObjectVignettes.Find(match => match.StrokeItem == objectRef))
            {
                return null;
            }
            
            CreationObjectVignette vignette = Object.Instantiate(m_prefabVignetteOfCreationObjectVignette, m_vignettesPoolCreationObject.transform).GetComponent<CreationObjectVignette>();
            
            vignette.SetObjectReference(objectRef);
            m_listCreationObjectVignettes.Add(vignette);
            
            OnChangeToListCreationObject?.Invoke();
            
            return vignette;
        }
        
        /// <summary>
        /// Delete a creation model vignettes.
        /// </summary>
        /// <param name="objectTarget"></param>
        public void DeleteVignetteCreationGameObject(RvDEStrokeItem objectTarget)
        {
            // The lookup here uses Equals, while creation checks duplicates with ==. Both must
            // resolve to the same stroke for the delete to find the vignette.
            CreationObjectVignette gameObjectVignette =
                m_listCreationObjectVignettes.Find(gameObjectVignette => Equals(gameObjectVignette.StrokeItem, objectTarget));

            if (gameObjectVignette != null)
            {
                m_listCreationObjectVignettes.Remove(gameObjectVignette);

                VS.Util.GameObjectUtil.Destroy(gameObjectVignette.gameObject);
            }
            
            // The event fires even when no vignette matched.
            OnChangeToListCreationObject?.Invoke();
        }
        
        /// <summary>
        /// Clear all the vignettes of creation objects.
        /// </summary>
        private void ClearPoolVignetteCreationGameObject()
        {
            foreach (var t in m_listCreationObjectVignettes)
            {
                Object.Destroy(t.gameObject);
            }
            m_listCreationObjectVignettes.Clear();
            
            OnChangeToListCreationObject?.Invoke();
        }
        #endregion
        
        #region Formation partage

        /// <summary>
        /// Return of all formation shared vignettes from the local.
        /// </summary>
        public List<FormationPartageVignette> GetListFormationPartageVignettesFromImported()
        {
            return m_listFormationPartageVignettesPartagesShared;
        }

        /// <summary>
        /// Return of all formation shared.
        /// </summary>
        public List<FormationPartageVignette> GetListFormationPartageOfficialAndCustomVignettes()
        {
            // A fresh list is built on each call, official entries first, then custom ones.
            // Changing it does not touch the manager's lists.
            List<FormationPartageVignette> toReturn = new List<FormationPartageVignette>();
            toReturn.AddRange(m_listFormationPartageVignettesPartagesOfficials);
            toReturn.AddRange(m_listFormationPartageVignettesPartagesShared);

            return toReturn;
        }
        
        /// <summary>
        /// Return of all formation vignettes.
        /// </summary>
        public List<FormationVignette> GetListFormationVignettes()
        {
            return m_listFormationVignettes;
        }
        
        /// <summary>
        /// Creation of vignette of type Formation Share.
        /// </summary>
        /// <param name="sharedFolderVignette">The shared folder associated with this formation shared.</param>
        /// <param name="file"></param>
        private FormationPartageVignette CreatePoolVignetteFormationPartage(SharedFoldersVignette sharedFolderVignette, VsResourcesFile file = null)
        {
            if (!m_prefabVignetteOfGestionFormationPartage)
            {
                Debug.LogError("[VignetteGestionManager] No prefab for m_prefabVignetteOfGestionLibrary3dPartage.");
                return null;
            }
            
            FormationPartageVignette vignette = Object.Instantiate(m_prefabVignetteOfGestionFormationPartage, m_vignettesPoolFormationPartage.transform).GetComponent<FormationPartageVignette>();

            // Set a index for counting...
            vignette.Index = sharedFolderVignette.Index;

            vignette.RefreshInfo(sharedFolderVignette.RefSharedFolders, false);
            
            vignette.RefInPool = vignette;
            vignette.TargetObject = sharedFolderVignette.RefSharedFolders;
            
            // Add all the shared folders.
            if (file != null)
            {
                m_listNewlyAddedFormationVignettesFromPerso.Add(vignette);
            }
            else if (sharedFolderVignette.RefSharedFolders.GetIsCustomFolder())
            {
                m_listFormationPartageVignettesPartagesShared.Add(vignette);
            }
            else
            {
                m_listFormationPartageVignettesPartagesOfficials.Add(vignette);
            }
            
            OnChangeToListFormation?.Invoke();
            
            return vignette;
        }

        /// <summary>
        /// Creation of vignette of type formation.
        /// </summary>
        /// <param name="formationMenu">The formation menu.</param>
        /// <param name="formationUnit">The formationUnit instance.</param>
        private FormationVignette CreatePoolVignetteFormation(FormationMenu formationMenu, FormationUnit formationUnit)
        {
            if (!m_prefabVignetteOfGestionFormation)
            {
                Debug.LogError("[VignetteGestionManager] No prefab for m_prefabVignetteOfGestionFormation.");
                return null;
            }
            
            FormationVignette vignette = Object.Instantiate(m_prefabVignetteOfGestionFormation, m_vignettesPoolFormations.transform).GetComponent<FormationVignette>();

            vignette.RefInPool = vignette;
            vignette.TargetObject = formationUnit;
            
            if (formationMenu != null)
            {
                vignette.Menu = formationMenu;
            }
            
            vignette.SetLabelName(formationUnit.GetName());

            m_listFormationVignettes.Add(vignette);

            OnChangeToListFormation?.Invoke();

            return vignette;
        }

        /// <summary>
        /// Delete the formation shared vignettes.
        /// </summary>
        /// <param name="sharedFolder">The shared folders.</param>
        private void DeleteVignetteFormationPartageVignette(ISharedFolders sharedFolder)
        {
            // Only custom folders have shared formation vignettes removed here. For an official
            // folder, the method returns without changing anything.
            List<FormationPartageVignette> listToUse = null;
            
            // Add by folder.
            if (sharedFolder.GetIsCustomFolder())
            {
                listToUse = m_listFormationPartageVignettesPartagesShared;
            }
            
            if (listToUse == null)
            {
                return;
            }
            
            FormationPartageVignette vignette = listToUse.Find(import => import.RefSharedFolders == sharedFolder);
            List<FormationVignette> listVignetteToRemove = new List<FormationVignette>();
            
            if (vignette != null)
            {
                listToUse.Remove(vignette);
                
                foreach (FormationVignette formationVignette in m_listFormationVignettes)
                {
                    // A formation belongs to the folder when its directory's full path contains
                    // the folder path as a substring. For example, a formation in
                    // "/data/shared/F1" matches the folder "/data/shared". Matching vignettes
                    // leave the list on this path; their GameObjects are not destroyed here.
                    if (formationVignette.RefFormation.DirPath.FullName.Contains(vignette.RefSharedFolders.GetFolderPath()))
                    {
                        listVignetteToRemove.Add(formationVignette);
                    }
                }

                foreach (FormationVignette t in listVignetteToRemove)
                {
                    if (m_listFormationVignettes.Contains(t))
                    {
                        m_listFormationVignettes.Remove(t);
                    }
                }

                VS.Util.GameObjectUtil.Destroy(vignette.RefPoolFormationSharedModelsVignette.gameObject);
            }
        }

        /// <summary>
        /// Delete a formation vignette
        /// </summary>
        public void DeleteVignetteFormation(FormationVignette vignette)
        {
            // Episode and element vignettes are found through the formation, so they are deleted
            // while TargetObject still points to it, before the formation vignette is destroyed.
            DeleteAllVignettesEpisodeByFormation((FormationUnit)vignette.TargetObject);
            DeleteAllVignettesFormationElementByFormation((FormationUnit)vignette.TargetObject);

            m_listFormationVignettes.Remove((FormationVignette)vignette.RefInPool);
            VS.Util.GameObjectUtil.Destroy(vignette.RefInPool.gameObject);
            
            OnChangeToListFormation?.Invoke();
        }
        
        /// <summary>
        /// Refresh the list of formation, based on modification when changing a sub menu.
        /// </summary>
        public void RefreshListFormation()
        {
            OnChangeToListFormation?.Invoke();
        }

        /// <summary>
        /// Return all the episode vignettes of a targeted formation.
        /// </summary>
        /// <param name="formation">The targeted formation.</param>
        public List<EpisodeVignette> GetListEpisodeVignettesByFormation(FormationUnit formation)
        {
            List<EpisodeVignette> listToReturn = new List<EpisodeVignette>();
            
            // The result follows the formation's step order, not creation order. Steps without a
            // vignette are skipped, and only the first vignette per step is returned.
            foreach (var episode in formation.m_steps)
            {
                EpisodeVignette foundVignette = m_listEpisodeVignettes.Find(episodeVignette => episodeVignette.TargetObject == episode);
                if (foundVignette != null)
                {
                    listToReturn.Add(foundVignette);
                }
            }

            return listToReturn;
        }
        
        /// <summary>
        /// Creation of vignette of type episode.
        /// </summary>
        /// <param name="menu">The episode menu.</param>
        /// <param name="formationStep">The FormationStep instance.</param>
        private EpisodeVignette CreatePoolVignetteEpisode(FormationMenu menu, FormationStep formationStep)
        {
            if (!m_prefabVignetteOfGestionEpisode)
            {
                Debug.LogError("[VignetteGestionManager] No prefab for m_prefabVignetteOfGestionEpisode.");
                return null;
            }
            
            EpisodeVignette vignette = Object.Instantiate(m_prefabVignetteOfGestionEpisode, m_vignettesPoolEpisodes.transform).GetComponent<EpisodeVignette>();

            vignette.RefInPool = vignette;
            vignette.TargetObject = formationStep;
            
            if (menu != null)
            {
                vignette.Menu = menu;
            }
            
            vignette.SetLabelName(formationStep.GetName());

            m_listEpisodeVignettes.Add(vignette);

            OnChangeToListEpisode?.Invoke();

            return vignette;
        }
        
        /// <summary>
        /// Delete a episode vignette
        /// </summary>
        public void DeleteVignetteEpisode(EpisodeVignette vignette)
        {
            m_listEpisodeVignettes.Remove((EpisodeVignette)vignette.RefInPool);
            VS.Util.GameObjectUtil.Destroy(vignette.RefInPool.gameObject);
            
            OnChangeToListEpisode?.Invoke();
        }

        /// <summary>
        /// Delete all episode vignettes of a targeted formation.
        /// </summary>
        /// <param name="formation">The targeted formation.</param>
        private void DeleteAllVignettesEpisodeByFormation(FormationUnit formation)
        {
            foreach (var episode in formation.m_steps)
            {
                EpisodeVignette foundVignette = m_listEpisodeVignettes.Find(episodeVignette => episodeVignette.TargetObject == episode);
                if (foundVignette != null)
                {
                    m_listEpisodeVignettes.Remove((EpisodeVignette)foundVignette.RefInPool);
                    VS.Util.GameObjectUtil.Destroy(foundVignette.RefInPool.gameObject);
                }
            }
            
            OnChangeToListEpisode?.Invoke();
        }

        /// <summary>
        /// Return all the formation element vignettes of a formation.
        /// </summary>
        /// <param name="formation">The formation that contains these formation elements.</param>
        public List<FormationElementVignette> GetListFormationElementVignettes(FormationUnit formation)
        {
            // Returns null when the formation has no vignette. Callers that iterate the result,
            // such as ContainsImportItem, need the formation vignette to exist first.
            FormationVignette foundVignette = m_listFormationVignettes.Find(formationVignette => formationVignette.RefFormation == formation);
            if (foundVignette == null)
            {
                Debug.LogError("[VignetteGestionManager : GetListFormationElementVignettes] foundVignette CANT be null");
                return null;
            }

            List<FormationElementVignette> listToReturn = new List<FormationElementVignette>();
            
            // Every element vignette is tested against every import item and API item of the
            // formation. A vignette is added once per equal item it matches, so duplicate items in
            // the formation yield duplicate entries.
            foreach (var vignette in m_listFormationElementVignettes)
            {
                foreach (VsImportItem importItem1 in formation.GetImportItems())
                {
                    if (vignette.TargetObject is VsImportItem vsImportItem && importItem1.Equals(vsImportItem))
                    {
                        listToReturn.Add(vignette);
                    }
                }
                
                foreach (RvDEItemAPI apiItem1 in formation.ApiWorkspace.ApiItems.Keys)
                {
                    if (vignette.TargetObject is RvDEItemAPI apiItem && apiItem1.Equals(apiItem))
                    {
                        listToReturn.Add(vignette);
                    }
                }
            }
            
            return listToReturn;
        }

        /// <summary>
        /// Resets the item's segmentation state from the two Has flags. For example: a 3D model
        /// without a cloud gives Model3D; a cloud without a model gives Cloud; neither resets
        /// Segmented, DisplayType and DataType to None. When both are true, nothing changes.
        /// </summary>
        private void DisplayBackSegmentationEnvelope(SegmentationItemBehaviour item)
        {
            if (item.Has3DModelSegmentation && !item.HasCloudSegmentation)
            {
                item.DataType = SegmentationItemBehaviour.SegmentationDataType.Model3D;
            }

            if (!item.Has3DModelSegmentation && item.HasCloudSegmentation)
            {
                item.DataType = SegmentationItemBehaviour.SegmentationDataType.Cloud;
            }

            if (!item.Has3DModelSegmentation && !item.HasCloudSegmentation)
            {
                item.VsDeSegmentationItem.Segmented = 0;
                item.DisplayType = SegmentationItemBehaviour.SegmentationDisplayType.None;
                item.DataType = SegmentationItemBehaviour.SegmentationDataType.None;
            }
        }

        /// <summary>
        /// Creation of vignette of type formation element.
        /// </summary>
        /// <param name="formationMenu">The formation menu.</param>
        /// <param name="itemToLink">The item that will be linked to this vignette</param>
        private FormationElementVignette CreatePoolVignetteFormationElement(FormationMenu formationMenu, IItemVignettable itemToLink)
        {
            if (!m_prefabVignetteOfGestionFormationElement)
            {
                Debug.LogError("[VignetteGestionManager] No prefab for m_prefabVignetteOfGestionFormationElement.");
                return null;
            }
            
            FormationElementVignette vignette = Object.Instantiate(m_prefabVignetteOfGestionFormationElement, m_vignettesPoolFormationElements.transform).GetComponent<FormationElementVignette>();

            vignette.RefInPool = vignette;
            vignette.TargetObject = itemToLink;
            
            if (formationMenu != null)
            {
                vignette.Menu = formationMenu;
            }

            // Cases are tried in order, and the first type that matches decides the element type
            // and subtype. An item of any other type is logged but still listed, with no label or
            // type set.
            switch (itemToLink)
            {
                case VsImportItem obj:
                    vignette.SetCurrentTypeOfElement(FormationMenu.GestionElements.Modeles3D);
                    vignette.SetLabelName(obj.Name);
                    break;
                case RvDESensorItem obj:
                    vignette.SetCurrentTypeOfElement(FormationMenu.GestionElements.API);
                    vignette.SetLabelName(obj.GetVignetteName());
                    vignette.SetCurrentGestionElementSubType(FormationMenu.GestionElementsSubTypes.API_Capteurs);
                    break;
                case RvDESignalItem obj:
                    vignette.SetCurrentTypeOfElement(FormationMenu.GestionElements.API);
                    vignette.SetLabelName(obj.GetVignetteName());
                    vignette.SetCurrentGestionElementSubType(FormationMenu.GestionElementsSubTypes.API_Signaux);
                    break;
                case RvDECameraItem obj:
                    vignette.SetCurrentTypeOfElement(FormationMenu.GestionElements.API);
                    vignette.SetLabelName(obj.GetVignetteName());
                    vignette.SetCurrentGestionElementSubType(FormationMenu.GestionElementsSubTypes.API_Cameras);
                    break;
                case RvDELightItem obj:
                    vignette.SetCurrentTypeOfElement(FormationMenu.GestionElements.API);
                    vignette.SetLabelName(obj.GetVignetteName());
                    vignette.SetCurrentGestionElementSubType(FormationMenu.GestionElementsSubTypes.API_Lumieres);
                    break;
                case RvAudioSourceItem obj:
                    vignette.SetCurrentTypeOfElement(FormationMenu.GestionElements.API);
                    vignette.SetLabelName(obj.GetVignetteName());
                    vignette.SetCurrentGestionElementSubType(FormationMenu.GestionElementsSubTypes.API_Sons);
                    break;
                default:
                    Debug.LogError("[VignetteGestionManager : CreatePoolVignetteFormationElement] The type of element is unknown.");
                    break;
            }
            
            m_listFormationElementVignettes.Add(vignette);

            OnChangeToListFormationElements?.Invoke();

            return vignette;
        }
        
        /// <summary>
        /// Delete a formation element vignette.
        /// </summary>
        /// <param name="vignette">The targeted formation element vignette.</param>
        public void DeleteVignetteFormationElement(FormationElementVignette vignette)
        {
            m_listFormationElementVignettes.Remove((FormationElementVignette)vignette.RefInPool);
            VS.Util.GameObjectUtil.Destroy(vignette.RefInPool.gameObject);
            
            OnChangeToListFormationElements?.Invoke();
        }

        /// <summary>
        /// Delete all formation element vignettes of a targeted formation.
        /// </summary>
        /// <param name="formation">The targeted formation.</param>
        public void DeleteAllVignettesFormationElementByFormation(FormationUnit formation)
        {
            // Gather all item vignettable for formation.
            List<IItemVignettable> itemVigToDelete = new List<IItemVignettable>();
            foreach (VsImportItem importItem in formation.GetImportItems())
            {
                itemVigToDelete.Add(importItem);
            }
            foreach (RvDEItemAPI apiItem in formation.ApiWorkspace.ApiItems.Keys)
            {
                itemVigToDelete.Add(apiItem);
            }
            
            // Then search vignettes and delete them finally.
            foreach (var target in itemVigToDelete)
            {
                // Targets are matched by reference, and only the first vignette per target is
                // removed.
                FormationElementVignette foundVignette = m_listFormationElementVignettes.Find(episodeVignette => episodeVignette.TargetObject == target);
                if (foundVignette != null)
                {
                    m_listFormationElementVignettes.Remove((FormationElementVignette)foundVignette.RefInPool);
                    VS.Util.GameObjectUtil.Destroy(foundVignette.RefInPool.gameObject);
                }
            }
            
            OnChangeToListFormationElements?.Invoke();
        }
        
        
        /// <summary>
        /// Return all the formation user vignettes.
        /// </summary>
        public List<FormationUserVignette> GetListFormationUsersVignettes()
        {
            // An empty list is filled lazily with one offline local-user vignette, with no item
            // and no player. No change event is raised for this creation.
            if (m_listFormationUserVignettes.Count == 0)
            {
                DirectCreationPoolVignetteFormationUser(null, null, true);
            }
            
            return m_listFormationUserVignettes;
        }

        /// <summary>
        /// To prevent issue with new connected user after the accept on photon.
        /// </summary>
        private void DelayedOnChangeConnectedFormationUsers()
        {
            // This manager is built with a constructor and cannot start coroutines itself, so it
            // runs them on GlobalManager.Instance. CheckAPIGameObjectRef likewise has to be
            // started by the caller.
            GlobalManager.Instance.StartCoroutine(OnChangeConnectedFormationUsers());
        }

        /// <summary>
        /// Refresh the list of all currently connected users.
        /// </summary>
        private IEnumerator OnChangeConnectedFormationUsers()
        {
            // The half-second delay gives the network layer time to add a newly accepted player to
            // m_players before it is looked up by actor number. Each room change starts its own
            // run. Every run clears and rebuilds the whole list, so the last run to finish decides
            // the final content.
            yield return new WaitForSeconds(0.5f);
            
            // Refresh all other users.
            DeleteAllVignettesFormationUser();

            // Adding local user (which is self). With offline mode handle.
            if (IsPlayerOffline())
            {
                OnChangeToListFormationUsers?.Invoke();
                yield break;
            }
            
            for (int i = 0; i < PhotonNetwork.PlayerList.Length; i++)
            {
                Photon.Realtime.Player otherPlayer = PhotonNetwork.PlayerList[i];
                // A player is matched by Photon actor number. If it is not yet in m_players, the
                // vignette is still created with a null item. PhotonNetwork.PlayerList includes
                // the local player, so the local user gets a vignette in this loop too.
                NetworkOtherUserBehaviour player = PhotonNetworkManager.Instance.PhotonNetworkInstance.m_players.Find(x => x.Id == otherPlayer.ActorNumber);
                
                DirectCreationPoolVignetteFormationUser(player, otherPlayer, false);
            }
            
            // Check if any previous (offline) local player vignettes to remove.
            foreach (var vig in m_listFormationUserVignettes)
            {
                if (vig.IsLocalUserOffline)
                {
                    VS.Util.GameObjectUtil.Destroy(vig.RefInPool.gameObject);
                    m_listFormationUserVignettes.Remove(vig);
                    break;
                }    
            }
            
            OnChangeToListFormationUsers?.Invoke();
        }
        
        /// <summary>
        /// Delete all formation user vignettes.
        /// </summary>
        private void DeleteAllVignettesFormationUser()
        {
            foreach (var vig in m_listFormationUserVignettes)
            {
                VS.Util.GameObjectUtil.Destroy(vig.RefInPool.gameObject);
            }
            
            m_listFormationUserVignettes.Clear();
        }
        
        /// <summary>
        /// Directly creating a target prefab, is used for formation users.
        /// </summary>
        /// <param name="itemToLink">The item targeted.</param>
        /// <param name="playerRef">The player photon reference, null if it's the local user.</param>
        /// <param name="isPlayerOffline">If the player is offline (maybe through live connexion)</param>
        private void DirectCreationPoolVignetteFormationUser(IItemVignettable itemToLink, Photon.Realtime.Player playerRef, bool isPlayerOffline)
        {
            if (!m_prefabVignetteOfGestionFormationUser)
            {
                Debug.LogError("[VignetteGestionManager] No prefab for m_prefabVignetteOfGestionFormationUser.");
                return;
            }
            
            FormationUserVignette vignette = Object.Instantiate(m_prefabVignetteOfGestionFormationUser, m_vignettesPoolFormationUsers.transform).GetComponent<FormationUserVignette>();

            vignette.RefInPool = vignette;
            vignette.TargetObject = itemToLink;
            
            // Set reference to photon player if exists.
            vignette.SetPlayerRef(playerRef);

            // Force init for local user if offline mode.
            if (isPlayerOffline)
            {
                vignette.SetIsLocalUserOffline();
            }
            
            vignette.RefreshVignetteInfo();

            m_listFormationUserVignettes.Add(vignette);
        }
        
        /// <summary>
        /// Return true/false if the local user is offline.
        /// </summary>
        private bool IsPlayerOffline()
        {
            // Any missing piece counts as offline: the network manager, its instance, its player
            // list, the current room, or PlayerList. Outside a room, PhotonNetwork.CurrentRoom is
            // null, so a connected client that is not in a room is treated as offline.
            if (PhotonNetworkManager.Instance == null || PhotonNetworkManager.Instance.PhotonNetworkInstance == null ||
                PhotonNetworkManager.Instance.PhotonNetworkInstance.m_players == null || PhotonNetwork.CurrentRoom == null ||
                PhotonNetwork.PlayerList == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// When creating a formation, check whether an import is already concerned.
        /// </summary>
        /// <param name="importItem">The import item concerned.</param>
        /// <param name="formation">The formation ref concerned.</param>
        /// <returns></returns>
        public bool ContainsImportItem(VsImportItem importItem, FormationUnit formation)
        {
            var listElements = GetListFormationElementVignettes(formation);
            foreach (var element in listElements)
            {
                // Import items are compared by UUID, so a different instance of the same import
                // counts as already present.
                if (element.TargetObject is VsImportItem item && importItem.GetUuid() == item.GetUuid())
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
        #endregion
    }

}
