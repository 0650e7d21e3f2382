/*
 * Couples a Lot with an optional MatMod and an area, and flags whether the material type is
 * unsupported. The flag comes from the static UnsupportedValidator applied to the mod's props,
 * else the lot's props, else an empty string. Only the constructors that take arguments, Clone and
 * explicit UpdateUnsupportedStatus calls recompute it; with no validator set, the flag keeps its
 * previous value.
 */
using System;
using UnityEngine;

public class MatModContainer
{
    public static Func<string, bool> UnsupportedValidator = null;

    public Lot          lot;
    public MatMod       mod;
    public float        area;

    public bool IsMaterialTypeUnsupported { get; private set; }

    /// <summary>
    /// Size is the reciprocal of the mod's texture scale, so scale (0.5, 0.25) gives (2, 4); with
    /// no mod it falls back to the lot's size, or zero when there is no lot either.
    /// </summary>
    public Vector2 Size {
        get {
            if (this.mod == null)
            {
                if (this.lot == null)
                    return Vector2.zero;
                return this.lot.size;
            }
            return new Vector2(1f / this.mod.textureScale.x, 1f / this.mod.textureScale.y);
        }
    }

    public MatModContainer()
    {
        this.lot = null;
        this.mod = null;
    }

    public MatModContainer(Lot _lot)
    {
        this.lot = _lot;
        this.mod = null;
        this.UpdateUnsupportedStatus();
    }

    public MatModContainer(MatMod _mod)
    {
        this.mod = _mod;
        this.lot = null;
        this.UpdateUnsupportedStatus();
    }

    public MatModContainer(Lot _lot, MatMod _mod)
    {
        this.mod = _mod;
        this.lot = _lot;
        this.UpdateUnsupportedStatus();
    }

    /// <summary>
    /// Creates a copy of this matModContainer with a cloned mod
    /// </summary>
    public MatModContainer Clone()
    {
        // The copy shares the same Lot but gets its own clone of the mod; area is not copied and
        // stays 0.
        MatModContainer copy = new MatModContainer(this.lot);
        
        if (mod != null)
        {
            copy.mod = this.mod.Clone();
        }

        copy.UpdateUnsupportedStatus();
        return copy;
    }

    public void UpdateUnsupportedStatus()
    {
        if (UnsupportedValidator != null)
        {
            this.IsMaterialTypeUnsupported = UnsupportedValidator(GetRelevantProperties());
        }
    }

    public string GetRelevantProperties()
    {
        string retProps = string.Empty;

        if (mod != null && !string.IsNullOrEmpty(mod.props))
        {
            retProps = mod.props;
        } else if (lot != null && !string.IsNullOrEmpty(lot.props))
        {
            retProps = lot.props;
        }

        return retProps;
    }

    public override string ToString()
    {
        return string.Format("Lot: {0}, mod: {1}, area: {2}", this.lot, this.mod, this.area);
    }

}
