/*
 * Builds a perspective frustum from a camera, a spot light, or a raw pose and projection matrix,
 * and uses it to cull and score point-cloud nodes and to draw debug outlines. Each instance keeps
 * two poses: the original one at the source position, and a backed-up one moved back along forward
 * by a backup distance. Each pose has its own set of planes. TestSphere, TestBox and
 * ComputeScoreFast work against the backed-up planes and position, while the other score methods
 * hand this frustum to PointCloudScoring. All fields except percentageOfScreenWidthBeforeCull are
 * readonly, so WithBackup and Transformed return new copies made by the copy constructor.
 */
using System;
using JetBrains.Annotations;
using Script.General.Managers;
using UnityEngine;
using Plane = UnityEngine.Plane;

namespace Script.PointCloudDisplay
{
    public struct FrustumDefinitionDesktop : FrustumDefinition
    {
        private readonly Vector3 position;
        private readonly float aspect;
        public Vector3 ActualPosition => position;

        /// <summary>
        /// Cosine and tangent of half the horizontal field of view, in radians.
        /// </summary>
        public readonly double fovCos;
        public readonly double fovTan;
        /// <summary>
        /// Backed-up pose built by Matrix4x4.LookAt, which maps frustum-local points to world
        /// space. TestSphere, TestBox, the viewport mapping and the non-original drawing use this
        /// pose.
        /// </summary>
        private readonly Matrix4x4 view;
        private readonly Matrix4x4 originalView;
        private readonly Matrix4x4 projection;
        public readonly Vector3 forward;
        public readonly double pixelSizeTan;
        public readonly double oldPixelSizeTan;

        /// <summary>
        /// Frustum planes before any pose is applied; mainPlanes and backPlanes are these planes
        /// moved by originalView and view respectively.
        /// </summary>
        private readonly Plane[] basePlanes;
        private readonly Plane[] mainPlanes;
        private readonly Plane[] backPlanes;
        private readonly float fovVertical;
        public readonly Vector3 adjustedPosition;
        /// <summary>
        /// Four corner directions at depth 1, so scaling a corner by a distance gives the corner at
        /// that depth.
        /// </summary>
        private readonly Vector3[] frustumCorners;
        /// <summary>
        /// Screen width in pixels scaled by the global PercentageScreenResForScoring setting; a
        /// copy keeps the source's value.
        /// </summary>
        public float percentageOfScreenWidthBeforeCull;

        public FrustumDefinitionDesktop(Camera cam, float backup) : this(
            FrustumDefinition.CamPixelWidth(cam),
            backup,
            cam.transform.localToWorldMatrix,
            cam.projectionMatrix,
            cam.aspect,
            cam.fieldOfView
        )
        { }

        /// <summary>
        /// A spot light is treated as a square frustum: aspect 1, the spot angle as vertical field
        /// of view, and a width from LightPixelWidth.
        /// </summary>
        public FrustumDefinitionDesktop(Light light, float backup) : this(
            FrustumDefinition.LightPixelWidth(light),
            backup,
            light.transform.localToWorldMatrix,
            GetLightProjectionMatrix(light),
            1,
            light.spotAngle
        )
        { }

        /// <summary>
        /// The projection spans from the shadow near plane to the light range. The light's pose is
        /// applied later by the constructor.
        /// </summary>
        private static Matrix4x4 GetLightProjectionMatrix(Light light)
        {
            return Matrix4x4.Perspective(light.spotAngle, 1f, light.shadowNearPlane, light.range);
        }

        /// <summary>
        /// Create frustum
        /// </summary>
        /// <param name="screeWidth"></param>
        /// <param name="backup"></param>
        /// <param name="transform"></param>
        /// <param name="projMtx"></param>
        /// <param name="camAspect"></param>
        /// <param name="fovVert"></param>
        public FrustumDefinitionDesktop(int screeWidth, float backup, Transform transform, Matrix4x4 projMtx, float camAspect, float fovVert) : this(screeWidth, backup, transform.localToWorldMatrix, projMtx, camAspect, fovVert)
        {
        }

