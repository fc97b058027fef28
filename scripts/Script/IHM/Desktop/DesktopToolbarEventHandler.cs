/*
 * Relays pointer enter and exit calls to inspector-assigned UnityEvents, so other components can
 * react without a code reference; Start and Update are empty.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Script.IHM.Desktop
{
    public class DesktopToolbarEventHandler : MonoBehaviour
    {
        public UnityEvent OnPointerEntered;

        public UnityEvent OnPointerExited;

        private void Start() { }

        private void Update() { }

        public void OnPointerEnter()
        {
            OnPointerEntered.Invoke();
        }

        public void OnPointerExit()
        {
            OnPointerExited.Invoke();
        }
    }
}
