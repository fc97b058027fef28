/*
 * Scales a target object from the gap between a hand and its other hand. A coroutine recomputes a
 * factor every frame from the current gap compared with the gap passed in at start. It multiplies
 * the scale recorded at the last attach by that factor on each enabled axis. Starting a resize
 * stops any running one, and attaching or detaching a hand stops it too, so only one resize
 * coroutine runs at a time.
 */
using UnityEngine;

using Valve.VR.InteractionSystem;
using IEnumerator = System.Collections.IEnumerator;

public class Rescalable : MonoBehaviour
{
    [SerializeField] protected GameObject m_resizeTarget;
    [SerializeField] [UnityEngine.Serialization.FormerlySerializedAs("canResizeAlong_X")] protected bool CanResizeAlong_X = true;
    [SerializeField] [UnityEngine.Serialization.FormerlySerializedAs("canResizeAlong_Y")] protected bool CanResizeAlong_Y = true;
    [SerializeField] [UnityEngine.Serialization.FormerlySerializedAs("canResizeAlong_Z")] protected bool CanResizeAlong_Z = true;

    /// <summary>
    /// Factor from the latest resize frame; 1 leaves the starting scale unchanged.
    /// </summary>
    protected float m_scaledFactor = 1f;
    private Hand m_lastGrabbingHand;
    protected Vector3 m_startingScale;
    private IEnumerator m_resizingCoroutine;

    public void SetResizeTarget(GameObject target)
    {
        m_resizeTarget = target;
    }

    private void Awake()
    {
        // With no target set in the inspector, this object itself is scaled.
        if(m_resizeTarget == null){
            m_resizeTarget = this.gameObject;
        }
    }

    public virtual void OnAttachedToHand(Hand hand)
    {
        m_lastGrabbingHand = hand;
        // Every resize frame multiplies this snapshot rather than the current scale, so factors do
        // not compound across frames. It stays at its zero default until the first attach.
        m_startingScale = m_resizeTarget.transform.localScale;

        StopResizing();
    }

    public virtual void OnDetachedFromHand(Hand hand)
    {
        // Only the hand recorded on attach is cleared; a different hand detaching leaves it in
        // place.
        if(m_lastGrabbingHand == hand){
            m_lastGrabbingHand = null;
        }

        StopResizing();
    }

    public void ResizeV2(Hand aHand, float initialDistance)
    {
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

    protected virtual IEnumerator ResizingCoroutine(Hand aHand, float initialDistance)
    {
        while (true)
        {
            float newDistance = Vector3.Distance(aHand.transform.position, aHand.otherHand.transform.position);
            // Half of the change in distance counts: from 0.4 to 0.6 gives 1 + 0.2 / 0.8 = 1.25,
            // and hands brought together (0) give 0.5.
            m_scaledFactor = 1 + (newDistance - initialDistance) / (initialDistance * 2);

            float scaleX = m_startingScale.x;
            float scaleY = m_startingScale.y;
            float scaleZ = m_startingScale.z;

            if(CanResizeAlong_X)
                scaleX *= m_scaledFactor;
            if(CanResizeAlong_Y)
                scaleY *= m_scaledFactor;
            if(CanResizeAlong_Z)
                scaleZ *= m_scaledFactor;

            m_resizeTarget.transform.localScale = new Vector3(scaleX, scaleY, scaleZ);
            // Resumes once per frame, after that frame has rendered, and loops until StopResizing
            // stops it.
            yield return new WaitForEndOfFrame();
        }
    }
}
