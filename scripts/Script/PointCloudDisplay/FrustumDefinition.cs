using UnityEngine;

namespace Script.PointCloudDisplay
{
    public interface FrustumDefinition
    {
        public double ComputeScoreFast(ScorableNodeData node, ScoringFields scoring);

        public double ComputeScoreSimpleVersion(ScorableNodeData scorableNodeData, ScoringFields scoringFields);
        
        public double ComputeScoreSimpleVersionRevisited(ScorableNodeData scorableNodeData);

        public double ComputeScoreOld(ScorableNodeData scorableNodeData, ScoringFields scoringFields);

        public (bool inSphere, bool inFrustum) TestSphere(ScorableNodeData data);

        public bool TestBox(Bounds bounds);

        public FrustumDefinition WithBackup(float newBackup);

        public FrustumDefinition Transformed(Matrix4x4? matrix);

        /// <summary>
        /// Draw the frustum in raycast style
        /// </summary>
        /// <param name="originalColor"></param>
        /// <param name="backColor"></param>
        public void Draw(Color originalColor, Color backColor);

        /// <summary>
        /// Draw the frustum in frame using GL
        /// </summary>
        /// <param name="lineMat"></param>
        /// <param name="near"></param>
        /// <param name="far"></param>
        public void DrawInGame(Material lineMat, float near = 0.2f, float far = 15);

        public static FrustumDefinition Create(Camera cam, float backup)
        {
            // A camera rendering to both eyes gets the VR frustum, with the backup applied
            // afterwards.
            if (cam.stereoTargetEye == StereoTargetEyeMask.Both)
            {
                return new FrustumDefinitionVR(cam).WithBackup(backup);
            }
            return new FrustumDefinitionDesktop(cam, backup);
        }

        protected static int CamPixelWidth(Camera cam)
        {
            return cam.pixelWidth;
        }
        protected static int LightPixelWidth(Light light)
        {
            // The width is the light's custom shadow resolution. It is 0 when none is set, so the
            // screen width is used instead to keep the pixel-angle terms valid.
            return light.shadowCustomResolution > 0 ? light.shadowCustomResolution : Screen.width;
        }
    }
}
