/*
 * Rebuilds a Unity GameObject hierarchy from serialized model data. ToGameObject on a Model walks
 * the GameObjectData tree depth first, creating each object with its mesh, material, textures and
 * collider, and records every object in a dictionary keyed by its data id. LOD groups, skinned
 * mesh bones and animations are added only after the whole tree exists, because they refer to
 * other objects by id. Meshes and textures are cached in caller-owned dictionaries keyed by data
 * id, so repeated references reuse one instance, including across calls that pass the same
 * dictionaries. Material creation can be redirected through the CreateMaterial hook, the shader
 * name settings and an optional broker component type. Each built object carries its data id in a
 * small component, so GetByMEInstanceID can find it later.
 */
using ModelsEngine.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

// ReSharper disable once CheckNamespace
namespace ModelsEngine.Converter
{
    /// <summary>
    /// Converter from model data to GameObject
    /// </summary>
    public static class Model2GameObjectConverter
    {
        /// <summary>
        /// Optional hook that supplies a material for a shader name and target object; if it
        /// returns null, ToMaterial falls back to creating one from Shader.Find.
        /// </summary>
        public delegate Material CreateMaterialByShaderName(string shaderName, GameObject go);
        public static CreateMaterialByShaderName CreateMaterial;

        #region Fields

        /// <summary>
        /// Used only when OneForAllShaderName is empty and the material's own shader name is not
        /// found.
        /// </summary>
        public static string DefaultShaderName { get; set; } = "Standard";
        /// <summary>
        /// When non-empty, every material built without the hook uses this shader, ignoring both
        /// the per-material shader name and the default.
        /// </summary>
        public static string OneForAllShaderName { get; set; } = "";

        /// <summary>
        /// Component type that ToMaterial adds to each object that gets a material; if it does not
        /// implement IMaterialBroker, the component is still added but the as-cast gives null, so
        /// no broker calls happen.
        /// </summary>
        public static Type MaterialBrokerType { get; set; }

        #endregion

        #region Base conversion

        /// <summary>
        /// Convert model to game object
        /// </summary>
        /// <param name="model">Model</param>
        /// <param name="sharedMeshes">Shared meshes</param>
        /// <param name="sharedTextures">Shared textures</param>
        /// <param name="markMeshesAsDontDestroy">Mark meshes as do not destroy</param>
        /// <returns></returns>
        public static GameObject ToGameObject(
            this Model model,
            ref Dictionary<int, Mesh> sharedMeshes,
            ref Dictionary<int, Texture> sharedTextures,
            bool markMeshesAsDontDestroy = false)
        {
            // The 1. check 
            if (!model.Initialized)
                throw new InvalidOperationException("Model not initialized");

            // Dictionary GameObject instances
            var gameObjects = new Dictionary<int, GameObject>();

            // Root game object
            GameObject rootGameObject = model.RootGameObjectData.ToGameObject(model.Data, ref sharedMeshes, ref sharedTextures, ref gameObjects, null, markMeshesAsDontDestroy);

            // Restore LOD
            if (model.Data.lodGroups != null)
                foreach (var lod in model.Data.lodGroups)
                    RestoreLODGroup(lod, gameObjects);

            // Restore skinned mesh bones
            if (model.Data.meshes != null)
                foreach (var mesh in model.Data.meshes)
                    if (mesh.isSkin)
                        RestoreSkinedMeshBones(mesh, gameObjects, sharedMeshes);

            // Restore animations
            if (model.Data.animations != null)
                foreach (var anim in model.Data.animations)
                    RestoreAnimation(anim, gameObjects);

            // This is null when the root data's id is 0, because the recursive builder skips such
            // data.
            return rootGameObject;
        }

        /// <summary>
        /// Adds a LODGroup to the object with the group's id and builds one LOD per stored level;
        /// that id must be in the dictionary, or the indexer throws.
        /// </summary>
        private static void RestoreLODGroup(LODGroupData lodGroupData, Dictionary<int, GameObject> gameObjects)
        {
            // A group without levels adds no component at all.
            if (!lodGroupData.HasLods)
                return;

            LODGroup lodGroup = gameObjects[lodGroupData.gameObjectId].AddComponent<LODGroup>();
            lodGroup.animateCrossFading = lodGroupData.animateCrossFading;
            lodGroup.fadeMode = (LODFadeMode)lodGroupData.fadeMode;

            var lods = new LOD[lodGroupData.lods.Length];
            for (int i = 0; i < lods.Length; i++)
            {
                // Ids that were not built leave null slots in this level's renderer array.
                Renderer[] renderers = GetRenderersByGameObjectIds(lodGroupData.lods[i].ids, gameObjects);
                lods[i] = new LOD(lodGroupData.lods[i].screenRelativeTransitionHeight, renderers);
                // Assigned through the array element, which changes the stored struct itself
                // rather than a copy.
                lods[i].fadeTransitionWidth = lodGroupData.lods[i].fadeTransitionWidth;
            }

            // Applied once, after every level is filled.
            lodGroup.SetLODs(lods);
        }

