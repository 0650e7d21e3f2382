/*
 * Static entry point for file and folder dialogs. It forwards every call to one lazily created
 * AFileBrowser, the Crosstales-based wrapper. WriteLog separately appends messages to a log file
 * in the application data folder.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

public static class PopFileBrowser {
    #region Variables

    /// <summary>
    /// Created on first use by PlatformWrapper and reused for every later call.
    /// </summary>
    private static AFileBrowser _platformWrapper = null;

    #endregion

    #region Properties

    private static AFileBrowser PlatformWrapper {
        get {
            if (_platformWrapper == null) {
                _platformWrapper = new CrosstalesFileBrowser();
            }

            return _platformWrapper;
        }
    }
    #endregion

    public static void OpenFilePanelAsync(string title, string directory, ExtFilter filter, Action<string[]> callback, bool multiselect = false) {
        PlatformWrapper.OpenFilePanelAsync(title, directory, filter, callback, multiselect);
    }

    public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtFilter filter, Action<string> callback) {
        PlatformWrapper.SaveFilePanelAsync(title, directory, defaultName, filter, callback);
    }

    public static string SaveFilePanel(string title, string directory, string defaultName, ExtFilter filter) {
        return PlatformWrapper.SaveFilePanel(title, directory, defaultName, filter);
    }

    public static void OpenFolderPanelAsync(string title, string directory, Action<string[]> callback, bool multiselect = false) {
        PlatformWrapper.OpenFolderPanelAsync(title, directory, callback, multiselect);
    }

    public static string OpenFolderPanel(string title, string directory) {
        return PlatformWrapper.OpenFolderPanel(title, directory);
    }

    public static void WriteLog(string mess)
    {
        // Any failure to open or write the log is swallowed, so WriteLog never throws to its
        // caller.
        try
        {
            // OpenOrCreate keeps existing content, and the seek to the end turns each write into
            // an append. FileShare.Read lets others read the file while it is open.
            using (var outputStream = new FileStream(Path.Combine(Application.dataPath, "fb_plugin.log"), FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
            {
                outputStream.Seek(0, SeekOrigin.End);
                using (TextWriter stream = new StreamWriter(outputStream, Encoding.UTF8))
                {
                    // WriteLine plus the extra "\n" leaves a blank line after each message.
                    stream.WriteLine(mess + "\n");
                }
            }
        }
        catch(Exception)
        {
        }
    }
}
