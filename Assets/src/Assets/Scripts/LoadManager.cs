/*
 * Loads textures, raw files and models over UnityWebRequest, with an optional flat disk cache in
 * the temp folder and in-memory registries kept in static fields. Awake creates those registries
 * and starts a pass that prunes old or excess cache files. Texture loads check the loadedTextures
 * dictionary first, then the disk cache, then a DownloadItem. Model loads reuse a registered
 * DownloadItem matched by md5 or url, and they wait while too many items are unfinished.
 * InstantiateGameObjectN and DestroyObjectN count instances per item and unload it when the count
 * reaches zero. The remaining helpers set up instantiated objects from name markers such as
 * "_fsc_" and "_uva_", adding material configs, click hints, colliders, scalers and UV animators.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ModelsEngine.Converter;
using UnityEngine;
using UnityEngine.Networking;
using ModelsEngine;

public class LoadManager : MonoBehaviour
{
    /// <summary>
    /// Request cache keyed by url; only TryGetUWR reads or fills it.
    /// </summary>
    private static Dictionary<string, UnityWebRequest> inProgressRequests;

    /// <summary>
    /// In-memory texture cache keyed by the exact url string. LoadTexture and LoadGUITexture fill
    /// it after invoking their callback, and UnLoadGUITexture(string) removes entries.
    /// </summary>
    private static Dictionary<string, Texture> loadedTextures;
    /// <summary>
    /// Returns a new array of the cached textures on each call, or null when no Awake has run and
    /// LoadGUITexture has not created the dictionary.
    /// </summary>
    public static Texture[] LoadedTextures
    {
        get
        {
            if (loadedTextures == null)
                return null;
            return loadedTextures.Values.ToArray();
        }
    }

    /// <summary>
    /// Created on first use by MarkTextureAsGUITexture; null until then, which the readers check
    /// for.
    /// </summary>
    private static List<Texture> guiTextures;
    /// <summary>
    /// Registry of DownloadItems. Every DownloadItem constructor appends itself; GetDI and
    /// GetTextureDI search it in order; unload paths remove entries.
    /// </summary>
    private static List<DownloadItem> objects;
    public static bool MarkMeshesAsDontDestroy => false;
    /// <summary>
    /// LoadObjectN waits before starting a new download while this many or more registered items
    /// are unfinished.
    /// </summary>
    public static int maxSyncCount = 10;



    /// <summary>
    /// While false, the cache lookup and save helpers return early. ClearOldFilesFromCache and
    /// TryClearCache do not check this flag.
    /// </summary>
    public static bool useLocalCache = false;
    static Dictionary<string, int> objectInstanceCount = new Dictionary<string, int>();

    /// <summary>
    /// Collections are created only when still null, so a second LoadManager keeps the state
    /// already shared through the static fields. LoadTexture and UnLoadGUITexture(string) index
    /// loadedTextures without a null check, so an Awake must have run first.
    /// </summary>
    private void Awake()
    {
        Model2GameObjectConverter.MaterialBrokerType = typeof(MaterialBroker);

        if (inProgressRequests == null)
            inProgressRequests = new Dictionary<string, UnityWebRequest>();

        if (loadedTextures == null)
            loadedTextures = new Dictionary<string, Texture>();

        if (objects == null)
            objects = new List<DownloadItem>();


        CommonHelper.RunCoroutine(ClearOldFilesFromCache());
    }

    /// <summary>
    /// Deletes cache files by age and by total size, yielding one frame per file so the disk work
    /// is spread over frames.
    /// </summary>
    IEnumerator ClearOldFilesFromCache()
    {
        yield return null;
        CheckCacheFolder();
        yield return null;

        // The limit is in gigabytes. It comes from LocalPrefs (default 1) unless the command line
        // overrides it.
        float localCacheLimit = LocalPrefs.GetFloat("localCacheLimit", 1); //don't save size more then 1GB
        // Tokens are split on single spaces. Any token containing "-localcachelimit" takes the
        // next token as the value, so when the flag appears more than once the last valid one
        // wins. ToFloat keeps the current limit when parsing fails.
        string[] args = Environment.CommandLine.Split(' ', StringSplitOptions.None);
        for (int i = 0; i < args.Length; i++)
            if (args[i].Contains("-localcachelimit") && i + 1 < args.Length)
            {
                localCacheLimit = args[i + 1].ToFloat(localCacheLimit);
                Debug.Log($"Setup local cache limit to {localCacheLimit} GB");
            }


        DateTime currDate = DateTime.Now;
        List<FileInfo> cacheFiles = null;
        try
        {
            // If GetFiles throws, the exception is logged and cacheFiles stays an empty list, so
            // the loop below deletes nothing.
            DirectoryInfo di = new DirectoryInfo(cachePath);
            if (di != null)
            {
                cacheFiles = new List<FileInfo>();
                cacheFiles.AddRange(di.GetFiles());
            }

            if (cacheFiles == null)
                yield break;

            // Sorted newest first, so the size budget is spent on the most recently written files.
            cacheFiles.Sort((a, b) => b.LastWriteTime.CompareTo(a.LastWriteTime));
        }
        catch (Exception ex) { Debug.Log("Error get cache files: " + ex.Message); }

        if (cacheFiles == null)
            yield break;

        float currCacheSize = 0;
        for (int i = 0; i < cacheFiles.Count; i++)
        {
            FileInfo cachefile = cacheFiles[i];
            // Bytes divided by 1024 three times gives gigabytes.
            float sizeCacheFileInGB = (float)(cachefile.Length / 1024.0 / 1024 / 1024);

            try
            {
                // A file is deleted if it is more than 10 days old or if keeping it would push the
                // running total over the limit. Example with limit 1 and sizes 0.6, 0.3, 0.2
                // newest first: keep 0.6, keep 0.3 (0.9), delete 0.2 (1.1 > 1). A later smaller
                // file can still fit.
                if ((currDate - cachefile.LastWriteTime).TotalDays > 10 || currCacheSize + sizeCacheFileInGB > localCacheLimit)
                {
                    cacheFiles[i].Delete();
                }
                else
                    currCacheSize += sizeCacheFileInGB;
            } catch(Exception ex) { Debug.Log($"Error then delete old file {cacheFiles[i]} from cache: {ex.Message}"); }


            yield return null;
        }
    }

    /// <summary>
    /// Counts every unfinished registered item, including texture and local-file items. This is the
    /// value LoadObjectN throttles on.
    /// </summary>
    public static int InProgressCountN()
    {
        if (objects == null)
            return 0;

        int count = 0;
        for (int i = 0; i < objects.Count; i++)
            if (!objects[i].isDone)
                count++;

        return count;
    }

    /// <summary>
    /// Returns the stored request for the url, or creates and stores a texture request. The request
    /// is not sent here.
    /// </summary>
    static UnityWebRequest TryGetUWR(string url)
    {
        if (inProgressRequests.ContainsKey(url))
        {
            return inProgressRequests[url];
        }

        UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(url);
        inProgressRequests.Add(url, uwr);
        return uwr;
    }

    /// <summary>
    /// Returns null both before the dictionary exists and on a miss. The match is on the exact url
    /// string, so urls that differ only in a query string are separate entries.
    /// </summary>
    public static Texture TryGetTexture(string url)
    {
        if (loadedTextures == null)
            return null;

        if (loadedTextures.ContainsKey(url))
        {
            return loadedTextures[url];
            
        }

        return null;
    }

    /// <summary>
    /// Removes the url's texture from the GUI list, destroys it, and drops the dictionary entry.
    /// </summary>
    public static void UnLoadGUITexture(string _url)
    {
        if (loadedTextures.ContainsKey(_url))
        {
            if (guiTextures != null && guiTextures.Contains(loadedTextures[_url]))
            {
                guiTextures.Remove(loadedTextures[_url]);
            }
            Destroy(loadedTextures[_url]);
            loadedTextures.Remove(_url);
        }
    }

    /// <summary>
    /// Destroys the texture with asset destruction allowed. Unlike the url overload, it leaves
    /// loadedTextures unchanged.
    /// </summary>
    public static void UnLoadGUITexture(Texture tex)
    {
        if(guiTextures != null && guiTextures.Contains(tex))
        {
            guiTextures.Remove(tex);
        }
        DestroyImmediate(tex, true);
        tex = null;
    }

    /// <summary>
    /// The callback receives null for any result other than Success. No retry is made.
    /// </summary>
    public static IEnumerator LoadFile(string url, Action<byte[]> callback)
    {
        UnityWebRequest wr = UnityWebRequest.Get(url);
        yield return wr.SendWebRequest();

        byte[] res = wr.result == UnityWebRequest.Result.Success ? wr.downloadHandler.data : null;
        callback?.Invoke(res);
    }

    /// <summary>
    /// Runs the byte overload inline and then writes the result. When the download fails, data
    /// stays null and File.WriteAllBytes throws, so the exception message is shown as a hint
    /// instead of a file being written.
    /// </summary>
    public static IEnumerator LoadFile(string url, string path)
    {
        byte[] data = null;
        yield return LoadFile(url, (d) => data = d);
        try 
        { 
            File.WriteAllBytes(path, data); 
        }
        catch(Exception ex)
        {
            UITHintManager.ShowHint(ex.Message);
        }
    }

    /// <summary>
    /// Starts from a 2x2 placeholder that LoadImage resizes. Returns null when decoding fails or
    /// the read throws.
    /// </summary>
    public static Texture2D LoadTextureFromFile(string filePath)
    {
        try
        {
            Texture2D tx = new Texture2D(2, 2);
            byte[] byteArray = File.ReadAllBytes(filePath);
            return tx.LoadImage(byteArray) ? tx : null;
        }
        catch (Exception e) { Debug.Log($"Error then load {filePath}: {e.Message}"); return null; }
    }

    public delegate void LoadTextureCallback(Texture texture);

    /// <summary>
    /// Picks ARGB32 when CApplication.IsStandForServer is true, in the editor, or for a standalone
    /// client; otherwise it picks DXT5. The conditional operator binds last, so the whole OR chain
    /// is its condition.
    /// </summary>
    public static IEnumerator LoadTexture(string url, LoadTextureCallback callback, bool mips = false, bool useCache = true, bool _considerPNG = false)
    {
        yield return LoadTexture(url, callback, mips, CApplication.IsStandForServer || (Application.isEditor || UGlobalParameters.TypeOfRun == TypeWork.StandaloneClient) ? TextureFormat.ARGB32 : TextureFormat.DXT5, useCache, _considerPNG);
    }

    /// <summary>
    /// Order of checks: empty url, then memory cache, then disk cache, then download. Empty urls
    /// end without a callback.
    /// </summary>
    public static IEnumerator LoadTexture(string url, LoadTextureCallback callback, bool mips, TextureFormat _format, bool useCache = true, bool _considerPNG = false)
    {
        if (string.IsNullOrEmpty(url))
        {
            Debug.Log("Try load image by emprty url");
            yield break;
        }

        // A memory hit returns at once, without renaming or registering the texture again.
        Texture tex = TryGetTexture(url);
        if (tex != null)
        {
            callback?.Invoke(tex);
            yield break;
        }
        
        string localFileName = string.Empty;
        byte[] fileBytes;
        // HasLocalFileInCache, called inside, refreshes the file's write time, which keeps a file
        // that is often used out of the 10-day pruning.
        if (useCache && TryGetFileFromCache(url, string.Empty, out localFileName, out fileBytes))
        {
            Texture2D cachedTex = new Texture2D(4, 4, _format, mips);
            cachedTex.LoadImage(fileBytes);
            tex = cachedTex;
            yield return null;
        }
        else
        {
            DateTime startDate = DateTime.Now;
            // An item registered for the same url is reused, so parallel requests for one texture
            // share a single download. Otherwise a texture DownloadItem is created, which
            // registers itself.
            DownloadItem diTex = GetTextureDI(url);
            if (diTex == null)
                diTex = new DownloadItem(url, true);

            while (!diTex.isDone)
                yield return null;

            
            // On a request error the coroutine ends without invoking the callback, unlike the
            // null-texture path below.
            if (!string.IsNullOrEmpty(diTex.error))
            {
                Debug.LogErrorFormat("Load texture<{0}> error: {1}, di error: {2}", diTex.url, diTex.error, diTex.DownloadHandlerError);
                yield break;
            }            

            // Rebuilds the texture from the kept bytes when the decode inside DownloadIE left it
            // null.
            if (diTex.texture == null && diTex.bytes != null)
            {
                diTex.RecreateTextureFromBytes();
            }

            // Downloads longer than 10 seconds are logged with the elapsed time to three decimals.
            if ((DateTime.Now - startDate).TotalSeconds > 10)
                Debug.Log(string.Format("[{1} s] Slow load {0}",
                                        url,
                                        (DateTime.Now - startDate).TotalSeconds.ToString("f3")));

            // Stores the raw downloaded bytes. The empty md5 makes the cache name come from the
            // url alone.
            TrySaveFileToCache(url, string.Empty, diTex.bytes);
            tex = diTex.texture;
        }

        // A null result is reported to the callback and not added to loadedTextures.
        if (tex == null)
        {
            Debug.LogError("Load image from " + url + " give null texture.");
            callback?.Invoke(null);
            yield break;
        }

        // With _considerPNG the name keeps the extension: ".../img.png" gives "img.png" instead of
        // "img".
        if (_considerPNG)
            tex.name = Path.GetFileName(url);
        else
            tex.name = Path.GetFileNameWithoutExtension(url);
       
        // The callback runs before registration. If another load registered the same url in the
        // meantime, the first texture stays in the dictionary.
        callback?.Invoke(tex);

        if (!loadedTextures.ContainsKey(url))
            loadedTextures.Add(url, tex);
    }

    /// <summary>
    /// Works like LoadTexture but decodes cached bytes as RGB24 without mips, handles SVG urls
    /// through SVGLoader, and substitutes a placeholder on failure, so after a download the
    /// callback gets a non-null texture.
    /// </summary>
    public static IEnumerator LoadGUITexture(string url, Action<Texture> callback, bool tryUseCahce = true)
    {
        if (string.IsNullOrEmpty(url))
        {
            Debug.Log("Try load image by emprty url");
            yield break;
        }

        Texture ttex = TryGetTexture(url);
        if (ttex != null)
        {
            callback(ttex);
            yield break;
        }

        Texture2D tex = null;
        string localFileName = string.Empty;
        byte[] fileBytes;
        if (tryUseCahce && TryGetFileFromCache(url, string.Empty, out localFileName, out fileBytes))
        {
            tex = new Texture2D(4, 4, TextureFormat.RGB24, false);
            tex.LoadImage(fileBytes);
        }
        else
        {
            // Matches ".svg" anywhere in the url, including a query string.
            if (url.Contains(".svg"))
            {
                yield return SVGLoader.GetTextureFromSVG(url, (t) => tex = t);
            }
            else
            {
                // Always creates a new DownloadItem instead of reusing a registered one for the
                // url.
                DownloadItem di = new DownloadItem(url, true);
                yield return new WaitUntil(() => di.isDone);
                tex = di.texture;
            }
        }

        // A 1x1 white texture stands in for a failed load.
        if (tex == null)
        {
            tex = new Texture2D(1, 1, TextureFormat.RGB24, false);
            tex.SetPixel(0, 0, Color.white);
            tex.Apply();
            tex.name = "load error";
        }

        tex.name = Path.GetFileNameWithoutExtension(url);        

        callback?.Invoke(tex);

        // Creates the dictionary on demand, so unlike LoadTexture this path does not depend on
        // Awake.
        if (loadedTextures == null)
            loadedTextures = new Dictionary<string, Texture>();

        if (!loadedTextures.ContainsKey(url))
            loadedTextures.Add(url, tex);

        // Marking it lets IsTexttureForGUI report it, and the UnLoadGUITexture overloads drop it
        // from the GUI list.
        MarkTextureAsGUITexture(tex);
    }

#region LoadObject
    public delegate void LoadObjectCallback(Model obj);

    /// <summary>
    /// Each shorter overload runs the next one as a separate coroutine through
    /// CommonHelper.RunCoroutine and polls a flag set by its completion action, so the caller
    /// resumes only after the inner load finishes. Missing arguments become an empty md5 and null
    /// callbacks.
    /// </summary>
    public static IEnumerator LoadObject(string url, LoadObjectCallback callback)
    {
        bool end = false;
        CommonHelper.RunCoroutine(LoadObject(url, callback, null), () => end = true);
        while (!end)
            yield return null;
    }

    public static IEnumerator LoadObject(string url, LoadObjectCallback callback, Action<float> progressCallback)
    {
        bool end = false;
        CommonHelper.RunCoroutine(LoadObject(url, string.Empty, callback, progressCallback), () => end = true);
        while (!end)
            yield return null;
    }

    public static IEnumerator LoadObject(string url, string md5, LoadObjectCallback callback, Action<float> progressCallback = null)
    {
        bool end = false;
        CommonHelper.RunCoroutine(LoadObject(url, md5, callback, progressCallback, null), () => end = true);
        while (!end)
            yield return null;
    }

    /// <summary>
    /// Recomputed on each access from the temp path, Application.companyName and
    /// LocalPrefs.ProductName.
    /// </summary>
    static string cachePath
    {
        get
        {
            return Path.Combine(Path.GetTempPath(), Application.companyName, LocalPrefs.ProductName, "Cache");
        }
    }
    /// <summary>
    /// Builds a flat cache file name from the url's last folder name. With md5 "abc",
    /// ".../chair/item.pab" gives "chair_abc.pab". Without md5 and without '?', it gives
    /// "chair_item.pab". Only the last folder is kept, so urls that share it and the file name map
    /// to one file.
    /// </summary>
    static string GetLocalFileName(string url, string md5)
    {
        string folder = Path.GetDirectoryName(url);
        string parentFolder = Path.GetDirectoryName(folder);
        string folderName = folder.Substring(parentFolder.Length + 1);

        string ext = Path.GetExtension(url);

        if (!string.IsNullOrEmpty(md5))
            return Path.Combine(cachePath, folderName + "_" + md5 + ext);

        // With a query string, the name is the folder, the file name without extension, the text
        // after the first '?', and the extension of the part before it.
        string[] urlSplitter = url.Split('?');
        if (urlSplitter.Length > 1)
            return Path.Combine(cachePath, folderName + "_" + Path.GetFileNameWithoutExtension(url) + "_" + urlSplitter[1] + Path.GetExtension(urlSplitter[0]));

        return Path.Combine(cachePath, folderName + "_" + Path.GetFileName(url));
    }
    /// <summary>
    /// A failure to create the folder is logged as a warning and not thrown.
    /// </summary>
    static void CheckCacheFolder()
    {
        if (Directory.Exists(cachePath))
            return;

        try { Directory.CreateDirectory(cachePath); }
        catch (Exception ex)
        {
            Debug.LogWarningFormat("Create cache folder error: {0}", ex.Message);
        }
    }
    /// <summary>
    /// Unlike HasLocalFileInCache, a hit here does not refresh the file's write time.
    /// </summary>
    static bool TryGetFileFromCache(string url, string md5, out string res)
    {
        res = string.Empty;

        if (!useLocalCache)
            return false;

        string localFileName = GetLocalFileName(url, md5);

        if (File.Exists(localFileName))
        {
            res = localFileName;
            return true;
        }

        return false;
    }

    /// <summary>
    /// On a hit, the write time is set to now, so the age and size pruning in
    /// ClearOldFilesFromCache treats the file as recently used. When the cache is enabled, outPath
    /// is set even on a miss.
    /// </summary>
    static bool HasLocalFileInCache(string url, string md5, out string outPath)
    {
        outPath = string.Empty;
        if (!useLocalCache)
            return false;

        outPath = GetLocalFileName(url, md5);
        bool hasLocalFile = File.Exists(outPath);
        if (hasLocalFile)
            File.SetLastWriteTime(outPath, DateTime.Now);
        return hasLocalFile;
    }

    /// <summary>
    /// Reads the whole file. A read error returns false and logs, with outPath still set.
    /// </summary>
    public static bool TryGetFileFromCache(string url, string md5, out string outPath, out byte[] outBytes)
    {
        outBytes = null;
        if (!HasLocalFileInCache(url, md5, out outPath))
            return false;

        try { outBytes = File.ReadAllBytes(outPath); return true; }
        catch (Exception ex)
        {
            Debug.LogErrorFormat("Load file {0} from cache error: {1}", outPath, ex.Message);
            return false;
        }
    }
    /// <summary>
    /// Skips work when the cache is off or the data is empty, and never overwrites an existing
    /// file. It writes the bytes, reads them back and deletes the file when the MD5 of the copy
    /// differs from that of the input.
    /// </summary>
    public static void TrySaveFileToCache(string url, string md5, byte[] bts)
    {
        if (!useLocalCache)
            return;

        if (bts == null || bts.Length == 0)
            return;

        CheckCacheFolder();

        string sum = CEncrypt.Md5Sum(bts);

        string localFileName = GetLocalFileName(url, md5);

        if (File.Exists(localFileName))
            return;

        // If this write fails, the read-back below throws as well and logs a second warning.
        try { File.WriteAllBytes(localFileName, bts); }
        catch (Exception ex)
        {
            Debug.LogWarningFormat("Save file to cache error: {0}", ex.Message);
        }

        try
        {
            string newSum = CEncrypt.Md5Sum(File.ReadAllBytes(localFileName));

            if (!sum.Equals(newSum))
            {
                Debug.LogWarning("Save file to cache error: check sum not equals! " + newSum + " != " + sum);
                File.Delete(localFileName);
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarningFormat("Save file to cache error: {0}", ex.Message);
        }
    }

    /// <summary>
    /// The folder is created first so that Directory.Delete has a folder to remove, then it is
    /// deleted recursively and recreated empty.
    /// </summary>
    public static void TryClearCache()
    {
        CheckCacheFolder();

        try { Directory.Delete(cachePath, true); }
        catch (Exception ex)
        {
            Debug.LogFormat("Clear cache error: {0}", ex.Message);
        }
        CheckCacheFolder();
    }

    /// <summary>
    /// Returns the total size in bytes of everything under cachePath.
    /// </summary>
    public static long GetCacheSize()
    {
        CheckCacheFolder();
        if (Directory.Exists(cachePath))
            return DirSize(new DirectoryInfo(cachePath));
        return 0;
    }
    /// <summary>
    /// Recursive byte sum over files and subfolders. Exceptions from GetFiles or GetDirectories
    /// propagate to the caller.
    /// </summary>
    public static long DirSize(DirectoryInfo d)
    {
        long size = 0;

        FileInfo[] fis = d.GetFiles();
        for (int i = 0; i < fis.Length; i++)
            size += fis[i].Length;

        DirectoryInfo[] dis = d.GetDirectories();
        for (int i = 0; i < dis.Length; i++)
            size += DirSize(dis[i]);

        return size;
    }
    public static IEnumerator LoadObject(string url, string md5, LoadObjectCallback callback, Action<float> progressCallback, Action<string> errorCallback)
    {
        yield return LoadObjectN(url, md5, callback, progressCallback, errorCallback);
    }

    /// <summary>
    /// Path through this method: a registered item that already has a Model, then the disk cache,
    /// then a throttled download. The callback receives the Model, and errorCallback receives a
    /// message on the failure paths.
    /// </summary>
    public static IEnumerator LoadObjectN(string url, string md5, LoadObjectCallback callback, Action<float> progressCallback, Action<string> errorCallback)
    {
        if (string.IsNullOrEmpty(url))
            yield break;

        // Matches by md5 when one is given, otherwise only by the exact url.
        DownloadItem dItem = GetDI(url, md5);
        if (dItem != null && dItem.Model != null)
        {
            callback?.Invoke(dItem.Model);
            yield break;
        }

        string localFileName;
        // On a cache hit the url becomes the local path, and a new item loads it through
        // LoadFromFileIE. That item is registered under the local path, so a later lookup with an
        // empty md5 and the remote url will not find it.
        if (HasLocalFileInCache(url, md5, out localFileName))
        {
            url = localFileName;

            if (dItem == null)
                dItem = new DownloadItem(url, md5, null, true);

            // An item that was found registered but had no Model yet, such as one still
            // downloading, is waited on here as well.
            while (!dItem.isDone)
            {
                yield return null;
                if (progressCallback != null)
                    progressCallback(dItem.downloadProgress);
            }
        }
        else
        {
            // The throttle applies only when no item exists yet. Example: with maxSyncCount 10 and
            // 10 unfinished items, the caller waits and reports progress 0 each frame until one
            // finishes.
            if (dItem == null)
                while (InProgressCountN() >= maxSyncCount)
                {
                    yield return null;
                    progressCallback?.Invoke(0);
                }

            // Looked up again after the wait, because another coroutine may have registered the
            // same url or md5 meanwhile.
            dItem = GetDI(url, md5);

            if (dItem == null)
                dItem = new DownloadItem(url, md5);

            while (!dItem.isDone)
            {
                yield return null;
                progressCallback?.Invoke(dItem.downloadProgress);
            }

            // Response code 0 counts as success here, as it does in DownloadFile. Each error
            // branch ends early only when errorCallback is set; otherwise the Model check further
            // down handles the failure.
            if (dItem.responseCode == 200 || dItem.responseCode == 0)
            {
                if (dItem.Model == null && errorCallback != null)
                {
                    errorCallback.Invoke("Object in Model null!");
                    yield break;
                }

            }
            else if (errorCallback != null)
            {
                // The "three times" in the message matches the three attempts in DownloadFile.
                errorCallback.Invoke(string.Format("Error download object {0} at three times!", url));
                yield break;
            }

            if (dItem.downloadTime > 10)
                Debug.LogWarningFormat("!!! Slow download object from {0} at time {1} sec", dItem.url, dItem.downloadTime.ToString("f0"));

            yield return null;

            // The bytes are cached even when the Model check below then fails.
            TrySaveFileToCache(url, md5, dItem.bytes);
        }


        if (dItem.Model == null)
        {
            Debug.LogWarning(string.Format("Then load {0} Model is null!", url));
            errorCallback?.Invoke(string.Format("Then load {0} Model is null!", url)); 
            yield break;
        }

        callback?.Invoke(dItem.Model);

        yield return null;
    }
#endregion LoadObject

    /// <summary>
    /// Increments the instance count of the lot's item before instantiating, so each object created
    /// here should later be matched by a DestroyObject call. Objects that already have
    /// ExtSetAsClickableObject or ShowHintClickMe are not prepared again.
    /// </summary>
    public static IEnumerator InstantiateGameObject(Lot l, Vector3 pos, Quaternion rot, Action<GameObject> callback = null, POPObject pobj = null)
    {
        InstantiateGameObject(l.unity3dURL, l.unity3dURLmd5);

        var mi = l.sourceGO.Instantiate(pos, rot, MarkMeshesAsDontDestroy);
        // Yielding the returned object lets the Instantiate call finish before Result is read.
        yield return mi;
        GameObject go = mi.Result;

        if (!go.activeSelf)
            go.SetActive(true);

        // Only the first Animation found in the children has autoplay turned off.
        Animation anim = go.GetComponentInChildren<Animation>();
        if (anim != null)
            anim.playAutomatically = false;

        // do not add ExtSetAsClickableObject to go for clickable furniture, because inanimate furniture has ExtSetAsClickableObject component on the self script
        if (go.GetComponent<ExtSetAsClickableObject>() == null && go.GetComponent<ShowHintClickMe>() == null)
            PrepareObjectToPOP(go, l, null, true, pobj);

        callback?.Invoke(go);
    }

    public static void InstantiateGameObject(string url, string md5)
    {
        InstantiateGameObjectN(url, md5);
    }

    /// <summary>
    /// Only bumps the count of an already registered item; an empty or unknown url does nothing.
    /// </summary>
    public static void InstantiateGameObjectN(string url, string md5)
    {
        if (string.IsNullOrEmpty(url))
            return;

        DownloadItem dItem = GetDI(url, md5);

        if (dItem == null)
            return;
        
        dItem.instanceCount++;
    }

    /// <summary>
    /// Unloads and unregisters the item whatever its instance count.
    /// </summary>
    public static void UnLoadObject(string url, string md5)
    {
        DownloadItem dItem = GetDI(url, md5);
        if (dItem == null)
            return;

        dItem.Unload();
        objects.Remove(dItem);
        Debug.LogFormat("Unload one {0}", dItem.url);
        dItem = null;
    }

    /// <summary>
    /// Example: a count of 2 drops to 1 and is logged; a count of 1 drops to 0 and the item is
    /// unloaded and removed. An item never counted up starts at 0, so its first destroy unloads it.
    /// </summary>
    public static void DestroyObjectN(string url, string md5)
    {
        if (string.IsNullOrEmpty(url))
            return;

        DownloadItem dItem = GetDI(url, md5);
        if (dItem == null)
            return;

        dItem.instanceCount--;

        if (dItem.instanceCount <= 0)
        {
            dItem.Unload();
            objects.Remove(dItem);
            Debug.LogFormat("====================================== Unload one {0}", dItem.url);
            dItem = null;
        }
        else
            Debug.LogFormat("Destroy one {0}, count {1}", dItem.url, dItem.instanceCount);
    }

    public static void DestroyObject(string url, string md5)
    {
        DestroyObjectN(url, md5);
    }

    /// <summary>
    /// The texture is added at most once.
    /// </summary>
    public static void MarkTextureAsGUITexture(Texture texture)
    {
        if (guiTextures == null)
            guiTextures = new List<Texture>();

        if (!guiTextures.Contains(texture))
            guiTextures.Add(texture);
    }

    public static bool IsTexttureForGUI(Texture texture)
    {
        if (guiTextures == null)
            return false;

        return guiTextures.Contains(texture);
    }

    public static void UnloadAllObjects(bool unloadLoadedObjects)
    {
        UnloadAllObjectsN(unloadLoadedObjects);
    }

    /// <summary>
    /// Unloads every registered item and empties the registry. Textures in loadedTextures are left
    /// in the dictionary.
    /// </summary>
    public static void UnloadAllObjectsN(bool unloadLoadedObjects)
    {
        if (objects == null)
            return;

        for(int i = 0; i < objects.Count; i++)
            objects[i].Unload();

        objects.Clear();
    }

    /// <summary>
    /// Builds material configs on a MaterialSetter, creating one on root when mainMST is null.
    /// Renderers matched by the lot's set ids are used first, and every renderer is used when no
    /// set matches. Hint and collider components are added, then the "_fsc_" and "_uva_" name
    /// markers are handled.
    /// </summary>
    public static void PrepareObjectToPOP(GameObject root, Lot _lot, MaterialSetter mainMST = null, bool getGoNameFromMesh = true, POPObject pobj = null)
    {
        if (root == null || _lot == null)
        {
            Debug.Log("Root is null!");
            return;
        }

        // When the POP light setting turns self-luminous materials on, configs are built with that
        // flag false, so "selfluminous" materials are not marked as colorable.
        bool cacheMaterials = false;
        if (pobj != null && pobj.LightSettingsData != null)
            cacheMaterials = pobj.LightSettingsData.OnSelfLumineousMaterials;

        MaterialSetter mst = mainMST;
        if (mst == null)
        {
            mst = root.AddComponent<MaterialSetter>();
            mst.confs = new List<MeshMatConfig>();
        }

        bool withMatConfigBySets = false;

        if (_lot.sets != null && _lot.sets.Count > 0)
        {
            // Sorts the lot's own list in place, by descending id. Because a renderer that already
            // has a config is skipped, the set processed first claims the renderer.
            _lot.sets.Sort((a, b) => b.id.CompareTo(a.id));

            for (int i = 0; i < _lot.sets.Count; i++)
            {
                SetItem set = _lot.sets[i];

                List<GameObject> setGOs = null;
                CUtility.CollectObjectByForPOPObject(root, set.id.ToLower(), ref setGOs);

                if (setGOs != null && setGOs.Count > 0)
                {
                    for (int z = 0; z < setGOs.Count; z++)
                    {
                        if (setGOs[z] == null)
                            continue;

                        Renderer rend = setGOs[z].GetComponent<Renderer>();
                        if (rend == null)
                            continue;

                        withMatConfigBySets = true;

                        bool has = false;
                        for (int m = 0; m < mst.confs.Count; m++)
                        {
                            if (mst.confs[m].mr == rend as MeshRenderer)
                            {
                                has = true;
                            }
                        }
                        if (!has)
                        {
                            MeshMatConfig mmc = CreateMMCBy(rend, set.id, set.caption, !cacheMaterials);
                            mst.confs.Add(mmc);
                        }

                        // Clicking a set member is routed to the GameObject that holds the
                        // MaterialSetter.
                        CUtility.TryAddComponent<ShowHintClickMe>(setGOs[z]).forGO = mst.gameObject;
                        CUtility.TryAddComponent<MeshCollider>(setGOs[z]);
                    }
                }
            }

            // Drops configs with a null mr, which is the case for configs built from renderers
            // that are not MeshRenderers. The index advances only when nothing is removed.
            for (int i = 0; i < mst.confs.Count; )
                if (mst.confs[i].mr == null)
                    mst.confs.RemoveAt(i);
                else
                    i++;
        }

        // Runs when no set matched a renderer, or when the lot has no sets.
        if (!withMatConfigBySets)
            mst.confs.AddRange(CollectMeshMatConfigs(root, !cacheMaterials));

        CUtility.TryAddComponent<ShowHintClickMe>(root).forGO = mainMST == null ? root : mainMST.gameObject;

        MeshFilter meshFilter = root.GetComponent<MeshFilter>();
        // The "dont_destroy_" prefix is removed from the mesh name before it is used as the object
        // name.
        if (getGoNameFromMesh && meshFilter != null && meshFilter.sharedMesh != null)
            root.name = meshFilter.sharedMesh.name.Replace("dont_destroy_", "");

        List<GameObject> objs = CUtility.GetObjectsByContainsName(root, "_fsc_");
        if (objs != null)
            for (int i = 0; i < objs.Count; i++)
                objs[i].AddComponent<FurnitureScaler>();

        List<GameObject> uvAnimatorGOs = CUtility.GetObjectsByContainsName(root, "_uva_");
        if(uvAnimatorGOs != null)
        {
            for (int i = 0; i < uvAnimatorGOs.Count; i++)
            {
                UVAnimator uvAnimator = uvAnimatorGOs[i].AddComponent<UVAnimator>();
                int uvaStrIndex = uvAnimatorGOs[i].name.IndexOf("_uva_");
                // The name text after "_uva_" is split on '_'. Example: "screen_uva_4_2_0_12"
                // gives rowCount 4, columnCount 2, shift 0 and framePerSecond 12. Values parse as
                // float and are cast to int, except the frame rate. A value that does not parse
                // keeps the default.
                string[] uvaParams = uvAnimatorGOs[i].name.Substring(uvaStrIndex + 5).Split('_');
                if (uvaParams.Length > 0)
                {
                    float prm = 0;
                    if (float.TryParse(uvaParams[0], out prm))
                        uvAnimator.rowCount = (int)prm;

                    if (uvaParams.Length > 1)
                    {
                        if (float.TryParse(uvaParams[1], out prm))
                            uvAnimator.columnCount = (int)prm;

                        if (uvaParams.Length > 2)
                        {
                            if (float.TryParse(uvaParams[2], out prm))
                                uvAnimator.shift = (int)prm;

                            if (uvaParams.Length > 3)
                            {
                                if (float.TryParse(uvaParams[3], out prm))
                                    uvAnimator.framePerSecond = prm;
                            }
                        }
                    }

                    // Split always returns at least one element, so Init runs for every object
                    // found.
                    uvAnimator.Init();
                }
            }
        }
    }

    /// <summary>
    /// One config per renderer that has a mesh. The id is the lowercase mesh name cut to its first
    /// three '_' parts when it has more than two, and the caption is the translation of
    /// "mat.&lt;id&gt;".
    /// </summary>
    public static List<MeshMatConfig> CollectMeshMatConfigs(GameObject go, bool setSelfluminousMatsColored = true)
    {
        Renderer[] rends = go.GetComponentsInChildren<Renderer>();

        List<MeshMatConfig> mmcs = new List<MeshMatConfig>();

        for (int j = 0; j < rends.Length; j++)
        {
            MeshFilter mf = rends[j].GetComponent<MeshFilter>();
            if (mf == null || mf.sharedMesh == null)
                continue;

            string meshName = mf.sharedMesh.name.ToLower();
            string[] splitedMeshName = meshName.Split('_');
            if (splitedMeshName != null && splitedMeshName.Length > 2)
            {
                // a_gf_wal_006_001 -> a_gf_wal_006
                meshName = string.Empty;
                for (int m = 0; m < 3; m++)
                {
                    meshName += splitedMeshName[m];
                    if (m < 2)
                        meshName += "_";
                }
            }

            MeshMatConfig mmc = CreateMMCBy(rends[j], meshName, LanguageManager.GetTranslateWord($"mat.{meshName}"), setSelfluminousMatsColored);

            mmcs.Add(mmc);
        }

        return mmcs;
    }

    /// <summary>
    /// Removes the LODGroup, then destroys LOD objects. Children are walked from the last index
    /// down because DestroyImmediate removes a child at once and shifts the indices of the rest.
    /// </summary>
    public static void DestroyLODs(GameObject go)
    {
        LODGroup lod = go.GetComponent<LODGroup>();
        if (lod != null)
            DestroyImmediate(lod);

        if (CUtility.IsLOD(go))
        {
            DestroyImmediate(go);
        }
        else
        {
            if (go.transform.childCount > 0)
                for (int i = go.transform.childCount - 1; i >= 0; i--)
                    DestroyLODs(go.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Returns early if there is no LODGroup, if lod is negative, or if any renderer of that level
    /// lacks a mesh with vertices. Otherwise it forces the level and copies each LOD mesh onto the
    /// matching object that is not itself an LOD.
    /// </summary>
    static void Drop2LOD(GameObject go, int lod = 2)
    {
        LODGroup lodgr = go.GetComponent<LODGroup>();
        if (lodgr == null || lod < 0)
            return;

        LOD[] lods = lodgr.GetLODs();
        Debug.Log(string.Format("{0} lods {1}", go.name, lods.Length));
        if (lods != null && lod < lods.Length)
        {
            Renderer[] rends = lods[lod].renderers;
            if (rends != null)
            {
                Debug.Log(string.Format("{0} renderers for lod {1} is {2} count", go.name, lod, rends.Length));
                for (int i = 0; i < rends.Length; i++)
                {
                    MeshFilter mf = rends[i].GetComponent<MeshFilter>();
                    Debug.Log(string.Format("{0} vertexCount {1}", go.name, mf.sharedMesh.vertexCount));
                    if (mf == null || mf.sharedMesh == null || mf.sharedMesh.vertexCount <= 0)
                        return;
                }
            }
        }

        lodgr.ForceLOD(lod);

        MeshFilter[] mfls = go.GetComponentsInChildren<MeshFilter>();
        for (int i = 0; i < mfls.Length; i++)
            if (!CUtility.IsLOD(mfls[i].gameObject))
            {
                GameObject lodgo = CUtility.GetLOD(mfls[i].gameObject, lod);
                if (lodgo == null)
                    continue;

                MeshFilter lodfi = lodgo.GetComponent<MeshFilter>();

                if (mfls[i].sharedMesh == null || mfls[i].sharedMesh.vertexCount <= 0)
                    continue;

                mfls[i].sharedMesh = lodfi.sharedMesh;
            }
    }

    /// <summary>
    /// Copies this object's MeshRenderer material onto its direct LOD children and recurses into
    /// the other children. When the object has no MeshRenderer, its LOD children get a null
    /// material.
    /// </summary>
    public static void PrepareLODs(GameObject go)
    {
        MeshRenderer rend = go.GetComponent<MeshRenderer>();
        Material mt = rend != null ? rend.sharedMaterial : null;

        if (go.transform.childCount > 0)
        {
            for (int i = 0; i < go.transform.childCount; i++)
            {
                Transform tchild = go.transform.GetChild(i);

                if (CUtility.IsLOD(tchild.gameObject))
                {
                    MeshRenderer rendLOD = tchild.GetComponent<MeshRenderer>();
                    if (rendLOD != null)
                        rendLOD.sharedMaterial = mt;
                }
                else
                {
                    PrepareLODs(tchild.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// canBeColored is true when the material name starts with "colored", or when it contains
    /// "selfluminous" and the flag is set. The non-short-circuit &amp; gives the same result as
    /// &amp;&amp; for bools. Without a shared material the default is kept. mr is null for
    /// renderers that are not MeshRenderers.
    /// </summary>
    static MeshMatConfig CreateMMCBy(Renderer renderer, string id, string caption, bool setSelfluminousMatsColored = true)
    {
        MeshMatConfig mmc = new MeshMatConfig();
        if (renderer.sharedMaterial != null)
        {
            if (renderer.sharedMaterial.name.IndexOf("colored") == 0)
                mmc.canBeColored = true;
            else if (renderer.sharedMaterial.name.Contains("selfluminous") & setSelfluminousMatsColored)
                mmc.canBeColored = true;
            else
                mmc.canBeColored = false;
        }

        mmc.id = id;
        mmc.subId = id;
        mmc.caption = caption;
        mmc.mr = renderer as MeshRenderer;
        mmc.matIndx = 0;

        return mmc;
    }

    /// <summary>
    /// Tests the object name joined to its mesh name. Example: object "leg" with mesh "leg_fsc_1"
    /// gives "legleg_fsc_1", which contains "_fsc_". Objects that already have a FurnitureScaler
    /// are skipped.
    /// </summary>
    public static void PrepareElementToPOP(GameObject root)
    {
        if (root == null)
        {
            Debug.Log("Root is null!");
            return;
        }

        MeshRenderer[] mrs = root.GetComponentsInChildren<MeshRenderer>();

        for (int i = 0; i < mrs.Length; i++)
        {
            if (mrs[i].gameObject.GetComponent<FurnitureScaler>() != null)
                continue;

            string gname = mrs[i].gameObject.name;
            MeshFilter mf = mrs[i].gameObject.GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != null)
                gname += mf.sharedMesh.name;

            if (gname.Contains("_fsc_"))
                mrs[i].gameObject.AddComponent<FurnitureScaler>();
        }
    }

    public static DownloadItem GetDIForLot(Lot l)
    {
        if (l == null || string.IsNullOrEmpty(l.unity3dURL))
            return null;

        return GetDI(l.unity3dURL, l.unity3dURLmd5);
    }

    /// <summary>
    /// Returns the first item in registration order that matches by non-empty md5 or by exact url.
    /// </summary>
    static DownloadItem GetDI(string url, string md5)
    {
        if (objects == null)
            return null;

        for (int i = 0; i < objects.Count; i++)
            if ((!string.IsNullOrEmpty(md5) && objects[i].md5.Equals(md5)) || objects[i].url.Equals(url))
                return objects[i];

        return null;
    }

    /// <summary>
    /// Matches by url only, since texture items hold the hash of the url as their md5.
    /// </summary>
    static DownloadItem GetTextureDI(string url)
    {
        if (objects == null)
            return null;

        for (int i = 0; i < objects.Count; i++)
            if (objects[i].url.Equals(url))
                return objects[i];

        return null;
    }

    /// <summary>
    /// A single load whose state is read through its properties. Each constructor registers the
    /// item in objects and starts its work as a coroutine, and isDone turns true once that work
    /// ends, whether it succeeded or not.
    /// </summary>
    public class DownloadItem
    {
        /// <summary>
        /// Shared by all items. Once set, every later download starts from the url returned by
        /// WWWHelper.ChangeFilesToNocdnIf.
        /// </summary>
        private static bool forceUseNocdnForFiles;
        /// <summary>
        /// Changed only by InstantiateGameObjectN and DestroyObjectN.
        /// </summary>
        public int instanceCount;
        bool isTexture;
        bool isAssetBundle;
        UnityWebRequest wr;
        public bool isDone
        {
            get; private set;
        }

        public bool isError
        {
            get
            {
                // Reflects the last attempt, since DownloadFile replaces wr on each retry.
                return wr != null && wr.result != UnityWebRequest.Result.Success;
            }
        }

        public string error
        {
            get
            {
                return wr != null ? wr.error : null;
            }
        }

        public string DownloadHandlerError
        {
            get
            {
                return wr != null && wr.downloadHandler != null ? wr.downloadHandler.error : null;
            }
        }

        public long responseCode
        {
            get
            {
                return wr != null ? wr.responseCode : 0;
            }
        }

        public ulong downloadedBytes
        {
            get
            {
                return wr != null ? wr.downloadedBytes : 0;
            }
        }

        public float downloadProgress
        {
            get
            {
                return wr != null ? wr.downloadProgress : 0;
            }
        }

        public AssetBundle assetBundle
        {
            get; private set;
        }

        public byte[] bytes { get; private set; }

        public string text
        {
            get
            {
                return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes);
            }
        }

        float startDownloadTime;
        float endDownloadTime;

        public float downloadTime
        {
            get
            {
                // Seconds spent on the last attempt, or on an asset-bundle file load; 0 until
                // isDone.
                return isDone ? endDownloadTime - startDownloadTime : 0;
            }
        }

        public Texture2D texture { get; private set; }
        public string url { get; private set; }
        public string md5 { get; private set; }

        public UnityEngine.Object obj { get; private set; }
        public Model Model { get; private set; }

        /// <summary>
        /// Non-texture download, used for models; the md5 is kept as given.
        /// </summary>
        public DownloadItem(string _url, string _md5)
        {
            url = _url;
            md5 = _md5;

            CommonHelper.RunCoroutine(DownloadIE());

            if (objects == null)
                objects = new List<DownloadItem>();
            objects.Add(this);
        }

        public DownloadItem(string _url, bool _isTexture)
        {
            url = _url;
            // Here md5 is the hash of the url string, not of the content.
            md5 = CEncrypt.Md5Sum(_url);

            isTexture = _isTexture;
            CommonHelper.RunCoroutine(DownloadIE());

            if (objects == null)
                objects = new List<DownloadItem>();
            objects.Add(this);
        }

        public DownloadItem(string _url, string _md5, byte[] bts, bool fromFile)
        {
            url = _url;
            md5 = _md5;
            // With fromFile the url is a local path read by LoadFromFileIE.
            if (fromFile)
                CommonHelper.RunCoroutine(LoadFromFileIE());
            else
            {
                if (isAssetBundle)
                {
                    isDone = true;
                    bytes = bts;
                    try { assetBundle = AssetBundle.LoadFromMemory(bytes); } catch(Exception ex) { Debug.LogErrorFormat("Error load asset {0}\n{1}", _url, ex.Message); }
                    if (assetBundle != null)
                        obj = WWWHelper.GetMainAsset(assetBundle);
                }
            }

            if (objects == null)
                objects = new List<DownloadItem>();
            objects.Add(this);
        }

        /// <summary>
        /// Frees the bundle together with its loaded objects, the last request, the texture and the
        /// Model. Removal from objects is left to the caller.
        /// </summary>
        public void Unload()
        {
            if (assetBundle != null)
                assetBundle.Unload(true);
            if (wr != null)
                wr.Dispose();

            if(texture != null)
                Destroy(texture);

            if(Model != null)
            {
                Model.Clear();
                Model = null;
            }
        }

        public void RecreateTextureFromBytes()
        {
            if (bytes == null)
                return;

            // Decoded into an ARGB32 texture with mipmaps, the same format DownloadIE uses.
            Texture2D tex = new Texture2D(2, 2, TextureFormat.ARGB32, true);
            tex.LoadImage(bytes);
            texture = tex;
        }

        IEnumerator LoadFromFileIE()
        {
            // Any extension containing "pab" is read synchronously and parsed into a Model.
            if(Path.GetExtension(url).Contains("pab"))
            {
                byte[] b = System.IO.File.ReadAllBytes(url);
                yield return CreateModelFromPab(b);
            }
            else if (isAssetBundle)
            {
                var cr = AssetBundle.LoadFromFileAsync(url);

                startDownloadTime = Time.realtimeSinceStartup;
                while (!cr.isDone)
                    yield return null;
                endDownloadTime = Time.realtimeSinceStartup;

                assetBundle = cr.assetBundle;

                if (assetBundle != null)
                    obj = WWWHelper.GetMainAsset(assetBundle);
            }

            isDone = true;
        }

        /// <summary>
        /// Up to three attempts, each with a new request registered through WWWHelper.AddUWR and
        /// polled each frame. An attempt succeeds only with response code 200 or 0 and
        /// Result.Success. Example: 503 then 200 takes two attempts. The callback receives the
        /// bytes or null, with the last response code.
        /// </summary>
        IEnumerator DownloadFile(string _url, Action<byte[], int> callback)
        {
            byte[] res = null;
            int tryCount = 0;
            do
            {
                startDownloadTime = Time.realtimeSinceStartup;
                wr = isTexture ? UnityWebRequestTexture.GetTexture(_url) : UnityWebRequest.Get(_url);

                WWWHelper.AddUWR(wr);
                wr.SendWebRequest();
                
                while (!wr.isDone)
                    yield return null;

                endDownloadTime = Time.realtimeSinceStartup;

                res = (wr != null && wr.isDone && (wr.responseCode == 200 || wr.responseCode == 0) && wr.result == UnityWebRequest.Result.Success) ? wr.downloadHandler.data : null;
                tryCount++;
            }
            while (res == null && tryCount < 3); // three times for each file

            callback?.Invoke(res, (int)wr.responseCode);
        }

        IEnumerator DownloadIE()
        {
            {
                // Items created after the switch go straight to the alternative url, and url is
                // updated so the cache name and logs follow it.
                if (forceUseNocdnForFiles && WWWHelper.ChangeFilesToNocdnIf(url, out string urlNocdn))
                {
                    url = urlNocdn;
                }
            }

            int responseCode = 0;
            yield return DownloadFile(url, (bts, code) =>
            {
                bytes = bts;
                responseCode = code;
            });

            // Falls back only when the first url failed, an alternative exists and the answer was
            // not 404. The switch is set before the retry, so it stays on even if the retry fails.
            if (bytes == null && WWWHelper.ChangeFilesToNocdnIf(url, out string urlNocdn2) && responseCode != 404)
            {
                forceUseNocdnForFiles = true;
                yield return DownloadFile(urlNocdn2, (bts, code) =>
                {
                    bytes = bts;
                    responseCode = code;
                });
            }

            if (bytes != null)
            {
                // The handler type comes from the last request, which was a texture request only
                // for items created with isTexture.
                if (wr.downloadHandler is DownloadHandlerTexture)
                {
                    try
                    {
                        Texture2D tex = new Texture2D(2, 2, TextureFormat.ARGB32, true);
                        tex.LoadImage(bytes);
                        texture = tex;
                    }
                    catch (Exception ex) { Debug.Log("Then try get texture from UnityWebRequestTexture error: " + ex.Message); }
                }
                else
                {
                    if (Path.GetExtension(url).Contains("pab"))
                    {
                        yield return CreateModelFromPab(bytes);
                    }
                    else if (isAssetBundle)
                    {
                        var cr = AssetBundle.LoadFromMemoryAsync(bytes);
                        yield return cr;

                        assetBundle = cr.assetBundle;

                        if (assetBundle != null)
                            obj = WWWHelper.GetMainAsset(assetBundle);
                    }
                }
            }

            isDone = true;
        }

        /// <summary>
        /// Model is assigned only after initialization finishes, so a non-null Model means the
        /// model is ready to use.
        /// </summary>
        private IEnumerator CreateModelFromPab(byte[] _bts)
        {
            Model model = new Model();
            model.Initialize(_bts);
            while (!model.Initialized)
            {
                yield return null;
            }

            Model = model;            
        }
    }
}
