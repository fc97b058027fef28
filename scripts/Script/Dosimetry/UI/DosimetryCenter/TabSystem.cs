/*
 * Collects the VRButton of each direct child in Awake and lets callers make all of them
 * interactable or not at once, as DCSimulatedStepPanel does while a step is shown.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.Dosimetry.UI.DosimetryCenter
{
    public class TabSystem : MonoBehaviour
    {
        List<VRButton> m_tabs;

        private void Awake()
        {
            m_tabs = new List<VRButton>();
            foreach (Transform child in this.transform)
            {
                VRButton button = child.gameObject.GetComponent<VRButton>();

                m_tabs.Add(button);
            }
        }


        public void ToggleInteractability(bool state)
        {
            foreach (VRButton button in m_tabs)
            {
                button.interactable = state;
            }
        }
    }
}
