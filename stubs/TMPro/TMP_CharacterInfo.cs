// Stand-in for TMPro.TMP_CharacterInfo (TextMesh Pro is not here): one laid-out character of a label,
// its line and its quad in the label's local space.
using UnityEngine;

namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int lineNumber;
        public bool isVisible;
        public Vector3 bottomLeft;
        public Vector3 topRight;
    }
}
