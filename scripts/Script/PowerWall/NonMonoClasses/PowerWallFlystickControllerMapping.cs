/*
 * Base for the per-mode flystick mappings. Each subclass supplies one handler per flystick input,
 * and PowerWallInputs forwards every transform, joystick and button event to whichever mapping its
 * controller currently holds. The shared helper turns repeated pressed and released reports into
 * one call on press and one call on release, using a held flag that the caller owns. The
 * controller references come from the constructor, while the manager fields are read from
 * singletons when the mapping is built, so InputManager and GlobalManager must exist before any
 * controller is created.
 */
using Script.General.Managers;
using UnityEngine;

namespace Script.PowerWall.NonMonoClasses
{
    public abstract class PowerWallFlystickControllerMapping
    {
        protected PowerWallFlystickController m_powerWallFlystickController;
        protected PowerWallToVisuActions m_powerWallToVisuActions;
        /// <summary>
        /// Field initializers run before the constructor body and capture the instances present at
        /// that moment, so a singleton replaced later is not seen here.
        /// </summary>
        protected InputManager m_inputManagerInstance = InputManager.Instance;
        protected PowerWallManager m_powerWallManager = GlobalManager.Instance.PowerWallManager;
        protected UserManager m_userManager = GlobalManager.Instance.UserManager;

        public PowerWallFlystickControllerMapping(PowerWallFlystickController powerWallFlystickController,
            PowerWallToVisuActions powerWallToVisuActions)
        {
            m_powerWallFlystickController = powerWallFlystickController;
            m_powerWallToVisuActions = powerWallToVisuActions;
        }

        // -------------------------- IMPLEMENTABLE --------------------------
        public abstract void FlystickTransformUpdate(int flystickId, Vector3 flystickLocalPosition,
            Quaternion flystickLocalRotation);

        public abstract void FlystickJoystick(float joystickX, float joystickY, int flystickId);
        public abstract void FlystickButton1_Trigger(int buttonId, bool isPressed, int flystickId);
        public abstract void FlystickButton2_RedButton(int buttonId, bool isPressed, int flystickId);
        public abstract void FlystickButton3_BlackButton(int buttonId, bool isPressed, int flystickId);
        public abstract void FlystickButton4_BlueButton(int buttonId, bool isPressed, int flystickId);
        public abstract void FlystickButton5_GrayButton(int buttonId, bool isPressed, int flystickId);
        public abstract void FlystickButton6_JoystickButton(int buttonId, bool isPressed, int flystickId);
        public abstract void FlystickButton7_WhiteLeft(int buttonId, bool isPressed, int flystickId);
        public abstract void FlystickButton8_WhiteRight(int buttonId, bool isPressed, int flystickId);

        // -------------------------- HELPERS --------------------------

        protected void ExecutePowerWallButtonLogic(bool isPressed, ref bool colorButtonHeldVariable, System.Action OnPressedAction) => ExecutePowerWallButtonLogic(isPressed, ref colorButtonHeldVariable, OnPressedAction, null);

        /// <summary>
        /// Example: the reports true, true, false give onPress on the first, nothing on the second
        /// and onRelease on the third. Outside VR PowerWall mode the report is dropped and the held
        /// flag keeps its value.
        /// </summary>
        protected void ExecutePowerWallButtonLogic(bool isPressed, ref bool colorButtonHeldVariable,
            System.Action onPress, System.Action onRelease)
        {
            // ReSharper disable ConditionIsAlwaysTrueOrFalse
            if (InputManager.IsVRMode() && InputManager.IsPowerWallMode())
            {
                if (isPressed)
                {
                    // If it is the first press on this frame, we invoke the OnPress action
                    if (!colorButtonHeldVariable && onPress != null)
                    {
                        // Called before the flag is set, so if onPress throws, the flag stays
                        // false and the next pressed report calls it again.
                        onPress();
                    }

                    // Then we set the colorButtonHeldVariable to true
                    colorButtonHeldVariable = true;
                }
                else // If the button is not pressed
                {
                    // If it was previously set to pressed, we set it to non pressed and invoke the OnRelease action
                    if (colorButtonHeldVariable)
                    {
                        // Cleared before onRelease runs, so a duplicate release report never calls
                        // it twice, even if onRelease throws.
                        colorButtonHeldVariable = false;
                        if (onRelease != null)
                        {
                            onRelease();
                        }
                    }
                }
            }
        }
    }
}
