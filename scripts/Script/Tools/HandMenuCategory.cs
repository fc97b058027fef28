/*
 * Acts as one category tab of the hand menu. ActivateCategory clears what the shared controller
 * shows and makes this the active, highlighted category. It then instantiates each listed prefab
 * under m_gameObjectHolder, hands the hand to any button in it, registers it with the controller,
 * and has the controller lay everything out in a circle. SetHand must be called first, since
 * ActivateCategory returns without a hand. SetHand also picks the side that sub-buttons open
 * towards.
 */
using System.Collections.Generic;
using Nova;
using Script.Tools.NovaHand;
using UnityEngine;
using VS.Interaction;
using Color = UnityEngine.Color;
using Sirenix.Utilities;

namespace Script.Tools
{
    public class HandMenuCategory : HandMenuVisual
    {
        [SerializeField] private List<GameObject> m_objectsInCategory = new List<GameObject>();
        
        [SerializeField] private Color m_colorOnButtonActive;
        [SerializeField] private Script.Nova.NovaHandMenuController m_handMenuController;
        [SerializeField] private Transform m_gameObjectHolder;
        [SerializeField] private UIBlock2D m_iconBlock;
        
        /// <summary>
        /// Stays LeftToRight unless SetHand is given a right hand.
        /// </summary>
        private HandMenuButtonWithSubButtons.Direction m_direction = HandMenuButtonWithSubButtons.Direction.LeftToRight;

        public override void SetHand(VSHand hand)
        {
            m_currentHand = hand;
            
            if (m_currentHand.handType == Valve.VR.SteamVR_Input_Sources.RightHand)
            {
                m_direction = HandMenuButtonWithSubButtons.Direction.RightToLeft;
            }
        }
        
        public void ActivateCategory(bool clicked)
        {
            if (!m_currentHand)
            {
                return;
            }
            if (clicked)
            {
                m_audioSource.PlayOneShot(m_audioSource.clip);
            }
            // The previous category's objects are removed and destroyed before the new ones are
            // created, so they do not stay alongside them.
            m_handMenuController.RemoveAndDestroyAllGameObjectsToShow(this);
            ActivateThisCategory();
            foreach (var go in m_objectsInCategory)
            {
                var instance = Instantiate(go, m_gameObjectHolder);
                var handMenuButton = instance.GetComponent<HandMenuButton>();
                if (handMenuButton)
                {
                    handMenuButton.SetHand(m_currentHand);
                }
                var button = instance.GetComponent<HandMenuButtonWithSubButtons>();
                if (button != null)
                {
                    // Hand and direction go only to buttons that actually have sub-buttons;
                    // SetDirection then lines those up on the side chosen in SetHand.
                    if (!button.GetSubButtons().IsNullOrEmpty())
                    {
                        button.SetHand(m_currentHand);
                        button.SetDirection(m_direction);
                    }
                }
                m_handMenuController.AddToGameObjectsToShow(instance);
            }
            m_handMenuController.PositionGameObjectInCircle();
        }

        protected override void Awake()
        {
            base.Awake();
            // The border colour is set once here; activation only toggles whether the border is
            // shown.
            m_iconBlock.Border.Color = m_colorOnButtonActive;
            m_originalColor = m_backgroundBlock.Border.Color;
            m_audioSource = GetComponent<AudioSource>();
        }

        private void ActivateThisCategory()
        {
            // The previous category loses its highlight only when another one is activated;
            // activating the current category again just keeps its border on.
            if (m_handMenuController.GetCurrentCategory() != this)
            {
                m_handMenuController.GetCurrentCategory().DeactivateCategory();
                m_handMenuController.SetCurrentActiveCategory(this);
            }
            m_iconBlock.Border.Enabled = true;
        }

        public void DeactivateCategory()
        {
            m_iconBlock.Border.Enabled = false;
        }
    }
}
