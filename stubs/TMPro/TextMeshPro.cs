// Stand-in for TMPro.TextMeshPro (TextMesh Pro is not here): a TextMesh Pro label in the 3D scene.
namespace TMPro
{
    public class TextMeshPro : TMP_Text { }
}
