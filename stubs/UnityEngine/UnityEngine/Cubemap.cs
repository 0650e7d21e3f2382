// Stand-in for Unity's Cubemap (UnityEngine): six square faces of real pixels.
using System;

namespace UnityEngine
{
    public sealed class Cubemap : Texture
    {
        readonly Color[][] faces = new Color[6][];

        public Cubemap(int width, TextureFormat format, bool mipChain)
        {
            m_Width = width;
            m_Height = width;
            this.format = format;
            for (int i = 0; i < faces.Length; i++) faces[i] = new Color[width * width];
        }

        public TextureFormat format { get; }

        public Color[] GetPixels(CubemapFace face) => (Color[])faces[(int)face].Clone();

        public void SetPixels(Color[] colors, CubemapFace face)
        {
            if (colors == null || colors.Length != faces[(int)face].Length)
                throw new ArgumentException("SetPixels: size of data to be filled was larger than the face");
            Array.Copy(colors, faces[(int)face], colors.Length);
        }

        public void Apply() => IncrementUpdateCount();

        // Fills every face, as a camera's clear does.
        internal void Clear(Color color)
        {
            foreach (Color[] face in faces)
                for (int i = 0; i < face.Length; i++) face[i] = color;
        }
    }
}
