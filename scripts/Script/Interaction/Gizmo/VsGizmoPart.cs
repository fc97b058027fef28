/*
 * Turns a gizmo handle into a grab target for SteamVR Interaction System hands. While a hand
 * hovers, HandHoverUpdate stores it and checks whether it holds the configured grab type. If so,
 * it forwards the hand's transform to the linked VsGizmo for this part's axis and flags the first
 * frame of the grab. If the hand leaves the handle while still grabbing, Update keeps driving the
 * gizmo with the stored hand until the grab ends, then calls Release.
 */
using System.Diagnostics.CodeAnalysis;
using AdvancedGizmo;
using Script.Interaction.SelectionSystem;
using Sirenix.OdinInspector;
using UnityEngine;
using Valve.VR.InteractionSystem;
using VS.Interaction;

namespace Script.Interaction.Gizmo
{
    public class VsGizmoPart : MonoBehaviour
    {
        [SerializeField]
        private VsGizmo m_vsGizmo;

        [SerializeField] 
        private global::AdvancedGizmo.Gizmo.GizmoAxis m_axisType = global::AdvancedGizmo.Gizmo.GizmoAxis.None;

        [SerializeField] 
        private GrabTypes m_grabType = GrabTypes.Grip;

        [SerializeField]
        private DefaultSelectionnable m_defaultSelectionnable;
        
        private bool m_isSelected = false;
        private bool m_isHovering = false;

        private Hand m_currentHoveringHand;

        void Start()
        {
            if (!m_vsGizmo)
            {
                Debug.LogError("[GizmoPart] No VsGizmo linked! Can't work correctly!");
                return;
            }
        }

        public void OnHandHoverBegin(Hand hand)
        {
            m_isHovering = true;
        }


        private void Update()
        {
            if (!m_vsGizmo)
            {
                Debug.LogError("[GizmoPart] No VsGizmo linked! Can't work correctly!");
                return;
            }

            if (!m_isHovering && m_isSelected)
            {
                // This branch needs m_isSelected, which only HandHoverUpdate sets after storing
                // the hand, so m_currentHoveringHand is not null here.
                if (m_currentHoveringHand.GetBestGrabbingType(m_grabType) == m_grabType)
                {
                    m_isSelected = true;

                    m_vsGizmo.MoveAccordingToSelectedAxis(m_axisType, m_currentHoveringHand.transform, false);
                }
                else
                {
                    if (m_isSelected)
                    {
                        m_vsGizmo.Release();
                    }

                    m_isSelected = false;
                }
            }
        }

        public void OnHandHoverEnd(Hand hand)
        {
            m_isHovering = false;
        }

        
        public void HandHoverUpdate(Hand hand)
        {
            if (!m_vsGizmo)
            {
                Debug.LogError("[GizmoPart] No VsGizmo linked! Can't work correctly!");
                return;
            }
            
            m_currentHoveringHand = hand;
            m_isHovering = true;
            if (hand.GetBestGrabbingType(m_grabType) == m_grabType)
            {
                m_isSelected = true;

                // GetGrabStarting equals m_grabType only on the frame the grab begins, so the
                // gizmo sets up its drag plane and start point once.
                m_vsGizmo.MoveAccordingToSelectedAxis(m_axisType, hand.transform,
                    hand.GetGrabStarting(m_grabType) == m_grabType);
            }
            else
            {
                if (m_isSelected)
                {
                    m_vsGizmo.Release();
                }

                m_isSelected = false;
            }
        }
    }
}
