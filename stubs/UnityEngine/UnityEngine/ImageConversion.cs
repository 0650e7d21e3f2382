// Stand-in for Unity's ImageConversion (UnityEngine): decodes PNG/JPG into Texture2D with StbImageSharp and encodes with StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null) throw new NullReferenceException("tex");
            if (data == null || data.Length == 0) return false;
            ImageResult img;
            try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return LoadFailed(tex); }
            if (img == null || img.Data == null) return LoadFailed(tex);
            int w = img.Width, h = img.Height;
            var px = new Color32[w * h];
            var d = img.Data;
            for (int y = 0; y < h; y++)
            {
                int srcRow = (h - 1 - y) * w * 4; // image files store the top row first; Unity's row 0 is the bottom
                for (int x = 0; x < w; x++)
                {
                    int o = srcRow + x * 4;
                    px[y * w + x] = new Color32(d[o], d[o + 1], d[o + 2], d[o + 3]);
                }
            }
            bool isJpg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
            tex.SetImage(w, h, px, isJpg ? TextureFormat.RGB24 : TextureFormat.RGBA32);
            return true;
        }

        // Unity leaves an 8x8 red-question-mark texture when decoding fails; here a red 8x8 texture
        static bool LoadFailed(Texture2D tex)
        {
            var px = new Color32[64];
            for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 0, 0, 255);
            tex.SetImage(8, 8, px, TextureFormat.RGBA32);
            return false;
        }

        static byte[] TopDownRgba(Texture2D tex, bool alpha)
        {
            int w = tex.width, h = tex.height, n = alpha ? 4 : 3;
            var px = tex.Pixels;
            var data = new byte[w * h * n];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var c = px[y * w + x];
                    int o = ((h - 1 - y) * w + x) * n;
                    data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b;
                    if (alpha) data[o + 3] = c.a;
                }
            return data;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            if (tex == null || tex.width == 0 || tex.height == 0) return null;
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WritePng(TopDownRgba(tex, true), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }
        public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);
        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            if (tex == null || tex.width == 0 || tex.height == 0) return null;
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WriteJpg(TopDownRgba(tex, false), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms, Mathf.Clamp(quality, 1, 100));
                return ms.ToArray();
            }
        }
    }
}
