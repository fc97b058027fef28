/*
 * Routes the events of two tracked flysticks to the user's hand, movement input and scene actions,
 * with both flysticks active and many buttons mirrored between them. Each override receives a
 * flystick id (1 or 2) and acts on the controller, input manager, user manager and
 * visualization-action fields that it inherits. Momentary buttons forward their raw pressed state.
 * Toggle-like buttons go through ExecutePowerWallButtonLogic, which gets the pressed state, a
 * held-down flag owned by the controller (passed by ref so that field itself changes) and
 * press/release callbacks.
 */
using Script.UserMovement;
using UnityEngine;
using VS.Interaction;

namespace Script.PowerWall.NonMonoClasses
{
    public class FlystickDoubleModeMappings : PowerWallFlystickControllerMapping
    {
        public FlystickDoubleModeMappings(PowerWallFlystickController powerWallFlystickController, PowerWallToVisuActions powerWallToVisuActions) : base(powerWallFlystickController, powerWallToVisuActions)
        {
        }

        /// <summary>
        /// GetVSHand takes no flystick id, so a pose from either flystick moves the same hand. The
        /// transform is set first, and then the pose action for that hand's handType is refreshed.
        /// </summary>
        public override void FlystickTransformUpdate(int flystickId, Vector3 flystickLocalPosition,
            Quaternion flystickLocalRotation)
        {
            VSHand grabbingHand = m_powerWallFlystickController.GetVSHand();
            // With no hand available, the pose update is dropped.
            if (grabbingHand != null)
            {
                grabbingHand.transform.SetLocalPositionAndRotation(flystickLocalPosition, flystickLocalRotation);
                grabbingHand.trackedObject.poseAction[grabbingHand.handType].UpdateValue();
            }
        }
        
        /// <summary>
        /// This runs for any flystick id, and both flysticks write into the same hand's axis.
        /// </summary>
        public override void FlystickJoystick(float joystickX, float joystickY, int flystickId)
        {
            VSHand hand            = m_powerWallFlystickController.GetVSHand();
            
            // In PowerWallRotateHead mode the axes are scaled per component by
            // FlystickRotationSpeed and go to the rotate axis. For example, joystick (0.5, -1)
            // with speed (2, 3) gives (1, -3). In any other mode the raw values go to the move
            // axis.
            if (hand.NavigationHolder.SelectedNavMode == MoveManager.MovementMode.PowerWallRotateHead)
            {
                Vector2 joystickDirection = new Vector2(joystickX * m_powerWallManager.FlystickRotationSpeed.x, joystickY * m_powerWallManager.FlystickRotationSpeed.y);
                m_inputManagerInstance.ChooseRotateDirection.SetAxisByPowerWall(hand.handType, joystickDirection);
            }
            else {
                Vector2 joystickDirection = new Vector2(joystickX, joystickY);
                m_inputManagerInstance.ChooseMoveDirection.SetAxisByPowerWall(hand.handType, joystickDirection);
            }
        }
        
        /// <summary>
        /// Both flysticks grab, and each forwards its own id. Presses and releases are both passed
        /// on, so the grab action sees both edges. Any other id does nothing.
        /// </summary>
        public override void FlystickButton1_Trigger(int buttonId, bool isPressed, int flystickId)
        {
            if (flystickId == 1)
            {
                m_powerWallToVisuActions.ActionPowerWallVSGrabObject(flystickId, isPressed);
            }
            
            if (flystickId == 2)
            {
                m_powerWallToVisuActions.ActionPowerWallVSGrabObject(flystickId, isPressed);
            }
        }
        
                
        /// <summary>
        /// Flystick 1 toggles the palette through the helper on press only. Flystick 2 forwards its
        /// raw state to selection. The gray button has these two roles swapped.
        /// </summary>
        public override void FlystickButton2_RedButton(int buttonId, bool isPressed, int flystickId)
        {
            if (flystickId == 1) {
                void OnPressed1() => m_powerWallToVisuActions.ActionPowerWallVSSpawnHidePalette(0.15f, m_powerWallManager.PaletteSpawnDistance);
                ExecutePowerWallButtonLogic(isPressed, ref m_powerWallFlystickController.FlystickRedButton2IsHeldDown, OnPressedAction: OnPressed1);
            }

            if (flystickId == 2)
            {
                m_powerWallToVisuActions.ActionPowerWallVSSelectObject(flystickId, isPressed);
            }
        }
        
        /// <summary>
        /// While the button is held, vertical input is -1 on flystick 1 and +1 on flystick 2, and
        /// it returns to 0 on release. Both flysticks pass the same FlystickBlackButton3IsHeldDown
        /// flag.
        /// </summary>
        public override void FlystickButton3_BlackButton(int buttonId, bool isPressed, int flystickId)
        {
            if (flystickId == 1) {
                void OnPressed1()  => m_inputManagerInstance.SetDesktopVerticalInput(-1);
                void OnReleased1() => m_inputManagerInstance.SetDesktopVerticalInput(0);
                ExecutePowerWallButtonLogic(isPressed, ref m_powerWallFlystickController.FlystickBlackButton3IsHeldDown, OnPressed1, OnReleased1);
            }

            if (flystickId == 2)
            {
                void OnPressed2()  => m_inputManagerInstance.SetDesktopVerticalInput(1);
                void OnReleased2() => m_inputManagerInstance.SetDesktopVerticalInput(0);
                ExecutePowerWallButtonLogic(isPressed, ref m_powerWallFlystickController.FlystickBlackButton3IsHeldDown, OnPressed2, OnReleased2);
            }
        }
        
