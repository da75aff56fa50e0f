// Stand-in for the Unity engine's textures, render textures and sprites, so the game's scripts run outside the engine; a Texture2D keeps its pixels in memory, nothing is uploaded or drawn.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        R8 = 63, RG16 = 62
    }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, DefaultHDR = 9, ARGBFloat = 11, RFloat = 14, RHalf = 15, R8 = 16 }


    public class Texture : Object
    {
        internal int m_Width, m_Height;

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must not be negative.");
            m_Width = width;
            m_Height = height;
            format = textureFormat;
            m_Pixels = new Color[width * height];
        }

        public override int width { get => m_Width; set => throw new NotSupportedException("Texture2D width is read-only; use Resize."); }
        public override int height { get => m_Height; set => throw new NotSupportedException("Texture2D height is read-only; use Resize."); }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }


        public void Apply() { }

        static int BytesPerPixel(TextureFormat f)
        {
            switch (f)
            {
                case TextureFormat.Alpha8: case TextureFormat.R8: return 1;
                case TextureFormat.RGB24: return 3;
                case TextureFormat.RGBA32: case TextureFormat.ARGB32: case TextureFormat.BGRA32: return 4;
                default: return 0;
            }
        }

        // Raw bytes in the texture's own format, rows from the bottom up, as the engine stores them.
        public void LoadRawTextureData(byte[] data)
        {
            int bpp = BytesPerPixel(format);
            // Only 1-, 3- and 4-byte formats are read; Unity's LoadRawTextureData accepts every
            // format.
            if (bpp == 0) throw new NotSupportedException("LoadRawTextureData: texture format " + format + " is not supported by this stand-in.");
            if (data == null || data.Length < m_Pixels.Length * bpp) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            const float k = 1f / 255f;
            for (int p = 0; p < m_Pixels.Length; p++)
            {
                int o = p * bpp;
                switch (format)
                {
                    case TextureFormat.Alpha8: m_Pixels[p] = new Color(1f, 1f, 1f, data[o] * k); break;
                    case TextureFormat.R8: m_Pixels[p] = new Color(data[o] * k, 0f, 0f, 1f); break;
                    case TextureFormat.RGB24: m_Pixels[p] = new Color(data[o] * k, data[o + 1] * k, data[o + 2] * k, 1f); break;
                    case TextureFormat.RGBA32: m_Pixels[p] = new Color(data[o] * k, data[o + 1] * k, data[o + 2] * k, data[o + 3] * k); break;
                    case TextureFormat.ARGB32: m_Pixels[p] = new Color(data[o + 1] * k, data[o + 2] * k, data[o + 3] * k, data[o] * k); break;
                    case TextureFormat.BGRA32: m_Pixels[p] = new Color(data[o + 2] * k, data[o + 1] * k, data[o] * k, data[o + 3] * k); break;
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        /// <summary>
        /// depth and format are dropped; Unity's RenderTexture keeps them.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
        {
            if (texture == null) { Debug.LogError("Sprite.Create: texture is null."); return null; }
            // Only the texture's name is kept; rect, pivot and the other arguments are ignored,
            // where Unity builds the sprite from them.
            return new Sprite { name = texture.name };
        }
    }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
}
