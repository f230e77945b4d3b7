// Stand-in for the Unity engine (UnityEngine): RenderTexture and its descriptor. Nothing is rendered
// into it; Graphics.Blit copies a Texture2D's pixels in, so ReadPixels can read them back.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public int depthBufferBits { get; set; }
        public RenderTextureFormat colorFormat { get; set; }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        /// <summary>
        /// The readWrite argument is dropped here, while in Unity it sets whether the texture uses
        /// sRGB or linear conversion.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
            : this(width, height, depth, format)
        {
        }

        public RenderTexture(RenderTextureDescriptor desc)
            : this(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat)
        {
        }

        public static RenderTexture active { get; set; }

        /// <summary>Drops the pixels the texture holds; it can be drawn into again.</summary>
        public void Release()
        {
            Pixels = null;
        }

        public override int width { get { return m_Width; } }
        public override int height { get { return m_Height; } }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public RenderTextureDescriptor descriptor
        {
            get { return new RenderTextureDescriptor(m_Width, m_Height, format, depth); }
        }

        // What Graphics.Blit last copied in (bottom row first), or null.
        internal Color[] Pixels { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            for (int i = 0; i < s_Pool.Count; i++)
            {
                RenderTexture rt = s_Pool[i];
                // Reuse matches on size, depth and format only, whatever readWrite is, and the
                // pool is never trimmed; Unity matches the whole request and frees temporaries
                // left unused for a few frames.
                if (rt.m_Width == width && rt.m_Height == height && rt.depth == depthBuffer && rt.format == format)
                {
                    s_Pool.RemoveAt(i);
                    rt.Pixels = null;
                    return rt;
                }
            }
            return new RenderTexture(width, height, depthBuffer, format, readWrite);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !s_Pool.Contains(temp))
            {
                s_Pool.Add(temp);
            }
        }
    }
}
