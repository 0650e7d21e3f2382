/*
 * Draws 2D plan symbols by queuing GL callbacks through GLDrawer.AddDrawer, and draws nothing
 * while URGui.in3D is set. The type-based Draw first asks PresetManager for an OPObject named
 * after the type. A preset that is found is drawn as its line list; otherwise the plan style picks
 * a set of per-type routines. Each routine places points from center: wWidth sets the extent along
 * transform.forward, width the extent along transform.right, and a negative localScale.x mirrors
 * the sideways offsets. DrawPrev draws a preset's lines immediately instead of queuing them.
 */
using UnityEngine;

public class OPDrawer
{
    /// <summary>
    /// Queues one callback that redraws the preset's lines on each GLDrawer pass. Nothing is queued
    /// in 3D mode or when transform is null. The callback reads transform and opObj.lines when it
    /// runs, so later moves, rotations and list edits show up. It checks them for null again
    /// because the Unity object can be destroyed between queuing and drawing.
    /// </summary>
    public static void Draw(OPObject opObj, Material mat, Transform transform, Vector3 center, float wWidth, float width, Color dCol)
    {
        if (URGui.in3D)
        {
            return;
        }

        if (transform == null)
        {
            return;
        }

        Vector3 pUp = Vector3.up * 0.1f;

        GLDrawer.AddDrawer(() =>
        {
            if (transform == null || opObj == null || opObj.lines == null)
            {
                return;
            }

            for (int i = 0; i < opObj.lines.Count; ++i)
            {
                OPLine _line = opObj.lines[i];

                // Each OPLine point is in local plan units: fY runs along forward and fX along
                // right, with fX flipped when localScale.x is negative, and then the 0.1 upward
                // lift is added. Example: fX 0.2, fY 0.5 and localScale.x -1 give center +
                // 0.5·forward − 0.2·right + 0.1·up.
                Vector3 p1 = center + transform.forward * _line.p1.fY + Mathf.Sign(transform.localScale.x) * transform.right * _line.p1.fX + pUp;
                Vector3 p2 = center + transform.forward * _line.p2.fY + Mathf.Sign(transform.localScale.x) * transform.right * _line.p2.fX + pUp;

                if (!_line.isArc)
                {
                    // useDColor picks the caller's dCol instead of the line's own colour. The same
                    // choice is made for each arc segment below.
                    GLHelper.Line(p1, p2, _line.fWidth, (_line.useDColor == true) ? dCol : _line.color);
                }
                else
                {
                    Vector3 vDir = p2 - p1;
                    // The control point is the chord midpoint pushed sideways in the horizontal
                    // plane by kof times half the chord length, with the side flipped by
                    // mirroring. Example: p1 (0,0,0), p2 (2,0,0), kof 1 and no mirror give
                    // Cross(up, (2,0,0)) normalized as (0,0,-1), so the control point is
                    // 0.5·((2,0,0) + (0,0,-2)) = (1,0,-1). A kof of 0 puts it on the chord.
                    Vector3 bControlPoint = 0.5f * (p2 + p1 + Mathf.Sign(transform.localScale.x) * _line.kof * Vector3.Cross(Vector3.up, vDir).normalized * vDir.magnitude);

                    // The arc is drawn as 20 straight pieces between t values 0, 0.05, … 1. Each
                    // piece starts where the previous one ended.
                    for(int s = 0; s < 20; s++)
                    {
                        float t1 = s / 20.0f;
                        float t2 = (s + 1) / 20.0f;

                        GLHelper.Line(BezjeInterp.GetBInterp(p1, bControlPoint, p2, t1), BezjeInterp.GetBInterp(p1, bControlPoint, p2, t2), _line.fWidth, (_line.useDColor == true) ? dCol : _line.color);
                    }
                }
            }
        });
    }

