/*
 * Holds power-wall input state for two flysticks and routes tracking and button events to each
 * flystick's active mapping. The first time IsPowerWallModeActive is set true, it creates
 * controllers with ids 1 and 2 that share one PowerWallToVisuActions, and they are never
 * recreated. Each On... handler checks VR mode, the active flag and the manager, then looks up the
 * controller by id and forwards the event to its current mapping. UpdateSpecialPowerWallInputs
 * turns the controllers' grab and select flags into SteamVR action states per hand and for Any.
 * Methods that index the list directly need that first activation to have happened.
 */
using System.Collections.Generic;
using Script.General.Managers;
using Script.UserMovement;
using UnityEngine;
using Valve.VR;
using VS.Interaction;
using Debug = UnityEngine.Debug;

namespace Script.PowerWall.NonMonoClasses
{
    public class PowerWallInputs
    {
        /// <summary>
        /// Passed to the controllers only when they are created; later changes reach them through
        /// SetDoubleFlystickMode.
        /// </summary>
        private bool m_isDoubleFlystickMode = true;

        /// <summary>
        /// Once true it stays true, so setting the mode inactive and then active again reuses the
        /// same controllers and their state.
        /// </summary>
        private bool m_isInitialized;
        private bool m_isPowerWallModeActive;

        public bool IsPowerWallModeActive
        {
            get => m_isPowerWallModeActive;
            set
            {
                m_isPowerWallModeActive = value;
                // Creation happens only on the first true assignment, so m_isPowerWallModeActive
                // being true also implies the list holds both controllers.
                if (m_isPowerWallModeActive && !m_isInitialized)
                {
                    Debug.Log("[PowerWall] Initializing PowerWallInputs");

                    // Id 1 is added first, so index 0 holds id 1 and index 1 holds id 2; the [0]
                    // and [1] accesses below depend on this order.
                    var powerWallFlystickController1 =
                        new PowerWallFlystickController(1, m_powerWallToVisuActions, m_isDoubleFlystickMode);
                    var powerWallFlystickController2 =
                        new PowerWallFlystickController(2, m_powerWallToVisuActions, m_isDoubleFlystickMode);

                    m_listFlystickControllers.Add(powerWallFlystickController1);
                    m_listFlystickControllers.Add(powerWallFlystickController2);

                    m_isInitialized = true;
                }
            }
        }

        public bool IsPowerWallModeStartedAtLeastOnce { get; set; }

        /// <summary>
        /// A single instance is shared by both controllers and returned by
        /// GetPowerWallToVisuActions.
        /// </summary>
        private PowerWallToVisuActions m_powerWallToVisuActions = new PowerWallToVisuActions();
        private List<PowerWallFlystickController> m_listFlystickControllers = new List<PowerWallFlystickController>();

        /// <summary>
        /// Before the first activation the list is empty, so only the field changes and the
        /// controllers are later built in the new mode.
        /// </summary>
        public void SetDoubleFlystickMode(bool setDoubleFlystickMode)
        {
            // Each controller toggles instead of being set, so a call with the mode it
            // already has changes nothing, to keep them in step with m_isDoubleFlystickMode.
            if (m_isDoubleFlystickMode == setDoubleFlystickMode)
                return;
            m_isDoubleFlystickMode = setDoubleFlystickMode;

            foreach (PowerWallFlystickController powerWallFlystickController in m_listFlystickControllers)
            {
                powerWallFlystickController.ToggleSingleDoubleFlystickMode();
            }
        }
    // -------------------------- SWITCH HANDS PART --------------------------
        public void SwitchHandsWithJoystickOne()
        {
            // Only flystick id 1 switches hands. The switch runs before the repose so that the
            // newly inactive hand is the one moved, with no head offset until the next head update
            // supplies one.
            m_listFlystickControllers[0].ExecuteSwitchHandsWithJoystickOne();
            TryReposeInactiveHand(Vector3.zero);

            // Raises the manager's refresh action after the hand state has changed.
            GlobalManager.Instance.PowerWallManager.InvokeActionPowerWallRefreshInfos();
        }

