// Stand-in for TMPro.TMP_TextInfo (TextMesh Pro is not here): the laid-out characters and lines of a
// label (see TMP_Text for the plain layout). As in TextMesh Pro, the character array has room past
// the last character: the entry at characterCount stands for the end of the text.
using UnityEngine;

namespace TMPro
{
    public class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo;
        public TMP_LineInfo[] lineInfo;

        public TMP_TextInfo(TMP_Text owner)
        {
            string text = owner.text;
            float width = owner.fontSize * TMP_Text.CharacterWidth, height = owner.fontSize * TMP_Text.LineHeight;
            Rect rect = owner.rectTransform != null ? owner.rectTransform.rect : new Rect(0f, 0f, 0f, 0f);
            characterCount = text.Length;
            lineCount = text.Split('\n').Length;
            characterInfo = new TMP_CharacterInfo[characterCount + 1];
            lineInfo = new TMP_LineInfo[lineCount];
            int line = 0, column = 0;
            for (int i = 0; i <= characterCount; i++)
            {
                char c = i < characterCount ? text[i] : '\0';
                float left = rect.xMin + column * width, top = rect.yMax - line * height;
                characterInfo[i] = new TMP_CharacterInfo
                {
                    character = c,
                    index = i,
                    lineNumber = line,
                    isVisible = i < characterCount && !char.IsWhiteSpace(c),
                    bottomLeft = new Vector3(left, top - height, 0f),
                    topRight = new Vector3(left + width, top, 0f),
                };
                if (c == '\n') { line++; column = 0; lineInfo[line].firstCharacterIndex = i + 1; }
                else column++;
            }
        }
    }
}
