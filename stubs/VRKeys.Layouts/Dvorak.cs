// Stand-in for VRKeys.Layouts.Dvorak (the VRKeys VR keyboard asset): a Dvorak layout keeps the English labels.
namespace VRKeys.Layouts
{
    public class Dvorak : Layout
    {
    }
}
