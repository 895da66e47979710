// Stand-in for the engine's Texture, Texture2D and RenderTexture: sizes, sampling settings and
// a plain pixel buffer (row 0 is the bottom row, as in the engine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        sRGB = 2
    }

    public partial class Texture : Object
    {
        protected int m_width;
        protected int m_height;
        protected Color[] m_pixels = new Color[0];

        public virtual int width { get { return m_width; } set { m_width = value; } }
        public virtual int height { get { return m_height; } set { m_height = value; } }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        // The pixel buffer, shared by Graphics.Blit and ReadPixels.
        internal Color[] Pixels
        {
            get
            {
                int n = Math.Max(0, m_width) * Math.Max(0, m_height);
                if (m_pixels == null || m_pixels.Length != n)
                {
                    m_pixels = new Color[n];
                }
                return m_pixels;
            }
        }

        internal Color SampleNormalized(float u, float v)
        {
            if (m_width <= 0 || m_height <= 0)
            {
                return Color.clear;
            }
            int px = Mathf.Clamp((int)(u * m_width), 0, m_width - 1);
            int py = Mathf.Clamp((int)(v * m_height), 0, m_height - 1);
            return Pixels[py * m_width + px];
        }
    }

    public partial class Texture2D : Texture
    {
        private bool m_readable = true;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipChain = true, bool linear = false)
        {
            m_width = Math.Max(0, width);
            m_height = Math.Max(0, height);
            format = textureFormat;
            mipmapCount = mipChain ? MipCount(m_width, m_height) : 1;
            this.linear = linear;
            m_pixels = new Color[m_width * m_height];
            Color blank = new Color(0.804f, 0.804f, 0.804f, 0.804f);
            for (int i = 0; i < m_pixels.Length; i++)
            {
                m_pixels[i] = blank;
            }
        }

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }
        internal bool linear { get; private set; }

        private static int MipCount(int w, int h)
        {
            int n = 1;
            int s = Math.Max(w, h);
            while (s > 1)
            {
                s >>= 1;
                n++;
            }
            return n;
        }

        private void CheckReadable()
        {
            if (!m_readable)
            {
                throw new UnityException("Texture '" + name + "' is not readable.");
            }
        }

        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            if (x < 0 || y < 0 || x >= m_width || y >= m_height)
            {
                return;
            }
            Pixels[y * m_width + x] = color;
        }

        public Color[] GetPixels()
        {
            CheckReadable();
            return (Color[])Pixels.Clone();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckReadable();
            Color[] result = new Color[Math.Max(0, blockWidth) * Math.Max(0, blockHeight)];
            Color[] px = Pixels;
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    int sx = x + i;
                    int sy = y + j;
                    if (sx >= 0 && sy >= 0 && sx < m_width && sy < m_height)
                    {
                        result[j * blockWidth + i] = px[sy * m_width + sx];
                    }
                }
            }
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            CheckReadable();
            if (colors == null)
            {
                throw new ArgumentNullException(nameof(colors));
            }
            Color[] px = Pixels;
            if (colors.Length < px.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            Array.Copy(colors, px, px.Length);
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            // Pixels written by SetPixel or SetPixels are seen at once by Graphics.Blit here,
            // whereas Unity's GPU copy only sees them after Apply. This Apply only marks the
            // texture unreadable when asked and uploads or rebuilds no mipmaps.
            if (makeNoLongerReadable)
            {
                m_readable = false;
            }
        }

        // Copies from the active render texture, as the engine does.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            CheckReadable();
            RenderTexture src = RenderTexture.active;
            // With no active render texture nothing is copied, while Unity reads from the screen
            // instead.
            if (src == null)
            {
                return;
            }
            Color[] from = src.Pixels;
            Color[] to = Pixels;
            int sx0 = (int)source.x;
            int sy0 = (int)source.y;
            int w = (int)source.width;
            int h = (int)source.height;
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    int sx = sx0 + i;
                    int sy = sy0 + j;
                    int dx = destX + i;
                    int dy = destY + j;
                    if (sx < 0 || sy < 0 || sx >= src.width || sy >= src.height)
                    {
                        continue;
                    }
                    if (dx < 0 || dy < 0 || dx >= m_width || dy >= m_height)
                    {
                        continue;
                    }
                    to[dy * m_width + dx] = from[sy * src.width + sx];
                }
            }
        }

        internal void LoadDecoded(int width, int height, Color[] pixels)
        {
            m_width = width;
            m_height = height;
            m_pixels = pixels ?? new Color[width * height];
            m_readable = true;
        }
    }

    public partial class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_pool = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            m_width = Math.Max(0, width);
            m_height = Math.Max(0, height);
            this.depth = depth;
            this.format = format;
            m_pixels = new Color[m_width * m_height];
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            for (int i = 0; i < s_pool.Count; i++)
            {
                RenderTexture rt = s_pool[i];
                // Pooled textures are matched on width and height only, so a reused one may keep
                // another depth or format. Unity matches the other parameters as well.
                if (rt != null && rt.m_width == width && rt.m_height == height)
                {
                    s_pool.RemoveAt(i);
                    return rt;
                }
            }
            return new RenderTexture(width, height, depthBuffer, format, readWrite);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !s_pool.Contains(temp))
            {
                if (active == temp)
                {
                    active = null;
                }
                s_pool.Add(temp);
            }
        }
    }
}
