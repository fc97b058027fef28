using System;
using System.Collections.Generic;
using VS.Interaction;
using UnityEngine;

namespace Script.Util.VsMathematics
{
    public static class MathematicsUtils {
        public const char MICRO = 'µ';

        public static float GetFactorProportionalToDistanceBetweenCameraAndObjectForSmoothDisplay(Transform cameraTransform, Transform targetToGetDistanceToPlayerFrom, float xDistanceMin, float xDistanceMax, float yScaleMin, float yScaleMax) {
            return GetFactorProportionalToDistanceBetweenCameraAndObjectForSmoothDisplay(cameraTransform, targetToGetDistanceToPlayerFrom.position, xDistanceMin, xDistanceMax, yScaleMin, yScaleMax);
        }
    
        /// <summary>
        /// Calcul un Scale en fonction de la position de la camera
        /// </summary>
        /// <returns>factor</returns>
        public static float GetFactorProportionalToDistanceBetweenCameraAndObjectForSmoothDisplay(Transform cameraTransform, Vector3 positionToGetDistanceToPlayerFrom, float xDistanceMin, float xDistanceMax, float yScaleMin, float yScaleMax) {
            // The distance is clamped to the range [xDistanceMin, xDistanceMax]. Equal bounds make
            // the division below by zero.
            var distX = Mathf.Clamp(Vector3.Distance(cameraTransform.position,
                positionToGetDistanceToPlayerFrom), xDistanceMin, xDistanceMax);

            var factor = ((yScaleMax - yScaleMin) / (xDistanceMax - xDistanceMin));
            // Returns the minimum scale plus the clamped distance offset times the slope. With
            // distance bounds 1..11 and scale 0..2, the slope is 0.2: a distance of 5 gives 0.8,
            // and 20 clamps to 11 and gives 2.0.
            return yScaleMin + (distX - xDistanceMin) * factor;
        }
        
        public static float SlopeCalc(Vector2 from, Vector2 to) {
            // Equal x values give an infinite slope, or NaN when both points are identical.
            return (to.y - from.y) / (to.x - from.x);
        }

        /// <summary>
        /// Supprime les points de variation entre les points inséré
        /// </summary>
        public static List<Vector2> PointsBetweenVariationsCleaner(List<Vector2> pList) {
            // Collinear middle points are collected first and removed after the loop, so every
            // slope is measured against the original neighbours. (0,0),(1,1),(2,2) loses (1,1).
            // The list is modified in place, and lists with fewer than three points come back
            // unchanged.
            var listParasites = new List<Vector2>();
            for (int i = 0; i < pList.Count; i++) {
                if (i == 0 || i == pList.Count - 1) //pas les premiers et derniers
                    continue;
                var previousPoint = pList[i - 1];
                var currentPoint = pList[i];
                var nextPoint = pList[i + 1];

                var slope1 = SlopeCalc(previousPoint, currentPoint);
                var slope2 = SlopeCalc(currentPoint, nextPoint);

                if (Math.Abs(slope1 - slope2) < 0.00001) {
                    listParasites.Add(pList[i]);
                }
            }

            foreach (var listParasite in listParasites) {
                pList.Remove(listParasite);
            }

            return pList;
        }

        /// <summary>
        /// returns Vector3.negativeInfinity if lineDirection and planeNormal are perpendicular, there is no intersection.
        /// </summary>
        public static Vector3 IntersectionLinePlane(Vector3 linePoint, Vector3 lineDirection, Vector3 planeNormal, Vector3 planePoint) {
            // Despite its name this is the denominator, and both dot products use -planeNormal so
            // the signs cancel. Example: point (0,5,0), direction (0,-1,0), plane y=0 gives t=5
            // and the origin. Negative t is allowed, so the hit may lie behind linePoint.
            float dotNumerator = Vector3.Dot(lineDirection, -planeNormal);
            // Only an exactly zero dot product counts as parallel. Nearly parallel lines return
            // very distant points.
            if (dotNumerator == 0)
                return Vector3.negativeInfinity;
            else
                return linePoint + lineDirection * Vector3.Dot(planePoint - linePoint, -planeNormal) / dotNumerator;
        }

        /// <summary>
        /// returns Vector3.negativeInfinity if there is no hand, or if the ray and planeNormal are perpendicular, there is no intersection.
        /// </summary>
        public static Vector3 IntersectionHandRaycastPlane(VSHand handWithRaycast,Vector3 planeNormal, Vector3 planePoint) {
            if (!handWithRaycast) {
                return Vector3.negativeInfinity;
            }
            
            var handTransform = handWithRaycast.transform;
            // RayDirection is treated as local to the hand. TransformVector includes scale, so the
            // result is normalized.
            var direction = handTransform.TransformVector(handWithRaycast.RaycastForUI.RayDirection).normalized;
            
            return IntersectionLinePlane(handTransform.position, direction, planeNormal, planePoint);
        }
        
        /// <summary>
        /// Corner cXYZ sits at pr = (X, Y, Z), each 0 or 1. Lerp clamps, so pr components outside
        /// 0..1 stick to the box faces. pr = (0.5, 0.5, 0.5) gives the average of the eight
        /// corners.
        /// </summary>
        public static Vector3 ComputeTrilinearInterpolation(Vector3 pr, Vector3 c000, Vector3 c100, Vector3 c110, Vector3 c010, Vector3 c001, Vector3 c101, Vector3 c111, Vector3 c011) {
            // https://www.scratchapixel.com/images/upload/distancesdk/intgridbox.png
            var c00 = Vector3.Lerp(c000, c100, pr.x);
            var c01 = Vector3.Lerp(c001, c101, pr.x);
            var c10 = Vector3.Lerp(c010, c110, pr.x);
            var c11 = Vector3.Lerp(c011, c111, pr.x);

            var c0 = Vector3.Lerp(c00, c10, pr.y);
            var c1 = Vector3.Lerp(c01, c11, pr.y);

            return Vector3.Lerp(c0, c1, pr.z);
        }
    }
}
