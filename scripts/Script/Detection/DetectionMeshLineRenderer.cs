/*
 * Repeatedly probes along a two-point LineRenderer for objects on chosen layers. Enabling the
 * component starts a looping coroutine. Each cycle turns the line into a fixed-length segment and
 * hands it to a MeshModel3dDetectionSphere, together with the serialized layer, radius, tranche,
 * object cap and frequency. The loop waits for that inner coroutine to finish, then pauses
 * m_mesh3dFrequency real seconds. Disabling or destroying the component stops both coroutines and
 * clears the sphere. m_lineRendererUsedForDetection is not serialized, and no probing happens
 * while it is unset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Script.Detection
{
    public class DetectionMeshLineRenderer : MonoBehaviour
    {
        [SerializeField] protected LayerMask m_mesh3dLayerToDetect;
        [SerializeField] protected float m_mesh3dDetectionRadius;
        [SerializeField] protected DetectionSphere.Tranche m_mesh3dTranche;
        
        [SerializeField] protected int m_mesh3dMaxDetectedObjects = 10000;
        [SerializeField] protected float m_mesh3dFrequency = 0.4f;

        [SerializeField] protected float m_maxDetectionDistance = 50;

        /// <summary>
        /// Kept so StopDetection can halt an inner detection pass that is still running, not only
        /// the outer loop.
        /// </summary>
        protected IEnumerator m_mesh3dObjectDetectionCoroutine;

        protected IEnumerator m_mesh3dObjectMainCoroutine;

        protected MeshModel3dDetectionSphere m_meshModel3dDetectionSphere = new MeshModel3dDetectionSphere();

        protected LineRenderer m_lineRendererUsedForDetection;

        // Start is called before the first frame update
        protected virtual void Start()
        {
        }

        protected virtual void OnEnable() => StartDetection();
        protected virtual void OnDisable() =>StopDetection();
        protected virtual void OnDestroy() => StopDetection();


        protected void StartDetection()
        {
            // Stopping first means a second OnEnable never leaves two loops running against the
            // same sphere.
            StopDetection();

            m_mesh3dObjectMainCoroutine = DetectMesh3dObjects();
            StartCoroutine(m_mesh3dObjectMainCoroutine);
        }

        protected void StopDetection()
        {
            if (m_mesh3dObjectDetectionCoroutine != null)
            {
                StopCoroutine(m_mesh3dObjectDetectionCoroutine);
            }

            if (m_mesh3dObjectMainCoroutine != null)
            {
                StopCoroutine(m_mesh3dObjectMainCoroutine);
            }
            
            m_meshModel3dDetectionSphere?.Clear();
        }

        IEnumerator DetectMesh3dObjects()
        {
            while (true)
            {
                if (!m_lineRendererUsedForDetection)
                {
                    // With no line renderer the loop idles in 5-second real-time steps instead of
                    // ending, so a renderer assigned later is picked up.
                    yield return new WaitForSecondsRealtime(5);
                    continue;
                }
                // Lines with any other point count are skipped for this cycle, but the loop still
                // waits the usual interval.
                if (m_lineRendererUsedForDetection.positionCount == 2)
                {
                    Vector3 endPosition;
                    Vector3 startPosition = m_lineRendererUsedForDetection.GetPosition(0);
                    // The segment always has length m_maxDetectionDistance, whatever the drawn
                    // length: points (0,0,0) and (0,0,2) with a distance of 50 give an end of
                    // (0,0,50). If both points coincide, normalized yields zero and the end equals
                    // the start.
                    endPosition = startPosition +
                                  m_maxDetectionDistance * (m_lineRendererUsedForDetection.GetPosition(1) - startPosition).normalized;

                    List<DetectionSphere.Tranche> tranches = new List<DetectionSphere.Tranche>();
                    tranches.Add(m_mesh3dTranche);
                    
                    m_mesh3dObjectDetectionCoroutine = m_meshModel3dDetectionSphere.DetectObjectsInDirection(startPosition,
                        endPosition,
                        m_mesh3dLayerToDetect, m_mesh3dDetectionRadius,
                        tranches, m_mesh3dMaxDetectedObjects,
                        m_mesh3dFrequency);

                    // Yielding the started coroutine blocks this loop until the detection pass
                    // completes, so passes never overlap.
                    yield return StartCoroutine(m_mesh3dObjectDetectionCoroutine);
                }
                
                yield return new WaitForSecondsRealtime(m_mesh3dFrequency);
            }
        }
    }
}
