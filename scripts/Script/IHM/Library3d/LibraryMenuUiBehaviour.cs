/*
 * Drives a browsable 3D model library panel. It instantiates folder and model entry prefabs under
 * a ScrollRect's content and moves between BrowsableFolder levels. A selected model is shown as a
 * scaled, centred miniature with a bounding-box overlay. Enabling the panel builds the list for
 * the current directory, or the root folders when there is none, and disabling destroys it. Every
 * navigation call sets m_currentDirectory and rebuilds through InitializeUiItems, which first
 * clears the previous entries and miniature. Entries call SetMiniature and UnSelectMiniature; the
 * entry passed with the miniature lets InstantiateCurrentMiniature spawn the full model. If the
 * owning tool is itself a miniature, enabling and disabling do nothing.
 */
using System.Collections.Generic;
using System.IO;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Script.General.Managers;
using Script.Library3d;
using Script.IHM.WheelBrowser.NewWheel;
using VS.Interaction;

namespace Script.IHM.Library3d {
    public class LibraryMenuUiBehaviour : MonoBehaviour {
        [SerializeField] private ToolBehaviour m_toolBehaviour;
        [SerializeField] private GameObject m_libraryModelItemPrefab;
        [SerializeField] private GameObject m_libraryFolderItemPrefab;
        [SerializeField] private ScrollRect m_content;
        /// <summary>
        /// Destroyed by UnSelectMiniature without being nulled; Unity's bool test treats a
        /// destroyed object as absent.
        /// </summary>
        [SerializeField] private GameObject m_currentMiniature;
        [SerializeField] private BoxCollider m_miniatureHolderBoxCollider;
        [SerializeField] private LibraryModelItemUiBehaviour m_currentMiniatureScript;
        [SerializeField] private GameObject m_MiniatureActionButtons;
        [SerializeField] private Library3dMenu m_library3dMenu;
        [SerializeField] private Library3DChangeGridSize m_changeGridSize;
        [SerializeField] private GameObject m_transparentBoundingBoxPrefab;

        /// <summary>
        /// Created for each selection and parented under the miniature.
        /// </summary>
        private GameObject m_goTransparentBoundingBox;
        /// <summary>
        /// Null means the root level, where only the root folders are listed.
        /// </summary>
        private BrowsableFolder m_currentDirectory;
        private readonly List<GameObject> m_itemsList = new List<GameObject>();

        public List<GameObject> ItemList => m_itemsList;

        private void OnEnable() {
            if (m_toolBehaviour && m_toolBehaviour.m_isMiniature) return;
            InitializeUiItems();
            if (!m_miniatureHolderBoxCollider) Debug.LogError("[Library3dUiMenu] Start :: No miniature holder defined. Don't forget to reference the miniature holder box collider");
            if (m_currentMiniature) m_MiniatureActionButtons.SetActive(true);
        }

        private void OnDisable() {
            if (m_toolBehaviour && m_toolBehaviour.m_isMiniature) return;
            CleanViewPort();
        }

        private void CleanViewPort() {
            m_MiniatureActionButtons.SetActive(false);
            UnSelectMiniature();
            // Destroy is deferred to the end of the frame, but the list is cleared at once so the
            // entries are no longer tracked.
            foreach (GameObject go in m_itemsList) Destroy(go.gameObject);
            m_itemsList.Clear();
        }

        public void InitializeUiItems() {
            CleanViewPort();
            if (m_currentDirectory == null) {
                foreach (var rootFolder in GlobalManager.Instance.Library3dManager.AllRootFolders) {
                    CreateFolderItem(rootFolder);
                }
            } else {
                // Children come from TryToCreateChildrenAndGet; items that are neither folders nor
                // files are ignored.
                foreach (var item in m_currentDirectory.TryToCreateChildrenAndGet()) {
                    switch (item) {
                        case BrowsableFolder folder:
                            CreateFolderItem(folder);
                            break;
                        case BrowsableFile file:
                            CreateModelItem(file);
                            break;
                    }
                }
            }
            // Grid colliders are refreshed after every rebuild.
            m_changeGridSize.UpdateColliders();
        }

        private void CreateModelItem(BrowsableFile file) {
            // Matches by file name without extension, so two models with the same name in
            // different folders resolve to the first found, and an unmatched file is skipped.
            Library3dModelItem model = GlobalManager.Instance.Library3dManager.FlatListModel3dItems.Find(item => item.Name == Path.GetFileNameWithoutExtension(file.BrowsableName));
            if (model == null) return;
            GameObject itemGo = Instantiate(m_libraryModelItemPrefab, m_content.content);
            var itemBehaviour = itemGo.GetComponent<LibraryModelItemUiBehaviour>();
            // The entry keeps this menu so it can call SetMiniature and UnSelectMiniature back.
            itemBehaviour.Initialize(model, this);
            m_itemsList.Add(itemGo);
        }

        private void CreateFolderItem(BrowsableFolder folder) {
            GameObject folderItemGo = Instantiate(m_libraryFolderItemPrefab, m_content.content);
            var folderItemUiBehaviour = folderItemGo.GetComponent<LibraryFolderItemUiBehaviour>();
            folderItemUiBehaviour.Initialize(folder, this);
            m_itemsList.Add(folderItemGo);
        }

        public void OpenFolder(BrowsableFolder folder) {
            m_currentDirectory = folder;
            InitializeUiItems();
        }

        public void OpenParentFolder() {
            // At the root, ?. keeps the directory null and the root stays shown; a parent must be
            // a BrowsableFolder or null, or the cast throws.
            m_currentDirectory = (BrowsableFolder)m_currentDirectory?.BrowsableParent;
            InitializeUiItems();
        }

