// Stand-in for VRUiKits.Utils.CardItem (the VR UI kit asset, not here): the object showing one card of a
// card list; a click on it raises OnCardClicked with its card.
using UnityEngine;

namespace VRUiKits.Utils
{
    public class CardItem : MonoBehaviour
    {
        public delegate void OnCardClickedHandler(Card card);
        public event OnCardClickedHandler OnCardClicked;

        public Card card;

        public void OnClick() => OnCardClicked?.Invoke(card);
    }
}
