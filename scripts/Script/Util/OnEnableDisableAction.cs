/*
 * Invokes inspector-assigned click events each time this component becomes enabled or disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Script.Util
{
    public class OnEnableDisableAction: MonoBehaviour
    {
        [SerializeField] private Button.ButtonClickedEvent m_onEnableEvent;
        [SerializeField] private Button.ButtonClickedEvent m_onDisableEvent;

        private void OnEnable() {
            m_onEnableEvent?.Invoke();
        }

        private void OnDisable() {
            m_onDisableEvent?.Invoke();
        }
    }
}
