/*
 * Scales a target object by the distance between two tracked hands while it is held. Attaching a
 * hand records the target's starting scale, ResizeV2 starts a coroutine that rescales the target
 * every frame from that scale, and StopResizing or detaching a hand ends the coroutine. Each axis
 * is scaled only if its flag is set.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Valve.VR.InteractionSystem;

public class Resizable : MonoBehaviour
{
    [SerializeField] [FormerlySerializedAs("canResizeAlong_X")]
    protected bool CanResizeAlong_X = true;

    [SerializeField] [FormerlySerializedAs("canResizeAlong_Y")]
    protected bool CanResizeAlong_Y = true;

    [SerializeField] [FormerlySerializedAs("canResizeAlong_Z")]
    protected bool CanResizeAlong_Z = true;

    [SerializeField] protected GameObject m_resizeTarget;

    /// <summary>
    /// Last factor computed by ResizingCoroutine; 1 means the starting scale.
    /// </summary>
    protected float m_scaledFactor = 1f;

    protected Vector3 m_startingScale;
    private Hand m_lastGrabbingHand;
    private System.Collections.IEnumerator m_resizingCoroutine;

    public void SetResizeTarget(GameObject target)
    {
        m_resizeTarget = target;
    }

    private void Awake()
    {
        if (m_resizeTarget == null)
            m_resizeTarget = gameObject;
    }

    public virtual void OnAttachedToHand(Hand hand)
    {
        m_lastGrabbingHand = hand;
        // The coroutine always scales from this snapshot, not from the current scale, so the
        // factor never compounds from frame to frame.
        m_startingScale = m_resizeTarget.transform.localScale;
        StopResizing();
    }

    public virtual void OnDetachedFromHand(Hand hand)
    {
        if (m_lastGrabbingHand == hand)
            m_lastGrabbingHand = null;
        StopResizing();
    }

    public void ResizeV2(Hand aHand, float initialDistance)
    {
        // Stops any running resize first, so only one coroutine ever writes the scale.
        if (m_resizingCoroutine != null)
        {
            StopResizing();
        }

        m_resizingCoroutine = ResizingCoroutine(aHand, initialDistance);
        StartCoroutine(m_resizingCoroutine);
    }

    public void StopResizing()
    {
        if (m_resizingCoroutine != null)
        {
            StopCoroutine(m_resizingCoroutine);
            m_resizingCoroutine = null;
        }
    }

    protected virtual System.Collections.IEnumerator ResizingCoroutine(Hand aHand, float initialDistance)
    {
        while (true)
        {
            var currentDist = Vector3.Distance(aHand.transform.position, aHand.otherHand.transform.position);
            // The factor moves at half the rate of the relative distance change. For example, with
            // initialDistance 0.4 and currentDist 0.6, the factor is 1 + 0.2 / 0.8 = 1.25, and at
            // distance 0 it falls to 0.5. initialDistance must be above zero for the result to be
            // finite.
            m_scaledFactor = 1 + (currentDist - initialDistance) / (initialDistance * 2);
            var targetScale_X = m_startingScale.x;
            var targetScale_Y = m_startingScale.y;
            var targetScale_Z = m_startingScale.z;
            if (CanResizeAlong_X)
                targetScale_X *= m_scaledFactor;
            if (CanResizeAlong_Y)
                targetScale_Y *= m_scaledFactor;
            if (CanResizeAlong_Z)
                targetScale_Z *= m_scaledFactor;
            m_resizeTarget.transform.localScale = new Vector3(targetScale_X, targetScale_Y, targetScale_Z);
            // The loop never ends by itself; it runs once per frame until StopResizing stops it.
            yield return new WaitForEndOfFrame();
        }
    }
}
