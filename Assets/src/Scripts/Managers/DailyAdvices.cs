/*
 * Drives a promotional banner overlay and the lookups that rely on the same server banner data. On
 * enable, WaitForBanner waits for the profile and tariff to initialise, loads the saved per-alias
 * show counts, and starts the WaitForBanners queue loop. It then fetches the "banners" and
 * "iinfopoints" groups and, after the current project's scene loads, adds each eligible banner to
 * banQueue at its start delay. The queue loop shows one banner at a time through DisplayBunner and
 * ShowBanner, using the instance flag showingBanner as the handshake. DefaultLotsManager
 * separately resolves four default catalog lots from option IDs.
 */
using System;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Analytics;
using System.IO;
using Debug = UnityEngine.Debug;

/// <summary>
/// Expects a single scene instance, because Awake stores the last awakened one in the static
/// handler, which every static member uses.
/// </summary>
public class DailyAdvice : MonoBehaviour
{
    /// <summary>
    /// Setting enabled on the stored instance makes Unity call OnEnable or OnDisable, which
    /// restarts or stops the whole banner pipeline; nothing happens before Awake has run.
    /// </summary>
    public static bool Enable
    {
        set
        {
            if (handler == null)
                return;
            handler.enabled = value;
        }
    }

    private void Awake()
    {
        handler = this;
    }

    /// <summary>
    /// Stopping all coroutines ends the queue loop and any pending display timeout, so the flag and
    /// the panel are reset here by hand.
    /// </summary>
    void OnDisable() {
        StopAllCoroutines();
        showingBanner = false;

        if (banner != null)
            banner.SetActive(false);
    }
    void OnEnable()
    {
        StartCoroutine(WaitForBanner());
    }

    /// <summary>
    /// The order matters: GetSettings must fill showedBanners before any banner checks its show
    /// count, and PrepareBanners must finish before bannersForShow is read.
    /// </summary>
    IEnumerator WaitForBanner()
    {
        while (!ProfileManager.IsInited)
            yield return null;

        while (!StoreManager.Tariff.Inited)
            yield return null;

        GetSettings();

        // The queue loop runs in parallel, so banners added through ShowEditBannerByAlias can
        // appear while this coroutine is still waiting on the timed ones.
        StartCoroutine(WaitForBanners());

        yield return PrepareBanners();

        // bannersForShow stays null when no fetched banner passed IsCanBeShowen, so nothing is
        // scheduled.
        if (bannersForShow == null)
            yield break;

        //иначе текущие проекты торгуются.. надо дождаться хотя бы заинициализации
        while (ProjectsManager.CurrentProject != null && !ProjectsManager.CurrentProject.SceneLoaded)
            yield return null;

        // The keys are absolute seconds sorted in ascending order, so each wait is only the gap
        // since the previous banner. Keys 5 and 20 give a wait of 5 s and then 15 s.
        float lastTime = 0f;
        
        for (int i = 0; i < bannersForShow.Count; i++) {
            float currTime = bannersForShow[i].Key;
            yield return new WaitForSeconds(currTime-lastTime);
            lastTime = currTime;
            banQueue.Add(bannersForShow[i].Value);
        }            
    }
    
    /// <summary>
    /// Looks the alias up in the cached "banners" group and queues the result only if one is found.
    /// </summary>
    public static void ShowEditBannerByAlias(string _alias)
    {
        if (string.IsNullOrEmpty(_alias))
            return;
        
        FUtilities.AddIfNotNull(handler.banQueue, GetEditBanner(_alias));
    }

    private List<DailyAdvice.Banner> banQueue = new List<DailyAdvice.Banner>();
    /// <summary>
    /// Handles the head of the queue one at a time. It starts the display, waits at least one
    /// frame, then waits until showingBanner is false before removing that entry.
    /// </summary>
    IEnumerator WaitForBanners()
    {
        while (enabled)
        {
            if (banQueue.Count > 0) {

                StartCoroutine(DisplayBunner(banQueue[0]));

                yield return null;

                while (showingBanner)
                    yield return null;

                banQueue.RemoveAt(0);
                yield return null;
            }
            
            yield return null;
        }
    }

