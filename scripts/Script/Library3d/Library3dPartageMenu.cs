/*
 * Builds the shared 3D library list. For each shared folder vignette supplied by the
 * VignetteGestionManager, it instantiates a copy under one content transform, then nests copies of
 * the imported model vignettes that belong to that folder. Official and custom folders are
 * filtered by two toggles, and each toggle is disabled when its list is empty. The list is rebuilt
 * from scratch on enable, on Start, on a toggle switch, and whenever any of five static events
 * fires while the menu is enabled. Deletion goes through the confirmation window, with a second
 * prompt when the model has segmentation items.
 */
using System;
using System.Collections.Generic;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.General;
using Script.General.Managers;
using Script.Interfaces;
using Script.IHM.Scroll;
using Script.Interfaces.Adapters;
using Script.AbstractClasses;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using VS.Util;

namespace Script.Library3d
{
    public class Library3dPartageMenu : MenuVignettable
    {
        #region Public variables

        /// <summary>
        /// Single parent for both folder kinds. Its grandparent must carry the ScrollRect that
        /// every scroll disabler is bound to.
        /// </summary>
        [SerializeField] private Transform m_mixedContent;
        [SerializeField] private Library3dMenu m_library3dMenu;
        [SerializeField] private Toggle m_officialToggle;
        [SerializeField] private Toggle m_customToggle;

        #endregion

        #region Private variables

        private bool m_reloadVignettes;

        #endregion
        
        #region Unity methods
        
        /// <summary>
        /// Subscribes while enabled and reloads at once, because changes made while disabled were
        /// not heard.
        /// </summary>
        private void OnEnable()
        {
            VignetteGestionManager.OnChangeToListSharedFoldersPartages += ReloadListOfVignettes;
            VsResourcesFile.OnAddImportItem += ReloadListOfVignettes;
            VsResourcesFile.OnLockChange += ReloadListOfVignettes;
            GlobalManager.OnLockChange += ReloadListOfVignettes;
            Library3dManager.OnChangeToLibrary3dImportModelGroupsImportedWithTablet += ReloadListOfVignettes;
            ReloadListOfVignettes();
        }

        private void OnDisable()
        {
            VignetteGestionManager.OnChangeToListSharedFoldersPartages -= ReloadListOfVignettes;
            VsResourcesFile.OnAddImportItem -= ReloadListOfVignettes;
            VsResourcesFile.OnLockChange -= ReloadListOfVignettes;
            GlobalManager.OnLockChange -= ReloadListOfVignettes;
            Library3dManager.OnChangeToLibrary3dImportModelGroupsImportedWithTablet -= ReloadListOfVignettes;
        }