        /// <summary>
        /// Adds a legacy Animation component and rebuilds each clip from its stored keyframes; the
        /// target object id must be present in the dictionary.
        /// </summary>
        private static void RestoreAnimation(AnimationData animData, Dictionary<int, GameObject> gameObjects)
        {
            var animation = gameObjects[animData.gameObjectId].AddComponent<Animation>();
            animation.playAutomatically = animData.playAutomatically;
            animation.animatePhysics = animData.animatePhysics;
            // Stored ints are cast directly to Unity enums, so they must hold Unity's own numeric
            // values.
            animation.wrapMode = (WrapMode)animData.wrapMode;
            animation.localBounds = new Bounds(animData.localBoundsCenter, animData.localBoundsSize);
            animation.cullingType = (AnimationCullingType)animData.cullingType;

            foreach (AnimationClipData clipData in animData.clips)
            {
                AnimationClip clip = new AnimationClip();
                clip.name = clipData.name;
                clip.frameRate = clipData.frameRate;
                // The legacy Animation component plays only clips that have this flag set.
                clip.legacy = clipData.legacy;
                clip.wrapMode = (WrapMode)clipData.wrapMode;
                clip.localBounds = new Bounds(clipData.localBoundsCenter, clipData.localBoundsSize);

                foreach (AnimationCurveData curveData in clipData.curves)
                {
                    Keyframe[] keyframes = new Keyframe[curveData.keys.Length];
                    for (int i = 0; i < keyframes.Length; i++)
                    {
                        keyframes[i] = new Keyframe(
                            curveData.keys[i].time,
                            curveData.keys[i].value,
                            curveData.keys[i].inTangent,
                            curveData.keys[i].outTangent,
                            curveData.keys[i].inWeight,
                            curveData.keys[i].outWeight);
                        // Set after construction because the six-argument Keyframe constructor has
                        // no tangent mode parameter.
                        keyframes[i].tangentMode = curveData.keys[i].tangentMode;
                    }

                    AnimationCurve curve = new AnimationCurve(keyframes);
                    curve.postWrapMode = (WrapMode)curveData.postWrapMode;
                    curve.preWrapMode = (WrapMode)curveData.preWrapMode;

                    // The component type is resolved from its stored name by Type.GetType, and the
                    // path is relative to the object that holds the Animation component.
                    clip.SetCurve(curveData.path, System.Type.GetType(curveData.type), curveData.propertyName, curve);
                }

                // Registered under its stored name, which is the key Animation.Play looks up.
                animation.AddClip(clip, clip.name);
            }
        }

        /// <summary>
        /// Wires the root bone, bone list and mesh of a skinned renderer; this runs after the
        /// hierarchy is built, because bones are other objects in the tree and the renderer was
        /// added during the build with only a material.
        /// </summary>
        private static void RestoreSkinedMeshBones(MeshData meshData, Dictionary<int, GameObject> gameObjects, Dictionary<int, Mesh> sharedMeshes)
        {
            // The mesh's object id must have been built; the null check covers an entry whose
            // object has since been destroyed.
            var go = gameObjects[meshData.gameObjectId];
            if (go == null)
                return;
            // Try get skinned mesh render
            var skinMeshRenderer = go.GetComponent<SkinnedMeshRenderer>();
            // There is no renderer when the mesh got no material, because the build adds a
            // renderer only together with a material.
            if (skinMeshRenderer == null)
                return;
            // Get root bone
            var rootBoneGo = gameObjects.ContainsKey(meshData.rootBoneId) ? gameObjects[meshData.rootBoneId] : null;
            // A root bone id that is not in the dictionary leaves rootBone null.
            skinMeshRenderer.rootBone = rootBoneGo != null ? rootBoneGo.transform : null;
            // Get transforms
            skinMeshRenderer.bones = GetTransformsByGameObjectIds(meshData.boneIds, gameObjects);
            // Set shared mesh
            if (sharedMeshes.ContainsKey(meshData.id))
                skinMeshRenderer.sharedMesh = sharedMeshes[meshData.id];
        }

