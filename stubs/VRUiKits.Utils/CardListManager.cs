// Stand-in for VRUiKits.Utils.CardListManager (the VR UI kit asset, not here): a list of card items, each
// a copy of its item prefab (or a bare CardItem) under the list's transform.
using UnityEngine;

namespace VRUiKits.Utils
{
    public class CardListManager : MonoBehaviour
    {
        public GameObject cardItemPrefab;

        public void Reset()
        {
            foreach (Transform child in transform)
                Destroy(child.gameObject);
        }

        public void AddCardItem(Card card)
        {
            GameObject item = cardItemPrefab ? Instantiate(cardItemPrefab, transform) : new GameObject("Card item");
            item.transform.SetParent(transform, false);
            CardItem cardItem = item.GetComponent<CardItem>() ?? item.AddComponent<CardItem>();
            cardItem.card = card;
        }
    }
}
