/*
 * Converts the project model between an FSFlat and bytes in protobuf binary, XML or JSON, keeps
 * per-user backup copies of projects in a local temp folder, and sends projects, files and error
 * reports to the server from UnityWebRequest coroutines. Serialization falls back to JSON when the
 * chosen format fails, and deserialization works out the format from the data itself instead of
 * relying on the caller. The upload helpers form a chain of SendBinaryToServer overloads. Each one
 * adds form fields, starts the next through CommonHelper.RunCoroutine and then waits frame by
 * frame for it to finish. The static FileFormat is shared by ProjectToBytes and the one-argument
 * DeserializeProject.
 */
using MainScene;
using ProtoBaseData;
using ProtoBuf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using Newtonsoft.Json;

public class ProjectSaverStatic
{
    /// <summary>
    /// Default format for ProjectToBytes and the one-argument DeserializeProject. Reset puts it
    /// back to XML.
    /// </summary>
    public static ProjectFileFormat FileFormat = ProjectFileFormat.XML;
    public static int loadedProjectType = 0;
    public static string tempLoadedValue = "";

    public static byte[] ProjectToBytes()
    {
        // Takes the current flat from ProjectsManager, converts it with SerializeToFS(false) and
        // serializes it in the shared FileFormat, so a failed write still falls back to JSON.
        return SerializeProject(ProjectsManager.CurrentFlat.SerializeToFS(false), FileFormat);
    }

    /// <summary>
    /// Runs before the first scene loads in each play session, so a format chosen in an earlier
    /// session does not carry over when static fields survive between sessions.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Reset()
    {
        FileFormat = ProjectFileFormat.XML;
    }

    public static void SerializeProjectAsync(FSFlat conf, ProjectFileFormat format, Action<byte[]> callback)
    {
        // The callback runs on the new background thread, not on Unity's main thread, so it must
        // not touch scene objects directly.
        new Thread(delegate () { callback(SerializeProject(conf, format)); }).Start();
    }

    public static byte[] SerializeProject(FSFlat conf, ProjectFileFormat format)
    {
        // A null flat yields null here, and the JSON fallback below is not attempted.
        if (conf == null)
            return null;

        Stopwatch sw = new Stopwatch();
        sw.Start();
        Debug.LogFormat("Serialize project to {0} format", format);
        byte[] result = null;

        try
        {
            // Binary goes through protobuf-net on the PFlat form. XML also uses the PFlat form,
            // but JSON encodes the hashtable form from GetHFlat.
            if (format == ProjectFileFormat.Binary)
            {
                CommonFlatConf config = conf.GetPFlat();
                MemoryStream stream = new MemoryStream();
                Serializer.Serialize(stream, config);
                byte[] bts = new byte[stream.Length];
                bts = stream.ToArray();
                stream.Close();

                result = bts;
            }
            else if (format == ProjectFileFormat.XML)
            {
                result = XmlParser.SerializeObjectToBytes(conf.GetPFlat());
            }
            else if (format == ProjectFileFormat.JSON)
            {
                string serialized = JSON.JsonEncodeH(conf.GetHFlat(), true);
                result = System.Text.Encoding.UTF8.GetBytes(serialized);
            }
        }
        catch (Exception e)
        {
            // A failure in binary or XML is only a warning, because the JSON retry below follows.
            // A JSON failure is final, so it is logged as an error with its stack trace.
            if (format != ProjectFileFormat.JSON)
                Debug.LogWarningFormat("Serialize project error: {0}\nTry save in JSON.", e.Message);
            else
                Debug.LogErrorFormat("Serialize project error: {0}\n{1}", e.Message, e.StackTrace);
        }

        sw.Stop();

        // Any null result from a non-JSON format, whether from an exception or from an unmatched
        // format value, is retried once as JSON. The recursion stops there because the JSON call
        // never takes this branch again.
        if (result == null && format != ProjectFileFormat.JSON)
            return SerializeProject(conf, ProjectFileFormat.JSON);

        return result;
    }


    public static void DeserializeProjectAsync(byte[] bytes, ProjectFileFormat format, Action<FSFlat> callback)
    {
        // As with SerializeProjectAsync, the callback runs on the worker thread. It gets null if
        // deserialization failed.
        new Thread(delegate () { callback(DeserializeProject(bytes, format)); }).Start();
    }


    public static FSFlat DeserializeProject(byte[] bytes)
    {
        return DeserializeProject(bytes, FileFormat);
    }
    public static FSFlat DeserializeProject(byte[] bytes, ProjectFileFormat format)
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();
        FSFlat result = null;

