using Script.General.Managers;
using Script.UserMovement;
using UnityEngine;
using VS.Interaction;

namespace Script.PowerWall.NonMonoClasses
{
    /// <summary>
    /// Contains a flystick's logic and redirection to PowerWallToVisuActions or to Visu Actions or to InputManager
    /// </summary>
    public class PowerWallFlystickController : IFlystickCanSwitchHands
    {
        /// <summary>
        /// Id 1 drives the left hand, or the active hand in single mode; id 2 always drives the
        /// right hand. Any other id gets no hand.
        /// </summary>
        private int m_flystickId;
        private PowerWallFlystickControllerMapping m_currentActiveMapping;
        private PowerWallFlystickControllerMapping m_singleFlystickMapping;
        private PowerWallFlystickControllerMapping m_doubleFlystickMapping;
        private bool m_novaWatchIsInFrontOfUser;
        /// <summary>
        /// Read once, when the controller is built, so the player must already exist by then.
        /// </summary>
        private VSPlayer m_playerInstance = VSPlayer.Instance;

        /// <summary>
        /// Held flags for each button, kept true between the press and the release so that
        /// ExecutePowerWallButtonLogic fires onPress only once per hold.
        /// </summary>
        public bool FlystickRedButton2IsHeldDown;
        public bool FlystickBlackButton3IsHeldDown;
        public bool FlystickBlueButton4IsHeldDown;
        public bool FlystickGrayButton5IsHeldDown;
        public bool FlystickJoystickButton6IsHeldDown;
        public bool FlystickWhiteLeftButton7IsHeldDown;
        public bool FlystickWhiteRightButton8IsHeldDown;

        /// <summary>
        /// Read every frame by PowerWallInputs.UpdateSpecialPowerWallInputs and fed into the
        /// SteamVR grip, grab and action states.
        /// </summary>
        public bool IsPressedButtonGrabObjects = false;
        public bool IsPressedButtonSelectObject = false;

        /// <summary>
        /// Remembered so that toggling out of rotate-head or teleportation can go back to the
        /// earlier mode.
        /// </summary>
        private MoveManager.MovementMode m_lastNavigationMode = MoveManager.MovementMode.HorizontalNavigation;

        // Switch Hands part
        private bool m_currentActiveHandIsLeft = true;
        /// <summary>
        /// Local offsets of the resting hand, added to the head position so the hand that is not in
        /// use stays at waist height beside the user.
        /// </summary>
        private Vector3 m_handReposePositionRight = new Vector3(0.25f, -0.45f, 0.25f);
        private Vector3 m_handReposePositionLeft = new Vector3(-0.25f, -0.45f, 0.25f);

        public PowerWallFlystickController(int flystickId, PowerWallToVisuActions powerWallToVisuActions,
            bool isDoubleFlystickMode)
        {
            m_flystickId = flystickId;
            m_singleFlystickMapping = new FlystickSingleModeMappings(this, powerWallToVisuActions);
            m_doubleFlystickMapping = new FlystickDoubleModeMappings(this, powerWallToVisuActions);
            // Both mappings are built up front, so a later toggle only swaps references and never
            // allocates.
            if (isDoubleFlystickMode)
            {
                m_currentActiveMapping = m_doubleFlystickMapping;
            }
            else
            {
                m_currentActiveMapping = m_singleFlystickMapping;
            }
        }

        // -------------------------- SIMPLE OR DOUBLE FLYSTICK MODE --------------------------
        /// <summary>
        /// If in single flystick mode, sets the double flystick mode and vice-versa
        /// </summary>
        public void ToggleSingleDoubleFlystickMode()
        {
            // This is a toggle and not a setter, so callers must call it only when the mode really
            // changes, or the mapping goes out of step with PowerWallInputs.
            if (m_currentActiveMapping == m_doubleFlystickMapping)
            {
                m_currentActiveMapping = m_singleFlystickMapping;
            }
            else
            {
                m_currentActiveMapping = m_doubleFlystickMapping;
            }
        }

        /// <summary>
        /// Returns the current actived flystick mapping 
        /// </summary>
        public PowerWallFlystickControllerMapping GetCurrentActiveMapping()
        {
            return m_currentActiveMapping;
        }

