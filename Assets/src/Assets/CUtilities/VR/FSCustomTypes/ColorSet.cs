/*
 * Pairs a Unity Color with a property name and converts the pair to and from a MainScene.PColorSet
 * and a Hashtable keyed "color" and "propName". The Temperature property reads and writes the
 * color through ColorHelper.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class ColorSet
{

    public Color color;
    public string propertyName;

    // Constructors
    public ColorSet() { }

    public ColorSet(Color col, string prop)
    {
        this.color = col; this.propertyName = prop;
    }

    public ColorSet(MainScene.PColorSet _p)
    {
        color = FUtilities.CreateUColor(_p.color);
        propertyName = _p.propName;
    }

    public MainScene.PColorSet CreatePcolorSet()
    {
        MainScene.PColorSet colorSet = new MainScene.PColorSet();
        colorSet.color = FUtilities.CreatePColor(color);
        colorSet.propName = propertyName;

        return colorSet;
    }

    /// <summary>
    /// A missing "propName" key falls back to an empty name rather than null.
    /// </summary>
    public ColorSet(Hashtable hColorSet)
    {
        color = FUtilities.CreateUColor(CUtility.TryGetHash(hColorSet, "color"));
        propertyName = CUtility.TryGetString(hColorSet, "propName", "");
    }

    public Hashtable CreateHcolorSet()
    {
        Hashtable hColorSet = new Hashtable();
        hColorSet.Add("color", FUtilities.CreateHColor(this.color));
        hColorSet.Add("propName", propertyName);

        return hColorSet;
    }

    // Methods
    public bool EqualsTo(ColorSet s)
    {
        if (s == null) return false;

        if (this.color != s.color) return false;
        if (!this.propertyName.Equals(s.propertyName)) return false;

        return true;
    }

    /// <summary>
    /// The getter recomputes the value from the current color each time, and the setter replaces
    /// the whole color with the ColorHelper result.
    /// </summary>
    public int Temperature
    {
        get => ColorHelper.TempFromRGB(color);
        set => color = ColorHelper.RGBFromTemp(value);
    }
}
