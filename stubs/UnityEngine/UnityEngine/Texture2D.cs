// Stand-in for Unity's Texture2D (UnityEngine): a readable 2D texture with real pixel storage; images are decoded/encoded by ImageConversion.
using System;
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        TextureFormat m_Format = TextureFormat.RGBA32;
        int m_MipCount = 1;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Init(width, height, textureFormat, mipChain ? MipCount(width, height) : 1);
        }

        void Init(int w, int h, TextureFormat format, int mips)
        {
            if (w < 0 || h < 0) throw new UnityException("Failed to create texture because of invalid parameters.");
            m_Width = w;
            m_Height = h;
            m_Format = format;
            m_MipCount = mips;
            m_Pixels = null;
            // a new texture is filled with opaque-ish gray in Unity; here transparent black until set
        }
        static int MipCount(int w, int h)
        {
            int n = 1, s = Math.Max(w, h);
            while (s > 1) { s >>= 1; n++; }
            return n;
        }

        public override int width { get => m_Width; set => throw new NotSupportedException("Texture2D.width can't be set; use Reinitialize"); }
        public override int height { get => m_Height; set => throw new NotSupportedException("Texture2D.height can't be set; use Reinitialize"); }
        public TextureFormat format => m_Format;
        public override GraphicsFormat graphicsFormat
        {
            get
            {
                switch (m_Format)
                {
                    case TextureFormat.RGB24: return GraphicsFormat.R8G8B8_SRGB;
                    case TextureFormat.BGRA32: return GraphicsFormat.B8G8R8A8_SRGB;
                    case TextureFormat.R8: return GraphicsFormat.R8_UNorm;
                    case TextureFormat.RFloat: return GraphicsFormat.R32_SFloat;
                    case TextureFormat.RGBAHalf: return GraphicsFormat.R16G16B16A16_SFloat;
                    case TextureFormat.RGBAFloat: return GraphicsFormat.R32G32B32A32_SFloat;
                    default: return GraphicsFormat.R8G8B8A8_SRGB;
                }
            }
        }

        internal void SetImage(int w, int h, Color32[] pixels, TextureFormat format)
        {
            m_Width = w;
            m_Height = h;
            m_Format = format;
            m_Pixels = pixels;
            if (m_MipCount > 1) m_MipCount = MipCount(w, h);
            IncrementUpdateCount();
        }

        int Index(int x, int y)
        {
            x = Wrap(x, m_Width, wrapModeU);
            y = Wrap(y, m_Height, wrapModeV);
            return y * m_Width + x;
        }
        static int Wrap(int v, int size, TextureWrapMode mode)
        {
            if (size <= 0) return 0;
            switch (mode)
            {
                case TextureWrapMode.Repeat: v %= size; if (v < 0) v += size; return v;
                case TextureWrapMode.Mirror:
                    {
                        int period = size * 2;
                        v %= period; if (v < 0) v += period;
                        return v < size ? v : period - 1 - v;
                    }
                default: return v < 0 ? 0 : (v >= size ? size - 1 : v);
            }
        }

        public Color GetPixel(int x, int y) => m_Width == 0 || m_Height == 0 ? Color.clear : (Color)Pixels[Index(x, y)];
        public Color GetPixelBilinear(float u, float v)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = GetPixel(x0, y0), b = GetPixel(x0 + 1, y0), c = GetPixel(x0, y0 + 1), d = GetPixel(x0 + 1, y0 + 1);
            return Color.LerpUnclamped(Color.LerpUnclamped(a, b, tx), Color.LerpUnclamped(c, d, tx), ty);
        }
        public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            var px = Pixels;
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = px[(y + j) * m_Width + x + i];
            return result;
        }
        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels[y * m_Width + x] = color;
        }
        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            var px = Pixels;
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    px[(y + j) * m_Width + x + i] = colors[j * blockWidth + i];
        }
        void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + " + " + w + " > " + m_Width + " or " + y + " + " + h + " > " + m_Height + ")");
        }

        public void Apply() => IncrementUpdateCount();

        // reads from RenderTexture.active, whose pixels are whatever was written to it (drawing is a no-op)
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            Texture src = RenderTexture.active;
            var dst = Pixels;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            Color32[] sp = src != null ? src.Pixels : null;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int dx = destX + i, dy = destY + j;
                    if (dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height) continue;
                    int x = sx + i, y = sy + j;
                    Color32 c = default;
                    if (sp != null && x >= 0 && y >= 0 && x < src.m_Width && y < src.m_Height) c = sp[y * src.m_Width + x];
                    dst[dy * m_Width + dx] = c;
                }
        }

        public void LoadRawTextureData(byte[] data)
        {
            var px = Pixels;
            int bpp = BytesPerPixel(m_Format);
            if (data == null || data.Length < px.Length * bpp) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < px.Length; i++)
            {
                int o = i * bpp;
                switch (m_Format)
                {
                    case TextureFormat.RGB24: px[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.ARGB32: px[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    case TextureFormat.BGRA32: px[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
                    case TextureFormat.Alpha8: px[i] = new Color32(255, 255, 255, data[o]); break;
                    case TextureFormat.R8: px[i] = new Color32(data[o], 0, 0, 255); break;
                    default: px[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                }
            }
        }
        static int BytesPerPixel(TextureFormat f)
        {
            switch (f)
            {
                case TextureFormat.RGB24: return 3;
                case TextureFormat.Alpha8: case TextureFormat.R8: return 1;
                default: return 4;
            }
        }
    }
}
