// Stand-in for TMPro.TMP_LineInfo (TextMesh Pro is not here): one laid-out line of a label.
namespace TMPro
{
    public struct TMP_LineInfo
    {
        public int firstCharacterIndex;
    }
}
