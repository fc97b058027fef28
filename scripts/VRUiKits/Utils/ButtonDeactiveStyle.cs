/*
 * Two styles for an inactive button: Disabled or Hidden.
 */
namespace VRUiKits.Utils
{
    public enum ButtonDeactiveStyle
    {
        Disabled,
        Hidden
    }
}
