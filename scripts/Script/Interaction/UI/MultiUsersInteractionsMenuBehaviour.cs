/*
 * Holds the menu for acting on another connected user, of which at most one stays open at a time.
 * On Start it finds the other user's behaviour through the parent's AudioHUDBehaviour and destroys
 * any menu that is already open. Teleporting places the local player just behind that user,
 * switching to that user's mode when it differs, then closes the menu.
 */
using Script.General;
using Script.General.Managers;
using Script.Network.Photon;
using Script.Network.Voice;
using UnityEngine;
using VS.Util;

namespace Script.Interaction.UI
{
    public class MultiUsersInteractionsMenuBehaviour : MonoBehaviour
    {
        private static MultiUsersInteractionsMenuBehaviour s_instance;
        private NetworkOtherUserBehaviour m_otherPlayerBehaviour;

        void Start()
        {
            // The as cast gives null when PlayerBehaviour is not a NetworkOtherUserBehaviour; the
            // guard in TeleportToPlayersPosition then stops the teleport.
            m_otherPlayerBehaviour = transform.parent.GetComponent<AudioHUDBehaviour>().PlayerBehaviour as NetworkOtherUserBehaviour;

            if (s_instance != null)
            {
                s_instance.DestroyMenu();
            }

            s_instance = this;
        }

        public void TeleportToPlayersPosition()
        {
            // Leaves the menu open when the teleport cannot happen.
            if (!PhotonNetworkManager.IsConnectedToRoom || !m_otherPlayerBehaviour || m_otherPlayerBehaviour.IsSelf) { 
                return;
            }

            AppState.PossibleStates otherState = m_otherPlayerBehaviour.CurrentState;

            Vector3 teleportPosition = m_otherPlayerBehaviour.Head.position;
            // Uses the local headset's facing, flattened onto the ground. Example: other head
            // (2,1.6,5) and local forward (0,-0.5,1) flatten to (0,0,1), giving (2,1.6,4); a
            // UserHeight of 1.7 then gives y 3.3.
            var headForward = Vector3.ProjectOnPlane(VSPlayer.Instance.hmdTransform.forward, Vector3.up).normalized;
            teleportPosition -= headForward;

            teleportPosition.y += VSPlayer.Instance.UserHeight;
            
            var currentState = AppState.GetApplicationMode();
            if (otherState == currentState)
            {
                // Same mode: only the headset position moves.
                UserManager.SetUserHMDPositionToSpecificPosition(teleportPosition);
            }
            else
            {
                switch (otherState)
                {
                    case AppState.PossibleStates.POINT_CLOUD_MODE:
                        GlobalManager.Instance.UserManager.TeleportPlayerBackToWorld(teleportPosition);
                        break;
                    case AppState.PossibleStates.WHITE_ROOM:
                        GlobalManager.Instance.UserManager.TeleportPlayerToWhiteRoom(teleportPosition);
                        break;
                    case AppState.PossibleStates.PANORAMIC_VIEW_MODE:
                        GlobalManager.Instance.UserManager.TeleportPlayerBackToWorld(teleportPosition);
                        break;
                    // Idle users are only logged, and modes not listed also leave the player in
                    // place; the menu still closes afterwards.
                    case AppState.PossibleStates.IDLING:
                        Debug.Log("DEBUG: PlayersPrefabBehaviour: OnUserStateAnswerReceived: State = Idling");
                        break;
                }
            }
            
            DestroyMenu();
        }

        public void DestroyMenu()
        {
            // Clearing the static reference keeps the next menu's Start from destroying this
            // object again.
            s_instance = null;
            Destroy(gameObject);
        }
    }
}
