/*
 * Runs a tabbed panel for a library of 3D models, with Import, Bibliotheque3D, Gestion and
 * Parametres tabs. On the Import side, a SimpleFileBrowser dialog (world-space in VR, overlay
 * otherwise) writes the chosen paths, joined with ";", into an input field; Import3DModelToGestion
 * later splits them and hands each valid model to the Library3dManager. On the Gestion side, two
 * lists of model vignettes (from the project and from imports) are rebuilt from the
 * VignetteGestionManager whenever manager events fire. Selected vignettes open a contextual action
 * window that can delete, share, teleport, toggle gravity or toggle keyplan visibility. Lifecycle
 * methods subscribe and unsubscribe these events, and m_destroyCalled stops teardown from
 * reactivating objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Script._3DModelDisplay.VsImportItem;
using Components.MultiChoices;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using SimpleFileBrowser;
using Script;
using UnityEngine.Serialization;
using VS;
using VS.Util;
using Script.Util;
using Script.AbstractClasses;
using Sirenix.Utilities;
using Script.IHM.SimpleFileBrowser;
using Script.IHM.SharedFolders;
using Script.IHM.Scroll;

namespace Script.Library3d
{
    using FileBrowser = global::SimpleFileBrowser.FileBrowser;
    public class Library3dMenu : MenuVignettable
    {
        #region Sublets Declaration
        /// <summary>
        /// Each value names one tab; GetMenuPanel and GetMenuTabButton map it to that tab's panel
        /// and button.
        /// </summary>
        public enum Sublets
        {
            Import,
            Bibliotheque3D,
            Gestion,
            Parametres
        }
        /// <summary>
        /// When this tool is a miniature, OnEnable, OnDisable and Start return at once, so that
        /// copy never subscribes to events or builds lists.
        /// </summary>
        [SerializeField]
        private VS.Interaction.ToolBehaviour m_toolBehaviour;

        /// <summary>
        /// Start clicks this tab's button, so the first tab shown goes through the same listener as
        /// a user click.
        /// </summary>
        [SerializeField]
        private Sublets m_initialShownSublet = Sublets.Gestion;

        [SerializeField]
        private Script.IHM.MenuWithTabsGenerator m_menuWithTabsGenerator;

        [SerializeField]
        private List<TextMeshProUGUI> m_titlesWithColorChanges = new List<TextMeshProUGUI>();

        [SerializeField]
        private Color m_titlesColor = new Color();

        [SerializeField]
        private Image m_loadingBarImage;

        [SerializeField]
        private TextMeshProUGUI m_loadingBarText;

        //Import
        [SerializeField]
        private GameObject m_importMenuGo;

        [SerializeField]
        private Button m_importSublet;

        [SerializeField]
        private TMP_InputField m_diskPathInputField;

        [SerializeField]
        private TMP_InputField m_nameInputField;

        [SerializeField]
        private Transform m_fileBrowserParent;

        [SerializeField]
        private TMP_Dropdown m_saveToDropDown;

        [SerializeField]
        private TMP_Dropdown m_importToDropDown;
        /// <summary>
        /// Static, so every instance shares it: Import3DModelToGestion stores the last import
        /// target, and Awake restores it into the dropdown of the next menu created.
        /// </summary>
        private static int ImportToDropDownValue = 0;

        [SerializeField]
        private GameObject m_ToHideWhenfileBrowser;

        [SerializeField]
        private Transform m_mainImportUiProgressBarHolder;

        [SerializeField]
        private Toggle m_zIsUpToggle;

        //Bibliotheque 3D
        [SerializeField]
        private GameObject m_bibliotheque3DMenuGo;

        [SerializeField]
        private Button m_bibliotheque3DSublet;

        //Parameters
        [SerializeField]
        private GameObject m_parametersMenuGo;

        [SerializeField]
        private Button m_parametersSublet;

        //Gestion
        [SerializeField]
        private GameObject m_gestionMenuGo;

        [SerializeField]
        private Button m_gestionSublet;

        [SerializeField]
        private Transform m_contentParentTransformOfFromProject;
        [SerializeField]
        private ScrollRect m_scrollRectFromProject;

        /// <summary>
        /// Keeps the reference that was serialized under the field name m_contentParentTransform.
        /// </summary>
        [FormerlySerializedAs("m_contentParentTransform")]
        [SerializeField]
        private Transform m_contentParentTransformOfFromImported;

        [SerializeField]
        private ScrollRect m_scrollRectFromImported;

        [SerializeField]
        private Toggle m_toggleActivateMultiSelection_fromProject;

        [SerializeField]
        private GameObject m_containerCheckboxesMultiSelection_fromProject;

        [SerializeField]
        private Button m_buttonSelectAll_fromProject;

        [SerializeField]
        private Button m_buttonUNSelectAll_fromProject;

        [SerializeField]
        private Button m_button3Points_fromProject;

        [SerializeField]
        private Button m_buttonSelectAll_fromImported;

        [SerializeField]
        private Button m_buttonUNSelectAll_fromImported;
        
        [SerializeField]
        private Button m_button3Points_fromImported;

        [SerializeField]
        private GameObject m_multiChoicesWindowBehaviour;

        [SerializeField]
        private GameObject m_dropDownWindowBehaviour;
        
        [SerializeField]
        private GameObject m_cutCopyWindow;

        [SerializeField]
        private Script.IHM.MenuWithTabsGenerator m_gestionTabsMenu;
        #endregion

        #region Conversion status

        [SerializeField]
        private GameObject m_mainConversionTextGameObject;

        [SerializeField]
        private TextMeshProUGUI m_numberConversionText;

        #endregion

        /// <summary>
        /// Holds whichever file browser is open, world-space or overlay, so
        /// ResetImportPanelToStandardUse can destroy it.
        /// </summary>
        private GameObject m_instanceOfWorldFileBrowser = null;
        private Model3DManager m_model3dManager = null;
        /// <summary>
        /// Set at the start of OnDestroy so ResetImportPanelToStandardUse only destroys the browser
        /// and does not reactivate this object or other UI during teardown.
        /// </summary>
        private bool m_destroyCalled = false;
        #region Multi Selection

        private const bool ALLOW_MULTI_SELECTION = true;

        /// <summary>
        /// Each Gestion tab carries its own MultiChoicesBehaviour, so selection state is read from
        /// whichever tab is on screen; the result is null when no tab or component is found.
        /// </summary>
        protected override MultiChoicesBehaviour MultiChoicesBehaviour { get {
            return m_gestionTabsMenu?.CurrentDisplayedMenu?.gameObject.GetComponent<MultiChoicesBehaviour>();
        }}
        #endregion
        /// <summary>
        /// Where the main import progress UI is placed.
        /// </summary>
        public Transform ProgressBarHolder { get => m_mainImportUiProgressBarHolder; }

        private void OnEnable()
        {
            // Miniature copies stay passive and register no handlers.
            if (m_toolBehaviour && m_toolBehaviour.m_isMiniature)
                return;

            Script.General.Managers.Library3dManager.OnChangeToLibrary3dImportModelGroupsImportedWithTablet += ReloadListOfVignettes;
            Model3DManager.OnModelImportedWithTablette += UnblockButtonsImportedModelsToGestion;
            // Refreshes the conversion counter at once, because conversions may have started or
            // ended while the panel was disabled.
            UpdateConversionStatus();
            VSImporter.OnNewConversionEvent += UpdateConversionStatus;
            VSImporter.OnEndConversionEvent += UpdateConversionStatus;


            var powerwall = Script.General.Managers.GlobalManager.Instance.PowerWallManager;
            powerwall.ActionPowerWallUpdateFileBrowerDoubleClickDeltaTime += UpdatePowerWallFileBrowserDoubleClickDeltaTime;

            // Rebuilds both lists, since manager events raised while disabled were not received.
            ReloadListOfVignettes();
        }

        private void OnDisable()
        {
            if (m_toolBehaviour && m_toolBehaviour.m_isMiniature)
                return;

            // Mirrors the subscriptions made in OnEnable; the progress bar handler stays attached
            // because Awake, not OnEnable, adds it.
            Script.General.Managers.Library3dManager.OnChangeToLibrary3dImportModelGroupsImportedWithTablet -= ReloadListOfVignettes;
            Model3DManager.OnModelImportedWithTablette -= UnblockButtonsImportedModelsToGestion;
            VSImporter.OnNewConversionEvent -= UpdateConversionStatus;
            VSImporter.OnEndConversionEvent -= UpdateConversionStatus;

            var powerwall = Script.General.Managers.GlobalManager.Instance.PowerWallManager;
            powerwall.ActionPowerWallUpdateFileBrowerDoubleClickDeltaTime -= UpdatePowerWallFileBrowserDoubleClickDeltaTime;

            // Closes any open selection or folder-picker window, so no window stays bound to a
            // selection that may change before the panel returns.
            if (m_multiChoicesWindowBehaviour.activeSelf)
            {
                CloseMultiChoicesWindow();
            }

            if (m_dropDownWindowBehaviour.activeSelf)
            {
                CloseDropDownWindow();
            }
        }

        private void OnDestroy()
        {
            // Must be set before ResetImportPanelToStandardUse runs, so it only destroys the
            // browser.
            m_destroyCalled = true;
            try
            {
                // Destroys a browser still open from this menu and drops every static handler,
                // including the progress bar one that Awake added. Any exception raised during
                // teardown is discarded.
                ResetImportPanelToStandardUse();
                Script.General.Managers.Library3dManager.OnChangeToLibrary3dImportModelGroupsImportedWithTablet -= ReloadListOfVignettes;
                Script.General.Managers.Library3dManager.OnMainImportProgressInPercentageChanged -= UpdateMainProgressBar;
                Model3DManager.OnModelImportedWithTablette -= UnblockButtonsImportedModelsToGestion;
                VSImporter.OnNewConversionEvent -= UpdateConversionStatus;
                VSImporter.OnEndConversionEvent -= UpdateConversionStatus;
            }
            catch (Exception)
            { }
        }

        private void Awake()
        {
            // Falls back to a MenuWithTabsGenerator on the same object when none is assigned.
            if (m_menuWithTabsGenerator == null)
            {
                m_menuWithTabsGenerator = GetComponent<Script.IHM.MenuWithTabsGenerator>();
            }
            if (m_importMenuGo == null || m_importSublet == null ||
                m_bibliotheque3DMenuGo == null || m_bibliotheque3DSublet == null ||
                m_gestionMenuGo == null || m_gestionSublet == null ||
                m_parametersMenuGo == null || m_parametersSublet == null)
            {
                // Prints each ancestor's name, from this object up to the root, so the
                // misconfigured instance can be found in the hierarchy.
                for (Transform transform = this.transform; transform != null; transform = transform.parent)
                {
                    print(transform.name);
                }
                Debug.LogError("Missing references for the Library 3D Helper Menu. Can't initialize Library 3D Menu.");
                // Returns before restoring the dropdown and before subscribing to progress, so a
                // misconfigured menu never shows progress.
                return;
            }

            // Restores the import target last used by any instance; the default is 0, in front of
            // the user.
            m_importToDropDown.value = ImportToDropDownValue;

            Script.General.Managers.Library3dManager.OnMainImportProgressInPercentageChanged += UpdateMainProgressBar;
        }

        private void Start()
        {
            if (m_toolBehaviour && m_toolBehaviour.m_isMiniature)
                return;

            ChangeTab();
            ReloadListOfVignettes();

            // The license can only be checked after initial loading ends. If loading is still
            // running, the check is queued on the end-of-loading event.
            if (LaunchingBehaviour.InitialLoadingEnded)
            {
                CheckImportLicense();
            }
            else
            {
                LaunchingBehaviour.OnEndInitialLoadingAction += () => CheckImportLicense();
            }
        }

        private void CheckImportLicense()
        {
            // Without the import license, the Import tab is blocked, a message is shown when it is
            // clicked, and the Gestion panel is shown instead.
            if (!Script.General.Managers.GlobalManager.Instance.Library3dManager.HasImport3DModelsLicense())
            {
                m_menuWithTabsGenerator.BlockTabAndAddMessageOnClick(m_importSublet, ("Tablette", "NoImport3DModelsLicense"));
                m_menuWithTabsGenerator.Navigate(m_gestionMenuGo);
            }


        }

        private void ChangeTab()
        {
            // Invoking the button's onClick runs whatever navigation its listeners do, rather than
            // showing the panel directly.
            switch (m_initialShownSublet)
            {
                case Sublets.Import:
                    m_importSublet.onClick?.Invoke();
                    break;

                case Sublets.Bibliotheque3D:
                    m_bibliotheque3DSublet.onClick?.Invoke();
                    break;

                case Sublets.Gestion:
                    m_gestionSublet.onClick?.Invoke();
                    break;

                case Sublets.Parametres:
                    m_parametersSublet.onClick?.Invoke();
                    break;
            }
        }

        private void UpdatePowerWallFileBrowserDoubleClickDeltaTime()
        {
            // Only the world-space VR browser is stored in m_instancedFileBrowser, so this applies
            // the PowerWall double-click delay only to that browser and only in PowerWall mode.
            if (InputManager.IsPowerWallMode() && m_instancedFileBrowser != null)
            {
                var powerwall = Script.General.Managers.GlobalManager.Instance.PowerWallManager;
                m_instancedFileBrowser.SetDoubleClickTime(powerwall.FileBrowserDoubleClickDeltaTime);
            }
        }

        #region File Navigation
        /// <summary>
        /// The VsFileBrowser inside the world-space browser; it is used to push the PowerWall
        /// double-click time.
        /// </summary>
        private VsFileBrowser m_instancedFileBrowser;
        public void OpenFileBrowser()
        {
            // Destroys any browser already open and restores the panel before a new one is made.
            ResetImportPanelToStandardUse();

            if (VSPlayer.Instance.IsVRMode())
            {
                // In VR, the browser is created in world space under m_fileBrowserParent and
                // scaled to 35% of its prefab size. The import controls are hidden, and its
                // overlay button switches to the overlay browser.
                m_instanceOfWorldFileBrowser = VsFileBrowser.InstantiateWorldFileBrowser(m_fileBrowserParent);
                m_instanceOfWorldFileBrowser.transform.localScale *= 0.35f;
                m_ToHideWhenfileBrowser.SetActive(false);
                var vsFileBrowser = m_instanceOfWorldFileBrowser.GetComponentInChildren<VsFileBrowser>();
                if (vsFileBrowser)
                {
                    m_instancedFileBrowser = vsFileBrowser;
                    UpdatePowerWallFileBrowserDoubleClickDeltaTime();
                    vsFileBrowser.DefineToOverlayButtonAction(SwitchFromWorldToOverlay);
                }

            }
            else
            {
                m_instanceOfWorldFileBrowser = VsFileBrowser.InstantiateOverlayFileBrowser();
                // Outside VR, the whole menu is deactivated while the overlay browser is up, which
                // also runs OnDisable and drops its event subscriptions until the menu is shown
                // again.
                gameObject.SetActive(false);
            }

            Script.General.Managers.GlobalManager.Instance.GetIHMButtonMenu().SetActive(false);

            // On success, the selected paths fill the path field; on cancel, the panel is
            // restored.
            InitializeFileBrowser(OnSuccess, ResetImportPanelToStandardUse);
        }

        public void Import3DModelToGestion()
        {
            // Paths come from OnSuccess joined by ";"; for example "a.fbx;b.obj" yields two
            // imports. An empty field yields one empty path, which fails File.Exists and is only
            // logged.
            foreach (var input in m_diskPathInputField.text.Split(";", StringSplitOptions.None))
            {
                if (!File.Exists(input))
                {
                    Debug.LogError("[Library3dMenu] :: file " + input + " doesn't exists.");
                }
                else
                {
                    // Existing files that are not a supported model format are logged and skipped;
                    // the other entries are still processed.
                    if (!new FileInfo(input).IsModel())
                    {
                        Debug.LogError("[Library3dMenu] :: file " + input + " is not a supported model.");
                        continue;
                    }

                    var modelFileName = Path.GetFileName(input);
                    Script.General.Managers.TypeImportTo TypeImportTo = Script.General.Managers.TypeImportTo.FrontOfUser;
                    // Dropdown 0 imports in front of the user and 1 in front of the eyes; the Z-up
                    // toggle picks the Volume variant of either. Any other value keeps
                    // FrontOfUser. For example, value 1 with the toggle on gives
                    // FrontOfEyesVolume.
                    switch (m_importToDropDown.value)
                    {
                        case 0:
                            TypeImportTo = m_zIsUpToggle.isOn ? Script.General.Managers.TypeImportTo.FrontOfUserVolume : Script.General.Managers.TypeImportTo.FrontOfUser;
                            break;
                        case 1:
                            TypeImportTo = m_zIsUpToggle.isOn ? Script.General.Managers.TypeImportTo.FrontOfEyesVolume : Script.General.Managers.TypeImportTo.FrontOfEyes;
                            break;
                        default:
                            Debug.LogError("[Library3dMenu] :: The value selected for the DropDown does not exists. The value will be set as : TypeImportTo.FrontOfUser");
                            break;
                    }
                    Script.General.Managers.GlobalManager.Instance.Library3dManager?.AddToGestionImportedModels(input, modelFileName, TypeImportTo, this);
                }
            }


            // Remembered statically, so the next menu instance opens with the same target.
            ImportToDropDownValue = m_importToDropDown.value;

            m_menuWithTabsGenerator.Navigate(m_gestionMenuGo);
            // Runs on a later frame, after Navigate, so the imported list is scrolled to where new
            // entries appear.
            Invoke("GoToListBottom", 0.01f);

            m_diskPathInputField.text = "";
            m_nameInputField.text = "";
        }

        void GoToListBottom()
        {
            // 0 is the bottom of a vertical ScrollRect.
            m_scrollRectFromImported.verticalNormalizedPosition = 0;
        }
        #endregion

        #region Load and Create prefabs

        /// <summary>
        /// Both containers are cleared and refilled with fresh clones of the manager's vignettes,
        /// so any earlier per-instance state, such as shown checkboxes, is rebuilt from scratch.
        /// </summary>
        private void ReloadListOfVignettes()
        {
            GameObjectUtil.ClearChildren(m_contentParentTransformOfFromProject);
            GameObjectUtil.ClearChildren(m_contentParentTransformOfFromImported);
            var vignetteGestionManager = Script.General.Managers.GlobalManager.Instance.VignetteGestionManager;

            foreach (var vignette in vignetteGestionManager.GetListLibrary3dModelVignettesFromProject())
            {
                CreateInstancesVignetteOfGestionPrefab(vignette, m_contentParentTransformOfFromProject, false);
            }
            foreach (var vignette in vignetteGestionManager.GetListLibrary3dModelVignettesFromImported())
            {
                CreateInstancesVignetteOfGestionPrefab(vignette, m_contentParentTransformOfFromImported, true);
            }
        }

        private void CreateInstancesVignetteOfGestionPrefab(Library3dModelVignette vignette, Transform contentParentTransform, bool isImported)
        {
            //Hide imported files already in local database of panier
            if(isImported)
            {
                // Compares this vignette's import item with every user model stored locally in
                // each non-project resource file. A match means the model already lives in a local
                // database, so no clone is made for the imported list.
                foreach (var resources in Script.General.Managers.GlobalManager.Instance.SessionManager.GetResPackFile().GetNonProjectFiles())
                {
                    foreach (var importItem in resources.GetUserModelsInLocalDataBase())
                    {
                        if (Equals(importItem, vignette.GetVsImportItem()))
                            return;
                    }
                }
            }
            
            // The manager's vignette acts as a template: its object is cloned into the list, and
            // the clone is then linked to the same pool entry, import item and index, and to this
            // menu.
            var go = UnityEngine.Object.Instantiate(vignette.gameObject, contentParentTransform);

            InitializeVignetteScrollDisabler(contentParentTransform, go);

            var libraryScript = go.GetComponent<Library3dModelVignette>();
            libraryScript.RefInPool = vignette.RefPoolLibrary3dModelVignette;
            libraryScript.SetVsImportItem(vignette.GetVsImportItem());
            libraryScript.Index = vignette.Index;
            libraryScript.Menu = this;
            libraryScript.IsConfirmationWindowPresent = vignette.IsConfirmationWindowPresent;
            // Buttons are enabled only when no confirmation window is pending on the source
            // vignette, so a pending confirmation keeps the clone locked.
            if (!libraryScript.IsConfirmationWindowPresent)
            {
                libraryScript.SetInteractableButtons(true);
            }
            libraryScript.RefreshEyeIcons();
            libraryScript.RefreshItemDataTypeIcons();
            // New clones show their checkbox when the current tab is already in multi-selection
            // mode, so a reload does not hide the selection UI.
            if (MultiChoicesBehaviour?.isMultipleSelectionActive ?? false)
                libraryScript.DisplayCheckBox(true);
        }

        private static void InitializeVignetteScrollDisabler(Transform contentParentTransform, GameObject go)
        {
            ScrollDisabler scrollDisabler = go.GetComponent<ScrollDisabler>();
            // Expects the content transform two levels below its ScrollRect, as in Unity's
            // ScrollRect, Viewport, Content layout; a different nesting gives a ScrollRect lookup
            // on the wrong object.
            GameObject contentGameObject = contentParentTransform.parent.parent.gameObject;
            scrollDisabler.Initialize(contentGameObject.GetComponent<ScrollRect>());
        }

        private void UnblockButtonsImportedModelsToGestion(int index)
        {
            // Only the -1 notification triggers a full reload; any other index is ignored here.
            if (index == -1)
            {
                ReloadListOfVignettes();
            }
        }

        public void RequestDelete3dModel(Library3dModelVignette library3dModelVignette)
        {
            // Logs and does nothing when no confirmation window is assigned.
            if (!m_confirmationWindowBehaviour)
            {
                Debug.LogError("No prefab for ConfirmationWindowBehaviour.");
                return;
            }

            OpenConfirmationWindow();

            var confirmationWindowBehaviour = m_confirmationWindowBehaviour.GetComponent<ConfirmationWindowBehaviour>();

            // Confirming deletes the model; either answer goes through a path that closes the
            // window.
            confirmationWindowBehaviour.SetDialogBox(LocalizationUtil.GetLocalizedString("Tablette", "Voulez-vous vraiment supprimer l'objet ?"),
                () => ConfirmedDelete3dModel(library3dModelVignette),
                CloseConfirmationWindow);

        }

        public override void DeleteTarget(ViewportVignettes vignette, string localeID)
        {
            // Opens the shared confirmation window with the caller's localized message.
            m_confirmationWindowBehaviour.gameObject.SetActive(true);
            m_confirmationWindowBehaviour.SetDialogBox(LocalizationUtil.GetLocalizedString("Tablette", localeID),
                () =>
                {
                    var item = vignette.TargetObject;
                    // A model used by segmentation items needs a second confirmation in the same
                    // window. On that second confirmation, the model is removed from segmentation
                    // before the vignette deletes its target.
                    if (item is VsImportItem targetI
                        && targetI.Segmentation3dItems.Count > 0)
                    {
                        m_confirmationWindowBehaviour.SetDialogBox(LocalizationUtil.GetLocalizedString("Tablette", "deleteSegmentationOn3dModels"), () =>
                        {
                            Segmentation.SegmentationManager.Instance.RemoveModelFromSegmentationItems(targetI);
                            vignette.ConfirmDeleteTarget();
                            CancelDelete();
                        }, CancelDelete);
                    }
                    else
                    {
                        vignette.ConfirmDeleteTarget();
                        CancelDelete();
                    }
                }
                , CancelDelete);
        }

        /// <summary>
        /// Same flow as RequestDelete3dModel, but one confirmation covers the whole list.
        /// </summary>
        public void RequestMultiDelete3dModel(List<Library3dModelVignette> listLibrary3dModelVignettes)
        {
            if (!m_confirmationWindowBehaviour)
            {
                Debug.LogError("No prefab for ConfirmationWindowBehaviour.");
                return;
            }

            OpenConfirmationWindow();

            var confirmationWindowBehaviour = m_confirmationWindowBehaviour.GetComponent<ConfirmationWindowBehaviour>();

            confirmationWindowBehaviour.SetDialogBox(
                LocalizationUtil.GetLocalizedString("Tablette", "DeleteSelection"),
                () => ConfirmedMultiDelete3dModel(listLibrary3dModelVignettes),
                CloseConfirmationWindow);
        }

        private void ConfirmedDelete3dModel(Library3dModelVignette library3dModelVignette)
        {
            // The 3D manager is fetched from GlobalManager on first use and cached.
            if (m_model3dManager == null)
            {
                m_model3dManager = Script.General.Managers.GlobalManager.Instance.Manager3D;
            }

            bool success = m_model3dManager.DeleteImported3dModelInRuntime(library3dModelVignette);

            // A failed runtime delete leaves the library groups untouched, so the entry remains
            // listed.
            if (!success)
            {
                CloseConfirmationWindow();
                return;
            }
            Script.General.Managers.GlobalManager.Instance.Library3dManager?.DeleteLibrary3dImportModelGroupsImportedWithTablette(library3dModelVignette);
            CloseConfirmationWindow();
        }

        private void OpenConfirmationWindow()
        {
            m_confirmationWindowBehaviour.gameObject.SetActive(true);
        }

        /// <summary>
        /// Closes the window first, then handles each vignette on its own, so one failure does not
        /// stop the rest.
        /// </summary>
        private void ConfirmedMultiDelete3dModel(List<Library3dModelVignette> listLibrary3dModelVignettes)
        {
            if (m_model3dManager == null)
            {
                m_model3dManager = Script.General.Managers.GlobalManager.Instance.Manager3D;
            }

            CloseConfirmationWindow();

            string messageReadOnly = LocalizationUtil.GetLocalizedString("Tablette","notificationReadOnly");
            string messageLocked = LocalizationUtil.GetLocalizedString("Tablette", "notificationLocked");

            foreach (var lib in listLibrary3dModelVignettes)
            {
                // A resource file must be writable and locked by this user before deletion. Each
                // failing item raises its own notification; for example, three read-only items
                // give three read-only notices.
                if (!(lib.GetVsImportItem().GetResFile().IsWriteable()))
                {
                    NotificationManager.Get().CreateNotification(messageReadOnly);
                }

                else if (!(lib.GetVsImportItem().GetResFile().IsLockedByMe()))
                {
                    NotificationManager.Get().CreateNotification(messageLocked);
                }

                else if (m_model3dManager.DeleteImported3dModelInRuntime(lib)) 
                {
                    // Library groups are updated only for models whose runtime delete succeeded.
                    Script.General.Managers.GlobalManager.Instance.Library3dManager?.DeleteLibrary3dImportModelGroupsImportedWithTablette(lib);
                }
            }
        }

        private void CloseConfirmationWindow()
        {
            m_confirmationWindowBehaviour.gameObject.SetActive(false);
        }
        #endregion

        #region Import Panel
        private void ResetImportPanelToStandardUse()
        {
            // After OnDestroy starts, objects are not reactivated; only the browser is destroyed.
            if (!m_destroyCalled)
            {
                gameObject.SetActive(true);
                m_ToHideWhenfileBrowser.SetActive(true);
                Script.General.Managers.GlobalManager.Instance.GetIHMButtonMenu().SetActive(true);
            }
            // Unity's overloaded bool check also treats an already destroyed browser as absent.
            if (m_instanceOfWorldFileBrowser)
            {
                GameObjectUtil.Destroy(m_instanceOfWorldFileBrowser);
            }
        }

        private void SwitchFromWorldToOverlay()
        {
            // Destroys the world browser and restores the panel before the overlay browser hides
            // it again.
            ResetImportPanelToStandardUse();
            m_instanceOfWorldFileBrowser = VsFileBrowser.InstantiateOverlayFileBrowser();

            Script.General.Managers.GlobalManager.Instance.GetIHMButtonMenu().SetActive(false);
            gameObject.SetActive(false);
            // Cancelling the overlay reopens through OpenFileBrowser, which in VR mode builds the
            // world-space browser again.
            InitializeFileBrowser(OnSuccess, OpenFileBrowser);

            // Temporary notification lasting 10 seconds.
            NotificationManager.Get().CreateTemporaryNotification("Veuillez retirer votre casque afin d'interagir avec la fenêtre d'import des modèles 3D", 10f);
        }

        private void OnSuccess(string[] files)
        {
            // A null or empty selection is logged and the method returns without touching the path
            // field.
            if (files.IsNullOrEmpty())
            {
                Debug.LogError("[Library3dMenu] Via browser :: no item selected.");
                return;
            }
            // The ";" separator is what Import3DModelToGestion splits on; for example, two files
            // give "C:/a.fbx;C:/b.obj".
            m_diskPathInputField.text = string.Join(";", files);
            ResetImportPanelToStandardUse();
        }

        private void InitializeFileBrowser(FileBrowser.OnSuccess onSuccess, FileBrowser.OnCancel onCancel)
        {
            string localized = LocalizationUtil.GetLocalizedString("Tablette", "Choosefilesimport");

            // Restricts the dialog to the supported 3D model extensions.
            FileBrowser.SetFilters(true, ExtensionUtil.Supported3DModelsFormats);
            FileBrowser.ShowLoadDialog(
                onSuccess,
                onCancel,
                FileBrowser.PickMode.Files,//this allows user to select multiple files or just one
                true,
                null, null, //initial directory is empty, name of file is empty
                localized,
                "Select");
        }
        #endregion

        #region IHM Helpers

        /// <summary>
        /// Returns the panel for a tab, or null for a value outside the enum.
        /// </summary>
        public GameObject GetMenuPanel(Sublets sublets)
        {
            switch (sublets)
            {
                case Sublets.Import:
                    return m_importMenuGo;

                case Sublets.Bibliotheque3D:
                    return m_bibliotheque3DMenuGo;

                case Sublets.Gestion:
                    return m_gestionMenuGo;

                case Sublets.Parametres:
                    return m_parametersMenuGo;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the tab button for a tab, or null for a value outside the enum.
        /// </summary>
        public Button GetMenuTabButton(Sublets sublets)
        {
            switch (sublets)
            {
                case Sublets.Import:
                    return m_importSublet;

                case Sublets.Bibliotheque3D:
                    return m_bibliotheque3DSublet;

                case Sublets.Gestion:
                    return m_gestionSublet;

                case Sublets.Parametres:
                    return m_parametersSublet;

                default:
                    return null;
            }
        }


        /// <summary>
        /// Applies m_titlesColor to every title in m_titlesWithColorChanges.
        /// </summary>
        private void RebuildGraphics()
        {
            foreach (TextMeshProUGUI textMeshProUGUI in m_titlesWithColorChanges)
            {
                textMeshProUGUI.color = m_titlesColor;
            }
        }
        #endregion

        /// <summary>
        /// Clears the path and name fields; the dropdown selections stay as they are.
        /// </summary>
        public void ResetInputsAndDropDrowns()
        {
            m_diskPathInputField.text = "";
            m_nameInputField.text = "";
        }

        #region Progress bar
        private void UpdateMainProgressBar(float valueOfProgressInPercentage, Script.General.Managers.Library3dManager sender)
        {
            // Values of 99.9 or more count as finished and hide the bar, so a final value just
            // under 100 still clears it.
            if (valueOfProgressInPercentage >= 99.9f)
            {
                m_loadingBarImage.gameObject.SetActive(false);
                return;
            }

            m_loadingBarImage.gameObject.SetActive(true);
            // Percent maps to the 0–1 fill range, and the label keeps two decimals; for example,
            // 42.5 gives a fill of 0.425 and "42.50%".
            m_loadingBarImage.fillAmount = valueOfProgressInPercentage / 100;
            m_loadingBarText.text = string.Format("{0:0.00}", valueOfProgressInPercentage) + "%";
        }

        private void UpdateConversionStatus()
        {
            // The counter shows the number of entries in the importer's concurrent conversion
            // dictionary and is hidden when that number is zero.
            var conversions = VSImporter.ConversionConcurrentDictionary.Count;
            if (conversions > 0)
            {
                m_mainConversionTextGameObject.SetActive(true);
                m_numberConversionText.SetText(conversions.ToString());
            }
            else
            {
                m_mainConversionTextGameObject.SetActive(false);
            }
        }
        #endregion

        #region Multi Selection Options

        public void CloseMultiChoicesWindow()
        {
            // Closes the selection window of the Gestion tab now on screen.
            MultiChoicesBehaviour.CloseWindow();
        }

        public void OnButton3PointsALL_fromImported()
        {
            
            // The selection comes from the current tab's MultiChoicesBehaviour. An empty selection
            // shows a notice for 6 seconds instead of opening the window.
            var listFiltered = GetListVignettesCheckboxesSelected();
            if (listFiltered.Count == 0)
            {
                string localized = LocalizationUtil.GetLocalizedString("Tablette", "PleaseSelectAtLeastOneElement");
                NotificationManager.Get().CreateTemporaryNotification(localized, 6f);
                return;
            }
            // false selects the imported-models set of actions, where Delete and AddToSharedFolder
            // are bound.
            OpenMultiChoiceWindowsforALLSelected(listFiltered, false);
        }

        public void OnButton3PointsALL_fromProject()
        {

            var listFiltered = GetListVignettesCheckboxesSelected();
            if (listFiltered.Count == 0)
            {
                string localized = LocalizationUtil.GetLocalizedString("Tablette", "PleaseSelectAtLeastOneElement");
                NotificationManager.Get().CreateTemporaryNotification(localized, 6f);
                return;
            }
            // true selects the project-models set of actions, where Delete and AddToSharedFolder
            // carry no action.
            OpenMultiChoiceWindowsforALLSelected(listFiltered, true);
        }

        public void OnButton3PointsForVignettes(Library3dModelVignette vignette)
        {
            var listFiltered = new List<Library3dModelVignette>() { vignette };
            // User data items get the imported-models actions; any other type, or a missing import
            // item, gets the project-models actions.
            if (vignette.GetVsImportItem() != null && vignette.GetVsImportItem().ItemDataType == VsImportItem.VSItemDataType.User)
            {
                OpenMultiChoiceWindowsforALLSelected(listFiltered, false);
            }
            else
                OpenMultiChoiceWindowsforALLSelected(listFiltered, true);
        }

        private List<Library3dModelVignette> GetListVignettesCheckboxesSelected()
        {
            // The `as` cast turns any selected option that is not a Library3dModelVignette into a
            // null entry instead of throwing.
            return MultiChoicesBehaviour.SelectedOptions.Select(option => option as Library3dModelVignette).ToList();
        }

        

        private void PopUpWindowSelectSharedFolderTarget(List<Library3dModelVignette> listToApplyOperations)
        {
            OpenDropDownWindowforALL_fromImported(listToApplyOperations);
        }

        /// <summary>
        /// Flips each item on its own, so a mixed selection stays mixed; for example, A true and B
        /// false become A false and B true.
        /// </summary>
        private void ToogleGravityforALLSelected(List<Library3dModelVignette> listToApplyOperations)
        {
            foreach (var lib in listToApplyOperations)
            {
                lib.GetVsImportItem().UseGravity = !lib.GetVsImportItem().UseGravity;
            }
        }

        private void TeleportforALLSelected(List<Library3dModelVignette> listToApplyOperations)
        {

            // A single vignette uses its own teleport button logic.
            if (listToApplyOperations.Count == 1)
            {
                listToApplyOperations[0].ButtonTeleportToTarget();
                return;
            }

            List<GameObject> listGO = new List<GameObject>();
            // The first vignette's bounds seed globalBounds, so the default zero-size box at the
            // origin is never included in the union.
            Bounds globalBounds = new Bounds();
            var state = Script.General.AppState.PossibleStates.WHITE_ROOM;
            for (int i = 0; i < listToApplyOperations.Count; i++)
            {
                var goList = listToApplyOperations[i].GetMyGOs();
                listGO.AddRange(goList);
                // Bounds are recalculated from each vignette's current objects before its
                // m_refBounds is read.
                Script.General.Managers.GlobalManager.Instance.Manager3D.RecalculateCurrentBounds(goList, listToApplyOperations[i]);
                if (i == 0)
                {
                    globalBounds = listToApplyOperations[i].m_refBounds;
                }
                else
                {
                    globalBounds.Encapsulate(listToApplyOperations[i].m_refBounds);
                }
                // One point-cloud model in the selection is enough to teleport in point-cloud
                // mode; otherwise the white room state is used.
                if (listToApplyOperations[i].GetVsImportItem().AppState == Script.General.AppState.PossibleStates.POINT_CLOUD_MODE)
                    state = Script.General.AppState.PossibleStates.POINT_CLOUD_MODE;
            }
            TeleportTo3dModel(globalBounds, listGO, null, state);
        }

        private void ShowHideInPlanAllSelected(List<Library3dModelVignette> listToApplyOperations)
        {
            foreach (var lib in listToApplyOperations)
            {
                lib.ToggleHideInPlan();
            }
        }

        /// <summary>
        /// Builds the six-entry action list. In the project variant, Delete and AddToSharedFolder
        /// are given no action. In the imported variant, they lead to deletion and to the
        /// shared-folder picker.
        /// </summary>
        void OpenMultiChoiceWindowsforALLSelected(List<Library3dModelVignette> listToApplyOperations, bool areProject3DModels)
        {
            if (!m_multiChoicesWindowBehaviour)
            {
                Debug.LogError("No prefab for MultiChoiceWindowBehaviour.");
                return;
            }

            System.Action butTeleport = null;
            // Teleport gets an action only when exactly one vignette is selected; otherwise its
            // entry gets null.
            if (listToApplyOperations.Count == 1)
            {
                butTeleport = () =>
                {
                    TeleportforALLSelected(listToApplyOperations);
                };
            }

            System.Action butShowHideInPlan = null;
            string butShowHideInPlanLocalized = "";
            if (listToApplyOperations.Count >= 1)
            {
                butShowHideInPlan = () =>
                {
                    ShowHideInPlanAllSelected(listToApplyOperations);
                };
                // The label is formatted with the first item's keyplan visibility, even though the
                // action toggles every item. This assumes the first TargetObject is a
                // VsImportItem.
                butShowHideInPlanLocalized = LocalizationUtil.GetLocalizedString("Tablette", "ShowHideSurLePlan", ((VsImportItem)listToApplyOperations[0].TargetObject).IsVisibleInKeyplan);
            }

            System.Action butToggleGravity = () =>
            {
                ToogleGravityforALLSelected(listToApplyOperations);
            };
            string localePrefix = "Tablette";



            if (areProject3DModels)
            {
                MultiChoicesBehaviour.OpenWindow(new List<ContextualAction>
                {
                    new ContextualAction(() => ChangeMultiSelectionVisibility(listToApplyOperations), LocalizationUtil.GetLocalizedString(localePrefix, "ShowHideEn3D")),
                    new ContextualAction(null, LocalizationUtil.GetLocalizedString(localePrefix, "Delete")),
                    new ContextualAction(null, LocalizationUtil.GetLocalizedString(localePrefix, "AddToSharedFolder")),
                    new ContextualAction(butTeleport, LocalizationUtil.GetLocalizedString("ConfigurationIHM","Teleportation")),
                    new ContextualAction(butShowHideInPlan, butShowHideInPlanLocalized),
                    new ContextualAction(butToggleGravity, LocalizationUtil.GetLocalizedString(localePrefix, "ToggleGravity"))
                });
            }
            else
            {
                MultiChoicesBehaviour.OpenWindow(new List<ContextualAction>
                {
                    new ContextualAction(() => ChangeMultiSelectionVisibility(listToApplyOperations), LocalizationUtil.GetLocalizedString(localePrefix, "ShowHideEn3D")),
                    new ContextualAction(() => RequestMultiDelete3dModel(listToApplyOperations), LocalizationUtil.GetLocalizedString(localePrefix, "Delete")),
                    new ContextualAction(() => PopUpWindowSelectSharedFolderTarget(listToApplyOperations), LocalizationUtil.GetLocalizedString(localePrefix, "AddToSharedFolder")),
                    new ContextualAction(butTeleport, LocalizationUtil.GetLocalizedString("ConfigurationIHM", "Teleportation")),
                    new ContextualAction(butShowHideInPlan, butShowHideInPlanLocalized),
                    new ContextualAction(butToggleGravity, LocalizationUtil.GetLocalizedString(localePrefix, "ToggleGravity"))
                });
            }


        }

        /// <summary>
        /// Shows the shared-folder picker window.
        /// </summary>
        private void OpenDropDownWindow()
        {
            m_dropDownWindowBehaviour.SetActive(true);
        }
        private void CloseDropDownWindow()
        {
            m_dropDownWindowBehaviour.SetActive(false);
        }
        /// <summary>
        /// Shows the window that asks whether to cut or copy.
        /// </summary>
        private void OpenCutCopyWindow() {
            m_cutCopyWindow.SetActive(true);
        }
        private void CloseCutCopyWindow()
        {
            m_cutCopyWindow.SetActive(false);
        }
        /// <summary>
        /// Adds each item to the destination folder, using isCopy for every item in the list. When
        /// isCopy is true, the vignette also gets HideItem(false).
        /// </summary>
        private void SendSelectionToPartage(List<Library3dModelVignette> listToApplyOperations, SharedFoldersVignette sharedFolderDestination, bool isCopy)
        {
            CloseCutCopyWindow();
            foreach (var vignette in listToApplyOperations)
            {
                sharedFolderDestination.AddItemToFolder(vignette.GetVsImportItem(), isCopy);
                if (isCopy)
                {
                    vignette.HideItem(false);
                }

            }
        }
        void OpenDropDownWindowforALL_fromImported(List<Library3dModelVignette> listToApplyOperations)
        {
            // Logs and stops when no folder-picker window is assigned.
            if (!m_dropDownWindowBehaviour)
            {
                Debug.LogError("No prefab for DropDownWindowBehaviour.");
                return;
            }
            OpenDropDownWindow();
            DropDownWindowBehaviour dropDownWindowBehaviour = m_dropDownWindowBehaviour.GetComponent<DropDownWindowBehaviour>();
            List<SharedFoldersVignette> listOfSharedFolders = new List<SharedFoldersVignette>();
            // Official shared folders are listed first, then personalised ones.
            listOfSharedFolders.AddRange(Script.General.Managers.GlobalManager.Instance.VignetteGestionManager.GetListSharedFoldersVignettesPartagesOfficials());
            listOfSharedFolders.AddRange(Script.General.Managers.GlobalManager.Instance.VignetteGestionManager.GetListSharedFoldersVignettesPartagesPersonnalises());
            dropDownWindowBehaviour.SetDialogBox(
                LocalizationUtil.GetLocalizedString("AvatarUI", "Destination"),
                listOfSharedFolders,
                (sharedFolderDestination) =>
                {
                    OpenCutCopyWindowforALL_fromImported(listToApplyOperations, sharedFolderDestination);
                },
                CloseDropDownWindow
                );
        }

        void OpenCutCopyWindowforALL_fromImported(List<Library3dModelVignette> listToApplyOperations, SharedFoldersVignette sharedFoldersVignette)
        {
            if (!m_cutCopyWindow)
            {
                Debug.LogError("No prefab for cutCopyWindowBehaviour.");
                return;
            }
            // The folder picker is closed before the cut/copy window opens, so only one of them is
            // shown at a time.
            CloseDropDownWindow();
            OpenCutCopyWindow();
            CutOrCopyWindowBehaviour cutCopyWindowBehaviour = m_cutCopyWindow.GetComponent<CutOrCopyWindowBehaviour>();
            // The first callback passes isCopy false and the second passes true to
            // SendSelectionToPartage.
            cutCopyWindowBehaviour.SetDialogBox(
                LocalizationUtil.GetLocalizedString("Tablette", "CopyOrCut"),
                () => SendSelectionToPartage(listToApplyOperations, sharedFoldersVignette, false),
                () => SendSelectionToPartage(listToApplyOperations, sharedFoldersVignette, true)
                );
        }

        /// <summary>
        /// Sets all four tab buttons to the same interactable state.
        /// </summary>
        public void ChangeTabsInteractableState(bool areTabsInteractables)
        {
            m_importSublet.interactable = areTabsInteractables;
            m_bibliotheque3DSublet.interactable = areTabsInteractables;
            m_gestionSublet.interactable = areTabsInteractables;
            m_parametersSublet.interactable = areTabsInteractables;
        }

        /// <summary>
        /// The multi-selection controls of the Gestion lists; those a prefab leaves unset are skipped.
        /// </summary>
        public void ChangeTabletElementsInteractableState(bool areInteractables)
        {
            foreach (Selectable element in new Selectable[] { m_toggleActivateMultiSelection_fromProject, m_buttonSelectAll_fromProject,
                         m_buttonUNSelectAll_fromProject, m_button3Points_fromProject, m_buttonSelectAll_fromImported,
                         m_buttonUNSelectAll_fromImported, m_button3Points_fromImported })
            {
                if (element) element.interactable = areInteractables;
            }
        }

        public void ChangeInstancedModel3dItemsInteractable(bool areInteractables)
        {
            // GetComponentsInChildren without includeInactive returns only active vignettes, so
            // inactive ones keep their current button state.
            foreach (var vignette in m_contentParentTransformOfFromProject.GetComponentsInChildren<Library3dModelVignette>()
                         .Concat(m_contentParentTransformOfFromImported.GetComponentsInChildren<Library3dModelVignette>()))
            {
                vignette.SetInteractableButtons(areInteractables);
            }
        }
        #endregion
    }
}
