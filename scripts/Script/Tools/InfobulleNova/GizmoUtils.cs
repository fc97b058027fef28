/*
 * Measures depth along the current camera's forward axis and derives the object-to-miniature size
 * ratio from it.
 */
using UnityEngine;

namespace Script.Tools.InfobulleNova
{
    public static class GizmoUtils
    {
        public static float GetProjectedZDistanceFromCameraToObject(Transform objectTransform)
        {
            var cameraDesktopTransform  = VSPlayer.Instance.GetCurrentCameraTransform();
            var pointA = cameraDesktopTransform.position;
            // This is the magnitude of the projection, so the result is never negative.
            return Vector3.Project(objectTransform.position - pointA, cameraDesktopTransform.forward).magnitude;
        }
        
        
        public static float CalculateThalesFactor(ObjectController objectController, GameObject gizmoMiniature)
        {
            var objectDistance = GetProjectedZDistanceFromCameraToObject(objectController.transform);
            var miniatureDistance = GetProjectedZDistanceFromCameraToObject(gizmoMiniature.transform);
            // An object at 8 m and a miniature at 2 m give 4.
            return objectDistance / miniatureDistance;
        }
    }
}
