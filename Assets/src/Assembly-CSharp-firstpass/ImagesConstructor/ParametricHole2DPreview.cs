/*
 * Turns a parametric hole into a left-to-right chain of spans and renders it as a plan-view mesh.
 * Only sections flagged for 2D preview are kept, reduced to their x extents and sorted.
 * Overlapping or disconnected spans are then dropped. Two formulas are built from the chain, one
 * for the preview and one exposed as Formula, and only the preview formula is rebuilt into a
 * lazily created child mesh.
 */
using UnityEngine;
using System.Collections.Generic;
using TestBuild;
using System.Text;

public class ParametricHole2DPreview : MonoBehaviour
{
    public string Formula { get; private set; }
    /// <summary>
    /// go2DPreview exists only after the first OnParametricHoleChange, so this setter relies on
    /// that call having run.
    /// </summary>
    public bool ShowPreview { set { go2DPreview.SetActive(value); } }
    GameObject go2DPreview;
    string formulaForPreview;

    public void OnParametricHoleChange(FSParametricHole pHole, Bounds outSectionBounds)
    {
        float silsWidth = Extentions.ProfileSize(pHole.OutContourCentered).x;
        var sections = new List<Section>();
        foreach (var sec in pHole.sections)
            if (sec.showOn2DPreview)
                sections.Add(PHSection2Section(sec, pHole.points));
        sections.Sort((Section a, Section b) => { return a.p1.x.CompareTo(b.p1.x); });
        Section prevSec = sections[0];
        for (int i = 1; i < sections.Count; i++) 
        {
            // When a span has the same start as the kept span, a type 1 span beats one that is not
            // type 1; otherwise the kept span stays. If the new span wins, removing prevSec shifts
            // it to index i-1, which the decrement then selects as prevSec.
            if (prevSec.p1.x.Approximately(sections[i].p1.x, 0.000001f))
            {
                if (prevSec.type != 1)
                    if (sections[i].type != 1)
                    {
                        sections.RemoveAt(i);
                        i--;
                    }                        
                    else
                    {
                        sections.Remove(prevSec);
                        i--;
                        prevSec = sections[i];
                    }
                else
                {
                    sections.RemoveAt(i);
                    i--;
                }
            }
            else if (sections[i].p1.x.Approximately(prevSec.p2.x, 0.000001f))
                prevSec = sections[i];
            else
            { 
                sections.RemoveAt(i);
                i--;
            }
        }
        formulaForPreview = GetFormula(sections, silsWidth, openType2FormulaPartLinksForPreview);
        Formula = GetFormula(sections, silsWidth, openType2FormulaPartLinksForSave);
        const float holeThickness = 0.2f;
        // The mesh sits at the bounds' center x and at z = half of (height + thickness) minus
        // center y. For example, center (1, 0.5) with height 3 gives z = 1.6 - 0.5 = 1.1.
        RebuildOPObject(formulaForPreview, silsWidth, outSectionBounds.center.x*Vector3.right + (0.5f* (outSectionBounds.size.y + holeThickness) - outSectionBounds.center.y) * Vector3.forward,holeThickness);
    }
    string GetFormula(List<Section> sections, float holeWidth, Dictionary<WESection.openType,string> _openType2FormulaPartLinks)
    {
        StringBuilder sb = new StringBuilder();
        for (int i=0; i<sections.Count; i++)
        {
            // Only type 1 spans are looked up by openType, which throws for a value missing from
            // the table; every other span becomes window.
            string s = sections[i].type == 1 ? _openType2FormulaPartLinks[sections[i].openType] : "window";
            sb.Append(s);
            if (i<sections.Count-1)
                sb.Append(string.Format("_{0};", Mathf.CeilToInt(100f * sections[i].Width / holeWidth)));
        }
        return sb.ToString();
    }
    void RebuildOPObject(string formula, float width, Vector3 pos, float wallThickness = 0.2f, float shiftOnWall = 0f, float an = 45f)
    {
        OPObject opd = PlanViewObjectBuilder.Build(formula, width, wallThickness, shiftOnWall, an);
        opd.Recalc();
        CreateMesh(opd);
        go2DPreview.transform.localPosition = pos;
    }
    void CreateMesh(OPObject opd)
    {
        if (go2DPreview == null)
        {
            // Built once as a child with a vertex-colour material and an empty mesh, and later
            // calls refill that same mesh.
            go2DPreview = new GameObject("Test");
            go2DPreview.transform.SetParent(transform, false);
            go2DPreview.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Custom/VertexColor"));
            Mesh mesh1 = new Mesh();
            go2DPreview.AddComponent<MeshFilter>().sharedMesh = mesh1;
        }
        opd.UpdateMesh(go2DPreview.GetComponent<MeshFilter>().sharedMesh);
    }
    class Section
    {
        public Vector2 p1; 
        public Vector2 p2;
        public int type;
        public WESection.openType openType;
        public float Width { get { return p2.x - p1.x; } }
    }
    Section PHSection2Section(FSParametricHole.PHSection sec, FSParametricHole.PHPoint[] points)
    {
        // Seeding p1 far right and p2 far left lets the first point replace both. As a result, p1
        // ends as the leftmost point and p2 as the rightmost, and unknown ids count as the origin.
        Section sec0 = new Section() { p1 = 1000000f * Vector2.right, p2 = -1000000f * Vector2.right };
        foreach (var pid in sec.pids)
        {
            Vector2 p = GetPointById(pid, points);
            if (p.x < sec0.p1.x)
                sec0.p1 = p;
            if (p.x > sec0.p2.x)
                sec0.p2 = p;
        }
        sec0.type = sec.type;
        sec0.openType = (WESection.openType)sec.openType;
        return sec0;
    }
    Vector2 GetPointById(int id, FSParametricHole.PHPoint[] points)
    {
        foreach (var point in points)
            if (point.id == id)
                return new Vector2(point.pos.x, point.pos.y);
        return Vector2.zero;
    }
    readonly Dictionary<WESection.openType, string> openType2FormulaPartLinksForPreview
        = new Dictionary<WESection.openType, string>
        {
            { WESection.openType.closed, "window" },
            { WESection.openType.top, "window" },
            { WESection.openType.left,  "doorGlass_m" },
            { WESection.openType.topleft, "doorGlass_m" },
            { WESection.openType.right,  "doorGlass" },
            { WESection.openType.topright, "doorGlass" }
        };
    readonly Dictionary<WESection.openType, string> openType2FormulaPartLinksForSave
        = new Dictionary<WESection.openType, string>
        {
            { WESection.openType.closed, "window" },
            { WESection.openType.top, "window" },
            { WESection.openType.left,  "doorGlass_fm" },
            { WESection.openType.topleft, "doorGlass_fm" },
            { WESection.openType.right,  "doorGlass_f" },
            { WESection.openType.topright, "doorGlass_f" }
        };
}
