/*
 * Provides the scene's single material service: a MonoBehaviour whose Awake publishes itself
 * through the static handler, so static members can reach the serialized MaterialSettingsObject or
 * a Resources fallback. Material-type lots in MaterialTypesManager.defaultLotsTypes are found by
 * parsed props type, by alias or by tokens in a lowercased material name, and each name lookup
 * falls back to DefaultTypeLot. Every GenerateMaterialFromProps overload ends in the five-argument
 * form, which hands the build to the settings object when one is present. Project changes drive
 * the shared slice state: sliceColor, lotId and the lazily built matUpWalls. The extension class
 * rebuilds renderer materials from their names, and mProps parses "key=value;" property strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MaterialsManager : MonoBehaviour
{
    #region CustomShadersSettingsSuport
    /// <summary>
    /// When left unassigned in the inspector, Awake loads the "DefaultMaterialSettings" asset from
    /// Resources instead.
    /// </summary>
    [SerializeField]
    MaterialSettingsObject materialSettingsObject;
    #endregion CustomShadersSettingsSuport
    /// <summary>
    /// Assigned in Awake, so the last instance to wake wins; until then every static accessor below
    /// takes its fallback branch.
    /// </summary>
    public static MaterialsManager handler;
    public const bool UseWhiteTextureForLightmaps = true;
    /// <summary>
    /// Builds a new MaterialContainer on every read, from the settings object's
    /// lightSourceDummyMatCont, or with the parameterless constructor when handler or settings are
    /// missing.
    /// </summary>
    public static MaterialContainer LightSourceDummyMatCont => handler == null || handler.materialSettingsObject == null ? new MaterialContainer() : new MaterialContainer(handler.materialSettingsObject.lightSourceDummyMatCont);
    /// <summary>
    /// Like the shader accessors after it, this returns null before Awake runs or when no settings
    /// object exists, so callers must handle null.
    /// </summary>
    public static Shader ShColoredUnlitTransparentTexture => handler == null || handler.materialSettingsObject == null ? null : handler.materialSettingsObject.shColoredUnlitTransparentTexture;
    public static Shader ShColoredUnlitTransparentTextureRotation => handler == null || handler.materialSettingsObject == null ? null : handler.materialSettingsObject.shColoredUnlitTransparentTextureRotation;
    public static Shader VertexLitRotate => handler == null || handler.materialSettingsObject == null ? null : handler.materialSettingsObject.vertexLitRotate;   
    public static Shader ShUnlitVector =>handler == null || handler.materialSettingsObject == null ? null : handler.materialSettingsObject.shUnlitVector;
   
    public static Shader ShSolidColor => handler == null || handler.materialSettingsObject == null ? null : handler.materialSettingsObject.shSolidColor;
    
    public static bool StandardShadersUsed => ProfileManager.UseStandardShaders;

    Flat currentFlat;
    /// <summary>
    /// Id of the lot last passed to SetupSliceColor; ResetSliceLot clears it again.
    /// </summary>
    public static string lotId = string.Empty;
    public static Color sliceColor = DefaultSliceColor;
    /// <summary>
    /// Pixel size requested from Lot.GetPreviewImage for material-type preview icons.
    /// </summary>
    public const int TypeMaterialPreviewSize = 44;
    /// <summary>
    /// Chooses whether the scale helpers use the shader floats _ScaleX/_ScaleY or the regular
    /// texture scale.
    /// </summary>
    public static bool UseTrueShaderScale{get; set;}
    private void Awake()
    {
        // The fallback is loaded before handler is published, so static accessors never see this
        // instance without its settings unless the Resources asset is also missing.
        if (materialSettingsObject == null)
            materialSettingsObject = Resources.Load<MaterialSettingsObject>("DefaultMaterialSettings");
        handler = this;
        StoreManager.OnUpdateStore += OnUpdateStore;

    }
    private void OnEnable()
    {
        // Subscribed and unsubscribed in step with OnEnable and OnDisable, so a disabled manager
        // no longer reacts to project changes.
        ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange, false);
    }
    private void OnDisable()
    {
        ProjectsManager.UnSubscribeOnCurrentProjectChange(OnCurrentProjectChange);
    }
    void OnCurrentProjectChange(Project project)
    {
        // A null project clears currentFlat and leaves the slice state alone. Otherwise the flat's
        // hex colour and its slice lot are applied, and a lot id that is not found gives a null
        // lot, which skips the texture step.
        currentFlat = project?.Flat;
        if (currentFlat != null) SetupSliceColor(currentFlat, ColorHelper.RGBFromHex(currentFlat.sliceColor), CatalogObjectStatic.GetLotById(currentFlat.sliceLot));
    }
    void OnUpdateStore(Hashtable data = null)
    {

    }
    //HELPER
    public static bool IsMeshLight(GameObject go)
    {
        // Counts as a mesh light only if a material is present, no light setting switches it off,
        // and the shared material name contains "selfluminous". The name test is case-sensitive.
        Renderer r = go.GetComponent<Renderer>();
        if (r == null || r.sharedMaterial == null)
            return false;
        BulbContainer bc = go.GetComponentInParent<BulbContainer>();
        // Bulb intensity below 1 counts as off. An intensity of 0.5, for example, returns false.
        if (bc != null && bc.intensity < 1) return false; 
        SurfacedObject so = CUtility.GetPOPObject(go) as SurfacedObject;
        if (so != null)
        {
            // For Model-type light sources, a preview intensity below 1 or a disabled object-wide
            // light option (empty id) turns the mesh light off.
            if (so.LightSettingsData != null && so.LightSettingsData.Type == LightSourceType.Model)
                if (so.LightSettingsData.IntensityPreview < 1 || !so.GetOptionEnableLight(true, ""))
                    return false;
            MeshMatConfig mmc = null;
            // A per-mesh config, when found, lets the light option be switched off for this one
            // mesh by its id.
            mmc = CUtility.GetMeshMatConfig(so, r);
            if(mmc!=null)
              if (!so.GetOptionEnableLight(true, mmc.id))
                return false;
        }
        return r.sharedMaterial.name.Contains("selfluminous");
    }
    #region MaterialTypes
    /// <summary>
    /// Looks up the "matte" lot. If none is loaded, a new placeholder Lot with props "type=Mate;"
    /// and article "0" is built on each read, so the getter never returns null.
    /// </summary>
    public static Lot DefaultTypeLot
    {
        get
        {
            Lot l = GetMaterialTypeLot("matte");
            if (l == null)
            {
                l = new Lot();
                l.props = "type=Mate;";
                l.article = "0";
            }
            return l;
        }
    }
    /// <summary>
    /// Returns the matching lot's article, or "0" when no lot matches the props type.
    /// </summary>
    public static string GetMaterialTypeId(string props)
    {
        Lot tmpLot = GetMaterialTypeLotByProps(props);
        if (tmpLot != null)
            return tmpLot.article;
        return "0";
    }
    /// <summary>
    /// These alias lookups fall back to CatalogObjectStatic.DefaultMaterialLot's id when no type
    /// lot matches.
    /// </summary>
    public static string GetMaterialTypeAlias(string props)
    {
        Lot tmpLot = GetMaterialTypeLotByProps(props);
        if (tmpLot != null)
            return tmpLot.id;
        return CatalogObjectStatic.DefaultMaterialLot.id;
    }
    public static string GetMaterialTypeAlias(Material mat)
    {
        Lot tmpLot = GetMaterialTypeLot(mat);
        if (tmpLot != null)
            return tmpLot.id;
        return CatalogObjectStatic.DefaultMaterialLot.id;
    }
    public static string GetMaterialTypeAlias(MaterialContainer mat)
    {
        Lot tmpLot = GetMaterialTypeLot(mat);
        if (tmpLot != null)
            return tmpLot.id;
        return CatalogObjectStatic.DefaultMaterialLot.id;
    }
    /// <summary>
    /// Parses props and returns the first lot whose raw props string contains the parsed type as a
    /// substring, so list order decides ties. Null or empty props parse to the default type
    /// "Diffuse".
    /// </summary>
    public static Lot GetMaterialTypeLotByProps(string props)
    {
        if (MaterialTypesManager.defaultLotsTypes == null) return null;
        mProps mprops = new mProps(props);
        for (int i = 0; i < MaterialTypesManager.defaultLotsTypes.Count; i++)
        {
            Lot l = MaterialTypesManager.defaultLotsTypes[i];
            if (l == null)
                continue;
            if (l.props.Contains(mprops.type))
                return l;
        }
        return null;
    }
    /// <summary>
    /// Exact match against either the current or the old alias of each loaded type lot.
    /// </summary>
    public static Lot GetMaterialTypeLot(string alias)
    {
        if (MaterialTypesManager.defaultLotsTypes == null) return null;
        for (int i = 0; i < MaterialTypesManager.defaultLotsTypes.Count; i++)
        {
            Lot l = MaterialTypesManager.defaultLotsTypes[i];
            if (l == null)
                continue;
            if (l.MaterialTypeAlias.Equals(alias) || l.MaterialTypeOldAlias.Equals(alias))
                return l;
        }
        return null;
    }
    #region Preview
    public static Texture GetMaterialTypePreview(Lot lot)
    {
        return GetMaterialTypePreview(lot.props);
    }
    /// <summary>
    /// Matches on whole props string equality, unlike GetMaterialTypeLotByProps, so "type=Glossy;"
    /// and "type=Glossy" are different keys here.
    /// </summary>
    public static Texture GetMaterialTypePreview(string props)
    {
        if (MaterialTypesManager.defaultLotsTypes == null) return null;
        for (int i = 0; i < MaterialTypesManager.defaultLotsTypes.Count; i++)
        {
            Lot l = MaterialTypesManager.defaultLotsTypes[i];
            if (l == null)
                continue;
            if (l.props == props)
                return l.GetPreviewImage(TypeMaterialPreviewSize);
        }
        return null;
    }
    /// <summary>
    /// GetMaterialTypeLot(Material) never returns null, so only the missing list makes this return
    /// null.
    /// </summary>
    public static Texture GetMaterialTypePreview(Material mat)
    {
        if (MaterialTypesManager.defaultLotsTypes == null) return null;
        Lot l = GetMaterialTypeLot(mat);
        if (l == null)
            return null;
        return l.GetPreviewImage(TypeMaterialPreviewSize);
    }
    public static string GetMaterialTypeCaption(Material mat)
    {
        if (MaterialTypesManager.defaultLotsTypes == null) return string.Empty;
        Lot l = GetMaterialTypeLot(mat);
        if (l == null) return string.Empty;
        return l.caption;
    }
    #endregion Preview
    /// <summary>
    /// A null material gives DefaultTypeLot. Otherwise only the material name is lowercased, so lot
    /// ids need to be lowercase to match.
    /// </summary>
    public static Lot GetMaterialTypeLot(Material mat)
    {
        if (mat == null)
            return DefaultTypeLot;
        return GetMaterialTypeLotByName(mat.name.ToLower());
    }
    public static Lot GetMaterialTypeLot(MaterialContainer mat)
    {
        if (mat == null)
            return DefaultTypeLot;
        return GetMaterialTypeLotByName(mat.name.ToLower());
    }
    /// <summary>
    /// A lot matches when its id is the whole name, a "id_" prefix, a "_id" suffix or a "_id_"
    /// inner token. "wall_glossy_01", for example, matches id "glossy" but "glossywall" does not.
    /// The import_internal_id is then tried the same way, and the first matching lot in list order
    /// wins.
    /// </summary>
    public static Lot GetMaterialTypeLotByName(string matName)
    {
        if (MaterialTypesManager.defaultLotsTypes == null) return DefaultTypeLot;
        for (int i = 0; i < MaterialTypesManager.defaultLotsTypes.Count; i++)
        {
            if (matName.Contains(string.Format("_{0}_", MaterialTypesManager.defaultLotsTypes[i].id)) ||
                matName.StartsWith(string.Format("{0}_", MaterialTypesManager.defaultLotsTypes[i].id)) ||
                matName.EndsWith(string.Format("_{0}", MaterialTypesManager.defaultLotsTypes[i].id)) ||
                matName.Equals(MaterialTypesManager.defaultLotsTypes[i].id))
                return MaterialTypesManager.defaultLotsTypes[i];

            if (!string.IsNullOrEmpty(MaterialTypesManager.defaultLotsTypes[i].import_internal_id))
            {
                if (matName.Contains(string.Format("_{0}_", MaterialTypesManager.defaultLotsTypes[i].import_internal_id)) ||
                   matName.StartsWith(string.Format("{0}_", MaterialTypesManager.defaultLotsTypes[i].import_internal_id)) ||
                   matName.EndsWith(string.Format("_{0}", MaterialTypesManager.defaultLotsTypes[i].import_internal_id)) ||
                   matName.Equals(MaterialTypesManager.defaultLotsTypes[i].import_internal_id))
                    return MaterialTypesManager.defaultLotsTypes[i];
            }
        }
        // Returning DefaultTypeLot makes the result non-null, which GetMaterialProp relies on when
        // it reads .props directly.
        return DefaultTypeLot;
    }

    #endregion MaterialTypes


    #region Slice

    /// <summary>
    /// Created on first access with the sliceColor of that moment and named "illum_upwalls"; later
    /// slice changes alter this one shared container.
    /// </summary>
    static MaterialContainer _matUpWalls;
    public static MaterialContainer matUpWalls
    {
        get
        {
            if (_matUpWalls == null)
            {
                _matUpWalls = GenerateMaterialFromProps("type=Diffuse;", null, sliceColor, false);
                _matUpWalls.name = "illum_upwalls";
            }
            return _matUpWalls;
        }
    }

    /// <summary>
    /// Cap material is a plain black diffuse, built once on first access.
    /// </summary>
    static MaterialContainer _matCaps;
    public static MaterialContainer matCaps
    {
        get
        {
            if (_matCaps == null)
                _matCaps = GenerateMaterialFromProps("type=Diffuse;", null, Color.black, false);
            return _matCaps;
        }
    }

    /// <summary>
    /// A new Color is built on each read. ResetSliceColor writes the same values to the material
    /// but leaves sliceColor as it is.
    /// </summary>
    public static Color DefaultSliceColor => new Color(0.2422f, 0.28125f, 0.3203f);
    public static void SetupSliceColor(Flat flat, Color col)
    {
        SetupSliceColor(flat, col, null);
    }
    public static void SetupSliceColor(Flat flat, Lot lot)
    {
        if (lot == null) return;
        SetupSliceColor(flat, lot.color, lot);
    }
    /// <summary>
    /// Stores the colour both in sliceColor and on matUpWalls. With a lot, the texture loads
    /// through a coroutine, and the callback sets it with scale 1/size; a lot of size (0.5, 2)
    /// gives scale (2, 0.5). The broadcast then lets 2D floor objects refresh their up-wall planes.
    /// </summary>
    public static void SetupSliceColor(Flat flat, Color col, Lot lot)
    {
        sliceColor = col;
        matUpWalls.color = col;
        if (lot != null)
        {
            lotId = lot.id;
            CommonHelper.RunCoroutine(lot.LoadSourceTex(false), () =>
            {
                // The texture is only set when the generated shader exposes _MainTex, since
                // shaders from the settings object can vary.
                if (matUpWalls.HasProperty("_MainTex"))
                {
                    matUpWalls.mainTexture = lot.sourceTexture;
                    SetMaterialScale(matUpWalls, new Vector2(1f / lot.size.x, 1f / lot.size.y));
                }
            });
        }
        if (flat != null && flat.currentFloor != null && flat.currentFloor.root2DObject != null)
            flat.currentFloor.root2DObject.BroadcastMessage("UpdateUpWallPlaneColor", SendMessageOptions.DontRequireReceiver);
    }
    public static void ResetSliceColor()
    {
        matUpWalls.color = new Color(0.2422f, 0.28125f, 0.3203f);
    }
    /// <summary>
    /// Clears only the lot link and texture; colour and texture scale stay as they were.
    /// </summary>
    public static void ResetSliceLot()
    {
        lotId = string.Empty;
        matUpWalls.mainTexture = null;
    }
    #endregion Slice
    #region Material Function
    /// <summary>
    /// Rebuilds a material from the type lot found in the source's name, then copies over the
    /// source's texture, colour, name and angle.
    /// </summary>
    public static MaterialContainer GenerateMaterialByMaterial(MaterialContainer mat)
    {
        Texture diffTexture = mat.HasProperty("_MainTex") ? mat.mainTexture : null;
        Texture lightTexture = mat.HasProperty("_LightMap") ? mat.GetTexture("_LightMap") : null;
        float angle = GetMaterialAngle(mat);
        MaterialContainer res = GenerateMaterialFromProps(GetMaterialProp(mat), diffTexture);
        res.color = mat.color;
        res.name = mat.name;
        // The lightmap read from the source is replaced by the global white lightmap texture,
        // which is set whenever that texture is non-null.
        lightTexture = UGlobalParameters.WhiteTextureForLightmap;
        if (lightTexture != null) res.SetTexture("_LightMap", lightTexture);
        SetMaterialAngle(res, angle);
        return res;
    }

    public static MaterialContainer GenerateMaterialFromProps()
    {
        return GenerateMaterialFromProps("type=Diffuse;", null, new Color(1f, 1f, 1f, 1f), false);
    }
    public static MaterialContainer GenerateMaterialFromProps(Color diffuseColor)
    {
        return GenerateMaterialFromProps("type=Diffuse;", null, diffuseColor, false);
    }
    /// <summary>
    /// Uses the lot's loaded source texture and colour, and asks for a lightmapped variant.
    /// </summary>
    public static MaterialContainer GenerateMaterialFromProps(Lot l)
    {
        return GenerateMaterialFromProps(l.props, l.sourceTexture, l.color, true);
    }
    /// <summary>
    /// Non-empty MatMod props replace the lot's props. The base scale is the inverse of the lot
    /// size: (2, 4) gives (0.5, 0.25).
    /// </summary>
    public static MaterialContainer GenerateMaterialFromProps(Lot l, MatMod mod)
    {
        string propertiesString = l != null ? l.props : string.Empty;
        if (mod != null && !string.IsNullOrEmpty(mod.props)) propertiesString = mod.props;
        Vector2 vScale =  Vector2.one;
        Texture diffuseMap = null;
        Color diffuseColor = Color.white;
        if (l != null)
        {
            diffuseMap = l.sourceTexture;
            diffuseColor = l.color;
            vScale = new Vector2(1f / l.size.x, 1f / l.size.y);
        }

        MaterialContainer res = GenerateMaterialFromProps(propertiesString, diffuseMap, diffuseColor, true);
        if (mod != null)
        {
            // A mod scale is taken only when both components are non-zero, so (0, 0) means "keep
            // the lot-derived scale".
            if (mod.textureScale.x != 0 && mod.textureScale.y != 0)
                vScale = mod.textureScale;
            res.mainTextureOffset = mod.textureOffset;
            ApplyColorsToMat(res, mod.colorSets);
            SetMaterialAngle(res, mod.mapingRotate);
        }
        SetMaterialScale(res, vScale);
        // The bump map gets the same scale and offset as the main texture so normal detail stays
        // aligned with the diffuse map.
        if (res.HasProperty("_BumpMap"))
        {
            res.SetTextureScale("_BumpMap", vScale);
            if (mod != null) res.SetTextureOffset("_BumpMap", mod.textureOffset);
        }
        if (res.HasProperty("_LightMap"))
            res.SetTexture("_LightMap", UGlobalParameters.WhiteTextureForLightmap);

        return res;
    }
    /// <summary>
    /// Delegates to the settings object, or gives the white diffuse default without one.
    /// </summary>
    public static MaterialContainer GenerateMaterialFromProps(MaterialType mType)
    {
        if (handler != null && handler.materialSettingsObject != null)
            return handler.materialSettingsObject.GenerateMaterialFromProps(mType);
        return GenerateMaterialFromProps();
    }
    /// <summary>
    /// An unknown alias gives the white diffuse default. A known one takes the lot's colour, with
    /// no texture or lightmap.
    /// </summary>
    public static MaterialContainer GenerateMaterialFromProps(string alias)
    {
        Lot l = GetMaterialTypeLot(alias);
        if (l == null) return GenerateMaterialFromProps();
        Color col = l.color;
        return GenerateMaterialFromProps(l.props, null, col, false);
    }
    /// <summary>
    /// The default colour comes from the first lot whose props contain the parsed type, or white
    /// when none matches.
    /// </summary>
    public static MaterialContainer GenerateMaterialFromProps(string props, Texture diffuseMap)
    {
        Lot l = GetMaterialTypeLotByProps(props);
        Color diffuseColor = l != null ? l.color : new Color(1f, 1f, 1f, 1f);
        return GenerateMaterialFromProps(props, diffuseMap, diffuseColor, false);
    }
    static MaterialContainer GenerateMaterialFromProps(string props, Texture diffuseMap, Color diffuseColor, bool lightmap)
    {
        return GenerateMaterialFromProps(props, diffuseMap, diffuseColor, lightmap, false);
    }
    /// <summary>
    /// Every overload ends here. Without a settings object, the arguments are ignored and a bare
    /// container is built on the named shader, which Shader.Find returns as null when that shader
    /// is not in the build.
    /// </summary>
    public static MaterialContainer GenerateMaterialFromProps(string props, Texture diffuseMap, Color diffuseColor, bool lightmap, bool _normalMap)
    {
        #region CustomShadersSettingsSuport
        if (handler != null && handler.materialSettingsObject != null)
            return handler.materialSettingsObject.GenerateMaterialFromPropsCustomShaders(props, diffuseMap, diffuseColor, lightmap, _normalMap);
        #endregion CustomShadersSettingsSuport
        return new MaterialContainer(Shader.Find("Custom/Lightmapped_Diffuse_Rotation"));
     }

    #endregion  Material Function
    /// <summary>
    /// Reading Renderer.material makes Unity give each renderer its own material instance, so later
    /// edits no longer change the shared asset.
    /// </summary>
    public static void DropMaterialsLinkToSource(GameObject go)
    {
        MeshRenderer[] mr = go.GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < mr.Length; i++)
        {
            mr[i].material.color = mr[i].sharedMaterial.color;
        }
    }
    /// <summary>
    /// Renderers under LOD objects are skipped. Each of the others is rebuilt from its material
    /// name and gets the white lightmap on both the Unity material and its container.
    /// </summary>
    public static void SetupRealShadersByMatName(GameObject go, bool newShader=false)
    {
        foreach (MeshRenderer mr in go.GetComponentsInChildren<MeshRenderer>())
        {
            if (CUtility.IsLOD(mr.gameObject)) continue;//In LODs material already setup
            mr.SetupMaterialFromProps(newShader);
            mr.sharedMaterial.SetTexture("_LightMap", UGlobalParameters.WhiteTextureForLightmap);
            mr.SharedMaterialContainer().SetTexture("_LightMap", UGlobalParameters.WhiteTextureForLightmap);
        }

        LODGroup lodGroup = go.GetComponent<LODGroup>();
        if (lodGroup != null)
        {
            // On Retina displays, transition heights are halved, so a 0.6 threshold becomes 0.3
            // and each detail level stays in use down to a smaller on-screen size. SetLODs is
            // required because GetLODs returns a copy.
            float scale = (UGlobalParameters.IsRetina) ? 0.5f : 1;
            LOD[] lods = lodGroup.GetLODs();
            for (int i = 0; i < lods.Length; i++)
                lods[i].screenRelativeTransitionHeight *= scale;
            lodGroup.SetLODs(lods);

            LoadManager.PrepareLODs(go);
        }
    }
    #region Material Help Function

    /// <summary>
    /// The angle helpers touch only shaders that expose _Angle; getters return 0 for a null
    /// material or a missing property.
    /// </summary>
    public static void SetMaterialAngle(MaterialContainer mat, float an)
    {
        if (mat.HasProperty("_Angle")) mat.SetFloat("_Angle", an);
    }
    public static void SetMaterialAngle(Material mat, float an)
    {
        if (mat.HasProperty("_Angle")) mat.SetFloat("_Angle", an);
    }
    public static float GetMaterialAngle(Material mat)
    {
        if (mat != null && mat.HasProperty("_Angle"))
            return mat.GetFloat("_Angle");
        return 0;
    }
    public static float GetMaterialAngle(MaterialContainer matCont)
    {
        if (matCont != null && matCont.HasProperty("_Angle"))
            return matCont.GetFloat("_Angle");
        return 0;
    }
    /// <summary>
    /// In true-scale mode the container sets the shader floats and the texture scale, while the
    /// Material overload below sets only one of the two.
    /// </summary>
    public static void SetMaterialScale(MaterialContainer mat, Vector2 sc)
    {
        if(mat==null) return;
        if(UseTrueShaderScale)
            if(mat.HasProperty("_ScaleX") && mat.HasProperty("_ScaleY"))
            {
                mat.SetFloat("_ScaleX", sc.x);
                mat.SetFloat("_ScaleY", sc.y);
            }
        mat.mainTextureScale = sc;
    }
    public static void SetMaterialScale(Material mat, Vector2 sc)
    {
        if(mat==null) return;
        if(UseTrueShaderScale) 
            {
                if (mat.HasProperty("_ScaleX") && mat.HasProperty("_ScaleY"))
                {
                    mat.SetFloat("_ScaleX", sc.x);
                    mat.SetFloat("_ScaleY", sc.y);
                }
            }
        else
        {
            if (mat.HasProperty("_MainTex"))
                mat.mainTextureScale = sc;
        }

    }
    /// <summary>
    /// In true-scale mode this falls back to the texture scale when _ScaleX/_ScaleY are absent, and
    /// returns Vector2.one when the texture property is missing too.
    /// </summary>
    public static Vector2 GetMaterialScale(MaterialContainer mat, string texturePropertyName = "_MainTex")
    {
        if(UseTrueShaderScale)
        {
            if (mat != null && mat.HasProperty("_ScaleX") && mat.HasProperty("_ScaleY"))
                return new Vector2(mat.GetFloat("_ScaleX"), mat.GetFloat("_ScaleY"));
            else
            {
                if (!mat.HasProperty(texturePropertyName))
                    return Vector2.one;
                return mat.GetTextureScale(texturePropertyName);
            }
        }
        else
        {
            if (!mat.HasProperty(texturePropertyName))
                return Vector2.one;
            return mat.GetTextureScale(texturePropertyName);
        }
    }
    /// <summary>
    /// Unlike the container overload, true-scale mode here returns Vector2.one when the scale
    /// floats are missing, with no texture-scale fallback.
    /// </summary>
    public static Vector2 GetMaterialScale(Material mat, string texturePropertyName = "_MainTex")
    {
        if(UseTrueShaderScale)
            {
                if (mat != null && mat.HasProperty("_ScaleX") && mat.HasProperty("_ScaleY"))
                    return new Vector2(mat.GetFloat("_ScaleX"), mat.GetFloat("_ScaleY"));
            }
        else
        {
            if (!mat.HasProperty(texturePropertyName))
                return Vector2.one;
            return mat.GetTextureScale(texturePropertyName);
        }
        return Vector2.one;
    }

    public static string GetMaterialProp(Material mat)
    {
        return GetMaterialTypeLot(mat).props;
    }
    public static string GetMaterialProp(MaterialContainer mat)
    {
        return GetMaterialTypeLot(mat).props;

    }
    /// <summary>
    /// Two nulls are equal and one null is not. Otherwise shader, colour, main texture with offset
    /// and scale (checked only when both have _MainTex), angle and type props must all match. The
    /// scale check follows UseTrueShaderScale.
    /// </summary>
    public static bool CompareMaterials(Material mat1, Material mat2)
    {
        if (mat1 == null && mat2 == null) return true;
        if ((mat1 == null && mat2 != null) || (mat1 != null && mat2 == null)) return false;
        if (mat1.shader == mat2.shader)
            if ((mat1.color == mat2.color))
                if ((!mat1.HasProperty("_MainTex")||!mat2.HasProperty("_MainTex") ||
                    (mat1.mainTexture == mat2.mainTexture &&
                     mat1.mainTextureOffset == mat2.mainTextureOffset &&
                     GetMaterialScale(mat1, "_MainTex") == GetMaterialScale(mat2, "_MainTex"))))
                    if (GetMaterialAngle(mat1) == GetMaterialAngle(mat2))
                        if (GetMaterialProp(mat1) == GetMaterialProp(mat2))
                            return true;
        return false;
    }

    /// <summary>
    /// The name is matched without lowercasing, unlike GetMaterialTypeLot. A lot whose props
    /// contain "UnchangeableColor" blocks every colour set. The rest are applied in order, skipping
    /// properties the shader lacks, and a repeated property name lets the later colour win.
    /// </summary>
    public static void ApplyColorsToMat(MaterialContainer mat, List<ColorSet> colSets)
    {
        if(colSets == null || colSets.Count<=0) return;
        Lot l = GetMaterialTypeLotByName(mat.name);
        if(l!=null && l.props.Contains("UnchangeableColor")) 
        return;
        for(int i=0;i<colSets.Count;i++){
            if(mat.HasProperty(colSets[i].propertyName))
            mat.SetColor(colSets[i].propertyName,colSets[i].color);
        }
    }

    public static void ApplyColorsToMat(Material mat, List<ColorSet> colSets)
    {
        if(colSets == null || colSets.Count<=0) return;
        Lot l = GetMaterialTypeLotByName(mat.name);
        if(l!=null && l.props.Contains("UnchangeableColor")) 
        return;
        for(int i=0;i<colSets.Count;i++){
            if(mat.HasProperty(colSets[i].propertyName))
            mat.SetColor(colSets[i].propertyName,colSets[i].color);
        }
    }
    #endregion Material Help Function
}

/// <summary>
/// Colour and renderer extensions built on the static lot lookups of MaterialsManager.
/// </summary>
public static class MaterialsManagerStatic
{
    /// <summary>
    /// A null lot or one without "UnchangeableColor" in its props returns def; otherwise the lot's
    /// own colour wins.
    /// </summary>
    public static Color GetUnchangeableColor(this Lot l, Color def)
    {
        if (l == null) return def;
        if (l.props.Contains("UnchangeableColor"))
            return l.color;
        return def;
    }
    public static Color GetDefaultMaterialTypeColor(string props, Color def)
    {
        Lot tmpLot = MaterialsManager.GetMaterialTypeLotByProps(props);
        if (tmpLot == null)
            return def;
        return tmpLot.color;
    }
    #region RealWorldBlending
    

    /// <summary>
    /// Captures texture, colour (white without _Color) and whether a lightmap slot exists, together
    /// with the name-derived type props, all before the material is replaced.
    /// </summary>
    public static void SetupMaterialFromProps(this MeshRenderer renderer, bool newShader =false)
    {
        Texture diffuseMap = renderer.SharedMaterialContainer().HasProperty("_MainTex") ? renderer.SharedMaterialContainer().mainTexture : null;
        Color diffuseColor = renderer.SharedMaterialContainer().HasProperty("_Color") ? renderer.SharedMaterialContainer().color : Color.white;
        bool isLightMaped = renderer.SharedMaterialContainer().HasProperty("_LightMap");
        string propertiesString =MaterialsManager.GetMaterialTypeLot(renderer.SharedMaterialContainer()).props;
        // Transparent materials, named with a leading "transpmat" or containing "_transpmat", keep
        // their container and only get the transparent shader. A missing shader is logged, and
        // either way the method returns without generating a new material.
        if (renderer.SharedMaterialContainer().name.IndexOf("transpmat") == 0 || renderer.SharedMaterialContainer().name.Contains("_transpmat"))
        {
            Shader sh = null;
            if (renderer.SharedMaterialContainer().name.IndexOf("transpmat") == 0 || renderer.SharedMaterialContainer().name.Contains("_transpmat"))
                sh = Shader.Find("Custom/Lightmapped_Diffuse_Rotation_Transparent");
            else
                sh = Shader.Find(renderer.SharedMaterialContainer().shader.name);
            if (sh != null)
            {
                renderer.SharedMaterialContainer().shader = sh;
                renderer.ApplyMaterialFromContainer();
            }
            else
                Debug.Log("SHADER NOT FOUND");
            return;
        }
        // A "_flame_" token in the name forces the Flame type, whatever lot the name matched.
        if (renderer.SharedMaterialContainer().name.Contains("_flame_"))
            propertiesString = "type=Flame;";
        MaterialContainer m = MaterialsManager.GenerateMaterialFromProps(propertiesString, diffuseMap, diffuseColor, isLightMaped, newShader);
        // The "colored_" marker on the old name is carried onto the generated material's name, so
        // later code that checks the name still sees it.
        if (renderer.SharedMaterialContainer().name.Contains("colored_")
            && !m.name.Contains("colored_"))
        {
            m.name = "colored_" + m.name;
        }
        renderer.SetSharedMaterialContainer(m);
    }
    public static void SetupAdditionalMatChannels(this Renderer renderer, SetterInfo info)
    {
        _ = info.lot;
    }


    /// <summary>
    /// Re-applies the renderer's current container through ReplaceMaterial, which is how the
    /// transparent branch makes its shader swap take effect.
    /// </summary>
    public static void ApplyMaterialFromContainer(this Renderer renderer)
    {
        renderer.ReplaceMaterial(0, renderer.SharedMaterialContainer());
    }
    /// <summary>
    /// Null renderers or containers are ignored. A "colored" prefix on the current material is
    /// carried over, and this check uses StartsWith while SetupMaterialFromProps tests
    /// Contains("colored_").
    /// </summary>
    public static void ReplaceMaterial(this Renderer renderer, int indx, MaterialContainer matCont)
    {
        if (renderer == null || matCont == null) return;

        if (renderer.SharedMaterialContainer().name.StartsWith("colored")
            && !matCont.name.StartsWith("colored"))
        {
            matCont.name = "colored_" + matCont.name;
        }

        renderer.SetSharedMaterialContainer(matCont);
    }
    #endregion RealWorldBlending

}

/// <summary>
/// Parses strings such as "type=Glossy;gloss=0.8;twoSided=true;" into type "Glossy", runtimeType
/// "Glossy" and props {gloss: 0.8, twoSided: true}. Only the first two "="-separated parts are
/// read, and segments with no "=" are skipped.
/// </summary>
public class mProps
{
    public string type = "Diffuse";
    public string runtimeType;
    public string fallbackType;
    public Dictionary<string, object> props;
    public mProps(string _props)
    {
        props = new Dictionary<string, object>();
        if (string.IsNullOrEmpty(_props)) return;
        string[] arr = _props.Split(';');
        foreach (string pr in arr)
        {
            string[] pp = pr.Split('=');
            if (pp.Length >= 2)
            {
                if (pp[0].Equals("type")) type = pp[1];
                if (pp[0].Equals("fallback")) fallbackType = pp[1];

                // runtimetype is kept apart and never added to props. type and fallback are also
                // stored, but only enter props if their value parses as a number or boolean.
                if (pp[0].Equals("runtimetype"))
                {
                    runtimeType = pp[1];
                    continue;
                }

                float f = 0;
                bool b = false;
                // A value is kept only when it parses as a float or a boolean, and other strings
                // are dropped. A repeated numeric or boolean key makes Dictionary.Add throw.
                if (FUtilities.FloatTryParse(pp[1], out f))
                    props.Add(pp[0], f);
                else
                    if (bool.TryParse(pp[1], out b))
                    props.Add(pp[0], b);
            }

        }
        // Without an explicit runtimetype, runtimeType equals the parsed type, or "Diffuse" by
        // default.
        if (string.IsNullOrEmpty(runtimeType)) runtimeType = type;
    }

}

/// <summary>
/// Serializable so Unity can store lists of material-type-to-colour pairs in inspector data.
/// </summary>
[System.Serializable]
public class TypeColorSet
{
    public MaterialType mType;
    public ColorSet colorSet;
}
