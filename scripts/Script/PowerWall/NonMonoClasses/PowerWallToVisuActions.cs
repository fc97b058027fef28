/*
 * Carries out what the flystick mappings ask for. The grab and select methods only store a pressed
 * state on the controller found by flystick id, and UpdateSpecialPowerWallInputs later feeds that
 * state to SteamVR. The other methods act at once, toggling the nova watch, the palette, the user
 * height or a hand's navigation mode through the controller and the global managers. The
 * navigation and hand methods end by invoking the PowerWall refresh. Lookups go through
 * GetFlystickControllersById, which logs an error and returns null for an id with no controller.
 */
using Script.General;
using Script.General.Managers;
using Script.UserMovement;
using UnityEngine.EventSystems;
using UnityEngine.XR;
using VS.Interaction;
using Debug = UnityEngine.Debug;

namespace Script.PowerWall.NonMonoClasses
{
    public class PowerWallToVisuActions
    {
        /// <summary>
        /// Only stores the state; UpdateSpecialPowerWallInputs pushes it to SteamVR on its next
        /// call.
        /// </summary>
        public void ActionPowerWallVSGrabObject(int flystickId, bool isPressed)
        {
            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            if (InputManager.IsVRMode() && InputManager.Instance.GetPowerWallInputs().IsPowerWallModeActive)
            {
                // An id with no controller yields null here, and the assignment then throws a
                // NullReferenceException.
                InputManager.Instance.GetPowerWallInputs()
                    .GetFlystickControllersById(flystickId).IsPressedButtonGrabObjects = isPressed;
            }
        }

        public void ActionPowerWallVSSelectObject(int flystickId, bool isPressed)
        {
            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            if (InputManager.IsVRMode() && InputManager.Instance.GetPowerWallInputs().IsPowerWallModeActive)
            {
                // This flag drives both the grab and the action1 SteamVR states, not the grip
                // state.
                InputManager.Instance.GetPowerWallInputs()
                    .GetFlystickControllersById(flystickId).IsPressedButtonSelectObject = isPressed;
            }
        }

        public void ActionPowerWallVSTeleportSiteHome()
        {
            // The null-conditional call skips the teleport when no configuration menu is returned.
            GlobalManager.Instance.ConfigManager.VSConfigurationIhmManager.GetConfigurationMenu()
                ?.TeleportToProjectOrToHomeViSu();
        }

        public void ActionPowerWallVSSwitchHands()
        {
            // SwitchHandsWithJoystickOne already invokes the refresh, so this call refreshes a
            // second time.
            InputManager.Instance.GetPowerWallInputs().SwitchHandsWithJoystickOne();

            GlobalManager.Instance.PowerWallManager.InvokeActionPowerWallRefreshInfos();
        }

        public void ActionPowerWallVSRemiseHauteurHomme()
        {
            // Only in these two modes; elsewhere the action does nothing.
            if (AppState.GetApplicationMode() is AppState.PossibleStates.WHITE_ROOM
                or AppState.PossibleStates.POINT_CLOUD_MODE)
            {
                // 10f and true are passed unchanged to the height-picking routine, starting from
                // the current headset position.
                VSHumainHeightBehaviour.SetUserHeadToHumanHeightViaAutomaticPicking(
                    10f, true, VSPlayer.Instance.hmdTransform.position);
            }
        }

        public void ActionPowerWallVSSpawnMontreInFrontUser(int flystickId, float offsetY, float distanceZfromPlayer)
        {
            PowerWallFlystickController powerWallFlystickController =
                InputManager.Instance.GetPowerWallInputs().GetFlystickControllersById(flystickId);

            // Acts as a toggle: a second press returns the watch to the hand.
            if (powerWallFlystickController.IsNovaWatchInFrontOfUser())
            {
                // The in-front flag is kept per controller, so each flystick toggles its own watch
                // state.
                powerWallFlystickController.TryToReturnNovaHandMenuToHand();
            }
            else
            {
                powerWallFlystickController.TrySpawnNovaWatchInFrontOfUser(offsetY, distanceZfromPlayer);
            }
        }

