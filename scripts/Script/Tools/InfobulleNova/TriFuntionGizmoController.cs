/*
 * Extends the base gizmo controller so that, once a gizmo part is grabbed, the handles that do not
 * belong to that part are hidden, and a local reference frame object is shown while the grab
 * lasts. IsGizmoInHand is the shared state: AttachToHand sets it before passing the grab to the
 * object controller, DetachFromHand clears it before the base release, and the closest-arrow and
 * farthest-plane scripts stop toggling their pairs while it is true. While held, Update keeps the
 * reference frame aligned with the controlled object unless rotation is applied to the gizmo
 * itself.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Script.Tools.InfobulleNova
{
    public class TriFuntionGizmoController : GizmoController
    {
        /// <summary>
        /// Its active state mirrors IsGizmoInHand through the setter, so it is visible only during
        /// a grab.
        /// </summary>
        [SerializeField] private GameObject m_localReferenceFrameGO;

        /// <summary>
        /// Second copies of the plane handles; every grab hides them, except that a plane grab
        /// leaves the copy of its own plane alone.
        /// </summary>
        [SerializeField] private GizmoPart m_xyPlane_2;
        [SerializeField] private GizmoPart m_xzPlane_2;
        [SerializeField] private GizmoPart m_yzPlane_2;
        
        /// <summary>
        /// Second copies of the arrows; a single-axis grab leaves its own second arrow untouched
        /// and hides the other two, while plane, ring and scale grabs hide all three.
        /// </summary>
        [SerializeField] private GizmoPart m_arrowX_2;
        [SerializeField] private GizmoPart m_arrowY_2;
        [SerializeField] private GizmoPart m_arrowZ_2;
        
        /// <summary>
        /// Second copies of the scale handles; only XS, YS and ZS grabs leave their matching copy
        /// alone, and every other handled grab hides all three.
        /// </summary>
        [SerializeField] private GizmoPart m_scaleX_2;
        [SerializeField] private GizmoPart m_scaleY_2;
        [SerializeField] private GizmoPart m_scaleZ_2;
        
        private bool m_isGizmoInHand;
        /// <summary>
        /// Public read lets the arrow and plane scripts pause each frame; only this class and its
        /// subclasses can change it.
        /// </summary>
        public bool IsGizmoInHand
        {
            get => m_isGizmoInHand;
            // Setting the flag also shows or hides the reference frame, so the two stay in step.
            protected set
            {
                m_isGizmoInHand = value;
                m_localReferenceFrameGO.SetActive(m_isGizmoInHand);
                // Runs on every set, grab or release: when rotation is applied to the gizmo, the
                // frame's local rotation is reset to identity so it lines up with its parent.
                if (m_objectController.ApplyRotationToGizmo)
                {
                    m_localReferenceFrameGO.transform.localRotation = Unity.Mathematics.quaternion.identity;
                }
            }
        }

        /// <summary>
        /// base.Update runs first; the extra step only matters while a part is held.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            // When rotation is not applied to the gizmo, the frame copies the controlled object's
            // world rotation every frame, so it follows the object's orientation instead of the
            // gizmo's.
            if (IsGizmoInHand && !m_objectController.ApplyRotationToGizmo)
            {
                m_localReferenceFrameGO.transform.rotation = m_objectController.transform.rotation;
            }
        }

        /// <summary>
        /// Turns on the three axes, the three rings and the four rescale handles. Planes and the
        /// second arrow, plane and scale copies are not touched here and keep whatever state they
        /// already have.
        /// </summary>
        protected override void InitializeMode()
        {
            m_xAxe.gameObject.SetActive(true);
            m_yAxe.gameObject.SetActive(true);
            m_zAxe.gameObject.SetActive(true);
            m_xyTorus.gameObject.SetActive(true);
            m_xzTorus.gameObject.SetActive(true);
            m_yzTorus.gameObject.SetActive(true);
            m_xRescale.gameObject.SetActive(true);
            m_yRescale.gameObject.SetActive(true);
            m_zRescale.gameObject.SetActive(true);
            m_uniformeRescale.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Hides, by the grabbed part's axis type, every handle that does not belong to that part.
        /// A handle not named in a case keeps its current state, so a handle that was already
        /// hidden stays hidden. An axis type with no matching case hides nothing.
        /// </summary>
        public override void AttachToHand(Hand mAttachedHand, GizmoPart gizmoPart, bool isGizmoMiniature = false)
        {
            // Set first so that the reference frame is shown and, from the next frame on, the
            // arrow and plane scripts stop toggling pairs they would otherwise reactivate.
            IsGizmoInHand = true;

            var axe = gizmoPart.GetAxisType();

            // The object controller takes the hand and the part; the switch below changes only
            // visibility.
            m_objectController.AttachToHand(mAttachedHand, gizmoPart);
            
            // Each case lists what to hide, so the kept handles are the ones missing from its
            // list, e.g. XY keeps m_xyPlane and m_xyPlane_2, and Uniform keeps m_uniformeRescale.
            switch (axe)
            {
                // X grab keeps m_xAxe and m_arrowX_2 and hides the other axes, every plane and its
                // copy, every ring, every rescale handle and all three scale copies.
                case GizmoPart.AxisType.X:
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    
                    m_xyPlane_2.gameObject.SetActive(false);
                    m_xzPlane_2.gameObject.SetActive(false);
                    m_yzPlane_2.gameObject.SetActive(false);
                    
                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);
                    
                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    
                    // Only the other two second arrows are hidden; m_arrowX_2 keeps its current
                    // state.
                    m_arrowY_2.gameObject.SetActive(false);
                    m_arrowZ_2.gameObject.SetActive(false);
                    
                    m_scaleX_2.gameObject.SetActive(false);
                    m_scaleY_2.gameObject.SetActive(false);
                    m_scaleZ_2.gameObject.SetActive(false);
                    break;
                // Y grab mirrors X: it keeps m_yAxe and m_arrowY_2.
                case GizmoPart.AxisType.Y:
                    m_xAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    
                    m_xyPlane_2.gameObject.SetActive(false);
                    m_xzPlane_2.gameObject.SetActive(false);
                    m_yzPlane_2.gameObject.SetActive(false);
                    
                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);
                    
                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    
                    m_arrowX_2.gameObject.SetActive(false);
                    m_arrowZ_2.gameObject.SetActive(false);

                    m_scaleX_2.gameObject.SetActive(false);
                    m_scaleY_2.gameObject.SetActive(false);
                    m_scaleZ_2.gameObject.SetActive(false);
                    
                    break;
                // Z grab keeps m_zAxe and m_arrowZ_2.
                case GizmoPart.AxisType.Z:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    
                    m_xyPlane_2.gameObject.SetActive(false);
                    m_xzPlane_2.gameObject.SetActive(false);
                    m_yzPlane_2.gameObject.SetActive(false);
                    
                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);
                    
                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    
                    m_arrowX_2.gameObject.SetActive(false);
                    m_arrowY_2.gameObject.SetActive(false);
                    
                    m_scaleX_2.gameObject.SetActive(false);
                    m_scaleY_2.gameObject.SetActive(false);
                    m_scaleZ_2.gameObject.SetActive(false);
                    break;
                // Plane grabs keep both copies of the grabbed plane and hide every axis, ring,
                // rescale handle, second arrow and scale copy, along with the other two planes and
                // their copies.
                case GizmoPart.AxisType.XY:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    
                    m_xzPlane_2.gameObject.SetActive(false);
                    m_yzPlane_2.gameObject.SetActive(false);
                    
                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);
                    
                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    
                    m_arrowX_2.gameObject.SetActive(false);
                    m_arrowY_2.gameObject.SetActive(false);
                    m_arrowZ_2.gameObject.SetActive(false);

                    m_scaleX_2.gameObject.SetActive(false);
                    m_scaleY_2.gameObject.SetActive(false);
                    m_scaleZ_2.gameObject.SetActive(false);
                    break;
                // XZ keeps m_xzPlane and m_xzPlane_2.
                case GizmoPart.AxisType.XZ:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    
                    m_xyPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    
                    m_xyPlane_2.gameObject.SetActive(false);
                    m_yzPlane_2.gameObject.SetActive(false);
                    
                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);
                    
                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    
                    m_arrowX_2.gameObject.SetActive(false);
                    m_arrowY_2.gameObject.SetActive(false);
                    m_arrowZ_2.gameObject.SetActive(false);

                    m_scaleX_2.gameObject.SetActive(false);
                    m_scaleY_2.gameObject.SetActive(false);
                    m_scaleZ_2.gameObject.SetActive(false);
                    break;
                // YZ keeps m_yzPlane and m_yzPlane_2.
                case GizmoPart.AxisType.YZ:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    
                    m_xyPlane_2.gameObject.SetActive(false);
                    m_xzPlane_2.gameObject.SetActive(false);
                    
                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);
                    
                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    
                    m_arrowX_2.gameObject.SetActive(false);
                    m_arrowY_2.gameObject.SetActive(false);
                    m_arrowZ_2.gameObject.SetActive(false);

                    m_scaleX_2.gameObject.SetActive(false);
                    m_scaleY_2.gameObject.SetActive(false);
                    m_scaleZ_2.gameObject.SetActive(false);
                    break;
                // Uniform keeps only m_uniformeRescale; the three per-axis rescale handles and
                // every other handle are hidden.
                case GizmoPart.AxisType.Uniform:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    
                    m_xyPlane_2.gameObject.SetActive(false);
                    m_xzPlane_2.gameObject.SetActive(false);
                    m_yzPlane_2.gameObject.SetActive(false);
                    
                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);
                    
                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    
                    m_arrowX_2.gameObject.SetActive(false);
                    m_arrowY_2.gameObject.SetActive(false);
                    m_arrowZ_2.gameObject.SetActive(false);

                    m_scaleX_2.gameObject.SetActive(false);
                    m_scaleY_2.gameObject.SetActive(false);
                    m_scaleZ_2.gameObject.SetActive(false);
                    break;
                // Rotation grabs keep a single ring: XR keeps m_yzTorus, YR keeps m_xzTorus and ZR
                // keeps m_xyTorus, so each ring is the one whose name lacks the grabbed axis.
                case GizmoPart.AxisType.XR:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    
                    m_xyPlane_2.gameObject.SetActive(false);
                    m_xzPlane_2.gameObject.SetActive(false);
                    m_yzPlane_2.gameObject.SetActive(false);
                    
                    // m_yzTorus is left out of this list, which is what keeps it visible.
                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    
                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    
                    m_arrowX_2.gameObject.SetActive(false);
                    m_arrowY_2.gameObject.SetActive(false);
                    m_arrowZ_2.gameObject.SetActive(false);

                    m_scaleX_2.gameObject.SetActive(false);
                    m_scaleY_2.gameObject.SetActive(false);
                    m_scaleZ_2.gameObject.SetActive(false);
                    break;
                // Single-axis scale grabs keep the matching rescale handle and its scale copy; XS
                // keeps m_xRescale and m_scaleX_2.
                case GizmoPart.AxisType.XS:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    
                    m_xyPlane_2.gameObject.SetActive(false);
                    m_xzPlane_2.gameObject.SetActive(false);
                    m_yzPlane_2.gameObject.SetActive(false);
                    
                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);
                    
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    
                    m_arrowX_2.gameObject.SetActive(false);
                    m_arrowY_2.gameObject.SetActive(false);
                    m_arrowZ_2.gameObject.SetActive(false);

                    // m_scaleX_2 is left out, unlike every non-scale case, which hides all three
                    // copies.
                    m_scaleY_2.gameObject.SetActive(false);
                    m_scaleZ_2.gameObject.SetActive(false);
                    break;
                // ZR keeps m_xyTorus.
                case GizmoPart.AxisType.ZR:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    
                    m_xyPlane_2.gameObject.SetActive(false);
                    m_xzPlane_2.gameObject.SetActive(false);
                    m_yzPlane_2.gameObject.SetActive(false);
                    
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);
                    
                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    
                    m_arrowX_2.gameObject.SetActive(false);
                    m_arrowY_2.gameObject.SetActive(false);
                    m_arrowZ_2.gameObject.SetActive(false);

                    m_scaleX_2.gameObject.SetActive(false);
                    m_scaleY_2.gameObject.SetActive(false);
                    m_scaleZ_2.gameObject.SetActive(false);
                    break;
                // ZS keeps m_zRescale and m_scaleZ_2.
                case GizmoPart.AxisType.ZS:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    
                    m_xyPlane_2.gameObject.SetActive(false);
                    m_xzPlane_2.gameObject.SetActive(false);
                    m_yzPlane_2.gameObject.SetActive(false);
                    
                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);
                    
                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    
                    m_arrowX_2.gameObject.SetActive(false);
                    m_arrowY_2.gameObject.SetActive(false);
                    m_arrowZ_2.gameObject.SetActive(false);

                    m_scaleX_2.gameObject.SetActive(false);
                    m_scaleY_2.gameObject.SetActive(false);
                    break;
                // YR keeps m_xzTorus.
                case GizmoPart.AxisType.YR:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    
                    m_xyPlane_2.gameObject.SetActive(false);
                    m_xzPlane_2.gameObject.SetActive(false);
                    m_yzPlane_2.gameObject.SetActive(false);
                    
                    m_xyTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);
                    
                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    
                    m_arrowX_2.gameObject.SetActive(false);
                    m_arrowY_2.gameObject.SetActive(false);
                    m_arrowZ_2.gameObject.SetActive(false);

                    m_scaleX_2.gameObject.SetActive(false);
                    m_scaleY_2.gameObject.SetActive(false);
                    m_scaleZ_2.gameObject.SetActive(false);
                    break;
                // YS keeps m_yRescale and m_scaleY_2.
                case GizmoPart.AxisType.YS:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    
                    m_xyPlane_2.gameObject.SetActive(false);
                    m_xzPlane_2.gameObject.SetActive(false);
                    m_yzPlane_2.gameObject.SetActive(false);
                    
                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);
                    
                    m_xRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    
                    m_arrowX_2.gameObject.SetActive(false);
                    m_arrowY_2.gameObject.SetActive(false);
                    m_arrowZ_2.gameObject.SetActive(false);

                    m_scaleX_2.gameObject.SetActive(false);
                    m_scaleZ_2.gameObject.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Releasing does not re-show the handles that AttachToHand hid.
        /// </summary>
        public override void DetachFromHand(Hand mAttachedHand)
        {
            // Cleared before the base release: this hides the reference frame, resets its rotation
            // when rotation is applied to the gizmo, and lets the arrow and plane scripts resume
            // their per-frame toggling.
            IsGizmoInHand = false;
            base.DetachFromHand(mAttachedHand);
        }
    }
}
