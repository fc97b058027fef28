/*
 * Maps a KeyboardLayout to a new layout object on each call: French and Dvorak get their own
 * types, and every other value gets a plain Layout.
 */
using VRKeys.Layouts;

namespace VRKeys
{
    public static class LayoutList
    {
        public static Layout GetLayout(KeyboardLayout layout)
        {
            switch (layout)
            {
                case KeyboardLayout.French:
                    return new French();
                case KeyboardLayout.Dvorak:
                    return new Dvorak();
                default:
                    return new Layout();
            }
        }
    }
}
