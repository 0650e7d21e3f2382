/*
 * Abstract handle for a selectable object material: subclasses keep its colour, lot, props, tiling
 * size and offset, and supply highlight, unhighlight and delete behaviour. This base class derives
 * only the display texture and an opaque UI colour.
 */
using UnityEngine;

public abstract class BaseObjMaterial
{
    public abstract Color Color { get; set; }
    public abstract Lot Lot { get; set; }
    public abstract string Props { get; set; }
    public abstract Vector2 Size { get; set; }
    public abstract Vector2 Offset { get; set; }
    public abstract string MeshId { get; }
    public abstract bool IsUnsupportedType { get; }
    public abstract string Caption { get; }
    public abstract string Area { get; }

    /// <summary>
    /// Prefers the lot's preview image and falls back to its source texture. It returns null when
    /// Lot is null.
    /// </summary>
    public virtual Texture Texture
    {
        get
        {
            if (Lot?.previewImage != null)
            {
                return Lot?.previewImage;
            }
            return Lot?.sourceTexture;
        }
    }

    /// <summary>
    /// Copies only RGB, so the three-argument Color constructor gives alpha 1 and the UI swatch
    /// stays opaque even for transparent materials.
    /// </summary>
    public Color UIColor => new Color(this.Color.r, this.Color.g, this.Color.b);
    public abstract ChangeMatContainer CMC { get; }

    public abstract void Hightlight();
    public abstract void Dislight();
    public abstract bool Delete();
}