        // For the first flystick, will set the repose position of the inactive hand if in single flystick mode
        public void TryReposeInactiveHand(Vector3 headLocalOffset)
        {
            // In double mode each hand has its own flystick, so no hand is parked.
            if (!m_isDoubleFlystickMode)
            {
                m_listFlystickControllers[0].SetReposePositionOfInactiveHand(headLocalOffset);
            }
        }
        
        // -------------------------- GETTERS --------------------------
        public PowerWallToVisuActions GetPowerWallToVisuActions()
        {
            return m_powerWallToVisuActions;
        }

        public List<PowerWallFlystickController> GetListFlystickControllers()
        {
            // Returns the list itself, not a copy, so callers' changes affect this class.
            return m_listFlystickControllers;
        }

        public bool IsDoubleFlystickMode()
        {
            return m_isDoubleFlystickMode;
        }

        public PowerWallFlystickController GetFlystickControllersById(int flystickId)
        {
            // A linear search; the first controller with a matching id wins.
            foreach (PowerWallFlystickController powerWallFlystickController in m_listFlystickControllers)
            {
                if (powerWallFlystickController.GetFlystickId() == flystickId)
                    return powerWallFlystickController;
            }

            // An unknown id logs and returns null, and GetCurrentActiveFlystickMapping then throws
            // a NullReferenceException when it calls a method on that result.
            Debug.LogError(
                $"[PowerWallInputs : GetFlystickControllersById] : The id {flystickId} is not assigned to any flysticks");
            return null;
        }

        /// <summary>
        /// The ref parameters are not reassigned here; only their states are set, and each action
        /// is skipped when null.
        /// </summary>
        public void UpdateSpecialPowerWallInputs(
            ref SteamVR_Action_Boolean grabGrip,
            ref SteamVR_Action_Boolean grab,
            ref SteamVR_Action_Boolean action1)
        {
            // This returns early unless power-wall mode is on, VR mode is active and both hands
            // exist, since every later step reads the hands' handType.
            if (!m_isPowerWallModeActive || !InputManager.IsVRMode() ||
                VSPlayer.Instance == null ||
                VSPlayer.Instance.leftHand == null ||
                VSPlayer.Instance.rightHand == null)
            {
                return;
            }

            // Left and right flystick grip/trigger logic and variables
            var isPressedLeft = false;
            var isPressedRight = false;
            var isPressedLeftTrigger = false;
            var isPressedRightTrigger = false;

            // In double mode, controller 0 feeds the left hand and controller 1 the right. In
            // single mode, the one flystick's side follows GetVSHand, which changes with the hand
            // switch.
            if (m_isDoubleFlystickMode)
            {
                isPressedLeft = m_listFlystickControllers[0].IsPressedButtonGrabObjects;
                isPressedLeftTrigger = m_listFlystickControllers[0].IsPressedButtonSelectObject;
                isPressedRight = m_listFlystickControllers[1].IsPressedButtonGrabObjects;
                isPressedRightTrigger = m_listFlystickControllers[1].IsPressedButtonSelectObject;
            }
            else if (m_listFlystickControllers[0]
                     .GetVSHand() == VSPlayer.Instance.leftHand) // If there is only one flystick and it is the left
            {
                // The single flystick drives the left hand, so both right-hand flags stay false.
                isPressedLeft = m_listFlystickControllers[0].IsPressedButtonGrabObjects;
                isPressedLeftTrigger = m_listFlystickControllers[0].IsPressedButtonSelectObject;
            }
            else // If there is only one flystick and it is the right
            {
                // The single flystick drives the right hand, so both left-hand flags stay false.
                isPressedRight = m_listFlystickControllers[0].IsPressedButtonGrabObjects;
                isPressedRightTrigger = m_listFlystickControllers[0].IsPressedButtonSelectObject;
            }

            //-- G R I P
            if (grabGrip != null)
            {
                // Per-hand grip states come from the mode-dependent locals above.
                grabGrip.SetStatePowerwall(VSPlayer.Instance.leftHand.handType, isPressedLeft);
                grabGrip.SetStatePowerwall(VSPlayer.Instance.rightHand.handType, isPressedRight);
                // Any is the OR of both controllers' own grab flags, whatever the mode, so in
                // single mode a press on flystick 2 still shows here.
                grabGrip.SetStatePowerwall(SteamVR_Input_Sources.Any,
                    m_listFlystickControllers[0].IsPressedButtonGrabObjects ||
                    m_listFlystickControllers[1].IsPressedButtonGrabObjects);
            }

            //-- G R A B  (ONNITERACTTABLE)
            // USED PER DEFAULT BY GRAB INTERACTOR TO PICKUP OBJECTS
            if (grab != null)
            {
                // The grab action is fed from the select flags, not the grab flags.
                grab.SetStatePowerwall(VSPlayer.Instance.leftHand.handType, isPressedLeftTrigger);
                grab.SetStatePowerwall(VSPlayer.Instance.rightHand.handType, isPressedRightTrigger);
                grab.SetStatePowerwall(SteamVR_Input_Sources.Any,
                    m_listFlystickControllers[0].IsPressedButtonSelectObject ||
                    m_listFlystickControllers[1].IsPressedButtonSelectObject);
            }
            
            if(action1 != null)
            {
                // action1 gets the same select flags as grab, so both actions report identical
                // states.
                action1.SetStatePowerwall(VSPlayer.Instance.leftHand.handType, isPressedLeftTrigger);
                action1.SetStatePowerwall(VSPlayer.Instance.rightHand.handType, isPressedRightTrigger);
                action1.SetStatePowerwall(SteamVR_Input_Sources.Any,
                    m_listFlystickControllers[0].IsPressedButtonSelectObject ||
                    m_listFlystickControllers[1].IsPressedButtonSelectObject);
            }
        }

