/*
 * Decides whether a loaded asset is still referenced by the scene, through UsedInScene extension
 * overloads for cubemaps, textures, materials and meshes that scan arrays of possible users
 * supplied by the caller. Each overload returns true at the first match or name-based keep rule
 * and false only after every user has been checked, so empty user arrays mean unused unless a keep
 * rule applies. The Count and UnUsed helpers apply those checks across an array; the IE variants
 * do the same one element per frame and store their result in the matching static temp field when
 * they finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public static class ResourceCollectorStatic
{
    /// <summary>
    /// Each of these is written only when its IE method runs to its end; until then it holds the
    /// previous result or null.
    /// </summary>
    public static Texture[] tempUnusedTexturesInScene;
    public static Material[] tempUnusedMaterialsInScene;
    public static Mesh[] tempUnusedMeshesInScene;
    public static Cubemap[] tempUnusedCubemapsInScene;
    public static Texture2D[] tempUnusedTexture2DInScene;

    /// <summary>
    /// Only the _Cube property is compared, so a cubemap held by a differently named property
    /// counts as unused.
    /// </summary>
    public static bool UsedInScene(this Cubemap tex, Material[] matsInScene)
    {
        for (int i = 0; i < matsInScene.Length; i++)
        {
            Material _mat = matsInScene[i];
            if (_mat == null) continue;

            // HasProperty is checked first so GetTexture is never asked for a property the shader
            // lacks.
            if (_mat.HasProperty("_Cube") && tex == _mat.GetTexture("_Cube"))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A null texture counts as unused. Textures reported by LoadManager.IsTexttureForGUI and names
    /// containing "_donotdelete" (such as "logo_donotdelete") are always kept; otherwise every
    /// material texture slot is compared by instance ID, then sprite textures.
    /// </summary>
    public static bool UsedInScene(this Texture tex, Material[] matsInScene, Sprite[] images)
    {
        if (tex == null) return false;

        if (LoadManager.IsTexttureForGUI(tex)) return true;
        if (tex.name.Contains("_donotdelete")) return true;

        for (int i = 0; i < matsInScene.Length; i++)
        {
            Material _mat = matsInScene[i];
            if (_mat == null) continue;

            // Every texture slot of the material's shader is listed, so a match in any slot keeps
            // the texture.
            var propNames = _mat.GetTexturePropertyNameIDs();

            foreach (var prop in propNames)
            {

                Texture tex_ = _mat.GetTexture(prop);
                if (tex_ == null) continue;
                if (tex_.GetInstanceID().Equals(tex.GetInstanceID()))
                {
                    return true;
                }
            }
        }

        // A non-null sprite array replaces the main browser texture check; only a null array falls
        // back to it.
        if (images != null)
        {
            for (int i = 0; i < images.Length; i++)
            {
                if (images[i] == null) continue;
                if (images[i].texture == null) continue;

                if (images[i].texture == tex) return true;
            }
        }
        else
        {
            if (tex == BrowserAPI.MainBrowser.Texture) return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false when the material lacks the property, otherwise whether that property holds
    /// exactly this texture.
    /// </summary>
    static bool TextureEqualByProperty(Material mat, Texture tex, string propName)
    {
        if (!mat.HasProperty(propName)) return false;
        return tex == mat.GetTexture(propName);
    }

    /// <summary>
    /// A null material counts as used, so callers never destroy it. Names equal to "illum_upwalls",
    /// containing "_donotdelete", or starting with "Hidden/" or "Lines/" are always kept.
    /// </summary>
    public static bool UsedInScene(this Material mat, Renderer[] renderersInScene, UnityEngine.UI.Graphic[] graphics)
    {
        if (mat == null) return true;

        if (mat.name.Equals("illum_upwalls") 
            || mat.name.Contains("_donotdelete") 
            || mat.name.StartsWith("Hidden/") 
            || mat.name.StartsWith("Lines/") 
        ) return true;
        
        // Compared with ==, so flags that combine DontUnloadUnusedAsset with other bits do not
        // keep the material here.
        if (mat.hideFlags == HideFlags.DontUnloadUnusedAsset) return true;

        for (int i = 0; i < renderersInScene.Length; i++)
        {
            Renderer _rend = renderersInScene[i];

            if (_rend == null) continue;
            // sharedMaterials is read because reading materials would create a per-renderer copy
            // of each material.
            Material[] _mats = _rend.sharedMaterials;
            for (int j = 0; j < _mats.Length; j++)
            {
                if (_mats[j] == null) continue;

                if (_mats[j].GetInstanceID().Equals(mat.GetInstanceID()))
                {
                    return true;
                }
            }
        }

        for (int i = 0; i < graphics.Length; i++)
        {
            UnityEngine.UI.Graphic _graphic = graphics[i];
            if (_graphic == null) continue;

            if (_graphic.material == mat)
            {
                return true;
            }
        }

        // The current skybox and the main browser material count as used even without a renderer
        // or Graphic holding them.
        if (RenderSettings.skybox == mat) return true;
        if (mat == BrowserAPI.MainBrowser.Material) return true;

        return false;
    }

    /// <summary>
    /// A null mesh counts as unused. A name starting with "dont_destroy" keeps the mesh:
    /// "dont_destroy_floor" is kept, while "floor_dont_destroy" is not, since its index is 6. Names
    /// "Fullscreen Triangle" and "Shared UI Mesh", and names containing " Instance", are also kept.
    /// </summary>
    public static bool UsedInScene(this Mesh mesh, MeshFilter[] meshFiltersInScene, MeshCollider[] meshCollidersInScene, TextMeshPro[] textMeshProsInScene) 
    {
        if( mesh == null ) return false;

        if (mesh.name.IndexOf("dont_destroy") == 0 
            || mesh.name.Equals("Fullscreen Triangle") 
            || mesh.name.Contains(" Instance") 
            || mesh.name.Equals("Shared UI Mesh")
            ) 
        return true;

        for (int i = 0; i < meshFiltersInScene.Length; i++)
        {
            MeshFilter _meshFilter = meshFiltersInScene[i];
            if (_meshFilter == null) continue;
            if (_meshFilter.sharedMesh == null) continue;
            if (_meshFilter.sharedMesh.GetInstanceID().Equals(mesh.GetInstanceID()))
            {
                return true;
            }
        }

        for (int i = 0; i < meshCollidersInScene.Length; i++)
        {
            MeshCollider _meshCollider = meshCollidersInScene[i];
            if (_meshCollider == null) continue;
            if (_meshCollider.sharedMesh == null) continue;
            if (_meshCollider.sharedMesh.GetInstanceID().Equals(mesh.GetInstanceID()))
            {
                return true;
            }
        }

        for (int i = 0; i < textMeshProsInScene.Length; i++)
        {
            TextMeshPro _tmp = textMeshProsInScene[i];
            if (_tmp == null) continue;
            // The TextMeshPro text mesh is compared too, so meshes generated for 3D text are not
            // destroyed.
            if (_tmp.mesh == null) continue;
            if (_tmp.mesh.GetInstanceID().Equals(mesh.GetInstanceID()))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A null element reaches the Texture overload, which returns false, so it is not counted.
    /// </summary>
    public static int CountTexturesUsedInScene(Texture[] textures, Material[] materials, Sprite[] images)
    {
        int ret = 0;

        for (int i = 0; i < textures.Length; i++)
        {
            if (textures[i].UsedInScene(materials, images))
            {
                ret += 1;
            }
        }

        return ret;
    }

    public static int CountMeshesUsedInScene(Mesh[] meshes, MeshFilter[] meshFilters, MeshCollider[] meshColliders, TextMeshPro[] tmps)
    {
        int ret = 0;

        for (int i = 0; i < meshes.Length; i++)
        {
            // Nulls are skipped here, though the Mesh overload would also report them as unused.
            if (meshes[i] == null) continue;

            if (meshes[i].UsedInScene(meshFilters, meshColliders, tmps))
            {
                ret += 1;
            }
        }

        return ret;
    }

    /// <summary>
    /// A null texture or mesh element reports unused, so it is copied into the result of this
    /// method and of MeshesUnUsedInScene.
    /// </summary>
    public static Texture[] TexturesUnUsedInScene(Texture[] textures, Material[] materials, Sprite[] images)
    {
        List<Texture> ret = new List<Texture>();

        for (int i = 0; i < textures.Length; i++)
        {
            if (!textures[i].UsedInScene(materials, images))
            {
                ret.Add(textures[i]);
            }
        }

        return ret.ToArray();
    }

    /// <summary>
    /// Checks one texture per frame, so 120 textures take 120 frames before
    /// tempUnusedTexturesInScene is set.
    /// </summary>
    public static IEnumerator TexturesUnusedInSceneIE(Texture[] textures, Material[] materials, Sprite[] images)
    {
        List<Texture> res = new List<Texture>();

        for (int i = 0; i < textures.Length; i++)
        {
            if (!textures[i].UsedInScene(materials, images))
            {
                res.Add(textures[i]);
            }
            yield return null;
        }

        tempUnusedTexturesInScene = res.ToArray();
    }

    public static Mesh[] MeshesUnUsedInScene(Mesh[] meshes, MeshFilter[] meshFilters, MeshCollider[] meshColliders, TextMeshPro[] tmps)
    {
        List<Mesh> ret = new List<Mesh>();

        for (int i = 0; i < meshes.Length; i++)
        {
            if (!meshes[i].UsedInScene(meshFilters, meshColliders, tmps))
            { 
                ret.Add(meshes[i]);
            }
        }

        return ret.ToArray();
    }

    /// <summary>
    /// Same per-frame scan for meshes; the result lands in tempUnusedMeshesInScene only after the
    /// last element.
    /// </summary>
    public static IEnumerator MeshesUnUsedInSceneIE(Mesh[] meshes, MeshFilter[] meshFilters, MeshCollider[] meshColliders, TextMeshPro[] tmps)
    {
        List<Mesh> res = new List<Mesh>();

        for (int i = 0; i < meshes.Length; i++)
        {
            if (!meshes[i].UsedInScene(meshFilters, meshColliders, tmps))
            {
                res.Add(meshes[i]);
            }
            yield return null;
        }

        tempUnusedMeshesInScene = res.ToArray();
    }

    public static Cubemap[] CubemapsUnUsedInScene(Cubemap[] cubeMaps, Material[] materials)
    {
        List<Cubemap> ret = new List<Cubemap>();

        for (int i = 0; i < cubeMaps.Length; i++)
        {
            if (!cubeMaps[i].UsedInScene(materials))
            {
                ret.Add(cubeMaps[i]);
            }
        }

        return ret.ToArray();
    }

    /// <summary>
    /// Same per-frame scan for cubemaps, checked against _Cube only; the result lands in
    /// tempUnusedCubemapsInScene.
    /// </summary>
    public static IEnumerator CubemapsUnUsedInSceneIE(Cubemap[] cubeMaps, Material[] materials)
    {
        List<Cubemap> res = new List<Cubemap>();

        for (int i = 0; i < cubeMaps.Length; i++)
        {
            if (!cubeMaps[i].UsedInScene(materials))
            {
                res.Add(cubeMaps[i]);
            }
            yield return null;
        }

        tempUnusedCubemapsInScene = res.ToArray();
    }

    public static Texture2D[] Texture2DsUnUsedInScene(Texture2D[] tex2Ds, Material[] materials, Sprite[] images)
    {
        List<Texture2D> ret = new List<Texture2D>();

        for (int i = 0; i < tex2Ds.Length; i++)
        {
            if (!tex2Ds[i].UsedInScene(materials, images))
            {
                ret.Add(tex2Ds[i]);
            }
        }

        return ret.ToArray();
    }

    /// <summary>
    /// Same per-frame scan for 2D textures through the Texture overload; the result lands in
    /// tempUnusedTexture2DInScene.
    /// </summary>
    public static IEnumerator Texture2DsUnUsedInSceneIE(Texture2D[] tex2Ds, Material[] materials, Sprite[] images)
    {
        List<Texture2D> res = new List<Texture2D>();

        for (int i = 0; i < tex2Ds.Length; i++)
        {
            if (!tex2Ds[i].UsedInScene(materials, images))
            {
                res.Add(tex2Ds[i]);
            }
            yield return null;
        }

        tempUnusedTexture2DInScene = res.ToArray();
    }
}
