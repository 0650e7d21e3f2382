/*
 * Turns SVG data into Unity textures, sprites and meshes in two ways. The byte-based methods parse
 * with Unity's vector graphics package and tessellate with the shared tessOptions. The URL-based
 * coroutines load the page into one lazily created off-screen web view and copy its pixels. The
 * byte-based methods catch exceptions and fall back to a placeholder or null, while the coroutines
 * deliver their texture through the callback.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Unity.VectorGraphics;
using VectorUtils = Unity.VectorGraphics.VectorUtils;
using UnityEngine.Networking;
using System.Collections;
using Vuplex.WebView;
using System.Collections.Generic;
/// <summary>
/// Converts SVG data to textures, sprites and meshes.
/// </summary>
public static class SVGLoader
{
    
    /// <summary>
    /// Shared by every byte-based method here, so changing a value changes the tessellation of all
    /// of them.
    /// </summary>
    private static VectorUtils.TessellationOptions tessOptions = new VectorUtils.TessellationOptions
    {
        StepDistance = 100f,
        MaxCordDeviation = 0.5f,
        MaxTanAngleDeviation = 0.1f,
        SamplingStepSize = 0.01f,
    };

    public static Texture2D GetTextureFromSVG(byte[] buff, int w = 0, int h = 0)
    {
        string textureText = System.Text.Encoding.UTF8.GetString(buff);

        Texture2D tex = null;
        try
        {
            MemoryStream stream = new MemoryStream(buff);
            StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8);

            var sceneInfo = SVGParser.ImportSVG(sr);
            sr.Close();

            // Without a requested size the texture is ten times the viewport, e.g. a 200x100
            // viewport gives 2000x1000 pixels.
            int width = (int)(sceneInfo.SceneViewport.width * 10);
            int height = (int)(sceneInfo.SceneViewport.height * 10);
            // Width-to-height ratio of the viewport, used to derive whichever side is not given.
            var scale = sceneInfo.SceneViewport.width / sceneInfo.SceneViewport.height;
            // When both sides are given, only the larger one is kept. For a 200x100 viewport
            // (ratio 2), w=512, h=300 gives 512x256, while w=300, h=512 gives 1024x512. A single
            // nonzero side sets that side and derives the other.
            if (w != 0 && h != 0)
            {
                if (w > h)
                {
                    width = w;
                    height = (int)(w / scale);
                }
                else
                {
                    height = h;
                    width = (int)(h * scale);
                }
            }
            else if (w != 0)
            {
                width = w;
                height = (int)(w / scale);
            }
            else if (h != 0)
            {
                height = h;
                width = (int)(h * scale);
            }

            // Arguments are 100 SVG pixels per unit, centered alignment, no custom pivot, a
            // gradient resolution of 128 and a flipped Y axis.
            var spite = VectorUtils.BuildSprite(VectorUtils.TessellateScene(sceneInfo.Scene, tessOptions),
                100, Unity.VectorGraphics.VectorUtils.Alignment.Center, Vector2.zero, 128, true);
            var mat = new UnityEngine.Material(Shader.Find("Sprites/Default"));

            // Renders the sprite at the computed size with 8x antialiasing, using a fresh
            // Sprites/Default material.
            tex = VectorUtils.RenderSpriteToTexture2D(spite, width, height, mat, 8);
            tex.filterMode = FilterMode.Trilinear;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.anisoLevel = 8;
        }
        catch (Exception err)
        {
            // On any parse or render failure the error is logged and a 1x1 placeholder texture is
            // returned instead of null.
            Debug.Log("Error then parse svg: " + err.Message);
            tex = new Texture2D(1, 1);
            tex.SetPixel(1, 1, new Color(1, 1, 1, 1));
            tex.Apply();
        }
        return tex;
    }


    /// <summary>
    /// Parses like GetTextureFromSVG but returns the tessellated sprite itself, built at 100 SVG
    /// pixels per unit.
    /// </summary>
    public static Sprite GetSpriteFromSVG(byte[] buff, int w = 0, int h = 0)
    {
        string textureText = System.Text.Encoding.UTF8.GetString(buff);

        Sprite resSprite = null;
        try
        {
            MemoryStream stream = new MemoryStream(buff);
            StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8);

            var sceneInfo = SVGParser.ImportSVG(sr);
            sr.Close();

            int width = (int)(sceneInfo.SceneViewport.width);
            int height = (int)(sceneInfo.SceneViewport.height);
            var scale = sceneInfo.SceneViewport.width / sceneInfo.SceneViewport.height;
            if (w != 0 && h != 0)
            {
                if (w > h)
                {
                    width = w;
                    height = (int)(w / scale);
                }
                else
                {
                    height = h;
                    width = (int)(h * scale);
                }
            }
            else if (w != 0)
            {
                width = w;
                height = (int)(w / scale);
            }
            else if (h != 0)
            {
                height = h;
                width = (int)(h * scale);
            }

            var spite = VectorUtils.BuildSprite(VectorUtils.TessellateScene(sceneInfo.Scene, tessOptions),
                100, VectorUtils.Alignment.Center, Vector2.zero, 128, true);

            
            resSprite = spite;
        }
        catch (Exception err)
        {
            // On failure a 1x1 sprite over a placeholder texture is returned instead of null.
            Debug.Log("Error then parse svg: " + err.Message);
            Texture2D tex = new Texture2D(1, 1);
            tex.SetPixel(1, 1, new Color(1, 1, 1, 1));
            tex.Apply();
        resSprite =UnityEngine.Sprite.Create(tex, new Rect(0, 0, 1, 1), Vector2.zero);
        }
        return resSprite;
    }

    /// <summary>
    /// Created on the first URL request and reused by both coroutines, so overlapping calls share
    /// one page and one size.
    /// </summary>
    private static IWebView webView = null;

    /// <summary>
    /// Loads the URL, reads the root element's width and height through JavaScript, resizes the
    /// view to them and copies its pixels into an RGBA32 texture that is passed to callback.
    /// </summary>
    public static IEnumerator GetTextureFromSVG(string url, System.Action<Texture2D> callback = null)
    {
        if (webView == null)
        {
            // WebViewPrefab must not be used for the following functionality.
            webView = Vuplex.WebView.Web.CreateWebView();

            // The WebView must be initialized before LoadUrl() is called.
            yield return webView.Init(200, 200);

            // Wait until the WebView is fully initialized.
            while (!webView.IsInitialized) { yield return null; }

            // For a transparent WebView (this uses JavaScript and therefore might not work on some websites):
            webView.SetDefaultBackgroundEnabled(false);

            yield return null;
        }
        webView.LoadUrl(url);


        System.Threading.Tasks.Task<byte[]> textureData;

        bool isLoading = false;
        // Each call adds another handler that is not removed; earlier handlers only set the flags
        // captured by their own calls.
        webView.LoadProgressChanged += (sender, eventArgs) =>
        {
            if (eventArgs.Type == ProgressChangeType.Finished)
            {
                isLoading = true;
            }
        };
        while (!isLoading)
        {
            yield return null;
        }
        yield return null;
        yield return null;
        yield return null;

        int w=0, h =0;
        bool valSetuped = false;
        // The result arrives as a string, is converted by CUtility.ToFloat and rounded up, so
        // 150.2 becomes 151.
        webView.ExecuteJavaScript("document.rootElement.width.baseVal.value", new System.Action<string>((string val)=>
        {
            w = Mathf.CeilToInt(CUtility.ToFloat(val));
            valSetuped = true;
        }));

        while (!valSetuped)
        {
                yield return null;
        }

        // Cleared so the next loop waits for the height callback instead of passing on the flag
        // left by the width.
        valSetuped = false;
        webView.ExecuteJavaScript("document.rootElement.height.baseVal.value", new System.Action<string>((string val) =>
        {
            h = Mathf.CeilToInt(CUtility.ToFloat(val));
            valSetuped = true;
        }));

        while (!valSetuped)
        {
            yield return null;
        }

        // The view takes the SVG's own size, so the captured texture has that size.
        webView.Resize(w, h);
        yield return null;
        yield return null;
        yield return null;

        textureData = webView.GetRawTextureData();
        // If the data task has not finished after this yield, reading Result below blocks until it
        // does.
        yield return textureData;
        Texture2D tex = new Texture2D(webView.Size.x, webView.Size.y, TextureFormat.RGBA32, false);
        tex.LoadRawTextureData(textureData.Result);
        tex.Apply();

        callback?.Invoke(tex);
    }

    /// <summary>
    /// Same flow as the URL overload of GetTextureFromSVG. The view is always resized to 2048x2048
    /// and captured one second after loading, with no size query.
    /// </summary>
    public static IEnumerator GetTextureFromPDF(string url, System.Action<Texture2D> callback = null)
    {
        if (webView == null)
        {
            // WebViewPrefab must not be used for the following functionality.
            webView = Vuplex.WebView.Web.CreateWebView();

            // The WebView must be initialized before LoadUrl() is called.
            yield return webView.Init(200, 200);

            // Wait until the WebView is fully initialized.
            while (!webView.IsInitialized) { yield return null; }

            // For a transparent WebView (this uses JavaScript and therefore might not work on some websites):
            webView.SetDefaultBackgroundEnabled(false);
        }

        webView.LoadUrl(url);


        System.Threading.Tasks.Task<byte[]> textureData;

        bool isLoading = false;
        webView.LoadProgressChanged += (sender, eventArgs) =>
        {
            if (eventArgs.Type == ProgressChangeType.Finished)
            {
                isLoading = true;
            }
        };
        while (!isLoading)
        {
            yield return null;
        }

        yield return null;

        int w = 2048, h = 2048;
        webView.Resize(w, h);
        yield return new WaitForSeconds(1f);
        textureData = webView.GetRawTextureData();
        yield return textureData;
        Texture2D tex = new Texture2D(webView.Size.x, webView.Size.y, TextureFormat.RGBA32, false);
        tex.LoadRawTextureData(textureData.Result);
        tex.Apply();

        callback?.Invoke(tex);
    }

    /// <summary>
    /// Tessellates the SVG into a new Mesh at 100 SVG pixels per unit with a flipped Y axis.
    /// Exceptions are swallowed: a parse failure returns null, while a failure inside FillMesh
    /// returns the new, possibly partly filled mesh.
    /// </summary>
    public static Mesh GetMeshFromSVG(byte[] buff)
    {
        Mesh mesh = null;
        try
        {
            string textureText = System.Text.Encoding.UTF8.GetString(buff);

            MemoryStream stream = new MemoryStream(buff);
            StreamReader sr = new StreamReader(stream, System.Text.Encoding.UTF8);

            var sceneInfo = SVGParser.ImportSVG(sr);
            sr.Close();

            var geoms = VectorUtils.TessellateScene(sceneInfo.Scene, tessOptions);

            mesh = new Mesh();

            VectorUtils.FillMesh(mesh, geoms, 100, true);
        }
        catch (Exception)
        {
        }

        return mesh;
    }
}