        /// <summary>
        /// Removing a handler that is not subscribed does nothing, so repeating the OnDisable
        /// removals here is harmless. Any exception is logged, not rethrown.
        /// </summary>
        private void OnDestroy()
        {
            try
            {
                VignetteGestionManager.OnChangeToListSharedFoldersPartages -= ReloadListOfVignettes;
                VsResourcesFile.OnAddImportItem -= ReloadListOfVignettes;
                VsResourcesFile.OnLockChange -= ReloadListOfVignettes;
                GlobalManager.OnLockChange -= ReloadListOfVignettes;
                Library3dManager.OnChangeToLibrary3dImportModelGroupsImportedWithTablet -= ReloadListOfVignettes;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Start reloads again, so on first activation the list is built both in OnEnable and here.
        /// </summary>
        private void Start()
        {
            ReloadListOfVignettes(); 
        }
        #endregion

        #region Private methods
        
        /// <summary>
        /// Recharge la liste des vignettes parents et des vignettes fille de la 3d library partagé
        /// </summary>
        private void ReloadListOfVignettesWithSubVignettes()
        {
            VignetteGestionManager vignetteGestionManager = GlobalManager.Instance.VignetteGestionManager;

            List<Library3dPartageVignette> officialFolders =
                vignetteGestionManager.GetListLibrary3dPartageVignettesPartagesOfficials();
            List<Library3dPartageVignette> customFolders =
                vignetteGestionManager.GetListLibrary3dPartageVignettesPartagesPersonnalises();

            // Toggles are updated before the checks below, so a kind with no folders is switched
            // off and skipped even if it was on.
            SetToggleInteractable(m_officialToggle, officialFolders.Count > 0);
            SetToggleInteractable(m_customToggle, customFolders.Count > 0);
            
            // Every previous instance is removed first; each reload rebuilds the whole list.
            GameObjectUtil.ClearChildren(m_mixedContent);
            
            // When both toggles are on, official folders are placed before custom ones.
            if (m_officialToggle.isOn && m_officialToggle.interactable)
            {
                foreach (var folder in officialFolders)
                {
                    CreateInstancesVignetteOfGestionLibrary3dPartagePrefab(folder, m_mixedContent);
                }
            }

            if (m_customToggle.isOn && m_customToggle.interactable)
            {
                foreach (var folder in customFolders)
                {
                    CreateInstancesVignetteOfGestionLibrary3dPartagePrefab(folder, m_mixedContent);
                }
            }
        }

        /// <summary>
        /// An unavailable toggle is also switched off. Any VRButton in its children is given the
        /// same interactable state.
        /// </summary>
        private void SetToggleInteractable(Toggle toggle, bool value)
        {
            if (!value)
            {
                toggle.isOn = false;
            }
            
            toggle.interactable = value;

            VRButton vrButton = toggle.GetComponentInChildren<VRButton>();
            if (vrButton)
            {
                vrButton.interactable = value;
            }
        }
        
        /// <summary>
        /// Opens the confirmation window with the localized text for localeID. On confirm, a
        /// VsImportItem target that has segmentation items gets a second dialog in the same window,
        /// and confirming that one removes the model from segmentation before deleting. Either path
        /// deletes through the vignette and then closes the window with CancelDelete.
        /// </summary>
        public override void DeleteTarget(ViewportVignettes vignette, string localeID)
        {
            m_confirmationWindowBehaviour.gameObject.SetActive(true);
            m_confirmationWindowBehaviour.SetDialogBox(LocalizationUtil.GetLocalizedString("Tablette", localeID), () =>
            {
                IItemVignettable importItem = vignette.TargetObject;

                if (importItem is VsImportItem target && target.Segmentation3dItems.Count > 0)
                {
                    m_confirmationWindowBehaviour.SetDialogBox(
                        LocalizationUtil.GetLocalizedString("Tablette",
                            "deleteSegmentationOn3dModels"),
                        () =>
                        {
                            Segmentation.SegmentationManager.Instance.RemoveModelFromSegmentationItems(target);
                            vignette.ConfirmDeleteTarget();
                            CancelDelete();
                        },
                        CancelDelete);
                    // Returning here keeps the first confirmation from deleting before the
                    // segmentation prompt is answered.
                    return;
                }

                vignette.ConfirmDeleteTarget();
                CancelDelete();
            }, CancelDelete);
        }

        private void ReloadListOfVignettes()
        {
            ReloadListOfVignettesWithSubVignettes();
        }

        private void CreateInstancesVignetteOfGestionLibrary3dPartagePrefab(Library3dPartageVignette vignette,
            Transform contentParentTransform)
        {
            // Copies the folder vignette from the manager's list. The source then keeps a link to
            // this copy through SetRealInstance.
            GameObject go = Instantiate(vignette.gameObject, contentParentTransform);

            InitializeVignetteScrollDisablerVignetteContainer(contentParentTransform, go);
            InitializeVignetteScrollDisablerTitleVignette(contentParentTransform, go);
            
            Library3dPartageVignette library3DVignetteGo = go.GetComponent<Library3dPartageVignette>();

            vignette.SetRealInstance(library3DVignetteGo);

            library3DVignetteGo.Index = vignette.Index;
            library3DVignetteGo.Menu = this;
            // The copy refers to the same pool entry and shared folder as the source, so its
            // per-frame refresh reads the same folder data.
            library3DVignetteGo.RefInPool = vignette.RefPoolLibrary3dSharedModelsVignette;
            library3DVignetteGo.TargetObject = vignette.RefSharedFolders;
            library3DVignetteGo.IsConfirmationWindowPresent = vignette.IsConfirmationWindowPresent;

            // While a confirmation window is open, the copy's buttons are disabled.
            if (library3DVignetteGo.IsConfirmationWindowPresent)
            {
                library3DVignetteGo.SetInteractableButtons(false);
            }

            // Prevents the same model vignette from being added twice when a folder lists the same
            // model more than once.
            List<Library3dModelVignette> addedVignettes = new ();
            
            foreach (VsImportItem modelItemData in vignette.RefSharedFolders.GetList3DModels())
            {
                // The imported vignette list is fetched again for each model in the folder.
                List<Library3dModelVignette> modelVignettes = GlobalManager.Instance.VignetteGestionManager
                    .GetListLibrary3dModelVignettesFromImported();

                foreach (Library3dModelVignette library3dModelVignette in modelVignettes)
                {
                    // Static object.Equals follows VsImportItem's own equality and treats two
                    // nulls as equal.
                    if (Equals(modelItemData, library3dModelVignette.GetVsImportItem()) && !addedVignettes.Contains(library3dModelVignette))
                    {
                        CreateInstancesVignetteOfGestionLibrary3DPrefab(library3dModelVignette, 
                                    contentParentTransform, library3DVignetteGo);
                        addedVignettes.Add(library3dModelVignette);
                    }
                }
            }
        }

        /// <summary>
        /// Model copies go inside the folder copy's VignetteContainer, not the shared content, but
        /// their scroll disabler is still bound to the content's ScrollRect.
        /// </summary>
        private void CreateInstancesVignetteOfGestionLibrary3DPrefab(Library3dModelVignette library3dModelVignette,
            Transform contentParentTransform, Library3dPartageVignette library3dPartageVignetteGo)
        {
            //on instancie le préfab correspondant à ChildVignette (VignetteGestionLibrary3d)
            GameObject library3DVignetteHolderGO = Instantiate(library3dModelVignette.gameObject,
                library3dPartageVignetteGo.VignetteContainer);

            InitializeVignetteScrollDisablerSubVignettes(contentParentTransform, library3DVignetteHolderGO);

            Library3dModelVignette library3DVignetteHolder = library3DVignetteHolderGO.GetComponent<Library3dModelVignette>();
            //on applique les info de la vignette (parent) à l'instance

            library3DVignetteHolder.SetVsImportItem(library3dModelVignette.GetVsImportItem());
            library3DVignetteHolder.Index = library3dModelVignette.Index;
            library3DVignetteHolder.Menu = this;
            library3DVignetteHolder.IsConfirmationWindowPresent = library3dModelVignette.IsConfirmationWindowPresent;
            // Buttons are switched on only when no confirmation window is present; otherwise they
            // keep the state copied from the source.
            if (!library3DVignetteHolder.IsConfirmationWindowPresent)
            {
                library3DVignetteHolder.SetInteractableButtons(true);
            }
            
            library3DVignetteHolder.RefreshEyeIcons();
            library3DVignetteHolder.RefreshItemDataTypeIcons();

            // New copies show their check box when multiple selection is already active. A null
            // MultiChoicesBehaviour counts as inactive.
            if (MultiChoicesBehaviour?.isMultipleSelectionActive ?? false)
            {
                library3DVignetteHolder.DisplayCheckBox(true);
            }
        }

        private void InitializeVignetteScrollDisablerVignetteContainer(Transform contentParentTransform, GameObject go)
        {
            ScrollDisabler scrollDisabler = go.GetComponent<ScrollDisabler>();

            // The ScrollRect is looked up two levels above the content transform.
            ScrollRect scrollRect = contentParentTransform.parent.parent.gameObject.GetComponent<ScrollRect>();

            scrollDisabler.Initialize(scrollRect);
        }

        private void InitializeVignetteScrollDisablerTitleVignette(Transform contentParentTransform, GameObject go)
        {
            // GetComponentsInChildren lists the root's component first, so index 1 skips the one
            // bound by the container initializer. The prefab therefore needs at least two
            // disablers.
            ScrollDisabler scrollDisabler = go.GetComponentsInChildren<ScrollDisabler>()[1];

            ScrollRect scrollRect = contentParentTransform.parent.parent.gameObject.GetComponent<ScrollRect>();

            scrollDisabler.Initialize(scrollRect);
        }
        
        private void InitializeVignetteScrollDisablerSubVignettes(Transform contentParentTransform, GameObject go)
        {
            ScrollDisabler scrollDisabler = go.GetComponent<ScrollDisabler>();

            ScrollRect scrollRect = contentParentTransform.parent.parent.gameObject.GetComponent<ScrollRect>();

            scrollDisabler.Initialize(scrollRect);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Rebuilds the list with the current toggle states, the same work the event handlers do.
        /// </summary>
        public void SwitchOfficialOrCustomModels()
        {
            ReloadListOfVignettesWithSubVignettes();
        }

        public Library3dMenu GetLibraryMenu()
        {
            return m_library3dMenu;
        }
        #endregion
    }
}
