// Stand-in for the Unity engine (UnityEngine.UI): Image (shows a Sprite) and RawImage (shows a
// Texture). They hold what they show; nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        [SerializeField]
        private Sprite m_Sprite;

        [SerializeField]
        private Type m_Type = Type.Simple;

        [SerializeField]
        private float m_FillAmount = 1.0f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Type type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        /// <summary>The filled part, from 0 to 1.</summary>
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        public override Texture mainTexture
        {
            get { return m_Sprite != null ? m_Sprite.texture : null; }
        }

        /// <summary>Sizes the element to the sprite's size in pixels.</summary>
        public override void SetNativeSize()
        {
            if (m_Sprite != null)
            {
                SetSize(m_Sprite.rect.width, m_Sprite.rect.height);
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField]
        private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }

        public override Texture mainTexture
        {
            get { return m_Texture; }
        }

        /// <summary>Sizes the element to the texture's size in pixels.</summary>
        public override void SetNativeSize()
        {
            if (m_Texture != null)
            {
                SetSize(m_Texture.width, m_Texture.height);
            }
        }
    }
}