        public void OpenRootFolder() {
            m_currentDirectory = null;
            InitializeUiItems();
        }

        public void UnSelectMiniature() {
            if (m_goTransparentBoundingBox) {
                Destroy(m_goTransparentBoundingBox);
                m_goTransparentBoundingBox = null;
            }
            if (m_currentMiniature) {
                Destroy(m_currentMiniature);
                m_MiniatureActionButtons.SetActive(false);
            }
        }
        
        public void SetMiniature(GameObject miniature, LibraryModelItemUiBehaviour currentMiniatureRelatedScript) {
            //When the User is desktop the haptic ray don't rull in 3dlibrary space so we need to set a virtual point on a sub-object to simulate ray on the good local space
            //This need to be done in settings because user vr may be using desktop
            if (!VSPlayer.Instance.IsVRMode()) InitializeMiniatureHolderAsDesktopUser();
            
            // Clears any previous miniature and bounding box before placing the new one.
            UnSelectMiniature();
            var obj = miniature.transform;
            Renderer[] objRenderers = miniature.GetComponentsInChildren<Renderer>(true);
            // An object with no renderer can't be measured, so it is discarded.
            if (objRenderers.IsNullOrEmpty()) {
                Destroy(miniature);
                return;
            }
            var objBounds = objRenderers[0].bounds;
            // Combined world-space bounds of all renderers, inactive ones included.
            for (int i=1; i < objRenderers.Length; i++) objBounds.Encapsulate(objRenderers[i].bounds);
            var modelBoundsSize = objBounds.size;     
            var greatestSize = Mathf.Max(modelBoundsSize.x, modelBoundsSize.y, modelBoundsSize.z);
            var boxCollSize = m_miniatureHolderBoxCollider.bounds.size; //Never touch directly the size of gameobject, but add a box collider and set the size with it
            var minHolderSize = Mathf.Min(boxCollSize.x, boxCollSize.y, boxCollSize.z);
            // The largest model side is fitted to the smallest holder side: holder minimum 0.3 and
            // model maximum 1.5 give a factor of 0.2.
            var modelScaleToPerfectHolderScale = minHolderSize / greatestSize;
            // Taken in the object's local space before scaling, so the offset stays valid after
            // the scale and reparent.
            var modelBoundCenterInLocalSpace = obj.InverseTransformPoint(objBounds.center);
            obj.localScale *= modelScaleToPerfectHolderScale;
            // SetParent keeps the world scale by default, so the world-space ratio above still
            // holds.
            obj.SetParent(m_miniatureHolderBoxCollider.transform);
            obj.localPosition = Vector3.zero;
            // Shifting each direct child by the local bounds centre puts the combined centre on
            // the holder's origin; a renderer on the root object itself is not shifted.
            for (int i = 0; i < obj.childCount; ++i) obj.GetChild(i).localPosition -= modelBoundCenterInLocalSpace;
            m_currentMiniature = miniature;
            m_currentMiniatureScript = currentMiniatureRelatedScript;
            
            if (m_currentMiniatureScript) m_MiniatureActionButtons.SetActive(true);
            else Debug.LogError("[Library3dUiMenu] SetMiniature :: The miniature doesnt have attached script LibraryModelItemUiBehaviour");
            // The box is parented to the miniature, so it is scaled by the same factor as the
            // model.
            DisplayBoundingBoxWithDimensions(obj, modelBoundsSize);
        }

        public void InstantiateCurrentMiniature() {
            if (m_currentMiniature) {
                if (m_currentMiniatureScript) m_currentMiniatureScript.InstantiateInFrontOfUser(m_library3dMenu);
                else Debug.LogError("[Library3dUiMenu] InstatiateCurrentMiniature :: The miniature doesnt have attached script LibraryModelItemUiBehaviour");
            } else {
                Debug.LogError("[Library3dUiMenu] InstatiateCurrentMiniature :: No miniature currently selected");
            }
        }
        
        private void DisplayBoundingBoxWithDimensions(Transform holder, Vector3 modelBoundsSize) {
            m_goTransparentBoundingBox = Instantiate(m_transparentBoundingBoxPrefab, holder);
            // The prefab's first child is the part sized to the model, so the prefab needs at
            // least one child.
            var galmenoStructure = m_goTransparentBoundingBox.transform.GetChild(0).gameObject;
            galmenoStructure.transform.localScale = modelBoundsSize;
            var boxCollider = galmenoStructure.GetComponent<BoxCollider>();
            if (boxCollider) boxCollider.enabled = true;
            m_goTransparentBoundingBox.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// When the User user the desktop mode we need to init the miniature holder so the miniature is equal as whe we are in Vr mode
        /// You can use desktop by default even if you're in VR
        /// </summary>
        private void InitializeMiniatureHolderAsDesktopUser() {
            var miniatureHolder = m_miniatureHolderBoxCollider.transform;
            var userLocation = VSPlayer.Instance.GetCurrentCameraTransform();
            //Reset the scale of the box collider to match pixel scale unit
            var uiPanelScale = miniatureHolder.parent.lossyScale;
            // The inverse of the parent's lossy scale gives the holder a world scale of 1, e.g.
            // panel scale 0.001 gives local 1000; the holder is then placed 0.4 units along the
            // camera's forward.
            miniatureHolder.localScale = new Vector3(1 / uiPanelScale.x, 1 / uiPanelScale.y, 1 / uiPanelScale.z);
            //Set the position in front of the user
            miniatureHolder.position = userLocation.position + 0.4f * userLocation.forward;
        }
    }
}
