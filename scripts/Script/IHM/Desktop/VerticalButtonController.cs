/*
 * Drives InputManager's desktop vertical input from up and down buttons: MoveUp sets 1, MoveDown
 * sets -1 and OnRelease sets 0. While either direction is active, Update polls the left mouse
 * button and releases once it is no longer held, so the input returns to zero even without a
 * release event.
 */
using UnityEngine;

namespace Script.IHM.Desktop
{
    public class VerticalButtonController : MonoBehaviour
    {
        private bool m_isMovingUp;
        private bool m_isMovingDown;

        void Update()
        {
            if (m_isMovingUp || m_isMovingDown)
            {
                if (!UnityEngine.InputSystem.Mouse.current.leftButton.isPressed)
                {
                    OnRelease();
                }
            }
        }

        public void MoveUp()
        {
            m_isMovingUp = true;
            m_isMovingDown = false;
            InputManager.Instance.SetDesktopVerticalInput(1);
        }

        public void MoveDown()
        {
            m_isMovingDown = true;
            m_isMovingUp = false;
            InputManager.Instance.SetDesktopVerticalInput(-1);
        }

        public void OnRelease()
        {
            m_isMovingDown = false;
            m_isMovingUp = false;
            InputManager.Instance.SetDesktopVerticalInput(0);
        }
    }
}
