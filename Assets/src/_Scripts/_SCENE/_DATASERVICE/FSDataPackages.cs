/*
 * Holds serializable data packages for a scene: roofs, rooms, size markers, sub-furniture,
 * substrates, sun date settings, surfaces and tour links. Each class converts between three forms:
 * a MainScene P-object, its own Unity-serializable fields, and a Hashtable/ArrayList tree keyed by
 * strings. Roofs and rooms nest lists of FSSurface, and each surface in turn converts its own
 * FSLot and FSMatMod, so one conversion walks the whole tree. The constructors that read P-objects
 * or Hashtables also append referenced lot ids to caller-supplied lists, so a caller can gather
 * every used lot while loading. Defaults differ between the paths, so a value missing from a
 * Hashtable may load differently from a freshly constructed object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Roof placement record: lot id, options string, position and rotation, per-surface colors and
/// drawing flags. It can be built from or written to either a MainScene.PRoof or a Hashtable.
/// </summary>
[System.Serializable]
public class FSRoof {
    public string lotid;
    public string options;
    public Vector3 pos;
    public Vector3 rot;
    public List<FSSurface> colors;
    public bool alwaysDraw;
    public bool isBlocked;
    public int id;

    /// <summary>
    /// Copies every field into a new PRoof. Vectors go through FUtilities.CreatePVector3, and each
    /// surface is converted with GetPSurface. When colors is null, roof.colors is never assigned,
    /// so a null list stays null rather than becoming an empty one.
    /// </summary>
    public MainScene.PRoof GetPRoof() {
        var roof = new MainScene.PRoof();
        roof.lotid = this.lotid;
        roof.options = this.options;
        roof.pos = FUtilities.CreatePVector3(this.pos);
        roof.rot = FUtilities.CreatePVector3(this.rot);
        if (this.colors != null) {
            roof.colors = new List<MainScene.PSurface>();
            for (int i = 0; i < this.colors.Count; ++i) {
                roof.colors.Add(this.colors[i].GetPSurface());
            }
        }

        roof.type = this.type;
        roof.alwaysDraw = this.alwaysDraw;
        roof.isBlocked = this.isBlocked;
        roof.fixTiltAngle = this.fixTiltAngle;
        return roof;
    }
    /// <summary>
    /// These initializers hold for the parameterless constructor and Unity serialization. The
    /// Hashtable constructor ignores them: a missing "type" key gives 0, not 6, and a missing
    /// "fixTiltAngle" gives false, not true.
    /// </summary>
    public int type = 6;
    public bool fixTiltAngle = true;
    public FSRoof() { }

    /// <summary>
    /// Mirrors GetPRoof in reverse. While copying the surfaces, each one whose lot is set has that
    /// lot id added to usedMatLots through AddIfNotContains, so a lot shared by several surfaces is
    /// meant to be listed once.
    /// </summary>
    public FSRoof(MainScene.PRoof _p, ref List<string> usedMatLots) {
        this.lotid = _p.lotid;
        this.options = _p.options;
        this.pos = FUtilities.CreateV3(_p.pos);
        this.rot = FUtilities.CreateV3(_p.rot);
        if (_p.colors != null) {
            this.colors = new List<FSSurface>();
            for (int i = 0; i < _p.colors.Count; ++i) {
                this.colors.Add(new FSSurface(_p.colors[i]));
                if (_p.colors[i].lot != null) {
                    FUtilities.AddIfNotContains(usedMatLots, _p.colors[i].lot.id);
                }
            }
        }
        this.type = _p.type;
        this.alwaysDraw = _p.alwaysDraw;
        this.isBlocked = _p.isBlocked;
        this.fixTiltAngle = _p.fixTiltAngle;
    }

    /// <summary>
    /// Writes the same keys that the Hashtable constructor reads, so its output can be loaded back
    /// by that constructor. Hashtable.Add throws on a duplicate key, and each key here is added
    /// once. "colors" is left out entirely when the list is null.
    /// </summary>
    public Hashtable GetHRoof() {
        Hashtable roof = new Hashtable();
        roof.Add("alwaysDraw", this.alwaysDraw);
        if (this.colors != null) {
            ArrayList colorsList = new ArrayList();
            for (int i = 0; i < this.colors.Count; ++i) {
                colorsList.Add(this.colors[i].GetHSurface());
            }

            roof.Add("colors", colorsList);
        }

        roof.Add("fixTiltAngle", this.fixTiltAngle);
        roof.Add("isBlocked", this.isBlocked);
        roof.Add("lotid", this.lotid);
        roof.Add("options", this.options);
        roof.Add("pos", FUtilities.CreateHVector3(this.pos));
        roof.Add("rot", FUtilities.CreateHVector3(this.rot));
        roof.Add("type", this.type);
        return roof;
    }
    /// <summary>
    /// Reads each key with a fallback: false for the flags, "" for the strings, 0 for "type".
    /// Entries in "colors" that are not Hashtables are skipped, and the lot id of each surface that
    /// has a lot is recorded in usedMatLots. Position and rotation come from nested Hashtables
    /// through FUtilities.CreateV3.
    /// </summary>
    public FSRoof(Hashtable r, ref List<string> usedMatLots) {
        this.alwaysDraw = CUtility.TryGetBool(r,"alwaysDraw", false);
        ArrayList ar = CUtility.TryGetArray(r, "colors");
        if (ar != null) {
            this.colors = new List<FSSurface>();
            for (int i = 0; i < ar.Count; ++i) {
                Hashtable arHash = ar[i] as Hashtable; 
                if (arHash != null) {
                    FSSurface surf = new FSSurface(arHash);
                    if (surf != null) {
                        this.colors.Add(surf);
                        if (surf.lot != null) {
                            FUtilities.AddIfNotContains(usedMatLots, surf.lot.id);
                        }
                    }
                }
            }
        }
        this.fixTiltAngle = CUtility.TryGetBool(r, "fixTiltAngle", false);
        this.isBlocked = CUtility.TryGetBool(r, "isBlocked", false);
        this.lotid = CUtility.TryGetString(r, "lotid", "");
        this.options = CUtility.TryGetString(r, "options", "");
        this.pos = FUtilities.CreateV3(CUtility.TryGetHash(r, "pos"));
        this.rot = FUtilities.CreateV3(CUtility.TryGetHash(r, "rot"));
        this.type = CUtility.TryGetInt(r, "type", 0);
    }

}

/// <summary>
/// Room record: the ids of its outline points, surface colors, two plinth lots, wall plans, a type,
/// and the visibility flags for floor and ceiling.
/// </summary>
[System.Serializable]
public class FSRoom {
    public string name;
    /// <summary>
    /// This default applies only to objects built with the parameterless constructor. The PRoom
    /// constructor copies roomSType, and the Hashtable constructor falls back to "" when the key is
    /// missing.
    /// </summary>
    public string sType = "living room";
    public string options = string.Empty;
    public string wallSurfaceIds;

    public int id;

    public List<int> pointsIds;

    public List<FSSurface> colors;

    public FSLot plinthLot;
    public FSLot plinthCeilLot;

    public RoomType type;
    
    public bool showCeiling = true;
    public bool closeCeil;
    public bool showFloor = true;
    public bool showDownCeil;

    public float area;

    public List<FSWallPlan> wallsPlans;

    public FSRoom() { }

    /// <summary>
    /// Both plinth lots are wrapped in new FSLot objects, and their ids go to usedObjLots. Surface
    /// lot ids go to usedMatLots instead, which keeps object lots and material lots in separate
    /// lists.
    /// </summary>
    public FSRoom(MainScene.PRoom _p, ref List<string> usedObjLots, ref List<string> usedMatLots) {
        this.id = _p.id;
        this.name = _p.name;
        this.options = _p.options;
        this.plinthLot = new FSLot(_p.plinthLot);
        this.plinthCeilLot = new FSLot(_p.plinthCeilLot);
        // PRoom stores area as an int. It is turned into a float here with CUtility.ToFloat, and
        // GetPRoom turns it back with CUtility.ToInt.
        this.area = CUtility.ToFloat(_p.area);

        if (plinthLot != null) {
            FUtilities.AddIfNotContains(usedObjLots, plinthLot.id);
        }

        if (plinthCeilLot != null) {
            FUtilities.AddIfNotContains(usedObjLots, plinthCeilLot.id);
        }
        
        // A C# cast from int to enum does not check its range. A roomType with no matching
        // RoomType member is kept as it is and written back unchanged by GetPRoom and GetHRoom.
        this.type = (RoomType)_p.roomType;
        this.sType = _p.roomSType;

        // Copies the ids into a new list, so later edits to this room's list do not change the
        // PRoom's list.
        if (_p.pointid != null) {
            this.pointsIds = new List<int>();
            for (int i = 0; i < _p.pointid.Count; ++i) {
                this.pointsIds.Add(_p.pointid[i]);
            }
        }

        if (_p.colors != null) {
            this.colors = new List<FSSurface>();
            for (int i = 0; i < _p.colors.Count; ++i) {
                this.colors.Add(new FSSurface(_p.colors[i]));
                if (_p.colors[i].lot != null) {
                    FUtilities.AddIfNotContains(usedMatLots, _p.colors[i].lot.id);
                }
            }
        }

        if (_p.wallsPlans != null) {
            this.wallsPlans = new List<FSWallPlan>();
            for (int i = 0; i < _p.wallsPlans.Count; ++i) {
                this.wallsPlans.Add(new FSWallPlan(_p.wallsPlans[i]));
            }
        }
        this.showCeiling = _p.showCeiling;
        this.closeCeil = _p.closeCeil;
        this.showFloor = _p.showFloor;
        this.showDownCeil = _p.showDownCeil;
        this.wallSurfaceIds = _p.wallSurfaceIds;
    }

    /// <summary>
    /// Builds a PRoom field by field, the reverse of the PRoom constructor. Each nested list is
    /// rebuilt only when it is non-null, and wall plans are converted with GetPWallPlan.
    /// </summary>
    public MainScene.PRoom GetPRoom() {
        var room = new MainScene.PRoom();
        room.id = this.id;
        room.name = this.name;
        room.options = this.options;
        room.area = CUtility.ToInt(this.area);
        if (this.pointsIds != null) {
            room.pointid = new List<int>();
            for (int i = 0; i < this.pointsIds.Count; ++i) {
                room.pointid.Add(this.pointsIds[i]);
            }
        }
        if (this.colors != null) {
            room.colors = new List<MainScene.PSurface>();
            for (int i = 0; i < this.colors.Count; ++i) {
                room.colors.Add(this.colors[i].GetPSurface());
            }
        }
        if (this.wallsPlans != null) {
            room.wallsPlans = new List<MainScene.PWallPlan>();
            for (int i = 0; i < this.wallsPlans.Count; ++i) {
                room.wallsPlans.Add(this.wallsPlans[i].GetPWallPlan());
            }
        }
        if (this.plinthLot != null) {
            room.plinthLot = plinthLot.CreatePlot();
        }
        if (this.plinthCeilLot != null) {
            room.plinthCeilLot = this.plinthCeilLot.CreatePlot();
        }
        room.roomType = (int)this.type;
        room.roomSType = this.sType;
        room.showCeiling = this.showCeiling;
        room.closeCeil = this.closeCeil;
        room.showFloor = this.showFloor;
        room.showDownCeil = this.showDownCeil;
        room.wallSurfaceIds = this.wallSurfaceIds;
        return room;
    }
    /// <summary>
    /// Loads a room from the Hashtable form written by GetHRoom. Plinth lots are built from the
    /// nested "plinthLot" and "plinthCeilLot" tables and recorded in usedObjLots. Surface lots are
    /// recorded in usedMatLots, as in the PRoom constructor.
    /// </summary>
    public FSRoom(Hashtable _p, ref List<string> usedObjLots, ref List<string> usedMatLots) {
        this.id = CUtility.TryGetInt(_p, "id", 0);
        this.name = CUtility.TryGetString(_p, "name", "");
        this.options = CUtility.TryGetString(_p, "options", "");
        this.plinthLot = new FSLot(CUtility.TryGetHash(_p, "plinthLot"));
        this.plinthCeilLot = new FSLot(CUtility.TryGetHash(_p, "plinthCeilLot"));
        this.area = CUtility.TryGetFloat(_p, "area", 0);

        if(plinthLot != null) {
            FUtilities.AddIfNotContains(usedObjLots, plinthLot.id);
        }

        if(plinthCeilLot != null) {
            FUtilities.AddIfNotContains(usedObjLots, plinthCeilLot.id);
        }

        this.type = (RoomType)CUtility.TryGetInt(_p, "roomType", 0);
        this.sType = CUtility.TryGetString(_p, "roomSType", "");
        
        // The list is created once the key exists, even if its value is not an array. In that case
        // pointsIds becomes an empty list rather than null, and GetHRoom will then write an empty
        // "pointid".
        if (_p.ContainsKey("pointid")) {
            this.pointsIds = new List<int>();
            
            ArrayList pIdsArr = CUtility.TryGetArray(_p, "pointid");
            if (pIdsArr != null) {
                for (int i = 0; i < pIdsArr.Count; ++i) {
                    int pointId = -1;
                    // Parsing each element's ToString() accepts both boxed ints and numeric
                    // strings. For example, 7 and "7" both give 7, while a non-numeric entry such
                    // as "a" is dropped.
                    if (int.TryParse(pIdsArr[i].ToString(), out pointId)) {
                        this.pointsIds.Add(pointId);
                    }
                }
            }
        }

        if (_p.ContainsKey("colors")) {
            this.colors = new List<FSSurface>();
            ArrayList colrs = CUtility.TryGetArray(_p, "colors");
            if (colrs != null) {
                for (int i = 0; i < colrs.Count; ++i) {
                    Hashtable cArr = colrs[i] as Hashtable;
                    if (cArr != null) {
                        FSSurface surf = new FSSurface(cArr);
                        if (surf != null) {
                            this.colors.Add(surf);
                            if (surf.lot != null) {
                                FUtilities.AddIfNotContains(usedMatLots, surf.lot.id);
                            }
                        }
                    }
                }
            }
        }

        // Unlike "pointid" and "colors", wallsPlans is created only when the value is really an
        // array, so a non-array value leaves it null.
        ArrayList wallsPlansArr = CUtility.TryGetArray(_p, "wallsPlans");

        if(wallsPlansArr != null) {
            this.wallsPlans = new List<FSWallPlan>();
            for(int i = 0; i < wallsPlansArr.Count; ++i) {
                this.wallsPlans.Add( new FSWallPlan(wallsPlansArr[i] as Hashtable) );
            }
        }

        // The show flags fall back to true, which matches their field initializers. The other two
        // flags fall back to false.
        this.showCeiling = CUtility.TryGetBool(_p,"showCeiling",true);
        this.closeCeil = CUtility.TryGetBool(_p, "closeCeil", false);
        this.showFloor = CUtility.TryGetBool(_p, "showFloor", true);
        this.showDownCeil = CUtility.TryGetBool(_p, "showDownCeil", false);
        this.wallSurfaceIds = CUtility.TryGetString(_p, "wallSurfaceIds", "");

    }
    /// <summary>
    /// Uses the same key names the Hashtable constructor reads. Here area is stored as the float
    /// itself, while GetPRoom passes it through CUtility.ToInt. Null lists and null plinth lots are
    /// left out rather than written as empty.
    /// </summary>
    public Hashtable GetHRoom() {
        Hashtable room = new Hashtable();
        room.Add("id", this.id);
        room.Add("name", this.name);
        room.Add("options", this.options);
        room.Add("area", this.area);
        if (this.pointsIds != null) {
            ArrayList pIds = new ArrayList();
            for (int i = 0; i < this.pointsIds.Count; ++i) {
                pIds.Add(this.pointsIds[i]);
            }

            room.Add("pointid", pIds);
        }

        if (this.colors != null) {
            ArrayList colorsList = new ArrayList();
            for (int i = 0; i < this.colors.Count; ++i) {
                colorsList.Add(this.colors[i].GetHSurface());
            }

            room.Add("colors", colorsList);
        }

        if(this.wallsPlans != null) {
            ArrayList wallsPlanList = new ArrayList();
            for (int i = 0; i < this.wallsPlans.Count; ++i) {
                wallsPlanList.Add( this.wallsPlans[i].GetHWallPlan());
            }

            room.Add("wallsPlans", wallsPlanList);
        }

        if (this.plinthLot != null) {
            room.Add("plinthLot", plinthLot.CreateHlot());
        }

        if (this.plinthCeilLot != null) {
            room.Add("plinthCeilLot", plinthCeilLot.CreateHlot());
        }

        room.Add("roomType", (int)this.type);
        room.Add("roomSType", this.sType);
        room.Add("showCeiling", this.showCeiling);
        room.Add("closeCeil", this.closeCeil);
        room.Add("showFloor", this.showFloor);
        room.Add("showDownCeil", this.showDownCeil);
        room.Add("wallSurfaceIds", this.wallSurfaceIds);


        return room;
    }
}


/// <summary>
/// Size marker between two points, p1 and p2, with a display color and a mirrored flag.
/// </summary>
[System.Serializable]
public class FSSSize {
    public int id;
    public Vector3 p1;
    public Vector3 p2;
    /// <summary>
    /// This blue is also the fallback color passed to TryGetColor in the Hashtable constructor, so
    /// both load paths end up with the same default.
    /// </summary>
    public Color myColor = new Color(0.15f, 0.61f, 1.0f);
    public bool mirrored;
    public FSSSize() { }

    /// <summary>
    /// The color is replaced only when the PSSize carries one. Otherwise the field initializer's
    /// blue stays.
    /// </summary>
    public FSSSize(MainScene.PSSize _p) {
        this.id = _p.id;
        this.p1 = FUtilities.CreateV3(_p.p1);
        this.p2 = FUtilities.CreateV3(_p.p2);
        this.mirrored = _p.mirrored;
        if (_p.color != null)
            this.myColor = FUtilities.CreateUColor(_p.color);
    }

    public MainScene.PSSize GetPSSize() {
        return new MainScene.PSSize() {
            id = this.id,
            p1 = FUtilities.CreatePVector3(this.p1),
            p2 = FUtilities.CreatePVector3(this.p2),
            color = FUtilities.CreatePColor(this.myColor),
            mirrored = this.mirrored,
        };
    }

    /// <summary>
    /// A missing "id" gives -1 here, whereas most other loaders in these packages fall back to 0.
    /// </summary>
    public FSSSize(Hashtable _p) {
        this.id = CUtility.TryGetInt(_p, "id", -1);
        this.p1 = FUtilities.CreateV3(CUtility.TryGetHash(_p, "p1"));
        this.p2 = FUtilities.CreateV3(CUtility.TryGetHash(_p, "p2"));
        this.myColor = CUtility.TryGetColor(_p, "color", new Color(0.15f, 0.61f, 1.0f));
        this.mirrored = CUtility.TryGetBool(_p, "mirrored", false);
    }

    /// <summary>
    /// "id", "p1" and "p2" are put in through the initializer. Color and mirrored are written
    /// through CUtility's setter helpers, under the same keys the Hashtable constructor reads.
    /// </summary>
    public Hashtable GetHSSize() {
        var hS = new Hashtable() {
            { "id", this.id },
            { "p1", FUtilities.CreateHVector3(this.p1) },
            { "p2", FUtilities.CreateHVector3(this.p2) }
        };

        CUtility.TrySetColor(hS, "color", this.myColor);
        CUtility.TrySetValue(hS, "mirrored", this.mirrored);
        return hS;
    }

}

/// <summary>
/// Sub-furniture entry: an option id plus an optional lot, converted to and from MainScene.PSubFurn
/// and Hashtable.
/// </summary>
[System.Serializable]
public class FSSubFurniture {
    public string optionId;
    public FSLot lot;

    public FSSubFurniture() { }

    public FSSubFurniture(MainScene.PSubFurn _p) {
        this.optionId = _p.optionanID;
        if(_p.lot != null) {
            this.lot = new FSLot(_p.lot);
        }
    }

    public MainScene.PSubFurn GetPSubFurn() {
        MainScene.PSubFurn psubFurn = new MainScene.PSubFurn();
        psubFurn.optionanID = this.optionId;
        
        if(this.lot != null) {
            psubFurn.lot = this.lot.CreatePlot();
        }
        return psubFurn;
    }

    /// <summary>
    /// The key "optionanID" is spelled the same way in GetHSubFurn and in PSubFurn, and reading and
    /// writing depend on that match. A lot is created only when the "lot" key exists.
    /// </summary>
    public FSSubFurniture(Hashtable _p) {
        this.optionId = CUtility.TryGetString(_p, "optionanID", "");

        if (_p.ContainsKey("lot")) {
            this.lot = new FSLot(CUtility.TryGetHash(_p, "lot"));
        }
    }

    public Hashtable GetHSubFurn() {
        var subfurn = new Hashtable();
        subfurn.Add("optionanID", this.optionId);
        if (this.lot != null) {
            subfurn.Add("lot", this.lot.CreateHlot());
        }

        return subfurn;
    }
}

/// <summary>
/// Substrate image settings: a url, scale, size, angle, position, two reference points and a show
/// flag.
/// </summary>
[System.Serializable]
public class FSSubstrate {
    public string url = "";
    public float scale = 2f;
    public float size = 0f;
    public float angle = 0f;
    public Vector3 position = Vector3.zero;

    public Vector3 p1 = Vector3.zero;
    public Vector3 p2 = Vector3.forward;
    public bool show = false;
    public FSSubstrate() { }

    /// <summary>
    /// A null PSubstrate returns early and leaves every initializer in place: scale 2, p2 as
    /// Vector3.forward, show false. Numbers are stored as ints in PSubstrate and converted with
    /// IntToFloat here and FloatToInt in GetPSubstrate.
    /// </summary>
    public FSSubstrate(MainScene.PSubstrate _p) {
        if (_p == null) {
            return;
        }

        this.url = _p.url;
        this.scale = CUtility.IntToFloat(_p.scale);
        this.size = CUtility.IntToFloat(_p.size);
        this.angle = CUtility.IntToFloat(_p.angle);
        this.position = FUtilities.CreateV3(_p.pos);
        this.p1 = FUtilities.CreateV3(_p.p1);
        this.p2 = FUtilities.CreateV3(_p.p2);
        this.show = _p.show;
    }
    
    public MainScene.PSubstrate GetPSubstrate() {
        return new MainScene.PSubstrate() {
            url = this.url,
            scale = CUtility.FloatToInt(this.scale),
            size = CUtility.FloatToInt(this.size),
            angle = CUtility.FloatToInt(this.angle),
            pos = FUtilities.CreatePVector3(this.position),
            p1 = FUtilities.CreatePVector3(this.p1),
            p2 = FUtilities.CreatePVector3(this.p2),
            show = this.show,
        };
    }

    /// <summary>
    /// A null table keeps the initializers, as the PSubstrate constructor does. But a table without
    /// "scale" sets scale to 0, not the initializer's 2.
    /// </summary>
    public FSSubstrate(Hashtable _p) {
        if(_p == null) {
            return;
        }
        this.url = CUtility.TryGetString(_p, "url", "");
        this.scale = CUtility.TryGetFloat(_p, "scale", 0);
        this.size = CUtility.TryGetFloat(_p, "size", 0);
        this.angle = CUtility.TryGetFloat(_p, "angle", 0);
        this.position = FUtilities.CreateV3(CUtility.TryGetHash(_p, "pos"));
        this.p1 = FUtilities.CreateV3(CUtility.TryGetHash(_p, "p1"));
        this.p2 = FUtilities.CreateV3(CUtility.TryGetHash(_p, "p2"));
        this.show = CUtility.TryGetBool(_p, "show", false);
    }
    
    public Hashtable GetHSubstrate() {
        Hashtable subs = new Hashtable() {
            {"url",this.url},
            {"scale",this.scale},
            {"size",this.size},
            {"angle",this.angle},
            {"pos",FUtilities.CreateHVector3(this.position)},
            {"p1",FUtilities.CreateHVector3(this.p1)},
            {"p2",FUtilities.CreateHVector3(this.p2)},
            {"show",this.show}
        };

        return subs;
    }
}

/// <summary>
/// Location coordinates plus a date and time. The initializers give 1970-01-01 00:00 at coordinates
/// (0, 0).
/// </summary>
[System.Serializable]
public class FSSunDateInfo {
    public Vector2 coords = Vector2.zero;
    public int year = 1970;
    public int month = 1;
    public int day = 1;
    public int hour = 0;
    public int minute = 0;

    public FSSunDateInfo() { }

    /// <summary>
    /// A null SunDateInfo returns early and keeps those defaults.
    /// </summary>
    public FSSunDateInfo(MainScene.SunDateInfo di) {
        if (di == null) {
            return;
        }
        this.coords = FUtilities.CreateV2(di.coords);
        this.year = di.year;
        this.month = di.month;
        this.day = di.day;
        this.hour = di.hour;
        this.minute = di.minute;
    }

    /// <summary>
    /// Each missing key falls back to the same value as its field initializer, so a partial table
    /// loads like a default object with only the present fields overridden.
    /// </summary>
    public FSSunDateInfo(Hashtable hdi) {
        this.coords = FUtilities.CreateV2(CUtility.TryGetHash(hdi, "coords"));
        this.year = CUtility.TryGetInt(hdi, "year", 1970);
        this.month = CUtility.TryGetInt(hdi, "month", 1);
        this.day = CUtility.TryGetInt(hdi, "day", 1);
        this.hour = CUtility.TryGetInt(hdi, "hour",0);
        this.minute = CUtility.TryGetInt(hdi, "minute", 0);
    }

    public Hashtable GetHSunDateInfo() {
        Hashtable sun = new Hashtable() {
            {"coords", FUtilities.CreateHVector2(this.coords) },
            {"year", this.year},
            {"month", this.month},
            {"day", this.day},
            {"hour", this.hour},
            {"minute", this.minute },

        };

        return sun;
    }

    public MainScene.SunDateInfo GetPSunDateInfo() {
        return new MainScene.SunDateInfo() {
            coords = FUtilities.CreatePVector2(this.coords),
            year = this.year,
            month = this.month,
            day = this.day,
            hour = this.hour,
            minute = this.minute
        };
    }
}

/// <summary>
/// One surface of a container, identified by containerId and an index, with an optional material
/// lot, material modifier and area. The field name indxSurfsce maps to the key "indxSurface" and to
/// the PSurface field indxSurface.
/// </summary>
[System.Serializable]
public class FSSurface {
    public string containerId = string.Empty;
    public FSLot lot;
    public FSMatMod matMod;
    public int indxSurfsce = 0;
    public float area = 0;

    public FSSurface() {
        this.containerId = string.Empty;
        this.indxSurfsce = 0;
    }

    public FSSurface(string container, int index) {
        this.containerId = container;
        this.indxSurfsce = index;
    }

    /// <summary>
    /// The lot and matMod are wrapped only when present, so either may stay null. The int area is
    /// turned into a float with CUtility.ToFloat, the inverse of the ToInt used in GetPSurface.
    /// </summary>
    public FSSurface(MainScene.PSurface _p) {
        this.containerId = _p.containerID;
        if ( _p.lot != null) {
            this.lot = new FSLot(_p.lot);
        }
        this.indxSurfsce = _p.indxSurface;
        if (_p.matMod != null) {
            this.matMod = new FSMatMod(_p.matMod);
        }

        this.area = CUtility.ToFloat(_p.area);
    }

    /// <summary>
    /// The lot and matMod are built only when their keys exist. A missing "containerID" gives "",
    /// and a missing index or area gives 0.
    /// </summary>
    public FSSurface (Hashtable hSurf){
        this.containerId = CUtility.TryGetString(hSurf, "containerID", "");
        if (hSurf.ContainsKey("lot")) {
            this.lot = new FSLot(CUtility.TryGetHash(hSurf, "lot"));
        }
        this.indxSurfsce = CUtility.TryGetInt(hSurf, "indxSurface", 0);
        if (hSurf.ContainsKey("matMod")) {
            this.matMod = new FSMatMod(CUtility.TryGetHash(hSurf, "matMod"));
        }

        this.area = CUtility.TryGetFloat(hSurf, "area", 0f);
    }

    /// <summary>
    /// The reverse of the PSurface constructor. A null lot or matMod is left unset on the PSurface.
    /// </summary>
    public MainScene.PSurface GetPSurface() {
        var psurf = new MainScene.PSurface();
        psurf.containerID = this.containerId;
        if (this.lot != null) {
            psurf.lot = this.lot.CreatePlot();
        }

        if (this.matMod != null) {
            psurf.matMod = this.matMod.CreatePMatmod();
        }
        psurf.indxSurface = this.indxSurfsce;
        psurf.area = CUtility.ToInt(this.area);
        return psurf;
    }

    /// <summary>
    /// Writes the keys the Hashtable constructor reads. "lot" and "matMod" appear only when set,
    /// which the constructor's ContainsKey checks rely on to leave them null again on load.
    /// </summary>
    public Hashtable GetHSurface() {
        Hashtable surf = new Hashtable();
        surf.Add("containerID", this.containerId);
        if(this.lot != null) {
            surf.Add("lot", this.lot.CreateHlot());
        }

        if(this.matMod != null) {
            surf.Add("matMod", this.matMod.CreateHMatmod());
        }

        surf.Add("indxSurface", this.indxSurfsce);
        surf.Add("area", this.area);
        return surf;
    }
} 

/// <summary>
/// Link between two tour cameras, idCam1 and idCam2, on a floor, drawn at a position. isStarted is
/// carried by none of the conversions, so it is false after every load.
/// </summary>
[System.Serializable]
public class FSTourLink {
    public int idCam1;
    public int idCam2;
    public int floorId;
    public Vector3 position;

    public bool isStarted;

    public FSTourLink() { }

    /// <summary>
    /// Copies the position and the three ids from the PTourLink. GetPLink writes the same four
    /// fields back.
    /// </summary>
    public FSTourLink(MainScene.PTourLink pLink) {
        this.position = FUtilities.CreateV3(pLink.position);
        this.idCam1 = pLink.idCam1;
        this.idCam2 = pLink.idCam2;
        this.floorId = pLink.floorId;
    }
    
    public MainScene.PTourLink GetPLink() {
        return new MainScene.PTourLink() {
            position = FUtilities.CreatePVector3(this.position),
            idCam1 = this.idCam1,
            idCam2 = this.idCam2,
            floorId = this.floorId
        };
    }

    /// <summary>
    /// Missing camera or floor ids fall back to 0, and the position is read from a nested
    /// "position" table.
    /// </summary>
    public FSTourLink(Hashtable hLink) {
        this.position = FUtilities.CreateV3(CUtility.TryGetHash(hLink,"position"));
        this.idCam1 = CUtility.TryGetInt(hLink,"idCam1",0);
        this.idCam2 = CUtility.TryGetInt(hLink, "idCam2", 0);
        this.floorId = CUtility.TryGetInt(hLink, "floorId", 0);
    }
    
    public Hashtable GetHLink() {
        Hashtable h = new Hashtable() {
            {"position",FUtilities.CreateHVector3(this.position) },
            {"idCam1",this.idCam1 },
            {"idCam2",this.idCam2 },
            {"floorId",this.floorId }
        };

        return h;
    }
}
