/*
 * Renders one hazard row of the editor list and forwards its button clicks to the
 * AleaEditorBehaviour passed to Initialize. In episode mode the row gets a membership toggle and
 * loses its open and delete buttons; in unit mode those two buttons stay. The icon matches the
 * item's concrete type, and the teleport button is interactive only for fire items.
 */
using System;
using Script.Formation.Data.Aleas;
using Script.IHM.Scroll;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Formation.IHM.Alea
{
    public class AleaVignetteBehaviour : MonoBehaviour
    {
        public IRvAleaItem AleaItem => m_linkedAleaItem;


        [SerializeField] private Toggle m_toggleInEpisodeElement;
        [SerializeField] private VRButton m_teleportButton;
        [SerializeField] private VRButton m_openButton;
        [SerializeField] private VRButton m_deleteButton;
        [SerializeField] private GameObject m_cameraAleaImage;
        [SerializeField] private GameObject m_lightAleaImage;
        [SerializeField] private GameObject m_soundAleaImage;
        [SerializeField] private GameObject m_fireAleaImage;
        [SerializeField] private GameObject m_signalAleaImage;
        [SerializeField] private GameObject m_warningReferenceNotFoundGo;

        [SerializeField] private TextMeshProUGUI m_labelAleaText;
        [SerializeField] private ScrollDisabler m_scrollDisabler;

        private IRvAleaItem m_linkedAleaItem;

        private AleaEditorBehaviour m_aleaEditorBehaviour;

        /// <summary>
        /// Must run before any click handler, because every handler uses the stored item and
        /// editor.
        /// </summary>
        public void Initialize(IRvAleaItem linkedAleaItem, AleaEditorBehaviour aleaEditorBehaviour, ScrollRect scrollRect, bool isEpisode)
        {
            m_scrollDisabler.Initialize(scrollRect);
            m_linkedAleaItem = linkedAleaItem;
            m_aleaEditorBehaviour = aleaEditorBehaviour;

            if (isEpisode)
            {
                m_toggleInEpisodeElement.gameObject.SetActive(true);
                m_scrollDisabler.AddButtonToButtonList(m_toggleInEpisodeElement.gameObject);
                // The toggle is set before the listener is added, so showing the current
                // membership does not fire ToggleAleaInEpisode and change the episode.
                m_toggleInEpisodeElement.isOn = aleaEditorBehaviour.IsAleaInEpisode(m_linkedAleaItem);
                m_toggleInEpisodeElement.onValueChanged.AddListener(OnToggleInEpisodeElementClick);

                m_deleteButton.gameObject.SetActive(false);
                // The hidden buttons are also removed from the scroll disabler's list, mirroring
                // the toggle added to it above.
                m_scrollDisabler.RemoveButtonFomButtonList(m_deleteButton.gameObject);
                m_openButton.gameObject.SetActive(false);
                m_scrollDisabler.RemoveButtonFomButtonList(m_openButton.gameObject);
            }

            // The button is disabled first and re-enabled only in the fire case, so every other
            // type ends with an inactive teleport button.
            m_teleportButton.interactable = false;
            // Exactly one of the five icons is left active. Any other item type throws before the
            // label is set.
            switch (m_linkedAleaItem)
            {
                case RvAleaCameraItem:
                    m_cameraAleaImage.SetActive(true);
                    m_lightAleaImage.SetActive(false);
                    m_soundAleaImage.SetActive(false);
                    m_fireAleaImage.SetActive(false);
                    m_signalAleaImage.SetActive(false);
                    break;
                case RvAleaFireItem:
                    m_fireAleaImage.SetActive(true);
                    m_lightAleaImage.SetActive(false);
                    m_soundAleaImage.SetActive(false);
                    m_signalAleaImage.SetActive(false);
                    m_cameraAleaImage.SetActive(false);
                    m_teleportButton.interactable = true;
                    break;
                case RvAleaLightItem:
                    m_lightAleaImage.SetActive(true);
                    m_cameraAleaImage.SetActive(false);
                    m_soundAleaImage.SetActive(false);
                    m_fireAleaImage.SetActive(false);
                    m_signalAleaImage.SetActive(false);
                    break;
                case RvAleaSignalItem:
                    m_signalAleaImage.SetActive(true);
                    m_lightAleaImage.SetActive(false);
                    m_soundAleaImage.SetActive(false);
                    m_fireAleaImage.SetActive(false);
                    m_cameraAleaImage.SetActive(false);
                    break;
                case RvAleaSoundItem:
                    m_soundAleaImage.SetActive(true);
                    m_lightAleaImage.SetActive(false);
                    m_cameraAleaImage.SetActive(false);
                    m_fireAleaImage.SetActive(false);
                    m_signalAleaImage.SetActive(false);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(m_linkedAleaItem));
            }

            m_labelAleaText.SetText(m_linkedAleaItem.Name);
        }

        /// <summary>
        /// Deletion first asks for confirmation in the editor; nothing is removed here.
        /// </summary>
        public void OnDeleteClick()
        {
            m_aleaEditorBehaviour.AskToRemoveAleaFromCurrentData(m_linkedAleaItem);
        }

        public void OnTeleportClick()
        {
            m_aleaEditorBehaviour.TeleportToAlea(m_linkedAleaItem);
        }

        /// <summary>
        /// Reads the toggle's isOn instead of the argument; when onValueChanged fires, both hold
        /// the new value.
        /// </summary>
        public void OnToggleInEpisodeElementClick(bool newValue)
        {
            m_aleaEditorBehaviour.ToggleAleaInEpisode(m_linkedAleaItem, m_toggleInEpisodeElement.isOn);
        }

        /// <summary>
        /// Removes the runtime listeners from the toggle, including the one added in episode mode.
        /// </summary>
        private void OnDestroy()
        {
            m_toggleInEpisodeElement.onValueChanged.RemoveAllListeners();
        }

        public void OnOpenEditClick()
        {
            m_aleaEditorBehaviour.OpenCreateOrEditMainPanel(m_linkedAleaItem);
        }
    }
}
