// Stand-in for TMPro.TextMeshProUGUI (TextMesh Pro is not here): a TextMesh Pro label on a canvas.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text { }
}
