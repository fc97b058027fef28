/*
 * Represents one animated element of a kinematic. ReadBinaryVR parses its description from the
 * stream, AddCompiledMatrix collects the per-step matrices supplied by the parent, and
 * TryInitialize binds it to a scene element whose name matches the one read. After binding,
 * UpdateState turns a time into an index into the compiled matrices and applies that matrix to the
 * displayed GameObject. The parent My4DDynKinematic supplies the start time the index is measured
 * from.
 */
using System.Collections.Generic;
using Script._3DModelDisplay;
using Script.General.Managers;
using ViSuSerializing;
using VS.Util;

namespace Script.My4D
{
    public class My4DDynObject
    {
        private My4DDynTiming Timing { get;  } = new My4DDynTiming();
        private readonly AnimationCapacity m_drivingCapabilities = new AnimationCapacity();

        private long m_startDeltaTime;
        /// <summary>
        /// Created by the first AddCompiledMatrix call, so whenever it is non-null it holds at
        /// least one matrix.
        /// </summary>
        private List<UnityEngine.Matrix4x4> m_compiledMatrices;
        protected My4DDynKinematic Parent { get; }

        public string Name => Timing.Name;
        public string Id => Timing.Id;
        public VSDisplayContext AnimatedObject { get; private set; }
        private string m_animatedObjectName; // Name of aniamted object. Match database elements.

