/*
 * Slider grabbed in VR that drives a StepEditionMenu. While a hand holds it, each update passes
 * the slider value to the menu as the frame index, and the menu is notified when a hand attaches
 * or releases it. Without a referenced menu, it logs an error and removes itself at Start.
 */
using Script.Interaction.VrUI;
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Script.Learning
{
    public class LearningTimeLineInteractable : VrSlider
    {
        [SerializeField] private StepEditionMenu m_editionMenu;

        protected override void Start()
        {
            base.Start();

            if (!m_editionMenu)
            {
                Debug.LogError("LearningTimeLineInteractable needs a StepEditionMenu referenced");
                // The return stops the rest of Start from running once the component is scheduled
                // for removal.
                Destroy(this);
                return;
            }
        }

        protected override void Update()
        {
            base.Update();
        }

        protected override void HandAttachedUpdate(Hand hand)
        {
            base.HandAttachedUpdate(hand);
            
            m_editionMenu.SetFrameIndexFromTimeline(m_slider.value);
        }

        protected override void OnDetachedFromHand(Hand hand)
        {
            base.OnDetachedFromHand(hand);
            
            m_editionMenu.OnTimeLineRelease();
        }

        protected override void OnAttachedToHand(Hand hand)
        {
            base.OnAttachedToHand(hand);
            m_editionMenu.OnTimeLineAttached();
        }
    }
}