        try
        {
            using (MemoryStream ms = new MemoryStream(bytes))
            using (TextReader tr = new StreamReader(ms, System.Text.Encoding.UTF8))
            {
                // Reads up to 101 lines until one is not empty, so leading blank lines do not hide
                // an XML declaration or an opening brace.
                string first = tr.ReadLine();
                for (int i = 0; i < 100; i++)
                {
                    if (!string.IsNullOrEmpty(first))
                        break;
                    first = tr.ReadLine();
                }

                // The detected format overrides the format argument. Text containing "<?xml" is
                // XML, a line starting with "{" is JSON, and anything else, including an empty
                // first line, is treated as protobuf binary.
                if (first.Contains("<?xml"))
                    format = ProjectFileFormat.XML;
                else if (first.StartsWith("{"))
                    format = ProjectFileFormat.JSON;
                else
                    format = ProjectFileFormat.Binary;
            }
        }
        catch (Exception e)
        {
            // If the reader returns null, for example on empty input, the Contains call throws and
            // lands here. In that case the format argument passed by the caller is kept.
            Debug.LogFormat("Detect format error: {0}\n{1}", e.Message, e.StackTrace);
        }

        Debug.LogFormat("Deserialize project from {0} format", format);
        try
        {
            if (format == ProjectFileFormat.Binary)
            {
                Stream stream = new MemoryStream(bytes);
                CommonFlatConf data = Serializer.Deserialize<CommonFlatConf>(stream);
                stream.Close();
                // Each branch wraps the decoded data in a new FSFlat. On any exception result
                // stays null and the error is logged below.
                result = new FSFlat(data);
            }
            else if (format == ProjectFileFormat.XML)
            {
                result = new FSFlat(XmlParser.DeserializeObjectFromBytes(bytes, typeof(CommonFlatConf)) as CommonFlatConf);
            }
            else if (format == ProjectFileFormat.JSON)
            {
                result = new FSFlat(JSON.JsonDecodeH(System.Text.Encoding.UTF8.GetString(bytes)));
            }
        }
        catch (Exception e)
        {
            Debug.LogErrorFormat("Deserialize project error: {0}\n{1}", e.Message, e.StackTrace);
        }

        sw.Stop();
        Debug.LogFormat("Deserialize project took {0}ms", sw.ElapsedMilliseconds);

