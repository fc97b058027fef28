// Stand-in for TMPro.TMP_FontAsset (TextMesh Pro is not here): a font asset and the Font it was made from.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        public Font sourceFontFile { get; set; }
    }
}
