/*
 * Turns all desktop input off through InputManager while this component is enabled, and back on
 * when it is disabled.
 */
using UnityEngine;

namespace Script.IHM
{
    public class UiInputController : MonoBehaviour
    {
        private void OnEnable()
        {
            InputManager.ActivateAllDesktopInput(false);
        }

        private void OnDisable()
        {
            InputManager.ActivateAllDesktopInput(true);
        }
    }
}