        /// <summary>
        /// The rotation argument is not applied; only the local position is used.
        /// </summary>
        public void OnHeadGlassesTransformUpdate(int bodyPartId, Vector3 bodyPartLocalPosition,
            Quaternion bodyPartLocalRotation)
        {
            if (InputManager.IsVRMode() && IsPowerWallModeActive)
            {
                // Only body part id 1 is handled. Its position moves the camera holder when one
                // exists and, in single mode, offsets the parked hand.
                if (bodyPartId == 1)
                {
                    // Update location of the powerwall camera holder
                    if (GlobalManager.Instance.PowerWallManager.PowerwallCamHolder)
                    {
                        GlobalManager.Instance.PowerWallManager.PowerwallCamHolder.localPosition =
                            bodyPartLocalPosition;
                    }

                    // In single flystick mode we move the inactive hand next to the user
                    TryReposeInactiveHand(bodyPartLocalPosition);
                }
            }
        }

        // On flystick update (rotation/position)
        private PowerWallFlystickControllerMapping GetCurrentActiveFlystickMapping(int flystickId)
        {
            // The mapping is looked up on each call, so a single/double toggle takes effect on the
            // next event.
            return GetFlystickControllersById(flystickId).GetCurrentActiveMapping();
        }

        public void OnFlystickTransformUpdate(int flystickId, Vector3 flystickLocalPosition,
            Quaternion flystickLocalRotation)
        {
            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            if (InputManager.IsVRMode() && IsPowerWallModeActive &&
                GlobalManager.Instance.PowerWallManager != null)
            {
                // Position and rotation are forwarded unchanged to the active mapping.
                GetCurrentActiveFlystickMapping(flystickId)
                    .FlystickTransformUpdate(flystickId, flystickLocalPosition, flystickLocalRotation);
            }
        }