        /// <summary>
        /// Looks up each id's Renderer in order; a missing id or an object without a renderer gives
        /// null at that index, so the result always has ids.Length entries.
        /// </summary>
        private static Renderer[] GetRenderersByGameObjectIds(int[] ids, Dictionary<int, GameObject> gameObjects)
        {
            var renderers = new Renderer[ids.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                if (gameObjects.ContainsKey(ids[i]))
                    renderers[i] = gameObjects[ids[i]].GetComponent<Renderer>();
            }
            return renderers;
        }

        /// <summary>
        /// Returns transforms in the order of ids, and that order matters because bone weights
        /// index into the bones array by position.
        /// </summary>
        private static Transform[] GetTransformsByGameObjectIds(int[] ids, Dictionary<int, GameObject> gameObjects)
        {
            var transforms = new Transform[ids.Length];
            for (int i = 0; i < ids.Length; i++)
            {
                if (gameObjects.ContainsKey(ids[i]))
                    transforms[i] = gameObjects[ids[i]].transform;
            }
            return transforms;
        }

        /// <summary>
        /// Builds one object and then its descendants depth first, adding each to gameObjects by
        /// data id; id 0 marks an empty slot and returns null, and a repeated id makes
        /// Dictionary.Add throw.
        /// </summary>
        public static GameObject ToGameObject(
            this GameObjectData gd,
            ModelData modelData,
            ref Dictionary<int, Mesh> sharedMeshes,
            ref Dictionary<int, Texture> sharedTextures,
            ref Dictionary<int, GameObject> gameObjects,
            GameObject parent = null,
            bool markMeshesAsDontDestroy = false)
        {
            if (gd.id == 0)
                return null;

            var go = new GameObject(gd.name);
            // Stores the data id on the object so that GetByMEInstanceID can find it later.
            go.SetMEInstanceID(gd.id);

            // Add to collection
            gameObjects.Add(gd.id, go);

            // Set parent
            if (parent != null)
                go.transform.SetParent(parent.transform);

            // Set transform
            go.transform.localPosition = gd.position;
            // Rotation is stored as local Euler angles in degrees.
            go.transform.localEulerAngles = gd.rotation;
            go.transform.localScale = gd.scale;

            // Mesh
            if (gd.meshId != 0)
            {
                Mesh mesh = null;
                MeshData meshData = modelData.GetMeshDataById(gd.meshId);

                // A missing or null cache entry makes the mesh get built now and stored, so all
                // objects that share a mesh id reuse one Mesh.
                if (sharedMeshes.ContainsKey(gd.meshId) && sharedMeshes[gd.meshId] != null)
                {
                    mesh = sharedMeshes[gd.meshId];
                }
                else
                {
                    // A null result is stored as well, but the non-null check above means it is
                    // rebuilt on the next lookup.
                    mesh = meshData.ToMesh(markMeshesAsDontDestroy);
                    if (sharedMeshes.ContainsKey(gd.meshId))
                        sharedMeshes[gd.meshId] = mesh;
                    else
                        sharedMeshes.Add(gd.meshId, mesh);
                }

                if (mesh != null)
                {
                    // Material
                    MaterialData materialData = modelData.GetMaterialDataById(meshData.materialId);
                    // For material id 0, ToMaterial returns null with no broker, and the object
                    // then gets no renderer at all.
                    Material material = materialData.ToMaterial(go, out var broker);
                    if (material != null)
                    {
                        var mainTexture = GetTexture(materialData.mainTextureId, modelData, ref sharedTextures);
                        material.mainTexture = mainTexture;

                        Texture lightmapTexture = null;
                        // The lightmap is looked up only when the shader declares _LightMap; with
                        // any other shader, the broker receives null.
                        if (material.HasProperty("_LightMap"))
                        {
                            lightmapTexture = GetTexture(materialData.lightmapTextureId, modelData, ref sharedTextures);
                            material.SetTexture("_LightMap", lightmapTexture);
                        }

                        // The broker gets each texture on its own here, then all values again
                        // through SetParameters once the renderer exists.
                        broker?.SetMainTexture(mainTexture);
                        broker?.SetLightmap(lightmapTexture);

                        if (meshData.isSkin)
                        {
                            // Only the material is set here; the mesh and bones are set later by
                            // RestoreSkinedMeshBones, once all bone objects exist.
                            var mr = go.AddComponent<SkinnedMeshRenderer>();
                            mr.sharedMaterial = material;
                        }
                        else
                        {
                            var mr = go.AddComponent<MeshRenderer>();
                            mr.sharedMaterial = material;
                            // Only the plain MeshRenderer takes the stored enabled flag, while a
                            // skinned renderer stays at its default of enabled.
                            mr.enabled = materialData.mrEnabled;

                            var mf = go.AddComponent<MeshFilter>();
                            mf.sharedMesh = mesh;
                        }

                        broker?.SetParameters(materialData.name, mainTexture, materialData.color, 0, materialData.mainTextureScale, materialData.mainTextureOffset, lightmapTexture);
                    }
                }
            }

            // Collider
            if (gd.colliderId != 0)
            {
                ColliderData colliderData = modelData.GetColliderDataById(gd.colliderId);
                colliderData.ToCollider(modelData, ref sharedMeshes, go, markMeshesAsDontDestroy);
            }

            // Children
            if (gd.children != null)
            {
                foreach (var childId in gd.children)
                {
                    // Each child is built after this object's mesh, material and collider and is
                    // parented to it, so the dictionary fills in depth-first pre-order.
                    var childGd = modelData.GetGameObjectDataById(childId);
                    ToGameObject(childGd, modelData, ref sharedMeshes, ref sharedTextures, ref gameObjects, go, markMeshesAsDontDestroy);
                }
            }

            return go;
        }

