/*
 * Keeps the store catalogue and the current tariff as static state, which a coroutine refreshes
 * from the server's goods response. UpdateStore reads the balance, currency and store URL from the
 * response. It sorts each good into a list or a single slot by the prefix of its alias. It then
 * applies the tariff block, whose options set many feature flags and limits and whose own goods
 * list replaces the one loaded first. OnTariffChange and OnUpdateStore listeners receive the
 * parsed response table, and Reset clears all of this before the first scene loads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class StoreManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the static entry points UpdateGoods use it to start the coroutine and do
    /// nothing (or just run the callback) while it is null.
    /// </summary>
    public static StoreManager handler;
    /// <summary>
    /// The three lists are rebuilt in place by ClearGoods on each parsed goods array; before the
    /// first successful load they are null, which every reader checks for.
    /// </summary>
    public static List<StoreGood> renderGoods;
    public static List<StoreGood> proGoods;
    public static List<StoreGood> panoramaGoods;
    /// <summary>
    /// Every good that passed the price filter in UpdateGoodsFrom, in response order; alias and id
    /// lookups scan this list.
    /// </summary>
    public static List<StoreGood> allGoods;
    /// <summary>
    /// These single-good slots hold the last good whose alias matched their prefix; ClearGoods does
    /// not null texturePlace, projectPlace, planGood, localPreview or wallPlanGoods, so those keep
    /// an earlier value until a later good overwrites them.
    /// </summary>
    public static StoreGood texturePlace;
    public static StoreGood projectPlace;
    public static StoreGood planGood;
    public static StoreGood widgetPlan;
    public static StoreGood widgetTop;
    public static StoreGood widget3D;
    public static StoreGood widget360;
    public static StoreGood widgetTour;
    public static StoreGood widgetWalk;
    public static StoreGood widgetQR;
    public static StoreGood widgetBuildVR;
    public static StoreGood localPreview;
    public static StoreGood wallPlanGoods;
    public static StoreGood planRecognitionGoods;
    public static StoreGood renderAIGoods;

    public const bool UsePriceInTokens = true;

    /// <summary>
    /// Both receive the response's data table; OnTariffChange fires before OnUpdateStore within the
    /// same response, and the table then carries tariffChanged = true.
    /// </summary>
    public static Action<Hashtable> OnUpdateStore;
    public static Action<Hashtable> OnTariffChange;

    /// <summary>
    /// Guards UpdateStore so focus changes and explicit refreshes cannot run overlapping requests;
    /// both the success and the error callback clear it.
    /// </summary>
    private bool inUpdate;

    private static string _currency = "RUB";
    private static string _currencyToken = "t";
    private static float balance = 0f;
    private static Balance currentBalance = default(Balance);

    /// <summary>
    /// Returns the token label (a translated word after the first load), not the currency code
    /// parsed from the response.
    /// </summary>
    public static string Currency { get { return _currencyToken; } }

    public static string StoreUrl { get; private set; }

    /// <summary>
    /// Each of these wrappers does a fresh linear scan of allGoods on every access, so repeated
    /// reads in a loop cost one scan each.
    /// </summary>
    public static StoreGood WidgetPublishPlan { get { return GetGoodsByAlias("widget_publish_plan"); } }
    public static StoreGood WidgetPublishTop { get { return GetGoodsByAlias("widget_publish_top"); } }
    public static StoreGood WidgetPublish3D { get { return GetGoodsByAlias("widget_publish_three_quarter"); } }
    public static StoreGood WidgetPublish360 { get { return GetGoodsByAlias("widget_publish_rotate_360"); } }
    public static StoreGood WidgetPublishTour { get { return GetGoodsByAlias("widget_publish_virtual_tour"); } }

    /// <summary>
    /// Counts and prices fall back to 0 when no good with that alias is loaded, so 0 cannot tell
    /// "missing" from a real zero.
    /// </summary>
    public static int WidgetPublishTourCount { get { return GetGoodsCount("widget_publish_virtual_tour"); } }
    public static int WidgetPublish360Count { get { return GetGoodsCount("widget_publish_rotate_360"); } }
    public static int WidgetPublishTopCount { get { return GetGoodsCount("widget_publish_top"); } }
    public static int WidgetPublish3DCount { get { return GetGoodsCount("widget_publish_three_quarter"); } }
    public static int WidgetPublishPlanCount { get { return GetGoodsCount("widget_publish_plan"); } }

    public static float WidgetPublishTourPrice { get { return GetGoodsPrice("widget_publish_virtual_tour"); } }
    public static float WidgetPublish360Price { get { return GetGoodsPrice("widget_publish_rotate_360"); } }
    public static float WidgetPublishTopPrice { get { return GetGoodsPrice("widget_publish_top"); } }
    public static float WidgetPublish3DPrice { get { return GetGoodsPrice("widget_publish_three_quarter"); } }
    public static float WidgetPublishPlanPrice { get { return GetGoodsPrice("widget_publish_plan"); } }

    private static int GetGoodsCount(string alias)
    {
        StoreGood good = GetGoodsByAlias(alias);
        return good != null ? good.count : 0;
    }

    private static float GetGoodsPrice(string alias)
    {
        StoreGood good = GetGoodsByAlias(alias);
        return good != null ? good.Price : 0f;
    }

    /// <summary>
    /// Exact, case-sensitive match; the first good with the alias wins if the response repeats one,
    /// and null comes back before any load or when nothing matches.
    /// </summary>
    public static StoreGood GetGoodsByAlias(string alias)
    {
        if (allGoods == null) return null;
        for (int i = 0; i < allGoods.Count; i++)
        {
            if (allGoods[i] != null && allGoods[i].alias == alias)
                return allGoods[i];
        }
        return null;
    }

    /// <summary>
    /// Tariff.quickPreviewId is -1 when the tariff names no preview good; otherwise this finds the
    /// render good whose id equals it, or null when that good was filtered out or not sent.
    /// </summary>
    public static StoreGood PreviewRenderGoods {
        get {
            if (Tariff.quickPreviewId == -1 || renderGoods == null) return null;
            for (int i = 0; i < renderGoods.Count; i++)
            {
                if (renderGoods[i].id == Tariff.quickPreviewId)
                    return renderGoods[i];
            }
            return null;
        }
    }

    /// <summary>
    /// Same lookup as PreviewRenderGoods but against panorama goods and the panorama preview id.
    /// </summary>
    public static StoreGood PreviewPanoGoods {
        get {
            if (Tariff.quickPanoPreviewId == -1 || panoramaGoods == null) return null;
            for (int i = 0; i < panoramaGoods.Count; i++)
            {
                if (panoramaGoods[i].id == Tariff.quickPanoPreviewId)
                    return panoramaGoods[i];
            }
            return null;
        }
    }

    public static Balance CurrentBalance {
        get { return currentBalance; }
        private set { currentBalance = value; }
    }

    /// <summary>
    /// Fire-and-forget refresh; nothing happens when no StoreManager is in the scene.
    /// </summary>
    public static void UpdateGoods()
    {
        if (handler != null)
            CommonHelper.RunCoroutine(handler.UpdateStore(), null);
    }

    /// <summary>
    /// Without a handler the callback runs at once, so callers can rely on being called back either
    /// way; with a handler it is passed to the coroutine runner to run after UpdateStore.
    /// </summary>
    public static void UpdateGoods(Action _callback)
    {
        if (handler != null)
        {
            CommonHelper.RunCoroutine(handler.UpdateStore(), _callback);
            return;
        }
        if (_callback != null)
            _callback();
    }

    /// <summary>
    /// A price of -1 is the constructor's marker for "no price_in_tokens", so a widget counts only
    /// when it is loaded and priced at 0 or more; widgetBuildVR is not part of this check.
    /// </summary>
    public static bool HasWidgetGoods {
        get {
            return (widget360 != null && widget360.Price >= 0f)
                || (widget3D != null && widget3D.Price >= 0f)
                || (widgetPlan != null && widgetPlan.Price >= 0f)
                || (widgetQR != null && widgetQR.Price >= 0f)
                || (widgetTop != null && widgetTop.Price >= 0f)
                || (widgetTour != null && widgetTour.Price >= 0f)
                || (widgetWalk != null && widgetWalk.Price >= 0f);
        }
    }

    public static bool HasProGoods { get { return proGoods != null && proGoods.Count > 0; } }
    public static bool HasRenderGoods { get { return renderGoods != null && renderGoods.Count > 0; } }
    public static bool HasPanoramaGoods { get { return panoramaGoods == null || panoramaGoods.Count > 0; } }

    /// <summary>
    /// Runs before the first scene loads so static state starts empty each play session, even where
    /// static fields survive between runs in the editor; it also resets the tariff.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void Reset()
    {
        OnUpdateStore = null;
        OnTariffChange = null;
        _currency = "RUB";
        _currencyToken = "TKN";
        balance = 0f;
        CurrentBalance = default(Balance);
        renderGoods = null;
        proGoods = null;
        panoramaGoods = null;
        texturePlace = null;
        projectPlace = null;
        planGood = null;
        widgetPlan = null;
        widgetTop = null;
        widget3D = null;
        widget360 = null;
        widgetTour = null;
        widgetWalk = null;
        widgetQR = null;
        widgetBuildVR = null;
        allGoods = null;
        wallPlanGoods = null;
        handler = null;
        localPreview = null;
        planRecognitionGoods = null;
        renderAIGoods = null;
        Tariff.Reset();
    }

    /// <summary>
    /// The feature checkers capture lambdas, so they read HasRenderGoods and HasPanoramaGoods at
    /// check time, not at registration.
    /// </summary>
    private void Awake()
    {
        handler = this;
        LockedElementManager.AddFeatureChecker("store.canrender", new LockedElementManager.FeatureCheckeerFunction(() => HasRenderGoods), true);
        LockedElementManager.AddFeatureChecker("store.canrenderpano", new LockedElementManager.FeatureCheckeerFunction(() => HasPanoramaGoods), true);
    }

    /// <summary>
    /// Reuses existing lists rather than replacing them, so code holding a reference to a list sees
    /// it emptied and refilled.
    /// </summary>
    private void ClearGoods()
    {
        if (renderGoods == null) renderGoods = new List<StoreGood>();
        else renderGoods.Clear();

        if (panoramaGoods == null) panoramaGoods = new List<StoreGood>();
        else panoramaGoods.Clear();

        if (proGoods == null) proGoods = new List<StoreGood>();
        else proGoods.Clear();

        if (allGoods == null) allGoods = new List<StoreGood>();
        else allGoods.Clear();

        widget360 = null;
        widget3D = null;
        widgetBuildVR = null;
        widgetPlan = null;
        widgetQR = null;
        widgetTop = null;
        widgetTour = null;
        widgetWalk = null;
        planRecognitionGoods = null;
        renderAIGoods = null;
    }

    /// <summary>
    /// Same scan as GetGoodsByAlias but by numeric id; null before the first load or when no id
    /// matches.
    /// </summary>
    public static StoreGood GetGoods(int id)
    {
        if (allGoods == null) return null;
        for (int i = 0; i < allGoods.Count; i++)
        {
            if (allGoods[i] != null && allGoods[i].id == id)
                return allGoods[i];
        }
        return null;
    }

    /// <summary>
    /// Stops early when a request is already running or when the current user's Id is "0".
    /// Otherwise it waits on the request and does all parsing inside the success callback.
    /// </summary>
    public IEnumerator UpdateStore()
    {
        if (inUpdate) yield break;
        if (UGlobalParameters.CurrentUser.Id == "0") yield break;

        inUpdate = true;
        yield return StartCoroutine(WWWHelper.WWWPop("/users/getgoods", (string resp) =>
        {
            // A response without a data table is treated as "no tariff": the tariff is reset but
            // the goods lists are left as they were.
            Hashtable data = CUtility.TryGetValue(resp, "data", null) as Hashtable;
            if (data == null)
            {
                inUpdate = false;
                Tariff.Reset();
                return;
            }

            string errorText = CUtility.TryGetValue(resp, "errorText", "").ToString();
            // The message is shown only to team members, and only when the error text contains the
            // expiry phrase.
            if (!string.IsNullOrEmpty(errorText) && errorText.Contains("Time expired") && UGlobalParameters.CurrentUser.InTeam)
                URGui.ShowMessageAboutTeamTariffTimeExpired();

            Tariff.MaxTexturesLimit = CUtility.TryGetInt(data, "texturesLimit", 100000);
            balance = CUtility.TryGetFloat(data, "balance", 0f);
            // A missing token_balance gives a Balance with every part 0, because the Balance
            // constructor replaces a null table with an empty one.
            CurrentBalance = new Balance(CUtility.TryGetHash(data, "token_balance"));
            _currency = CUtility.TryGetValue(data, "currency", "RUB").ToString();
            _currencyToken = LanguageManager.GetTranslateWord("currency.token");
            StoreUrl = CUtility.TryGetString(data, "storeUrl", "https://store.example/ru/store/");
            // The top-level goods go in first; if the tariff also carries a goods array, that
            // second call clears and replaces everything loaded here.
            UpdateGoodsFrom(CUtility.TryGetValue(data, "goods", null) as ArrayList);

            Hashtable hTariff = CUtility.TryGetHash(data, "tariff");
            if (hTariff != null)
            {
                // An empty previous alias counts as a change, so the first successful load always
                // raises OnTariffChange.
                string prevAlias = Tariff.Alias;
                Tariff.Init(hTariff);
                if (string.IsNullOrEmpty(prevAlias) || !prevAlias.Equals(Tariff.Alias))
                {
                    // Added before both events so OnTariffChange and the later OnUpdateStore see
                    // the same flag.
                    data.Add("tariffChanged", true);
                    Tariff.CheckIfTariffChange();
                    if (OnTariffChange != null) OnTariffChange(data);
                }
                // A missing or null tariff goods array leaves the top-level goods in place,
                // because UpdateGoodsFrom returns before clearing on null.
                UpdateGoodsFrom(CUtility.TryGetArray(hTariff, "goods"));
            }
            else
            {
                Tariff.Reset();
            }

            // Fires on every successful parse, after goods and tariff are both applied.
            if (OnUpdateStore != null) OnUpdateStore(data);
            inUpdate = false;
        }, (string err) =>
        {
            // A failed request only releases the guard; goods, balance and tariff keep their
            // previous values.
            inUpdate = false;
        }, false));
    }

    /// <summary>
    /// A null array is ignored without clearing. Any other array, even an empty one, empties the
    /// lists first and then refills them.
    /// </summary>
    private void UpdateGoodsFrom(ArrayList goods)
    {
        if (goods == null) return;

        ClearGoods();
        for (int i = 0; i < goods.Count; i++)
        {
            StoreGood good = new StoreGood(goods[i] as Hashtable);
            if (good == null) continue;
            // A good is dropped only when both prices are negative. For example, Price -1 with a
            // set giving PriceInSet 10 is kept, but Price -1 with no usable set (PriceInSet also
            // -1) is dropped.
            if (good.Price < 0f && good.PriceInSet < 0f) continue;

            allGoods.Add(good);
            // Prefix order matters: "planrecognizer" is tested before "plan" and "project" before
            // "pro". So "project_extra" fills projectPlace rather than proGoods, and
            // "planrecognizer_x" never reaches planGood. Goods matching no prefix stay only in
            // allGoods.
            if (good.alias.StartsWith("render")) renderGoods.Add(good);
            else if (good.alias.StartsWith("planrecognizer")) planRecognitionGoods = good;
            else if (good.alias.StartsWith("panorama")) panoramaGoods.Add(good);
            else if (good.alias.StartsWith("widget_plan")) widgetPlan = good;
            else if (good.alias.StartsWith("widget_top")) widgetTop = good;
            else if (good.alias.StartsWith("widget_3d")) widget3D = good;
            else if (good.alias.StartsWith("widget_360")) widget360 = good;
            else if (good.alias.StartsWith("widget_rotate_360")) widget360 = good;
            else if (good.alias.StartsWith("widget_tour")) widgetTour = good;
            else if (good.alias.StartsWith("widget_virtual_tour")) widgetTour = good;
            else if (good.alias.StartsWith("widget_walk")) widgetWalk = good;
            else if (good.alias.StartsWith("widget_qr")) widgetQR = good;
            else if (good.alias.StartsWith("project")) projectPlace = good;
            else if (good.alias.StartsWith("texture")) texturePlace = good;
            else if (good.alias.StartsWith("plan")) planGood = good;
            else if (good.alias.StartsWith("pro")) proGoods.Add(good);
            else if (good.alias.StartsWith("buildvr")) widgetBuildVR = good;
            else if (good.alias.StartsWith("localpreview")) localPreview = good;
            else if (good.alias.StartsWith("wallplan")) wallPlanGoods = good;
            else if (good.alias.StartsWith("ai_render")) renderAIGoods = good;
        }
    }

    /// <summary>
    /// Refreshes the store and disk usage whenever the window regains focus; the inUpdate guard
    /// makes this harmless if a refresh is already running.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            StartCoroutine(UpdateStore());
            StartCoroutine(ProfileManager.DiskUsage.UpdateDiskInfo());
        }
    }

    #region Goods
    /// <summary>
    /// Token balance split by source; Total sums the four parts. For example, purchased 50, bonus
    /// 10, subscription 30 and carried 5 give 95.
    /// </summary>
    public struct Balance
    {
        public int purchased;
        public int bonus;
        public int subscription;
        public int carried;

        public int Total
        {
            get { return purchased + bonus + subscription + carried; }
        }

        /// <summary>
        /// Missing keys default to 0, and a null table is replaced by an empty one so every part
        /// becomes 0.
        /// </summary>
        public Balance(Hashtable hBalance)
        {
            if (hBalance == null)
                hBalance = new Hashtable();

            purchased = CUtility.TryGetInt(hBalance, "purchased", 0);
            bonus = CUtility.TryGetInt(hBalance, "bonus", 0);
            subscription = CUtility.TryGetInt(hBalance, "subscription", 0);
            carried = CUtility.TryGetInt(hBalance, "carried", 0);
        }
    }

    public class StoreGood
    {
        public int id;
        public int count;
        public string alias = "";
        public string caption = "";
        public string parms = "";
        public string description = "";
        public string shortCaption = "";
        public string storeUrl = "";
        public string storeId = "";

        /// <summary>
        /// The set whose price stands in for this good's price and store id; null when the good has
        /// no usable set.
        /// </summary>
        private StoreSet maxStoreSet;

        public bool NotForSale { get; private set; }

        public List<StoreSet> sets = new List<StoreSet>();

        /// <summary>
        /// Read-only after construction; stays 0 when the constructor gets null data, and is -1
        /// when the data lacks price_in_tokens.
        /// </summary>
        public float Price { get; } = 0;

        /// <summary>
        /// Per-unit price inside the chosen set. For example, a set priced 200 with count 20 gives
        /// 10. StoreSet clamps count to at least 1, so this never divides by zero.
        /// </summary>
        public float PriceInSet {
                get {
                return (maxStoreSet == null) ? Price : maxStoreSet.price / maxStoreSet.count;
                }
            }

        public float PriceSet {
                get {
                return (maxStoreSet == null) ? Price : maxStoreSet.price;
                }
            }

        public string StoreID {
                get {
                return maxStoreSet != null ? maxStoreSet.store_id : this.storeId;
                }
            }

        /// <summary>
        /// InSet means the server listed any sets; InSets means one of them was chosen, which can
        /// be false even when InSet is true if the chosen set had a negative price.
        /// </summary>
        public bool InSet { get { return sets.Count > 0; } }
        public bool InSets { get { return maxStoreSet != null; } }

        /// <summary>
        /// Scans the semicolon-separated params for the first slot containing "resolution" and
        /// returns the text after its last '='. For example, "q=high;resolution=1920x1080" gives
        /// "1920x1080", and no such slot gives an empty string.
        /// </summary>
        public string Resolution {
            get {
                if (string.IsNullOrEmpty(parms)) return string.Empty;
                string[] slots = parms.Split(';');
                for (int i = 0; i < slots.Length; i++)
                {
                    if (slots[i].Contains("resolution"))
                    {
                        string[] res = slots[i].Split('=');
                        return res[res.Length - 1];
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Splits Resolution on 'x'. An empty value or anything other than two parts gives (1, 1);
        /// "1920x1080" gives (1920, 1080).
        /// </summary>
        public Vector2 Res {
            get {
                if (string.IsNullOrEmpty(Resolution)) return Vector2.one;
                string[] dims = Resolution.Split('x');
                if (dims.Length != 2) return Vector2.one;
                return new Vector2(float.Parse(dims[0]), float.Parse(dims[1]));
            }
        }

        /// <summary>
        /// Divides both sides by their greatest common divisor. For 1920x1080 the divisor is 120,
        /// giving (16, 9); without a resolution Res is (1, 1), so the ratio is (1, 1).
        /// </summary>
        public Vector2 AspectRatio {
            get
            {
                float gdc = GDC((int)Res.x, (int)Res.y);
                return new Vector2(Res.x / gdc, Res.y / gdc);
            }
        }

        /// <summary>
        /// Euclid's algorithm. For example, (1920, 1080) goes to (1080, 840), then (840, 240), then
        /// (240, 120), then (120, 0), giving 120.
        /// </summary>
        private int GDC(int a, int b)
        {
            return b == 0 ? a : GDC(b, a % b);
        }

        public StoreGood() { }

        public StoreGood(Hashtable data)
        {
            // Null data leaves every field at its default, including Price 0 and an empty set
            // list.
            if (data == null) return;
            // id and count are read as floats and truncated, so a fractional value loses its
            // fraction.
            this.id = (int)CUtility.TryGetFloat(data, "id", 0);
            this.storeId = CUtility.TryGetString(data, "store_id", "");
            this.count = (int)CUtility.TryGetFloat(data, "count", 0);
            this.Price = CUtility.TryGetFloat(data, "price_in_tokens", -1);
            this.alias = CUtility.TryGetValue(data, "alias", "").ToString();
            this.caption = CUtility.TryGetValue(data, "caption", "").ToString();
            this.shortCaption = CUtility.TryGetValue(data, "shortCaption", "").ToString();
            this.description = CUtility.TryGetValue(data, "description", "").ToString();
            this.parms = CUtility.TryGetValue(data, "params", "").ToString();
            this.NotForSale = CUtility.TryGetBool(data, "not_for_sale", false);
            this.storeUrl = CUtility.TryGetString(data, "store_uri", "");
            this.sets = new List<StoreSet>();
            ArrayList arrSets = CUtility.TryGetArray(data, "in_sets");
            if (arrSets != null)
            {
                for (int i = 0; i < arrSets.Count; i++)
                {
                    Hashtable hSet = arrSets[i] as Hashtable;
                    if (hSet != null)
                        this.sets.Add(new StoreSet(hSet));
                }
                // Set choice: among sets with a non-empty grouping, the highest price wins.
                // Without any grouped set, the first set with count 20 wins, or else the first
                // set. Example: sets priced 100 and 300, both grouped, pick 300.
                if (this.sets.Count > 0)
                {
                    var sets = new List<StoreSet>();
                    for (int i = 0; i < this.sets.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(this.sets[i].grouping))
                            sets.Add(this.sets[i]);
                    }
                    if (sets.Count > 0)
                    {
                        this.maxStoreSet = sets[0];
                        // Starts from sets[0] and replaces it only on a strictly higher price, so
                        // the earliest of equally priced sets is kept.
                        for (int i = 0; i < sets.Count; i++)
                            if (this.maxStoreSet.price < sets[i].price)
                                this.maxStoreSet = sets[i];
                    }
                    else
                    {
                        for (int i = 0; i < this.sets.Count; i++)
                        {
                            if (this.sets[i].count == 20)
                            {
                                this.maxStoreSet = this.sets[i];
                                break;
                            }
                        }

                        if (this.maxStoreSet == null)
                            this.maxStoreSet = this.sets[0];
                    }
                    // A chosen set with a negative price (missing price_in_tokens) is discarded,
                    // so the good falls back to its own Price and store id.
                    if (this.maxStoreSet.price < 0) this.maxStoreSet = null;
                }
            }
        }
    }

    /// <summary>
    /// One purchasable bundle of a good; price is -1 when the data has no price_in_tokens.
    /// </summary>
    public class StoreSet
    {
        public string store_uri = "";
        public string name = "";
        public float price;
        public int id, count;
        public string store_id = "";
        public string grouping = "";

        public StoreSet() { }

        public StoreSet(Hashtable data)
        {
            this.store_uri = CUtility.TryGetString(data, "store_uri", "");
            this.name = CUtility.TryGetString(data, "name", "");
            this.price = CUtility.TryGetFloat(data, "price_in_tokens", -1);
            this.store_id = CUtility.TryGetString(data, "store_id", string.Empty);
            this.grouping = CUtility.TryGetString(data, "grouping", "");
            // Clamped to 1..1000000, which keeps PriceInSet's division defined even when the
            // server sends 0 or a negative count.
            this.count = Mathf.Clamp(CUtility.TryGetInt(data, "count", 1), 1, 1000000);
        }
    }

    /// <summary>
    /// Static tariff state filled by Init from the response's tariff table and cleared by Reset.
    /// Its options table decides feature flags, limits and render quality lists.
    /// </summary>
    public static class Tariff
    {
        public enum SummaryType : int
        {
            None = 0,
            Expire = 1,
            ExpireFreeSpace = 2,
            ExpireFreeSpaceLic = 3
        }

        private static Hashtable options;

        public static string Name { get; private set; }
        /// <summary>
        /// Formats the expiry day-first with dots, in UTC because Init builds it from epoch
        /// seconds.
        /// </summary>
        public static string Expire { get => ExpireDate.ToString("dd.MM.yyyy"); }
        public static DateTime ExpireDate { get; private set; }
        /// <summary>
        /// Whole days left, rounded up unless the extra part is at most one hour and one minute,
        /// and clamped to 0..10000. For example, 2 days 5 hours gives 3, 2 days 0 hours 30 minutes
        /// gives 2, and an expired tariff gives 0.
        /// </summary>
        public static int DaysForEnd {
            get {
                TimeSpan ts = new TimeSpan((ExpireDate - DateTime.UtcNow).Ticks);
                return Mathf.Clamp(ts.Days + ((ts.Hours <= 1 && ts.Minutes <= 1) ? 0 : 1), 0, 10000);
            }
        }
        private static int lockedGoodsId = 0;
        private static int maxFloorCount = 1;
        private static int maxGroupCount = 0;
        public static bool AllowEditLotArticle { get; private set; } = false;
        public static int maxModelCount = 0;
        public static int maxDesignCount = 0;
        public static int MaxTexturesLimit = 0;
        public static int MaxCamerasCount = 0;
        public static int AllowedNestingLevelOfUserDirectoryFolders { get; private set; } = 0;
        public static TourCamTypes TourCamTypes { get; private set; }
        public static string Alias { get; private set; }
        /// <summary>
        /// Prefixes "trial" for a trial tariff whose alias lacks it. For example, IsTrial with
        /// alias "pro" gives "trialpro", and "pro_trial" stays unchanged.
        /// </summary>
        public static string AliasIfTrial { get => (IsTrial && !Alias.Contains("trial") ? "trial" : "") + Alias; }
        public static string NextTariffAlias { get; private set; }
        public static bool AllowControlEnvironmentIntensity { get; private set; } = false;
        public static bool AllowControlAddEnvironmentIntensity { get; private set; } = false;
        public static bool AllowControlAddEnvironmentKof { get; private set; } = false;
        public static bool IsTrial { get; private set; } = false;
        public static int quickPreviewId { get; private set; } = -1;
        public static int quickPanoPreviewId { get; private set; } = -1;
        public static int renderOfferId { get; private set; } = -1;
        public static int panoOfferId { get; private set; } = -1;
        public static int TourMapWidth { get; private set; } = 320;
        public static int TourMapHeight { get; private set; } = 240;
        public static bool ExportCamPointsByTopView { get; private set; } = false;
        /// <summary>
        /// Cleared after the expiry notification is first shown; nothing here sets it back to true,
        /// not even Reset.
        /// </summary>
        private static bool showNotisAboutEndOfTariff = true;

        public static SummaryType Summary { get; private set; }

        /// <summary>
        /// True once Init has stored a non-null options table; Reset makes it false again.
        /// </summary>
        public static bool Inited { get { return options != null; } }

        /// <summary>
        /// Filters the effective quality list by availability. It returns null when one or no
        /// entries remain, so a null result means there is nothing to choose between.
        /// </summary>
        private static StoreManager.RenderQuality[] GetRenderQualities(StoreManager.RenderQuality.AvailableType type = StoreManager.RenderQuality.AvailableType.All)
        {
            StoreManager.RenderQuality[] renderQualities = Tariff.RenderQualities;
            if (renderQualities == null) return null;
            var res = new List<StoreManager.RenderQuality>();
            for (int i = 0; i < renderQualities.Length; i++)
            {
                if (renderQualities[i].IsAvailableFor(type)) res.Add(renderQualities[i]);
            }
            if (res.Count <= 1) return null;
            return res.ToArray();
        }

        #region Tariff Options
        public static int LockedGoodsId { get { return lockedGoodsId; } }
        public static int MaxFloorsCount { get { return maxFloorCount; } }
        public static int MaxGroupsCount { get { return maxGroupCount; } }

		public static bool AllowCreateLotGroup { get { return maxGroupCount > 0; } }
		public static bool AllowCreateFolders { get; private set; }
		public static bool AllowUploadSubstrate { get; private set; }
		public static bool AllowDrawings2D { get; private set; }
        public static bool AllowFigureTexture { get; private set; }
		public static bool AllowPlanExport { get; private set; }
        public static bool DisplayCreateNewProjectDialog { get; private set; }
        public static bool AllowUploadPanorama { get; private set; }
		public static bool AllowUserCameras { get; private set; }
		public static bool AllowDOF { get; private set; }

		public static bool AllowControlSun { get; private set; }
		public static bool AllowControlLights { get; private set; }
        public static bool AllowCutScene { get; private set; }

        public static bool AllowCreateRender { get; private set; }
        public static bool AllowAIRender { get; private set; }
        public static bool AllowExportEstimate { get; private set; }
		public static bool AllowRestoreProject { get; private set; }

		public static bool AllowWindowsEditor { get; private set; }
        public static bool AllowAddModels { get { return maxModelCount > 0; } }
        public static bool AllowAddDesign { get { return maxDesignCount > 0; } }
        public static bool AllowSurfaceEditor { get; private set; }

        public static bool AllowVR { get; private set; }
        public static bool AllowWidgetBakeVR { get; private set; }
        public static bool AllowCreateWidget { get; private set; }
        public static bool AllowCameraClipping { get; private set; }
        public static bool ShowBanners { get; private set; }
        public static bool AllowPlanLineWidth { get; private set; }
        public static bool AllowPlanSize { get; private set; }
        public static bool AllowPlanColors { get; private set; }
        public static bool AllowPlanToggles { get; private set; }

        public static bool AllowAddTables { get; private set; }
        public static bool AllowShareCategory { get; private set; }
        public static bool AllowShareLots { get; private set; }
        public static bool AllowObjectsList { get; private set; }

        public static Vector2 PlanExportLimit { get; private set; }

        /// <summary>
        /// A non-null list from the user profile overrides the tariff's list.
        /// </summary>
        public static StoreManager.RenderQuality[] RenderQualities {
            get {
                var profileRestrictedRenderQualities = ProfileManager.UserRenderQualities;
                return profileRestrictedRenderQualities == null ? renderQualities : profileRestrictedRenderQualities;
            }
        }

        private static StoreManager.RenderQuality[] renderQualities;
        private static StoreManager.RenderQuality[] renderQualitiesRender;
        /// <summary>
        /// These three filtered lists are computed on first read and cached. Only
        /// ResetRenderQualities clears the caches, so a new options table alone does not refresh
        /// them.
        /// </summary>
        public static StoreManager.RenderQuality[] RenderQualitiesRender { get { if (renderQualitiesRender == null) renderQualitiesRender = GetRenderQualities(StoreManager.RenderQuality.AvailableType.Render); return renderQualitiesRender; } }
        private static StoreManager.RenderQuality[] renderQualitiesPanorama;
        public static StoreManager.RenderQuality[] RenderQualitiesPanorama { get { if (renderQualitiesPanorama == null) renderQualitiesPanorama = GetRenderQualities(StoreManager.RenderQuality.AvailableType.Panorama); return renderQualitiesPanorama; } }
        private static StoreManager.RenderQuality[] renderQualitiesWidget;
        public static StoreManager.RenderQuality[] RenderQualitiesWidget { get { if (renderQualitiesWidget == null) renderQualitiesWidget = GetRenderQualities(StoreManager.RenderQuality.AvailableType.Widget); return renderQualitiesWidget; } }

        public static StoreManager.RenderQuality[] BakeQualities { get; private set; }
        #endregion

        /// <summary>
        /// Without options every boolean option reads false and every integer option reads the
        /// given default.
        /// </summary>
        public static bool GetOption(string _option)
        {
            if (options == null) return false;
            return CUtility.TryGetBool(options, _option, false);
        }

        public static int GetOption(string _option, int def)
        {
			if (options == null) return def;
            return CUtility.TryGetInt(options, _option, def);
        }

        /// <summary>
        /// Copies the options into the static flags and limits. A null table only stores null and
        /// changes nothing else.
        /// </summary>
        static void SetOptions(Hashtable _options)
        {
            options = _options;

            if (options != null)
            {
                // The area limit is enabled just by the key's presence. A saved profile setting
                // then overrides the server's area and area type, and UpdateCurrent applies the
                // result.
                SpaceLimiter.EnableLimit = options.ContainsKey("editor.areaLimit");
                SpaceLimiter.LimitArea = CUtility.TryGetFloat(options, "editor.areaLimit", SpaceLimiter.LimitArea);
                try
                {
                    // An unknown area type name throws inside Enum.Parse; the catch keeps the
                    // previous type.
                    SpaceLimiter.LimitAreaType = (SpaceLimiter.LimiAreaBuildType)Enum.Parse(typeof(SpaceLimiter.LimiAreaBuildType), CUtility.TryGetString(options, "editor.areaLimitType", "Default"));
                }
                catch (Exception) { }

                if (ProfileManager.HasSettings("SpaceLimitArea"))
                {
                    float limit = 0f;
                    if (float.TryParse(ProfileManager.GetSetting("SpaceLimitArea", ""), out limit))
                        SpaceLimiter.LimitArea = limit;
                }

                if (ProfileManager.HasSettings("SpaceLimitAreaType"))
                {
                    var limit = ProfileManager.GetSetting("SpaceLimitAreaType", "");
                    if (!string.IsNullOrEmpty(limit))
                    {
                        try
                        {
                            SpaceLimiter.LimitAreaType = (SpaceLimiter.LimiAreaBuildType) Enum.Parse(typeof(SpaceLimiter.LimiAreaBuildType), limit);
                        }
                        catch (Exception) { }
                    }
                }
                SpaceLimiter.UpdateCurrent(false);

                // For each max count below, a missing or empty key means 10000, effectively no
                // limit. A present but unparsable value falls back to the default given to
                // TryGetInt.
                lockedGoodsId = CUtility.TryGetInt(options, "editor.lockedGoodsId", 0);
                if (!string.IsNullOrEmpty(CUtility.TryGetString(options, "editor.maxFloorCount", "")))
                    maxFloorCount = CUtility.TryGetInt(options, "editor.maxFloorCount", 1);
                else
                    maxFloorCount = 10000;

                if (!string.IsNullOrEmpty(CUtility.TryGetString(options, "editor.maxGroupCount", "")))
                    maxGroupCount = CUtility.TryGetInt(options, "editor.maxGroupCount", 1);
                else
                    maxGroupCount = 10000;

                if (!string.IsNullOrEmpty(CUtility.TryGetString(options, "editor.maxModelCount", "")))
                    maxModelCount = CUtility.TryGetInt(options, "editor.maxModelCount", 0);
                else
                    maxModelCount = 10000;

                if (!string.IsNullOrEmpty(CUtility.TryGetString(options, "editor.maxDesignCount", "")))
                    maxDesignCount = CUtility.TryGetInt(options, "editor.maxDesignCount", 0);
                else
                    maxDesignCount = 10000;                

                if (!string.IsNullOrEmpty(CUtility.TryGetString(options, "editor.maxCamerasCount", "")))
                    MaxCamerasCount = CUtility.TryGetInt(options, "editor.maxCamerasCount", 0);
                else
                    MaxCamerasCount = 10000;

                AllowCreateFolders = CUtility.TryGetBool(options, "editor.createFolders", false);
                AllowUploadSubstrate = CUtility.TryGetBool(options, "editor.uploadSubstrate", false);
                AllowUploadPanorama = CUtility.TryGetBool(options, "editor.uploadPanorama", false);
                AllowUserCameras = CUtility.TryGetBool(options, "editor.userCameras", false);
                AllowControlSun = CUtility.TryGetBool(options, "editor.controlSun", false);
                AllowCutScene = CUtility.TryGetBool(options, "editor.cutScene", false);
                // Rendering and figure textures default to allowed when the key is absent; most
                // other flags default to denied.
                AllowCreateRender = CUtility.TryGetBool(options, "editor.canCreateRender", true);
                AllowAIRender = CUtility.TryGetBool(options, "editor.canCreateAIRender", false);
                AllowDOF = CUtility.TryGetBool(options, "editor.dof", false);
                AllowExportEstimate = CUtility.TryGetBool(options, "editor.exportEstimate", false);
                AllowRestoreProject = CUtility.TryGetBool(options, "editor.restoreProject", false);

                AllowWindowsEditor = CUtility.TryGetBool(options, "editor.windowEditor", false);
                AllowSurfaceEditor = CUtility.TryGetBool(options, "editor.surfaceEditor", false);
                AllowVR = CUtility.TryGetBool(options, "editor.VR", false);
                AllowCameraClipping = CUtility.TryGetBool(options, "editor.cameraClipping", false);
                ShowBanners = CUtility.TryGetBool(options, "editor.showBanners", false);
                AllowObjectsList = CUtility.TryGetBool(options, "editor.objectsList", false);
                AllowWidgetBakeVR = CUtility.TryGetBool(options, "editor.bakeVR", false);
                AllowCreateWidget = CUtility.TryGetBool(options, "editor.allowCreateWidget", false);
                AllowDrawings2D = CUtility.TryGetBool(options, "editor.drawings", false);
                AllowFigureTexture = CUtility.TryGetBool(options, "editor.imageDrawing", true);
                AllowPlanExport = CUtility.TryGetBool(options, "editor.exportPlan", false);
                quickPreviewId = CUtility.TryGetInt(options, "editor.quickPreviewId", -1);
                quickPanoPreviewId = CUtility.TryGetInt(options, "editor.quickPanoPreviewId", -1);
                renderOfferId = CUtility.TryGetInt(options, "editor.renderOfferId", -1);
                panoOfferId = CUtility.TryGetInt(options, "editor.panoOfferId", -1);
                AllowEditLotArticle = CUtility.TryGetBool(options, "editor.allowEditLotArticle", false);
                AllowAddTables = CUtility.TryGetBool(options, "editor.addingtable", false);
                DisplayCreateNewProjectDialog = CUtility.TryGetBool(options, "editor.displayCreateNewProjectDialog", false);
                AllowControlEnvironmentIntensity = CUtility.TryGetBool(options, "editor.controlEnvIntensity", false);
                AllowControlAddEnvironmentIntensity = CUtility.TryGetBool(options, "editor.controlAddEnvIntensity", false);
                AllowControlAddEnvironmentKof = CUtility.TryGetBool(options, "editor.controlAddEnvKof", false);
                AllowPlanColors = CUtility.TryGetBool(options, "editor.planColors", false);
                AllowPlanLineWidth = CUtility.TryGetBool(options, "editor.planLineWidth", false);
                AllowPlanSize = CUtility.TryGetBool(options, "editor.planSize", false);
                AllowPlanToggles = CUtility.TryGetBool(options, "editor.planToggles", false);
                AllowShareCategory = CUtility.TryGetBool(options, "editor.shareCatalog", false);           
                AllowShareLots = CUtility.TryGetBool(options, "editor.shareLot", false);
                NextTariffAlias = CUtility.TryGetString(options, "editor.nextTariff", string.Empty);
                // Both quality lists come from JSON text in the options; an empty string gives
                // null.
                renderQualities = Tariff.ToRenderQualities(CUtility.TryGetString(options, "editor.renderQualityList", ""));
                BakeQualities = Tariff.ToRenderQualities(CUtility.TryGetString(options, "editor.bakeQualityList", ""));
                // Falls back to 2000 by 2000 when the option is empty or cannot be decoded.
                PlanExportLimit = CUtility.HashToVector2(JSON.JsonDecodeH(CUtility.TryGetString(options, "editor.planExportLimit", "")), new Vector2(2000f, 2000f));
                try
                {
                    // An unknown summary name falls back to None rather than keeping the previous
                    // value.
                    Summary = (SummaryType)Enum.Parse(typeof(SummaryType), CUtility.TryGetString(options, "editor.summaryType", "None"));
                }
                catch(Exception) { Summary = SummaryType.None; }

                // The same maxCamerasCount key feeds both limits, but when the key is missing
                // MaxCamerasCount above becomes 10000 while this one becomes 100.
                CamerasManager.MaxCamsCount = CUtility.TryGetInt(options, "editor.maxCamerasCount", 100);
                TourMapWidth = CUtility.TryGetInt(options, "editor.tourMapWidth", 320);
                TourMapHeight = CUtility.TryGetInt(options, "editor.tourMapHeight", 240);
                ExportCamPointsByTopView = CUtility.TryGetBool(options, "editor.exportCamPointsByTopView", false);
                TourCamTypes = new TourCamTypes(CUtility.TryGetString(options, "editor.listCameraTypes", ""), UGlobalParameters.lang);

                AllowedNestingLevelOfUserDirectoryFolders = CUtility.TryGetInt(options, "editor.allowedNestingLevelOfUserDirectoryFolders", 10000);
            }
        }

        /// <summary>
        /// Keeps entries that have both an alias and a configName. The one with alias "default"
        /// becomes the default entry with an empty alias. An entry lacking either field only
        /// supplies the caption and options for a built default. The default always ends up at
        /// index 0, so [default, hq] gives ["", hq].
        /// </summary>
        public static StoreManager.RenderQuality[] ToRenderQualities(string strRenderQualities)
        {
			if(!string.IsNullOrEmpty(strRenderQualities))
			{
				var hashes = JSON.JsonDecodeA(strRenderQualities);
				if (hashes != null)
				{
                    string customName = LanguageManager.GetTranslateWord("default");
                    string options = "";
					StoreManager.RenderQuality defaultRQ = null;
                    var res = new List<StoreManager.RenderQuality>();
                    for (int i = 0; i < hashes.Count; i++)
					{
						StoreManager.RenderQuality rq = new StoreManager.RenderQuality(hashes [i] as Hashtable);
						if (!string.IsNullOrEmpty(rq.alias) && !string.IsNullOrEmpty(rq.configName))
						{
							if (rq.alias == "default")
							{
								rq.alias = "";
								defaultRQ = rq;
							}
							else
							{
								res.Add(rq);
							}
						}
						else
						{
							// When several such entries appear, the last one's caption and options
							// win.
							customName = rq.caption;
							options = rq.options;
						}
					}
					if (defaultRQ == null)
						defaultRQ = new StoreManager.RenderQuality() { alias = "", caption = customName, configName = "", options = options};
					res.Insert(0, defaultRQ);
					return res.ToArray();
				}
			}
			return null;
        }

        /// <summary>
        /// Restores the permissive defaults used when no tariff is loaded. IsTrial becomes true and
        /// the expiry becomes now, so DaysForEnd reads 0.
        /// </summary>
        public static void Reset()
        {
            Name = "";
            ExpireDate = DateTime.UtcNow;
            Alias = "";
            options = null;
            maxFloorCount = 1;
            AllowCreateFolders = true;
            AllowUploadSubstrate = true;
            AllowUploadPanorama = true;
            AllowUserCameras = false;
            AllowControlSun = false;
            AllowControlLights = true;
            AllowExportEstimate = true;
            AllowRestoreProject = true;
            AllowWindowsEditor = false;
            AllowSurfaceEditor = false;
            AllowVR = false;
            AllowCameraClipping = false;
            ShowBanners = false;
            AllowWidgetBakeVR = false;
            AllowPlanColors = false;
            AllowPlanLineWidth = false;
            AllowPlanSize = false;
            AllowPlanToggles = false;
            AllowControlEnvironmentIntensity = false;
            AllowControlAddEnvironmentKof = false;
            AllowControlAddEnvironmentIntensity = false;
            IsTrial = true;
            ResetRenderQualities();

			Summary = SummaryType.None;
        }

        public static void ResetRenderQualities()
        {
            renderQualities = null;
            renderQualitiesRender = null;
            renderQualitiesPanorama = null;
            renderQualitiesWidget = null;
        }

        /// <summary>
        /// Options are applied before the alias and expiry are read. UpdateStore compares the alias
        /// before and after this call to detect a tariff change.
        /// </summary>
        public static void Init(Hashtable hTariff) 
        {
            SetOptions(CUtility.TryGetHash(hTariff, "options"));
            IsTrial = CUtility.TryGetBool(hTariff, "is_trial", false);
            Name = CUtility.TryGetString(hTariff, "name", "");
            Alias = CUtility.TryGetString(hTariff, "alias", "");
            string tl = CUtility.TryGetString(hTariff, "expire", "0");

            // "0" means no expiry and sets a date 100 years after the Unix epoch. Otherwise the
            // value is read as epoch seconds, and an unparsable value leaves ExpireDate unchanged.
            if (tl == "0")
                ExpireDate = new DateTime(1970, 1, 1).AddYears(100);
            else
            {
                long ts;
                if (long.TryParse(tl, out ts))
                {
                    try
                    {
                        ExpireDate = new DateTime(1970, 1, 1).AddSeconds(ts);
                    }
                    catch (Exception err)
                    {
                        Debug.LogFormat("Time expire setup time error {0}", err.Message);     
                    } 
                }
            }

            // With three days or fewer left, a link to the cabinet is queued once per session.
            if (DaysForEnd <= 3 && showNotisAboutEndOfTariff)
            {
                NotificationManager.AddNotification(NotificationManager.Notification.CreateGeneric(NotificationManager.NotificationType.TariffExpire, "https://" + WWWHelper.HostUrl + "/cabinet"));
                showNotisAboutEndOfTariff = false;
            }
        }

        /// <summary>
        /// Compares the tariff alias saved in the profile with the current one. It is skipped for
        /// team members, and the saved alias defaults to the current one, so the first run sees no
        /// change.
        /// </summary>
        public static void CheckIfTariffChange()
        {
            if (UGlobalParameters.CurrentUser.InTeam) return;
            
            var prevAlias = ProfileManager.GetSetting("tariffAlias", Tariff.Alias);
            bool prewTrial;
            bool.TryParse(ProfileManager.GetSetting("tariffTrial", bool.FalseString), out prewTrial);

            if (!prevAlias.Equals(Tariff.Alias))
            {
                string fromTo = "from_" + prevAlias + "_to_" + Tariff.Alias;
                // A previous trial is marked in the tag. For example, trial "pro" moving to
                // "proplus" gives "from_trialpro_to_proplus"; without the trial flag it is
                // "from_pro_to_proplus".
                if (prewTrial && !prevAlias.Contains("trial")) fromTo = "from_trial" + prevAlias + "_to_" + Tariff.Alias;
                UIAPI.OpenQuickStoreByTariff("proplus", fromTo);
                CommonHelper.RunCoroutine(ProjectsViewer.UpdateProjectLockedInfo(), null);
            }

            // Saved after the comparison, so the next call compares against this tariff.
            ProfileManager.SetSetting("tariffAlias", Tariff.Alias);
            ProfileManager.SetSetting("tariffTrial", Tariff.IsTrial.ToString());
        }
        
        /// <summary>
        /// Exact alias match on the effective list. An unknown alias falls back to the first entry,
        /// which ToRenderQualities makes the default.
        /// </summary>
        public static StoreManager.RenderQuality GetRenderQuality(string alias)
		{
            if (RenderQualities == null || RenderQualities.Length == 0)
                return null;

            for (int i = 0; i < RenderQualities.Length; i++)
			{
				if (RenderQualities [i].alias.Equals (alias))
					return RenderQualities [i];
			}

			if (RenderQualities.Length == 0)
				return null;

			return RenderQualities [0];
		}

		/// <summary>
		/// Unlike GetRenderQuality, an unknown alias gives null rather than a fallback.
		/// </summary>
		public static StoreManager.RenderQuality GetBakeQuality(string alias)
		{
			if (BakeQualities == null || BakeQualities.Length == 0)
				return null;

			for (int i = 0; i < BakeQualities.Length; i++)
			{
				if (BakeQualities [i].alias.Equals (alias))
					return BakeQualities [i];			
			}
			return null;
		}
    }

    /// <summary>
    /// One render quality preset parsed from tariff JSON; the caption is translated from captionKey
    /// at construction.
    /// </summary>
    public class RenderQuality
    {
        public enum AvailableType : int
        {
            All = 0,
            Render = 1,
            Panorama = 2,
            Widget = 3
        }

        private string[] availability;

        public string alias = "";
        public string configName = "";
        public string caption = "";
        public string options = "";

        public RenderQuality() { }

        public RenderQuality(Hashtable data)
        {
            this.alias = CUtility.TryGetString(data, "alias", "");
			this.configName = CUtility.TryGetString(data, "configName", "");
            this.options = CUtility.TryGetString(data, "options", "");
            this.caption = LanguageManager.GetTranslateWord(CUtility.TryGetString(data, "captionKey", ""));
            // An empty availability string means every kind is allowed; otherwise the kinds are
            // the comma-separated names.
            string strAv = CUtility.TryGetString(data, "availability", "");
            if (!string.IsNullOrEmpty(strAv))
                this.availability = strAv.Split(',');
            else
                this.availability = new string[] { "Render", "Panorama", "Widget" };
        }

        /// <summary>
        /// Compares the enum's name exactly with each listed kind. For example, "Render,Panorama"
        /// allows Render and Panorama but not Widget, and All always passes.
        /// </summary>
        public bool IsAvailableFor(AvailableType key)
        {
            if (key == AvailableType.All)
                return true;

            if (availability == null || availability.Length == 0) return true;

            for (int i = 0; i < availability.Length; i++)
            {
                if (availability[i].Equals(key.ToString()))
                    return true;
            }
            return false;
        }
    }
    #endregion
}
