// Stand-in for Unity's Texture (UnityEngine): base of textures; holds size, sampling settings and the pixel storage (RGBA bytes, row 0 at the bottom).
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;
        internal Color32[] m_Pixels;
        static int s_Updates;

        protected Texture() { }

        public virtual int width { get => m_Width; set { m_Width = value; m_Pixels = null; } }
        public virtual int height { get => m_Height; set { m_Height = value; m_Pixels = null; } }
        public TextureWrapMode wrapMode { get => wrapModeU; set { wrapModeU = value; wrapModeV = value; } }
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public uint updateCount { get; internal set; }

        public virtual UnityEngine.Experimental.Rendering.GraphicsFormat graphicsFormat => UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_SRGB;
        public void IncrementUpdateCount() { updateCount++; s_Updates++; }

        // pixel storage shared by the texture types; allocated on first use
        internal Color32[] Pixels
        {
            get
            {
                int n = Math.Max(0, m_Width) * Math.Max(0, m_Height);
                if (m_Pixels == null || m_Pixels.Length != n) m_Pixels = new Color32[n];
                return m_Pixels;
            }
        }

        internal override void OnDestroyInternal() { m_Pixels = null; }
    }
}
