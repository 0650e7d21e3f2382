/*
 * Describes a dimension line between two FSPolyLinePoint endpoints, with font and line colors,
 * endpoint type ints, font size, sort index, unit and flip flags, indent and an options string. It
 * converts the line to and from a MainScene.PDimensionLine and a Hashtable. Each endpoint converts
 * itself through its own FSPolyLinePoint constructors and getters.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class FSDimensionLine
{
    public int id;
    public FSPolyLinePoint p1, p2;
    public Color fontColor, lineColor;
    public int p1Type, p2Type;
    public string options;
    public int fontSize;
    public int sortIndex;
    public bool showUnits, flipText;
    public float indent;

    public FSDimensionLine() { }

    public FSDimensionLine(MainScene.PDimensionLine _p)
    {
        id = _p.id;
        p1 = new FSPolyLinePoint(_p.p1);
        p2 = new FSPolyLinePoint(_p.p2);
        fontColor = FUtilities.CreateUColor(_p.fontColor);
        lineColor = FUtilities.CreateUColor(_p.lineColor);
        fontSize = _p.fontSize;
        p1Type = _p.p1Type;
        p2Type = _p.p2Type;
        showUnits = _p.showUnits;
        flipText = _p.flipText;
        // indent arrives through CUtility.ToFloat and is written back with CUtility.ToInt in
        // CreatePDimLine, while the Hashtable keeps it as a float.
        indent = CUtility.ToFloat(_p.indent);
        sortIndex = _p.sortIndex;
        options = _p.options;
    }

    public FSDimensionLine(Hashtable _d)
    {
        id = CUtility.TryGetInt(_d, "id", 0);
        p1 = new FSPolyLinePoint(CUtility.TryGetHash(_d, "p1"));
        p2 = new FSPolyLinePoint(CUtility.TryGetHash(_d, "p2"));
        fontColor = FUtilities.CreateUColor(CUtility.TryGetHash(_d, "fontColor"));
        lineColor = FUtilities.CreateUColor(CUtility.TryGetHash(_d, "lineColor"));
        // Missing keys fall back to fontSize 12, zero for the other ints and indent, false for the
        // flags and an empty options string.
        p1Type = CUtility.TryGetInt(_d, "p1Type", 0);
        p2Type = CUtility.TryGetInt(_d, "p2Type", 0);
        fontSize = CUtility.TryGetInt(_d, "fontSize", 12);
        showUnits = CUtility.TryGetBool(_d, "showUnits", false);
        flipText = CUtility.TryGetBool(_d, "flipText", false);
        indent = CUtility.TryGetFloat(_d, "indent", 0f);
        sortIndex = CUtility.TryGetInt(_d, "sortIndex", 0);
        options = CUtility.TryGetString(_d, "options", "");
    }

    /// <summary>
    /// Both writers call a method on p1 and p2, so the endpoints must be set first, and a
    /// default-constructed line leaves them null.
    /// </summary>
    public Hashtable CreateHDimLine()
    {
        Hashtable d = new Hashtable();
        d.Add("id", id);
        d.Add("p1", p1.GetHPolyLinePoint());
        d.Add("p2", p2.GetHPolyLinePoint());
        d.Add("fontColor", FUtilities.CreateHColor(fontColor));
        d.Add("lineColor", FUtilities.CreateHColor(lineColor));
        d.Add("p1Type", p1Type);
        d.Add("p2Type", p2Type);
        d.Add("fontSize", fontSize);
        d.Add("showUnits", showUnits);
        d.Add("flipText", flipText);
        d.Add("indent", indent);
        d.Add("sortIndex", sortIndex);
        d.Add("options", options);
        return d;
    }

    public MainScene.PDimensionLine CreatePDimLine()
    {
        MainScene.PDimensionLine d = new MainScene.PDimensionLine();
        d.id = id;
        d.p1 = p1.GetPPolyLinePoint();
        d.p2 = p2.GetPPolyLinePoint();
        d.fontColor = FUtilities.CreatePColor(fontColor);
        d.lineColor = FUtilities.CreatePColor(lineColor);
        d.fontSize = fontSize;
        d.p1Type = p1Type;
        d.p2Type = p2Type;
        d.showUnits = showUnits;
        d.flipText = flipText;
        d.indent = CUtility.ToInt(indent);
        d.sortIndex = sortIndex;
        d.options = options;
        return d;
    }
}
