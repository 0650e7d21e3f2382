/*
 * Holds one window placed on a wall and converts it between three forms: itself, a
 * MainScene.PWindow, and a Hashtable keyed by field name. In the PWindow form the measurements are
 * integers, turned to floats through CUtility on the way in and back to integers on the way out.
 * The PWindow constructor and CreatePWindow mirror each other, as do the Hashtable constructor and
 * GetHWindow, so each pair can carry a window out and back. Surface colours pass through FSSurface
 * in every conversion.
 */
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class FSWindow
{
    public int id;
    public int wallId;
    public string lotID;
    public string catalogID;
    public string options;

    public float startPointDist;

    public float height;
    public float width;
    public float over_floor;
    public float shiftOnWall;
    public bool mirrored;
    public bool doState;

    /// <summary>
    /// Null when the source had no colours; every conversion keeps null apart from an empty list.
    /// </summary>
    public List<FSSurface> colors;

    public FSWindow()
    {
    }

    /// <summary>
    /// Measurements arrive as integers and become floats through CUtility.IntToFloat; wallId is not
    /// read from the PWindow and keeps its default of 0.
    /// </summary>
    public FSWindow(MainScene.PWindow _p)
    {
        id = _p.id;
        lotID = _p.lotid;
        catalogID = _p.catid;
        startPointDist = CUtility.IntToFloat(_p.startPointDist);

        height = CUtility.IntToFloat(_p.height);
        width = CUtility.IntToFloat(_p.width);
        over_floor = CUtility.IntToFloat(_p.over_floor);
        shiftOnWall = CUtility.IntToFloat(_p.shiftOnWall);
        options = _p.options;
        doState = _p.doState;
        // A PWindow without colours leaves colors null rather than an empty list.
        if (_p.colors != null)
        {
            colors = new List<FSSurface>();
            for (int i = 0; i < _p.colors.Count; i++)
            {
                colors.Add(new FSSurface(_p.colors[i]));
            }
        }

        mirrored = _p.mirrored;
    }

    public MainScene.PWindow CreatePWindow()
    {
        MainScene.PWindow pw = new MainScene.PWindow();
        pw.id = id;
        pw.lotid = lotID;
        pw.catid = catalogID;
        // Each float goes back through CUtility.FloatToInt, the reverse of the conversion in the
        // PWindow constructor.
        pw.startPointDist = CUtility.FloatToInt(startPointDist);
        pw.height = CUtility.FloatToInt(height);
        pw.width = CUtility.FloatToInt(width);
        pw.over_floor = CUtility.FloatToInt(over_floor);
        pw.shiftOnWall = CUtility.FloatToInt(shiftOnWall);
        pw.options = options;
        pw.doState = doState;
        if (colors != null)
        {
            pw.colors = new List<MainScene.PSurface>();
            if (colors != null)
            {
                for (int i = 0; i < colors.Count; i++)
                {
                    pw.colors.Add(colors[i].GetPSurface());
                }
            }
        }
        pw.mirrored = mirrored;

        return pw;
    }

    /// <summary>
    /// Each key is read with a fallback, so a missing key gives 0, "0" or an empty string. When the
    /// ID lists are not null, this window's lotID and each surface's lot id are added to them once
    /// each, letting a caller gather every lot used across many objects.
    /// </summary>
    public FSWindow(Hashtable _p, ref List<string> usedObjLots, ref List<string> usedMatLots)
    {
        id = CUtility.TryGetInt(_p, "id", 0);
        lotID = CUtility.TryGetString(_p, "lotid", "0");

        if(usedObjLots != null)
            FUtilities.AddIfNotContains(usedObjLots, lotID);

        wallId = CUtility.TryGetInt(_p, "wallid", 0);
        catalogID = CUtility.TryGetString(_p, "catid", "0");
        startPointDist = CUtility.TryGetFloat(_p, "startPointDist", 0f);

        height = CUtility.TryGetFloat(_p, "height", 0f);
        width = CUtility.TryGetFloat(_p, "width", 0f);
        over_floor = CUtility.TryGetFloat(_p, "over_floor", 0f);
        shiftOnWall = CUtility.TryGetFloat(_p, "shiftOnWall", 0f);

        options = CUtility.TryGetString(_p, "options", "");
        doState = CUtility.TryGetBool(_p, "doState", false);
        // colors stays null unless the key is present and holds an array.
        if (_p.ContainsKey("colors"))
        {
            ArrayList p = CUtility.TryGetArray(_p, "colors");
            if (p != null)
            {
                colors = new List<FSSurface>();

                for (int i = 0; i < p.Count; i++)
                {
                    // Entries that are not Hashtables are skipped without error.
                    Hashtable hsurf = p[i] as Hashtable;
                    if (hsurf != null)
                    {
                        FSSurface srf = new FSSurface(hsurf);
                        if (srf != null)
                        {
                            colors.Add(srf);
                            // Surfaces without a lot are still added but record no material lot.
                            if (srf.lot != null)
                            {
                                if (usedMatLots != null)
                                    FUtilities.AddIfNotContains(usedMatLots, srf.lot.id);
                            }
                        }
                    }
                }
            }
        }
        mirrored = CUtility.TryGetBool(_p, "mirrored", false);
    }

    /// <summary>
    /// Floats are stored as they are, not through FloatToInt, which matches the TryGetFloat reads
    /// in the Hashtable constructor.
    /// </summary>
    public Hashtable GetHWindow()
    {
        Hashtable hWindow = new Hashtable();
        hWindow.Add("id", id);
        hWindow.Add("lotid", lotID);
        hWindow.Add("wallid", wallId);
        hWindow.Add("catid", catalogID);

        hWindow.Add("startPointDist", startPointDist);

        hWindow.Add("height", height);
        hWindow.Add("width", width);
        hWindow.Add("over_floor", over_floor);
        hWindow.Add("shiftOnWall", shiftOnWall);
        hWindow.Add("options", options);
        hWindow.Add("doState", doState);

        // The colors key is left out when colors is null, and the Hashtable constructor then reads
        // it back as null.
        if (colors != null)
        {
            ArrayList colorsArray = new ArrayList();
            for (int i = 0; i < colors.Count; i++)
            {
                colorsArray.Add(colors[i].GetHSurface());
            }
            hWindow.Add("colors", colorsArray);
        }
        hWindow.Add("mirrored", mirrored);

        return hWindow;
    }
}