        // On flystick moving (joystick)
        public void OnFlystickJoystick(float joystickX, float joystickY, int flystickId)
        {
            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            if (InputManager.IsVRMode() && IsPowerWallModeActive &&
                GlobalManager.Instance.PowerWallManager != null)
            {
                // The joystick axes reach the mapping with the flystick id last, in the same order
                // they arrive.
                GetCurrentActiveFlystickMapping(flystickId).FlystickJoystick(joystickX, joystickY, flystickId);
            }
        }

        // On button pressed on the controller
        // Trigger
        public void OnFlystickButton1_Trigger(int buttonId, bool isPressed, int flystickId)
        {
            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            if (InputManager.IsVRMode() && IsPowerWallModeActive &&
                GlobalManager.Instance.PowerWallManager != null)
            {
                // This and the button handlers below all share the same guard and forward
                // buttonId, isPressed and flystickId unchanged.
                GetCurrentActiveFlystickMapping(flystickId).FlystickButton1_Trigger(buttonId, isPressed, flystickId);
            }
        }

        // Red Button
        public void OnFlystickButton2_RedButton(int buttonId, bool isPressed, int flystickId)
        {
            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            if (InputManager.IsVRMode() && IsPowerWallModeActive &&
                GlobalManager.Instance.PowerWallManager != null)
            {
                GetCurrentActiveFlystickMapping(flystickId).FlystickButton2_RedButton(buttonId, isPressed, flystickId);
            }
        }

        // Black Button
        public void OnFlystickButton3_BlackButton(int buttonId, bool isPressed, int flystickId)
        {
            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            if (InputManager.IsVRMode() && IsPowerWallModeActive &&
                GlobalManager.Instance.PowerWallManager != null)
            {
                GetCurrentActiveFlystickMapping(flystickId).FlystickButton3_BlackButton(buttonId, isPressed, flystickId);
            }
        }

        // Blue Button
        public void OnFlystickButton4_BlueButton(int buttonId, bool isPressed, int flystickId)
        {
            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            if (InputManager.IsVRMode() && IsPowerWallModeActive &&
                GlobalManager.Instance.PowerWallManager != null)
            {
                GetCurrentActiveFlystickMapping(flystickId).FlystickButton4_BlueButton(buttonId, isPressed, flystickId);
            }
        }

        // Gray Button
        public void OnFlystickButton5_GrayButton(int buttonId, bool isPressed, int flystickId)
        {
            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            if (InputManager.IsVRMode() && IsPowerWallModeActive &&
                GlobalManager.Instance.PowerWallManager != null)
            {
                GetCurrentActiveFlystickMapping(flystickId).FlystickButton5_GrayButton(buttonId, isPressed, flystickId);
            }
        }

        // Joystick (button 6)
        public void OnFlystickButton6_JoystickButton(int buttonId, bool isPressed, int flystickId)
        {
            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            if (InputManager.IsVRMode() && IsPowerWallModeActive &&
                GlobalManager.Instance.PowerWallManager != null)
            {
                GetCurrentActiveFlystickMapping(flystickId).FlystickButton6_JoystickButton(buttonId, isPressed, flystickId);
            }
        }

        // White Button Left
        public void OnFlystickButton7_WhiteLeft(int buttonId, bool isPressed, int flystickId)
        {
            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            if (InputManager.IsVRMode() && IsPowerWallModeActive &&
                GlobalManager.Instance.PowerWallManager != null)
            {
                GetCurrentActiveFlystickMapping(flystickId).FlystickButton7_WhiteLeft(buttonId, isPressed, flystickId);
            }
        }

        // White Button Right
        public void OnFlystickButton8_WhiteRight(int buttonId, bool isPressed, int flystickId)
        {
            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            if (InputManager.IsVRMode() && IsPowerWallModeActive &&
                GlobalManager.Instance.PowerWallManager != null)
            {
                // As with the other buttons, a flystick id other than 1 or 2 ends in the null
                // lookup described above.
                GetCurrentActiveFlystickMapping(flystickId).FlystickButton8_WhiteRight(buttonId, isPressed, flystickId);
            }
        }
    }
}
