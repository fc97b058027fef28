// Stand-in for VRUiKits.Utils.Card (the VR UI kit asset, not here): the data one card of a card list shows.
namespace VRUiKits.Utils
{
    public class Card
    {
        public string title;
        public string description;
    }
}
