// Stand-in for TextMesh Pro (TMPro): text components whose preferred size is estimated from their text.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }

    public class TMP_Text : Graphic
    {
        public string text;
        public TMP_FontAsset font;
        public float fontSize = 36;

        public void SetText(string value) { text = value; }

        // A character is half the font size wide, lines wrap at the width, a line is 1.2 font sizes high.
        public Vector2 GetPreferredValues(string value, float width, float height)
        {
            float widest = 0;
            int lines = 0;
            foreach (var line in Regex.Replace(value ?? "", "<[^>]*>", "").Split('\n'))
            {
                float w = line.Length * fontSize * 0.5f;
                lines += width > 0 && w > width ? (int)Math.Ceiling(w / width) : 1;
                widest = Math.Max(widest, Math.Min(w, width));
            }
            return new Vector2(widest, lines * fontSize * 1.2f);
        }

        public float preferredWidth { get { return GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity).x; } }
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
