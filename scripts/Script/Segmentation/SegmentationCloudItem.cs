using Script.Interfaces;
using Script.PointCloudDisplay.Context;

namespace Script.Segmentation
{
    /// <summary>
    /// Utility class used to instanciate the Neurosurgeon Cloud Vignette
    /// Used to get a reference to the context (to get some other stuff if needed in the future)
    /// (and also at first it was used as a sort of ID for the list (references are not sufficient))
    /// </summary>
    public class SegmentationCloudItem : IItemVignettable
    {
        /// <summary>
        /// The item reference is readonly; the context can be replaced.
        /// </summary>
        public readonly SegmentationItemBehaviour SegmentationItem;
        public          ScoringContext            CloudContext;
        // The envelope of the newer generation that made the cut, if one did.
        public readonly SegmentationItem          Envelope;

        /// <summary>
        /// Both values are kept as given; nothing here checks them for null.
        /// </summary>
        public SegmentationCloudItem(SegmentationItemBehaviour item, ScoringContext cloudContext)
        {
            SegmentationItem = item;
            CloudContext     = cloudContext;
        }

        public SegmentationCloudItem(SegmentationItem envelope, ScoringContext cloudContext)
        {
            Envelope     = envelope;
            CloudContext = cloudContext;
        }
    }
}
