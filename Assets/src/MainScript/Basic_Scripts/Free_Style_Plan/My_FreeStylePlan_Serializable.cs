/*
 * Converts a plan's walls, wall-attached items, per-object plan annotations and export widget
 * settings between three forms: the FS objects here, the matching MainScene P objects, and loose
 * Hashtable trees. Each class follows one pattern: a constructor reads a P object, a Create/Get
 * method builds a P object, a second constructor reads a Hashtable, and another method writes a
 * Hashtable. The wall and plan-set constructors also take two caller-owned lists, usedObjLots and
 * usedMatLots. They append object-lot and material-lot ids to these through AddIfNotContains, so
 * one pair of lists can gather lot ids across many calls. FSWallsPlans.Clone rebuilds a copy by
 * going through the Hashtable form.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// One wall: its end point indices, size, shape vectors and flags, plus an optional lot and the
/// windows, doors, surface materials and wall plans attached to it.
/// </summary>
[System.Serializable]
public class FSWall
{
    /// <summary>
    /// Both converting constructors overwrite these names, so the empty-string initializers only
    /// take effect for the parameterless constructor.
    /// </summary>
    public string namePart1 = string.Empty, namePart2 = string.Empty, options = string.Empty;
    
    public int pointStart, pointEnd;
    public float width, height;
    /// <summary>
    /// Stored as the WallType enum here, but as a plain int in both the P and Hashtable forms; each
    /// conversion casts.
    /// </summary>
    public WallType type = 0;
    public Vector3 splinePOint, startShift, endShift;
    public bool curve, dont_cut, buildtoroof, unlinkable, includeToPlan;
    public int id = 0;
    /// <summary>
    /// Stays null when the source wall has no lot; CreatePWall and CreateHWall then emit no lot at
    /// all.
    /// </summary>
    public FSLot myLot = null;
    public List<FSWindow> windows = null;
    public List<FSDoor> doors = null;
    public List<FSSurface> myMats = null;
    /// <summary>
    /// Unlike windows, doors and myMats, this list is left null rather than empty when the source
    /// has no wall plans, and both writers keep that absence.
    /// </summary>
    public List<FSWallPlan> wallsPlans = null;

    /// <summary>
    /// Leaves every list null; CreatePWall and CreateHWall loop over doors and windows without a
    /// null check, so those two lists must be set before either is called.
    /// </summary>
    public FSWall() { }
    /// <summary>
    /// Reads a PWall. _p.windows, _p.doors and _p.colors are looped over without null checks, so
    /// they must be non-null. Lot ids found on the wall lot, the windows and the doors go to
    /// usedObjLots, and material lot ids from the surfaces go to usedMatLots. Both lists are
    /// changed in place, so the caller sees every id added.
    /// </summary>
    public FSWall( MainScene.PWall _p, ref List<string> usedObjLots, ref List<string> usedMatLots )
    {
        this.pointStart = _p.pointStart;
        this.pointEnd = _p.pointEnd;
        // PWall keeps width and height as ints; CUtility.IntToFloat maps them to floats here, and
        // CreatePWall maps them back with CUtility.FloatToInt.
        this.width = CUtility.IntToFloat(_p.width);
        this.height = CUtility.IntToFloat(_p.height);
        this.type = (WallType)_p.type;
        this.splinePOint = FUtilities.CreateV3(_p.splinePoint);
        this.startShift = FUtilities.CreateV3(_p.startShift);
        this.endShift = FUtilities.CreateV3(_p.endShift);
        this.curve = _p.curve;
        this.dont_cut = _p.dont_cut;
        this.buildtoroof = _p.buildtoroof;
        this.unlinkable = _p.unlinkable;
        this.includeToPlan = _p.includeToPlan;
        this.id = _p.id;
        this.namePart1 = _p.namePart1;
        this.namePart2 = _p.namePart2;
        this.options = _p.options;

        // The lot id is recorded only when a lot exists, so a wall without one adds nothing to
        // usedObjLots.
        if (_p.lot != null)
        {
            this.myLot = new FSLot(_p.lot);
            usedObjLots.AddIfNotContains(_p.lot.id);
        }

        // These three lists are always created, even when empty, so the writers can loop over them
        // directly.
        this.windows = new List<FSWindow>();
        this.doors = new List<FSDoor>();
        this.myMats = new List<FSSurface>();

        for (int i = 0; i < _p.windows.Count; i++)
        {
            this.windows.Add(new FSWindow(_p.windows[i]));
            // The window's lot id is recorded here, from the P object, whereas the Hashtable
            // constructor hands the id lists to FSWindow instead.
            usedObjLots.AddIfNotContains(_p.windows[i].lotid);
        }
       
        for (int i = 0; i < _p.doors.Count; i++)
        {
            this.doors.Add(new FSDoor(_p.doors[i]));
            usedObjLots.AddIfNotContains(_p.doors[i].lotid);
        }

        for (int i = 0; i < _p.colors.Count; i++)
        {
            this.myMats.Add(new FSSurface(_p.colors[i]));
            // A surface may have no lot; only surfaces that have one add a material lot id.
            if (_p.colors[i].lot != null)
                usedMatLots.AddIfNotContains(_p.colors[i].lot.id);
        }
            
        // Null on the PWall stays null here, so a wall without wall plans is told apart from one
        // with an empty list.
        if (_p.wallsPlans != null)
        {
            wallsPlans = new List<FSWallPlan>();
            for (var i = 0; i < _p.wallsPlans.Count; i++)
                wallsPlans.Add(new FSWallPlan(_p.wallsPlans[i]));
        }
    }
    /// <summary>
    /// Builds a PWall holding the same data, the reverse of the PWall constructor. No lot lists are
    /// touched. Doors and windows must be non-null, while myMats and wallsPlans may be null.
    /// </summary>
    public MainScene.PWall CreatePWall()
    {
        MainScene.PWall _p = new MainScene.PWall();
        _p.pointStart = this.pointStart;
        _p.pointEnd = this.pointEnd;
        // Back to the int representation PWall uses; see the matching IntToFloat call in the PWall
        // constructor.
        _p.width = CUtility.FloatToInt(this.width);
        _p.height = CUtility.FloatToInt(this.height);
        _p.type = (int)this.type;
        _p.splinePoint = FUtilities.CreatePVector3(this.splinePOint);
        _p.startShift = FUtilities.CreatePVector3(this.startShift);
        _p.endShift = FUtilities.CreatePVector3(this.endShift);
        _p.curve = this.curve;
        _p.dont_cut = this.dont_cut;
        _p.buildtoroof = this.buildtoroof;
        _p.unlinkable = this.unlinkable;
        _p.includeToPlan = this.includeToPlan;
        _p.id = this.id;
        _p.namePart1 = this.namePart1;
        _p.namePart2 = this.namePart2;
        _p.options = this.options;

        // With no lot, _p.lot keeps whatever value a new PWall starts with.
        if (this.myLot != null)
            _p.lot = myLot.CreatePlot();

        // Doors and windows are always emitted as lists, empty when this wall has none.
        _p.doors = new List<MainScene.PDoor>();
        for (int i = 0; i < this.doors.Count; i++)
            _p.doors.Add(this.doors[i].GetPdoor());

        _p.windows = new List<MainScene.PWindow>();
        for (int i = 0; i < this.windows.Count; i++)
            _p.windows.Add(this.windows[i].CreatePWindow());

        _p.colors = new List<MainScene.PSurface>();
        // myMats may be null on a wall made by the parameterless constructor; _p.colors is then an
        // empty list rather than null.
        if (this.myMats != null)  
            for (int i = 0; i < this.myMats.Count; i++)
                _p.colors.Add(this.myMats[i].GetPSurface());

        // Emitted only when present, which keeps a null wall-plan list null after a round trip.
        if (this.wallsPlans != null)
        {
            _p.wallsPlans = new List<MainScene.PWallPlan>();
            for (var i = 0; i < this.wallsPlans.Count; i++)
                _p.wallsPlans.Add(this.wallsPlans[i].GetPWallPlan());
        }

        return _p;
    }

    /// <summary>
    /// Reads a wall from a Hashtable, with a default for each missing key. Unlike the PWall
    /// constructor, the id lists are passed down into FSWindow and FSDoor, and the wall records its
    /// own lot and surface material lots here.
    /// </summary>
    public FSWall(Hashtable _p, ref List<string> usedObjLots, ref List<string> usedMatLots)
    {
        this.pointStart = CUtility.TryGetInt(_p, "pointStart", 0);
        this.pointEnd = CUtility.TryGetInt(_p, "pointEnd", 0);
        // The Hashtable form holds width and height as floats, so no int conversion happens on
        // this path; CreateHWall writes the floats back unchanged.
        this.width = CUtility.TryGetFloat(_p, "width", 0);
        this.height = CUtility.TryGetFloat(_p, "height", 0);
        this.type = (WallType)CUtility.TryGetInt(_p, "type", 0);
        this.splinePOint = FUtilities.CreateV3(CUtility.TryGetHash(_p, "splinePoint"));
        this.startShift = FUtilities.CreateV3(CUtility.TryGetHash(_p, "startShift"));
        this.endShift = FUtilities.CreateV3(CUtility.TryGetHash(_p, "endShift"));
        this.curve = CUtility.TryGetBool(_p, "curve", false);
        this.dont_cut = CUtility.TryGetBool(_p, "dont_cut", false);
        this.buildtoroof = CUtility.TryGetBool(_p, "buildtoroof", false);
        this.unlinkable = CUtility.TryGetBool(_p, "unlinkable", false);
        // includeToPlan is the only flag that defaults to true, so a Hashtable without that key
        // yields a wall included in the plan.
        this.includeToPlan = CUtility.TryGetBool(_p, "includeToPlan", true);
        this.id = CUtility.TryGetInt(_p, "id", 0);
        this.namePart1 = CUtility.TryGetString(_p, "namePart1", "");
        this.namePart2 = CUtility.TryGetString(_p, "namePart2", "");
        this.options = CUtility.TryGetString(_p, "options", "");

        // Presence of the key, not its value, decides whether a lot is built, and myLot.id is what
        // gets recorded.
        if (_p.ContainsKey("lot"))
        {
            this.myLot = new FSLot(CUtility.TryGetHash(_p, "lot"));
            usedObjLots.AddIfNotContains(myLot.id);
        }

        this.windows = new List<FSWindow>();
        this.doors = new List<FSDoor>();
        this.myMats = new List<FSSurface>();

        // A missing or non-array windows entry leaves an empty list rather than null.
        ArrayList byfwindows = CUtility.TryGetArray(_p, "windows");
        if (byfwindows != null)
        {
            for (int i = 0; i < byfwindows.Count; i++)
            {
                // An element that is not a Hashtable becomes null through the as cast and is
                // handed to FSWindow as null.
                this.windows.Add(new FSWindow(byfwindows[i] as Hashtable, ref usedObjLots, ref usedMatLots));
            }
        }
        ArrayList byfdoors = CUtility.TryGetArray(_p, "doors");
        if (byfdoors != null)
        {
            for (int i = 0; i < byfdoors.Count; i++)
            {
                this.doors.Add(new FSDoor(byfdoors[i] as Hashtable, ref usedObjLots, ref usedMatLots));
            }
        }

        ArrayList byfcolors = CUtility.TryGetArray(_p, "colors");
        if (byfcolors != null)
        {
            for (int i = 0; i < byfcolors.Count; i++)
            {
                // Entries that are not Hashtables are skipped, so the surface list can be shorter
                // than the source array.
                Hashtable col = byfcolors[i] as Hashtable;
                if (col != null)
                {
                    FSSurface _fs = new FSSurface(col);
                    if (_fs != null)
                    {
                        this.myMats.Add(_fs);
                        if (_fs.lot != null)
                            usedMatLots.AddIfNotContains(_fs.lot.id);
                    }
                }
            }
        }


        // As on the PWall path, wallsPlans is created only when the key yields an array.
        ArrayList byfWP = CUtility.TryGetArray(_p, "wallsPlans");
        if (byfWP != null)
        {
            this.wallsPlans = new List<FSWallPlan>();
            for (var i = 0; i < byfWP.Count; i++)
                this.wallsPlans.Add(new FSWallPlan(byfWP[i] as Hashtable));
        }
    }
    /// <summary>
    /// Writes this wall as a Hashtable whose keys match those the Hashtable constructor reads, so a
    /// round trip restores the same fields.
    /// </summary>
    public Hashtable CreateHWall()
    {
        Hashtable _p = new Hashtable();
        _p.Add("pointStart", this.pointStart);
        _p.Add("pointEnd", this.pointEnd);
        // Floats are stored directly, with no FloatToInt step, unlike CreatePWall.
        _p.Add("width", this.width);
        _p.Add("height", this.height);
        _p.Add("type", (int)this.type);
        _p.Add("splinePoint", FUtilities.CreateHVector3(this.splinePOint));
        _p.Add("startShift", FUtilities.CreateHVector3(this.startShift));
        _p.Add("endShift", FUtilities.CreateHVector3(this.endShift));
        _p.Add("curve", this.curve);
        _p.Add("dont_cut", this.dont_cut);
        _p.Add("buildtoroof", this.buildtoroof);
        _p.Add("unlinkable", this.unlinkable);
        _p.Add("includeToPlan", this.includeToPlan);
        _p.Add("id", this.id);
        _p.Add("namePart1", this.namePart1);
        _p.Add("namePart2", this.namePart2);
        _p.Add("options", this.options);

        // The lot key is added only when a lot exists; the Hashtable constructor keys off that
        // presence.
        if (this.myLot != null)
            _p.Add("lot", this.myLot.CreateHlot());

        // Doors and windows are always written, even as empty arrays, while colors and wallsPlans
        // are written only when their lists are non-null.
        ArrayList h_doors = new ArrayList();
        for (int i = 0; i < this.doors.Count; i++)
            h_doors.Add(this.doors[i].GetHDoor());
        _p.Add("doors", h_doors);

        ArrayList h_windows = new ArrayList();
        for (int i = 0; i < this.windows.Count; i++)
            h_windows.Add(this.windows[i].GetHWindow());
        _p.Add("windows", h_windows);

        if (this.myMats != null)
        {
            ArrayList h_colors = new ArrayList();
            for (int i = 0; i < this.myMats.Count; i++)
                h_colors.Add(this.myMats[i].GetHSurface());
            _p.Add("colors", h_colors);
        }

        if (this.wallsPlans != null)
        {
            ArrayList h_wallsPlans = new ArrayList();
            for (var i = 0; i < this.wallsPlans.Count; i++)
                h_wallsPlans.Add(wallsPlans[i].GetHWallPlan());
            _p.Add("wallsPlans", h_wallsPlans);
        }
        
        return _p;
    }
}
/// <summary>
/// A plan item placed on a wall: its id, the wall part it belongs to, a position and an optional
/// options table.
/// </summary>
[System.Serializable]
public class FSWallPlan
{

    public int id = 0;
    public string wallPartId;
    public Vector3 position = Vector3.zero;
    /// <summary>
    /// Held as a Hashtable in memory; PWallPlan carries it as a JSON string instead.
    /// </summary>
    public Hashtable options = null ;

    public FSWallPlan() { }
    /// <summary>
    /// A null or empty options string leaves options null, so no decoding is tried on empty input.
    /// </summary>
    public FSWallPlan(MainScene.PWallPlan _p)
    {
        this.id = _p.id;
        this.wallPartId = _p.wallPartId;
        this.position = FUtilities.CreateV3(_p.position);
        if (!string.IsNullOrEmpty(_p.options))
        {
            options = JSON.JsonDecodeH(_p.options);
        }
    }
    /// <summary>
    /// The reverse of the PWallPlan constructor; when options is null, _p.options is not assigned.
    /// </summary>
    public MainScene.PWallPlan GetPWallPlan()
    {
        MainScene.PWallPlan _p = new MainScene.PWallPlan();
        _p.id = this.id;
        _p.wallPartId = this.wallPartId;
        _p.position = FUtilities.CreatePVector3(this.position);
        // Options are re-encoded to a JSON string through JSON.JsonEncodeH because PWallPlan
        // stores them as text.
        if (options != null)
        {
            _p.options = JSON.JsonEncodeH(this.options, true);
        }
        return _p;
    }

    /// <summary>
    /// Missing keys fall back to 0, an empty wallPartId and Vector3.zero.
    /// </summary>
    public FSWallPlan(Hashtable _p)
    {
        this.id = CUtility.TryGetInt(_p, "id", 0);
        this.wallPartId = CUtility.TryGetString(_p, "wallPartId", "");
        this.position = CUtility.TryGetVector3(_p, "position",Vector3.zero);
        this.options = CUtility.TryGetHash(_p, "options");
    }
    /// <summary>
    /// Writes the Hashtable form; the position goes through CreateHVector3 and is read back by
    /// TryGetVector3.
    /// </summary>
    public Hashtable GetHWallPlan()
    {
        Hashtable _p = new Hashtable();
        _p.Add("id", this.id);
        _p.Add("wallPartId", this.wallPartId);
        _p.Add("position", FUtilities.CreateHVector3(this.position));
        if (options != null)
        {
            // The same Hashtable instance is stored, not a copy, so later changes through either
            // reference show in both.
            _p.Add("options", this.options);
        }
        return _p;
    }
}
/// <summary>
/// The set of 2D annotations for one object, identified by forPobjId: labels, polylines, tables,
/// dimension lines, notes, figures and polygonal chains.
/// </summary>
[System.Serializable]
public class FSWallsPlans
{
    /// <summary>
    /// id and forPobjId are the only members always written by both writers; every list below is
    /// optional.
    /// </summary>
    public int id, forPobjId;
    /// <summary>
    /// Each list stays null when the source lacks it, and both writers then leave that key or field
    /// out.
    /// </summary>
    public List<FSLabel> labels = null;
    public List<FSPolyLine> polyLines = null;
    public List<FSDrawedTable> tables = null;
    public List<FSDimensionLine> dimensionLines = null;
    public List<FSNoteObject> notes = null;
    public List<FSFigure2D> figures = null;
    public List<FSPolygonalChain> polygonalChains = null;
    

    public FSWallsPlans() { }
    /// <summary>
    /// Reads a PWallsPlans. Only three kinds touch the id lists: labels add their lotid to
    /// usedObjLots here, polylines get usedMatLots and tables get usedObjLots. Dimension lines,
    /// notes, figures and chains get no lists.
    /// </summary>
    public FSWallsPlans(MainScene.PWallsPlans _p, ref List<string> usedObjLots, ref List<string> usedMatLots)
    {
        this.id = _p.id;
        this.forPobjId = _p.forPobjId;      

        if (_p.labels != null)
        {
            this.labels = new List<FSLabel>();
            for (int i = 0; i < _p.labels.Count; i++)
            {
                this.labels.Add(new FSLabel(_p.labels[i]));
                // Each label's lotid is recorded as read; the caller's usedObjLots is updated in
                // place.
                usedObjLots.AddIfNotContains(_p.labels[i].lotid);
            }
        }
        if (_p.polyLines != null)
        {
            this.polyLines = new List<FSPolyLine>();
            // Polylines receive usedMatLots, so any material lots they record go to the caller's
            // list.
            for (int i = 0; i < _p.polyLines.Count; i++)
                this.polyLines.Add(new FSPolyLine(_p.polyLines[i], ref usedMatLots));
        }
        if (_p.dimensionLines != null)
        {
            this.dimensionLines = new List<FSDimensionLine>();
            for (int i = 0; i < _p.dimensionLines.Count; i++)
                this.dimensionLines.Add(new FSDimensionLine(_p.dimensionLines[i]));
        }

        if (_p.notes != null)
        {
            this.notes = new List<FSNoteObject>();
            for (int i = 0; i < _p.notes.Count; i++)
                this.notes.Add(new FSNoteObject(_p.notes[i]));
        }
        if (_p.figures != null)
        {
            this.figures = new List<FSFigure2D>();
            for (int i = 0; i < _p.figures.Count; i++)
                this.figures.Add(new FSFigure2D(_p.figures[i]));
        }
        if (_p.polygonalChains != null)
        {
            this.polygonalChains = new List<FSPolygonalChain>();
            for (int i = 0; i < _p.polygonalChains.Count; i++)
                this.polygonalChains.Add(new FSPolygonalChain(_p.polygonalChains[i]));
        }

        if (_p.tables != null)
        {
            this.tables = new List<FSDrawedTable>();
            // Tables receive usedObjLots, the object-lot list, rather than the material one.
            for (int i = 0; i < _p.tables.Count; i++)
                this.tables.Add(new FSDrawedTable(_p.tables[i], ref usedObjLots));
        }      
              
    }
    /// <summary>
    /// The reverse of the PWallsPlans constructor. Each list is copied only when non-null, so
    /// absent kinds stay absent, and no lot lists are involved.
    /// </summary>
    public MainScene.PWallsPlans GetPWallsPlans()
    {
        MainScene.PWallsPlans _p = new MainScene.PWallsPlans();
        _p.id = this.id;
        _p.forPobjId = this.forPobjId;
        
        if (this.labels != null)
        {
            _p.labels = new List<MainScene.PLabel>();
            for (int i = 0; i < this.labels.Count; i++)
            {
                _p.labels.Add(this.labels[i].GetPLabel());
            }
        }
        if (this.polyLines != null)
        {
            _p.polyLines = new List<MainScene.PPolyLine>();
            for (int i = 0; i < this.polyLines.Count; i++)
                _p.polyLines.Add(this.polyLines[i].GetPPolyLine());
        }
        if (this.dimensionLines != null)
        {
            _p.dimensionLines = new List<MainScene.PDimensionLine>();
            for (int i = 0; i < this.dimensionLines.Count; i++)
                _p.dimensionLines.Add(this.dimensionLines[i].CreatePDimLine());
        }
       
        if (this.notes != null)
        {
            _p.notes = new List<MainScene.PNoteObject>();
            for (int i = 0; i < this.notes.Count; i++)
                _p.notes.Add(this.notes[i].CreatePNoteObject());
        }

        if (this.figures != null)
        {
            _p.figures = new List<MainScene.PFigure2D>();
            for (int i = 0; i < this.figures.Count; i++)
                _p.figures.Add(this.figures[i].CreatePFigure2D());
        }

        if (this.polygonalChains != null)
        {
            _p.polygonalChains = new List<MainScene.PPolygonalChain>();
            for (int i = 0; i < this.polygonalChains.Count; i++)
                _p.polygonalChains.Add(this.polygonalChains[i].CreatePPolygonalChain());
        }

        if (this.tables != null)
        {
            _p.tables = new List<MainScene.PDrawedTable>();
            for (int i = 0; i < this.tables.Count; i++)
                _p.tables.Add(this.tables[i].CreatePDrawedTable());
        }       
          

        return _p;
    }

    /// <summary>
    /// Reads the Hashtable form, with the same handling of the id lists as the PWallsPlans
    /// constructor. Missing id and forPobjId default to 0.
    /// </summary>
    public FSWallsPlans(Hashtable _p, ref List<string> usedObjLots, ref List<string> usedMatLots)
    {
        this.id = CUtility.TryGetInt(_p, "id", 0);
        this.forPobjId = CUtility.TryGetInt(_p, "forPobjId", 0);       
        
        ArrayList byfLabels = CUtility.TryGetArray(_p, "labels");
        if (byfLabels != null)
        {
            this.labels = new List<FSLabel>();
            for (int i = 0; i < byfLabels.Count; i++)
            {
                this.labels.Add(new FSLabel(byfLabels[i] as Hashtable));
                // Indexing this.labels by i works because exactly one label is added per pass, so
                // labels[i] is the one just built. The id comes from the built label, not from the
                // raw Hashtable.
                usedObjLots.AddIfNotContains(this.labels[i].lotId);
            }
        }

        ArrayList byfPolyLines = CUtility.TryGetArray(_p, "polyLines");
        if (byfPolyLines != null)
        {
            this.polyLines = new List<FSPolyLine>();
            // Elements that are not Hashtables reach FSPolyLine as null through the as cast.
            for (int i = 0; i < byfPolyLines.Count; i++)
                this.polyLines.Add(new FSPolyLine(byfPolyLines[i] as Hashtable, ref usedMatLots));
        }
        ArrayList byfDimLines = CUtility.TryGetArray(_p, "dimensionLines");
        if (byfDimLines != null)
        {
            this.dimensionLines = new List<FSDimensionLine>();
            for (int i = 0; i < byfDimLines.Count; i++)
                this.dimensionLines.Add(new FSDimensionLine(byfDimLines[i] as Hashtable));
        }

        ArrayList byfNotes = CUtility.TryGetArray(_p, "notes");
        if (byfNotes != null)
        {
            this.notes = new List<FSNoteObject>();
            for (int i = 0; i < byfNotes.Count; i++)
                this.notes.Add(new FSNoteObject(byfNotes[i] as Hashtable));
        }
        ArrayList byfFigures = CUtility.TryGetArray(_p, "figures");
        if (byfFigures != null)
        {
            this.figures = new List<FSFigure2D>();
            for (int i = 0; i < byfFigures.Count; i++)
                this.figures.Add(new FSFigure2D(byfFigures[i] as Hashtable));
        }
        ArrayList byfPolyChain = CUtility.TryGetArray(_p, "polygonalChains");
        if (byfPolyChain != null)
        {
            this.polygonalChains = new List<FSPolygonalChain>();
            for (int i = 0; i < byfPolyChain.Count; i++)
                this.polygonalChains.Add(new FSPolygonalChain(byfPolyChain[i] as Hashtable));
        }

        ArrayList byfDTable = CUtility.TryGetArray(_p, "tables");
        if (byfDTable != null)
        {
            // Tables again receive usedObjLots, matching the PWallsPlans path.
            this.tables = new List<FSDrawedTable>();
            for (int i = 0; i < byfDTable.Count; i++)
                this.tables.Add(new FSDrawedTable(byfDTable[i] as Hashtable, ref usedObjLots));
        }       

    }
    /// <summary>
    /// Writes only the kinds whose lists are non-null, using the key names the Hashtable
    /// constructor reads, so a round trip restores the same set of kinds.
    /// </summary>
    public Hashtable GetHWallsPlans()
    {
        Hashtable _p = new Hashtable();
        _p.Add("id", this.id);
        _p.Add("forPobjId", this.forPobjId);

        if (this.labels != null)
        {
            ArrayList byfLabels = new ArrayList();
            for (int i = 0; i < this.labels.Count; i++)
            {
                byfLabels.Add(this.labels[i].GetHLabel());
            }
            _p.Add("labels", byfLabels);
        }
        if (this.polyLines != null)
        {
            ArrayList byfPolyLines = new ArrayList();
            for (int i = 0; i < this.polyLines.Count; i++)
                byfPolyLines.Add(this.polyLines[i].GetHPolyLine());
            _p.Add("polyLines", byfPolyLines);
        }
        if (this.dimensionLines != null)
        {
            ArrayList byfDimensionLines = new ArrayList();
            for (int i = 0; i < this.dimensionLines.Count; i++)
                byfDimensionLines.Add(this.dimensionLines[i].CreateHDimLine());
            _p.Add("dimensionLines", byfDimensionLines);
        }
        if (this.notes != null)
        {
            ArrayList byfNotes = new ArrayList();
            for (int i = 0; i < this.notes.Count; i++)
                byfNotes.Add(this.notes[i].CreateHNoteObject());
            _p.Add("notes", byfNotes);
        }
       
        if (this.figures != null)
        {
            ArrayList byfFigures = new ArrayList();
            for (int i = 0; i < this.figures.Count; i++)
                byfFigures.Add(this.figures[i].CreateHFigure2D());
            _p.Add("figures", byfFigures);
        }
        if (this.polygonalChains != null)
        {
            ArrayList byfPolyChain = new ArrayList();
            for (int i = 0; i < this.polygonalChains.Count; i++)
                byfPolyChain.Add(this.polygonalChains[i].CreateHPolygonalChain());
            _p.Add("polygonalChains", byfPolyChain);
        }

        if (this.tables != null)
        {
            ArrayList byfDrawedTables = new ArrayList();
            for (int i = 0; i < this.tables.Count; i++)
                byfDrawedTables.Add(this.tables[i].CreateHDrawedTable());
            _p.Add("tables", byfDrawedTables);
        }      
             

        return _p;
    }

    /// <summary>
    /// Builds a new instance from this one's Hashtable form, so the result has the same ids and the
    /// same present and absent kinds.
    /// </summary>
    public FSWallsPlans Clone()
    {
        // The lot ids the constructor collects are not needed, so one throwaway list is passed as
        // both usedObjLots and usedMatLots and then dropped.
        List<string> u = new List<string>();
        return new FSWallsPlans(this.GetHWallsPlans(), ref u, ref u);
    }
}
// SETTINGS (SET)
[System.Serializable]
public class FSWidgetSettings
{

    /// <summary>
    /// Every value here is a string, including sizes, angles, heights and counts. The initializers
    /// are the defaults only for the parameterless constructor; the Hashtable constructor uses its
    /// own fallbacks.
    /// </summary>
    public string planHeight = "4000", planWidth = "4000", camAnX = "45", camAnY = "45", topWidth = "2000", topHeight = "2000", topRCAlias = "", s3DWidth = "2000", s3DHeight = "2000", s3DRCAlias = "",
        s360Width = "2000", s360Height = "2000", s360RCAlias = "", planPadding = "50", planRotation = "0", cutTopHeight = "1.4", cut3DHeight = "1.4", cut360Height = "1.4",
        tourNewCamHeight = "1.4", tourFrameSize = "2000", framesCount = "36", tourRCAlias = "", cutPlaneHexColor = "cbcbcb", cutPlaneLotId = string.Empty, bakeVRBQAlias = "medium",
        strokeSWidth = "0.25", strokeMWidth = "0.5", strokeLWidth = "1";
    /// <summary>
    /// Export switches. Of these, the PWidgetSettings and Hashtable paths copy all but useSVGPlan,
    /// which keeps its initializer.
    /// </summary>
    public bool cut3D = true, cut360 = true, cutTop = false, disableLight3D = false, disableLight360 = false, disableLightTop = false, usePNGPlan = false, useSVGPlan = false,
        usePNG3D = true, usePNG360 = true, usePNGTop = true;


    /// <summary>
    /// Keeps all the initializer defaults above.
    /// </summary>
    public FSWidgetSettings() { }
    /// <summary>
    /// Copies each matching field one by one from a PWidgetSettings; GetPSettings mirrors it.
    /// </summary>
    public FSWidgetSettings(MainScene.PWidgetSettings set )
    {
        this.planHeight = set.planHeight;
        this.planWidth = set.planWidth;
        this.camAnX = set.camAnX;
        this.camAnY = set.camAnY;
        this.topWidth = set.topWidth;
        this.topHeight = set.topHeight;
        this.topRCAlias = set.topRCAlias;
        this.s3DWidth = set.s3DWidth;
        this.s3DHeight = set.s3DHeight;
        this.s3DRCAlias = set.s3DRCAlias;
        this.s360Width = set.s360Width;
        this.s360Height = set.s360Height;
        this.s360RCAlias = set.s360RCAlias;
        this.planPadding = set.planPadding;
        this.planRotation = set.planRotation;

        this.cutTopHeight = set.cutTopHeight;
        this.cut3DHeight = set.cut3DHeight;
        this.cut360Height = set.cut360Height;
        this.tourFrameSize = set.tourFrameSize;
        this.tourNewCamHeight = set.tourNewCamHeight;

        this.framesCount = set.framesCount;
        this.tourRCAlias = set.tourRCAlias;

        this.cutPlaneHexColor = set.cutPlaneHexColor;
        this.cutPlaneLotId = set.cutPlaneLotId;

        this.cut3D = set.cut3D;
        this.cut360 = set.cut360;
        this.cutTop = set.cutTop;
        this.disableLight3D = set.disableLight3D;
        this.disableLight360 = set.disableLight360;
        this.disableLightTop = set.disableLightTop;

        this.usePNGPlan = set.usePNGPlan;
        this.usePNG3D = set.usePNG3D;
        this.usePNG360 = set.usePNG360;
        this.usePNGTop = set.usePNGTop;

        this.strokeSWidth = set.strokeSWidth;
        this.strokeMWidth = set.strokeMWidth;
        this.strokeLWidth = set.strokeLWidth;
    }
    /// <summary>
    /// Builds a PWidgetSettings with an object initializer that sets the same fields the
    /// PWidgetSettings constructor reads.
    /// </summary>
    public MainScene.PWidgetSettings GetPSettings()
    {
        return new MainScene.PWidgetSettings()
        {
            planHeight = this.planHeight,
            planWidth= this.planWidth,
            camAnX= this.camAnX,
            camAnY= this.camAnY,
            topWidth= this.topWidth,
            topHeight= this.topHeight,
            topRCAlias= this.topRCAlias,
            s3DWidth= this.s3DWidth,
            s3DHeight= this.s3DHeight,
            s3DRCAlias= this.s3DRCAlias,
            s360Width= this.s360Width,
            s360Height= this.s360Height,
            s360RCAlias= this.s360RCAlias,
            planPadding= this.planPadding,
            planRotation= this.planRotation,

            cutTopHeight= this.cutTopHeight,
            cut3DHeight= this.cut3DHeight,
            cut360Height= this.cut360Height,
            tourFrameSize= this.tourFrameSize,
            tourNewCamHeight= this.tourNewCamHeight,

            framesCount= this.framesCount,
            tourRCAlias= this.tourRCAlias,

            cutPlaneHexColor= this.cutPlaneHexColor,
            cutPlaneLotId= this.cutPlaneLotId,

            cut3D= this.cut3D,
            cut360= this.cut360,
            cutTop= this.cutTop,
            disableLight3D= this.disableLight3D,
            disableLight360= this.disableLight360,
            disableLightTop= this.disableLightTop,

            usePNGPlan= this.usePNGPlan,
            usePNG3D= this.usePNG3D,
            usePNG360= this.usePNG360,
            usePNGTop= this.usePNGTop,

            strokeSWidth= this.strokeSWidth,
            strokeMWidth= this.strokeMWidth,
            strokeLWidth= this.strokeLWidth,
        };
    }

    /// <summary>
    /// Reads each setting with its own fallback. Most string keys fall back to an empty string
    /// rather than the initializer value. For example, a Hashtable with no planHeight key gives ""
    /// here, while the parameterless constructor gives "4000".
    /// </summary>
    public FSWidgetSettings(Hashtable set)
    {
        this.planHeight = CUtility.TryGetString(set, "planHeight", "");
        this.planWidth = CUtility.TryGetString(set, "planWidth", "");
        this.camAnX = CUtility.TryGetString(set, "camAnX", "");
        this.camAnY = CUtility.TryGetString(set, "camAnY", "");
        this.topWidth = CUtility.TryGetString(set, "topWidth", "");
        this.topHeight = CUtility.TryGetString(set, "topHeight", "");
        this.topRCAlias = CUtility.TryGetString(set, "topRCAlias", "");
        this.s3DWidth = CUtility.TryGetString(set, "s3DWidth", "");
        this.s3DHeight = CUtility.TryGetString(set, "s3DHeight", "");
        this.s3DRCAlias = CUtility.TryGetString(set, "s3DRCAlias", "");
        this.s360Width = CUtility.TryGetString(set, "s360Width", "");
        this.s360Height = CUtility.TryGetString(set, "s360Height", "");
        this.s360RCAlias = CUtility.TryGetString(set, "s360RCAlias", "");
        this.planPadding = CUtility.TryGetString(set, "planPadding", "");

        this.planRotation = CUtility.TryGetString(set, "planRotation", "");
        this.cutTopHeight = CUtility.TryGetString(set, "cutTopHeight", "false");
        this.cut3DHeight = CUtility.TryGetString(set, "cut3DHeight", "false");
        this.cut360Height = CUtility.TryGetString(set, "cut360Height", "false");
        this.tourFrameSize = CUtility.TryGetString(set, "tourFrameSize", "");

        this.framesCount = CUtility.TryGetString(set, "framesCount", "");
        this.tourRCAlias = CUtility.TryGetString(set, "tourRCAlias", "");
        this.cutPlaneHexColor = CUtility.TryGetString(set, "cutPlaneHexColor", "");
        this.cutPlaneLotId = CUtility.TryGetString(set, "cutPlaneLotId", "false");

        // The bool fallbacks match the field initializers, so a missing flag behaves as in a
        // default-built instance.
        this.cut3D = CUtility.TryGetBool(set, "cut3D", true);
        this.cut360 = CUtility.TryGetBool(set, "cut360", true);
        this.cutTop = CUtility.TryGetBool(set, "cutTop", false);
        this.disableLight3D = CUtility.TryGetBool(set, "disableLight3D", false);
        this.disableLight360 = CUtility.TryGetBool(set, "disableLight360", false);
        this.disableLightTop = CUtility.TryGetBool(set, "disableLightTop", false);

        this.usePNGPlan = CUtility.TryGetBool(set, "usePNGPlan", false);
        this.usePNG3D = CUtility.TryGetBool(set, "usePNG3D", true);
        this.usePNG360 = CUtility.TryGetBool(set, "usePNG360", true);
        this.usePNGTop = CUtility.TryGetBool(set, "usePNGTop", true);

        // The stroke widths are the strings whose fallbacks equal their initializers, so old data
        // without these keys gets "0.25", "0.5" and "1".
        this.strokeSWidth = CUtility.TryGetString(set, "strokeSWidth", "0.25");
        this.strokeMWidth = CUtility.TryGetString(set, "strokeMWidth", "0.5");
        this.strokeLWidth = CUtility.TryGetString(set, "strokeLWidth", "1");
    }
    /// <summary>
    /// Writes each key that the Hashtable constructor reads, once each; the collection initializer
    /// calls Hashtable.Add, which would throw on a repeated key.
    /// </summary>
    public Hashtable GetHSettings()
    {
        return new Hashtable() {
            { "planHeight", this.planHeight} ,{ "planWidth" ,this.planWidth} ,{ "camAnX" ,this.camAnX} ,{ "camAnY" ,this.camAnY} ,{ "topWidth" ,this.topWidth} ,{ "topHeight" ,this.topHeight},
            { "topRCAlias" ,this.topRCAlias} ,{ "s3DWidth" ,this.s3DWidth} ,{ "s3DHeight" ,this.s3DHeight} ,{ "s3DRCAlias" ,this.s3DRCAlias} ,{ "s360Width" ,this.s360Width},
            { "s360Height" , this.s360Height}, { "s360RCAlias" ,this.s360RCAlias}, { "planPadding" ,this.planPadding }, { "planRotation" ,this.planRotation} , { "cutTopHeight" ,this.cutTopHeight},
            { "cut3DHeight" ,this.cut3DHeight} , { "cut360Height" ,this.cut360Height} ,{ "tourFrameSize" ,this.tourFrameSize},  { "framesCount" ,this.framesCount} ,{ "tourRCAlias" ,this.tourRCAlias},
            { "cutPlaneHexColor" ,this.cutPlaneHexColor} ,{ "cutPlaneLotId", this.cutPlaneLotId}, { "cut3D" ,this.cut3D} , { "cut360" ,this.cut360}, { "cutTop" ,this.cutTop} , { "disableLight3D" ,this.disableLight3D} ,
            { "disableLight360" ,this.disableLight360} , { "disableLightTop" ,this.disableLightTop} , { "usePNGPlan" ,this.usePNGPlan} ,{ "usePNG3D" ,this.usePNG3D} , { "usePNG360" ,this.usePNG360} , { "usePNGTop" ,this.usePNGTop},
            { "strokeSWidth", this.strokeSWidth},{ "strokeMWidth", this.strokeMWidth},{ "strokeLWidth", this.strokeLWidth}
        };

    }    
}
