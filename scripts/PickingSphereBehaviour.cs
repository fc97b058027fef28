/*
 * Every 0.1 seconds, checks for colliders overlapping a small sphere at this transform and exposes
 * one of them as TargetCollider, which MeasureSensor reads in TapeMeasure mode.
 */
using System.Collections;
using UnityEngine;

public class PickingSphereBehaviour : MonoBehaviour
{
    public Collider         TargetCollider;

    [SerializeField] private float          m_sphereDetectionRadius = 0.001f;
    private                  IEnumerator    m_detectionCoroutine;
    
    [SerializeField] private LayerMask      m_measureDetectionLayerMask;
    
    private WaitForSeconds m_waitForNextDetection = new (0.1f);
    /// <summary>
    /// Any earlier loop is stopped before a new one starts. The layer mask is passed in once here,
    /// so changing it takes effect only after the component is re-enabled.
    /// </summary>
    private void OnEnable()
    {
        if(m_detectionCoroutine != null)    StopCoroutine(m_detectionCoroutine);
        m_detectionCoroutine = MeasureDetectionCoroutine(m_measureDetectionLayerMask);
        StartCoroutine(m_detectionCoroutine);
    }
    private void OnDisable()
    {
        if (m_detectionCoroutine != null)   StopCoroutine(m_detectionCoroutine);
        m_detectionCoroutine = null;
    }
    private IEnumerator MeasureDetectionCoroutine(LayerMask layerMask)
    {
        while (enabled)
        {
            // The buffer holds a single collider, so at most one hit is reported even when several
            // overlap.
            Collider[] colliders = new Collider[1];
            int        numColliders =
                Physics.OverlapSphereNonAlloc(transform.position, m_sphereDetectionRadius, colliders,
                    layerMask);
            // Set to null when nothing overlaps, which ends the hover in MeasureSensor.
            TargetCollider = numColliders > 0 ? colliders[0] : null;
            yield return m_waitForNextDetection;
        }
    }
}
