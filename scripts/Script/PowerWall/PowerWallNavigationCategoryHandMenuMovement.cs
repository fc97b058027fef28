/*
 * Hides this hand menu whenever it is enabled outside PowerWall mode, and exposes the inherited
 * navigation-mode call through a public method that hides the base one.
 */
using UnityEngine;
using UnityEngine.UI;
using Script.Tools;

namespace Script.PowerWall
{
    public class PowerWallNavigationCategoryHandMenuMovement : HandMenuMovement
    {
        
        private void OnEnable()
        {
            if (!InputManager.IsPowerWallMode())
            {
                gameObject.SetActive(false);
            }
        }
        
        public new void SetNavigationMode()
        {
            base.SetNavigationMode();
        }
    }
}
