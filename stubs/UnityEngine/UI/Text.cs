// Stand-in for the Unity engine (UnityEngine.UI): Text, a label. It holds its string and font
// settings; nothing is drawn, and its text generators measure through the TextGenerator stand-in.
using System;
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_Text = string.Empty;

        [SerializeField]
        private Font m_Font;

        [SerializeField]
        private int m_FontSize = 14;

        [SerializeField]
        private TextAnchor m_Alignment = TextAnchor.UpperLeft;

        [SerializeField]
        private bool m_BestFit;

        [SerializeField]
        private int m_MinSize = 10;

        [SerializeField]
        private int m_MaxSize = 40;

        [SerializeField]
        private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;

        [NonSerialized]
        private TextGenerator m_TextCache;

        [NonSerialized]
        private TextGenerator m_TextCacheForLayout;
        private bool m_TextDirty = true;

        /// <summary>An empty or null value gives the empty string.</summary>
        public virtual string text
        {
            get { return m_Text; }
            set
            {
                m_Text = string.IsNullOrEmpty(value) ? string.Empty : value;
                m_TextDirty = true;
            }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }

        public bool resizeTextForBestFit
        {
            get { return m_BestFit; }
            set { m_BestFit = value; }
        }

        public int resizeTextMinSize
        {
            get { return m_MinSize; }
            set { m_MinSize = value; }
        }

        public int resizeTextMaxSize
        {
            get { return m_MaxSize; }
            set { m_MaxSize = value; }
        }

        public HorizontalWrapMode horizontalOverflow
        {
            get { return m_HorizontalOverflow; }
            set { m_HorizontalOverflow = value; }
        }

        /// <summary>The generator of the shown text, filled at the end of the frame the text changed.</summary>
        public TextGenerator cachedTextGenerator
        {
            get
            {
                if (m_TextCache == null)
                {
                    m_TextCache = new TextGenerator();
                }
                return m_TextCache;
            }
        }

        public TextGenerator cachedTextGeneratorForLayout
        {
            get
            {
                if (m_TextCacheForLayout == null)
                {
                    m_TextCacheForLayout = new TextGenerator();
                }
                return m_TextCacheForLayout;
            }
        }

        /// <summary>Canvas pixels per UI unit: the canvas scale factor.</summary>
        public float pixelsPerUnit
        {
            get
            {
                Canvas canvas = GetComponentInParent<Canvas>();
                return canvas != null ? canvas.scaleFactor : 1f;
            }
        }

        public virtual float preferredWidth
        {
            get { return cachedTextGeneratorForLayout.GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero)) / pixelsPerUnit; }
        }

        /// <summary>
        /// Unity lays changed text out when it rebuilds the canvas at the end of the frame; here the
        /// generator is filled at that point, for the element's current size.
        /// </summary>
        private void LateUpdate()
        {
            if (m_TextDirty)
            {
                m_TextDirty = false;
                cachedTextGenerator.Populate(m_Text, GetGenerationSettings(rectTransform.rect.size));
            }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            TextGenerationSettings settings = new TextGenerationSettings();
            settings.generationExtents = extents;
            settings.font = font;
            settings.fontSize = fontSize;
            settings.resizeTextForBestFit = resizeTextForBestFit;
            settings.resizeTextMinSize = resizeTextMinSize;
            settings.resizeTextMaxSize = resizeTextMaxSize;
            settings.textAnchor = alignment;
            settings.scaleFactor = pixelsPerUnit;
            settings.color = color;
            settings.pivot = rectTransform.pivot;
            settings.horizontalOverflow = horizontalOverflow;
            return settings;
        }
    }
}
