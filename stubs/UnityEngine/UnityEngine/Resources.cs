// Stand-in for Unity's Resources (UnityEngine): Load reads assets from the files under Player.ResourcesPath (002_Assets/Resources): text and bytes as TextAsset, .uxml as VisualTreeAsset, .png/.jpg as Texture2D/Sprite, .json as a ScriptableObject of its fields; missing → null. FindObjectsOfTypeAll lists loaded objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.UIElements;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(Player.ResourcesPath)) return null;
            var type = systemTypeInstance ?? typeof(Object);
            var key = (path.Replace('\\', '/'), type);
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
                if (t != null) return t;
            }
            return null;
        }

        // Fields from the JSON; a field holding an asset names that asset's Resources path.
        static ScriptableObject ReadScriptableObject(JObject json, Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            json.Remove("m_Script");
            var settings = new JsonSerializerSettings { Converters = { new AssetPathConverter() }, ObjectCreationHandling = ObjectCreationHandling.Replace };
            JsonConvert.PopulateObject(json.ToString(), so, settings);
            Messages.Invoke(so, "Awake");
            Messages.Invoke(so, "OnEnable");
            return so;
        }

        sealed class AssetPathConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
                reader.TokenType == JsonToken.String ? Load((string)reader.Value, objectType) : null;
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            GC.Collect();
            return new AsyncOperation(true);
        }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindAll(typeof(T), true).Cast<T>().ToArray();
    }
}
