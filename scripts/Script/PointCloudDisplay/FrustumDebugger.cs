/*
 * Draws octree node bounds in the Scene view to show which nodes a chosen frustum test selects,
 * from a component that can take on a camera's pose and lens. SetScoring stores the octree in
 * static fields shared by every instance. OnDrawGizmosSelected builds a frustum from fovDegrees,
 * aspect and screenWidth, walks the octree and draws the boxes of nodes at one depth that pass the
 * test. Create, or CopyCameraParams with GoToCamera, copies a camera's lens and pose, saving the
 * earlier pose once so CancelMove can restore it. Live instances are kept in a static set, and the
 * last one selected through the event system is passed on to the global scoring debug behavior.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Script.General.Managers;
using Script.PointCloudDisplay.Context;
using Assets.Script.Util;
using VS.Util;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Script.PointCloudDisplay
{
    public class FrustumDebugger : MonoBehaviour, ISelectHandler
    {
        public enum DebugMethods
        {
            Scores,
            ScoresOld,
            InFrustum,
            InFrustumPlanes,
            InFrustumPlanesSphere
        };

        /// <summary>
        /// Shared by all instances and null until SetScoring runs; box drawing is skipped while it
        /// is null.
        /// </summary>
        private static VSOctreeContextNode octreeRoot;


        private static VSOctreeContext octree;
        public float aspect;
        public int screenWidth;

        /// <summary>
        /// Must run before any boxes can be drawn, because it fills the shared root and octree that
        /// the gizmo walk reads.
        /// </summary>
        public static void SetScoring(
            [NotNull] PointCloudScoring scoring, [NotNull] VSOctreeContext oc)
        {
            octreeRoot = oc.GetRoot();
            octree = oc;
        }

        /// <summary>
        /// Filled by GetCurrentParams; its backupFrustumMeters value feeds CreateFrustum.
        /// </summary>
        public PointCloudManager.Parameters settings;

        public string Name
        {
            get => name;
            set => name = value;
        }

        public int depth = 5;
        public float fovDegrees = 90f;
        public DebugMethods debugMethod = DebugMethods.InFrustum;

        private FrustumDebugger()
        {
        }

        // Use this for initialization
        private void Start()
        {
            Initialize();
        }

        void Awake()
        {
            Initialize();
        }

        public void OnEnable()
        {
            Initialize();
        }

        public FrustumDebugger Create([NotNull] Camera cam)
        {
            Initialize();
            CopyCameraParams(cam);
            GoToCamera(cam);
            return this;
        }


        /// <summary>Initializes this instance.</summary>
        public void Initialize()
        {
            // The set ignores repeats, so the several calls from Awake, OnEnable, Start and Create
            // leave one entry per instance.
            debuggers.Add(this);
            GetCurrentParams();
        }


        private static HashSet<FrustumDebugger> debuggers = new HashSet<FrustumDebugger>();

        /// <summary>
        /// Prefers the parameters of the running point cloud manager, falls back to
        /// PointCloudManager.LoadParams, and leaves settings unchanged if both give null.
        /// </summary>
        private void GetCurrentParams()
        {
            if (CurrentPointCloudManager?.Params is { } pm)
            {
                settings = pm;
                return;
            }

            if (PointCloudManager.LoadParams() is { } p)
                settings = p;
        }


        [CanBeNull]
        static PointCloudManager CurrentPointCloudManager => GlobalManager.Instance.PointcloudManager;

        static bool EventAdded = false;

        /// <summary>
        /// Setting it also pushes the value to the global scoring debug behavior, so
        /// GlobalManager.Instance must exist whenever it is set.
        /// </summary>
        public static FrustumDebugger SelectedDebugger
        {
            get => _selectedDebugger;
            private set
            {
                _selectedDebugger = value;
                GlobalManager.Instance.ScoringDebugBehavior.SelectedDebugger = value;
            }
        }

        static FrustumDebugger _selectedDebugger;


        ~FrustumDebugger()
        {
            if (SelectedDebugger == this)
                SelectedDebugger = null;
            debuggers.Remove(this);
        }

        /// <summary>
        /// Disabling drops the instance from the set; OnEnable adds it back through Initialize.
        /// </summary>
        public void OnDisable()
        {
            debuggers.Remove(this);
        }


        private const float Near = 1f;
        private const float Far = 50f;


        public bool drawBoxes;
        public bool drawFrustum;

        public bool myFrustum;
        public bool drawPlanes;

        public void OnDrawGizmosSelected()
        {
            // The projection is rebuilt on every gizmo pass from the current fovDegrees and
            // aspect, so inspector edits show at once.
            var proj = Matrix4x4.Perspective(fovDegrees, aspect, Near, Far);

            FrustumDefinition frustum = CreateFrustum(proj);


            {
                var tr = transform;
                var worldToView = tr.worldToLocalMatrix;

                // Unity view space looks down negative Z while the transform faces positive Z, so
                // a 180 degree turn about Y lines the two up before projecting.
                var localToView = Matrix4x4.Rotate(Quaternion.Euler(0.0f, 180.0f, 0.0f));
                var worldToScreen = proj * localToView * worldToView;

                var planes = GeometryUtility.CalculateFrustumPlanes(worldToScreen);

                if (drawFrustum)
                {
                    frustum.Draw(Color.blue, Color.white);
                }

                // The frustum outline can be drawn without an octree; boxes need both drawBoxes
                // and a root set by SetScoring.
                if (!drawBoxes || octreeRoot == null) return;


                var eye = tr.position;
                var camDirectVect = tr.forward;

                // Half the field of view scaled by aspect: 90 degrees at aspect 1.5 gives 90 ×
                // 0.01745 × 1.5 × 0.5 ≈ 1.18 rad, so cos ≈ 0.38 and tan ≈ 2.41, which are computed
                // once and reused for every node.
                var fovRadians = fovDegrees * Mathf.Deg2Rad * aspect * 0.5f;
                var fovCos = Mathf.Cos(fovRadians);
                var fovTan = Mathf.Tan(fovRadians);
                var seen = 0;
                var drawn = 0;
                var now = AsyncUtil.Now;

                // One box object reused across all nodes by the InFrustumPlanes test.
                var visitor = new RvBox();

                new ScoringFields(settings, octree);

                // Each arm returns whether the node is shown and its colour; Scores and ScoresOld
                // have no arm and reach the default, which throws.
                Func<ScorableNodeData, (bool, Color)> draw = debugMethod switch
                {
                    DebugMethods.InFrustum => (data) =>
                    {
                        // The unit direction from the eye to the node centre, dotted with the view
                        // direction, gives the cosine of the angle between them, which
                        // TouchesFrustum takes along with the precomputed cos and tan.
                        var nodeDir = (data.boundsCenter - eye).normalized;
                        var alnDot = Vector3.Dot(nodeDir, camDirectVect);
                        return (
                            PointCloudScoring.TouchesFrustum(data, eye, camDirectVect, fovCos, fovTan, alnDot),
                            Color.cyan);
                    },
                    DebugMethods.InFrustumPlanes => (data) =>
                    {
                        data.ToBoundingBox(visitor);
                        var bounds = visitor.ToBounds(fixBounds: false);
                        return (frustum.TestBox(bounds), Color.yellow);
                    },
                    DebugMethods.InFrustumPlanesSphere => (data) =>
                    {
                        // Shown when the sphere test's first result is true, blue if the second is
                        // also true, otherwise green.
                        var (splits, inside) = frustum.TestSphere(data);
                        return (splits, inside ? Color.blue : Color.green);
                    },
                    _ => throw new ArgumentOutOfRangeException()
                };

                // The callback returns false at the target depth, after testing and drawing that
                // node, and true for every other node; seen counts each visited node, drawn only
                // those that passed.
                octreeRoot.Walk((node) =>
                {
                    seen++;
                    if (node.GetNode().GetDepth() == depth)
                    {
                        var (show, color) = draw(new ScorableNodeData(node));
                        if (show)
                        {
                            drawn++;
                            node.GetNode().DrawBoundingBox(color);
                        }

                        return false;
                    }

                    return true;
                });
                var duration = AsyncUtil.Now - now;
                // Logged on every gizmo redraw while selected, timed with AsyncUtil.Now.
                Debug.Log($"Drawn {drawn}/{seen} nodes in {duration.TotalMilliseconds} ms");
            }
        }

        /// <summary>
        /// Uses the component's own transform as the frustum's pose and
        /// settings.backupFrustumMeters as the backup distance.
        /// </summary>
        private FrustumDefinitionDesktop CreateFrustum(Matrix4x4 projMatrix)
        {
            return new FrustumDefinitionDesktop(
                screenWidth,
                settings.backupFrustumMeters,
                transform,
                projMatrix,
                aspect,
                fovDegrees
            );
        }


        /// <summary>
        /// Called by the event system when the object is selected; makes it the shared selection.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            SelectedDebugger = this;
        }


        /// <summary>
        /// Pose from before the first GoToCamera since the last CancelMove; null when nothing is
        /// saved.
        /// </summary>
        private Matrix4x4? savedPosition;

        public void GoToCamera([NotNull] Camera cam)
        {
            // Only the first move is saved, so repeated GoToCamera calls still let CancelMove
            // return to the starting pose.
            if (savedPosition == null)
            {
                savedPosition = transform.localToWorldMatrix;
            }
            
            MatrixUtil.FromMatrix(transform, cam.transform.localToWorldMatrix);
        }

        /// <summary>
        /// Copies the vertical field of view, aspect and pixel width, which drive both the
        /// projection and the frustum built in OnDrawGizmosSelected.
        /// </summary>
        public void CopyCameraParams([NotNull] Camera cam)
        {
            fovDegrees = cam.fieldOfView;

            this.aspect = cam.aspect;


            screenWidth = cam.pixelWidth;
        }


        /// <summary>
        /// Restores the saved pose if there is one and always clears it, so a second call does
        /// nothing.
        /// </summary>
        public void CancelMove()
        {
            if (savedPosition is { } position)
            {
                MatrixUtil.FromMatrix(transform, position);
            }

            savedPosition = null;
        }

        public bool HasSavedPosition => savedPosition != null;
    }
}
