/*
 * A small copy of the advanced gizmo that stays at the anchored tooltip's anchor rather than on
 * the object, and drives the object from there. Grabbing it sets a Thales translation factor and
 * the miniature flag on the object controller. Releasing it resets both and refreshes the object's
 * full-size gizmo.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;
using Script.Interaction.UI;

namespace Script.Tools.InfobulleNova
{
    public class AdvancedGizmoMiniatureController : AdvancedGizmoController
    {
        private float m_calculatedThalesTranslateFactor;

        /// <summary>
        /// Does not call base.Start, so only the factor and the placement run here.
        /// </summary>
        protected override void Start()
        {
            m_calculatedThalesTranslateFactor = GizmoUtils.CalculateThalesFactor(m_objectController, gameObject);
            ReplaceGizmo();
        }

        protected override void Update()
        {
            base.Update();
            // Keeps the miniature sized and anchored while the object is not being dragged.
            if (!m_objectController.IsFollowingHand)
            {
                ReplaceGizmo();
            }
        }

        public override void ReplaceGizmo(bool isGizmo = false)
        {
            // Always uses the fixed axis length, whatever the caller passes, and then moves the
            // gizmo from the object's position to the tooltip anchor.
            base.ReplaceGizmo(isGizmo: true);
            transform.position = m_anchoredTooltip.GetCorrectGlobalAnchorPos();
        }

        public override void AttachToHand(Hand mAttachedHand, GizmoPart gizmoPart, bool isGizmoMiniature = false)
        {
            // The factor is recomputed and handed to the object controller before the base call,
            // so the drag starts with the current ratio.
            m_calculatedThalesTranslateFactor = GizmoUtils.CalculateThalesFactor(m_objectController, gameObject);
            m_objectController.ThalesTranslationFactor = m_calculatedThalesTranslateFactor;
            m_objectController.IsGizmoMiniature = true;
            base.AttachToHand(mAttachedHand, gizmoPart, isGizmoMiniature);
            if (!VSPlayer.Instance.IsVRMode())
            {
                // In desktop mode the mouse is projected at the gizmo's depth from the camera.
                // This seeds InitialDesktopZ and LastHandPosition, so the drag measures from where
                // the cursor grabbed.
                float initialDesktopZ = GizmoUtils.GetProjectedZDistanceFromCameraToObject(transform);
                Vector3 mousePosition = InputManager.Instance.MousePosition;
                mousePosition.z = initialDesktopZ;
                Vector3 lastHandPosition = VSPlayer.Instance.GetCurrentDesktopCamera().ScreenToWorldPoint(mousePosition);
                m_objectController.InitialDesktopZ = initialDesktopZ;
                m_objectController.LastHandPosition = lastHandPosition;
            }
        }

        public override void DetachFromHand(Hand mAttachedHand)
        {
            base.DetachFromHand(mAttachedHand);
            // Refreshes the full-size gizmo to the envelope's new size. Setting the factor to 1
            // and clearing the flag return the controller to direct manipulation.
            if ((bool)m_objectController && (bool)m_objectController.Gizmo && m_objectController.Gizmo is AdvancedGizmoController advancedGizmoController)
            {
                advancedGizmoController.ReplaceGizmo();
            }
            m_objectController.ThalesTranslationFactor = 1f;
            m_objectController.IsGizmoMiniature = false;
        }

        public override void RecreateStartingPosition(ToolTipModel3D anchoredTooltip)
        {
            base.RecreateStartingPosition(anchoredTooltip);
            transform.position = m_anchoredTooltip.GetCorrectGlobalAnchorPos();
        }
    }
}
