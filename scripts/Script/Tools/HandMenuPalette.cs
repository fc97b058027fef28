/*
 * Passes a menu press on to UserManager.SwitchPaletteStateWithoutInput.
 */
using UnityEngine;

namespace Script.Tools
{
    public class HandMenuPalette : MonoBehaviour
    {
        [SerializeField] private HandMenuButton m_handMenuButton;
        
        public void InstantiatePalette()
        {
            UserManager.SwitchPaletteStateWithoutInput();
        }
    }
}
