/*
 * Describes a window opening as PHPoint and PHLine records that PHSection lists and outContourIDS
 * refer to by id, and turns such id lists back into ordered polylines in which lines with a radius
 * are sampled as arcs. Deserialize reads a Hashtable. For version-1 data it first rewrites the
 * hash through ConvertToV2 into the id-based layout, then rebuilds the outer contour with
 * DNodeSystem. Serialize writes the same keys back with the current version value. OutContour,
 * OutContourCentered, GetSectionPoints and GetSize all go through GetVectorsByIds, which looks
 * points and lines up by id, so both arrays must be loaded before these are used. FSProfile with
 * its FSProfileLine, nested here, keeps six named outline lists with their own Hashtable round
 * trip.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

[Serializable]
public class FSParametricHole
{
    #region Data

    /// <summary>
    /// Read from the source hash before any version conversion, because ConvertToV2 does not copy
    /// the id into the hash it builds.
    /// </summary>
    public int                  id      = 0;
    public string               profileAlias = "sid";
    /// <summary>
    /// When Deserialize receives a hash it ends by setting this to 2, whatever was read; a freshly
    /// constructed object keeps 1.
    /// </summary>
    public int                  version = 1;
    public Vector2              baseProfileSize = Vector2.zero;
    /// <summary>
    /// Sections list point ids (pids) and line ids (lids) into points and lines; IsLineImpost
    /// counts only sections whose parentId is nonzero.
    /// </summary>
    public PHSection[]          sections = null;
    /// <summary>
    /// Written by Serialize whenever non-null, even when empty, unlike the other arrays.
    /// </summary>
    public PHSection[]          unions = null;
    public PHPoint[]            points   = null;
    public PHLine[]             lines    = null;
    /// <summary>
    /// Point ids of the outer contour in order; GetVectorsByIds may walk them reversed to fix the
    /// winding, and for version-1 data Deserialize rebuilds them from DNodeSystem.
    /// </summary>
    public int[]                outContourIDS = null;
    public Vector3[]            sillLines;
    public Vector3[]            otlivLines;
    /// <summary>
    /// Filled from the materials key; entries that are not Hashtables stay null, and Serialize
    /// calls GetHSurface on every entry.
    /// </summary>
    public FSSurface[]          colors = null;
    #endregion

    public FSParametricHole()
    {
    }

    /// <summary>
    /// Builds the object straight from a hash; older data is converted inside Deserialize.
    /// </summary>
    public FSParametricHole(Hashtable hash)
    {
        Deserialize(hash);
    }

    /// <summary>
    /// Основной контур окна
    /// </summary>
    public Vector3[]            OutContour { get { 
            // A fresh list on each call, so callers may change the returned array without touching
            // stored data.
            List<Vector3> pts = new List<Vector3>();
            pts.AddRange(GetVectorsByIds( outContourIDS));
            // Points are thinned by TestWBuild.RemoveSameDirectionPoints before the winding test,
            // so the test sees only the points that helper keeps.
            TestWBuild.RemoveSameDirectionPoints(pts);
            // When CutManager.CheckDirection against Vector3.forward is positive the order is
            // reversed, so callers get one orientation however the ids were stored.
            if (CutManager.CheckDirection(pts, Vector3.forward) > 0)
            {
                pts.Reverse();
            }         
            return pts.ToArray(); } }
    /// <summary>
    /// Основной контур окна, относительно центра
    /// </summary>
    public Vector3[]            OutContourCentered { get {
            // OutContour returns a new array, so shifting its points here changes no shared state.
            Vector3[] pts = OutContour;
            Bounds b = TestWBuild.GetBoundsOf(pts);
            for (int i = 0; i < pts.Length; i++)
            {
                // Each point moves by the bounds centre: bounds from (0,0) to (100,200) have
                // centre (50,100), so point (0,0) becomes (-50,-100).
                pts[i] -= b.center;
            }
            return pts;
        }
    }

    /// <summary>
    /// Turns point ids into a polyline: a straight edge adds only its start point, an arced edge
    /// adds samples from GetWELinePoints, and ends of impost edges can be moved vertically by
    /// _pointsShift. An edge whose two ids match no entry in lines adds nothing.
    /// </summary>
    Vector3[] GetVectorsByIds(int[] ids, float _pointsShift = 0f)
    {
        // Null ids yield an empty array without touching points or lines.
        if (ids == null)
        {
            return new Vector3[0];
        }

        // The first pass only gathers raw positions for the winding test; ids with no point are
        // skipped.
        List<Vector3> lst = new List<Vector3>();
        for (int i = 0; i < ids.Length; i++)
        {
            PHPoint p = GetPoint(ids[i]);
            if (p != null)
            {
                lst.AddIfLastNotEqual(p.pos);
            }
        }

        // If the raw winding against -Vector3.forward is negative, the id order is reversed into a
        // new array, leaving the caller's array untouched, so the edges below are walked one way.
        if (CutManager.CheckDirection(lst, -Vector3.forward) < 0)
        {
            List<int> lt = new List<int>();
            lt.AddRange(ids);
            lt.Reverse();
            ids = lt.ToArray();
        }

        // Shifts are computed on the possibly reversed ids so that their edge pairs match the ones
        // walked below.
        var pss = GetPointsShifts(ids, _pointsShift);

        // The result is rebuilt from edges; the first-pass positions served only the winding test.
        lst = new List<Vector3>();    
        for (int i = 0; i < ids.Length; i++)
        {
            PHPoint p = GetPoint(ids[i]);
            // Pairs each id with the one at TriangulatorD.GetCircleIndex(i + 1, ids.Length); for
            // the last id this index decides whether a closing edge back to the start is walked.
            PHPoint p_ = GetPoint(ids[TriangulatorD.GetCircleIndex(i + 1, ids.Length)]);

            if (p != null && p_ != null)
            {              
                bool reversed = false;
                PHLine l = null;
                // Linear search over every line for one that joins the two ids in either
                // direction; lines must be non-null whenever both points resolve.
                for (int k = 0; k < lines.Length; k++)
                {
                    if ((lines[k].sID == p.id && lines[k].eID == p_.id) || (lines[k].eID == p.id && lines[k].sID == p_.id))
                    {
                        /// line founded
                        l = lines[k];
                        break;
                    }
                    else if (lines[k].eID == p.id && lines[k].sID == p_.id)
                    {
                        l = lines[k];
                        reversed = true;
                        break;
                    }
                }

                // Pairs with no joining line add nothing for this edge.
                if (l != null)
                {
                    List<Vector3> pssss = null;
                    // Shifts from GetPointsShifts are applied to both ends before sampling, so an
                    // arc runs between the moved endpoints.
                    Vector3 ep = pss.ContainsKey(p_.id) ? p_.pos + pss[p_.id] : p_.pos;
                    Vector3 sp = pss.ContainsKey(p.id) ? p.pos + pss[p.id] : p.pos;
                    if (reversed)
                    {
                        pssss = GetWELinePoints(l.radius, ep, sp); 
                    }
                    else
                    {                      
                        pssss = GetWELinePoints(l.radius, sp, ep);       
                    }

                    // Samples start at the edge's start point, so the end point comes either as
                    // the last arc sample or as the next edge's start; each sample passes through
                    // AddIfLastNotEqual before it is stored.
                    for (int k = 0; k < pssss.Count; k++)
                    {
                        lst.AddIfLastNotEqual(pssss[k]);
                    }
                }
            }
        }
        return lst.ToArray();
    }

    /// <summary>
    /// Maps point id to a vertical offset for both ends of each edge that IsLineImpost reports, but
    /// only when _pointShift is nonzero; with zero the dictionary stays empty. A point on two such
    /// edges keeps the offset of the later edge.
    /// </summary>
    Dictionary<int, Vector3> GetPointsShifts(int[] ids, float _pointShift)
    {
        Dictionary<int, Vector3> result = new Dictionary<int, Vector3>();
        for (int i = 0; i < ids.Length; i++)
        {           
            PHPoint p = GetPoint(ids[i]);
            PHPoint p_ = GetPoint(ids[TriangulatorD.GetCircleIndex(i + 1, ids.Length)]);
            if (p != null && p_ != null)
            {
                PHLine l = null;
                for (int k = 0; k < lines.Length; k++)
                {
                    if ((lines[k].sID == p.id && lines[k].eID == p_.id) || (lines[k].eID == p.id && lines[k].sID == p_.id))
                    {
                        /// line founded
                        l = lines[k];
                        break;
                    }
                    else if (lines[k].eID == p.id && lines[k].sID == p_.id)
                    {
                        l = lines[k];
                        break;
                    }
                }

                if (l != null && IsLineImpost(l) && _pointShift != 0f)
                {
                    // Cross(a, forward).y equals -a.x, so the sign is that of p_.x - p.x: with p
                    // at x=0 and p_ at x=10 it is +1 and both ends move up by _pointShift.
                    // Mathf.Sign also gives +1 for a vertical edge, where the difference is 0.
                    float sgn = Mathf.Sign(Vector3.Cross(p.pos - p_.pos, Vector3.forward).y);
                    if (result.ContainsKey(p.id))
                    {
                        // Overwriting instead of adding means a shared point is never shifted
                        // twice.
                        result[p.id] = Vector3.up * _pointShift * sgn;
                    }
                    else
                    {
                        result.Add(p.id, Vector3.up * _pointShift * sgn);
                    }
                    
                    if (result.ContainsKey(p_.id))
                    {
                        result[p_.id] = Vector3.up * _pointShift * sgn;
                    }
                    else
                    {
                        result.Add(p_.id, Vector3.up * _pointShift * sgn);
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// True when the line's id appears in the lids of two different sections that both have a
    /// nonzero parentId; false for a null line, a line of type 0 or null sections.
    /// </summary>
    public bool IsLineImpost(PHLine _l)
    {
        if (_l == null || sections == null || _l.type == 0)
        {
            return false;
        }

        PHSection _pr = null;
        for (int i = 0; i < sections.Length; i++)
        {
            // Sections with parentId 0 are ignored entirely.
            if (sections[i].parentId != 0)
            {
                // Every section with a nonzero parentId must have lids set here.
                for (int j = 0; j < sections[i].lids.Length; j++)
                {
                    if (sections[i].lids[j] == _l.id)
                    {
                        // The first matching section is remembered and the rest of its lids are
                        // skipped; a later, different section listing the same id settles the
                        // answer.
                        if (_pr == null)
                        {
                            _pr = sections[i];
                            break;
                        }
                        else if (_pr != sections[i] && sections[i].lids[j] == _l.id)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns samples from ps towards pe. A straight line (radius 0 or below) gives just ps, and
    /// so does a chord longer than the diameter, where no circle of that radius fits. Otherwise the
    /// samples lie on an arc around WELine.GetCenter.
    /// </summary>
    List<Vector3> GetWELinePoints(float radius, Vector3 ps, Vector3 pe)
    {
        var lst = new List<Vector3>();
        // Example: radius 5 with ps and pe 12 apart exceeds the diameter 10, so only ps is
        // returned and the edge is drawn straight.
        if (radius <= 0 || (ps - pe).magnitude > radius * 2f)
        {
            lst.Add(ps);
        }
        else
        {
            Vector3 c = WELine.GetCenter(radius, ps, pe);

            // The loop relies on GetStep returning a positive value. Step 0.25 gives t = 0, 0.25,
            // 0.5, 0.75 and 1, so five points.
            float step = WELine.GetStep(radius, ps, pe, c);
            float t = 0;
            while (t <= 1.0f)
            {
                // Slerp turns the offset from c at ps towards the offset at pe, so the samples
                // sweep around c from ps to pe.
                lst.Add(c + Vector3.Slerp(ps - c, pe - c, Mathf.Clamp01(t)));
                t += step;
            }
        }
        return lst;
    }

	/// <summary>
	/// Polyline of a section's pids, built the same way as the outer contour; null pids give an
	/// empty array, but sec itself must be non-null.
	/// </summary>
	public Vector3[] GetSectionPoints(PHSection sec, float _pointsShift = 0f)
	{
        return GetVectorsByIds(sec.pids, _pointsShift);
	}

    //  сериализация
    public static int TryCastToInt(object s, int def)
    {
        // Parses the value's text, so a boxed 12, the string "12" or a double printing as "12" all
        // give 12, while "1.5" returns def; s must not be null, since ToString is called on it.
        int result = def;
        int tempResult = 0;
        if (Int32.TryParse(s.ToString(), out tempResult))
        {
            result = tempResult;
        }
        return result;
    }

    /// <summary>
    /// A null hash leaves every field as it was. Arrays are replaced only when their key is
    /// present, so calling this on a filled object keeps arrays whose keys are missing.
    /// </summary>
    public void Deserialize(Hashtable hash)
    {
        if (hash == null)
        {
            return;
        }
        id = CUtility.TryGetInt(hash, BasicParams.id, 0);
        version = CUtility.TryGetInt(hash, BasicParams.version, 1);
        // The version field still holds the old value after conversion; the block at the end
        // depends on that to rebuild outContourIDS.
        if (version < 2)
        {
            // From here on every read uses the converted hash, so only the keys ConvertToV2 writes
            // are available to the reads below.
            hash = ConvertToV2(hash);
        }
        profileAlias = CUtility.TryGetString(hash, BasicParams.profileAlias, "sid");

        ArrayList ar = null;
        Hashtable h   = null;
        ar = CUtility.TryGetArray(hash, BasicParams.sections);
        if (ar != null)
        {
            sections = new PHSection[ar.Count];
            for (int i = 0; i < ar.Count; i++)
            {
                // Entries that are not Hashtables come through as null and give a section with
                // default fields, since PHSection returns early on a null hash.
                h = ar[i] as Hashtable;
                sections[i] = new PHSection(h);
            }
        }

        ar = CUtility.TryGetArray(hash, BasicParams.unions);
        if (ar != null)
        {
            unions = new PHSection[ar.Count];
            for (int i = 0; i < ar.Count; i++)
            {
                h = ar[i] as Hashtable;
                unions[i] = new PHSection(h);
            }
        }

        ar = CUtility.TryGetArray(hash, BasicParams.points);
        if (ar != null)
        {
            points = new PHPoint[ar.Count];
            for (int i = 0; i < ar.Count; i++)
            {
                h = ar[i] as Hashtable;
                points[i] = new PHPoint(h);
            }
        }

        ar = CUtility.TryGetArray(hash, BasicParams.lines);
        if (ar != null)
        {
            lines = new PHLine[ar.Count];
            for (int i = 0; i < ar.Count; i++)
            {
                h = ar[i] as Hashtable;
                lines[i] = new PHLine(h);
            }
        }

        ar = CUtility.TryGetArray(hash, BasicParams.outContourIDS);
        if (ar != null)
        {
            outContourIDS = new int[ar.Count];
            for (int i = 0; i < ar.Count; i++)
            {
                // Ids that do not parse as integers become 0.
                outContourIDS[i] = TryCastToInt(ar[i], 0);
            }
        }

        ar = null;
        ar = CUtility.TryGetArray(hash, BasicParams.sillLines);
        if (ar != null)
        {
            sillLines = new Vector3[ar.Count];
            for (int i = 0; i < ar.Count; i++)
            {
                sillLines[i] = FUtilities.CreateV3(ar[i] as Hashtable);
            }
        }

        ar = null;
        ar = CUtility.TryGetArray(hash, BasicParams.otlivLines);
        if (ar != null)
        {
            otlivLines = new Vector3[ar.Count];
            for (int i = 0; i < ar.Count; i++)
            {
                otlivLines[i] = FUtilities.CreateV3(ar[i] as Hashtable);
            }
        }

        ar = CUtility.TryGetArray(hash, BasicParams.materials);
        if (ar != null)
        {
            colors = new FSSurface[ar.Count];
            for (int i = 0; i < ar.Count; i++)
            {
                h = ar[i] as Hashtable;
                if (h != null)
                {
                    FSSurface surf = new FSSurface(h);
                    if (surf != null)
                    {
                        colors[i] = surf;
                    }
                }
            }
        }

        //несовместимость с версией 2
        if (this.version < 2)
        {
            // DNodeSystem gets this object after points and lines are loaded, and the point order
            // of the section it finds replaces outContourIDS; if it finds none, the ids from the
            // converted hash stay.
            DNodeSystem.DSection ds = null;
            DNodeSystem.Init(this).FindSections(out ds);
            if (ds != null)
            {
                outContourIDS = new int[ds.points.Count];
                for (int i = 0; i < ds.points.Count; i++)
                {
                    outContourIDS[i] = ds.points[i].id;
                }
            }
        }

        version = 2;
    }

    /// <summary>
    /// Конвертирует информацию  - первая версия -> вторая
    /// </summary>
    /// <param name="_h"></param>
    /// <returns></returns>
    public Hashtable ConvertToV2(Hashtable _h)
    {
        // Builds a version-2 hash from data where each section carried its own lines and point
        // positions. Positions are merged into one shared point list by approximate equality,
        // lines get start and end ids, and each section gets lids in input order and pids from
        // DNodeSystem.
        Hashtable newHash = new Hashtable();

        CUtility.TrySetValue(newHash, BasicParams.profileAlias, CUtility.TryGetValue(_h, BasicParams.profileAlias, "sib"));
        CUtility.TrySetValue(newHash, BasicParams.version, 2);

        // Without a sections array the result holds only profileAlias and version.
        var shs = CUtility.TryGetArray(_h, BasicParams.sections);

        if (shs != null)
        {
            var newPoints = new ArrayList();
            var newLines = new ArrayList();
            var newSections = new ArrayList();
            List<PHLine> lns = new List<PHLine>();
            // pts and lns persist across sections, so a position or line id met in an earlier
            // section is reused instead of added again.
            List<PHPoint> pts = new List<PHPoint>();
            for (int i = 0; i < shs.Count; i++)
            {
                var sh = shs[i] as Hashtable;

                // Old sections without a lines array do not reach the output.
                ArrayList hlns = CUtility.TryGetArray(sh, "lines");
                if (hlns != null)
                {
                    List<PHLine> plns = new List<PHLine>();
                    ArrayList hpts = CUtility.TryGetArray(sh, "points");

                    ArrayList outsectionPoints = new ArrayList();
                    ArrayList outsectionLines = new ArrayList();

                    Hashtable newsh = new Hashtable();
                    CUtility.TrySetValue(newsh, BasicParams.moldingType, CUtility.TryGetValue(sh, BasicParams.moldingType, 0));
                    CUtility.TrySetValue(newsh, BasicParams.type, CUtility.TryGetValue(sh, BasicParams.type, 0));
                    CUtility.TrySetValue(newsh, BasicParams.openType, CUtility.TryGetValue(sh, BasicParams.openType, 0));

                    Bounds bounds = new Bounds();
                    for (int j = 0; j < hlns.Count; j++)
                    {
                        var hlnCell = hlns[j] as Hashtable;
                        if (hlnCell != null)
                        {
                            int id = CUtility.TryGetInt(hlnCell, BasicParams.id, -1);
                            // Entries without an id, or with a negative one, are skipped.
                            if (id >= 0)
                            {
                                PHLine l = new PHLine(hlnCell);
                                // An explicit start position takes precedence over sIndex; when
                                // neither resolves, the point stays at Vector3.zero. The end point
                                // follows the same rule with end and eIndex.
                                Vector3 p = Vector3.zero;
                                /// populate start point
                                if (hlnCell.ContainsKey(BasicParams.start))
                                {                               
                                    p = FUtilities.CreateV3(CUtility.TryGetHash(hlnCell, BasicParams.start));                                   
                                    
                                }
                                else
                                {
                                    int ipr = CUtility.TryGetInt(hlnCell, BasicParams.sIndex, -1);
                                    // sIndex indexes the section's own points array and is used
                                    // only when it lies inside it.
                                    if (ipr >= 0 && hpts != null && ipr < hpts.Count)
                                    {
                                        p = FUtilities.CreateV3(hpts[ipr] as Hashtable);
                                    }
                                }
                                // TryAddPoint returns an existing point at about the same
                                // position, so lines meeting at a corner share one id.
                                var ph = TryAddPoint(p, pts, newPoints);
                                l.sID = ph.id;

                                /// populate end point
                                if (hlnCell.ContainsKey(BasicParams.end))
                                {                                 
                                    p = FUtilities.CreateV3(CUtility.TryGetHash(hlnCell, BasicParams.end));                                  

                                }
                                else
                                {
                                    int ipr = CUtility.TryGetInt(hlnCell, BasicParams.eIndex, -1);                                    
                                    if (ipr >= 0 && hpts != null && ipr < hpts.Count)
                                    {
                                        p = FUtilities.CreateV3(hpts[ipr] as Hashtable);
                                    }
                                }
                                var eph = TryAddPoint(p, pts, newPoints);
                                l.eID = eph.id;

                                // The section lists every line it uses, even one first met in an
                                // earlier section.
                                outsectionLines.Add(l.id);
                                plns.Add(l);

                                // Only the first occurrence of a line id goes into the shared
                                // lines array; a later entry with the same id is still used for
                                // this section's DNodeSystem pass with its own endpoints.
                                if (!HasLine(id, lns))
                                {
                                    lns.Add(l);
                                    newLines.Add(l.Serialize());
                                }

                                // These bounds cover the sampled points of every line in this
                                // section and serve only to place the old moldings.
                                List<Vector3> poitns = WELine.GetLinePoints(l.radius, ph.pos, eph.pos);

                                for (int k = 0; k < poitns.Count; k++)
                                {
                                    if (j == 0 && k == 0)
                                    {
                                        bounds = new Bounds(poitns[k], Vector3.zero);
                                    }
                                    else
                                    {
                                        bounds.Encapsulate(poitns[k]);
                                    }
                                }
                            }
                        }
                    }
                    DNodeSystem.DSection ds = null;
                    // DNodeSystem sees all points gathered so far but only this section's lines;
                    // the point ids of the section it finds become pids.
                    DNodeSystem.Init(pts.ToArray(), plns.ToArray()).FindSections(out ds);
                    if (ds != null)
                    {
                        for (int iter = 0; iter < ds.points.Count; iter++)
                        {
                            outsectionPoints.Add(ds.points[iter].id);                                                     
                        }                                                 
                    }
                    CUtility.TrySetValue(newsh, BasicParams.pids, outsectionPoints);
                    CUtility.TrySetValue(newsh, BasicParams.lids, outsectionLines);

                    // Old moldings are a flat list of endpoint pairs, two entries per size, so
                    // moldingLines needs at least twice as many entries as moldingSizes.
                    ArrayList hmlds = CUtility.TryGetArray(sh, "moldingLines");
                    ArrayList hmszs = CUtility.TryGetArray(sh, "moldingSizes");
                    if (hmlds != null && hmszs != null)
                    {
                        Bounds prBounds = new Bounds();
                        for (int kz = 0; kz < hmszs.Count; kz++)
                        {
                            Vector3 cellA = FUtilities.CreateV3(hmlds[kz * 2] as Hashtable);
                            Vector3 cellB = FUtilities.CreateV3(hmlds[kz * 2 + 1] as Hashtable);
                            if (kz == 0)
                            {
                                prBounds = new Bounds(cellA, Vector3.zero);
                                prBounds.Encapsulate(cellB);
                            }
                            else
                            {
                                prBounds.Encapsulate(cellA);
                                prBounds.Encapsulate(cellB);
                            }                           
                        }

                        // Moldings are moved so their bounds centre matches that of the section's
                        // lines, in the plane only. Example: section centre (50,50,0) and molding
                        // centre (10,20,3) give delta (40,30,0).
                        Vector3 delta = bounds.center - prBounds.center;
                        delta.z = 0f;

                        ArrayList newMldls = new ArrayList();
                        for (int kk = 0; kk < hmszs.Count; kk++)
                        {
                            PHMalding m = new PHMalding();
                            m.p1 = FUtilities.CreateV3(hmlds[kk * 2] as Hashtable) + delta;
                            m.p2 = FUtilities.CreateV3(hmlds[kk * 2 + 1] as Hashtable) + delta;
                            m.size = FUtilities.CreateV2(hmszs[kk] as Hashtable);
                            newMldls.Add(m.Serialize());
                        }
                        CUtility.TrySetValue(newsh, BasicParams.moldings, newMldls);
                    }
                    newSections.Add(newsh);
                }
            }

            newHash.Add(BasicParams.sections, newSections);

            // The old outer contour stored raw positions. Each is matched to a merged point by
            // approximate position, and ids are kept in input order; unmatched positions are
            // dropped and a repeated id is kept once.
            var hzvs = CUtility.TryGetArray(_h, "outContour");

            if (hzvs != null)
            {
                Bounds bounds = new Bounds();
                for (int i = 0; i < pts.Count; i++)
                {
                    var v = pts[i].pos;
                    if (i == 0)
                    {
                        bounds = new Bounds(v, Vector3.zero);
                    }
                    else
                    {
                        bounds.Encapsulate(v);
                    }
                }

                ArrayList ocids = new ArrayList();
                for (int i = 0; i < hzvs.Count; i++)
                {
                    Vector3 v = FUtilities.CreateV3(hzvs[i] as Hashtable);
                    PHPoint pt = GetPointByPos(v, pts);
                    if (pt != null && !ocids.Contains(pt.id))
                    {
                        ocids.Add(pt.id);
                    }
                }

                CUtility.TrySetValue(newHash, BasicParams.outContourIDS, ocids);
            }

            CUtility.TrySetValue(newHash, BasicParams.points, newPoints);
            CUtility.TrySetValue(newHash, BasicParams.lines, newLines);

        }

        return newHash;
    }

    /// <summary>
    /// Linear search by id; a null or empty list gives false.
    /// </summary>
    bool HasLine(int id, List<PHLine> _lines)
    {
        if (_lines == null || _lines.Count == 0)
        {
            return false;
        }
        for (int i = 0; i < _lines.Count; i++)
        {
            if (_lines[i].id == id)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Compares through TryCastToInt, so a stored "7" string matches 7, and entries that do not
    /// parse read as -1 and so match id -1. A null list is left alone.
    /// </summary>
    void AddIfNotExist(ArrayList ar, int id)
    {
        if (ar == null)
            return;
        for (int i = 0; i < ar.Count; i++)
        {
            if (TryCastToInt(ar[i], -1) == id)
            {
                return;
            }
        }
        ar.Add(id);
    }

    /// <summary>
    /// Sets z to 0 before matching, so positions differing only in depth merge into one point. A
    /// new point takes its id from WEPoint.AllocateId and goes into _points and, serialized, into
    /// arPts; _points must be non-null.
    /// </summary>
    PHPoint TryAddPoint(Vector3 _pointPos, List<PHPoint> _points, ArrayList arPts)
    {
        _pointPos.z = 0;
        if (_points != null && _points.Count > 0)
        {
            for (int i = 0; i < _points.Count; i++)
            {
                if (_points[i].pos.EqualsAp(_pointPos))
                {
                    return _points[i];
                }
            }
        }
        PHPoint result = new PHPoint();
        result.pos = _pointPos;
        result.id = WEPoint.AllocateId;
        _points.Add(result);
        arPts.Add(result.Serialize());
        return result;
    }

    /// <summary>
    /// First point whose position EqualsAp matches _pos, or null when none does or the list is
    /// null.
    /// </summary>
    PHPoint GetPointByPos(Vector3 _pos, List<PHPoint> pts)
    {
        if (pts == null)
        {
            return null;
        }

        for (int i = 0; i < pts.Count; i++)
        {
            if (pts[i].pos.EqualsAp(_pos))
            {
                return pts[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Always writes id, profileAlias and version. An array key is written only when the array is
    /// non-null and non-empty, except unions, which is written whenever non-null. Deserialize skips
    /// conversion for the result when the written version is 2 or more.
    /// </summary>
    public Hashtable Serialize()
    {
        Hashtable hash = new Hashtable();

        hash.Add(BasicParams.id, id);
        hash.Add(BasicParams.profileAlias, profileAlias);
        hash.Add(BasicParams.version, version);
        if (sections != null && sections.Length > 0)
        {
            var ar = new ArrayList();
            for (int i = 0; i < sections.Length; i++)
            {
                ar.Add(sections[i].Serialize());
            }
            hash.Add(BasicParams.sections, ar);
        }
        if (unions != null)
        {
            var ar = new ArrayList();
            for (int i = 0; i < unions.Length; i++)
            {
                ar.Add(unions[i].Serialize());
            }
            hash.Add(BasicParams.unions, ar);
        }
        if (points != null && points.Length > 0)
        {
            var ar = new ArrayList();
            for (int i = 0; i < points.Length; i++)
            {
                ar.Add(points[i].Serialize());
            }
            hash.Add(BasicParams.points, ar);
        }
        if (lines != null && lines.Length > 0)
        {
            var ar = new ArrayList();
            for (int i = 0; i < lines.Length; i++)
            {
                ar.Add(lines[i].Serialize());
            }
            hash.Add(BasicParams.lines, ar);
        }
        if (colors != null && colors.Length > 0)
        {
            var ar = new ArrayList();
            for (int i = 0; i < colors.Length; i++)
            {
                ar.Add(colors[i].GetHSurface());
            }
            hash.Add(BasicParams.materials, ar);
        }
        if (outContourIDS != null && outContourIDS.Length > 0)
        {
            var hzv = new ArrayList();
            for (int i = 0; i < outContourIDS.Length; i++)
            {
                hzv.Add(outContourIDS[i]);
            }
            hash.Add(BasicParams.outContourIDS, hzv);
        }

        if (sillLines != null && sillLines.Length > 0)
        {
            var hzv = new ArrayList();
            for (int i = 0; i < sillLines.Length; i++)
            {
                hzv.Add(sillLines[i].ToHashtable());
            }
            hash.Add(BasicParams.sillLines, hzv);
        }

        if (otlivLines != null && otlivLines.Length > 0)
        {
            var hzv = new ArrayList();
            for (int i = 0; i < otlivLines.Length; i++)
            {
                hzv.Add(otlivLines[i].ToHashtable());
            }
            hash.Add(BasicParams.otlivLines, hzv);
        }

        return hash;
    }

    /// <summary>
    /// Размер окна с учетом ширины внешнего контура
    /// </summary>
    /// <param name="outbaseProfileHeight"></param>
    /// <returns></returns>
    public Vector2 GetSize(float outbaseProfileHeight)
    {
        // Adds outbaseProfileHeight on both sides of each axis to what TestWBuild.ProfileSize
        // reports for OutContour: 1000 by 1500 with height 60 gives 1120 by 1620.
        Vector3 ps = TestWBuild.ProfileSize(OutContour);
        return new Vector2(ps.x + outbaseProfileHeight * 2f, ps.y + outbaseProfileHeight * 2f);

    }

    /// <summary>
    /// Linear search that returns the first point with the id, or null when points is null or no
    /// point has it. The contour methods call it once or twice per id, so the cost grows with
    /// points times ids.
    /// </summary>
    public PHPoint GetPoint (int id)
    {
        if (points == null)
        {
            return null;
        }
        for (int i = 0; i < points.Length; i++)
        {
            if (points[i].id == id)
            {
                return points[i];
            }
        }
        return null;
    }

    //Data
    [Serializable]
    public class PHSection
    {
        public int id       = 0;
        /// <summary>
        /// A nonzero value makes the section count for IsLineImpost.
        /// </summary>
        public int parentId = 0;
        public bool isUnion = false;
        public int openType = 0;
        public int type     = 0;
        public int moldingType = 0;
        public PHMalding[] maldings = null;
        /// <summary>
        /// Point ids that GetSectionPoints walks, in this order.
        /// </summary>
        public int[] pids   = null;
        /// <summary>
        /// Line ids that IsLineImpost checks when looking for a line shared by two sections.
        /// </summary>
        public int[] lids   = null;
        public bool showOn2DPreview = true;

        public PHSection(){}
        

        public PHSection(Hashtable hash)
        {
            Deserialize(hash);
        }

        /// <summary>
        /// A null hash keeps current values. Missing scalar keys reset to 0 or false, while arrays
        /// are replaced only when present; ids that do not parse become 0.
        /// </summary>
        public void Deserialize(Hashtable hash)
        {
            if (hash == null)
            {
                return;
            }
            this.id = CUtility.TryGetInt(hash, BasicParams.id, 0);
            this.parentId = CUtility.TryGetInt(hash, BasicParams.parentId, 0);
            this.isUnion = CUtility.TryGetBool(hash, BasicParams.isUnion, false);
            this.openType = CUtility.TryGetInt(hash, BasicParams.openType, 0);
            this.type = CUtility.TryGetInt(hash, BasicParams.type, 0);
            this.moldingType = CUtility.TryGetInt(hash, BasicParams.moldingType, 0);
            ArrayList ar = CUtility.TryGetArray(hash, BasicParams.pids);
            if (ar != null)
            {
                pids = new int[ar.Count];
                for (int i = 0; i < ar.Count; i++)
                {
                    pids[i] = TryCastToInt(ar[i], 0);
                }
            }
            ar = CUtility.TryGetArray(hash, BasicParams.lids);
            if (ar != null)
            {
                lids = new int[ar.Count];
                for (int i = 0; i < ar.Count; i++)
                {
                    lids[i] = TryCastToInt(ar[i], 0);
                }
            }

            ar = CUtility.TryGetArray(hash, BasicParams.moldings);
            if (ar != null)
            {
                maldings = new PHMalding[ar.Count];
                for (int i = 0; i < ar.Count; i++)
                {
                    maldings[i] = new PHMalding(ar[i] as Hashtable);
                }
            }
        }

        /// <summary>
        /// pids, lids and moldings are left out when empty, and Deserialize then keeps whatever
        /// those arrays already held.
        /// </summary>
        public Hashtable Serialize()
        {
            Hashtable hash = new Hashtable();

            hash.Add(BasicParams.id, id);
            hash.Add(BasicParams.parentId, parentId);
            hash.Add(BasicParams.isUnion, isUnion);

            hash.Add(BasicParams.openType, openType);
            hash.Add(BasicParams.type, type);
            hash.Add(BasicParams.moldingType, moldingType);

            if (pids != null && pids.Length > 0)
            {
                var ar = new ArrayList();
                for (int i = 0; i < pids.Length; i++)
                {
                    ar.Add(pids[i]);
                }
                hash.Add(BasicParams.pids, ar);
            }

            if (lids != null && lids.Length > 0)
            {
                var ar = new ArrayList();
                for (int i = 0; i < lids.Length; i++)
                {
                    ar.Add(lids[i]);
                }
                hash.Add(BasicParams.lids, ar);
            }

            if (maldings != null && maldings.Length > 0)
            {
                var ar = new ArrayList();
                for (int i = 0; i < maldings.Length; i++)
                {
                    ar.Add(maldings[i].Serialize());
                }
                hash.Add(BasicParams.moldings, ar);
            }

            return hash;
        }
    }

    /// <summary>
    /// Описывает линию 
    /// </summary>
    [Serializable]
    public class PHLine
    {
        public float    radius  = 0;                    //радиус закругления 
        public int      id      = 0;                    //идентификатор линии
        public int      type    = 0;                    //тип линии - фурнитура или профиль
        public int      sID     = 0;                    //Id начальной точки
        public int      eID     = 0;                    //Id конечной точки

        public PHLine()
        {
        }

        public PHLine (Hashtable hash)
        {
            Deserialize(hash);
        }

        /// <summary>
        /// A missing start or end on the WELine leaves that id at 0; a null WELine leaves all
        /// defaults.
        /// </summary>
        public PHLine (WELine _l)
        {
            if (_l == null)
            {
                return;
            }
            radius  = _l.radius;
            sID     = _l.start != null ? _l.start.id : 0;
            eID     = _l.end != null ? _l.end.id : 0;
            id      = _l.id;
            type    = (int)_l.type;
        }

        /// <summary>
        /// Missing sID or eID read as -1, unlike the field default of 0, so a line read without
        /// endpoints holds -1.
        /// </summary>
        public void     Deserialize(Hashtable _h)
        {
            if (_h == null)
            {
                return;
            }
            sID     = CUtility.TryGetInt(_h, BasicParams.sID, -1);
            eID     = CUtility.TryGetInt(_h, BasicParams.eID, -1);
            id      = CUtility.TryGetInt(_h, BasicParams.id, 0);
            radius  = CUtility.TryGetFloat(_h, BasicParams.radius, 0);
            type    = CUtility.TryGetInt(_h, BasicParams.type, 0);
        }

        public Hashtable    Serialize()
        {
            Hashtable hash = new Hashtable();

            CUtility.TrySetValue(hash, BasicParams.id, id);
            CUtility.TrySetValue(hash, BasicParams.sID, sID);
            CUtility.TrySetValue(hash, BasicParams.eID, eID);
            CUtility.TrySetValue(hash, BasicParams.radius, radius);
            CUtility.TrySetValue(hash, BasicParams.type, type);
            return hash;
        }

        /// <summary>
        /// True if either endpoint id equals _pointid.
        /// </summary>
        public bool ContainsPoint(int _pointid)
        {
            return sID == _pointid || eID == _pointid;
        }
    }

    /// <summary>
    /// Описывает вершину окна
    /// </summary>
    [Serializable]
    public class PHPoint
    {
        public int      id  = 0;                    //идентификатор точки
        public Vector3  pos = new Vector3();        //положение точки (Vector3)

        public PHPoint ()
        {}

        public PHPoint(Hashtable hash)
        {
            Deserialize(hash);
        }

        /// <summary>
        /// Takes the transform's local position, so pos is relative to the WEPoint's parent.
        /// </summary>
        public              PHPoint(WEPoint _p)
        {
            if (_p == null)
            {
                return;
            }
            id  = _p.id;
            pos = _p.transform.localPosition;
        }

        public void         Deserialize(Hashtable _h)
        {
            if (_h == null)
            {
                return;
            }
            pos = FUtilities.CreateV3(CUtility.TryGetHash(_h, BasicParams.pos));
            id  = CUtility.TryGetInt(_h, BasicParams.id, 0);
        }

        public Hashtable    Serialize()
        {
            Hashtable hash = new Hashtable();
            CUtility.TrySetValue(hash, BasicParams.pos, FUtilities.CreateHVector3(pos));
            CUtility.TrySetValue(hash, BasicParams.id, id);
            return hash;
        }
    }

    /// <summary>
    /// Holds six named lists of FSProfileLine outlines plus caption, alias and two pivots, with a
    /// Hashtable round trip of its own.
    /// </summary>
    [System.Serializable]
    public class FSProfile
    {
        public FSProfileLine[] open         = null;
        public FSProfileLine[] open_in      = null;
        public FSProfileLine[] open_out     = null;
        public FSProfileLine[] openbase     = null;
        public FSProfileLine[] close        = null;
        public FSProfileLine[] outbase      = null;
        public string caption               = "";
        public string alias                 = "";
        public Vector2 handlePivot          = Vector2.zero;
        public Vector2 rotatePivot          = Vector2.zero;

        public FSProfile(){}

        public FSProfile(Hashtable hash)
        {
            this.Deserialize(hash);
        }

        /// <summary>
        /// A missing alias falls back to the key name BasicParams.alias itself. Each line array is
        /// replaced only when its key is present.
        /// </summary>
        public void Deserialize (Hashtable hash)
        {
            this.caption = CUtility.TryGetString(hash, BasicParams.caption, "");
            this.alias = CUtility.TryGetString(hash, BasicParams.alias, BasicParams.alias);
            this.rotatePivot = FUtilities.CreateV2(CUtility.TryGetHash(hash, BasicParams.rotatePivot));
            this.handlePivot = FUtilities.CreateV2(CUtility.TryGetHash(hash, BasicParams.handlePivot));
            ArrayList ar = null;
            ar = CUtility.TryGetArray(hash, BasicParams.open);
            if (ar != null)
            {
                this.open = new FSProfileLine[ar.Count];
                for (int i = 0; i < ar.Count; i++)
                {
                    this.open[i] = new FSProfileLine(ar[i] as Hashtable);
                }
            }
            ar = CUtility.TryGetArray(hash, BasicParams.open_in);
            if (ar != null)
            {
                this.open_in = new FSProfileLine[ar.Count];
                for (int i = 0; i < ar.Count; i++)
                {
                    this.open_in[i] = new FSProfileLine(ar[i] as Hashtable);
                }
            }
            ar = CUtility.TryGetArray(hash, BasicParams.open_out);
            if (ar != null)
            {
                this.open_out = new FSProfileLine[ar.Count];
                for (int i = 0; i < ar.Count; i++)
                {
                    this.open_out[i] = new FSProfileLine(ar[i] as Hashtable);
                }
            }
            ar = CUtility.TryGetArray(hash, BasicParams.openbase);
            if (ar != null)
            {
                this.openbase = new FSProfileLine[ar.Count];
                for (int i = 0; i < ar.Count; i++)
                {
                    this.openbase[i] = new FSProfileLine(ar[i] as Hashtable);
                }
            }
            ar = CUtility.TryGetArray(hash, BasicParams.close);
            if (ar != null)
            {
                this.close = new FSProfileLine[ar.Count];
                for (int i = 0; i < ar.Count; i++)
                {
                    this.close[i] = new FSProfileLine(ar[i] as Hashtable);
                }
            }
            ar = CUtility.TryGetArray(hash, BasicParams.outbase);
            if (ar != null)
            {
                this.outbase = new FSProfileLine[ar.Count];
                for (int i = 0; i < ar.Count; i++)
                {
                    this.outbase[i] = new FSProfileLine(ar[i] as Hashtable);
                }
            }
        }

        /// <summary>
        /// Unlike FSParametricHole.Serialize, arrays are written whenever non-null, even when
        /// empty, so an empty array survives a round trip.
        /// </summary>
        public Hashtable Serialize()
        {
            var hash = new Hashtable();
            hash.Add(BasicParams.caption, this.caption);
            hash.Add(BasicParams.alias, this.alias);
            hash.Add(BasicParams.rotatePivot, this.rotatePivot.ToHashtable());
            hash.Add(BasicParams.handlePivot, this.handlePivot.ToHashtable());
            ArrayList ar = null;
            if (this.open != null)
            {
                ar = new ArrayList();
                for (int i = 0; i < this.open.Length; i++)
                {
                    ar.Add(this.open[i].Serialize());
                }
                hash.Add(BasicParams.open, ar);
            }
            if (this.open_in != null)
            {
                ar = new ArrayList();
                for (int i = 0; i < this.open_in.Length; i++)
                {
                    ar.Add(this.open_in[i].Serialize());
                }
                hash.Add(BasicParams.open_in, ar);
            }
            if (this.open_out != null)
            {
                ar = new ArrayList();
                for (int i = 0; i < this.open_out.Length; i++)
                {
                    ar.Add(this.open_out[i].Serialize());
                }
                hash.Add(BasicParams.open_out, ar);
            }
            if (this.openbase != null)
            {
                ar = new ArrayList();
                for (int i = 0; i < this.openbase.Length; i++)
                {
                    ar.Add(this.openbase[i].Serialize());
                }
                hash.Add(BasicParams.openbase, ar);
            }
            if (this.close != null)
            {
                ar = new ArrayList();
                for (int i = 0; i < this.close.Length; i++)
                {
                    ar.Add(this.close[i].Serialize());
                }
                hash.Add(BasicParams.close, ar);
            }
            if (this.outbase != null)
            {
                ar = new ArrayList();
                for (int i = 0; i < this.outbase.Length; i++)
                {
                    ar.Add(this.outbase[i].Serialize());
                }
                hash.Add(BasicParams.outbase, ar);
            }
            return hash;
        }

        /// <summary>
        /// Zero when outbase is null; otherwise the size TestWBuild.ProfileSize gives for its
        /// lines.
        /// </summary>
        public Vector2 GetOutbaseSize()
        {
            if (this.outbase == null)
                return Vector2.zero;
            return TestWBuild.ProfileSize(this.outbase);
        }

        public Vector2 GetOpenBaseSize()
        {
            if (this.openbase == null)
                return Vector2.zero;
            return TestWBuild.ProfileSize(this.openbase);
        }

        /// <summary>
        /// One outline of a profile with a material type and id and two glass indices defaulting to
        /// -1.
        /// </summary>
        [System.Serializable]
        public class FSProfileLine
        {
            public Vector2[] points                 = null;
            public bool hightlight                  = false;
            public string matType                   = "plastic";
            public string matId                     = "material_1";
            public int frontGlassIndex              = -1;
            public int backGlassIndex               = -1;

            public FSProfileLine(){}

            public FSProfileLine(Hashtable hash)
            {
                this.Deserialize(hash);
            }

            /// <summary>
            /// Missing keys give the same defaults as the fields; points is replaced only when
            /// present.
            /// </summary>
            public void     Deserialize(Hashtable hash)
            {
                matType                             = CUtility.TryGetString(hash, BasicParams.matType, "plastic");
                matId                               = CUtility.TryGetString(hash, BasicParams.matId, "material_1");
                frontGlassIndex                     = CUtility.TryGetInt(hash, BasicParams.frontGlassIndex, -1);
                backGlassIndex                      = CUtility.TryGetInt(hash, BasicParams.backGlassIndex, -1);
                var ar                              = CUtility.TryGetArray(hash, BasicParams.points);
                if (ar != null)
                {
                    this.points                     = new Vector2[ar.Count];
                    for (int i = 0; i < ar.Count; i++)
                    {
                        this.points[i]              = FUtilities.CreateV2(ar[i] as Hashtable);
                    }
                }
            }

            public Hashtable Serialize()
            {
                var hash                            = new Hashtable();
                hash.Add(BasicParams.matType, matType);
                hash.Add(BasicParams.matId, matId);
                hash.Add(BasicParams.frontGlassIndex, frontGlassIndex);
                hash.Add(BasicParams.backGlassIndex, backGlassIndex);
                ArrayList ar                        = null;
                if (this.points != null)
                {
                    ar                              = new ArrayList();
                    for (int i = 0; i < this.points.Length; i++)
                    {
                        ar.Add(this.points[i].ToHashtable());
                    }
                    hash.Add(BasicParams.points, ar);
                }
                return hash;
            }

            /// <summary>
            /// Encapsulates each point as a Vector3 with z 0 into a Bounds that starts as the
            /// default zero-size box; points must be non-null.
            /// </summary>
            public Bounds bounds
            {
                get
                {
                    var result                      = new Bounds();
                    for (int i = 0; i < this.points.Length; i++)
                    {
                        result.Encapsulate((Vector3)this.points[i]);
                    }
                    return result;
                }
            }
        }
    }

    /// <summary>
    /// Описывает молдинг 
    /// </summary>
    [Serializable]
    public class PHMalding
    {
        public Vector2 size   = new Vector2();      //размер ширины молдинга
        public Vector3 p1   = new Vector3();        //начальная линия
        public Vector3 p2   = new Vector3();        //конечная линия

        public PHMalding()
        {
        }

        public PHMalding(Hashtable hash)
        {
            Deserialize(hash);
        }

        /// <summary>
        /// p1 and p2 are taken in the space of the molding's grandparent transform; _p must have
        /// start, end and a grandparent.
        /// </summary>
        public PHMalding (WEMalding _p)
        {
            if (_p == null)
                return;
            size    = _p.size;
            p1      = _p.transform.parent.parent.InverseTransformPoint(_p.start.transform.position);
            p2      = _p.transform.parent.parent.InverseTransformPoint(_p.end.transform.position);
        }

        /// <summary>
        /// A null hash keeps current values.
        /// </summary>
        public void Deserialize(Hashtable _h)
        {
            if (_h == null)
                return;
            size    = FUtilities.CreateV2(CUtility.TryGetHash(_h, BasicParams.size));
            p1      = FUtilities.CreateV3(CUtility.TryGetHash(_h, BasicParams.p1));
            p2      = FUtilities.CreateV3(CUtility.TryGetHash(_h, BasicParams.p2));
        }

        public Hashtable Serialize()
        {
            Hashtable hash = new Hashtable();

            CUtility.TrySetValue(hash, BasicParams.size, FUtilities.CreateHVector2(size));
            CUtility.TrySetValue(hash, BasicParams.p1, FUtilities.CreateHVector3(p1));
            CUtility.TrySetValue(hash, BasicParams.p2, FUtilities.CreateHVector3(p2));
            return hash;
        }
    }
}
