/*
 * Shows this object's tooltip, identified by a table name and key, on a hand's
 * HandTooltipDisplayer while that hand hovers the object, either directly or through a UI raycast.
 * Only VSHand hands are handled. m_displayer remembers which displayer currently shows the
 * tooltip: starting on another hand first stops it on the previous one, and disabling or
 * destroying the object stops it.
 */
using JetBrains.Annotations;
using Script.Interaction;
using Script.Interaction.SelectionSystem.Raycast;
using UnityEngine;

namespace Script.IHM.Vr
{
    public class WorldTooltip : MonoBehaviour
    {
        [SerializeField]
        protected string m_tableName;
        [SerializeField]
        protected string m_tableKey;

        public string TableName => m_tableName;
        public string TableKey => m_tableKey;

        private HandTooltipDisplayer m_displayer;
        
        public virtual void OnHandHoverBegin(Valve.VR.InteractionSystem.Hand hand)
        {
            if (hand is not VS.Interaction.VSHand vsHand) { return; }

            StartDisplayTooltip(vsHand);
        }
        public virtual void OnHandHoverEnd(Valve.VR.InteractionSystem.Hand hand)
        {
            if (hand is not VS.Interaction.VSHand vsHand) { return; }

            StopDisplayTooltip(vsHand);
        }
        public virtual void OnRaycastHoverBegin(HandRaycastForUI.RaycastStruct rayStr)
        {
            Valve.VR.InteractionSystem.Hand hand = rayStr.hand;
            if (!hand) { return; }
            if (hand is not VS.Interaction.VSHand vsHand) { return; }

            StartDisplayTooltip(vsHand);
        }
        public virtual void OnRaycastHoverEnd()
        {
            // A raycast end carries no hand, so it stops the tooltip on whichever displayer holds
            // it.
            if (!m_displayer) { return; }

            StopDisplayTooltip(null);
        }
        protected void StartDisplayTooltip(VS.Interaction.VSHand vsHand)
        {
            if (m_displayer)
            {
                m_displayer.StopDisplayTooltip(this);
            }
            // If the hand has no displayer, m_displayer ends up empty and nothing is shown.
            m_displayer = vsHand.TooltipDisplayer;
            if (m_displayer)
            {
                m_displayer.DisplayTooltip(this);
            }
        }
        /// <summary>
        /// With null, stops on the current displayer without any check, so callers test m_displayer
        /// first. With a hand, stops only if that hand's displayer is the one showing it, so a
        /// hover end from another hand leaves the tooltip up.
        /// </summary>
        protected void StopDisplayTooltip([CanBeNull] VS.Interaction.VSHand vsHand)
        {
            if (!vsHand)
            {
                m_displayer.StopDisplayTooltip(this);
                m_displayer = null;
            }
            else if (m_displayer == vsHand.TooltipDisplayer)
            {
                m_displayer.StopDisplayTooltip(this);
                m_displayer = null;
            }
        }

        private void OnDisable()
        {
            if (m_displayer)
            {
                StopDisplayTooltip(null);
            }
        }
        private void OnDestroy()
        {
            if (m_displayer)
            {
                StopDisplayTooltip(null);
            }
        }
    }
}
