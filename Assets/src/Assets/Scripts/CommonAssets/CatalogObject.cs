/*
 * Loads a product catalog from a web service and answers lot (catalog item) searches against it.
 * Initialization posts the access keys and language to the init endpoint, reads options and group
 * ids from the reply, downloads every library file in parallel, and starts the managers for
 * materials, presets, brands and filters. Searches build a form dictionary and post it to the
 * search endpoint; every returned item passes through one lot cache, so each id maps to a single
 * Lot object that later replies update in place. A language change refetches the init data and
 * copies the new captions onto the existing library and category objects. A one-second polling
 * loop refreshes lots queued by status notifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
/// <summary>
/// Holds the library tree, the lot cache and the server settings for one set of access keys. Call
/// Initialize or InitializeOnlyLibrariesWithValidator before the lookup and search members; several
/// of them return null or find nothing until Libraries and Options are filled.
/// </summary>
public class CatalogObject
{
    public string UserId { get; private set; } = "";
    public string UserOwnership { get; private set; } = "";

    /// <summary>
    /// Supplies the ownership value sent with FindLotsByText; when it is null, text searches send
    /// no ownership field.
    /// </summary>
    private Func<string> _ownership;
    /// <summary>
    /// Raised by SetExtendLibraries after the extension libraries and their keys have been
    /// replaced.
    /// </summary>
    public Action OnExtendLibrariesChange;
    /// <summary>
    /// URLs of the libraries parsed by the most recent CollectLibraries run; each run rebuilds this
    /// list, and AlreadyLoadedValidator reads it.
    /// </summary>
    private List<string> loadedLibrariesUrls;
    /// <summary>
    /// Maps a rejection reason id to its caption in the current language; it stays null until an
    /// init reply carries a non-empty reason list.
    /// </summary>
    private Dictionary<int, string> shareRejectedReasons;
    /// <summary>
    /// Validator kept from InitializeOnlyLibrariesWithValidator, so that a language refresh skips
    /// the same library URLs as the first load.
    /// </summary>
    private Func<string, bool> AlreadyLoadedValidatorFunc;
    /// <summary>
    /// Set by InitializeOnlyLibrariesWithValidator; a language refresh then stops after the
    /// libraries and reasons and does not rebuild brands or filters.
    /// </summary>
    private bool initializedOnlyByLibraries = false;
    /// <summary>
    /// When set, decides Lot.viewOnly for each lot added to the cache and for each lot in
    /// UpdateLotsViewOnly; without it every lot gets viewOnly false.
    /// </summary>
    public Func<string, bool> LotLockedVaidator;
    /// <summary>
    /// When set, decides Lot.shared in AddLot; without it the lot keeps the shared value it already
    /// had.
    /// </summary>
    public Func<string, bool> LotSelfSharedVaidator;
    /// <summary>
    /// Language code sent as "lang" with init and search requests, used to pick captions and used
    /// in the name sort field; OnLanguageChangeIE replaces it.
    /// </summary>
    private string Lang { get; set; } = "en";

    public DefaultLotsObject DefaultLots { get; private set; }
    public bool Initialized { get; private set; } = false;
    public string[] AccessKeys { get; private set; }
    public string LiveSearchListUrl { get; private set; }
    /// <summary>
    /// Starts as an empty array so that loops over it do nothing before the libraries are loaded.
    /// </summary>
    public Library[] Libraries { get; private set; } = new Library[0];
    /// <summary>
    /// Extra libraries set from outside through SetExtendLibraries; the id-based category searches
    /// look in them after Libraries.
    /// </summary>
    public Library[] ExtendLibraries { get; private set; }
    /// <summary>
    /// Keys sent after AccessKeys in init and search requests; they are skipped when null.
    /// </summary>
    public string[] ExtendCatalogAccesKeys { get; private set; }
    public Library elementsOfPlan { get; private set; }
    public Library outDoorPanoramas { get; private set; }
    /// <summary>
    /// Set by InitSharedLibrary when a library id matches the shared-lots option; after any
    /// CollectLibraries run it is never null, because a placeholder captioned "Not Found" takes its
    /// place.
    /// </summary>
    public Library SharedLibrary { get; private set; }
    /// <summary>
    /// Library whose id equals the "catalog.noveltiesLibrary" option.
    /// </summary>
    public Library Fresh { get; private set; }
    public Optionable Options { get; private set; }
    public LiveSearchObject LiveSearch { get; private set; }
    private string BaseUrl { get; set; }
    /// <summary>
    /// Lot cache shared by all searches: ArrayToLots updates the entries here in place, so
    /// references that callers hold keep seeing fresh data.
    /// </summary>
    private List<Lot> allLots = new List<Lot>();
    /// <summary>
    /// Queue filled by lot status notifications and drained once a second by
    /// UpdateLotsInProcessStatusIE.
    /// </summary>
    private List<Lot> lotsForImmediateUpdate = new List<Lot>();
    /// <summary>
    /// Filter group used for analog searches when no type-specific option overrides it; a value of
    /// 0 makes GetAnalogsSearchParamsForLot try the lot's replacements first.
    /// </summary>
    public int ReplacementGroupId { get; set; }
    public int SuperTypeGroupId { get; set; }

    public CatalogObject() { }

    /// <summary>
    /// Only stores settings; nothing is requested until Initialize runs. The parameterless
    /// constructor leaves AccessKeys and Options null, so its init requests stop at the access key
    /// check.
    /// </summary>
    public CatalogObject(string[] catalogAccessKeys, string baseUrl, string lang = "en", string userId = "", Func<string> ownership = null)
    {
        AccessKeys = catalogAccessKeys;
        BaseUrl = baseUrl;
        Lang = lang;
        UserId = userId;
        Options = new Optionable();
        // Computed once here: later changes to UserId do not change it. With the default userId
        // the value is just "UID-". ArrayToLots compares lot ownership with it to mark the user's
        // own lots and to detect shared copies.
        UserOwnership = "UID-" + UserId;
        _ownership = ownership;
    }

    /// <summary>
    /// Removes the language handler that Initialize and InitializeOnlyLibrariesWithValidator attach
    /// to the static LanguageManager event.
    /// </summary>
    ~CatalogObject()
    {
        LanguageManager.OnLanguageChange -= OnLanguageChange;
    }

    /// <summary>
    /// Returns false before any library has been collected; afterwards it checks the exact URL
    /// string against the list from the last CollectLibraries run.
    /// </summary>
    public bool AlreadyLoadedValidator(string url)
    {
        if (loadedLibrariesUrls == null)
            return false;

        return loadedLibrariesUrls.Contains(url);
    }

    /// <summary>
    /// Full initialization. Options are read before the libraries because CheckForSpecifiLibraries
    /// and the hidden-library list both depend on them. The library download is awaited, but the
    /// material, preset, brand and filter managers are only started, so Initialized turns true
    /// before they finish. With the flag false it loads neither libraries, brands nor filters, and
    /// it starts no status polling and no language handler.
    /// </summary>
    public IEnumerator Initialize(System.Action<string> errorCallback = null, bool initLibrariesPresetsFabricatorsMaterialsFilters = true)
    {
        Hashtable resp = null;

        yield return GetDataFromServer(res => resp = res, errorCallback);

        if (resp == null)
        {
            Debug.LogError("Init catalog error: decode response error.");
            errorCallback?.Invoke("Init catalog error: decode response error.");
            yield break;
        }

        // A reply without "options" still gives a usable Optionable backed by an empty table.
        InitOptions(CUtility.TryGetHash(resp, "options"));

        DefaultLots = new DefaultLotsObject();
        DefaultLots.Init(this);

        ReplacementGroupId = CUtility.TryGetInt(resp, "replacementGroupId", 0);
        SuperTypeGroupId = CUtility.TryGetInt(resp, "supertypeGroupId", 0);
        LiveSearchListUrl = CUtility.TryGetString(resp, "livesearch", "");
        // The option is a comma-separated list of library ids, for example "12,40" gives
        // ["12","40"]; CollectLibraries compares these strings with each library id and marks
        // matching libraries Hidden.
        string hiddenLibsIDsOpt = Options.GetOption("HiddenLibrariesIdsForNewInterface", "");
        List<string> hiddenLibsIds = string.IsNullOrEmpty(hiddenLibsIDsOpt) ? null : new List<string>(hiddenLibsIDsOpt.Split(','));
        if (initLibrariesPresetsFabricatorsMaterialsFilters)
            yield return InitLibraries(CUtility.TryGetArray(resp, "libraries"), null, hiddenLibsIds);

        // Runs after the libraries so that the rejection captions use the same Lang value as the
        // request.
        UpdateShareRejectedReasons(resp);
        LiveSearch = new LiveSearchObject();
        //Init MaterialType library cache for materials, only when catalog original init

        CommonHelper.RunCoroutine(MaterialTypesManager.Init(CUtility.TryGetString(resp, "props", ""), false));

        CommonHelper.RunCoroutine(PresetManager.Init(CUtility.TryGetString(resp, "presets", "")));

        if (initLibrariesPresetsFabricatorsMaterialsFilters)
        {
            CommonHelper.RunCoroutine(FabricatorManager.Init(CUtility.TryGetString(resp, "brands", "")));

            // The completion callback fills the live search dictionary only after the filter
            // manager is done, so LiveSearch has to exist before this line.
            CommonHelper.RunCoroutine(FiltersManager.Init(CUtility.TryGetArray(resp, "filters"), ReplacementGroupId, SuperTypeGroupId), () =>
            {
                LiveSearch.InitDictionary(FiltersManager.FiltersForLiveSearch, this);
            });
        }

        // The default material lot is put into the cache so that id lookups find it like any
        // server lot.
        AddLot(CatalogObjectStatic.DefaultMaterialLot);

        DefaultLotsManager.Init(Options);

        // Set before the background coroutines finish; it also keeps the status polling loop
        // started below running.
        Initialized = true;

        // Status polling and the language handler are attached only on a full init, so a catalog
        // loaded without libraries never refreshes lots or captions by itself.
        if (initLibrariesPresetsFabricatorsMaterialsFilters)
        {
            CommonHelper.RunCoroutine(UpdateLotsInProcessStatusIE());

            LanguageManager.OnLanguageChange += OnLanguageChange;
            StatusManager.RegistryCallback("lot", OnLotStatusUpdateCallback);
        }

        DevDebug.Log("Init catalog well done.");
    }

    /// <summary>
    /// Lighter init that reads only the library list. It skips library URLs that the given
    /// validator reports as loaded, and the special-library check runs against whatever Options the
    /// constructor left. It loads no options, filters or brands and starts no status polling.
    /// </summary>
    public IEnumerator InitializeOnlyLibrariesWithValidator(Func<string, bool> alreadyLoadedValidator, System.Action<string> errorCallback = null)
    {
        Hashtable resp = null;

        yield return GetDataFromServer(res => resp = res, errorCallback);

        if (resp == null)
        {
            Debug.LogError("Init catalog error: decode response error.");
            errorCallback?.Invoke("Init catalog error: decode response error.");
            yield break;
        }

        // Stored for OnLanguageChangeIE, which must skip the same URLs on its refresh.
        AlreadyLoadedValidatorFunc = alreadyLoadedValidator;
        // If the validator rejects every URL, the callback still runs with an empty list and
        // Libraries becomes empty; if the reply has no library array, the callback is not called
        // and Libraries keeps its old value.
        yield return CollectLibraries(CUtility.TryGetArray(resp, "libraries"), libs => Libraries = libs.ToArray(), null, true, null, alreadyLoadedValidator);
        initializedOnlyByLibraries = true;

        LanguageManager.OnLanguageChange += OnLanguageChange;
    }

    /// <summary>
    /// Replaces both the libraries and their keys together, so later requests send the new keys;
    /// subscribers are told afterwards.
    /// </summary>
    public void SetExtendLibraries(Library[] libs, string[] catalogAccessKeys)
    {
        ExtendLibraries = libs;
        ExtendCatalogAccesKeys = catalogAccessKeys;
        OnExtendLibrariesChange?.Invoke();
    }

    /// <summary>
    /// Posts the keys and the language to BaseUrl + "/init/" and passes the decoded JSON to the
    /// callback. On any failure the callback is not called and errorCallback receives the message,
    /// so callers find their result still null and report their own decode error as well.
    /// </summary>
    IEnumerator GetDataFromServer(System.Action<Hashtable> callback = null, System.Action<string> errorCallback = null)
    {
        if (AccessKeys == null || AccessKeys.Length == 0)
        {
            Debug.LogError("Access keys were not specified");
            errorCallback?.Invoke("Access keys were not specified");
            yield break;
        }

        Dictionary<string, string> wForm = new Dictionary<string, string>();
        // Keys from both collections go into one numbered sequence; see AddAccesKeysToWForm.
        AddAccesKeysToWForm(wForm, AccessKeys, ExtendCatalogAccesKeys);

        if (!string.IsNullOrEmpty(Lang))
            wForm.Add("lang", Lang);

        string url = BaseUrl + "/init/";
        var www = UnityWebRequest.Post(url, wForm);

        // The retry helper can hand back a new request object, so the lambda replaces www before
        // the response is checked.
        yield return WWWHelper.ThreeTriesWebRequest(www, ret => www = ret, null, wForm);

        string errorString = CommonAPI.AnalizeResponse(www, true, -1f);

        if (!string.IsNullOrEmpty(errorString))
        {
            Debug.LogError("Init catalog error: " + errorString);
            errorCallback?.Invoke("Init catalog error: " + errorString);
            yield break;
        }

        callback?.Invoke(JSON.JsonDecodeH(www.downloadHandler.text));
    }

    /// <summary>
    /// Numbers keys across all collections without restarting, for example AccessKeys [a,b] and
    /// extension keys [c] give keys[0]=a, keys[1]=b, keys[2]=c. Null collections are skipped, and
    /// the form must not already hold any of these key names.
    /// </summary>
    private void AddAccesKeysToWForm(Dictionary<string, string> wForm, params IEnumerable<string>[] keysCollections)
    {
        var index = 0;
        foreach (var keysCollection in keysCollections)
        {
            if (keysCollection == null)
                continue;
            foreach (var key in keysCollection)
            {
                wForm.Add("keys[" + index + "]", key);
                DevDebug.Log("keys[" + index + "]");
                index++;
            }
        }
    }

    /// <summary>
    /// Rebuilds the reason captions in the current language. If the reply has no reasons, the
    /// previous dictionary is kept.
    /// </summary>
    void UpdateShareRejectedReasons(Hashtable hData)
    {
        ArrayList reasons = CUtility.TryGetArray(hData, "shareRejectedReasons");
        if (reasons == null || reasons.Count <= 0)
            return;

        shareRejectedReasons = new Dictionary<int, string>();

        foreach (Hashtable reason in reasons)
        {
            int reasonId = CUtility.TryGetInt(reason, "id", 0);
            Hashtable reasonCaption = CUtility.TryGetHash(reason, "caption");

            // A reason without a caption in the current language is left out; a repeated id makes
            // Dictionary.Add throw.
            if (reasonCaption != null && reasonCaption.ContainsKey(Lang))
                shareRejectedReasons.Add(reasonId, reasonCaption[Lang].ToString());
        }
    }

    /// <summary>
    /// Status notifications carry a List&lt;string&gt; of lot ids; any other payload is ignored.
    /// Ids that are not in the cache resolve to null, and AddLotToImmediateUupdate drops them.
    /// </summary>
    void OnLotStatusUpdateCallback(object listLotIds)
    {
        var ids = listLotIds as List<string>;
        if (ids == null)
            return;
        for (int i = 0; i < ids.Count; i++)
            AddLotToImmediateUupdate(GetLotById(ids[i]));
    }

    void OnLanguageChange()
    {
        CommonHelper.RunCoroutine(OnLanguageChangeIE());
    }

    /// <summary>
    /// Refreshes the captions in place rather than replacing Libraries, so the Library and Category
    /// objects held elsewhere keep their identity. The downloaded copies skip the special-library
    /// check, so caption markers and shared-library settings are not applied to them again.
    /// </summary>
    IEnumerator OnLanguageChangeIE()
    {
        // Lang is changed first so that the init request and every later search use the new
        // language.
        Lang = UGlobalParameters.lang;
        Hashtable resp = null;

        yield return GetDataFromServer(res => resp = res);

        if (resp == null)
            yield break;

        List<Library> loadedLibs = null;
        // The same validator as the first load is used, so libraries skipped then are skipped
        // again. This run also rebuilds loadedLibrariesUrls.
        yield return CollectLibraries(CUtility.TryGetArray(resp, "libraries"), libs => loadedLibs = libs, null, false, null, AlreadyLoadedValidatorFunc);

        if (loadedLibs != null && Libraries != null)
        {
            foreach (var lib in Libraries)
            {
                // Libraries are matched by id; a library missing from the new reply keeps its old
                // captions.
                var otherLib = GetLibraryById(lib.id, loadedLibs);
                if (otherLib != null)
                {
                    lib.SetName(otherLib.Caption);
                    UpdateNamesOnCatigoriesLists(otherLib.categories, lib.categories);
                    // Waits one frame after each updated library so the caption walk is spread
                    // over several frames.
                    yield return null;
                }
            }
        }

        UpdateShareRejectedReasons(resp);

        // A catalog set up only for libraries has no filter manager state to rebuild.
        if (initializedOnlyByLibraries)
            yield break;

        yield return FabricatorManager.Init(CUtility.TryGetString(resp, "brands", ""));

        // The filter groups are cleared before Init so that groups from the old language do not
        // stay alongside the new ones; the live search dictionary is then rebuilt from the new
        // filters.
        FiltersManager.ClearGroups();
        yield return FiltersManager.Init(CUtility.TryGetArray(resp, "filters"), ReplacementGroupId, SuperTypeGroupId);
        LiveSearch.InitDictionary(FiltersManager.FiltersForLiveSearch, this);
    }

    private Library GetLibraryById(int id, List<Library> libs)
    {
        foreach (var lib in libs)
        {
            if (lib.id.Equals(id))
                return lib;
        }
        return null;
    }

    private Category GetCategoryById(string id, List<Category> cats)
    {
        foreach (var cat in cats)
        {
            if (cat.id.Equals(id))
                return cat;
        }
        return null;
    }

    /// <summary>
    /// Returns null before initialization or for an empty modifier. Otherwise it searches libraries
    /// in order, depth-first, and returns the first match.
    /// </summary>
    public Category FindCategoryByModificator(string _modificator, bool includeTeamCats = false)
    {
        if (string.IsNullOrEmpty(_modificator) || !Initialized)
            return null;

        Category result = null;
        for (int i = 0; i < Libraries.Length; i++)
        {
            result = GetCatByModificator(Libraries[i].categories, _modificator);
            if (result != null)
                return result;
        }

        return result;
    }

    /// <summary>
    /// Depth-first: a category is tested before its children, and siblings are searched after a
    /// whole subtree.
    /// </summary>
    private Category GetCatByModificator(List<Category> cats, string _mod)
    {
        if (cats == null)
            return null;

        Category res = null;
        for (int i = 0; i < cats.Count; i++)
        {
            if (cats[i].modifiers.Contains(_mod))
                return cats[i];

            res = GetCatByModificator(cats[i].categories, _mod);
            if (res != null)
                return res;
        }

        return res;
    }

    /// <summary>
    /// Searches Libraries first and then ExtendLibraries, so a main-catalog category wins over an
    /// extension category with the same id.
    /// </summary>
    public Category FindCategoryInLibrariesById(string id)
    {
        var librs = new List<Library>();
        if (Libraries != null) librs.AddRange(Libraries);
        if (ExtendLibraries != null) librs.AddRange(ExtendLibraries);
        foreach (var cat in librs)
        {
            var res = cat.GetCategoryById(id);
            if (res != null)
                return res;
        }

        return null;
    }

    /// <summary>
    /// Unlike FindCategoryInLibrariesById, this collects every match, in depth-first order; a
    /// parent and its child can both appear when both ids are listed.
    /// </summary>
    public List<Category> CollectCategoriesInLibrariesByContainsIdInListIds(List<string> ids)
    {
        var librs = new List<Library>();
        if (Libraries != null) librs.AddRange(Libraries);
        if (ExtendLibraries != null) librs.AddRange(ExtendLibraries);
        var outCats = new List<Category>();
        foreach (var cat in librs)
        {
            CollectCategoriesByContainsInIds(ids, cat.categories, ref outCats);
        }

        return outCats;
    }

    /// <summary>
    /// Appends to the shared output list; a matching category is still searched, so matches nested
    /// inside it are added too.
    /// </summary>
    void CollectCategoriesByContainsInIds(List<string> ids, List<Category> catsIn, ref List<Category> cats)
    {
        if(catsIn == null) return;
        foreach(var cat in catsIn)
        {
            if(ids.Contains(cat.id))
                cats.Add(cat);
            CollectCategoriesByContainsInIds(ids, cat.categories, ref cats);
        }
    }

    /// <summary>
    /// Walks the two trees side by side, matching categories by id on each level. Categories found
    /// only in catsFrom are ignored, and unmatched ones in catsTo keep their captions.
    /// </summary>
    void UpdateNamesOnCatigoriesLists(List<Category> catsFrom, List<Category> catsTo)
    {
        if (catsFrom == null || catsTo == null)
            return;

        foreach (var Cat1 in catsTo)
        {
            var Cat2 = GetCategoryById(Cat1.id, catsFrom);

            if (Cat2 != null)
            {
                Cat1.Caption = Cat2.Caption;
                UpdateNamesOnCatigoriesLists(Cat2.categories, Cat1.categories);
            }
        }
    }

    /// <summary>
    /// Downloads the library files named in the init reply and builds Library objects in the order
    /// of the URL list, not the order in which downloads finish. A failed download is only logged
    /// and its library is left out, and errorCallback fires only for a missing or empty array. The
    /// callback receives the list; the caller decides whether it replaces Libraries.
    /// </summary>
    IEnumerator CollectLibraries(ArrayList libs, System.Action<List<Library>> callback = null, System.Action<string> errorCallback = null, bool checkForSpetialLibraries = true, List<string> hiddenLibsIds = null, Func<string, bool> alreadyLoadedValidator = null)
    {
        if (libs == null || libs.Count <= 0)
        {
            Debug.LogError("Incorrect data array specified.");
            errorCallback?.Invoke("Init library error. Incorrect data array specified.");
            yield break;
        }

        List<string> libURLs = new List<string>();

        // URLs the validator reports as loaded are dropped before any request, so they neither
        // download nor count toward completion.
        for (int i = 0; i < libs.Count; ++i)
        {
            var libURL = libs[i].ToString();
            if (alreadyLoadedValidator == null || !alreadyLoadedValidator(libURL))
                libURLs.Add(libURL);
        }

        var loadedLibs = new List<Library>();
        var loadedSortedByServerLibs = new Dictionary<string, Hashtable>();

        // Counts finished downloads, plus empty URLs counted at once; the wait below ends when it
        // reaches the URL count.
        int countDone = 0;
        for (int i = 0; i < libURLs.Count; i++)
        {
            var cUrlLib = libURLs[i];
            if (string.IsNullOrEmpty(cUrlLib))
            {
                countDone++;
                continue;
            }
            // All downloads run at the same time. Results are keyed by the URL that GetFile
            // reports, and the completion action passed to RunCoroutine counts each download
            // whether it succeeded or failed.
            CommonHelper.RunCoroutine(CommonAPI.GetFile(cUrlLib, (url, data) =>
            {
                loadedSortedByServerLibs.Add(url, JSON.JsonDecodeH(data));
            }, (str) =>
            {
                Debug.Log("Get library from " + cUrlLib + ", err: " + str);
            }, false), () => countDone++);
        }

        // Polls once per frame until every started download has reported back.
        while (countDone < libURLs.Count)
            yield return null;

        // Rebuilt on each run, so AlreadyLoadedValidator reflects only the libraries parsed in
        // this run.
        loadedLibrariesUrls = new List<string>();
        for (int i = 0; i < libURLs.Count; i++)
        {
            var cUrlLib = libURLs[i];
            if (!string.IsNullOrEmpty(cUrlLib) && loadedSortedByServerLibs.ContainsKey(cUrlLib))
            {
                var h = loadedSortedByServerLibs[cUrlLib];
                if (h != null)
                {
                    // Only URLs whose file decoded to a table are recorded; failed ones stay
                    // eligible for a later load.
                    loadedLibrariesUrls.AddIfNotContains(cUrlLib);
                    var l = new Library(h);
                    l.modified = WWWHelper.GetTimeStumpMarkerFromUrl(cUrlLib);
                    loadedLibs.Add(l);
                    if (hiddenLibsIds != null && hiddenLibsIds.Contains(l.id.ToString()))
                        l.Hidden = true;
                    if (checkForSpetialLibraries)
                        CheckForSpecifiLibraries(l);
                }
            }
        }

        // Leaves a placeholder so that code reading SharedLibrary does not get null when no
        // library matched the shared option.
        if (SharedLibrary == null)
            SharedLibrary = new Library {Caption = "Not Found"};

        callback?.Invoke(loadedLibs);
    }

    /// <summary>
    /// Full-init wrapper: the special-library check is on and the result replaces Libraries.
    /// </summary>
    IEnumerator InitLibraries(ArrayList libs, System.Action<string> errorCallback = null, List<string> hiddenLibsIds = null)
    {
        yield return CollectLibraries(libs, loadedLibs =>
        {
            Libraries = loadedLibs.ToArray();
        }, errorCallback, true, hiddenLibsIds);
    }

    /// <summary>
    /// Gives libraries special roles by caption marker or by option id. A marker is removed from
    /// the caption, and marked libraries are hidden and get their own access key. When an option is
    /// absent, its id is compared with 0.
    /// </summary>
    void CheckForSpecifiLibraries(Library lib)
    {
        if (lib.Caption.Contains("_ELEMENTSofPLAN_"))
        {
            lib.Caption = lib.Caption.Replace("_ELEMENTSofPLAN_", "");
            elementsOfPlan = lib;
            // The key depends on WWWHelper.useTestServer: on the test server the key is empty.
            elementsOfPlan.catalogAccesKey = WWWHelper.useTestServer ? "" : "<ELEMENTS_OF_PLAN_ACCESS_KEY>";
            elementsOfPlan.Hidden = true;
        }
        if (lib.Caption.Contains("_OutDoorPanorama_"))
        {
            lib.Caption = lib.Caption.Replace("_OutDoorPanorama_", "");
            outDoorPanoramas = lib;
            outDoorPanoramas.catalogAccesKey = WWWHelper.useTestServer ? "" : "<OUTDOOR_PANORAMA_ACCESS_KEY>";
            outDoorPanoramas.Hidden = true;
        }
        if (lib.id == Options.GetOption("catalog.noveltiesLibrary", 0))
        {
            Fresh = lib;
        }
        if (lib.id == Options.GetOption("catalog.sharedLotsLibrary", 0))
        {
            InitSharedLibrary(lib, Options.GetOption("catalog.sharedLotsLibrary.key", (string)null));
        }
    }

    /// <summary>
    /// Makes searches in the shared library go through find-lots parameters: scope "shared_search"
    /// with ownership disregarded, and the library's category filters sent as prefilters.
    /// overrideAccessKeys stays null, so GetLotsFromServer falls back to the catalog keys.
    /// </summary>
    private void InitSharedLibrary(Library lib, string accesKey)
    {
        lib.catalogAccesKey = accesKey;
        // The accesKey parameter is stored on the library only; it does not become a search key
        // here.
        string[] overrideAccessKeys = null;

        SharedLibrary = lib;
        lib.findLotsParameters = new FindLotsParameters() 
        {
            preFiltersIds = lib.CatsFilters, 
            scope = "shared_search", 
            addFields = new Dictionary<string, string> { { "disregard_ownership", "1" } }, 
            overrideAccessKeys = overrideAccessKeys
        };
        if (lib.categories != null)
            foreach (var cat in lib.categories)
                ApplySearchParametersForSharedLibraryCategories(cat, overrideAccessKeys);
    }

    /// <summary>
    /// Applies the same shared-search setup to each category and its subcategories, so
    /// FindLotsByCategory takes its find-lots-parameters branch for every shared category.
    /// </summary>
    private void ApplySearchParametersForSharedLibraryCategories(Category cat, string[] overrideAccessKeys) 
    {
        cat.StorageMode = Category.LotStorageMode.ByFindLotsParams;
        if(cat.categories?.Count > 0)
            foreach(var subcat in cat.categories)
                ApplySearchParametersForSharedLibraryCategories(subcat, overrideAccessKeys);
        // Each category gets its own parameter object and addFields dictionary, with prefilters
        // taken from the category's own filters.
        cat.findLotsParameters = new FindLotsParameters
        {
            preFiltersIds = cat.GetFilters(),
            scope = "shared_search",
            addFields = new Dictionary<string, string> { { "disregard_ownership", "1" } },
            overrideAccessKeys = overrideAccessKeys
        };
    }

    /// <summary>
    /// Like FindCategoryByModificator, but with no Initialized check, and it iterates each
    /// library's category list directly rather than skipping a null one.
    /// </summary>
    public Category GetCategoryByModifier(string modifier)
    {
        foreach (var lib in Libraries)
        {
            foreach (var cat in lib.categories)
            {
                var rcat = GetCategoryByModifier(modifier, cat);
                if (rcat != null)
                    return rcat;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the category itself if it carries the modifier, otherwise the first match in its
    /// subtree.
    /// </summary>
    private Category GetCategoryByModifier(string modifier, Category cat)
    {
        if (cat == null)
            return null;

        if (cat.modifiers.Contains(modifier))
            return cat;

        foreach (var ch_cat in cat.categories)
        {
            var rCat = GetCategoryByModifier(modifier, ch_cat);
            if (rCat != null)
                return rCat;
        }
        return null;
    }

    #region Lots Cache

    /// <summary>
    /// Adding a lot that is already cached does not duplicate it, because AddIfNotContains is used,
    /// but the validators run again and overwrite viewOnly and, when set, shared.
    /// </summary>
    public void AddLot(Lot l)
    {
        if (allLots == null)
            allLots = new List<Lot>();
        allLots.AddIfNotContains(l);
        // Without a lock validator the lot is always marked editable.
        l.viewOnly = LotLockedVaidator == null ? false : LotLockedVaidator(l.id);
        if (LotSelfSharedVaidator != null)
            l.shared = LotSelfSharedVaidator(l.id);
    }

    public void AddArrayLotsToCache(ArrayList arLots)
    {
        ArrayToLots(arLots);
    }

    /// <summary>
    /// Null lots are ignored, and a lot already in the queue is not added twice, so several
    /// notifications between polls lead to one refresh.
    /// </summary>
    void AddLotToImmediateUupdate(Lot l)
    {
        if (l == null)
            return;
        if (lotsForImmediateUpdate == null)
            lotsForImmediateUpdate = new List<Lot>();
        lotsForImmediateUpdate.AddIfNotContains(l);
        DevDebug.Log(string.Format("================ Add lot {0} in immediate update list", l.id));
    }

    /// <summary>
    /// Call after LotLockedVaidator changes; it reapplies the validator to every cached lot.
    /// </summary>
    public void UpdateLotsViewOnly()
    {
        if (allLots == null)
            return;

        foreach(var lot in allLots)
            lot.viewOnly = LotLockedVaidator == null ? false : LotLockedVaidator(lot.id);
    }

    /// <summary>
    /// Removes only the first cached lot with this id; an unknown id does nothing.
    /// </summary>
    public void DeleteLot(string id)
    {
        if (allLots == null)
            allLots = new List<Lot>();

        for (int i = 0; i < allLots.Count; ++i)
        {
            if (allLots[i].id.Equals(id))
            {
                // The delete callback runs before removal, so handlers can still find the lot in
                // the cache.
                allLots[i].CallOnDeleteCallback();
                allLots.RemoveAt(i);
                return;
            }
        }
    }

    public void DeleteLot(Lot l)
    {
        if (l == null)
            return;
        DeleteLot(l.id);
    }

    /// <summary>
    /// Removes the category's loaded lots and also the ids listed in onlyThisLots, including ids
    /// that were never loaded (those are no-ops).
    /// </summary>
    public void DeleteLotsCategory(Category cat)
    {
        if (cat == null)
            return;

        if (cat.lots != null)
        {
            foreach (var lot in cat.lots)
            {
                DeleteLot(lot);
            }
        }
        if (cat.onlyThisLots != null)
        {
            foreach (var strID in cat.onlyThisLots)
            {
                DeleteLot(strID);
            }
        }
    }

    /// <summary>
    /// Tries an exact id match, then the id with every "u_" and "u3d_" removed, then that stripped
    /// value as an import id. Example: "u3d_5" has no "u_", so the second Replace gives "5", which
    /// is looked up first as an id and then as an import id.
    /// </summary>
    public Lot GetLotById(string id)
    {
        if (allLots == null)
            return null;

        for (int i = 0; i < allLots.Count; ++i)
        {
            if (allLots[i].id.Equals(id))
                return allLots[i];
        }
        if (allLots == null || string.IsNullOrEmpty(id))
            return null;

        string sId = id.Replace("u_", "").Replace("u3d_", "");

        for (int j = 0; j < allLots.Count; j++)
        {
            if (allLots[j].id == sId)
                return allLots[j];
        }

        return GetLotByImportId(sId);
    }

    /// <summary>
    /// Exact match on import_internal_id; the first cached lot wins.
    /// </summary>
    public Lot GetLotByImportId(string id)
    {
        if (allLots == null)
            return null;
            
        for (int i = 0; i < allLots.Count; ++i) 
            if (allLots[i].import_internal_id == id) 
                return allLots[i];
        return null;
    }

    #endregion

    #region Search lots

    /// <summary>
    /// Resolves ids from the cache where it can and asks the server only for the rest. The cached
    /// lots are added to the server result, after the server's own lots. If every id is served
    /// locally, no request is made and the callback runs at once. Prefixed ids that are not found
    /// are rewritten in the caller's list with the prefix removed.
    /// </summary>
    public IEnumerator FindLotsByIds(List<string> ids, System.Action<SearchLotsResult> callback = null, System.Action<string> errorCallback = null, bool enableDisregards = true, int count = 0, int offset = 0, SortingType sortingType = SortingType.None, bool disableCache = false, CatalogType rootType = CatalogType.None)
    {
        Dictionary<string, string> wForm = new Dictionary<string, string>();
        var existsLots = new List<Lot>();

        bool findInServer = false;

        if (count > 0)
        {
            wForm.Add("count", count.ToString());
            wForm.Add("offset", offset.ToString());
        }

        if (rootType != CatalogType.None)
            wForm.Add("type", GetRootTypeStringValue(rootType));

        // Form keys keep the index from the input list, so skipped entries leave gaps; for example
        // ["default","42"] sends only id[1]=42.
        for (int i = 0; i < ids.Count; ++i)
        {
            if (string.IsNullOrEmpty(ids[i]) || ids[i].Equals("default"))
                continue;

            if (!disableCache)
            {
                var l = GetLotById(ids[i]);
                if (l != null)
                {
                    existsLots.Add(l);
                    continue;
                }
            }
            // Prefixed ids are looked up locally even when disableCache is set. For "u3d_77", the
            // text after the first underscore ("77") is tried as an import id, then the full id
            // goes through GetLotById, and only then is "77" sent to the server. Ids starting with
            // "p_" skip the import-id step.
            if (ids[i].IndexOf("u_") == 0 || ids[i].IndexOf("u3d_") == 0 || ids[i].IndexOf("p_") == 0)
            {
                Lot l = null;
                if(!ids[i].StartsWith("p_"))
                {
                    int ind = ids[i].IndexOf('_');
                    if(ind > 0 && ind < ids[i].Length - 1)
                        l = GetLotByImportId(ids[i].Substring(ind + 1));
                }

                if (l == null)
                    l = GetLotById(ids[i]);

                if (l != null)
                {
                    existsLots.Add(l);
                    continue;
                }
                ids[i] = ids[i].Substring(ids[i].IndexOf('_') + 1);
            }

            findInServer = true;

            wForm.Add(string.Format("id[{0}]", i), ids[i]);
        }

        AddSortingToWForm(sortingType, ref wForm);

        // When nothing needs the server, the sort fields added above go unused and the cached lots
        // are returned in input order.
        if (!findInServer)
        {
            callback?.Invoke(new SearchLotsResult(existsLots));
            yield break;
        }

        // Price, structure and ownership limits are disregarded unless the form already has those
        // fields.
        if (enableDisregards)
        {
            if (!wForm.ContainsKey("disregard_price"))
                wForm.Add("disregard_price", "1");
            if (!wForm.ContainsKey("disregard_structure"))
                wForm.Add("disregard_structure", "1");
            if (!wForm.ContainsKey("disregard_ownership"))
                wForm.Add("disregard_ownership", "1");

        }

        // Cached lots are appended after the server lots, and AddIfNotContains avoids duplicates.
        yield return GetLotsFromServer(wForm, (srRes) =>
        {
            if (existsLots != null)
                for (int i = 0; i < existsLots.Count; i++)
                    srRes.lots.AddIfNotContains(existsLots[i]);
            callback?.Invoke(srRes);
        }, errorCallback);
    }

    public IEnumerator FindLotsByReplacements(int[] repIds, System.Action<SearchLotsResult> callback, System.Action<string> errorCallback, int count = 0, int offset = 0, SortingType sortingType = SortingType.None)
    {
        yield return GetLotsFromServerBy(null, null, null, null, repIds, null, null, count, offset, Vector3.zero, Vector3.zero, callback, errorCallback, null, sortingType);
    }

    public IEnumerator FindLotsByGroup(string searchGroup, System.Action<SearchLotsResult> callback, System.Action<string> errorCallback = null, int count = 0, int offset = 0, string ownership = null, SortingType sortingType = SortingType.None, List<string> filtersIds = null, Vector3 minSize = default(Vector3), Vector3 maxSize = default(Vector3))
    {
        yield return GetLotsFromServerBy(null, null, null, filtersIds, null, searchGroup, null, count, offset, minSize, maxSize, callback, errorCallback, null, sortingType, ownership);
    }

    public IEnumerator FindLotsByType(string searchType, System.Action<SearchLotsResult> callback, System.Action<string> errorCallback, int count = 0, int offset = 0, SortingType sortingType = SortingType.None, List<string> filtersIds = null, Vector3 minSize = default(Vector3), Vector3 maxSize = default(Vector3))
    {
        yield return GetLotsFromServerBy(null, null, null, filtersIds, null, null, searchType, count, offset, minSize, maxSize, callback, errorCallback, null, sortingType);
    }

    public IEnumerator FindLotsByFilters(List<string> filtrsIds, System.Action<SearchLotsResult> callback, System.Action<string> errorCallback, int count = 0, int offset = 0, SortingType sortingType = SortingType.None, List<string> brandIds = null, Vector3 minSize = default(Vector3), Vector3 maxSize = default(Vector3))
    {
        yield return GetLotsFromServerBy(null, brandIds, null, filtrsIds, null, null, null, count, offset, minSize, maxSize, callback, errorCallback, null, sortingType);
    }

    /// <summary>
    /// Chooses the source from the category storage mode: local id lists go through the id lookup
    /// with paging, find-lots-parameter categories go through GetLotsFromServerByFLP, custom
    /// categories are filtered and sorted on the client, and all others search the server by the
    /// category's ids. "Material" and "Object" entries in the filters become the root type and are
    /// not sent as filters.
    /// </summary>
    public IEnumerator FindLotsByCategory(Category category, System.Action<SearchLotsResult> callback, System.Action<string> errorCallback = null, int count = 0, int offset = 0, SortingType sortingType = SortingType.None, List<string> filtersIds = null, Vector3 minSize = default(Vector3), Vector3 maxSize = default(Vector3), List<string> brandIds = null, string searchText = null)
    {
        DevDebug.Log("FindLotsByCategory: " + category.Caption);
        CatalogType rootType;
        filtersIds = TryCheckLotTypes(filtersIds, out rootType);

        if(category.StorageMode == Category.LotStorageMode.LocalOnlyLots)
        {
            List<string> ids = new List<string>();
            category.GetOnlyThisLotsIds(ref ids);
            // The id list is reversed before paging, so offset 0 starts from the last id
            // GetOnlyThisLotsIds returned.
            ids.Reverse();
            // For an editable library, each lot is marked as the user's own when its ownership
            // equals the library's ownership.
            yield return FindLotsByIdsWCountAndOffset(ids, (sres) => {
                if(category != null && category.Lib.IsEditable) 
                    foreach(var lot in sres.lots)
                        lot.isMyLot = category.Lib.EditableLibrary.Ownership.Equals(lot.ownership);
                callback?.Invoke(sres);
            }, errorCallback, count, offset, rootType);
        }
        else if(category.StorageMode == Category.LotStorageMode.ByFindLotsParams)
        {
            yield return GetLotsFromServerByFLP(category.findLotsParameters, count, offset, minSize, maxSize, callback, errorCallback, sortingType, searchText, filtersIds, rootType);
        }
        else if (category.isCustom)
        {
            // Custom categories ignore count and offset and return every lot that passes the
            // filter.
            var lotsRes = FilterLots(category.lots, filtersIds, minSize, maxSize, rootType, brandIds);
            SortLots(sortingType, lotsRes);
            // Filter, brand and size facets are computed from all of the category's lots, not only
            // the filtered ones, so the offered choices do not shrink as filters are applied.
            callback?.Invoke(new SearchLotsResult(lotsRes)
            {
                filters = FiltersManager.GetLotsFiltersIds(category.lots, out Vector3 min, out Vector3 max, out List<string> _brands),
                brands = _brands,
                maxSize = max,
                minSize = min
            });
        }
        else
        {
            yield return GetLotsFromServerBy(searchText, brandIds, category.CatsIds, filtersIds, null, null, GetRootTypeStringValue(rootType), count, offset, minSize, maxSize, callback, errorCallback, null, sortingType);
        }
    }

    /// <summary>
    /// Only Material and Object3D have a server value; any other type gives null, and then no
    /// "type" field is sent.
    /// </summary>
    private string GetRootTypeStringValue(CatalogType rootType)
    {
        switch (rootType)
        {
            case CatalogType.Material:
                return "Material";
            case CatalogType.Object3D:
                return "Object";
        }

        return null;
    }

    /// <summary>
    /// Takes the pseudo-filters "Material" and "Object" out of the list and turns them into a root
    /// type; when both appear the type becomes None. Example: ["Material","12","Object"] returns
    /// ["12"] with type None, while ["Material","12"] gives Material. A null input returns null
    /// with None.
    /// </summary>
    private List<string> TryCheckLotTypes(List<string> filtersIds, out CatalogType lotType)
    {
        lotType = CatalogType.None;
        if (filtersIds == null)
            return null;

        var outFilters = new List<string>();
        for(int i = 0; i < filtersIds.Count; i++)
        {
            if(filtersIds[i].Equals("Material"))
                lotType = lotType == CatalogType.Object3D ? CatalogType.None : CatalogType.Material;
            else if(filtersIds[i].Equals("Object"))
                lotType = lotType == CatalogType.Material ? CatalogType.None : CatalogType.Object3D;
            else
                outFilters.Add(filtersIds[i]);
        }

        return outFilters;
    }

    /// <summary>
    /// Search order: the library's find-lots parameters when set, then an ownership search for
    /// editable libraries, otherwise a search by the library's category ids.
    /// </summary>
    public IEnumerator FindLotsByLibrary(Library library, System.Action<SearchLotsResult> callback, System.Action<string> errorCallback = null, int count = 0, int offset = 0, SortingType sortingType = SortingType.None, List<string> filtersIds = null, Vector3 minSize = default(Vector3), Vector3 maxSize = default(Vector3), List<string> brandIds = null, string searchText = null)
    {
        CatalogType rootType;
        filtersIds = TryCheckLotTypes(filtersIds, out rootType);
        if (library.findLotsParameters != null)
            yield return GetLotsFromServerByFLP(library.findLotsParameters, count, offset, minSize, maxSize, callback, errorCallback, sortingType, searchText, filtersIds, rootType);
        else if(library.IsEditable)
            yield return GetLotsFromServerBy(searchText, brandIds, null, filtersIds, null, null, GetRootTypeStringValue(rootType), count, offset, minSize, maxSize, callback, errorCallback, null, sortingType, library.EditableLibrary.Ownership, "ownership_search");
        else
            yield return GetLotsFromServerBy(searchText, brandIds, library.CatsIds, filtersIds, null, null, GetRootTypeStringValue(rootType), count, offset, minSize, maxSize, callback, errorCallback, null, sortingType);
    }

    /// <summary>
    /// With no filters and both sizes zero, returns a copy of the input list. Otherwise a lot is
    /// kept when it matches any one of the filters (or there are no filters), fits the size box,
    /// has the root type and has one of the brands. A zero maxSize means no upper bound.
    /// </summary>
    List<Lot> FilterLots(List<Lot> lots, List<string> filters, Vector3 minSize, Vector3 maxSize, CatalogType rootType = CatalogType.None, List<string> brands = null)
    {
        if (filters == null || filters.Count <= 0)
        {
            if (minSize == Vector3.zero && maxSize == Vector3.zero)
                return new List<Lot>(lots);
        }

        List<Lot> res = new List<Lot>();
        foreach (var lot in lots)
        {
            // Example: min (0,0,0) and max zero lets every non-negative size pass, because the
            // upper bound becomes infinity on each axis.
            bool sizeInd = SizeInDimensions(lot.size, minSize, maxSize == Vector3.zero ? Vector3.positiveInfinity : maxSize);
            bool rootTypeInd = rootType == CatalogType.None ? true : lot.rootType == rootType;
            bool brandInd = brands != null && brands.Count > 0 ? brands.Contains(lot.brandsId) : true;
            bool find = false;

            if (filters != null && filters.Count > 0)
            {
                foreach (string fId in filters)
                {
                    if (lot.filters.Contains(fId))
                    {
                        find = true;
                        break;
                    }
                }
            }
            else
                find = true;

            if (find && sizeInd && rootTypeInd && brandInd)
                res.Add(lot);
        }

        return res;
    }

    /// <summary>
    /// Bounds are inclusive on every axis.
    /// </summary>
    bool SizeInDimensions(Vector3 size, Vector3 min, Vector3 max)
    {
        if (size.x < min.x || size.x > max.x) return false;
        if (size.y < min.y || size.y > max.y) return false;
        if (size.z < min.z || size.z > max.z) return false;
        return true;
    }

    private List<string> GetLotIdsLimit(List<string> ids, int count = 0, int offset = 0)
    {
        if (count <= 0)
            return ids;

        if (offset < 0)
            offset = 0;

        List<string> retIds = new List<string>();
        for (int i = offset; i < count; i++)
        {
            if (i < 0 || i >= ids.Count)
                break;
            retIds.Add(ids[i]);
        }
        return retIds;
    }

    /// <summary>
    /// Sends the ownership from the delegate given to the constructor, if any. Text shorter than
    /// three characters is not sent, so it then depends on filters, brands or type for a valid
    /// request.
    /// </summary>
    public IEnumerator FindLotsByText(string searchText, System.Action<SearchLotsResult> callback, System.Action<string> errorCallback, int count = 0, int offset = 0, SortingType sortingType = SortingType.None, List<string> filtersIds = null, Vector3 minSize = default(Vector3), Vector3 maxSize = default(Vector3), List<string> brandIds = null)
    {
        CatalogType rootType;
        filtersIds = TryCheckLotTypes(filtersIds, out rootType);

        yield return GetLotsFromServerBy(searchText, brandIds, null, filtersIds, null, null, GetRootTypeStringValue(rootType), count, offset, minSize, maxSize, callback, errorCallback, null, sortingType, _ownership?.Invoke());
    }

    /// <summary>
    /// Sends the ids in batches of at most limit, one batch after another. With 450 ids and limit
    /// 200, the batches cover indexes 0-199, 200-399 and 400-449. Any failed batch makes the whole
    /// call report an error instead of partial results. Each pass advances the end index by limit,
    /// so limit must be positive for the loop to progress.
    /// </summary>
    public IEnumerator FindLotsByIdsLimit(List<string> ids, System.Action<SearchLotsResult> callback, System.Action<string> errorCallback = null, int limit = 200, SortingType sortingType = SortingType.None)
    {
        var lots = new List<Lot>();
        int iS = 0;
        int iE = Mathf.Clamp(limit, 0, ids.Count);
        var hasError = false;
        while (iS < ids.Count)
        {
            var idst = new List<string>();
            while (iS < iE)
                idst.Add(ids[iS++]);

            yield return FindLotsByIds(idst, res =>
            {
                lots.AddRange(res.lots);
            }, err =>
            {
                Debug.LogFormat("Error get lots by ids!");
                hasError = true;
            }, true, default, default, sortingType);

            iE = Mathf.Clamp(iE + limit, 0, ids.Count);
        }

        if(hasError)
            errorCallback?.Invoke("Error get lots by ids!");
        else
            callback?.Invoke(new SearchLotsResult(lots));
    }

    /// <summary>
    /// Pages through an id list: it takes count ids starting at offset, or all remaining ids when
    /// count is zero or less, and reports total as the full list length. Example: 10 ids, offset 4,
    /// count 3 asks for indexes 4 to 6 with total 10. An offset past the end gives an empty page.
    /// </summary>
    public IEnumerator FindLotsByIdsWCountAndOffset(List<string> ids, System.Action<SearchLotsResult> callback, System.Action<string> errorCallback = null, int count = 50, int offset = 0, CatalogType rootType = CatalogType.None)
    {
        var lots = new List<Lot>();
        var hasError = false;
        if (offset < ids.Count)
        {
            var idst = new List<string>();
            for (int i = offset; count <= 0 || i < count + offset; ++i)
            {
                if (i >= ids.Count)
                    break;
                idst.Add(ids[i]);
            }

            yield return FindLotsByIds(idst, res =>
            {
                // Results are put back in the requested id order, and ids the server did not
                // return are dropped.
                foreach(var id in idst)
                    lots.AddIfNotNull(res.GetLotById(id));
            }, err => 
            {
                Debug.LogFormat("Error get lots by ids!");
                hasError = true;
            }, true, 0, 0, SortingType.None, false, rootType);
        }

        if (hasError)
            errorCallback?.Invoke("Error get lots by ids!");
        else
        {
            callback?.Invoke(new SearchLotsResult(lots)
            {
                total = ids.Count,
                filters = FiltersManager.GetLotsFiltersIds(lots, out Vector3 min, out Vector3 max, out List<string> brands),
                brands = brands,
                maxSize = max,
                minSize = min
            });
        }
    }

    /// <summary>
    /// Sends a filled form to BaseUrl + "/search/" and turns the reply into cached lots. Override
    /// keys, when given, replace both the catalog and extension keys. Before reporting, it reloads
    /// any lots that EndDragLotFunctions reports from the result. On error only errorCallback runs.
    /// </summary>
    IEnumerator GetLotsFromServer(Dictionary<string, string> fields, System.Action<SearchLotsResult> callback, System.Action<string> errorCallback, string[] overrideAccessKeys = null)
    {
        // The caller's form gets "lang" added here, so the same form cannot be sent twice.
        fields.Add("lang", Lang);

        if (AccessKeys != null || overrideAccessKeys != null)
        {
            if (overrideAccessKeys != null)
                AddAccesKeysToWForm(fields, overrideAccessKeys);
            else
                AddAccesKeysToWForm(fields, AccessKeys, ExtendCatalogAccesKeys);
        }
        else
        {
            Debug.LogError("Invalid catalog access keys!");
            if (errorCallback != null)
                errorCallback("Invalid catalog access keys!");
            yield break;
        }

        string url = BaseUrl + "/search/";

        var www = UnityWebRequest.Post(url, fields);
        WWWHelper.AddUWR(www);

        // The header is added only for an authorized user, so anonymous searches go without it.
        if (UGlobalParameters.CurrentUser.Authorized)
            www.SetRequestHeader("Authorization", UGlobalParameters.CurrentUser.Authorization);

        yield return WWWHelper.ThreeTriesWebRequest(www, ret => www = ret, null, fields);

        string err = null;

        var res = ConvertResponseToLots(www, ref err);

        // The reload runs with no callback; it refreshes the cached Lot objects in place before
        // the caller sees the result.
        var updatedForLots = EndDragLotFunctions.CollectIntStateLots(res.lots);

        if (updatedForLots != null && updatedForLots.Count > 0)
            yield return FindLotsByIds(updatedForLots);

        if (!string.IsNullOrEmpty(err))
            errorCallback?.Invoke(err);
        else
            callback?.Invoke(res);
    }

    /// <summary>
    /// Unpacks stored find-lots parameters. An explicit search text replaces the stored one, a
    /// stored type wins over the root type, the caller's filters become "filters" and the stored
    /// prefilters become "prefilters".
    /// </summary>
    public IEnumerator GetLotsFromServerByFLP(FindLotsParameters flp, int count = 0, int offset = 0, Vector3 minSize = default(Vector3), Vector3 maxSize = default(Vector3), System.Action<SearchLotsResult> callback = null, System.Action<string> errorCallback = null, SortingType sortingType = SortingType.None, string searchText = null, List<string> extendFiltersIds = null, CatalogType rootType = CatalogType.None)
    {
        if (flp == null)
        {
            errorCallback?.Invoke("Find lots parameters is null");
            yield break;
        }
        yield return GetLotsFromServerBy(string.IsNullOrEmpty(searchText) ? flp.searchText : searchText, flp.brandIds, flp.categories, extendFiltersIds, flp.replacementsIds, flp.group, !string.IsNullOrEmpty(flp.type) ? flp.type : GetRootTypeStringValue(rootType), count, offset, minSize, maxSize, callback, errorCallback, flp.addFields, sortingType, flp.ownership, flp.scope, flp.overrideAccessKeys, flp.preFiltersIds);
    }

    /// <summary>
    /// Builds the search form. At least one content field is required: a group, a filter, a
    /// prefilter, a category, a brand, a replacement, search text of three or more characters, or a
    /// type. Added fields, ownership, scope, sorting, sizes and paging do not count, and a form
    /// with only those is rejected through errorCallback without a request.
    /// </summary>
    public IEnumerator GetLotsFromServerBy(string searchText = null, List<string> brandIds = null, List<string> categories = null, List<string> filtersIds = null, int[] replacementsIds = null, string group = null, string type = null, int count = 0, int offset = 0, Vector3 minSize = default(Vector3), Vector3 maxSize = default(Vector3), System.Action<SearchLotsResult> callback = null, System.Action<string> errorCallback = null, Dictionary<string, string> addFields = null, SortingType sortingType = SortingType.None, string ownership = null, string scope = null, string[] overrideAccessKeys = null, List<string> preFiltersIds = null)
    {
        Dictionary<string, string> wForm = new Dictionary<string, string>();
        if (addFields != null)
        {
            foreach (var field in addFields)
                wForm.Add(field.Key, field.Value);
        }
        if (!string.IsNullOrEmpty(ownership)) 
            wForm.Add("ownership_v2", ownership);
        if (!string.IsNullOrEmpty(scope)) 
            wForm.Add("scope", scope);
        // In administrator mode a numeric search text also searches lots of other owners, unless
        // the caller already set this field.
        if(HiddenControlPanel.AdministaratorModeEnabled && !string.IsNullOrEmpty(searchText) && MathsEvaluator.IsNumeric(searchText) && !wForm.ContainsKey("disregard_ownership"))
            wForm.Add("disregard_ownership", "1");

        AddSortingToWForm(sortingType, ref wForm);

        // Becomes true once a content field is added; this decides whether the request is sent.
        bool isContant = false;
        if (!string.IsNullOrEmpty(group))
        {
            wForm.Add("g", group);
            isContant = true;
        }
        if (filtersIds != null)
        {
            for (int i = 0; i < filtersIds.Count; ++i)
            {
                if (string.IsNullOrEmpty(filtersIds[i]))
                    continue;
                wForm.Add(string.Format("filters[{0}]", i), filtersIds[i]);
                isContant = true;
            }
        }
        if (preFiltersIds != null)
        {
            for (int i = 0; i < preFiltersIds.Count; ++i)
            {
                if (string.IsNullOrEmpty(preFiltersIds[i]))
                    continue;
                wForm.Add(string.Format("prefilters[{0}]", i), preFiltersIds[i]);
                isContant = true;
            }
        }

        if (categories != null)
        {
            for (int i = 0; i < categories.Count; ++i)
            {
                if (string.IsNullOrEmpty(categories[i]))
                    continue;
                wForm.Add(string.Format("categories[{0}]", i), categories[i]);
                isContant = true;
            }
        }
        if (brandIds != null)
        {
            for (int i = 0; i < brandIds.Count; ++i)
            {
                if (string.IsNullOrEmpty(brandIds[i]))
                    continue;
                wForm.Add(string.Format("brands[{0}]", i), brandIds[i]);
                isContant = true;
            }
        }
        if (replacementsIds != null)
        {
            for (int i = 0; i < replacementsIds.Length; ++i)
            {
                wForm.Add(string.Format("replacements[{0}]", i), replacementsIds[i].ToString());
                isContant = true;
            }
        }

        // One- and two-character queries are dropped without notice rather than sent.
        if (!string.IsNullOrEmpty(searchText) && searchText.Length >= 3)
        {
            wForm.Add("q", searchText);
            isContant = true;
        }
        if(!string.IsNullOrEmpty(type))
        {
            wForm.Add("type", type);
            isContant = true;
        }

        if (!isContant)
        {
            errorCallback?.Invoke("Invalide request! Nothing to send!");
            yield break;
        }

        // Each size bound is sent only when it differs from zero, within a tolerance of 1e-06 per
        // the helper; a zero vector means no limit on that side.
        if (!Extensions.EqualsAp(minSize, Vector3.zero, 1e-06f))
        {
            wForm.Add("size[x][min]", minSize.x.ToString());
            wForm.Add("size[y][min]", minSize.y.ToString());
            wForm.Add("size[z][min]", minSize.z.ToString());
        }
        if (!Extensions.EqualsAp(maxSize, Vector3.zero, 1e-06f))
        {
            wForm.Add("size[x][max]", maxSize.x.ToString());
            wForm.Add("size[y][max]", maxSize.y.ToString());
            wForm.Add("size[z][max]", maxSize.z.ToString());
        }
        // Paging is sent only for a positive count; otherwise the server's default page applies.
        if (count > 0)
        {
            wForm.Add("count", count.ToString());
            wForm.Add("offset", offset.ToString());
        }

        if (wForm.Count <= 0)
        {
            errorCallback?.Invoke("Invalide request! Nothing to send!");
            yield break;
        }

        yield return GetLotsFromServer(wForm, callback, errorCallback, overrideAccessKeys);
    }

    /// <summary>
    /// Client-side sort for custom categories. Size sorts compare vector length, the others compare
    /// one axis, the caption or lastModified. None sorts newest first, like DateCreateDesc.
    /// </summary>
    void SortLots(SortingType sortingType, List<Lot> lots)
    {
        switch (sortingType)
        {
            case SortingType.SizeAsc:
                lots.Sort((Lot a, Lot b) => { return a.size.magnitude.CompareTo(b.size.magnitude); });
                break;
            case SortingType.SizeDesc:
                lots.Sort((Lot a, Lot b) => { return b.size.magnitude.CompareTo(a.size.magnitude); });
                break;

            case SortingType.WidthAsc:
                lots.Sort((Lot a, Lot b) => { return a.size.x.CompareTo(b.size.x); });
                break;
            case SortingType.WidthDesc:
                lots.Sort((Lot a, Lot b) => { return b.size.x.CompareTo(a.size.x); });
                break;

            case SortingType.HeightAsc:
                lots.Sort((Lot a, Lot b) => { return a.size.y.CompareTo(b.size.y); });
                break;
            case SortingType.HeightDesc:
                lots.Sort((Lot a, Lot b) => { return b.size.y.CompareTo(a.size.y); });
                break;

            case SortingType.DepthAsc:
                lots.Sort((Lot a, Lot b) => { return a.size.z.CompareTo(b.size.z); });
                break;
            case SortingType.DepthDesc:
                lots.Sort((Lot a, Lot b) => { return b.size.z.CompareTo(a.size.z); });
                break;

            case SortingType.NameAsc:
                lots.Sort((Lot a, Lot b) => { return a.caption.CompareTo(b.caption); });
                break;
            case SortingType.NameDesc:
                lots.Sort((Lot a, Lot b) => { return b.caption.CompareTo(a.caption); });
                break;

            case SortingType.DateCreateAsc:
                lots.Sort((Lot a, Lot b) => { return a.lastModified.CompareTo(b.lastModified); });
                break;
            case SortingType.None:
            case SortingType.DateCreateDesc:
                lots.Sort((Lot a, Lot b) => { return b.lastModified.CompareTo(a.lastModified); });
                break;
        }
    }

    /// <summary>
    /// Server-side sort fields. Name sorts use the caption in the current language, size and width
    /// sorts both order by size_x, and date sorts order by id. None is sent as id descending, so
    /// every search form carries a sort.
    /// </summary>
    void AddSortingToWForm(SortingType sortingType, ref Dictionary<string, string> wForm)
    {
        switch (sortingType)
        {
            case SortingType.NameAsc:
                wForm.Add("order_field", "data.caption." + Lang + ".keyword");
                wForm.Add("order_dir", "asc");
                break;
            case SortingType.NameDesc:
                wForm.Add("order_field", "data.caption." + Lang + ".keyword");
                wForm.Add("order_dir", "desc");
                break;
            case SortingType.SizeAsc:
                wForm.Add("order_field", "data.size_x");
                wForm.Add("order_dir", "asc");
                break;
            case SortingType.SizeDesc:
                wForm.Add("order_field", "data.size_x");
                wForm.Add("order_dir", "desc");
                break;
            case SortingType.WidthAsc:
                wForm.Add("order_field", "data.size_x");
                wForm.Add("order_dir", "asc");
                break;
            case SortingType.WidthDesc:
                wForm.Add("order_field", "data.size_x");
                wForm.Add("order_dir", "desc");
                break;
            case SortingType.HeightAsc:
                wForm.Add("order_field", "data.size_y");
                wForm.Add("order_dir", "asc");
                break;
            case SortingType.HeightDesc:
                wForm.Add("order_field", "data.size_y");
                wForm.Add("order_dir", "desc");
                break;
            case SortingType.DepthAsc:
                wForm.Add("order_field", "data.size_z");
                wForm.Add("order_dir", "asc");
                break;
            case SortingType.DepthDesc:
                wForm.Add("order_field", "data.size_z");
                wForm.Add("order_dir", "desc");
                break;
            case SortingType.DateCreateAsc:
                wForm.Add("order_field", "id");
                wForm.Add("order_dir", "asc");
                break;
            case SortingType.None:
            case SortingType.DateCreateDesc:
                wForm.Add("order_field", "id");
                wForm.Add("order_dir", "desc");
                break;
        }
    }

    /// <summary>
    /// Returns a result object even on failure, with errorString set. An empty "items" array is a
    /// valid empty result, and only a missing one counts as an error. The filters, brands and sizes
    /// facets are optional.
    /// </summary>
    SearchLotsResult ConvertResponseToLots(UnityWebRequest www, ref string errorString)
    {
        var resultLots = new SearchLotsResult();

        string answer = CommonAPI.AnalizeResponse(www, false);

        if (!string.IsNullOrEmpty(answer))
        {
            errorString = "Search lots error: " + answer + "\n" + www.url;
            Debug.LogWarning(errorString);
            return resultLots;
        }

        Hashtable hEl = JSON.JsonDecodeH(www.downloadHandler.text);

        ArrayList items = CUtility.TryGetValue(hEl, "items") as ArrayList;
        if (items == null)
        {
            errorString = "Search lots do zero result!";
            Debug.LogWarning(errorString);
            return resultLots;
        }

        ArrayList filtersResponse = CUtility.TryGetValue(hEl, "filters", null) as ArrayList;
        if (filtersResponse != null)
        {
            resultLots.filters = new List<string>();
            for (int i = 0; i < filtersResponse.Count; ++i)
                resultLots.filters.Add(filtersResponse[i].ToString());
        }
        ArrayList brandResponse = CUtility.TryGetValue(hEl, "brands", null) as ArrayList;
        if (brandResponse != null)
        {
            resultLots.brands = new List<string>();
            for (int i = 0; i < brandResponse.Count; ++i)
                resultLots.brands.Add(brandResponse[i].ToString());
        }
        Hashtable sizeResponse = CUtility.TryGetValue(hEl, "sizes", null) as Hashtable;
        if (sizeResponse != null)
        {
            resultLots.minSize = new Vector3(
                                CUtility.TryGetFloat(sizeResponse, "min_x", 0),
                                CUtility.TryGetFloat(sizeResponse, "min_y", 0),
                                CUtility.TryGetFloat(sizeResponse, "min_z", 0));
            // A missing max key gives 1 on that axis, while a missing min key gives 0.
            resultLots.maxSize = new Vector3(
                                CUtility.TryGetFloat(sizeResponse, "max_x", 1),
                                CUtility.TryGetFloat(sizeResponse, "max_y", 1),
                                CUtility.TryGetFloat(sizeResponse, "max_z", 1));
        }

        resultLots.lots.AddRange(ArrayToLots(items));

        // Child items pass through the same cache, so they share Lot objects with the main items.
        ArrayList collectedLotsIds = CUtility.TryGetValue(hEl, "children_items", null) as ArrayList;
        if (collectedLotsIds != null)
            resultLots.childrenLots.AddRange(ArrayToLots(collectedLotsIds));

        resultLots.total = CUtility.TryGetInt(hEl, "total", 0);

        return resultLots;
    }

    /// <summary>
    /// Maps reply items to cached Lot objects. A known id updates the existing object in place, and
    /// a new id creates and caches a Lot marked as the user's own when its ownership equals
    /// UserOwnership. Null items are skipped.
    /// </summary>
    private List<Lot> ArrayToLots(ArrayList items)
    {
        List<Lot> retLots = new List<Lot>();
        if (items == null) return retLots;

        var userOwnership = UserOwnership;

        foreach (Hashtable el in items)
        {
            if (el == null)
                continue;

            // A shared copy of someone else's lot: the original is cached under its own id first,
            // then the table is rewritten to the share id with the owner info flag, so the
            // returned lot has the share id.
            var shareLotId = CUtility.TryGetInt(el, "share_lot_id");
            if (shareLotId > 0 && !CUtility.TryGetString(el, "ownership").Equals(userOwnership))
            {
                AddToBase(el, userOwnership);
                CUtility.TrySetValue(el, "id", shareLotId);
                el.Remove("share_lot_id");
                CUtility.TrySetValue(el, "showOwnerInfo", true);
            }

            // This looks up the id after the share rewrite above, so a shared copy is cached
            // separately from its original.
            Lot l = GetLotById(CUtility.TryGetString(el, "id", ""));
            if (l == null)
            {
                l = new Lot(el);
                l.isMyLot = l.ownership.Equals(userOwnership);
                AddLot(l);
            }
            else
                l.UpdateFrom(el);

            retLots.Add(l);
        }

        return retLots;
    }

    /// <summary>
    /// Caches the lot only if its id is new. Unlike ArrayToLots, it never updates an existing
    /// entry.
    /// </summary>
    private void AddToBase(Hashtable hLot, string ownership) 
    {
        var lot = GetLotById(CUtility.TryGetString(hLot, "id", ""));
        if (lot == null)
        {
            lot = new Lot(hLot);
            lot.isMyLot = lot.ownership.Equals(ownership);
            AddLot(lot);
        }
    }

    #endregion
    /// <summary>
    /// Returns null until reasons are loaded and for ids that have no caption in the current
    /// language.
    /// </summary>
    public string GetShareRejectedReasonById(int reasonId)
    {
        if (shareRejectedReasons == null || !shareRejectedReasons.ContainsKey(reasonId))
            return null;

        return shareRejectedReasons[reasonId];
    }

    /// <summary>
    /// Picks how to search for analogs of a lot. With a nonzero group id, it uses the lot's first
    /// filter in that group plus addFilters. Example: group 5 with lot filters ["10","11"] where
    /// "11" belongs to group 5 gives ["11", addFilters...]. With group 0 it prefers the lot's
    /// replacements, then the lot type for plinths, doors, windows and lights. Outputs left null
    /// mean no analog search is possible.
    /// </summary>
    public void GetAnalogsSearchParamsForLot(Lot lot, List<string> addFilters, out int[] replacements, out List<string> filters, out CatalogType type)
    {
        replacements = null;
        filters = null;
        type = CatalogType.None;

        // A type-specific option overrides the catalog-wide replacement group.
        int gId = Options.GetOption(CatalogObjectStatic.GetAliasForAnalogsByCatalogType(lot.type), ReplacementGroupId);

        // With group 0 and none of the early returns taken, the loop below still runs and chooses
        // the first filter whose group id is 0.
        if (gId == 0)
        {
            if (lot.replacements != null && lot.replacements.Length > 0)
            {
                replacements = lot.replacements;
                return;
            }
            if (lot.filters == null || lot.filters.Count <= 0)
                return;
            if (lot.type == CatalogType.Plinths 
                || lot.type == CatalogType.PlinthsCeil
                || lot.type == CatalogType.Doors 
                || lot.type == CatalogType.Windows
                || lot.type == CatalogType.Light) {
                type = lot.type;
                return;
            }
        }

        for (int i = 0; i < lot.filters.Count; i++)
        {
            if (FiltersManager.GetGroupId(lot.filters[i]) == gId)
            {
                var flts = new List<string>();
                flts.Add(lot.filters[i]);
                if (addFilters != null && addFilters.Count > 0)
                    flts.AddRange(addFilters);
                filters = flts;
                break;
            }
        }
    }

    /// <summary>
    /// Replaces Options with a new object, so values set on the constructor's instance are lost.
    /// </summary>
    private void InitOptions(Hashtable _options = null)
    {
        Options = new Optionable();
        Options.options = _options == null ? new Hashtable() : _options;
    }

    /// <summary>
    /// Once per second, drains the queue of lots waiting for a status update into a list of
    /// distinct ids and refreshes them. The queue is cleared before the request, so lots queued
    /// during the request are handled on the next pass.
    /// </summary>
    IEnumerator UpdateLotsInProcessStatusIE()
    {
        var idsForCheck = new List<string>();
        while (Initialized)
        {
            yield return new WaitForSeconds(1f);
            idsForCheck.Clear();
            if (lotsForImmediateUpdate != null && lotsForImmediateUpdate.Count > 0)
            {
                for (int i = 0; i < lotsForImmediateUpdate.Count; i++)
                    idsForCheck.AddIfNotContains(lotsForImmediateUpdate[i].id);
                lotsForImmediateUpdate.Clear();
            }

            if (idsForCheck.Count > 0)
            {
                DevDebug.Log(string.Format("================ Try update update lots: {0} count", (idsForCheck != null ? idsForCheck.Count : 0)));
                yield return UpdateLotFromBDIE(idsForCheck);
            }
        }
    }

    /// <summary>
    /// Forces a server reload of the given lots, clears the cached previews of lots whose preview
    /// changed, then fires each lot's change callback so views redraw.
    /// </summary>
    IEnumerator UpdateLotFromBDIE(List<string> ids)
    {
        // Previews are recorded before the reload because ArrayToLots updates the same Lot objects
        // in place.
        var savedPreviews = new Dictionary<Lot, string>();
        for (int i = 0; i < ids.Count; i++)
        {
            var l = GetLotById(ids[i]);
            if (l != null && !savedPreviews.ContainsKey(l))
                savedPreviews.Add(l, l.preview);
        }
        // disableCache makes plain ids go to the server even though they are cached; the empty
        // callback is enough, because the reply updates the cached objects.
        yield return FindLotsByIds(ids, sres => { }, null, true, 0, 0, SortingType.None, true);
        foreach (var kvpl in savedPreviews)
        {
            if (!kvpl.Key.preview.Equals(kvpl.Value))
                kvpl.Key.ClearPreviews();
        }
        // Lots are looked up again after the reload, and ids that are still unknown get no
        // callback.
        for (int i = 0; i < ids.Count; ++i)
        {
            var l = GetLotById(ids[i]);
            if (l != null)
                l.CallChangeCallback();
        }
    }
}
