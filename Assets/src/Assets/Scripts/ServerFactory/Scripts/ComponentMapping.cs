/*
 * Plain serializable data types: ComponentMapping holds colour and texture mapping overrides for a
 * material, and brand with its element list mirrors catalog brand records, all of whose fields
 * except elements are strings.
 */
using System;
using UnityEngine;

[Serializable]
public class ComponentMapping
{
    public bool overrideScale;
    public Color color = Color.white;
    public Vector2 scale = Vector2.one;
    public Vector2 offset = Vector2.zero;
    public float angle;
    public Texture sourceTexture;
    public string matProps = "";
    /// <summary>
    /// True only when there is no override flag and colour, scale and offset match their defaults
    /// under EqualsAp. Angle must be exactly 0 and matProps exactly empty. sourceTexture is not
    /// checked.
    /// </summary>
    public bool IsDefault
    {
        get
        {
            if (overrideScale) return false;
            if (!color.EqualsAp(Color.white)) return false;
            if (!scale.EqualsAp(Vector2.one)) return false;
            if (!offset.EqualsAp(Vector2.zero)) return false;
            if (angle != 0) return false;
            if (matProps != "") return false;
            return true;
        }
    }
    public ComponentMapping()
    {
    }

    public ComponentMapping(FSMatMod mod)
    {
        // Anything built from an FSMatMod is marked as overriding, so IsDefault is always false
        // for it.
        overrideScale = true;
        color = mod.GetColor();
        scale = mod.textureScale;
        offset = mod.textureOffset;
        angle = mod.mapingRotate;
        matProps = mod.props;
    }
}

[Serializable]
public class brand
{
    public string id;
    public string name;
    public string www;
    public string logo;
    public string description;
    public System.Collections.Generic.List<element> elements;
}

public class element
{
    public int id;
    public string name;
    public string alias;
    public string file;
    public string fileRender;
    public string fileWeb;
    public string fileWebgl;
    public string fileIos;
    public string fileAndroid;
    public string fileSource;
    public string elements;
    public string preview;
    public string article;
    public string filters;
    public string additional;
}