    /// <summary>
    /// Draws the preset immediately with GLHelper.Line rather than through GLDrawer, and without
    /// the 0.1 lift. Lines with useDColor set are skipped entirely. All the other lines take _col,
    /// with its alpha scaled by the line's own alpha.
    /// </summary>
    public static void DrawPrev(OPObject opObj, Transform tr, Vector3 center, Color _col)
    {
        if (opObj == null || tr == null)
        {
            return;
        }

        for (int i = 0; i < opObj.lines.Count; i++)
        {
            // col is reset from _col for each line so the alpha scaling does not compound.
            // Example: _col alpha 0.5 and line alpha 0.8 give 0.4 for that line only.
            Color col = _col;
            OPLine _line = opObj.lines[i];
            if (_line.useDColor == false)
            {
                col.a = _line.color.a * _col.a;

                Vector3 p1 = center + tr.forward * _line.p1.fY + Mathf.Sign(tr.localScale.x) * tr.right * _line.p1.fX;
                Vector3 p2 = center + tr.forward * _line.p2.fY + Mathf.Sign(tr.localScale.x) * tr.right * _line.p2.fX;

                // The point and arc maths match the queued Draw above.
                if (!_line.isArc)
                {
                    GLHelper.Line(p1, p2, _line.fWidth, col);
                }
                else
                {
                    Vector3 vDir = p2 - p1;
                    Vector3 bControlPoint = 0.5f * (p2 + p1 + Mathf.Sign(tr.localScale.x) * _line.kof * Vector3.Cross(Vector3.up, vDir).normalized * vDir.magnitude);

                    for (int s = 0; s < 20; s++)
                    {
                        float t1 = s / 20.0f;
                        float t2 = (s + 1) / 20.0f;

                        GLHelper.Line(BezjeInterp.GetBInterp(p1, bControlPoint, p2, t1), BezjeInterp.GetBInterp(p1, bControlPoint, p2, t2), _line.fWidth, col);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A preset found under the type's name takes precedence over the built-in symbols and ends the
    /// call. Otherwise the plan style picks the routine set, and styles other than Base and Type1
    /// draw nothing.
    /// </summary>
    public static void Draw(PlanObjectType typeOnPlan, Material mat, Transform transform, Vector3 center, float wWidth, float width, Color dCol)
    {
        if (URGui.in3D)
        {
            return;
        }

        OPObject preset = PresetManager.GetPreset(typeOnPlan.ToString(), null);
        if (preset != null)
        {
            Draw(preset, mat, transform, center, wWidth, width, dCol);

            return;
        }

        switch (UGlobalParameters.StyleOfPlan)
        {
            case PlanStyle.Base:
                DrawSimple(typeOnPlan, mat, transform, center, wWidth, width, dCol);
                break;
            case PlanStyle.Type1:
                DrawType1(typeOnPlan, mat, transform, center, wWidth, width, dCol);
                break;
        }
    }

    /// <summary>
    /// Type1 differs from the base set only in sending SimpleWindow to DrawSimpleWondowsType1Style.
    /// Every other listed type uses a base-style routine, and unlisted types draw nothing. In all
    /// the routines below, the corners are computed before queuing, so the symbol stays where the
    /// transform was at call time.
    /// </summary>
    private static void DrawType1(PlanObjectType type, Material mat, Transform transform, Vector3 center, float wWidth, float width, Color dCol)
    {
        switch (type)
        {
            case PlanObjectType.SimpleWindow:
                DrawSimpleWondowsType1Style(mat, transform, center, wWidth, width, dCol);
                break;
            case PlanObjectType.Cutout:
                DrawCutoutBaseStyle(mat, transform, center, wWidth, width, dCol);
                break;
            case PlanObjectType.SimpleDoor:
                DrawSimpleDoorBaseStyle(mat, transform, center, wWidth, width, dCol);
                break;
            case PlanObjectType.BalkonDoor_1_3:
                DrawWindows_1_3_BaseStyle(mat, transform, center, wWidth, width, dCol);
                break;
            case PlanObjectType.BalkonDoor_3_1:
                DrawWindows_3_1_BaseStyle(mat, transform, center, wWidth, width, dCol);
                break;
            case PlanObjectType.BalkonDoor_1_1_1:
                DrawWindows_1_1_1_BaseStyle(mat, transform, center, wWidth, width, dCol);
                break;
            case PlanObjectType.BalkonDoor_1_2:
                DrawWindows_1_2_BaseStyle(mat, transform, center, wWidth, width, dCol);
                break;
            case PlanObjectType.BalkonDoorSimple:
                DrawSimpleWondowsBaseStyle(mat, transform, center, wWidth, width, dCol);
                break;
        }
    }

    /// <summary>
    /// p1 to p4 are the corners, at ±wWidth/2 along forward and ±width/2 along right. p1_4 and p2_3
    /// cut the side edges at +wWidth/4, so the dCol quad spans forward from −wWidth/2 to +wWidth/4
    /// and the second quad covers the last quarter. Example: wWidth 0.4 gives the fill from −0.2 to
    /// 0.1 and the strip from 0.1 to 0.2.
    /// </summary>
    private static void DrawSimpleWondowsType1Style(Material mat, Transform transform, Vector3 center, float wWidth, float width, Color dCol)
    {
        Vector3 pUp = Vector3.up * 0.1f;

        Vector3 p1 = center + transform.forward * wWidth * 0.5f - transform.right * width * 0.5f + pUp;
        Vector3 p2 = center + transform.forward * wWidth * 0.5f + transform.right * width * 0.5f + pUp;
        Vector3 p3 = center - transform.forward * wWidth * 0.5f + transform.right * width * 0.5f + pUp;
        Vector3 p4 = center - transform.forward * wWidth * 0.5f - transform.right * width * 0.5f + pUp;

        Vector3 p1_4 = center + transform.forward * wWidth * 0.25f - transform.right * width * 0.5f + pUp;
        Vector3 p2_3 = center + transform.forward * wWidth * 0.25f + transform.right * width * 0.5f + pUp;

        GLDrawer.AddDrawer(() =>
        {
            // Both quads share one GL.QUADS batch. GL.Color sets the colour for the vertices that
            // follow it.
            GL.Begin(GL.QUADS);
            GL.Color(dCol);
            GL.Vertex(p1_4);
            GL.Vertex(p2_3);
            GL.Vertex(p3);
            GL.Vertex(p4);

            GL.Color(new Color(0.4f, 0.8f, 15));
            GL.Vertex(p1);
            GL.Vertex(p2);
            GL.Vertex(p2_3);
            GL.Vertex(p1_4);
            GL.End();
        });
    }

    /// <summary>
    /// Base-style dispatch: SimpleWindow and BalkonDoorSimple both go to
    /// DrawSimpleWondowsBaseStyle, and unlisted types draw nothing.
    /// </summary>
    private static void DrawSimple(PlanObjectType type, Material mat, Transform transform, Vector3 center, float wWidth, float width, Color dCol)
    {
        switch (type)
        {
            case PlanObjectType.SimpleWindow:
                DrawSimpleWondowsBaseStyle(mat, transform, center, wWidth, width, dCol);
                break;
            case PlanObjectType.Cutout:
                DrawCutoutBaseStyle(mat, transform, center, wWidth, width, dCol);
                break;
            case PlanObjectType.SimpleDoor:
                DrawSimpleDoorBaseStyle(mat, transform, center, wWidth, width, dCol);
                break;
            case PlanObjectType.BalkonDoor_1_3:
                DrawWindows_1_3_BaseStyle(mat, transform, center, wWidth, width, dCol);
                break;
            case PlanObjectType.BalkonDoor_3_1:
                DrawWindows_3_1_BaseStyle(mat, transform, center, wWidth, width, dCol);
                break;
            case PlanObjectType.BalkonDoor_1_1_1:
                DrawWindows_1_1_1_BaseStyle(mat, transform, center, wWidth, width, dCol);
                break;
            case PlanObjectType.BalkonDoor_1_2:
                DrawWindows_1_2_BaseStyle(mat, transform, center, wWidth, width, dCol);
                break;
            case PlanObjectType.BalkonDoorSimple:
                DrawSimpleWondowsBaseStyle(mat, transform, center, wWidth, width, dCol);
                break;
        }
    }

    /// <summary>
    /// Uses the same corner layout, two quads and strip colour as DrawSimpleWondowsType1Style.
    /// </summary>
    private static void DrawSimpleWondowsBaseStyle(Material mat, Transform transform, Vector3 center, float wWidth, float width, Color dCol)
    {
        Vector3 pUp = Vector3.up * 0.1f;

        Vector3 p1 = center + transform.forward * wWidth * 0.5f - transform.right * width * 0.5f + pUp;
        Vector3 p2 = center + transform.forward * wWidth * 0.5f + transform.right * width * 0.5f + pUp;
        Vector3 p3 = center - transform.forward * wWidth * 0.5f + transform.right * width * 0.5f + pUp;
        Vector3 p4 = center - transform.forward * wWidth * 0.5f - transform.right * width * 0.5f + pUp;

        Vector3 p1_4 = center + transform.forward * wWidth * 0.25f - transform.right * width * 0.5f + pUp;
        Vector3 p2_3 = center + transform.forward * wWidth * 0.25f + transform.right * width * 0.5f + pUp;

        GLDrawer.AddDrawer(() =>
        {
            GL.Begin(GL.QUADS);
            GL.Color(dCol);
            GL.Vertex(p1_4);
            GL.Vertex(p2_3);
            GL.Vertex(p3);
            GL.Vertex(p4);

            GL.Color(new Color(0.4f, 0.8f, 15));
            GL.Vertex(p1);
            GL.Vertex(p2);
            GL.Vertex(p2_3);
            GL.Vertex(p1_4);
            GL.End();
        });
    }

    /// <summary>
    /// Draws the simple-window quads and adds a black line, 0.015 wide, through center along
    /// forward. This line splits the width into two equal halves.
    /// </summary>
    private static void DrawWindows_1_2_BaseStyle(Material mat, Transform transform, Vector3 center, float wWidth, float width, Color dCol)
    {
        Vector3 pUp = Vector3.up * 0.1f;

        Vector3 p1 = center + transform.forward * wWidth * 0.5f - transform.right * width * 0.5f + pUp;
        Vector3 p2 = center + transform.forward * wWidth * 0.5f + transform.right * width * 0.5f + pUp;
        Vector3 p3 = center - transform.forward * wWidth * 0.5f + transform.right * width * 0.5f + pUp;
        Vector3 p4 = center - transform.forward * wWidth * 0.5f - transform.right * width * 0.5f + pUp;

        Vector3 p1_4 = center + transform.forward * wWidth * 0.25f - transform.right * width * 0.5f + pUp;
        Vector3 p2_3 = center + transform.forward * wWidth * 0.25f + transform.right * width * 0.5f + pUp;

        Vector3 p5 = center + transform.forward * wWidth * 0.5f + pUp;
        Vector3 p6 = center - transform.forward * wWidth * 0.5f + pUp;

        GLDrawer.AddDrawer(() =>
        {
            GL.Begin(GL.QUADS);
            GL.Color(dCol);
            GL.Vertex(p1_4);
            GL.Vertex(p2_3);
            GL.Vertex(p3);
            GL.Vertex(p4);
            GL.Color(new Color(0.4f, 0.8f, 1));
            GL.Vertex(p1);
            GL.Vertex(p2);
            GL.Vertex(p2_3);
            GL.Vertex(p1_4);
            GL.End();

            GLHelper.Line(p5, p6, 0.015f, Color.black);
        });
    }

    /// <summary>
    /// Works like DrawWindows_1_2_BaseStyle, but the 0.01-wide divider sits width/6 to the right of
    /// center, or to the left when localScale.x is negative. Example: width 1.2 puts it 0.2 right
    /// of center, leaving 0.8 on one side and 0.4 on the other, a 2:1 split.
    /// </summary>
    private static void DrawWindows_1_3_BaseStyle(Material mat, Transform transform, Vector3 center, float wWidth, float width, Color dCol)
    {
        float kof = 1.0f / 6.0f;

        Vector3 pUp = Vector3.up * 0.1f;

        Vector3 p1 = center + transform.forward * wWidth * 0.5f - transform.right * width * 0.5f + pUp;
        Vector3 p2 = center + transform.forward * wWidth * 0.5f + transform.right * width * 0.5f + pUp;
        Vector3 p3 = center - transform.forward * wWidth * 0.5f + transform.right * width * 0.5f + pUp;
        Vector3 p4 = center - transform.forward * wWidth * 0.5f - transform.right * width * 0.5f + pUp;

        Vector3 p1_4 = center + transform.forward * wWidth * 0.25f - transform.right * width * 0.5f + pUp;
        Vector3 p2_3 = center + transform.forward * wWidth * 0.25f + transform.right * width * 0.5f + pUp;

        Vector3 p5 = center + transform.forward * wWidth * 0.5f + Mathf.Sign(transform.localScale.x) * transform.right * width * kof + pUp;
        Vector3 p6 = center - transform.forward * wWidth * 0.5f + Mathf.Sign(transform.localScale.x) * transform.right * width * kof + pUp;


        GLDrawer.AddDrawer(() =>
        {
            GL.Begin(GL.QUADS);
            GL.Color(dCol);
            GL.Vertex(p1_4);
            GL.Vertex(p2_3);
            GL.Vertex(p3);
            GL.Vertex(p4);
            GL.Color(new Color(0.4f, 0.8f, 1));
            GL.Vertex(p1);
            GL.Vertex(p2);
            GL.Vertex(p2_3);
            GL.Vertex(p1_4);
            GL.End();

            GLHelper.Line(p5, p6, 0.01f, Color.black);
        });
    }

    /// <summary>
    /// Mirror of DrawWindows_1_3_BaseStyle: the divider sits width/6 to the left of center, or to
    /// the right when localScale.x is negative.
    /// </summary>
    private static void DrawWindows_3_1_BaseStyle(Material mat, Transform transform, Vector3 center, float wWidth, float width, Color dCol)
    {
        float kof = 1.0f / 6.0f;

        Vector3 pUp = Vector3.up * 0.1f;

        Vector3 p1 = center + transform.forward * wWidth * 0.5f - transform.right * width * 0.5f + pUp;
        Vector3 p2 = center + transform.forward * wWidth * 0.5f + transform.right * width * 0.5f + pUp;
        Vector3 p3 = center - transform.forward * wWidth * 0.5f + transform.right * width * 0.5f + pUp;
        Vector3 p4 = center - transform.forward * wWidth * 0.5f - transform.right * width * 0.5f + pUp;

        Vector3 p1_4 = center + transform.forward * wWidth * 0.25f - transform.right * width * 0.5f + pUp;
        Vector3 p2_3 = center + transform.forward * wWidth * 0.25f + transform.right * width * 0.5f + pUp;

        Vector3 p5 = center + transform.forward * wWidth * 0.5f - Mathf.Sign(transform.localScale.x) * transform.right * width * kof + pUp;
        Vector3 p6 = center - transform.forward * wWidth * 0.5f - Mathf.Sign(transform.localScale.x) * transform.right * width * kof + pUp;


        GLDrawer.AddDrawer(() =>
        {
            GL.Begin(GL.QUADS);
            GL.Color(dCol);
            GL.Vertex(p1_4);
            GL.Vertex(p2_3);
            GL.Vertex(p3);
            GL.Vertex(p4);
            GL.Color(new Color(0.4f, 0.8f, 1));
            GL.Vertex(p1);
            GL.Vertex(p2);
            GL.Vertex(p2_3);
            GL.Vertex(p1_4);
            GL.End();

            GLHelper.Line(p5, p6, 0.01f, Color.black);
        });
    }

    /// <summary>
    /// Two dividers at ±width/6 cut the width into equal thirds, so no mirroring is applied.
    /// Example: width 1.2 gives lines at −0.2 and +0.2, leaving three panes of 0.4.
    /// </summary>
    private static void DrawWindows_1_1_1_BaseStyle(Material mat, Transform transform, Vector3 center, float wWidth, float width, Color dCol)
    {
        float kof = 1.0f / 6.0f;

        Vector3 pUp = Vector3.up * 0.1f;

        Vector3 p1 = center + transform.forward * wWidth * 0.5f - transform.right * width * 0.5f + pUp;
        Vector3 p2 = center + transform.forward * wWidth * 0.5f + transform.right * width * 0.5f + pUp;
        Vector3 p3 = center - transform.forward * wWidth * 0.5f + transform.right * width * 0.5f + pUp;
        Vector3 p4 = center - transform.forward * wWidth * 0.5f - transform.right * width * 0.5f + pUp;

        Vector3 p1_4 = center + transform.forward * wWidth * 0.25f - transform.right * width * 0.5f + pUp;
        Vector3 p2_3 = center + transform.forward * wWidth * 0.25f + transform.right * width * 0.5f + pUp;

        Vector3 p5 = center + transform.forward * wWidth * 0.5f + transform.right * width * kof + pUp;
        Vector3 p6 = center - transform.forward * wWidth * 0.5f + transform.right * width * kof + pUp;

        Vector3 p7 = center + transform.forward * wWidth * 0.5f - transform.right * width * kof + pUp;
        Vector3 p8 = center - transform.forward * wWidth * 0.5f - transform.right * width * kof + pUp;

        GLDrawer.AddDrawer(() =>
        {
            GL.Begin(GL.QUADS);
            GL.Color(dCol);
            GL.Vertex(p1_4);
            GL.Vertex(p2_3);
            GL.Vertex(p3);
            GL.Vertex(p4);
            GL.Color(new Color(0.4f, 0.8f, 1));
            GL.Vertex(p1);
            GL.Vertex(p2);
            GL.Vertex(p2_3);
            GL.Vertex(p1_4);
            GL.End();

            GLHelper.Line(p7, p8, 0.01f, Color.black);
            GLHelper.Line(p5, p6, 0.01f, Color.black);
        });
    }

    /// <summary>
    /// Only fills the full rectangle with dCol, with no strip and no outline.
    /// </summary>
    private static void DrawCutoutBaseStyle(Material mat, Transform transform, Vector3 center, float wWidth, float width, Color dCol)
    {
        Vector3 pUp = Vector3.up * 0.1f;

        Vector3 p1 = center + transform.forward * wWidth * 0.5f - transform.right * width * 0.5f + pUp;
        Vector3 p2 = center + transform.forward * wWidth * 0.5f + transform.right * width * 0.5f + pUp;
        Vector3 p3 = center - transform.forward * wWidth * 0.5f + transform.right * width * 0.5f + pUp;
        Vector3 p4 = center - transform.forward * wWidth * 0.5f - transform.right * width * 0.5f + pUp;

        GLDrawer.AddDrawer(() =>
        {
            GL.Begin(GL.QUADS);
            GL.Color(dCol);
            GL.Vertex(p1);
            GL.Vertex(p2);
            GL.Vertex(p3);
            GL.Vertex(p4);
            GL.End();
        });
    }

    /// <summary>
    /// Fills the rectangle and outlines it in black. It then draws a leaf line from the hinge
    /// corner along forward by width, and a quarter arc of radius width back to the side edge. The
    /// hinge is p1, or p2 when localScale.x is negative.
    /// </summary>
    private static void DrawOutDoorBaseStyle(Material mat, Transform transform, Vector3 center, float wWidth, float width, Color dCol)
    {
        Vector3 pUp = Vector3.up * 0.1f;
        Vector3 p1 = center + transform.forward * wWidth * 0.5f - transform.right * width * 0.5f + pUp;
        Vector3 p2 = center + transform.forward * wWidth * 0.5f + transform.right * width * 0.5f + pUp;
        Vector3 p3 = center - transform.forward * wWidth * 0.5f + transform.right * width * 0.5f + pUp;
        Vector3 p4 = center - transform.forward * wWidth * 0.5f - transform.right * width * 0.5f + pUp;

        GLDrawer.AddDrawer(() =>
        {
            GL.Begin(GL.QUADS);
            GL.Color(dCol);
            GL.Vertex(p1);
            GL.Vertex(p2);
            GL.Vertex(p3);
            GL.Vertex(p4);
            GL.End();

            // In GL.LINES mode each consecutive pair of vertices forms one segment, so every edge
            // lists both of its ends.
            GL.Begin(GL.LINES);
            GL.Color(new Color(0, 0, 0, 1));

            GL.Vertex(p1);
            GL.Vertex(p2);

            GL.Vertex(p2);
            GL.Vertex(p3);

            GL.Vertex(p3);
            GL.Vertex(p4);

            GL.Vertex(p4);
            GL.Vertex(p1);

            if (Mathf.Sign(transform.localScale.x) < 0)
            {
                p1 = p2;
            }

            GL.Vertex(p1);
            GL.Vertex(p1 + transform.forward * width);

            float _angle = Mathf.PI / 2.0f;
            // The arc runs from angle 0 to π/2 in 36 steps of 2.5°. At 0 the point lies width
            // along the mirrored right axis from the hinge; at π/2 it lies width along forward,
            // matching the end of the leaf line.
            for (int i = 0; i < 36; i++)
            {
                float t0 = _angle * i / 36.0f;
                float t1 = _angle * (i + 1) / 36.0f;
                GL.Vertex(p1 + width * transform.right * Mathf.Sign(transform.localScale.x) * Mathf.Cos(t0) + width * transform.forward * Mathf.Sin(t0));
                GL.Vertex(p1 + width * transform.right * Mathf.Sign(transform.localScale.x) * Mathf.Cos(t1) + width * transform.forward * Mathf.Sin(t1));
            }

            GL.End();
        });
    }

    /// <summary>
    /// Fills the rectangle, then draws the door as two black lines, 0.05 wide. The first runs from
    /// the hinge corner p1 straight along forward by width; the second runs from that tip back to
    /// the other front corner, p2. Swapping p1 and p2 when localScale.x is negative moves the hinge
    /// to the other side. Example: width 0.9 puts the tip 0.9 forward of the hinge.
    /// </summary>
    private static void DrawSimpleDoorBaseStyle(Material mat, Transform transform, Vector3 center, float wWidth, float width, Color dCol)
    {
        Vector3 pUp = Vector3.up * 0.1f;

        Vector3 p1 = center + transform.forward * wWidth * 0.5f - transform.right * width * 0.5f + pUp;
        Vector3 p2 = center + transform.forward * wWidth * 0.5f + transform.right * width * 0.5f + pUp;
        Vector3 p3 = center - transform.forward * wWidth * 0.5f + transform.right * width * 0.5f + pUp;
        Vector3 p4 = center - transform.forward * wWidth * 0.5f - transform.right * width * 0.5f + pUp;

        GLDrawer.AddDrawer(() =>
        {
            GL.Begin(GL.QUADS);
            GL.Color(dCol);
            GL.Vertex(p1);
            GL.Vertex(p2);
            GL.Vertex(p3);
            GL.Vertex(p4);
            GL.End();

            // The corners were fixed at call time, but the lines read transform.forward when the
            // callback runs, so a destroyed transform skips them.
            if (transform != null)
            {
                if (Mathf.Sign(transform.localScale.x) < 0)
                {
                    Vector3 temp = p1;
                    p1 = p2;
                    p2 = temp;
                }
                GLHelper.Line(p1, p1 + transform.forward * width, 0.05f, Color.black);
                GLHelper.Line(p1 + transform.forward * width, p2, 0.05f, Color.black);
            }
        });
    }
}
