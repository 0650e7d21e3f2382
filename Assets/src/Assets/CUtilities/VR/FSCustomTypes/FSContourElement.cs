/*
 * Describes a contour element, made of a 2D point outline, surfaces, size, orientations, type, lot
 * id, position, rotation and wall id, and converts it to and from a MainScene.PContour and a
 * Hashtable. Both loaders either take points as stored or, for a source not marked modern, rescale
 * them from a 0..255 grid by the element's width and height. That is why width and height are read
 * before the points. Both writers mark their output as modern because the points they write are
 * already rescaled. Lot ids of surfaces that have a lot are added to the caller's usedMatLots once
 * each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FSContourElement
{

    public List<Vector2> points;
    public List<FSSurface> colors;
    public float length, v_orientation, h_orientation;
    public int controlId;
    public string options;
    public ContourType type = ContourType.OnRoom;
    public float width = 1.0F, height = 1.0F;
    public bool includeToPlan;

    public string lotid = "";

    public Vector3 ccPos = Vector3.one;
    public Vector3 ccRot = Vector3.one;

    public int wallId = -1;

    /// <summary>
    /// Sets width 3, height 2 and length 2 in place of the field initializers, and starts with an
    /// empty point list while colors stays null.
    /// </summary>
    public FSContourElement()
    {
        points = new List<Vector2>();
        width = 3.0F;
        height = 2.0F;
        length = 2.0F;
        type = ContourType.OnRoom;
    }

    public FSContourElement(MainScene.PContour _c, ref List<string> usedObjLots, ref List<string> usedMatLots)
    {
        // Size fields arrive through CUtility.IntToFloat, and CreatePCont writes them back with
        // CUtility.FloatToInt.
        width = CUtility.IntToFloat(_c.width);
        height = CUtility.IntToFloat(_c.height);
        if (_c.points != null)
        {
            points = new List<Vector2>();
            for (int i = 0; i < _c.points.Count; i++)
            {

                if (_c.modern)
                {
                    points.Add(FUtilities.CreateV2(_c.points[i]));
                }
                else
                {
                    Vector2 point = FUtilities.CreateV2(_c.points[i]);
                    // The legacy rescale computes x / 255 * width * 10 - 5. With width 1, x = 0
                    // maps to -5, 127.5 to 0 and 255 to 5. With width 2, x = 255 maps to 15. The y
                    // axis uses height the same way.
                    point = new Vector2(((point.x / 255.0F) * width * 10.0F) - 5.0F, ((point.y / 255.0F) * height * 10.0F) - 5.0F);
                    points.Add(point);
                }
            }
        }
        if (_c.colors != null)
        {
            colors = new List<FSSurface>();
            for (int i = 0; i < _c.colors.Count; i++)
            {
                colors.Add(new FSSurface(_c.colors[i]));
                if (_c.colors[i].lot != null) FUtilities.AddIfNotContains(usedMatLots, _c.colors[i].lot.id);
            }
        }
        controlId = _c.controlId;
        v_orientation = CUtility.IntToFloat(_c.v_orientation);
        h_orientation = CUtility.IntToFloat(_c.h_orientation);
        // The cast is unchecked, so an int with no matching ContourType member is kept as it is.
        type = (ContourType)_c.type;
        length = CUtility.IntToFloat(_c.length);
        lotid = _c.lotid;
        ccPos = FUtilities.CreateV3(_c.pos);
        // pos and rot become ccPos and ccRot, and both writers store them back under the pos and
        // rot keys.
        ccRot = FUtilities.CreateV3(_c.rot);
        wallId = _c.wallId;
        includeToPlan = _c.includeToPlan;
        options = _c.options;
    }

    public FSContourElement(Hashtable _c, ref List<string> usedObjLots, ref List<string> usedMatLots)
    {
        width = CUtility.TryGetFloat(_c, "width", 0.0F);
        height = CUtility.TryGetFloat(_c, "height", 0.0F);

        ArrayList pointsArr = CUtility.TryGetArray(_c, "points");
        if (pointsArr != null)
        {
            points = new List<Vector2>();

            // A missing "modern" key counts as modern, so the points are then taken as stored.
            bool modern = CUtility.TryGetBool(_c, "modern", true);
            for (int i = 0; i < pointsArr.Count; i++)
            {
                if (modern)
                {
                    points.Add(FUtilities.CreateV2(pointsArr[i] as Hashtable));
                }
                else
                {
                    Vector2 point = FUtilities.CreateV2(pointsArr[i] as Hashtable);
                    point = new Vector2(((point.x / 255.0F) * width * 10.0F) - 5.0F, ((point.y / 255.0F) * height * 10.0F) - 5.0F);
                    points.Add(point);
                }
            }
        }

        ArrayList colorsArr = CUtility.TryGetArray(_c, "colors");
        if (colorsArr != null)
        {
            colors = new List<FSSurface>();
            for (int i = 0; i < colorsArr.Count; i++)
            {
                Hashtable singleColorHash = colorsArr[i] as Hashtable;
                // Entries of "colors" that are not Hashtables are skipped.
                if (singleColorHash != null)
                {
                    FSSurface surface = new FSSurface(singleColorHash);
                    if (surface != null)
                    {
                        colors.Add(surface);
                        if (surface.lot != null) FUtilities.AddIfNotContains(usedMatLots, surface.lot.id);
                    }
                }
            }
        }
        controlId = CUtility.TryGetInt(_c, "controlId", 0);
        v_orientation = CUtility.TryGetFloat(_c, "v_orientation", 0.0F);
        h_orientation = CUtility.TryGetFloat(_c, "h_orientation", 0.0F);
        type = (ContourType)CUtility.TryGetInt(_c, "type", 0);
        length = CUtility.TryGetFloat(_c, "length", 0.0F);
        lotid = CUtility.TryGetString(_c, "lotid", "");
        ccPos = FUtilities.CreateV3(CUtility.TryGetHash(_c, "pos"));
        ccRot = FUtilities.CreateV3(CUtility.TryGetHash(_c, "rot"));
        // Falls back to 0 when the key is missing, not to the -1 initializer.
        wallId = CUtility.TryGetInt(_c, "wallId", 0);
        includeToPlan = CUtility.TryGetBool(_c, "includeToPlan", false);
        options = CUtility.TryGetString(_c, "options", "");
    }

    /// <summary>
    /// Size and orientation values are converted with CUtility.FloatToInt, and the lists are
    /// rebuilt as new lists or left unset when null.
    /// </summary>
    public MainScene.PContour CreatePCont()
    {
        MainScene.PContour c = new MainScene.PContour();
        c.lotid = lotid;
        c.modern = true;
        c.height = CUtility.FloatToInt(height);
        c.width = CUtility.FloatToInt(width);
        c.length = CUtility.FloatToInt(length);
        c.h_orientation = CUtility.FloatToInt(h_orientation);
        c.v_orientation = CUtility.FloatToInt(v_orientation);
        c.type = (int)type;
        c.controlId = controlId;
        c.includeToPlan = includeToPlan;
        if (points != null)
        {
            c.points = new List<MainScene.PVector2>();
            for (int i = 0; i < points.Count; i++)
            {
                c.points.Add(FUtilities.CreatePVector2(points[i]));
            }
        }

        if (colors != null)
        {
            c.colors = new List<MainScene.PSurface>();
            for (int i = 0; i < colors.Count; i++)
            {
                c.colors.Add(colors[i].GetPSurface());
            }
        }

        c.pos = FUtilities.CreatePVector3(ccPos);
        c.rot = FUtilities.CreatePVector3(ccRot);
        c.wallId = wallId;
        c.options = options;
        return c;
    }

    /// <summary>
    /// Stores size and orientation as plain floats, unlike CreatePCont, and omits points or colors
    /// when the list is null.
    /// </summary>
    public Hashtable CreateHCont()
    {
        Hashtable c = new Hashtable();
        c.Add("lotid", lotid);
        c.Add("modern", true);
        c.Add("height", height);
        c.Add("width", width);
        c.Add("length", length);
        c.Add("h_orientation", h_orientation);
        c.Add("v_orientation", v_orientation);
        c.Add("type", (int)type);
        c.Add("controlId", controlId);
        c.Add("includeToPlan", includeToPlan);
        if (points != null)
        {
            ArrayList pointsArr = new ArrayList();
            for (int i = 0; i < points.Count; i++)
            {
                pointsArr.Add(FUtilities.CreateHVector2(points[i]));
            }
            c.Add("points", pointsArr);
        }
        if (colors != null)
        {
            ArrayList colorsArr = new ArrayList();
            for (int i = 0; i < colors.Count; i++)
            {
                colorsArr.Add(colors[i].GetHSurface());
            }
            c.Add("colors", colorsArr);
        }
        c.Add("pos", FUtilities.CreateHVector3(ccPos));
        c.Add("rot", FUtilities.CreateHVector3(ccRot));
        c.Add("wallId", wallId);
        c.Add("options", options);
        return c;
    }
}
