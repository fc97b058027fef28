/*
 * One model entry in an APIConnectionMenu. Initialize fills the label and tooltip with the model
 * name and starts polling for a preview sprite. Afterwards the entry can ask the Library3dManager
 * to spawn the model in front of the user, build a stripped miniature and hand it to the menu, or
 * copy the model's file name to the clipboard. Initialize must be called first, as the other
 * methods read m_item and m_mainMenu.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using Script.General.Managers;
using Script.IHM.Desktop;
using Script.Interaction.UI;
using Script.Library3d;
using Script.GalmeNoAPI;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace Script.IHM.Library3d
{
    public class APIModelItemUiBehaviour : MonoBehaviour
    {
        private APIConnectionMenu m_mainMenu;
        private Library3dModelItem m_item;
        [SerializeField] private UnityEngine.UI.Image m_image;
        [SerializeField] private BoxCollider m_boxCollider;
        [SerializeField] private TextMeshProUGUI m_modelNameTMP;
        [SerializeField] private BaseTooltip m_tooltip;

        public void Initialize(Library3dModelItem item, APIConnectionMenu menuUiBehaviour)
        {
            m_modelNameTMP.text = item.Name;
            m_mainMenu = menuUiBehaviour;
            m_item = item;
            m_tooltip.SetFallbackText(item.Name);
            // The coroutine runs on GlobalManager, so it keeps polling regardless of this entry's
            // active state.
            GlobalManager.Instance.StartCoroutine(LoadPreviewCoroutine());
        }
        
        private IEnumerator LoadPreviewCoroutine() {
            var library3dPoolPreview = m_item.m_poolReference.GetComponent<Library3dPoolPreview>();
            while (library3dPoolPreview.PoolPreview == null) yield return new WaitForSeconds(1f);
            // Reached only once the pool preview exists; it is checked once a second with no time
            // limit.
            m_image.sprite = library3dPoolPreview.PoolPreview;
        }

        public void InstantiateInFrontOfUser(Library3dMenu library3DMenu)
        {
            // Does nothing before Initialize has set an item.
            if (m_item == null) return;
            GlobalManager.Instance.Library3dManager?.AddToGestionImportedModels(m_item.FilePath, m_item.Name, TypeImportTo.FrontOfUser, library3DMenu);
        }
        
        public void InstantiateMiniature()
        {
            // Without an item or a pool object, the menu's current selection is cleared instead.
            if (m_item == null || m_item.m_poolReference == null) 
            {
                m_mainMenu.UnSelectMiniature();
                return;
            }
            
            GameObject go = m_item.Instantiate();
            CleanMiniatureUnnecessaryComponents(go);
            m_mainMenu.SetMiniature(go);
        }
        
        private void CleanMiniatureUnnecessaryComponents(GameObject go)
        {
            Transform[] allChildren = go.GetComponentsInChildren<Transform>();
            foreach (var child in allChildren)
            {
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
        public void CopyNameToClipboard() {
             var textEditor = new TextEditor();
             // Keeps the last segment split on the platform separator, e.g.
             // "models/chairs/chair.fbx" gives "chair.fbx" where '/' is the separator.
             textEditor.text = m_item.FilePath.Split(Path.DirectorySeparatorChar)[^1];
             textEditor.SelectAll();
             textEditor.Copy();
             // The message is the localized prefix directly followed by the copied file name.
             NotificationManager.Get()?.CreateNotification($"{LocalizationUtil.GetLocalizedString("Information", "CopyToClipboard")}{textEditor.text}"); 
        }
    }
}
