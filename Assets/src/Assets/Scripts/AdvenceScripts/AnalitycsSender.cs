/*
 * Queues analytics events as hashtables and posts them in batches. The instance set in Awake holds
 * the queue, and the static AddAction stamps each event with the current user, project, team, time
 * and version. Every sendInterval seconds a coroutine posts the queue as JSON to /projects/stat/.
 * On success it removes only events that were in that batch, so events added during the request
 * stay queued. A 404 stops the loop and further queueing for the rest of the session, and
 * SendStatNow lets a caller wait for an immediate send.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AnalitycsSender : MonoBehaviour 
{
    // Класс для отправки статистики

    private static Hashtable statTable
    {
        get { return handler.statTable_local; }
        set { handler.statTable_local = value; }
    }
    private Hashtable statTable_local;
    private bool sendingStats = false;

    /// <summary>
    /// Built once per run and cached in sesUID: the UTC tick count followed by whole microseconds
    /// since startup. For example, ticks T at 2.5 s give T followed by 2500000.
    /// </summary>
    public static string SessionUID
    {
        get
        {
            if (string.IsNullOrEmpty(sesUID))
                sesUID = string.Format("{0}{1}", DateTime.UtcNow.Ticks, (int)(Time.realtimeSinceStartupAsDouble * 1000000f));
            return sesUID;
        }
    }
    public static string EndsessionID
    {
        get
        {
            return string.Format("{0}_{1}", UGlobalParameters.CurrentUser.SessionTime, SessionUID);
        }
    }
    static string sesUID;
    private float sendInterval = 10f;
    bool statServerIsActive = true;

    private List<Hashtable> events;

    private static AnalitycsSender handler;
    /// <summary>
    /// Static members all go through handler, so an instance must have woken before AddAction is
    /// called; a later instance replaces the earlier one.
    /// </summary>
    void Awake()
    {
        handler = this;
        StartCoroutine(WatchSending());
    }
    IEnumerator WatchSending()
    {
        while (true)
        {
            yield return new WaitForSeconds(sendInterval);
            yield return SendStatistics();
        }
    }
    /// <summary>
    /// Waits for any send already in progress, then runs one send and yields until its completion
    /// callback fires.
    /// </summary>
    public static IEnumerator SendStatNow()
    {
        if (!handler.statServerIsActive)
            yield break;
        while (handler.sendingStats)
            yield return null;
        bool end = false;
        CommonHelper.RunCoroutine(handler.SendStatistics(), delegate
        {
            end = true;
        });
        while (!end) { yield return null; }
    }

    public static void AddAction(string _actionName, string _value = "", bool _checkHelper = true)
    {
        // The team id is clamped to 0 or more, so a team id of −1 is sent as "0".
        AddAction(UGlobalParameters.CurrentUser.Id, UGlobalParameters.ProjectId, Mathf.Max(TeamObject.CurrentTeamId,0).ToString(),
                  PostUtility.TimeStampNetSyncronized, _actionName, _value, _checkHelper, Application.version);
    }
    static void AddAction(string _userId, string _projectId, string _teamID, string _time, string _actionName, string _value, bool _checkHelper, string ver)
    {
        // The helper check runs before the active test, so it still happens after sending has been
        // disabled.
        if (_checkHelper) HelperManager.CheckOpenHelper(_actionName);
        if (!handler.statServerIsActive)
            return;
        if (handler.events == null) handler.events = new List<Hashtable>();
        Hashtable ev = new Hashtable();
        ev.Add("pID", _projectId);
        ev.Add("uID", _userId);
        ev.Add("tID", _teamID);
        ev.Add("t", _time);
        ev.Add("act", _actionName);
        ev.Add("value", _value);
        ev.Add("ver", ver);
        handler.events.Add(ev);
    }

    IEnumerator SendStatistics()
    {
        // Unauthorized sessions keep their events queued until a later interval after sign-in.
        if (!statServerIsActive || events == null || events.Count == 0 || !UGlobalParameters.CurrentUser.Authorized)
           yield break;
        sendingStats = true;
        #region  Process events
        // The snapshot holds the same Hashtable references, so the Contains test below identifies
        // exactly the events that were sent.
        ArrayList evnts = new ArrayList();
        evnts.AddRange(events);
        Dictionary<string, object> vars = new Dictionary<string, object>();
        vars.Add("events", JSON.JsonEncodeA(evnts));
        string res = "";
        string error = "";
        yield return WWWHelper.WWWPop("/projects/stat/", vars, delegate (string resp)
        {
            res = resp;
        }, delegate (string err)
        {
            error = err;
        }, false, true, false);
        sendingStats = false;

        if (!string.IsNullOrEmpty(error))
        {
            // StopAllCoroutines also ends WatchSending. With statServerIsActive false, AddAction
            // stops queueing and SendStatNow returns at once.
            if (error.Contains("404 Not Found"))
            {
                StopAllCoroutines();
                statServerIsActive = false;
            }
            // Other errors leave the queue unchanged, so it is retried on the next interval.
            yield break;
        }

        Hashtable response = JSON.JsonDecodeH(res);
        if (response == null)
        {
            Debug.LogWarning("SendStatistics: resp is NULL!");
            yield break;
        }
                
        // A missing success flag counts as false, and the queue is kept.
        if ((bool)CUtility.TryGetValue(response, "success", false))
        {
            List<Hashtable> tempEvents = new List<Hashtable>();
            // For example, if 3 events were sent and 2 arrived during the request, only those 2
            // remain.
            for (int i = 0; i < events.Count; i++)
                if (!evnts.Contains(events[i]))
                    tempEvents.Add(events[i]);
            events = new List<Hashtable>();
            events.AddRange(tempEvents);
        }
        else
        {
            string _err = (string)CUtility.TryGetValue(response, "errorText", "");
        }
        #endregion
    }
}
