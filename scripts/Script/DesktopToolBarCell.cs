/*
 * Runs one toolbar cell that toggles a tool panel and owns that cell's submenu of sub-cells. On
 * Start it resolves the parent toolbar and the border image, then builds sub-cells from the
 * delegate, description and sprite lists. It also asks the toolbar for a sprite when none is set
 * and, in play mode, registers network callbacks and checks the license. A click goes to
 * ActivateGameObject, which checks license access and closes the tool if it is open or selected.
 * Otherwise it refuses tools marked not multi-user while in a room, or opens the panel and submenu
 * and marks the border green. A green border therefore doubles as the cell's selected state.
 */
using System.Collections.Generic;
using System.Timers;
using Script.Licensing.Cryptlex;
using Script.Network.Photon;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using VS.Interaction;

namespace Script
{
    //to be in editor mode to change visual with change in Inspector
    [ExecuteAlways]
    public class DesktopToolBarCell : IHM.Desktop.BaseTooltip
    { 
        //a timer for the hover
        private Timer aTimer;
        //the ui element
        [SerializeField] public GameObject m_instanceOfCell;
        [SerializeField] public Image m_cellImage;
        [SerializeField] public Sprite m_spriteInCell;
        /// <summary>
        /// When this is true, clicking an open tool does not close it, because ActivateGameObject
        /// skips its toggle-off branch.
        /// </summary>
        [SerializeField] public bool m_canBeMultiple = false;
        public Image m_borderImage;
        public string m_toolName;
        public IHM.Desktop.Toolbar.DesktopToolBar m_parentToolBar;
        public List<LocalizationUtil.LocalizationSerializableTableKey> m_subcellDescription;
        public List<Sprite> m_subcellSprites;
        /// <summary>
        /// Holds the sub-cells built by CreateSubCells; a non-empty list stops it from building
        /// again.
        /// </summary>
        public List<GameObject> m_currentSubCells = new List<GameObject>();
        /// <summary>
        /// Each entry becomes the trigger of one sub-cell, so the length of this list sets the
        /// sub-cell count.
        /// </summary>
        public List<EventTrigger.Entry> m_cellDelegateList;
        public GameObject m_subMenu;
        [SerializeField] public GameObject m_subCellPrefab;

        [SerializeField] private Image m_mainImage;
        [SerializeField] private bool m_isOverlayTool = true;
        /// <summary>
        /// Start overwrites this from the tool's ToolBehaviour when one is present. A tool with
        /// this flag is painted red by the room and lobby callbacks and cannot be opened while
        /// connected to a room.
        /// </summary>
        [SerializeField] private bool m_isNotMultiable = false;
        [SerializeField] private Sprite m_miniatureImage;

        /// <summary>
        /// When this is true, ActivateGameObject returns at once.
        /// </summary>
        bool m_dontInstantiate = false;

        public Sprite MiniatureImage { get => m_miniatureImage; }

        /// <summary>
        /// Holds the border color captured at the end of Start, which is restored when the network
        /// callbacks re-enable a not-multi-user tool.
        /// </summary>
        private Color m_borderImageStandardColor;

        // Start is called before the first frame update
        public void Start()
        {
            if (!m_parentToolBar)
            {
                m_parentToolBar = gameObject.GetComponentInParent<IHM.Desktop.Toolbar.DesktopToolBar>();
            }

            if (!m_borderImage)
            {
                // This assumes the fourth child holds the border image.
                m_borderImage = gameObject.transform.GetChild(3).GetComponent<Image>();
            }

            if (!m_subCellPrefab)
            {
                Debug.LogErrorFormat("No SubCell Prefab.");
                // Without a sub-cell prefab, Start stops here, which skips the sprite lookup,
                // network registration, license check and capture of the standard border color.
                return;
            }

            CreateSubCells();
            CheckForSprite();
            
            // The network and license hooks are set up only in play mode, because ExecuteAlways
            // also runs Start in the editor.
            if (Application.isPlaying)
            {
                PhotonNetworkManager.Instance.RegisterToRoomEvents(DisableNonMultiableTools, ReEnableNonMultiableTools);
                PhotonNetworkManager.Instance.RegisterToLobbyEvents(DisableNonMultiableTools, ReEnableNonMultiableTools);

                // Passing false greys a denied cell at startup without showing a notification.
                CheckIfFeatureLicenseGivesAccess(false);
            }

            if (m_instanceOfCell)
            {
                ToolBehaviour m_tool = m_instanceOfCell.GetComponent<ToolBehaviour>();

                if (m_tool)
                {
                    m_isNotMultiable = m_tool.m_isNotMultiable;
                }
            }

            m_borderImageStandardColor = m_borderImage.color;
        }

