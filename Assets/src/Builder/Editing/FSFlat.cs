/*
 * FSFlat holds one project's whole state: floors, environments, cameras, tour links, widget
 * settings, 2D camera and sun data. It converts that state to and from two forms,
 * MainScene.CommonFlatConf and a Hashtable. Each form has a constructor that reads it (the conf
 * one and the Hashtable one) and a writer that builds it (GetPFlat and GetHFlat). The constructors
 * also fill usedObjLots and usedMatLots by passing them by ref into each floor and environment,
 * and UsedLots merges the two. The conf form carries several floats as ints or strings, converted
 * through CUtility and FUtilities helpers, while the Hashtable form keeps them as floats.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FSFlat
{
    /// <summary>
    /// A fixed value; neither constructor reads it, since both copy version from their input, so a
    /// loaded project keeps the version it was saved with.
    /// </summary>
    public static string CurrentFileVersion
    {
        get { return "1.2"; }
    }

    public string version = string.Empty;
    public string shownTop = string.Empty;
    public string shown3D = string.Empty;
    public string shown360 = string.Empty;
    public string shownTour = string.Empty;
    public FSProjectSettings settings;
    /// <summary>
    /// This default survives only the parameterless constructor; the conf constructor copies the
    /// incoming value, and the Hashtable constructor falls back to "" when the key is absent.
    /// </summary>
    public string sliceColor = "3e4852";
    public string sliceLot = string.Empty;
    public List<FSFloor> floors;
    public List<FSEnvironment> environments;
    public int editedFloorId;
    /// <summary>
    /// Stays null when the input carries no options, and both writers then leave the options entry
    /// out.
    /// </summary>
    public Hashtable options;
    public int lastPlanColorScheme;
    public string lastEstimateHash = string.Empty;
    public string data = string.Empty;
    public List<FSCamera> cameras;
    public int startPanoId;
    public List<FSTourLink> tourLinks;
    public string projectState;
    /// <summary>
    /// Both lot lists are filled during construction by floors and environments through ref
    /// parameters; neither writer stores them back.
    /// </summary>
    public List<string> usedObjLots;
    public List<string> usedMatLots;
    public FSWidgetSettings wSettings;
    public Vector3 camera2DPosition;
    public float camera2DZoom;
    public FSEnvironment hEnv;

    public float northDir;
    public Vector3 sunRot;
    /// <summary>
    /// These initializers matter only for the parameterless constructor; the conf constructor
    /// recomputes both, and the Hashtable constructor falls back to 0 rather than 1 or 1.6.
    /// </summary>
    public float sunIntensity = 1f;
    public float camHeightinWalk = 1.6f;
    public FSSunDateInfo dateInfo;

    /// <summary>
    /// Builds a new list on every call with material lots first, then object lots, keeping
    /// duplicates; for example mat [a, b] and obj [b] give [a, b, b], and an empty list results
    /// when both are null or empty.
    /// </summary>
    public List<string> UsedLots
    {
        get
        {
            var lots = new List<string>();
            if (usedMatLots != null && usedMatLots.Count > 0)
            {
                lots.AddRange(usedMatLots);
            }

            if (usedObjLots != null && usedObjLots.Count > 0)
            {
                lots.AddRange(usedObjLots);
            }

            return lots;
        }
    }

    /// <summary>
    /// Leaves every list and nested object null, so callers of this form must check before use.
    /// </summary>
    public FSFlat()
    {
    }

    /// <summary>
    /// Requires _p.floors to be set, since it is iterated directly; environments, cams, tourLinks,
    /// wSettings, dateInfo and env are optional and leave their fields null when absent.
    /// </summary>
    public FSFlat(MainScene.CommonFlatConf _p)
    {
        floors = new List<FSFloor>();
        environments = new List<FSEnvironment>();
        usedObjLots = new List<string>();
        usedMatLots = new List<string>();

        version = _p.version;
        shownTop = _p.shownTop;
        shown3D = _p.shown3D;
        shown360 = _p.shown360;
        shownTour = _p.shownTour;
        sliceColor = _p.sliceColor;
        sliceLot = _p.sliceLot;

                    
        // An empty or missing options string leaves options null instead of an empty table.
        if (!string.IsNullOrEmpty(_p.options))
        {
            options = JSON.JsonDecodeH(_p.options);
        }

        lastPlanColorScheme = _p.lastPlanColorScheme;
        lastEstimateHash = _p.lastEstimateHash;
        data = _p.data;
        projectState = _p.projectSState;
        // Each floor appends the object and material lots it uses to the shared lists, so floors
        // are read before anything else that adds lots.
        for (int i = 0; i < _p.floors.Count; i++)
        {
            floors.Add(new FSFloor(_p.floors[i], ref usedObjLots, ref usedMatLots));
        }

        if (_p.environments != null)
        {
            for (int i = 0; i < _p.environments.Count; i++)
            {
                // Environments only contribute material lots, so only usedMatLots is passed.
                environments.Add(new FSEnvironment(_p.environments[i], ref usedMatLots));
            }
        }

        settings = new FSProjectSettings(_p.settings);
        editedFloorId = _p.editedFloorid;

        startPanoId = _p.startPanoId;

        camera2DPosition = FUtilities.CreateV3(_p.camera2DPosition);
        // Zoom is stored as an int in the conf form; GetPFlat turns it back with CUtility.ToInt.
        camera2DZoom = CUtility.ToFloat(_p.camera2DZoom);

        if (_p.cams != null)
        {
            cameras = new List<FSCamera>();
            for (int i = 0; i < _p.cams.Count; i++)
            {
                cameras.Add(new FSCamera(_p.cams[i]));
            }
        }

        if (_p.tourLinks != null)
        {
            tourLinks = new List<FSTourLink>();
            for (int i = 0; i < _p.tourLinks.Count; i++)
            {
                tourLinks.Add(new FSTourLink(_p.tourLinks[i]));
            }
        }

        if (_p.wSettings != null)
        {
            wSettings = new FSWidgetSettings(_p.wSettings);
        }

        // North direction travels as a string here; GetPFlat writes it back with
        // northDir.ToString().
        FUtilities.FloatTryParse(_p.PNorthDir, out northDir);

        sunRot = FUtilities.CreateV3(_p.sunRotation);
        // The sun intensity and walk height are ints in the conf form and are turned into floats
        // here, mirrored by CUtility.FloatToInt in GetPFlat.
        sunIntensity = CUtility.IntToFloat(_p.sunIntensity);


        if (_p.dateInfo != null)
        {
            dateInfo = new FSSunDateInfo(_p.dateInfo);
        }

        camHeightinWalk = CUtility.IntToFloat(_p.camHeightinWalk);

        if (_p.env != null)
        {
            hEnv = new FSEnvironment(_p.env, ref usedMatLots);
        }

        // The slice lot counts as a material lot, but only this constructor adds it; the Hashtable
        // constructor does not.
        if (!string.IsNullOrEmpty(sliceLot))
        {
            usedMatLots.Add(sliceLot);
        }
    }

    /// <summary>
    /// Parses an options string, takes the entries whose names contain "s_Pattern_", and appends
    /// the lot ids in each value to usedLots. It returns without changes when the string yields no
    /// table or no pattern entries.
    /// </summary>
    public static void CollectLotsFromOptions(string options, ref List<string> usedLots)
    {
        var opHash = SurfacedObject.OptionsStringToHashtable(options);
        if (opHash == null)
        {
            return;
        }
        var patternHashes = SurfacedObject.GetOptionsHByContainsName(opHash, "s_Pattern_");
        if (patternHashes == null)
        {
            return;
        }
        foreach (var patternHash in patternHashes)
        {
            CUtility.GetLotIds(patternHash.Value, ref usedLots);
        }
    }

    /// <summary>
    /// Reverse of the conf constructor: floors must be non-null, and each optional collection or
    /// object is written only when set, so null fields stay absent in the result.
    /// </summary>
    public MainScene.CommonFlatConf GetPFlat()
    {
        var flat = new MainScene.CommonFlatConf();
        flat.projectSState = projectState;

        flat.floors = new List<MainScene.PFloor>();
        for (int i = 0; i < floors.Count; i++)
        {
            flat.floors.Add(floors[i].GetPFloor());
        }

        if (environments != null)
        {
            flat.environments = new List<MainScene.PEnvironment>();
            for (int i = 0; i < environments.Count; i++)
            {
                flat.environments.Add(environments[i].GetPEnvironment());
            }
        }

        flat.editedFloorid = editedFloorId;
        if (settings != null)
        {
            flat.settings = settings.GetPProjSet();
        }

        if (hEnv != null)
        {
            flat.env = hEnv.GetPEnvironment();
        }

        flat.version = version;
        flat.shownTop = shownTop;
        flat.shown3D = shown3D;
        flat.shown360 = shown360;
        flat.shownTour = shownTour;
        flat.sliceLot = sliceLot;
        flat.sliceColor = sliceColor;
        if (options != null)
        {
            flat.options = JSON.JsonEncodeH(options, true);
        }

        flat.lastPlanColorScheme = lastPlanColorScheme;
        flat.lastEstimateHash = lastEstimateHash;
        flat.data = data;
        flat.camera2DPosition = FUtilities.CreatePVector3(camera2DPosition);
        // Zoom is converted to an int here, matching CUtility.ToFloat on the way in.
        flat.camera2DZoom = CUtility.ToInt(camera2DZoom);
        flat.startPanoId = startPanoId;

        if (cameras != null)
        {
            flat.cams = new List<MainScene.PCamera>();
            foreach (var t in cameras)
            {
                flat.cams.Add(t.GetPCamera());
            }
        }

        if (tourLinks != null)
        {
            flat.tourLinks = new List<MainScene.PTourLink>();
            foreach (var tourLink in tourLinks)
            {
                flat.tourLinks.Add(tourLink.GetPLink());
            }
        }

        if (wSettings != null)
        {
            flat.wSettings = wSettings.GetPSettings();
        }

        // Floats go out as ints through CUtility.FloatToInt to match CUtility.IntToFloat in the
        // conf constructor.
        flat.camHeightinWalk = CUtility.FloatToInt(camHeightinWalk);
        flat.PNorthDir = northDir.ToString();

        flat.sunIntensity = CUtility.FloatToInt(sunIntensity);
        flat.sunRotation = FUtilities.CreatePVector3(sunRot);

        if (dateInfo != null)
        {
            flat.dateInfo = dateInfo.GetPSunDateInfo();
        }

        return flat;
    }

    /// <summary>
    /// Builds the Hashtable form read by the Hashtable constructor, with the same key names,
    /// including the odd ones "editedFloorid", "PNorthDir", "cams" and "env". Floats are stored as
    /// floats, and the options table itself is added, not a JSON string as in GetPFlat.
    /// </summary>
    public Hashtable GetHFlat()
    {
        var flat = new Hashtable();
        flat.Add("projectState", projectState);

        if (floors != null)
        {
            var oFloors = new ArrayList();
            for (int i = 0; i < floors.Count; i++)
            {
                oFloors.Add(floors[i].GetHFloor());
            }

            flat.Add("floors", oFloors);
        }

        if (environments != null)
        {
            ArrayList oEnvironments = new ArrayList();
            for (int i = 0; i < environments.Count; i++)
            {
                oEnvironments.Add(environments[i].GetHEnvironment());
            }

            flat.Add("environments", oEnvironments);
        }

        flat.Add("editedFloorid", editedFloorId);
        if (settings != null)
        {
            flat.Add("settings", settings.GetHProjSet());
        }

        flat.Add("version", version);
        flat.Add("shownTop", shownTop);
        flat.Add("shown3D", shown3D);
        flat.Add("shown360", shown360);
        flat.Add("shownTour", shownTour);
        flat.Add("sliceLot", sliceLot);
        flat.Add("sliceColor", sliceColor);
        if (options != null)
        {
            flat.Add("options", options);
        }

        flat.Add("lastPlanColorScheme", lastPlanColorScheme);
        flat.Add("lastEstimateHash", lastEstimateHash);
        flat.Add("data", data);
        flat.Add("camera2DPosition", FUtilities.CreateHVector3(camera2DPosition));
        // Zoom stays a float here, unlike the int written by GetPFlat.
        flat.Add("camera2DZoom", camera2DZoom);
        flat.Add("startPanoId", startPanoId);

        if (cameras != null)
        {
            var cams = new ArrayList();
            foreach (var t in cameras)
            {
                cams.Add(t.GetHCamera());
            }

            flat.Add("cams", cams);
        }

        if (tourLinks != null)
        {
            var links = new ArrayList();
            foreach (var tourLink in tourLinks)
            {
                links.Add(tourLink.GetHLink());
            }

            flat.Add("tourLinks", links);
        }

        if (wSettings != null)
        {
            flat.Add("wSettings", wSettings.GetHSettings());
        }

        if (hEnv != null)
        {
            flat.Add("env", hEnv.GetHEnvironment());
        }

        flat.Add("camHeightinWalk", camHeightinWalk);
        flat.Add("PNorthDir", northDir);

        flat.Add("sunIntensity", sunIntensity);
        flat.Add("sunRotation", FUtilities.CreateHVector3(sunRot));
        if (dateInfo != null)
        {
            flat.Add("dateInfo", dateInfo.GetHSunDateInfo());
        }

        return flat;
    }

    /// <summary>
    /// Every key is optional: missing strings become "", and missing ints and floats become 0.
    /// Unlike the conf constructor, environments stays null when the key is absent.
    /// </summary>
    public FSFlat(Hashtable _p)
    {
        floors = new List<FSFloor>();
        usedObjLots = new List<string>();
        usedMatLots = new List<string>();
        version = CUtility.TryGetString(_p, "version", "");
        shownTop = CUtility.TryGetString(_p, "shownTop", "");
        shown3D = CUtility.TryGetString(_p, "shown3D", "");
        shown360 = CUtility.TryGetString(_p, "shown360", "");
        shownTour = CUtility.TryGetString(_p, "shownTour", "");
        sliceColor = CUtility.TryGetString(_p, "sliceColor", "");
        sliceLot = CUtility.TryGetString(_p, "sliceLot", "");
        options = CUtility.TryGetHash(_p, "options");
        lastPlanColorScheme = CUtility.TryGetInt(_p, "lastPlanColorScheme", 0);
        lastEstimateHash = CUtility.TryGetString(_p, "lastEstimateHash", "");
        data = CUtility.TryGetString(_p, "data", "");

        ArrayList arFloors = CUtility.TryGetArray(_p, "floors");
        if (arFloors != null)
        {
            for (int i = 0; i < arFloors.Count; i++)
            {
                // Entries that are not Hashtables reach FSFloor as null through the as cast.
                floors.Add(new FSFloor(arFloors[i] as Hashtable, ref usedObjLots, ref usedMatLots));
            }
        }

        ArrayList arEnvironments = CUtility.TryGetArray(_p, "environments");
        if (arEnvironments != null)
        {
            environments = new List<FSEnvironment>();
            for (int i = 0; i < arEnvironments.Count; i++)
            {
                environments.Add(new FSEnvironment(arEnvironments[i] as Hashtable, ref usedMatLots));
            }
        }

        // settings and dateInfo are always constructed, whatever TryGetHash returns, so neither is
        // null after this constructor.
        settings = new FSProjectSettings(CUtility.TryGetHash(_p, "settings"));
        editedFloorId = CUtility.TryGetInt(_p, "editedFloorid", 0);
        startPanoId = CUtility.TryGetInt(_p, "startPanoId", 0);
        camera2DPosition = FUtilities.CreateV3(CUtility.TryGetHash(_p, "camera2DPosition"));
        camera2DZoom = CUtility.TryGetFloat(_p, "camera2DZoom", 0f);

        // cams, tourLinks, wSettings and env are gated on key presence, so a missing key leaves
        // the field null and the writers then omit it.
        if (_p.ContainsKey("cams"))
        {
            cameras = new List<FSCamera>();
            ArrayList cams = CUtility.TryGetArray(_p, "cams");
            for (int i = 0; i < cams.Count; i++)
            {
                cameras.Add(new FSCamera(cams[i] as Hashtable));
            }
        }

        if (_p.ContainsKey("tourLinks"))
        {
            tourLinks = new List<FSTourLink>();
            ArrayList links = CUtility.TryGetArray(_p, "tourLinks");
            for (int i = 0; i < links.Count; i++)
            {
                tourLinks.Add(new FSTourLink(links[i] as Hashtable));
            }
        }

        if (_p.ContainsKey("wSettings"))
        {
            wSettings = new FSWidgetSettings(CUtility.TryGetHash(_p, "wSettings"));
        }

        // A missing projectState becomes "{}" rather than "".
        projectState = CUtility.TryGetString(_p, "projectState", "{}");

        if (_p.ContainsKey("env"))
        {
            hEnv = new FSEnvironment(CUtility.TryGetHash(_p, "env"), ref usedMatLots);
        }

        northDir = CUtility.TryGetFloat(_p, "PNorthDir", 0f);

        sunRot = FUtilities.CreateV3(CUtility.TryGetHash(_p, "sunRotation"));
        // A zero rotation is treated as unset and replaced with a 45 degree tilt on x.
        if (sunRot == Vector3.zero)
        {
            sunRot = new Vector3(45f, 0f, 0f);
        }
        // Missing values become 0 here, overriding the field initializers of 1 and 1.6.
        sunIntensity = CUtility.TryGetFloat(_p, "sunIntensity", 0f);
        camHeightinWalk = CUtility.TryGetFloat(_p, "camHeightinWalk", 0f);

        dateInfo = new FSSunDateInfo(CUtility.TryGetHash(_p, "dateInfo"));
    }
}
