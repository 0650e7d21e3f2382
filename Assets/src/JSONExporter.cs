/*
 * Serializes a Unity object hierarchy, or a MeshCreator result, into a single JSON scene text and
 * writes it to a file. Both public export methods build the metadata block and then walk their
 * input. During the walk, shared geometries, materials, textures and images lists are filled by
 * reference, and each node points into those lists by uuid. Geometry is written as unindexed
 * triangles mirrored across the world XY plane, with each triangle's vertex order reversed. The
 * static texture and material caches deduplicate entries within one export and are reset at the
 * start of each export, so two exports must not run at the same time.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// 
/// http://github.com/mrdoob/three.js
/// </summary>
public static class JSONExporter
{
    /// <summary>
    /// The node returned by TransformToJSON gets a userData block before it is stored. Lists that
    /// stay empty are left out of the scene rather than written as empty arrays. File.WriteAllText
    /// replaces any existing file at filePath.
    /// </summary>
    public static void ExportObjectToJson(GameObject go, string filePath)
    {
        string fPath = Path.GetDirectoryName(filePath);
        savePath = fPath + Path.DirectorySeparatorChar;

        // Clearing both caches limits image and material reuse to this export; otherwise uuids
        // cached by an earlier export could point to entries that are not in these lists.
        cachedTexxtures = null;
        cachedMaterials = null;

        // create the base structure
        // Metadata (Version, Type, Generator)
        Hashtable jsonScene = new Hashtable();
        Hashtable jsonMetadata = new Hashtable();
        jsonMetadata.Add("version", (float)4.5);
        jsonMetadata.Add("type", "Object");
        jsonMetadata.Add("generator", "Telromex.toJSON");
        jsonScene.Add("metadata", jsonMetadata);

        // All the geometries
        ArrayList geometries = new ArrayList();
        // All the materials
        ArrayList materials = new ArrayList();
        // Materials reference textures by uuid and textures reference images by uuid, so all four
        // lists are filled together during traversal and written only afterwards.
        ArrayList textures = new ArrayList();
        ArrayList images = new ArrayList();	

        // Recursively process children
        Hashtable jsonTransform = TransformToJSON(go.transform, ref geometries, ref materials, ref textures, ref images);

        Hashtable jsonUserData = new Hashtable();

        jsonUserData.Add("version", "2.0");
        jsonTransform.Add("userData", jsonUserData);

        jsonScene.Add("object", jsonTransform);

        // A hierarchy with no usable MeshFilter produces no geometries key at all.
        if (geometries.Count > 0)
            jsonScene.Add("geometries", geometries);

        if (materials.Count > 0)
            jsonScene.Add("materials", materials);

        if (images.Count > 0)
            jsonScene.Add("images", images);

        if (textures.Count > 0)
            jsonScene.Add("textures", textures);

        // The whole tree is encoded in one pass, so every list must be complete before this call.
        string newJsonScene = JSON.JsonEncodeH(jsonScene, true);

        File.WriteAllText(filePath, newJsonScene);
    }

    /// <summary>
    /// Same layout as ExportObjectToJson, but the object section is a single Mesh node built from
    /// the MeshCreator. This path adds no materials, so the materials, textures and images keys are
    /// always omitted.
    /// </summary>
    public static void ExportMeshCreatorToJson(MeshCreator mc, string filePath)
    {
        string fPath = Path.GetDirectoryName(filePath);
        savePath = fPath + Path.DirectorySeparatorChar;

        cachedTexxtures = null;
        cachedMaterials = null;

        // create the base structure
        // Metadata (Version, Type, Generator)
        Hashtable jsonScene = new Hashtable();
        Hashtable jsonMetadata = new Hashtable();
        jsonMetadata.Add("version", (float)4.5);
        jsonMetadata.Add("type", "Object");
        jsonMetadata.Add("generator", "Telromex.toJSON");
        jsonScene.Add("metadata", jsonMetadata);

        // All the geometries
        ArrayList geometries = new ArrayList();
        // All the materials
        ArrayList materials = new ArrayList();
        ArrayList textures = new ArrayList();
        ArrayList images = new ArrayList();

        // Recursively process children
        Hashtable jsonTransform = MeshCreatorToJSON(mc, ref geometries, ref materials, ref textures, ref images);

        Hashtable jsonUserData = new Hashtable();

        jsonUserData.Add("version", "2.0");
        jsonTransform.Add("userData", jsonUserData);

        jsonScene.Add("object", jsonTransform);

        if (geometries.Count > 0)
            jsonScene.Add("geometries", geometries);

        if (materials.Count > 0)
            jsonScene.Add("materials", materials);

        if (images.Count > 0)
            jsonScene.Add("images", images);

        if (textures.Count > 0)
            jsonScene.Add("textures", textures);

        string newJsonScene = JSON.JsonEncodeH(jsonScene, true);

        File.WriteAllText(filePath, newJsonScene);
    }

    /// <summary>
    /// Uses an identity matrix both as the node matrix and as the local and world matrices passed
    /// to MeshToJSON, so the mirror reduces to negating z in the creator's own space. mc.Finish
    /// runs before its arrays are read, and the node links to the geometry through that geometry's
    /// uuid.
    /// </summary>
    static Hashtable MeshCreatorToJSON(MeshCreator mc, ref ArrayList geometries, ref ArrayList materials, ref ArrayList textures, ref ArrayList images)
    {
        Matrix4x4 virtualMatrix = Matrix4x4.identity;

        Hashtable transformData = new Hashtable
        {
            { "uuid", NewGUID() },
            { "name", mc.name },
            { "matrix", MatrixToArray(virtualMatrix) },
            { "type", "Mesh" }
        };

        mc.Finish(Vector3.zero);

        Hashtable meshData = MeshToJSON(
            mc.name,
            mc.Vertices,
            mc.Normals,
            mc.Triangles,
            mc.UV,
            mc.UV2,
            virtualMatrix,
            virtualMatrix);

        geometries.Add(meshData);
        transformData.Add("geometry", meshData["uuid"]);

        return transformData;
    }

    /// <summary>
    /// Returns one node per Transform. The node is a Group when there is no MeshFilter or its
    /// sharedMesh is null. Otherwise it is a Mesh with a geometry uuid, plus a material uuid when a
    /// MeshRenderer with a shared material exists. Children are processed depth first and listed
    /// only when at least one exists.
    /// </summary>
    static Hashtable TransformToJSON(Transform tr, ref ArrayList geometries, ref ArrayList materials, ref ArrayList textures, ref ArrayList images)
    {
 		Hashtable transformData = new Hashtable();
        transformData.Add("uuid", NewGUID());
        transformData.Add("name", tr.name);
        // The matrix is built from local position, rotation and scale, so it is relative to the
        // parent node.
        transformData.Add("matrix", MatrixToArray(tr));		

        MeshFilter msf = tr.GetComponent<MeshFilter>();

        if ((msf == null) || (msf.sharedMesh == null))
            transformData.Add("type", "Group");
        else
        {
            transformData.Add("type", "Mesh");

            // A new geometry is built for each object, so a sharedMesh used by several objects
            // appears once per user in geometries.
            Hashtable meshData = MeshToJSON(msf.sharedMesh, tr);
            geometries.Add(meshData);
            transformData.Add("geometry", meshData["uuid"]);

            MeshRenderer mr = tr.GetComponent<MeshRenderer>();
            // MaterialToJSON may return the uuid of a material already written for the same hash
            // and lightmap index; in that case the material is not added again.
            if (mr != null && mr.sharedMaterial != null)
            {
                // Mesh Material
                string uuid = MaterialToJSON(mr.sharedMaterial, ref textures, ref images, materials, mr.lightmapIndex);
                transformData.Add("material", uuid);
            }
        }

        ArrayList childrenJSON = null;

        // now process those children
        foreach (Transform child in tr)
        {
            // Enumerating a Transform yields its direct children, and the parent check keeps only
            // those.
            if (child != tr && child.parent == tr)
            {
                // Each child's local z is negated while the child is serialized, which mirrors
                // both its written matrix and the localToWorldMatrix that MeshToJSON uses. The
                // saved value is restored after the recursive call, so the scene is left
                // unchanged. For example, a child at local (1, 2, 3) is written with translation
                // (1, 2, -3). The root node is not negated.
                Vector3 savedLocalPosition = child.localPosition;
                child.localPosition = new Vector3(child.localPosition.x, child.localPosition.y, -child.localPosition.z);
                if (childrenJSON == null)
                    childrenJSON = new ArrayList();
                Hashtable childJSON = TransformToJSON(child, ref geometries, ref materials, ref textures, ref images);
                child.localPosition = savedLocalPosition;
                childrenJSON.Add(childJSON);					
            }
        }

        // add in the children
        if (childrenJSON != null)
            transformData.Add("children", childrenJSON);

        return transformData;
    }

    /// <summary>
    /// Composes the matrix from the local transform values, not from the world matrix.
    /// </summary>
    static ArrayList MatrixToArray(Transform tr)
    {
        return MatrixToArray(Matrix4x4.TRS(tr.localPosition, tr.localRotation, tr.localScale));
    }

    /// <summary>
    /// Writes the 16 entries in column-major order, each rounded to four decimals. For a pure
    /// translation of (1, 2, 3) the output is 1,0,0,0, 0,1,0,0, 0,0,1,0, 1,2,3,1.
    /// </summary>
    static ArrayList MatrixToArray(Matrix4x4 m)
    {
        return new ArrayList
        {
            m.m00.RoundFloat(), m.m10.RoundFloat(), m.m20.RoundFloat(), m.m30.RoundFloat(), // First column
            m.m01.RoundFloat(), m.m11.RoundFloat(), m.m21.RoundFloat(), m.m31.RoundFloat(), // Second column
            m.m02.RoundFloat(), m.m12.RoundFloat(), m.m22.RoundFloat(), m.m32.RoundFloat(), // Third column
            m.m03.RoundFloat(), m.m13.RoundFloat(), m.m23.RoundFloat(), m.m33.RoundFloat(), // Fourth column
        };
    }
    static Vector3 FlipPoint(Vector3 p, Transform tr)
    {
        return FlipPoint(p, tr.localToWorldMatrix, tr.worldToLocalMatrix);
    }
    /// <summary>
    /// Mirrors a point across the world XY plane while keeping it in local coordinates: local to
    /// world, negate z, then back to local. With identity matrices, (1, 2, 3) becomes (1, 2, -3).
    /// </summary>
    static Vector3 FlipPoint(Vector3 p, Matrix4x4 localToWorldMatrix, Matrix4x4 worldToLocalMatrix)
    {
        // first transform to world
        p = localToWorldMatrix.MultiplyPoint(p);

        // flip
        p.z = -p.z;

        // back to local
        return worldToLocalMatrix.MultiplyPoint(p);
    }
    static Vector3 FlipVector(Vector3 v, Transform tr)
    {
        return FlipVector(v, tr.localToWorldMatrix, tr.worldToLocalMatrix);
    }
    /// <summary>
    /// Applies the same mirror to directions. MultiplyVector ignores translation, and reflecting
    /// about Vector3.forward negates only z, so a world normal (0, 0, 1) becomes (0, 0, -1).
    /// </summary>
    static Vector3 FlipVector(Vector3 v, Matrix4x4 localToWorldMatrix, Matrix4x4 worldToLocalMatrix)
    {
        // first transform to world
        v = localToWorldMatrix.MultiplyVector(v);

        // reflextion on the XY
        v = Vector3.Reflect(v, Vector3.forward);

        // back to local
        return worldToLocalMatrix.MultiplyVector(v);
    }

    /// <summary>
    /// Expands the index buffer into unindexed triangles: each group of three indices emits three
    /// positions, giving nine floats per triangle. A mesh with 12 indices therefore yields 36
    /// position floats. Normals, uv and uv2 are written only when their arrays are non-null and at
    /// least as long as the vertex array, so a mesh with an empty channel loses that attribute.
    /// mstriangles.Length must be a multiple of three, since i+1 and i+2 are read unchecked.
    /// </summary>
    static Hashtable MeshToJSON(string name, Vector3[] msvertices, Vector3[] msnormals, int[] mstriangles, Vector2[] msuv, Vector2[] msuv2, Matrix4x4 localToWorldMatrix, Matrix4x4 worldToLocalMatrix)
    {
        // starting values
        Hashtable jsonGeometry = new Hashtable();
        jsonGeometry.Add("uuid", NewGUID());
        jsonGeometry.Add("type", "BufferGeometry");
        jsonGeometry.Add("name", name);

        // base geometry data
        Hashtable geometryData = new Hashtable();
        Hashtable jsonAttributes = new Hashtable();

        ArrayList jsonVertices = new ArrayList();
        ArrayList jsonNormals = null;

        ArrayList jsonUVs = null;
        int vertNumber = msvertices.Length;
        if (msnormals != null && msnormals.Length >= vertNumber)
            jsonNormals = new ArrayList();
        if (msuv != null && msuv.Length >= vertNumber)
            jsonUVs = new ArrayList();

        ArrayList jsonUV2s = null;
        if (msuv2 != null && msuv2.Length >= vertNumber)
            jsonUV2s = new ArrayList();

        // Mirroring across a plane reverses triangle winding, and writing the vertices as i2, i1,
        // i0 restores the facing direction. Normals and both UV sets use the same order so they
        // stay aligned with the positions.
        for (int i = 0; i < mstriangles.Length; i += 3)
        {
            int i0 = mstriangles[i];
            int i1 = mstriangles[i + 1];
            int i2 = mstriangles[i + 2];

            // judging by how the render engine works that we are exporting this to,
            // this is the rootcause of all our woes, easier to flip the order here 
            Vector3 global_v_3 = FlipPoint(msvertices[i2], localToWorldMatrix, worldToLocalMatrix);
            jsonVertices.Add(global_v_3.x.RoundFloat());
            jsonVertices.Add(global_v_3.y.RoundFloat());
            jsonVertices.Add(global_v_3.z.RoundFloat());

            global_v_3 = FlipPoint(msvertices[mstriangles[i + 1]], localToWorldMatrix, worldToLocalMatrix);
            jsonVertices.Add(global_v_3.x.RoundFloat());
            jsonVertices.Add(global_v_3.y.RoundFloat());
            jsonVertices.Add(global_v_3.z.RoundFloat());

            global_v_3 = FlipPoint(msvertices[i0], localToWorldMatrix, worldToLocalMatrix);
            jsonVertices.Add(global_v_3.x.RoundFloat());
            jsonVertices.Add(global_v_3.y.RoundFloat());
            jsonVertices.Add(global_v_3.z.RoundFloat());			

            // normals
            if (jsonNormals != null)
            {
                Vector3 global_n = FlipVector(msnormals[i2], localToWorldMatrix, worldToLocalMatrix);
                jsonNormals.Add(global_n.x.RoundFloat());
                jsonNormals.Add(global_n.y.RoundFloat());
                jsonNormals.Add(global_n.z.RoundFloat());

                global_n = FlipVector(msnormals[i1], localToWorldMatrix, worldToLocalMatrix);
                jsonNormals.Add(global_n.x.RoundFloat());
                jsonNormals.Add(global_n.y.RoundFloat());
                jsonNormals.Add(global_n.z.RoundFloat());

                global_n = FlipVector(msnormals[i0], localToWorldMatrix, worldToLocalMatrix);
                jsonNormals.Add(global_n.x.RoundFloat());
                jsonNormals.Add(global_n.y.RoundFloat());
                jsonNormals.Add(global_n.z.RoundFloat());
            }

            // UVs
            if (jsonUVs != null)
            {
                jsonUVs.Add(msuv[i2].x.RoundFloat());
                jsonUVs.Add(msuv[i2].y.RoundFloat());
                jsonUVs.Add(msuv[i1].x.RoundFloat());
                jsonUVs.Add(msuv[i1].y.RoundFloat());
                jsonUVs.Add(msuv[i0].x.RoundFloat());
                jsonUVs.Add(msuv[i0].y.RoundFloat());
            }

            // UV2s (second UVs are usually for lightmaps)
            if (jsonUV2s != null)
            {
                jsonUV2s.Add(msuv2[i2].x.RoundFloat());
                jsonUV2s.Add(msuv2[i2].y.RoundFloat());
                jsonUV2s.Add(msuv2[i1].x.RoundFloat());
                jsonUV2s.Add(msuv2[i1].y.RoundFloat());
                jsonUV2s.Add(msuv2[i0].x.RoundFloat());
                jsonUV2s.Add(msuv2[i0].y.RoundFloat());
            }
        }

        Hashtable attributeValue;

        // vertex attribute
        attributeValue = new Hashtable();
        // itemSize is the number of consecutive floats per vertex: 3 for positions and normals, 2
        // for the UV sets. Each array length therefore divides evenly by its itemSize.
        attributeValue.Add("itemSize", 3);
        attributeValue.Add("type", "Float32Array");
        attributeValue.Add("array", jsonVertices);
        attributeValue.Add("normalized", false);
        jsonAttributes.Add("position", attributeValue);

        // normal attribute
        if (jsonNormals != null)
        {
            attributeValue = new Hashtable();
            attributeValue.Add("itemSize", 3);
            attributeValue.Add("type", "Float32Array");
            attributeValue.Add("array", jsonNormals);
            attributeValue.Add("normalized", false);
            jsonAttributes.Add("normal", attributeValue);
        }

        //UVs
        if (jsonUVs != null)
        {
            attributeValue = new Hashtable();
            attributeValue.Add("itemSize", 2);
            attributeValue.Add("type", "Float32Array");
            attributeValue.Add("array", jsonUVs);
            attributeValue.Add("normalized", false);
            jsonAttributes.Add("uv", attributeValue);
        }

        //UV2s
        if (jsonUV2s != null)
        {
            attributeValue = new Hashtable();
            attributeValue.Add("itemSize", 2);
            attributeValue.Add("type", "Float32Array");
            attributeValue.Add("array", jsonUV2s);
            attributeValue.Add("normalized", false);
            jsonAttributes.Add("uv2", attributeValue);
        }

        // The attributes sit under data.attributes, while the uuid stays at the top level of the
        // geometry; that uuid is what nodes reference.
        geometryData.Add("attributes", jsonAttributes);
        jsonGeometry.Add("data", geometryData);

        // done
        return jsonGeometry;
    }

    /// <summary>
    /// Uses the Transform's current matrices, so the temporary z negation that TransformToJSON
    /// applies to this transform or an ancestor is part of the mirror.
    /// </summary>
    static Hashtable MeshToJSON(Mesh ms, Transform tr)
    {
        return MeshToJSON(ms.name, ms.vertices, ms.normals, ms.triangles, ms.uv, ms.uv2, tr.localToWorldMatrix, tr.worldToLocalMatrix);
    }

    /// <summary>
    /// Encodes the texture and returns the uuid of an entry in images, adding an entry only if no
    /// earlier image in this export had the same name and encoded byte length. For example, a
    /// texture named Wood that encodes to 20480 bytes gets the key Wood_20480. Lightmaps are
    /// encoded with 0.65 and labelled jpeg; other textures are labelled png when their format is
    /// ARGB32 and jpeg otherwise. The bytes are embedded as a base64 data URL.
    /// </summary>
    static string TryGetTexture(Texture2D tex, bool isLM, ref ArrayList images)
    {
        if (cachedTexxtures == null)
            cachedTexxtures = new Dictionary<string, string>();
        byte[] texBytes = null;
        string imgType = "jpeg";
        if (isLM)
        {
            texBytes = ScreenShotManager.GetTextureBytes(tex, 0.65f, false, 1f);
        }
        else
        {
            texBytes = ScreenShotManager.GetTextureBytes(tex, 1f, tex.format == TextureFormat.ARGB32);
            if (tex.format == TextureFormat.ARGB32)
                imgType = "png";
        }

        string key = string.Format("{0}_{1}", tex.name, texBytes.Length);

        foreach (string k in cachedTexxtures.Keys)
        {
            if (k.Equals(key))
                return cachedTexxtures[k];
        }

        string guid = NewGUID();
        Hashtable jsonImage = new Hashtable();
        jsonImage.Add("uuid", guid);
        jsonImage.Add("url", string.Format("data:image/{0};base64,{1}", imgType, Convert.ToBase64String(texBytes)));
        images.Add(jsonImage);
        cachedTexxtures.Add(key, guid);       
        return guid;
    }

    /// <summary>
    /// Always appends a new texture entry, even when its image is shared, and returns it so the
    /// caller can read its uuid. Repeat, offset and wrap are two-element arrays rounded to four
    /// decimals, and image holds the uuid from TryGetTexture.
    /// </summary>
    static Hashtable AddNewTexture(Texture tex, Vector2 scale, Vector2 offset, Vector2 wrap, string imgUUID, ref ArrayList textures)
    {
        Hashtable jsonTexture = new Hashtable();
        jsonTexture.Add("uuid", NewGUID());
        jsonTexture.Add("name", tex.name);
        jsonTexture.Add("mapping", 300);

        ArrayList coords = new ArrayList();
        coords.Add(scale.x.RoundFloat());
        coords.Add(scale.y.RoundFloat());
        jsonTexture.Add("repeat", coords);

        coords = new ArrayList();
        coords.Add(offset.x.RoundFloat());
        coords.Add(offset.y.RoundFloat());
        jsonTexture.Add("offset", coords);

        coords = new ArrayList();
        coords.Add(wrap.x.RoundFloat());
        coords.Add(wrap.y.RoundFloat());
        jsonTexture.Add("wrap", coords);

        jsonTexture.Add("minFilter", 1008);
        jsonTexture.Add("magFilter", 1006);
        jsonTexture.Add("anisotropy", 1);
        jsonTexture.Add("flipY", true);
        jsonTexture.Add("image", imgUUID);

        textures.Add(jsonTexture);
        return jsonTexture;
    }	

    /// <summary>
    /// Widens the float to double, rounds to four decimals using Math.Round's default round-to-even
    /// midpoint rule, and narrows it back. For example, 1.23456f becomes about 1.2346. Because the
    /// result is still a float, the stored value can differ slightly from the decimal text.
    /// </summary>
    public static float RoundFloat(this float f)
    {
        return (float)System.Math.Round(f, 4);
    }

    /// <summary>
    /// Parses the hex text from ColorHelper.HexFromRGB as base 16 and returns it as a decimal
    /// string; the hex text FF8000, for example, gives 16744448. Convert.ToUInt32 throws on text
    /// that is not valid hex or does not fit in 32 bits.
    /// </summary>
    static string ColorToDecimical(Color col)
    {
        return Convert.ToUInt32(ColorHelper.HexFromRGB(col), 16).ToString();
    }

    /// <summary>
    /// Returns a material uuid and reuses one already emitted in this export when
    /// GetSimpleMaterialHash, including the lightmap index, matches. Only a cache miss appends an
    /// entry to materials. The hash is registered with its uuid before the textures are built.
    /// </summary>
    static string MaterialToJSON(Material mat, ref ArrayList textures, ref ArrayList images, ArrayList materials, int lmIdx)
    {
        if (cachedMaterials == null)
            cachedMaterials = new Dictionary<string, string>();	

        string guid = NewGUID();					

        string currentHash = GetSimpleMaterialHash(mat, lmIdx);
        if (cachedMaterials.ContainsKey(currentHash))
            return cachedMaterials[currentHash];
        cachedMaterials.Add(currentHash, guid);

        Hashtable jsonMap = null;
        Hashtable jsonLMMap = null;

        // The main texture is passed on as a Texture2D. Its repeat comes from
        // MaterialsManager.GetMaterialScale and its offset from the material.
        if (mat.HasProperty("_MainTex") && mat.mainTexture != null)
        {
            string imgGuid = TryGetTexture(mat.mainTexture as Texture2D, false, ref images);

            jsonMap = AddNewTexture(mat.mainTexture,
                MaterialsManager.GetMaterialScale(mat, "_MainTex"),
                 mat.mainTextureOffset,
                 new Vector2(1000F, 1000F),
                 imgGuid, ref textures);
        }

        // LightMap

        Texture lc = (mat.HasProperty("_LightMap")) ? mat.GetTexture("_LightMap") : null;
        // A lightmap is taken only from a _LightMap property and gets unit repeat, zero offset and
        // a wrap of 1 on both axes.
        if (lc != null)
        {					
            string imgGuid = TryGetTexture(lc as Texture2D, true, ref images);					
            jsonLMMap = AddNewTexture(lc, new Vector2(1.0f, 1.0f), new Vector2(0,0), new Vector2(1f, 1f), imgGuid, ref textures);
        }

        Hashtable jsonMaterial = new Hashtable();

        jsonMaterial.Add("uuid", guid);
        jsonMaterial.Add("name", mat.name);
        jsonMaterial.Add("type", "MeshLambertMaterial");


        // The color is written as a decimal string, and the material type stays the same whatever
        // the shader is.
        jsonMaterial.Add("color", ColorToDecimical(mat.color));
        jsonMaterial.Add("emissive", 0);
        jsonMaterial.Add("shininess", 100);

        if (jsonMap != null)
            jsonMaterial.Add("map", jsonMap["uuid"]);

        if (jsonLMMap != null)
            jsonMaterial.Add("lightMap", jsonLMMap["uuid"]);

		jsonMaterial.Add("depthFunc", 3);
		jsonMaterial.Add("depthTest", true);
		jsonMaterial.Add("depthWrite", true);

        // An alpha below 1 marks the material transparent and uses that alpha as its opacity;
        // fully opaque materials omit both keys.
        if (mat.color.a < 1f)
        {
            jsonMaterial.Add("transparent", true);
            jsonMaterial.Add("opacity", mat.color.a);
        }

        materials.Add(jsonMaterial);        
        return guid;
    }    

    /// <summary>
    /// Returns a new uppercase GUID in the standard hyphenated form, so uuids differ between two
    /// exports of the same scene.
    /// </summary>
    static string NewGUID()
    {
        return Guid.NewGuid().ToString().ToUpper();
    }

    /// <summary>
    /// Map texture keys to image uuids and material hashes to material uuids. Both are null until
    /// first used in an export and are set back to null when each export starts.
    /// </summary>
    static Dictionary<string, string> cachedTexxtures = null;
    static Dictionary<string, string> cachedMaterials = null;
    /// <summary>
    /// Target directory with a trailing separator, assigned by both export methods.
    /// </summary>
    static string savePath = "";

    /// <summary>
    /// Concatenates the name, shader name, color, main texture name, offset, scale, the _Angle
    /// value and the lightmap index, then hashes the result with CEncrypt.Md5Sum. Numbers are
    /// formatted to three decimals, so colors that differ only below 0.001 hash alike. A property
    /// the shader lacks contributes empty text, or 0.000 for _Angle. A null material returns an
    /// empty string without hashing.
    /// </summary>
    public static string GetSimpleMaterialHash(Material mat, int lmIdx = 0)
    {
        if (mat == null)
            return string.Empty;

        return CEncrypt.Md5Sum(string.Format("{0}{1}{2}{3}{4}{5}{6}{7}",
            mat.name,
            mat.shader == null ? "" : mat.shader.name,
            mat.HasProperty("_Color") ? mat.color.ToString("f3") : "",
            mat.HasProperty("_MainTex") && mat.mainTexture != null ? mat.mainTexture.name : "",
            mat.HasProperty("_MainTex") ? mat.mainTextureOffset.ToString("f3") : "",
            mat.HasProperty("_MainTex") ? MaterialsManager.GetMaterialScale(mat, "_MainTex").ToString("f3") : "",
            (mat.HasProperty("_Angle") ? mat.GetFloat("_Angle") : 0f).ToString("f3"),
            lmIdx
            ));
    }
}
