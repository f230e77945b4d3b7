// Stand-in for the Unity engine (UnityEngine): Font, TextAsset, and the text layout values
// TextGenerator / TextGenerationSettings (a plain fixed-advance estimate; no glyphs are drawn).
using System;
using System.Text;

namespace UnityEngine
{
    public class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset()
            : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        // For loaders that hold the file's bytes.
        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes ?? new byte[0];
        }

        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(m_Bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }

        public override string ToString()
        {
            return text;
        }
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public float scaleFactor;
        public TextAnchor textAnchor;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
    }

    // Lays text out with a fixed advance: half the font size for narrow (ASCII) characters, the whole
    // font size for wide ones, and one font size times the line spacing per line.
    public sealed class TextGenerator
    {
        public TextGenerator()
        {
        }

        public int characterCountVisible { get; private set; }
        public int lineCount { get; private set; }
        public int fontSizeUsedForBestFit { get; private set; }

        private static float Advance(char c, int fontSize)
        {
            return c < 0x80 ? fontSize * 0.5f : fontSize;
        }

        private static int FontSize(TextGenerationSettings settings)
        {
            return settings.fontSize > 0 ? settings.fontSize : 14;
        }

        private static float LineHeight(TextGenerationSettings settings)
        {
            float spacing = settings.lineSpacing > 0f ? settings.lineSpacing : 1f;
            return FontSize(settings) * spacing;
        }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            str = str ?? string.Empty;
            // settings.font and scaleFactor are never read, so every font measures the same, while
            // Unity measures each glyph of the given font.
            int fontSize = FontSize(settings);
            float lineHeight = LineHeight(settings);
            bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0f;
            bool truncate = settings.verticalOverflow == VerticalWrapMode.Truncate && settings.generationExtents.y > 0f;
            int maxLines = truncate ? Math.Max(1, (int)(settings.generationExtents.y / lineHeight)) : int.MaxValue;
            int lines = str.Length > 0 ? 1 : 0;
            float x = 0f;
            int visible = 0;
            foreach (char c in str)
            {
                if (c == '\n')
                {
                    if (lines + 1 > maxLines)
                    {
                        break;
                    }
                    lines++;
                    x = 0f;
                    visible++;
                    continue;
                }
                float advance = Advance(c, fontSize);
                if (wrap && x + advance > settings.generationExtents.x && x > 0f)
                {
                    if (lines + 1 > maxLines)
                    {
                        break;
                    }
                    lines++;
                    x = 0f;
                }
                x += advance;
                visible++;
            }
            characterCountVisible = visible;
            lineCount = lines;
            // Best fit only clamps the requested size into the min–max range, while Unity's best
            // fit searches for the largest size that lets the text fit generationExtents.
            fontSizeUsedForBestFit = settings.resizeTextForBestFit ? Math.Max(settings.resizeTextMinSize, Math.Min(fontSize, settings.resizeTextMaxSize)) : fontSize;
            return true;
        }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            int fontSize = FontSize(settings);
            float widest = 0f;
            float x = 0f;
            foreach (char c in str ?? string.Empty)
            {
                if (c == '\n')
                {
                    x = 0f;
                    continue;
                }
                x += Advance(c, fontSize);
                widest = Math.Max(widest, x);
            }
            return widest;
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            TextGenerationSettings unbounded = settings;
            unbounded.verticalOverflow = VerticalWrapMode.Overflow;
            Populate(str, unbounded);
            return lineCount * LineHeight(settings);
        }
    }
}
