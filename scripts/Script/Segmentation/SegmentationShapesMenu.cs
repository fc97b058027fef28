/*
 * Lets the user choose a cube, sphere or cylinder and previews it as a SegmentationItem that
 * carries an extra temporary material. CreateShape then turns that preview into a real shape. The
 * preview lives in m_segmentationItem and belongs to this menu until CreateShape restores its
 * original materials, reparents it under the SegmentationManager holder and hands it to the
 * edition menu. Clearing every toggle or disabling the menu destroys a preview that was not
 * committed. The create button stays disabled until a shape has been chosen.
 */
using System.Linq;
using Script.General.Managers;
using Script.IHM;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Segmentation
{
    public class SegmentationShapesMenu : MonoBehaviour
    {
        [SerializeField] private GameObject m_prefabSegmentationItem;
        [SerializeField] private Transform m_buttonsHolder;
        [SerializeField] private VRButton m_createButton;

        [SerializeField] private MenuWithTabsGenerator m_tabsMenu;
        [SerializeField] private SegmentationEditionMenu m_editionMenu;
        [SerializeField] private Material m_temporaryMaterial;

        [SerializeField] private Toggle m_cubeToggleBtn;
        [SerializeField] private Toggle m_sphereToggleBtn;
        [SerializeField] private Toggle m_cylinderToggleBtn;

        private SegmentationItem.SegmentationEnvelopeType m_selectedShape;
        private SegmentationItem m_segmentationItem;
        private Material[] m_originalMaterials;

        private void OnEnable()
        {
            m_createButton.interactable = false;
        }

        private void OnDisable()
        {
            UnSelectShape();
        }

        private void UnSelectShape()
        {
            // Toggles are cleared without raising their change events, and only an uncommitted
            // preview is destroyed.
            var allActiveToggles = m_buttonsHolder.GetComponentsInChildren<Toggle>();
            foreach (var toggle in allActiveToggles)
            {
                toggle.SetIsOnWithoutNotify(false);
            }

            if (m_segmentationItem)
            {
                Destroy(m_segmentationItem.gameObject);
                m_segmentationItem = null;
                m_originalMaterials = null;
            }
        }

        public void SelectShape()
        {
            // When several toggles are on, cube wins over sphere and sphere wins over cylinder;
            // when none are on, any preview is discarded.
            if (m_cubeToggleBtn.isOn)
            {
                m_selectedShape = SegmentationItem.SegmentationEnvelopeType.Cube;
            }
            else if (m_sphereToggleBtn.isOn)
            {
                m_selectedShape = SegmentationItem.SegmentationEnvelopeType.Sphere;
            }
            else if (m_cylinderToggleBtn.isOn)
            {
                m_selectedShape = SegmentationItem.SegmentationEnvelopeType.Cylinder;
            }
            else
            {
                UnSelectShape();
                return;
            }

            m_createButton.interactable = true;
            
            // The preview is spawned once and reused when the user switches shape. In VR it goes
            // under an ancestor four levels above the tabs menu at a local offset of (-1, 0, 1);
            // otherwise it goes under the headset transform, 3 units ahead along its local z axis.
            if (!m_segmentationItem)
            {
                var player = VSPlayer.Instance;
                Transform parent = VSPlayer.Instance.IsVRMode() ? m_tabsMenu.transform.parent.parent.parent.parent : player.hmdTransform;
                var segmentationItemObject = Instantiate(m_prefabSegmentationItem, parent);

                m_segmentationItem = segmentationItemObject.GetComponent<SegmentationItem>();
                m_segmentationItem.transform.localPosition = VSPlayer.Instance.IsVRMode() ? new Vector3(-1, 0, 1) : new Vector3(0, 0, 3);
            }
            
            // The name is the shape plus the current number of segmentation vignettes, so a sphere
            // chosen while two vignettes exist becomes "Sphere2".
            m_segmentationItem.Name =
                m_selectedShape.ToString() + GlobalManager.Instance.VignetteGestionManager.GetListSegmentationItemsVignettes().Count();
            m_segmentationItem.EnvelopeType = m_selectedShape;

            Material[] envelopeMaterials = m_segmentationItem.Envelope.GetSharedMaterials();

            // The materials are captured only the first time, before the temporary material is
            // added, so CreateShape can put back the envelope's own set.
            if (m_originalMaterials.IsNullOrEmpty())
            {
                m_originalMaterials = envelopeMaterials;
            }

            // Appends the temporary material once at the end; for example, two envelope materials
            // become an array of three with the temporary one at index 2.
            if (!envelopeMaterials.Contains(m_temporaryMaterial))
            {
                var materialsWithTemporary = new Material[envelopeMaterials.Length + 1];
                var count = 0;
                for (var i = 0; i < envelopeMaterials.Length; i++)
                {
                    materialsWithTemporary[i] = envelopeMaterials[i];
                    count++;
                }

                materialsWithTemporary[count] = m_temporaryMaterial;
                m_segmentationItem.Envelope.GetRenderer().materials = materialsWithTemporary;
            }
        }

        public void CreateShape()
        {
            // Does nothing when there is no preview. The toggles are cleared silently so the
            // preview is not destroyed by UnSelectShape.
            if (m_segmentationItem != null)
            {
                m_cubeToggleBtn.SetIsOnWithoutNotify(false);
                m_sphereToggleBtn.SetIsOnWithoutNotify(false);
                m_cylinderToggleBtn.SetIsOnWithoutNotify(false);
                
                // The item is reparented before its transform is read, so Scale below is the local
                // scale under the holder, which SetParent adjusts to keep the world size. Position
                // and rotation are in world space.
                m_segmentationItem.transform.SetParent(GlobalManager.Instance.SegmentationManager.Holder);
                m_segmentationItem.Envelope.GetRenderer().sharedMaterials = m_originalMaterials;
                var transformSeg = m_segmentationItem.transform;
                
                // The envelope type is cast between two enums by numeric value, so both enums need
                // the same ordering for the shape to carry over.
                var deSegmentationItem = new VsDeSegmentationItem
                {
                    Name = m_segmentationItem.Name,
                    EnvelopeType = (SegmentationItemBehaviour.SegmentationEnvelopeType)m_selectedShape,
                    Position = transformSeg.position,
                    Rotation = transformSeg.rotation,
                    Scale = transformSeg.localScale
                };
                
                m_segmentationItem.CreateEmptyShape(deSegmentationItem, true);
                
                m_editionMenu.CurrentSegmentationItem = m_segmentationItem;
                // Dropping the reference hands the item over to the edition menu, so a later
                // UnSelectShape, such as from OnDisable, won't destroy it.
                m_segmentationItem = null;
                
                m_tabsMenu.Navigate(m_editionMenu.gameObject);
            }
        }
    }
}