        public My4DDynObject(My4DDynKinematic parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// The reads follow a fixed field order, and optional blocks are preceded by a boolean
        /// flag, so skipping or reordering a read shifts every later field. Failures here are
        /// logged, not rethrown, so the parent goes on to read the next child from wherever the
        /// stream stopped.
        /// </summary>
        public void ReadBinaryVR(BinaryReaderFromJava dis, string versionId)
        {
            if (dis == null) return;

            try
            {
                Timing.ReadBinaryVR(dis, versionId);
                m_animatedObjectName = dis.ReadString();

                if (dis.ReadBoolean())
                {
                    // The nested kinematic is parsed and then discarded, but its bytes are still
                    // consumed.
                    new My4DynKinematic().readBinaryVR(dis, versionId);
                }

                m_startDeltaTime = dis.ReadInt64();

                // Sixteen floats are always read here, in row-major order from m00 to m33.
                var mtxInitScene = MatrixUtil.SpawnIdentity();
                {
                    mtxInitScene.m00 = dis.ReadSingle();
                    mtxInitScene.m01 = dis.ReadSingle();
                    mtxInitScene.m02 = dis.ReadSingle();
                    mtxInitScene.m03 = dis.ReadSingle();
                    mtxInitScene.m10 = dis.ReadSingle();
                    mtxInitScene.m11 = dis.ReadSingle();
                    mtxInitScene.m12 = dis.ReadSingle();
                    mtxInitScene.m13 = dis.ReadSingle();
                    mtxInitScene.m20 = dis.ReadSingle();
                    mtxInitScene.m21 = dis.ReadSingle();
                    mtxInitScene.m22 = dis.ReadSingle();
                    mtxInitScene.m23 = dis.ReadSingle();
                    mtxInitScene.m30 = dis.ReadSingle();
                    mtxInitScene.m31 = dis.ReadSingle();
                    mtxInitScene.m32 = dis.ReadSingle();
                    mtxInitScene.m33 = dis.ReadSingle();
                }

                // EVOLUTION: Initial transformation
                int sizeInitTrans = dis.ReadInt32();

                for (int i = 0; i < sizeInitTrans; i++)
                {
                    KinematicHookObjectTimed khot = new KinematicHookObjectTimed();
                    khot.readBinaryVR(dis, versionId);
                }

                m_drivingCapabilities.readBinaryVR(dis, versionId);

                // Storyboard capabilities info

                var mtxInitAnimatedObject = MatrixUtil.SpawnIdentity();
                // When the flag is false these floats are absent from the stream and the identity
                // is kept. Only the top three rows are read, so the bottom row stays from the
                // identity.
                if (dis.ReadBoolean())
                {
                    mtxInitAnimatedObject.m00 = dis.ReadSingle();
                    mtxInitAnimatedObject.m01 = dis.ReadSingle();
                    mtxInitAnimatedObject.m02 = dis.ReadSingle();
                    mtxInitAnimatedObject.m03 = dis.ReadSingle();
                    mtxInitAnimatedObject.m10 = dis.ReadSingle();
                    mtxInitAnimatedObject.m11 = dis.ReadSingle();
                    mtxInitAnimatedObject.m12 = dis.ReadSingle();
                    mtxInitAnimatedObject.m13 = dis.ReadSingle();
                    mtxInitAnimatedObject.m20 = dis.ReadSingle();
                    mtxInitAnimatedObject.m21 = dis.ReadSingle();
                    mtxInitAnimatedObject.m22 = dis.ReadSingle();
                    mtxInitAnimatedObject.m23 = dis.ReadSingle();
                }
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }
        }

        public void UpdateState(long dateMilliSec)
        {
            if (m_compiledMatrices == null) return;

            UnityEngine.Matrix4x4 mtx0;
            UnityEngine.Matrix4x4 mtx1;
            long timeIntervalMs = 10; // Every 10ms

            var nbTime = m_compiledMatrices.Count;
            var parent4D = Parent;
            // Compiled matrices are spaced 10 ms apart from the parent's start. Example: start
            // 1000 and date 1255 give 255 / 10 = 25, so index0 is 25 and index1 is 26. Integer
            // division truncates toward zero, so a date of 995 gives 0.
            var offsetMatrix = (int)((dateMilliSec - parent4D.StartTimeMillisec) / timeIntervalMs);

            int index0 = offsetMatrix;
            int index1 = index0 + 1;

            // Dates before the start clamp to the first matrix and dates past the end clamp to the
            // last. nbTime is at least 1 here, so both indices stay in range.
            if (index0 < 0)
            {
                index0 = 0;
                index1 = 0;
            }

            if (index0 >= nbTime)
            {
                index0 = nbTime - 1;
                index1 = nbTime - 1;
            }

            if (index1 >= nbTime)
                index1 = nbTime - 1;

            mtx0 = m_compiledMatrices[index0];
            mtx1 = m_compiledMatrices[index1];

            var mix = MatrixUtil.UnitizeMatrix(mtx0);

            if (GlobalManager.Instance != null)
            {
                var manager4D = GlobalManager.Instance.Manager4D;
            }

            // AnimatedObject is set only by TryInitialize; until then there is nothing to move.
            if (AnimatedObject == null) return;
            var curGo = AnimatedObject.Object;
            if (curGo == null) return;

            MatrixUtil.FromMatrix(curGo.transform, mix);
        }

        public AnimationCapacity GetDrivingCapacities()
        {
            return m_drivingCapabilities;
        }

        public void AddCompiledMatrix(UnityEngine.Matrix4x4 mtxThisChrono)
        {
            if (m_compiledMatrices == null)
            {
                m_compiledMatrices = new List<UnityEngine.Matrix4x4>();
            }
            m_compiledMatrices.Add(mtxThisChrono);
        }
        
        /// <summary>
        /// Returns false when the element's name differs from the name read from the stream, or
        /// when loading or displaying the context fails. AnimatedObject is assigned before those
        /// checks. On success the setup callback is queued to run once on display, and the
        /// asynchronous display starts.
        /// </summary>
        public bool TryInitialize(RvDEItem deItem, UnityEngine.GameObject root)
        {
            if (deItem.Name != m_animatedObjectName) return false;
            var ctx = new VSDisplayContext(deItem, VSDisplayContext.DisplayType.Full, root);
            AnimatedObject = ctx;
            if (!AnimatedObject.LoadElement()) return false;
            if (!AnimatedObject.DisplayElement()) return false;
            var displayManager = GlobalManager.Instance.Get<DisplayManager>();
            ctx.AddOnDisplayOnce(() =>
            {
                // Initialize the object
                var go = AnimatedObject.Object;
                // The callback renames the object, tags it 4DObj, sets its layer and adds a
                // trigger BoxCollider, so it reports overlaps without blocking physics. It then
                // links the object to a floor.
                go.name = $"{m_animatedObjectName} Dyn";
                go.tag = "4DObj";
                go.layer = UnityEngine.LayerMask.NameToLayer("3D_Models_World");
                var coll = go.AddComponent<UnityEngine.BoxCollider>();
                coll.isTrigger = true;
                InitializeViewOnKeyplan(go);
            });
            displayManager.DisplayAsync(ctx, false);
            return true;
        }

        /// <summary>
        /// Link object to floor.
        /// </summary>
        /// <param name="ctxObject"></param>
        private static void InitializeViewOnKeyplan(UnityEngine.GameObject ctxObject)
        {
            GlobalManager.Instance.RoomManager.LinkGameObjectWithFloor(ctxObject);
        }
    }
}
