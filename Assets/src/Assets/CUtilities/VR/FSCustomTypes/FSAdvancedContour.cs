/*
 * Describes a free-form contour with an id, lot id, height, position, rotation, surface list,
 * point list and node list, and converts it to and from a MainScene.PAdvancedContour and a
 * Hashtable. Both constructors record the lot id of each surface that has a lot in usedMatLots, a
 * list the caller owns and passes by ref. A list that is absent in the source stays null, and both
 * writers skip a null list. Points are clamped to -1000..1000 per axis by both constructors.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Collections;

[Serializable]
public class FSAdvancedContour
{
    // Components
    public int id;
    public string lotId;
    public string options;
    public float height;
    public Vector3 pos, rot;
    public List<FSSurface> colors;
    public List<Vector3> points;
    public List<FSAdvNode> nodes;
    public bool alwaysDraw;
    /// <summary>
    /// Defaults to true, and the Hashtable constructor also falls back to true when the key is
    /// missing.
    /// </summary>
    public bool includeToPlan = true;

    public FSAdvancedContour() { }

    public FSAdvancedContour(MainScene.PAdvancedContour _p, ref List< string> usedMatLots)
    {
        this.id = _p.id;
        lotId = _p.lotid;
        // The record's height goes through CUtility.ToFloat here and comes back through
        // CUtility.ToInt in GetPAdvancedContour, so the record holds it in integer form.
        this.height = CUtility.ToFloat(_p.height);
        this.options = _p.options;
        this.includeToPlan = _p.includeToPlan;
        this.pos = FUtilities.CreateV3(_p.pos);
        this.rot = FUtilities.CreateV3(_p.rot);

        if (_p.colors != null)
        {
            colors = new List<FSSurface>();
            for (int i = 0; i < _p.colors.Count; i++)
            {
                colors.Add(new FSSurface(_p.colors[i]));
                // Adds the lot id only when usedMatLots does not already contain it.
                if (_p.colors[i].lot != null) FUtilities.AddIfNotContains(usedMatLots, _p.colors[i].lot.id);
            }
        }

        if (_p.points != null)
        {
            points = new List<Vector3>();
            for (int i = 0; i < _p.points.Count; i++)
            {
                Vector3 v;
                v = FUtilities.CreateV3(_p.points[i]);
                // Clamping works per axis, so (1500, -20, -2000) is stored as (1000, -20, -1000).
                v = FUtilities.ClampVector(v, -1000 * Vector3.one, 1000 * Vector3.one);
                points.Add(v);
            }
        }

        if (_p.nodes != null)
        {
            nodes = new List<FSAdvNode>();
            for (int i = 0; i < _p.nodes.Count; i++)
            {
                nodes.Add(new FSAdvNode(_p.nodes[i]));
            }
        }

        this.alwaysDraw = _p.alwaysDraw;
    }

    public FSAdvancedContour(Hashtable h, ref List<string> usedMatLots )
    {
        this.id = CUtility.TryGetInt(h, "id", 0);
        this.alwaysDraw = CUtility.TryGetBool(h, "alwaysDraw", false);
        this.includeToPlan = CUtility.TryGetBool(h, "includeToPlan", true);
        // Entries of "colors" that are not Hashtables are skipped rather than added.
        ArrayList colorsArr = CUtility.TryGetArray(h, "colors");
        if (colorsArr != null)
        {
            colors = new List<FSSurface>();
            for (int i = 0; i < colorsArr.Count; i++)
            {
                Hashtable singleColorHash = colorsArr[i] as Hashtable;
                if (singleColorHash != null)
                {
                    FSSurface surface = new FSSurface(singleColorHash);
                    if (surface != null)
                    {
                        colors.Add(surface);
                        // Appends the lot id with a plain Add, whereas the
                        // MainScene.PAdvancedContour constructor checks for an existing entry
                        // first.
                        if (surface.lot != null) usedMatLots.Add(surface.lot.id);
                    }
                }
            }
        }

        this.lotId = CUtility.TryGetString(h, "lotid", "");
        this.options = CUtility.TryGetString(h, "options", "");
        this.pos = FUtilities.CreateV3(CUtility.TryGetHash(h, "pos"));
        this.rot = FUtilities.CreateV3(CUtility.TryGetHash(h, "rot"));
        this.height = CUtility.TryGetFloat(h, "height", 0.0F);

        ArrayList nodesArr = CUtility.TryGetArray(h, "nodes");
        if (nodesArr != null)
        {
            nodes = new List<FSAdvNode>();
            for (int i = 0; i < nodesArr.Count; i++)
            {
                // Each element is cast with as, so an element that is not a Hashtable reaches
                // FSAdvNode as null.
                nodes.Add(new FSAdvNode(nodesArr[i] as Hashtable));
            }
        }

        ArrayList pointsArr = CUtility.TryGetArray(h, "points");
        if (pointsArr != null)
        {
            points = new List<Vector3>();
            for (int i = 0; i < pointsArr.Count; i++)
            {
                Vector3 v;
                v = FUtilities.CreateV3(pointsArr[i] as Hashtable);
                v = FUtilities.ClampVector(v, -1000 * Vector3.one, 1000 * Vector3.one);
                points.Add(v);
            }
        }
    }

    /// <summary>
    /// Builds a fresh record from the current fields. Its lists are new lists filled element by
    /// element, so adding to or removing from this object's lists later does not change the record.
    /// </summary>
    public MainScene.PAdvancedContour GetPAdvancedContour()
    {
        MainScene.PAdvancedContour pContour = new MainScene.PAdvancedContour();
        pContour.id = this.id;
        pContour.lotid = lotId;
        // Counterpart of the ToFloat call in the MainScene.PAdvancedContour constructor.
        pContour.height = CUtility.ToInt(height);
        pContour.options = this.options;
        pContour.includeToPlan = this.includeToPlan;
        pContour.pos = FUtilities.CreatePVector3(pos);
        pContour.rot = FUtilities.CreatePVector3(rot);
        if (colors != null)
        {
            pContour.colors = new List<MainScene.PSurface>();
            for (int i = 0; i < colors.Count; i++)
            {
                pContour.colors.Add(colors[i].GetPSurface());
            }
        }
        if (points != null)
        {
            pContour.points = new List<MainScene.PVector3>();
            for (int i = 0; i < points.Count; i++)
            {
                pContour.points.Add(FUtilities.CreatePVector3(points[i]));
            }
        }
        if (nodes != null)
        {
            pContour.nodes = new List<MainScene.PAdvNode>();
            for (int i = 0; i < nodes.Count; i++)
            {
                pContour.nodes.Add(nodes[i].GetPAdvNode());
            }
        }
        pContour.alwaysDraw = alwaysDraw;
        return pContour;
    }

    public Hashtable GetHAdvancedContour()
    {
        Hashtable h = new Hashtable();
        h.Add("id", id);
        // Writes the runtime type name. The Hashtable constructor does not read this key back.
        h.Add("type", GetType().Name);
        h.Add("alwaysDraw", alwaysDraw);
        h.Add("includeToPlan", includeToPlan);
        if (colors != null)
        {
            ArrayList colorArr = new ArrayList();
            for (int i = 0; i < colors.Count; i++)
            {
                colorArr.Add(colors[i].GetHSurface());
            }
            h.Add("colors", colorArr);
        }

        h.Add("lotid", lotId);
        h.Add("options", options);
        h.Add("pos", FUtilities.CreateHVector3(pos));
        h.Add("rot", FUtilities.CreateHVector3(rot));
        // Height is stored as a plain float here with no integer conversion, which matches
        // TryGetFloat in the Hashtable constructor.
        h.Add("height", height);

        if (nodes != null)
        {
            ArrayList nodesArr = new ArrayList();
            for (int i = 0; i < nodes.Count; i++)
            {
                nodesArr.Add(nodes[i].GetHAdvNode());
            }
            h.Add("nodes", nodesArr);
        }

        if (points != null)
        {
            ArrayList pointsArr = new ArrayList();
            for (int i = 0; i < points.Count; i++)
            {
                pointsArr.Add(FUtilities.CreateHVector3(points[i]));
            }
            h.Add("points", pointsArr);
        }
        return h;
    }
}
