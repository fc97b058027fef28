/*
 * Drives the shape-picking step of segmentation. Toggles for cube, sphere and cylinder set the
 * envelope type of a single preview item, which is spawned in front of the user and marked with an
 * extra temporary material. The create button turns that preview into a real segmentation item and
 * opens the edition menu on it. The preview and its original materials are kept in fields between
 * calls, and disabling the menu clears the toggles and destroys any preview not yet created.
 */
using System.Linq;
using Script.General.Managers;
using Script.IHM;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Segmentation
{
    public class SegmentationShapesMenuBehaviour : MonoBehaviour
    {
        [SerializeField] private GameObject m_prefabSegmentationItem;
        [SerializeField] private Transform m_buttonsHolder;
        [SerializeField] private VRButton m_createButton;
        [SerializeField] private MenuWithTabsGenerator m_tabsMenu;
        [SerializeField] private SegmentationEditionMenuBehaviour m_editionMenu;
        [SerializeField] private Material m_temporaryMaterial;
        
        [SerializeField] private Toggle m_cubeToggleBtn;
        [SerializeField] private Toggle m_sphereToggleBtn;
        [SerializeField] private Toggle m_cylinderToggleBtn;

        private SegmentationItemBehaviour.SegmentationEnvelopeType m_selectedShape;
        private SegmentationItemBehaviour                          m_segmentationItem;
        /// <summary>
        /// Materials of the preview's envelope from before the temporary material was added;
        /// CreateShape puts them back.
        /// </summary>
        private Material[]                                         m_originalMaterials;

        private void OnEnable()
        {
            // Nothing is selected when the menu opens, so creation stays blocked until SelectShape
            // runs with a toggle on.
            m_createButton.interactable = false;
        }
        
        private void OnDisable()
        {
            UnSelectShape();
        }

        private void UnSelectShape()
        {
            var toggles = m_buttonsHolder.GetComponentsInChildren<Toggle>();
            foreach (var toggle in toggles)
            {
                toggle.SetIsOnWithoutNotify(false);
            }

            if (m_segmentationItem)
            {
                // Only a preview not yet handed over by CreateShape is still in this field, so a
                // created item is not destroyed here.
                Destroy(m_segmentationItem.gameObject);
                m_segmentationItem = null;
                m_originalMaterials = null;
            }
        }

        public void SelectShape()
        {
            // Toggles are read in the order cube, sphere, cylinder; the first one on wins, and
            // none on counts as deselecting.
            if (m_cubeToggleBtn.isOn)
            {
                m_selectedShape = SegmentationItemBehaviour.SegmentationEnvelopeType.Cube;
            }
            else if (m_sphereToggleBtn.isOn)
            {
                m_selectedShape = SegmentationItemBehaviour.SegmentationEnvelopeType.Sphere;
            }
            else if(m_cylinderToggleBtn.isOn)
            {
                m_selectedShape = SegmentationItemBehaviour.SegmentationEnvelopeType.Cylinder;
            }
            else
            {
                UnSelectShape();
                return;
            }

            m_createButton.interactable = true;

            if (m_segmentationItem == null)
            {
                var player              = VSPlayer.Instance;
                // In VR the preview hangs off an ancestor four levels above the tabs menu;
                // otherwise it hangs off the headset transform.
                var shapePreviewHolder = VSPlayer.Instance.IsVRMode() ?
                //To get [AppMenu]
                m_tabsMenu.transform.parent.parent.parent.parent :
                                                                      player.hmdTransform;
                m_segmentationItem = Instantiate(m_prefabSegmentationItem, shapePreviewHolder)
                                        .GetComponent<SegmentationItemBehaviour>();
                
                // In VR the offset is 1 unit left and 1 forward of that holder; otherwise it is 3
                // units straight ahead of the head.
                m_segmentationItem.transform.localPosition =
                    VSPlayer.Instance.IsVRMode() ? new Vector3(-1f, 0f, 1f) : new Vector3(0f, 0f, 3f);
            }

            // The shape name plus the current number of segmentation vignettes, for example
            // Sphere2 when two vignettes exist.
            m_segmentationItem.Name         = m_selectedShape + GlobalManager.Instance.VignetteGestionManager.GetListSegmentationItemsVignettes().Count().ToString();
            m_segmentationItem.EnvelopeType = m_selectedShape;

            // Captured only on a preview's first selection, so switching shape keeps the materials
            // from before any temporary material was added.
            if (m_originalMaterials.IsNullOrEmpty())
                m_originalMaterials = m_segmentationItem.CurrentEnvelope.GetComponent<Renderer>().sharedMaterials;
            
            Material[] pastTemp = m_segmentationItem.CurrentEnvelope.GetComponent<Renderer>().sharedMaterials;
            
            if (pastTemp.Contains(m_temporaryMaterial) == false)
            {
                // One slot longer: with two materials, the copies fill indices 0 and 1 and index
                // ends at 2, where the temporary material goes.
                Material[] materials = new Material[pastTemp.Length + 1];
                int index = 0;
                
                for (int i = 0; i < pastTemp.Length; i++)
                {
                    materials[i] = pastTemp[i];
                    index++;
                }

                materials[index] = m_temporaryMaterial;
                
                m_segmentationItem.CurrentEnvelope.GetComponent<Renderer>().materials = materials;
            }
        }

        public void CreateShape()
        {
            if (m_segmentationItem != null)
            {
                // Cleared without notify, so no toggle change callback fires during creation.
                m_cubeToggleBtn.SetIsOnWithoutNotify(false);
                m_sphereToggleBtn.SetIsOnWithoutNotify(false);
                m_cylinderToggleBtn.SetIsOnWithoutNotify(false);
                
                m_segmentationItem.transform.SetParent(SegmentationManager.Instance.transform);
                m_segmentationItem.CurrentEnvelope.GetComponent<Renderer>().sharedMaterials = m_originalMaterials;

                var vsDeSegmentationItem = new VsDeSegmentationItem()
                                           {
                                               Name         = m_segmentationItem.Name,
                                               EnvelopeType = m_selectedShape,
                                           };

                m_segmentationItem.Initialize(vsDeSegmentationItem, false);
                m_editionMenu.CurrentSegmentationItem = m_segmentationItem;
                // Cleared before navigating, so that UnSelectShape, when the menu is disabled,
                // finds no preview and leaves the created item alive.
                m_segmentationItem                    = null;

                m_tabsMenu.Navigate(m_editionMenu.gameObject);
            }
        }
    }
}
