/*
 * Adds nothing to ModelItemInfo, so it behaves the same.
 */
namespace Script.Interaction.UI {
    public class SegmentationModelInfo : ModelItemInfo {
    }
}