        internal FrustumDefinitionDesktop(int screeWidth, float backup, Matrix4x4 camView, Matrix4x4 projMtx, float camAspect, float fovVert, bool fromVr = false)
        {
            // The transform's local-to-world matrix gives the up vector, forward vector and
            // position; forward is negated for VR-supplied matrices.
            var up = ( camView.MultiplyVector(Vector3.up));
            forward = camView.MultiplyVector(fromVr? -Vector3.forward :Vector3.forward);
            position = camView.MultiplyPoint(Vector3.zero);
            projection = projMtx;

            //Special Backed Up View matrix
            adjustedPosition = position - forward * backup;
            // Backing up moves only the apex, so objects just behind the real position still pass
            // the back-plane tests.
            view = Matrix4x4.LookAt(adjustedPosition, adjustedPosition+ forward, up);
            
            //Original View matrix
            originalView = Matrix4x4.LookAt(position, position+ forward, up);

            aspect = camAspect;
            
            //extract frustum
            basePlanes = GeometryUtility.CalculateFrustumPlanes(projMtx * halfTurnAroundY);
            // The main planes use the original pose, and the back planes use the backed-up one.
            mainPlanes = TransformPlanes(basePlanes, originalView);
            backPlanes = TransformPlanes(basePlanes, view);

            //Projection calcs
            fovVertical = fovVert;
            
            
            // horAngle is half the horizontal field of view in radians. Dividing it by half the
            // pixel width gives the angle one pixel covers. For example, 60° vertical at aspect
            // 16/9 is about 91.5° horizontal, so the half angle is 0.798 rad, and 0.798 / 960 is
            // about 0.000832 for a 1920-pixel width.
            double horAngle = Camera.VerticalToHorizontalFieldOfView(fovVertical, aspect) * Mathf.Deg2Rad / 2;
            double angPerPixel = horAngle / (screeWidth / 2f);
            pixelSizeTan = Math.Tan(angPerPixel);
            // A second estimate that scales the half vertical angle by aspect instead of
            // converting it, then halves the tangent; with the numbers above it gives about
            // 0.000242.
            oldPixelSizeTan = Math.Tan(fovVertical * Mathf.Deg2Rad / 2 * aspect / screeWidth ) / 2;
            fovCos = Math.Cos(horAngle);
            fovTan = Math.Tan(horAngle);

            frustumCorners = CornersAt1(fovVertical, aspect);
            viewInverted = view.inverse;

            percentageOfScreenWidthBeforeCull = screeWidth * GlobalManager.Instance.PercentageScreenResForScoring;
        }

        /// <summary>
        /// Copy a given frustum with a given transform
        /// </summary>
        /// <param name="backup"></param>
        /// <param name="other"></param>
        /// <param name="transform"></param>
        internal FrustumDefinitionDesktop(FrustumDefinitionDesktop other, float backup, Matrix4x4? transform = null)
        {
            // A null transform means identity, so WithBackup keeps the pose and only changes the
            // backup.
            Matrix4x4 mtx = transform??Matrix4x4.identity;
            
            forward = mtx.MultiplyVector(other.forward);
            position = mtx.MultiplyPoint(other.position);
            projection = other.projection;

            //Special Backed Up View matrix
            adjustedPosition = position - mtx.MultiplyVector(other.forward * backup);
            // Both poses here are rebuilt with world up, so any roll in the source's up vector is
            // not carried over.
            view = Matrix4x4.LookAt(adjustedPosition, adjustedPosition + forward, Vector3.up);
            frustumCorners = other.frustumCorners;

            //Original View matrix
            originalView = Matrix4x4.LookAt(position, position + forward, Vector3.up);

            pixelSizeTan = other.pixelSizeTan;
            oldPixelSizeTan = other.oldPixelSizeTan;
            fovVertical = other.fovVertical;
            basePlanes = other.basePlanes;
            // The planes come from the source's own matrices moved by mtx, not from the view and
            // originalView rebuilt above.
            mainPlanes = TransformPlanes(basePlanes, mtx * other.originalView);
            backPlanes = TransformPlanes(basePlanes, mtx * other.view);
            fovCos = other.fovCos;
            fovTan = other.fovTan;
            aspect = other.aspect;

            viewInverted = view.inverse;
            
            percentageOfScreenWidthBeforeCull = other.percentageOfScreenWidthBeforeCull;

        }
        


        /// <summary>
        /// Assumes exactly six planes, the count GeometryUtility.CalculateFrustumPlanes returns.
        /// </summary>
        private static Plane[] TransformPlanes(Plane[] original, Matrix4x4 mtx)
        {
            Plane[] result = new Plane[6];
            for (int i = 0; i < 6; i++)
                result[i] = mtx.TransformPlane(original[i]);
            return result;
        }

        /// <summary>
        /// The backup is measured from the unbacked position, so it replaces the earlier backup
        /// rather than adding to it.
        /// </summary>
        public FrustumDefinition WithBackup(float newBackup)
        {
            return new FrustumDefinitionDesktop(this, newBackup);
        }