        // -------------------------- GET PARAMS --------------------------
        public int GetFlystickId()
        {
            return m_flystickId;
        }

        /// <summary>
        /// Returns null for ids other than 1 and 2; the callers below dereference the result
        /// without checking.
        /// </summary>
        public VSHand GetVSHand()
        {
            VSHand vsHand = null;

            if (m_flystickId == 1)
            {
                // In double mode flystick 1 is pinned to the left hand, and the switch-hands flag
                // is ignored.
                if (m_currentActiveMapping == m_doubleFlystickMapping)
                {
                    vsHand = m_playerInstance.leftHand as VSHand;
                }
                else
                {
                    // Switch Hands part
                    if (m_currentActiveHandIsLeft)
                    {
                        vsHand = m_playerInstance.leftHand as VSHand;
                    }
                    else
                    {
                        vsHand = m_playerInstance.rightHand as VSHand;
                    }
                }
            }
            else if (m_flystickId == 2)
            {
                vsHand = m_playerInstance.rightHand as VSHand;
            }

            return vsHand;
        }

        public MoveManager.MovementMode GetVSHandCurrentNavigationMode()
        {
            return GetVSHand().NavigationHolder.SelectedNavMode;
        }

        // -------------------------- METHODS PowerWallToVisuActions RELATED --------------------------
        /// <summary>
        /// Tries to return the nova watch that should be in front of the user to the hand
        /// </summary>
        public void TryToReturnNovaHandMenuToHand()
        {
            // The flag guards against returning a menu that was never moved, or spawning it twice.
            if (m_novaWatchIsInFrontOfUser)
            {
                GetVSHand().ReturnNovaHandMenuToHand();
                m_novaWatchIsInFrontOfUser = false;
            }
        }

        public void TrySpawnNovaWatchInFrontOfUser(float offsetY, float distanceZfromPlayer)
        {
            // If the nova watch is not already in front of the user
            if (!m_novaWatchIsInFrontOfUser)
            {
                GetVSHand().SetNovaHandMenuInFrontOfUser(offsetY, distanceZfromPlayer);
                m_novaWatchIsInFrontOfUser = true;
            }
        }

        // Return the indicator value m_novaWatchIsInFrontOfUser
        public bool IsNovaWatchInFrontOfUser()
        {
            return m_novaWatchIsInFrontOfUser;
        }

        // Sets a new navigation mode for the movement of the VSPlayer
        public void SetNavigationMode(MoveManager.MovementMode newNavigationMode)
        {
            // Must be read before the config is written, or the last mode would equal the new one.
            m_lastNavigationMode = GetVSHandCurrentNavigationMode();

            // If the VSHand is the left one
            if (GetVSHand() == m_playerInstance.leftHand)
            {
                GlobalManager.Instance.ConfigManager.NavigationMode = newNavigationMode;
            }
            // If the VSHand is the right one
            else
            {
                GlobalManager.Instance.ConfigManager.NavigationModeRightHand = newNavigationMode;
            }
        }

        public MoveManager.MovementMode GetLastNavigationMode()
        {
            return m_lastNavigationMode;
        }

        // Switch which hand is active in powerwall mode
        public void ExecuteSwitchHandsWithJoystickOne()
        {
            // The menu is returned first, while GetVSHand still names the old hand that holds it.
            TryToReturnNovaHandMenuToHand();
            m_currentActiveHandIsLeft = !m_currentActiveHandIsLeft;
        }

        // Set the repose position of the inactive hand, to be next to the user.
        public void SetReposePositionOfInactiveHand(Vector3 headLocalOffset)
        {
            // Only the hand that is not in use gets moved; the active one follows its flystick.
            if (m_currentActiveHandIsLeft)
            {
                (m_playerInstance.rightHand as VSHand).transform.SetLocalPositionAndRotation(
                    m_handReposePositionRight + headLocalOffset, Quaternion.identity);
            }
            else
            {
                (m_playerInstance.leftHand as VSHand).transform.SetLocalPositionAndRotation(
                    m_handReposePositionLeft + headLocalOffset, Quaternion.identity);
            }
        }
    }
}
