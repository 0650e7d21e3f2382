/*
 * Two BaseObjMaterial adapters let the material panel edit a material the same way whether it
 * comes from a ChangeMatContainer or from an FSMaterial. CMCObjMaterial keeps edits in an optional
 * MatMod on the container. While no mod exists, its getters fall back to the chosen lot or to
 * container defaults; any setter creates the mod on demand, and choosing a lot discards it.
 * Highlighting and deletion go through the MaterialSetter found above the container's renderer and
 * act on every config that shares the container's mesh id. FSObjMaterial maps colour, lot and
 * props onto the FSMaterial and resolves the lot through the current user's catalog.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UIElements;

using Random = UnityEngine.Random;

internal class CMCObjMaterial : BaseObjMaterial
{
    private readonly ChangeMatContainer _cmc;

    public override ChangeMatContainer CMC
    {
        get { return _cmc; }
    }

    public CMCObjMaterial(ChangeMatContainer cmc)
    {
        _cmc = cmc;

        if (_cmc == null)
        {
            throw new ArgumentNullException("cmc", "Can't be null.");
        }
    }

    /// <summary>
    /// With no mod, the getter returns the container's own mCol, and the first set creates a MatMod
    /// seeded with the new colour. Later sets go through AddColor on the existing mod.
    /// </summary>
    public override Color Color
    {
        get { return _cmc.mod == null ? _cmc.mCol : _cmc.mod.color; }
        set
        {
            if (_cmc.mod == null)
            {
                _cmc.mod = new MatMod(value);
            }
            else
            {
                _cmc.mod.AddColor(value);
            }
        }
    }

    public override Lot Lot
    {
        get
        {
            return _cmc.setupedLot;
        }
        // Assigning a lot clears the mod, so colour, props, size and offset revert to lot or
        // container values. For example, after Offset is set to (0.5, 0) and a lot is then chosen,
        // Offset reads (0, 0).
        set
        {
            _cmc.setupedLot = value;
            _cmc.mod = null;
        }
    }

    /// <summary>
    /// The base class texture wins. If it is null, the getter falls back to the container
    /// material's main texture, or gives null when the material is missing.
    /// </summary>
    public override Texture Texture
    {
        get
        {
            return base.Texture != null ?
                base.Texture :
                _cmc?.mat?.mainTexture;
        }
    }

    public override string Props
    {
        // Props are taken from the mod, then the lot, then an empty string. A mod whose props are
        // null therefore still shows the lot's props.
        get { return _cmc.mod?.props ?? _cmc.setupedLot?.props ?? string.Empty; }
        set
        {
            if (_cmc.mod == null)
            {
                // Mods created by setting Props, Size or Offset are built with Color.white. From
                // then on, Color reads from that mod instead of the container's mCol.
                _cmc.mod = new MatMod(Color.white) { props = value };
            }
            else
            {
                _cmc.mod.props = value;
            }
        }
    }

    public override Vector2 Size
    {
        get
        {
            // With no mod, Size is the lot's size, or (1, 1) when there is no lot. Once a mod
            // exists, the mod's textureScale is returned whatever the lot.
            return _cmc.mod == null ?
                _cmc.setupedLot == null ?
                Vector2.one :
                (Vector2)_cmc.setupedLot.size :
            _cmc.mod.textureScale;
        }
        set
        {
            if (_cmc.mod == null)
            {
                _cmc.mod = new MatMod(Color.white) { textureScale = value };
            }
            else
            {
                _cmc.mod.textureScale = value;
            }
        }
    }

    public override Vector2 Offset
    {
        get
        {
            return _cmc.mod == null ?
                Vector2.zero :
                _cmc.mod.textureOffset;
        }
        set
        {
            if (_cmc.mod == null)
            {
                _cmc.mod = new MatMod(Color.white) { textureOffset = value };
            }
            else
            {
                _cmc.mod.textureOffset = value;
            }
        }
    }

    public override string MeshId
    {
        get
        {
            return _cmc?.mmConfig?.id ?? string.Empty;
        }
    }

    public override string Caption
    {
        get
        {
            return string.IsNullOrEmpty(_cmc?.cap) ? MeshId : _cmc.cap;
        }
    }

    public override bool IsUnsupportedType
    {
        get { return _cmc.IsUnsupportedType; }
    }

    /// <summary>
    /// Area gives a caption prefix: area_short "12.5" yields "12.5m² — ", while a null or empty
    /// area_short, or no container, yields an empty string.
    /// </summary>
    public override string Area
    {
        get
        {
            if (_cmc == null)
            {
                return "";
            }
            else if (!string.IsNullOrEmpty(_cmc.area_short))
            {
                return string.Format("{0}m² — ", _cmc.area_short);
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// The message goes to the MaterialSetter's GameObject with every renderer object that shares
    /// this mesh id. DontRequireReceiver keeps it silent when no component handles it.
    /// </summary>
    public override void Hightlight()
    {
        if (matSetter != null)
        {
            matSetter
                .gameObject
                .SendMessage("AltColorGoOn", GetObjectsForHightlight(), SendMessageOptions.DontRequireReceiver);
        }
    }

    public override void Dislight()
    {
        if (matSetter != null)
        {
            matSetter
                .gameObject
                .SendMessage("AltColorGoOff", GetObjectsForHightlight(), SendMessageOptions.DontRequireReceiver);
        }
    }

    private List<GameObject> GetObjectsForHightlight()
    {
        return _cmc == null ?
            null :
            CollectGosByMatSetId(_cmc.mmConfig.id);
    }

    /// <summary>
    /// matSetter is looked up on each access by searching upward from the renderer of the
    /// container's mesh config, so every use of it repeats the search.
    /// </summary>
    private MaterialSetter matSetter
    {
        get
        {
            return _cmc.mmConfig.mr.GetComponentInParent<MaterialSetter>();
        }
    }

    /// <summary>
    /// Collects the renderer GameObjects of all configs whose id equals id, skipping null configs
    /// and configs without a renderer. The list is empty when no MaterialSetter is found.
    /// </summary>
    private List<GameObject> CollectGosByMatSetId(string id)
    {
        var result = new List<GameObject>();

        if (matSetter == null)
        {
            return result;
        }

        foreach (var conf in matSetter.confs)
        {
            if (conf == null)
            {
                continue;
            }

            if (conf.mr == null)
            {
                continue;
            }

            if (conf.id.Equals(id))
            {
                result.Add(conf.mr.gameObject);
            }
        }

        return result;
    }

    /// <summary>
    /// Delete first counts enabled renderers with a different id and returns false when there are
    /// none, so an object's last visible material stays. For example, with A and B both enabled,
    /// deleting A counts 1 and proceeds; if B were disabled, the count is 0 and nothing changes.
    /// </summary>
    public override bool Delete()
    {
        int otherEnabledCount = 0;

        if (matSetter != null)
        {
            foreach (var conf in matSetter.confs)
            {
                if (conf != null && conf.mr != null && conf.mr.enabled && !conf.id.Equals(_cmc.mmConfig.id))
                {
                    otherEnabledCount++;
                }
            }
        }


        if (otherEnabledCount < 1)
        {
            return false;
        }

        // The highlight is switched off before the matching renderers are disabled.
        Dislight();

        if (matSetter != null)
        {
            foreach (var conf in matSetter.confs)
            {
                // Each config with this id is hidden and marked as not colourable, but stays in
                // the confs list.
                if (conf != null && conf.mr != null && conf.id.Equals(_cmc.mmConfig.id))
                {
                    conf.mr.enabled = false;
                    conf.canBeColored = false;
                }
            }

            // The owning object found on the MaterialSetter's GameObject, if any, is told that it
            // changed.
            var pObjComp = CUtility.GetPOPObject(matSetter.gameObject);
            if (pObjComp != null)
            {
                pObjComp.CallOnObjectChange();
            }
        }

        return true;
    }
}

/// <summary>
/// Adapter over an FSMaterial, which has no ChangeMatContainer, so CMC returns null.
/// </summary>
public class FSObjMaterial : BaseObjMaterial
{
    private readonly FSMaterial _fs;

    public FSObjMaterial(FSMaterial fsMat)
    {
        _fs = fsMat;

        if (_fs == null)
        {
            throw new ArgumentNullException("_fs", "Can't be null.");
        }
    }

    public override Color Color
    {
        get { return _fs.color; }
        set { _fs.color = value; }
    }

    public override Lot Lot
    {
        // The lot is looked up by id in the current user's catalog on every read. It is null when
        // the user, catalog or lot is missing. Setting null clears lotId.
        get { return UGlobalParameters.CurrentUser?.CatalogObject?.GetLotById(_fs.lotId); }
        set { _fs.lotId = value?.id; }
    }

    public override string Props
    {
        // Null or empty props on the material fall back to the lot's props, which may themselves
        // be null.
        get { return string.IsNullOrEmpty(_fs.props) ? Lot?.props : _fs.props; }
        set { _fs.props = value; }
    }

    public override Vector2 Size
    {
        get { return Lot?.size ?? Vector2.one; }
        set { throw new NotImplementedException(); }
    }

    public override Vector2 Offset
    {
        get { throw new NotImplementedException(); }
        set { throw new NotImplementedException(); }
    }

    /// <summary>
    /// MeshId and Caption both come from matId, with an empty string when it is null.
    /// </summary>
    public override string MeshId
    {
        get { return _fs.matId ?? string.Empty; }
    }

    public override string Caption
    {
        get { return _fs.matId ?? string.Empty; }
    }

    public override bool IsUnsupportedType
    {
        get { return false; }
    }

    public override string Area
    {
        get { return "0"; }
    }

    public override ChangeMatContainer CMC
    {
        get { return null; }
    }

    public override bool Delete()
    {
        throw new NotImplementedException();
    }

    public override void Dislight()
    {
        throw new NotImplementedException();
    }

    public override void Hightlight()
    {
        throw new NotImplementedException();
    }
}
