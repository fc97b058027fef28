using UnityEngine;

namespace VRUiKits.Utils
{
    public class ExampleDynamicCardList : MonoBehaviour
    {
		public CardListManager clm;


		// Start is called before the first frame update
		void Start()
		{
			UpdateList();
		}

		public void UpdateList()
		{
			clm.Reset();
			// The inclusive bound adds six cards, Test 0 to Test 5.
			for(int i = 0; i <= 5; i++)
			{
				Card card = new Card();
				card.title = "Test "+i;
				clm.AddCardItem(card);
			}
		}
	}
}