    /// <summary>
    /// Waits until the global UI is enabled. It then gives up if this component was disabled or the
    /// alias has already reached its showCount limit, where -1 means no limit.
    /// </summary>
    IEnumerator ShowBanner(Banner ban)
    {
        if (ban == null)
            yield break;

        while (!GLobalUI.enableGlobalUI)
            yield return null;

        if (!enabled)
            yield break;

        if (ban.showCount != -1 && ban.showCount <= BannerShown(ban.alias)) {
            yield break;
        }

        // The flag stays true until a click, a close, a failed texture load or the 120-second
        // timeout in DisplayBunner clears it, and it holds back the queue loop.
        showingBanner = true;

        AnalyticsManager.CustomEvent("promoBanner", "view", ban.alias, null, null);

        bannerText.text = ban.buttonCaption;
        bannerButton.onClick.RemoveAllListeners();
        // Listeners are cleared first so a click only acts for the banner shown now. A product id
        // in the URL opens the store on that product, otherwise a tariff alias opens the store on
        // that tariff, and otherwise the URL is opened.
        bannerButton.onClick.AddListener(()=> {
            Analytics.CustomEvent("promoBannerClick", new Dictionary<string, object> { { "banner", ban.alias } });
            AnalyticsManager.CustomEvent("promoBanner", "click", ban.alias, null, null);

            string url = ban.actionUrl;
            
            string idForShow = WWWHelper.GetProductIdFromUrl(url);
            string aliasTariff = WWWHelper.GetTariffAliasFromUrl(url, true);
            string promocodeApply = WWWHelper.GetPromocodeFromUrl(url);
            
            if (!string.IsNullOrEmpty(idForShow)) {
                UIAPI.ShowStoreWithGoods(idForShow, promocodeApply);                
            }
            else if (!string.IsNullOrEmpty(aliasTariff)) {
                UIAPI.ShowStoreWithTarif(aliasTariff, promocodeApply);
            }
            else {
                URGui.OpenURLStatic(url, true);
            }

            showingBanner = false;
        });

        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() => {
            AnalyticsManager.CustomEvent("promoBanner", "close", ban.alias, null, null);
            showingBanner = false;
        });

        ApplyBannerButtonColors(bannerButton, ban.tags);
        ApplyBannerButtonColors(closeButton, ban.tags);