        /// <summary>
        /// This mirrors the black button: +1 on flystick 1 and -1 on flystick 2. On either
        /// flystick, the black and blue buttons drive opposite vertical directions. Both flysticks
        /// share FlystickBlueButton4IsHeldDown.
        /// </summary>
        public override void FlystickButton4_BlueButton(int buttonId, bool isPressed, int flystickId)
        {
            if (flystickId == 1) {
                void OnPressed1()  => m_inputManagerInstance.SetDesktopVerticalInput(1); 
                void OnReleased1() => m_inputManagerInstance.SetDesktopVerticalInput(0);
                ExecutePowerWallButtonLogic(isPressed, ref m_powerWallFlystickController.FlystickBlueButton4IsHeldDown, OnPressed1, OnReleased1);
            }
            
            if (flystickId == 2)
            {
                void OnPressed2()  => m_inputManagerInstance.SetDesktopVerticalInput(-1);
                void OnReleased2() => m_inputManagerInstance.SetDesktopVerticalInput(0);
                ExecutePowerWallButtonLogic(isPressed, ref m_powerWallFlystickController.FlystickBlueButton4IsHeldDown, OnPressed2, OnReleased2);
            }
        }
        
        /// <summary>
        /// Flystick 1 forwards its raw state to selection. Flystick 2 toggles the palette on press
        /// with the same arguments the red button uses on flystick 1.
        /// </summary>
        public override void FlystickButton5_GrayButton(int buttonId, bool isPressed, int flystickId)
        {
            if (flystickId == 1)
            {
                m_powerWallToVisuActions.ActionPowerWallVSSelectObject(flystickId, isPressed);
            }
            
            if (flystickId == 2)
            {
                void OnPressed2() => m_powerWallToVisuActions.ActionPowerWallVSSpawnHidePalette(0.15f, m_powerWallManager.PaletteSpawnDistance);
                ExecutePowerWallButtonLogic(isPressed, ref m_powerWallFlystickController.FlystickGrayButton5IsHeldDown, OnPressedAction: OnPressed2);
            }
        }

        /// <summary>
        /// The joystick button has no action in this mode.
        /// </summary>
        public override void FlystickButton6_JoystickButton(int buttonId, bool isPressed, int flystickId)
        {
        }
        
        /// <summary>
        /// Flystick 1 switches between white room and point cloud, and flystick 2 switches the
        /// navigation/teleportation mode. The right white button swaps these roles. Both flysticks
        /// share FlystickWhiteLeftButton7IsHeldDown.
        /// </summary>
        public override void FlystickButton7_WhiteLeft(int buttonId, bool isPressed, int flystickId)
        {
            if (flystickId == 1) {
                void OnPressed1() => m_userManager.SwitchBetweenWhiteRoomAndPointCloud();
                ExecutePowerWallButtonLogic(isPressed, ref m_powerWallFlystickController.FlystickWhiteLeftButton7IsHeldDown, OnPressedAction: OnPressed1);
            }

            if (flystickId == 2) {
                void OnPressed2() => m_powerWallToVisuActions.ActionPowerWallVSSwitchModeNavigationTeleportationDoubleFlystickMode(flystickId);
                ExecutePowerWallButtonLogic(isPressed, ref m_powerWallFlystickController.FlystickWhiteLeftButton7IsHeldDown, OnPressedAction: OnPressed2);
            }
        }
        
        /// <summary>
        /// This mirrors the left white button: flystick 1 switches the navigation/teleportation
        /// mode and flystick 2 switches the room. Both share FlystickWhiteRightButton8IsHeldDown.
        /// </summary>
        public override void FlystickButton8_WhiteRight(int buttonId, bool isPressed, int flystickId)
        {
            if (flystickId == 1) {
                void OnPressed1() => m_powerWallToVisuActions.ActionPowerWallVSSwitchModeNavigationTeleportationDoubleFlystickMode(flystickId);
                ExecutePowerWallButtonLogic(isPressed, ref m_powerWallFlystickController.FlystickWhiteRightButton8IsHeldDown, OnPressedAction: OnPressed1);
            }

            if (flystickId == 2) {
                void OnPressed2() => m_userManager.SwitchBetweenWhiteRoomAndPointCloud();
                ExecutePowerWallButtonLogic(isPressed, ref m_powerWallFlystickController.FlystickWhiteRightButton8IsHeldDown, OnPressedAction: OnPressed2);
            }
        }

    }
}
