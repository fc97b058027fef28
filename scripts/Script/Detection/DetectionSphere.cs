/*
 * Tracks which objects on a layer lie within a sphere around a point and sorts each into a
 * distance band (Tranche). Each pass reports which objects entered, left or stayed since the
 * previous pass. DetectObjects runs one pass: StartDetection gathers overlaps and turns each into
 * a DetectedObject through CreateFromGameObject. It then diffs the result against
 * m_oldFoundGameObject and stores the new set for the next pass. Subclasses decide what entering,
 * staying and leaving mean by implementing SetVisibility and SetInvisibility, which DetectObjects
 * runs as nested coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Script.Detection
{
    public abstract class DetectionSphere
    {
        /// <summary>
        /// One distance band: a distance d falls in it when Min &lt;= d &lt; Max, so adjacent bands
        /// that share a boundary never both match.
        /// </summary>
        [System.Serializable]
        public class Tranche
        {
            public float Min;
            public float Max;
            public string Name;
            [Tooltip("Transparency between 0 and 1")]
            public float TransparencyAlpha;
        }

        /// <summary>
        /// Pairs a detected GameObject with its band on this pass and on the last one; equality and
        /// hashing look only at Item, so the LINQ set operations in StartDetection match entries by
        /// GameObject even when they are separate instances with different bands.
        /// </summary>
        public class DetectedObject : System.IEquatable<DetectedObject>
        {
            public Tranche Previous;
            public Tranche Current;
            public readonly GameObject Item;

            public DetectedObject(Tranche newPrevious, Tranche newCurrent, GameObject newItem)
            {
                Previous = newPrevious;
                Current = newCurrent;
                Item = newItem;
            }

            public bool Equals(DetectedObject other)
            {
                if (other == null) return false;
                return Item == other.Item;
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as DetectedObject);
            }

            public override int GetHashCode()
            {
                return Item.GetHashCode();
            }
        }

        /// <summary>
        /// Run interval in seconds, saved by each detection entry point so subclass
        /// SetVisibility/SetInvisibility can size their batches from it.
        /// </summary>
        protected float m_frequency;

        /// <summary>
        /// Result of the last pass, used as the baseline for the enter/exit/stay diff on the next
        /// call; it is replaced, not merged, each time.
        /// </summary>
        protected List<DetectedObject> m_oldFoundGameObject = new List<DetectedObject>();


        /// <summary>
        /// Runs a single detection pass centered on VSPlayer.Instance.hmdTransform's position; it
        /// does not loop, so callers start it again for each pass.
        /// </summary>
        public virtual IEnumerator DetectObjects(LayerMask layerToDetect, float detectionRadius, List<Tranche> tranches, int maxDetectedObjects, float frequency)
        {
            m_frequency = frequency;

            (List<DetectedObject> onEnterList, List<DetectedObject> onExitList, List<DetectedObject> onStayList) = StartDetection(VSPlayer.Instance.hmdTransform.position, layerToDetect, maxDetectedObjects, detectionRadius, tranches);

            if (onEnterList == null || onExitList == null || onStayList == null)
            {
                yield return new WaitForSecondsRealtime(frequency);
            }
            else
            {
                // Entering and staying objects are shown before exiting ones are hidden, and each
                // nested coroutine finishes before the next one starts.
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
        /// <param name="radius"></param>
        /// <param name="tranches"></param>
        /// <returns></returns>
        protected (List<DetectedObject> onEnterList, List<DetectedObject> onExitList, List<DetectedObject> onStayList) StartDetection(Vector3 center,
                                                                                                        LayerMask layerMask,
                                                                                                        int bufferSize,
                                                                                                        float radius,
                                                                                                        List<Tranche> tranches)
        {
            var validGameObject = new List<DetectedObject>();
            // The buffer holds bufferSize colliders, so colliders beyond that count are left out
            // of the pass.
            Collider[] inRangeBuffer = new Collider[bufferSize];
            var found = Physics.OverlapSphereNonAlloc(center, radius, inRangeBuffer, layerMask);
            for (int i = 0; i < found; i++)
            {
                // Colliders outside every tranche yield null and are dropped, so an object inside
                // the sphere but in no band counts as absent.
                var go = CreateFromGameObject(inRangeBuffer[i].gameObject, center, tranches);
                if (go != null)
                    validGameObject.Add(go);
            }

            // Except and Intersect keep items from their first sequence and drop duplicates. A
            // GameObject hit by two colliders therefore appears once per list. Exiting entries are
            // the instances from the last pass, while entering and staying ones are fresh.
            var onEnterList = validGameObject.Except(m_oldFoundGameObject).ToList();
            var onExitList = m_oldFoundGameObject.Except(validGameObject).ToList();

            // UPDATE
            UpdateExitingObjects(onExitList);
            // The staying entries are the fresh instances, so Previous receives the band just
            // assigned by CreateFromGameObject rather than the one stored on the last pass.
            var onStayList = validGameObject.Intersect(m_oldFoundGameObject).ToList();
            UpdateStayingObjects(onStayList, center, tranches);

            m_oldFoundGameObject = validGameObject; // prepare next frame
            
            return (onEnterList, onExitList, onStayList);
        }

        /// <summary>
        /// Create a detectedObject via a gameobject
        /// </summary>
        /// <param name="go"></param>
        /// <param name="center"></param>
        /// <param name="tranches"></param>
        /// <returns></returns>
        protected DetectedObject CreateFromGameObject(GameObject go, Vector3 center, List<Tranche> tranches)
        {
            // Distance is measured to the object's transform position, not to its collider, so an
            // object whose collider reaches into the sphere can still fall outside every band.
            var dist = Vector3.Distance(center, go.transform.position);

            // Bands are checked in list order and the first match wins; for example, with bands
            // [0,2) and [1,5), a distance of 1.5 picks the first.
            foreach (var tranche in tranches)
            {
                if (dist >= tranche.Min && dist < tranche.Max)
                {
                    return new DetectedObject(null, tranche, go);
                }
            }

            return null;
        }

        /// <summary>
        /// For each gameobject that exits the sphere
        /// </summary>
        /// <param name="onExitList"></param>
        protected void UpdateExitingObjects(List<DetectedObject> onExitList)
        {
            // Exiting entries keep their last band in Previous and get a null Current.
            foreach (var go in onExitList)
            {
                go.Previous = go.Current;
                go.Current = null;
            }
        }

        /// <summary>
        /// For each gameobject that are staying in the sphere
        /// </summary>
        /// <param name="onStayList"></param>
        /// <param name="center"></param>
        /// <param name="tranches"></param>
        protected void UpdateStayingObjects(List<DetectedObject> onStayList, Vector3 center, List<Tranche> tranches)
        {
            foreach (var go in onStayList)
            {
                go.Previous = go.Current;

                var dist = Vector3.Distance(center, go.Item.transform.position);

                // If no band matches, Current keeps its value; with the same center and bands used
                // in CreateFromGameObject, a match always exists.
                foreach (var tranche in tranches)
                {
                    if (dist >= tranche.Min && dist < tranche.Max)
                    {
                        go.Current = tranche;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Subclass hooks that DetectObjects runs as nested coroutines: SetVisibility receives the
        /// entering and staying objects, SetInvisibility the exiting ones.
        /// </summary>
        protected abstract IEnumerator SetVisibility(List<DetectedObject> detectedObjectsList);
        protected abstract IEnumerator SetInvisibility(List<DetectedObject> goList);

        /// <summary>
        /// Clear the detection (destroy object)
        /// </summary>
        public virtual void Clear() { }
    }
}