        public override void OnMouseEnterCell()
        {
            base.OnMouseEnterCell();
            m_parentToolBar.IsHovering = true;
            // Hovering reveals the sub-cells that CreateSubCells left inactive; leaving the cell
            // does not hide them.
            ShowSecondaryTab();
        }

        public override void OnMouseExitCell()
        {
            base.OnMouseExitCell();

            m_parentToolBar.IsHovering = false;
        }

        public void ShowSecondaryTab()
        {
            foreach (var cell in m_currentSubCells)
            {
                cell.SetActive(true);
            }

        }

        public void SetTableKey(string key)
        {
            // Stored in a field inherited from the tooltip base class.
            m_tableKey = key;
        }

        public void SetTableName (string tableName)
        {
            m_tableName = tableName;
        }

        public void SetToolName(string newToolName)
        {
            m_toolName = newToolName;
        }

        public void SetDelegateList(List<EventTrigger.Entry> newList)
        {
            m_cellDelegateList = newList;
        }

        public void SetDescriptionList(List<LocalizationUtil.LocalizationSerializableTableKey> newList)
        {
            m_subcellDescription = newList;
        }

        public void SetSpriteList(List<Sprite> newList)
        {
            m_subcellSprites = newList;
        }

        /// <summary>
        /// Change l'image de la cellule
        /// </summary>
        /// <param name="spriteObjectToAdd">Image</param>
        public void SetSpriteInCell(Sprite spriteObjectToAdd)
        {
            m_cellImage.sprite = spriteObjectToAdd;
            m_spriteInCell = spriteObjectToAdd;
            // This also replaces the miniature exposed through MiniatureImage.
            m_miniatureImage = spriteObjectToAdd;
        }
        /// <summary>
        /// Change le toolBar parent
        /// </summary>
        /// <param name="gameObjectToAdd">Toolbar</param>
        public void SetParentObject(GameObject gameObjectToAdd)
        {
            m_parentToolBar = gameObjectToAdd.GetComponent<IHM.Desktop.Toolbar.DesktopToolBar>();
        }
        /// <summary>
        /// Desactive l'instance de l'outil
        /// et reinitialise l'apparance de la cellule
        /// </summary>
        public void DeactivateToolInstance()
        {
            // Undoes what ActivateGameObject set up. The panel is turned off and the border goes
            // back to black, the unselected color. The toolbar's record is cleared, the submenu is
            // hidden and, for overlay tools, the overlay holder is closed.
            m_instanceOfCell.SetActive(false);
            m_borderImage.color = Color.black;
            m_parentToolBar.m_cellInstancied = null;

            m_subMenu.SetActive(false);

            if(m_isOverlayTool)
            {
                m_parentToolBar.DeactivateOverlayToolsHolder();
            }
        }

        private void DestroyExistingSubCells()
        {
            foreach (var subCell in m_currentSubCells)
            {
                // Destroy takes effect at the end of the frame, but the list is cleared at once so
                // that CreateSubCells can rebuild.
                Destroy(subCell);
            }

            m_currentSubCells.Clear();
        }

        /// <summary>
        /// instancie des sous celulles selon la liste de méthode
        /// remplis la liste des sous celulles rattachées a cellule
        /// </summary>
        private void CreateSubCells()
        {
            // Sub-cells that are already built are kept, so a repeated call adds no duplicates.
            if (!m_currentSubCells.IsNullOrEmpty())
            {
                return;
            }

            if (m_cellDelegateList is null)
            {
                return;
            }

            // The counter i pairs each delegate with the description and the sprite at the same
            // index. For example, with 3 delegates and 2 sprites, the third sub-cell keeps its
            // prefab sprite.
            int i = 0;
            foreach (var desktopEventDelegate in m_cellDelegateList)
            {
                var desktopSubCellObject = Instantiate(m_subCellPrefab, m_subMenu.transform);
                desktopSubCellObject.GetComponent<EventTrigger>().triggers.Add(desktopEventDelegate);
                desktopSubCellObject.GetComponent<DesktopSubCellBehavior>().SetParentToolbar(m_parentToolBar);

                if(m_subcellDescription.Count > i)
                {
                    desktopSubCellObject.GetComponent<DesktopSubCellBehavior>().SetDescription(m_subcellDescription[i]);
                }

                if(m_subcellSprites.Count > i)
                {
                    desktopSubCellObject.GetComponent<DesktopSubCellBehavior>().SetSprite(m_subcellSprites[i]);
                }

                // Sub-cells stay hidden until the pointer enters the cell and ShowSecondaryTab
                // activates them.
                desktopSubCellObject.SetActive(false);
                m_currentSubCells.Add(desktopSubCellObject);
                i++;
            }
        }

