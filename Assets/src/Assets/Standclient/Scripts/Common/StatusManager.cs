/*
 * Polls a server status endpoint on a repeating coroutine and routes changed status keys to
 * handlers that batch ids and pass them to a registered callback. Init starts the loop with either
 * a fixed key or a user whose current key is read on every request. Each cycle posts the key,
 * reports whether the connection was lost, then AnalyzeResponse hands every status entry to the
 * first handler whose alias prefixes its key. An entry is queued only if its timestamp is newer
 * than the last server timestamp, and afterwards all handlers are flushed. RegistryCallback must
 * assign a handler's callback before its flushes reach anyone.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Contract for one kind of status key: Validate decides whether a key belongs to it, AddData
/// queues an id parsed from the key, and UpdateData delivers data to Callback.
/// </summary>
public abstract class AStatusHandler
{
    public abstract string Alias { get; }
    public abstract bool Validate(string statusKey);
    /// <summary>
    /// In both implementations a non-null value goes straight to Callback, and null flushes the
    /// queued ids instead.
    /// </summary>
    public abstract void UpdateData(object value = null);
    public abstract void AddData(string data);
    public Action<object> Callback { get; set; }
}

public class LotStatusHandler : AStatusHandler
{
    public override string Alias { get { return "lot"; } }	

	private List<string> lotIdsForUpdate;
	
	/// <summary>
	/// Prefix test, so a key such as "lot_42" matches, as does any other key starting with "lot".
	/// </summary>
	public override bool Validate(string statusKey)
	{
		return statusKey.StartsWith(Alias);
	}
	
	public override void UpdateData(object value = null) 
	{
        if(value != null)
        {
            if (Callback != null) { Callback(value); }
            return;
        }
        if (lotIdsForUpdate == null || lotIdsForUpdate.Count <= 0) { return; }
		// The callback receives the list instance itself, which is cleared right after it returns,
		// so a callback that keeps the reference later sees it empty.
		if (Callback != null) { Callback(lotIdsForUpdate); }
		lotIdsForUpdate.Clear();
    }

    private void ParseData(string data, out string lotId)
	{
		var parseData = data.Split('_');
		// "lot_42" gives "42"; a key with no underscore gives "", which is still queued.
		lotId = parseData.Length > 1 ? parseData[1] : "";
    }

    public override void AddData(string data)
	{
		if(lotIdsForUpdate == null) { lotIdsForUpdate = new List<string>(); }

		string lotid;
		ParseData(data, out lotid);
        DevDebug.Log("Update data for lot: " + lotid);

		FUtilities.AddIfNotContains(lotIdsForUpdate, lotid);
	}
}

public class ProjectStatusHandler : AStatusHandler
{
    public override string Alias
    {
		get { return "project"; }
	}	

	private List<string> projectIdsForUpdate;
	
	public override bool Validate(string statusKey)
	{
		return statusKey.StartsWith(Alias);
	}
	
    public override void UpdateData(object value = null)
    {
		if (value != null)
		{
			if (Callback != null) { Callback(value); }
			return;
		}
		if (projectIdsForUpdate == null || projectIdsForUpdate.Count <= 0) { return; }
		if (Callback != null) { Callback(projectIdsForUpdate); }
		projectIdsForUpdate.Clear();
	}

	private void ParseData(string data, out string projectId, out string action)
	{
		var parseData = data.Split('_');
		projectId = parseData.Length > 1 ? parseData[1] : "";
		// "project_7_save" gives id "7" and action "save"; the action is only logged, and only the
		// id is queued.
		action = parseData.Length > 2 ? parseData[2] : "";
	}

	public override void AddData(string data)
	{
		if(projectIdsForUpdate == null) { projectIdsForUpdate = new List<string>(); }

		string projectId;
		string action;
		ParseData(data, out projectId, out action);
        DevDebug.Log("Update data for project: " + projectId + ", by action: " + action);
        FUtilities.AddIfNotContains(projectIdsForUpdate, projectId);
    }
}


public static class StatusManager
{
    /// <summary>
    /// Seconds of countdown between the end of one status request and the start of the next.
    /// </summary>
    private const float requestWaitInterval = 10.0f;

    private static string key = "";
    /// <summary>
    /// Server timestamp from the last analyzed response; entries whose timestamp is not above it
    /// are ignored.
    /// </summary>
    private static long lastStatusTimeStump = 0;
    /// <summary>
    /// Real time of the last analysis, used to detect a gap of more than 600 seconds.
    /// </summary>
    private static float lastLocalUpdateStstusTime = 0f;

    public static bool Enabled { get; private set; } = false;

    public static Action<bool> onLostConnection;

    private static float currentTimeForWait = 0.0f;

    private static UserObject currentUser = null;

    /// <summary>
    /// Order matters: an entry goes to the first handler in this list whose Validate accepts its
    /// key.
    /// </summary>
    static List<AStatusHandler> statusHandlers = new List<AStatusHandler>()
    {
		new ProjectStatusHandler(),
        new LotStatusHandler()
    };

    private static string Key
    {
        get
        {
            // Read on every request, so a change to the user's key takes effect from the next
            // poll.
            return currentUser == null ? key : currentUser.CurrentStatusUpdateKey;
        }
    }

    public static bool ConnectedToServer { get; private set; }

    public static void Init(string _key)
    {
        key = _key;
        Enabled = true;
        CommonHelper.RunCoroutine(CheckStatusPip());
    }

    public static void Init(UserObject user)
    {
        currentUser = user;
        Enabled = true;
        CommonHelper.RunCoroutine(CheckStatusPip());
    }

    /// <summary>
    /// Runs before the first scene loads; clearing Enabled also makes a running poll loop exit at
    /// its next check.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void Reset()
    {
		Enabled = false;
		key = "";
		currentUser = null;
        currentTimeForWait = 0.0f;
    }

    /// <summary>
    /// Matches the alias exactly, unlike Validate's prefix test; it replaces any earlier callback,
    /// and an unknown key is ignored.
    /// </summary>
    public static void RegistryCallback(string key, Action<object> callback)
    {
        foreach (var handler in statusHandlers)
        {
            if (!handler.Alias.Equals(key)) { continue; }
            handler.Callback = callback;
            break;
        }
    }

    public static void CheckNow()
    {
        // Zeroing the countdown ends the wait loop on the next frame, so the next request starts
        // at once.
        currentTimeForWait = 0.0f;
    }
    /// <summary>
    /// Запускает проверку перед временем очередной проверки статуса для сущности (1 лот или проект с заданным id)
    /// </summary>
    public static void UpdateNow(string alias, object value = null)
    {
        // The handler is chosen by prefix; a value goes straight to its callback, while null
        // flushes its queued ids.
        RunUpdateFor(alias, value);
    }

    static IEnumerator CheckStatusPip()
    {
        while (Enabled)
        {
            yield return CheckStatus();

            currentTimeForWait = requestWaitInterval;
            while (currentTimeForWait > 0.0f)
            {
                yield return null;
                // Counts down with Time.deltaTime, so the wait follows scaled game time.
                currentTimeForWait -= Time.deltaTime;
                if (!Enabled) { yield break; }
            }
        }
    }

    static IEnumerator CheckStatus()
    {
        Dictionary<string, object> d = new Dictionary<string, object>();
        d.Add("k", Key);

        string response = "";
        // On success the body is kept and the connection is marked up; on error the response stays
        // "" and the connection is marked down.
        yield return WWWHelper.WWWPop("/status/", d,
            (resp) =>
            {
                response = resp;
                ConnectedToServer = true;
            },
            (err) =>
            {
                ConnectedToServer = false;
            });

        // Invoked every cycle, with true when the last request failed.
        if(onLostConnection != null) { onLostConnection(!ConnectedToServer); }

        AnalyzeResponse(response);
    }

    static void AnalyzeResponse(string resp)
    {
        var decode = JSON.JsonDecodeH(resp);
        var updata = CUtility.TryGetHash(decode, "status");
        if (updata == null) { return; }
        var lastTs = 0L;
        foreach(System.Collections.DictionaryEntry item in updata)
        {
			foreach(var handler in statusHandlers)
            {
				long ts;
                // A timestamp that fails to parse becomes 0, so it never exceeds the stored
                // timestamp.
                long.TryParse(item.Value.ToString(), out ts);
				lastTs = Math.Max(lastTs, ts);
				if (!handler.Validate(item.Key.ToString()))
                {
					continue;
                }
				// Either way the entry stops at the first matching handler, even when it is stale.
				if (ts <= lastStatusTimeStump) { break; }
				handler.AddData(item.Key.ToString());
                break;
            }
        }

        // Every handler is flushed once per analysis, after all entries have been queued.
        foreach (var handler in statusHandlers)
        {
            handler.UpdateData();
        }
        
        // The previous timestamp is passed as the fallback for when "ts" is absent.
        lastStatusTimeStump = CUtility.TryGetLong(decode, "ts", lastStatusTimeStump);
        if(Time.realtimeSinceStartup - lastLocalUpdateStstusTime > 600)
        {
            foreach (var handler in statusHandlers)
            {
                handler.UpdateData();
            }
        }
        // Updated on every analysis, so the 600-second branch above fires only after a gap of more
        // than 600 real seconds between two analyses.
        lastLocalUpdateStstusTime = Time.realtimeSinceStartup;
	}

    static void RunUpdateFor(string alias, object value = null)
    {
		foreach (var handler in statusHandlers)
		{
			if (!handler.Validate(alias))
			{
				continue;
            }
            handler.UpdateData(value);
			break;
		}
	}
}
