/*
 * Keeps a per-slot material map (_matsOfFurniture, keyed by MeshMatConfig id) and a table of typed
 * options for a placed object. Material entries come from FSSurface color lists, from a lot's
 * sets, or from the prefab's own materials. SetupMatsTo then preloads their lots and pushes every
 * entry onto a GameObject's MaterialSetter, and GetColors turns the map back into FSSurface
 * records. Options live in a Hashtable whose key prefix (f, i, s, b, c) picks the value type when
 * parsed from the "name:value;..." string, and "s_" values are URL-escaped on write and unescaped
 * on read. SetupMatsTo must run before SaveMaterial, because it stores the target GameObject that
 * SaveMaterial uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class SurfacedObject : POPObject
{

    /// <summary>
    /// Option key for an infopoint alias; because it starts with "s_", SetOption stores its value
    /// URL-escaped.
    /// </summary>
    public const string OPT_InfopointAlias = "s_infopoint_alias";

    /// <summary>
    /// Slot id to container (lot, MatMod, area). Writers create it lazily, and readers treat null
    /// as having no entries.
    /// </summary>
    public Dictionary<string, MatModContainer> _matsOfFurniture;
    /// <summary>
    /// Set to true by SetupSets, SetupSetsForCeilPlinth and SetupSetsNow, also when the lot has no
    /// sets, so callers can poll it to know that set setup has finished.
    /// </summary>
    public bool setsSetuped;

    /// <summary>
    /// Last non-null GameObject given to SetupMatsTo; SaveMaterial reads it directly, and
    /// UpdateDopInfo falls back to this object's own children when it is null.
    /// </summary>
    private GameObject target;
    /// <summary>
    /// Option name to value; the value type follows the first letter of the key when the table is
    /// built by OptionsStringToHashtable.
    /// </summary>
    public Hashtable options;
    public string inObjectData = string.Empty;

    public override Lot lot
    {
        get => base.lot;
        set
        {
            base.lot = value;
            // After the base lot is replaced, a lot carrying the SetupAsDefaultForAnalogs modifier
            // records its id under s_DefaultLotForAnalogs; because of the "s_" prefix that id is
            // stored escaped.
            if (base.lot != null && base.lot.HasModifier("SetupAsDefaultForAnalogs"))
            {
                // добавление позиций по умолчанию
                SetOption("s_DefaultLotForAnalogs", base.lot.id);
            }
        }
    }


    /// <summary>
    /// версия, для изменения расчета площади стен
    /// </summary>
    public int Version
    {
        get {
            // Для старых объектов должен быть 1, для новых 2
            return GetOption("i_ver", 1);  
        }
        // Stored as an int under "i_ver"; the getter reads it through the int overload of
        // GetOption.
        set { SetOption("i_ver", value); }
    }


    public bool IsSelfLumineous
    {
        // True if any entry's props contain "type=SelfLuminous", with the mod's props taken before
        // the lot's. Unlike MeshIsLight it does not fall back to the prefab materials, so an entry
        // with neither mod nor lot counts as not luminous. A null map gives false.
        get
        {
            if (_matsOfFurniture != null)
            {
                bool selfLum = false;
                foreach (var pair in _matsOfFurniture)
                {
                    string props = "";
                    if (pair.Value.mod != null) props = pair.Value.mod.props;
                    else if (pair.Value.lot != null) props = pair.Value.lot.props;

                    if (props.Contains("type=SelfLuminous"))
                    {
                        selfLum = true;
                        break;
                    }
                }

                if (selfLum) return true;
            }

            return false;
        }
    }

    public bool MeshIsLight(string id)
    {
        // Looks up the exact slot id with a linear scan. Mod props win over lot props, the prefab
        // material is the fallback, and a slot that is missing or has no props at all returns
        // false.
        if (_matsOfFurniture == null) return false;

        foreach (var pair in _matsOfFurniture)
        {
            if (pair.Key.Equals(id))
            {
                string props = "";
                if (pair.Value.mod != null) props = pair.Value.mod.props;
                else if (pair.Value.lot != null) props = pair.Value.lot.props;

                // если нет клрсоетов, считаем с оригинальных материалов объекта
                if (string.IsNullOrEmpty(props))
                {
                    props = GetMaterialProbsByMeshMatId(pair.Key);
                }

                // если вообще не нашлось, выходим
                if (string.IsNullOrEmpty(props)) return false;

                return props.Contains("type=SelfLuminous");
            }
        }

        return false;
    }

    private string GetMaterialProbsByMeshMatId(string id)
    {
        // Reads the props of the renderer's shared material at conf.matIndx. It returns null when
        // there is no instance, no MaterialSetter, no configs or no renderer, and callers treat
        // that null as "no props".
        if (instanceGO == null) return null;
        MaterialSetter materialSetter = instanceGO.GetComponent<MaterialSetter>();
        if (materialSetter == null || materialSetter.confs == null) return null;

        // для группы может быть несколько элементов одинаковых (пример, exteriors kit display, одинаковые знаоки)
        MeshMatConfig conf = materialSetter.GetConfigById(id);
        
        if (conf == null  || conf.mr == null) return null;

        return MaterialsManager.GetMaterialProp(conf.mr.sharedMaterials[conf.matIndx]);
    }

    /// <summary>
    /// Protected and virtual so a subclass can read the default material from another object; the
    /// base version reads from instanceGO.
    /// </summary>
    protected virtual MaterialContainer GetMaterialContainerByMeshMatId(string id)
    {
        return GetMaterialContainerByMeshMatIdOnGo(id, instanceGO);
    }

    protected MaterialContainer GetMaterialContainerByMeshMatIdOnGo( string id, GameObject go)
    {
        // Used by SetupSetsNow and OnlySetupMatsConfigs to build a MatMod from the prefab's
        // current shared material when an entry has neither lot nor mod.
        if (go == null) return null;
        MaterialSetter materialSetter = go.GetComponent<MaterialSetter>();
        if (materialSetter == null || materialSetter.confs == null) return null;

        // для группы может быть несколько элементов одинаковых (пример, exteriors kit display, одинаковые знаоки)
        MeshMatConfig conf = materialSetter.GetConfigById(id);
        
        if (conf == null  || conf.mr == null) return null;

        return MaterialBrokerStatic.SharedMaterialContainer(conf.mr);
    }

    public virtual int GetDontCutByAction(string action = null)
    {
        // Reads the option "<action>_dontcut", where an empty action falls back to
        // TaskActionPrefix; if both are empty the result is 0. Example: action "render" reads
        // "render_dontcut", default 0.
        if(string.IsNullOrEmpty(action))
        {
            action = TaskActionPrefix;
        }

        if (string.IsNullOrEmpty(action)) return 0;

        return GetOption(string.Format("{0}_dontcut", action), 0);
    }

    public virtual void SetDontCutByAction(int val, string action = null)
    {
        // Mirrors GetDontCutByAction's key rule; if neither the action nor TaskActionPrefix is
        // set, nothing is written.
        if (string.IsNullOrEmpty(action))
        {
            action = TaskActionPrefix;
        }

        if (string.IsNullOrEmpty(action)) return;

        SetOption(string.Format("{0}_dontcut", action), val);
    }

    public int DontCutByActionByGroup
    {
        get 
        {
            // A non-zero group value overrides the object's own. Example: group 0 and own 2 gives
            // 2; group 1 and own 2 gives 1.
            if (myGroup != null)
            {
                if (myGroup.GetDontCutByAction() == 0) return GetDontCutByAction();
                else return myGroup.GetDontCutByAction();
            }
            
            return GetDontCutByAction();
        }

    }

    public bool DontShowOnReder
    {
        get 
        {
            // A group set to hide forces true for its members; a group set to show cannot force
            // false, so the object's own b_dontShowOnRender option then decides.
            if (myGroup != null)
            {
                if (myGroup.DontShowOnReder) return myGroup.DontShowOnReder;

            }

            if (GetOption("b_dontShowOnRender", false))
            {
                return true;
            }

            return false;
        }

        set
        {
            // Writes only this object's option and never the group's.
            SetOption("b_dontShowOnRender", value);
        }
    }

    public virtual void FlipByPlan(Vector3 pointCenter, Vector3 normal, bool skipInGroup = true)
    {
        // Группы приходят сюда с skipInGroup=false. Их зеркалим ровно один раз (от корня, когда пришёл isRoot=true)
        // и не транслируем по детям — иначе каждый дочерний furn зеркалился бы сам.
        if (inGroup && skipInGroup) return;
        
        // Groups mirror their children through MirrorFurns, while single objects mirror their own
        // geometry; both then have their position reflected across the plane.
        var grp = this as GroupControl;
        if (grp != null)
            grp.MirrorFurns(pointCenter, normal);
        else
            MirrorObject();
        // Reflects the position across the plane through pointCenter with the given normal.
        // Vector3.Project gives the offset to the plane along the normal, and adding it twice
        // lands on the mirror point. Example: normal (1,0,0), plane at x=5, position x=2, so the
        // projection is 3 and the new x is 8.
        transform.position = transform.position + (2 * Vector3.Project(pointCenter - transform.position, normal));
    }

    public IEnumerator SetupColors(FSSurface color, bool resetColor)
    {
        // Wraps a single surface in a list so the list overloads can handle it.
        List<FSSurface> colors = new List<FSSurface>();
        colors.Add(color);

        yield return SetupColors(colors, resetColor);
    }

    public IEnumerator SetupColors(List<FSSurface> colors)
    {
        yield return SetupColors(colors, false);
    }

    public IEnumerator SetupColors(List<FSSurface> colors, bool _resetColors)
    {
        yield return SetupColors(colors, _resetColors, string.Empty);
    }

    public IEnumerator SetupColors(List<FSSurface> colors, bool _resetColors, string limitSufix)
    {
        // Does nothing for a null list or an inactive GameObject; an inactive object cannot run
        // the nested catalog coroutine.
        if (colors == null) yield break;
        if (!gameObject.activeSelf)
        {
            yield break;
        }

        List<string> ids = new List<string>();
        // Collects each distinct lot id once, so the catalog is asked for every lot in a single
        // batch.
        for (int i = 0; i < colors.Count; i++)
        {
            if (colors[i].lot != null) ids.AddIfNotContains(colors[i].lot.id);
        }

        List<Lot> lotsOfSets = new List<Lot>();
        // The callback fills lotsOfSets. If it never assigns, the list stays empty and the
        // synchronous overload falls back to FindLotById for each surface.
        yield return CatalogObjectStatic.GetLotsByIds(ids, (SearchLotsResult res) => {
            lotsOfSets = res.lots;
        });

        SetupColors(colors, _resetColors, limitSufix, lotsOfSets);
    }

    public virtual void RotateByPlan(Vector3 pos, Vector3 eul, Vector3 direction, float an)
    {
        // Takes x and z from pos but keeps the current local height; a grouped object then asks
        // its group to recompute its size.
        transform.localPosition = new Vector3(pos.x, transform.localPosition.y, pos.z);
        if (inGroup && myGroup != null)
        {
            myGroup.UpdateSize(true);
        }
    }

    public void SetupColors(List<FSSurface> colors, bool _resetColors, string limitSufix, List<Lot> lotsOfSets)
    {
        // Synchronous pass that turns surfaces into map entries using the lots already fetched;
        // SetupColors(colors, reset, suffix) calls it after the batch lookup.
        if (colors == null) return;

        for (int i = 0; i < colors.Count; i++)
        {
            if (colors[i] == null) continue;
            if (!string.IsNullOrEmpty(limitSufix))
            {
                // With a non-empty limitSufix, only surfaces whose containerId contains it are
                // applied.
                if (!colors[i].containerId.Contains(limitSufix)) continue;
            }

            // The map is created only once a surface passes the filters, so a list that is fully
            // filtered out leaves a null map null.
            if (_matsOfFurniture == null) _matsOfFurniture = new Dictionary<string, MatModContainer>();
            MatModContainer container = new MatModContainer();
            container.area = colors[i].area;

            if (colors[i].lot != null)
            {
                if (lotsOfSets != null)
                {
                    foreach (var lot in lotsOfSets)
                    {
                        // A fetched lot matches on its exact id, or when the surface's id with
                        // "u_" and "u3d_" removed equals the lot's import_internal_id or id.
                        // Example: surface lot "u_123" matches a lot whose id or
                        // import_internal_id is "123".
                        if (lot.id == colors[i].lot.id || 
                            lot.import_internal_id == colors[i].lot.id.Replace("u_", "").Replace("u3d_", "") ||
                            lot.id == colors[i].lot.id.Replace("u_", "").Replace("u3d_", ""))
                        {
                            container.lot = lot;
                            break;
                        }
                    }
                }
                if (container.lot == null)
                {
                    // Falls back to the catalog's lookup by the unmodified id when the batch holds
                    // no match.
                    container.lot = CatalogObjectStatic.FindLotById(colors[i].lot.id);
                }
            }


            // Copies color sets, scale, offset, rotation and props into a new MatMod. When
            // useTextureFromSets is on and this object's lot has a set with a source texture, a
            // new instance of that texture is attached and marked, and GetColors later reads that
            // mark.
            if (colors[i].matMod != null)
            {
                //создаются колоры
                container.mod = new MatMod(colors[i].matMod.colorSets,
                                                            colors[i].matMod.textureScale,
                                                            colors[i].matMod.textureOffset,
                                                            colors[i].matMod.mapingRotate,
                                                            colors[i].matMod.props);
                // для не кастомных элементов ставим оригинальную текстуру если она присутствует
                if(colors[i].matMod.useTextureFromSets && this.lot != null && this.lot.sets != null)
                {
                    SetItem set = this.lot.GetSetById(colors[i].containerId);
                    if(set != null && set.mapping != null && set.mapping.sourceTexture != null)
                    {
                        container.mod.overrideTexture = UnityEngine.Object.Instantiate(set.mapping.sourceTexture);
                        container.mod.textureSetuped = true;
                    }
                }                
            }   

            //для неизменяемых деталей 
            if (!_matsOfFurniture.ContainsKey(colors[i].containerId))
            {
                // New slot ids are always added.
                _matsOfFurniture.Add(colors[i].containerId, container);    
            }
            else
            {
                // An existing slot is replaced only when resetting. A stored non-zero area is kept
                // over the incoming one; for example, stored 2.5 and incoming 0 keep 2.5.
                if (_resetColors)
                {
                    if (!_matsOfFurniture[colors[i].containerId].area.Approximately(0, 1e-06f)) container.area = _matsOfFurniture[colors[i].containerId].area;
                    _matsOfFurniture[colors[i].containerId] = container;
                }
            }
        }
    }


    public void SetupColorsSimple(List<FSSurface> colors, bool _resetColors, string limitSufix = null)
    {
        // Same flow as the synchronous SetupColors but without a pre-fetched lot list: each lot is
        // found with FindLotById using the surface's id as given, with no "u_" or "u3d_"
        // stripping.
        if (colors == null) return;

        for (int i = 0; i < colors.Count; i++)
        {
            if (colors[i] == null) continue;
            if (!string.IsNullOrEmpty(limitSufix))
            {
                if (!colors[i].containerId.Contains(limitSufix)) continue;
            }

            if (_matsOfFurniture == null) _matsOfFurniture = new Dictionary<string, MatModContainer>();
            MatModContainer container = new MatModContainer();
            container.area = colors[i].area;

            if (colors[i].lot != null)
            {
                if (container.lot == null)
                {
                    container.lot = CatalogObjectStatic.FindLotById(colors[i].lot.id);
                }
            }


            if (colors[i].matMod != null)
            {
                //создаются колоры
                container.mod = new MatMod(colors[i].matMod.colorSets,
                                                            colors[i].matMod.textureScale,
                                                            colors[i].matMod.textureOffset,
                                                            colors[i].matMod.mapingRotate,
                                                            colors[i].matMod.props);
                // для не кастомных элементов ставим оригинальную текстуру если она присутствует
                if(colors[i].matMod.useTextureFromSets && this.lot != null && this.lot.sets != null)
                {
                    SetItem set = this.lot.GetSetById(colors[i].containerId);
                    if(set != null && set.mapping != null && set.mapping.sourceTexture != null)
                    {
                        container.mod.overrideTexture = UnityEngine.Object.Instantiate(set.mapping.sourceTexture);
                        container.mod.textureSetuped = true;
                    }
                }                
            }   

            //для неизменяемых деталей 
            if (!_matsOfFurniture.ContainsKey(colors[i].containerId))
            {
                _matsOfFurniture.Add(colors[i].containerId, container);    
            }
            else
            {
                if (_resetColors)
                {
                    if (!_matsOfFurniture[colors[i].containerId].area.Approximately(0, 1e-06f)) container.area = _matsOfFurniture[colors[i].containerId].area;
                    _matsOfFurniture[colors[i].containerId] = container;
                }
            }
        }
    }

    public IEnumerator ResetTexturesFromAsset()
    {
        if (lot == null || instanceGO == null) yield break;

        MaterialSetter materialSetter = instanceGO.GetComponent<MaterialSetter>();
        if (materialSetter == null) yield break;

        LoadManager.DownloadItem item = LoadManager.GetDIForLot(lot);
        if (item == null || (!item.assetBundle)) yield break;

        for (var i = 0; i < materialSetter.confs.Count; i++)
        {
            var objs = item.assetBundle.LoadAssetWithSubAssets(materialSetter.confs[i].mr.name);
            for (var l = 0; l < objs.Length; l++)
            {
                Debug.Log("asset_" + l + ": " + objs[l]);
            }
        }
        yield break;
    }

    public void SetUsFloorOnVR()
    {
        // Renames the instance and every child holding a MeshRenderer by appending "_floor_on_vr".
        // The b_setAsFloorOnVR option only has to be present, not true, and each call appends the
        // suffix again.
        if (instanceGO != null && HasOption("b_setAsFloorOnVR"))
        {
            instanceGO.name = string.Format("{0}_floor_on_vr", instanceGO.name);
            MeshRenderer[] meshs = instanceGO.GetComponentsInChildren<MeshRenderer>();
            for (var i = 0; i < meshs.Length; i++)
            {
                meshs[i].gameObject.name = string.Format("{0}_floor_on_vr", meshs[i].gameObject.name);
            }
        }
    }

    public float CoutSumLight()
    {
        // Returns 0 unless there is an instance, the lot belongs to the Light group and its
        // ConfigureLights modifier holds JSON that decodes to a table.
        if (instanceGO == null) return 0;
        if (lot.groupType != CatalogType.Light) return 0;

        string lightData = lot.Get2DModifierValue("ConfigureLights", "");

        if (string.IsNullOrEmpty(lightData)) return 0;

        Hashtable lightsHt = JSON.JsonDecodeH(lightData);

        if (lightsHt == null) return 0;

        float sum = 0;

        // Each top-level key names dummy objects whose names contain "lightdum_<key>"; keys with
        // no such objects add nothing.
        foreach (var key in lightsHt.Keys)
        {
            List<GameObject> finded = null;
            CUtility.CollectObjectByContainsName(instanceGO, String.Format("lightdum_{0}", key), ref finded);

            if (finded != null)
            {

                Hashtable typeHt = lightsHt[key] as Hashtable;

                if (typeHt != null)
                {
                    float sphW = 0;
                    float recW = 0;

                    float sphA = 0;
                    float recA = 0;
                    foreach (string type in typeHt.Keys)
                    {
                        Hashtable con = typeHt[type] as Hashtable;
                        if (con == null)
                            continue;

                        if (type.Equals("vraySphere"))
                        {
                            // A sphere light contributes intensity times surface area 4πr².
                            // Example: intensity 10 and radius 0.1 give area about 0.1257 and
                            // 1.257 per dummy.
                            sphW = CUtility.TryGetFloat(con, "intensity", 0);
                            float r = CUtility.TryGetFloat(con, "radius", 0);
                            sphA = 4 * Mathf.PI * r * r;
                        }

                        else if (type.Equals("vrayRectangle"))
                        {
                            // A rectangle light contributes intensity times uSize times vSize.
                            recW = CUtility.TryGetFloat(con, "intensity", 0);
                            recA = CUtility.TryGetFloat(con, "uSize", 0) * CUtility.TryGetFloat(con, "vSize", 0);
                        }

                        if (type.Equals("uLight"))
                        {
                            float intensity = (float)CUtility.TryGetValue(con, "intensity", 0f);
                        }
                    }

                    // The light's total is multiplied by the number of dummies carrying it.
                    // Example: 1.257 per dummy with 3 dummies adds about 3.77 before the final
                    // scaling.
                    sum += (sphW * sphA + recW * recA) * finded.Count;
                }
                
            }
        }

        // коефф для перевода в вт площадь - м2
        return sum * 23.4375f;

    }

    public IEnumerator SetupSets(Lot _lot)
    {
        // Runs the two-argument version as a nested coroutine without replacing existing entries.
        yield return StartCoroutine(SetupSets(_lot, false));
    }

	public IEnumerator SetupSets(Lot _lot, bool replaceExisted)
	{
		// A missing lot or set list still marks sets as set up, so anything waiting on setsSetuped
		// is not left waiting.
		if(_lot == null || _lot.sets == null)
		{
			setsSetuped = true;
			yield break;
		}

		List<string> lotIds = new List<string>();
		// Only the first lot id of each set is fetched, because that is the one a set's material
		// comes from here.
		for(int i = 0; i < _lot.sets.Count; i++)
		{
			if(_lot.sets[i].lotids != null && _lot.sets[i].lotids.Count > 0)
			{
				lotIds.Add(_lot.sets[i].lotids[0]);
			}
		}
		// Waits for the catalog fetch of those ids before SetupSetsNow builds the entries; set ids
		// are passed on lower-cased.
		yield return StartCoroutine(CatalogObjectStatic.GetLotsByIds(lotIds));
		
		SetupSetsNow(_lot, replaceExisted, true);
		
		setsSetuped = true;
	}

	public IEnumerator SetupSetsForCeilPlinth(Lot _lot, bool replaceExisted)
	{
		if (_lot == null || _lot.sets == null)
		{
			setsSetuped = true;
			yield break;
		}

		List<string> lotIds = new List<string>();
		for (int i = 0; i < _lot.sets.Count; i++)
		{
			if (_lot.sets[i].lotids != null && _lot.sets[i].lotids.Count > 0)
			{
				lotIds.Add(_lot.sets[i].lotids[0]);
			}
		}
		yield return StartCoroutine(CatalogObjectStatic.GetLotsByIds(lotIds));

		// Same as SetupSets except that set ids keep their case.
		SetupSetsNow(_lot, replaceExisted, false);

		setsSetuped = true;
	}

	public void SetupSetsNow(Lot _lot, bool replaceExisted = false, bool idToLower = true)
	{
		// Requires _lot.sets to be non-null, since only the coroutine wrappers check it. Each set
		// becomes a SetterInfo, whose id, lot and mod build the candidate container.
		if (_matsOfFurniture == null) _matsOfFurniture = new Dictionary<string, MatModContainer>();

		for (int i = 0; i < _lot.sets.Count; i++)
        {
            SetterInfo infoSetter = new SetterInfo(_lot.sets[i], idToLower);

			MatModContainer mmc = new MatModContainer(infoSetter.lot, infoSetter.mod);
			
			// сет из лота пустой - вытащить материал из префаба
			if(mmc.lot == null && mmc.mod == null)
			{
				// An empty set takes the prefab's current material for that slot, so the slot
				// still has a MatMod to apply.
				mmc.mod = new MatMod(GetMaterialContainerByMeshMatId(infoSetter.id));
			}
			
			// A new id is added; an existing one is replaced when replaceExisted is set. Otherwise
			// only an entry with no lot and a missing or prop-less mod takes the set's mod, so
			// colors the user already chose are not overwritten.
			if(!_matsOfFurniture.ContainsKey(infoSetter.id))
			{
				_matsOfFurniture.Add (infoSetter.id, mmc);
			}
			else if(replaceExisted)
			{
				_matsOfFurniture[infoSetter.id] = mmc;
			}
			else if(_matsOfFurniture[infoSetter.id].lot == null)
			{
				if(_matsOfFurniture[infoSetter.id].mod == null || string.IsNullOrEmpty(_matsOfFurniture[infoSetter.id].mod.props))
				{
					_matsOfFurniture[infoSetter.id].mod = mmc.mod;
				}
			}
		}

        setsSetuped = true;
	}

    public Dictionary<string, MatModContainer> GetMatsOfFurniture()
    {
        return _matsOfFurniture;
    }

    public bool ContainsMat(string _id)
    {
        if (string.IsNullOrEmpty(_id) || _matsOfFurniture == null) return false;
        // Matches any key that contains _id as a substring, for example "door" matches
        // "left_door_1"; HasMatWithId needs the exact key.
        foreach (string key in _matsOfFurniture.Keys)
        {
            if (key.Contains(_id))
            {
                return true;
            }
        }
        return false;
    }

    public void SetMatsOFFurniture(Dictionary<string, MatModContainer> _mats)
    {
        // A null argument leaves the current map as it is. Otherwise the map is rebuilt from
        // clones of the non-null entries, so later edits do not reach the caller's containers.
        if (_mats == null) return;
        _matsOfFurniture = new Dictionary<string, MatModContainer>();
        foreach (string key in _mats.Keys)
        {
            if (!_matsOfFurniture.ContainsKey(key) && _mats[key] != null)
            {
                _matsOfFurniture.Add(key, _mats[key].Clone());
            }
        }
    }

    public void SetMat(SetItem item)
    {
        // Uses the first lot id of the set item and overwrites any existing entry for item.id; an
        // item without lot ids changes nothing.
        if (item.lotids == null || item.lotids.Count <= 0) return;

        if (_matsOfFurniture == null) _matsOfFurniture = new Dictionary<string, MatModContainer>();

        MatModContainer mmc = new MatModContainer(CatalogObjectStatic.FindLotById(item.lotids[0]));

        if (_matsOfFurniture.ContainsKey(item.id))
        {
            _matsOfFurniture[item.id] = mmc;
        }
        else
        {
            _matsOfFurniture.Add(item.id, mmc);
        }
    }

    public bool HasMatWithId(string id)
    {
        if (_matsOfFurniture == null) return false;
        return _matsOfFurniture.ContainsKey(id);
    }

    public MatModContainer GetMatWithId(string id)
    {
        if (_matsOfFurniture == null) return null;
        return _matsOfFurniture.ContainsKey(id) ? _matsOfFurniture[id] : null;
    }

    public void SetMatWithId(string id, MatModContainer mmc, bool replaceExist = false)
    {
        if (_matsOfFurniture == null) _matsOfFurniture = new Dictionary<string, MatModContainer>();

        // An existing id is replaced only when replaceExist is true and is otherwise left
        // untouched.
        if(_matsOfFurniture.ContainsKey(id))
        {
            if (replaceExist)
            {
                
                _matsOfFurniture[id] = mmc;
            }
            else
            {
                return;
            }

        }
        else
        {
            _matsOfFurniture.Add(id, mmc);
        }
    }

    public void SetupMats(SetterInfo setter)
    {
        // Uses the setter's own id as the map key.
        SetupMats(setter.id, setter);
    }

    private void SetupMats(string id, SetterInfo setter)
    {
        // The map is created even when setter is null, before the null check returns.
        if(_matsOfFurniture == null) _matsOfFurniture = new Dictionary<string, MatModContainer>();
        if(setter == null) return;

        // A lot on an existing entry updates its lot and mod in place, which keeps its area. The
        // unsupported-status refresh and the area update are scheduled, and the mod branch below
        // is skipped.
        if(setter.lot != null)
        {
            if(_matsOfFurniture.ContainsKey(id) && _matsOfFurniture[id] != null)
            {
                _matsOfFurniture[id].lot = setter.lot;
                _matsOfFurniture[id].mod = setter.mod;
                _matsOfFurniture[id].UpdateUnsupportedStatus();
                StartCoroutine(UpdateDopInfo(setter));
                return;
            }

            // A key mapped to null is removed first, because Dictionary.Add throws on a duplicate
            // key.
            if(_matsOfFurniture.ContainsKey(id)) _matsOfFurniture.Remove(id);

            _matsOfFurniture.Add(id, new MatModContainer(setter.lot));
        }

        // Runs for a new lot entry too: the mod is then set on the container just added. removeLot
        // clears the lot so that only the color mod stays.
        if(setter.mod != null)
        {
            if(_matsOfFurniture.ContainsKey(id) && _matsOfFurniture[id] != null)
            {
                _matsOfFurniture[id].mod = setter.mod;
                _matsOfFurniture[id].UpdateUnsupportedStatus();

                if(setter.removeLot) _matsOfFurniture[id].lot = null;
            }
            else
            {
                if(_matsOfFurniture.ContainsKey(id)) _matsOfFurniture.Remove(id);
                _matsOfFurniture.Add(id, new MatModContainer(setter.mod));
            }
        }

        StartCoroutine(UpdateDopInfo(setter));
    }

    /// <summary>
    /// Waits four frames before reading meshes. The area is recomputed only when the runtime type
    /// is exactly Room or UFWallsPlan, not a subclass of them.
    /// </summary>
    private IEnumerator UpdateDopInfo(SetterInfo info)
    {
        yield return null;
        yield return null;
        yield return null;
        yield return null;

        List<MaterialSetter> ms = new List<MaterialSetter>();
        
        if(GetType() == typeof(UFWallsPlan)) // стены плана UFWallsPlan могут мутировать, такие стены нельзя заполнять результатами работы старого UpdateDopInfo
        {
            // в этом случае мы подтягиваем информацию из детей
            var plan = this as UFWallsPlan;

            if(plan.solidWallPart1 != null)
            {
                ms.AddRange(plan.solidWallPart1.GetComponentsInChildren<MaterialSetter>());
            }

            if(plan.solidWallPart2 != null)
            {
                ms.AddRange(plan.solidWallPart2.GetComponentsInChildren<MaterialSetter>());    
            }

            if(plan.solidWallCommonPart != null)
            {
                ms.AddRange(plan.solidWallCommonPart.GetComponentsInChildren<MaterialSetter>());
            }
        }
        else
        {
            // Other types read every MaterialSetter under the target from SetupMatsTo, or under
            // this object when there is no target.
            var objs = target != null ? target.GetComponentsInChildren<MaterialSetter>() : gameObject.GetComponentsInChildren<MaterialSetter>();

            ms.AddRange(objs);
        }

        MatModContainer container = null;
        
        // Stops if the entry was removed during the frames spent waiting.
        if(!_matsOfFurniture.TryGetValue(info.id, out container)) yield break;

        if(ms != null && ms.Count > 0)
        {
            for(int i = 0; i < ms.Count; i++)
            {
                for(int j = 0; j < ms[i].confs.Count; j++)
                {
                    if(ms[i].confs[j].mr == null) continue;
                    if(ms[i].confs[j].id == info.id)
                    {
                        if(GetType() == typeof(Room) || GetType() == typeof(UFWallsPlan))
                        {
                            // Стены-плиты перебивают этот пересчет в наследниках
                            container.area = FUtilities.VolumeOfMesh(ms[i].confs[j].mr.GetComponent<MeshFilter>().sharedMesh, ms[i].confs[j].matIndx);
                        }

                        // Ends the scan of one setter at its first matching config; later setters
                        // can still match and overwrite the area, so the last match wins.
                        break;
                    }
                }
            }
        }
    }

    public void SaveMaterial(SetterInfo setter)
    {
        if (_matsOfFurniture == null) 
            _matsOfFurniture = new Dictionary<string, MatModContainer>();
        
        // Assigned to MaterialSetter.RefDo by SetupMatsTo and needs target to be set. The change
        // is stored only when the target has a MaterialSetter, while OnMatSetup goes to this
        // object's components in every case and needs no receiver.
        if (target.GetComponent<MaterialSetter>() != null)
            SetupMats(setter);

        gameObject.SendMessage("OnMatSetup", SendMessageOptions.DontRequireReceiver);         
    }

    public IEnumerator SetupMatsTo(GameObject go, bool dropLots = false)
    {
        MaterialSetter ms = null;
        if (go != null)
        {
            // Remembers go as the target and routes its MaterialSetter's RefDo callbacks to
            // SaveMaterial.
            target = go;
            ms = go.GetComponent<MaterialSetter>();
            
            if (ms != null)
            {
                ms.RefDo = SaveMaterial;
            }
        }

        if (_matsOfFurniture != null)
        {
            if(ms != null && ms.confs != null)
            {
                for (int i = 0; i < ms.confs.Count; i++)
                {
                    // A config whose id is missing takes over an entry stored as "<id>_crunched".
                    // Example: config "seat" with only "seat_crunched" in the map moves that entry
                    // to "seat".
                    if (!_matsOfFurniture.ContainsKey(ms.confs[i].id))
                    {                                           
                        string admId = string.Format("{0}_crunched", ms.confs[i].id);    
                        if (_matsOfFurniture.ContainsKey(admId))
                        {
                            _matsOfFurniture.Add(ms.confs[i].id, _matsOfFurniture[admId]);
                            _matsOfFurniture.Remove(admId);
                        }
                    }
                }
            }

            // Goes over a snapshot of the keys while the lot preloads run alongside each other.
            List<string> keys = new List<string>();
            keys.AddRange(_matsOfFurniture.Keys);

            int preloadCount = 0;

            foreach (string key in keys)
            {
                if(_matsOfFurniture.ContainsKey(key) && _matsOfFurniture[key] != null && _matsOfFurniture[key].lot != null)
                {
                    ++preloadCount;
                    // Each completion callback lowers the counter, and the loop below resumes only
                    // after every callback has run.
                    CommonHelper.RunCoroutine(_matsOfFurniture[key].lot.Preload(), ()=>{ --preloadCount; });
                }
            }

            while(preloadCount != 0)
            {
                yield return null;
            }

            // Applies the entries only after all lots have finished preloading. Without a map, the
            // scene object is told to read its materials with OnUpdateMatsFromScene.
            OnlySetupMatsConfigs(go, dropLots);
        }
        else if (go != null)
        {
            go.SendMessage("OnUpdateMatsFromScene", SendMessageOptions.DontRequireReceiver);         
        }        
    }

    public void OnlySetupMatsConfigs(GameObject instanceGO, bool dropLots = false)
    {
        // The parameter hides the instanceGO field. The fallback material comes from
        // GetMaterialContainerByMeshMatId, which by default reads the field, not the object passed
        // in.
        if (_matsOfFurniture == null || instanceGO == null)
            return;

        MaterialSetter ms = instanceGO.GetComponent<MaterialSetter>();
        if (ms == null)
            return;

        List<string> keys = new List<string>();
        keys.AddRange(_matsOfFurniture.Keys);

        foreach (string key in keys)
        {
            if (_matsOfFurniture.ContainsKey(key))
            {
                MatModContainer mod = _matsOfFurniture[key];
                if (mod != null)
                {
                    // An entry without a lot and without usable mod props takes the prefab's
                    // material for that slot; if none is found and the mod is still null, it gets
                    // an empty MatMod.
                    if (mod.lot == null)
                    {
                        if(mod.mod == null || string.IsNullOrEmpty(mod.mod.props))
                        {
                            MaterialContainer mc = GetMaterialContainerByMeshMatId(key);
                            if(mc != null)
                            {
                                mod.mod = new MatMod(mc);
                            }
                            else if(mod.mod == null)
                            {
                                mod.mod = new MatMod();
                            }
                        }
                    }

                    // Each entry is sent as a SetterInfo; dropLots becomes removeLot, as
                    // ResetMaterialsToDefault uses it.
                    SetterInfo setter = new SetterInfo(key, mod.lot);
                    setter.mod = mod.mod;
                    setter.removeLot = dropLots;
                    if (ms != null)
                        ms.SetupMatConfigFromLot(setter);
                    else if (instanceGO != null)
                        instanceGO.SendMessage("OnlySetupMatConfigFromLot", setter, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    public void UpdateAreaBy(GameObject go)
    {
        if (_matsOfFurniture == null) return;

        MaterialSetter ms = go.GetComponent<MaterialSetter>();
        if (ms == null || ms.confs == null) return;

        // Adds an empty container for any config id not yet in the map. Configs without a renderer
        // get the entry but keep their area.
        for (int i = 0; i < ms.confs.Count; i++)
        {
            if (!_matsOfFurniture.ContainsKey(ms.confs[i].id))
            {
                _matsOfFurniture.Add(ms.confs[i].id, new MatModContainer());
            }

            if (ms.confs[i].mr == null) continue;
            // The area is the value VolumeOfMesh gives for the submesh at matIndx of the
            // renderer's shared mesh.
            _matsOfFurniture[ms.confs[i].id].area = FUtilities.VolumeOfMesh(ms.confs[i].mr.GetComponent<MeshFilter>().sharedMesh, ms.confs[i].matIndx);
        }

    }

    public List<FSSurface> GetColors()
    {
        // Returns null when there is no map, and entries with empty keys are skipped. Each lot is
        // reduced to its id only.
        if (_matsOfFurniture == null) return null;

        List<FSSurface> colors = new List<FSSurface>();
        foreach (string key in _matsOfFurniture.Keys)
        {
            if (string.IsNullOrEmpty(key)) continue;
            FSSurface color = new FSSurface();
            color.containerId = key;
            color.lot = _matsOfFurniture[key].lot == null ? null : new FSLot(_matsOfFurniture[key].lot.id);
            
            if(_matsOfFurniture[key].mod != null)
            {
                // The last flag is true only for a mod-only entry whose texture came from the
                // lot's sets.
                color.matMod = new FSMatMod(_matsOfFurniture[key].mod.colorSets,
                                           _matsOfFurniture[key].mod.textureScale,
                                           _matsOfFurniture[key].mod.textureOffset,
                                           _matsOfFurniture[key].mod.mapingRotate,
                                           _matsOfFurniture[key].mod.props,
                                           //если стоит родная текстура что-то должно остаться, так как пока в симпл 
                                           //колоры не попадает тексура, которая была загружена 
                                           _matsOfFurniture[key].lot == null && _matsOfFurniture[key].mod.textureSetuped);
            }

            color.area = _matsOfFurniture[key].area;
            colors.Add(color);
        }


        return colors;
    }


    public Hashtable GetColorsH()
    {
        // Produces {"colors": [surface tables]}; with no map the array is empty.
        List<FSSurface> surfs = GetColors();

        ArrayList arr = new ArrayList();
        for(int i = 0; surfs != null && i < surfs.Count; i++)
        {
            arr.Add(surfs[i].GetHSurface());
        }

        Hashtable ht = new Hashtable();
        ht.TrySetValue("colors", arr);

        return ht;
    }

    /// <summary>
    /// Reverses GetColorsH and applies with resetColors true, so existing slots are replaced.
    /// </summary>
    public IEnumerator SetupColorsH(Hashtable _ht)
    {
        if(_ht == null) yield break;
        ArrayList arr =_ht.TryGetArray("colors");
        if(arr == null) yield break;

        List<FSSurface> surfs = new List<FSSurface>();
        for(int i = 0; i < arr.Count; i++)
        {
            surfs.Add(new FSSurface(arr[i] as Hashtable));
        }

        yield return SetupColors(surfs, true);
    }

    public void RemoveColor(string _id)
    {
        // Removes only an exact key; an empty id or an empty map does nothing.
        if (string.IsNullOrEmpty(_id) || _matsOfFurniture == null || _matsOfFurniture.Count == 0) return;

        if (_matsOfFurniture.ContainsKey(_id))
        {
            _matsOfFurniture.Remove(_id);
        }
    }

    public void Clear()
    {
        // Empties the map but keeps the same instance; setsSetuped is not changed.
        if (_matsOfFurniture != null)
            _matsOfFurniture.Clear();
    }

    //POPOBJECT

    public virtual void OnDontShowOnRednerChange(bool _b)
    {
        // Goes through DontShowOnReder's setter, so only this object's own option changes.
        DontShowOnReder = _b;
    }

    public virtual void OnDontCutOn360Change(bool _b)
    {
        // Stored under b_dontcut_uploadwidget, a different key from CutOn360's b_cut_uploadwidget.
        SetOption("b_dontcut_uploadwidget", _b);
    }

    public virtual void SetupMatConfigFromLot2D(SetterInfo _mat)
    {
        // Passes the setter straight to the instance's MaterialSetter without touching the
        // material map.
        if (instanceGO != null)
        {
            MaterialSetter ms = instanceGO.GetComponent<MaterialSetter>();
            if (ms != null)
            {
                ms.SetupMatConfigFromLot(_mat);
            }
        }
    }

    /// <summary>
    /// Setups the color for all mats.
    /// </summary>
    /// <param name="val">Value.</param>
    /// <param name="type">Material props type.</param>

    public void SetupColorForAllMats(Color val, string type = null, bool onlyNotColored = false)
    {
        // For every entry, props come from the container and otherwise from the prefab material,
        // and entries without props are skipped. A non-empty type limits the change to entries
        // whose props contain it. A new MatMod starts with this color, unit scale and zero
        // rotation; an existing one gets the color added.
        if (_matsOfFurniture == null) return;
        foreach(var pair in _matsOfFurniture)
        {
            string props = pair.Value.GetRelevantProperties();

            // если нет клрсоетов, считаем с оригинальных материалов объекта
            if (string.IsNullOrEmpty(props))
            {
                props = GetMaterialProbsByMeshMatId(pair.Key);
            }

            if (!string.IsNullOrEmpty(props))
            {
                if(!string.IsNullOrEmpty(type))
                {
                    if (!props.Contains(type)) continue;
                }

                if (pair.Value.mod == null)
                {
                    pair.Value.mod = new MatMod(val, Vector2.one, 0, props);
                }
                else
                {
                    pair.Value.mod.AddColor(val);
                }
            }
        }
    }

    public void InitSetsFromInstace3D()
    {
        // Fills in a mapping only for sets that have lot ids and no mapping yet, writing it into
        // the lot's set items.
        if (instanceGO == null) return;
        if (lot == null) return;
        if (lot.sets == null) return;

        MaterialSetter ms = instanceGO.GetComponent<MaterialSetter>();
        if (ms == null) return;

        for(int i = 0; i < lot.sets.Count; i++)
        {
            SetItem item = lot.sets[i];
            if(item != null && item.lotids != null && item.lotids.Count > 0 && item.mapping == null)
            {
                MeshMatConfig conf = ms.GetConfigById(item.id);
                if (conf == null || conf.mr == null) continue;

                // The current renderer material supplies angle, color, props, offset and the
                // _MainTex scale, with overrideScale switched on.
                MaterialContainer mc = MaterialBrokerStatic.SharedMaterialContainer(conf.mr);

                item.mapping = new ComponentMapping()
                {
                    angle = MaterialsManager.GetMaterialAngle(mc),
                    color = mc.color,
                    matProps = MaterialsManager.GetMaterialProp(mc),
                    offset = mc.mainTextureOffset,
                    scale = MaterialsManager.GetMaterialScale(mc, "_MainTex"),
                    overrideScale = true
                };
            }
        }
    }

    public void SetupDefaultMeshLightIntensityForAll(float val)
    {
        if (lot == null) return;
        if (lot.sets == null) return;

        // Writes the coefficient under f_LightCoef_<setId> for each set, replacing earlier values.
        for (int i = 0; i < lot.sets.Count; i++)
        {
            SetOptionLightCoef(val, lot.sets[i].id);
        }
    }

    public void SetOptionLightCoef(float val, string suffix = "", bool overwrite = true)
    {
        // Example: suffix "lamp" gives "f_LightCoef_lamp", and an empty suffix gives
        // "f_LightCoef". With overwrite false the value is written only when the option is absent.
        string optionName = string.Format("f_LightCoef{0}", !string.IsNullOrEmpty(suffix) ? "_" + suffix : "");

        if (overwrite) SetOption(optionName, val);
        else
        {
            if (!HasOption(optionName)) SetOption(optionName, val);
        }
    }

    public float GetOptionLightCoef(float def = 1f, string suffix = "")
    {
        return GetOption(string.Format("f_LightCoef{0}", !string.IsNullOrEmpty(suffix) ? "_" + suffix : ""), def);
    }

    public LightColorType GetOptionLightColorType(LightColorType def, string suffix = "")
    {
        // Stored as an int and cast back to the enum; the default is passed as its int value.
        return (LightColorType)GetOption(string.Format("i_LightColorType{0}", !string.IsNullOrEmpty(suffix) ? "_" + suffix : ""), (int)def);
    }

    public void SetOptionLightColorType(LightColorType val, string suffix = "", bool overwrite = true)
    {
        string optionName = string.Format("i_LightColorType{0}", !string.IsNullOrEmpty(suffix) ? "_" + suffix : "");

        if (overwrite) SetOption(optionName, (int)val);
        else
        {
            if (!HasOption(optionName)) SetOption(optionName, (int)val);
        }
    }

    public void SetOptionEnableLight(bool val, string suffix = "", bool overwrite = true)
    {

        // Same key rule as the light coefficient, under b_EnableLight.
        string optionName = string.Format("b_EnableLight{0}", !string.IsNullOrEmpty(suffix) ? "_" + suffix : "");

        if (overwrite) SetOption(optionName, val);
        else if (!HasOption(optionName)) SetOption(optionName, val);
    }

    public bool GetOptionEnableLight(bool def = true, string suffix = "")
    {
        // The light counts as enabled unless the option says otherwise.
        return GetOption(string.Format("b_EnableLight{0}", !string.IsNullOrEmpty(suffix) ? "_" + suffix : ""), def);
    }

    /// <summary>
    /// Sets the options from specified str.
    /// </summary>
    /// <returns>The options from str.</returns>
    /// <param name="str">String.</param>
    public virtual void SetupOptions(string data)
    {
        // Replaces the whole table, so earlier options are discarded, then reloads Hidden, Locked
        // and DontCut from it.
        options = OptionsStringToHashtable(data);

        LoadVariablesFromOptions();
    }

    public virtual void SetupOptions(Hashtable _options)
    {
        // Keeps a reference to the caller's Hashtable, so later SetOption calls change that same
        // table.
        options = _options;

        LoadVariablesFromOptions();
    }

    public static Hashtable OptionsStringToHashtable(string data)
    {
        // Parses "name:value;name:value". The first letter of the name picks the type: f float, i
        // int, s string kept as stored (still escaped), b bool, c through FromPOPString. Example:
        // "i_ver:2;f_LightCoef:0.5" gives int 2 and float 0.5.
        Hashtable ht = new Hashtable();

        if (string.IsNullOrEmpty(data))
            return ht;

        string[] items = data.Split(';');
        if (items.Length == 0)
            return ht;

        for (int i = 0; i < items.Length; i++)
        {
            string[] item = items[i].Split(':');
            // Items without a colon, including an empty one after a trailing ';', are dropped, as
            // are names with any other first letter. Only the text between the first and second
            // colon becomes the value.
            if (item.Length > 1)
            {
                if (item[0].IndexOf('f') == 0)
                    ht.TrySetValue(item[0], CUtility.ToFloat(item[1]));
                else if (item[0].IndexOf('i') == 0)
                    ht.TrySetValue(item[0], CUtility.ToInt(item[1]));
                else if (item[0].IndexOf('s') == 0)
                    ht.TrySetValue(item[0], item[1]);
                else if (item[0].IndexOf('b') == 0)
                    ht.TrySetValue(item[0], CUtility.ToBool(item[1]));
                else if (item[0].IndexOf('c') == 0)
                    ht.TrySetValue(item[0], FUtilities.FromPOPString(item[1]));
            }
        }

        return ht;
    }

    /// <summary>
    /// Gets the options.
    /// </summary>
    /// <returns>The options.</returns>
    public virtual string GetOptions()
    {
        // Writes Hidden, Locked and DontCut back first, so the string always carries them.
        SaveVariablesToOptions();

        string data = string.Empty;

        if (options == null)
            return data;
        
        
        foreach (DictionaryEntry entry in options)
        {
            string div = ";";
            if (data.Length == 0)
                div = string.Empty;

            // Joins "key:value" pairs with ';' using ToString on each value; the order follows
            // Hashtable enumeration, which is not fixed.
            data += string.Format("{0}{1}:{2}", div, entry.Key.ToString(), entry.Value.ToString());
        }

        return data;
    }

    /// <summary>
    /// Sets the option.
    /// </summary>
    /// <param name="nameOption">Name option.</param>
    /// <param name="valOption">Value option.</param>
    public virtual void SetOption(string nameOption, object valOption)
    {
        // Creates the table on first use. Values for "s_" keys are URL-escaped and must be
        // strings, since the cast throws InvalidCastException otherwise.
        if (options == null)
        {
            options = new Hashtable();
        }

        if (nameOption.StartsWith("s_"))
        {
            valOption = UnityWebRequest.EscapeURL((string)valOption);
        }

        if (options.ContainsKey(nameOption))
        {
            options[nameOption] = valOption;
        }
        else
        {
            options.Add(nameOption, valOption);
        }
    }

    public virtual void SetOptionH(string nameOption, Hashtable valOption)
    {
        // Stores the Hashtable as JSON text; GetOptionH decodes it after URL-unescaping.
        SetOption(nameOption, JSON.JsonEncodeH(valOption, true));
    }

    /// <summary>
    /// Gets the option of_ object.
    /// </summary>
    /// <returns>The option of_ object.</returns>
    /// <param name="nameOption">Name option.</param>
    public virtual object GetOption(string nameOption, object def)
    {
        // "s_" values are unescaped and returned as strings. For other keys the default is
        // returned when the stored type differs; for example, stored int 3 with default 3f returns
        // 3f.
        if (options == null) return def;

        if (options.ContainsKey(nameOption))
        {
            if (nameOption.StartsWith("s_"))
            {
                return UnityWebRequest.UnEscapeURL((string)options[nameOption]);
            }
            else
            {
                if (options[nameOption].GetType() != def.GetType())
                {
                    return def;
                }
            }
            return options[nameOption];
        }
        else
            return def;
    }

    public virtual string GetOption(string nameOption, string def = "")
    {
        if (options == null) return def;
        // Unescapes every value read through this overload, not only those under "s_" keys.
        return UnityWebRequest.UnEscapeURL(options.TryGetString(nameOption, def));
    }

    public virtual bool GetOption(string nameOption, bool def)
    {
        if (options == null) return def;
        // Calls such as GetOption("b_x", false) bind to this bool overload rather than the object
        // one, and no unescaping is done.
        return options.TryGetBool(nameOption, def);
    }

    public virtual int GetOption(string nameOption, int def)
    {
        if (options == null) return def;
        return options.TryGetInt(nameOption, def);
    }

    public virtual bool OptionsContainName(string partOfNameOption)
    {
        // Matches on a substring of the key rather than the full key.
        if (options == null) return false;

        foreach (DictionaryEntry entry in options)
        {
            if (entry.Key.ToString().Contains(partOfNameOption))
                return true;
        }

        return false;
    }

    public virtual float GetOption(string nameOption, float def)
    {
        if (options == null) return def;
        return options.TryGetFloat(nameOption, def);
    }

    public virtual Dictionary<string, Hashtable> GetOptionsHByContains(string partOfNameOption)
    {
        return GetOptionsHByContainsName(options, partOfNameOption);
    }

    public static Dictionary<string, Hashtable> GetOptionsHByContainsName(Hashtable opts, string partOfNameOption)
    {
        // Static so it can run on any option table. Each value whose key contains the fragment is
        // URL-unescaped and then JSON-decoded.
        Dictionary<string, Hashtable> dict = new Dictionary<string, Hashtable>();

        if (opts == null) return dict;

        foreach (DictionaryEntry entry in opts)
        {
            if (entry.Key.ToString().Contains(partOfNameOption))
            {
                if (!dict.ContainsKey(entry.Key.ToString()))
                {
                    dict.Add(entry.Key.ToString(), JSON.JsonDecodeH(WWW.UnEscapeURL(entry.Value.ToString())));
                }
            }
        }
        return dict;
    }

    public Dictionary<string, string> GetOptionsByContainsName(string partOfNameOption)
    {
        // Like GetOptionsHByContainsName but returns the unescaped text without decoding it.
        Dictionary<string, string> dict = new Dictionary<string, string>();

        if (options == null) return dict;

        foreach (DictionaryEntry entry in options)
        {
            if (entry.Key.ToString().Contains(partOfNameOption))
            {
                if (!dict.ContainsKey(entry.Key.ToString()))
                {
                    dict.Add(entry.Key.ToString(), WWW.UnEscapeURL(entry.Value.ToString()));
                }
            }
        }

        return dict;
    }

    public virtual Hashtable GetOptionH(string nameOption)
    {
        if (options == null) return null;
        // Returns null when the option is missing or empty.
        string escapedJson = options.TryGetString(nameOption, string.Empty);
        if (string.IsNullOrEmpty(escapedJson)) return null;
        return JSON.JsonDecodeH(WWW.UnEscapeURL(escapedJson));
    }

    public virtual bool HasOption(string nameOption)
    {
        if (options == null) return false;

        return options.ContainsKey(nameOption);
    }

    public virtual void ReplaceInOptionNames(List<KeyValuePair<string, string>> pairs)
    {
        if (options == null) return;

        // Builds a new table. A key containing a pair's Key has that part replaced, for example
        // "f_LightCoef_old" with ("_old", "_new") becomes "f_LightCoef_new"; keys matching no pair
        // are copied. Two keys mapping to the same new name make Hashtable.Add throw.
        Hashtable ht = new Hashtable();

        foreach (string key in options.Keys)
        {
            bool f = true;
            foreach (KeyValuePair<string, string> pair in pairs)
            {
                if (key.Contains(pair.Key))
                {
                    string newKey = key.Replace(pair.Key, pair.Value);
                    ht.Add(newKey, options[key]);
                    f = false;
                }
            }

            if (f)
                ht.Add(key, options[key]);
        }

        // The field now points to the new table, so holders of the old reference no longer see
        // changes.
        options = ht;
    }

    /// <summary>
    /// Deletes the option.
    /// </summary>
    /// <param name="nameOption">Name option.</param>
    public virtual void DeleteOption(string nameOption)
    {
        if (options == null) return;

        if (options.ContainsKey(nameOption))
        {
            options.Remove(nameOption);
        }
    }

    /// <summary>
    /// Clears the options.
    /// </summary>
    public virtual void ClearOptions()
    {
        if (options == null) return;

        // Empties the table but keeps the same instance.
        options.Clear();
    }

    /// <summary>
    /// Loads the variables from options.
    /// </summary>
    public void LoadVariablesFromOptions()
    {
        // All three flags default to false when their options are missing.
        Hidden = GetOption("b_hidden", false);
        Locked = GetOption("b_lock", false);
        DontCut = GetOption("b_dontCut", false);
    }

    /// <summary>
    /// Saves the variables to options.
    /// </summary>
    public void SaveVariablesToOptions()
    {
        // Called by GetOptions, so a serialized string always reflects the current flags.
        SetOption("b_hidden", Hidden);
        SetOption("b_lock", Locked);
        SetOption("b_dontCut", DontCut);
    }

    /// <summary>
    /// Sets the preview for render.
    /// </summary>
    /// <param name="on">If set to <c>true</c> on.</param>
    public virtual void PreviewForRender(bool on)
    {
        // On makes the instance active. Off sets its active state from a stored bool that defaults
        // to false, so the instance stays hidden unless that option is set.
        if (instanceGO == null) return;

        if (on)
        {
            instanceGO.SetActive(true);
        }
        else
        {
            instanceGO.SetActive(GetOption("b_donb_dontShowOnRender", false));
        }
    }

    public virtual bool CutOn360
    {
        // индивидуальные настройки вырезки объекта в панорамах площадок (в группах есть индивидуальные, но также есть другой объект с CutPerformer на верху дерева)
        get
        {
            // Defaults to false when the option is missing.
            return GetOption("b_cut_uploadwidget", false);
        }

        set
        {
            SetOption("b_cut_uploadwidget", value);
        }
    }

    public virtual bool CutOn3D
    {
        // индивидуальные настройки вырезки объекта в панорамах площадок (в группах есть индивидуальные, но также есть другой объект с CutPerformer на верху дерева)
        get
        {
            // Separate from CutOn360: stored under b_cut_upload3dview and defaults to false.
            return GetOption("b_cut_upload3dview", false);
        }

        set
        {
            SetOption("b_cut_upload3dview", value);
        }

    }


    public virtual bool CameraVisibility
    {
        get
        {
            if (myGroup != null)
            {
                // объекты из групп отображаются только если родительсккая группа отображается
                if (!myGroup.CameraVisibility) 
                    return myGroup.CameraVisibility;
            }

            // индивидуальные настройки видимости объекта (объекты в группах так же могут иметь свои настройки, которые выполняются одновременно, условием видимости остается видимость группы, если группа есть)
            return GetOption("b_cameraVisibility", true) && !CutPreparer.InvisibleThisObject(this);
        }

        set
        {
            // Writes only this object's own flag; the group's visibility still applies in the
            // getter.
            SetOption("b_cameraVisibility", value);
        }
    }

    protected override async Task ResetMaterialsToDefault()
    {
        // Clears the map first, so only the lot's set defaults are rebuilt. Those defaults replace
        // anything left, and SetupMatsTo applies them with dropLots true.
        Clear();

        await CommonHelper.RunAndAwaitCoroutine(SetupSets(lot, true));
        await CommonHelper.RunAndAwaitCoroutine(SetupMatsTo(instanceGO, true));

        await Task.Yield();
    }

    /// <summary>
    /// Обновляет статус материалов на неподдерживаемые
    /// </summary>
    /// <returns>True - если есть неподдерживаемые материалы, false - если нет неподдерживаемых материалов</returns>
    public bool UpdateUnsupportedTypeMaterials()
    {
        // Refreshes every non-null container and raises CallOnObjectChange at most once per call,
        // only when some status actually changed.
        if (_matsOfFurniture == null) return false;

        bool hasUnsupportedMaterials = false;
        bool statusChanged = false;

        foreach (var matContainer in _matsOfFurniture.Values)
        {
            if (matContainer != null)
            {
                bool oldStatus = matContainer.IsMaterialTypeUnsupported;
                matContainer.UpdateUnsupportedStatus();

                if (oldStatus != matContainer.IsMaterialTypeUnsupported)
                {
                    statusChanged = true;
                }

                if (matContainer.IsMaterialTypeUnsupported)
                {
                    hasUnsupportedMaterials = true;
                }
            }
        }

        // Если статус изменился, вызываем событие изменения объекта
        if (statusChanged)
        {
            CallOnObjectChange();
        }

        return hasUnsupportedMaterials;
    }


}
