/*
 * Applies materials to the renderers listed in its configs, driven by SetterInfo requests that
 * carry a catalog lot, a material modifier, or both. Start normalises the configs, tags their
 * shared materials and later refreshes captions from the object's lot sets. SetupMatConfigFromLot
 * routes each request: a lot goes through SetupMat, while a modifier alone builds the material
 * directly from the modifier's props. Both paths generate a material through GenerateMat, call
 * RefDo once for each matched config, and then either copy only the main texture or replace the
 * material slot. The fields mod, oldLot and matCont keep state between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MaterialSetter : MonoBehaviour
{
    /// <summary>
    /// Each config pairs a renderer (mr) and a material slot index with an id and subId; incoming
    /// requests are matched against these.
    /// </summary>
    public List<MeshMatConfig> confs = new List<MeshMatConfig>();
    /// <summary>
    /// When true, every config matches whatever its id, but only configs flagged canBeColored are
    /// changed; when false, matched configs are changed whatever their canBeColored flag.
    /// </summary>
    public bool applyToAll = false;
    [HideInInspector] public string[] tagsForMats;
    [HideInInspector] public Lot oldLot { get; set; }
    /// <summary>
    /// Set on every lot-bearing request, possibly to null; GenerateMat and SetupMat read this field
    /// rather than the request's own modifier.
    /// </summary>
    MatMod mod;
    MaterialContainer matCont;
    /// <summary>
    /// Invoked once per matched config, with info.id already overwritten to that config's id,
    /// before the material is written to the renderer.
    /// </summary>
    public Action<SetterInfo> RefDo;
	private Dictionary<string /*key*/, List<string /*id*/>> saveAdditionalIdsLists;
    [HideInInspector] void Start()
    {
        // When an ExtMaterialSetterContainer asks for it, its config list replaces confs by
        // reference. Ids are lowercased, each caption is copied into captionKey, and the container
        // is then destroyed.
        ExtMaterialSetterContainer exCont = gameObject.GetComponent<ExtMaterialSetterContainer>();
        if (exCont != null && exCont.addMaterialSetter)
        {
            confs = exCont.confs;
            for (int i = 0; i < confs.Count; i++)
            {
                // HasConfigById, GetConfigById and the caption lookup compare ids with
                // case-sensitive Equals, so callers must pass lowercased ids for configs that came
                // in this way.
                confs[i].id = confs[i].id.ToLower();
                confs[i].captionKey = confs[i].caption;
            }
            Destroy(exCont);
        }
        if (confs != null)
        {
            for (int i = 0; i < confs.Count; i++)
            {
                // An empty subId falls back to the id, so subId matching in CompareConfigs always
                // has a value to compare.
                if (string.IsNullOrEmpty(confs[i].subId))
                {
                    confs[i].subId = confs[i].id;
                }
            }
        }
        // Without a MaterialsManager handler, only the shader is swapped. No _GFP suffix is added,
        // no material is applied and the caption coroutine never starts.
        if (MaterialsManager.handler == null)
        {
            if (confs != null)
            {
                for (int i = 0; i < confs.Count; i++)
                {
                    if (confs[i].mr != null && confs[i].mr.SharedMaterialContainer() != null)
                    {
                        confs[i].mr.SharedMaterialContainer().shader = Shader.Find("Custom/" + "Lightmapped_Diffuse_Rotation");
                    }
                }
            }
            return;
        }
        if (confs != null)
        {
            for (int i = 0; i < confs.Count; i++)
            {
                if (confs[i].mr != null && confs[i].mr.SharedMaterialContainer() != null)
                {
                    // The guard stops a second suffix when one shared container is reached twice,
                    // for example two configs on the same renderer: "wood" becomes "wood_GFP", not
                    // "wood_GFP_GFP".
                    if (!confs[i].mr.SharedMaterialContainer().name.EndsWith("_GFP"))
                    {
                        confs[i].mr.SharedMaterialContainer().name = string.Format("{0}_GFP", confs[i].mr.SharedMaterialContainer().name);
                    }
                    MaterialsManagerStatic.ApplyMaterialFromContainer(confs[i].mr);
                    // Materials whose names start with "colored_" become colorable, which decides
                    // whether they are touched when applyToAll is on.
                    if(!confs[i].canBeColored && confs[i].mr.SharedMaterialContainer().name.StartsWith("colored_"))
                    {
                        confs[i].canBeColored = true;
                    }
                }
            }
            StartCoroutine(UpdateMatsCaptions());
        }
    }
    IEnumerator UpdateMatsCaptions()
    {
        // The lot is read only after a one-second delay. If the lot or its sets are still missing
        // then, the captions stay unchanged.
        yield return new WaitForSeconds(1);
        POPObject pop = CUtility.GetPOPObject(gameObject);
        if(pop == null || pop.lot == null || pop.lot.sets == null) { yield break; }
        for (int i = 0; i < confs.Count; i++)
        {
            for (int j=0; j < pop.lot.sets.Count; j++)
            {
                // The first set with an exactly equal id wins; configs with no match keep their
                // current caption.
                if (confs[i].id.Equals(pop.lot.sets[j].id))
                {
                    confs[i].caption = pop.lot.sets[j].caption;
                    break;
                }
            }
        }
    }
    void OnlySetupMatConfigFromLot(SetterInfo info)
    {
        SetupMatConfigFromLot(info);
    }
    public void SetTagsForMats(string[] _tags)
    {
        tagsForMats = _tags;
    }
    /// <summary>
    /// A null request, or one with neither a lot nor a modifier, changes nothing.
    /// </summary>
    public void SetupMatConfigFromLot(SetterInfo info)
    {
        if (info == null) { return; }
        if (info.lot == null)
        {
            if (info.mod != null)
            {
                for (int i = 0; i < confs.Count; i++)
                {
                    if (CompareConfigs(confs[i], info, info.useSubId) || applyToAll)
                    {
                        if (confs[i].mr != null)
                        {
                            if (confs[i].canBeColored || !applyToAll)
                            {
                                var prevMc = confs[i].mr.SharedMaterialContainer();
                                // The previous main texture is kept unless forceDestroyTexture or
                                // removeLot is set, and the base color is always white here. Props
                                // come from info.mod, not from the mod field.
                                matCont = GenerateMat(info.mod.props, prevMc, (info.forceDestroyTexture || info.removeLot ? null : prevMc.mainTexture), Color.white);
                                MaterialsManager.SetMaterialAngle(matCont, info.mod.mapingRotate);
                                MaterialsManager.ApplyColorsToMat(matCont, info.mod.colorSets);
                                // The modifier's override texture wins over the kept texture,
                                // unless forceDestroyTexture is set.
                                var texSource = (!info.forceDestroyTexture && info.mod.overrideTexture != null) ? info.mod.overrideTexture : null;
                                if(texSource != null)
                                {
                                    matCont.mainTexture = texSource;
                                }
                                info.id = confs[i].id;
                                // Clearing setupedLot marks this config as set by a modifier only,
                                // with no lot.
                                confs[i].setupedLot = null;
                                if (RefDo != null) { RefDo(info); }
                                // Scale and offset are read after RefDo runs, so changes the
                                // callback makes to them take effect here; colors and rotation
                                // were already applied before it.
                                MaterialsManager.SetMaterialScale(matCont, info.mod.textureScale);
                                matCont.mainTextureOffset = info.mod.textureOffset;
                                // With replaceOnlyTexture, only the generated main texture is
                                // copied onto the existing shared material and the rest of the
                                // generated material is dropped. Otherwise the slot at matIndx is
                                // replaced.
                                if (confs[i].replaceOnlyTexture)
                                {
                                    confs[i].mr.SharedMaterialContainer().mainTexture = matCont.mainTexture;
                                    MaterialsManagerStatic.ApplyMaterialFromContainer(confs[i].mr);
                                }
                                else
                                {
                                    MaterialsManagerStatic.ReplaceMaterial(confs[i].mr, confs[i].matIndx, matCont);
                                }
                                if (applyToAll)
                                {
                                    // In applyToAll mode the paint is recorded under each affected
                                    // config's id.
                                    PaintsManager.UpdateSurfacePaint(confs[i].id, info);
                                }
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // The modifier is overwritten even when the request has none, which clears any earlier
            // one for later GenerateMat calls.
            oldLot = info.lot;
            mod = info.mod;
            SetupMat(info);
        }
    }
    /// <summary>
    /// Builds the props string by priority: the lot's props, replaced by non-empty modifier props,
    /// then ";" plus the RuntimeType modifier value. For example, lot "a", mod "b" and RuntimeType
    /// "c" give "b;c".
    /// </summary>
    private MaterialContainer GenerateMat(SetterInfo info, MaterialContainer currMat)
    {
        var _Props = info != null && info.lot != null ? info.lot.props : string.Empty;
        if (mod != null && !string.IsNullOrEmpty(mod.props))
        {
            _Props = mod.props;
        }
        if (info?.lot != null && info.lot.HasModifier("RuntimeType"))
        {
            _Props = $"{_Props};{info.lot.Get2DModifierValue("RuntimeType", "")}";
        }
        Texture sourceTexture = null;
        // The props-based default color is used only when there is no lot; a lot supplies both the
        // color and the source texture.
        Color color = MaterialsManagerStatic.GetDefaultMaterialTypeColor(_Props, Color.white);
        if (info != null && info.lot != null)
        {
            sourceTexture = info.lot.sourceTexture;
            color = info.lot.color;
        }
        return GenerateMat(_Props, currMat, sourceTexture, color);
    }
    private MaterialContainer GenerateMat(string props, MaterialContainer currMat, Texture sourceTexture, Color color)
    {
        // The generator is told whether the old material had lightmap and bump slots. Null is
        // returned when it produces nothing.
        MaterialContainer materialContainer = MaterialsManager.GenerateMaterialFromProps(props, sourceTexture, color, currMat != null ? currMat.HasProperty("_LightMap") : false, currMat != null ? currMat.HasProperty("_BumpMap") : false);
        if (materialContainer == null)
        {
            return null;
        }

        // An existing cubemap is carried over when both materials have a _Cube slot.
        if (materialContainer.HasProperty("_Cube") && currMat != null && currMat.HasProperty("_Cube"))
        {
            materialContainer.SetTexture("_Cube", currMat.GetTexture("_Cube"));
        }
        // Reflective materials need a MirrorReflection. A new one is added disabled, with several
        // named layers removed from its reflect mask; an existing one is reused with a warning.
        // Non-reflective results remove any MirrorReflection present.
        if (materialContainer.HasProperty("_ReflectionTex"))
        {
            MirrorReflection comp = GetComponent<MirrorReflection>();
            if (comp == null)
            {
                comp = gameObject.AddComponent<MirrorReflection>();
                comp.enabled = false;
                comp.m_ReflectLayers = FUtilities.RemoveLayersFromMask(URGui.mask3D, new int[] { LayerMask.NameToLayer("MainPlane"), LayerMask.NameToLayer("Ignore Raycast"), LayerMask.NameToLayer("SoftShadows"), LayerMask.NameToLayer("Substrate"), LayerMask.NameToLayer("floor") });
            }
            else
            {
                Debug.LogWarning("MirrorReflection component already exist!");
            }
            comp.useZUsNormal = gameObject.layer == LayerMask.NameToLayer("Wall3D");
        } 
        else if (GetComponent<MirrorReflection>() != null)
        {
            Destroy(GetComponent<MirrorReflection>());
        }
        // The old bump texture is kept only when it exists and the new material has a bump slot.
        if (currMat != null && currMat.HasProperty("_BumpMap") && currMat.GetTexture("_BumpMap") != null && materialContainer.HasProperty("_BumpMap"))
        {
            materialContainer.SetTexture("_BumpMap", currMat.GetTexture("_BumpMap"));
        }
        return materialContainer;
    }
    /// <summary>
    /// Default tiling is the inverse of the lot size, so size (2, 4) gives (0.5, 0.25). A modifier
    /// scale replaces it only when both its components are nonzero.
    /// </summary>
    private void SetupMat(SetterInfo info)
    {
        Vector2 tMat = new Vector2(1 / info.lot.size.x, 1 / info.lot.size.y);
        for (int i = 0; i < confs.Count; i++)
        {
            if (confs[i] != null && confs[i].mr != null)
            {
                if (CompareConfigs(confs[i], info, info.useSubId) || applyToAll)
                {
                    if (confs[i].canBeColored || !applyToAll)
                    {
                        info.id = confs[i].id;
                        if (RefDo != null) { RefDo(info); }
                        // koftile takes size.z when positive and otherwise 1, so a size.z of 0 or
                        // below gives a factor of 1.
                        confs[i].koftile = info.lot.size.z > 0 ? info.lot.size.z : 1;
                        confs[i].setupedLot = info.lot;
                        var prevMat = confs[i].mr.SharedMaterialContainer();
                        matCont = GenerateMat(info, prevMat);
                        if (mod != null)
                        {
                            if (mod.textureScale.x != 0 && mod.textureScale.y != 0)
                            {
                                tMat = mod.textureScale; 
                            }
                            matCont.mainTextureOffset = mod.textureOffset;
                            MaterialsManager.ApplyColorsToMat(matCont, mod.colorSets);
                            MaterialsManager.SetMaterialAngle(matCont, mod.mapingRotate);
                        }
                        MaterialsManager.SetMaterialScale(matCont, tMat);
                        // setup separately for bump map with mods (temporary solutions)
                        if (matCont.HasProperty("_BumpMap"))
                        {
                            matCont.SetTextureScale("_BumpMap", tMat);
                            if (mod != null)
                            {
                                matCont.SetTextureOffset("_BumpMap", mod.textureOffset);
                            }
                        }
                        // setup separately for bump map with mods (end temporary solutions)
                        Texture lMapSwap = null;
                        // The lightmap comes from the previous material when it has one, else the
                        // global white texture, so a new _LightMap slot is never left without a
                        // texture.
                        if (prevMat != null && prevMat.HasProperty("_LightMap"))
                        {
                            lMapSwap = prevMat.GetTexture("_LightMap");
                        }
                        if (lMapSwap == null)
                        {
                            lMapSwap = UGlobalParameters.WhiteTextureForLightmap;
                        } 
                        if (matCont.HasProperty("_LightMap"))
                        {
                            matCont.SetTexture("_LightMap", lMapSwap);
                        }
                        if (confs[i].replaceOnlyTexture)
                        {
                            confs[i].mr.SharedMaterialContainer().mainTexture = matCont.mainTexture;
                            MaterialsManagerStatic.ApplyMaterialFromContainer(confs[i].mr);
                        }
                        else
                        {
                            MaterialsManagerStatic.ReplaceMaterial(confs[i].mr, confs[i].matIndx, matCont);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Compares either id or subId, ignoring case. A request's subId defaults to empty, so subId
    /// matching only works when the caller sets it.
    /// </summary>
    bool CompareConfigs(MeshMatConfig mm1, SetterInfo mm2, bool compareSubId)
    {
        if (!compareSubId)
        {
            if (mm1.id.ToLower() == mm2.id.ToLower())
            {
                return true;
            }
        }
        else
        {
            if (mm1.subId.ToLower() == mm2.subId.ToLower())
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Unlike CompareConfigs, these lookups are case-sensitive and stop at the first match.
    /// </summary>
    public bool HasConfigBySubId(string subId)
    {
        for (int i = 0; i < confs.Count; i++)
        {
            if (confs[i].subId.Equals(subId))
            {
                return true;
            }
        }
        return false;
    }
    public bool HasConfigById(string id)
    {
        for (int i = 0; i < confs.Count; i++)
        {
            if (confs[i].id.Equals(id))
            {
                return true;
            }
        }
        return false;
    }
    public MeshMatConfig GetConfigById(string id)
    {
        for (int i = 0; i < confs.Count; i++)
        {
            if (confs[i].id.Equals(id))
            {
                return confs[i];
            }
        }
        return null;
    }

    #region Additonal functions
    /// <summary>
    /// Re-applies each config's stored paint from PaintsManager, stamping the config's own id onto
    /// the stored request before routing it through SetupMatConfigFromLot.
    /// </summary>
    void OnUpdateMatsFromScene()
    {
        if (confs == null) { return; }
        for (int i = 0; i < confs.Count; i++)
        {
            SetterInfo info = null;
            if (PaintsManager.TryGetPaintById(confs[i].id, ref info))
            {
                info.id = confs[i].id;
                SetupMatConfigFromLot(info);
            }
        }
    }
    #endregion
    #region Cache for lists with ids
    /// <summary>
    /// Stores the caller's list reference, not a copy, replacing any list already held under the
    /// key. The dictionary is created on first use.
    /// </summary>
    public void AddListIdsForSave(string key, List<string> ids)
    {
        if (saveAdditionalIdsLists == null)
        {
            saveAdditionalIdsLists = new Dictionary<string, List<string>>();
        }
        if (saveAdditionalIdsLists.ContainsKey(key))
        {
            saveAdditionalIdsLists[key] = ids;
        }
        else
        {
            saveAdditionalIdsLists.Add(key, ids);
        }
    }
    /// <summary>
    /// Returns null for an unknown key. By default the entry is removed, so a second call with the
    /// same key returns null.
    /// </summary>
    public List<string> GetSavedListIds(string key, bool clearAfter = true)
    {
        if (saveAdditionalIdsLists == null || saveAdditionalIdsLists.ContainsKey(key) == false)
        {
            return null;
        }
        List<string> result = saveAdditionalIdsLists[key];
        if (clearAfter)
        {
            saveAdditionalIdsLists.Remove(key);
        }
        return result;
    }
    #endregion Cache for lists with ids
}

/// <summary>
/// Describes one request: which config to match (id or subId, chosen by useSubId) and a lot and/or
/// modifier to apply.
/// </summary>
public class SetterInfo
{
    public string id = string.Empty;
    public string subId = string.Empty;
    public bool useSubId = false;
    public bool forceDestroyTexture = false;
    public bool removeLot = false;
    public Lot lot;
    public MatMod mod;

    public SetterInfo() {}
    public SetterInfo(string _id, Lot _item)
    {
        id = _id;
        lot = _item;
    }
    /// <summary>
    /// Only the first lot id is resolved. A non-default mapping builds a modifier; its scale is the
    /// override or the inverse lot size when a lot exists, and otherwise the mapping's scale plus a
    /// copy of its source texture.
    /// </summary>
    public SetterInfo(SetItem item, bool idToLower = true)
    {
        if (idToLower)
        {
            id = item.id.ToLower();
        }
        else
        {
            id = item.id;
        }
        if (item.lotids != null && item.lotids.Count > 0)
        {
            lot = CatalogObjectStatic.FindLotById(item.lotids[0]);
        }
        if (item.mapping != null && !item.mapping.IsDefault)
        {
            mod = new MatMod();
            mod.AddColor(item.mapping.color);
            mod.mapingRotate = (int)item.mapping.angle;
            mod.textureOffset = item.mapping.offset;
            if(!string.IsNullOrEmpty(item.mapping.matProps))
            {
                mod.props = item.mapping.matProps;
            }
            if (lot != null)
            {
                if (item.mapping.overrideScale)
                {
                    mod.textureScale = item.mapping.scale;
                }
                else
                {
                    mod.textureScale = new Vector2(1f / lot.size.x, 1f / lot.size.y);
                }
            }
            else
            {
                mod.textureScale = item.mapping.scale;
                if (item.mapping.sourceTexture != null)
                {
                    // Instantiate clones the texture, so the modifier holds its own texture object
                    // rather than the mapping's.
                    mod.overrideTexture = GameObject.Instantiate(item.mapping.sourceTexture);
                    mod.textureSetuped = true;
                }
            }
        }
    }
    public string ToString()
    {
        // A missing lot or modifier prints as empty text rather than throwing.
        return $"id {id}, lot.props {(lot == null ? "" : lot.props)}, mod.props {(mod == null ? "" : mod.props)}";
    }

    /// <summary>
    /// Compares id and subId case-sensitively, the lot by reference and the modifier through
    /// MatMod.EqualsTo, with two null modifiers counted as equal. forceDestroyTexture and removeLot
    /// are not compared.
    /// </summary>
    public bool EqualsTo(SetterInfo s)
    {
        if (s == null) { return false; }
        if (!id.Equals(s.id)) { return false; }
        if (!subId.Equals(s.subId)) { return false; }
        if (useSubId != s.useSubId) { return false; }
        if (lot != s.lot) { return false; }

        if (mod == null ? s.mod != null : !mod.EqualsTo(s.mod)) { return false; }
        
        return true;
    }
}