        /// <summary>
        /// A backup of 0 puts adjustedPosition at the transformed position.
        /// </summary>
        public FrustumDefinition Transformed(Matrix4x4? matrix)
        {
            return new FrustumDefinitionDesktop(this, 0, matrix);
        }

        public double ComputeScoreSimpleVersionRevisited(ScorableNodeData scorableNodeData)
        {
            return PointCloudScoring.ComputeScoreSimpleVersionRevisited(scorableNodeData, this);
        }
        public double ComputeScoreSimpleVersion(ScorableNodeData scorableNodeData, ScoringFields scoringFields)
        {
            return PointCloudScoring.ComputeScoreSimpleVersion(scorableNodeData, scoringFields, this);
        }

        public double ComputeScoreOld(ScorableNodeData scorableNodeData, ScoringFields scoringFields)
        {
            return PointCloudScoring.ComputeScoreOld(scorableNodeData, scoringFields, this);
        }

        /// <summary>
        /// Returns -1 for nodes beyond the frustum cutoff distance. Otherwise it returns a distance
        /// falloff scaled by a region multiplier and a per-depth multiplier.
        /// </summary>
        public double ComputeScoreFast(ScorableNodeData node, ScoringFields scoring)
        {
            // The first tuple element is true when the center passes every plane test. The second
            // is true when the sphere straddles a side plane.
            var (frustumIntersect, sphereIntersect) = TestSphere(node);

            var frustumCenter = adjustedPosition;
            var radius = node.halfSide;
            var nodeCenter = node.boundsCenter;

            var distance = Vector3.Distance(frustumCenter, nodeCenter);
            var settings = scoring.settings;
            var userParams = settings.userParams;


            // This is the distance at which a node's granularity spans one pixel; for example,
            // 0.01 / 0.000832 is about 12 m.
            var distAtScreenSize = node.granularity / pixelSizeTan;

            var dirDiff = (nodeCenter - frustumCenter).normalized;
            var targetGranularity = userParams.targetGranularity;
            var targetGranularityAround = userParams.aroundGranularity * targetGranularity;

            var userFrustumCuttof = userParams.frustumCutoff;
            var userSphereCutoff = userParams.sphereCutoff;

            if (distance > distAtScreenSize * userFrustumCuttof) return -1;

            var min = -radius;

            double maxGranularity, cutoffThreshold, multiplierScore;

            if (frustumIntersect)
            {
                maxGranularity = targetGranularity; //Max size is granularity

                var dirDot = Vector3.Dot(forward, dirDiff);

                // This maps the alignment with forward onto a quarter circle: a dot of 1 gives 1,
                // 0.5 gives about 0.866, and 0 gives 0.
                var dotFactor = CircularEaseOut(dirDot);
                cutoffThreshold = userFrustumCuttof;


                // Screen-space overlap area weighted by how directly the node lies along forward.
                multiplierScore = dotFactor * Overlap(node, scoring.visitor, scoring.cornerBuffer);
            }
            else if (sphereIntersect)
            {
                maxGranularity = targetGranularityAround;
                cutoffThreshold = userSphereCutoff;

                multiplierScore = userParams.sphereMultiplier;
            }
            else
            {
                // Nodes outside both tests get the same values as the sphere branch.
                maxGranularity = targetGranularityAround;
                cutoffThreshold = userSphereCutoff;
                multiplierScore = userParams.sphereMultiplier;
            }

            // Distance at which the node would reach the target granularity, pulled in by its
            // radius.
            var fastDistance = distAtScreenSize * maxGranularity - radius;

            // Distances are measured from adjustedPosition, so the backup is added back.
            fastDistance += settings.backupFrustumMeters;

            var nodeUp = new Vector3(dirDiff.x, 0, dirDiff.z).normalized;
            var lookingAtNode = Vector3.Dot(nodeUp, dirDiff);
            // lookingAtNode is the cosine of the elevation toward the node. Straight above or
            // below gives 0, which selects nadirDistance, and a horizontal direction keeps
            // fastDistance. A vertical dirDiff normalizes to zero and also gives nadirDistance.
            fastDistance = DLerp(userParams.nadirDistance, fastDistance, lookingAtNode);

            // The falloff end is never before fastDistance. For example, fastDistance 10, radius 1
            // and cutoff 1.5 give (10 + 2) * 1.5 = 18.
            var falloffEnd = Math.Max((fastDistance + radius * 2f) * cutoffThreshold, fastDistance);

            var distanceScore = ScoringHelperTypes.ParameterizedDoubleFalloff(distance, min, fastDistance, falloffEnd);
            return distanceScore * multiplierScore * scoring.depthMultiplier[node.depth];
        }

