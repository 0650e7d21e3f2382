/*
 * Models one wall segment between two WEPoint objects and draws it twice: as a UI3DLines polyline
 * and as a thin mesh strip with a MeshCollider that the mouse can hit. The segment is straight
 * while radius is zero and an arc otherwise. The arc is stored as kofR, its bulge height
 * (sagitta), through UpdateKofr. UpdateRadius turns kofR back into a radius from the current
 * endpoint distance, so the bulge stays the same when the points move. GetGlobalPoints samples the
 * shape in world space and feeds both RecountLines and the mesh built in RecountMesh. ShowUI
 * attaches the radius editor listeners and CloseUI detaches them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using C = CommonHelper;

/// <summary>
/// линия между точками по которым идет построение отрисовка на панели инструментов. так же отрисовывается на выделенной секции
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
public class WELine : MonoBehaviour
{
    #region Members
    public MeshRenderer mr;

    public InputField i_radius;

    public Button b_reset, uniteSections;

    public CloseButtonHelper cbHelper;

    public WEPoint start, end;

    public UI3DLines lines;

    public Transform tTransform;

    public bool dragable = true;

    public float radius = 0;
    private Color col = Color.green;

    private float kofR = 0;

    private bool hovered = false;
    private int _id;
    /// <summary>
    /// Setting id also raises the shared counter to at least that value, so the next AllocateId
    /// returns a larger one; e.g. on a fresh counter, id = 5 makes the next allocation 6.
    /// </summary>
    public int id { get { return _id; } set { _id = value; AllocateId = _id; } }
    private static int _idNum = 0;
    public static int AllocateId
    {
        // Increments before returning, so the first id after ResetIDNum is 1.
        get { return _idNum = _idNum + 1; }
        private set { _idNum = Mathf.Max(_idNum, value); }
    }
    public static void ResetIDNum()
    {
        _idNum = 0;
    }
    public void UpdateKofr()
    {
        float l = Vector3.Magnitude(end.transform.localPosition - start.transform.localPosition);
        // Sagitta of a chord of length l on a circle of this radius; e.g. radius 1 and l 1 give 1
        // - sqrt(0.75) ≈ 0.134, while zero radius gives 0, meaning straight. OnChangeRadius keeps
        // radius at least l/2 so the root stays real.
        kofR = (radius).Approximately(0, 0.000001f) ? 0 : radius - Mathf.Sqrt(radius * radius - l * l / 4);
    }
    public bool curved { get { return radius != 0; } }
    /// <summary>
    /// Chosen by CheckType from the endpoints' on-screen spread; only horizontal lines can unite
    /// sections in ShowUI.
    /// </summary>
    public enum LineType
    {
        vertical = 0,
        horizontal = 1
    }

    public LineType type = LineType.vertical;

    private float size = 0.014f;

    /// <summary>
    /// Caches the endpoints' midpoint on first read; a midpoint lying exactly at the origin is
    /// indistinguishable from "not cached" and gets recomputed on every read.
    /// </summary>
    private Vector3 sPoint {
        get
        {
            if (lSPoint == Vector3.zero)
            {
                lSPoint = Vector3.Lerp(start.transform.localPosition, end.transform.localPosition, 0.5f);
            }
            return lSPoint;
        }
        set
        {
            lSPoint = value;
        }
    }

    private Vector3 lSPoint = Vector3.zero;

    /// <summary>
    /// Arc center from GetCenter when curved, plain midpoint when straight, both in the endpoints'
    /// local space.
    /// </summary>
    public Vector3 localcenter
    {
        get
        {
            return curved ? GetCenter(radius, start.transform.localPosition, end.transform.localPosition) : Vector3.Lerp(start.transform.localPosition, end.transform.localPosition, 0.5f);
        }
    }
    #endregion

    void Awake()
    {
        tTransform = transform;
        CheckColor();
    }
    void OnMouseEnter()
    {
        // No hover registration while something is being dragged or when this line is locked.
        if (WEDragger.handler.dragging || !dragable)
            return;
        WECommonGUI.hovered = this;
    }
    void OnMouseExit()
    {
        WECommonGUI.hovered = null;
    }


    void Hover()
    {
        hovered = true;
        CheckColor();
    }
    void Unhover()
    {
        hovered = false;
        CheckColor();
    }

    void CheckColor()
    {
        if (hovered)
            col = WECommonGUI.handler.hoverColor;
        else
        {
            col = WECommonGUI.handler.lineColor;
        }

        lines.color = col;
    }

    /// <summary>
    /// time advances 4 per second up to 6, so the effect lasts about 1.5 s; PingPong(time, 1) rises
    /// and falls every 2 units, giving three pulses in which size reaches triple and the colour
    /// reaches red. Both values are restored at the end, and size only affects the mesh on the next
    /// RecountMesh.
    /// </summary>
    public IEnumerator AnimateTransform()
    {
        float time = 0;

        float tsize = size;
        Color t_col = col;

        while (time <= 6)
        {
            size = tsize + tsize * 2 * Mathf.PingPong(time, 1);
            col = Color.Lerp(t_col, Color.red, Mathf.PingPong(time, 1));
            time += Time.deltaTime * 4;

            yield return null;
        }
        col = t_col;
        size = tsize;
        yield break;
    }

    public void CheckType()
    {
        // Horizontal when the x spread exceeds the y spread; a tie counts as vertical.
        if (Mathf.Abs(start.transform.position.x - end.transform.position.x) > Mathf.Abs(start.transform.position.y - end.transform.position.y))
        {
            type = LineType.horizontal;
        }
        else type = LineType.vertical;
    }
    /// <summary>
    /// Both segments are trimmed to their 1%–99% span so lines that merely share an endpoint do not
    /// register as crossing. Inactive lines and lines with the same endpoint ids are skipped.
    /// </summary>
    public bool LineCrossed(WELine[] lines)
    {
        FUtilities.Tsegment thisSegment = new FUtilities.Tsegment();
        thisSegment.A = Vector2.Lerp(start.transform.position, end.transform.position, 0.01f);
        thisSegment.B = Vector2.Lerp(start.transform.position, end.transform.position, 0.99f);

        for (int i = 0; i < lines.Length; i++)
        {
            if (lines[i].gameObject.activeSelf && !lines[i].EqualsTo(this))
            {
                FUtilities.Tsegment newLine = new FUtilities.Tsegment();
                newLine.A = Vector2.Lerp(lines[i].start.transform.position, lines[i].end.transform.position, 0.01f);
                newLine.B = Vector2.Lerp(lines[i].start.transform.position, lines[i].end.transform.position, 0.99f);

                if (FUtilities.IsLinesCross(thisSegment, newLine))
                    return true;
                // point crossing check
                if (Mathf.Approximately((thisSegment.A - thisSegment.B).magnitude, (thisSegment.A - newLine.A).magnitude + (newLine.A - thisSegment.B).magnitude))
                { return true; }
                else if (Mathf.Approximately((thisSegment.A - thisSegment.B).magnitude, (thisSegment.A - newLine.B).magnitude + (newLine.B - thisSegment.B).magnitude))
                { return true; }
            }
        }
        return false;
    }

    /// <summary>
    /// Swaps only this line's reference; if _from is neither end nothing changes, and the points'
    /// own line lists are not touched.
    /// </summary>
    public void ReplacePoint(WEPoint _from, WEPoint _to)
    {
        if (_from == start)
            start = _to;
        else if (_from == end)
            end = _to;
    }

    public WEPoint GetOtherpoint(WEPoint _p)
    {
        return GetOtherpoint(_p.id);
    }
    /// <summary>
    /// Matches by id, not by reference; an id of neither end logs a warning and yields null.
    /// </summary>
    public WEPoint GetOtherpoint(int _id)
    {
        if (_id == start.id)
            return end;
        else if (_id == end.id)
            return start;

        Debug.LogWarning("Try to get other point but line doesn't have this point.");
        return null;
    }
    /// <summary>
    /// Direction-independent: A→B equals B→A, compared by endpoint ids.
    /// </summary>
    public bool EqualsTo(WELine _l)
    {
        if (start.id == _l.start.id && end.id == _l.end.id)
            return true;

        if (start.id == _l.end.id && end.id == _l.start.id)
            return true;

        return false;
    }

    /// <summary>
    /// Unit perpendicular to the segment in the XY plane; Vector3.one when an endpoint is missing.
    /// Assignments are ignored.
    /// </summary>
    public Vector3 getNormal
    {
        get
        {
            if (start == null || end == null)
                return Vector3.one;
            return Vector3.Cross(Vector3.forward, start.transform.position - end.transform.position).normalized;
        }
        set { }
    }

    public void RecountMesh() { RecountMesh(false); }
    /// <summary>
    /// Always moves this object to the midpoint and refreshes the polyline; onlyUI stops there. A
    /// segment shorter than 0.0001 keeps its old mesh.
    /// </summary>
    public void RecountMesh(bool onlyUI = false)
    {
        tTransform.position = Vector3.Lerp(start.transform.position, end.transform.position, 0.5f);
        RecountLines();
        if (onlyUI)
            return;
        var mf = gameObject.GetComponent<MeshFilter>();
        if (mf == null)
            mf = gameObject.AddComponent<MeshFilter>();
        if (Vector3.Distance(start.transform.position, end.transform.position) < 0.0001f)
            return;
        MeshCreator mc = new MeshCreator();
        mc.StartNew();

        var points = GetGlobalPoints();

        List<Vector3> ep1 = new List<Vector3>();
        List<Vector3> ep2 = new List<Vector3>();
        ep1.AddRange(points);
        // Outline offsets for the forward pass; the reversed pass at the next AddRange completes a
        // closed outline that AddPolyD fills as a face pointing along -forward.
        ep2.AddRange(GUtilities.GetInnerPoints(points.ToArray(), -Vector3.forward, false, size, 0));
        for (int i = 0; i < points.Count - 1; i++)
        {
            AddSquare(mc, points[i], points[i + 1]);
        }
        points.Reverse();
        ep2.AddRange(GUtilities.GetInnerPoints(points.ToArray(), -Vector3.forward, false, size, 0));
        mc.AddPolyD(ep2, -Vector3.forward, Vector3.right);


        // Destroying the previous shared mesh keeps each rebuild from leaving an orphaned Mesh
        // behind.
        Destroy(mf.sharedMesh);
        mf.sharedMesh = mc.Export(Vector3.zero, this.transform);
        var meshCollider = gameObject.GetComponent<MeshCollider>();
        if (meshCollider != null)
        {
            if (meshCollider.sharedMesh != null)
                Destroy(meshCollider.sharedMesh);
            meshCollider.sharedMesh = mf.sharedMesh;
        }
        else
        {
            meshCollider = gameObject.AddComponent<MeshCollider>();
        }
    }

    /// <summary>
    /// Flattens the world samples into this transform's local space with z forced to 0, as
    /// UI3DLines expects.
    /// </summary>
    void RecountLines()
    {
        var points = GetGlobalPoints();
        if (points == null || points.Count == 0)
            return;
        lines.points = new Vector3[points.Count];
        for (int i = 0; i < points.Count; i++)
        {
            var v = transform.InverseTransformPoint(points[i]);
            v.z = 0;
            lines.points[i] = v;
        }
        lines.Recalc();
    }

    List<GameObject> spheres = null;

    /// <summary>
    /// Replaces any earlier markers with 0.01-scale spheres at each given position.
    /// </summary>
    void CreateSpheres(List<Vector3> res)
    {
        if (spheres != null)
        {
            for (int i = 0; i < spheres.Count; i++)
            {
                Destroy(spheres[i]);
            }
        }
        spheres = new List<GameObject>();
        for (int i = 0; i < res.Count; i++)
        {
            var sp = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sp.transform.localScale = Vector3.one * 0.01f;
            sp.transform.position = res[i];
            sp.name = "sphere_" + i.ToString();
            spheres.Add(sp);
        }
    }

    /// <summary>
    /// Adds the two side walls of one sample step: quads spanning ±0.1 along z, pushed ±size across
    /// the segment, each facing outward.
    /// </summary>
    void AddSquare(MeshCreator mc, Vector3 _p1, Vector3 _p2)
    {

        List<Vector3> ep = new List<Vector3>();

        Vector3 deltaV = Vector3.Cross(Vector3.forward, _p2 - _p1).normalized;
        ep.Add(_p1 - Vector3.forward * 0.1f + deltaV * size);
        ep.Add(_p1 + Vector3.forward * 0.1f + deltaV * size);
        ep.Add(_p2 + Vector3.forward * 0.1f + deltaV * size);
        ep.Add(_p2 - Vector3.forward * 0.1f + deltaV * size);

        mc.AddPolyD(ep, deltaV, Vector3.right);

        ep = new List<Vector3>();
        ep.Add(_p1 - Vector3.forward * 0.1f - deltaV * size);
        ep.Add(_p1 + Vector3.forward * 0.1f - deltaV * size);
        ep.Add(_p2 + Vector3.forward * 0.1f - deltaV * size);
        ep.Add(_p2 - Vector3.forward * 0.1f - deltaV * size);

        mc.AddPolyD(ep, -deltaV, Vector3.right);
    }

    /// <summary>
    /// Takes a world point into the parent's space and returns the nearest point in that space: a
    /// radial projection onto the arc when curved, otherwise via MinDistToLinePosXY.
    /// </summary>
    public Vector3 PointOnThis(Vector3 _p)
    {
        return curved ? localcenter + (transform.parent.InverseTransformPoint(_p) - localcenter).normalized * radius : FUtilities.MinDistToLinePosXY(start.transform.localPosition, end.transform.localPosition, transform.parent.InverseTransformPoint(_p));
    }

    public void DestroyThis()
    {
        // Detaches from both points before they check themselves. Unity's Destroy only completes
        // at frame end, and UpdateSections runs after handler.WaitForCoroutine finishes.
        start.RemoveLine(this);
        end.RemoveLine(this);
        WEPoint wasStart = start;
        WEPoint wasEnd = end;
        wasStart.CheckAfterDeleteLines();
        wasEnd.CheckAfterDeleteLines();
        Destroy(gameObject);
        CommonHelper.RunCoroutine(WECommonGUI.handler.WaitForCoroutine(), () =>
        {
            WECommonGUI.handler.UpdateSections();
        });
    }
    private void OnDestroy()
    {

    }
    #region Сериализация
    /// <summary>
    /// Stores id, type as an int and the endpoint ids; the radius is not included.
    /// </summary>
    public string ExportToJS()
    {
        return JSON.JsonEncodeH(new Hashtable { { "id", id }, { "type", (int)type }, { "sPoint", start.id }, { "ePoint", end.id } }, true);
    }
    public void SerializeFromJS(string js)
    {
    }
    #endregion
    public bool HasPoint(WEPoint _p)
    {
        return _p == null ? false : _p.id == this.start.id || _p.id == this.end.id;
    }
    /// <summary>
    /// Compares by reference and checks start first, so two lines sharing both ends return this
    /// line's start.
    /// </summary>
    public WEPoint GetCommonPoint(WELine _l)
    {
        if (_l == null)
            return null;
        else if (this.start == _l.start || this.start == _l.end)
            return this.start;
        else if (this.end == _l.start || this.end == _l.end)
            return this.end;
        return null;
    }
    /// <summary>
    /// Samples ordered from _p toward the other end, refreshing radius first.
    /// </summary>
    public List<Vector3> GetLocalPoints(WEPoint _p)
    {
        UpdateRadius();
        return GetLocalPoints(_p.transform.localPosition, GetOtherpoint(_p).transform.localPosition, localcenter, radius);
    }
    /// <summary>
    /// Straight, or a chord longer than the diameter, yields only _p1. Otherwise it yields arc
    /// samples from _p1 that stop short of _p2, so callers chaining lines do not duplicate shared
    /// points.
    /// </summary>
    public static List<Vector3> GetLocalPoints(Vector3 _p1, Vector3 _p2, Vector3 _localcenter, float radius)
    {
        List<Vector3> ret = new List<Vector3>();
        float dist = (_p1 - _p2).magnitude;

        if (radius == 0 || dist > radius * 2)
        {
            ret.Add(_p1);
        }
        else
        {
            float step = GetStep(radius, _p1, _p2, _localcenter);

            for (float i = 0; i < 1; i += step)
            {
                ret.Add(_localcenter + Vector3.Slerp(_p1 - _localcenter, _p2 - _localcenter, Mathf.Clamp01(i)));
            }
        }

        return ret;
    }
    /// <summary>
    /// Arc samples come from the endpoints' local positions and are taken to world space through
    /// the line's grandparent. The loop stops at 0.999 so end is added exactly once.
    /// </summary>
    public List<Vector3> GetGlobalPoints()
    {
        UpdateRadius();
        var ret = new List<Vector3>();
        float dist = (start.transform.position - end.transform.position).magnitude;


        if (!curved || dist > radius * 2)
        {
            ret.Add(start.transform.position);
        }
        else
        {
            float step = GetStep();
            for (float i = 0; i <= 1; )
            {
                ret.Add(tTransform.parent.parent.TransformPoint(localcenter + Vector3.Slerp(start.transform.localPosition - localcenter, end.transform.localPosition - localcenter, Mathf.Clamp01(i))));
                i += step;
                if (i >= 0.999f) break;
            }

        }
        ret.Add(end.transform.position);
        return ret;
    }

    /// <summary>
    /// Unlike GetGlobalPoints, a straight case returns both ends, while an arc omits pe.
    /// </summary>
    public static List<Vector3> GetLinePoints(float radius, Vector3 ps, Vector3 pe)
    {
        var ret = new List<Vector3>();
        if ((ps - pe).magnitude > radius * 2)
        {
            ret.Add(ps);
            ret.Add(pe);
        }
        else
        {
            var center = GetCenter(radius, ps, pe);
            float step = GetStep(radius, ps, pe, center);
            for (float i = 0; i < 1; i += step)
            {
                ret.Add(center + Vector3.Slerp(ps - center, pe - center, Mathf.Clamp01(i)));
            }

        }

        return ret;
    }
    void UpdateRadius()
    {
        float l = (start.transform.position - end.transform.position).magnitude;
        // Inverse of UpdateKofr, r = l²/(8h) + h/2; e.g. l 1 and h 0.134 give 0.933 + 0.067 ≈ 1.
        radius = (kofR).Approximately(0, 0.000001f) ? 0 : l * l / (8 * kofR) + kofR / 2;
    }
    public float GetStep()
    {
        return GetStep(radius, start.transform.localPosition, end.transform.localPosition, localcenter);
    }
    public static float GetStep(float r, Vector3 ps, Vector3 pe, Vector3 pc)
    {
        // Arc length πrθ/180 split into pieces of about 0.08, clamped to 6–36; e.g. r 1 and 60°
        // give 1.047/0.08 = 13.09, floored to 13, step 1/13.
        float n = Mathf.PI * r * Vector3.Angle(ps - pc, pe - pc) / 180f / 0.08f;
        n = Mathf.Clamp(Mathf.Floor(n), 6, 36);
        return 1 / n;
    }
    public static Vector3 GetCenter(float r, Vector3 ps, Vector3 pe)
    {
        // Rotates the chord direction by acos(half chord / r) around -forward and walks r from ps,
        // so the center always falls on the same side; e.g. r 1 and chord 1 give 60°.
        var angle = Mathf.Acos((pe - ps).magnitude * 0.5f / r) * Mathf.Rad2Deg;
        return ps + Quaternion.AngleAxis(angle, -Vector3.forward) * (pe - ps).normalized * r;
    }

    /// <summary>
    /// Listeners added here stay until CloseUI removes them, so each ShowUI should be paired with a
    /// CloseUI to avoid duplicate handlers.
    /// </summary>
    public void ShowUI()
    {
        i_radius.transform.parent.gameObject.SetActive(true);
        i_radius.transform.parent.position = InputVCR.handler.mousePosition;
        i_radius.onEndEdit.AddListener(OnChangeRadius);
        b_reset.onClick.AddListener(ResetRadius);
        i_radius.SetText(radius.ToString("f1"));
        cbHelper.closeEvents.AddListener(CloseUI);
        uniteSections.interactable = type == LineType.horizontal && hasCommonSections;
        uniteSections.onClick.AddListener(() =>
        {
            WECommonGUI.handler.UniteSectionsByLine(this);
            CloseUI();
            i_radius.transform.parent.gameObject.SetActive(false);
        });
    }
    public void CloseUI()
    {
        // RemoveAllListeners also clears any other handlers on these controls.
        i_radius.onEndEdit.RemoveAllListeners();
        b_reset.onClick.RemoveAllListeners();
        cbHelper.closeEvents.RemoveListener(CloseUI);
        uniteSections.onClick.RemoveAllListeners();
    }

    public void OnChangeRadius(string _s)
    {
        float newR = radius;
        if (FUtilities.FloatTryParse(_s, out newR))
        {
            float l = (start.transform.position - end.transform.position).magnitude;
            // Clamped to half the world length, so the tightest arc is a semicircle; unparsable
            // text restores the displayed value.
            radius = Mathf.Max(newR, l * 0.5f);
            UpdateKofr();
            RecountMesh();
        }
        else
        {
            i_radius.SetText(radius.ToString("f1"));
        }
    }

    public void ResetRadius()
    {
        // Zero radius gives kofR 0, which UpdateRadius keeps at 0, so the line stays straight.
        radius = 0;
        UpdateKofr();
        RecountMesh();
    }

    /// <summary>
    /// True when two different sections, ignoring outSection, contain this line and have nearly
    /// equal bounds width.
    /// </summary>
    public bool hasCommonSections
    {
        get
        {
            WESection first = null;
            for (int i = 0; i < WECommonGUI.handler.weSecs.Count; i++)
            {
                var wesec = WECommonGUI.handler.weSecs[i];
                if (wesec == WECommonGUI.handler.outSection)
                    continue;
                if (first == null)
                {
                    if (wesec.HasLine(this))
                        first = wesec;
                }
                else if (first != wesec && wesec.HasLine(this) && first.bounds.size.x.Approximately(wesec.bounds.size.x, 0.000001f))
                    return true;
            }
            return false;
        }
    }
}
