/*
 * Shows a clicked card's title and description in two TextMeshPro labels. Awake caches the label
 * components, then Start subscribes to the click event of the CardItem on the same object, so the
 * caches are filled before any click arrives.
 */
using TMPro;
using UnityEngine;

namespace VRUiKits.Utils
{
    public class ExampleCardItemAction : MonoBehaviour
    {
		public Transform title;
		public Transform description;

		private TextMeshProUGUI titleText;
		private TextMeshProUGUI descriptionText;

		private void Awake()
		{
			if (null != title)
			{
				titleText = title.GetComponent<TextMeshProUGUI>();
			}
			if (null != description)
			{
				descriptionText = description.GetComponent<TextMeshProUGUI>();
			}
		}


		void Start()
		{
			// Handle card clicked behaviour
			GetComponent<CardItem>().OnCardClicked += new CardItem.OnCardClickedHandler(ShowDescription);
		}

		private void ShowDescription(Card card)
		{
			// Either label may be absent; a null Transform leaves its cache null and that field is
			// skipped.
			if (null != titleText)
			{
				titleText.text = card.title;
			}
			if (null != descriptionText)
			{
				descriptionText.text = card.description;
			}
		}
	}
}
