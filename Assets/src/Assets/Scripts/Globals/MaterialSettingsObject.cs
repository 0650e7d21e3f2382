/*
 * Builds MaterialContainer instances from a property string such as "type=Diffuse;" plus a diffuse
 * texture and color, using the shaders and template containers assigned on this asset.
 * GenerateMaterialFromProps forwards to GenerateMaterialFromPropsCustomShaders. That method looks
 * up the material-type lot for the props and can swap the type to a fallback through the static
 * UnsupportedValidator. It then switches on the parsed runtime type to pick a shader, render
 * queue, reflect color and textures, with names coming from GetMaterialNameByType. The
 * MaterialType overload first resolves a default color set, then goes through the same path.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using ModelsEngine;

/// <summary>
/// Exposes creation of this asset in the editor's Create menu under
/// ScriptableObjects/MaterialSettings.
/// </summary>
[CreateAssetMenu(fileName = "MaterialSettings", menuName = "ScriptableObjects/MaterialSettings", order = 10)]
public class MaterialSettingsObject : ScriptableObject
{
    /// <summary>
    /// Read only by GenerateMaterialFromProps(string, ...) to choose which generation method to
    /// call.
    /// </summary>
    public enum ShaderUseType
    {
        BuiltIn,
        ShaderGraph,
    }

    public ShaderUseType shaderUseType = ShaderUseType.BuiltIn;

    /// <summary>
    /// Shaders assigned on the asset; each case of the switch in
    /// GenerateMaterialFromPropsCustomShaders builds its container from one of these.
    /// </summary>
    public Shader shMirrorRefletcion;
    public Shader shDiffuseRotation;
    public Shader shBumpedRotation;
    public Shader shLightmapDiffuseRotation;
    public Shader shSolidColor;
    public Shader shColoredUnlitTransparentTexture;
    public Shader shUnlitTexture;
    public Shader shColoredUnlitTransparentTextureRotation;
    public Shader shDiffuseReflectiveRotation;
    public Shader shTileReflectionRotation;
    public Shader shLightmapDiffuseBumpedRotation;
    public Shader shVertexColor;
    public Shader shGlass;
    public Shader vertexLitRotate;
    public Shader shParticleSoft;
    public Shader shUnlitVector;

    /// <summary>
    /// Template containers passed to the MaterialContainer constructor instead of a shader: Brushed
    /// and Polished start from mcMetallBrushed, Chrome from mcMetallChrome.
    /// </summary>
    public MaterialContainer mcMetallChrome;
    public MaterialContainer mcMetallBrushed;
    public MaterialContainer lightSourceDummyMatCont;
    /// <summary>
    /// Per-material-type property string and color read by GenerateMaterialFromProps(MaterialType);
    /// the first entry whose mType matches is used.
    /// </summary>
    public List<TypeColorSet> defaultColors;

    /// <summary>
    /// Optional static hook shared by every instance. When set, it receives the props of the
    /// looked-up lot, which is null if no lot was found; returning true forces the material type to
    /// a fallback.
    /// </summary>
    public static Func<string, bool> UnsupportedValidator;

    public MaterialContainer GenerateMaterialFromProps(string props, Texture diffuseMap, Color diffuseColor, bool lightmap, bool _normalMap)
    {
        if (shaderUseType == ShaderUseType.BuiltIn)
            return GenerateMaterialFromPropsCustomShaders(props, diffuseMap, diffuseColor, lightmap, false);
        else
            return GenerateMaterialFromPropsCustomShaders(props, diffuseMap, diffuseColor, lightmap, false);
    }

    /// <summary>
    /// Returns a new container configured for the parsed type. Cases that return directly (Diffuse,
    /// Mate, SelfLuminous, Pattina, Plafon and the default) skip the float-property copy at the
    /// end; every case that breaks falls through to it, so string values can override what the case
    /// set.
    /// </summary>
    public MaterialContainer GenerateMaterialFromPropsCustomShaders(string props, Texture diffuseMap, Color diffuseColor, bool lightmap, bool _normalMap)
    {
        MaterialContainer mCont = null;
        // The lot is null when no material-type lot matches the props, hence the null-conditional
        // accesses that follow.
        Lot lot = MaterialsManager.GetMaterialTypeLotByProps(props);
        // Fallback props are parsed from the lot's own props, not from the caller's string, so
        // fallbackType comes from the lot.
        mProps fallbackProps = new mProps(lot?.props);
        mProps mP = new mProps(props);
        // Only mP.type is rewritten: to the lot's fallbackType, or to "Diffuse" when that is null
        // or empty.
        if (UnsupportedValidator != null)
        {
            if (UnsupportedValidator(lot?.props))
                mP.type = !string.IsNullOrEmpty(fallbackProps.fallbackType) ? fallbackProps.fallbackType : "Diffuse";
        }

        // The switch is on runtimeType, while names are derived from mP.type. Render queue 2000 is
        // Unity's Geometry queue for opaque materials; 3000 is the Transparent queue used by the
        // see-through and flame cases.
        switch (mP.runtimeType)
        {
            // Lightmapped diffuse; the bumped variant is chosen only when _normalMap is true. The
            // white lightmap texture from UGlobalParameters is bound only if the shader exposes
            // _LightMap.
            case "Diffuse": //********************************Diffuse
                Shader sh = shLightmapDiffuseRotation;
                if (_normalMap)
                    sh = shLightmapDiffuseBumpedRotation;
                mCont = new MaterialContainer(sh);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 2000;
                if (mCont.HasProperty("_LightMap"))
                    mCont.SetTexture("_LightMap", UGlobalParameters.WhiteTextureForLightmap);
                return mCont;
            // Uses the diffuse map as both main texture and reflection mask, with a fixed reflect
            // color of 0.2 grey.
            case "TileGlossy":
                mCont = new MaterialContainer(shTileReflectionRotation);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                mCont.SetTexture("_MaskTex", diffuseMap);
                mCont.SetColor("_Color", diffuseColor);
                mCont.SetColor("_ReflectColor", new Color(0.2f, 0.2f, 0.2f));
                mCont.renderQueue = 2000;
                if (mCont.HasProperty("_LightMap"))
                    mCont.SetTexture("_LightMap", UGlobalParameters.WhiteTextureForLightmap);
                break;
            case "Mate":
                sh = shLightmapDiffuseRotation;
                if (_normalMap)
                    sh = shLightmapDiffuseBumpedRotation;
                mCont = new MaterialContainer(sh);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 2000;
                if (mCont.HasProperty("_LightMap"))
                    mCont.SetTexture("_LightMap", UGlobalParameters.WhiteTextureForLightmap);
                return mCont;
            case "SelfLuminous":
                sh = shLightmapDiffuseRotation;
                if (_normalMap)
                    sh = shLightmapDiffuseBumpedRotation;
                mCont = new MaterialContainer(sh);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 2000;
                // This case differs from Diffuse only in binding the luminous white lightmap
                // texture.
                if (mCont.HasProperty("_LightMap"))
                    mCont.SetTexture("_LightMap", UGlobalParameters.WhiteTextureForLightmapLuminous);
                return mCont;
            case "Pattina":
                sh = shLightmapDiffuseRotation;
                if (_normalMap)
                    sh = shLightmapDiffuseBumpedRotation;
                mCont = new MaterialContainer(sh);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 2000;
                if (mCont.HasProperty("_LightMap"))
                    mCont.SetTexture("_LightMap", UGlobalParameters.WhiteTextureForLightmap);
                return mCont;
            // Plafon, Satin, Semigloss/ComplexGlossy, Glossy and Reflective share the reflective
            // shader and differ in reflect color: 0.2, 0.04, 0.11, 0.2 and 0.35 grey. Plafon alone
            // returns early and binds no lightmap.
            case "Plafon":
                mCont = new MaterialContainer(shDiffuseReflectiveRotation);
                mCont.SetColor("_ReflectColor", new Color(0.2f, 0.2f, 0.2f));
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 2000;
                return mCont;
            case "Satin":
                mCont = new MaterialContainer(shDiffuseReflectiveRotation);
                mCont.SetColor("_ReflectColor", new Color(0.04f, 0.04f, 0.04f));
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 2000;
                if (mCont.HasProperty("_LightMap"))
                    mCont.SetTexture("_LightMap", UGlobalParameters.WhiteTextureForLightmap);
                break;
            // Semigloss and ComplexGlossy share one configuration; neither has a case in
            // GetMaterialNameByType, so their name comes from its alias default.
            case "Semigloss":
            case "ComplexGlossy":
                mCont = new MaterialContainer(shDiffuseReflectiveRotation);
                mCont.SetColor("_ReflectColor", new Color(0.11f, 0.11f, 0.11f));
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 2000;
                if (mCont.HasProperty("_LightMap"))
                    mCont.SetTexture("_LightMap", UGlobalParameters.WhiteTextureForLightmap);
                break;
            case "Glossy":
                mCont = new MaterialContainer(shDiffuseReflectiveRotation);
                mCont.SetColor("_ReflectColor", new Color(0.2f, 0.2f, 0.2f));
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 2000;
                if (mCont.HasProperty("_LightMap"))
                    mCont.SetTexture("_LightMap", UGlobalParameters.WhiteTextureForLightmap);
                break;
            case "Reflective":
                mCont = new MaterialContainer(shDiffuseReflectiveRotation);
                mCont.SetColor("_ReflectColor", new Color(0.35f, 0.35f, 0.35f));
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 2000;
                if (mCont.HasProperty("_LightMap"))
                    mCont.SetTexture("_LightMap", UGlobalParameters.WhiteTextureForLightmap);
                break;
            // Brushed and Polished both copy the brushed-metal template; Polished differs only by
            // tiling _BumpMap 40 times in each direction, so the bump pattern repeats 40 times
            // across the surface.
            case "Brushed":
                mCont = new MaterialContainer(mcMetallBrushed);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 2000;
                break;
            case "Polished":
                mCont = new MaterialContainer(mcMetallBrushed);
                mCont.SetTextureScale("_BumpMap", new Vector2(40f, 40f));
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 2000;
                break;
            // Chrome's color comes from MaterialsManagerStatic.GetUnchangeableColor, with the
            // caller's color as the second argument. When lot is null, neither _BumpMap nor
            // _MainTex is set in this case.
            case "Chrome":
                mCont = new MaterialContainer(mcMetallChrome);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetColor("_Color", MaterialsManagerStatic.GetUnchangeableColor(lot, diffuseColor));
                mCont.renderQueue = 2000;
                if (lot != null)
                {
                    // The lot's source texture becomes the bump map only when the container
                    // exposes _BumpMap.
                    if (lot.sourceTexture != null && mCont.HasProperty("_BumpMap"))
                        mCont.SetTexture("_BumpMap", lot.sourceTexture);
                    // This is a substring check, so any lot props containing "NoTexture" clear
                    // _MainTex; otherwise the caller's diffuse map is used.
                    if (lot.props.Contains("NoTexture"))
                        mCont.SetTexture("_MainTex", null);
                    else
                        mCont.SetTexture("_MainTex", diffuseMap);
                }
                break;
            // Mirror ignores diffuseMap and diffuseColor: the base color comes from
            // GetUnchangeableColor with black as the second argument, and the reflection is full
            // white.
            case "Mirror":
                mCont = new MaterialContainer(shDiffuseReflectiveRotation);
                mCont.SetColor("_Color", MaterialsManagerStatic.GetUnchangeableColor(lot, Color.black));
                mCont.SetColor("_ReflectColor", Color.white);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", null);
                mCont.renderQueue = 2000;
                break;
            // Color is a struct, so setting alpha changes only this local copy. Mattet uses no
            // texture and alpha 0.6; TranspMate keeps the diffuse map with alpha 0.5.
            case "Mattet":
                sh = shColoredUnlitTransparentTexture;
                mCont = new MaterialContainer(sh);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", null);
                diffuseColor.a = 0.6f;
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 3000;
                break;
            case "TranspMate":
                sh = shColoredUnlitTransparentTexture;
                mCont = new MaterialContainer(sh);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                diffuseColor.a = 0.5f;
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 3000;
                break;
            // The three glass types clamp alpha to at least 0.12, so an input alpha of 0 renders
            // at 0.12 while 0.7 stays 0.7. Only Glass sets a reflect color, at 0.5 grey with 0.15
            // alpha.
            case "Glass":
                sh = shGlass;
                mCont = new MaterialContainer(sh);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                diffuseColor.a = Mathf.Clamp(diffuseColor.a, 0.12f, 1f);
                mCont.SetColor("_Color", diffuseColor);
                mCont.SetColor("_ReflectColor", new Color(0.5f, 0.5f, 0.5f, 0.15f));
                mCont.renderQueue = 3000;
                break;
            case "StekloGl":
                sh = shGlass;
                mCont = new MaterialContainer(sh);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                diffuseColor.a = Mathf.Clamp(diffuseColor.a, 0.12f, 1f);
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 3000;
                break;
            case "StekloBlur":
                sh = shGlass;
                mCont = new MaterialContainer(sh);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                diffuseColor.a = Mathf.Clamp(diffuseColor.a, 0.12f, 1f);
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 3000;
                break;
            // SelfIllum and Illum are set up exactly like Diffuse but break instead of returning,
            // so float props from the string are still applied to them.
            case "SelfIllum": //******Самосветящяиеся
                sh = shLightmapDiffuseRotation;
                if (_normalMap)
                    sh = shLightmapDiffuseBumpedRotation;
                mCont = new MaterialContainer(sh);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 2000;
                if (mCont.HasProperty("_LightMap"))
                    mCont.SetTexture("_LightMap", UGlobalParameters.WhiteTextureForLightmap);
                break;
            case "Illum": //******Самосветящяиеся
                sh = shLightmapDiffuseRotation;
                if (_normalMap)
                    sh = shLightmapDiffuseBumpedRotation;
                mCont = new MaterialContainer(sh);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 2000;
                if (mCont.HasProperty("_LightMap"))
                    mCont.SetTexture("_LightMap", UGlobalParameters.WhiteTextureForLightmap);
                break;
            // Generates a bump map from the diffuse map itself via CUtility.CreateDOT3. The
            // explicit cast requires diffuseMap to be a Texture2D, and the bump is set only when
            // generation returns non-null.
            case "NormalBump":
                mCont = new MaterialContainer(shBumpedRotation);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                if (diffuseMap != null)
                {
                    Texture newBump = CUtility.CreateDOT3((Texture2D)diffuseMap, 1.0f, 1.0f);
                    if (newBump != null)
                        mCont.SetTexture("_BumpMap", newBump);
                }
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 2000;
                break;
            // Soft particle shader in the transparent queue.
            case "Flame":
                mCont = new MaterialContainer(shParticleSoft);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 3000;
                break;
            // Unlit texture only; no color is set for this type.
            case "PanoBack":
                mCont = new MaterialContainer(shUnlitTexture);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                mCont.renderQueue = 2000;
                break;
            // Unknown runtime types land here. The lightmap argument is read only in this case,
            // picking the lightmapped or the plain diffuse shader.
            default:
                mCont = lightmap ? new MaterialContainer(shLightmapDiffuseRotation) : new MaterialContainer(shDiffuseRotation);
                mCont.name = GetMaterialNameByType(mP.type, props);
                mCont.SetTexture("_MainTex", diffuseMap);
                mCont.SetColor("_Color", diffuseColor);
                mCont.renderQueue = 2000;
                if (mCont.HasProperty("_LightMap"))
                    mCont.SetTexture("_LightMap", UGlobalParameters.WhiteTextureForLightmap);
                return mCont; //**************************Diffuse
        }

        // For each parsed prop whose value is a float, the key is used as the shader property
        // name; values of other types are skipped.
        foreach (KeyValuePair<string, object> kvp in mP.props)
        {
            if (kvp.Value.GetType() == typeof(float))
                mCont.SetFloat(kvp.Key, (float)kvp.Value);
        }
        return mCont;
    }

    /// <summary>
    /// Maps a type to a material name with a _GFP suffix; Diffuse and Mate both give matte_GFP.
    /// Types without a case, such as Semigloss, ComplexGlossy or PanoBack, use the alias
    /// MaterialsManager derives from the full props string, giving "&lt;alias&gt;_GFP".
    /// </summary>
    private static string GetMaterialNameByType(string type, string props)
    {
        string res;
        switch (type)
        {
            case "Diffuse": //********************************Diffuse
                res = "matte_GFP";
                break;
            case "TileGlossy":
                res = "glossy_tile_GFP_Tile";
                break;
            case "Mate":
                res = "matte_GFP";
                break;
            case "SelfLuminous":
                res = "selfluminous_GFP";
                break;
            case "Pattina":
                res = "pattina_GFP";
                break;
            case "Plafon":
                res = "plafon_GFP";
                break;
            case "Satin":
                res = "satin_GFP";
                break;
            case "Glossy":
                res = "glossy_GFP";
                break;
            case "Reflective":
                res = "reflective_GFP";
                break;
            case "Brushed":
                res = "brushed_GFP";
                break;
            case "Polished":
                res = "polished_GFP";
                break;
            case "Chrome":
                res = "chrome_GFP";
                break;
            case "Mirror":
                res = "mirror_GFP";
                break;
            case "Mattet":
                res = "mattet_GFP";
                break;
            case "TranspMate":
                res = "transpmat_GFP";
                break;
            case "Glass":
                res = "glass_GFP";
                break;
            case "StekloGl":
                res = "steklo_gl_GFP";
                break;
            case "StekloBlur":
                res = "steklo_blur_GFP";
                break;
            case "SelfIllum":
                res = "self_illum_GFP";
                break;
            case "Illum":
                res = "illum_GFP";
                break;
            case "NormalBump":
                res = "matte_GFP_NormalBump";
                break;
            case "Flame":
                res = "flame_GFP";
                break;
            default:
                res = string.Format("{0}_GFP", MaterialsManager.GetMaterialTypeAlias(props));
                break;
        }
        return res;
    }

    /// <summary>
    /// The first defaultColors entry for mType wins and is built with lightmap true. With no match,
    /// a plain white Diffuse material without lightmap is built. No diffuse texture is passed in
    /// either case.
    /// </summary>
    public MaterialContainer GenerateMaterialFromProps(MaterialType mType)
    {
        if (defaultColors != null)
            for (int i = 0; i < defaultColors.Count; i++)
                if (defaultColors[i].mType == mType)
                    return GenerateMaterialFromProps(defaultColors[i].colorSet.propertyName, null, defaultColors[i].colorSet.color, true, false);
        return GenerateMaterialFromProps("type=Diffuse;", null, new Color(1.0f, 1.0f, 1.0f, 1.0f), false, false);
    }
}
