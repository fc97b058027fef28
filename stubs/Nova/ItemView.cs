// Stand-in for Nova.ItemView (Nova UI library, not here): the view of one list item, over the block
// on its object.
namespace Nova
{
    public class ItemView : UnityEngine.MonoBehaviour
    {
        public UIBlock UIBlock => GetComponent<UIBlock>();
    }
}
