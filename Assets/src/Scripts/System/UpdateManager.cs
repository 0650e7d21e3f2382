/*
 * Runs a self-updater whose progress is saved in LocalPrefs as one hash, holding a status, a
 * target version and a path. The status lets a restart pick up where the last run stopped. The
 * check loop asks the server for an update, waits for a loaded project and enough disk space, then
 * downloads the package to the temp folder. A zip is unzipped on a worker thread; then the user is
 * asked, during inactivity, to install. Installing closes the browser, launches the updater or the
 * downloaded installer, and quits. Any saved status whose file or folder no longer exists is
 * dropped, so the cycle starts over.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class UpdateManager
{
    private enum UpadteStatusEnum { None, NeedUpdate, UpdateDownloaded, UpdateReady }

    /// <summary>
    /// LocalPrefs key of the hash; the next three keys name its fields.
    /// </summary>
    private const string UpdStatusKey = "updateStatus";
    private const string StatusKey = "status";
    private const string VersionKey = "version";
    private const string ValueKey = "value";

    /// <summary>
    /// Each of these statuses stores a path in the value field: the downloaded file, or the folder
    /// it was unzipped into.
    /// </summary>
    private const string UPD_Status_Downloaded_ZIP = "downloaded_zip";
    private const string UPD_Status_ReadyForInstall = "ready_for_install";
    private const string UPD_Status_ReadyForAskInstallNow = "ready_for_ask_install_now";

    /// <summary>
    /// Read only when the cycle starts, so setting it later does not stop a running loop.
    /// </summary>
    public static bool DisableCheckUpdate { get; set; }

    /// <summary>
    /// Loop condition of CheckUpdateCycle. It is cleared when the user picks "install later" and
    /// once installation has started.
    /// </summary>
    private static bool Enabled { get; set; }

    private static string UpdaterPath { get { return Path.Combine(ApplicationPaths.RootPath, "updater.exe"); } }
    /// <summary>
    /// Fires after each request that ends without an error, including the case where the server
    /// reports no update.
    /// </summary>
    public static Action PostUpdateDownload;

    private static System.Threading.CancellationTokenSource cancellationTokenSourceForUnzip;

    /// <summary>
    /// Runs before the first scene loads. It replaces the callback with a no-op and cancels the
    /// token of any earlier unzip.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void Reset()
    {
        PostUpdateDownload = () => { };
        cancellationTokenSourceForUnzip?.Cancel();
    }

    /// <summary>
    /// Runs before BeforeSceneLoad, so an install the user has already confirmed starts before any
    /// scene work. The language is read from prefs because RunUpdateAndQuit passes it to the
    /// updater.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
    static void CheckForUpdateOnStartApp()
    {
        (string status, string version, string value) = GetStatus();
        if (!ValidateStatus(status, value))
        {
            DeleteStatus();
        }
        else if (!string.IsNullOrEmpty(status))
        {
            if (status.Equals(UPD_Status_ReadyForInstall))
            {
                UGlobalParameters.lang = LocalPrefs.GetString("language", "");
                RunUpdateAndQuit(value, version);
            }
        }
    }

    public static void StartCheckUpdateCycle()
    {
        Enabled = true;
        CommonHelper.RunCoroutine(CheckUpdateCycle());
    }

    private static IEnumerator CheckUpdateCycle()
    {
        if (DisableCheckUpdate) yield break;

        while (Enabled)
        {
            (string status, string version, string value) = GetStatus();
            // Nulling the locals lets the same pass fall into the request branch after a stale
            // status is dropped.
            if (!ValidateStatus(status, value))
            {
                DeleteStatus();
                status = null;
                version = null;
                value = null;
            }

            if (string.IsNullOrEmpty(status))
            {
                string updateError = null;
                yield return RequestForUpdateAndDownload(null, (err) => updateError = err);
                if (string.IsNullOrEmpty(updateError))
                {
                    PostUpdateDownload?.Invoke();
                }
                else if (updateError.Contains("not enough disk space"))
                {
                    bool waitForAsk = true;
                    ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys(
                              _captionKey: "warning",
                              _descriptionKey: "not enough disk space to update",
                              _confirmKey: "ok",
                              _cancelKey: null,
                              _confirm: () => { waitForAsk = false; },
                              _cancel: () => { waitForAsk = false; });

                    // Blocks the loop until the warning balloon is dismissed, so the next retry
                    // comes after the user has seen it.
                    while (waitForAsk)
                    {
                        yield return null;
                    }
                }

                // Sixty seconds pass between checks, whatever the outcome of the last one.
                yield return new WaitForSeconds(60);
            }
            else if (status.Equals(UPD_Status_Downloaded_ZIP))
            {
                // Each branch below runs one step. The next pass then re-reads the status, so any
                // status that step saved moves the cycle forward.
                yield return UnzipUpdate(value, version);
            }
            else if (status.Equals(UPD_Status_ReadyForAskInstallNow))
            {
                // If the user declines, the loop ends; but the status may already be
                // ready_for_install, and the startup hook then installs on the next launch.
                yield return AskForUpdateNow(value, version);
            }
            else if (status.Equals(UPD_Status_ReadyForInstall))
            {
                yield return StartInstallUpdate(value, version);
                Enabled = false;
            }
        }
    }

    /// <summary>
    /// Every field is null when the hash is absent, which the cycle treats as "no update in
    /// progress".
    /// </summary>
    private static (string status, string version, string value) GetStatus()
    {
        var hash = LocalPrefs.GetHash(UpdStatusKey);
        var status = hash != null ? CUtility.TryGetString(hash, StatusKey) : null;
        var version = hash != null ? CUtility.TryGetString(hash, VersionKey) : null;
        var value = hash != null ? CUtility.TryGetString(hash, ValueKey) : null;
        Debug.Log("CheckUpdate: GetStatus: " + status + ", ver: " + version + ", val: '" + value + "'");
        return (status, version, value);
    }

    /// <summary>
    /// The whole hash is replaced and saved at once, so the three fields always change together and
    /// persist across a quit.
    /// </summary>
    private static void SetStatus(string status, string version, string val)
    {
        Debug.Log("CheckUpdate: SetStatus: " + status + ", ver: " + version + ", val: '" + val + "'");
        var hash = new Hashtable();
        CUtility.TrySetValue(hash, StatusKey, status);
        CUtility.TrySetValue(hash, VersionKey, version);
        CUtility.TrySetValue(hash, ValueKey, val);
        LocalPrefs.SetHash(UpdStatusKey, hash);
        LocalPrefs.Save();
    }

    /// <summary>
    /// Only the three path-bearing statuses are checked. A download leaves a file and an unzip
    /// leaves a folder, so either counts. Any other status, null included, passes.
    /// </summary>
    private static bool ValidateStatus(string status, string val)
    {
        if (status == UPD_Status_ReadyForInstall || status == UPD_Status_ReadyForAskInstallNow || status == UPD_Status_Downloaded_ZIP)
        {
            Debug.Log($"CheckUpdate: Validate satus: {status} by val: {val} : {File.Exists(val)} || {Directory.Exists(val)}");
            return File.Exists(val) || Directory.Exists(val);
        }
        return true;
    }

    private static void DeleteStatus()
    {
        Debug.Log("CheckUpdate: Delete satus");
        LocalPrefs.DeleteKey(UpdStatusKey);
        LocalPrefs.Save();
    }

    /// <summary>
    /// The folder takes the zip's name without its extension, for example Updates/App_1.2.zip
    /// unzips into Updates/App_1.2.
    /// </summary>
    private static IEnumerator UnzipUpdate(string zipFilePath, string newVersion)
    {
        string outputFolder = Path.Combine(Path.GetDirectoryName(zipFilePath), Path.GetFileNameWithoutExtension(zipFilePath));
        if (!Directory.Exists(outputFolder))
            Directory.CreateDirectory(outputFolder);

        // Kept in a static field so Reset can cancel an extraction still running.
        cancellationTokenSourceForUnzip = new System.Threading.CancellationTokenSource();
        var zip = new Unzipper(zipFilePath, outputFolder, cancellationTokenSourceForUnzip.Token);
        yield return zip.UnzipIE();

        if (!zip.IsError)
        { 
            SetStatus(UPD_Status_ReadyForAskInstallNow, newVersion, outputFolder);
        }
        else
        {
            // After a failed unzip, the saved status still points at the deleted zip. The next
            // pass therefore fails validation, drops the status and downloads again.
            DeleteZipFile(zipFilePath, outputFolder);
        }
    }

    /// <summary>
    /// Errors are only logged. If deleting the file throws, the folder is left in place.
    /// </summary>
    private static void DeleteZipFile(string zipFile, string outputFolder)
    {
        try
        {
            File.Delete(zipFile);
            Directory.Delete(outputFolder, true);
        }
        catch (System.Exception ex)
        {
            Debug.Log($"Then delete zip: {zipFile} asn output folder: {outputFolder}, ex: {ex.Message}");
        }
    }

    /// <summary>
    /// Extracts a zip on the thread pool and exposes flags that a coroutine polls. IsError is set
    /// before IsDone, so a caller that sees IsDone also sees the outcome.
    /// </summary>
    public class Unzipper
    {
        public bool IsDone { get; private set; }
        public bool IsError { get; private set; }

        private string _zipPath;
        private string _outputFolder;
        private System.Threading.CancellationToken _cancellationToken;

        public Unzipper(string zipPath, string outputFolder, System.Threading.CancellationToken cancellationToken = default)
        {
            this._zipPath = zipPath;
            this._outputFolder = outputFolder;
            this._cancellationToken = cancellationToken;
        }

        public IEnumerator UnzipIE()
        {
            Unzip();
            yield return new WaitUntil(() => IsDone);
        }

        /// <summary>
        /// The async void wrapper starts the work and returns at once; UnzipIE then waits on
        /// IsDone.
        /// </summary>
        private async void Unzip()
        {
            await System.Threading.Tasks.Task.Run(() => Unzip(_zipPath, _outputFolder, _cancellationToken));
        }

        /// <summary>
        /// Every exception is caught here, so IsDone is set on both success and failure and the
        /// waiting coroutine always ends.
        /// </summary>
        private async System.Threading.Tasks.Task Unzip(string zipPath, string outputFolder, System.Threading.CancellationToken cancellationToken = default)
        {
            try
            {
                await ZipExtractor.ExtractZipAsync(zipPath, outputFolder, true, cancellationToken);
                IsDone = true;
            }
            catch (System.Exception ex)
            {
                Debug.Log($"Unzip {zipPath}, ex: {ex.Message}");
                IsError = true;
                IsDone = true;
            }
        }
    }

    /// <summary>
    /// The server reports an update as success=false with an errorText containing "outdated". A
    /// success=true reply ends the coroutine without calling either callback.
    /// </summary>
    private static IEnumerator RequestForUpdateAndDownload(Action updateCallback = null, Action<string> errorCallback = null)
    {
        // Asks for the "update" package when updater.exe is present in the root folder, and for
        // "windows" otherwise.
        var url = $"https://standalone.{WWWHelper.urlServer}/api/editorCheckUpdate?version={Application.version}&file={(File.Exists(UpdaterPath) ? "update" : "windows")}&lang={UGlobalParameters.lang}";
        UnityWebRequest www = WWWHelper.GetUWR(url, null, null);
        www.SetRequestHeader("User-Agent", WWWHelper.UserAgent);
        // The retry helper hands back the request it finished with, which replaces www before the
        // result is read.
        yield return WWWHelper.ThreeTriesWebRequest(www, (wr) => www = wr);

        if (!string.IsNullOrEmpty(www.error) || www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogErrorFormat("On request {0} error {1} ", www.url, www.error);
            yield break;
        }

        Debug.LogFormat("On request {0} response is {1}", www.url, www.downloadHandler.text);
        var json = JSON.JsonDecodeH(www.downloadHandler.text);
        if (json == null)
        {
            Debug.LogWarning("Error check update: response is NULL!");
            yield break;
        }

        var success = (bool)CUtility.TryGetValue(json, "success", false);
        if (!success)
        {
            var error = (string)CUtility.TryGetValue(json, "errorText", string.Empty);
            if (error.Contains("outdated"))
            {
                var data = (Hashtable)CUtility.TryGetValue(json, "data", null);
                string updFile = string.Empty;
                string newVersion = string.Empty;
                if (data != null)
                {
                    updFile = CUtility.TryGetString(data, "updFile", string.Empty);
                    newVersion = CUtility.TryGetString(data, "lastVersion", string.Empty);
                }

                Debug.Log("Need update. Wait for project.");
                
                // The download waits, polling every five seconds, until a project exists and its
                // scene has loaded.
                while (ProjectsManager.CurrentProject == null || !ProjectsManager.CurrentProject.SceneLoaded)
                {
                    yield return new WaitForSeconds(5);
                }

                long freeSpace = 0;
                // Bytes become whole megabytes, for example 3,221,225,472 bytes gives 3072 MB. If
                // the drive cannot be read, the value stays 0 and counts as too little space.
                yield return GetFreeSpaceCoroutine(Path.GetPathRoot(ApplicationPaths.AppPath), (fs) => freeSpace = fs / 1024 / 1024);
                Debug.Log(string.Format("Available free Space: {0} MB", freeSpace));
                // Below 3000 MB the update is refused with the message the cycle looks for.
                if (freeSpace < 3000)
                {
                    errorCallback?.Invoke("not enough disk space to update");
                    yield break;
                }

                Debug.Log("Wait done, start download...");
                updateCallback?.Invoke();
                string errorUpdate = null;
                yield return DownloadUpdate(updFile, newVersion, (err) => errorUpdate = err);
                if (!string.IsNullOrEmpty(errorUpdate))
                {
                    errorCallback?.Invoke(errorUpdate);
                }
            }
            else
            {
                Debug.LogFormat("On check update error: {0}", error);
            }
            yield break;
        }
        yield return null;
    }

    /// <summary>
    /// The file is held in memory in full and only then written to the temp Updates folder.
    /// </summary>
    private static IEnumerator DownloadUpdate(string updFile, string newVersion, System.Action<string> errorCallback)
    {
        AnalyticsManager.CustomEvent("standalone", "update", Application.version, newVersion);
        if (string.IsNullOrEmpty(updFile))
        {
            errorCallback?.Invoke("updFile is NULL!");
            Debug.LogWarning("updFile is NULL!");
            yield break;
        }

        UnityWebRequest updWWW = WWWHelper.GetUWR(updFile, null, null);
        Debug.Log("Start download update from " + updWWW.url);
        yield return updWWW.SendWebRequest();

        if (!string.IsNullOrEmpty(updWWW.error) || updWWW.downloadedBytes <= 0 || updWWW.downloadHandler.data == null || updWWW.downloadHandler.data.Length == 0)
        {
            // An empty body with no error text passes a null or empty message, which the cycle
            // treats as no error.
            errorCallback?.Invoke(updWWW.error);
            Debug.LogWarning($"Download update file error: {updWWW.error}, {updWWW.downloadedBytes} bytes downloaded, data: {updWWW.downloadHandler.data}");
            yield break;
        }

        var filePath = Path.Combine(Path.GetTempPath(), "Updates");
        if (!Directory.Exists(filePath))
            Directory.CreateDirectory(filePath);

        // Dropping the query lets the extension come from the path, for example App.zip?x=1 gives
        // .zip. A product name "My App" at 2.0 then gives My_App_2.0.zip.
        var queryPoint = updFile.IndexOf('?');
        if (queryPoint > 0) updFile = updFile.Substring(0, queryPoint);
        filePath = Path.Combine(filePath, (Application.productName.Replace(" ", "_") + "_" + newVersion + Path.GetExtension(updFile)));
        Debug.Log("Try save to " + filePath);
        try
        {
            File.WriteAllBytes(filePath, updWWW.downloadHandler.data);
            // The test looks at the whole path. Any path containing ".zip" is routed through
            // unzipping; any other file is treated as a runnable installer.
            if (filePath.Contains(".zip"))
            {
                SetStatus(UPD_Status_Downloaded_ZIP, newVersion, filePath);
            }
            else
            {
                SetStatus(UPD_Status_ReadyForAskInstallNow, newVersion, filePath);
            }
        }
        catch (Exception ex)
        {
            errorCallback?.Invoke(ex.Message);
            Debug.Log($"On save update file to '{filePath}', ex: {ex.Message}");
            yield break;
        }
    }

    private static IEnumerator AskForUpdateNow(string updFilePath, string newVersion)
    {
        // The question is asked only while UserActivityManager reports no activity.
        while (UserActivityManager.UserActivity)
        {
            yield return null;
        }

        bool doUpdate = false;
        bool waitForAsk = true;
        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys(
                      _captionKey: "warning",
                      _descriptionKey: "install update now",
                      _confirmKey: "install and reboot",
                      _cancelKey: "install later",
                      _confirm: () => { waitForAsk = false; doUpdate = true; },
                      _cancel: () => { waitForAsk = false; });

        while (waitForAsk)
        {
            yield return null;
        }

        if (!doUpdate)
        {
            Enabled = false;
        }

        // The status advances even when the user declines, so the install happens either now or on
        // the next launch.
        if (CheckUpdFile(updFilePath))
        {
            SetStatus(UPD_Status_ReadyForInstall, newVersion, updFilePath);            
        }
    }

    /// <summary>
    /// Reads the free space with DriveInfo on the thread pool and polls until it finishes.
    /// Exceptions are caught inside the task, so it completes successfully and the callback gets 0
    /// on failure.
    /// </summary>
    public static IEnumerator GetFreeSpaceCoroutine(string drivePath, System.Action<long> onCompleted)
    {
        long freeSpace = 0;
        var task = System.Threading.Tasks.Task.Run(() =>
        {
            try
            {
                System.IO.DriveInfo drive = new System.IO.DriveInfo(drivePath);
                freeSpace = drive.AvailableFreeSpace;
            }
            catch (System.Exception ex)
            {
                Debug.Log($"Then get free disk space, ex: {ex.Message}");
            }
        });

        while (!task.IsCompleted)
        {
            yield return null; // Эта задача будет выполняться в фоновом режиме асинхронно
        }

        if (task.IsCompletedSuccessfully)
        {
            onCompleted?.Invoke(freeSpace);  // Возвращаем результат на основной поток Unity
        }
    }

    /// <summary>
    /// Shutdown runs in order: mark the app busy, run the UI's quit preparation, then wait for the
    /// browser to quit. The process is launched only after one more frame.
    /// </summary>
    private static IEnumerator StartInstallUpdate(string updFilePath, string newVersion)
    {
        Debug.Log("StartInstallUpdate 1");
        if (!CheckUpdFile(updFilePath))
        {
            yield break;
        }
        Debug.Log("StartInstallUpdate 2");
        
        UGlobalParameters.Busy = true;
        yield return GLobalUI.PrepareForQuit();
        Debug.Log("StartInstallUpdate 3");
        bool end = false;
        CommonHelper.RunCoroutine(BrowserAPI.MainBrowser.QuitBrowser(), () => end = true);
        while (!end)
        {
            yield return null;
        }

        Debug.Log("StartInstallUpdate 4");

        yield return null;

        RunUpdateAndQuit(updFilePath, newVersion);
        Debug.Log("StartInstallUpdate 5");
        UGlobalParameters.Busy = false;
    }

    /// <summary>
    /// A folder counts as a valid unzipped update; a file counts only if it exists and is longer
    /// than zero bytes.
    /// </summary>
    private static bool CheckUpdFile(string updFilePath)
    {
        if (Directory.Exists(updFilePath))
        {
            return true;
        }

        var fileInfo = new FileInfo(updFilePath);
        Debug.Log($"On check update file {updFilePath}, exists: {fileInfo.Exists}, size: {(fileInfo.Exists ? fileInfo.Length : 0)} bytes");
        if (!fileInfo.Exists || fileInfo.Length <= 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Stripping double quotes keeps a value from closing its quoted argument early, for example
    /// 1.2"x becomes 1.2x.
    /// </summary>
    private static string ArgValue(string value)
    {
        return value?.Replace("\"", string.Empty);
    }

    private static void RunUpdateAndQuit(string updFilePath, string updVersion)
    {
        // The status is deleted before launching, so a failed launch does not rerun at every
        // startup.
        DeleteStatus();

        if (Directory.Exists(updFilePath)) //Если была разархивирована
        {
            // The updater log is written next to the application's error log.
            string updaterLogPath = Path.Combine(Path.GetDirectoryName(ErrorManager.LogPath), "updater_log.txt"); 
            System.Diagnostics.Process updProcess = new System.Diagnostics.Process();
            try
            {
                updProcess.EnableRaisingEvents = false;

                updProcess.StartInfo.FileName = UpdaterPath;

                StringBuilder args = new StringBuilder();
                args.Append("-updateDir \"" + ArgValue(updFilePath) + "\"");
                args.Append(" -appDir \"" + ApplicationPaths.RootPath + "\"");
                args.Append(" -logFile \"" + updaterLogPath + "\"");
                args.Append(" -appVersion \"" + ArgValue(updVersion) + "\"");
                args.Append(" -appName \"" + CApplication.GetLocalizedProductNameWithSufix(UGlobalParameters.lang) + "\"");
                args.Append(" -altappName \"" + CApplication.GetLocalizedProductNameWithSufix("en") + "\"");
                args.Append(" -afterRunApp \"" + ApplicationPaths.AppPath + "\"");
                // The relaunched app receives -popupwindow, plus -usetestserver when the test
                // server is in use, as one quoted argument.
                args.Append(" -afterRunAppArguments \"-popupwindow" + (WWWHelper.useTestServer ? " -usetestserver" : "") + "\"");
                args.Append(" -lang " + UGlobalParameters.lang);

                updProcess.StartInfo.Arguments = args.ToString();

                Debug.LogFormat("Run update {0} {1}", updProcess.StartInfo.FileName, string.Join(' ', updProcess.StartInfo.Arguments));
                updProcess.Start();
            System.Threading.Thread.Sleep(1); //чтобы updater успел запуститься до закрытия приложения (чтобы не создавать для updater'а окно и отображать его в таскбаре)
                    return;
            }
            catch (System.Exception ex)
            {
                Debug.LogFormat("Error run updater: {0}", ex.ToString());
                return;
            }
            finally
            {
                // The finally block sets allowQuit and quits after a successful start and after a
                // failed one alike.
                GLobalUI.allowQuit = true;
                CApplication.Quit();
            }
        }
        else
        {
			System.Diagnostics.Process updProcess = new System.Diagnostics.Process();
            try
            {
                updProcess.EnableRaisingEvents = false;
                // A downloaded file that was not unzipped is started directly as the installer.
                updProcess.StartInfo.FileName = updFilePath;

                Debug.LogFormat("Run update {0}", updProcess.StartInfo.FileName);
                updProcess.Start();
                System.Threading.Thread.Sleep(1); //чтобы updater успел запуститься до закрытия приложения (чтобы не создавать для updater'а окно и отображать его в таскбаре)
                GLobalUI.allowQuit = true;
                CApplication.Quit();
            }
            catch (System.Exception ex)
            {
                Debug.LogFormat("Error run updater: {0}", ex.ToString());
                // Here a failed start leaves the app running, and the status is already deleted,
                // so the next cycle checks the server again.
                return;
            }
        }
    }
}
