// Stand-in for Unity's AssetBundle (UnityEngine): Unity's bundle format is not read here, so loading fails as for invalid data
// (null and an error logged); a bundle holds named assets.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public Object mainAsset { get; internal set; }

        public string[] GetAllAssetNames() => assets.Keys.ToArray();

        public Object LoadAsset(string name) => assets.TryGetValue(name.ToLowerInvariant(), out Object asset) ? asset : null;

        public Object[] LoadAssetWithSubAssets(string name)
        {
            Object asset = LoadAsset(name);
            return asset == null ? new Object[0] : new[] { asset };
        }

        public Object[] LoadAllAssets() => assets.Values.ToArray();

        public T[] LoadAllAssets<T>() where T : Object => assets.Values.OfType<T>().ToArray();

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object asset in assets.Values) DestroyImmediate(asset, true);
            assets.Clear();
            mainAsset = null;
            DestroyImmediate(this);
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            if (binary == null) throw new System.ArgumentNullException(nameof(binary));
            Debug.LogError("Failed to read data for the AssetBundle 'Memory'.");
            return null;
        }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => new AssetBundleCreateRequest(LoadFromMemory(binary));

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return new AssetBundleCreateRequest(null);
            }
            Debug.LogError("Failed to read data for the AssetBundle '" + Path.GetFileName(path) + "'.");
            return new AssetBundleCreateRequest(null);
        }
    }
}
