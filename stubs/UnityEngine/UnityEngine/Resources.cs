// Stand-in for Unity's Resources (UnityEngine): Load reads assets from the files under Player.ResourcesPath (Assets/Resources): text and bytes as TextAsset, .uxml as VisualTreeAsset, .png/.jpg as Texture2D/Sprite, .json as a ScriptableObject of its fields; missing → null; GameObject prefabs are the templates the host names in Prefabs. FindObjectsOfTypeAll lists loaded objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine.UIElements;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();

        // The project's Resources prefabs, which only Unity's editor builds: the host makes each one as a template object
        // and names it here by its Resources path; Load gives that template.
        public static readonly Dictionary<string, Object> Prefabs = new Dictionary<string, Object>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(Player.ResourcesPath)) return null;
            var type = systemTypeInstance ?? typeof(Object);
            var key = (path.Replace('\\', '/'), type);
            if (Prefabs.TryGetValue(key.Item1, out var prefab) && Object.IsAlive(prefab) && type.IsInstanceOfType(prefab)) return prefab;
            if (s_Loaded.TryGetValue(key, out var known) && Object.IsAlive(known)) return known;
            string dir = Path.Combine(Player.ResourcesPath, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string name = Path.GetFileName(path);
            foreach (var file in Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name).OrderBy(f => f, StringComparer.Ordinal))
            {
                Object asset = Read(file, type);
                if (asset == null) continue;
                asset.name = name;
                s_Loaded[key] = asset;
                return asset;
            }
            return null;
        }

        // One asset file as the asked type, or null when the file is not of that type.
        static Object Read(string file, Type type)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".uxml":
                    return type.IsAssignableFrom(typeof(VisualTreeAsset)) ? VisualTreeAsset.LoadFromFile(file) : null;
                case ".png":
                case ".jpg":
                    if (!type.IsAssignableFrom(typeof(Texture2D)) && type != typeof(Sprite)) return null;
                    var tex = new Texture2D(2, 2);
                    tex.LoadImage(File.ReadAllBytes(file));
                    // Any image loads as a Sprite of the whole texture, pivot centred, 100 pixels
                    // per unit; Unity gives a Sprite only for images imported as sprites.
                    return type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : (Object)tex;
                case ".json":
                    var json = JObject.Parse(File.ReadAllText(file));
                    var soType = ScriptType(json) ?? type;
                    if (typeof(ScriptableObject).IsAssignableFrom(soType) && type.IsAssignableFrom(soType) && !soType.IsAbstract)
                        return ReadScriptableObject(json, soType);
                    return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(File.ReadAllBytes(file)) : null;
                default:
                    return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(File.ReadAllBytes(file)) : null;
            }
        }

        // "m_Script" names the ScriptableObject's class, as in Unity's own asset files.
        static Type ScriptType(JObject json)
        {
            var script = (string)json["m_Script"];
            if (string.IsNullOrEmpty(script)) return null;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = asm.GetType(script, false);
                if (t != null && typeof(ScriptableObject).IsAssignableFrom(t)) return t;   // this player's (not another copy's beside it)
            }
            return null;
        }

        // Fields from the JSON, as Unity serializes them (public and [SerializeField] fields); a field holding an asset
        // names that asset's Resources path, a shader field names the shader.
        static ScriptableObject ReadScriptableObject(JObject json, Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            json.Remove("m_Script");
            var settings = new JsonSerializerSettings { Converters = { new AssetPathConverter() }, ObjectCreationHandling = ObjectCreationHandling.Replace, ContractResolver = new SerializedFieldsResolver() };
            JsonConvert.PopulateObject(json.ToString(), so, settings);
            Messages.Invoke(so, "Awake");
            Messages.Invoke(so, "OnEnable");
            return so;
        }

        sealed class AssetPathConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
                reader.TokenType != JsonToken.String ? null : objectType == typeof(Shader) ? Shader.Find((string)reader.Value) : Load((string)reader.Value, objectType);
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
        }

        sealed class SerializedFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = base.GetSerializableMembers(objectType);
                for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.IsDefined(typeof(SerializeField), false) && !members.Contains(f)) members.Add(f);
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (member is FieldInfo f && f.IsDefined(typeof(SerializeField), false)) property.Writable = true;
                return property;
            }
        }

        /// <summary>
        /// Only runs a garbage collection; loaded assets stay cached, so later Loads return them,
        /// whereas Unity unloads assets nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            GC.Collect();
            return new AsyncOperation(true);
        }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindAll(typeof(T), true).Cast<T>().ToArray();
    }
}
