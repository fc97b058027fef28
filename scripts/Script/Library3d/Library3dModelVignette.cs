/*
 * Drives one library list tile bound to an import item held in the base class's TargetObject, from
 * loading progress to a usable entry. While the model is not yet created, OnEnable and Start run
 * LoopOnLoading, which feeds UpdateLoadingBar once per second; reaching 100 runs Initialization,
 * which shows the buttons, sets whether they respond and redraws the eye and data-type icons.
 * Visibility requests go through SetTargetVisibility to Model3DManager and then notify
 * Library3dManager, whose OnChange3dModelVisibility event redraws the eye icons of subscribed
 * tiles. Teleport relies on Manager3D writing m_refBounds back through this tile, and deletion
 * must pass resource-file checks before Manager3D and Library3dManager remove the model and its
 * entry.
 */
using Script.General;
using Script.General.Managers;
using Script.Vignettes;
using Script.Network.Photon;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Script.Library3d
{
    /// <summary>
    /// List tile for one imported model: shows loading progress, then enables teleport, visibility
    /// and delete once the model exists.
    /// </summary>
    public class Library3dModelVignette : SelectableViewportVignette
    {
        /// <summary>
        /// Teleport, delete and eye buttons are shown and hidden by ActivateButtons; each shown
        /// button is also registered with m_scrollDisabler and removed from it when hidden.
        /// </summary>
        [SerializeField] private UnityEngine.UI.Button m_teleportButton = default;
        [SerializeField] private UnityEngine.UI.Button m_deleteButton = default;
        [SerializeField] private UnityEngine.UI.Button m_eyeButton = default;
        /// <summary>
        /// Overlay shown by DisplayOnFailedImport when the item's live state is Failed.
        /// </summary>
        [SerializeField] private GameObject m_failedImportGo = default;

        [SerializeField] private UnityEngine.UI.Button m_selectedButton = default;
        [SerializeField] private UnityEngine.UI.Button m_deselectedButton = default;

        /// <summary>
        /// FormerlySerializedAs keeps inspector references saved under the old field name, so the
        /// rename does not drop them.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("m_EyeIconEnable")]
        [SerializeField]
        private GameObject m_eyeIconEnable = default;

        [UnityEngine.Serialization.FormerlySerializedAs("m_EyeIconDisable")]
        [SerializeField]
        private GameObject m_eyeIconDisable = default;

        /// <summary>
        /// Hidden by UpdateLoadingBar at 100 and again by both icon refresh methods once the model
        /// exists.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("m_LoadingBarGO")]
        [SerializeField]
        private GameObject m_loadingBarGo = default;

        /// <summary>
        /// fillAmount receives the loading percentage divided by 100, so 0..100 maps to 0..1.
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("m_LoadingBarWheel")]
        [SerializeField]
        private UnityEngine.UI.Image m_loadingBarWheel = default;

        [UnityEngine.Serialization.FormerlySerializedAs("m_LoadingBarText")]
        [SerializeField]
        private TMPro.TextMeshProUGUI m_loadingBarText = default;

        /// <summary>
        /// ActivateButtons and DisplayOnFailedImport call this without a null check, so it must be
        /// assigned whenever any of the buttons is.
        /// </summary>
        [SerializeField]
        private Script.IHM.Scroll.ScrollDisabler m_scrollDisabler = default;

        /// <summary>
        /// Container for the three data-type icons; RefreshItemDataTypeIcons hides it first and
        /// shows it again only once the model exists.
        /// </summary>
        [SerializeField]
        private GameObject m_dataTypeIcon = default;

        /// <summary>
        /// At most one of these three icons is active, chosen from ItemDataType; a type outside
        /// Project, User, LevelDesign and LevelDesignAssetBundle shows none of them.
        /// </summary>
        [SerializeField]
        private GameObject m_projectDataTypeIcon = default;
        [SerializeField]
        private GameObject m_userDataTypeIcon = default;
        [SerializeField]
        private GameObject m_levelDesignDataTypeIcon = default;

        /// <summary>
        /// Filled by Manager3D.RecalculateCurrentBounds or with the asset-bundle bounds in
        /// ButtonTeleportToTarget, then passed to the menu's TeleportTo3dModel.
        /// </summary>
        public Bounds m_refBounds = default;

        /// <summary>
        /// Casts the base RefInPool, so a pooled reference of another type throws
        /// InvalidCastException.
        /// </summary>
        public Library3dModelVignette RefPoolLibrary3dModelVignette
        {
            get
            {
                return (Library3dModelVignette)RefInPool;
            }
        }

        /// <summary>
        /// Holds no state of its own and reads TargetObject on every access, so assigning
        /// TargetObject in SetVsImportItem is what binds the tile.
        /// </summary>
        private Script._3DModelDisplay.VsImportItem.VsImportItem m_importItem
        {
            get
            {
                return (Script._3DModelDisplay.VsImportItem.VsImportItem)TargetObject;
            }
        }

        /// <summary>
        /// When true, ActivateButtons hides delete even for user data; it is false unless changed
        /// elsewhere.
        /// </summary>
        private bool m_hideDeleteButton = false;

        /// <summary>
        /// Falls back to a cast to Library3dPartageMenu, so any other menu type throws
        /// InvalidCastException here.
        /// </summary>
        private Library3dMenu m_myMenuImplementationLibrary3DMenu
        {
            get { if(m_menu is Library3dMenu)
                {
                    return (Library3dMenu)m_menu;
                }
                else
                {
                    return ((Library3dPartageMenu)m_menu).GetLibraryMenu();
                }
            }
        }

        /// <summary>
        /// With no item linked, the buttons are hidden, but the icon refresh and the subscription
        /// still run; both refresh methods return early for a null item.
        /// </summary>
        private void OnEnable()
        {
            if (m_importItem != null)
            {
                if (!m_importItem.IsModelCreated())
                {
                    // Polls loading progress while the tile is active; the button refresh below
                    // still runs even while loading.
                    StartCoroutine(LoopOnLoading(m_importItem));
                }
                // During loading the buttons stay hidden and the icon refresh and visibility
                // subscription are skipped, so they are only set up once loading ends.
                if (!ActivateButtonsBasedOnImportItem(m_importItem))
                {
                    return;
                }
            }
            else
            {
                ActivateButtons(false);
            }
            RefreshEyeIcons();
            RefreshItemDataTypeIcons();
            Library3dManager.OnChange3dModelVisibility += RefreshEyeIcons;
        }

        private void OnDisable()
        {
            // Hiding the buttons also takes them out of the scroll disabler list.
            ActivateButtons(false);
            if (m_importItem != null && !m_importItem.IsModelCreated())
            {
                // StopCoroutine with a freshly created enumerator does not match the running one,
                // so the polling loop only ends through its own exit condition or when the object
                // is disabled.
                StopCoroutine(LoopOnLoading(m_importItem));
            }
            // Removing a handler that was never added does nothing for a C# event, so this stays
            // balanced when OnEnable returned early.
            Library3dManager.OnChange3dModelVisibility -= RefreshEyeIcons;
        }

        /// <summary>
        /// When the model already exists, the tile initializes at once; otherwise initialization
        /// waits for LoopOnLoading to reach 100.
        /// </summary>
        private void Start()
        {
            if (m_importItem == null)
            {
                Debug.LogError("[Library3dImportModelGroup] ERROR");
                return;
            }

            if (!m_importItem.IsModelCreated())
            {
                StartCoroutine(LoopOnLoading(m_importItem));
                return;
            }
            Initialization(true);
        }
        private void OnDestroy()
        {
            if (m_importItem == null)
            {
                Debug.LogError("[Library3dImportModelGroup] ERROR");
            }
            else
            {
                StopCoroutine(LoopOnLoading(m_importItem));
            }

            // Unsubscribes here too, so a destroyed tile no longer receives visibility events.
            Library3dManager.OnChange3dModelVisibility -= RefreshEyeIcons;
        }

        /// <summary>
        /// Only the label changes; the linked item is not renamed here.
        /// </summary>
        public void RefreshInfo(string newName)
        {
            SetLabelName(newName);
        }
        public Script._3DModelDisplay.VsImportItem.VsImportItem GetVsImportItem()
        {
            return m_importItem;
        }
        /// <summary>
        /// Binds only once; later calls with a different item are ignored while one is already
        /// linked.
        /// </summary>
        public void SetVsImportItem(Script._3DModelDisplay.VsImportItem.VsImportItem importItem)
        {
            if (m_importItem == null && importItem != null)
            {
                TargetObject = importItem;
                // Links the item back to this tile so the item can reach it.
                importItem.SetVignette(this);
                if (!ActivateButtonsBasedOnImportItem(importItem))
                {
                    return;
                }

                RefreshEyeIcons();
            }
        }

        /// <summary>
        /// Returns false only while the item is Loading, telling callers to skip the icon refresh.
        /// Example: a Failed user import with no model gets teleport and eye hidden, delete still
        /// shown, because delete ignores activate, and the failure overlay shown.
        /// </summary>
        private bool ActivateButtonsBasedOnImportItem(Script._3DModelDisplay.VsImportItem.VsImportItem importItem)
        {
            if (importItem.CurrentLiveState == Script._3DModelDisplay.VsImportItem.VsImportItem.LiveState.Loading)
            {
                ActivateButtons(false);
                return false;
            }

            ActivateButtons(importItem.IsModelCreated());
            if(importItem.CurrentLiveState == Script._3DModelDisplay.VsImportItem.VsImportItem.LiveState.Failed)
            {
                DisplayOnFailedImport();
            }
            return true;
        }

        /// <summary>
        /// Returns the item's Holder, or null when no item is linked.
        /// </summary>
        public GameObject GetRootGo()
        {
            if (m_importItem == null)
            {
                return null;
            }
            return m_importItem.Holder;
        }

        /// <summary>
        /// Forces the initialized state whatever the item's state, then runs the optional callback.
        /// </summary>
        public void EndOfRefGoInitialization(UnityEngine.Events.UnityAction toInvokeIfProjectData = null)
        {
            Initialization(true);
            if (toInvokeIfProjectData != null)
            {
                toInvokeIfProjectData();
            }
        }

        private void Initialization()
        {
            // A failed model also counts as initialized, so the failure overlay and the delete
            // button become usable.
            Initialization(m_importItem.IsModelCreated() || m_importItem.IsModelFailed());
        }

        /// <summary>
        /// Buttons are made visible before their interactability is set; both icon sets are then
        /// redrawn from the item.
        /// </summary>
        private void Initialization(bool isInitialized)
        {
            ActivateButtons(isInitialized);
            SetInteractableButtons(isInitialized);
            RefreshEyeIcons();
            RefreshItemDataTypeIcons();
        }

        public override void ButtonTeleportToTarget()
        {
            if (m_importItem == null)
            {
                return;
            }
            // Asset-bundle level designs teleport using the bundle bounds, with no holder, and
            // switch to point cloud mode.
            if (m_importItem.ItemDataType == Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType.LevelDesignAssetBundle)
            {
                m_refBounds = m_importItem.GetAssetBundleBounds();
                if (m_myMenuImplementationLibrary3DMenu!=null)
                {
                    m_myMenuImplementationLibrary3DMenu.TeleportTo3dModel(m_refBounds, (GameObject)null, m_importItem.Name, Script.General.AppState.PossibleStates.POINT_CLOUD_MODE);
                }
                return;
            }

            // Other types recompute bounds from the group's game objects and teleport with the
            // holder and the item's own app state.
            ForceRecalculateMyBounds();
            if (m_myMenuImplementationLibrary3DMenu != null)
            {
                m_myMenuImplementationLibrary3DMenu.TeleportTo3dModel(m_refBounds, m_importItem.Holder, m_importItem.Name, m_importItem.AppState);
            }
        }

        /// <summary>
        /// Collects the objects of the item's linked group and passes them with this tile to
        /// Manager3D.
        /// </summary>
        public Bounds ForceRecalculateMyBounds()
        {
            List<GameObject> l = GetMyGOs();
            // The manager is expected to write m_refBounds back through this tile; the value
            // returned is whatever it left there.
            GlobalManager.Instance.Manager3D.RecalculateCurrentBounds(l, this);
            return m_refBounds;
        }
        /// <summary>
        /// Marks the buttons interactable and redraws both icon sets, then runs the optional
        /// callback; it awaits nothing.
        /// </summary>
        [System.Obsolete]
        private async void InitializeProjectOrNewlyImportedModelsRefAsync(UnityEngine.Events.UnityAction toInvokeIfProjectData = null)
        {
            SetInteractableButtons(true);
            RefreshEyeIcons();
            RefreshItemDataTypeIcons();
            toInvokeIfProjectData?.Invoke();
        }

        /// <summary>
        /// Reads the current visibility through GetGoIsActive and requests the opposite; ignored
        /// until the model is created.
        /// </summary>
        public override void ButtonToggleTargetVisibility()
        {
            if (m_importItem == null || !m_importItem.IsModelCreated())
            {
                return;
            }
            bool goIsActive = GetGoIsActive();
            SetTargetVisibility(!goIsActive);
        }
        /// <summary>
        /// Shared by the toggle button, HideItem's path aside, and ForceToggleTargetVisibility. The
        /// check treats a missing serializable model, or one this user controls, as free to change.
        /// </summary>
        private void SetTargetVisibility(bool setVisible)
        {
            // In a room, a model controlled by another user cannot be toggled; the icons are
            // redrawn to undo any optimistic change.
            if (PhotonNetworkManager.IsConnectedToRoom && m_importItem.GetModel3DSerializable() && !m_importItem.GetModel3DSerializable().IsControlledByUser)
            {
                string notificationAlreadyUsed = LocalizationUtil.GetLocalizedString("Infobulle Nova", "AlreadyUsed");
                NotificationManager.Get().CreateNotification(notificationAlreadyUsed);
                RefreshEyeIcons();
                return ;
            }
            SetEnableDisableGo(setVisible);
            RefreshEyeIcons();
            RefreshItemDataTypeIcons();

            // Library3dManager is tested as a Unity object before it is told that a model's
            // visibility changed.
            if (GlobalManager.Instance.Library3dManager)
            {
                GlobalManager.Instance.Library3dManager.InvokeModelVisibilityChanged();
            }
        }
        /// <summary>
        /// Ignored until the model exists; true shows the deselect button and hides the select
        /// button, and false does the reverse.
        /// </summary>
        public override void SelectCheckBox(bool value)
        {
            if (m_importItem == null || !m_importItem.IsModelCreated())
            {
                return;
            }
            m_selectBtn.gameObject.SetActive(!value);
            m_deselectBtn.gameObject.SetActive(value);
        }
        /// <summary>
        /// Forwards this tile to the menu's three-points handler when a Library3dMenu can be
        /// resolved.
        /// </summary>
        public void Button3Points()
        {
            if (m_myMenuImplementationLibrary3DMenu != null)
            {
                m_myMenuImplementationLibrary3DMenu.OnButton3PointsForVignettes(this);
            }
        }
        /// <summary>
        /// Visibility is applied through Model3DManager rather than by activating the holder
        /// directly.
        /// </summary>
        private void SetEnableDisableGo(bool setActive)
        {
            if (m_importItem != null)
            {
                Model3DManager.SetModelVisibilityInApp(m_importItem, setActive);
            }
            else
            {
                Debug.LogError("[Library3dImportModelGroup] ERROR");
            }
        }
        /// <summary>
        /// Returns the item's game objects for its linked group, or an empty list with an error log
        /// when no item is linked.
        /// </summary>
        public List<GameObject> GetMyGOs()
        {
            List<GameObject> l = new List<GameObject>();
            if (m_importItem != null)
            {
                return m_importItem.GetGameObjectsForGroup(m_importItem.ItemGroupLinked);
            }
            else
            {
                Debug.LogError("[Library3dImportModelGroup] ERROR");
                return l;
            }
        }
        /// <summary>
        /// Returns early until the model exists; after that it also hides the loading bar and shows
        /// exactly one of the two eye icons.
        /// </summary>
        public void RefreshEyeIcons()
        {
            if (m_importItem == null || !m_importItem.IsModelCreated())
            {
                return;
            }
            if (m_loadingBarGo)
            {
                m_loadingBarGo.SetActive(false);
            }
            bool goIsActive = GetGoIsActive();
            if (m_eyeIconEnable)
            {
                m_eyeIconEnable.SetActive(goIsActive);
            }
            if (m_eyeIconDisable)
            {
                m_eyeIconDisable.SetActive(!goIsActive);
            }
        }
        /// <summary>
        /// isActive is passed straight through as the requested visibility, so true makes the model
        /// visible; unlike SetTargetVisibility, it skips the room-control check and the manager
        /// notification.
        /// </summary>
        public void HideItem(bool isActive)
        {
            if (m_importItem == null || !m_importItem.IsModelCreated())
            {
                return;
            }
            SetEnableDisableGo(isActive);
            RefreshEyeIcons();
            RefreshItemDataTypeIcons();
        }

        /// <summary>
        /// Hiding the container first means every early return leaves no data-type icon visible.
        /// </summary>
        public void RefreshItemDataTypeIcons()
        {
            m_dataTypeIcon.SetActive(false);
            if (m_importItem == null || !m_importItem.IsModelCreated())
            {
                return;
            }
            if (m_loadingBarGo)
            {
                m_loadingBarGo.SetActive(false);
            }
            m_projectDataTypeIcon.SetActive(m_importItem.ItemDataType == Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType.Project);
            m_userDataTypeIcon.SetActive(m_importItem.ItemDataType == Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType.User);
            m_levelDesignDataTypeIcon.SetActive(m_importItem.ItemDataType == Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType.LevelDesign || m_importItem.ItemDataType == Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType.LevelDesignAssetBundle );
            m_dataTypeIcon.SetActive(true);
        }

        /// <summary>
        /// Level designs report the main holder's visibility; other models count as visible when
        /// they have no display context.
        /// </summary>
        private bool GetGoIsActive()
        {
            switch (m_importItem.ItemDataType)
            {
                case (Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType.LevelDesign):
                case (Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType.LevelDesignAssetBundle):
                    return m_importItem.IsMainHolderVisible();
                default:
                    if (m_importItem.MainDisplayContext == null)
                    {
                        return true;
                    }
                    return m_importItem.MainDisplayContext.IsVisible;
            }
            
        }
        /// <summary>
        /// Example: activate true for Project data shows teleport and eye and hides delete; with no
        /// item, the null-conditional comparison is false, so delete is hidden.
        /// </summary>
        public void ActivateButtons(bool activate)
        {
            if (m_teleportButton != null)
            {
                m_teleportButton.gameObject.SetActive(activate);
                if (activate)
                {
                    m_scrollDisabler.AddButtonToButtonList(m_teleportButton.gameObject);
                }
                else
                {
                    m_scrollDisabler.RemoveButtonFomButtonList(m_teleportButton.gameObject);
                }
            }
            if (m_deleteButton != null)
            {
                // Delete is only shown for user data, and not at all when m_hideDeleteButton is
                // set, whatever the value of activate.
                bool deleteButtonCondition = m_importItem?.ItemDataType == Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType.User;
                if (m_hideDeleteButton)
                {
                    deleteButtonCondition = false;
                }
                m_deleteButton.gameObject.SetActive(deleteButtonCondition);
                if (deleteButtonCondition)
                {
                    m_scrollDisabler.AddButtonToButtonList(m_deleteButton.gameObject);
                }
                else
                {
                    m_scrollDisabler.RemoveButtonFomButtonList(m_deleteButton.gameObject);
                }
            }
            if (m_eyeButton != null)
            {
                m_eyeButton.gameObject.SetActive(activate);
                if (activate)
                {
                    m_scrollDisabler.AddButtonToButtonList(m_eyeButton.gameObject);
                }
                else
                {
                    m_scrollDisabler.RemoveButtonFomButtonList(m_eyeButton.gameObject);
                }
            }
        }

        /// <summary>
        /// The base class handles its own buttons first.
        /// </summary>
        public override void SetInteractableButtons(bool areInteractable)
        {
            base.SetInteractableButtons(areInteractable);
            if (m_importItem != null)
            {
                if (!m_importItem.IsModelCreated())
                {
                    // While the model is not yet created, only a failed import makes delete
                    // interactable, so the user can remove a broken entry.
                    if (m_importItem.IsModelFailed())
                    {
                        m_deleteButton.interactable = true;
                    }
                    return;
                }
                if (m_teleportButton != null)
                {
                    m_teleportButton.interactable = areInteractable;
                }
                if (m_deleteButton != null)
                {
                    m_deleteButton.interactable = areInteractable;
                    // Delete never responds for non-user data, whatever areInteractable is.
                    if(m_importItem.ItemDataType != Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType.User)
                    {
                        m_deleteButton.interactable = false;
                    }
                }
                if (m_eyeButton != null)
                {
                    m_eyeButton.interactable = areInteractable;
                }
            }
            else
            {
                Debug.LogError("[Library3DImportModelGroup] No VsImportItem linked to this model : " + name);
            }

        }

        /// <summary>
        /// Progress is read from the item each pass, so this loop holds no state beyond the item
        /// reference.
        /// </summary>
        IEnumerator LoopOnLoading(Script._3DModelDisplay.VsImportItem.VsImportItem vsImportItem)
        {
            while (!vsImportItem.IsModelCreated() && vsImportItem.CurrentLiveState != Script._3DModelDisplay.VsImportItem.VsImportItem.LiveState.Failed)
            {
                // Progress updates every real second, unaffected by timeScale, until the model is
                // created or the import fails.
                UpdateLoadingBar(m_index, vsImportItem.GetLoadingPercentage());
                yield return new WaitForSecondsRealtime(1f);
            }
            // 101 is above the 100 threshold, so the bar closes and the tile initializes even when
            // the last reported percentage was lower.
            UpdateLoadingBar(m_index, 101);
            if (vsImportItem.CurrentLiveState == Script._3DModelDisplay.VsImportItem.VsImportItem.LiveState.Failed)
            {
                DisplayOnFailedImport();
            }
        }

        /// <summary>
        /// The overlay is added to the scroll disabler list like a visible button.
        /// </summary>
        private void DisplayOnFailedImport()
        {
            if ((bool)m_failedImportGo)
            {
                m_failedImportGo.SetActive(true);
            }
            m_scrollDisabler.AddButtonToButtonList(m_failedImportGo);
        }

        void UpdateLoadingBar(int index, float newPercentage)
        {
            // Only updates when the index matches the tile's own m_index; as called here it always
            // matches.
            if (m_index == index)
            {
                // A value of 100 or more hides the bar and runs the parameterless Initialization,
                // which enables the tile when the model is created or failed.
                if (newPercentage >= 100)
                {
                    m_loadingBarGo.SetActive(false);
                    Initialization();
                }
                else
                {
                    // The percentage is mapped to 0..1 for fillAmount, e.g. 45.5 gives 0.455 and
                    // the text "45.50%".
                    m_loadingBarWheel.fillAmount = newPercentage / 100;
                    m_loadingBarText.text = string.Format("{0:0.00}", newPercentage) + "%";
                }
            }
        }
        /// <summary>
        /// Returns null when the tile is not selected; otherwise the linked item, which may itself
        /// be null.
        /// </summary>
        public Script._3DModelDisplay.VsImportItem.VsImportItem GetItemIfSelected()
        {
            if (IsSelected)
            {
                return GetVsImportItem();
            }
            return null;
        }

        /// <summary>
        /// Deletion needs a writable resource file that this user has locked; the library entry is
        /// removed only if the runtime delete succeeds.
        /// </summary>
        public override void ConfirmDeleteTarget()
        {
            // Both messages are looked up before the checks, and each failed check shows its
            // message and stops without deleting anything.
            string notificationReadOnly = LocalizationUtil.GetLocalizedString("Tablette", "notificationReadOnly");
            string notificationLocked = LocalizationUtil.GetLocalizedString("Tablette", "notificationLocked");
            if (!m_importItem.GetResFile().IsWriteable())
            {
                NotificationManager.Get().CreateNotification(notificationReadOnly);
                return;
            }
            if (!m_importItem.GetResFile().IsLockedByMe())
            {
                NotificationManager.Get().CreateNotification(notificationLocked);
                return;
            }
            if (!GlobalManager.Instance.Manager3D.DeleteImported3dModelInRuntime(this))
            {
                return;
            }
            // When Library3dManager is null, the null-conditional call is skipped after the
            // runtime delete.
            GlobalManager.Instance.Library3dManager?.DeleteLibrary3dImportModelGroupsImportedWithTablette(this, false, true);
        }

        /// <summary>
        /// Passes the inverse of the current IsVisibleInKeyplan, so each call flips the key plan
        /// visibility.
        /// </summary>
        public void ToggleHideInPlan()
        {            
            m_importItem.ToggleKeyplanVisibility(!m_importItem.IsVisibleInKeyplan);
        }

        /// <summary>
        /// activeInHierarchy is false when the tile or a parent is inactive, so it reports whether
        /// the icon is actually displayed rather than whether the model is visible.
        /// </summary>
        public override bool EyeIconStatusIsDisplayed()
        {
            return m_eyeIconEnable.activeInHierarchy;
        }

        /// <summary>
        /// Uses the same guard as the toggle but sets the given visibility instead of flipping it,
        /// still subject to the room-control check.
        /// </summary>
        public override void ForceToggleTargetVisibility(bool b)
        {
            if (m_importItem == null || !m_importItem.IsModelCreated())
            {
                return;
            }
            SetTargetVisibility(b);
        }
    }
}
