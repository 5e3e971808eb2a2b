// Stand-in for TextMeshPro's text components (TMP_Text, TextMeshProUGUI, font asset, styles, links), written from what src/ calls; text sizes are a plain estimate.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64,
        Superscript = 128,
        Subscript = 256,
        Highlight = 512
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Left = 4097,
        Center = 4098,
        Right = 4100,
        Justified = 4104
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public struct TMP_LinkInfo
    {
        internal string id;

        public string GetLinkID() => id;
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private TMP_FontAsset m_fontAsset;
        [SerializeField] private float m_fontSize = 36;
        [SerializeField] private FontStyles m_fontStyle;
        [SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set => m_fontAsset = value;
        }

        public float fontSize
        {
            get => m_fontSize;
            set => m_fontSize = value;
        }

        public FontStyles fontStyle
        {
            get => m_fontStyle;
            set => m_fontStyle = value;
        }

        public TextAlignmentOptions alignment
        {
            get => m_textAlignment;
            set => m_textAlignment = value;
        }

        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                Parse(m_text, out _, out List<TMP_LinkInfo> links);
                return new TMP_TextInfo { linkInfo = links.ToArray() };
            }
        }

        public Vector2 GetRenderedValues() => GetRenderedValues(true);

        // Width of the longest laid-out line and height of all lines.
        public Vector2 GetRenderedValues(bool onlyVisibleCharacters)
        {
            List<string> lines = Lines(out _);
            float width = 0;
            foreach (string line in lines)
            {
                width = Mathf.Max(width, line.TrimEnd().Length * CharWidth);
            }
            return lines.Count == 1 && lines[0].Length == 0 ? Vector2.zero : new Vector2(width, lines.Count * LineHeight);
        }

        // The plain layout: every character is half the font size wide, lines are 1.2 font sizes high,
        // and a line wraps where the next character would pass the rect's width.
        internal float CharWidth => m_fontSize * 0.5f;
        internal float LineHeight => m_fontSize * 1.2f;

        internal List<string> Lines(out List<int> linkOfChar)
        {
            string plain = Parse(m_text, out linkOfChar, out _);
            float maxWidth = rectTransform != null ? rectTransform.rect.width : 0;
            var lines = new List<string>();
            var line = new StringBuilder();
            foreach (char c in plain)
            {
                if (c != '\n' && maxWidth > 0 && line.Length > 0 && (line.Length + 1) * CharWidth > maxWidth)
                {
                    lines.Add(line.ToString());
                    line.Clear();
                }
                line.Append(c);
                if (c == '\n')
                {
                    lines.Add(line.ToString());
                    line.Clear();
                }
            }
            lines.Add(line.ToString());
            return lines;
        }

        // The text without rich-text tags; for each character kept, the index of the link holding it (or -1).
        internal static string Parse(string text, out List<int> linkOfChar, out List<TMP_LinkInfo> links)
        {
            var plain = new StringBuilder();
            linkOfChar = new List<int>();
            links = new List<TMP_LinkInfo>();
            int current = -1;
            for (int i = 0; i < text.Length; i++)
            {
                int close = text[i] == '<' ? text.IndexOf('>', i) : -1;
                if (close > i)
                {
                    string tag = text.Substring(i + 1, close - i - 1).Trim();
                    if (tag.StartsWith("link", StringComparison.OrdinalIgnoreCase) && tag.Contains("="))
                    {
                        links.Add(new TMP_LinkInfo { id = tag.Substring(tag.IndexOf('=') + 1).Trim().Trim('"', '\'') });
                        current = links.Count - 1;
                    }
                    else if (tag.Equals("/link", StringComparison.OrdinalIgnoreCase))
                    {
                        current = -1;
                    }
                    i = close;
                    continue;
                }
                plain.Append(text[i]);
                linkOfChar.Add(current);
            }
            return plain.ToString();
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public static class TMP_TextUtilities
    {
        // The link under the point in the plain layout (lines from the rect's top-left corner), or -1.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            RectTransform rt = text.rectTransform;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, position, camera, out Vector2 local) || !rt.rect.Contains(local))
            {
                return -1;
            }
            List<string> lines = text.Lines(out List<int> linkOfChar);
            int line = Mathf.FloorToInt((rt.rect.yMax - local.y) / text.LineHeight);
            int column = Mathf.FloorToInt((local.x - rt.rect.xMin) / text.CharWidth);
            if (line >= lines.Count || column >= lines[line].Length)
            {
                return -1;
            }
            int index = column;
            for (int i = 0; i < line; i++)
            {
                index += lines[i].Length;
            }
            return index < linkOfChar.Count ? linkOfChar[index] : -1;
        }
    }
}
