/*
 * Describes a plan shape whose line and door coordinates are stored as expression strings in the
 * letters w, h, a and s. It evaluates those strings against the runtime width, height, angle and
 * shift fields and builds a flat coloured mesh from the result. Recalc must run after those fields
 * change and after any string edit, because UpdateMesh reads only the cached fX, fY, fWidth and
 * fRadius values. FlipByX and FlipByY rewrite the strings and then call Recalc themselves, while
 * AddScaleToWidth and AddXShiftByWidthPercentToPoints only rewrite strings. ModifyLines applies
 * one per-line operation to a list and skips it when null.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ScriptableObjectの定義はアセットを作成するのに必要
/// </summary>
[CreateAssetMenu(fileName = "PlanObject", menuName = "ScriptableObjects/PlanObject", order = 20)]
[System.Serializable]
public class OPObject : ScriptableObject
{
    /// <summary>
    /// Runtime-only values that replace the letters w, h, a and s in expressions. They are not
    /// saved with the asset, so they must be set before Recalc.
    /// </summary>
    [System.NonSerialized]
    public float width;
    [System.NonSerialized]
    public float height;
    [System.NonSerialized]
    public float angle;
    [System.NonSerialized]
    public float shift;
    /// <summary>
    /// Only lines becomes geometry in UpdateMesh; additionalLines is flipped, rescaled, recoloured
    /// and cloned alongside it.
    /// </summary>
    public List<OPLine> lines;
    public List<OPLine> additionalLines;
    public OPPoint doorPoint;
    public bool appendAddLines = true;
    /// <summary>
    /// 自分をクローンします。
    /// </summary>
    /// <returns>クローンが生成されます。</returns>
    public OPObject Clone()
    {
        // Copies width and height and fills new lists with each line's Clone(). An empty door
        // point is not cloned and stays null in the copy.
        OPObject res = ScriptableObject.CreateInstance<OPObject>();
        res.height = height;
        res.width = width;
        if (doorPoint != null&&!doorPoint.IsEmprty)
        {
            res.doorPoint = doorPoint.Clone();
        }
        if (lines != null)
        {
            res.lines = new List<OPLine>();
            foreach (var line in lines)
            {
                res.lines.Add(line.Clone());
            }
        }
        if (additionalLines != null)
        {
            res.additionalLines = new List<OPLine>();
            foreach (var line in additionalLines)
            {
                res.additionalLines.Add(line.Clone());
            }
        }

        return res;
    }
    #region Update Color
    public void UpdateLineColor()
    {
        ModifyLines(lines, UpdateLineColor);
        ModifyLines(additionalLines, UpdateLineColor);
    }
    private void UpdateLineColor(OPLine line)
    {
        if (!line.useDColor)
        {
            // Takes the wall colour's RGB but keeps the line's own alpha; lines with useDColor set
            // keep their colour unchanged.
            float _a = line.color.a;
            line.color = UGlobalParameters.handler.wallColor;
            line.color.a = _a;
        }
    }
    #endregion
    #region Recalc
    /// <summary>
    /// Evaluates every expression into its float cache; a missing or empty door point is skipped.
    /// </summary>
    public void Recalc()
    {
        if (doorPoint != null && !doorPoint.IsEmprty)
        {
            RecalcPoint(doorPoint);
        }
        ModifyLines(lines, RecalcLine);
        ModifyLines(additionalLines, RecalcLine);
    }
    private void ModifyLines(List<OPLine> _lines, System.Action<OPLine> modify)
    {
        if (_lines == null)
        {
            return;
        }
        foreach (var line in _lines)
        {
            modify(line);
        }
    }
    public void FlipByX()
    {
        if (doorPoint != null && !doorPoint.IsEmprty)
        {
            FlipPointByX(doorPoint);
        }
        ModifyLines(lines, FlipLineByX);
        ModifyLines(additionalLines, FlipLineByX);
        Recalc();
    }
    public void FlipByY()
    {
        if (doorPoint != null && !doorPoint.IsEmprty)
        {
            FlipPointByY(doorPoint);
        }
        ModifyLines(lines, FlipLineByY);
        ModifyLines(additionalLines, FlipLineByY);
        Recalc();
    }
    private void RecalcLine(OPLine line)
    {
        line.fWidth = RecalcValue(line.width);
        line.fRadius = RecalcValue(line.radius);

        RecalcPoint(line.p1);
        RecalcPoint(line.p2);
        if (line.isArc)
        {
            // Limits the arc bulge factor to [-2, 2]. For example, a stored 3.5 becomes 2, which
            // puts the Bezier control point one chord length off the chord midpoint.
            line.kof = Mathf.Clamp(line.kof, -2f, 2f);
        }
    }   
    private void FlipLineByX(OPLine line)
    {
        FlipPointByX(line.p1);
        FlipPointByX(line.p2);
        if (line.isArc)
        {
            // Negating kof moves the bulge to the other side of the chord, so the arc mirrors
            // together with its endpoints.
            line.kof = -line.kof;
        }
        if (line.isRadius)
        {
            // Wraps the radius the same way, e.g. "w/2" becomes "-(w/2)". A negative r makes
            // GetCenter place the centre on the mirrored side of the chord.
            line.radius = string.Format("-({0})", line.radius);
        }
    }
    private void FlipLineByY(OPLine line)
    {
        FlipPointByY(line.p1);
        FlipPointByY(line.p2);
        if (line.isArc)
        {
            line.kof = -line.kof;
        }
        if (line.isRadius)
        {
            line.radius = string.Format("-({0})", line.radius);
        }
    }
    private void RecalcPoint(OPPoint point)
    {
        if (point == null) { return; }
        point.fX = RecalcValue(point.x);
        point.fY = RecalcValue(point.y);
    }
    private void FlipPointByX(OPPoint point)
    {
        // Wraps the whole expression in a negation, e.g. "w/2 + 1" becomes "-(w/2 + 1)", so the
        // original precedence is kept. Repeated flips nest further parentheses.
        point.x=string.Format("-({0})", point.x);
    }
    private void FlipPointByY(OPPoint point)
    {
        point.y = string.Format("-({0})", point.y);
    }
    #endregion
    #region Scale
    public void AddScaleToWidth(float s)
    {
        // For s = 1.5 this builds "w * 1.500", with three decimals in the evaluator's culture, so
        // every later use of w is scaled.
        string add = "w * " + s.ToString("f3", MathsEvaluator.culture);
        foreach (var line in lines)
        {
            AddScaleToWidth(line, add);
        }
        foreach (var line in additionalLines)
        {
            AddScaleToWidth(line, add);
        }

        if (doorPoint != null && !doorPoint.IsEmprty)
        {
            doorPoint.x = doorPoint.x.Replace("w", add);
            doorPoint.y = doorPoint.y.Replace("w", add);
        }
    }
    private void AddScaleToWidth(OPLine line, string w)
    {
        // Replaces every letter w in each expression, e.g. "w/2" becomes "w * 1.500/2".
        line.width = line.width.Replace("w", w);
        line.radius = line.radius.Replace("w", w);
        line.p1.x = line.p1.x.Replace("w", w);
        line.p1.y = line.p1.y.Replace("w", w);
        line.p2.x = line.p2.x.Replace("w", w);
        line.p2.y = line.p2.y.Replace("w", w);
    }
    public void AddXShiftByWidthPercentToPoints(float s)
    {
        // For s = 0.25 this appends " + w * (0.250)", so "10" becomes "10 + w * (0.250)". That
        // shifts x by a quarter of the width; y values and radii are untouched.
        string add = " + w * (" + s.ToString("f3", MathsEvaluator.culture) + ")";
        foreach (var line in lines)
        {
            line.p1.x += add;
            line.p2.x += add;
        }
        foreach (var line in additionalLines)
        {
            line.p1.x += add;
            line.p2.x += add;
        }

        if (doorPoint != null && !doorPoint.IsEmprty)
        {
            doorPoint.x += add;
        }
    }
    #endregion
    #region Points
    /// <summary>
    /// Substitutes runtime values into an expression and evaluates it; a null or empty string gives
    /// 0.
    /// </summary>
    private float RecalcValue(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return 0;
        }
        // s must be replaced first because its expansion contains h, which the later steps
        // resolve. With shift 0.5 and height 3, "s" becomes "0.500 * h * 0.5" and then "0.500 *
        // 3.000 * 0.5".
        s = s.Replace("s", string.Format("{0} * h * 0.5", shift.ToString("f3", MathsEvaluator.culture)));
        s = s.Replace("w", width.ToString("f3", MathsEvaluator.culture));
        s = s.Replace("h", height.ToString("f3", MathsEvaluator.culture));
        s = s.Replace("a", angle.ToString("f3", MathsEvaluator.culture));
        decimal val;
        if (!MathsEvaluator.TryParse(s, out val))
        {
            // A failed parse is only logged; the method still returns whatever TryParse left in
            // val.
            Debug.LogFormat("Invalid point string! {0}", s);
        }
        return (float)val;
    }
    #endregion
    #region Mesh updater
    public void UpdateMesh(Mesh mesh)
    {
        List<Vector3> vs = new List<Vector3>();
        List<int> tr = new List<int>();
        List<Vector3> ns = new List<Vector3>();
        List<Vector2> uv = new List<Vector2>();
        List<Color> cl = new List<Color>();
        // Local elevation for the flat strips. The first line sits at 0.15 and every later line at
        // 0.16, so later lines draw above the first where they overlap.
        float height = 0.15f;
        for (int i = 0; i < lines.Count; i++)
        {
            var line = lines[i];
            var p1 = new Vector3(line.p1.fX, height, line.p1.fY);
            var p2 = new Vector3(line.p2.fX, height, line.p2.fY);
            var d = p2 - p1;
            // Half-width offset perpendicular to the segment within the XZ plane.
            var w = Vector3.Cross(d, Vector3.up).normalized * line.fWidth * 0.5f;

            if (line.isArc)
            {
                // Control point of a quadratic Bezier: the chord midpoint pushed sideways by kof
                // times half the chord length. For example, p1 (0,0) and p2 (2,0) in XZ with kof 1
                // give a control point at x 1, z -1.
                var cc = (p1 + p2 + line.kof * Vector3.Cross(Vector3.up, d).normalized * d.magnitude) * 0.5f;

                // Approximates the curve with 20 straight quads, each using its own perpendicular,
                // so neighbouring quads meet at slightly different edges on tight bends.
                for (int k = 0; k < 20; k++)
                {
                    float _k1 = (float)k / 20;
                    float _k2 = (float)(k + 1) / 20;
                    Vector3 _p1 = BezjeInterp.GetBInterp(p1, cc, p2, _k1);
                    Vector3 _p2 = BezjeInterp.GetBInterp(p1, cc, p2, _k2);
                    d = _p2 - _p1;
                    w = Vector3.Cross(d, Vector3.up).normalized * line.fWidth * 0.5f;
                    int ender = vs.Count;
                    vs.Add(_p1 + w);            //0
                    vs.Add(_p1 - w);            //1
                    vs.Add(_p2 - w);            //2
                    vs.Add(_p2 + w);            //3
                    // Triangles (0,2,1) and (2,0,3) cover the quad with an upward face; uv v is 1
                    // on the +w edge and 0 on the -w edge.
                    tr.Add(ender); tr.Add(ender + 2); tr.Add(ender + 1);
                    tr.Add(ender + 2); tr.Add(ender); tr.Add(ender + 3);

                    ns.Add(Vector3.up); ns.Add(Vector3.up); ns.Add(Vector3.up); ns.Add(Vector3.up);

                    uv.Add(new Vector2(0.5f, 1)); uv.Add(new Vector2(0.5f, 0));
                    uv.Add(new Vector2(0.5f, 0)); uv.Add(new Vector2(0.5f, 1));

                    cl.Add(line.color); cl.Add(line.color); cl.Add(line.color); cl.Add(line.color);
                }
            }
            else if (line.isRadius)
            {
                // A circular arc through p1 and p2 with radius fRadius, whose centre side follows
                // the sign of the radius.
                var cc = GetCenter(line.fRadius, p1, p2);

                for (int k = 0; k < 20; k++)
                {
                    float _k1 = (float)k / 20;
                    float _k2 = (float)(k + 1) / 20;
                    // Slerp between the two radius vectors sweeps along the circle about cc,
                    // because both vectors have length r.
                    Vector3 _p1 = cc + Vector3.Slerp(p1 - cc, p2 - cc, _k1);
                    Vector3 _p2 = cc + Vector3.Slerp(p1 - cc, p2 - cc, _k2);
                    d = _p2 - _p1;
                    w = Vector3.Cross(d, Vector3.up).normalized * line.fWidth * 0.5f;
                    int ender = vs.Count;
                    vs.Add(_p1 + w);            //0
                    vs.Add(_p1 - w);            //1
                    vs.Add(_p2 - w);            //2
                    vs.Add(_p2 + w);            //3
                    tr.Add(ender); tr.Add(ender + 2); tr.Add(ender + 1);
                    tr.Add(ender + 2); tr.Add(ender); tr.Add(ender + 3);

                    ns.Add(Vector3.up); ns.Add(Vector3.up); ns.Add(Vector3.up); ns.Add(Vector3.up);

                    uv.Add(new Vector2(0.5f, 1)); uv.Add(new Vector2(0.5f, 0));
                    uv.Add(new Vector2(0.5f, 0)); uv.Add(new Vector2(0.5f, 1));

                    cl.Add(line.color); cl.Add(line.color); cl.Add(line.color); cl.Add(line.color);
                }
            }
            else
            {
                int ender = vs.Count;
                vs.Add(p1 + w);            //0
                vs.Add(p1 - w);            //1
                vs.Add(p2 - w);            //2
                vs.Add(p2 + w);            //3
                tr.Add(ender); tr.Add(ender + 2); tr.Add(ender + 1);
                tr.Add(ender + 2); tr.Add(ender); tr.Add(ender + 3);

                ns.Add(Vector3.up); ns.Add(Vector3.up); ns.Add(Vector3.up); ns.Add(Vector3.up);

                uv.Add(new Vector2(0.5f, 1)); uv.Add(new Vector2(0.5f, 0));
                uv.Add(new Vector2(0.5f, 0)); uv.Add(new Vector2(0.5f, 1));

                cl.Add(line.color); cl.Add(line.color); cl.Add(line.color); cl.Add(line.color);
            }
            if (i == 0)
            {
                height += 0.01f;
            }
        }

        if (mesh != null)
        {
            mesh.Clear();
        }
        else
        {
            mesh = new Mesh();
        }
        // Vertices are assigned before triangles because Unity checks triangle indices against the
        // current vertex count.
        mesh.vertices = vs.ToArray();
        mesh.uv = uv.ToArray();
        mesh.normals = ns.ToArray();
        mesh.colors = cl.ToArray();
        mesh.triangles = tr.ToArray();
        mesh.RecalculateBounds();
    }
    public static Vector3 GetCenter(float r, Vector3 ps, Vector3 pe)
    {
        // Finds the angle between the chord and the start-to-centre direction from cos = half
        // chord / r. For example, chord 2 and r 2 give 60°, so ps, pe and the centre form an
        // equilateral triangle. The chord must not exceed 2|r|, or Acos returns NaN.
        float _a = Mathf.Acos((pe - ps).magnitude * 0.5f / r) * Mathf.Rad2Deg;
        return ps + Quaternion.AngleAxis(_a, Vector3.up) * (pe - ps).normalized * r;
    }
    #endregion
}
