// Stand-in for Nova.TextBlock (Nova UI library, not here): a block showing a text, kept as a value.
namespace Nova
{
    public class TextBlock : UIBlock
    {
        public string Text { get; set; } = "";
    }
}
