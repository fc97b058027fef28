/*
 * One model entry in a LibraryMenuUiBehaviour list. Initialize fills the label and tooltip and
 * starts polling for the pool's preview sprite. InstantiateMiniature builds a copy without
 * colliders, Model3DInfo or LODGroup and passes it to the menu together with this entry. The menu
 * can later call InstantiateInFrontOfUser on the same entry to spawn the full model through the
 * Library3dManager. Initialize must run before the other methods.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Script.General.Managers;
using Script.IHM.Desktop;
using Script.Interaction.UI;
using Script.Library3d;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace Script.IHM.Library3d
{
    public class LibraryModelItemUiBehaviour : MonoBehaviour
    {
        private LibraryMenuUiBehaviour m_mainMenu;
        private Library3dModelItem m_item;
        [SerializeField] private UnityEngine.UI.Image m_image;
        [SerializeField] private BoxCollider m_boxCollider;
        [SerializeField] private TextMeshProUGUI m_modelNameTMP;
        [SerializeField] private BaseTooltip m_tooltip;

        public void Initialize(Library3dModelItem item, LibraryMenuUiBehaviour menuUiBehaviour)
        {
            m_modelNameTMP.text = item.Name;
            m_mainMenu = menuUiBehaviour;
            m_item = item;
            m_tooltip.SetFallbackText(item.Name);
            // Started on GlobalManager, so polling doesn't depend on this entry staying active.
            GlobalManager.Instance.StartCoroutine(LoadPreviewCoroutine());
        }

        private IEnumerator LoadPreviewCoroutine() {
            var poolPreview = m_item.m_poolReference.GetComponent<Library3dPoolPreview>();
            while (!poolPreview.PoolPreview) yield return new WaitForSeconds(1f); 
            // The sprite is checked once a second with no time limit; the image may be missing, so
            // it is tested before use.
            if(m_image) m_image.sprite = poolPreview.PoolPreview; 
        }

        public void InstantiateInFrontOfUser(Library3dMenu library3DMenu)
        {
            // Does nothing before Initialize has set an item.
            if (m_item == null) return;
            GlobalManager.Instance.Library3dManager?.AddToGestionImportedModels(m_item.FilePath, m_item.Name, TypeImportTo.FrontOfUser, library3DMenu);
        }

        public void InstantiateMiniature() {
            // Without an item or a pool object, the menu's selection is cleared instead.
            if (m_item == null || m_item.m_poolReference == null) {
                m_mainMenu.UnSelectMiniature();
                return;
            }

            GameObject go = m_item.Instantiate();
            CleanMiniatureUnnecessaryComponents(go);
            // Passing this entry lets the menu's action buttons route back to
            // InstantiateInFrontOfUser.
            m_mainMenu.SetMiniature(go, this);
        }

        private void CleanMiniatureUnnecessaryComponents(GameObject go) {
            Transform[] allChildren = go.GetComponentsInChildren<Transform>();
            foreach (var child in allChildren) {
                // Every Transform in the hierarchy, root included, loses its Collider, Model3DInfo
                // and LODGroup; Unity's Destroy takes effect at the end of the frame.
                var comp = child as Component;
                Collider col = comp.gameObject.GetComponent<Collider>();
                if (col) Destroy(col);
                Model3DInfo component = comp.gameObject.GetComponent<Model3DInfo>();
                if (component) Destroy(component);
                LODGroup lodGroup = comp.gameObject.GetComponent<LODGroup>();
                if (lodGroup) Destroy(lodGroup);
            }
        }
        
    }
}
