// Stand-in for VRKeys.Layout (the VRKeys VR keyboard asset): the labels of a keyboard layout, English by default.
namespace VRKeys
{
    public class Layout
    {
        public string spaceButtonLabel = "Space";
        public string shiftButtonLabel = "Shift";
        public string lockedButtonLabel = "Caps";
    }
}