        public void ActionPowerWallVSSpawnHidePalette(float offsetY, float distanceZfromPlayer)
        {
            // The lambda captures offsetY and distanceZfromPlayer, so MovePalette gets them
            // whenever SwitchPaletteStateWithoutInput runs that callback; DetachPaletteFromHand is
            // passed as the second callback.
            UserManager.SwitchPaletteStateWithoutInput(() =>
            {
                UserManager.MovePalette(offsetY, distanceZfromPlayer);
            }, UserManager.DetachPaletteFromHand);
        }

        public void ActionPowerWallVSSwitchTranslateRotatePlayer(int flystickId)
        {
            // SetNavigationMode stores the current mode as the last one before it writes the new
            // mode to ConfigManager for the controller's hand, left or right. Trace: from
            // Horizontal, a press sets RotateHead with last Horizontal; a second press restores
            // Horizontal, and last becomes RotateHead.
            PowerWallFlystickController powerWallFlystickController =
                InputManager.Instance.GetPowerWallInputs().GetFlystickControllersById(flystickId);
            // If the current navigation mode is rotate head
            if (powerWallFlystickController.GetVSHandCurrentNavigationMode() ==
                MoveManager.MovementMode.PowerWallRotateHead)
            {
                // We go back to the last navigation mode
                powerWallFlystickController.SetNavigationMode(powerWallFlystickController.GetLastNavigationMode());
            }
            // Else, we are in another navigation mode
            else
            {
                // We go to the PowerWallRotateHead navigation mode
                powerWallFlystickController.SetNavigationMode(MoveManager.MovementMode.PowerWallRotateHead);
            }

            GlobalManager.Instance.PowerWallManager.InvokeActionPowerWallRefreshInfos();
        }

        public void ActionPowerWallVSSwitchModeNavigationOneFlystickMode(int flystickId)
        {
            PowerWallFlystickController powerWallFlystickController =
                InputManager.Instance.GetPowerWallInputs().GetFlystickControllersById(flystickId);
            // Every mode other than horizontal, including teleport and rotate-head, switches to
            // horizontal.
            if (powerWallFlystickController.GetVSHandCurrentNavigationMode() ==
                MoveManager.MovementMode.HorizontalNavigation)
            {
                // Only an exact HorizontalNavigation reaches here, so two presses starting from
                // Horizontal go to Vertical and then back to Horizontal.
                powerWallFlystickController.SetNavigationMode(MoveManager.MovementMode.VerticalNavigation);
            }
            else
            {
                powerWallFlystickController.SetNavigationMode(MoveManager.MovementMode.HorizontalNavigation);
            }

            GlobalManager.Instance.PowerWallManager.InvokeActionPowerWallRefreshInfos();
        }

        public void ActionPowerWallVSSwitchModeNavigationTeleportationDoubleFlystickMode(int flystickId)
        {
            PowerWallFlystickController powerWallFlystickController =
                InputManager.Instance.GetPowerWallInputs().GetFlystickControllersById(flystickId);
            // This follows the same toggle pattern as rotate-head: entering saves the prior mode
            // and leaving restores it. If teleportation was entered from RotateHead, leaving
            // returns to RotateHead.
            if (powerWallFlystickController.GetVSHandCurrentNavigationMode() ==
                MoveManager.MovementMode.Teleportation)
            {
                powerWallFlystickController.SetNavigationMode(powerWallFlystickController.GetLastNavigationMode());
            }
            else
            {
                powerWallFlystickController.SetNavigationMode(MoveManager.MovementMode.Teleportation);
            }

            GlobalManager.Instance.PowerWallManager.InvokeActionPowerWallRefreshInfos();
        }
    }
}
