// Stand-in for Nova.TMP.TextMeshProTextBlock (Nova's TextMesh Pro text block, not here): a TextMesh
// Pro label inside a Nova block; its text is the label's text.
namespace Nova.TMP
{
    public class TextMeshProTextBlock : TMPro.TextMeshPro { }
}
