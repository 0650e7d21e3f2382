// Stand-in for the GPUTextureScaler community script (resizes a texture by rendering it on the GPU): here the pixels are resampled on the CPU.
using UnityEngine;

public static class GPUTextureScaler
{
    public static Texture2D Scaled(Texture2D src, int width, int height, FilterMode mode = FilterMode.Trilinear)
    {
        var result = new Texture2D(width, height, TextureFormat.RGBA32, false);
        if (src == null)
            return result;
        Color[] from = src.GetPixels();
        int sw = src.width, sh = src.height;
        var to = new Color[width * height];
        for (int y = 0; y < height; y++)
        {
            float v = (y + 0.5f) / height * sh - 0.5f;
            for (int x = 0; x < width; x++)
            {
                float u = (x + 0.5f) / width * sw - 0.5f;
                if (mode == FilterMode.Point)
                {
                    int px = Mathf.Clamp(Mathf.RoundToInt(u), 0, sw - 1);
                    int py = Mathf.Clamp(Mathf.RoundToInt(v), 0, sh - 1);
                    to[y * width + x] = from[py * sw + px];
                    continue;
                }
                int x0 = Mathf.Clamp(Mathf.FloorToInt(u), 0, sw - 1), x1 = Mathf.Min(x0 + 1, sw - 1);
                int y0 = Mathf.Clamp(Mathf.FloorToInt(v), 0, sh - 1), y1 = Mathf.Min(y0 + 1, sh - 1);
                float fx = Mathf.Clamp01(u - x0), fy = Mathf.Clamp01(v - y0);
                Color bottom = Color.Lerp(from[y0 * sw + x0], from[y0 * sw + x1], fx);
                Color top = Color.Lerp(from[y1 * sw + x0], from[y1 * sw + x1], fx);
                to[y * width + x] = Color.Lerp(bottom, top, fy);
            }
        }
        result.SetPixels(to);
        result.Apply();
        return result;
    }
}
