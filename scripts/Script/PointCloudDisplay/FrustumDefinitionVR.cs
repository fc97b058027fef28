/*
 * Treats a stereo camera as two desktop frusta, one per eye, built from the camera's per-eye view
 * and projection matrices. Each score method asks both eyes and keeps the larger value, and each
 * visibility test passes if either eye passes, so a node counts as seen when one eye sees it.
 * WithBackup and Transformed rebuild both eyes through the desktop copy constructor, and the draw
 * methods draw the two eyes separately.
 */
using System;
using Assets.Script.Util;
using UnityEngine;
namespace Script.PointCloudDisplay
{
   
    public struct FrustumDefinitionVR : FrustumDefinition
    {
        FrustumDefinitionDesktop left;
        FrustumDefinitionDesktop right;

        internal FrustumDefinitionVR(Camera camera)
        {
            // Pixel width, aspect and field of view are shared by both eyes; only the matrices
            // differ.
            var pixelWidth = FrustumDefinition.CamPixelWidth(camera);
            var aspect = camera.aspect;
            var fovDegrees = camera.fieldOfView;

            // The stereo view matrix maps world to eye space, so its inverse, the eye's pose in
            // world space, is what the desktop frustum takes; both eyes get a backup of 0.
            Matrix4x4 correctedView = camera.GetStereoViewMatrix(Camera.StereoscopicEye.Left);
            Matrix4x4 correctedProjection = camera.GetStereoProjectionMatrix(Camera.StereoscopicEye.Left);
            left = new FrustumDefinitionDesktop( 
                pixelWidth,
                0, 
                correctedView.inverse, 
            correctedProjection, 
            aspect, 
            fovDegrees,
            true
            );
            var rightCorrectedView = camera.GetStereoViewMatrix(Camera.StereoscopicEye.Right);
            Matrix4x4 rightCorrectedProjection = camera.GetStereoProjectionMatrix(Camera.StereoscopicEye.Right);
            right =          new FrustumDefinitionDesktop( 
                    pixelWidth,
                    0, 
                    rightCorrectedView.inverse, 
                    rightCorrectedProjection, 
                    aspect, 
                    fovDegrees,
                    true);
        }
        
      
   

        /// <summary>
        /// Larger of the two eye scores: with left 0.4 and right 0.7 the node gets 0.7, so a node
        /// visible to only one eye still gets that eye's score.
        /// </summary>
        public double ComputeScoreFast(ScorableNodeData node, ScoringFields scoring)
        {
            return Math.Max(left.ComputeScoreFast(node, scoring), right.ComputeScoreFast(node, scoring));
        }

        public double ComputeScoreSimpleVersion(ScorableNodeData node, ScoringFields scoring)
        {
            return Math.Max(left.ComputeScoreSimpleVersion(node, scoring), right.ComputeScoreSimpleVersion(node,scoring));
        }
        
        public double ComputeScoreSimpleVersionRevisited(ScorableNodeData node)
        {
            return Math.Max(left.ComputeScoreSimpleVersionRevisited(node), right.ComputeScoreSimpleVersionRevisited(node));
        }

        public double ComputeScoreOld(ScorableNodeData node, ScoringFields scoring)
        {
            return Math.Max(left.ComputeScoreOld(node, scoring), right.ComputeScoreOld(node, scoring));
        }


        /// <summary>
        /// First element is true if either eye's first result is, the second likewise;
        /// FrustumDebugger shows the node on the first and picks its colour by the second.
        /// </summary>
        public (bool inSphere, bool inFrustum) TestSphere(ScorableNodeData data)
        {
            var (leftOverlaps, leftInside) = left.TestSphere(data);
            var (rightOverlaps, rightInside) = right.TestSphere(data);
            return (leftOverlaps || rightOverlaps, leftInside || rightInside);
                
        }
        
        
        public bool TestBox(Bounds bounds) {
            return left.TestBox(bounds) || right.TestBox(bounds);
        }

        /// <summary>
        /// Both eyes keep their other settings and take the new backup distance.
        /// </summary>
        public FrustumDefinition WithBackup(float newBackup)
        {
            return new FrustumDefinitionVR()
            {
                left = new FrustumDefinitionDesktop(left, newBackup),
                right = new FrustumDefinitionDesktop(right, newBackup),
            };
        }

        /// <summary>
        /// Passes the optional matrix and a backup argument of 0 to the copy constructor for each
        /// eye.
        /// </summary>
        public FrustumDefinition Transformed(Matrix4x4? matrix)
        {
            return new FrustumDefinitionVR()
            {
                left = new FrustumDefinitionDesktop(left, 0, matrix),
                right = new FrustumDefinitionDesktop(right, 0, matrix),
            };
        }

        /// <summary>
        /// Both eyes are drawn in originalColor between 0.2 and 15 units.
        /// </summary>
        public void Draw(Color originalColor, Color backColor)
        {
            left.DebugDraw(0.2f, 15, false, originalColor);
            right.DebugDraw(0.2f, 15, false, originalColor);
        }

        /// <summary>
        /// Left eye is drawn green and right eye red, over the given near and far range.
        /// </summary>
        public void DrawInGame(Material lineMat, float near = 0.2f, float far = 15f)
        {
            left.DrawInGame(near, far, false, Color.green);
            right.DrawInGame(near, far, false, Color.red);
        }
    }
}
