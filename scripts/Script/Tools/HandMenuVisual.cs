/*
 * Base for hand-menu buttons: it highlights the background border while the button is hovered, by
 * a raycast or a hand, and restores m_originalColor when hovering ends. Subclasses fill
 * m_originalColor and m_audioSource themselves, as the derived buttons do in Awake. It also keeps
 * the hand a button belongs to, through SetHand and GetHand.
 */
using UnityEngine;
using Nova;
using Script.Interaction.SelectionSystem;
using VS.Interaction;
using Color = UnityEngine.Color;

namespace Script.Tools
{
    public class HandMenuVisual : DefaultSelectionnable
    {
        [SerializeField] protected UIBlock2D m_backgroundBlock;
        [SerializeField] protected Color m_colorForPressedButton;
        protected VSHand m_currentHand;
        protected Color m_originalColor;
        protected AudioSource m_audioSource;
        public virtual void OnRaycastHoverBegin()
        {
            // A disabled component or an object inactive in the hierarchy ignores hover, so hidden
            // buttons keep their colour.
            if (!enabled || !gameObject.activeInHierarchy)
            {
                return;
            }
            m_backgroundBlock.Border.Color = m_colorForPressedButton;
        }
        
        public virtual void OnRaycastHoverEnd()
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                return;
            }
            m_backgroundBlock.Border.Color = m_originalColor;
        }

        protected override void OnHandHoverBegin(Valve.VR.InteractionSystem.Hand hand)
        {
            // The base handler always runs, even when the guard below skips the colour change.
            base.OnHandHoverBegin(hand);
            if (!gameObject.activeInHierarchy || !enabled)
            {
                return;
            }
            m_backgroundBlock.Border.Color = m_colorForPressedButton;
        }
        protected override void OnHandHoverEnd(Valve.VR.InteractionSystem.Hand hand)
        {
            base.OnHandHoverEnd(hand);
            if (!gameObject.activeInHierarchy || !enabled)
            {
                return;
            }
            m_backgroundBlock.Border.Color = m_originalColor;
        }

        /// <summary>
        /// Restores the resting colour without the enabled check, for clearing a highlight from
        /// outside.
        /// </summary>
        public void DeactivateRaycastActivation()
        {
            m_backgroundBlock.Border.Color = m_originalColor;
        }

        public virtual void SetHand(VSHand hand)
        {
            m_currentHand = hand;
        }

        public virtual VSHand GetHand()
        {
            return m_currentHand;
        }
    }
}
