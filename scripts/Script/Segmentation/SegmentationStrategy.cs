/*
 * Abstract base for segmentation strategies: it holds the inspector-set item and envelope, the
 * start and complete callbacks, and the segmentation, destroy and reload operations that
 * subclasses implement.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Script.Segmentation
{
    public abstract class SegmentationStrategy : MonoBehaviour
    {
        [SerializeField] protected SegmentationItem m_segmentationItem;
        [SerializeField] protected SegmentationEnvelope m_envelope;

        public UnityAction<SegmentationItem> OnStart;
        public UnityAction<SegmentationItem> OnComplete;

        public abstract bool Segmentation();
        public abstract void Destroy();
        public abstract void Reload();
    }
}
