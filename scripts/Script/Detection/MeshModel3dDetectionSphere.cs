/*
 * Drives detection passes for dynamic mesh models, turning their colliders on while they are in
 * range and off once they leave. Besides a sphere around a given point, it offers a capsule
 * between two points and a box grown slightly around a Bounds. All three share the base class's
 * enter/exit/stay diff over m_oldFoundGameObject. SetVisibility and SetInvisibility spread their
 * work across several yields, sizing batches from the pass frequency and the current frame time.
 * Only objects tagged "DynamicMeshType" that carry a Model3DInfo are touched, and Clear switches
 * off the colliders of the last pass.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Script.Interaction.UI;
using Sirenix.Utilities;
using UnityEngine;

namespace Script.Detection
{
    public class MeshModel3dDetectionSphere : DetectionSphere
    {
        /// <summary>
        /// Same as the base DetectObjects, but centered on a caller-given position instead of the
        /// player's.
        /// </summary>
        public IEnumerator DetectObjectsAroundSpecificPosition(Vector3 centeredPosition, LayerMask layerToDetect, float detectionRadius, List<Tranche> tranches, int maxDetectedObjects, float frequency)
        {
            m_frequency = frequency;

            (List<DetectedObject> onEnterList, List<DetectedObject> onExitList, List<DetectedObject> onStayList) = StartDetection(centeredPosition, layerToDetect, maxDetectedObjects, detectionRadius, tranches);

            if (onEnterList == null || onExitList == null)
            {
                yield return new WaitForSecondsRealtime(frequency);
            }
            else
            {
                yield return SetVisibility(onEnterList);
                yield return SetVisibility(onStayList);
                yield return SetInvisibility(onExitList);
            }
        }

        /// <summary>
        /// Detects along a capsule from startPoint to endPoint with radius detectionRadius;
        /// StartDetectionOverlapCapsule decides how bands are assigned there.
        /// </summary>
        public IEnumerator DetectObjectsInDirection(Vector3 startPoint, Vector3 endPoint, LayerMask layerToDetect, float detectionRadius, List<Tranche> tranches, int maxDetectedObjects, float frequency)
        {
            m_frequency = frequency;

            (List<DetectedObject> onEnterList, List<DetectedObject> onExitList, List<DetectedObject> onStayList) = StartDetectionOverlapCapsule(startPoint, endPoint, layerToDetect, maxDetectedObjects, detectionRadius, tranches);

            if (onEnterList == null || onExitList == null)
            {
                yield return new WaitForSecondsRealtime(frequency);
            }
            else
            {
                yield return SetVisibility(onEnterList);
                yield return SetVisibility(onStayList);
                yield return SetInvisibility(onExitList);
            }
        }

        /// <summary>
        /// The box's own center is used both for the overlap and for measuring each object's band
        /// distance.
        /// </summary>
        public IEnumerator DetectObjectsAroundObject(Bounds bounds, LayerMask layerToDetect, List<Tranche> tranches, int maxDetectedObjects, float frequency)
        {
            m_frequency = frequency;

            var extendsOfObject = bounds.extents;
            (List<DetectedObject> onEnterList, List<DetectedObject> onExitList, List<DetectedObject> onStayList) = StartDetectionBoxCast(bounds.center, layerToDetect, maxDetectedObjects, extendsOfObject, tranches);

            if (onEnterList == null || onExitList == null)
            {
                yield return new WaitForSecondsRealtime(frequency);
            }
            else
            {
                yield return SetVisibility(onEnterList);
                yield return SetVisibility(onStayList);
                yield return SetInvisibility(onExitList);
            }
        }

        /// <summary>
        /// Start detection
        /// </summary>
        /// <param name="center"></param>
        /// <param name="layerMask"></param>
        /// <param name="bufferSize"></param>
        /// <param name="extents"></param>
        /// <param name="tranches"></param>
        /// <returns></returns>
        protected (List<DetectedObject> onEnterList, List<DetectedObject> onExitList, List<DetectedObject> onStayList) StartDetectionBoxCast(Vector3 center,
                                                                                                        LayerMask layerMask,
                                                                                                        int bufferSize,
                                                                                                        Vector3 extents,
                                                                                                        List<Tranche> tranches)
        {
            var validGameObject = new List<DetectedObject>();
            Collider[] inRangeBuffer = new Collider[bufferSize];

            var originPoint = center;
            // Half extents grow by 0.2 on each axis; for example, extents (1, 0.5, 2) give a box
            // of half size (1.2, 0.7, 2.2), kept axis aligned through Quaternion.identity.
            var scaling = new Vector3(1, 1, 1) * 0.2f + extents;

            var found = Physics.OverlapBoxNonAlloc(originPoint, scaling, inRangeBuffer, Quaternion.identity, layerMask);
            for (int i = 0; i < found; i++)
            {
                // Bands are measured from the box center, so an object inside the box but farther
                // than every band's Max is dropped.
                var go = CreateFromGameObject(inRangeBuffer[i].gameObject, center, tranches);
                if (go != null)
                    validGameObject.Add(go);
            }

            var onEnterList = validGameObject.Except(m_oldFoundGameObject).ToList();
            var onExitList = m_oldFoundGameObject.Except(validGameObject).ToList();

            // UPDATE
            UpdateExitingObjects(onExitList);
            var onStayList = validGameObject.Intersect(m_oldFoundGameObject).ToList();
            UpdateStayingObjects(onStayList, center, tranches);

            m_oldFoundGameObject = validGameObject; // prepare next frame

            return (onEnterList, onExitList, onStayList);
        }

        protected (List<DetectedObject> onEnterList, List<DetectedObject> onExitList, List<DetectedObject> onStayList) StartDetectionOverlapCapsule(Vector3 startPoint,
    Vector3 endPoint,
    LayerMask layerMask,
    int bufferSize,
    float radius,
    List<Tranche> tranches)
        {
            // Unlike the sphere and box paths, every hit is kept and given the first band without
            // any distance check. Previous and Current are not updated for staying or exiting
            // entries.
            var validGameObject = new List<DetectedObject>();
            Collider[] inRangeBuffer = new Collider[bufferSize];
            
            var found = Physics.OverlapCapsuleNonAlloc(startPoint, endPoint, radius, inRangeBuffer, layerMask);
            for (int i = 0; i < found; i++)
            {
                // Needs tranches to hold at least one band; an empty list throws on this index.
                var go = new DetectedObject(null, tranches[0], inRangeBuffer[i].gameObject);
                validGameObject.Add(go);
            }

            var onEnterList = validGameObject.Except(m_oldFoundGameObject).ToList();
            var onExitList = m_oldFoundGameObject.Except(validGameObject).ToList();

            // Except and Intersect return each GameObject once, even when several of its colliders
            // were hit.
            var onStayList = validGameObject.Intersect(m_oldFoundGameObject).ToList();

            m_oldFoundGameObject = validGameObject; // prepare next frame

            return (onEnterList, onExitList, onStayList);
        }

        protected override IEnumerator SetVisibility(List<DetectedObject> detectedObjectsList)
        {
            // A single WaitForUpdate object is reused for every yield in this run.
            var newWaitForUpdate = new WaitForUpdate();
            var localCounter = 0;

            // Frames expected before the next pass; for example, a frequency of 0.5 s at a
            // deltaTime of 0.02 s gives 25.
            int nbOfFrameBeforeSwitching = Mathf.CeilToInt(m_frequency / Time.deltaTime); // number of frames between two runs
            // Batch size is the list size divided by a quarter of those frames, rounded up. With
            // 20 objects over 25 frames, ceil(20 / 6.25) = 4, so the loop yields before the 4th,
            // 8th, 12th, 16th and 20th object, five yields in all. An empty list gives 0, and the
            // loop body never runs.
            int nbOfHandledGoBeforeTakingABreak = Mathf.CeilToInt(detectedObjectsList.Count / ((nbOfFrameBeforeSwitching) / 4f)); // On prend un repos que trois fois sur un seul run

            foreach (var detectedObject in detectedObjectsList)
            {
                // The counter is raised and checked before the object is handled, so the yield
                // comes just before the object that completes a batch; a batch size of 1 yields
                // before every object.
                localCounter++;
                if (localCounter >= nbOfHandledGoBeforeTakingABreak)
                {
                    localCounter = 0;
                    yield return newWaitForUpdate;
                }

                // Destroyed GameObjects test false in Unity and are skipped, as are objects
                // lacking the tag or a Model3DInfo.
                if (detectedObject.Item && detectedObject.Item.CompareTag("DynamicMeshType"))
                {
                    var model3DInfo = detectedObject.Item.GetComponent<Model3DInfo>();

                    if (model3DInfo)
                    {
                        model3DInfo.SwitchCollider(true);
                    }
                }
            }
        }

        protected override IEnumerator SetInvisibility(List<DetectedObject> goList)
        {
            var newWaitForUpdate = new WaitForUpdate();
            var localCounter = 0;

            int nbOfFrameBeforeSwitching = Mathf.CeilToInt(m_frequency / Time.deltaTime); // number of frames between two runs
            // Same batching as SetVisibility, applied to the exiting list.
            int nbOfHandledGoBeforeTakingABreak = Mathf.CeilToInt(goList.Count / ((nbOfFrameBeforeSwitching) / 4f)); // On prend un repos que trois fois sur un seul run

            foreach (var go in goList)
            {
                localCounter++;
                if (localCounter >= nbOfHandledGoBeforeTakingABreak)
                {
                    localCounter = 0;
                    yield return newWaitForUpdate;
                }

                if (SwitchCollider(go.Item))
                { }
            }
        }

        /// <summary>
        /// Actively invisible
        /// </summary>
        /// <param name="go"></param>
        private bool SwitchCollider(GameObject go)
        {
            // Returns true only when the object exists, has the "DynamicMeshType" tag and carries
            // a Model3DInfo, after switching that collider off; every other case returns false and
            // changes nothing.
            if (!go) return false;

            if (go.CompareTag("DynamicMeshType"))
            {
                var model3DInfo = go.GetComponent<Model3DInfo>();
                if (!model3DInfo)
                    return false;

                model3DInfo.SwitchCollider(false);
                return true;
            }

            return false;
        }

        public override void Clear()
        {
            base.Clear();
            // IsNullOrEmpty from Sirenix.Utilities covers both a null list and an empty one.
            if (m_oldFoundGameObject.IsNullOrEmpty()) return;
            foreach (var detectedObject in m_oldFoundGameObject)
            {
                var go = detectedObject.Item;
                // Entries whose GameObject was destroyed are skipped; the stored list itself is
                // left unchanged.
                if (!go) continue;

                SwitchCollider(go);
            }
        }
    }
}
