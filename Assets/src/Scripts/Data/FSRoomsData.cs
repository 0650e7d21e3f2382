/*
 * Converts doors, drawn tables and their cells, environments and 2D figures between three forms:
 * these serializable classes with float, Vector3 and Color fields, the MainScene P* types, and
 * string-keyed Hashtables. Each class has a constructor from a P* object and from a Hashtable,
 * plus one method that builds each of those forms back. The Hashtable constructors read every key
 * through CUtility.TryGet* helpers with an explicit default, so an absent key yields that default
 * rather than an error. Several constructors also take caller-owned lists, passed by ref, and
 * append to them the lot ids that the object or its nested surfaces point at. Nested parts are
 * never converted inline: colors go through FSSurface and table cells through FSDrawedTableCell,
 * each with its own matching pair of converters.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

[System.Serializable]
public class FSDoor
{
    /// <summary>
    /// Lengths are kept as floats here; the P form stores them as ints through CUtility.IntToFloat
    /// and FloatToInt, so any change to one direction must stay matched with the other.
    /// </summary>
    public float startPointDist;
    public float height;
    public float width;
    public float over_floor;
    public string lotID;
    public string catalogId;
    public string options;
    public int openType;
    public int id;
    public int wallId;
    /// <summary>
    /// Null and empty mean different things: null colors are left out of both outgoing forms, while
    /// an empty list is written as an empty collection.
    /// </summary>
    public List<FSSurface> colors;
    /// <summary>
    /// Only the parameterless constructor keeps this true; the Hashtable constructor overwrites it
    /// with false when "doState" is absent.
    /// </summary>
    public bool doState = true;
    public FSDoor() { }
    /// <summary>
    /// Copies the P form field by field. colors stays null when the source list is null, which
    /// keeps null distinct from empty on a round trip. Unlike the Hashtable constructor, this path
    /// records no lot ids.
    /// </summary>
    public FSDoor(MainScene.PDoor _p)
    {
        id = _p.id;
        startPointDist = CUtility.IntToFloat(_p.startPointDist);
        height = CUtility.IntToFloat(_p.height);
        over_floor = CUtility.IntToFloat(_p.over_floor);
        width = CUtility.IntToFloat(_p.width);
        lotID = _p.lotid;
        catalogId = _p.catid;
        openType = _p.open_type;
        doState = _p.doState;
        options = _p.options;
        if(_p.colors != null)
        {
            colors = new List<FSSurface>();
            for(int a = 0; a < _p.colors.Count; a++)
            {
                colors.Add(new FSSurface(_p.colors[a]));
            }
        }
    }
    /// <summary>
    /// Inverse of the PDoor constructor: lengths go back through FloatToInt and each surface is
    /// rebuilt through FSSurface.GetPSurface.
    /// </summary>
    public MainScene.PDoor GetPdoor()
    {
        MainScene.PDoor _p = new MainScene.PDoor();
        _p.id = id;
        _p.lotid = lotID;
        _p.catid = catalogId;
        _p.startPointDist = CUtility.FloatToInt(startPointDist);
        _p.height = CUtility.FloatToInt(height);
        _p.width = CUtility.FloatToInt(width);
        _p.over_floor = CUtility.FloatToInt(over_floor);
        _p.open_type = openType;
        _p.doState = doState;
        _p.options = options;
        if(colors != null)
        {
            _p.colors = new List<MainScene.PSurface>();
            for(int a = 0; a < colors.Count; a++)
            {
                _p.colors.Add(colors[a].GetPSurface());
            }
        }
        return _p;
    }

    /// <summary>
    /// Builds a door from a Hashtable. lotID is recorded in usedObjLots, and the lot id of each
    /// color surface is recorded in usedMatLots. Either list may be null, in which case that
    /// bookkeeping is skipped. Both are filled through AddIfNotContains.
    /// </summary>
    public FSDoor(Hashtable _p, ref List<string> usedObjLots, ref List<string> usedMatLots)
    {
        id = CUtility.TryGetInt(_p, "id", 0);
        startPointDist = CUtility.TryGetFloat(_p, "startPointDist", 0);
        height = CUtility.TryGetFloat(_p, "height", 0);
        over_floor = CUtility.TryGetFloat(_p, "over_floor", 0);
        width = CUtility.TryGetFloat(_p, "width", 0);
        lotID = CUtility.TryGetString(_p, "lotid", "");
        if(usedObjLots != null)
        {
            // An absent "lotid" key gives an empty string, and that empty string is still passed
            // to AddIfNotContains.
            usedObjLots.AddIfNotContains(lotID);
        }
        wallId = CUtility.TryGetInt(_p, "wallid", 0);
        catalogId = CUtility.TryGetString(_p, "catid", "");
        openType = CUtility.TryGetInt(_p, "open_type", 0);
        doState = CUtility.TryGetBool(_p, "doState", false);
        options = CUtility.TryGetString(_p, "options", "");
        // colors becomes an empty list as soon as the key exists, even when its value is not an
        // array. GetHDoor then writes an empty "colors" array rather than omitting the key.
        if (_p.ContainsKey("colors"))
        {
            colors = new List<FSSurface>();
            ArrayList cols = CUtility.TryGetArray(_p, "colors");
            if(cols != null)
            {
                for(int a = 0; a < cols.Count; a++)
                {
                    // Array entries that are not Hashtables are skipped silently, so the resulting
                    // list can be shorter than the source array.
                    Hashtable h = cols[a] as Hashtable;
                    if(h != null)
                    {
                        FSSurface n_surf = new FSSurface(h);
                        if(n_surf != null)
                        {
                            colors.Add(n_surf);
                            // A surface with no lot adds nothing to usedMatLots.
                            if (n_surf.lot != null && usedMatLots != null)
                            {
                                usedMatLots.AddIfNotContains(n_surf.lot.id);
                            }
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Writes the same key names the Hashtable constructor reads, including "wallid", so a door
    /// read back from this table keeps its wall. The "colors" key appears only when colors is not
    /// null.
    /// </summary>
    public Hashtable GetHDoor()
    {
        Hashtable _p = new Hashtable();

        _p.Add("id", id);
        _p.Add("lotid", lotID);
        _p.Add("wallid", wallId);
        _p.Add("catid", catalogId);
        _p.Add("startPointDist", startPointDist);
        _p.Add("height", height);
        _p.Add("width", width);
        _p.Add("over_floor", over_floor);
        _p.Add("open_type", openType);
        _p.Add("doState", doState);
        _p.Add("options", options);
        if(colors != null)
        {
            ArrayList cols = new ArrayList();
            for(int a = 0; a < colors.Count; a++)
            {
                cols.Add(colors[a].GetHSurface());
            }
            _p.Add("colors", cols);
        }
        return _p;
    }
}

[Serializable]
public class FSDrawedTable
{
    public int id;
    public bool visible = true;
    public string options;
    public Color borderColor;
    public float borderThickness;
    public int sortIndex;
    public Vector3 pos, rot, size;
    public List<FSDrawedTableCell> cells;
    public int rowCount, columnCount;
    public List<float> columnsWidths, rowsHeights;
    public Vector2 selectedCellCoords;

    public FSDrawedTable() { }

    /// <summary>
    /// Reads a table from a Hashtable. Missing keys fall back to these defaults: borderThickness 2,
    /// a 3-row by 4-column grid, white border and visible. Each cell's non-empty contentLotId is
    /// appended to usedLots when that list is given.
    /// </summary>
    public FSDrawedTable(Hashtable h,ref List<string> usedLots)
    {
        id = CUtility.TryGetInt(h, "id", 0);
        borderColor = CUtility.TryGetColor(h, "borderColor", Color.white);
        borderThickness = CUtility.TryGetFloat(h, "borderThickness", 2);
        sortIndex = CUtility.TryGetInt(h, "sortIndex", 0);
        rowCount = CUtility.TryGetInt(h, "rowCount", 3);
        columnCount = CUtility.TryGetInt(h, "columnCount", 4);
        options = CUtility.TryGetString(h, "options", "");
        visible = CUtility.TryGetBool(h, "visible", true);
        // pos, rot, size and selectedCellCoords take whatever FUtilities.CreateV3 or CreateV2
        // returns for the nested hash, including for a missing key.
        pos = FUtilities.CreateV3(CUtility.TryGetHash(h, "pos"));
        rot = FUtilities.CreateV3(CUtility.TryGetHash(h, "rot"));
        size = FUtilities.CreateV3(CUtility.TryGetHash(h, "size"));
        selectedCellCoords = FUtilities.CreateV2(CUtility.TryGetHash(h, "selectedCellCoords"));
        // cells, columnsWidths and rowsHeights are always created as lists, even when empty, so
        // the writers below never meet null for a table built this way.
        cells = new List<FSDrawedTableCell>();
        ArrayList carr = CUtility.TryGetArray(h, "cells");
        if (carr != null)
        {
            for(int a = 0; a < carr.Count; a++)
            {
                Hashtable cell_hash = carr[a] as Hashtable;
                if(cell_hash != null)
                {
                    cells.Add(new FSDrawedTableCell(cell_hash));
                    // Unlike door and environment, this uses plain Add, so a lot shared by three
                    // cells appears three times in usedLots.
                    if (!string.IsNullOrEmpty(cells[cells.Count - 1].contentLotId) && usedLots != null)
                        usedLots.Add(cells[cells.Count - 1].contentLotId);
                }
            }
        }
        columnsWidths = new List<float>();
        ArrayList cwarr = CUtility.TryGetArray(h, "columnsWidths");
        if (cwarr != null)
        {
            for (int a = 0; a < cwarr.Count; a++)
            {
                // Each entry is turned into a string and parsed by CUtility.ToFloat with 100 as
                // the second argument. The same is done with 30 for row heights.
                columnsWidths.Add(CUtility.ToFloat(cwarr[a].ToString(), 100));
            }
        }
        rowsHeights = new List<float>();
        ArrayList rharr = CUtility.TryGetArray(h, "rowsHeights");
        if (rharr != null)
        {
            for (int a = 0; a < rharr.Count; a++)
            {
                rowsHeights.Add(CUtility.ToFloat(rharr[a].ToString(), 30));
            }
        }
    }

    /// <summary>
    /// Builds a table from the P form. Null cell entries are dropped, so the index of a cell in
    /// cells need not match its index in pdt.cells.
    /// </summary>
    public FSDrawedTable(MainScene.PDrawedTable pdt, ref List<string> usedLots)
    {
        id = pdt.id;
        borderColor = FUtilities.CreateUColor(pdt.borderColor);
        // Scalar sizes come through CUtility.ToFloat here, and CreatePDrawedTable sends them back
        // through CUtility.ToInt.
        borderThickness = CUtility.ToFloat(pdt.borderThickness);
        sortIndex = pdt.sortIndex;
        options = pdt.options;
        visible = pdt.visible;
        rowCount = pdt.rowCount;
        columnCount = pdt.columnCount;
        pos = FUtilities.CreateV3(pdt.pos);
        rot = FUtilities.CreateV3(pdt.rot);
        size = FUtilities.CreateV3(pdt.size);
        cells = new List<FSDrawedTableCell>();
        if (pdt.cells != null)
        {
            for (int a = 0; a < pdt.cells.Count; a++)
            {
                if (pdt.cells[a] != null)
                {
                    cells.Add(new FSDrawedTableCell(pdt.cells[a]));
                    if (!string.IsNullOrEmpty(cells[cells.Count - 1].contentLotId) && usedLots != null)
                        usedLots.Add(cells[cells.Count - 1].contentLotId);
                }
            }
        }
        columnsWidths = new List<float>();
        if (pdt.columnsWidths != null)
        {
            for (int a = 0; a < pdt.columnsWidths.Count; a++)
            {
                columnsWidths.Add(CUtility.ToFloat(pdt.columnsWidths[a]));
            }
        }
        rowsHeights = new List<float>();
        if (pdt.rowsHeights != null)
        {
            for (int a = 0; a < pdt.rowsHeights.Count; a++)
            {
                rowsHeights.Add(CUtility.ToFloat(pdt.rowsHeights[a]));
            }
        }
    }

    /// <summary>
    /// Always writes "cells", "columnsWidths" and "rowsHeights", as empty arrays when the lists are
    /// null. Each cell is serialized through FSDrawedTableCell.CreateHDrawedTableCell.
    /// </summary>
    public Hashtable CreateHDrawedTable()
    {
        ArrayList cs = new ArrayList();
        if (cells != null)
        {
            for (int a = 0; a < cells.Count; a++)
            {
                cs.Add(cells[a].CreateHDrawedTableCell());
            }
        }
        ArrayList cw = new ArrayList();
        if (columnsWidths != null)
        {
            for (int a = 0; a < columnsWidths.Count; a++)
            {
                cw.Add(columnsWidths[a]);
            }
        }
        ArrayList rh = new ArrayList();
        if (rowsHeights != null)
        {
            for (int a = 0; a < rowsHeights.Count; a++)
            {
                rh.Add(rowsHeights[a]);
            }
        }
        // Key names must match those read by the Hashtable constructor. Renaming one here alone
        // makes that value fall back to its default on the next load.
        Hashtable h = new Hashtable()
        {
            { "id", id },
            { "visible" , visible },
            { "borderColor", FUtilities.CreateHColor(borderColor) },
            { "borderThickness" , borderThickness },
            { "sortIndex" , sortIndex},
            { "options" , options },
            { "pos", FUtilities.CreateHVector3(pos) },
            { "rot" ,FUtilities.CreateHVector3(rot) },
            { "size",FUtilities.CreateHVector3(size)},
            { "cells" , cs},
            { "rowCount" , rowCount},
            { "columnCount" , columnCount },
            { "columnsWidths" , cw },
            { "rowsHeights" , rh},
            { "selectedCellCoords" , FUtilities.CreateHVector2(selectedCellCoords) },
        };
        return h;
    }

    /// <summary>
    /// Builds the P form. Widths, heights and borderThickness are narrowed to int through
    /// CUtility.ToInt because the P type stores them as int lists and int fields.
    /// </summary>
    public MainScene.PDrawedTable CreatePDrawedTable()
    {
        List<MainScene.PDrawedTableCell> cs = new List<MainScene.PDrawedTableCell>();
        if (cells != null)
        {
            for (int a = 0; a < cells.Count; a++)
            {
                cs.Add(cells[a].CreatePDrawedTableCell());
            }
        }
        List<int> cw = new List<int>();
        if(columnsWidths != null)
        {
            for(int a = 0; a < columnsWidths.Count; a++)
            {
                cw.Add(CUtility.ToInt(columnsWidths[a]));
            }
        }
        List<int> rh = new List<int>();
        if (rowsHeights != null)
        {
            for (int a = 0; a < rowsHeights.Count; a++)
            {
                rh.Add(CUtility.ToInt(rowsHeights[a]));
            }
        }
        MainScene.PDrawedTable pdt = new MainScene.PDrawedTable()
        {
            id = id,
            visible = visible,
            borderColor = FUtilities.CreatePColor(borderColor),
            borderThickness = CUtility.ToInt(borderThickness),
            sortIndex = sortIndex,
            options = options,
            pos = FUtilities.CreatePVector3(pos),
            rot = FUtilities.CreatePVector3(rot),
            size = FUtilities.CreatePVector3(size),
            cells = cs,
            rowCount = rowCount,
            columnCount = columnCount,
            columnsWidths = cw,
            rowsHeights = rh,
        };
        return pdt;
    }
}

[Serializable]
public class FSDrawedTableCell
{
    public int row;
    public int column;
    /// <summary>
    /// These initial values remain only when a constructor does not overwrite them. The P
    /// constructor keeps bgColor and fontColor when the source colors are null.
    /// </summary>
    public Color bgColor = Color.white;
    public bool visible = true;
    public Color fontColor = Color.black;
    public int fontSize = 14;
    public int margin;
    public TableCell.ContentType contentType = TableCell.ContentType.Text;
    public string contentLotId = null;
    public TMPro.TextAlignmentOptions contentAlign;
    public string contentText = string.Empty;
    public bool contentLot3dView = false;

    public FSDrawedTableCell() { }

    /// <summary>
    /// Every key has a default, but fontSize falls back to 0, not to the 14 used by the field
    /// initializer. contentLotId falls back to null, so such cells add nothing to a table's
    /// usedLots.
    /// </summary>
    public FSDrawedTableCell(Hashtable h)
    {
        row = CUtility.TryGetInt(h, "row", 0);
        column = CUtility.TryGetInt(h, "column", 0);
        bgColor = CUtility.TryGetColor(h, "bgColor", Color.white);
        visible = CUtility.TryGetBool(h, "visible", true);
        fontColor = CUtility.TryGetColor(h, "fontColor", Color.black);
        fontSize = CUtility.TryGetInt(h, "fontSize", 0);
        // Enum values travel as plain ints. The cast accepts any int without a range check, so
        // unknown values pass through unchanged.
        contentAlign = (TMPro.TextAlignmentOptions)CUtility.TryGetInt(h, "contentAlign", 0);
        margin = CUtility.TryGetInt(h, "margin", 0);
        contentType = (TableCell.ContentType)CUtility.TryGetInt(h, "contentType", 0);
        contentLotId = CUtility.TryGetString(h, "contentLotId", null);
        contentText = CUtility.TryGetString(h, "contentText", string.Empty);
        contentLot3dView = CUtility.TryGetBool(h, "contentLot3dView", false);
    }

    /// <summary>
    /// bgColor and fontColor are converted only when present; otherwise the white and black
    /// initializers stay in place.
    /// </summary>
    public FSDrawedTableCell(MainScene.PDrawedTableCell h)
    {
        row = h.row;
        column = h.column;
        if (h.bgColor != null)
        {
            bgColor = FUtilities.CreateUColor(h.bgColor);
        }
        visible = h.visible;
        if (h.fontColor != null)
        {
            fontColor = FUtilities.CreateUColor(h.fontColor);
        }
        fontSize = h.fontSize;
        contentAlign = (TMPro.TextAlignmentOptions)h.contentAlign;
        margin = h.margin;
        contentType = (TableCell.ContentType)h.contentType;
        contentLotId = h.contentLotId;
        contentText = h.contentText;
        contentLot3dView = h.contentLot3dView;
    }

    /// <summary>
    /// Enums are written as their int values so the Hashtable constructor can cast them back.
    /// </summary>
    public Hashtable CreateHDrawedTableCell()
    {
        Hashtable h = new Hashtable()
        {
            { "row" , row },
            { "column" , column },
            { "bgColor" , FUtilities.CreateHColor(bgColor) },
            { "visible" , visible },
            { "fontColor" , FUtilities.CreateHColor(fontColor) },
            { "fontSize" , fontSize },
            { "contentAlign" , (int)contentAlign },
            { "margin", margin },
            { "contentType",(int)contentType },
            {"contentLotId", contentLotId },
            {"contentText",contentText },
            {"contentLot3dView",contentLot3dView }
        };
        return h;
    }

    public MainScene.PDrawedTableCell CreatePDrawedTableCell()
    {
        MainScene.PDrawedTableCell pdtc = new MainScene.PDrawedTableCell()
        {
            row = row,
            column = column,
            bgColor = FUtilities.CreatePColor(bgColor),
            visible = visible,
            fontColor = FUtilities.CreatePColor(fontColor),
            fontSize = fontSize,
            margin = margin,
            contentType = (int)contentType,
            contentLotId = contentLotId,
            contentAlign = (int)contentAlign,
            contentText = contentText,
            contentLot3dView = contentLot3dView
        };
        return pdtc;
    }
}

/// <summary>
/// Environment settings with their own surface colors. Both constructors return early on null input
/// and leave every field at its type default.
/// </summary>
public class FSEnvironment
{
    public float altitude;
    public float angle;
    public float height;
    public float h_off;
    public float h_scale;
    public float v_off;
    public float v_scale;
    public float scale;
    public float rotation;
    public float radius;
    public bool hidden;
    public bool isold;
    public string url;
    public string options;
    public string caption;
    public int type;
    public int id;
    public List<FSSurface> colors;
    public Vector3 position;
    public FSEnvironment() { }
    /// <summary>
    /// Reads the P form through CUtility.ToFloat and records each surface's lot id into usedMatLots
    /// with AddIfNotContains. The lot is read from the source PSurface, not from the new FSSurface.
    /// </summary>
    public FSEnvironment(MainScene.PEnvironment env, ref List<string> usedMatLots)
    {
        if (env == null)
            return;
        altitude = CUtility.ToFloat(env.altitude);
        angle = CUtility.ToFloat(env.angle);
        height = CUtility.ToFloat(env.height);
        hidden = env.hidden;
        isold = env.isold;
        h_off = CUtility.ToFloat(env.h_off);
        h_scale = CUtility.ToFloat(env.h_scale);
        radius = CUtility.ToFloat(env.radius);
        rotation = CUtility.ToFloat(env.rotation);
        scale = CUtility.ToFloat(env.scale);
        type = env.type;
        id = env.id;
        url = env.url;
        v_off = CUtility.ToFloat(env.v_off);
        v_scale = CUtility.ToFloat(env.v_scale);
        options = env.options;
        caption = env.caption;
        position = FUtilities.CreateV3(env.position);
        if(env.colors != null)
        {
            colors = new List<FSSurface>();
            for(int a = 0;  a < env.colors.Count; a++)
            {
                colors.Add(new FSSurface(env.colors[a]));
                if(env.colors[a].lot != null && usedMatLots != null)
                {
                    usedMatLots.AddIfNotContains(env.colors[a].lot.id);
                }
            }
        }
    }

    /// <summary>
    /// Hashtable defaults when a key is missing: angle 180, height 50, radius 100, scale 100,
    /// h_scale and v_scale 1, and type 1.
    /// </summary>
    public FSEnvironment(Hashtable h, ref List<string> usedMatLots)
    {
        if (h == null)
            return;
        altitude = CUtility.TryGetFloat(h, "altitude", 0);
        angle = CUtility.TryGetFloat(h, "angle", 180);
        height = CUtility.TryGetFloat(h, "height", 50);
        hidden = CUtility.TryGetBool(h, "hidden", false);
        isold = CUtility.TryGetBool(h, "isold", false);
        h_off = CUtility.TryGetFloat(h, "h_off", 0);
        h_scale = CUtility.TryGetFloat(h, "h_scale", 1);
        radius = CUtility.TryGetFloat(h, "radius", 100);
        rotation = CUtility.TryGetFloat(h, "rotation", 0);
        scale = CUtility.TryGetFloat(h, "scale", 100);
        type = CUtility.TryGetInt(h, "type", 1);
        id = CUtility.TryGetInt(h, "id", 0);
        url = CUtility.TryGetString(h, "url", "");
        v_off = CUtility.TryGetFloat(h, "v_off", 0);
        v_scale = CUtility.TryGetFloat(h, "v_scale", 1);
        options = CUtility.TryGetString(h, "options", "");
        caption = CUtility.TryGetString(h, "caption", "");
        position = CUtility.TryGetVector3(h, "position", Vector3.zero);
        // colors is created only when "colors" holds an array, so a non-array value leaves colors
        // null. In FSDoor the same situation gives an empty list.
        if (h.ContainsKey("colors"))
        {
            ArrayList colors_arr = CUtility.TryGetArray(h, "colors");
            if (colors_arr != null)
            {
                colors = new List<FSSurface>();
                for (int a = 0; a < colors_arr.Count; a++)
                {
                    Hashtable hh = colors_arr[a] as Hashtable;
                    if (hh != null)
                    {
                        FSSurface n_surf = new FSSurface(hh);
                        if (n_surf != null)
                        {
                            colors.Add(n_surf);
                            if(n_surf.lot != null && usedMatLots != null)
                            {
                                usedMatLots.AddIfNotContains(n_surf.lot.id);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes the same keys the Hashtable constructor reads. "colors" is omitted when colors is
    /// null, and on reload colors then stays null.
    /// </summary>
    public Hashtable GetHEnvironment()
    {
        Hashtable h = new Hashtable();
        h.Add("altitude", altitude);
        h.Add("angle", angle);
        h.Add("height", height);
        h.Add("hidden", hidden);
        h.Add("isold", isold);
        h.Add("h_off", h_off);
        h.Add("h_scale", h_scale);
        h.Add("radius", radius);
        h.Add("rotation", rotation);
        h.Add("scale", scale);
        h.Add("type", type);
        h.Add("id", id);
        h.Add("url", url);
        h.Add("v_off", v_off);
        h.Add("v_scale", v_scale);
        h.Add("options", options);
        h.Add("caption", caption);
        h.Add("position", FUtilities.CreateHVector3(position));
        if(colors != null)
        {
            ArrayList cl = new ArrayList();
            for(int a = 0; a < colors.Count; a++)
            {
                cl.Add(colors[a].GetHSurface());
            }
            h.Add("colors", cl);
        }
        return h;
    }

    /// <summary>
    /// Every float is narrowed back through CUtility.ToInt, the counterpart of the ToFloat calls in
    /// the P constructor. The P form therefore holds whatever ToInt produces for these values.
    /// </summary>
    public MainScene.PEnvironment GetPEnvironment()
    {
        MainScene.PEnvironment h = new MainScene.PEnvironment();
        h.altitude = CUtility.ToInt(altitude);
        h.angle = CUtility.ToInt(angle);
        h.height = CUtility.ToInt(height);
        h.hidden = hidden;
        h.h_off = CUtility.ToInt(h_off);
        h.h_scale = CUtility.ToInt(h_scale);
        h.radius = CUtility.ToInt(radius);
        h.rotation = CUtility.ToInt(rotation);
        h.scale = CUtility.ToInt(scale);
        h.type = type;
        h.id = id;
        h.url = url;
        h.v_off = CUtility.ToInt(v_off);
        h.v_scale = CUtility.ToInt(v_scale);
        h.options = options;
        h.caption = caption;
        h.position = FUtilities.CreatePVector3(position);
        h.isold = isold;
        if(colors != null)
        {
            h.colors = new List<MainScene.PSurface>();
            for(int a = 0; a < colors.Count; a++)
            {
                h.colors.Add(colors[a].GetPSurface());
            }
        }
        return h;
    }
}

/// <summary>
/// A flat 2D shape with no nested lists and no lot bookkeeping.
/// </summary>
[System.Serializable]
public class FSFigure2D
{
    public int id;
    public Color fillColor, lineColor;
    public int type, lineType;
    public int sortIndex;
    public float lineWidth, width, height, angle;
    public Vector3 position;
    public string options;
    public FSFigure2D() { }
    /// <summary>
    /// Uses IntToFloat, like FSDoor, and CreatePFigure2D reverses it with FloatToInt. The P field
    /// is named pos while this class uses position.
    /// </summary>
    public FSFigure2D(MainScene.PFigure2D _p)
    {
        id = _p.id;
        fillColor = FUtilities.CreateUColor(_p.fillColor);
        lineColor = FUtilities.CreateUColor(_p.lineColor);
        lineType = _p.lineType;
        type = _p.type;
        sortIndex = _p.sortIndex;
        lineWidth = CUtility.IntToFloat(_p.lineWidth);
        width = CUtility.IntToFloat(_p.width);
        height = CUtility.IntToFloat(_p.height);
        position = FUtilities.CreateV3(_p.pos);
        angle = CUtility.IntToFloat(_p.angle);
        options = _p.options;
    }
    public MainScene.PFigure2D CreatePFigure2D()
    {
        MainScene.PFigure2D _p = new MainScene.PFigure2D()
        {
            id = id,
            fillColor = FUtilities.CreatePColor(fillColor),
            lineColor = FUtilities.CreatePColor(lineColor),
            type = type,
            lineType = lineType,
            lineWidth = CUtility.FloatToInt(lineWidth),
            width = CUtility.FloatToInt(width),
            height = CUtility.FloatToInt(height),
            sortIndex = sortIndex,
            pos = FUtilities.CreatePVector3(position),
            angle = CUtility.FloatToInt(angle),
            options = options
        };
        return _p;
    }
    /// <summary>
    /// lineWidth, width, height and angle each default to 2 when absent. Colors and position come
    /// from FUtilities on the nested hash, or on whatever TryGetHash returns for a missing key.
    /// </summary>
    public FSFigure2D (Hashtable _d)
    {
        id = CUtility.TryGetInt(_d, "id", 0);
        fillColor = FUtilities.CreateUColor(CUtility.TryGetHash(_d, "fillColor"));
        lineColor = FUtilities.CreateUColor(CUtility.TryGetHash(_d, "lineColor"));
        type = CUtility.TryGetInt(_d, "type", 0);
        lineType = CUtility.TryGetInt(_d, "lineType", 0);
        lineWidth = CUtility.TryGetFloat(_d, "lineWidth", 2);
        sortIndex = CUtility.TryGetInt(_d, "sortIndex", 0);
        width = CUtility.TryGetFloat(_d, "width", 2);
        height = CUtility.TryGetFloat(_d, "height", 2);
        position = FUtilities.CreateV3(CUtility.TryGetHash(_d, "pos"));
        angle = CUtility.TryGetFloat(_d, "angle", 2);
        options = CUtility.TryGetString(_d, "options", "");
    }
    /// <summary>
    /// The "pos" key and the other key names must stay equal to those read in the Hashtable
    /// constructor.
    /// </summary>
    public Hashtable CreateHFigure2D()
    {
        Hashtable _h = new Hashtable()
        {
            { "id" , id},
            { "fillColor" , FUtilities.CreateHColor(fillColor) },
            { "lineColor",FUtilities.CreateHColor(lineColor)  },
            { "type", type},
            { "lineType" ,lineType},
            { "sortIndex" ,sortIndex },
            { "lineWidth" , lineWidth},
            { "width",width},
            { "height",height},
            { "pos",FUtilities.CreateHVector3(position) },
            { "angle" ,angle},
            { "options" , options}
        };
        return _h;
    }
}
