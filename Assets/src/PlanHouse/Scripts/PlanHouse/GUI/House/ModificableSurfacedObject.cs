/*
 * Builds tile patterns on the parts of a sliceable surface object, slices parts along cut lines,
 * tracks each part's material slots and exports or imports a part's slices, colors and patterns as
 * a JSON template. Pattern settings live in the object's options store under "s_Pattern_<name>"
 * and slice data under "s_slicePart<name>", so later rebuilds, flips, rotations and templates read
 * and write the same entries. Applying a pattern resolves the pattern and its materials from a
 * catalog lot, builds and clips tile meshes under a "Pattern" child, paints the tiles by material
 * id and then saves the settings back. Slicing detaches dependent renderers, cuts the part, waits
 * one frame for destroyed objects to go, rebuilds the MaterialSetter configs, applies colors and
 * materials, prunes unused material entries and finally rebuilds patterns from the saved settings.
 * Coroutines here are chained with yield return, so callers must run them through StartCoroutine
 * or another coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using OLDE;
using UnityEngine;

public class ModificableSurfacedObject : SurfacedObject
{
    public List<GameObject> parts;

    public virtual Vector3 center3d { get { return transform.localPosition; } }

    public virtual Vector3 GetNormalByKey(string _key) { return transform.forward; }
    public virtual Vector3 FlipDirection(Vector3 _flipNormal) { return transform.up; }

    #region PATTERNS WITH GENERIC DATA

    /// <summary>
    /// Passing null to SetPatternParamsForGO deletes the stored option, so the saved settings go
    /// first and then the built "Pattern" object that GetObjectByName finds is destroyed.
    /// </summary>
    public void ClearPatternForPart(GameObject part)
    {
        DevDebug.Log(string.Format("0000000000000000000000000 ClearPatternForPart {0}", part));
        SetPatternParamsForGO(part, null);

        var goPattern = part.GetObjectByName("Pattern");
        if (goPattern != null) Destroy(goPattern);
    }

    /// <summary>
    /// Returns the object that really carries the geometry. When the part's MeshRenderer is
    /// disabled and it has children, the first child with exactly the same name is used, e.g. a
    /// hidden "wallA" holding a child "wallA" yields that child. Otherwise the part itself comes
    /// back, and null stays null.
    /// </summary>
    private GameObject GetTruePart(GameObject part)
    {
        if (part == null) return null;

        MeshRenderer mr = part.GetComponent<MeshRenderer>();
        if (mr != null && !mr.enabled && mr.transform.childCount > 0)
        {
            for (int i = 0; i < mr.transform.childCount; i++)
            {
                Transform trChild = mr.transform.GetChild(i);
                if (trChild.name.Equals(part.name)) return trChild.gameObject;
            }
        }

        return part;
    }

    // Методы, касающиеся генерик паттернов
    private FSPattern GetPatternFromLot(Lot patternLot)
    {
        // Decodes the lot's "PatternData" modifier into a pattern. A null lot or an empty modifier
        // falls back to PatternManager.DefaultPattern, so callers always get the default rather
        // than null from these two cases.
        if (patternLot != null)
        {
            string dataString = patternLot.Get2DModifierValue("PatternData", "");
            if (!string.IsNullOrEmpty(dataString)) return new FSPattern(JSON.JsonDecodeH(dataString));
        }
        return PatternManager.DefaultPattern;
    }

    /// <summary>
    /// Full pattern pipeline for one part. It resolves the pattern and materials, makes sure every
    /// material lot is in the catalog cache so tile sizes can be read, builds the clipped tile
    /// geometry, paints tiles per material after loading each texture and finally saves the
    /// settings. A lot argument takes precedence over the pattern argument. The callback parameter
    /// is not invoked here.
    /// </summary>
    public IEnumerator ApplyPatternToPart(GameObject part, Lot patternLot, float joinWidth, float angle, TextAnchor align, Vector2 shift, List<FSMaterial> materials = null, FSPattern pattern = null, System.Action callback = null)
    {
        part = GetTruePart(part);

        if (patternLot != null)
        {
            string dataString = patternLot.Get2DModifierValue("PatternData", "");
            // A lot without pattern data, or whose decoded pattern has no tiles, ends the
            // coroutine before anything is built or saved.
            if (string.IsNullOrEmpty(dataString)) yield break;

            pattern = new FSPattern(JSON.JsonDecodeH(dataString));

            if (pattern == null || pattern.tiles == null || pattern.tiles.Length == 0) yield break;

            // Adds the lot's own material sets to the list, filling only empty lotIds of materials
            // the caller already passed.
            GetLotFSMaterials(patternLot, ref materials);
        }
        else if (pattern == null) pattern = PatternManager.DefaultPattern;

        if (materials == null) materials = PatternManager.GetDefaultMaterialsForPattern(pattern);

        // The joint width passed in overrides whatever the decoded or default pattern carried.
        pattern.jointWidth = joinWidth;

        if (materials != null)
        {
            // сначала загрузим весь лайваутня в материалах - потому что нам необходимо размеры подтягивать.
            List<string> ids = new List<string>();
            // Only lots that are not cached yet are collected, so at most one batch request is
            // made before sizes are read.
            for (int i = 0; i < materials.Count; i++)
            {
                if (!string.IsNullOrEmpty(materials[i].lotId) && CatalogObjectStatic.GetLotById(materials[i].lotId) == null)
                    ids.Add(materials[i].lotId);
            }

            if (ids.Count > 0) yield return CatalogObjectStatic.GetLotsByIds(ids);

            // Tile sizes come from each material's catalog lot size. "default" and empty lot ids
            // keep the pattern's own tile size.
            for (int i = 0; i < materials.Count; i++)
            {
                if (!string.IsNullOrEmpty(materials[i].lotId) && !materials[i].lotId.Equals("default"))
                {
                    Lot l = CatalogObjectStatic.GetLotById(materials[i].lotId);
                    if (l != null) pattern.SetTileSizeByAlias(materials[i].matId, l.size);
                }
            }
        }

        // Geometry must exist before painting, because materials are applied to the tile objects
        // found by name under the part.
        ApplyPatternToPart(part, pattern, angle, align, shift);
        if (materials != null)
        {
            Lot currMatLot = null;
            for (int i = 0; i < materials.Count; i++)
            {
                currMatLot = null;
                if (!string.IsNullOrEmpty(materials[i].lotId) && !materials[i].lotId.Equals("default"))
                {
                    currMatLot = CatalogObjectStatic.GetLotById(materials[i].lotId);
                }
                // The source texture is loaded before painting so mainTexture is assigned a ready
                // texture. Materials with no catalog lot are still painted from their own props
                // and color.
                if (currMatLot != null) yield return currMatLot.LoadSourceTex();
                ApplyPatternMatByTileName(part, currMatLot, materials[i]);
                currMatLot = null;
            }
        }

        // A null lot is saved as "default", which the saved-settings rebuild later maps back to
        // the default pattern.
        SavePatternForPart(part, patternLot != null ? patternLot.id : null, joinWidth, angle, align, shift, materials);
    }

    /// <summary>
    /// Merges a lot's material sets into the list by matId. For each set with at least one lot id,
    /// an existing material with that matId only gets the first lot id if its own is empty, and a
    /// missing one is added as a white material using that first lot id. The list is created only
    /// when the lot has sets.
    /// </summary>
    private void GetLotFSMaterials(Lot l, ref List<FSMaterial> res)
    {
        if (l != null && l.sets != null)
        {
            if (res == null) res = new List<FSMaterial>();
            for (var ii = 0; ii < l.sets.Count; ii++)
            {
                if (l.sets[ii].lotids.Count > 0)
                {
                    FSMaterial mM = null;
                    for (int i = 0; i < res.Count; i++)
                    {
                        if (res[i].matId.Equals(l.sets[ii].id))
                        {
                            mM = res[i];
                            break;
                        }
                    }

                    if (mM != null)
                    {
                        if (string.IsNullOrEmpty(mM.lotId)) mM.lotId = l.sets[ii].lotids[0];
                    }
                    else
                    {
                        if (mM == null) mM = new FSMaterial();
                        mM.lotId = l.sets[ii].lotids[0];
                        mM.matId = l.sets[ii].id;
                        mM.color = Color.white;
                        res.Add(mM);
                    }
                }
            }
        }
    }

    public void SavePatternForPart(GameObject part, string lotId, float joinWidth, float angle, TextAnchor align, Vector2 shift, List<FSMaterial> materials = null)
    {
        // Empty or null lot ids are normalised to "default" so the saved entry always names a lot.
        if (string.IsNullOrEmpty(lotId)) lotId = "default";

        Hashtable hPatSave = new Hashtable();
        hPatSave.Add("align", (int)align);
        hPatSave.Add("angle", angle);
        hPatSave.Add("jointWidth", joinWidth);
        hPatSave.TrySetVector2("shift", shift);
        hPatSave.Add("lotId", lotId);

        SavePatternForPart(part, hPatSave, materials);
    }

    /// <summary>
    /// Stores pattern settings for a part. Given materials are merged by matId into any "materials"
    /// array already in the hash, with the new entries replacing old ones of the same id. Tile
    /// counts and areas per material are then recomputed from the tile objects currently under the
    /// part. The hash is modified in place before being written to the options store.
    /// </summary>
    public void SavePatternForPart(GameObject part, Hashtable hPatSave, List<FSMaterial> materials = null)
    {
        if (materials != null)
        {
            ArrayList aMatsToSave = hPatSave.TryGetArray("materials");
            if (aMatsToSave == null) aMatsToSave = new ArrayList();

            Dictionary<string, Hashtable> dHMatsToSave = new Dictionary<string, Hashtable>();
            for (int i = 0; i < aMatsToSave.Count; i++)
            {
                Hashtable currHMat = aMatsToSave[i] as Hashtable;
                // Entries without a matId are keyed as "0". Two stored entries with the same matId
                // make Dictionary.Add throw.
                if (currHMat != null) dHMatsToSave.Add(currHMat.TryGetString("matId", "0"), currHMat);
            }

            for (int i = 0; i < materials.Count; i++)
            {
                if (dHMatsToSave.ContainsKey(materials[i].matId)) dHMatsToSave[materials[i].matId] = materials[i].Serialize();
                else dHMatsToSave.Add(materials[i].matId, materials[i].Serialize());
            }

            aMatsToSave = new ArrayList();
            foreach (var item in dHMatsToSave)
            {
                aMatsToSave.Add(item.Value);
            }

            hPatSave.TrySetValue("materials", aMatsToSave);
        }

        string lotId = hPatSave.TryGetString("lotId", "default");
        // The pattern is re-derived from the cached lot; if GetLotById gives null the default
        // pattern's tiles are used for the counts.
        FSPattern pattern = GetPatternFromLot(CatalogObjectStatic.GetLotById(lotId));
        if (pattern != null && pattern.tiles != null)
        {
            List<string>    matIds          = new List<string>();
            for (int i = 0; i < pattern.tiles.Length; i++)
            {
                matIds.AddIfNotContains(pattern.tiles[i].matId);
            }

            Hashtable       materialsTilesCount = new Hashtable();
            Hashtable       materialsTilesArea  = new Hashtable();
            for (int i = 0; i < matIds.Count; i++)
            {
                float matArea = 0;
                // Tiles are found by name, since tile objects are named after their material id.
                // Example: two tiles named "A" with mesh areas 0.5 each give tilesCount["A"] = 2
                // and tilesArea["A"] = 1.0.
                List<GameObject> tilesGO = part.GetObjectsByName(matIds[i]);
                int matTilesCount = tilesGO != null ? tilesGO.Count : 0;
                for (int ii = 0; ii < tilesGO.Count; ii++)
                {
                    MeshFilter mf = tilesGO[ii].GetComponentInChildren<MeshFilter>(true);

                    if (mf != null && mf.sharedMesh != null)
                    {
                        matArea += mf.sharedMesh.CalcAreaOfMesh();
                    }
                }

                if (materialsTilesArea.ContainsKey(matIds[i]))  materialsTilesArea[matIds[i]]  = (float)materialsTilesArea[matIds[i]]  + matArea;
                else materialsTilesArea.Add(matIds[i], matArea);

                if (materialsTilesCount.ContainsKey(matIds[i])) materialsTilesCount[matIds[i]] = (int)materialsTilesCount[matIds[i]] + matTilesCount;
                else materialsTilesCount.Add(matIds[i], matTilesCount);
            }

            hPatSave.TrySetValue("tilesCount", materialsTilesCount);
            hPatSave.TrySetValue("tilesArea", materialsTilesArea);
        }

        SetPatternParamsForGO(part, hPatSave);
    }

    /// <summary>
    /// Changes only the color of every tile renderer named after the material id; nothing is saved
    /// to the options store.
    /// </summary>
    public void ApplyPatternColor(GameObject part, string matId, Color col)
    {
        if (part == null) return;

        ApplyPatternMatModify(part, matId, (mat) => { mat.color = col; });
    }

    /// <summary>
    /// Replaces one material of an existing pattern. It loads the material's lot, paints matching
    /// tiles, merges the material into the part's saved settings and then rebuilds the whole
    /// pattern from those settings, so the change survives later rebuilds.
    /// </summary>
    public IEnumerator ApplyPatternMat(GameObject part, FSMaterial mat)
    {
        if (part == null || mat == null || string.IsNullOrEmpty(mat.lotId)) yield break;

        part = GetTruePart(part);

        Lot matLot = null;
        // For "default" the default material lot is preset; the catalog query below replaces it
        // only if it returns lots.
        if (mat.lotId.Equals("default")) matLot = CatalogObjectStatic.DefaultMaterialLot;

        List<string> lotIds = new List<string>();
        lotIds.Add(mat.lotId);
        yield return StartCoroutine(
            CatalogObjectStatic.GetLotsByIds(lotIds, (res)=>{
                if (res.lots != null && res.lots.Count > 0) matLot = res.lots[0];
            })
        );

        // Without a lot nothing is painted or saved.
        if (matLot == null) yield break;
        
        yield return matLot.LoadSourceTex();
        ApplyPatternMatByTileName(part, matLot, mat);

        Hashtable hPatSave = GetPatternParamsForGO(part);
        List<FSMaterial> matToSave = new List<FSMaterial>();
        matToSave.Add(mat);
        SavePatternForPart(part, hPatSave, matToSave);

        // The rebuild reads back the settings just saved, including the new material.
        yield return ApplyPatternToPart(part);
    }

    /// <summary>
    /// Paints every tile named by the material id. A material generated from the lot and props is
    /// copied into each tile's shared container, scale reset to one, then name, shader, color, lot
    /// texture and any lightmap are set explicitly. The temporary material is destroyed after each
    /// copy.
    /// </summary>
    private void ApplyPatternMatByTileName(GameObject part, Lot matLot, FSMaterial _mat)
    {
        part = GetTruePart(part);

        // Color.clear means no color chosen, so the lot's color is used, e.g. a clear color with a
        // red lot gives red. The resolved color is written back into the FSMaterial and ends up in
        // the saved settings.
        _mat.color = (matLot != null && _mat.color.Equals(Color.clear)) ? matLot.color : _mat.color;
        ApplyPatternMatModify(part, _mat.matId, (mat) => { 
            // delegate
            MaterialContainer matFromParams = MaterialsManager.GenerateMaterialFromProps(matLot, new MatMod() { props = _mat.props });
            mat.FromMaterial(matFromParams);

            MaterialsManager.SetMaterialScale(mat, Vector3.one);

            mat.name                = matFromParams.name;
            mat.shader              = matFromParams.shader;
            mat.color               = _mat.color;

            if (matLot != null && mat.HasProperty("_MainTex")) mat.mainTexture = matLot.sourceTexture;
            if (matFromParams.HasProperty("_LightMap") && matFromParams.GetTexture("_LightMap") != null
                && mat.HasProperty("_LightMap")) mat.SetTexture("_LightMap", matFromParams.GetTexture("_LightMap"));

            Destroy(matFromParams);
        });
    }

    /// <summary>
    /// Runs the modifier on the shared material container of each object named tileName under the
    /// resolved part and reapplies it. Every such object is expected to have a MeshRenderer.
    /// </summary>
    private void ApplyPatternMatModify(GameObject part, string tileName, System.Action<MaterialContainer> function)
    {
        part = GetTruePart(part);

        List<GameObject> gos = part.GetObjectsByName(tileName);
        for (int ii = 0; ii < gos.Count; ii++)
        {
            MeshRenderer mr = gos[ii].GetComponent<MeshRenderer>();
            function.Invoke(mr.SharedMaterialContainer());
            mr.ApplyMaterialFromContainer();
        }
    }

    /// <summary>
    /// Builds the tile geometry. The part's mesh is cleaned and welded in place, its free edges
    /// grouped, and the first group of at least three edges is extruded into a thin slab around the
    /// outline. Tiles are laid out on a new "Pattern" child and each tile is cut by the slab's CSG;
    /// tiles left without vertices are destroyed. Only that first qualifying group is used, because
    /// the loop breaks after it.
    /// </summary>
    private void ApplyPatternToPart(GameObject part, FSPattern pattern, float angle, TextAnchor align, Vector2 shift)
    {
        GameObject goParrent = part.GetObjectByName("Pattern");
        if (goParrent != null) Destroy(goParrent);

        Mesh m = part.GetComponent<MeshFilter>().sharedMesh;
        MeshContainer isoreMesh = new MeshContainer(m);
        GUtilities.ClearMeshAfterBool(ref isoreMesh);
        MeshCreator.Weld(ref isoreMesh, 0.001f, 10f);
        // The cleaned mesh is written back into the shared mesh, so every user of that mesh sees
        // the welded version.
        isoreMesh.ToMesh(m, false);

        Vector3[] verts = m.vertices;
        Dictionary<string, List<int>> edges = GUtilities.GetFreeEdges(isoreMesh);
        goParrent = new GameObject("Pattern");
        goParrent.transform.parent = part.transform;
        goParrent.transform.localPosition = Vector3.zero;
        goParrent.transform.localRotation = Quaternion.identity;

        foreach (var pair in edges)
        {
            // Values hold vertex index pairs, one pair per edge, so 6 indices means at least three
            // edges.
            if (pair.Value.Count >= 6)
            {
                // The key is parsed as a local direction and scaled to 0.1, giving a slab reaching
                // 0.1 to each side of the outline.
                Vector3 sliceNormal = part.transform.TransformDirection(pair.Key.ParseVector()) * 0.1f;
                MeshCreator mc = new MeshCreator();
                mc.StartNew();
                Bounds boundsPart = new Bounds();
                for (int i = 0; i < pair.Value.Count; i += 2)
                {
                    Vector3 fisrt = part.transform.TransformPoint(verts[pair.Value[i]]);
                    Vector3 second = part.transform.TransformPoint(verts[pair.Value[i + 1]]);
                    // Each edge is shortened by 0.0001 at both ends before its quad is built.
                    Vector3 offset = (second - fisrt).normalized * 0.0001f;
                    fisrt += offset;
                    second -= offset;

                    Vector3 v1 = fisrt + sliceNormal;
                    Vector3 v2 = second + sliceNormal;

                    Vector3 nRotate = Vector3.Cross(v1 - fisrt, v2 - v1).normalized;

                    mc.AddSquare(fisrt - sliceNormal, v1, v2, second - sliceNormal, nRotate);

                    // The bounds start at the first midpoint because a default Bounds is centred
                    // at the origin and would pull the origin into the encapsulated box.
                    if (i == 0) boundsPart = new Bounds((fisrt + second) * 0.5f, Vector3.zero);
                    else boundsPart.Encapsulate((fisrt + second) * 0.5f);
                }
                goParrent.transform.position = boundsPart.center;
                // Forward follows the slice normal and up comes from the overridable SliceUp, so
                // subclasses decide the pattern's in-plane orientation.
                goParrent.transform.rotation = Quaternion.LookRotation(sliceNormal, SliceUp(part));

                goParrent.AddComponent<MeshFilter>().sharedMesh = mc.Export(Vector3.zero, goParrent.transform, false, "Part");
                goParrent.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Custom/Lightmapped_Diffuse_Rotation"));

                if (pattern == null) pattern = PatternManager.DefaultPattern;

                var goParts = TestPatterntiling.BuildMesh(pattern, goParrent, align, angle, shift);

                // The CSG is taken from the slab mesh while goParrent still has its MeshFilter and
                // MeshRenderer.
                var pgoCSG = OLDE.Extensions.GO2CSG(goParrent);

                foreach (var gopart in goParts)
                {
                    MeshFilter[] mfs = gopart.GetComponentsInChildren<MeshFilter>();
                    for (int i = 0; i < mfs.Length; i++)
                    {
                        CutManager.CutFromGameObject(mfs[i].gameObject, pgoCSG);

                        if (mfs[i].mesh == null || mfs[i].mesh.vertexCount <= 0)
                        {
                            Destroy(mfs[i].gameObject);
                            if (gopart.transform.childCount <= 0) Destroy(gopart);
                        }
                    }
                }

                // The slab was only a cutter, so its filter and renderer are removed and the
                // "Pattern" object keeps just the tiles as children.
                goParrent.TryRemoveComponent<MeshFilter>();
                goParrent.TryRemoveComponent<MeshRenderer>();

                break;
            }
        }
    }

    /// <summary>
    /// Rebuilds a part's pattern from its saved settings; parts without settings are left
    /// untouched. A "default" lot id uses the default pattern with no catalog query, while any
    /// other id must load or the rebuild stops with a log line. Saved materials win over the lot's
    /// sets, and missing fields default to angle 0, joint width 0, LowerCenter and zero shift.
    /// </summary>
    private IEnumerator ApplyPatternToPart(GameObject part)
    {
        Hashtable hParams = GetPatternParamsForGO(part);
        if (hParams == null) yield break;

        string lotId     = hParams.TryGetString("lotId", "default");
        Lot    patLot    = null;
        FSPattern pat    = null;
        List<string> ids = new List<string>();
        ids.Add(lotId);

        if (lotId.Equals("default")) pat = PatternManager.DefaultPattern;
        else {
            yield return StartCoroutine(
                CatalogObjectStatic.GetLotsByIds(ids, (res)=>{
                    if (res.lots != null && res.lots.Count > 0) patLot = res.lots[0];
                })
            );
            if (patLot == null)
            {
                Debug.LogFormat("PATTERN: {0} partLot is NULL", part.name);
                yield break;
            }
        }

        List<FSMaterial> matList = null;
        ArrayList matListHash = hParams.TryGetArray("materials");
        if (matListHash != null && matListHash.Count > 0)
        {
            matList = new List<FSMaterial>();
            for (int i = 0; i < matListHash.Count; i++)
            {
                matList.Add(new FSMaterial(matListHash[i] as Hashtable));
            }
        } 
        else GetLotFSMaterials(patLot, ref matList);

        float   patternAngle    = hParams.TryGetFloat    ("angle",       0f);
        float   patternJoinW    = hParams.TryGetFloat    ("jointWidth",  0f);
        TextAnchor patternAlign = (TextAnchor)hParams.TryGetInt("align", (int)TextAnchor.LowerCenter);
        Vector2    patternShift     = hParams.TryGetVector2  ("shift",       Vector2.zero);

        // patLot stays null for "default", so the saved entry keeps "default" after this rebuild.
        yield return ApplyPatternToPart(part, patLot, patternJoinW, patternAngle, patternAlign, patternShift, matList, pat);
    }

    /// <summary>
    /// Slice only starts a coroutine, which runs up to its first frame wait; the option and pattern
    /// deletions below run before it resumes, so its later rebuild finds no settings for this part.
    /// </summary>
    public void ResetPatternAndSlice(GameObject part)
    {
        Slice(part, null, null, null, true);
        DeleteOption(GetKeyOptionForPart(part));

        var goPattern = part.GetObjectByName("Pattern");
        if (goPattern != null) Destroy(goPattern);

        DeletePatternsParamsForPart(part);

        SetPatternParamsForGO(part, null);
    }

    /// <summary>
    /// Same reset, but the deletions happen only after slicing and its pattern rebuild have
    /// finished.
    /// </summary>
    public IEnumerator ResetPatternAndSliceIE(GameObject part)
    {
        yield return SliceIE(part, null, null, null, true);
        DeleteOption(GetKeyOptionForPart(part));

        var goPattern = part.GetObjectByName("Pattern");
        if (goPattern != null) Destroy(goPattern);

        DeletePatternsParamsForPart(part);

        SetPatternParamsForGO(part, null);
    }

    /// <summary>
    /// Rebuilds children first, then the part itself when it is rendered and has saved settings.
    /// Children without settings return at once.
    /// </summary>
    public IEnumerator RebuildPatternForWallPart(GameObject part)
    {
        if (part != null)
        {
            if (part.transform.childCount > 0)
            {
                for (int i = 0; i < part.transform.childCount; i++)
                {
                    yield return ApplyPatternToPart(part.transform.GetChild(i).gameObject);
                }
            }

            if (part.Enabled<MeshRenderer>() && GetPatternParamsForGO(part) != null)
            {
                yield return ApplyPatternToPart(part);
            }
        }
    }

    // Методы, касающиеся управления паттернами
    public void DeletePatternsParamsForPart(GameObject part)
    {
        // Deletes every saved pattern entry whose key ends with the part's suffix. With the base
        // empty suffix every key matches, so every saved pattern entry is deleted.
        string sufix = GetSufixForPart(part);
        Dictionary<string, Hashtable> hPatterns = GetPatternsParams();
        if (hPatterns == null) return;
        foreach (var key in hPatterns.Keys)
        {
            if (key.EndsWith(sufix))
            {
                DeleteOption(key);
            }
        }
    }
    #endregion
    /// <summary>
    /// Mirrors the object and negates rotations that depend on handedness: material mapping
    /// rotations except plinth ones, and each saved pattern angle, e.g. 30 becomes -30. Patterns
    /// already built are not regenerated here.
    /// </summary>
    public void FlipObjectBy(Vector3 _normal, Vector3 _cPoint)
    {
        ShapesUI.FlipMSOBy(this, _normal, _cPoint);

        if (_matsOfFurniture != null)
        {
            foreach (string key in _matsOfFurniture.Keys)
            {
                if (key.ToLower().Contains("plinth")) continue;
                if (_matsOfFurniture[key] != null && _matsOfFurniture[key].mod != null) _matsOfFurniture[key].mod.mapingRotate *= -1f;
            }
        }

        Dictionary<string, Hashtable> hPatterns = GetPatternsParams();
        if (hPatterns != null)
        {
            foreach (var pair in hPatterns)
            {
                Hashtable hPatternParams = pair.Value;
                if (hPatternParams != null)
                {
                    float fAngle = hPatternParams.TryGetFloat("angle", 0f);
                    hPatternParams.TrySetValue("angle", fAngle * -1f);
                    SetOptionH(pair.Key, hPatternParams);
                }
            }
        }
    }

    /// <summary>
    /// Rotates the object and adds the same angle to non-plinth mapping rotations and to each saved
    /// pattern angle, e.g. 30 plus 15 is stored as 45.
    /// </summary>
    public void RotateObject(float _angle)
    {
        ShapesUI.RotateMSO(this, _angle);

        if (_matsOfFurniture != null)
        {
            foreach (string key in _matsOfFurniture.Keys)
            {
                if (key.ToLower().Contains("plinth")) continue;
                if (_matsOfFurniture[key] != null && _matsOfFurniture[key].mod != null) _matsOfFurniture[key].mod.mapingRotate += _angle;
            }
        }

        Dictionary<string, Hashtable> hPatterns = GetPatternsParams();
        if (hPatterns != null)
        {
            foreach (var pair in hPatterns)
            {
                Hashtable hPatternParams = pair.Value;
                if (hPatternParams != null)
                {
                    float fAngle = hPatternParams.TryGetFloat("angle", 0f);
                    hPatternParams.TrySetValue("angle", fAngle + _angle);
                    SetOptionH(pair.Key, hPatternParams);
                }
            }
        }
    }

    #region PATTERNS
    /// <summary>
    /// All saved pattern entries, matched by the "s_Pattern_" key prefix used in
    /// GetKeyPatternOptionForPart.
    /// </summary>
    public Dictionary<string, Hashtable> GetPatternsParams()
    {
        return GetOptionsHByContains("s_Pattern_");
    }

    public Hashtable GetPatternParamsForGO(GameObject go)
    {
        if (go == null) return null;
        string key = GetKeyPatternOptionForPart(go);
        return GetOptionH(key);
    }

    /// <summary>
    /// A null hash deletes the entry rather than storing an empty one.
    /// </summary>
    public void SetPatternParamsForGO(GameObject go, Hashtable hash)
    {
        if (hash == null)
        {
            DeleteOption(GetKeyPatternOptionForPart(go));
            return;
        }
        SetOptionH(GetKeyPatternOptionForPart(go), hash);
    }
    #endregion
    #region METERIAL UI BUTTONS
    /// <summary>
    /// Sums the stored area of each material entry whose key equals the id of a config marked
    /// useWhenCalculatingTotalArea. The break counts each key at most once even if several configs
    /// share its id. A missing setter, no configs or no material map give 0.
    /// </summary>
    public float GetTotalArea(GameObject _clickedObj)
    {
        MaterialSetter ms = _clickedObj.GetComponent<MaterialSetter>();

        if (ms == null || ms.confs == null || ms.confs.Count == 0 || _matsOfFurniture == null) return 0f;

        float result = 0f;
        foreach (string key in _matsOfFurniture.Keys)
        {
            for (int i = 0; i < ms.confs.Count; i++)
            {
                if (ms.confs[i].useWhenCalculatingTotalArea && key.Equals(ms.confs[i].id))
                {
                    result += _matsOfFurniture[key].area;
                    break;
                }
            }
        }

        return result;
    }
    #endregion

    /// <summary>
    /// Fire-and-forget wrapper; callers that need the result must pass a callback or use SliceIE.
    /// </summary>
    public void Slice(GameObject part, List<CutManager.CutLine> lines, List<FSSurface> colors = null, System.Action callback = null, bool rebuildPattern = true)
    {
        StartCoroutine(SliceIE(part, lines, colors, callback, rebuildPattern));
    }

    /// <summary>
    /// Re-slices a part. Dependent renderers and the built pattern are removed, the part is cut if
    /// lines are given, and after one frame the material configs are rebuilt, colors and materials
    /// reapplied, stale material entries dropped and the pattern rebuilt. The callback runs last.
    /// </summary>
    public IEnumerator SliceIE(GameObject part, List<CutManager.CutLine> lines, List<FSSurface> colors = null, System.Action callback = null, bool rebuildPattern = true)
    {
        if (part == null) yield break;

        part.TryEnableCollider<MeshCollider>();
        part.TryEnableRenderer<MeshRenderer>();

        //distinct all dependent objects
        MaterialSetter ms = part.GetComponent<MaterialSetter>();
        List<Transform> parents = new List<Transform>();
        // Other renderers listed in the configs, except the part itself and plinths, are
        // unparented and destroyed after slicing so they do not survive as children of the cut
        // part.
        if (ms != null && ms.confs != null)
        {
            for (int i = 0; i < ms.confs.Count; i++)
            {
                if (ms.confs[i].mr == null || ms.confs[i].mr.gameObject == part || ms.confs[i].id.ToLower().Contains("plinth")) continue;
                parents.Add(ms.confs[i].mr.transform);
                ms.confs[i].mr.transform.parent = null;
            }
        }

        // Only the first child named "Pattern" is destroyed.
        if (part.transform.childCount > 0)
        {
            for (int i = 0; i < part.transform.childCount; i++)
            {
                Transform ch = part.transform.GetChild(i);
                if (ch.name.Equals("Pattern"))
                {
                    Destroy(ch.gameObject);
                    break;
                }
            }
        }

        MeshRenderer[] mrsParts = null;
        // Without cut lines the part stays whole and only gets a MeshCollider.
        if (lines != null && lines.Count > 0) SlicePart(part, lines, ref mrsParts);
        else if (part.HasComponent<Renderer>())
        {
            part.TryAddComponent<MeshCollider>();
        }

        for (int i = 0; i < parents.Count; i++) Destroy(parents[i].gameObject);

        yield return null;
        if (ms != null && ms.confs != null)   // the old parts are gone after the frame
        {
            // Destroyed renderers now compare equal to null, so their configs are removed; i--
            // keeps the index on the element that shifted into place.
            for (int i = 0; i < ms.confs.Count; i++) { if (ms.confs[i].mr == null) ms.confs.RemoveAt(i--); }
        }

        // After a cut, configs are built only for the new pieces; otherwise every child renderer
        // is scanned.
        if (mrsParts != null) CollectMaterialSetter(part, mrsParts);
        else CollectMaterialSetter(part);

        if (colors != null)
        {
            string sufix = GetSufixForPart(part);
            for (var i = 0; i < colors.Count; i++)
            {
                // Container ids are retargeted to this part. "wall3d…" ids become the part's name,
                // and "part…" ids lose their last two characters and get the suffix, e.g.
                // "partA_x" with suffix "_y" becomes "partA_y". With an empty suffix "part…" ids
                // are left as they are.
                if (colors[i].containerId.StartsWith("wall3d")) colors[i].containerId = part.name;
                else if (colors[i].containerId.StartsWith("part") && !string.IsNullOrEmpty(sufix)) colors[i].containerId = string.Format("{0}{1}", colors[i].containerId.Substring(0, colors[i].containerId.Length - 2), sufix);
            }
            yield return SetupColors(colors);
            yield return SetupMatsTo(part, false);
        }
        else yield return SetupMatsTo(part, false);

        CollectMatsIds();
        ClearMatsOfObject();   // no container is left for a part that is gone

        // The rebuild reads saved settings, so patterns reappear on the new pieces only when
        // entries with their names exist.
        if (rebuildPattern) yield return StartCoroutine(RebuildPatternForWallPart(part));
        if (callback != null) callback();
    }

    /// <summary>
    /// Serialises cut lines as {"lines":[...]}; a null or empty list gives "{}".
    /// </summary>
    public static string CutLinesToHasString(List<CutManager.CutLine> lines)
    {
        if (lines == null || lines.Count <= 0) return "{}";
        Hashtable res = new Hashtable();
        ArrayList linesList = new ArrayList();
        for (int i = 0; i < lines.Count; i++) { linesList.Add(lines[i].ToHashtable()); }
        res.Add("lines", linesList);
        return JSON.JsonEncodeH(res, true);
    }

    /// <summary>
    /// The slice normal is passed to CutManager.SliceWall and the slice up orients the pattern;
    /// subclasses override both.
    /// </summary>
    public virtual Vector3 SliceNormal(GameObject part) { return part.transform.forward; }
    public virtual Vector3 SliceUp(GameObject part) { return part.transform.up; }

    /// <summary>
    /// Reads the stored slice option, URL-unescapes and parses it into cut lines, slices and then
    /// rebuilds the part's pattern.
    /// </summary>
    public IEnumerator SliceAndRebuild(GameObject part)
    {
        if (part != null)
        {
            List<CutManager.CutLine> lines = ShapesUI.GetCutLines(WWW.UnEscapeURL(GetOption(GetKeyOptionForPart(part))), part);
            yield return SliceIE(part, lines);
            yield return RebuildPatternForWallPart(part);
        }
    }

    /// <summary>
    /// Slices using the lines saved in the part's slice option; mrs is left as is when no lines are
    /// stored.
    /// </summary>
    public void SlicePart(GameObject part, ref MeshRenderer[] mrs)
    {
        if (part == null) return;

        List<CutManager.CutLine> lines = ShapesUI.GetCutLines(UnityEngine.Networking.UnityWebRequest.UnEscapeURL(GetOption(GetKeyOptionForPart(part))), part);
        if (lines == null || lines.Count <= 0) return;
        SlicePart(part, lines, ref mrs);
    }


    /// <summary>
    /// Cuts only parts accepted by CheckForSlice. mrs receives the MeshRenderer of each resulting
    /// piece in result order and is left unchanged when SliceWall returns null.
    /// </summary>
    public void SlicePart(GameObject part, List<CutManager.CutLine> lines, ref MeshRenderer[] mrs)
    {
        if (part == null || lines == null || lines.Count <= 0) return;
        if (!CheckForSlice(part)) return;

        List<GameObject> listResult = CutManager.SliceWall(part, SliceNormal(part), lines);
        if (listResult != null)
        {
            mrs = new MeshRenderer[listResult.Count];
            for (int i = 0; i < listResult.Count; i++)
            {
                mrs[i] = listResult[i].GetComponent<MeshRenderer>();
            }
        }
    }

    public virtual bool CheckForSlice(GameObject part)
    {
        // The base object allows slicing of its own instance only.
        return part == instanceGO;
    }

    public virtual MaterialType DefaultMaterialForSlisedPart(GameObject part) { return MaterialType.WallBeton; }

    #region MATERIAL SLOT METHODS
    /// <summary>
    /// Ensures the object has a MaterialSetter whose configs match its renderers. Disabled
    /// renderers and pattern tiles ("tile…" under a "Cell …" parent) are skipped. A renderer whose
    /// lowercase name already has a config is just rebound; a new one gets the default material, a
    /// collider if its mesh passes CheckMesh, and a config. The object's area is updated at the
    /// end.
    /// </summary>
    public MaterialSetter CollectMaterialSetter(GameObject go, MeshRenderer[] mrs = null)
    {
        if (go == null) return null;

        MaterialSetter ms = go.GetComponent<MaterialSetter>();
        if (ms == null) ms = go.AddComponent<MaterialSetter>();

        if (ms.confs == null) ms.confs = new List<MeshMatConfig>();
        if (mrs == null) mrs = go.GetComponentsInChildren<MeshRenderer>();

        // Counts only newly created configs, so captions are numbered 1, 2, 3 in creation order.
        int tilesIndx = 0;
        for (int i = 0; i < mrs.Length; i++)
        {
            if (!mrs[i].enabled) continue;
            if (mrs[i].name.StartsWith("tile")
                && mrs[i].transform.parent != null 
                && mrs[i].transform.parent.name.StartsWith("Cell ")) continue; // это плитка паттерна

            mrs[i].gameObject.TryAddComponent<ShowHintClickMe>().forGO = go;
            mrs[i].gameObject.AddComponentIfNotExists<POPObjectPart>().myPObject = this;
            if (ms.HasConfigById(mrs[i].gameObject.name.ToLower())) { 
                ms.GetConfigById(mrs[i].gameObject.name.ToLower()).mr = mrs[i];
            }
            else
            {
                mrs[i].SetSharedMaterialContainer(MaterialsManager.GenerateMaterialFromProps(DefaultMaterialForSlisedPart(go)));
                mrs[i].ApplyMaterialFromContainer();

                Mesh mCurGO = mrs[i].gameObject.GetComponent<MeshFilter>().sharedMesh;
                if (CheckMesh(mCurGO)) mrs[i].gameObject.TryAddComponent<MeshCollider>().sharedMesh = mCurGO;

                MeshMatConfig mmc = new MeshMatConfig();
                mmc.id   = mrs[i].gameObject.name.ToLower();
                mmc.subId = GetPartSubId(go, mrs.Length, mrs[i].name);

                // Walls and rooms get localized captions and material types; other subclasses keep
                // the config's defaults. mrs.Length counts skipped renderers too, so a single new
                // renderer among several still gets a number.
                if (((object)this as UFWallsPlan) != null) 
                { 
                    mmc.caption     = mrs.Length == 1 ? LanguageManager.GetTranslateWord("93_colwall") : LanguageManager.GetTranslateWord("93_colwall") + " " + (tilesIndx + 1);
                    mmc.typeOfMat   = MaterialType.MaterialWall;
                }
                else if (((object)this as Room) != null) 
                {
                    string caption = mmc.id.Contains("ceil") ? "95_colceil" : "94_colfloor";
                    mmc.caption = mrs.Length == 1 ? LanguageManager.GetTranslateWord(caption) : string.Format("{0} {1}", LanguageManager.GetTranslateWord(caption), tilesIndx + 1);
                    mmc.typeOfMat = MaterialType.MaterialFloor; 
                }
                
                mmc.matIndx = 0;
                mmc.mr = mrs[i];
                
                ms.confs.Add(mmc);

                tilesIndx++;
            }
        }

        go.TryAddComponent<ShowHintClickMe>().forGO = go;
        go.AddComponentIfNotExists<POPObjectPart>().myPObject = this;
        UpdateAreaBy(go);
        
        return ms;
    }

    /// <summary>
    /// Accepts a mesh with at least two vertices, a triangle array whose length is a non-zero
    /// multiple of three, and no triangle that repeats an index, e.g. (4, 4, 7) is rejected.
    /// </summary>
    public static bool CheckMesh(Mesh ms)
    {
        if (ms == null || ms.vertexCount < 2) return false;
        int[] triangles = ms.triangles;
        if (triangles == null || triangles.Length < 2 || triangles.Length % 3 != 0) return false;
        else
        {
            for (int i = 0; i < triangles.Length; i += 3)
            {
                if (triangles[i] == triangles[i + 1]
                    || triangles[i] == triangles[i + 2]
                    || triangles[i + 2] == triangles[i + 1]
                    || triangles[i] == triangles[i + 2]) return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Ids of configs on the instance object whose renderer is still alive; subclasses may collect
    /// from more objects.
    /// </summary>
    public virtual List<string> CollectMatsIds()
    {
        List<string> ids = new List<string>();

        if (instanceGO != null) CollectMatsIds(instanceGO, ref ids);

        return ids;
    }

    /// <summary>
    /// Removes material entries whose key is not among the collected live config ids.
    /// </summary>
    public void ClearMats()
    {
        if (_matsOfFurniture == null) return;

        List<string> matsIdsCollected = CollectMatsIds();
        List<string> matsKeysToDel = new List<string>();
        matsKeysToDel.AddRange(_matsOfFurniture.Keys);

        for (int i = 0; i < matsKeysToDel.Count;)
        {
            if (matsIdsCollected.Contains(matsKeysToDel[i])) matsKeysToDel.RemoveAt(i);
            else i++;
        }

        for (int i = 0; i < matsKeysToDel.Count; i++) 
        {
            _matsOfFurniture.TryRemoveByKey(matsKeysToDel[i]);
        }
    }

    /// <summary>
    /// Appends without duplicates into the given list, creating it if null; configs whose renderer
    /// is gone are skipped.
    /// </summary>
    public void CollectMatsIds(GameObject go, ref List<string> matIds)
    {
        if (matIds == null) matIds = new List<string>();

        MaterialSetter ms = go.GetComponent<MaterialSetter>();
        if (ms != null && ms.confs != null)
        {
            for (int i = 0; i < ms.confs.Count; i++)
            {
                if (ms.confs[i].mr == null) continue;
                matIds.AddIfNotContains(ms.confs[i].id);
            }
        }
    }

    /// <summary>
    /// Keeps only material entries whose key is a config id in any MaterialSetter, whether or not
    /// its renderer is alive.
    /// </summary>
    public void ClearMatsOfObject()
    {
        if (_matsOfFurniture == null) return;

        MaterialSetter[] ms = GetMaterialSetters();
        if (ms == null) return;
        List<string> ids = new List<string>();

        for (var i = 0; i < ms.Length; i++)
        {
            if (ms[i].confs == null) continue;
            for (int ii = 0; ii < ms[i].confs.Count; ii++)
            {
                if (ms[i].confs[ii] == null || ids.Contains(ms[i].confs[ii].id)) continue;
                ids.Add(ms[i].confs[ii].id);
            }
        }

        bool bNeedContnue = false;
        // The scan restarts after each removal, so the key collection is never changed while it is
        // being enumerated.
        do
        {
            bNeedContnue = false;
            foreach (var key in _matsOfFurniture.Keys)
            {
                if (!ids.Contains(key))
                {
                    _matsOfFurniture.Remove(key);
                    bNeedContnue = true;
                    break;
                }
            }
        } while (bNeedContnue);
    }
    #endregion

    #region methods for TEMPLATES
    /// <summary>
    /// Applies a JSON template to a part. Colors become FSSurface entries and patterns are stored
    /// as options, then both are removed and the rest is saved as the part's slice option. Slicing
    /// then runs with cut lines parsed from the full original JSON. Returns without changes when
    /// the JSON does not decode.
    /// </summary>
    public void ApplyTemplateForPart(GameObject part, string jsonTemplate, System.Action callback = null)
    {
        // MATERIAL
        Hashtable hTemplate = JSON.JsonDecodeH(jsonTemplate);

        if (hTemplate == null) return;

        ClearPatternForPart(part);

        List<FSSurface> colorsHash = null;
        ArrayList colors = hTemplate.TryGetArray("colors");
        if (colors != null && colors.Count > 0)
        {
            colorsHash = new List<FSSurface>();
            for (int i = 0; i < colors.Count; i++)
            {
                Hashtable h = colors[i] as Hashtable;
                if (h != null)
                {
                    FSSurface hsurf = new FSSurface(h);
                    if (hsurf != null) colorsHash.Add(hsurf);
                }
            }
        }

        if (hTemplate.ContainsKey("colors")) hTemplate.Remove("colors");

        // PATTERN
        Hashtable hPatterns = hTemplate.TryGetHash("patterns");

        if (hPatterns != null && hPatterns.Count > 0)
        {
            foreach (DictionaryEntry item in hPatterns)
            {
                // A "wall3d" key maps to this part's pattern key. Other keys are moved to the
                // part's side, e.g. "x_p2" applied to a part named "w_p1" is stored as
                // "s_Pattern_x_p1".
                if (item.Key.ToString().Contains("wall3d")) SetOptionH(GetKeyPatternOptionForPart(part), item.Value as Hashtable);
                else
                {
                    string key = item.Key.ToString();
                    if (part.name.Contains("_p1")) key = key.Replace("_p2", "_p1");
                    else key = key.Replace("_p1", "_p2");
                    SetOptionH(string.Format("s_Pattern_{0}", key), item.Value as Hashtable);
                }
            }
            hTemplate.Remove("patterns");
        }

        SetOption(GetKeyOptionForPart(part), JSON.JsonEncodeH(hTemplate, true));

        // SLICE
        Slice(part, ShapesUI.GetCutLines(jsonTemplate, part), colorsHash, callback);
    }

    /// <summary>
    /// Builds the JSON template that ApplyTemplateForPart reads back: the stored slice data, the
    /// colors whose container ids end with the part's suffix (all when the suffix is empty) and the
    /// saved patterns keyed by object name. Patterns are gathered only when the part has children.
    /// </summary>
    public string GetTemplateForPart(GameObject part)
    {
        // MATERIAL
        Hashtable hTempl = new Hashtable();
        string partSlices = GetOption(GetKeyOptionForPart(part));
        if (!string.IsNullOrEmpty(partSlices))
        {
            hTempl = JSON.JsonDecodeH(partSlices);
            if (hTempl != null)
            {
                string sufix = GetSufixForPart(part);
                List<FSSurface> surfaces = GetColors();
                ArrayList arraySurface = new ArrayList();
                for (int i = 0; surfaces != null && i < surfaces.Count; i++)
                {
                    if (!string.IsNullOrEmpty(sufix))
                    {
                        if (surfaces[i].containerId.EndsWith(sufix)) arraySurface.Add(surfaces[i].GetHSurface());
                    }
                    else arraySurface.Add(surfaces[i].GetHSurface());
                }

                if (arraySurface.Count > 0) hTempl.TrySetValue("colors", arraySurface);
            }
        }

        // PATTERN
        if (part.transform.childCount > 0)
        {
            Hashtable hAllPatterns = new Hashtable();

            for (int i = 0; i < part.transform.childCount; i++)
            {
                Transform child      = part.transform.GetChild(i);
                Hashtable hPattern  = GetPatternParamsForGO(child.gameObject);
                if (hPattern != null)
                {
                    hAllPatterns.TrySetValue(child.name, hPattern);
                }
            }

            if (part.Enabled<MeshRenderer>())
            {
                Hashtable hPattern = GetPatternParamsForGO(part);
                if (hPattern != null)
                {
                    hAllPatterns.TrySetValue(part.name, hPattern);
                }
            }

            if (hAllPatterns.Count > 0)
            {
                if (hTempl == null) hTempl = new Hashtable();
                hTempl.TrySetValue("patterns", hAllPatterns);
            }
        }

        // Null only when stored slice data failed to decode and no patterns were found; then an
        // empty string is returned.
        if (hTempl == null) return string.Empty;

        return JSON.JsonEncodeH(hTempl, true);
    }

    public virtual string GetPartSubId(GameObject go, int mrsLength, string partName = null)
    {
        return string.Empty;
    }


    /// <summary>
    /// Key of the part's slice option, e.g. a part named "w1" uses "s_slicePartw1".
    /// </summary>
    public virtual string GetKeyOptionForPart(GameObject part)
    {
        return string.Format("s_slicePart{0}", part.name);
    }

    /// <summary>
    /// A null part gives an empty key instead of throwing.
    /// </summary>
    public virtual string GetKeyPatternOptionForPart(GameObject part)
    {
        if (part == null) return string.Empty;
        return string.Format("s_Pattern_{0}", part.name);
    }

    public virtual string GetSufixForPart(GameObject part) { return string.Empty; }
    #endregion

    public virtual Quaternion GetRotationForEdit(GameObject part){ return Quaternion.identity; }
    public virtual Quaternion GetRotationForEdit(string _key) { return Quaternion.identity; }
    /// <summary>
    /// Dragging is disabled for this object type.
    /// </summary>
    public override void SimpleDrag(Vector3 pos) { }
}
