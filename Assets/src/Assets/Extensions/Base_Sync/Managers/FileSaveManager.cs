/*
 * Saves data to a file the user picks in a file browser dialog, or downloads one or more URLs to
 * disk. Raw bytes go through an asynchronous save panel and are written straight to the chosen
 * path. A URL list goes through a blocking save panel when there is one URL, or a folder panel
 * when there are several, and a coroutine then downloads the files one after another through
 * LoadManager while a progress bar is shown. UGlobalParameters.Busy is raised while a dialog or
 * download is running, and lastOpenedFolder is updated after each accepted choice so the next
 * dialog opens there.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class FileSaveManager
{
    public static void SaveDataOnDisk(byte[] data, string name, string defExt = ".txt")
    {
        UGlobalParameters.Busy = true;
        Debug.Log("name: " + name + ", Path.GetFileName(name): " + Path.GetFileName(name) + ", Path.GetExtension(name): " + Path.GetExtension(name));
        // The extension comes from the name, or from defExt when the name has none, and the filter
        // gets it without its leading dot: "report" with the default ".txt" gives the filter
        // "txt".
        string ext = Path.GetExtension(name);
        if (string.IsNullOrEmpty(ext))
            ext = defExt;

        PopFileBrowser.SaveFilePanelAsync(
            LanguageManager.GetTranslateWord("83_saving"),
            UGlobalParameters.lastOpenedFolder,
            Path.GetFileName(name),
            new ExtFilter("Files", ext.Remove(0, 1)),
            (path) => {
                // Busy is cleared on every callback, including when the user cancels and the path
                // comes back empty.
                UGlobalParameters.Busy = false;
                if (!string.IsNullOrEmpty(path))
                {
                    try
                    {
                        File.WriteAllBytes(path, data);
                    }
                    catch (System.Exception ex)
                    {
                        UITHintManager.ShowHint(ex.Message);
                    }
                    // The folder is remembered even when writing failed, because this runs after
                    // the try/catch.
                    UGlobalParameters.lastOpenedFolder = Path.GetDirectoryName(path);
                }
            });
    }

    public static void SaveImageOnDisk (string url)
    {
        SaveImagesOnDisk (new string[] { url });
    }

    public static void SaveImagesOnDisk (string[] urls)
    {
        // One URL gets a save dialog prefilled with the file name taken from the URL. Any other
        // count asks only for a target folder and keeps each file's own name.
        if (urls.Length == 1)
        {
            string name = WWWHelper.GetFileNameFromUrl (urls [0]);
            string path = PopFileBrowser.SaveFilePanel(LanguageManager.GetTranslateWord("83_saving"),
                UGlobalParameters.lastOpenedFolder,
                name,
                new ExtFilter("Files", Path.GetExtension(name).TrimStart('.'))
            );
            if (!string.IsNullOrEmpty(path))
            {
                CommonHelper.RunCoroutine(DownloadFileTo(path, urls [0]));
                // The folder is stored as soon as the dialog returns, before the coroutine has
                // downloaded anything.
                UGlobalParameters.lastOpenedFolder = Path.GetDirectoryName(path);
            }
        }
        else
        {
            string path = PopFileBrowser.OpenFolderPanel(LanguageManager.GetTranslateWord("folder.open"), UGlobalParameters.lastOpenedFolder);
            if (!string.IsNullOrEmpty(path))
            {
                CommonHelper.RunCoroutine (DownloadFilesTo (path, urls));
                UGlobalParameters.lastOpenedFolder = path;
            }
        }
    }

    static IEnumerator DownloadFilesTo (string path, string[] urls) {
        UGlobalParameters.Busy = true;

        // With a current render lot, its id becomes a prefix: id 42 and "a.png" give "42_a.png".
        // With no lot, the name stays "a.png".
        string currentRenderLot = MaterialGUI.currentRenderLot == null ? "" : ("" + MaterialGUI.currentRenderLot.id);
        for (int i = 0; i < urls.Length; i++)
        {
            string url = urls[i];
            if (!string.IsNullOrEmpty(url))
            {
                string name = WWWHelper.GetFileNameFromUrl(url);
                string newpath = Path.Combine(path, string.Format ("{0}{1}{2}", currentRenderLot, string.IsNullOrEmpty(currentRenderLot) ? "" : "_", name));
                newpath = newpath.Replace("file://", "");
                int cnt = 1;

                // Existing files are never overwritten. The counter wraps the current name, so if
                // "42_a.png" and "42_a(1).png" both exist, the result is "42_a(1)(2).png".
                while (File.Exists (newpath)) {
                    newpath = Path.Combine (Path.GetDirectoryName (newpath), string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension (newpath), cnt++, Path.GetExtension (newpath)));
                }

                // Empty URLs are skipped but still count toward urls.Length, so the progress steps
                // keep their original indices.
                ProgressBarManager.SetProgressStep(name, i, urls.Length);

                // Each download finishes before the next one starts.
                yield return LoadManager.LoadFile(url, newpath);
            }
        }

        ProgressBarManager.Hide();

        UGlobalParameters.Busy = false;
    }

    static IEnumerator DownloadFileTo(string path, string url)
    {
        UGlobalParameters.Busy = true;
        ProgressBarManager.SetProgressStep(Path.GetFileName(url), 0, 1);
        yield return LoadManager.LoadFile(url, path);
        ProgressBarManager.Hide();
        UGlobalParameters.Busy = false;
    }
}
