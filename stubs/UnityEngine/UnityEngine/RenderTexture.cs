// Stand-in for Unity's RenderTexture (UnityEngine): a texture cameras render into; it holds real pixels (only a camera's clear writes them, as nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> pool = new List<RenderTexture>();
        int antiAliasingSamples = 1;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public bool isPowerOfTwo { get; set; }

        public static RenderTexture GetTemporary(int width, int height) =>
            GetTemporary(width, height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1);

        // Reuses a released temporary of the same description, else makes a new one.
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            for (int i = 0; i < pool.Count; i++)
            {
                RenderTexture t = pool[i];
                if (t && t.m_Width == width && t.m_Height == height && t.depth == depthBuffer && t.format == format && t.antiAliasingSamples == antiAliasing)
                {
                    pool.RemoveAt(i);
                    return t;
                }
            }
            return new RenderTexture(width, height, depthBuffer, format) { antiAliasingSamples = antiAliasing };
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp && !pool.Contains(temp)) pool.Add(temp);
        }

        // Fills every pixel, as a camera's clear does.
        internal void Clear(Color color)
        {
            Color32 c = color;
            Color32[] pixels = Pixels;
            for (int i = 0; i < pixels.Length; i++) pixels[i] = c;
        }
    }
}
