/*
 * Client for an authenticated HTTP API that holds the user's credentials and bearer tokens and
 * wraps requests as Unity coroutines. CheckToken is the hub: it returns at once while the access
 * token is still valid, and otherwise gets a new one in one of four ways. It can exchange a
 * seamless token for cookies, send a refresh grant, send a password grant or send a social-code
 * grant. APIGET and APIPOST run CheckToken before they send a request with the bearer header, and
 * the first CheckToken that gets past the expiry check starts TokenUpdater, which refreshes about
 * a minute before expiry. The expireTime field is a deadline on Time.realtimeSinceStartup, and
 * refreshingToken lets only one request for new tokens run at a time. Domain must be set before
 * any token check, or every request fails with "Domain is NULL!".
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using static FUtilities;

public class APITelromex
{
    public enum AuthMode
    {
        email,
        social,
        token
    }

    /// <summary>
    /// Set only from the "id" field of a token response, with "0" when that field is missing.
    /// </summary>
    public string UserId { get; private set; }
    /// <summary>
    /// Seconds left before the access token expires, and negative once it has expired; for example,
    /// expireTime 500 at time 380 gives 120.
    /// </summary>
    public float ExpireIn
    {
        get
        {
            return expireTime - Time.realtimeSinceStartup;
        }
    }

    public string RefreshToken { get; set; }
    public string AccessToken { get; private set; }
    public string SeamlessAuthenticationToken { get; set; }

    /// <summary>
    /// Gives a snapshot for passing the tokens on, or null unless both tokens are non-empty;
    /// expires_in is worked out again on every read.
    /// </summary>
    public Hashtable TokenObject
    {
        get
        {
            if (!string.IsNullOrEmpty(AccessToken) && !string.IsNullOrEmpty(RefreshToken))
            {
                return new Hashtable() { { "access_token", AccessToken }, { "expires_in", ExpireIn }, { "refresh_token", RefreshToken } };
            }

            return null;
        }
    }

    public string[] DomainNames { get; private set; }
    public bool DomainSetuped { get { return !string.IsNullOrEmpty(Domain); } }
    public string socialCode { get; private set; }
    public AuthMode AUMode { get; set; }
    float expireTime;
    bool refreshingToken;

    public string APIUri(string url)
    {
        if (url.StartsWith("http")) return url;
        return (string.Format("https://api.{1}/v2/{0}", url, WWWHelper.urlServer));
    }

    public string APIClientUri(string url)
    {
        if (url.StartsWith("http")) return url;
        return (string.Format("https://api.{1}/client/v2/{0}", url, WWWHelper.urlServer));
    }

    string Login { get; set; }
    string Pass { get; set; }
    public string Domain { get; set; }
    /// <summary>
    /// An empty Domain also counts as the root domain.
    /// </summary>
    public bool IsRootDomain { get { return (string.IsNullOrEmpty(Domain) || Domain.Equals(RootDomain)); } }
    /// <summary>
    /// Picks one of two fixed root names from a WWWHelper flag.
    /// </summary>
    public static string RootDomain { get { return (WWWHelper.IsPelmerel ? "pelmerel" : "telromex"); } }

    /// <summary>
    /// The expiry is relative to now: _expireTime 3600 at time 10 gives expireTime 3610. The
    /// default of 0 makes the token count as expired at once. With no refresh token, CheckToken
    /// later keeps this access token as it is and never renews it.
    /// </summary>
    public void Init(string _accessToken, string _refreshToken = null, float _expireTime = 0f)
    {
        AUMode = AuthMode.token;
        AccessToken = _accessToken;
        RefreshToken = _refreshToken;
        expireTime = Time.realtimeSinceStartup + _expireTime;
    }

    /// <summary>
    /// Only stores the credentials. CheckToken sends the password grant only while RefreshToken is
    /// empty, so a leftover refresh token takes precedence.
    /// </summary>
    public void Init(string login, string pass)
    {
        Login = login;
        Pass = pass;
        AUMode = AuthMode.email;
    }

    public void SetDomain(string dom)
    {
        Domain = dom;
    }

    /// <summary>
    /// Puts Domain back to the root name instead of clearing it, so token checks can still run
    /// after a reset. A running TokenUpdater leaves its loop once it sees the null RefreshToken.
    /// </summary>
    public void Reset()
    {
        expireTime = 0;
        RefreshToken = AccessToken = Login = Pass = socialCode = null;
        Domain = RootDomain;
        AUMode = AuthMode.email;
        SeamlessAuthenticationToken = null;
        TokenUpdaterStarted = false;
    }

    /// <summary>
    /// Builds a query string in the dictionary's enumeration order, formatting each value with
    /// AppendFormat; for example, {folder_id:5, offset:0} gives "?folder_id=5&amp;offset=0". An
    /// empty dictionary gives "?".
    /// </summary>
    string WForm2StringParam(Dictionary<string, object> pars)
    {
        StringBuilder result = new StringBuilder();
        result.Append("?");
        bool first = true;
        foreach (string key in pars.Keys)
        {
            result.AppendFormat("{0}{1}={2}", first ? "" : "&", key, pars[key]);
            first = false;
        }

        return result.ToString();
    }

    /// <summary>
    /// Runs CheckToken as a separate coroutine and polls the end flag once per frame. The error
    /// lambda and the completion action both set end, so an error from CheckToken stops the method
    /// before any request is sent. On success the raw response body goes to callback.
    /// </summary>
    public IEnumerator APIGET(string url, Action<string> callback, Action<string> errorCallback)
    {
        bool end = false;
        string errorStr = null;
        CommonHelper.RunCoroutine(CheckToken((err) =>
        {
            end = true;
            errorStr = err;
        }), () =>
        {
            end = true;
        });
        while (!end)
            yield return null;

        if (!string.IsNullOrEmpty(errorStr))
        {
            errorCallback?.Invoke(errorStr);
            yield break;
        }

        UnityWebRequest www = UnityWebRequest.Get(APIUri(url));
        WWWHelper.AddUWR(www);
        var startTime = Time.realtimeSinceStartup;
        www.SetRequestHeader("Authorization", string.Format("Bearer {0}", AccessToken));
        yield return www.SendWebRequest();

        // AnalizeResponse returns a non-empty string when the response is treated as an error.
        errorStr = CommonAPI.AnalizeResponse(www, true, Time.realtimeSinceStartup - startTime);
        if (!string.IsNullOrEmpty(errorStr))
        {
            Debug.Log(errorStr);
            errorCallback?.Invoke(errorStr);
            yield break;
        }

        callback?.Invoke(www.downloadHandler.text);
    }

    /// <summary>
    /// Same flow as APIGET, except that CheckToken is nested with yield return and the fields are
    /// sent as a POST form.
    /// </summary>
    public IEnumerator APIPOST(string url, Dictionary<string, string> fields, Action<string> callback, Action<string> errorCallback)
    {
        string errorStr = null;
        yield return CheckToken((err) =>
        {
            errorStr = err;
        });
        if (!string.IsNullOrEmpty(errorStr))
        {
            errorCallback?.Invoke(errorStr);
            yield break;
        }

        UnityWebRequest www = UnityWebRequest.Post(APIUri(url), fields);
        WWWHelper.AddUWR(www);
        var startTime = Time.realtimeSinceStartup;
        www.SetRequestHeader("Authorization", string.Format("Bearer {0}", AccessToken));
        yield return www.SendWebRequest();

        errorStr = CommonAPI.AnalizeResponse(www, true, Time.realtimeSinceStartup - startTime);
        if (!string.IsNullOrEmpty(errorStr))
        {
            Debug.Log(errorStr);
            errorCallback?.Invoke(errorStr);
            yield break;
        }

        callback?.Invoke(www.downloadHandler.text);
    }

    /// <summary>
    /// Clearing both tokens and the expiry stops CheckToken from returning early, so it has to get
    /// tokens through the seamless token, the login or the social code. In token mode with nothing
    /// stored, it reports "Invalid grant_type.".
    /// </summary>
    public IEnumerator CheckTokenClear(Action<string> errorCallback)
    {
        expireTime = 0;
        RefreshToken = null;
        AccessToken = null;
        bool end = false;
        CommonHelper.RunCoroutine(CheckToken(errorCallback), () => { end = true; });
        while (!end)
            yield return null;
    }

    public bool TokenUpdaterStarted { get; private set; }
    /// <summary>
    /// Seconds to wait until one minute before expiry, clamped to between 0 and 100000; for
    /// example, expireTime 1000 at time 700 gives 240, and any time within the last minute gives 0.
    /// </summary>
    public float TimeForWaitUpdate
    {
        get
        {
            return Mathf.Clamp(expireTime - Time.realtimeSinceStartup - 60, 0, 100000);
        }
    }

    /// <summary>
    /// The flag lets only one updater loop run. After each wait it checks again: if more than one
    /// second still remains because the expiry was moved meanwhile, it waits again. Otherwise it
    /// forces a refresh with ignoreRefreshTime, because the token has not expired yet.
    /// </summary>
    IEnumerator TokenUpdater()
    {
        if (TokenUpdaterStarted)
            yield break;
        TokenUpdaterStarted = true;
        while (!string.IsNullOrEmpty(RefreshToken))
        {
            yield return new WaitForSecondsRealtime(TimeForWaitUpdate);
            if (TimeForWaitUpdate > 1f || string.IsNullOrEmpty(RefreshToken))
                continue;
            yield return CheckToken(null, true);
        }
        TokenUpdaterStarted = false;
    }

    /// <summary>
    /// The steps run in order: validity check, Domain check, updater start, seamless-token
    /// exchange, access-only token mode, waiting for a refresh already running, then a grant
    /// request to auth/token.
    /// </summary>
    public IEnumerator CheckToken(Action<string> errorCallback = null, bool ignoreRefreshTime = false)
    {
        if (!ignoreRefreshTime && Time.realtimeSinceStartup < expireTime)
            yield break;

        if (string.IsNullOrEmpty(Domain))
        {
            Debug.LogWarning("Domain is NULL!");
            errorCallback?.Invoke("Domain is NULL!");
            yield break;
        }

        // The updater starts before the token is renewed, and its loop keeps running only while a
        // RefreshToken exists.
        if (!TokenUpdaterStarted)
            CommonHelper.RunCoroutine(TokenUpdater());

        if (!string.IsNullOrEmpty(SeamlessAuthenticationToken))
        {
            // This branch also sets refreshingToken, so concurrent callers wait for the seamless
            // exchange to finish.
            refreshingToken = true;

            // The seamless token is kept out of logUrl, so it never reaches the log.
            string logUrl = WWWHelper.ServerApi + "/" + UGlobalParameters.lang + "/users/getgoods/";
            string url = logUrl + "?sat=" + SeamlessAuthenticationToken;
            Debug.Log("Start check token by sat: url " + logUrl);

            UnityWebRequest satWww = UnityWebRequest.Get(url);
            var startTime = Time.realtimeSinceStartup;
            // With redirects turned off, the Set-Cookie headers of the first response can be read
            // instead of being lost when the request follows a redirect.
            satWww.redirectLimit = 0;
            yield return satWww.SendWebRequest();

            Debug.Log(string.Format("[{0:f3}]On request {1}, responce [{2}]{3}",
                        Time.realtimeSinceStartup - startTime, logUrl, satWww.responseCode, CommonAPI.LimitString(satWww.downloadHandler.text, 300)));

            Dictionary<string, string> headers = satWww.GetResponseHeaders();
            if (headers != null)
            {
                foreach (var pair in headers)
                {
                    if (pair.Key.Equals("Set-Cookie"))
                    {
                        // Cookie dates have a comma and a space after the weekday. These are
                        // masked first, the joined header is split on bare commas, and then they
                        // are restored, so no cookie is cut at its date.
                        string[] toks = pair.Value.Replace(", ", "%%%%%").Split(',');
                        foreach (var tok in toks)
                        {
                            string t = tok.Replace("%%%%%", ", ");
                            if (t.StartsWith("at="))
                            {
                                AccessToken = GetValueFromString("at", t, ';', '=');
                                DateTime expi;
                                string exps = GetValueFromString("expires", t, ';', '=');
                                if (DateTime.TryParse(exps, out expi))
                                    expireTime = Time.realtimeSinceStartup + (float)(expi - DateTime.Now).TotalSeconds - 10f;
                                Debug.Log(string.Format("AccessToken received, expireTime {0}, now {1}", expireTime, Time.realtimeSinceStartup));
                            }
                            else if (t.StartsWith("rt="))
                            {
                                RefreshToken = GetValueFromString("rt", t, ';', '=');
                                string texp = GetValueFromString("expires", t, ';', '=');
                                Debug.Log("RefreshToken received, exp " + texp);
                                LocalPrefs.SetString("refreshToken", RefreshToken);
                            }
                        }
                        // Only the first Set-Cookie header is read.
                        break;
                    }
                }
            }

            // Clearing the cookie cache keeps the cookies from this exchange off later requests.
            UnityWebRequest.ClearCookieCache();

            if (string.IsNullOrEmpty(AccessToken))
                errorCallback?.Invoke("invalid_sat");
            else
                UIAPI.UpdateTokenInWeb(AccessToken, RefreshToken, ExpireIn);

            Debug.Log(string.Format("On check token by sat: AccessToken {0}, expireTime {1}, now {2}", string.IsNullOrEmpty(AccessToken) ? "empty" : "received", expireTime, Time.realtimeSinceStartup));
            // The seamless token is used only once: it is cleared whatever the result, so later
            // checks take the other branches.
            SeamlessAuthenticationToken = null;
            refreshingToken = false;
            yield break;
        }

        // An access token with no refresh token cannot be renewed here, so it is used as it is.
        if (AUMode == AuthMode.token && !string.IsNullOrEmpty(AccessToken) && string.IsNullOrEmpty(RefreshToken))
        {
            yield break;
        }

        // Later callers wait for the refresh already running and return without a request of their
        // own. They never get that refresh's error.
        if (refreshingToken)
        {
            Debug.Log("Token update has already started. Wait...");
            while (refreshingToken)
                yield return null;
            Debug.Log("Token update wait done.");
            yield break;
        }
        // Each exit below resets this flag, or waiting callers would loop for ever.
        refreshingToken = true;

        float st = Time.realtimeSinceStartup;
        Dictionary<string, string> wForm = new Dictionary<string, string>();
        // A stored refresh token takes precedence. Without one, AUMode picks the password grant or
        // the authorization_code grant; token mode has no grant to send and fails.
        if (string.IsNullOrEmpty(RefreshToken))
        {
            if (AUMode == AuthMode.email)
            {
                if (string.IsNullOrEmpty(Login) || string.IsNullOrEmpty(Pass))
                {
                    errorCallback?.Invoke("Invalid login or password.");
                    refreshingToken = false;
                    yield break;
                }
                wForm.Add("grant_type", "password");
                wForm.Add("username", Login);
                wForm.Add("password", Pass);
                wForm.Add("domain", Domain);
            }
            else if (AUMode == AuthMode.social)
            {
                wForm.Add("grant_type", "authorization_code");
                wForm.Add("code", socialCode);
                wForm.Add("domain", Domain);
            }
            else
            {
                errorCallback?.Invoke("Invalid grant_type.");
                refreshingToken = false;
                yield break;
            }
        }
        else
        {
            wForm.Add("grant_type", "refresh_token");
            wForm.Add("refresh_token", RefreshToken);
        }

        wForm.Add("scope", "user");
        wForm.Add("fingerprint", WWWHelper.Fingerprint);
        wForm.Add("web_clientID", AnalyticsManager.Web_GA_ClientID);
        UnityWebRequest www = UnityWebRequest.Post(APIUri("auth/token"), wForm);
        WWWHelper.AddUWR(www);
        // The token endpoint is called with the client's Basic credentials, not the bearer token.
        www.SetRequestHeader("Authorization", string.Format("Basic {0}", Convert.ToBase64String(Encoding.ASCII.GetBytes("YOUR_CLIENT_ID:YOUR_CLIENT_SECRET"))));
        yield return www.SendWebRequest();

        // Leaves the password, refresh token and code out of the logged parameters.
        string reqString = WWWHelper.WFormToString(wForm.Where(p => p.Key != "password" && p.Key != "refresh_token" && p.Key != "code").ToDictionary(p => p.Key, p => p.Value));
        Debug.LogFormat("[{5} s] Request to {0} ({3} bytes) response is [{2}]{1}\nParameters:\n{4}", www.url, string.IsNullOrEmpty(www.downloadHandler.text) ? "Empty" :
                          (www.downloadHandler.text.Length + " chars"), www.responseCode, www.uploadedBytes, reqString, (Time.realtimeSinceStartup - st).ToString("f3"));

        // On failure both tokens are dropped, so the next check starts again from the login or the
        // social code.
        string err = CommonAPI.AnalizeResponse(www, false, -1);
        if (!string.IsNullOrEmpty(err))
        {
            AccessToken = null;
            RefreshToken = null;
            errorCallback?.Invoke(err);
            refreshingToken = false;
            yield break;
        }

        // Missing fields become empty strings. The refresh token is also saved to LocalPrefs, and
        // the expiry runs from the moment the response is handled.
        Hashtable ht = JSON.JsonDecodeH(www.downloadHandler.text);
        AccessToken = CUtility.TryGetValue(ht, "access_token", string.Empty).ToString();
        RefreshToken = CUtility.TryGetValue(ht, "refresh_token", string.Empty).ToString();
        LocalPrefs.SetString("refreshToken", RefreshToken);
        expireTime = Time.realtimeSinceStartup + CUtility.TryGetFloat(ht, "expires_in");
        UserId = CUtility.TryGetValue(ht, "id", "0").ToString();

        // Passes the new tokens and the seconds remaining to UIAPI.UpdateTokenInWeb.
        UIAPI.UpdateTokenInWeb(AccessToken, RefreshToken, ExpireIn);

        refreshingToken = false;
    }

    /// <summary>
    /// Sends pars as the query string as it is, with the client's Basic credentials and no token
    /// check.
    /// </summary>
    public IEnumerator AuthSocialCheck(string pars, Action<string> callback, Action<string> errorCallback)
    {
        UnityWebRequest www = UnityWebRequest.Get(APIUri("auth/check?" + pars));
        WWWHelper.AddUWR(www);
        www.SetRequestHeader("Authorization", string.Format("Basic {0}", Convert.ToBase64String(Encoding.ASCII.GetBytes("YOUR_CLIENT_ID:YOUR_CLIENT_SECRET"))));
        yield return www.SendWebRequest();
        string errorStr = CommonAPI.AnalizeResponse(www, true, -1);
        if (!string.IsNullOrEmpty(errorStr))
        {
            errorCallback?.Invoke(errorStr);
            yield break;
        }

        callback?.Invoke(www.downloadHandler.text);
    }
    /// <summary>
    /// Always asks for the first 300 projects in the folder, with include_deleted 0. The end flag
    /// keeps this coroutine alive until APIGET has called one of its callbacks.
    /// </summary>
    public IEnumerator GetProjects(int folderId, Action<string> callback, Action<string> errorCalback)
    {
        Dictionary<string, object> pars = new Dictionary<string, object>() { { "folder_id", folderId }, { "offset", 0 }, { "count", 300 }, { "order", -3 }, { "include_deleted", 0 } };
        bool end = false;
        CommonHelper.RunCoroutine(APIGET("projects/" + WForm2StringParam(pars), (resp) =>
        {
            end = true;
            callback?.Invoke(resp);
        }, (err) =>
        {
            end = true;
            errorCalback?.Invoke(err);
        }));
        while (!end)
            yield return null;
    }

    /// <summary>
    /// Uses the ServerApi /api/projects endpoint through WWWHelper's form and headers instead of
    /// APIGET, so no token check runs first.
    /// </summary>
    public IEnumerator GetProjectById(string projectId, Action<UProject> callback, Action<string> errorCalback)
    {
        WWWForm form = new WWWForm();
        form.AddField("filter[id]", projectId);
        form.AddField("count", 1);
        form.AddField("offset", 0);
        Dictionary<string, string> headers = WWWHelper.GetStandaloneReuesrtHeaders(form.headers);
        WWWHelper.AddCommonPartToRequest(form, null);

        UnityWebRequest www = WWWHelper.GetUWR(WWWHelper.ServerApi + "/api/projects", form, headers, false);
        yield return www.SendWebRequest();

        string err = CommonAPI.AnalizeResponse(www, true, -1f);
        if (!string.IsNullOrEmpty(err))
        {
            Debug.LogError(www.error);
            errorCalback?.Invoke(err);
            yield break;
        }

        UserProjects up = new UserProjects(JSON.JsonDecodeH(www.downloadHandler.text), 20);
        // Gives the first matching project, or null when none is returned.
        callback?.Invoke(up != null && up.projects != null && up.projects.Length > 0 ? up.projects[0] : null);
    }
}
