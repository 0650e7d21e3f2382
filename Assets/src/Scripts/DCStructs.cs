/*
 * Converts scene-plan records between three shapes: the MainScene P* types, the Unity-typed
 * [Serializable] fields held in these FS* classes, and loose Hashtables keyed by strings. Most
 * classes have one constructor per source shape plus a method back to each, so a record can move
 * from P to FS to Hashtable and back again. Numbers stored as int in the P types pass through
 * CUtility.IntToFloat and FloatToInt, while the Hashtable form keeps the float. The furniture,
 * light-source and group constructors also append the lot ids they meet to caller-owned lists, so
 * one pass over a plan gathers the object and material lots it uses. Hashtable keys differ from
 * class to class and must match exactly between each reader and its writer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Plan furniture item. The colors and subFurnitures lists stay null when the source has none, and
/// each writer then omits that key or leaves the P list unset, so null and empty lists stay
/// distinct through a round trip.
/// </summary>
[Serializable]
public class FSFurniture
{
    public string lotId;
    public string categoryId;
    public string catalogId;
    /// <summary>
    /// includeToPlan is true for the parameterless constructor and for Hashtables without the key.
    /// </summary>
    public bool includeToPlan = true;
    public string options;
    public float overFloor;
    public float xSign;
    public Vector3 position;
    public Vector3 rotationEuler;
    public Vector3 size;
    public bool doState;
    public bool mirrored;
    public List<FSSurface> colors;
    public List<FSSubFurniture> subFurnitures;
    public int roomId;
    public int id;

    public FSFurniture() { }

    /// <summary>
    /// The two lists are only appended to, never replaced, and either may be null to skip that
    /// bookkeeping. Material lot ids come from each color that has a lot.
    /// </summary>
    public FSFurniture(MainScene.PFurniture _p,
                        ref System.Collections.Generic.List<string> usedObjLots,
                        ref System.Collections.Generic.List<string> usedMatLots)
    {
        this.lotId = _p.lotid;
        this.id = _p.id;

        if (usedObjLots != null)
            FUtilities.AddIfNotContains(usedObjLots, _p.lotid);

        this.categoryId = _p.categoryid;
        this.catalogId = _p.catid;
        // overFloor is an int in the P type. IntToFloat here and FloatToInt in GetPFurniture are a
        // matched pair, so both sides must change together.
        this.overFloor = CUtility.IntToFloat(_p.overFloor);
        this.position = FUtilities.CreateV3(_p.pos);
        this.includeToPlan = _p.includeToPlan;
        this.rotationEuler = FUtilities.CreateV3(_p.rot);
        this.size = FUtilities.CreateV3(_p.size);
        doState = _p.doState;
        mirrored = _p.mirrored;
        this.options = _p.options;
        this.roomId = _p.roomId;
        if (_p.colors != null)
        {
            colors = new List<FSSurface>();
            for (int i = 0; i < _p.colors.Count; i++)
            {
                colors.Add(new FSSurface(_p.colors[i]));
                if (_p.colors[i].lot != null && usedMatLots != null)
                    FUtilities.AddIfNotContains(usedMatLots, _p.colors[i].lot.id);
            }
        }

        if (_p.subfurnitures != null)
        {
            subFurnitures = new List<FSSubFurniture>();
            for (int i = 0; i < _p.subfurnitures.Count; i++)
                subFurnitures.Add(new FSSubFurniture(_p.subfurnitures[i]));
        }
    }

    /// <summary>
    /// Builds a fresh PFurniture field by field. Surfaces and sub-furniture go one by one through
    /// their own GetPSurface and GetPSubFurn into new lists, so the result shares no list with this
    /// object.
    /// </summary>
    public MainScene.PFurniture GetPFurniture()
    {
        MainScene.PFurniture new_pfurn = new MainScene.PFurniture();
        new_pfurn.lotid = this.lotId;
        new_pfurn.id = this.id;
        new_pfurn.categoryid = this.categoryId;
        new_pfurn.catid = this.catalogId;
        new_pfurn.includeToPlan = includeToPlan;
        new_pfurn.overFloor = CUtility.FloatToInt(overFloor);
        new_pfurn.pos = FUtilities.CreatePVector3(position);
        new_pfurn.rot = FUtilities.CreatePVector3(rotationEuler);
        new_pfurn.size = FUtilities.CreatePVector3(size);
        new_pfurn.doState = this.doState;
        new_pfurn.mirrored = this.mirrored;
        new_pfurn.options = this.options;
        new_pfurn.roomId = this.roomId;
        if (colors != null)
        {
            new_pfurn.colors = new List<MainScene.PSurface>();
            for (int i = 0; i < colors.Count; i++)
                new_pfurn.colors.Add(colors[i].GetPSurface());
        }

        if (subFurnitures != null)
        {
            new_pfurn.subfurnitures = new List<MainScene.PSubFurn>();
            for (int i = 0; i < subFurnitures.Count; i++)
                new_pfurn.subfurnitures.Add(subFurnitures[i].GetPSubFurn());
        }

        return new_pfurn;
    }

    /// <summary>
    /// Reads the Hashtable form written by GetHFurniture, with defaults for missing keys: empty
    /// strings, zero ids and false flags, except includeToPlan, which defaults to true. The "type"
    /// key written there is not read here.
    /// </summary>
    public FSFurniture(System.Collections.Hashtable _p,
                        ref System.Collections.Generic.List<string> usedObjLots,
                        ref System.Collections.Generic.List<string> usedMatLots)
    {
        this.lotId = CUtility.TryGetString(_p, "lotid", "");
        this.id = CUtility.TryGetInt(_p, "id", 0);
        // The lot id is passed on even when it fell back to the empty string.
        if (usedObjLots != null)
            FUtilities.AddIfNotContains(usedObjLots, lotId);
        this.categoryId = CUtility.TryGetString(_p, "categoryid", "");
        this.catalogId = CUtility.TryGetString(_p, "catid", "");
        // position must be read before overFloor, because a Hashtable without an "overFloor" key
        // falls back to position.y. For example, pos with y = 0.8 and no overFloor gives overFloor
        // 0.8.
        this.position = FUtilities.CreateV3(CUtility.TryGetHash(_p, "pos"));
        if (_p.ContainsKey("overFloor"))
            overFloor = CUtility.TryGetFloat(_p, "overFloor", 0f);
        else
            overFloor = position.y;
        this.includeToPlan = CUtility.TryGetBool(_p, "includeToPlan", true);
        this.rotationEuler = FUtilities.CreateV3(CUtility.TryGetHash(_p, "rot"));
        this.size = FUtilities.CreateV3(CUtility.TryGetHash(_p, "size"));
        this.doState = CUtility.TryGetBool(_p, "doState", false);
        this.mirrored = CUtility.TryGetBool(_p, "mirrored", false);
        this.options = CUtility.TryGetString(_p, "options", "");
        this.roomId = CUtility.TryGetInt(_p, "roomId", 0);
        // Entries in the colors array that are not Hashtables are skipped, so the list can come
        // out shorter than the array. A missing key leaves colors null.
        if (_p.ContainsKey("colors"))
        {
            ArrayList _arrCols = CUtility.TryGetArray(_p, "colors");
            if (_arrCols != null)
            {
                colors = new List<FSSurface>();
                for (int i = 0; i < _arrCols.Count; i++)
                {
                    System.Collections.Hashtable _htmpSurf = _arrCols[i] as System.Collections.Hashtable;
                    if (_htmpSurf != null)
                    {
                        FSSurface _tmpS = new FSSurface(_htmpSurf);
                        if (_tmpS != null)
                        {
                            colors.Add(_tmpS);
                            if (_tmpS.lot != null && usedMatLots != null)
                                FUtilities.AddIfNotContains(usedMatLots, _tmpS.lot.id);
                        }
                    }
                }
            }
        }

        if (_p.ContainsKey("subfurnitures"))
        {
            // Each element reaches FSSubFurniture as a Hashtable, or as null when it is some other
            // type. Unlike colors, no element is skipped, so the list matches the array's length.
            ArrayList _arrCols = CUtility.TryGetArray(_p, "subfurnitures");
            if (_arrCols != null)
            {
                this.subFurnitures = new List<FSSubFurniture>();
                for (int i = 0; i < _arrCols.Count; i++)
                    subFurnitures.Add(new FSSubFurniture(_arrCols[i] as System.Collections.Hashtable));
            }
        }
    }

    /// <summary>
    /// Writes the keys that the Hashtable constructor reads, plus a "type" entry with the runtime
    /// class name. Hashtable.Add throws on a repeated key, so each key may be added only once.
    /// overFloor is written as the float, not the int that GetPFurniture produces.
    /// </summary>
    public System.Collections.Hashtable GetHFurniture()
    {
        System.Collections.Hashtable _hfurn = new System.Collections.Hashtable();
        _hfurn.Add("type", this.GetType().Name);
        _hfurn.Add("lotid", lotId);
        _hfurn.Add("id", id);
        _hfurn.Add("categoryid", categoryId);
        _hfurn.Add("catid", catalogId);
        _hfurn.Add("includeToPlan", includeToPlan);
        _hfurn.Add("overFloor", overFloor);
        _hfurn.Add("pos", FUtilities.CreateHVector3(position));
        _hfurn.Add("rot", FUtilities.CreateHVector3(rotationEuler));
        _hfurn.Add("size", FUtilities.CreateHVector3(size));
        _hfurn.Add("doState", doState);
        _hfurn.Add("mirrored", mirrored);
        _hfurn.Add("options", options);
        _hfurn.Add("roomId", roomId);
        if (colors != null)
        {
            ArrayList tmp_cols = new ArrayList();
            for (int i = 0; i < colors.Count; i++)
                tmp_cols.Add(colors[i].GetHSurface());

            _hfurn.Add("colors", tmp_cols);
        }

        if (subFurnitures != null)
        {
            ArrayList tmp_subfurns = new ArrayList();
            for (int i = 0; i < subFurnitures.Count; i++)
                tmp_subfurns.Add(subFurnitures[i].GetHSubFurn());

            _hfurn.Add("subfurnitures", tmp_subfurns);
        }

        return _hfurn;

    }
}

/// <summary>
/// Named group of plan items. furnIds and options are kept as opaque strings and copied unchanged
/// in every conversion.
/// </summary>
[Serializable]
public class FSGroup
{
    public int id;
    public string name;
    public string lotId;
    public string options;
    public string furnIds;
    public bool includeToPlan = true;
    public Vector3 rotationEuler;
    public Vector3 position;
    public Vector3 size = Vector3.zero;
    public FSGroup() { }
    /// <summary>
    /// usedObjLots is dereferenced without a null check, so it must be a list here. A null or empty
    /// lotId is not recorded, and a lot already present is not added twice.
    /// </summary>
    public FSGroup(MainScene.PGroup g, ref List<string> usedObjLots)
    {
        id = g.id;
        name = g.name;
        lotId = g.lotId;
        options = g.options;
        furnIds = g.furnIds;
        includeToPlan = g.includeToPlan;
        rotationEuler = FUtilities.CreateV3(g.rotationEuler);
        position = FUtilities.CreateV3(g.position);
        size = FUtilities.CreateV3(g.size);
        if (!string.IsNullOrEmpty(this.lotId))
        {
            if (!usedObjLots.Contains(this.lotId))
                usedObjLots.Add(this.lotId);
        }
    }

    public MainScene.PGroup GetPGroup()
    {
        return new MainScene.PGroup()
        {
            id = this.id,
            lotId = this.lotId,
            options = this.options,
            furnIds = this.furnIds,
            includeToPlan = this.includeToPlan,
            name = this.name,
            rotationEuler = FUtilities.CreatePVector3(rotationEuler),
            position = FUtilities.CreatePVector3(position),
            size = FUtilities.CreatePVector3(size)
        };
    }

    /// <summary>
    /// The Hashtable keys here are camel-cased ("lotId", "position", "rotationEuler"), unlike the
    /// furniture keys, and must match GetHGroup. Missing keys take CUtility's defaults, except
    /// includeToPlan, which defaults to true.
    /// </summary>
    public FSGroup(System.Collections.Hashtable g, ref List<string> usedObjLots)
    {
        id = CUtility.TryGetInt(g, "id");
        name = CUtility.TryGetString(g, "name");
        lotId = CUtility.TryGetString(g, "lotId");
        options = CUtility.TryGetString(g, "options");
        furnIds = CUtility.TryGetString(g, "furnIds");
        includeToPlan = CUtility.TryGetBool(g, "includeToPlan", true);
        rotationEuler = FUtilities.CreateV3(CUtility.TryGetHash(g, "rotationEuler"));
        position = FUtilities.CreateV3(CUtility.TryGetHash(g, "position"));
        size = FUtilities.CreateV3(CUtility.TryGetHash(g, "size"));
        if (!string.IsNullOrEmpty(this.lotId))
        {
            if (!usedObjLots.Contains(this.lotId))
                usedObjLots.Add(this.lotId);
        }
    }

    /// <summary>
    /// Writes exactly the keys read by the Hashtable constructor. size is always written, including
    /// its zero default.
    /// </summary>
    public System.Collections.Hashtable GetHGroup()
    {
        return new System.Collections.Hashtable()
        {
            {"id",id },
            {"lotId", lotId},
            {"options", options },
            {"furnIds",furnIds },
            {"includeToPlan",includeToPlan },
            {"name",name },
            {"position",FUtilities.CreateHVector3(position) },
            {"rotationEuler",FUtilities.CreateHVector3(rotationEuler) },
            {"size",FUtilities.CreateHVector3(size) }
        };
    }
}

/// <summary>
/// Text label on the plan. color starts black and stays black when the P source has no color or the
/// Hashtable has no "color" key.
/// </summary>
[Serializable]
public class FSLabel
{
    public string lotId;
    public string categoryId;
    public string catalogId;
    public Vector3 position;
    public string caption;
    public int size;
    public int align;
    public float angle;
    public float width;
    public Color color = Color.black;
    public int id;
    public bool calculateAreaAllSections;
    public int sortIndex;
    public string options;

    public FSLabel() { }

    public FSLabel(MainScene.PLabel _p)
    {
        this.lotId = _p.lotid;
        this.categoryId = _p.categid;
        this.catalogId = _p.catalgid;
        this.position = FUtilities.CreateV3(_p.pos);
        this.caption = _p.caption;
        this.size = _p.size;
        this.align = _p.align;
        // angle and width are ints in PLabel and go through the same IntToFloat and FloatToInt
        // pair used in GetPLabel.
        this.angle = CUtility.IntToFloat(_p.angle);
        this.width = CUtility.IntToFloat(_p.width);
        sortIndex = _p.sortIndex;
        this.calculateAreaAllSections = _p.calculateAreaAllSections;
        if (_p.color != null)
            this.color = FUtilities.CreateUColor(_p.color);
        this.id = _p.id;
        options = _p.options;
    }

    public MainScene.PLabel GetPLabel()
    {
        return new MainScene.PLabel()
        {
            lotid = this.lotId,
            catalgid = this.catalogId,
            categid = this.categoryId,
            size = this.size,
            caption = this.caption,
            pos = FUtilities.CreatePVector3(this.position),
            align = this.align,
            angle = CUtility.FloatToInt(this.angle),
            color = FUtilities.CreatePColor(this.color),
            width = CUtility.FloatToInt(this.width),
            calculateAreaAllSections = this.calculateAreaAllSections,
            id = this.id,
            sortIndex = this.sortIndex,
            options = options
        };
    }

    /// <summary>
    /// The keys "categid" and "catalgid" are spelled exactly as GetHLabel writes them. Position is
    /// read with TryGetVector3 and a zero default, rather than through FUtilities.CreateV3 as the
    /// furniture reader does.
    /// </summary>
    public FSLabel(System.Collections.Hashtable _p)
    {
        this.lotId = CUtility.TryGetString(_p, "lotid");
        this.categoryId = CUtility.TryGetString(_p, "categid");
        this.catalogId = CUtility.TryGetString(_p, "catalgid");
        this.position = CUtility.TryGetVector3(_p, "pos", Vector3.zero);
        this.caption = CUtility.TryGetString(_p, "caption");
        this.size = CUtility.TryGetInt(_p, "size");
        this.align = CUtility.TryGetInt(_p, "align");
        this.angle = CUtility.TryGetFloat(_p, "angle");
        this.width = CUtility.TryGetFloat(_p, "width");
        sortIndex = CUtility.TryGetInt(_p, "sortIndex");
        this.calculateAreaAllSections = CUtility.TryGetBool(_p, "calculateAreaAllSections", false);
        if (_p.ContainsKey("color"))
            this.color = FUtilities.CreateUColor(CUtility.TryGetHash(_p, "color"));
        this.id = CUtility.TryGetInt(_p, "id");
        options = CUtility.TryGetString(_p, "options");
    }

    /// <summary>
    /// Because color is always written, reading this table back takes the stored color rather than
    /// the black default.
    /// </summary>
    public System.Collections.Hashtable GetHLabel()
    {
        return new System.Collections.Hashtable()
        {
            {"lotid" , lotId },
            {"catalgid" , catalogId },
            {"categid" , categoryId },
            {"size" , size },
            {"caption" , caption },
            {"pos" , FUtilities.CreateHVector3(position) },
            {"align" , align },
            {"angle" , angle },
            {"width" , width },
            {"calculateAreaAllSections" , calculateAreaAllSections },
            {"color" , FUtilities.CreateHColor(color) },
            {"id", id },
            {"sortIndex", sortIndex },
            {"options", options }
        };
    }
}

/// <summary>
/// Light fixture. It follows FSFurniture's conversions and lot bookkeeping but carries no category,
/// catalog, size, state, mirroring or sub-items.
/// </summary>
[Serializable]
public class FSLightSource
{
    public string lotId;
    public string options;
    public float overFloor;
    public Vector3 position;
    public bool includeToPlan = true;
    public Vector3 rotationEuler;
    public List<FSSurface> colors;
    public int roomId;
    public int id;

    public FSLightSource() { }

    /// <summary>
    /// Either lot list may be null to skip recording. colors stays null when the source has none.
    /// </summary>
    public FSLightSource(MainScene.PLightSource _p, ref System.Collections.Generic.List<string> usedObjLots, ref System.Collections.Generic.List<string> usedMatLots)
    {
        this.lotId = _p.lotid;
        this.id = _p.id;

        if (usedObjLots != null)
            FUtilities.AddIfNotContains(usedObjLots, _p.lotid);

        this.overFloor = CUtility.IntToFloat(_p.overFloor);
        this.position = FUtilities.CreateV3(_p.pos);
        this.includeToPlan = _p.includeToPlan;
        this.rotationEuler = FUtilities.CreateV3(_p.rot);
        this.options = _p.options;
        this.roomId = _p.roomId;
        if (_p.colors != null)
        {
            colors = new List<FSSurface>();
            for (int i = 0; i < _p.colors.Count; i++)
            {
                colors.Add(new FSSurface(_p.colors[i]));
                if (_p.colors[i].lot != null && usedMatLots != null)
                    FUtilities.AddIfNotContains(usedMatLots, _p.colors[i].lot.id);
            }
        }
    }

    /// <summary>
    /// Mirrors GetPFurniture for the fields a light source has. Each surface is converted through
    /// GetPSurface into a new list.
    /// </summary>
    public MainScene.PLightSource GetPLightSource()
    {
        MainScene.PLightSource new_ls = new MainScene.PLightSource()
        {
            lotid = this.lotId,
            id = this.id,
            includeToPlan = this.includeToPlan,
            overFloor = CUtility.FloatToInt(overFloor),
            pos = FUtilities.CreatePVector3(position),
            rot = FUtilities.CreatePVector3(rotationEuler),
            options = this.options,
            roomId = this.roomId
        };

        if (colors != null)
        {
            new_ls.colors = new List<MainScene.PSurface>();
            for (int i = 0; i < colors.Count; i++)
                new_ls.colors.Add(colors[i].GetPSurface());
        }

        return new_ls;
    }

    /// <summary>
    /// Uses the same defaults as the furniture reader and the same fallback: without an "overFloor"
    /// key, overFloor takes the y of the position read just before it.
    /// </summary>
    public FSLightSource(System.Collections.Hashtable _p,
                        ref System.Collections.Generic.List<string> usedObjLots,
                        ref System.Collections.Generic.List<string> usedMatLots)
    {
        lotId = CUtility.TryGetString(_p, "lotid", "");
        id = CUtility.TryGetInt(_p, "id", 0);
        if (usedObjLots != null)
            FUtilities.AddIfNotContains(usedObjLots, lotId);

        position = FUtilities.CreateV3(CUtility.TryGetHash(_p, "pos"));
        if (_p.ContainsKey("overFloor"))
            overFloor = CUtility.TryGetFloat(_p, "overFloor", 0f);
        else
            overFloor = position.y;
        includeToPlan = CUtility.TryGetBool(_p, "includeToPlan", true);
        rotationEuler = FUtilities.CreateV3(CUtility.TryGetHash(_p, "rot"));
        options = CUtility.TryGetString(_p, "options", "");
        // Unlike the furniture reader, roomId takes CUtility.TryGetInt's own default rather than
        // an explicit 0.
        roomId = CUtility.TryGetInt(_p, "roomId");

        if (_p.ContainsKey("colors"))
        {
            ArrayList _arrCols = CUtility.TryGetArray(_p, "colors");
            if (_arrCols != null)
            {
                colors = new List<FSSurface>();
                for (int i = 0; i < _arrCols.Count; i++)
                {
                    System.Collections.Hashtable _htmpSurf = _arrCols[i] as System.Collections.Hashtable;
                    if (_htmpSurf != null)
                    {
                        FSSurface _tmpS = new FSSurface(_htmpSurf);
                        if (_tmpS != null)
                        {
                            colors.Add(_tmpS);
                            if (_tmpS.lot != null && usedMatLots != null)
                                FUtilities.AddIfNotContains(usedMatLots, _tmpS.lot.id);
                        }
                    }
                }
            }

        }

    }

    /// <summary>
    /// Also writes a "type" entry with the class name. colors is omitted when null, and the reader
    /// then leaves colors null.
    /// </summary>
    public System.Collections.Hashtable GetHLightSource()
    {
        System.Collections.Hashtable _hfurn = new System.Collections.Hashtable();
        _hfurn.Add("type", this.GetType().Name);
        _hfurn.Add("lotid", lotId);
        _hfurn.Add("id", id);
        _hfurn.Add("includeToPlan", includeToPlan);
        _hfurn.Add("overFloor", overFloor);
        _hfurn.Add("pos", FUtilities.CreateHVector3(position));
        _hfurn.Add("rot", FUtilities.CreateHVector3(rotationEuler));
        _hfurn.Add("options", options);
        _hfurn.Add("roomId", roomId);
        if (colors != null)
        {
            ArrayList tmp_cols = new ArrayList();
            for (int i = 0; i < colors.Count; i++)
                tmp_cols.Add(colors[i].GetHSurface());

            _hfurn.Add("colors", tmp_cols);
        }

        return _hfurn;
    }
}

/// <summary>
/// Reference to a lot by its id plus its category and catalog ids.
/// </summary>
[Serializable]
public class FSLot
{
    public string id;
    public string categoryId;
    public string catalogId;

    public FSLot(string _id, string _categoryId, string _catalogId)
    {
        id = _id;
        catalogId = _catalogId;
        categoryId = _categoryId;
    }

    /// <summary>
    /// Only this constructor sets all three fields to empty strings. The other constructors can
    /// leave fields null: FSLot(string) leaves category and catalog null, and the P and Hashtable
    /// constructors leave all three null when given null.
    /// </summary>
    public FSLot()
    {
        id = categoryId = catalogId = string.Empty;
    }

    public FSLot(string lotId)
    {
        id = lotId;
    }

    /// <summary>
    /// Copies the three ids into a new PLot, whose field names use a capitalised ID.
    /// </summary>
    public MainScene.PLot CreatePlot()
    {
        return new MainScene.PLot() { id = this.id, categoryID = this.categoryId, catalogID = this.catalogId };
    }
    public FSLot(MainScene.PLot _p)
    {
        if (_p == null)
            return;
        this.id = _p.id;
        this.categoryId = _p.categoryID;
        this.catalogId = _p.catalogID;
    }

    /// <summary>
    /// Null category and catalog ids are written as empty strings, but a null id is written as
    /// null. The keys "categoryID" and "catalogID" use an upper-case ID, matching the Hashtable
    /// constructor.
    /// </summary>
    public System.Collections.Hashtable CreateHlot()
    {
        return new System.Collections.Hashtable()
        {
            {"id", id},
            {"categoryID", categoryId == null ? "" : categoryId},
            {"catalogID", catalogId == null ? "" : catalogId},
        };
    }

    public FSLot(System.Collections.Hashtable hLot)
    {
        if (hLot == null)
            return;
        this.id = CUtility.TryGetString(hLot, "id");
        this.categoryId = CUtility.TryGetString(hLot, "categoryID");
        this.catalogId = CUtility.TryGetString(hLot, "catalogID");
    }
}

/// <summary>
/// Material record. Serialize and Deserialize produce and read the same Hashtable form, and the
/// Hashtable constructor just calls Deserialize.
/// </summary>
[Serializable]
public class FSMaterial
{
    public string matId;
    public string lotId;
    public Color color;
    public string props;

    public FSMaterial()
    {

    }

    public FSMaterial(System.Collections.Hashtable hash)
    {
        Deserialize(hash);
    }

    /// <summary>
    /// The color goes through CUtility.TrySetColor, which is paired with TryGetColor in
    /// Deserialize, so both must use the same "color" key.
    /// </summary>
    public System.Collections.Hashtable Serialize()
    {
        var hash = new System.Collections.Hashtable()
        {
            { "matId", matId },
            { "lotId", lotId },
        };

        CUtility.TrySetColor(hash, "color", color);
        hash.Add("props", props);

        return hash;
    }

    /// <summary>
    /// Missing keys fall back to "tile_1" for matId, empty strings for lotId and props, and
    /// Color.clear for color. Every field is overwritten, so this can reload an existing instance.
    /// </summary>
    public void Deserialize(System.Collections.Hashtable hash)
    {
        this.matId = CUtility.TryGetString(hash, "matId", "tile_1");
        this.lotId = CUtility.TryGetString(hash, "lotId", "");
        this.color = CUtility.TryGetColor(hash, "color", Color.clear);
        this.props = CUtility.TryGetString(hash, "props", string.Empty);
    }
}

/// <summary>
/// Per-material modifiers: named color sets plus texture scale, offset and mapping rotation. The
/// field initializers set scale and offset to zero, and only the parameterless constructor replaces
/// them with one. Constructors that skip it keep zero unless they assign those fields.
/// </summary>
[Serializable]
public class FSMatMod
{
    public List<ColorSet> colorSets;
    public Vector2 textureScale = Vector2.zero;
    public Vector2 textureOffset = Vector2.zero;
    public float mapingRotate = 0f;
    public string props;
    public bool useTextureFromSets = false;

    /// <summary>
    /// Both scale and offset start at (1, 1) here.
    /// </summary>
    public FSMatMod()
    {
        textureScale = Vector2.one;
        textureOffset = Vector2.one;
        mapingRotate = 0f;
    }
    /// <summary>
    /// Builds a new ColorSet from each source set's color and propertyName, so the list is not
    /// shared with cols. colorSets is an empty list, not null, when cols is null.
    /// </summary>
    public FSMatMod(List<ColorSet> cols, Vector2 texSc, Vector2 texOff, float mRot, string sProps, bool useTexFromSets = false)
    {
        colorSets = new System.Collections.Generic.List<ColorSet>();
        if (cols != null)
            for (int i = 0; i < cols.Count; i++)
            {
                colorSets.Add(new ColorSet(cols[i].color, cols[i].propertyName));
            }
        textureScale = texSc;
        textureOffset = texOff;
        mapingRotate = mRot;
        props = sProps;
        useTextureFromSets = useTexFromSets;
    }

    /// <summary>
    /// Adds a single "_Color" set, and textureScale and textureOffset keep their zero initializers.
    /// For example, new FSMatMod(Color.red) gives one set ("_Color", red) and scale (0, 0).
    /// </summary>
    public FSMatMod(Color _c)
    {
        AddColor(_c);
    }

    /// <summary>
    /// Probes nine property names, "_Color" and then "_Color1" through "_Color8", and keeps only
    /// the ones the material has. A material with _Color and _Color2 yields two sets in that order.
    /// A null material gives an empty list.
    /// </summary>
    public FSMatMod(Material mat, Vector2 texSc, Vector2 texOf, float mRot = 0f, string sProps = "")
    {
        colorSets = new System.Collections.Generic.List<ColorSet>();
        if (mat != null)
        {
            for (int i = 0; i < 9; i++)
            {
                string colName = "_Color" + (i == 0 ? "" : i.ToString());
                if (mat.HasProperty(colName))
                    colorSets.Add(new ColorSet(mat.GetColor(colName), colName));
            }
        }
        textureScale = texSc;
        textureOffset = texOf;
        mapingRotate = mRot;
        props = sProps;
    }

    /// <summary>
    /// Converts a MatMod through the five-value constructor. useTextureFromSets is not passed, so
    /// it takes its default of false. A null MatMod gives null.
    /// </summary>
    public static implicit operator FSMatMod(MatMod mod)
    {
        if (mod == null)
            return null;
        return new FSMatMod(mod.colorSets, mod.textureScale, mod.textureOffset, mod.mapingRotate, mod.props);
    }

    /// <summary>
    /// Returns the color of the first set named exactly "_Color". The result is white when
    /// colorSets is null or holds no such set.
    /// </summary>
    public Color GetColor()
    {
        if (colorSets == null)
            return Color.white;
        for (int i = 0; i < colorSets.Count; i++)
        {
            if (colorSets[i].propertyName.Equals("_Color"))
                return colorSets[i].color;
        }
        return Color.white;
    }

    public void AddColor(Color col)
    {
        AddColor("_Color", col);
    }

    /// <summary>
    /// Sets are appended without checking for an existing name, so repeating a name leaves
    /// duplicates, and GetColor returns the earliest "_Color".
    /// </summary>
    public void AddColor(string propName, Color col)
    {
        if (colorSets == null)
            colorSets = new System.Collections.Generic.List<ColorSet>();
        colorSets.Add(new ColorSet(col, propName));
    }

    /// <summary>
    /// A null source returns early, leaving scale and offset at zero and colorSets null. Otherwise
    /// _p.colorsets is read without a null check, so it must be a list.
    /// </summary>
    public FSMatMod(MainScene.PMatMod _p)
    {
        if (_p == null)
            return;
        this.textureScale = FUtilities.CreateV2(_p.texScale);
        this.textureOffset = FUtilities.CreateV2(_p.texOffset);
        this.mapingRotate = CUtility.IntToFloat(_p.mapingRotate);
        this.props = _p.props;
        this.useTextureFromSets = _p.useTextureFromSets;
        colorSets = new List<ColorSet>();
        for (int i = 0; i < _p.colorsets.Count; i++)
            colorSets.Add(new ColorSet(_p.colorsets[i]));
    }

    /// <summary>
    /// colorsets is left unset when colorSets is null. No scale clamping happens here, unlike in
    /// CreateHMatmod.
    /// </summary>
    public MainScene.PMatMod CreatePMatmod()
    {
        MainScene.PMatMod _pmod = new MainScene.PMatMod();
        _pmod.texScale = FUtilities.CreatePVector2(textureScale);
        _pmod.texOffset = FUtilities.CreatePVector2(textureOffset);
        _pmod.mapingRotate = CUtility.FloatToInt(mapingRotate);
        _pmod.props = this.props;
        _pmod.useTextureFromSets = this.useTextureFromSets;
        if (colorSets != null)
        {
            _pmod.colorsets = new System.Collections.Generic.List<MainScene.PColorSet>();
            for (int i = 0; i < colorSets.Count; i++)
                _pmod.colorsets.Add(colorSets[i].CreatePcolorSet());
        }

        return _pmod;
    }

    /// <summary>
    /// For a non-null table, colorSets always ends as a list, empty when "colorsets" is missing.
    /// Each element reaches ColorSet as a Hashtable, or as null when it is some other type.
    /// </summary>
    public FSMatMod(System.Collections.Hashtable hMatmod)
    {
        if (hMatmod == null)
            return;
        this.textureScale = FUtilities.CreateV2(CUtility.TryGetHash(hMatmod, "texScale"));
        this.textureOffset = FUtilities.CreateV2(CUtility.TryGetHash(hMatmod, "texOffset"));
        this.mapingRotate = CUtility.TryGetFloat(hMatmod, "mapingRotate");
        this.props = CUtility.TryGetString(hMatmod, "props");
        this.useTextureFromSets = CUtility.TryGetBool(hMatmod, "useTextureFromSets", false);
        colorSets = new List<ColorSet>();
        ArrayList arr = CUtility.TryGetArray(hMatmod, "colorsets");
        if (arr != null)
            for (int i = 0; i < arr.Count; i++)
                colorSets.Add(new ColorSet(arr[i] as System.Collections.Hashtable));
    }

    public System.Collections.Hashtable CreateHMatmod()
    {
        System.Collections.Hashtable h = new System.Collections.Hashtable();
        // The clamp writes back into this object's textureScale, so serializing also changes the
        // live value. For example, a scale of (0, 20000) becomes (0.0001, 10000) both here and in
        // the output. Negative components clamp up to 0.0001.
        textureScale.x = Mathf.Clamp(textureScale.x, 0.0001f, 10000f);
        textureScale.y = Mathf.Clamp(textureScale.y, 0.0001f, 10000f);
        h.Add("texScale", FUtilities.CreateHVector2(textureScale));
        h.Add("texOffset", FUtilities.CreateHVector2(textureOffset));
        h.Add("mapingRotate", mapingRotate);
        h.Add("props", this.props);
        h.Add("useTextureFromSets", useTextureFromSets);
        if (colorSets != null)
        {
            System.Collections.ArrayList _arrCols = new System.Collections.ArrayList();
            for (int i = 0; i < colorSets.Count; i++)
                _arrCols.Add(colorSets[i].CreateHcolorSet());
            h.Add("colorsets", _arrCols);
        }

        return h;
    }
}

/// <summary>
/// Note annotation with two polyline endpoints, text and colors. p1 and p2 must be set before
/// either writer runs, because both writers dereference them. The parameterless constructor leaves
/// them null, while the other two always create them.
/// </summary>
[Serializable]
public class FSNoteObject
{
    public int id;
    public FSPolyLinePoint p1;
    public FSPolyLinePoint p2;
    public Color fontColor;
    public Color lineColor;
    public string text;
    public int textAlign;
    public int p1Type;
    public int fontSize;
    public bool flipText;
    public int sortIndex;
    public string options;

    public FSNoteObject() { }

    /// <summary>
    /// Missing keys fall back to defaults, with fixed non-zero values for fontSize and textAlign.
    /// fontColor and lineColor are built from nested Hashtables through FUtilities.CreateUColor.
    /// </summary>
    public FSNoteObject(System.Collections.Hashtable _d)
    {
        id = CUtility.TryGetInt(_d, "id");
        p1 = new FSPolyLinePoint(CUtility.TryGetHash(_d, "p1"));
        p2 = new FSPolyLinePoint(CUtility.TryGetHash(_d, "p2"));
        fontColor = FUtilities.CreateUColor(CUtility.TryGetHash(_d, "fontColor"));
        lineColor = FUtilities.CreateUColor(CUtility.TryGetHash(_d, "lineColor"));
        p1Type = CUtility.TryGetInt(_d, "p1Type", 0);
        fontSize = CUtility.TryGetInt(_d, "fontSize", 12);
        text = CUtility.TryGetString(_d, "text");
        flipText = CUtility.TryGetBool(_d, "flipText", false);
        textAlign = CUtility.TryGetInt(_d, "textAlign", 257);
        sortIndex = CUtility.TryGetInt(_d, "sortIndex", 0);
        options = CUtility.TryGetString(_d, "options", "");
    }

    public FSNoteObject(MainScene.PNoteObject _p)
    {
        this.id = _p.id;
        this.p1 = new FSPolyLinePoint(_p.p1);
        this.p2 = new FSPolyLinePoint(_p.p2);
        this.fontColor = FUtilities.CreateUColor(_p.fontColor);
        this.lineColor = FUtilities.CreateUColor(_p.lineColor);
        this.flipText = _p.flipText;
        this.fontSize = _p.fontSize;
        this.p1Type = _p.p1Type;
        this.text = _p.text;
        this.textAlign = _p.textAlign;
        this.sortIndex = _p.sortIndex;
        this.options = _p.options;
    }

    /// <summary>
    /// The keys match those read by the Hashtable constructor, and each endpoint is written as a
    /// nested Hashtable from GetHPolyLinePoint.
    /// </summary>
    public System.Collections.Hashtable CreateHNoteObject()
    {
        return new System.Collections.Hashtable()
        {
            {"id", id },
            {"p1",p1.GetHPolyLinePoint() },
            {"p2",p2.GetHPolyLinePoint() },
            {"fontColor",FUtilities.CreateHColor(fontColor) },
            {"lineColor",FUtilities.CreateHColor(lineColor) },
            {"p1Type",p1Type },
            {"fontSize",fontSize },
            {"text",text} ,
            {"flipText",flipText} ,
            {"textAlign",textAlign} ,
            {"sortIndex",sortIndex} ,
            {"options",options } ,
        };
    }

    /// <summary>
    /// Converts the endpoints with GetPPolyLinePoint, so like CreateHNoteObject it needs p1 and p2
    /// to be non-null.
    /// </summary>
    public MainScene.PNoteObject CreatePNoteObject()
    {
        return new MainScene.PNoteObject()
        {
            id = this.id,
            p1 = this.p1.GetPPolyLinePoint(),
            p2 = this.p2.GetPPolyLinePoint(),
            fontColor = FUtilities.CreatePColor(this.fontColor),
            lineColor = FUtilities.CreatePColor(this.lineColor),
            fontSize = fontSize,
            p1Type = this.p1Type,
            text = this.text,
            flipText = this.flipText,
            textAlign = this.textAlign,
            sortIndex = this.sortIndex,
            options = this.options
        };
    }
}

/// <summary>
/// Named set of outer-wall surfaces. wallMats stays null when the source list is missing, and both
/// writers then leave it out.
/// </summary>
[Serializable]
public class FSOutWalls
{
    public string name;
    public List<FSSurface> wallMats;

    public FSOutWalls() { }

    public FSOutWalls(MainScene.POutWalls _pout)
    {
        this.name = _pout.name;
        if (_pout.outWalls != null)
        {
            this.wallMats = new List<FSSurface>();
            for (int i = 0; i < _pout.outWalls.Count; i++)
                this.wallMats.Add(new FSSurface(_pout.outWalls[i]));
        }
    }

    public MainScene.POutWalls GetPoutWalls()
    {
        MainScene.POutWalls _cpout = new MainScene.POutWalls();
        _cpout.name = this.name;
        if (wallMats != null)
        {
            _cpout.outWalls = new System.Collections.Generic.List<MainScene.PSurface>();
            for (int i = 0; i < wallMats.Count; i++)
                _cpout.outWalls.Add(wallMats[i].GetPSurface());
        }
        return _cpout;
    }

    /// <summary>
    /// A missing name falls back to the literal "name". Entries that are not Hashtables are
    /// skipped, so wallMats can be shorter than the stored array.
    /// </summary>
    public FSOutWalls(System.Collections.Hashtable hOutWalls)
    {
        this.name = CUtility.TryGetString(hOutWalls, "name", "name");
        ArrayList _hPOut = CUtility.TryGetArray(hOutWalls, "outWalls");
        if (_hPOut != null)
        {
            this.wallMats = new List<FSSurface>();
            for (int i = 0; i < _hPOut.Count; i++)
            {
                System.Collections.Hashtable _hSurf = _hPOut[i] as System.Collections.Hashtable;
                if (_hSurf != null)
                {
                    FSSurface _hs = new FSSurface(_hSurf);
                    if (_hs != null)
                    {
                        this.wallMats.Add(_hs);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes the "outWalls" key read by the Hashtable constructor, but only when wallMats is
    /// non-null.
    /// </summary>
    public System.Collections.Hashtable GetHOutWalls()
    {
        System.Collections.Hashtable _hout = new System.Collections.Hashtable();
        _hout.Add("name", this.name);

        if (wallMats != null)
        {
            ArrayList arr = new ArrayList();
            for (int i = 0; i < wallMats.Count; i++)
                arr.Add(wallMats[i].GetHSurface());
            _hout.Add("outWalls", arr);
        }
        return _hout;
    }
}
