/*
 * Sets up file logging before any scene loads, watches Unity's log for errors, and posts bug
 * reports to the server. StartInit runs after assemblies load. It moves the previous log.txt into
 * a Logs folder under a timestamped name, keeps only the newest ten, registers IsImportantError as
 * the Logger's error filter and starts the Logger. Awake stores the instance in handler and
 * subscribes HandleLog, which keeps the latest error with its stack trace and flags it unless it
 * is filtered out. SendBugReport is a static coroutine: it posts a signed form, with log files
 * attached if asked, and reports the result through callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using System.IO;
using System.Text;
using System.Reflection.Emit;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Security.Cryptography.X509Certificates;
using UnityEngine.Rendering.PostProcessing;

public class ErrorManager : MonoBehaviour
{
    /// <summary>
    /// This holds the instance whose Awake ran last.
    /// </summary>
    public static ErrorManager handler;

    public GameObject bugReportWindow;
    public InputField ifMessage;
    public InputField ifEmail;
    public InputField ifPeriod;
    private string message = string.Empty;
    public static string outInfo = string.Empty;
    public static string LogPath { get => logPath; }

    private bool doSendError = false;
    private string lastError = string.Empty;
    /// <summary>
    /// Holds MD5 hashes of error texts already submitted, so an identical error text is submitted
    /// only once.
    /// </summary>
    private List<string> submitedErrors = null;
    private bool submitInProcess = false;
    private static string logPath = "";

    public static void Reset()
    {
        Logger.Stop();
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
    static void StartInit()
    {
        // The path is the OS temp folder, then the company name, then the product name, then
        // log.txt.
        logPath = Path.Combine(Path.GetTempPath(), Application.companyName, LocalPrefs.ProductName, "log.txt");

        try
        {
            if (File.Exists(logPath))
            {
                // Move to another directory log
                string newLogDir = Path.Combine(Path.GetDirectoryName(logPath), "Logs");
                if (!Directory.Exists(newLogDir)) Directory.CreateDirectory(newLogDir);

                // The archive name is built from the old log's last write time, so each run's log
                // gets its own name.
                string newPath = Path.Combine(newLogDir, GetTimedLogFileName(logPath));

                // remove old log
                if (File.Exists(newPath)) File.Delete(newPath);

                File.Move(logPath, newPath);

                // Only the ten newest archived logs are kept.
                RemovePrevLogsOverCount(10, newLogDir);
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarningFormat("Error delete old log path: {0}", ex.Message);
        }

        // The filter is attached before Start, so it applies from the first logged line.
        Logger.OnErrorValid += IsImportantError;
        Logger.Start(logPath);
    }

    /// <summary>
    /// Получить имя файла для сохранение последних логов, с включением даты последней записи лога
    /// </summary>
    private static string GetTimedLogFileName(string filePath)
    {
        FileInfo fi = new FileInfo(filePath);

        // A missing file keeps its plain name. StartInit calls this only after checking that the
        // file exists.
        if (!fi.Exists) return Path.GetFileName(filePath);

        return "log_" + fi.LastWriteTime.ToString("ddMMyy_HHmmss") + ".txt";
    }

    /// <summary>
    /// Очистка предыдущих логов
    /// </summary>
    /// <param name="count">Число оставшихся логов</param>
    /// <param name="directoryPath">Лог директория</param>
    /// <param name="logPattern">Паттерн предыдущиз логов</param>
    private static void RemovePrevLogsOverCount(int count, string directoryPath, string logPattern = "log_*")
    {
        try
        {
            // Files are ordered newest first and the first count are skipped, so with 12 archives
            // and count 10 the two oldest are deleted. A failed delete is reported to the console
            // and does not stop the others.
            var filesToDelet = Directory.GetFiles(directoryPath, logPattern)
                .Select(filePath => new FileInfo(filePath))
                .OrderByDescending(f => f.LastWriteTime)
                .ToList()
                .Skip(count)
                .ToList();

            foreach (var f in filesToDelet)
            {
                try { 
                    f.Delete();
                    Console.WriteLine("File deleted: " + f.Name);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Delete file " + f.Name + " ex: " + ex.Message);
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Then try clear logs ex: " + ex.Message);
        }
    }

    void Awake() {
        handler = this;
        Debug.LogFormat("Temp log path: {0}", logPath);
        Application.logMessageReceived += HandleLog;
        Logger.Start(logPath);
    }

    IEnumerator Start_DISABLED () {
        while (true)
        {
            yield return null;
            if (doSendError)
            {
                if (submitedErrors == null) submitedErrors = new List<string>();

                // Errors are deduplicated by the hash of their full text including the stack
                // trace, so the same message from a different call path counts as new.
                string md5 = CEncrypt.Md5Sum(lastError);

                if (!submitedErrors.Contains(md5))
                {
                    submitedErrors.Add(md5);
                    yield return SubmitSilentError();
                }

                doSendError = false;
            }
        }
    }

    static bool IsImportantError (string err)
    {
        // The listed messages are matched by substring and treated as noise. Anything else counts
        // as important.
        if (err.Contains("<RI.Hid> Failed to create device file:"))
            return false;
        if (err.Contains("FMOD failed to initialize the output device, attempting to initialize the null output"))
            return false;
        if (err.Contains("Coroutine couldn't be started because the the game object"))
            return false;
        if (err.Contains("Desired shader compiler platform"))
            return false;
        if (err.Contains("Material doesn't have a texture propert"))
            return false;
        if (err.Contains("<RI.Hid> Failed to get preparsed data:"))
            return false;
        return true;
    }

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        switch (type)
        {
            case LogType.Error:
            case LogType.Exception:
            case LogType.Assert:
                // Each error overwrites the previous one, so only the most recent error is kept
                // and flagged.
                lastError = string.Format("{0}\n{1}", logString, stackTrace);
                doSendError = IsImportantError(lastError);

                break;
            case LogType.Warning:
            case LogType.Log:
                break;
        }
    }

    public void OnSubmitError()
    {
    }

    public static IEnumerator SendBugReport(string mail, string subject, string message, bool sendLogs = false, Action onSuccess = null, Action onError = null)
    {
        Debug.Log("Start bug reporting...");
        string ts = PostUtility.TimeStamp;
        WWWForm form = new WWWForm();
        form.AddField("message", message);
        form.AddField("email", mail);
        form.AddField("subject", subject);
        form.AddField("ts", ts);
        // The signature is the MD5 of mail, message, subject, timestamp and WWWHelper.SUM
        // concatenated in that order.
        form.AddField("sign", CEncrypt.Md5Sum(mail + message + subject + ts + WWWHelper.SUM));

        if (sendLogs)
        {
            // Each log file is attached only if it can be read. Because fields are named by index,
            // a skipped file leaves a gap, for example file[0] and file[2] only.
            var logFiles = new string[] {
                LogPath,
                Path.Combine(Path.GetDirectoryName(LogPath), "log_prev.txt"),
                Path.Combine(Path.GetDirectoryName(LogPath), "render_log.txt")
                };
            for (int i = 0; i < logFiles.Length; ++i)
            {
                try
                {
                    form.AddBinaryData(string.Format("file[{0}]", i), File.ReadAllBytes(logFiles[i]), Path.GetFileName(logFiles[i]), "text/plain");
                }
                catch (Exception ex)
                {
                    Debug.Log("Then try attach file: " + logFiles[i] + ", ex: " + ex.Message);
                }
            }
        }

        Dictionary<string, string> headers = WWWHelper.GetStandaloneReuesrtHeaders(form.headers);
        System.Collections.Hashtable jObject;
        byte[] data = form.data;
        {
            var www = WWWHelper.GetUWR(WWWHelper.ServerApi + "/api/bugreport", form, headers);
            yield return www.SendWebRequest();
            Debug.Log("On send " + www.url + " bugreport result: " + www.downloadHandler.text + ", error: " + www.error);
            jObject = JSON.JsonDecodeH(www.downloadHandler.text);

            // The report fails if there is a transport error or if the decoded response does not
            // give success as true. Success needs both to pass.
            if (!string.IsNullOrEmpty(www.error) || !CUtility.TryGetBool(jObject, "success"))
            {
                if (onError != null)
                    onError.Invoke();
            }
            else
            {
                if (onSuccess != null) onSuccess.Invoke();
            }
        }

    }

    IEnumerator SubmitSilentError()
    {
        yield break;
    }

    public static string SinceStartupToTimeString() {
        // Seconds are truncated to a whole number: 90061.7 s gives "1 days 01:01:01 ", with a
        // trailing space.
        TimeSpan ts = new TimeSpan(0, 0, (int)Time.realtimeSinceStartup);
        var sb = new StringBuilder();
        if (ts.Days > 0) sb.AppendFormat("{0} days ", ts.Days);
        sb.AppendFormat("{0:00}:{1:00}:{2:00} ", ts.Hours, ts.Minutes, ts.Seconds);
        return sb.ToString();
    }

}