        return result;
    }

    public static void ShowBaloonCreateRenderLate(Hashtable atr, string text)
    {
        // Confirmation balloon with translated yes and no labels. One action does nothing; the
        // other opens the url found in the "data" hashtable of atr.
        ConfirmBaloonGUI.handler.CreateConfirmationBaloon(string.Empty, text,
              LanguageManager.GetTranslateWord("217_yes"),
              LanguageManager.GetTranslateWord("218_no"),
              delegate () { },
              delegate () { Application.OpenURL((string)((Hashtable)atr["data"])["url"]); }, true, true);
    }

    #region Local Projects
    /// <summary>
    /// Per-user application data folder joined with the product name and "Temp". It is computed
    /// once when the class is first used.
    /// </summary>
    static string tempFolderPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), Application.productName, "Temp");

    public static bool localItemSet = false;
    public static bool localItemGot = false;
    public static bool localItemRemoved = false;

    public static void RemoveTemporaryProjectBackup(string projectId)
    {
        // If the temp folder does not exist there is nothing to delete. Delete errors are logged
        // and never thrown to the caller.
        if (!Directory.Exists(tempFolderPath))
            return;
        try
        {
            if (File.Exists(filePath(projectId)))
            {
                File.Delete(filePath(projectId));
            }
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("Delete temporary save file error: {0}", e.Message));
        }
    }

    public static void AddTemporaryProjectBackup(string projectId, byte[] bts, bool showDialog = true)
    {
        // The write goes to filePath(projectId). Errors are logged inside SaveProjectToTemp and do
        // not stop the dialog.
        SaveProjectToTemp(bts, "project_" + projectId, projectId);
        if (showDialog)
        {
            // Global UI is switched off while the balloon is open. Both balloon callbacks switch
            // it back on, so either answer restores it.
            GLobalUI.enableGlobalUI = false;
            ConfirmBaloonGUI.handler.CreateConfirmationBaloon(string.Empty, LanguageManager.GetTranslateWord("193_save_to_local"),
                delegate ()
               {
                   GLobalUI.enableGlobalUI = true;
               },
                delegate ()
                {
                    GLobalUI.enableGlobalUI = true;
                }, true);
        }
    }

    static string filePath(string projectId)
    {
        // Backup path combines the current user id and the project id. For example, user 42 and
        // project 7 give ".../Temp/42_7.u3d", so the same project keeps separate backups for each
        // user.
        return string.Format("{0}{1}{2}_{3}.u3d", tempFolderPath, Path.DirectorySeparatorChar, UGlobalParameters.CurrentUser.Id, projectId);
    }

    static void SaveProjectToTemp(byte[] bts, string pName, string projectId)
    {
        try
        {
            // The folder is created on first save. A later write to the same project overwrites
            // the previous backup.
            if (!Directory.Exists(tempFolderPath))
            {
                Directory.CreateDirectory(tempFolderPath);
            }

            File.WriteAllBytes(filePath(projectId), bts);
        }
        catch (Exception e)
        {
            Debug.LogError("Error save project to local temp: " + e.Message);
        }
    }

    public static bool HasTemporaryProject(string projectId)
    {
        return File.Exists(filePath(projectId));
    }

    public static bool TryGetTemporaryProject(string projectId, out byte[] bts, out long modifiedTime)
    {
        try
        {
            if (File.Exists(filePath(projectId)))
            {
                bts = File.ReadAllBytes(filePath(projectId));
                var i = new FileInfo(filePath(projectId));
                // Converts the UTC last-write time to whole seconds since 1970-01-01. For example,
                // a write at 00:01:40 UTC on that day gives 100.
                modifiedTime = (i.LastWriteTimeUtc.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerSecond;
                return true;
            }
        }
        catch (Exception)
        { }
        // Reached when the file is missing or reading it failed. The exception is swallowed, and
        // callers get false with null bytes and 0 time.
        bts = null;
        modifiedTime = 0;

        return false;
    }

    #endregion
    public static bool ShowAuthForm()
    {
        return false;
    }

    /// <summary>
    /// Отправка ошибки .
    /// </summary>
    public static IEnumerator SendErrorRequest(string msg)
    {
        Debug.Log("Start sendMsg...");

        // The message is wrapped in JSON together with the project and user ids, and that JSON
        // text replaces msg before it is signed.
        Hashtable currentData = new Hashtable();
        currentData.Add("msg", msg);
        currentData.Add("projectId", UGlobalParameters.ProjectId);
        currentData.Add("userId", UGlobalParameters.CurrentUser.Id);
        msg = JSON.JsonEncodeH(currentData, true);

        string timestamp = PostUtility.TimeStamp;

        WWWForm wForm = new WWWForm();
        wForm.AddField("data", msg);
        wForm.AddField("ts", timestamp);
        // The signature is the MD5 of the JSON payload, the timestamp and WWWHelper.SUM, all
        // concatenated in that order.
        wForm.AddField("sign", CEncrypt.Md5Sum(msg + timestamp + WWWHelper.SUM));
        UnityWebRequest www;
        // Standalone clients need the full ServerApi address and extra headers. Other run types
        // send a path relative to the host.
        if (UGlobalParameters.TypeOfRun == TypeWork.StandaloneClient)
        {
            var headers = WWWHelper.GetStandaloneReuesrtHeaders(wForm.headers);
            www = WWWHelper.GetUWR(WWWHelper.ServerApi + "/api/unitylog", wForm, headers);
        }
        else
        {
            www = WWWHelper.GetUWR("/api/unitylog", wForm);
        }
        yield return www.SendWebRequest();
        Debug.Log(string.Format("On sendMsg res: {0}, error: {1}", www.downloadHandler.text, www.error));
    }

    /// <summary>
    /// Отправка файла на диск пользователя.
    /// </summary>
    public static IEnumerator SendFileToUserDrive(string name, string msg, byte[] buff, ProgressBarItem pi, Action OnDone)
    {
        Debug.Log("Start sendFile...");

        WWWForm wForm = new WWWForm();

        wForm.AddField("name", name);
        wForm.AddField("id", UGlobalParameters.ProjectId);            
        WWWHelper.AddCommonPartToRequest(wForm);
        wForm.AddBinaryData("file", buff); 

        UnityWebRequest www = WWWHelper.GetUWR(WWWHelper.ServerApi + "/projects/sendFile", wForm, WWWHelper.GetStandaloneReuesrtHeaders(wForm.headers));
        www.SendWebRequest();

        while (!www.isDone)
        {
            // Shows upload progress as a percentage from 0 to 100.
            pi.progress = www.uploadProgress * 100;
            yield return null;
        }

        Debug.Log(string.Format("On sendFile res: {0}, error: {1}", www.downloadHandler.text, www.error));

        // OnDone runs before the error check, so it fires on failure as well as on success.
        if (OnDone != null)
            OnDone();

        if (!string.IsNullOrEmpty(www.error))
            yield break;

        // Only a decoded response with success set opens its url. A request error ends the
        // coroutine before this point.
        UploadFileResponce response = JSON.JsonDecode(www.downloadHandler.text, typeof(UploadFileResponce)) as UploadFileResponce;
        if (response != null && response.success)
            Application.OpenURL(response.url);
        else
            Debug.LogWarning("Upload file response is NULL!");
    }

    /// <summary>
    ///  Отправляет бинарные файлы на сервер. 
    /// </summary>
    public static IEnumerator SendBinaryToServer(byte[] buff, string action, ProgressBarItem pi, WWWCallback callbackDone)
    {
        WWWForm wForm = new WWWForm();
        wForm.AddBinaryData("file", buff);
        wForm.AddField("action", action);
        // The flag is cleared by the completion callback of RunCoroutine. The loop then waits one
        // frame at a time, so this coroutine ends only after the upload has finished.
        bool wait = true;

        // Флаг ждет завершения POST-запроса
        CommonHelper.RunCoroutine(SendBinaryToServer(wForm, pi, callbackDone), 
            () => { wait = false; });

        while (wait)
            yield return null;
    }

    public static IEnumerator SendBinaryToServer(string url, byte[] buff, ProgressBarItem pi, WWWCallback callbackDone)
    {
        WWWForm wForm = new WWWForm();
        wForm.AddBinaryData("file", buff);

        // A ProjectId of "0" adds no id field.
        if (UGlobalParameters.ProjectId != "0")
            wForm.AddField("id", UGlobalParameters.ProjectId);

        // This overload adds the common request fields itself and then goes straight to the url
        // overload. The action overload instead reaches them through the WWWForm overload.
        WWWHelper.AddCommonPartToRequest(wForm);

        bool wait = true;
        CommonHelper.RunCoroutine(SendBinaryToServer(url, wForm, pi, callbackDone),
            () => { wait = false; });

        while (wait)
            yield return null;
    }

    public static IEnumerator SendBinaryToServer(WWWForm wForm, ProgressBarItem pi, WWWCallback callbackDone)
    {
        // The project name is always added. The project id is left out when it is "0". The request
        // goes to UGlobalParameters.serverUrl.
        wForm.AddField("name", UGlobalParameters.ProjectName);

        if (UGlobalParameters.ProjectId != "0")
            wForm.AddField("projectId", UGlobalParameters.ProjectId);

        WWWHelper.AddCommonPartToRequest(wForm);

        bool wait = true;
        CommonHelper.RunCoroutine(SendBinaryToServer(UGlobalParameters.serverUrl, wForm, pi, callbackDone),
            () => { wait = false; });

        while (wait)
            yield return null;
    }

    public static IEnumerator SendBinaryToServer(string url, WWWForm wForm, ProgressBarItem pi, WWWCallback callbackDone)
    {
        // Progress continues from its current value up to 100. For example, a start of 40 gives a
        // delta of 60, so half the upload shows 70.
        float delta = 100 - pi.progress;
        float start = pi.progress;
        // Image size fields are sent only when they are non-zero.
        if (pi.imgWidth != 0) wForm.AddField("w", pi.imgWidth);
        if (pi.imgHeight != 0) wForm.AddField("h", pi.imgHeight);

        UnityWebRequest www;
        if (UGlobalParameters.TypeOfRun == TypeWork.StandaloneClient)
        {
            var headers = WWWHelper.GetStandaloneReuesrtHeaders(wForm.headers);
            www = WWWHelper.GetUWR(WWWHelper.ServerApi + url, wForm, headers);
            Debug.Log("Try save to: " + www.url);
            // On the standalone path the request is awaited as a whole, so pi.progress is not
            // updated during the upload.
            yield return www.SendWebRequest();
        }
        else
        {
            www = WWWHelper.GetUWR(url, wForm);
            www.SendWebRequest();
            while (!www.isDone)
            {
                pi.progress = start + (www.uploadProgress * delta);
                yield return null;
            }
        }

        if (!string.IsNullOrEmpty(www.error))
            Debug.LogError("Send bin err: " + www.error);
        // The callback gets the response text even when the request failed.
        if (callbackDone != null)
            callbackDone(www.downloadHandler.text);
        // The cheap text check avoids decoding JSON that cannot carry lastModified. If
        // data.lastModified is missing, the current value is kept as the fallback.
        if (www.downloadHandler.text.Contains("lastModified"))
        {
            var obj = JSON.JsonDecodeH(www.downloadHandler.text);
            if (obj != null)
            {
                var data = CUtility.TryGetHash(obj, "data");
                if (data != null)
                    UGlobalParameters.lastModified = CUtility.TryGetLong(data, "lastModified", (long)UGlobalParameters.lastModified);
            }
        }
        Debug.Log(string.Format("Send binary res: {0}", string.IsNullOrEmpty(www.error) ? "sended." : www.error));
    }

    public delegate void WWWCallback(string text);

    /// <summary>
    /// Копирует текущий проект
    /// </summary>
    public static IEnumerator CopyCurrentProject(bool withContent, Action<Hashtable> callback = null, Action<string> errorCallback = null)
    {
        bool end = false;
        // Copies the open project with folder id 0, so CopyProject uses the current project's
        // folder if one is set.
        CommonHelper.RunCoroutine(CopyProject(UGlobalParameters.ProjectId, 0, withContent, callback, errorCallback), 
            () => { end = true; });

        while (!end)
            yield return null;
    }

    public static IEnumerator CopyProject(string _id, int folderId, bool withContent, Action<Hashtable> callback = null, Action<string> errorCallback = null)
    {
        List<string> ids = new List<string>() { _id };

        // These three content flags are always sent. content_all is added only when the content is
        // copied as well.
        Dictionary<string, string> additionalFields = new Dictionary<string, string>()
        {
            {"content_panorama", "1"},
            {"content_bg", "1"},
            {"widget_popgo", "1"}
        };
        if (withContent)
            additionalFields.Add("content_all", "1");

        // An explicit folder id wins. Otherwise the current project folder is used, and if that is
        // 0 no folder_id is sent, so the server chooses the location.
        if (folderId != 0 )
            additionalFields.Add("folder_id", folderId.ToString());
        else if(UGlobalParameters.currentProjectFolderId != 0)
            additionalFields.Add("folder_id", UGlobalParameters.currentProjectFolderId.ToString());

        yield return CopyProjects(ids, additionalFields, callback, errorCallback);
    }

    public static IEnumerator CopyProjects(List<string> ids, Dictionary<string, string> fields, Action<Hashtable> callback, Action<string> errorCallback)
    {
        Dictionary<string, object> values = new Dictionary<string, object>();
        if (fields != null)
            foreach (KeyValuePair<string, string> pair in fields)
                values.Add(pair.Key, pair.Value);
        // Each id becomes an indexed field with a "p_" prefix. For example, ids 15 and 16 give
        // id[0]=p_15 and id[1]=p_16.
        for (int i = 0; i < ids.Count; i++)
            values.Add(string.Format("id[{0}]", i), "p_" + ids[i]);

        yield return WWWHelper.WWWPop("/projects/copy2", values, (resp) =>
        {
            Hashtable res = JSON.JsonDecodeH(resp);
            if (res != null)
            {
                // On success, callback gets the "data" hashtable. If data is missing or the
                // response cannot be decoded, errorCallback gets an empty string.
                if (CUtility.TryGetBool(res, "success", false))
                {
                    Hashtable data = CUtility.TryGetHash(res, "data");
                    if (data != null)
                    {
                        if (callback != null)
                            callback(data);
                    }
                    else
                    {
                        if (errorCallback != null)
                            errorCallback("");
                    }
                }
                else
                {
                    // Three known server errors show their own UI (a project limit balloon, an
                    // upgrade banner, a team admin hint) and do not call errorCallback. Any other
                    // error text is passed on to errorCallback.
                    string error = CUtility.TryGetString(res, "errorText", "");
                    if (error.Contains("Out of limit"))
                    {
                        ShowBaloonCreateRenderLate(res, LanguageManager.GetTranslateWord("206_project_limit"));
                    }
                    else if (error.Contains("Method not allowed"))
                    {
                        ReleaseNoteManager.ShowInfoPointBanner("upgradeStartNewProject");
                    }
                    else if (error.Contains("not the creator or administrator of the team"))
                    {
                        UITHintManager.ShowHintFromTranslation("Only team administrator");
                    }
                    else if (errorCallback != null)
                        errorCallback(error);
                }
            }
            else
            {
                if (errorCallback != null)
                    errorCallback("");
            }
        }, errorCallback);
    }
}
