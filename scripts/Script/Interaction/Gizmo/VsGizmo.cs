/*
 * Drives an AdvancedGizmo gizmo from a VR hand position instead of the mouse, and skips the base
 * per-frame update in VR mode. MoveAccordingToSelectedAxis is called each frame while a handle is
 * grabbed. On the first frame of a grab it records the selected axis, a drag plane, the start hand
 * point and the start position. For rotation handles it also creates a parent object at the
 * gizmo's position and reparents the gizmo under it. On later frames it measures the hand's offset
 * from the start point and either translates the gizmo along one local axis or rotates that
 * parent. Release ends the interaction through SetFalse.
 */
using AdvancedGizmo;
using Script.Premises;
using UnityEngine;

namespace Script.Interaction.Gizmo
{
    public class VsGizmo : global::AdvancedGizmo.Gizmo
    {
        protected override void LateUpdate()
        {
            if (VSPlayer.Instance.IsVRMode())
            {
                return;
            }

            base.LateUpdate();
        }

        /// <summary>
        /// Declared with new, so it runs only when called through a VsGizmo reference, as
        /// VsGizmoPart does; a call through a Gizmo reference reaches the base Release.
        /// </summary>
        new public void Release()
        {
            this.SetFalse();
        }

        /// <summary>
        /// Move the gizmo according to selected axis.
        /// </summary>
        /// <param name="axis"></param> The selected gizmo axis.
        /// <param name="handTr"></param> The transform of the selecting hand.
        /// <param name="isFirstFrame"></param> Is the function call the first frame of the selection.
        public void MoveAccordingToSelectedAxis(GizmoAxis axis, Transform handTr, bool isFirstFrame)
        {
            var hitPoint = handTr.position;
            Transform gizmoTr = transform;

            if (isFirstFrame)
            {
                dragplane = new Plane();

                // Translation handles get a drag plane through the gizmo's position. Rotation
                // handles also store the negated local axis as rotationAxis and set rotating.
                switch (axis)
                {
                    case GizmoAxis.AxisDirZ:
                        this.selectedAxis = GizmoAxis.AxisDirZ;
                        this.dragplane.SetNormalAndPosition(gizmoTr.up, gizmoTr.position);
                        break;
                    case GizmoAxis.AxisDirX:
                        this.selectedAxis = GizmoAxis.AxisDirX;
                        this.dragplane.SetNormalAndPosition(gizmoTr.forward, gizmoTr.position);
                        break;
                    case GizmoAxis.AxisDirY:
                        this.selectedAxis = GizmoAxis.AxisDirY;
                        this.dragplane.SetNormalAndPosition(gizmoTr.up, gizmoTr.position);
                        break;
                    case GizmoAxis.AxisBackX:
                        this.selectedAxis = GizmoAxis.AxisBackX;
                        this.dragplane.SetNormalAndPosition(gizmoTr.forward, gizmoTr.position);
                        break;
                    case GizmoAxis.AxisBackZ:
                        this.selectedAxis = GizmoAxis.AxisBackZ;
                        this.dragplane.SetNormalAndPosition(gizmoTr.up, gizmoTr.position);
                        break;
                    case GizmoAxis.AxisBackY:
                        this.selectedAxis = GizmoAxis.AxisBackY;
                        this.dragplane.SetNormalAndPosition(gizmoTr.right, gizmoTr.position);
                        break;
                    case GizmoAxis.AxisRotLook:
                        this.selectedAxis = GizmoAxis.AxisRotLook;
                        this.rotationAxis = -gizmoTr.forward;
                        // lookHitPoint is the hand's offset from the gizmo with its component
                        // along the axis removed, which is the radius from the axis to the hand.
                        // With the hand at offset (1, 0, 2) and forward (0, 0, 1), it is (1, 0,
                        // 0).
                        this.lookHitPoint = hitPoint - gizmoTr.position - Vector3.Project((hitPoint - gizmoTr.position), gizmoTr.forward);
                        this.dragplane.SetNormalAndPosition(this.lookHitPoint, hitPoint);
                        this.rotating = true;
                        break;
                    case GizmoAxis.AxisRotUp:
                        this.selectedAxis = GizmoAxis.AxisRotUp;
                        this.rotationAxis = -gizmoTr.up;
                        this.lookHitPoint = hitPoint - gizmoTr.position - Vector3.Project((hitPoint - gizmoTr.position), gizmoTr.up);
                        this.dragplane.SetNormalAndPosition(this.lookHitPoint, hitPoint);
                        this.rotating = true;
                        break;
                    case GizmoAxis.AxisRotRight:
                        this.selectedAxis = GizmoAxis.AxisRotRight;
                        this.rotationAxis = -gizmoTr.right;
                        this.lookHitPoint = hitPoint - gizmoTr.position - Vector3.Project((hitPoint - gizmoTr.position), gizmoTr.right);
                        this.dragplane.SetNormalAndPosition(this.lookHitPoint, hitPoint);
                        this.rotating = true;
                        break;
                    // An unrecognised axis returns before dragging is set, so this call moves
                    // nothing.
                    case GizmoAxis.None:
                        return;
                    default:
                        return;
                }

                if (this.rotating)
                {
                    // The new parent sits at the gizmo's position, so rotating it turns the gizmo
                    // about its own centre.
                    this.startDragRot = hitPoint;
                    this.rotationParent = new GameObject();
                    this.rotationParent.transform.position = this.transform.position;
                    this.transform.SetParent(this.rotationParent.transform);
                }

                this.startDrag = hitPoint;
                this.startPos = gizmoTr.position;

                // Also set for rotation handles; the translation switch below has no rotation
                // cases, so they are not translated.
                dragging = true;
            }

            if (this.dragging || this.rotating)
            {
                this.mousePos = hitPoint;

                Vector3 distance = hitPoint - startDrag;

                var projectedOnAxis = Vector3.zero;

                if (dragging)
                {
                    switch (this.selectedAxis)
                    {
                        case GizmoAxis.AxisDirZ:
                            projectedOnAxis = Vector3.Project(distance, this.transform.right);
                            // The direction comes from the projection, but the length is the full
                            // hand offset. Moving the hand 0.3 along right and 0.4 sideways moves
                            // the gizmo 0.5 along right. A negative projection moves it backwards,
                            // and a zero projection leaves it at startPos.
                            this.transform.position = this.startPos + projectedOnAxis.normalized * (distance).magnitude;
                            break;
                        case GizmoAxis.AxisDirX:
                            projectedOnAxis = Vector3.Project(distance, this.transform.up);
                            this.transform.position = this.startPos + projectedOnAxis.normalized * (distance).magnitude;
                            break;
                        case GizmoAxis.AxisDirY:
                            projectedOnAxis = Vector3.Project(distance, this.transform.forward);
                            this.transform.position = this.startPos + projectedOnAxis.normalized * (distance).magnitude;
                            break;
                    }
                }

                if (this.rotating)
                {
                    // Measured from startDragRot each frame and assigned rather than accumulated,
                    // so the rotation is always relative to the pose at the start of the grab.
                    distance = this.mousePos - this.startDragRot;
                    var normal = Vector3.zero;

                    switch (this.selectedAxis)
                    {
                        case GizmoAxis.AxisRotLook:
                            // The hand's movement with its component along rotationAxis removed.
                            // Crossing it with lookHitPoint gives the axis to turn about, and the
                            // sign of that axis sets the direction.
                            projectedOnAxis = distance - Vector3.Project(distance, this.rotationAxis);
                            normal = Vector3.Cross(projectedOnAxis, this.lookHitPoint);
                            break;
                        case GizmoAxis.AxisRotUp:
                            projectedOnAxis = distance - Vector3.Project(distance, this.rotationAxis);
                            normal = Vector3.Cross(projectedOnAxis, this.lookHitPoint);
                            break;
                        case GizmoAxis.AxisRotRight:
                            projectedOnAxis = distance - Vector3.Project(distance, this.rotationAxis);
                            normal = Vector3.Cross(projectedOnAxis, this.lookHitPoint);
                            break;
                        case GizmoAxis.AxisRotScreen:
                            normal = this.rotationAxis;
                            projectedOnAxis = distance;
                            this.rotationAxis = Vector3.Cross(distance, this.lookCamera);
                            break;
                    }

                    // Arc length over sphereRadius is the angle in radians, and 57.29578 (180/π)
                    // converts it to the degrees AngleAxis expects. A 0.1 move on a 0.5 radius
                    // gives 0.2 rad, about 11.46°, which is applied negated.
                    Quaternion rotation = Quaternion.AngleAxis(-1 * (57.29578f * projectedOnAxis.magnitude / this.sphereRadius), normal);
                    this.rotationParent.transform.rotation = rotation;
                }
            }
        }
    }
}
