/*
 * Pointer sources: right hand, left hand or eye; RightHand is the unset default.
 */
namespace VRUiKits.Utils
{
    public enum Pointer
    {
        RightHand,
        LeftHand,
        Eye
    }
}
