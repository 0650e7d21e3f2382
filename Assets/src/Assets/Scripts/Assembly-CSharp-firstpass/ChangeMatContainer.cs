using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// One surface (a MeshMatConfig of a MaterialSetter) as the material panels show and change it:
// its current material read into a MatMod, the lot set on it, its caption and area.
public class ChangeMatContainer
{
    public MeshMatConfig mmConfig;
    public bool overrideScale;
    public Lot setupedLot;
    public MatMod mod;
    public Material mat;
    public Texture tex;
    public Color mCol = Color.white;
    public MaterialType mType;
    public string cap = string.Empty;
    public string area_short = string.Empty;
    public List<ColorSet> colorsPropNames;

    // texture tiling and offset of the surface, and the texts they were last shown with
    public Vector2 size = Vector2.one;
    public Vector2 offset = Vector2.zero;
    public string sSX, sSY, sOX, sOY;

    private readonly bool isUnsupportedType;
    public bool IsUnsupportedType => isUnsupportedType;

    public ChangeMatContainer(MeshMatConfig _config, bool _overrideScale, bool _isUnsupportedType)
    {
        mmConfig = _config;
        overrideScale = _overrideScale;
        isUnsupportedType = _isUnsupportedType;
        // Without a config, every field keeps its default and mod stays null.
        if (mmConfig == null)
            return;

        setupedLot = mmConfig.setupedLot;
        mType = mmConfig.typeOfMat;
        // A translated captionKey wins over the plain caption.
        cap = string.IsNullOrEmpty(mmConfig.captionKey) ? mmConfig.caption : LanguageManager.GetTranslateWord(mmConfig.captionKey);

        if (mmConfig.mr == null)
            return;
        Material[] mats = mmConfig.mr.sharedMaterials;
        // An out-of-range matIndx leaves mat null, and the container stops here with no mod.
        if (mats != null && mmConfig.matIndx >= 0 && mmConfig.matIndx < mats.Length)
            mat = mats[mmConfig.matIndx];
        if (mat == null)
            return;

        mod = new MatMod(mat);
        // Guarantees at least one ColorSet, because the panels read colorsPropNames[0].
        // colorsPropNames is the same list as mod.colorSets, so edits through either show in both.
        if (mod.colorSets == null || mod.colorSets.Count == 0)
            mod.colorSets = new List<ColorSet> { new ColorSet(mat.HasProperty("_Color") ? mat.color : Color.white, "_Color") };
        colorsPropNames = mod.colorSets;
        mCol = mod.color;
        tex = mat.mainTexture;
        size = mod.textureScale;
        offset = mod.textureOffset;
        // These texts show percent values; see size_precent and offset_percent.
        sSX = size_precent.x.ToString("f1");
        sSY = size_precent.y.ToString("f1");
        sOX = offset_percent.x.ToString("f1");
        sOY = offset_percent.y.ToString("f1");

        MeshFilter mf = mmConfig.mr.GetComponent<MeshFilter>();
        if (mf != null && mf.sharedMesh != null)
        {
            // Shown only when positive. It is written with "." as the decimal separator whatever
            // the culture.
            float area = FUtilities.VolumeOfMesh(mf.sharedMesh, mmConfig.matIndx);
            if (area > 0f)
                area_short = area.ToString("0.##", CultureInfo.InvariantCulture);
        }
    }

    // size of one tile in percent of the lot's size (the inverse of the tiling)
    public Vector2 size_precent
    {
        get
        {
            // A koftile of 0 counts as 1. For example, a tiling of 2 with koftile 1 gives 50%, and
            // a tiling of 0 gives 100%.
            float k = mmConfig != null && mmConfig.koftile != 0f ? mmConfig.koftile : 1f;
            return new Vector2(size.x != 0f ? 100f / (size.x * k) : 100f, size.y != 0f ? 100f / (size.y * k) : 100f);
        }
    }

    /// <summary>
    /// An offset of 0.25 reads as 25.
    /// </summary>
    public Vector2 offset_percent => offset * 100f;

    public string rotate => mod != null ? mod.mapingRotate.ToString("0.##", CultureInfo.InvariantCulture) : "0";

    // the same material shown: the same lot (or none), texture, color and kind of surface
    public bool EqualsTo(ChangeMatContainer other)
    {
        if (other == null)
            return false;
        string lotId = setupedLot != null ? setupedLot.id : null;
        string otherLotId = other.setupedLot != null ? other.setupedLot.id : null;
        return lotId == otherLotId && tex == other.tex && mType == other.mType
            && Mathf.Approximately(mCol.r, other.mCol.r) && Mathf.Approximately(mCol.g, other.mCol.g)
            && Mathf.Approximately(mCol.b, other.mCol.b) && Mathf.Approximately(mCol.a, other.mCol.a);
    }
}
