// Stand-in for NovaSamples.HandMenu.PanelItemVisuals (Nova's hand menu sample, not here): the visuals
// of one panel item, handed to gesture handlers.
namespace NovaSamples.HandMenu
{
    public class PanelItemVisuals { }
}
