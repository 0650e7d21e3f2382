/*
 * Static client for a catalog web API. It keeps one shared bearer token in static fields and turns
 * lots, scene objects, furniture groups and rooms into form fields or JSON. APIGET and both POST
 * variants first run CheckToken, which reuses the cached token until its expiry on the realtime
 * clock. Otherwise CheckToken fetches a new token with client keys or through WWWHelper.WWWPop,
 * after which the request goes out with a Bearer header and the body or an error string reaches a
 * callback. Saving and cloning a lot always fetch its form first, take the hidden token from it,
 * then POST lang, token and the flattened fields. Nested coroutines run through
 * CommonHelper.RunCoroutine while the caller polls a local end flag once per frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Schema;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// All members are static, so the token, its expiry and the client keys are shared by every caller
/// in the process; a refresh started by one request is seen by all later ones.
/// </summary>
public static class APITelromexCatalog
{
    /// <summary>
    /// Value of Time.realtimeSinceStartup, in seconds, up to which accessToken is reused; 0 forces
    /// a refresh on the next CheckToken, which CheckTokenClear relies on.
    /// </summary>
    private static float expireTime = 0f;
    /// <summary>
    /// When both this and secretKey are non-empty, CheckToken uses the client-credentials path
    /// instead of CheckTokenByAT.
    /// </summary>
    private static string clientKey = "";
    /// <summary>
    /// Paired with clientKey to build the Basic authorization header in CheckTokenByKeys; set only
    /// through InitClientAuth or Auth.
    /// </summary>
    private static string secretKey = "";

    /// <summary>
    /// Written only by the two token fetchers and cleared by CheckTokenClear; every catalog request
    /// sends it as "Bearer {token}", so an empty value yields a header with nothing after "Bearer
    /// ".
    /// </summary>
    public static string accessToken { get; private set; }

    /// <summary>
    /// Resolves a request path against the catalog host. Callers pass relative paths such as
    /// "lots/125/form" or "auth/token", which go after the api/v2 path on the catalog subdomain of
    /// WWWHelper.urlServer.
    /// </summary>
    public static string APIUri(string url)
    {
        // Any string starting with "http" (so "https" as well) is already absolute and is returned
        // unchanged, letting callers reach other hosts through the same request methods.
        if (url.StartsWith("http"))
            return url;

        // Placeholder {1} is the server and {0} the path, so the argument order here is the
        // reverse of the placeholders' order in the URL.
        return string.Format("https://catalog.{1}/api/v2/{0}", url, WWWHelper.urlServer);
    }

    /// <summary>
    /// GET request that ends in exactly one callback: errorCallback when the token refresh fails or
    /// the response is judged an error, otherwise callback with the raw response text.
    /// </summary>
    public static IEnumerator APIGET(string url, System.Action<string> callback, System.Action<string> errorCallback)
    {
        // Set by either the error callback or the completion action of the CheckToken coroutine;
        // the loop below waits on it, so the request is never sent before the refresh has
        // finished.
        bool end = false;
        string errorStr = null;
        // The first lambda records a refresh error; the second is the completion action passed to
        // RunCoroutine. Both set end, so the wait ends on whichever fires first.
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

        // A refresh error aborts the request before anything is sent; the stale or empty token is
        // never used in that case.
        if (!string.IsNullOrEmpty(errorStr))
        {
            errorCallback?.Invoke(errorStr);
            yield break;
        }

        // The URL is resolved at send time, so a relative path always targets the current
        // WWWHelper.urlServer.
        var req = UnityWebRequest.Get(APIUri(url));
        WWWHelper.AddUWR(req);
        // The header is read from accessToken after CheckToken, so it carries the token that the
        // refresh just stored or reused.
        req.SetRequestHeader("Authorization", string.Format("Bearer {0}", accessToken));
        yield return req.SendWebRequest();

        // CommonAPI.AnalizeResponse returns a non-empty string on failure; that string is both
        // logged with the request path and handed to errorCallback.
        errorStr = CommonAPI.AnalizeResponse(req);
        if (!string.IsNullOrEmpty(errorStr))
        {
            Debug.LogErrorFormat("APICatalog: {0} ERR: {1}", url, errorStr);
            errorCallback?.Invoke(errorStr);
            yield break;
        }

        // Only the raw text is passed on; parsing is left to the caller, as GetLotForm's callers
        // do with JSON.JsonDecodeH.
        callback?.Invoke(req.downloadHandler.text);
    }

    /// <summary>
    /// Form-only POST: delegates to the file-capable overload with no file and waits for it, so
    /// callers can yield on this coroutine and get the same callbacks.
    /// </summary>
    public static IEnumerator APIPOST(string url, List<KeyValuePair<string, string>> formFields, System.Action<string> callback, System.Action<string> errorCallback)
    {
        bool end = false;
        // The completion action only ends the wait; the result and error still reach the caller
        // through the callbacks passed down.
        CommonHelper.RunCoroutine(APIPOST(url, formFields, callback, errorCallback, null, null), () =>
        {
            end = true;
        });

        while (!end)
            yield return null;
    }

    /// <summary>
    /// Multipart POST with optional form fields and one optional file section; it refreshes the
    /// token first, then sends with the Bearer header and reports the body text or the error
    /// string.
    /// </summary>
    public static IEnumerator APIPOST(string url, List<KeyValuePair<string, string>> formFields, System.Action<string> callback, System.Action<string> errorCallback, string fileType, string filePath)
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

        // Used only to build the log line; it stays null when there are neither fields nor a file,
        // and the log then shows an empty data string.
        StringBuilder sb = null;

        // Each non-empty field becomes one multipart section, in list order; duplicate keys are
        // kept, so "modifiers[]" and similar repeated keys each appear as their own section.
        List<IMultipartFormSection> forms = new List<IMultipartFormSection>();
        if (formFields != null)
        {
            sb = new StringBuilder();
            for (int i = 0; i < formFields.Count; i++)
            {
                // Fields with a null or empty value are dropped from both the request and the log,
                // e.g. a "component[1][lots]" entry left as "" is never sent.
                if (string.IsNullOrEmpty(formFields[i].Value))
                    continue;
                
                forms.Add(new MultipartFormDataSection(formFields[i].Key, formFields[i].Value));
                // Log format is "&key=value" per field, so a two-field form logs as
                // "&lang=en&token=...".
                sb.AppendFormat("&{0}={1}", formFields[i].Key, formFields[i].Value);
            } 
        }

        // The file is attached only when a path is given, the file exists and a field name is
        // given; otherwise the request goes out with form fields alone and no error is raised.
        if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath) && !string.IsNullOrEmpty(fileType))
        {
            var fileBytes = File.ReadAllBytes(filePath);
            // fileType is used as the multipart field name, the file name part comes from the
            // path, and the content type is fixed to the string given here regardless of the
            // file's actual type.
            forms.Add(new MultipartFormFileSection(fileType, fileBytes, Path.GetFileName(filePath), "text/html; charset=UTF-8"));
            if (sb == null)
                sb = new StringBuilder();

            // Only the field name and byte count are logged, not the file contents.
            sb.AppendFormat("file[{0}]:{1} bytes", fileType, fileBytes.Length);
        }
        Debug.LogFormat("{0} with data: {1}", url, sb != null ? sb.ToString() : "");
        // UnityWebRequest.Post with a section list builds a multipart/form-data body with its own
        // boundary.
        var req = UnityWebRequest.Post(APIUri(url), forms);
        WWWHelper.AddUWR(req);
        req.SetRequestHeader("Authorization", string.Format("Bearer {0}", accessToken));

        yield return req.SendWebRequest();

        // Same error handling as APIGET: log with the path, report the AnalizeResponse string and
        // stop.
        errorStr = CommonAPI.AnalizeResponse(req);
        if (!string.IsNullOrEmpty(errorStr))
        {
            Debug.LogErrorFormat("APICatalog: {0} ERR: {1}", url, errorStr);
            errorCallback?.Invoke(errorStr);
            yield break;
        }

        callback?.Invoke(req.downloadHandler.text);
    }

    /// <summary>
    /// POST that sends one file through WWWForm and the legacy WWW class instead of
    /// UnityWebRequest, after the same token refresh as the other request methods.
    /// </summary>
    public static IEnumerator APIPOSTOLD(string url, Dictionary<string, string> formFields, System.Action<string> callback, System.Action<string> errorCallback, string fileType, string filePath)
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

        StringBuilder sb = null;
        if (formFields != null)
        {
            sb = new StringBuilder();
            bool f = false;
            foreach (var key in formFields.Keys)
            {
                // The "&" separator is written only before the second and later pairs, so the
                // first pair has no leading ampersand.
                sb.AppendFormat("{2}{0}={1}", key, formFields[key], f ? "&" : "");
                f = true;
            }
        }

        // AddBinaryData puts the file bytes under fileType as the field name and uses the bare
        // file name from the path.
        var form = new WWWForm();
        form.AddBinaryData(fileType, File.ReadAllBytes(filePath), Path.GetFileName(filePath));

        // WWWHelper builds the final header set from the form's own headers, which carry the
        // multipart content type; the Authorization entry is then set on that set.
        var headers = WWWHelper.GetStandaloneReuesrtHeaders(form.headers);
        // Replacing an existing entry instead of calling Add avoids the duplicate-key exception
        // that Dictionary.Add would throw if the helper already supplied an Authorization header.
        if (!headers.ContainsKey("Authorization"))
            headers.Add("Authorization", string.Format("Bearer {0}", accessToken));
        else
            headers["Authorization"] = string.Format("Bearer {0}", accessToken);

        byte[] formBody = form.data;
        // Passing a body to WWW makes this a POST to the resolved URL with the merged headers.
        var www = new WWW(APIUri(url), formBody, headers);

        yield return www;

        // WWW reports failure through its error string; the response text is logged alongside it,
        // but only the error string reaches errorCallback.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogErrorFormat("APICatalog: {0} ERR: {1} ({2})", url, www.error, www.text);
            errorCallback?.Invoke(www.error);
            yield break;
        }

        callback?.Invoke(www.text);
    }

    /// <summary>
    /// Stores the client keys without contacting the server; they are used at the next refresh,
    /// which happens once expireTime has passed or after CheckTokenClear.
    /// </summary>
    public static void InitClientAuth(string _clientKey, string _secretKey)
    {
        APITelromexCatalog.clientKey = _clientKey;
        APITelromexCatalog.secretKey = _secretKey;
    }

    /// <summary>
    /// Stores the keys and runs a refresh; callback fires only when accessToken is non-empty
    /// afterwards. CheckToken returns at once while the earlier token is still unexpired, so in
    /// that case the old token stays in use and callback still fires.
    /// </summary>
    public static IEnumerator Auth(string _clientKey, string _secretKey, System.Action callback, System.Action<string> errorCallback)
    {
        APITelromexCatalog.clientKey = _clientKey;
        APITelromexCatalog.secretKey = _secretKey;

        bool end = false;
        // errorCallback is handed straight to CheckToken, so a failed refresh reports through it
        // while callback is skipped because the token stays empty.
        CommonHelper.RunCoroutine(CheckToken(errorCallback), () =>
        {
            end = true;
        });

        while (!end)
            yield return null;

        // On success the token has been stored in accessToken; callback carries no value.
        if (!string.IsNullOrEmpty(accessToken))
            callback?.Invoke();
    }

    /// <summary>
    /// Forces a refresh by zeroing the expiry and dropping the token, then waits for CheckToken;
    /// afterwards accessToken holds a fresh token or stays null if the fetch failed.
    /// </summary>
    public static IEnumerator CheckTokenClear(System.Action<string> errorCallback)
    {
        // With expireTime at 0, the realtime clock is always past it, so the early return in
        // CheckToken cannot apply.
        expireTime = 0f;
        accessToken = null;

        bool end = false;
        CommonHelper.RunCoroutine(CheckToken(errorCallback), () =>
        {
            end = true;
        });

        while (!end)
            yield return null;
    }

    /// <summary>
    /// Refreshes the shared token when it has expired and does nothing otherwise. Example: a token
    /// fetched at 100 s with expires_in 3600 sets expireTime to 3700, so every call before 3700 s
    /// returns at once.
    /// </summary>
    public static IEnumerator CheckToken(System.Action<string> errorCallback)
    {
        // This compares against the realtime clock, which keeps running while the game is paused
        // or time-scaled.
        if (Time.realtimeSinceStartup < expireTime)
            yield break;

        bool end = false;
        // Client keys take priority: only when either key is empty does the refresh go through
        // CheckTokenByAT.
        if (!string.IsNullOrEmpty(clientKey) && !string.IsNullOrEmpty(secretKey))
        {
            CommonHelper.RunCoroutine(CheckTokenByKeys(errorCallback), () =>
            {
                end = true;
            });
        }
        else
        {
            // Fallback path used when no client keys have been set through InitClientAuth or Auth.
            CommonHelper.RunCoroutine(CheckTokenByAT(errorCallback), () =>
            {
                end = true;
            });
        }

        while (!end)
            yield return null;
    }

    /// <summary>
    /// Gets a catalog token through WWWHelper.WWWPop from a path on the main server rather than the
    /// catalog host, and stores the token and its expiry when the response carries a data object.
    /// </summary>
    public static IEnumerator CheckTokenByAT(System.Action<string> errorCallback)
    {
        bool end = false;
        // The false argument and the response handling belong to WWWHelper.WWWPop; errors go
        // straight to errorCallback and the completion action ends the wait.
        CommonHelper.RunCoroutine(WWWHelper.WWWPop(string.Format("/api/getCatalogApiToken"), (resp) => 
        {
            var respH = JSON.JsonDecodeH(resp);
            if (respH != null)
            {
                // Token fields are read from the "data" object of the response; when that object
                // is missing, the token and expiry stay unchanged.
                var dataH = CUtility.TryGetValue(resp, "data", null) as System.Collections.Hashtable;
                if (dataH != null)
                {
                    // A missing access_token yields an empty string, and an empty token makes Auth
                    // skip its success callback.
                    accessToken = CUtility.TryGetValue(dataH, "access_token", string.Empty).ToString();
                    // A missing expires_in defaults to 0, so the expiry equals now and the next
                    // request triggers another refresh.
                    expireTime = Time.realtimeSinceStartup + (float)CUtility.TryGetValue(dataH, "expires_in", 0f);
                }
            }
        }, errorCallback, false), () =>
        {
            end = true;
        });

        while (!end)
            yield return null;
    }

    /// <summary>
    /// OAuth2 client-credentials grant against the catalog's auth/token path; this request
    /// deliberately does not call CheckToken, since it is the call that produces the token.
    /// </summary>
    public static IEnumerator CheckTokenByKeys(System.Action<string> errorCallback)
    {
        WWWForm form = new WWWForm();
        // The grant type and scope go as url-encoded form fields, with the keys carried only in
        // the header below.
        form.AddField("grant_type", "client_credentials");
        form.AddField("scope", "catalog");

        var req = UnityWebRequest.Post(APIUri("auth/token"), form);

        WWWHelper.AddUWR(req);
        // Basic authentication: base64 of "clientKey:secretKey" encoded as ASCII, so characters
        // outside ASCII in a key do not survive the encoding.
        req.SetRequestHeader("Authorization", string.Format("Basic {0}", System.Convert.ToBase64String(Encoding.ASCII.GetBytes(string.Format("{0}:{1}", clientKey, secretKey)))));
        // No Bearer header is set here, because the token is what this request obtains.
        yield return req.SendWebRequest();

        var err = CommonAPI.AnalizeResponse(req);
        if (!string.IsNullOrEmpty(err))
        {
            Debug.Log(err);
            errorCallback?.Invoke(err);
            yield break;
        }

        // Unlike CheckTokenByAT, the token fields are read from the top level of the response.
        var response = JSON.JsonDecodeH(req.downloadHandler.text);

        // A response without access_token leaves an empty token in place, and nothing here reports
        // an error for it.
        accessToken = CUtility.TryGetValue(response, "access_token", string.Empty).ToString();
        // expires_in is counted from the moment the response is handled, not from when the request
        // was sent.
        expireTime = Time.realtimeSinceStartup + (float)CUtility.TryGetValue(response, "expires_in", 0f);
    }

    /// <summary>
    /// Fetches the empty form for a lot type and waits for it; end is set in both callbacks because
    /// no completion action is passed to RunCoroutine.
    /// </summary>
    public static IEnumerator GetLotFormByType(string type, System.Action<string> callback, System.Action<string> errorCalback)
    {
        bool end = false;
        // APIGET always calls exactly one of its callbacks, so the wait loop ends on both success
        // and failure.
        CommonHelper.RunCoroutine(APIGET(string.Format("lots/form/{0}", type), (resp) =>
        {
            end = true;
            callback?.Invoke(resp);
        }, (err) =>
        {
            end = true;
            errorCalback?.Invoke(err);
        }), null);

        while (!end)
            yield return null;
    }

    /// <summary>
    /// Fetches the edit form for an existing lot, or a type form when the argument is not numeric.
    /// Example: "125" requests lots/125/form, while "object" requests lots/form/object, the same
    /// path GetLotFormByType builds.
    /// </summary>
    public static IEnumerator GetLotForm(string lotId, System.Action<string> callback, System.Action<string> errorCalback)
    {
        bool end = false;
        // The numeric check alone chooses the path, so an id that happens to be all digits is
        // always treated as a lot id.
        CommonHelper.RunCoroutine(APIGET((MathsEvaluator.IsNumeric(lotId) ? string.Format("lots/{0}/form", lotId) : string.Format("lots/form/{0}", lotId)), (resp) =>
        {
            end = true;
            callback?.Invoke(resp);
        }, (err) =>
        {
            end = true;
            errorCalback?.Invoke(err);
        }), null);

        while (!end)
            yield return null;
    }

    /// <summary>
    /// Creates a new lot derived from the object's lot, sending the object's current size, names,
    /// surfaces and modifiers as the new lot's fields.
    /// </summary>
    public static IEnumerator ClonePOPObjectToNewLot(POPObject pobj, System.Action<string> callback, System.Action<string> errorCalback)
    {
        // A null object ends the coroutine without calling either callback, so callers waiting
        // only on callbacks would not be notified.
        if (pobj == null)
            yield break;

        bool end = false;

        var fieldsList = new List<KeyValuePair<string, object>>();
        // The default arguments apply here: the standard placement modifiers are skipped and
        // material scale overrides are not forced.
        POPObjectToFields(pobj, ref fieldsList);

        CommonHelper.RunCoroutine(CloneLot(pobj.lot, fieldsList, callback, errorCalback), () =>
        {
            end = true;
        });

        while (!end)
            yield return null;
    }

    /// <summary>
    /// Creates a child lot: it reads the source lot's form to get the hidden token, then POSTs
    /// parent_id, lang, token and the given fields to "lots". Every value in modifiedFields must be
    /// non-null, since each is turned into a string.
    /// </summary>
    public static IEnumerator CloneLot(Lot sourceLot, List<KeyValuePair<string, object>> modifiedFields, System.Action<string> callback, System.Action<string> errorCalback)
    {
        var formData = new List<KeyValuePair<string, string>>();
        bool end = false;
        string token = "";

        System.Collections.Hashtable lotForm = null;
        // The error callback is empty on purpose; a failed fetch leaves lotForm null, and that
        // case is reported just below.
        CommonHelper.RunCoroutine(GetLotForm(sourceLot.id, (res) =>
        {
            lotForm = JSON.JsonDecodeH(res);
        }, (err) =>
        {
        }), () =>
        {
            end = true;
        });

        while (!end)
            yield return null;

        // Covers both a failed request and a body that JSON.JsonDecodeH could not decode.
        if (lotForm == null)
        {
            Debug.Log("Can't decode lot form!");
            errorCalback?.Invoke("Can't decode lot form!");
            yield break;
        }

        // The server expects the token taken from the form's hidden_fields back in the POST;
        // without it the request is abandoned and a hint is shown.
        var hiddenHForm = CUtility.TryGetValue(lotForm, "hidden_fields", null) as System.Collections.Hashtable;
        if (hiddenHForm != null)
            token = CUtility.TryGetValue(hiddenHForm, "token", "").ToString();

        if (string.IsNullOrEmpty(token))
        {
            UITHintManager.ShowHint("Token is NULL!");
            errorCalback?.Invoke("Token is null.");
            yield break;
        }

        // parent_id ties the new lot to the source, and the fields are added in a fixed order:
        // parent_id, lang, token, then the caller's fields.
        formData.Add(new KeyValuePair<string, string>("parent_id", sourceLot.id));
        formData.Add(new KeyValuePair<string, string>("lang", UGlobalParameters.lang));
        formData.Add(new KeyValuePair<string, string>("token", token));

        // Values go through ToString, so numbers such as size_x use the current culture's
        // formatting; empty strings are later dropped by APIPOST.
        if (modifiedFields != null && modifiedFields.Count > 0)
            for (int i = 0, cnt = modifiedFields.Count; i < cnt; i++)
                formData.Add(new KeyValuePair<string, string>(modifiedFields[i].Key, modifiedFields[i].Value.ToString()));

        end = false;

        // POST to "lots" with no id in the path creates a lot, while SaveLot and SaveFieldsToLot
        // post to "lots/{id}".
        CommonHelper.RunCoroutine(APIPOST("lots", formData, (resp) =>
        {
            end = true;
            callback?.Invoke(resp);
        }, (err) =>
        {
            end = true;
            errorCalback?.Invoke(err);
        }), null);

        while (!end)
            yield return null;
    }

    /// <summary>
    /// Builds a JSON document describing every furniture item of a group under "objects": lot id,
    /// world position, rotation, scale, the decoded serialized state and, when present, surface
    /// colors.
    /// </summary>
    public static string GroupToLotSate(GroupControl group)
    {
        // Returns an empty string, not an empty JSON object, when there is no group or furniture
        // list.
        if (group == null || group.Furnitures == null)
            return "";

        Hashtable hashGroup = new Hashtable();
        ArrayList objs = new ArrayList();

        Debug.Log(string.Format("GroupToLotSate, group.transform.pos = {0}", group.transform.position));

        for (int i = 0; i < group.Furnitures.Count; i++)
        {
            var pobj = group.Furnitures[i];
            var objH = new Hashtable();
            objH.Add("lotId", pobj.lot.id);
            // The local position is converted through the group's transform, so the stored point
            // is in world space; Vector3 "f3" formatting gives a string such as "(1.000, 0.000,
            // 2.500)".
            objH.Add("position", group.transform.TransformPoint(pobj.transform.localPosition).ToString("f3"));
            
            // Rotation is the world euler angles while size is the local scale, so the two are
            // taken in different spaces.
            objH.Add("rotation", pobj.transform.eulerAngles.ToString("f3"));
            objH.Add("size", pobj.transform.localScale.ToString("f3"));
            // The serialized string is decoded back into a Hashtable so that the state is nested
            // as an object in the output JSON instead of as an escaped string.
            objH.Add("state", JSON.JsonDecodeH((pobj as POPObject).Serialize()));
            
            // The colors key is written only when the object has at least one surface, so readers
            // must treat a missing key as no colors.
            var colors = (pobj as SurfacedObject).GetColors();
            if (colors != null && colors.Count > 0)
            {
                var colorsArr = new ArrayList();
                for (int c = 0; c < colors.Count; c++)
                    colorsArr.Add(colors[c].GetHSurface());
                
                objH.Add("colors", colorsArr);
            }
            objs.Add(objH);
        }

        hashGroup.Add("objects", objs);
        return JSON.JsonEncodeH(hashGroup, true);
    }

    /// <summary>
    /// Saves an object's current size, names, surfaces and modifiers onto the lot it was created
    /// from, through SaveFieldsToLot.
    /// </summary>
    public static IEnumerator SavePOPObjectToLot(POPObject pobj, System.Action<string> callback, System.Action<string> errorCalback)
    {
        // Both the object and its lot are checked here because POPObjectToFields and the lot id
        // both need the lot.
        if (pobj == null || pobj.lot == null)
        {
            errorCalback?.Invoke("popobj is null.");
            yield break;
        }

        var modifiedFields = new List<KeyValuePair<string, object>>();

        POPObjectToFields(pobj, ref modifiedFields);

        bool end = false;
        CommonHelper.RunCoroutine(SaveFieldsToLot(pobj.lot.id, modifiedFields, callback, errorCalback), () =>
        {
            end = true;
        });

        while (!end)
            yield return null;
    }

    /// <summary>
    /// Updates a lot from its in-memory data. The lot's form is fetched first for the hidden token
    /// and for the modifier ids used by LotToFields, and only fields whose key starts with one of
    /// the comma-separated prefixes in fieldsMask are sent; an empty mask sends all of them.
    /// </summary>
    public static IEnumerator SaveLot(Lot lot, System.Action<string> callback, System.Action<string> errorCalback, string fieldsMask = "")
    {
        if (lot == null)
        {
            errorCalback?.Invoke("lot is null.");
            yield break;
        }

        bool end = false;

        Hashtable lotH = null;
        // The form is fetched by lot.id, so a non-numeric id fetches a type form instead, through
        // GetLotForm's path choice.
        CommonHelper.RunCoroutine(GetLotForm(lot.id, (resp) =>
        {
            lotH = JSON.JsonDecodeH(resp);
        }, (err) =>
        {
            ;
        }), () => { end = true; });

        while (!end)
            yield return null;

        // Any fetch or decode failure ends here, because the error callback above only swallows
        // the error.
        if (lotH == null)
        {
            errorCalback?.Invoke("Lot form responce is null.");
            yield break;
        }

        // Same token rule as CloneLot: the server's hidden token from the form has to come back in
        // the update.
        var token = "";
        var headForm = CUtility.TryGetValue(lotH, "hidden_fields", null) as Hashtable;
        if (headForm != null)
            token = CUtility.TryGetValue(headForm, "token", "").ToString();

        if (string.IsNullOrEmpty(token))
        {
            UITHintManager.ShowHint("Token is NULL!");
            errorCalback?.Invoke("Token is null.");
            yield break;
        }

        // These three entries are added before the mask is applied and are therefore always sent.
        var formData = new List<KeyValuePair<string, string>>();
        formData.Add(new KeyValuePair<string, string>("lang", UGlobalParameters.lang));
        formData.Add(new KeyValuePair<string, string>("token", token));
        // Sent as the string "true" alongside the partial field set that the mask can produce.
        formData.Add(new KeyValuePair<string, string>("only_received_fields", "true"));


        var fields = new List<KeyValuePair<string, object>>();
        LotToFields(lot, ref fields, lotH);
        // LotToFields receives the fetched form so it can turn modifiers into "modifiers[]" ids.
        // Example: mask "name,size" keeps name[ru], name[en] and size_x but drops article and
        // type.
        if (fields != null && fields.Count > 0)
            for (int i = 0; i < fields.Count; i++)
                if (CheckFieldsMask(fields[i].Key, fieldsMask))
                    formData.Add(new KeyValuePair<string, string>(fields[i].Key, fields[i].Value.ToString()));

        end = false;

        // Posting to "lots/{id}" targets the existing lot instead of creating one as CloneLot
        // does.
        CommonHelper.RunCoroutine(APIPOST(string.Format("lots/{0}", lot.id), formData, (resp) =>
        {
            end = true;
            callback?.Invoke(resp);
        }, (err) =>
        {
            end = true;
            errorCalback?.Invoke(err);
        }), null);

        while (!end)
            yield return null;
    }

    /// <summary>
    /// Updates a lot with an already flattened field list: it fetches the form for the hidden
    /// token, then POSTs lang, token, only_received_fields and every given field. Unlike SaveLot,
    /// there is no mask and the form is not used for modifier ids.
    /// </summary>
    public static IEnumerator SaveFieldsToLot(string lotId, List<KeyValuePair<string, object>> modifiedFields, System.Action<string> callback, System.Action<string> errorCalback)
    {
        bool end = false;

        Hashtable lotH = null;
        // Fetch errors are ignored here and show up as the null check below.
        CommonHelper.RunCoroutine(GetLotForm(lotId, (resp) =>
        {
            lotH = JSON.JsonDecodeH(resp);
        }, (err) =>
        {
            ;
        }), () => { end = true; });

        while (!end)
            yield return null;

        // The error text is reported as it stands, before any request is sent.
        if (lotH == null)
        {
            errorCalback?.Invoke("Lot form responce is null.");
            yield break;
        }

        var token = "";
        var hiddenHForm = CUtility.TryGetValue(lotH, "hidden_fields", null) as System.Collections.Hashtable;
        if (hiddenHForm != null)
            token = CUtility.TryGetValue(hiddenHForm, "token", "").ToString();

        if (string.IsNullOrEmpty(token))
        {
            UITHintManager.ShowHint("Token is NULL!");
            errorCalback?.Invoke("Token is null.");
            yield break;
        }

        // Order of the form is lang, token, only_received_fields, then the caller's fields in list
        // order.
        var formData = new List<KeyValuePair<string, string>>();

        formData.Add(new KeyValuePair<string, string>("lang", UGlobalParameters.lang));
        formData.Add(new KeyValuePair<string, string>("token", token));
        formData.Add(new KeyValuePair<string, string>("only_received_fields", "true"));



        // Each value must be non-null, because ToString is called on it; empty results are dropped
        // by APIPOST.
        if (modifiedFields != null && modifiedFields.Count > 0)
            for (int i = 0, cnt = modifiedFields.Count; i < cnt; i++)
                formData.Add(new KeyValuePair<string, string>(modifiedFields[i].Key, modifiedFields[i].Value.ToString()));

        end = false;

        // The completion action is null, so the loop below relies on APIGET/APIPOST always calling
        // one of the two callbacks.
        CommonHelper.RunCoroutine(APIPOST(string.Format("lots/{0}", lotId), formData, (resp) =>
        {
            end = true;
            callback?.Invoke(resp);
        }, (err) =>
        {
            end = true;
            errorCalback?.Invoke(err);
        }), null);

        while (!end)
            yield return null;
    }

    /// <summary>
    /// Flattens a lot form's item list into name to value pairs, descending into "group" items and
    /// keeping only "text" and "number" items; other types are ignored.
    /// </summary>
    private static void LotFormToFields(ArrayList form, ref Hashtable fields)
    {
        if (form == null)
            return;

        for (int i = 0; i < form.Count; i++)
        {
            var item = form[i] as Hashtable;
            if (item != null)
            {
                // Items with no type read as "none" and fall through without a matching case.
                switch (CUtility.TryGetValue(item, "type", "none").ToString())
                {
                    case "group":
                        // Recursion shares the same Hashtable, so fields from nested groups land
                        // in one flat table.
                        LotFormToFields(CUtility.TryGetValue(item, "items", null) as ArrayList, ref fields);
                        break;
                    case "text":
                    case "number":
                        // Hashtable.Add throws when two items share a name, including across
                        // nested groups.
                        fields.Add(CUtility.TryGetValue(item, "name", "").ToString(), CUtility.TryGetValue(item, "value", "").ToString());
                        break;

                }
            }
        }
    }

    /// <summary>
    /// Appends one numbered component block per surface: alias, lots, an optional mapping JSON and
    /// a caption in the current language. Numbering starts at 1, so the third surface writes
    /// "component[3][alias]" and so on.
    /// </summary>
    public static void ColorsToFields(System.Collections.Generic.List<FSSurface> colors, ref System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, object>> fields, Lot _lot, bool overrideScale = false)
    {

        if (colors != null)
        {
            // The lot's sets provide the caption and the set-level overrideScale for each surface;
            // with no lot, captions stay empty and only the parameter can turn overrideScale on.
            var lotSets = _lot != null ? _lot.sets : null;
            for (int i = 0; i < colors.Count; i++)
            {
                var colorName = "";
                bool isOvScale = false;
                Color mappColor = Color.white;

                // The first set whose id matches the surface's containerId wins; later matches are
                // not examined.
                if (lotSets != null)
                    for (int s = 0; s < lotSets.Count; s++)
                        if (lotSets[s].id == colors[i].containerId)
                        {
                            colorName = lotSets[s].caption;
                            if (lotSets[s].mapping == null)
                                break;
                            else
                            {
                                isOvScale = lotSets[s].mapping.overrideScale;
                                mappColor = lotSets[s].mapping.color;
                                break;
                            }
                        }

                // The alias is the surface's containerId, which is also what the set lookup above
                // matched on.
                fields.Add(new KeyValuePair<string, object>(string.Format("component[{0}][alias]", i + 1), colors[i].containerId));

                var mLots = "";
                // A material lot whose id starts with "default" is sent as an empty string, and
                // APIPOST then omits that component's lots field.
                if (colors[i].lot != null && !colors[i].lot.id.StartsWith("default"))
                    mLots = colors[i].lot.id;

                fields.Add(new KeyValuePair<string, object>(string.Format("component[{0}][lots]", i + 1), mLots));

                // The mapping block is written only when the surface has a material modifier;
                // otherwise the component has just alias, lots and caption.
                if (colors[i].matMod != null)
                {
                    // The modifier's color replaces the set color picked up above, so the set
                    // color is never written from this method.
                    mappColor = colors[i].matMod.GetColor();

                    var mappingH = new Hashtable();
                    mappingH.Add("color", ColorHelper.HexFromRGB(mappColor));
                    // True when either the matching set or the caller asks for it, so the
                    // parameter can switch it on but never off.
                    mappingH.Add("overrideScale", isOvScale || overrideScale);

                    var offseth = new Hashtable();
                    // Offsets are clamped to the range -10000 to 10000, e.g. an offset x of 25000
                    // is written as 10000.
                    offseth.Add("x", Mathf.Clamp(colors[i].matMod.textureOffset.x, -10000f, 10000f));
                    offseth.Add("y", Mathf.Clamp(colors[i].matMod.textureOffset.y, -10000f, 10000f));

                    mappingH.Add("offset", offseth);

                    var scaleh = new Hashtable();
                    // Scales are clamped to 0 to 10000, so a negative scale such as -2 is written
                    // as 0.
                    scaleh.Add("x", Mathf.Clamp(colors[i].matMod.textureScale.x, 0f, 10000f));
                    scaleh.Add("y", Mathf.Clamp(colors[i].matMod.textureScale.y, 0f, 10000f));

                    mappingH.Add("scale", scaleh);

                    mappingH.Add("angle", colors[i].matMod.mapingRotate);
                    mappingH.Add("props", colors[i].matMod.props);

                    fields.Add(new KeyValuePair<string, object>(string.Format("component[{0}][mapping]", i + 1), JSON.JsonEncodeH(mappingH, true)));
                }

                // The caption key includes the current language, e.g. "component[1][caption][en]",
                // and is an empty string when no set matched.
                fields.Add(new KeyValuePair<string, object>(string.Format("component[{0}][caption][{1}]", i + 1, UGlobalParameters.lang), colorName));
            }
        }
    }

    /// <summary>
    /// Flattens an object into catalog form fields: its current size, names, article, surface
    /// components when it is a SurfacedObject, and its lot's modifiers as numbered params. pobj.lot
    /// must be non-null, since names and modifiers are read from it.
    /// </summary>
    public static void POPObjectToFields(POPObject pobj, ref List<KeyValuePair<string, object>> fields, bool skipStandardModifiers = true, bool overrideScaleMats = false)
    {
        if (pobj == null)
            return;

        // Size comes from the live object, not from the lot, so a resized object saves its new
        // dimensions.
        fields.Add(new System.Collections.Generic.KeyValuePair<string, object>("size_x", pobj.Size.x));
        fields.Add(new System.Collections.Generic.KeyValuePair<string, object>("size_y", pobj.Size.y));
        fields.Add(new System.Collections.Generic.KeyValuePair<string, object>("size_z", pobj.Size.z));
        Debug.Log($"============== = POPObjectToFields size: {pobj.Size}");

        // A Russian name is always present: with lang "en", both name[ru] and name[en] get the lot
        // caption, and with lang "ru" only name[ru] is added.
        if (!UGlobalParameters.lang.Equals("ru"))
            fields.Add(new System.Collections.Generic.KeyValuePair<string, object>("name[ru]", pobj.lot.caption));

        fields.Add(new System.Collections.Generic.KeyValuePair<string, object>("name[" + UGlobalParameters.lang + "]", pobj.lot.caption));
        fields.Add(new System.Collections.Generic.KeyValuePair<string, object>("article", pobj.lot.article));

        if (pobj is SurfacedObject)
        {
            System.Collections.Generic.List<FSSurface> colors = (pobj as SurfacedObject).GetColors();
            ColorsToFields(colors, ref fields, pobj.lot, overrideScaleMats);
        }

        // Modifier values are taken as stored on the lot, except for ReplaceableElement, whose
        // JSON may be rewritten below.
        var mods = pobj.lot.GetModifiers();
        if (mods != null)
        {
            // The counter advances only for modifiers actually written, so numbering stays
            // contiguous. Example: modifiers [RotateOption, A, B] with skipping on give
            // params[1]=A and params[2]=B.
            int paramCounter = 1;
            for (int i = 0; i < mods.Count; i++)
            {
                object value = mods[i].Value;

                // With skipping on, these 20 placement-related keys are never sent; with it off,
                // they are written like any other modifier.
                if (skipStandardModifiers)
                {

                    if (mods[i].Key == "COverFloorControl")
                        continue;
                    if (mods[i].Key == "CHeightOption")
                        continue;
                    if (mods[i].Key == "ResizeRadiusOption")
                        continue;
                    if (mods[i].Key == "WallWidthOption")
                        continue;
                    if (mods[i].Key == "RotateOption")
                        continue;
                    if (mods[i].Key == "ResizeOption")
                        continue;
                    if (mods[i].Key == "WindowOverFloorToZero")
                        continue;
                    if (mods[i].Key == "SnapToCeil")
                        continue;
                    if (mods[i].Key == "ResizeSquareOption")
                        continue;
                    if (mods[i].Key == "OverFurnitureSnap")
                        continue;
                    if (mods[i].Key == "ResizeToAllHeight")
                        continue;
                    if (mods[i].Key == "SnapByBackPlane")
                        continue;
                    if (mods[i].Key == "SetupToCloseByDefault")
                        continue;
                    if (mods[i].Key == "AddPlatband")
                        continue;
                    if (mods[i].Key == "DummyShiftToDown")
                        continue;
                    if (mods[i].Key == "MirroredByX")
                        continue;
                    if (mods[i].Key == "CreateColliderBy2DPlan")
                        continue;
                    if (mods[i].Key == "ShiftOnWall")
                        continue;
                    if (mods[i].Key == "BuiltInTop")
                        continue;
                    if (mods[i].Key == "AddSill")
                        continue;
                }


                // For a replaceable element, the object's current choice, read from option "s_re"
                // plus dumName, is written into the JSON's "default" entry so that the saved lot
                // starts with the current selection.
                if (mods[i].Key == "ReplaceableElement")
                {
                    var bcenterH = (JSON.JsonDecodeH(mods[i].Value as string));
                    if (bcenterH != null)
                    {
                        var defDum = CUtility.TryGetValue(bcenterH, "dumName", "").ToString();
                        if (!string.IsNullOrEmpty(defDum))
                        {
                            // This cast assumes a SurfacedObject; when the option is empty or
                            // missing, the original modifier value is kept.
                            var selDum = (pobj as SurfacedObject).GetOption(string.Format("s_re{0}", defDum), string.Empty).ToString();
                            if (!string.IsNullOrEmpty(selDum))
                            {
                                // Only the decoded copy is changed; the lot's own modifier value
                                // stays as it was.
                                bcenterH["default"] = selDum;
                                value = JSON.JsonEncodeH(bcenterH, true);
                            }
                        }
                    }
                }

                // Each modifier becomes a pair of fields with the same index: its key in params[n]
                // and its value in params_text[n].
                fields.Add(new System.Collections.Generic.KeyValuePair<string, object>(string.Format("params[{0}]", paramCounter), mods[i].Key));
                fields.Add(new System.Collections.Generic.KeyValuePair<string, object>(string.Format("params_text[{0}]", paramCounter), value));
                paramCounter++;
            }
        }


    }

    /// <summary>
    /// Flattens a lot's stored data into catalog form fields. Materials get color, opacity and type
    /// fields and stop early; objects also get size_z, group and plan-type ids, set components, and
    /// modifiers either as form ids or as numbered params, depending on the optional form.
    /// </summary>
    public static void LotToFields(Lot lot, ref List<KeyValuePair<string, object>> fields, System.Collections.Hashtable lotForm = null)
    {
        if (lot == null)
            return;

        // Russian and English names are always written, plus the current language. Example: lang
        // "de" writes name[ru], name[en] and name[de], all with the same caption, while lang "ru"
        // writes name[en] and name[ru].
        if (!UGlobalParameters.lang.Equals("ru"))
            fields.Add(new KeyValuePair<string, object>("name[ru]", lot.caption));

        if (!UGlobalParameters.lang.Equals("en"))
            fields.Add(new KeyValuePair<string, object>("name[en]", lot.caption));

        fields.Add(new KeyValuePair<string, object>($"name[{UGlobalParameters.lang}]", lot.caption));

        // Only Object3D lots are typed "object"; every other root type is sent as "material".
        fields.Add(new KeyValuePair<string, object>("type", lot.rootType == CatalogType.Object3D ? "object" : "material"));

        fields.Add(new KeyValuePair<string, object>("article", lot.article));
        fields.Add(new KeyValuePair<string, object>("size_x", lot.size.x));
        fields.Add(new KeyValuePair<string, object>("size_y", lot.size.y));
        Debug.Log($"============== = LotToFields size: {lot.size}");

        // Material lots have no depth, components or modifiers here, so the method returns right
        // after their fields.
        if (lot.rootType == CatalogType.Material)
        {
            fields.Add(new System.Collections.Generic.KeyValuePair<string, object>("color", ColorHelper.HexFromRGB(lot.color, false)));
            // Alpha is scaled to 0–255 with no decimals, e.g. alpha 1 gives "255" and alpha 0.2
            // gives "51"; the color field above is written without alpha.
            fields.Add(new System.Collections.Generic.KeyValuePair<string, object>("opacity", (lot.color.a * 255).ToString("f0")));
            // The material type is looked up by the lot's props, and its article is sent as
            // props_id; when no match is found, the default type lot's article is used.
            var mtLot = MaterialsManager.GetMaterialTypeLotByProps(lot.props);
            fields.Add(new System.Collections.Generic.KeyValuePair<string, object>("props_id", mtLot != null ? mtLot.article : MaterialsManager.DefaultTypeLot.article));
            fields.Add(new System.Collections.Generic.KeyValuePair<string, object>("surfaces", "[]"));
            // An empty JSON array string is sent for surfaces on every material.
            return;
        }

        // Depth is written only for non-material lots, after the material branch has returned.
        fields.Add(new KeyValuePair<string, object>("size_z", lot.size.z));

        // The group type picks a fixed group id, and any type not listed gets 4.
        if (lot.groupType == CatalogType.Windows)
            fields.Add(new KeyValuePair<string, object>("catalog_lots_groups_id", 2));
        else if (lot.groupType == CatalogType.Doors)
            fields.Add(new KeyValuePair<string, object>("catalog_lots_groups_id", 1));
        else if (lot.groupType == CatalogType.Walls)
            fields.Add(new KeyValuePair<string, object>("catalog_lots_groups_id", 6));
        else if (lot.groupType == CatalogType.GroupFurniture)
            fields.Add(new KeyValuePair<string, object>("catalog_lots_groups_id", 31));
        else if (lot.groupType == CatalogType.TypalRoom)
            fields.Add(new KeyValuePair<string, object>("catalog_lots_groups_id", 14));
        else if (lot.groupType == CatalogType.WallTemplate)
            fields.Add(new KeyValuePair<string, object>("catalog_lots_groups_id", 241));
        else
            fields.Add(new KeyValuePair<string, object>("catalog_lots_groups_id", 4));

        // A plan formula takes priority over the group type: with a formula, the plan type id is
        // 52 whatever the group.
        if (!string.IsNullOrEmpty(lot.planViewFormula))
        {
            fields.Add(new KeyValuePair<string, object>("formula", lot.planViewFormula));
            fields.Add(new KeyValuePair<string, object>("types_on_plan_id", 52));
        }
        else if (lot.groupType == CatalogType.Windows)
            fields.Add(new KeyValuePair<string, object>("types_on_plan_id", 13));
        else if (lot.groupType == CatalogType.Doors)
            fields.Add(new KeyValuePair<string, object>("types_on_plan_id", 12));
        else
            fields.Add(new KeyValuePair<string, object>("types_on_plan_id", 9));

        // Same component numbering as ColorsToFields, but built from the lot's stored sets rather
        // than a live object's surfaces.
        if (lot.sets != null)
        {
            var sets = lot.sets;
            for (int i = 0; i < sets.Count; i++)
            {
                fields.Add(new KeyValuePair<string, object>(string.Format("component[{0}][alias]", i + 1), sets[i].id));

                var mLots = "";
                // Only the first lot id of a set is sent; an empty list gives "".
                if (sets[i].lotids != null && sets[i].lotids.Count > 0)
                    mLots = sets[i].lotids[0];

                fields.Add(new KeyValuePair<string, object>(string.Format("component[{0}][lots]", i + 1), mLots));

                if (sets[i].mapping != null)
                {
                    // Unlike ColorsToFields, offsets here are clamped to 0–10000, so a stored
                    // offset of -0.5 is written as 0.
                    var mapObj = new Hashtable
                            {
                                { "color", ColorHelper.HexFromRGB(sets[i].mapping.color) },
                                { "overrideScale", sets[i].mapping.overrideScale },
                                { "offset", new Hashtable
                                        {
                                                { "x", Mathf.Clamp(sets[i].mapping.offset.x, 0f, 10000f) },
                                                { "y", Mathf.Clamp(sets[i].mapping.offset.y, 0f, 10000f) }
                                        }
                                 },
                                { "scale", new Hashtable
                                        {
                                                { "x", Mathf.Clamp(sets[i].mapping.scale.x, 0f, 10000f) },
                                                { "y", Mathf.Clamp(sets[i].mapping.scale.y, 0f, 10000f) }
                                        }
                                   },
                                { "angle", sets[i].mapping.angle },
                                { "props", sets[i].mapping.matProps }
                            };
                    // The mapping is sent as a JSON string inside one form field, not as nested
                    // form fields.
                    fields.Add(new KeyValuePair<string, object>(string.Format("component[{0}][mapping]", i + 1), JSON.JsonEncodeH(mapObj, true)));
                }
                // A null set caption is sent as an empty string so that ToString in the save
                // methods does not fail.
                fields.Add(new KeyValuePair<string, object>(string.Format("component[{0}][caption][{1}]", i + 1, UGlobalParameters.lang), sets[i].caption ?? ""));
            }
        }


        // Maps a modifier alias to the numeric id the form assigns it; it is filled from the first
        // form entry labeled "Modifiers 2D", and stays empty when no form is given or no such
        // entry exists.
        var availableFields = new Dictionary<string, int>();
        if (lotForm != null)
        {
            // The form is expected to hold a "form" array; only its first "Modifiers 2D" entry is
            // read, and the loop stops there.
            var frm = CUtility.TryGetArray(lotForm, "form");
            for (int i = 0; i < frm.Count; i++)
                if (frm[i] is Hashtable && CUtility.TryGetString(frm[i] as Hashtable, "label", "") == "Modifiers 2D")
                {
                    var items = CUtility.TryGetArray(frm[i] as Hashtable, "items");
                    if (items == null)
                        break;

                    for (int j = 0; j < items.Count; j++)
                        if (items[j] is Hashtable)
                        {
                            var alias = CUtility.TryGetString(items[j] as Hashtable, "alias", "");
                            var value = CUtility.TryGetInt(items[j] as Hashtable, "value", 0);
                            // Entries without an alias are skipped; a repeated alias makes
                            // Dictionary.Add throw.
                            if (!string.IsNullOrEmpty(alias))
                                availableFields.Add(alias, value);
                        }
                    break;
                }
        }

        var mods = lot.GetModifiers();
        if (mods != null)
        {
            int paramCounter = 1;
            // Numbering of params starts at 1 and counts only the modifiers written as params, not
            // those sent as ids or skipped.
            for (int i = 0; i < mods.Count; i++)
            {
                object value = mods[i].Value;
                // Skipping applies only when the form supplied ids; without them every modifier,
                // standard ones included, is written as a param.
                if (availableFields.Count > 0)
                {
                    if (availableFields.ContainsKey(mods[i].Key))
                    {
                        // A modifier the form knows is sent as its numeric id under the repeated
                        // key "modifiers[]" and is not also written as a param.
                        fields.Add(new System.Collections.Generic.KeyValuePair<string, object>("modifiers[]", availableFields[mods[i].Key]));
                        continue;
                    }

                    // These 20 keys match the standard list in POPObjectToFields and are dropped
                    // when the form supplied ids.
                    if (mods[i].Key == "COverFloorControl")
                        continue;
                    if (mods[i].Key == "CHeightOption")
                        continue;
                    if (mods[i].Key == "ResizeRadiusOption")
                        continue;
                    if (mods[i].Key == "WallWidthOption")
                        continue;
                    if (mods[i].Key == "RotateOption")
                        continue;
                    if (mods[i].Key == "ResizeOption")
                        continue;
                    if (mods[i].Key == "WindowOverFloorToZero")
                        continue;
                    if (mods[i].Key == "SnapToCeil")
                        continue;
                    if (mods[i].Key == "ResizeSquareOption")
                        continue;
                    if (mods[i].Key == "OverFurnitureSnap")
                        continue;
                    if (mods[i].Key == "ResizeToAllHeight")
                        continue;
                    if (mods[i].Key == "SnapByBackPlane")
                        continue;
                    if (mods[i].Key == "SetupToCloseByDefault")
                        continue;
                    if (mods[i].Key == "AddPlatband")
                        continue;
                    if (mods[i].Key == "DummyShiftToDown")
                        continue;
                    if (mods[i].Key == "MirroredByX")
                        continue;
                    if (mods[i].Key == "CreateColliderBy2DPlan")
                        continue;
                    if (mods[i].Key == "ShiftOnWall")
                        continue;
                    if (mods[i].Key == "BuiltInTop")
                        continue;
                    if (mods[i].Key == "AddSill")
                        continue;
                }

                // Remaining modifiers are sent as numbered key and value pairs, e.g. params[1] and
                // params_text[1].
                fields.Add(new System.Collections.Generic.KeyValuePair<string, object>(string.Format("params[{0}]", paramCounter), mods[i].Key));
                fields.Add(new System.Collections.Generic.KeyValuePair<string, object>(string.Format("params_text[{0}]", paramCounter), value));
                paramCounter++;
            }

            // When no modifier was written as a param, empty "params[]" and "params_text[]"
            // entries are added.
            if (paramCounter == 1)
            {
                fields.Add(new System.Collections.Generic.KeyValuePair<string, object>(string.Format("params[]"), ""));
                fields.Add(new System.Collections.Generic.KeyValuePair<string, object>(string.Format("params_text[]"), ""));
            }
        }
        else
        {
            // A lot with no modifier list gets the same pair of empty entries.
            fields.Add(new System.Collections.Generic.KeyValuePair<string, object>(string.Format("params[]"), ""));
            fields.Add(new System.Collections.Generic.KeyValuePair<string, object>(string.Format("params_text[]"), ""));
        }
    }

    /// <summary>
    /// Serializes a room alone, cut out of its flat by GetRoomFromFlat, into the project byte
    /// format as JSON; returns null when the cut-out fails.
    /// </summary>
    public static byte[] SerializeRoomToBytes(Room room, bool includeFurniture = true)
    {
        var flatFS = GetRoomFromFlat(room, includeFurniture);
        if (flatFS == null)
            return null;

        return ProjectSaverStatic.SerializeProject(flatFS, ProjectFileFormat.JSON);
    }

    /// <summary>
    /// Same cut-out as SerializeRoomToBytes, but returns the flat's Hashtable form encoded as JSON
    /// text, or an empty string when the cut-out fails.
    /// </summary>
    public static string SerializeRoomToJSON(Room room, bool includeFurniture = true)
    {
        var flatFS = GetRoomFromFlat(room, includeFurniture);
        if (flatFS == null)
            return "";

        return JSON.JsonEncodeH(flatFS.GetHFlat(), true);
    }

    /// <summary>
    /// Serializes the whole flat, then trims the copy down to one room: its floor, its walls,
    /// itself, its points and, optionally, its furniture, and finally clears flat-level views,
    /// cameras, settings and floor annotations. Only the serialized copy is changed, not the live
    /// room.
    /// </summary>
    private static FSFlat GetRoomFromFlat(Room room, bool includeFurniture = true)
    {
        // Returns null when the flat cannot be serialized or has no floor list; the caller turns
        // that into null or "".
        var flatFS = room.myFlat.SerializeToFS(false);
        if (flatFS == null || flatFS.floors == null)
            return null;

        FSFloor floorFS = null;
        int idx = 0;
        // Every removal loop advances the index only when an item is kept, because RemoveAt shifts
        // the next item into the current slot; advancing after a removal would skip it.
        while (idx < flatFS.floors.Count)
        {
            if (flatFS.floors[idx].id != room.myFloor.id)
                flatFS.floors.RemoveAt(idx);
            else
            {
                floorFS = flatFS.floors[idx];
                idx++;
            }
        }

        // Walls are kept by id membership in the room's wall list; List.Contains makes each pass
        // proportional to walls times room walls.
        var ids = new List<int>();
        for (int i = 0; i < room.walls.Count; i++)
            ids.Add(room.walls[i].id);

        idx = 0;
        while (idx < floorFS.walls.Count)
        {
            if (!ids.Contains(floorFS.walls[idx].id))
                floorFS.walls.RemoveAt(idx);
            else
                idx++;
        }
        // Only the room with the same id survives among the floor's rooms.
        idx = 0;
        while (idx < floorFS.rooms.Count)
        {
            if (room.id != floorFS.rooms[idx].id)
                floorFS.rooms.RemoveAt(idx);
            else
                idx++;
        }

        ids = new List<int>();
        for (int i = 0; i < room.points.Count; i++)
            ids.Add(room.points[i].id);

        idx = 0;
        while (idx < floorFS.points.Count)
        {
            if (!ids.Contains(floorFS.points[idx].id))
                floorFS.points.RemoveAt(idx);
            else
                idx++;
        }

        ids = new List<int>();
        var furns = room.GetFurnitures();
        for (int i = 0; i < furns.Count; i++)
            ids.Add(furns[i].id);
        // Furniture is kept when its id appears in room.GetFurnitures(), or all of it is removed
        // when includeFurniture is false.
        idx = 0;
        while (idx < floorFS.furnitures.Count)
        {
            // The continue skips the id check and keeps the index in place, so the loop empties
            // the list from the front.
            if (!includeFurniture)
            {
                floorFS.furnitures.RemoveAt(idx);
                continue;
            }
            if (!ids.Contains(floorFS.furnitures[idx].id))
                floorFS.furnitures.RemoveAt(idx);
            else
                idx++;
        }

        // View, tour, camera, date, estimate and settings data from the whole flat are cleared so
        // that the result describes geometry and contents only.
        flatFS.wSettings = null;
        flatFS.shown360 = "";
        flatFS.shown3D = "";
        flatFS.shownTop = "";
        flatFS.shownTour = "";
        flatFS.cameras = null;
        flatFS.dateInfo = null;
        flatFS.tourLinks = null;
        flatFS.lastEstimateHash = "";
        flatFS.data = "";
        flatFS.settings = null;

        // Floor-level dimensions, substrate, labels and name are cleared as well, for the same
        // reason.
        floorFS.sizes = null;
        floorFS.substrate = null;
        floorFS.labels = null;
        floorFS.name = "";

        return flatFS;
    }

    /// <summary>
    /// Tests a field key against a comma-separated list of prefixes, with an empty mask accepting
    /// every key.
    /// </summary>
    private static bool CheckFieldsMask(string key, string mask)
    {
        // Null or empty mask means no filtering, which is SaveLot's default.
        if (string.IsNullOrEmpty(mask))
            return true;
        // Segments are not trimmed, so "name, size" yields " size", which matches no key starting
        // with "size".
        var maskArr = mask.Split(',', System.StringSplitOptions.None);
        // A plain prefix test: mask "component" accepts "component[2][mapping]". An empty segment,
        // e.g. from a trailing comma in "name,", matches every key, since any string starts with
        // "".
        for (int i = 0; i < maskArr.Length; i++)
            if (key.StartsWith(maskArr[i]))
                return true;

        return false;
    }
}
