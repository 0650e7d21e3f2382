/*
 * A serializable set of material overrides: colors keyed by shader property name, texture scale
 * and offset, mapping rotation and a props string. A MatMod can be built from a Material or
 * MaterialContainer by reading "_Color" and "_Color1" to "_Color8", and it can be copied, cloned,
 * compared field by field and printed. AddColor keeps one entry per property name.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Rendering;

[Serializable]
public class MatMod
{
    public List<ColorSet> colorSets;
    /// <summary>
    /// Returns the entry for "_Color", or white when there is no list or no such entry.
    /// </summary>
    public Color color { get {
            if(colorSets == null)
            {
                return Color.white;
            }
            for(int i = 0; i < colorSets.Count; i++)
            {
                if (colorSets[i].propertyName.Equals("_Color"))
                {
                    return colorSets[i].color;
                }
            }
            return Color.white;
        } }
    public Vector2 textureScale = Vector2.zero;
    public Vector2 textureOffset = Vector2.zero;
    public float mapingRotate;
    public string props;
    public Texture overrideTexture;
    public bool textureSetuped;

    public MatMod()
    {
    }

    public MatMod(Color col, Vector2 texSc, float mRot, string sProp)
    {
        AddColor(col);
        textureScale = texSc;
        mapingRotate = mRot;
        props = sProp;
    }

    public MatMod(List<ColorSet> cols, Vector2 texSc, float mRot, string sProp)
    {
        colorSets = cols;
        textureScale = texSc;
        mapingRotate = mRot;
        props = sProp;
    }

    public MatMod(List<ColorSet> cols, Vector2 texSc, Vector2 texOf, float mRot, string sProp)
    {
        colorSets = cols;
        textureScale = texSc;
        textureOffset = texOf;
        mapingRotate = mRot;
        props = sProp;
    }

    /// <summary>
    /// Unlike the field defaults, this constructor sets the offset to Vector2.one and the scale to
    /// Vector2.one.
    /// </summary>
    public MatMod(Color col)
    {
        AddColor(col);
        textureScale = Vector2.one;
        textureOffset = Vector2.one;
        mapingRotate = 0f;
        props = string.Empty;
    }

    /// <summary>
    /// Each color entry is rebuilt as a new ColorSet, so the copy has its own list; overrideTexture
    /// and textureSetuped keep their defaults.
    /// </summary>
    public MatMod(MatMod _m)
    {
        colorSets = new List<ColorSet>();
        for(int i = 0; _m.colorSets != null && i < _m.colorSets.Count; i++)
        {
            colorSets.Add(new ColorSet(_m.colorSets[i].color, _m.colorSets[i].propertyName));
        }
        textureScale = _m.textureScale;
        textureOffset = _m.textureOffset;
        mapingRotate = _m.mapingRotate;
        props = _m.props;
    }

    public MatMod(Material mat)
    {
        // A null material leaves every field at its default, including a null colorSets.
        if(mat == null)
        {
            return;
        }
        colorSets = new List<ColorSet>();
        // i 0 gives "_Color" and 1 to 8 give "_Color1" to "_Color8"; only properties the material
        // has are added.
        for(int i = 0; i < 9; i++)
        {
            string propertyName = "_Color" + (i == 0 ? (""):(i.ToString()));
            if (mat.HasProperty(propertyName))
            {
                colorSets.Add(new ColorSet( mat.GetColor(propertyName), propertyName));
            }
        }
        textureScale = MaterialsManager.GetMaterialScale(mat, "_MainTex");
        // When there is no "_MainTex", the offset is set to Vector2.one rather than zero.
        textureOffset = mat.HasProperty("_MainTex") ? mat.mainTextureOffset : Vector2.one;
        mapingRotate = MaterialsManager.GetMaterialAngle(mat);
        props = MaterialsManager.GetMaterialProp(mat);
        textureSetuped = mat.mainTexture != null;
    }

    /// <summary>
    /// This reads the same properties as the Material constructor, but from a MaterialContainer.
    /// </summary>
    public MatMod(MaterialContainer mat)
    {
        if (mat == null)
        {
            return;
        }
        colorSets = new List<ColorSet>();
        for (int i = 0; i < 9; i++)
        {
            string propertyName = "_Color" + (i == 0 ? ("") : (i.ToString()));
            if (mat.HasProperty(propertyName))
            {
                colorSets.Add(new ColorSet(mat.GetColor(propertyName), propertyName));
            }
        }
        textureScale = MaterialsManager.GetMaterialScale(mat, "_MainTex");
        textureOffset = mat.HasProperty("_MainTex") ? mat.mainTextureOffset : Vector2.one;
        mapingRotate = MaterialsManager.GetMaterialAngle(mat);
        props = MaterialsManager.GetMaterialProp(mat);
        textureSetuped = mat.mainTexture != null;
    }

    public void AddColor(Color col)
    {
        AddColor("_Color", col);
    }

    /// <summary>
    /// An entry with the same property name is replaced in place; otherwise the color is appended,
    /// so names do not repeat.
    /// </summary>
    public void AddColor(string propName, Color col)
    {
        if (colorSets == null)
        {
            colorSets = new List<ColorSet>();
        }
        for (int i = 0; i < colorSets.Count; i++)
        {
            if (colorSets[i].propertyName.Equals(propName))
            {
                colorSets[i] = new ColorSet(col, propName);
                return;
            }
        }
        colorSets.Add(new ColorSet(col, propName));
    }

    public MatMod Clone()
    {
        // Passing null and then adding each color through AddColor gives the clone its own list
        // and collapses any repeated names into one entry.
        MatMod mM = new MatMod(null, textureScale, textureOffset, mapingRotate, props);
        if (colorSets != null)
        {
            for (int i = 0; i < colorSets.Count; i++)
            {
                mM.AddColor(colorSets[i].propertyName, colorSets[i].color);
            }
        }
        return mM;
    }

    /// <summary>
    /// Scalars are compared exactly, a null color list counts as empty, and color entries are
    /// compared pairwise in order, so the same colors in a different order count as unequal.
    /// overrideTexture and textureSetuped are not compared.
    /// </summary>
    public bool EqualsTo(MatMod m)
    {
        if (m == null)
        {
            return false;
        }
        if(this.mapingRotate != m.mapingRotate)
        {
            return false;
        }
        if (this.textureScale != m.textureScale)
        {
            return false;
        }
        if (this.textureOffset != m.textureOffset)
        {
            return false;
        }
        if (!string.Equals(this.props, m.props))
        {
            return false;
        }
        if ((this.colorSets == null ? 0 : this.colorSets.Count) != (m.colorSets == null ? 0 : m.colorSets.Count))
        {
            return false;
        }
        for (int i = 0; colorSets != null && i < colorSets.Count; i++)
        {
            if (!this.colorSets[i].EqualsTo(m.colorSets[i]))
            {
                return false;
            }
        }
        return true;
    }

    public override string ToString()
    {
        // color here prints only the "_Color" entry, or white when it is missing.
        return string.Format("props: {0}, color: {1}, rotate: {2}", props, color, mapingRotate);
    }
}
