/*
 * Available keyboard layouts, with Qwerty as the unset default.
 */
namespace VRKeys
{
    public enum KeyboardLayout
    {
        Qwerty,
        French,
        Dvorak
    }
}
