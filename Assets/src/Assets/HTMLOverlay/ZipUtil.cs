using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FilesZip
{
    // Packs files into zip archives: the model files that the web interface sends (base64 data urls),
    // and a model file on disk together with the textures it names.
    public static class ZipUtil
    {
        // Zips the base64 data urls ("data:TYPE;filename=NAME;base64,DATA") and hands the archive's bytes to the callback.
        public static IEnumerator ZipFiles(ArrayList files, Action<byte[]> callback)
        {
            var entries = new List<KeyValuePair<string, byte[]>>();
            for (int i = 0; i < files.Count; i++)
            {
                string data = files[i] as string;
                if (string.IsNullOrEmpty(data)) continue;
                byte[] bytes = FUtilities.GetBytesFromBase64(data, out string type, out string name);
                if (bytes == null)
                {
                    Debug.LogWarningFormat("ZipFiles: item {0} is not base64 data", i);
                    continue;
                }
                if (string.IsNullOrEmpty(name))
                {
                    // Fallback name from the mime subtype, e.g. item 3 of "image/png" becomes
                    // "file_3.png"; with no type it becomes "file_3.bin".
                    string ext = string.IsNullOrEmpty(type) ? "bin" : type.Substring(type.LastIndexOf('/') + 1);
                    name = string.Format("file_{0}.{1}", i, ext);
                }
                // Any directory part is dropped, so every entry sits at the archive root.
                entries.Add(new KeyValuePair<string, byte[]>(Path.GetFileName(name), bytes));
            }

            // Compression runs on a worker thread while the coroutine polls once per frame.
            var task = Task.Run(() =>
            {
                using (var ms = new MemoryStream())
                {
                    // leaveOpen keeps the stream usable after the archive is disposed. Disposal
                    // writes the zip directory, so ToArray must come after it.
                    using (var archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
                    {
                        foreach (var e in entries)
                        {
                            using (var s = archive.CreateEntry(e.Key, System.IO.Compression.CompressionLevel.Optimal).Open())
                                s.Write(e.Value, 0, e.Value.Length);
                        }
                    }
                    return ms.ToArray();
                }
            });
            while (!task.IsCompleted) yield return null;

            // On failure the callback receives null, so callers must handle it.
            if (task.IsFaulted)
            {
                Debug.LogErrorFormat("ZipFiles error: {0}", task.Exception?.GetBaseException().Message);
                callback?.Invoke(null);
                yield break;
            }
            callback?.Invoke(task.Result);
        }

        // Writes (or overwrites) the archive zipPath with the files, each under its file name.
        public static Task AddFilesToZipAsync(string zipPath, List<string> files)
        {
            return Task.Run(() =>
            {
                // Create mode cannot open an existing file, so any old archive is removed first.
                if (File.Exists(zipPath)) File.Delete(zipPath);
                using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    var added = new HashSet<string>();
                    foreach (var file in files)
                    {
                        string entryName = Path.GetFileName(file);
                        // Only the first file with a given name is added, so entry names stay
                        // unique.
                        if (!added.Add(entryName)) continue;
                        archive.CreateEntryFromFile(file, entryName, System.IO.Compression.CompressionLevel.Optimal);
                    }
                }
            });
        }
    }
}
