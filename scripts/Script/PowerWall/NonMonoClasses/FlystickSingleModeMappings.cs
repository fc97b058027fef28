/*
 * Routes the events of a single tracked flystick to the user's hand, movement input and scene
 * actions. Every handler acts only when flystickId is 1 and ignores every other id. Buttons that
 * act once per press go through the inherited ExecutePowerWallButtonLogic with a controller-owned
 * held-down flag passed by ref. Grab and select forward the raw pressed state instead.
 */
using Script.UserMovement;
using UnityEngine;
using VS.Interaction;

namespace Script.PowerWall.NonMonoClasses
{
    public class FlystickSingleModeMappings : PowerWallFlystickControllerMapping
    {
        public FlystickSingleModeMappings(PowerWallFlystickController powerWallFlystickController, PowerWallToVisuActions powerWallToVisuActions) : base(powerWallFlystickController, powerWallToVisuActions)
        {
        }
        
        /// <summary>
        /// Poses from any other flystick are dropped. The transform is set first, and then the pose
        /// action for the hand's handType is refreshed.
        /// </summary>
        public override void FlystickTransformUpdate(int flystickId, Vector3 flystickLocalPosition, Quaternion flystickLocalRotation)
        {
            if (flystickId == 1)
            {
                VSHand grabbingHand = m_powerWallFlystickController.GetVSHand();
                grabbingHand.transform.SetLocalPositionAndRotation(flystickLocalPosition, flystickLocalRotation);               
                grabbingHand.trackedObject.poseAction[grabbingHand.handType].UpdateValue();
            }
        }

        /// <summary>
        /// The axes are scaled by FlystickRotationSpeed only in PowerWallRotateHead mode, and then
        /// go to the rotate axis. For example, (1, 0.5) with speed (4, 2) gives (4, 1). Otherwise
        /// the raw values go to the move axis.
        /// </summary>
        public override void FlystickJoystick(float joystickX, float joystickY, int flystickId)
        {
            if (flystickId == 1)
            {
                VSHand hand = m_powerWallFlystickController.GetVSHand();
                if (hand.NavigationHolder.SelectedNavMode == MoveManager.MovementMode.PowerWallRotateHead)
                {
                    Vector2 joystickDirection = new Vector2(joystickX * m_powerWallManager.FlystickRotationSpeed.x, joystickY * m_powerWallManager.FlystickRotationSpeed.y);
                    m_inputManagerInstance.ChooseRotateDirection.SetAxisByPowerWall(hand.handType, joystickDirection);
                }
                else
                {
                    Vector2 joystickDirection = new Vector2(joystickX, joystickY);
                    m_inputManagerInstance.ChooseMoveDirection.SetAxisByPowerWall(hand.handType, joystickDirection);
                }
            }
        }

        /// <summary>
        /// Presses and releases are both forwarded, so the grab action receives both edges.
        /// </summary>
        public override void FlystickButton1_Trigger(int buttonId, bool isPressed, int flystickId)
        {
            if (flystickId == 1)
            {
                m_powerWallToVisuActions.ActionPowerWallVSGrabObject(flystickId, isPressed);
            }
        }

        /// <summary>
        /// On press, this switches the one-flystick navigation mode. The switch goes through the
        /// helper, with FlystickRedButton2IsHeldDown as its held-down flag.
        /// </summary>
        public override void FlystickButton2_RedButton(int buttonId, bool isPressed, int flystickId)
        {
            if (flystickId == 1)
            {
                void OnPressed1() => m_powerWallToVisuActions.ActionPowerWallVSSwitchModeNavigationOneFlystickMode(flystickId);
                ExecutePowerWallButtonLogic(isPressed, ref m_powerWallFlystickController.FlystickRedButton2IsHeldDown, OnPressedAction: OnPressed1);
            }
        }

        /// <summary>
        /// On press, this switches the player between translate and rotate, which decides which
        /// axis FlystickJoystick feeds.
        /// </summary>
        public override void FlystickButton3_BlackButton(int buttonId, bool isPressed, int flystickId)
        {
            if (flystickId == 1)
            {
                void OnPressed1() => m_powerWallToVisuActions.ActionPowerWallVSSwitchTranslateRotatePlayer(flystickId);
                ExecutePowerWallButtonLogic(isPressed, ref m_powerWallFlystickController.FlystickBlackButton3IsHeldDown, OnPressedAction: OnPressed1);
            }
        }

        /// <summary>
        /// The raw pressed state goes to selection, so it sees both press and release.
        /// </summary>
        public override void FlystickButton4_BlueButton(int buttonId, bool isPressed, int flystickId)
        {
            if (flystickId == 1)
            {
                m_powerWallToVisuActions.ActionPowerWallVSSelectObject(flystickId, isPressed);
            }
        }

        /// <summary>
        /// On press, this toggles the palette, passing 0.15f and PaletteSpawnDistance as in double
        /// mode.
        /// </summary>
        public override void FlystickButton5_GrayButton(int buttonId, bool isPressed, int flystickId)
        {
            if (flystickId == 1)
            {
                void OnPressed1() => m_powerWallToVisuActions.ActionPowerWallVSSpawnHidePalette(0.15f, m_powerWallManager.PaletteSpawnDistance);
                ExecutePowerWallButtonLogic(isPressed, ref m_powerWallFlystickController.FlystickGrayButton5IsHeldDown, OnPressedAction: OnPressed1);
            }
        }

        /// <summary>
        /// On press, this calls ActionPowerWallVSRemiseHauteurHomme, with
        /// FlystickJoystickButton6IsHeldDown as the held-down flag.
        /// </summary>
        public override void FlystickButton6_JoystickButton(int buttonId, bool isPressed, int flystickId)
        {
            if (flystickId == 1)
            {
                void OnPressed1() => m_powerWallToVisuActions.ActionPowerWallVSRemiseHauteurHomme();
                ExecutePowerWallButtonLogic(isPressed, ref m_powerWallFlystickController.FlystickJoystickButton6IsHeldDown, OnPressedAction:OnPressed1);
            }
        }

        /// <summary>
        /// On press, this spawns the Montre in front of the user, passing the flystick id, 0.05f
        /// and MontreSpawnDistance.
        /// </summary>
        public override void FlystickButton7_WhiteLeft(int buttonId, bool isPressed, int flystickId)
        {
            if (flystickId == 1)
            {
                void OnPressed() => m_powerWallToVisuActions.ActionPowerWallVSSpawnMontreInFrontUser(flystickId, 0.05f, m_powerWallManager.MontreSpawnDistance);
                ExecutePowerWallButtonLogic(isPressed, ref m_powerWallFlystickController.FlystickWhiteLeftButton7IsHeldDown, OnPressedAction: OnPressed);
            }
        }

        /// <summary>
        /// On press, this calls ActionPowerWallVSSwitchHands, with
        /// FlystickWhiteRightButton8IsHeldDown as the held-down flag.
        /// </summary>
        public override void FlystickButton8_WhiteRight(int buttonId, bool isPressed, int flystickId)
        {
            if (flystickId == 1)
            {
                void OnPressed() => m_powerWallToVisuActions.ActionPowerWallVSSwitchHands();
                ExecutePowerWallButtonLogic(isPressed, ref m_powerWallFlystickController.FlystickWhiteRightButton8IsHeldDown, OnPressedAction: OnPressed);
            }
        }
    }
}