        /// <summary>
        /// visitor and cornerBuffer are caller-owned scratch that this call overwrites. The result
        /// is the x by y area of the overlap bounds.
        /// </summary>
        public double Overlap(ScorableNodeData data, RvBox visitor, Vector3[] cornerBuffer)
        {
            data.ToBoundingBox(visitor);
            Extensions.getOverlapNear(this, visitor, out Bounds bounds, cornerBuffer);
            return bounds.size.x * bounds.size.y;
        }


        /// <summary>
        /// Unclamped linear interpolation in double precision.
        /// </summary>
        private static double DLerp(double a, double b, float t)
        {
            return a + (b - a) * t;
        }
        
        private static double CircularEaseOut(double t)
        {
            return Math.Sqrt(1 - (t - 1) * (t - 1));
        }

        /// <summary>
        /// MultiplyPoint divides by w, and the result maps from -1..1 to 0..1 in x and y, using the
        /// backed-up pose.
        /// </summary>
        public Vector2 WorldToViewportPoint(Vector3 point)
        {
            var v4 = (Vector4)((projection*viewInverted).MultiplyPoint(point));


            return Vector2.one * 0.5f + (Vector2)v4/2;
        }


        /// <summary>
        /// Draws twelve edges per frustum as GL lines in world space. The caller must have set a
        /// material pass first. The Debug.DrawLine calls use the corners without T, so they stay in
        /// local coordinates.
        /// </summary>
        internal void DrawInGame(float near, float far, bool original, Color color)
        {
            var viewMatrix = original? originalView:view;

            Vector3 T(Vector3 v)
            {
                return viewMatrix.MultiplyPoint(v);
            }

            GL.PushMatrix();
            GL.Begin(GL.LINES);
            for (int i = 0; i < 4; i++)
            {
                // j wraps around, so corner 3 links back to corner 0 and closes the rectangle.
                var j = (i + 1) % 4;

                //Near and far
                GL.Vertex(T(frustumCorners[i] * near));
                GL.Vertex(T(frustumCorners[i] * far));
                
                //near and far sides
                GL.Vertex(T(frustumCorners[i] * near));
                GL.Vertex(T(frustumCorners[j] * near));
                //near and far sides
                GL.Vertex(T(frustumCorners[i] * far));
                GL.Vertex(T(frustumCorners[j] * far));

                Debug.DrawLine(frustumCorners[i] * near, frustumCorners[i] * far, color);
                Debug.DrawLine(frustumCorners[i] * near, frustumCorners[j] * near, color);
                Debug.DrawLine(frustumCorners[i] * far, frustumCorners[j] * far, color);
                
            }
            GL.End();

            // The Push/Pop pair restores the GL matrix state for later drawing.
            GL.PopMatrix();
        }

        //Normal debug draw
        internal void DebugDraw(float near, float far, bool original, Color color)
        {
            var l2w = original?originalView:view;

            Vector3 T(Vector3 v)
            {
                return l2w.MultiplyPoint(v);
            }

            for (int i = 0; i < 4; i++)
            {
                var j = (i + 1) % 4;

                //Near and far
                Debug.DrawLine(T(frustumCorners[i] * near), T(frustumCorners[i] * far), color);
                
                //near and far sides
                Debug.DrawLine(T(frustumCorners[i] * near),T( frustumCorners[j] * near), color);
                //near and far sides
                Debug.DrawLine(T(frustumCorners[i] * far), T(frustumCorners[j] * far), color);
                
            }
        }

        /// <summary>
        /// The backed-up frustum is drawn first, then the original, both from 0.2 to 15 units.
        /// </summary>
        public void Draw(Color originalColor, Color backColor)
        {
            DebugDraw(0.2f, 15, false, backColor);
            DebugDraw(0.2f, 15, true, originalColor);
        }

        public void DrawInGame([NotNull] Material lineMat, float near = 0.2f, float far = 15)
        {
            // SetPass must come before the GL calls, which draw the backed-up frustum in blue and
            // the original in white.
            lineMat.SetPass(0);

            DrawInGame(near, far, false, Color.blue);
            DrawInGame(near, far, true, Color.white);
        }

