/*
 * Shows or hides a fixed group of objects: Start applies the serialized initial state, and each
 * Comma key press flips the whole group together.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.Didacticiel
{
    public class DemoScenarioActivationBehaviour : MonoBehaviour
    {
        [SerializeField] private List<GameObject> m_gosToActivateAndDeactivate;
        [SerializeField] private bool m_initialActivationState;

        private void Start()
        {
            ChangeGosActivationStatus(m_initialActivationState);
        }

        private void Update()
        {
            if (!Input.GetKeyDown(KeyCode.Comma))
            {
                return;
            }

            // The last object's activeInHierarchy is the reference state; if its parent is
            // inactive it reads false, so the press activates every object.
            var previousActivationState = m_gosToActivateAndDeactivate[^1].activeInHierarchy;
            ChangeGosActivationStatus(!previousActivationState);
        }

        private void ChangeGosActivationStatus(bool status)
        {
            foreach (var go in m_gosToActivateAndDeactivate)
            {
                go.SetActive(status);
            }
        }
    }
}