        /// <summary>
        /// Caches textures by id in the same way as meshes, but a null result is never stored, so
        /// it is retried on every call.
        /// </summary>
        private static Texture GetTexture(int id, ModelData modelData, ref Dictionary<int, Texture> sharedTextures)
        {
            if (sharedTextures.ContainsKey(id) && sharedTextures[id] != null)
                return sharedTextures[id];

            Texture texture = modelData.GetTextureDataById(id).ToTexture();

            if (texture != null)
            {
                if (sharedTextures.ContainsKey(id))
                    sharedTextures[id] = texture;
                else
                    sharedTextures.Add(id, texture);
            }

            return texture;
        }

        #endregion

        #region Additional

        /// <summary>
        /// Convert mesh data to Mesh
        /// </summary>
        /// <param name="md"></param>
        /// <param name="markMeshesAsDontDestroy"></param>
        /// <returns></returns>
        public static Mesh ToMesh(this MeshData md, bool markMeshesAsDontDestroy = false)
        {
            // Mesh data with id 0 yields null.
            if (md.id == 0)
                return null;

            Mesh m = new Mesh();
            // The flag changes only the mesh name here, by adding the dont_destroy_ prefix.
            m.name = markMeshesAsDontDestroy ? "dont_destroy_" + md.name : md.name;
            // Set before the triangles are assigned, since 16-bit indices address at most 65536
            // vertices; 65535 vertices still use UInt16, while 70000 need UInt32.
            m.indexFormat = md.vertices.Length <= 65535 ? IndexFormat.UInt16 : IndexFormat.UInt32;
            // Vertices come before triangles because Unity checks triangle indices against the
            // current vertex count.
            m.vertices = md.vertices;
            m.triangles = md.triangles;
            m.normals = md.normals;
            m.bindposes = md.bindposes;
            m.boneWeights = md.boneWeights;
            m.uv = md.uv;
            m.uv2 = md.uv2;
            m.tangents = md.tangents;
            m.colors = md.colors;
            return m;
        }
        /// <summary>
        /// Adds one collider that matches the stored type and returns it; None adds nothing and
        /// returns null.
        /// </summary>
        public static Collider ToCollider(this ColliderData cd, ModelData modelData, ref Dictionary<int, Mesh> sharedMeshes, GameObject go, bool markMeshesAsDontDestroy)
        {
            Collider c = null;
            if (cd.type == ColliderType.Box)
            {
                c = go.AddComponent<BoxCollider>();
                (c as BoxCollider).center = (cd.center);
                (c as BoxCollider).size = (cd.size);
                (c as BoxCollider).isTrigger = (cd.isTrigger);
            }
            else if (cd.type == ColliderType.Capsule)
            {
                c = go.AddComponent<CapsuleCollider>();
                (c as CapsuleCollider).center = (cd.center);
                (c as CapsuleCollider).radius = (cd.radius);
                (c as CapsuleCollider).height = (cd.height);
                (c as CapsuleCollider).isTrigger = (cd.isTrigger);
            }
            else if (cd.type == ColliderType.Sphere)
            {
                c = go.AddComponent<SphereCollider>();
                (c as SphereCollider).center = (cd.center);
                (c as SphereCollider).radius = (cd.radius);
                (c as SphereCollider).isTrigger = (cd.isTrigger);
            }
            else if (cd.type == ColliderType.Mesh)
            {
                Mesh mesh = null;
                MeshData meshData = modelData.GetMeshDataById(cd.meshId);
                // Unlike the render-mesh path, a cached entry is used even when it is null, and a
                // miss is added with Add.
                if (sharedMeshes.ContainsKey(cd.meshId))
                {
                    mesh = sharedMeshes[cd.meshId];
                }
                else
                {
                    mesh = meshData.ToMesh(markMeshesAsDontDestroy);
                    sharedMeshes.Add(cd.meshId, mesh);
                }
                c = go.AddComponent<MeshCollider>();
                (c as MeshCollider).sharedMesh = (mesh);
                (c as MeshCollider).convex = (cd.convex);
                // isTrigger is applied only to convex mesh colliders, because Unity allows
                // triggers on mesh colliders only when they are convex.
                if (cd.convex)
                    (c as MeshCollider).isTrigger = (cd.isTrigger);
            }
            return c;
        }
        /// <summary>
        /// Creates the material through the hook or through a shader lookup, copies name, color and
        /// tiling, and attaches the optional broker; material id 0 returns null with a null broker.
        /// </summary>
        public static Material ToMaterial(this MaterialData md, GameObject go, out IMaterialBroker broker)
        {
            if (md.id == 0)
            {
                broker = null;
                return null;
            }

            Material m = null;
            if (CreateMaterial != null)
                m = CreateMaterial(md.shaderName, go);

            if (m == null)
            {
                Shader shader = null;
                // Shader.Find returns null for an unknown name, and the one-for-all shader has no
                // fallback to the default.
                if (!string.IsNullOrEmpty(OneForAllShaderName))
                {
                    shader = Shader.Find(OneForAllShaderName);
                }
                else
                {
                    shader = Shader.Find(md.shaderName);
                    if (shader == null)
                        shader = Shader.Find(DefaultShaderName);
                }
                m = new Material(shader);
            }

            m.name = md.name;
            m.color = md.color;
            m.mainTextureOffset = md.mainTextureOffset;
            m.mainTextureScale = md.mainTextureScale;

            // The broker is added before the renderer, and the caller passes it its textures and
            // parameters.
            broker = MaterialBrokerType != null ? go.AddComponent(MaterialBrokerType) as IMaterialBroker : null;

            return m;
        }
        public static Texture ToTexture(this TextureData td)
        {
            if (td.id == 0)
                return null;
            // The 2x2 size is only a starting point, because LoadImage resizes the texture to the
            // decoded PNG or JPG image.
            Texture2D texture = new Texture2D(2, 2, TextureFormat.ARGB32, true);
            texture.LoadImage(td.bytes);
            texture.name = td.name;
            return texture;
        }

