/*
 * Builds, signs, sends and retries the app's HTTP requests, and holds the URL and server-address
 * helpers around them. WWWPop is the main path: it merges the common fields from
 * AddCommonPartToRequest into a dictionary, posts them as multipart sections to ServerApi plus the
 * language and a path, refreshes the token before each attempt and allows up to three attempts.
 * The pay coroutines send a check request, read price and deposit from its JSON, may wait for a
 * confirmation dialog, and then send the pay request through WWWPop. Requests created by GetUWR
 * and WWWPop are recorded in a shared list, which HasActiveUWR prunes. The server host depends on
 * IsPelmerel, useTestServer and the current user's domain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using System.Text.RegularExpressions;

public static class WWWHelper
{
    /// <summary>
    /// Public static state that the code here never reads.
    /// </summary>
    public static string WindowURL = string.Empty;

    /// <summary>
    /// Read by CheckURL to decide whether absolute URLs get their scheme replaced; the
    /// DomainProtocol setter keeps it in step, but it can also be assigned directly.
    /// </summary>
    public static bool IsSequre = true;

    private static string domainProtocol = "https:";

    /// <summary>
    /// The scheme, with its trailing colon, that CheckURL puts in front of scheme-relative and bare
    /// URLs; setting it also sets IsSequre to whether the value equals "https:".
    /// </summary>
    public static string DomainProtocol
    {
        get => domainProtocol;
        set
        {
            domainProtocol = value;
            IsSequre = value == "https:";
        }
    }

    /// <summary>
    /// Seconds of real time a single WWWPop attempt may run before it is aborted.
    /// </summary>
    private static float TimeOutDelay = 180;
    /// <summary>
    /// Secret appended to the sorted key=value string in CreateForm before hashing; the dictionary
    /// path signs with SUM instead.
    /// </summary>
    private static string sum { get { return "YOUR_FORM_SIGN_SECRET"; } }
    /// <summary>
    /// Secret appended to the timestamp when WWWPop and AddCommonPartToRequest build the "sign"
    /// field as MD5(ts + SUM).
    /// </summary>
    public static string SUM { get => "YOUR_SIGN_SECRET"; }
    /// <summary>
    /// Product name, a space, the letter v and the application version; sent as User-Agent by
    /// WWWPop and on standalone clients by GetStandaloneReuesrtHeaders.
    /// </summary>
    public static string UserAgent { get { return string.Format("{0} v{1}", Application.productName, Application.version); } }

    public static bool searchByCategoryFilters = false;

    /// <summary>
    /// Cached result of Fingerprint; it stays null until first read.
    /// </summary>
    static string _fingerprint = null;
    /// <summary>
    /// Device identifier, an underscore, then the MD5 of the sorted MAC list joined with the OS
    /// string. It is built on first read and cached, and it is recomputed only if the cache is
    /// empty. AddCommonPartToRequest sends it as the "fingerprint" field.
    /// </summary>
    public static string Fingerprint
    {
        get
        {
            if (string.IsNullOrEmpty(_fingerprint))
            {
                _fingerprint = SystemInfo.deviceUniqueIdentifier + "_" + CEncrypt.Md5Sum(GetMacAdreces() + "_" + SystemInfo.operatingSystem);
            }
            return _fingerprint;
        }
    }

    /// <summary>
    /// Collects the physical addresses of Ethernet interfaces that are up, sorts them so the order
    /// does not depend on enumeration, and joins them with '_'. With no such interface the result
    /// is an empty string, and the fingerprint hash then covers only "_" plus the OS string.
    /// </summary>
    private static string GetMacAdreces()
    {
        List<string> macAdreces = NetworkInterface
    .GetAllNetworkInterfaces().Where(
        nic => nic.OperationalStatus == OperationalStatus.Up &&
               nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet).Select(
                   nic => nic.GetPhysicalAddress().ToString()).ToList();
        macAdreces.Sort();
        return string.Join('_', macAdreces);
    }

    /// <summary>
    /// Builds a WWWForm signed by key order. A "ts" field is added, the keys are sorted ordinally,
    /// each field is added in that order, and the concatenated pairs plus sum are hashed with MD5
    /// into a "sign" field. For example, b=2 and a=1 with ts=T give "a=1b=2ts=T" + sum. A key
    /// passed twice appears twice in the sorted list, and each pass adds the first matching value.
    /// </summary>
    public static WWWForm CreateForm(params KeyValuePair<string, string>[] parameters)
    {
        List<KeyValuePair<string, string>> wparams = new List<KeyValuePair<string, string>>();

        if (parameters != null)
            wparams.AddRange(parameters);

        // The timestamp joins the signed set, so the sign changes with every call.
        wparams.Add(new KeyValuePair<string, string>("ts", PostUtility.TimeStamp));

        List<string> keys = new List<string>();
        foreach (KeyValuePair<string, string> kp in wparams)
            keys.Add(kp.Key);

        keys.Sort(delegate (string x, string y) { return x.CompareTo(y); });

        WWWForm wForm = new WWWForm();
        string sumQuery = string.Empty;
        foreach (string key in keys)
            foreach (KeyValuePair<string, string> kp in wparams)
                if (kp.Key.Equals(key))
                {
                    wForm.AddField(key, kp.Value);
                    sumQuery += string.Format("{0}={1}",key, kp.Value);
                    break;
                }

        // The secret is appended after all pairs; the server side must concatenate in the same
        // sorted order with no separators between pairs.
        sumQuery += sum;
        sumQuery = CEncrypt.Md5Sum(sumQuery);
        wForm.AddField("sign", sumQuery);
        return wForm;
    }


    /// <summary>
    /// Вернуть из ссылки нет ли параметра product.
    /// </summary>
    public static string GetProductIdFromUrl(string url) => GetParametrValueFromUri(url, "product");

    /// <summary>
    /// Вернуть из ссылки нет ли параметра promocode.
    /// </summary>
    public static string GetPromocodeFromUrl(string url) => GetParametrValueFromUri(url, "promocode");

    /// <summary>
    /// Rewrites every "/files." in the URL to "/nocdnfiles." and reports whether any was found;
    /// with no match the out value is the input URL and the result is false.
    /// </summary>
    public static bool ChangeFilesToNocdnIf(string url, out string nocdnurl)
    {
        nocdnurl = url;
        if (!url.Contains("/files."))
            return false;
        nocdnurl = url.Replace("/files.", "/nocdnfiles.");
        return true;
    }

    /// <summary>
    /// Вернуть из ссылки нет ли параметра tariff.
    /// </summary>
    /// <param name="ignoreBusinessvr">Игнорировать если найден businessvr</param>
    public static string GetTariffAliasFromUrl(string url, bool ignoreBusinessvr = true)
    {
        // Returns an empty string when the alias is exactly "businessvr" and ignoreBusinessvr is
        // true; otherwise it returns whatever GetParametrValueFromUri found, "" included.
        var alias = GetParametrValueFromUri(url, "tariff");
        if (ignoreBusinessvr && alias.Equals("businessvr"))
            return "";
        return alias;
    }

    /// <summary>
    /// Prefers an explicit filename query parameter. Otherwise it falls back to Path.GetFileName of
    /// the whole URL, which can still carry the query, so everything from the first '?' on is cut.
    /// For example, ".../img/b.png?v=3" gives "b.png". The result is null when nothing is found.
    /// </summary>
    public static string GetFileNameFromUrl(string url)
    {
        string filename = GetParametrValueFromUri(url, "filename");
        if (String.IsNullOrEmpty(filename))
            filename = Path.GetFileName(url);

        if (String.IsNullOrEmpty(filename))
            return null;
        else
        {
            if (filename.Contains("?"))
                filename = filename.Substring(0, filename.IndexOf("?"));
        }
        return filename;
    }

    /// <summary>
    /// Reads the digits that directly follow a '?'. For example, "tex.png?16890" gives 16890, while
    /// "a?x=1" has no match and gives -1. A run too long for long also gives -1, because TryParse
    /// fails.
    /// </summary>
    public static long GetTimeStumpMarkerFromUrl(string url)
    {
        Regex regex = new Regex(@"\?(?<number>\d+)");
        Match result = regex.Match(url);

        if (result.Success && long.TryParse(result.Groups["number"].Value, out long value))
            return value;
        else
            return -1;
    }

    /// <summary>
    /// Scans the query after the first '?' for arguments that start with param and contain '='; the
    /// last such argument wins. The value is the text between the first and second '=', so
    /// "p?product=12&amp;x=3" with "product" gives "12". A '?' at index 0 is not treated as a
    /// query. The result is "" when nothing matches.
    /// </summary>
    public static string GetParametrValueFromUri(string url, string param)
    {
        string product = "";
        int startIndex = url.IndexOf('?');
        if (startIndex > 0)
        {
            string query = url.Substring(startIndex + 1);
            if (!String.IsNullOrEmpty(query) && query.Length > 0)
            {
                string[] arguments = query.Split('&');
                for (int i = 0; i < arguments.Length; i++)
                {
                    if (arguments[i].StartsWith(param) && arguments[i].Contains("="))
                        product = arguments[i].Split('=')[1];
                }
            }
        }
        return product;
    }

    public static string CombineUrl(string baseUrl, params string[] parts)
    {
        if (parts == null)
            return baseUrl;

        StringBuilder sb = new StringBuilder();
        sb.Append(baseUrl.TrimEnd('/'));
        for (int i = 0; i < parts.Length; i++)
        {
            if (!string.IsNullOrEmpty(parts[i]))
            {
                sb.Append('/');
                sb.Append(parts[i].TrimEnd('/').TrimStart('/'));
            }
        }
        sb.Append('/');

        return sb.ToString();
    }

    public static string CheckURL(string url)
    {
        if (String.IsNullOrEmpty(url))
            return url;
        string res = url;
        if (url.IndexOf("//") == 0)
            res = string.Format("{0}{1}", DomainProtocol, url);
        else
           if (IsSequre)
        {
            // A colon at index 0 or no colon at all means no scheme; the else branch then treats
            // the whole string as host and path.
            int protocolStart = url.IndexOf(':');
            if (protocolStart > 0)
            {
                string urlProtocol = url.Substring(0, protocolStart + 1);
                if (!urlProtocol.Equals("file:") && urlProtocol != DomainProtocol)
                    res = string.Format("{0}{1}", DomainProtocol, url.Substring(protocolStart + 1));
            }
            else
                res = string.Format("{0}//{1}", domainProtocol, url);
        }
        // Only spaces are encoded here; other characters pass through as they are.
        return res.Replace(" ", "%20");
    }

    /// <summary>
    /// One-line diagnostic: URL, status code in brackets, body, then the HTTP and network error
    /// flags and the error text. It reads downloadHandler.text, so the request needs a download
    /// handler.
    /// </summary>
    public static string UWRToString(UnityWebRequest wr)
    {
        return String.Format("Request to {0}, response is [{4}]{1}\nHttpError: {2}\nNetworkError: {3}\nErrorText: {5}", wr.url, wr.downloadHandler.text, wr.isHttpError, wr.isNetworkError, wr.responseCode, wr.error);
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, this is an HTTP error, or a network error whose
    /// text lacks "Failed to receive data", or a missing download handler. The network error with
    /// that text alone does not count as an error.
    /// </summary>
    public static bool IsUWRError(UnityWebRequest wr)
    {
        return (wr.isHttpError || wr.isNetworkError && !wr.error.Contains("Failed to receive data"))
            || wr.downloadHandler == null;
    }

    /// <summary>
    /// Создает стандартный запрос
    /// Применяет CheckURL к url
    /// </summary>
    public static UnityWebRequest GetUWR(string url, Dictionary<string, object> fields)
    {
        // Null values are skipped. File sections go in as binary data under their own section name
        // rather than the dictionary key, and any other value is sent as its ToString().
        WWWForm wForm = new WWWForm();
        foreach (var fieldName in fields.Keys)
        {
            var field = fields[fieldName];
            if (field != null)
            {
                if (field is MultipartFormFileSection)
                    wForm.AddBinaryData((field as MultipartFormFileSection).sectionName, (field as MultipartFormFileSection).sectionData, (field as MultipartFormFileSection).fileName, (field as MultipartFormFileSection).contentType);
                else
                    wForm.AddField(fieldName, field.ToString());
            }
        }
        // Adds Authorization and User-Agent on standalone clients before the request is built.
        var headers = GetStandaloneReuesrtHeaders(wForm.headers);
        return GetUWR(url, wForm, headers);
    }

    /// <summary>
    /// Создает стандартный запрос
    /// Применяет CheckURL к url
    /// </summary>
    public static UnityWebRequest GetUWR(string url, WWWForm form = null, Dictionary<string, string> headers = null, bool isTexture = false)
    {
        // Every request built here is normalised by CheckURL first and registered by AddUWR, so
        // HasActiveUWR can see it. A texture download takes priority over a form; without a form
        // the request is a GET.
        url = CheckURL(url);
        UnityWebRequest wr = null;
        if (isTexture)
            wr = UnityWebRequestTexture.GetTexture(url);
        else if (form != null)
            wr = UnityWebRequest.Post(url, form);
        else
            wr = UnityWebRequest.Get(url);

        if (headers != null)
            foreach (var item in headers)
                wr.SetRequestHeader(item.Key, item.Value);

        AddUWR(wr);
        return wr;
    }

    /// <summary>
    /// Создает стандартный запрос
    /// Применяет CheckURL к url
    /// </summary>
    [Obsolete("WWW is deprecated.")]
    public static WWW GetWWW(string url)
    {
        // Wrappers around the legacy WWW class that only apply CheckURL; unlike GetUWR, they do
        // not register the request in the active list.
        return new WWW(CheckURL(url));
    }
    /// <summary>
    /// Создает стандартный запрос
    /// Применяет CheckURL к url
    /// </summary>
    [Obsolete("WWW is deprecated.")]
    public static WWW GetWWW(string url, byte[] postData)
    {
        return new WWW(CheckURL(url), postData);
    }

    /// <summary>
    /// Создает стандартный запрос
    /// Применяет CheckURL к url
    /// </summary>
    [Obsolete("WWW is deprecated.")]
    public static WWW GetWWW(string url, WWWForm form)
    {
        return new WWW(CheckURL(url), form);
    }

    /// <summary>
    /// Создает стандартный запрос
    /// Применяет CheckURL к url
    /// </summary>
    [Obsolete("WWW is deprecated.")]
    public static WWW GetWWW(string url, byte[] postData, Dictionary<string, string> headers)
    {
        return new WWW(CheckURL(url), postData, headers);
    }

    /// <summary>
    /// Создает запрос на указанный url и заполняет поля данными из словаря.
    /// </summary>
    private static void Add(string url, Dictionary<string, object> wForm, Action callback, Action errorCallback)
    {
        CommonHelper.RunCoroutine(WWWPop(url, wForm, (resp) =>
        {
            if (callback != null)
                callback();
        }, (err) =>
        {
            if (errorCallback != null)
                errorCallback();
        }), null);
    }

    /// <summary>
    /// Coroutine that checks and then pays for goods on the saved project. The check request's JSON
    /// "data" supplies price and deposit. The pay form gets the project bytes as a file, resolution
    /// stats and floor id. A confirmation dialog is shown unless payment can go straight through. A
    /// negative stepOffset means the caller drives the progress bar, so this method neither updates
    /// nor hides it.
    /// </summary>
    public static IEnumerator CheckSavePayProduct(int goodsId, string act, string amount, Dictionary<string, object> wFormPay, string textPay, string textCountPay, Action<string> callback, Action<string> errorCallback, int stepOffset = 0, int stepCount = 2, bool isPreview = false)
    {
        // A project id is required because both requests send it as "id".
        if (string.IsNullOrEmpty(UGlobalParameters.ProjectId))
        {
            errorCallback?.Invoke("Project not saved!");
            UITHintManager.ShowHintFromTranslation("Save project before");
            yield break;
        }
        bool useCustomControl = stepOffset < 0;
        if (!useCustomControl)
            ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("check product"), stepOffset, stepCount);
        string result = string.Empty;
        string error = string.Empty;
        string urlCheck = "/projects/checkProduct";
        string urlAdd = "/projects/payProduct";
        string btnPayCaptionKey = "pay";
        string btnPayCountCaptionKey = "pay count";
        string captionPay = LanguageManager.GetTranslateWord("confirm payment");

        var good = StoreManager.GetGoods(goodsId);
        var wFormCheck = new Dictionary<string, object>()
        {
            { "goodsId", goodsId.ToString() },
            { "act", act },
            { "id", UGlobalParameters.ProjectId }
        };
        // The string "0" means no amount, and the field is omitted from both forms.
        if (amount != "0")
            wFormCheck.Add("amount", amount);

        if (isPreview)
        {
            // Preview is flagged on the check form and, before any pay fields are added, on the
            // pay form, which is created here if the caller passed null.
            wFormCheck.Add("preview", 1);
            if (wFormPay == null)
                wFormPay = new Dictionary<string, object>();
            wFormPay.Add("preview", 1);
        }

        // WWWPop reports through callbacks, so the result and the error are captured into locals
        // and inspected after it finishes.
        yield return WWWPop(urlCheck, wFormCheck, (res) => result = res, (err) => error = err);

        if (!string.IsNullOrEmpty(error))
        {
            errorCallback?.Invoke(error);
            ProgressBarManager.Hide();
            yield break;
        }

        Hashtable jsonObj = JSON.JsonDecodeH(result);
        if (jsonObj == null)
        {
            errorCallback?.Invoke("Decode responce false!");
            ProgressBarManager.Hide();
            yield break;
        }
        // The cast throws if "data" holds something other than a Hashtable; a missing key gives
        // null, handled below.
        Hashtable data = (Hashtable)jsonObj["data"];
        if (data == null)
        {
            errorCallback?.Invoke("Data is null!");
            ProgressBarManager.Hide();
            yield break;
        }
        // A failed response still ends with the error callback, after a limit balloon (when the
        // text contains "Out of limit") or a tariff hint (when it contains "Method not allowed").
        if (!ServerErrorAnalizer.AnalizeResponse(jsonObj))
        {
            string errorText = CUtility.TryGetString(jsonObj, "errorText", "");
            if (errorText.Contains("Out of limit"))
            {
                if (data != null)
                    URGui.ShowBaloonCreateRenderLate((string)data["url"], LanguageManager.GetTranslateWord(UGlobalParameters.isPartner ? "out_of_cash" : "out_of_count"), good);
                else
                    UITHintManager.ShowHintFromTranslation("out_of_cash");
            }
            else if (errorText.Contains("Method not allowed"))
                UITHintManager.ShowHintFromTranslation("Not allowed on user tariff");

            errorCallback?.Invoke(errorText);
            ProgressBarManager.Hide();
            yield break;
        }

        if (!useCustomControl)
            ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("pay product"), stepOffset + 1, stepCount);

        if (wFormPay == null)
            wFormPay = new Dictionary<string, object>();

        // These Add calls throw if the caller's pay dictionary already holds the same keys, so
        // callers pass only extra fields.
        wFormPay.Add("act", act);
        wFormPay.Add("goodsId", goodsId.ToString());
        wFormPay.Add("id", UGlobalParameters.ProjectId);
        if (amount != "0")
            wFormPay.Add("amount", amount);

        // Floor "0" is sent when the whole house is exported; otherwise the current floor id is
        // sent.
        if (HiddenControlPanel.exportFullHouse)
            wFormPay.Add("floorId", "0");
        else
            wFormPay.Add("floorId", ProjectsManager.CurrentFlat.CurrentFloorID.ToString());

        // When a "task" or "data" entry holds JSON with a script string, the render resolution and
        // quality are derived from it for the stats fields; "task" is preferred when both exist.
        if (wFormPay.ContainsKey("data") || wFormPay.ContainsKey("task"))
        {
            var hashData = JSON.JsonDecodeH(wFormPay[wFormPay.ContainsKey("task") ? "task" : "data"].ToString());
            if (hashData != null)
            {
                string scriptData = CUtility.TryGetString(hashData, "data", "");
                if (!string.IsNullOrEmpty(scriptData))
                {
                    // Resolution comes from the script's "res" value, falling back to the goods'
                    // Resolution. A single number is squared, so "1920" becomes "1920x1920".
                    string res = FUtilities.GetValueFromString("res", scriptData);
                    if (string.IsNullOrEmpty(res) && good != null)
                        res = good.Resolution;

                    if (!string.IsNullOrEmpty(res) && !res.Contains("x"))
                        res += "x" + res;

                    // resVal keeps the unrotated width and height; the orientation and panorama
                    // steps below read from it, not from the already rotated res.
                    string[] resVal = res.Split("x");
                    if (resVal.Length > 1)
                    {
                        // With "1920x1080", vertical gives "1080x1920" and square gives
                        // "1080x1080"; any other orientation, horizontal by default, leaves res as
                        // it is.
                        string orientation = FUtilities.GetValueFromString("orientation", scriptData, ';', '=', "horizontal");
                        if (orientation.Equals("vertical"))
                            res = resVal[1] + "x" + resVal[0];
                        else
                        {
                            if (orientation.Equals("square"))
                            {
                                float squarValue = Mathf.Min(CUtility.ToFloat(resVal[0]), CUtility.ToFloat(resVal[1]));
                                res = string.Format("{0}x{1}", squarValue, squarValue);
                            }
                        }

                        // For panorama and tour uploads, the smaller side sets a 2:1 size: for
                        // "1920x1080" the scale is 1080, giving "4320x2160".
                        if (act.Equals("uploadPanorama") || act.Equals("uploadTour"))
                        {
                            // panorama resolution always is 4:2
                            float scale = Mathf.Min(CUtility.ToFloat(resVal[0]), CUtility.ToFloat(resVal[1]));
                            res = string.Format("{0:f0}x{1:f0}", scale * 4, scale * 2);
                        }                           
                    }

                    var panoCamId = FUtilities.GetValueFromString("panoCamId", scriptData);

                    // The rcOverrideFileSufix value from the script is sent as the quality stat
                    // when it is non-empty.
                    string orientationOv = FUtilities.GetValueFromString("rcOverrideFileSufix", scriptData, ';', '=', string.Empty);
                    if (!string.IsNullOrEmpty(res))
                        wFormPay.Add("stat[resolution]", res);

                    if (!string.IsNullOrEmpty(orientationOv))
                        wFormPay.Add("stat[quality]", orientationOv);
                }
            }
        }
        // The project is serialised right before paying so the uploaded file matches the current
        // state; a null result aborts with the error callback and a hint.
        byte[] bytes = ProjectSaverStatic.ProjectToBytes();
        if (bytes == null)
        {
            errorCallback?.Invoke("Error then save project");
            UITHintManager.ShowHintFromTranslation("Error then save project");
            ProgressBarManager.Hide();
            yield break;
        }
        wFormPay.Add("project_file", new MultipartFormFileSection("project_file", bytes, "file.u3d", "multipart/form-data"));

        // A missing price reads as -1, so it is not taken for free. The deposit is truncated to an
        // int.
        float price = CUtility.TryGetFloat(data, "price", -1);
        int deposit = (int)CUtility.TryGetFloat(data, "deposit");
        // Payment skips the dialog when the client config does not ask for a zero-pay window and
        // the deposit is non-negative. Otherwise it skips the dialog only when everything is free:
        // for a positive goods id the goods price, the price and the deposit must all be 0;
        // without a goods id, price and deposit must be 0.
        bool goDirectToBlueInk = !UGlobalParameters.clientConfig.showApllyZeroPayWindow && deposit >= 0;
        if (!goDirectToBlueInk)
        {
            if (goodsId > 0)
            {
                if (good != null && good.Price == 0 && price == 0 && deposit == 0)
                    goDirectToBlueInk = true;
            }
            else
            {
                if (price == 0 && deposit == 0)
                    goDirectToBlueInk = true;
            }
        }

        // A zero price switches the message to the count template, formatted with the deposit, and
        // the button to the "pay count" key; otherwise the price and the store currency fill
        // textPay.
        if (price == 0)
        {
            textPay = string.Format(textCountPay, deposit);
            btnPayCaptionKey = btnPayCountCaptionKey;
        }
        else
            textPay = string.Format(textPay, price.ToString(), StoreManager.Currency);

        if (!goDirectToBlueInk)
        {
            // The dialog reports through its actions, so the coroutine polls every frame until one
            // of them clears waitForUser. The first action marks the payment as canceled.
            bool waitForUser = true;
            bool canceled = false;
            ConfirmBaloonGUI.handler.CreateConfirmationBaloon(captionPay, textPay, LanguageManager.GetTranslateWord(btnPayCaptionKey),
                LanguageManager.GetTranslateWord("33_cancel"), () =>
                {
                    canceled = true;
                    waitForUser = false;
                }, () =>
                {
                    waitForUser = false;
                }, true, true);
            while (waitForUser)
                yield return null;
            if (canceled)
            {
                if (errorCallback != null)
                    errorCallback("User cancel pay!");
                if (!useCustomControl)
                    ProgressBarManager.Hide();
                yield break;
            }
        }

        // onlyOneTry is true, so the pay request is sent at most once and WWWPop does not retry
        // it.
        yield return WWWPop(urlAdd, wFormPay, callback, errorCallback, true);
        if (!useCustomControl)
            StoreManager.UpdateGoods();
        yield return null;
        if (!useCustomControl)
            ProgressBarManager.Hide();
    }

    /// <summary>
    /// Runs the full overload without preview and with amount "0", and waits for it on the caller's
    /// coroutine. CommonHelper.RunCoroutine's completion action sets the end flag.
    /// </summary>
    public static IEnumerator CheckAndPayProduct(int goodsId, string act, Dictionary<string, object> wFormAdd, string textPay, string textCountPay, Action<string> callback, Action errorCallback)
    {
        bool end = false;
        CommonHelper.RunCoroutine(CheckAndPayProduct(goodsId, act, false, "0", wFormAdd, textPay, textCountPay, callback, errorCallback), () => end = true);
        while (!end)
            yield return null;
    }

    /// <summary>
    /// Check-and-pay without saving project bytes: builds matching check and pay forms, adding "id"
    /// only when ProjectId is not "0", and delegates to CheckSaveAddRequest. A successful payment
    /// also triggers StoreManager.UpdateGoods.
    /// </summary>
    public static IEnumerator CheckAndPayProduct(int goodsId, string act, bool preview, string amount, Dictionary<string, object> wFormPay, string textPay, string textCountPay, Action<string> callback, Action errorCallback)
    {
        Dictionary<string, object> wFormCheck = new Dictionary<string, object>()
        {
            { "goodsId", goodsId.ToString() },
            { "act", act },
        };
        if (preview)
            wFormCheck.Add("preview", "1");
        if (amount != "0")
            wFormCheck.Add("amount", amount);
        if (UGlobalParameters.ProjectId != "0")
            wFormCheck.Add("id", UGlobalParameters.ProjectId);

        if (wFormPay == null)
            wFormPay = new Dictionary<string, object>();

        wFormPay.Add("act", act);
        wFormPay.Add("goodsId", goodsId.ToString());
        if (UGlobalParameters.ProjectId != "0")
            wFormPay.Add("id", UGlobalParameters.ProjectId);
        if (amount != "0")
            wFormPay.Add("amount", amount);
        if (preview)
            wFormPay.Add("preview", "1");
        if (HiddenControlPanel.exportFullHouse)
            wFormPay.Add("floorId", "0");
        else
            wFormPay.Add("floorId", ProjectsManager.CurrentFlat.CurrentFloorID.ToString());

        bool end = false;
        CommonHelper.RunCoroutine(CheckSaveAddRequest("/projects/checkProduct", "/projects/payProduct", wFormCheck, wFormPay, LanguageManager.GetTranslateWord("confirm payment"),
            textPay, textCountPay, (resp) =>
            {
                if (callback != null)
                    callback(resp);
                StoreManager.UpdateGoods();
            }, errorCallback), () => end = true);
        while (!end)
            yield return null;
    }

    /// <summary>
    /// Uses the same dictionary for the check and the add request. WWWPop adds the common fields to
    /// it during the check, and because those fields are added only when missing, the add request
    /// reuses the check's sign and ts.
    /// </summary>
    public static IEnumerator CheckSaveAddRequest(string urlCheck, string urlAdd, Dictionary<string, object> wForm, string captionPay, string textPay, string textCountPay, Action<string> callback, Action errorCallback, string btnPayCaptionKey = "pay", string btnPayCountCaptionKey = "pay count")
    {
        bool end = false;
        CommonHelper.RunCoroutine(CheckSaveAddRequest(urlCheck, urlAdd, wForm, wForm, captionPay, textPay, textCountPay, callback, errorCallback, btnPayCaptionKey, btnPayCountCaptionKey), () => end = true);
        while (!end)
            yield return null;
    }

    /// <summary>
    /// Check request, then either a direct add request or a confirmation dialog whose confirm
    /// action sends it. Every failure path calls the parameterless error callback, and the progress
    /// bar is shown and hidden only when showProgress is set. The add request runs with onlyOneTry
    /// only in the free, direct case.
    /// </summary>
    public static IEnumerator CheckSaveAddRequest(string urlCheck, string urlAdd, Dictionary<string, object> wFormCheck, Dictionary<string, object> wFormAdd, string captionPay, string textPay, string textCountPay, Action<string> callback, Action errorCallback, string btnPayCaptionKey = "pay", string btnPayCountCaptionKey = "pay count", bool showProgress = false, int startStep = 0, int countSteps = 2)
    {
        if (showProgress)
            ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("check product"), startStep, countSteps);
        string result = string.Empty;
        string error = string.Empty;
        yield return WWWPop(urlCheck, wFormCheck, (res) => result = res, (err) => error = err);
        if (!string.IsNullOrEmpty(error))
        {
            if (errorCallback != null)
                errorCallback();
            if (showProgress)
                ProgressBarManager.Hide();
            yield break;
        }

        Hashtable jsonObj = JSON.JsonDecodeH(result);
        if (jsonObj == null)
        {
            if (errorCallback != null)
                errorCallback();
            if (showProgress)
                ProgressBarManager.Hide();
            yield break;
        }

        Hashtable data = (Hashtable)jsonObj["data"];
        // A missing "data" object is an error unless Application.version equals the one hard-coded
        // version string; in that case the flow continues with data null, and price and deposit
        // are read from it by TryGetFloat.
        if (data == null && Application.version!="1.0.43")
        {
            if (errorCallback != null)
                errorCallback();
            if (showProgress)
                ProgressBarManager.Hide();
            yield break;
        }
        else
        {
            // Only "Out of limit" ends the flow here. A "Method not allowed" text shows a hint and
            // then falls through to the success check below.
            if (!ServerErrorAnalizer.AnalizeResponse(jsonObj))
            {
                string errorText = CUtility.TryGetString(jsonObj, "errorText", "");
                if (errorText.Contains("Out of limit"))
                {
                    if (errorCallback != null)
                        errorCallback();

                    if (data != null)
                        URGui.ShowBaloonCreateRenderLate((string)data["url"], LanguageManager.GetTranslateWord(UGlobalParameters.isPartner ? "out_of_cash" : "out_of_count"));
                    else
                        UITHintManager.ShowHintFromTranslation("out_of_cash");
                    
                    if (showProgress)
                        ProgressBarManager.Hide();
                    yield break;
                }
                else if (errorText.Contains("Method not allowed"))
                    UITHintManager.ShowHintFromTranslation("Not allowed on user tariff");
            }

            // The unboxing cast expects a bool under "success"; a missing or non-bool value
            // throws.
            if ((bool)jsonObj["success"])
            {
                bool waitForAsk = false;
                float price = CUtility.TryGetFloat(data, "price", -1);
                int deposit = (int)CUtility.TryGetFloat(data, "deposit");
                bool goDirectToBlueInk = !UGlobalParameters.clientConfig.showApllyZeroPayWindow && deposit >= 0;
                // The else pairs with the whole condition, so the all-free check without goods
                // runs whenever goDirectToBlueInk was already true or the add form has no
                // "goodsId".
                if (!goDirectToBlueInk && wFormAdd.ContainsKey("goodsId"))
                {
                    var good = StoreManager.GetGoods(CUtility.ToInt(wFormAdd["goodsId"].ToString()));
                    if (good != null && good.Price == 0 && price == 0 && deposit == 0)
                        goDirectToBlueInk = true;
                }
                else
                    if (price == 0 && deposit == 0)
                    goDirectToBlueInk = true;

                if (showProgress)
                    ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("pay product"), startStep + 1, countSteps);

                // A free, direct order posts the add request once and returns at once; a zero
                // price that still needs confirmation formats the count text with the deposit
                // instead.
                if (price == 0)
                {
                    if (goDirectToBlueInk)
                    {
                        yield return WWWPop(urlAdd, wFormAdd, (resp) =>
                        {
                            if (callback != null)
                                callback(resp);
                        }, (err) =>
                        {
                            if (errorCallback != null)
                                errorCallback();
                        },true);
                        if (showProgress)
                            ProgressBarManager.Hide();
                        yield break;
                    }
                    else
                    {
                        textPay = string.Format(textCountPay, deposit);
                        btnPayCaptionKey = btnPayCountCaptionKey;
                    }
                }
                else
                    textPay = string.Format(textPay, price.ToString(), StoreManager.Currency);

                // Set before either branch starts the add request; the dialog's cancel action or
                // the add coroutine's completion clears it, ending the wait loop below.
                waitForAsk = true;

                if (!goDirectToBlueInk)
                    ConfirmBaloonGUI.handler.CreateConfirmationBaloon(captionPay, textPay, LanguageManager.GetTranslateWord(btnPayCaptionKey),
                    LanguageManager.GetTranslateWord("33_cancel"), () =>
                    {
                        if (errorCallback != null)
                            errorCallback();
                        waitForAsk = false;
                    }, () =>
                    {
                        // After confirmation the add request runs with retries allowed, unlike the
                        // free, direct case above.
                        CommonHelper.RunCoroutine(WWWPop(urlAdd, wFormAdd, (resp) =>
                        {
                            if (callback != null)
                                callback(resp);
                        }, (err) =>
                        {
                            if (errorCallback != null)
                                errorCallback();
                        }), () =>
                        {
                            waitForAsk = false;
                        });
                    }, true, true);
                else
                    CommonHelper.RunCoroutine(WWWPop(urlAdd, wFormAdd, (resp) =>
                    {
                        if (callback != null)
                            callback(resp);
                    }, (err) =>
                    {
                        if (errorCallback != null)
                            errorCallback();
                    }), () =>
                    {
                        waitForAsk = false;
                    });

                while (waitForAsk)
                    yield return null;
            }
            else
                if (errorCallback != null)
                errorCallback();

            yield return null;
            if (showProgress)
                ProgressBarManager.Hide();
        }
    }

    /// <summary>
    /// Sends a request carrying only the signature and timestamp; the full overload then adds the
    /// common fields, current team id included.
    /// </summary>
    public static IEnumerator WWWPop(string url, Action<string> callback, Action<string> errorCallback, bool breakOnInvalidGrant = false)
    {
        Dictionary<string, object> wForm = new Dictionary<string, object>();
        string timestamp = PostUtility.TimeStamp;
        wForm.Add("sign", CEncrypt.Md5Sum(timestamp + WWWHelper.SUM));
        wForm.Add("ts", timestamp);
        yield return WWWPop(url, wForm, callback, errorCallback, false, true, breakOnInvalidGrant);
    }

    /// <summary>
    /// Fills in missing common fields without overwriting anything the caller set: sign and ts (MD5
    /// of ts + SUM), team_id when a team is selected, fingerprint, analytics client id, app id and
    /// license. The dictionary is changed in place, so a reused dictionary keeps these values.
    /// </summary>
    public static void AddCommonPartToRequest(Dictionary<string, object> wForm, bool addCurrentTeamId = true)
    {        
        if (!wForm.ContainsKey("sign"))
        {
            string timestamp = PostUtility.TimeStamp;
            wForm.Add("sign", CEncrypt.Md5Sum(timestamp + SUM));
            wForm.Add("ts", timestamp);
        }

        if (addCurrentTeamId && !wForm.ContainsKey("team_id") && TeamObject.CurrentTeamId > 0)
            wForm.Add("team_id", TeamObject.CurrentTeamId);        
        if (!wForm.ContainsKey("fingerprint"))
            wForm.Add("fingerprint", Fingerprint);
        if (!wForm.ContainsKey("web_clientID"))
            wForm.Add("web_clientID", AnalyticsManager.Web_GA_ClientID);
        if (!wForm.ContainsKey("app_id") && !string.IsNullOrEmpty(UGlobalParameters.AppId))
            wForm.Add("app_id", UGlobalParameters.AppId);
        if (!wForm.ContainsKey("license") && !string.IsNullOrEmpty(ProfileManager.CurrentTeamLicense))
            wForm.Add("license", ProfileManager.CurrentTeamLicense);
    }

    /// <summary>
    /// Unlike AddCommonPartToRequest, this overwrites an existing "license" entry with the current
    /// team license; nothing changes when no license is known.
    /// </summary>
    public static void UpdateLicenseIn(Dictionary<string, object> wForm)
    {	
		if(!string.IsNullOrEmpty(ProfileManager.CurrentTeamLicense))
		{
		    if (wForm.ContainsKey("license"))
			    wForm.TrySetValueByKey("license", ProfileManager.CurrentTeamLicense);
		    else
			    wForm.Add("license", ProfileManager.CurrentTeamLicense);
		}
	}

    /// <summary>
    /// Добавит в форму общую часть.
    /// </summary>
    public static void AddCommonPartToRequest(WWWForm wForm, StringBuilder sb = null)
    {
        // The WWWForm variant adds fields unconditionally and adds no signature. When a
        // StringBuilder is given, it also appends a log line for each field added.
        if (TeamObject.CurrentTeamId > 0)
        {
            wForm.AddField("team_id", TeamObject.CurrentTeamId);
            if (sb != null)
                sb.AppendFormat("\tteam_id: {0}\n", TeamObject.CurrentTeamId);
        }            
        wForm.AddField("fingerprint", Fingerprint);
        if (sb != null)
            sb.AppendFormat("\tfingerprint: {0}\n", Fingerprint);
        wForm.AddField("web_clientID", AnalyticsManager.Web_GA_ClientID);
        if (sb != null)
            sb.AppendFormat("\nweb_clientID: {0}\n", AnalyticsManager.Web_GA_ClientID);
        if (!string.IsNullOrEmpty(UGlobalParameters.AppId))
        {
            wForm.AddField("app_id", UGlobalParameters.AppId);
            if (sb != null)
                sb.AppendFormat("\tapp_id: {0}\n", UGlobalParameters.AppId);
        }
        if (!string.IsNullOrEmpty(ProfileManager.CurrentTeamLicense))
        {
            wForm.AddField("license", ProfileManager.CurrentTeamLicense);
            if (sb != null)
                sb.AppendFormat("\tlicense: {0}\n", ProfileManager.CurrentTeamLicense);
        }
    }

    /// <summary>
    /// Changes and returns the dictionary it receives; only standalone clients get Authorization,
    /// when authorised, and User-Agent.
    /// </summary>
    public static Dictionary<string, string> GetStandaloneReuesrtHeaders(Dictionary<string, string> wFormHeaders)
    {
        var headers = wFormHeaders;
        if (UGlobalParameters.TypeOfRun == TypeWork.StandaloneClient)
        {
            if (UGlobalParameters.CurrentUser.Authorized)
                headers["Authorization"] = UGlobalParameters.CurrentUser.Authorization;
            headers["User-Agent"] = UserAgent;
        }
        return headers;
    }

    /// <summary>
    /// Sends the form as multipart POST to ServerApi/lang/url, so "/projects/payProduct" becomes
    /// ServerApi + "/en/projects/payProduct" for English. At most three attempts are made (one with
    /// onlyOneTry). Each attempt waits for token validation, has a TimeOutDelay timeout and is
    /// registered through AddUWR. The callback gets the body text after a successful attempt; the
    /// error callback gets a short reason.
    /// </summary>
    public static IEnumerator WWWPop(string url, Dictionary<string, object> wForm, Action<string> callback, Action<string> errorCallback, bool onlyOneTry = false, bool addCurrentTeamId = true, bool breakOnInvalidGrant = false)
    {
        // The caller's dictionary is changed here and keeps the common fields afterwards.
        AddCommonPartToRequest(wForm, addCurrentTeamId);     

        List<IMultipartFormSection> fieldsMP = new List<IMultipartFormSection>();
        // File and data sections pass through as they are; any other value becomes a text section,
        // and values whose string form is empty are left out.
        foreach (string fieldName in wForm.Keys)
        {
            var field = wForm[fieldName];
            if (field is MultipartFormFileSection)
                fieldsMP.Add(field as MultipartFormFileSection);
            else if (field is MultipartFormDataSection)
                fieldsMP.Add(field as MultipartFormDataSection);
            else
                if (!string.IsNullOrEmpty(wForm[fieldName].ToString()))
                fieldsMP.Add(new MultipartFormDataSection(fieldName, wForm[fieldName].ToString()));
        }
        url = string.Format("{0}/{1}{2}", ServerApi, UGlobalParameters.lang, url);
        int tryCount = 0;
        UnityWebRequest www;
        while (true)
        {
            float st = Time.realtimeSinceStartup;

            // The token is checked before every attempt, so a retry after a refresh sends the new
            // Authorization header.
            yield return UGlobalParameters.CurrentUser.APITelromex.CheckToken();
            www = UnityWebRequest.Post(url, fieldsMP);
            AddUWR(www);
            if (UGlobalParameters.CurrentUser.Authorized)
                www.SetRequestHeader("Authorization", UGlobalParameters.CurrentUser.Authorization);
            www.SetRequestHeader("X-Requested-With", "XMLHttpRequest");
            www.SetRequestHeader("User-Agent", UserAgent);
            var async = www.SendWebRequest();
            // Counts attempts; the checks below treat tryCount > 2, the third attempt, as the last
            // one.
            int a = tryCount;
            tryCount = a + 1;
            bool doContinue = false;
            float sTime = Time.realtimeSinceStartup;
            while (!www.isDone)
            {
                yield return null;
                // The timeout is measured in real time since the send, so it does not depend on
                // time scale. On expiry the request is aborted and the loop retries unless this
                // was the last allowed attempt.
                if ((Time.realtimeSinceStartup - sTime) > TimeOutDelay && !www.isDone)
                {
                    www.Abort();
                    if (tryCount > 2 || onlyOneTry)
                    {
                        Debug.LogError(string.Format("Request to {0} time out!", www.url));
                        if (errorCallback != null)
                            errorCallback("Time out");
                        yield break;
                    }
                    doContinue = true;
                    break;
                }
            }
            if (!doContinue)
            {
                // An empty string from CommonAPI.AnalizeResponse means no error. Every finished
                // attempt is logged with its duration, size, status, body (cut to 2048 characters)
                // and the form fields, with passwords and license masked.
                string err = CommonAPI.AnalizeResponse(www, false);
                string formLogs = WFormToString(wForm);
                Debug.LogFormat("[{5} s] Request to {0} ({3} bytes) response is [{2}]{1}\nSource url: {6}\nParameters:\n{4}", www.url,
                                string.IsNullOrEmpty(www.downloadHandler.text) ? "Empty" : CommonAPI.LimitString(www.downloadHandler.text, 2048), www.responseCode, www.uploadedBytes, formLogs,
                                (Time.realtimeSinceStartup - st).ToString("f3"), url);
                // A successful but empty body is retried with a request_reason section describing
                // the empty response; on the last attempt it ends with a "Response is empty"
                // error.
                if (string.IsNullOrEmpty(err))
                {
                    if (!string.IsNullOrEmpty(www.downloadHandler.text))
                        break;
                    else
                       if (tryCount>2 || onlyOneTry)
                    {
                        Debug.LogError(string.Format("Responce from {0} is empty!", www.url));
                        if (errorCallback != null)
                            errorCallback("Response is empty");
                        www.Dispose();
                        yield break;
                    }
                    else
                        SetFieldOfMultipart("request_reason", "Responce is empty", fieldsMP);
                }
                else
                {
                    // On the last attempt, a 302 with a redirect-limit error logs the user out
                    // before the error callback.
                    if (tryCount > 2 || onlyOneTry)
                    {
                        if (www.responseCode == 302 && www.error.Contains("Redirect limit exceeded"))
                        {
                            UITHintManager.ShowHintFromTranslation("authorization error");
                            ProjectsViewer.LogoutNow();
                        }
                        if (errorCallback != null)
                            errorCallback(string.Format("[{0}] {1}", www.responseCode, www.error));
                        www.Dispose();
                        yield break;
                    }
                    // The next attempt carries the status and error of this one in request_reason.
                    SetFieldOfMultipart("request_reason", string.Format("[{0}]{1}", www.responseCode, err), fieldsMP);
                    // A 403 or invalid_grant forces a token refresh before the retry; if that
                    // refresh fails, the user is logged out and the call ends. With
                    // breakOnInvalidGrant, an invalid_grant ends the call at once instead.
                    if (www.responseCode == 403 || err.Contains("403") || err.Contains("invalid_grant"))
                    {
                        if (breakOnInvalidGrant && err.Contains("invalid_grant"))
                        {
                            errorCallback?.Invoke(err);
                            yield break;
                        }

                        bool authError = false;
                        yield return UGlobalParameters.CurrentUser.APITelromex.CheckToken((errGetToken) => { authError = true; }, true);

                        if (authError)
                        {
                            if (errorCallback != null)
                                errorCallback(string.Format("[{0}] {1}", www.responseCode, err));
                            www.Dispose();
                            ProjectsViewer.LogoutNow();
                            yield break;
                        }
                    }
                    // 404 is not retried.
                    if (www.responseCode == 404)
                    {
                        if (errorCallback != null)
                            errorCallback(string.Format("[{0}] {1}", www.responseCode, www.error));
                        www.Dispose();
                        yield break;
                    }
                }
            }
        }

        // These texts are checked in the body of a successful response; the callback still
        // receives the body in both cases.
        if(www.downloadHandler.text.Contains("Not enough disk space"))
            UITHintManager.ShowHintFromTranslation("Not enough disk space");
        else
        if (www.downloadHandler.text.Contains("Confirmation required"))
        {
            ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "Confirmation required"
                , "Confirm mail", null, null, () =>
                {
                    URGui.OpenURLStatic("/cabinet/profile", true);
                }, true);
        }

        if (callback != null)
            callback(www.downloadHandler.text);   

        www.Dispose();
    }

    /// <summary>
    /// Logs a finished request with its body cut to 1024 characters and, when fields are given, the
    /// form fields; time is the caller's measured duration in seconds.
    /// </summary>
    public static void UWRLog(UnityWebRequest uwr, Dictionary<string, object> fields = null, float time = 0)
    {
        string formLogs = fields != null ? "\nParameters:\n" + WFormToString(fields) : "";
        Debug.LogFormat("[{5} s] Request to {0} ({3} bytes) response is [{2}]{1}{4}", uwr.url,
                        string.IsNullOrEmpty(uwr.downloadHandler.text) ? "Empty" : (uwr.downloadHandler.text.Length < 1024 ? uwr.downloadHandler.text : uwr.downloadHandler.text.Substring(0, 1024)), uwr.responseCode, uwr.uploadedBytes, formLogs, time.ToString("f3"));
    }

    /// <summary>
    /// Replaces the first non-file section with that name, or appends a new one, so repeated
    /// retries keep one request_reason instead of stacking them.
    /// </summary>
    private static void SetFieldOfMultipart(string fieldName, string fieldValue, List<IMultipartFormSection> fields)
    {
        for(int i=0;i<fields.Count;i++)
            if (!(fields[i] is MultipartFormFileSection) && fields[i].sectionName.Equals(fieldName))
            {
                fields[i] = new MultipartFormDataSection(fieldName, fieldValue);
                return;
            }

        fields.Add(new MultipartFormDataSection(fieldName, fieldValue));
    }

    /// <summary>
    /// Formats each field on its own tab-indented line for logs. File sections show name, file name
    /// and size, and data sections show decoded UTF-8 text. Other values are shortened by
    /// CommonAPI.LimitString, except that keys containing "pass" and the key "license" are masked.
    /// </summary>
    public static string WFormToString(Dictionary<string, object> wForm)
    {
        StringBuilder sb = new StringBuilder();
        foreach(var item in wForm)
        {
            if(item.Value is MultipartFormFileSection)
                sb.AppendFormat("\t{0} : [{3}]{1}, {2}bytes\n", item.Key, (item.Value as MultipartFormFileSection).fileName, (item.Value as MultipartFormFileSection).sectionData.Length, (item.Value as MultipartFormFileSection).sectionName);
            else
                if (item.Value is MultipartFormDataSection)
                sb.AppendFormat("\t{0} : [{2}]{1}\n", item.Key, Encoding.UTF8.GetString((item.Value as MultipartFormDataSection).sectionData), (item.Value as MultipartFormDataSection).contentType);
            else
                sb.AppendFormat("\t{0} : {1}\n", item.Key, item.Key.Contains("pass") || item.Key.Equals("license") ? "*****" : CommonAPI.LimitString(item.Value.ToString()));
        }
        return sb.ToString();
    }
    /// <summary>
    /// String-only variant; it masks only keys containing "pass" and does not shorten values.
    /// </summary>
    public static string WFormToString(Dictionary<string, string> wForm)
    {
        StringBuilder sb = new StringBuilder();
        foreach (var item in wForm)
            sb.AppendFormat("\t{0} : {1}\n", item.Key, item.Key.Contains("pass") ? "*****": item.Value);          
        return sb.ToString();
    }

    /// <summary>
    /// Sends the request up to three times and stops early on 200 or 404; onEnd then gets the last
    /// request, which may have failed. Each retry rebuilds a request of the same kind (texture,
    /// form POST, field POST or GET) for the original URL and copies only the Authorization and
    /// Cookie headers; other headers are not copied.
    /// </summary>
    public static IEnumerator ThreeTriesWebRequest(UnityWebRequest wr, Action<UnityWebRequest> onEnd, WWWForm wForm = null, Dictionary<string, string> formFields = null)
    {
        if (wr == null)
            yield break;
        int tryCount = 0;
        string url = wr.url;
        // Header values are read before the first send because the request object is disposed and
        // replaced between attempts.
        var auth = wr.GetRequestHeader("Authorization");
        var cook = wr.GetRequestHeader("Cookie");
        while (true)
        {
            wr.SetRequestHeader("X-Requested-With", "XMLHttpRequest");
            yield return wr.SendWebRequest();
            int a = tryCount;
            tryCount = a + 1;
            if (wr.responseCode == 200 || tryCount > 2 || wr.responseCode==404)
                break;
            wr.Dispose();
            yield return null;
            if (wr.downloadHandler is DownloadHandlerTexture)
                wr = UnityWebRequestTexture.GetTexture(url);
            else
                if (wForm != null)
                wr = UnityWebRequest.Post(url, wForm);
            else
                if (formFields != null)
                wr = UnityWebRequest.Post(url, formFields);
            else
                wr = UnityWebRequest.Get(url);
            if (!string.IsNullOrEmpty(auth))
                wr.SetRequestHeader("Authorization", auth);
            if (!string.IsNullOrEmpty(cook))
                wr.SetRequestHeader("Cookie", cook);
        }
        if (onEnd != null)
            onEnd(wr);
    }

    /// <summary>
    /// Legacy WWW variant of the three-try loop. An attempt counts as good when it has no error and
    /// either empty bodies are allowed or the text is non-empty; a "404 Not Found" error or the
    /// third attempt also stops. A null or already finished request ends the coroutine without
    /// calling onEnd.
    /// </summary>
    public static IEnumerator ThreeTriesWebRequest(WWW www, Action<WWW> onEnd, WWWForm wForm = null, byte[] data = null, Dictionary<string, string> headers = null, bool responceCanBeEmpty = true)
    {
        if (www == null || www.isDone)
            yield break;
        int tryCount = 0;
        string url = www.url;
        while (true)
        {
            yield return www;
            int a = tryCount;
            tryCount = a + 1;
            if (www == null)
                yield break;
            if (String.IsNullOrEmpty(www.error) && (responceCanBeEmpty || !String.IsNullOrEmpty(www.text))
                || tryCount > 2 || (www.error != null && www.error.Contains("404 Not Found"))) break;
            yield return null;
            if (wForm != null) www = new WWW(url, wForm);
            else if (data != null || headers != null) www = new WWW(url, data, headers);
            else www = new WWW(url);
        }
        if (onEnd != null) onEnd(www);
    }

    /// <summary>
    /// Extension returning the bundle's main asset; when there is none, it loads every asset and
    /// checks again, then takes the first GameObject in the bundle.
    /// </summary>
    public static UnityEngine.Object GetMainAsset(this AssetBundle assetBundle)
    {
        UnityEngine.Object mainAsset = assetBundle.mainAsset;
        if (mainAsset == null)
        {
            assetBundle.GetAllAssetNames();
            assetBundle.LoadAllAssets();
            mainAsset = assetBundle.mainAsset;
            if (mainAsset == null)
                mainAsset = assetBundle.LoadAllAssets<GameObject>()[0];
        }
        return mainAsset;
    }

    private static bool _isPelmerelInited = false;
    private static bool isPelmerel = false;
    /// <summary>
    /// Cached once from whether the lower-cased product name contains "pelmerel";
    /// ResetIsPelmerelInit makes the next read compute it again, and ReinitIsPelmerel sets it
    /// directly.
    /// </summary>
    public static bool IsPelmerel
    {
        get
        {
            if (_isPelmerelInited)
                return isPelmerel;
            
            isPelmerel = Application.productName.ToLower().Contains("pelmerel");
            _isPelmerelInited = true;
            return isPelmerel;
        }
    }

    public static bool ignorePelmerelCom = false;

    public static void ResetIsPelmerelInit()
    {
        _isPelmerelInited = false;
    }

    /// <summary>
    /// Also copies APITelromex.RootDomain into UGlobalParameters.app_type.
    /// </summary>
    public static void ReinitIsPelmerel(bool _isPelmerel)
    {
        _isPelmerelInited = true;
        isPelmerel = _isPelmerel;
        UGlobalParameters.app_type = APITelromex.RootDomain;
    }

    /// <summary>
    /// Chooses one of four fixed hosts, by IsPelmerel and by whether the test server is selected.
    /// </summary>
    public static string urlServer
    {
        get
        {
            if (IsPelmerel)
            {
                if (!useTestServer)
                    return "pelmerel.example";
                else
                    return "pelmerel.test.example";
            }
            else
            {
                if (!useTestServer)
                    return "telromex.example";
                else
                    return "pp.test.example";
            }
        }
    }

    /// <summary>
    /// Prefixes the user's domain as a subdomain when the user is not on the root domain; unlike
    /// ServerApi, it has no scheme and no null check on APITelromex.
    /// </summary>
    public static string HostUrl
    {
        get
        {
            if (!UGlobalParameters.CurrentUser.APITelromex.IsRootDomain)
                return string.Format("{0}.{1}", UGlobalParameters.CurrentUser.APITelromex.Domain, urlServer);
            return urlServer;
        }
    }

    private static bool _useTestServer = false;
    public static bool useTestServer
    {
        get
        {
            return _useTestServer;
        }
        set
        {
            _useTestServer = value;
        }
    }

    /// <summary>
    /// Base of every WWWPop URL: always https, with the user's domain as a subdomain when one is
    /// set and not root.
    /// </summary>
    public static string ServerApi
    {
        get
        {
            if (UGlobalParameters.CurrentUser.APITelromex != null && !UGlobalParameters.CurrentUser.APITelromex.IsRootDomain)
                return "https://" + UGlobalParameters.CurrentUser.APITelromex.Domain + "." + urlServer;
            return "https://" + urlServer;
        }
    }

    /// <summary>
    /// Extension that joins the pairs in the dictionary's enumeration order, e.g. {a:1, b:2} with
    /// "=" and "&amp;" gives "a=1&amp;b=2". The flag named first is false only before the first
    /// pair, so no separator comes before it.
    /// </summary>
    public static string Join<T, K>(this Dictionary<T, K> fields, string separatorPair, string separator) where T : class where K : class
    {
        StringBuilder sb = new StringBuilder();
        bool first = false;
        foreach (T key in fields.Keys)
        {
            sb.AppendFormat("{0}{1}{2}{3}", first ? separator : "", key, separatorPair, fields[key]);
            first = true;
        }
        return sb.ToString();
    }

    /// <summary>
    /// Shared list of requests created by GetUWR and WWWPop; it is created on first add and read by
    /// HasActiveUWR.
    /// </summary>
    private static List<UnityWebRequest> wrs;

    /// <summary>
    /// Добавить к списку активных запросов.
    /// </summary>
    public static void AddUWR(UnityWebRequest wr)
    {
        if (wrs == null)
            wrs = new List<UnityWebRequest>();

        wrs.Add(wr);
    }

    /// <summary>
    /// Removes null, finished, or NullReferenceException-throwing requests from the front of the
    /// list and stops at the first still-running one. The result is true when any entry remains, so
    /// finished requests behind a running one stay listed until the front clears.
    /// </summary>
    public static bool HasActiveUWR
    {
        get
        {
            if (wrs == null)
                return false;
            else
            {
                for (int i = 0; i < wrs.Count;)
                {
                    if (wrs[i] == null)
                    {
                        wrs.RemoveAt(i);
                        continue;
                    }
                    else
                    {
                        try
                        {
                            if (wrs[i].isDone)
                            {
                                wrs.RemoveAt(i);
                                continue;
                            }
                        }
                        catch (NullReferenceException)
                        {
                            wrs.RemoveAt(i);
                            continue;
                        }
                        break;
                    }
                }
                return wrs.Count > 0;
            }
        }
    }
}
