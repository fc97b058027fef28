// Stand-in for AdvancedGizmo.Gizmo (gizmo asset, not here): the move/rotate gizmo whose drag state
// (selected axis, drag plane, start points, rotation parent) the project's VsGizmo drives by hand.
// The mouse-driven drag of the base LateUpdate needs screen input, which is not here, so it does
// nothing. Release ends a drag and puts the gizmo back out of its rotation parent.
using UnityEngine;

namespace AdvancedGizmo
{
    public class Gizmo : MonoBehaviour
    {
        public enum GizmoAxis
        {
            None,
            AxisDirX,
            AxisDirY,
            AxisDirZ,
            AxisBackX,
            AxisBackY,
            AxisBackZ,
            AxisRotLook,
            AxisRotUp,
            AxisRotRight,
            AxisRotScreen
        }

        public float sphereRadius = 0.5f;

        protected GizmoAxis selectedAxis = GizmoAxis.None;
        protected Plane dragplane;
        protected bool dragging;
        protected bool rotating;
        protected Vector3 startDrag;
        protected Vector3 startDragRot;
        protected Vector3 startPos;
        protected Vector3 mousePos;
        protected Vector3 rotationAxis;
        protected Vector3 lookHitPoint;
        protected Vector3 lookCamera;
        protected GameObject rotationParent;

        protected virtual void LateUpdate() { }

        public void Release() => SetFalse();

        protected void SetFalse()
        {
            if (rotationParent)
            {
                transform.SetParent(null);
                Destroy(rotationParent);
                rotationParent = null;
            }

            dragging = false;
            rotating = false;
            selectedAxis = GizmoAxis.None;
        }
    }
}
