/*
 * Shows every translate, rotate and rescale handle of a three-mode gizmo and, when a hand grabs
 * one handle, hides the others. InitializeMode switches all thirteen handle objects on: three
 * axes, three planes, three tori and four rescale handles. AttachToHand flags the gizmo as held,
 * hands the hand and the grabbed part to the shared object controller, then deactivates every
 * handle except the one matching the part's axis type. The two methods share the handle fields
 * inherited from TriFuntionGizmoController, and nothing in this class turns hidden handles back
 * on, so a later InitializeMode call is what makes them visible again.
 */
namespace Script.Tools.InfobulleNova
{
    /// <summary>
    /// Variant of TriFuntionGizmoController that keeps all handle kinds visible together at rest
    /// and changes only the set of active handle objects.
    /// </summary>
    public class TriFuntionGizmoController_withoutswitchingarrows : TriFuntionGizmoController
    {
        /// <summary>
        /// Turns on every handle unconditionally, so the at-rest state is the same whatever handles
        /// were hidden by an earlier grab.
        /// </summary>
        protected override void InitializeMode()
        {
            // Translation arrows along each single axis.
            m_xAxe.gameObject.SetActive(true);
            m_yAxe.gameObject.SetActive(true);
            m_zAxe.gameObject.SetActive(true);

            // Plans
            m_xyPlane.gameObject.SetActive(true);
            m_xzPlane.gameObject.SetActive(true);
            m_yzPlane.gameObject.SetActive(true);

            // Rotations
            m_xyTorus.gameObject.SetActive(true);
            m_xzTorus.gameObject.SetActive(true);
            m_yzTorus.gameObject.SetActive(true);

            // Rescales
            m_xRescale.gameObject.SetActive(true);
            m_yRescale.gameObject.SetActive(true);
            m_zRescale.gameObject.SetActive(true);
            m_uniformeRescale.gameObject.SetActive(true);
        }

        /// <summary>
        /// Only IsGizmoInHand, the controller call and the active state of the handles are
        /// affected; isGizmoMiniature is not read in this override.
        /// </summary>
        public override void AttachToHand(Valve.VR.InteractionSystem.Hand mAttachedHand, Script.Tools.InfobulleNova.GizmoPart gizmoPart, bool isGizmoMiniature = false)
        {
            // Set before anything else, so the held flag is already true while the object
            // controller attaches.
            IsGizmoInHand = true;

            // The axis type alone chooses which handle survives; the part object is not compared
            // with the handle fields.
            GizmoPart.AxisType axeType = gizmoPart.GetAxisType();
            // Attachment happens before any handle is hidden, and it happens for every axis type,
            // including types the switch below does not list.
            m_objectController.AttachToHand(mAttachedHand, gizmoPart);

            // Each listed case deactivates twelve of the thirteen handles and leaves the one
            // matching the grabbed axis type as it was. An axis type without a case hides nothing,
            // so the full gizmo stays visible while held.
            switch (axeType)
            {
                // Grabbing the X arrow keeps m_xAxe only; the X rescale handle is hidden along
                // with the rest.
                case GizmoPart.AxisType.X:
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);

                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);

                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);

                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    break;

                // Same pattern for the Y arrow: only m_yAxe is left untouched.
                case GizmoPart.AxisType.Y:
                    m_xAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);

                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);

                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);

                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    break;

                // Same pattern for the Z arrow: only m_zAxe is left untouched.
                case GizmoPart.AxisType.Z:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);

                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);

                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);

                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    break;

                // A plane grab keeps its own plane, here m_xzPlane, and hides all three axis
                // arrows.
                case GizmoPart.AxisType.XZPlane:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);

                    m_xyPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);

                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);

                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    break;

                // Keeps m_xyPlane only.
                case GizmoPart.AxisType.XYPlane:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);

                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);

                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);

                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    break;

                // Keeps m_yzPlane only.
                case GizmoPart.AxisType.YZPlane:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);

                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);

                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);

                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    break;

                // Torus types pair with the torus whose plane is perpendicular to that axis:
                // XTorus leaves m_yzTorus active, for example, and hides m_xyTorus and m_xzTorus.
                case GizmoPart.AxisType.XTorus:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);

                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);

                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);

                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    break;

                // YTorus leaves m_xzTorus active.
                case GizmoPart.AxisType.YTorus:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);

                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);

                    m_xyTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);

                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    break;

                // ZTorus leaves m_xyTorus active.
                case GizmoPart.AxisType.ZTorus:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);

                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);

                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);

                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    break;

                // Keeps m_xRescale only; the matching X arrow is hidden here, unlike the X case,
                // which keeps the arrow and hides the rescale handle.
                case GizmoPart.AxisType.XRescale:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);

                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);

                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);

                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    break;

                // Keeps m_yRescale only.
                case GizmoPart.AxisType.YRescale:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);

                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);

                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);

                    m_xRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    break;

                // Keeps m_zRescale only.
                case GizmoPart.AxisType.ZRescale:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);

                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);

                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);

                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    break;

                // The uniform rescale grab keeps m_uniformeRescale and hides all three per-axis
                // rescale handles as well as the arrows, planes and tori.
                case (GizmoPart.AxisType.Uniforme):
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);

                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);

                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);

                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    break;
            }
        }
    }
}
