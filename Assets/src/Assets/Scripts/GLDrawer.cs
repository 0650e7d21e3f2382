/*
 * Queues immediate-mode GL line drawing from anywhere in the code and replays it after the camera
 * this component sits on finishes rendering. The static AddDrawer and AddWorldDrawer methods
 * append closures to two static lists. OnPostRender runs each list inside a pushed matrix with the
 * line material's first pass set, then clears it, so callers must queue their shapes again every
 * frame. DrawWCube and DrawLineInScreen build such closures and capture their arguments at call
 * time. DrawGLDottedLine emits vertices directly and must run inside an open GL.Begin(GL.LINES)
 * block.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class GLDrawer : MonoBehaviour
{
    static Material commonGLMaterial;
    static Material worldGLMaterial;
    static List<Action> DrawsFunctions = new List<Action>();
    static List<Action> WorldDrawsFunctions = new List<Action>();
    void Awake()
    {
        // The material is cached here so OnPostRender does not build one each frame; reading
        // GLLineMaterial returns a fresh instance every time.
        commonGLMaterial = GLLineMaterial;
    }
    public static void AddDrawer(Action _action)
    {
        DrawsFunctions.Add(_action);
    }

    public static void AddWorldDrawer(Action _action)
    {
        WorldDrawsFunctions.Add(_action);
    }

    void OnPostRender()
    {
        // The cached material is rebuilt if it has been destroyed or if Awake has not run yet.
        if (commonGLMaterial == null)
        {
            commonGLMaterial = GLLineMaterial;
        }
        if (DrawsFunctions.Count > 0)
        {
            GL.PushMatrix();
            commonGLMaterial.SetPass(0);

            for (int i = 0; i < DrawsFunctions.Count; i++)
            {
                DrawsFunctions[i]();
            }

            GL.PopMatrix();
            // The lists are static, so the first GLDrawer to post-render in a frame drains them,
            // and each queued closure draws for that one frame only.
            DrawsFunctions.Clear();
        }
        if (WorldDrawsFunctions.Count > 0)
        {
            GL.PushMatrix();
            commonGLMaterial.SetPass(0);
            for (int i = 0; i < WorldDrawsFunctions.Count; i++)
            {
                WorldDrawsFunctions[i]();
            }
            GL.PopMatrix();
            WorldDrawsFunctions.Clear();
        }
    }

    public static Material GLLineMaterial
    {
        get
        {
            return new Material(Shader.Find("Lines/Colored Blended"));
        }
    }
    static void CreateLineMaterial()
    {
        if (!worldGLMaterial)
        {
            // Unity has a built-in shader that is useful for drawing
            // simple colored things.
            worldGLMaterial = new Material(Shader.Find("Hidden/Internal-Colored"));
            worldGLMaterial.hideFlags = HideFlags.HideAndDontSave;
            // Turn on alpha blending
            worldGLMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            worldGLMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            // Turn backface culling off
            worldGLMaterial.SetInt("_Cull", (int)CullMode.Off);
            // Turn off depth writes
            worldGLMaterial.SetInt("_ZWrite", 0);
        }
    }

    public static void DrawWCube(Vector3 pu1, Vector3 pu2, Vector3 pu3, Vector3 pu4, Vector3 pd1, Vector3 pd2, Vector3 pd3, Vector3 pd4)
    {
        DrawWCube(pu1, pu2, pu3, pu4, pd1, pd2, pd3, pd4, UGlobalParameters.handler.selectedColor);
    }
    /// <summary>
    /// Emits the twelve edges as GL.LINES vertex pairs: first the pu loop, then the pd loop, then
    /// four edges joining each pu corner to the pd corner with the same index. The corners must be
    /// given in loop order on each face.
    /// </summary>
    public static void DrawWCube(Vector3 pu1, Vector3 pu2, Vector3 pu3, Vector3 pu4, Vector3 pd1, Vector3 pd2, Vector3 pd3, Vector3 pd4, Color col)
    {
        AddDrawer(delegate ()
        {
            GL.Begin(GL.LINES);
            GL.Color(col);
            GL.Vertex(pu1);
            GL.Vertex(pu2);

            GL.Vertex(pu2);
            GL.Vertex(pu3);

            GL.Vertex(pu3);
            GL.Vertex(pu4);

            GL.Vertex(pu4);
            GL.Vertex(pu1);

            GL.Vertex(pd1);
            GL.Vertex(pd2);

            GL.Vertex(pd2);
            GL.Vertex(pd3);

            GL.Vertex(pd3);
            GL.Vertex(pd4);

            GL.Vertex(pd4);
            GL.Vertex(pd1);

            GL.Vertex(pu1);
            GL.Vertex(pd1);

            GL.Vertex(pu2);
            GL.Vertex(pd2);

            GL.Vertex(pu3);
            GL.Vertex(pd3);

            GL.Vertex(pu4);
            GL.Vertex(pd4);

            GL.End();
        });
    }

    /// <summary>
    /// Splits the segment into count+1 dashes and count gaps, each of length L/(2*count+1). For L =
    /// 2: count = floor(2/0.4) = 5 and dash = 0.5*2/5.5 ≈ 0.182. Then x runs 0,2,…,10, giving six
    /// dashes, and the last one ends at 11*0.182 = 2, exactly p2. When p1 equals p2 the direction
    /// is zero, and one zero-length dash is emitted.
    /// </summary>
    public static void DrawGLDottedLine(Vector3 p1, Vector3 p2)
    {
        float dottedSize = 0.4f;
        Vector3 d = Vector3.Normalize(p2 - p1);
        float count = Mathf.Floor(Vector3.Distance(p1, p2) / dottedSize);
        float smallDashLength = 0.5f * Vector3.Distance(p1, p2) / (count + 0.5f);
        float x = 0;

        d = d * smallDashLength;
        for (; x <= count * 2; x += 2)
        {
            GL.Vertex(p1 + x * d);
            GL.Vertex(p1 + (x + 1) * d);
        }
    }

    public static void DrawLineInScreen(Vector3 p1, Vector3 p2, Color col, bool convertPointsToScreen = true)
    {
        AddDrawer(delegate ()
        {
            // Set transformation matrix for drawing to
            // match our camera.
            GL.LoadPixelMatrix();
            // The pixel matrix and a full-screen viewport make vertex x,y map to screen pixels,
            // and z is zeroed because only the screen position is used. With convertPointsToScreen
            // false, p1 and p2 must already be pixel coordinates.
            GL.Viewport(new Rect(0, 0, Screen.width, Screen.height));

            Vector3 v1 = convertPointsToScreen ? CCamera.current.WorldToScreenPoint(p1) : p1;
            v1.z = 0;
            Vector3 v2 = convertPointsToScreen ? CCamera.current.WorldToScreenPoint(p2) : p2;
            v2.z = 0;
            GL.Begin(GL.LINES);
            GL.Color(col);
            GL.Vertex(v1);
            GL.Vertex(v2);
            GL.End();
        });
    }
}
