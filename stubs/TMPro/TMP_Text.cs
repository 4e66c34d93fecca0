// Stand-in for TextMeshPro (TMPro): TMP_Text, TextMeshProUGUI, TextMeshPro (text is kept, nothing is drawn).
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        public string text = "";
        public float fontSize = 36f;
        public float lineSpacing;

        // No mesh: the text is measured when asked.
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }

        // Estimate: glyphs half an em wide, lines 1.2 em high plus lineSpacing (hundredths of an em), wrapped to the rect's width.
        public float preferredHeight
        {
            get
            {
                if (string.IsNullOrEmpty(text))
                {
                    return 0f;
                }
                RectTransform rectTransform = transform as RectTransform;
                float width = rectTransform != null ? rectTransform.rect.width : 0f;
                int charsPerLine = Math.Max(1, (int)(width / (fontSize * 0.5f)));
                int lines = 0;
                foreach (string line in Regex.Replace(text, "<[^>]*>", "").Split('\n'))
                {
                    lines += width > 0f ? Math.Max(1, (line.Length + charsPerLine - 1) / charsPerLine) : 1;
                }
                return lines * fontSize * (1.2f + lineSpacing / 100f);
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