        /// <summary>
        /// Expects eight points, with near corners at 0–3 and far corners at 4–7, and emits twelve
        /// edges. The caller must already be inside GL.Begin(GL.LINES).
        /// </summary>
        private static void Draw(Vector3[] def, Color color)
        {
            GL.Color(color);
            for (int i = 0; i < 4; i++)
            {
                GL.Vertex(def[i]);
                GL.Vertex(def[i + 4]);
                GL.Vertex(def[i]);
                GL.Vertex(def[(i + 1) % 4]);
                GL.Vertex(def[i + 4]);
                GL.Vertex(def[(i + 1) % 4 + 4]);
            }
        }

        /// <summary>
        /// The half horizontal angle is taken as half the vertical angle times aspect, which is
        /// linear in angle. For 60° at aspect 1, both edges are tan 30°, about 0.577. The corners
        /// go around the rectangle in order, so neighbouring indices share an edge.
        /// </summary>
        public static Vector3[] CornersAt1(float fovDegrees, float aspect)
        {
            //Steps:
            //Compute Half Vertical and Horizontal FOV
            //Set Distance to 1
            float halfVerticalFOV = fovDegrees / 2;
            float halfHorizontalFOV = halfVerticalFOV * aspect;
            float wEdge = Mathf.Tan(halfVerticalFOV * Mathf.Deg2Rad);
            float hEdge = Mathf.Tan(halfHorizontalFOV * Mathf.Deg2Rad);
            return new[]
            {
                new Vector3(hEdge, wEdge, 1),
                new Vector3(-hEdge, wEdge, 1),
                new Vector3(-hEdge, -wEdge, 1),
                new Vector3(hEdge, -wEdge, 1)
            };
        }

        public void DrawPlanes(float length = 10)
        {
            DrawPlanes(mainPlanes, view, length);
        }

        /// <summary>
        /// There are six anchor and colour pairs, so frustumPlanes must hold at most six planes.
        /// Each ray draws the negated normal.
        /// </summary>
        public static void DrawPlanes(Plane[] frustumPlanes, Matrix4x4 l2W, float length = 10)
        {
            var halfLength = length * 0.5f;
            var colors = new(Vector3, Color)[]
            {
                (new Vector3(halfLength, 0, 0), Color.red),
                (new Vector3(-halfLength, 0, 0), Color.magenta),
                (new Vector3(0, -halfLength, 0), Color.green),
                (new Vector3(0, halfLength, 0), Color.yellow),
                (new Vector3(0, 0, 0), Color.blue),
                (new Vector3(0, 0, 1), Color.cyan)
            };

            for (int i = 0; i < frustumPlanes.Length; i++)
            { 
                var plane = frustumPlanes[i];
                var normal = -plane.normal;
                var (center, color) = colors[i];
                var linePosition = l2W.MultiplyPoint(center);
                Debug.DrawRay(linePosition, normal, Color.white);
                Debug.DrawRay(linePosition + normal*1.5f, normal, color);
            }
        }

        /// <summary>
        /// The projection looks down -Z, so this half turn makes it face +Z, the forward axis of
        /// the LookAt poses the planes are later moved by.
        /// </summary>
        private static readonly Matrix4x4 halfTurnAroundY =  Matrix4x4.Rotate( Quaternion.Euler(0,180f,0));

        /// <summary>
        /// Planes 4 and 5 test only the center. Planes 0–3 cull a sphere lying fully behind any of
        /// them. For example, with radius 2, a distance of -2.5 culls the node, and a distance of
        /// 1.5 marks it as on an edge.
        /// </summary>
        public (bool inSphere, bool inFrustum) TestSphere(ScorableNodeData data) {
            var radius = data.SphereRadius;
            var pos = data.boundsCenter;
            var distanceLeft = backPlanes[4].GetDistanceToPoint(pos);
            var distanceRight = backPlanes[5].GetDistanceToPoint(pos);

            bool onEdge = false;
            
            if (distanceLeft < 0 || distanceRight < 0) {
                return (false,false);
            }

            for (int plane = 0; plane < 4; plane++) {
                var distance = backPlanes[plane].GetDistanceToPoint(pos);
                if (distance < -radius)
                    return (false, false);

                if (-radius <= distance && distance <= radius) {
                    onEdge = true;
                }
            }
            return (true, onEdge);
        }

        public bool TestBox(Bounds bounds)
        {
            // The box is tested against the backed-up planes.
            return  GeometryUtility.TestPlanesAABB(backPlanes, bounds);
        }

        /// <summary>
        /// Inverse of the backed-up pose; WorldToViewportPoint uses it.
        /// </summary>
        readonly Matrix4x4 viewInverted;
    }
}
