/*
 * Draws translucent bars on both screen sides so the middle shows a frame of aspect rw:rh. A
 * single static instance is reached through the Enable overloads. When enabling, they create the
 * instance if it is missing, reset both ratios to 1000 and then apply any given size.
 */
using UnityEngine;
using System;

public class RenderClipFrameDrawer : MonoBehaviour
{
    /// <summary>
    /// Set by the latest Awake, or by CheckHandler when none exists.
    /// </summary>
    private static RenderClipFrameDrawer handler;
    public float rw = 1;
    public float rh = 1;
    Color dColor = new Color(0.22f, 0.35f, 0.65f, 0.7f);

    void Awake()
    {
        handler = this;
    }

    public static void Enable(bool enable)
    {
        // Disabling with no handler returns without creating one.
        if (!enable && handler == null) return;
        CheckHandler();
        handler.enabled = enable;
    }

    public static void Enable(bool enable, String sAlias)
    {
        CheckHandler();
        handler.enabled = enable;
        if (!enable || String.IsNullOrEmpty(sAlias)) return;
        // Example: an alias of name=16x9 splits into 16 and 9 for rw and rh; text that fails to
        // parse sets that field to 0.
        String[] sL = sAlias.Split('=');
        if (sL.Length <= 1) return;
        sL = sL[1].Split('x');
        if (sL.Length <= 1) return;
        float.TryParse(sL[0], out handler.rw);
        float.TryParse(sL[1], out handler.rh);
    }

    public static void Enable(bool enable, String sWidth, String sHeight)
    {
        CheckHandler();
        handler.enabled = enable;
        if (!enable || String.IsNullOrEmpty(sWidth) || String.IsNullOrEmpty(sHeight)) return;
        float.TryParse(sWidth, out handler.rw);
        float.TryParse(sHeight, out handler.rh);
    }

    public static void Enable(bool enable, float width, float height)
    {
        CheckHandler();
        handler.enabled = enable;
        if (!enable) return;
        handler.rh = height;
        handler.rw = width;
    }

    private static void CheckHandler()
    {
        if (handler == null)
        {
            handler = new GameObject("RenderClipFrameDrawer").AddComponent<RenderClipFrameDrawer>();
        }
        handler.rh = 1000;
        handler.rw = 1000;
    }

    private void Update()
    {
        if (!URGui.in3D) return;
        // sh is the frame width at full screen height. At 1920x1080 with rw equal to rh, sh is
        // 1080 and each bar, elW, is 420 pixels wide.
        float sh = rw * Screen.height / rh;
        float elW = (Screen.width - sh) * 0.5f;
        // Each frame in 3D view, a callback that draws the two bars as quads in pixel space is
        // handed to GLDrawer.
        GLDrawer.AddDrawer(() =>
        {
            Rect r = new Rect(0, 0, Screen.width, Screen.height);
            GL.LoadPixelMatrix();
            GL.Viewport(r);
            GL.Begin(GL.QUADS);
            GL.Color(dColor);
            GL.Vertex(new Vector3(0, 0, 0)); // draw a quad
            GL.Vertex(new Vector3(0, Screen.height, 0));
            GL.Vertex(new Vector3(elW, Screen.height, 0));
            GL.Vertex(new Vector3(elW, 0, 0));

            GL.Vertex(new Vector3(Screen.width - elW, 0, 0)); // draw a quad
            GL.Vertex(new Vector3(Screen.width - elW, Screen.height, 0));
            GL.Vertex(new Vector3(Screen.width, Screen.height, 0));
            GL.Vertex(new Vector3(Screen.width, 0, 0));
            GL.End();
        }
        );
    }
}
