// Stand-in for the Unity engine (UnityEngine): Texture, Texture2D (size, format and pixels held for real;
// PNG/JPG decoding and encoding handed on to SkiaSharp) and Cubemap.
using System;
using SkiaSharp;

namespace UnityEngine
{
    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        protected Texture()
        {
        }

        public virtual int width { get { return m_Width; } }
        public virtual int height { get { return m_Height; } }
        public TextureWrapMode wrapMode { get; set; }
        public virtual int mipmapCount { get { return 1; } }
    }

    // Pixels are stored row by row from the bottom row (row 0) up, as Unity does.
    public class Texture2D : Texture
    {
        private Color[] m_Pixels;
        private TextureFormat m_Format;
        private bool m_MipChain;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Init(width, height, textureFormat, mipChain);
        }

        private void Init(int w, int h, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = w;
            m_Height = h;
            m_Format = textureFormat;
            m_MipChain = mipChain;
            m_Pixels = new Color[w * h];
            // A new texture starts opaque white.
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                m_Pixels[i] = new Color(1f, 1f, 1f, 1f);
            }
        }

        public TextureFormat format { get { return m_Format; } }

        public override int mipmapCount
        {
            get
            {
                if (!m_MipChain)
                {
                    return 1;
                }
                int n = 1;
                int size = Math.Max(m_Width, m_Height);
                while (size > 1)
                {
                    size >>= 1;
                    n++;
                }
                return n;
            }
        }

        private bool IsFloatFormat
        {
            get
            {
                return m_Format == TextureFormat.RHalf || m_Format == TextureFormat.RGHalf || m_Format == TextureFormat.RGBAHalf
                    || m_Format == TextureFormat.RFloat || m_Format == TextureFormat.RGFloat;
            }
        }

        // What the texture's format keeps of a colour: 8 bits a channel, no alpha in RGB24/RGB565.
        private Color Store(Color c)
        {
            if (!IsFloatFormat)
            {
                c = (Color)(Color32)c;
            }
            if (m_Format == TextureFormat.RGB24 || m_Format == TextureFormat.RGB565)
            {
                c.a = 1f;
            }
            return c;
        }

        private int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                v %= size;
                return v < 0 ? v + size : v;
            }
            return v < 0 ? 0 : (v >= size ? size - 1 : v);
        }

        public bool Reinitialize(int width, int height)
        {
            Init(width, height, m_Format, m_MipChain);
            return true;
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            return m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
        }

        // Coordinates outside the texture are clamped or repeated by the wrap mode, as in GetPixel.
        public void SetPixel(int x, int y, Color color)
        {
            if (m_Width == 0 || m_Height == 0)
            {
                return;
            }
            m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)] = Store(color);
        }

        public Color[] GetPixels()
        {
            return (Color[])m_Pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length < m_Pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                m_Pixels[i] = Store(colors[i]);
            }
        }

        public Color32[] GetPixels32()
        {
            Color32[] result = new Color32[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = m_Pixels[i];
            }
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length < m_Pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                m_Pixels[i] = Store(colors[i]);
            }
        }

        // Uploading to the GPU: nothing to do here.
        public void Apply()
        {
        }

        // Copies a rectangle (bottom-left origin) of the active render texture into this texture.
        // With no render texture, or one that nothing was drawn into, there is nothing to read and
        // the pixels are kept.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            if (rt == null || rt.Pixels == null)
            {
                return;
            }
            int sx = (int)source.x;
            int sy = (int)source.y;
            int w = (int)source.width;
            int h = (int)source.height;
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    int px = sx + i;
                    int py = sy + j;
                    int dx = destX + i;
                    int dy = destY + j;
                    if (px < 0 || py < 0 || px >= rt.width || py >= rt.height || dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height)
                    {
                        // Pixels outside the render texture or this texture are skipped without a
                        // message here, unlike Unity, which logs an error for a rectangle that
                        // reads outside the render target.
                        continue;
                    }
                    m_Pixels[dy * m_Width + dx] = Store(rt.Pixels[py * rt.width + px]);
                }
            }
        }

        // Decodes PNG or JPG bytes; the texture takes the image's size. Returns false for data
        // that is not an image.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            using (SKData encoded = SKData.CreateCopy(data))
            using (SKCodec codec = SKCodec.Create(encoded))
            {
                if (codec == null)
                {
                    return false;
                }
                SKImageInfo info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
                using (SKBitmap bitmap = SKBitmap.Decode(codec, info))
                {
                    if (bitmap == null)
                    {
                        return false;
                    }
                    bool jpg = codec.EncodedFormat == SKEncodedImageFormat.Jpeg;
                    Init(bitmap.Width, bitmap.Height, jpg ? TextureFormat.RGB24 : TextureFormat.RGBA32, m_MipChain);
                    ReadOnlySpan<byte> rgba = bitmap.GetPixelSpan();
                    int stride = bitmap.RowBytes;
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        int row = (bitmap.Height - 1 - y) * bitmap.Width;
                        for (int x = 0; x < bitmap.Width; x++)
                        {
                            int o = y * stride + x * 4;
                            m_Pixels[row + x] = new Color32(rgba[o], rgba[o + 1], rgba[o + 2], rgba[o + 3]);
                        }
                    }
                }
            }
            return true;
        }

        private SKBitmap ToBitmap()
        {
            SKBitmap bitmap = new SKBitmap(new SKImageInfo(m_Width, m_Height, SKColorType.Rgba8888, SKAlphaType.Unpremul));
            Span<byte> rgba = bitmap.GetPixelSpan();
            int stride = bitmap.RowBytes;
            for (int y = 0; y < m_Height; y++)
            {
                int row = (m_Height - 1 - y) * m_Width;
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = m_Pixels[row + x];
                    int o = y * stride + x * 4;
                    rgba[o] = c.r;
                    rgba[o + 1] = c.g;
                    rgba[o + 2] = c.b;
                    rgba[o + 3] = c.a;
                }
            }
            return bitmap;
        }

        private byte[] Encode(SKEncodedImageFormat imageFormat, int quality)
        {
            using (SKBitmap bitmap = ToBitmap())
            using (SKData encoded = bitmap.Encode(imageFormat, quality))
            {
                return encoded.ToArray();
            }
        }

        public byte[] EncodeToPNG()
        {
            return Encode(SKEncodedImageFormat.Png, 100);
        }

        public byte[] EncodeToJPG()
        {
            return EncodeToJPG(75);
        }

        public byte[] EncodeToJPG(int quality)
        {
            return Encode(SKEncodedImageFormat.Jpeg, quality);
        }
    }

    /// <summary>
    /// This Cubemap has no faces, pixels or constructors of its own, unlike Unity's, which holds
    /// six square faces with per-face pixel access.
    /// </summary>
    public class Cubemap : Texture
    {
    }
}
