/*
 * HTTP helpers. AnalizeResponse turns a finished UnityWebRequest into an error string or null,
 * optionally logging it. The two coroutines fetch text or bytes, read and write a local cache
 * keyed by URL, and report through callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public static class CommonAPI
{
    public static string AnalizeResponse(UnityWebRequest req, bool outLog = false, float requestTime = -1)
    {
        var error = (string) null;

        if (req.result != UnityWebRequest.Result.Success)
        {
            error = string.Format("Then request to {0} - {1}", req.url, req.error);

            // A transport failure is forgiven when a 200 response still carries body text.
            if (!string.IsNullOrEmpty(req.downloadHandler.text) && req.responseCode == 200)
            {
                error = null;
            }
        }

        if (outLog)
        {
            Debug.LogFormat("{3}On request to {2} response is [{1}]{0}", LimitString(req.downloadHandler.text, 300), req.responseCode,
                req.url, requestTime < 0 ? "" : string.Format("[{0:f3} s] ", requestTime));
        }

        // This switch overrides the result above. Any code other than 200 yields an error even on
        // transport success, and 302 also shows a hint and logs the user out. A 200 keeps whatever
        // was set earlier.
        switch (req.responseCode)
        {
            case 200:
                break;
            case 302:
                UITHintManager.ShowHintFromTranslation("authorization error");
                error = "[302] Unauthorized";
                ProjectsViewer.LogoutNow();
                break;
            case 400:
                error = req.downloadHandler.text;
                break;
            case 403:
                error = "[403] Unauthorized";
                break;
            case 404:
                error = "[404] Not found";
                break;
            default:
                error = string.Format("Then request to {0} - [{2}]{1}", req.url, LimitString(req.downloadHandler.text, 300), req.responseCode);
                break;
        }

        return error;
    }

    public static string LimitString(string text, int limitLen = 300)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        // For example, 310 characters with the default limit give the first 297 characters plus
        // "...", 300 in all.
        return text.Length > limitLen ? string.Format("{0}...", text.Substring(0, limitLen - 3)) : text;
    }
    
    public static IEnumerator GetFile(string url, Action<string, string> callback, Action<string> errorCallback = null, bool useLocalCache = false)
    {
        // With caching on, a cache hit decodes the bytes as UTF-8 and skips the download entirely.
        if (useLocalCache && LoadManager.TryGetFileFromCache(url, "", out var path, out var bytes))
        {
            string text = System.Text.Encoding.UTF8.GetString(bytes);

            callback?.Invoke(url, text);
            DevDebug.LogPopDebug("From cache: " + url);
            yield break;
        }
        
        DevDebug.LogPopDebug("Start get file from: " + url);

        var di = new LoadManager.DownloadItem(url, "");
        
        // Waits for the download item to finish; on error only errorCallback runs and nothing is
        // cached.
        yield return new WaitUntil(() => di.isDone);
        
        if (di.isError)
        {
            errorCallback?.Invoke(di.error);
            yield break;
        }
        
        if (useLocalCache)
        {
            LoadManager.TrySaveFileToCache(url, "", di.bytes);
        }

        callback?.Invoke(url, di.text);
    }

    public static IEnumerator GetBinFile(string url, Action<byte[]> callback, Action<string> errorCallback)
    {
        // Binary fetches always check the cache first. On a miss, the request runs through
        // UnityWebRequest with logging on, and success is judged by AnalizeResponse.
        if (LoadManager.TryGetFileFromCache(url, "", out var path, out var bytes))
        {
            callback?.Invoke(bytes);
            yield break;
        }
        
        var req = UnityWebRequest.Get(url);
        WWWHelper.AddUWR(req);
        var startTime = Time.realtimeSinceStartup;

        yield return req.SendWebRequest();

        var error = AnalizeResponse(req, true, Time.realtimeSinceStartup - startTime);
        
        if (!string.IsNullOrEmpty(error))
        {
            errorCallback?.Invoke(error);
            yield break;
        }
        
        // Only successful responses are saved, before callback receives the bytes.
        LoadManager.TrySaveFileToCache(url, "", req.downloadHandler.data);

        callback?.Invoke(req.downloadHandler.data);
    }
}
