/*
 * Lets the keyboard stand in for the DTrack devices by calling the same InputManager handlers the
 * tracker events feed, always with device id 1. OnGUI turns arrow keys into joystick values,
 * keypad keys into small moves of a simulated flystick or glasses position, and three letter or
 * keypad keys into button presses and releases. The simulated positions persist between events, so
 * each key press adds to the previous offset.
 */
using Script;
using UnityEngine;

public class PowerWallDebugKeyboardActionInvoker : MonoBehaviour
{
    /// <summary>
    /// Distance a simulated sensor moves per key press, on one axis.
    /// </summary>
    private float m_SensorsTranslationSpeed = 0.1f;
    /// <summary>
    /// The glasses start two units back along -Z; the flystick starts at the origin.
    /// </summary>
    private Vector3 m_currentGlassesPosition = new Vector3(0.0f, 0.0f, -2.0f);
    private Vector3 m_currentFlystickPosition;

    /// <summary>
    /// OnGUI can run several times per frame for different event types; only keyboard events pass
    /// the check below.
    /// </summary>
    void OnGUI()
    {
        Event e = Event.current;

        if (e != null && e.isKey)
        {
            //Fleches Directionel
            if (e.keyCode == KeyCode.LeftArrow || e.keyCode == KeyCode.RightArrow || e.keyCode == KeyCode.UpArrow || e.keyCode == KeyCode.DownArrow)
            {
                // A KeyDown of an arrow sends one unit on its axis, e.g. Left gives (-1, 0), while
                // any arrow KeyUp sends (0, 0), which releases the joystick. Arrows are not
                // combined: each event carries only its own key.
                float xInput = 0;
                float yInput = 0;

                if (e.keyCode == KeyCode.LeftArrow && e.type == EventType.KeyDown) xInput -= 1;
                if (e.keyCode == KeyCode.RightArrow && e.type == EventType.KeyDown) xInput += 1;
                if (e.keyCode == KeyCode.UpArrow && e.type == EventType.KeyDown) yInput += 1;
                if (e.keyCode == KeyCode.DownArrow && e.type == EventType.KeyDown) yInput -= 1;

                InputManager.Instance.OnFlystickJoystick(xInput, yInput, 1);
            }

            //Translation Flystick
            if (e.keyCode == KeyCode.Keypad1 || e.keyCode == KeyCode.Keypad2 || e.keyCode == KeyCode.Keypad3 || e.keyCode == KeyCode.Keypad0)
            {
                // Keypad1 and Keypad3 move X by -0.1 and +0.1, Keypad2 and Keypad0 move Z by +0.1
                // and -0.1; two Keypad3 presses from the origin give (0.2, 0, 0). A KeyUp resends
                // the unchanged position.
                if (e.keyCode == KeyCode.Keypad1 && e.type == EventType.KeyDown) m_currentFlystickPosition = new Vector3(m_currentFlystickPosition.x - m_SensorsTranslationSpeed, m_currentFlystickPosition.y, m_currentFlystickPosition.z);
                if (e.keyCode == KeyCode.Keypad2 && e.type == EventType.KeyDown) m_currentFlystickPosition = new Vector3(m_currentFlystickPosition.x, m_currentFlystickPosition.y, m_currentFlystickPosition.z + m_SensorsTranslationSpeed);
                if (e.keyCode == KeyCode.Keypad3 && e.type == EventType.KeyDown) m_currentFlystickPosition = new Vector3(m_currentFlystickPosition.x + m_SensorsTranslationSpeed, m_currentFlystickPosition.y, m_currentFlystickPosition.z);
                if (e.keyCode == KeyCode.Keypad0 && e.type == EventType.KeyDown) m_currentFlystickPosition = new Vector3(m_currentFlystickPosition.x, m_currentFlystickPosition.y, m_currentFlystickPosition.z - m_SensorsTranslationSpeed);

                // Rotation is always identity, so only the position can be simulated.
                InputManager.Instance.OnFlystickTransformUpdate(1, m_currentFlystickPosition, Quaternion.identity);
            }

            //Button 3
            if (e.keyCode == KeyCode.KeypadPeriod)
            {
                // KeyDown reports pressed and KeyUp released, so holding the key holds the button;
                // key repeat resends pressed.
                bool isDown = false;
                if (e.type == EventType.KeyDown) isDown = true;

                InputManager.Instance.OnFlystickButton3_BlackButton(1, isDown, 1);
            }

            //Trigger
            if (e.keyCode == KeyCode.N)
            {
                bool isDown = false;
                if (e.type == EventType.KeyDown) isDown = true;

                InputManager.Instance.OnFlystickButton1_Trigger(1, isDown, 1);
            }

            //Gris
            if (e.keyCode == KeyCode.B)
            {
                bool isDown = false;
                if (e.type == EventType.KeyDown) isDown = true;

                InputManager.Instance.OnFlystickButton5_GrayButton(1, isDown, 1);
            }

            //Translation Glasses
            if (e.keyCode == KeyCode.Keypad4 || e.keyCode == KeyCode.Keypad8 || e.keyCode == KeyCode.Keypad6 || e.keyCode == KeyCode.Keypad5)
            {
                // The glasses move in X and Y rather than Z: Keypad4/Keypad6 change X,
                // Keypad8/Keypad5 change Y; one Keypad8 press from the start gives (0, 0.1, -2).
                if (e.keyCode == KeyCode.Keypad4 && e.type == EventType.KeyDown) m_currentGlassesPosition = new Vector3(m_currentGlassesPosition.x - m_SensorsTranslationSpeed, m_currentGlassesPosition.y, m_currentGlassesPosition.z);
                if (e.keyCode == KeyCode.Keypad8 && e.type == EventType.KeyDown) m_currentGlassesPosition = new Vector3(m_currentGlassesPosition.x, m_currentGlassesPosition.y + m_SensorsTranslationSpeed, m_currentGlassesPosition.z);
                if (e.keyCode == KeyCode.Keypad6 && e.type == EventType.KeyDown) m_currentGlassesPosition = new Vector3(m_currentGlassesPosition.x + m_SensorsTranslationSpeed, m_currentGlassesPosition.y, m_currentGlassesPosition.z);
                if (e.keyCode == KeyCode.Keypad5 && e.type == EventType.KeyDown) m_currentGlassesPosition = new Vector3(m_currentGlassesPosition.x, m_currentGlassesPosition.y - m_SensorsTranslationSpeed, m_currentGlassesPosition.z);

                InputManager.Instance.OnHeadGlassesTransformUpdate(1, m_currentGlassesPosition, Quaternion.identity);
            }
        }
    }
}