        /// <summary>
        /// methode appele par les evenements de trigger
        /// sert a activer ou desactiver le contenu de la cellule
        /// </summary>
        public void ActivateGameObject()
        {
            if (!m_instanceOfCell || m_dontInstantiate)
            {
                return;
            }

            // Passing true makes a denied click show a temporary notice and grey the cell.
            if (!CheckIfFeatureLicenseGivesAccess(true))
                return;

            //si l'instance de l'outil est actif ou que la cellule est selectionnée (;  on supprime l'instance
            if (!m_canBeMultiple)
            {
                // A green border marks the cell as selected, so a second click closes the tool
                // even when its panel is already inactive.
                if (m_instanceOfCell.activeInHierarchy || m_borderImage.color == Color.green)
                {
                    DeactivateToolInstance();
                    return;
                }
            }
            //si l'instance de l'outil n'est pas active; on l'active
            if(PhotonNetworkManager.IsConnectedToRoom && m_isNotMultiable)
            {
                // While connected to a network room, a tool marked not multi-user is kept off and
                // a notice is shown instead.
                m_instanceOfCell.SetActive(false);
                NotificationManager.Get()?.CreateNotification("Cet outil n'est pas disponible en multi-utilisateur");
                return;
            }

            if (m_isOverlayTool)
            {
                m_parentToolBar.ActivateOverlayToolsHolder();
            }

            m_instanceOfCell.SetActive(true);
            // The toolbar keeps the active cell's object, and DeactivateToolInstance clears it.
            m_parentToolBar.m_cellInstancied = gameObject;

            m_subMenu.SetActive(true);
            m_borderImage.color = Color.green;
        }

        /// <summary>
        /// desactive la cellule si deja active
        /// </summary>
        public void DeactivateCell()
        {
            // Returns without doing anything on an inactive cell or when the border image or
            // submenu is missing. The tool panel itself is left as it is.
            if (!gameObject.activeSelf || !m_borderImage || !m_subMenu)
                return;
            m_borderImage.color = Color.black;
            m_subMenu.SetActive(false);
        }

        private void CheckForSprite()
        {
            if (!m_cellImage)
            {
                Debug.LogError("DesktopToolBarCell :: No main Image component found");
                return;
            }
            // A sprite already on the image takes priority; only an empty image makes the cell ask
            // its parent toolbar.
            if (m_cellImage.sprite != null)
            {
                return;
            }

            if (!m_parentToolBar)
            {
                Debug.LogError("DesktopToolBarCell :: No parent DesktopToolBar found");
                return;
            }

            m_parentToolBar.RefreshToolBarCellSprite(this);
            
        }

        public void RefreshSprite(Sprite sprite)
        {
            if (!m_cellImage)
            {
                Debug.LogError("DesktopToolBarCell :: No main Image component found");
                return;
            }

            m_cellImage.sprite = sprite;
        }

        public void OnClick()
        {
            ActivateGameObject();
        }

        private void DisableNonMultiableTools()
        {
            if(m_isNotMultiable)
            {
                // Red marks a tool as unavailable in multi-user sessions. The selection check in
                // ActivateGameObject looks only for green, so red is not treated as selected.
                m_borderImage.color = Color.red;
            }
        }

        private void ReEnableNonMultiableTools()
        {
            if (m_isNotMultiable)
            {
                m_borderImage.color = m_borderImageStandardColor;
            }
        }

        /// <summary>
        /// Returns whether the license allows this tool, keyed on the tool panel object's name. A
        /// denied tool is deselected and its image greyed, with a 6-second notice only when
        /// sendTempNotification is true.
        /// </summary>
        private bool CheckIfFeatureLicenseGivesAccess(bool sendTempNotification)
        {
            if (!General.Managers.GlobalManager.Instance.LearningManager.ObjectHasLicensePermits(m_instanceOfCell.name))
            {
                if (sendTempNotification)
                {
                    NotificationManager.Get().CreateTemporaryNotification(LocalizationUtil.GetLocalizedString("Tablette", "NoVRLearningLicense"), 6f);
                }
                    
                DeactivateCell();
                m_cellImage.color = Color.grey;
                return false;
            }

            // The dosimeter panel, matched by its object name, also needs the dosimetry feature
            // flag.
            if (m_instanceOfCell.name == "DosimeterToolPanel")
            {
                if (LicenseGlobalManager.Instance.FeaturesManager.DosimetryFlag == true)
                {
                    return true;
                }

                if (sendTempNotification)
                {
                    NotificationManager.Get().CreateTemporaryNotification("Licence dosimétrie non détectée, le dosimètre ne peut pas être utilisé", 6f);
                }
                    
                DeactivateCell();
                m_cellImage.color = Color.grey;
                return false;
            }

            return true;
        }

    }
}
