/*
 * Makes a set of CustomButtonBoolean toggles behave like radio buttons: a click on any member
 * turns it on and every other member off. Start swaps each button's own toggle listener for a call
 * to SwitchToButton, then simulates a click on m_defaultButton so the group starts with it
 * selected. States are set through SetState, so the group never raises the members'
 * OnChangedState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;


namespace Script.IHM
{
    public class CustomButtonGroup : MonoBehaviour
    {
        [SerializeField] protected List<CustomButtonBoolean> m_buttons;

        [SerializeField] private CustomButtonBoolean m_defaultButton;

        private void Awake()
        {
            if (m_buttons.IsNullOrEmpty())
            {
                Debug.LogError("[ButtonGroup] Awake :: Array of buttons is null or empty");
                return;
            }
        }

        public void Start()
        {
            // Add the switch to current button to the listener of each button click.
            foreach (var button in m_buttons)
            {
                // Removing the ChangeState hook that members add in their Awake keeps a click from
                // flipping a member on its own; the group sets the state instead.
                button.ReferencedButton.onClick.RemoveListener(button.ChangeState); // To not bubble.
                button.ReferencedButton.onClick.AddListener(() => SwitchToButton(button));
            }
            
            if (m_buttons.IsNullOrEmpty())
            {
                Debug.LogError("[ButtonGroup] Start :: Array of buttons is null or empty");
                return;
            }

            // Invoking onClick runs SwitchToButton for the default, as a real click would.
            m_defaultButton?.ReferencedButton?.onClick?.Invoke();
        }
        /// <summary>
        /// Method switch selected mode of button.
        /// </summary>
        public virtual void SwitchToButton(CustomButtonBoolean button)
        {
            if (!button)
            {
                Debug.LogError("[ButtonGroup] Input button is null");
                return;
            }
            if (!m_buttons.Contains(button))
            { 
                Debug.LogError("[ButtonGroup] Button "+button.name+" is not in the referenced array of buttons");
                return;
            }
            
            // Example: clicking the second of three buttons leaves the states false, true, false,
            // whatever they were before.
            foreach (var b in m_buttons)
            {
                if (b.Equals(button))
                {
                    button.SetState(true);
                    continue;
                }
                b.SetState(false);
            }
            
        }
        
        public void AddToGroup(CustomButtonBoolean buttonToAdd)
        {
            if (m_buttons.IsNullOrEmpty())
            {
                m_buttons = new List<CustomButtonBoolean>();
            }
            
            // Duplicates are ignored. Adding here does not hook the new button's clicks to
            // SwitchToButton, since Start did that only for the buttons present then.
            if (m_buttons.Contains(buttonToAdd))
            {
                return;
            }
            
            m_buttons.Add(buttonToAdd);
        }
        
        // method to make a dropdown list of button to facilitate inspector work
        private IEnumerable GetDropdownOfButtons()
        {
            return m_buttons;
        }

        void OnEnable()
        {
        }
    }
}
