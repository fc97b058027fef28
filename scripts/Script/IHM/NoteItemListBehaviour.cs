/*
 * One row in a list of annotations, tied to a single annotation in the scene. Initialization must
 * run first: it stores the annotation, its title, position and icon, and the chooser menu that
 * owns the list. The row's buttons then delete, teleport to, hide, show or edit that annotation,
 * going through the chooser, the session manager and the user manager. The pair of visibility
 * buttons and m_itemIsInvisible track whether the annotation is hidden; the NoteSet methods update
 * only that display state, while the MakeItem methods also change the scene object and notify the
 * session manager.
 */
using Script.General;
using Script.General.Managers;
using NORRINO.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.IHM
{
    public class NoteItemListBehaviour : MonoBehaviour
    {
        [SerializeField] private Image m_icon;
        [SerializeField] private VRButton m_editButton;
        [SerializeField] private VRButton m_deleteButton;
        [SerializeField] private VRButton m_teleportButton;
        [SerializeField] private VRButton m_visibilityButton;
        [SerializeField] private VRButton m_invisibilityButton;
        [SerializeField] private TextMeshProUGUI m_title;
        [SerializeField] private Color m_inactiveColor;
        private Vector3 m_worldPosition;
        private NORRINO.Scripts.Annotation m_annotation;
        /// <summary>
        /// True while the annotation is hidden; stops hiding or showing from running twice.
        /// </summary>
        private bool m_itemIsInvisible;
        private AnnotationChooserBehaviour m_annotationChooserBehaviour;

        private void Start()
        {
        }

        private void Update()
        {
        }

        public void Initialization(NORRINO.Scripts.Annotation newAnnotation, string title, Vector3 position, Sprite iconSprite, AnnotationChooserBehaviour mainMenu)
        {
            m_title.text = title;
            m_annotation = newAnnotation;
            m_worldPosition = position;
            m_icon.sprite = iconSprite;
            m_annotationChooserBehaviour = mainMenu;
        }

        public void OpenConfirmationPrefab()
        {
            m_annotationChooserBehaviour.GetTicketMenuBehaviour().OpenConfirmationPrefab(this);
        }
        public void SetInteractableIcons()
        {
            m_editButton.GetComponent<VRButton>().interactable = true;
            m_teleportButton.GetComponent<VRButton>().interactable = true;
        }
        
        /// <summary>
        /// Only the edit button is turned off; teleport stays interactable.
        /// </summary>
        public void SetNonInteractableIcons()
        {
            m_editButton.GetComponent<VRButton>().interactable = false;
            m_teleportButton.GetComponent<VRButton>().interactable = true;
        }

        public void EditAnnotationTitle(string newTitle)
        {
            m_title.text = newTitle;
        }

        /// <summary>
        /// When the annotation supports it, it is first removed from the session manager, then the
        /// annotation object and this row are destroyed.
        /// </summary>
        public void DestroyAnnotation()
        {
            if ((m_annotation) is IExportToDEItem item)
            {
                item.RemoveFromSessionManager(true);
            }
            Destroy(m_annotation.gameObject);
            Destroy(gameObject);
        }

        public void TeleportToItem()
        {
            // Aims at the collider's bounds center when there is a collider, else the object's
            // pivot; the player is placed 0.5 units behind the annotation along its forward axis.
            var objectPos = m_annotation.gameObject.GetComponent<Collider>() ? m_annotation.gameObject.GetComponent<Collider>().bounds.center : m_annotation.gameObject.transform.position;
            var state = (AppState.PossibleStates)m_annotation.GetAppState();
            var playerPosition = m_annotation.gameObject.transform.position - (m_annotation.gameObject.transform.forward * 0.5f);
            GlobalManager.Instance.UserManager.TeleportPlayerAndFacePosition(playerPosition, objectPos, m_annotation.gameObject, null, state);
        }

        public void MakeItemInvisible()
        {
            // A ticket can be hidden only when IsMultiAndMine returns true; other annotations are
            // not restricted.
            if (m_annotation is TicketBehaviour ticketBehaviour && !ticketBehaviour.IsMultiAndMine())
            {
                return;
            }
            if (m_itemIsInvisible)
                return;
            m_itemIsInvisible = true;
                
            m_visibilityButton.gameObject.SetActive(false);
            m_invisibilityButton.gameObject.SetActive(true);

            m_annotation.gameObject.SetActive(false);

            GlobalManager.Instance.SessionManager.HideAnnotation(m_annotation);
        }

        /// <summary>
        /// Changes only the buttons and the flag, leaving the scene object and the session manager
        /// untouched.
        /// </summary>
        public void NoteSetInvisible()
        {
            m_visibilityButton.gameObject.SetActive(false);
            m_invisibilityButton.gameObject.SetActive(true);
            m_itemIsInvisible = true;
        }

        public void MakeItemVisible()
        {
            if (m_annotation is TicketBehaviour ticketBehaviour && !ticketBehaviour.IsMultiAndMine())
            {
                return;
            }
            if (!m_itemIsInvisible)
                return;
            m_itemIsInvisible = false;
            
            m_invisibilityButton.gameObject.SetActive(false);
            m_visibilityButton.gameObject.SetActive(true);
            m_annotation.gameObject.SetActive(true);

            GlobalManager.Instance.SessionManager.ShowAnnotation(m_annotation);
        }
        public void NoteSetVisible()
        {
            m_visibilityButton.gameObject.SetActive(true);
            m_invisibilityButton.gameObject.SetActive(false);
            m_itemIsInvisible = false;
        }

        public void EditAnnotation()
        {
            // The cast throws if the annotation is not a TicketBehaviour.
            m_annotationChooserBehaviour.OpenAndEdit((TicketBehaviour)m_annotation);
        }
    }
}