        #endregion

        #region MEInstanceId extension

        /// <summary>
        /// Searches go and its descendants depth first for the first object whose stored data id
        /// matches, and returns null if there is none.
        /// </summary>
        public static GameObject GetByMEInstanceID(this GameObject go, int id)
        {
            if (go == null)
                return null;
            if (GetMEInstanceID(go) == id)
                return go;

            for (var i = 0; i < go.transform.childCount; i++)
            {
                Transform child = go.transform.GetChild(i);
                if (child == null)
                    continue;

                GameObject childGameObject = GetByMEInstanceID(child.gameObject, id);
                if (childGameObject != null)
                    return childGameObject;
            }

            return null;
        }
        /// <summary>
        /// An object without a holder reports -1, so searching for -1 matches the first such
        /// object.
        /// </summary>
        public static int GetMEInstanceID(this GameObject go)
        {
            var idc = go.GetComponent<MEInstanceIdHolder>();
            return idc != null ? idc.MEInstanceId : -1;
        }
        private static void SetMEInstanceID(this GameObject go, int id)
        {
            var idc = go.AddComponent<MEInstanceIdHolder>();
            idc.MEInstanceId = id;
        }

        #endregion
    }

    /// <summary>
    /// Keeps the model data id on a built object; as an auto-property, the value is not serialized
    /// by Unity.
    /// </summary>
    internal class MEInstanceIdHolder : MonoBehaviour
    {
        public int MEInstanceId { get; set; }
    }
}
