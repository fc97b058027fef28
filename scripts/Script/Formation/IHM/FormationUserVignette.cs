/*
 * Vignette for one user in the formation user list. It holds a Photon player, set through
 * SetPlayerRef, and a NetworkOtherUserBehaviour as TargetObject, and RefreshVignetteInfo turns
 * them into a name label and an icon color. OnEnable repeats that refresh and the button
 * interactability update once the base class marks the vignette initialized. The camera button
 * forwards to FormationUsersPanelMenu, which must be the vignette's menu.
 */
#region

using Script.AbstractClasses;
using Script.IHM.Scroll;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Script.Formation.IHM
{
    public class FormationUserVignette : ViewportVignettes
    {
        [SerializeField] private GameObject m_loadingBarGO;
        [SerializeField] protected ScrollDisabler m_scrollDisabler;

        [SerializeField] private Image m_imageIconUserColor;
        [SerializeField] private VRButton m_btnMicro;
        [SerializeField] private VRButton m_btnTeleport;
        [SerializeField] private VRButton m_btnCamera;

        private Photon.Realtime.Player m_playerRef;

        /// <summary>
        /// Only ever raised, by SetIsLocalUserOffline; nothing here clears it.
        /// </summary>
        private bool m_isLocalUserOffline = false;

        FormationUsersPanelMenu m_myMenuImplementationFormationUsersPanelMenu
            => (FormationUsersPanelMenu) m_menu;

        public NetworkOtherUserBehaviour RefNetworkOtherUserBehaviour =>
            (NetworkOtherUserBehaviour) TargetObject;

        public Photon.Realtime.Player PlayerRef => m_playerRef;

        public bool IsLocalUserOffline => m_isLocalUserOffline;

        #region METHODS

        #region GENERIC

        protected virtual void OnEnable()
        {
            if (m_isInitialized)
            {
                RefreshVignetteInfo();
                RefreshInteractableButtons();
            }
        }

        #endregion

        #region INFORMATION

        /// <summary>
        /// Starts from "(Local)" and the local key-plan icon color. A Photon player replaces the
        /// text with its nickname and, if local, appends the marker, so a local player named Guest
        /// shows "Guest (Local)"; without a player the label stays "(Local)". A networked user's
        /// color replaces the icon color unless it is white, which is treated as no color.
        /// </summary>
        public void RefreshVignetteInfo()
        {
            string nameString = "(Local)";
            m_labelVignetteNameToDisplay.text = nameString;

            m_imageIconUserColor.color = VSPlayer.Instance.GetKeyPlanHint()
                .UserIcon
                .color;

            if (PlayerRef != null)
            {
                m_labelVignetteNameToDisplay.text = PlayerRef.NickName;

                if (PlayerRef.IsLocal)
                {
                    m_labelVignetteNameToDisplay.text += " " + nameString;
                }
            }

            if (RefNetworkOtherUserBehaviour != null)
            {
                Color userColor = RefNetworkOtherUserBehaviour
                    .GetKeyPlanUserColor();

                if (userColor != Color.white)
                {
                    m_imageIconUserColor.color = userColor;
                }
            }
        }

        /// <summary>
        /// An open confirmation window disables the buttons; otherwise they are enabled exactly
        /// when the vignette is initialized.
        /// </summary>
        private void RefreshInteractableButtons()
        {
            if (IsConfirmationWindowPresent)
            {
                //Disable other buttons if confirm state is present
                SetInteractableButtons(false);
            }
            else
            {
                SetInteractableButtons(m_isInitialized);
            }
        }

        #endregion

        #region INTERACTIONS WITH OTHER SCRIPT

        public void SetPlayerRef(Photon.Realtime.Player playerRef)
        {
            m_playerRef = playerRef;
        }

        public void SetIsLocalUserOffline()
        {
            m_isLocalUserOffline = true;
        }

        #endregion

        #region VIGNETTE

        /// <summary>
        /// Confirm the deletion of ressource
        /// </summary>
        public override void ConfirmDeleteTarget()
        {
            Debug.LogError(
                "[FormationUserVignette : ConfirmDeleteTarget] : It was technically imposible to arrive here, there is no way to DELETE a user with a vignette ! ");
        }

        #region Respond to user inputs

        public void ButtonMicro()
        {
            Debug.LogError("[FormationUserVignette : ButtonMicro] : Not Implemented !!! ");
        }

        /// <summary>
        /// Passes the networked user to the menu, which switches to the screens tab and shows this
        /// user's camera; the menu cast throws if m_menu is not a FormationUsersPanelMenu.
        /// </summary>
        public void ButtonCamera()
        {
            m_myMenuImplementationFormationUsersPanelMenu.ShowSelectedCameraInEcransPanel(RefNetworkOtherUserBehaviour);
        }

        #endregion

        #endregion

        #endregion
    }
}
