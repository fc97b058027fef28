/*
 * Lists the segmentation items, each followed by copies of its model vignettes and of its cloud
 * vignette. These are built by instantiating the pooled vignettes from VignetteGestionManager
 * under m_gestionTransform. The list is rebuilt from scratch on each enable and whenever
 * VignetteGestionManager raises OnChangeToListSegmentation, then filtered by the display-type
 * drop-down. Deletion is routed by vignette kind. A multi-selection window offers delete,
 * isolation, exclusion and show/hide actions on the selected vignettes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Components.MultiChoices;
using Script.AbstractClasses;
using Script.General.Managers;
using Script.IHM;
using UnityEngine;

namespace Script.Segmentation
{
    public class SegmentationGestionMenuBehaviour : MenuVignettable
    {
        #region Attributes

        [SerializeField] private MenuWithTabsGenerator m_tabsMenu;
        public MenuWithTabsGenerator TabsMenu => m_tabsMenu;

        [SerializeField] private SegmentationEditionMenuBehaviour m_editionMenu;
        public SegmentationEditionMenuBehaviour EditionMenu => m_editionMenu;
        
        [SerializeField] private VrDropDown m_filterDropDown;

        [SerializeField] private Transform m_gestionTransform;

        /// <summary>
        /// Clones owned by this menu. RefreshSegmentationList destroys them all and empties these
        /// lists before rebuilding.
        /// </summary>
        private readonly List<SegmentationItemVignette> m_segmentationItemsList = new();
        private readonly List<SegmentationModelVignette> m_segmentationModelsList = new();
        private readonly List<SegmentationCloudVignette> m_segmentationCloudList = new();

        private IEnumerator m_currentCoroutine;

        #endregion

        #region Start & Destroy
        private void Awake()
        {
            // Evenement pour la mise a jour des donnees referencees.
            VignetteGestionManager.OnChangeToListSegmentation += RefreshSegmentationList;
        }
        
        
        private void OnEnable()
        {
            RefreshSegmentationList();
        }

        #endregion

        #region Segmentation List

        /// <summary>
        /// Met à jour la liste des vignettes de segmentation pour refléter les changements de segmentation.
        /// </summary>
        private void RefreshSegmentationList()
        {
            // Suppression de la liste précédente.
            foreach (SegmentationItemVignette itemVignette in m_segmentationItemsList)
            {
                // The Unity null check skips vignettes that have already been destroyed.
                if (itemVignette)
                {
                    Destroy(itemVignette.gameObject);
                }
            }
            foreach (SegmentationModelVignette modelVignette in m_segmentationModelsList)
            {
                if (modelVignette)
                {
                    Destroy(modelVignette.gameObject);
                }
            }
            foreach (SegmentationCloudVignette cloudVignette in m_segmentationCloudList)
            {
                if (cloudVignette)
                {
                    Destroy(cloudVignette.gameObject);
                }
            }
            m_segmentationItemsList.Clear();
            m_segmentationModelsList.Clear();
            m_segmentationCloudList.Clear();
            
            // Construit la liste actualisée.
            var itemVignettes = GlobalManager.Instance.
                VignetteGestionManager.GetListSegmentationItemsVignettes();
            foreach (SegmentationItemVignette item in itemVignettes)
            {
                // Each clone is parented under m_gestionTransform, keeps a RefInPool link to its
                // pooled original and targets the same object. Destroying clones therefore leaves
                // the originals in place.
                SegmentationItemVignette vignette = Instantiate(item.gameObject, m_gestionTransform).GetComponent<SegmentationItemVignette>();
                vignette.Menu = this;
                vignette.RefInPool = item;
                vignette.TargetObject = item.TargetObject;
                vignette.Initialize();
                m_segmentationItemsList.Add(vignette);
                
                //Si on ouvre juste le gestion mennu, que le multiSelect n'etait pas enclenché et qu'un autre menu l'a cloque, l'afficher quand meme
                if (MultiChoicesBehaviour != null)
                {
                    vignette.DisplayCheckBox(MultiChoicesBehaviour.isMultipleSelectionActive);
                }
                
                SegmentationItemBehaviour target = (SegmentationItemBehaviour)vignette.TargetObject;
                // Instantiating with a parent appends each clone as the last child, so an item's
                // model and cloud vignettes appear right after it.
                foreach (SegmentationModelVignette modelVignette in target.ModelVignettes)
                {
                    SegmentationModelVignette newModelVignette = Instantiate(modelVignette.gameObject, 
                        m_gestionTransform).GetComponent<SegmentationModelVignette>();
                    newModelVignette.Menu = this;
                    newModelVignette.RefInPool = modelVignette;
                    newModelVignette.TargetObject = modelVignette.TargetObject;
                    newModelVignette.Initialize();
                    m_segmentationModelsList.Add(newModelVignette);
                }
                // Each item has at most one cloud vignette, and none when its CloudVignette is
                // null.
                SegmentationCloudVignette cloudVignette =  target.CloudVignette;
                if (cloudVignette != null)
                {
                    SegmentationCloudVignette newCloudVignette = Instantiate(cloudVignette.gameObject,
                        m_gestionTransform).GetComponent<SegmentationCloudVignette>();
                    newCloudVignette.Menu = this;
                    newCloudVignette.RefInPool = cloudVignette;
                    newCloudVignette.TargetObject = cloudVignette.TargetObject;
                    newCloudVignette.Initialize();
                    m_segmentationCloudList.Add(newCloudVignette);
                }
            }
            
            // Reapplies the current filter so the freshly built vignettes are shown or hidden
            // consistently.
            OnDisplayFilterChange();
        }
        
        #endregion

        #region Segmentation Filter
        
        /// <summary>
        /// Affiche ou masque les éléments de la liste en fonction du filtre sélectionné dans la liste déroulante
        /// </summary>
        public void OnDisplayFilterChange()
        {
            // The drop-down index maps to 0 no filter, 1 Isolation, 2 Exclusion, 3 items not yet
            // segmented. Any other index keeps target at None and shows everything.
            int value = m_filterDropDown.value;
            SegmentationItemBehaviour.SegmentationDisplayType target =
                SegmentationItemBehaviour.SegmentationDisplayType.None;
            switch (value)
            {
                case 0: // Pas de filtre
                    target = SegmentationItemBehaviour.SegmentationDisplayType.None;
                    break;
                case 1: // Isolation
                    target = SegmentationItemBehaviour.SegmentationDisplayType.Isolation;
                    break;
                case 2: // Exclusion
                    target = SegmentationItemBehaviour.SegmentationDisplayType.Exclusion;
                    break;
                case 3: // Hors segmentation
                    // Index 3 shows only unsegmented items and hides every model and cloud
                    // vignette, then returns before the display-type pass below.
                    foreach (SegmentationItemVignette item in m_segmentationItemsList)
                    {
                        SegmentationItemBehaviour itemBehaviour 
                            = (SegmentationItemBehaviour)item.TargetObject;
                        item.gameObject.SetActive(!itemBehaviour.IsSegmented);
                    }
                    foreach (SegmentationModelVignette modelVignette in m_segmentationModelsList)
                    {
                        modelVignette.gameObject.SetActive(false);
                    }
                    foreach (SegmentationCloudVignette cloudVignette in m_segmentationCloudList)
                    {
                        cloudVignette.gameObject.SetActive(false);
                    }

                    return;
            }
            
            foreach (SegmentationItemVignette item in m_segmentationItemsList)
            {
                SegmentationItemBehaviour itemBehaviour = (SegmentationItemBehaviour)item.TargetObject;
                // For example, with the Exclusion filter, an item in Isolation is hidden and one
                // in Exclusion is shown. With target None, every item is shown.
                item.gameObject.SetActive(itemBehaviour.DisplayType == target || 
                                          target == SegmentationItemBehaviour.SegmentationDisplayType.None);
            }
            foreach (SegmentationModelVignette modelVignette in m_segmentationModelsList)
            {
                SegmentationItemBehaviour itemBehaviour = 
                    ((SegmentationGroupItemBehaviour)modelVignette.TargetObject).SegmentationItem;
                // A model group with no owning segmentation item stays visible under these
                // filters.
                if (itemBehaviour != null)
                {
                    modelVignette.gameObject.SetActive(itemBehaviour.DisplayType == target || 
                                                       target == SegmentationItemBehaviour.SegmentationDisplayType.None);
                }
                else
                {
                    modelVignette.gameObject.SetActive(true);
                }
            }
            foreach (SegmentationCloudVignette cloudVignette in m_segmentationCloudList)
            {
                // Cloud vignettes follow their owning item's DisplayType in the same way.
                SegmentationItemBehaviour itemBehaviour = 
                    ((SegmentationCloudItem)cloudVignette.TargetObject).SegmentationItem;
                cloudVignette.gameObject.SetActive(itemBehaviour.DisplayType == target || 
                                                   target == SegmentationItemBehaviour.SegmentationDisplayType.None);
            }
        }
        #endregion

        #region Delete

        public override void DeleteTarget(ViewportVignettes vignette, string localeID)
        {
            // Model and cloud vignettes bypass base.DeleteTarget and go straight to the vignette's
            // ConfirmDeleteTarget. Item vignettes go through base.DeleteTarget, and any other
            // vignette kind is ignored.
            if (vignette is SegmentationModelVignette || vignette is SegmentationCloudVignette)
            {
                vignette.ConfirmDeleteTarget();
                return;
            }
            
            if (vignette is SegmentationItemVignette)
            {
                base.DeleteTarget(vignette, localeID);
            }
        }

        /// <summary>
        /// Uses base.DeleteTarget for any vignette, including the model and cloud vignettes that
        /// DeleteTarget sends directly to the vignette.
        /// </summary>
        public void RequestConfirmationDelete(ViewportVignettes vignette, string localeID)
        {
            base.DeleteTarget(vignette, localeID);
        }
        
        #endregion
        
        #region Multi-Select
        
        public void OpenMultipleChoicesWindow()
        {
            // With nothing selected, a temporary notification is shown, 6 is passed as its
            // duration argument, and no window opens.
            if (MultiChoicesBehaviour.SelectedOptions.Count == 0)
            {
                string message = LocalizationUtil.GetLocalizedString(m_tabletId, "PleaseSelectAtLeastOneElement");
                NotificationManager.Get().CreateTemporaryNotification(message, 6);
                return;
            }
            
            List<ContextualAction> contextualActions = new()
            {
                new ContextualAction(AskDeleteMultiSelection,
                    LocalizationUtil.GetLocalizedString(m_tabletId, "Delete")),
                new ContextualAction( () =>
                {
                    ChangeMultiSelectionDisplayType(SegmentationItemBehaviour.SegmentationDisplayType.Isolation);
                }, LocalizationUtil.GetLocalizedString("TabletteSegmentation", "EditionSegmentationDisplayIsolation")),
                new ContextualAction( () =>
                {
                    ChangeMultiSelectionDisplayType(SegmentationItemBehaviour.SegmentationDisplayType.Exclusion);
                }, LocalizationUtil.GetLocalizedString("TabletteSegmentation", "EditionSegmentationDisplayExclusion")),
                new ContextualAction(() =>
                {
                    // Passes null to ChangeMultiSelectionVisibility for the show/hide entry.
                    ChangeMultiSelectionVisibility(null);
                }, LocalizationUtil.GetLocalizedString(m_tabletId, "ShowHideEn3D"))
            };

            MultiChoicesBehaviour.OpenWindow(contextualActions);
        }

        private void ChangeMultiSelectionDisplayType(SegmentationItemBehaviour.SegmentationDisplayType displayType)
        {
            // Only item vignettes in the selection are affected; selected model or cloud vignettes
            // are skipped here.
            List<SegmentationItemVignette> selectedItems = MultiChoicesBehaviour.SelectedOptions.OfType<SegmentationItemVignette>().ToList();
            bool hasIconDisabled = false;
            
            // Acts as a toggle. If any selected item lacks the icon for displayType, every
            // selected item gets displayType; if all already show it, all are reset to None. For
            // example, with A isolated and B not, choosing Isolation isolates both, and choosing
            // it again sets both to None.
            foreach (SegmentationItemVignette selectedVignette in selectedItems)
            {
                if (!selectedVignette.IconIsDisplayedOfDisplayType(displayType))
                {
                    hasIconDisabled = true;
                    break;
                }
            }
            
            foreach (SegmentationItemVignette selectedVignette in selectedItems)
            {
                SegmentationItemBehaviour item = (SegmentationItemBehaviour)selectedVignette.TargetObject;
                if (hasIconDisabled)
                {
                    item.DisplayType = displayType;
                }
                else
                {
                    item.DisplayType = SegmentationItemBehaviour.SegmentationDisplayType.None;
                }
                // Refreshes each vignette so its icons show the new display type.
                selectedVignette.RefreshInfo();
            }
        }

        #endregion
    }
}