        // The panel is shown only after the image loads. A show is counted only for banners that
        // have a limit, and only when the texture arrived.
        yield return LoadGUITexture(ban.image, (t) => {
            if (t == null) {
                showingBanner = false;
                return;
            }
                
            FUtilities.SetTextureToImage(bannerImg, t, false);
            banner.SetActive(true);
            
            if (ban.showCount != -1)
                ShowedBanner(ban.alias);
        });
    }

    /// <summary>
    /// Resets the button to bannerButtonColors, then applies colour tags. Overrides are written
    /// into cols, which was copied from the button before that reset. The hex part follows the
    /// first underscore, so a tag such as bColHover_FF0000 sets the highlighted colour from
    /// "FF0000", and a tag with no underscore is skipped.
    /// </summary>
    void ApplyBannerButtonColors(Button _but, string[] _tags) {
        ColorBlock cols = _but.colors;
        _but.colors = bannerButtonColors;

        if (_tags == null || _tags.Length == 0)
            return;

        bool changed = false;
        for (int i = 0; i < _tags.Length; i++) {
            if (_tags[i].Contains("bColNormal")) {

                string[] s = _tags[i].Split('_');
                if (s.Length < 2)
                    continue;

                cols.normalColor = ColorHelper.RGBFromHex(s[1]);
                changed = true;
            }
            if (_tags[i].Contains("bColHover")) {

                string[] s = _tags[i].Split('_');
                if (s.Length < 2)
                    continue;

                cols.highlightedColor = ColorHelper.RGBFromHex(s[1]);
                changed = true;
            }
            if (_tags[i].Contains("bColPressed")) {

                string[] s = _tags[i].Split('_');
                if (s.Length < 2)
                    continue;

                cols.pressedColor = ColorHelper.RGBFromHex(s[1]);
                changed = true;
            }
        }

        if (changed)
            _but.colors = cols;
    }

    /// <summary>
    /// Records this banner's id so that the timeout below only hides the panel if no other banner
    /// has been displayed since.
    /// </summary>
    public IEnumerator DisplayBunner(Banner ban)
    {
        if (ban == null)
            yield break;

        lastDisplayedBannerId = ban.id;
        StartCoroutine(ShowBanner(ban));
        
        // Caps how long a banner can hold the queue: after 120 s the panel is hidden and
        // showingBanner is cleared even if the user did nothing.
        yield return new WaitForSeconds(120f);

        if (ban.id == lastDisplayedBannerId) {
            banner.SetActive(false);
            showingBanner = false;
        }
    }

    /// <summary>
    /// Calls back with null for an empty URL or a failed download, and otherwise with the texture
    /// named after the file part of the URL and marked as a GUI texture.
    /// </summary>
    public static IEnumerator LoadGUITexture(string url, Action<Texture2D> callback)
    {
        if (string.IsNullOrEmpty(url)) {
            callback?.Invoke(null);
            yield break;
        }

        LoadManager.DownloadItem di = new LoadManager.DownloadItem(url, true);
        yield return new WaitUntil(() => { return di.isDone; });

        Texture2D t = di.texture;
        if(t == null) {
            Debug.LogErrorFormat("Load texture<{0}> error: {1}", di.url, di.responseCode);
            callback(null);
            yield break;
        }

        t.name = Path.GetFileNameWithoutExtension(url);
        LoadManager.MarkTextureAsGUITexture(t);
        
        callback(t);
    }
    
    #region construct url
    static string CreateBannerString(string alias = null, string group = null, string tags = null) {
        return string.Format("https://{0}/promo/?lang={1}{2}{3}{4}",WWWHelper.urlServer, (UGlobalParameters.lang.Equals("ru") ? "ru" : "en"),
            string.IsNullOrEmpty(alias) ? "" : string.Format("&alias={0}", alias),
            string.IsNullOrEmpty(group) ? "" : string.Format("&group={0}", group),
            string.IsNullOrEmpty(tags) ? "" : string.Format("&tags={0}", tags));
    }    
    #endregion
    #region Предварительно подготовленные баннера

    /// <summary>
    /// Fetches the "banners" group into editBanners and keeps the banners that pass IsCanBeShowen,
    /// paired with their start delay. It then fetches the "iinfopoints" group into infoPoints, even
    /// when no timed banner qualified.
    /// </summary>
    IEnumerator PrepareBanners()
    {
        // _________________________________ перечень действий, получаем подходящие баннеры
        editBanners = null;
        yield return GetBannersByGroup("banners", (res) =>
        {
            editBanners = res;
        });
        // ______________________________
        if (editBanners == null || editBanners.Length == 0)
            yield break;

        for (int i = 0; i < editBanners.Length; i++) {
            if (IsCanBeShowen(editBanners[i])) {

                if (bannersForShow == null)
                    bannersForShow = new List<KeyValuePair<float, Banner>>();

                // A delay is computed only for banners that qualified, and bannersForShow is
                // created on the first one.
                float time = GetTimeForShowAtStart(editBanners[i]);
                bannersForShow.Add(new KeyValuePair<float, Banner>(time, editBanners[i]));
            }
        }

        if(bannersForShow != null)
            bannersForShow.Sort(
                (KeyValuePair<float, Banner> a, KeyValuePair<float, Banner> b) => {
                    // Sorts ascending by delay, which is the order WaitForBanner needs to compute
                    // the gaps between shows.
                    return a.Key.CompareTo(b.Key);
                });
        

        // _________________________________ перечень действий, получаем подходящие баннеры
        yield return GetBannersByGroup("iinfopoints", (res) => {
            infoPoints = res;
        });
        // ______________________________
    }
    
    #region Контекст и фильтрация баннеров по пользовательскому лицензиям и пробам
    /// <summary>
    /// Banners must carry this exact tag for the user's tariff alias, built as "fortariff_"
    /// followed by StoreManager.Tariff.AliasIfTrial.
    /// </summary>
    string TariffBannerTag {
        get { return string.Format("fortariff_{0}", StoreManager.Tariff.AliasIfTrial); }
    }

    string TariffBeforeEndTagPart { get { return "show_beforeendtariff_"; } }

    string ShowAtBannerTagPart { get { return "show_attimestart_"; } }

    /// <summary>
    /// A banner passes when it has the tariff tag and, if it has a tag containing
    /// "show_beforeendtariff_", the days left on the tariff fall inside that tag's range.
    /// </summary>
    bool IsCanBeShowen(Banner ban)
    {
        if (ban == null)
            return false;

        //никогда не показываем если влдельца нет в уровне налачия баннера
        if (!ban.HasTag(TariffBannerTag))
            return false;

        //если баннер привязан ко времени отображения то только в период дней до конца лицензии. так же как и баннер цифр доступа
        if (ban.ContainsTag(TariffBeforeEndTagPart) && !ToDayOfTariffInPeriobOfBannerTag(ban.GetTagByContains(TariffBeforeEndTagPart)))
            return false;

        return true;
    }

    //tag must be in format [show_beforeendtariff_1-9 show_beforeendtariff_9-5 ...g]
    private bool ToDayOfTariffInPeriobOfBannerTag(string tag) {
        // The range is the text after the last underscore. For "show_beforeendtariff_1-9" the
        // range is "1-9", which gives min 1 and max 9, so the banner is allowed only when 1 <=
        // DaysForEnd < 9.
        string[] ss = tag.Split('_');
        string range = ss.Length == 0 ? "" : ss[ss.Length - 1];

        if (!string.IsNullOrEmpty(range)) {
            ss = range.Split('-');
            int f = CUtility.ToInt(ss[0], 0);
            // With a single number such as "5", the second bound becomes 0, so the range is 0 to
            // 5. An empty range skips the check and allows the banner.
            int s = ss.Length > 1 ? CUtility.ToInt(ss[1], 0) : 0;

            int max = Mathf.Max(f, s);
            int min = Mathf.Min(f, s);

            DevDebug.Log(string.Format("{0}<={1}<{2}", min, StoreManager.Tariff.DaysForEnd, max));

            if (StoreManager.Tariff.DaysForEnd < min || StoreManager.Tariff.DaysForEnd >= max)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Reads the seconds after the last underscore of the first tag containing "show_attimestart_".
    /// For example, "show_attimestart_30" gives 30. Without such a tag, the empty string is passed
    /// to CUtility.ToFloat with a 0f fallback.
    /// </summary>
    float GetTimeForShowAtStart(Banner ban) {
        string[] ss = ban.GetTagByContains(ShowAtBannerTagPart).Split('_');
        if (ss.Length == 0)
            return 0f;

        return CUtility.ToFloat(ss[ss.Length - 1], 0f);
    }

    #endregion 
    #endregion

    /// <summary>
    /// Filled by PrepareBanners and shared by all instances. They stay null until the fetch
    /// completes, so lookups return null before that.
    /// </summary>
    static Banner[] editBanners, infoPoints;

    //Показ релизноутов как отдельной системы в баннерах
    public static void ShowReleaseNotes(bool checkOnAlreadyViewed = true) {
        // A key counts as viewed if it already exists in LocalPrefs. New keys are stored as viewed
        // before the banners are shown.
        List<string> whats = GetVersionsForCurrent();
        Debug.Log("Try get whatsnew by aliases: "+ string.Join(",", whats));
        for (int i = 0; i < whats.Count; i++) {
            if (checkOnAlreadyViewed && LocalPrefs.HasKey(whats[i])) {
                whats.RemoveAt(i); i--;
            }
            else
                LocalPrefs.SetInt(whats[i], 1);
        }

        // On the first run the keys are still marked as viewed above, but nothing is shown, so
        // later runs of the same version show nothing either.
        if (LocalPrefs.FirstEntry)
        {
            whats.Clear();
            Debug.Log("Clean up what's new because this is the first run.");
        }
           
        if (whats.Count > 0)
            UIAPI.UIShowBannerGroup(whats);
        else
            Debug.Log("All whatsnew already viewed.");
    }

    [Obsolete("Метод более не используется, отображение ушло на веб часть ShowReleaseNotes")]
    public static IEnumerator GetReleaseNotes(Action<Banner[]> callback, bool checkOnAlreadyViewed = true) {
        // Fetches each unviewed version group in order and marks a group as viewed only when it
        // returned banners. The last banner's button caption is replaced with the translated end
        // text, and the callback gets null when nothing was found.
        List<string> groups = GetVersionsForCurrent();
        List<Banner> res = new List<Banner>();
        for (int i = 0; i < groups.Count; i++) {
            if (checkOnAlreadyViewed && LocalPrefs.HasKey(groups[i]))
                continue;

            yield return GetBannersByGroup(groups[i], (bans) => {
                if (bans == null || bans.Length == 0)
                    return;

                res.AddRange(bans);
                LocalPrefs.SetInt(groups[i], 1);
            });
        }

        if (res.Count > 0)
            res[res.Count - 1].buttonCaption = LanguageManager.GetTranslateWord("whats new end");

        callback?.Invoke(res.Count > 0 ? res.ToArray() : default);
    }
    
    /// <param name="ver">у версии могут быть скрытые постфиксы прод тест dev; если версия содержит больше 3 блоков, то вернет два результата в порядке их важности</param> 
    public static List<string> GetVersionsForCurrent(string ver = null) {
        List<string> whats = new List<string>();

        if(string.IsNullOrEmpty(ver))
            ver = Application.version;

        string[] vers = ver.Split('.');

        if (vers.Length <= 3) {
            whats.Add("whatsnew" + String.Join(".", vers));
        }
        else if(vers.Length > 3) {
            string[] aSh = new string[3];
            for (int i = 0; i < 3; i++)
                aSh[i] = vers[i];

            whats.Add("whatsnew" + string.Join(".", aSh));
            whats.Add("whatsnew" + string.Join(".", vers));
        }

        return whats;
    }
    
    #region Загрузкочка баннеров
    public static IEnumerator GetBannersByGroup(string groupName, Action<Banner[]> callback) {
        yield return GetBanners("", groupName, "", callback);
    }

    #region new web api 20.09.2021

    /// <summary>
    /// Для сложной выборки можно указать список тэгов
    /// </summary>
    public static IEnumerator GetBanners(string alias, string groupName, string tags, Action<Banner[]> callback)
    {
        // The request is registered with WWWHelper and run with up to three tries. The callback
        // swaps in the request that ThreeTriesWebRequest ends with, so the status code and body
        // below come from that request.
        UnityWebRequest wr = UnityWebRequest.Get(CreateBannerString(alias, groupName, tags));
        WWWHelper.AddUWR(wr);
        Debug.Log(wr.url);

        yield return WWWHelper.ThreeTriesWebRequest(wr, 
            (UnityWebRequest w) =>
            {
                wr = w;
            });

        ArrayList array = null;
        if (wr.responseCode == (int)System.Net.HttpStatusCode.OK) {
            array = JSON.JsonDecodeA(wr.downloadHandler.text);
        }

        // The callback gets null unless the status is 200 and the body decodes to a JSON array.
        // Each array element becomes a Banner, and a non-object element produces a Banner with
        // default fields.
        Banner[] result = array != null ? new Banner[array.Count] : default;
        if (array != null) {
            for (int i = 0; i < array.Count; i++) {
                result[i] = new Banner(array[i] as Hashtable);
            }
        }

        callback?.Invoke(result);
    }
    #endregion
    #endregion

    #region Student Point system

    /// <summary>
    /// Searches the cached "iinfopoints" group by exact alias, skipping null entries, and returns
    /// the first match.
    /// </summary>
    public static bool HasInfoPoint(string alias) {
        return GetInfoPoint(alias) != null;
    }

    public static Banner GetInfoPoint(string alias) {
        if (infoPoints == null)
            return null;

        for (int i = 0; i < infoPoints.Length; i++) {
            if (infoPoints[i] == null)
                continue;

            if (infoPoints[i].alias.Equals(alias))
                return infoPoints[i];
        }

        return null;
    }

    #endregion

    /// <summary>
    /// Same alias search as GetInfoPoint, but over the "banners" group fetched by PrepareBanners.
    /// </summary>
    static Banner GetEditBanner(string _alias) {
        if (editBanners == null)
            return null;

        for (int i = 0; i < editBanners.Length; i++) {
            if (editBanners[i] == null)
                continue;

            if (editBanners[i].alias.Equals(_alias))
                return editBanners[i];
        }

        return null;
    }

    #region Показанные баннера
    /// <summary>
    /// Maps each banner alias to the number of times it has been shown, and is kept in the profile
    /// setting "showedBanners" as JSON.
    /// </summary>
    Hashtable showedBanners;

    /// <summary>
    /// Falls back to an empty table when the setting is missing or fails to decode, so the count
    /// methods always have a table once this has run.
    /// </summary>
    void GetSettings() {
        string s = ProfileManager.GetSetting("showedBanners", "");
        if (!string.IsNullOrEmpty(s))
            showedBanners = JSON.JsonDecodeH(s);

        if (showedBanners == null)
            showedBanners = new Hashtable();
    }

    /// <summary>
    /// Returns 0 for an empty alias, or before GetSettings has run.
    /// </summary>
    public static int BannerShown(string _alias) {
        if (handler.showedBanners == null || string.IsNullOrEmpty(_alias))
            return 0;

        return CUtility.TryGetInt(handler.showedBanners, _alias);
    }

    /// <summary>
    /// Increments the alias count and writes the whole table back to the profile on every call.
    /// </summary>
    public static void ShowedBanner(string _alias) {
        if (handler.showedBanners == null || string.IsNullOrEmpty(_alias))
            return;

        int val = CUtility.TryGetInt(handler.showedBanners, _alias);
        CUtility.TrySetValue(handler.showedBanners, _alias, val + 1);

        ProfileManager.SetSetting("showedBanners", JSON.JsonEncodeH(handler.showedBanners, true));
    }
    #endregion

    public GameObject curAdvObj;
    
    public GameObject banner;
    
    public GameObject proBannerRu, proBannerEn;
    public ColorBlock bannerButtonColors;
    
    public Image bannerImg;
    
    public Button bannerButton;
    public Button closeButton;
    public TMP_Text bannerText;

    bool showingBanner = false;
    static DailyAdvice handler;
    int lastDisplayedBannerId = 0;
    
    List<KeyValuePair<float, Banner>> bannersForShow;

    /// <summary>
    /// Built from one server JSON object, with its fields read from keys of the same or similar
    /// names. Extra settings come from the "data" object and are stored in options.
    /// </summary>
    public class Banner: Optionable
    {
        public int id;//id banner
        public string[] tags;//optional
        public string actionUrl = "";//optional
        public string image = "";
        public string caption = "";
        public string alias = "";
        public string group = "";
        public string description = "";
        public string video = "";
        public string buttonCaption = "";
        /// <summary>
        /// The value can come from the "showCount" key, and a tag such as "showCount_3" overrides
        /// it with 3 when the banner's tags are read.
        /// </summary>
        public int showCount = -1; //сколько раз можно показать этот баннер (в пределе токена и девайса)

        public Banner(Hashtable data)
        {
            // With null data every field keeps its default, including tags, which stays null. The
            // tag methods handle that null.
            if (data == null)
                return;

            id = CUtility.TryGetInt(data, "id");
            actionUrl = CUtility.TryGetString(data, "url");
            image = CUtility.TryGetString(data, "image");
            caption = CUtility.TryGetString(data, "caption");
            alias = CUtility.TryGetString(data, "alias");
            group = CUtility.TryGetString(data, "group");
            description = CUtility.TryGetString(data, "description");
            video = CUtility.TryGetString(data, "video");
            buttonCaption = CUtility.TryGetString(data, "button_title");

            showCount = CUtility.TryGetInt(data, "showCount", -1);

            options = CUtility.TryGetHash(data, "data");

            // The tags are converted to strings, and only then is GetShowedCount called. With no
            // "tags" key the array is empty, and the JSON showCount stands.
            ArrayList tagList = CUtility.TryGetArray(data, "tags");
            if (tagList != null) {
                tags = new string[tagList.Count];
                for (int i = 0; i < tagList.Count; i++)
                    tags[i] = tagList[i].ToString();

                GetShowedCount();
                return;
            }

            tags = new string[0];
        }

        public bool HasTag(string tag) {
            if (tags == null)
                return false;

            for (int i = 0; i < tags.Length; i++) {
                if (!string.IsNullOrEmpty(tags[i]) && tags[i].Equals(tag))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Matches a substring, unlike HasTag, and when several tags match, GetTagByContains
        /// returns the first one.
        /// </summary>
        public bool ContainsTag(string partTag) {
            return !string.IsNullOrEmpty(GetTagByContains(partTag));
        }

        public string GetTagByContains(string partTag) {
            if (tags == null)
                return "";

            for (int i = 0; i < tags.Length; i++) {
                if (!string.IsNullOrEmpty(tags[i]) && tags[i].Contains(partTag))
                    return tags[i];
            }

            return "";
        }

        /// <summary>
        /// Parses the part after the first underscore of any tag containing "showCount". If parsing
        /// fails, int.TryParse sets showCount to 0.
        /// </summary>
        void GetShowedCount() {
            if (tags == null || tags.Length == 0)
                return;

            for (int i = 0; i < tags.Length; i++) {
                if (tags[i].Contains("showCount")) {
                    string[] s = tags[i].Split('_');
                    if(s.Length > 1)
                        int.TryParse(s[1], out showCount);
                }
            }
        }

        #region Image        

        public Texture2D Image { get; private set; }
        public IEnumerator LoadImage()
        {
            yield return LoadGUITexture(image, (t) => {
                Image = t;
            });
        }

        /// <summary>
        /// Destroys the texture loaded by LoadImage(), while the Image property still holds the
        /// reference.
        /// </summary>
        public void ClearImage()
        {
            if (Image == null)
                return;

            Destroy(Image);
        }

        Dictionary<int, Texture2D> images;
        public Texture2D GetImage(int size)
        {
            if (images == null)
                return null;
            if (!images.ContainsKey(size))
                return null;
            return images[size];
        }

        /// <summary>
        /// Caches one texture per requested size and skips sizes that are already cached. A failed
        /// load is also cached, as null, so it is not retried.
        /// </summary>
        public IEnumerator LoadImage(int size)
        {
            if (images == null)
                images = new Dictionary<int, Texture2D>();


            if (images.ContainsKey(size))
                yield break;

            string url = FUtilities.GetImageSize(image, size, size);            
            if (string.IsNullOrEmpty(url))
                yield break;

            yield return LoadGUITexture(url, (t) => {
                if (!images.ContainsKey(size))
                    images.Add(size, t);
            });
        }
        #endregion
    }
}

/// <summary>
/// Holds the default wall, floor, ceiling and balcony wall lots named by catalog options, and
/// exposes them only after Init has been called.
/// </summary>
public class DefaultLotsManager : MonoBehaviour
{
    private static DefaultLotsManager handler;
	
    private static bool inited;

    private static Lot wall;
    private static Lot floor;
    private static Lot ceil;
    private static Lot balkonyWall;

    public static Lot DefaultWallLot { get { return inited ? wall : null; } }
    public static Lot DefaultBalconyWallLot { get { return inited ? balkonyWall : null; } }
    public static Lot DefaultFloorLot { get { return inited ? floor : null; } }
    public static Lot DefaultCeilLot { get { return inited ? ceil : null; } }

    /// <summary>
    /// Drops any extra component once a handler exists. Handlers are created only by Init, through
    /// its own GameObject.
    /// </summary>
    private void Awake()
    {
        if (handler != null) {
            Destroy(this);
            return;
        }
    }

    /// <summary>
    /// Starts one catalog request for the four option IDs and matches each returned lot to its slot
    /// by ID. The slots are filled only when the callback runs, which can be after inited is
    /// already true, so the getters may return null until then.
    /// </summary>
    public static void Init(Optionable options)
    {
        if (handler == null) {
            handler = new GameObject("Default Lots Manager").AddComponent<DefaultLotsManager>();
        }

        CommonHelper.RunCoroutine(CatalogObjectStatic.GetLotsByIds(new List<string>() {
            options.GetOption("floor.defaultLotID", ""),
            options.GetOption("wall.defaultLotID", ""),
            options.GetOption("ceil.defaultLotID", ""),
            options.GetOption("wall.default.balcony.LotID", "")
        }, (res) => {
            if(res != null && res.lots != null && res.lots.Count > 0) {
                for (int i = 0; i < res.lots.Count; i++) {
                    // The checks run in an if/else chain, so if two options hold the same ID, a
                    // lot fills only the first matching slot in the order wall, floor, ceiling,
                    // balcony wall.
                    if (res.lots[i].id.Equals(options.GetOption("wall.defaultLotID", "")))
                        wall = res.lots[i];
                    else if (res.lots[i].id.Equals(options.GetOption("floor.defaultLotID", "")))
                        floor = res.lots[i];
                    else if (res.lots[i].id.Equals(options.GetOption("ceil.defaultLotID", "")))
                        ceil = res.lots[i];
                    else if (res.lots[i].id.Equals(options.GetOption("wall.default.balcony.LotID", "")))
                        balkonyWall = res.lots[i];
                }
            }
        }));

        inited = true;
    }
}
