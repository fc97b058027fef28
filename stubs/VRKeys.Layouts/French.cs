// Stand-in for VRKeys.Layouts.French (the VRKeys VR keyboard asset): the French labels.
namespace VRKeys.Layouts
{
    public class French : Layout
    {
        public French()
        {
            spaceButtonLabel = "Espace";
            shiftButtonLabel = "Maj";
            lockedButtonLabel = "Verr. Maj";
        }
    }
}
