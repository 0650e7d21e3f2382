/*
 * Holds the signed-in user's identity, tokens, catalog, personal library and teams in a
 * ScriptableObject whose runtime state is marked NonSerialized. Each AuthorizeAndInitialize entry
 * sets up APITelromex credentials and then calls Initialize. Initialize checks the token and takes
 * the user id, then optionally runs InitParamsFromWeb: load init data, start the team refresh in
 * the background, and if asked build the catalog, the UserLibrary and the saved-objects API in
 * that order. The Current members route to the active team when one is selected. Team switching
 * deactivates the old team before activating the new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Xml.Serialization;

using UnityEngine;
using UnityEngine.Networking;

[CreateAssetMenu(fileName = "User", menuName = "ScriptableObjects/User", order = 1)]
public class UserObject : ScriptableObject
{
    #region AUTHORIZATION
    [NonSerialized]
    UserLibrary library;
    [NonSerialized]
    CatalogObject catalogObject;
    [NonSerialized]
    SavedObjectsAPI savedObjectApi;
    [NonSerialized]
    string[] catalogAccessKeys;

    [NonSerialized]
    InitData iData = null;

    [NonSerialized]
    string nickName = "";
    [NonSerialized]
    string avatar = "";
    [NonSerialized]
    string id = "0";
    [NonSerialized]
    string lang = "en";

    [NonSerialized]
    bool initialized;
    [NonSerialized]
    bool teamsInitialized;

    /// <summary>
    /// Set when InitData applies server data; SessionTime counts real seconds since then.
    /// </summary>
    double initializeTime;

    public bool Initialized => initialized;
    public bool TeamsInitialized => teamsInitialized;


    [NonSerialized]
    TeamObject[] teams;
    [NonSerialized]
    TeamObject currentTeam;

    [NonSerialized]
    ProfileSettings settings;
    [NonSerialized]
    APITelromex apiTelromex;
    [NonSerialized]
    string statusUpdateKey;

    public bool CatalogInitialized => CatalogObject != null && CatalogObject.Initialized;
    public bool LibraryInitialized => Library != null && Library.Library != null;

    public bool Authorized => !string.IsNullOrEmpty(apiTelromex.AccessToken);
    /// <summary>
    /// Built from the current access token, so a token abc gives "Bearer abc".
    /// </summary>
    public string Authorization => "Bearer " + apiTelromex.AccessToken;

    public UserLibrary Library => library;
    public CatalogObject CatalogObject => catalogObject;
    public SavedObjectsAPI SavedObjectApi => savedObjectApi;

    public string NickName => nickName;
    public string Avatar => avatar;
    public string email = "";
    public string Id => id;

    public string Lang => lang;

    public string password = "";
    public string domain = "telromex";
    public TeamObject[] Teams => teams;
    public TeamObject CurrentTeam => currentTeam;

    public bool InTeam => currentTeam != null;

    public int CurrentTeamId => currentTeam != null ? currentTeam.Id : -1;

    public ProfileSettings Settings => settings;
    public APITelromex APITelromex => apiTelromex;
    public Hashtable TokenObject => apiTelromex.TokenObject;

    /// <summary>
    /// The cast gives both branches the type BaseLibrary. While a team is current, its library is
    /// used even if it is not loaded yet.
    /// </summary>
    public BaseLibrary CurrentElibrary => InTeam ? CurrentTeam.Library : (BaseLibrary)Library;

    public SavedObjectsAPI CurrentSavedObject => InTeam ? CurrentTeam.SavedObjectApi : SavedObjectApi;
    public string CurrentOwnership => CurrentElibrary?.Ownership;
    /// <summary>
    /// Uses the team's key only when a team is current and that key is non-empty. Otherwise it
    /// falls back to the user's own key from init data.
    /// </summary>
    public string CurrentStatusUpdateKey
    {
        get
        {
            if (InTeam && !string.IsNullOrEmpty(currentTeam.StatusUpdateKey))
                return currentTeam.StatusUpdateKey;
            return statusUpdateKey;
        }
    }

    public double SessionTime => Time.realtimeSinceStartupAsDouble - initializeTime;
    #endregion

    public UserObject() 
    {
        apiTelromex = new APITelromex();
        settings = new ProfileSettings();
    }

    public UserObject(string _name, string _id, string _email)
    {
        nickName = _name;
        id = _id;
        email = _email;
        apiTelromex = new APITelromex();
        settings = new ProfileSettings();
    }

    /// <summary>
    /// Unlike the constructors, this also subscribes the new instance to
    /// StoreManager.OnTariffChange.
    /// </summary>
    public static UserObject CreateNew()
    {
        var user = ScriptableObject.CreateInstance<UserObject>();
        user.apiTelromex = new APITelromex();
        user.settings = new ProfileSettings();

        StoreManager.OnTariffChange += user.OnTariffChange;
        return user;
    }

    /// <summary>
    /// Ignored until the user's library exists. A missing limit key passes -1 to
    /// UpdateUserLotsLimits. The sharing and nesting limits go only to the library in use: the
    /// team's when in a team (if it is loaded), otherwise the user's.
    /// </summary>
    void OnTariffChange(Hashtable data)
    {
        if(!LibraryInitialized)
            return;

        int texturesLimit = CUtility.TryGetInt(data, "texturesLimit", -1);
        int groupLimit = CUtility.TryGetInt(data, "lotGroupsLimit", -1);
        int modelsLimit = CUtility.TryGetInt(data, "modelsLimit", -1);
        int designsLimit = CUtility.TryGetInt(data, "designsLimit", -1);

        Library.UpdateUserLotsLimits(texturesLimit, groupLimit, modelsLimit, designsLimit);

        if (InTeam)
        {
            if (CurrentTeam.Library != null && CurrentTeam.Library.Library != null)
                CurrentTeam.Library.Library.UpdateTariffLimits(StoreManager.Tariff.AllowShareCategory, StoreManager.Tariff.AllowShareLots, StoreManager.Tariff.AllowedNestingLevelOfUserDirectoryFolders);

        }
        else
            Library.Library.UpdateTariffLimits(StoreManager.Tariff.AllowShareCategory, StoreManager.Tariff.AllowShareLots, StoreManager.Tariff.AllowedNestingLevelOfUserDirectoryFolders);

    }

    public void SetUserId(string _id)
    {
        id = _id;
    }

    /// <summary>
    /// Both ready flags are reset first, so a waiter such as a WaitUntil on TeamsInitialized does
    /// not see state left from an earlier login. Of the three entries, only this one can load
    /// parameters and the catalog immediately.
    /// </summary>
    public IEnumerator AuthorizeAndInitialize(bool initParamsNow = true, bool initCatalogNow = true)
    {
        initialized = false;
        teamsInitialized = false;
        apiTelromex.Init(email, password);
        apiTelromex.Domain = domain;
        yield return this.Initialize(initParamsNow, initCatalogNow);
    }

    /// <summary>
    /// Token-based entries pass false, false, which leaves init data and the catalog to later calls
    /// such as InitParamsFromWeb and InitCatalog.
    /// </summary>
    public IEnumerator AuthorizeAndInitialize(string refreshToken, string domain)
    {
        initialized = false;
        teamsInitialized = false;
        apiTelromex.RefreshToken = refreshToken;
        apiTelromex.Domain = domain;
        yield return this.Initialize(false, false);
    }

    public IEnumerator AuthorizeAndInitializeBySat(string sat, string domain)
    {
        initialized = false;
        teamsInitialized = false;
        apiTelromex.SeamlessAuthenticationToken = sat;
        apiTelromex.AUMode = APITelromex.AuthMode.token;
        apiTelromex.Domain = domain;
        yield return this.Initialize(false, false);
    }

    public IEnumerator Initialize(bool initParamsNow = true, bool initCatalogNow = true, Action<string> errorCallback = null)
    {
        yield return apiTelromex.CheckToken(errorCallback, true);
        // Taken from the API after the token check; InitData replaces it again if parameters are
        // loaded.
        id = apiTelromex.UserId;

        if (initParamsNow)
        {
            yield return InitParamsFromWeb(errorCallback, initCatalogNow);
        }
    }

    public IEnumerator Logout(Action callback = null, Action<string> errorCallback = null)
    {
        // With no token there is nothing to revoke, so the callback runs at once.
        if (apiTelromex == null || !Authorized)
        {
            callback?.Invoke();
            yield break;
        }

        // Sends the refresh token to the server. The callback runs only on a response, and this
        // method does not clear the local tokens.
        yield return WWWHelper.WWWPop("/logout/", new Dictionary<string, object> { { "rt", apiTelromex.RefreshToken } },
            resp =>
            {
                callback?.Invoke();
            }, errorCallback, false, true, false);
    }


    public IEnumerator InitCatalog(bool initLibrariesPresetsFabricatorsMaterialsFilters = true)
    {
        // CurrentOwnership is passed as a delegate rather than a value, so the catalog can read
        // the owner after team switches.
        catalogObject = new CatalogObject(catalogAccessKeys, "https://catalog." + WWWHelper.urlServer + "/api/v2.1", lang, id, () => CurrentOwnership);
        yield return catalogObject.Initialize(null, initLibrariesPresetsFabricatorsMaterialsFilters);

        // The user library and saved objects are built only when init data exists. The library is
        // created before savedObjectApi is replaced, so it first gets the previous or null API and
        // receives the new one through SetSavedObjectAPI.
        if (iData != null)
        {
            yield return InitLibrary();
            savedObjectApi = new SavedObjectsAPI(catalogObject, Library);
            Library.SetSavedObjectAPI(savedObjectApi);
            // UPDAATE SAVED OBJECTS
            yield return savedObjectApi.UpdateSaved();
        }
    }

    public IEnumerator AuthorizeAndInitializeByHash(string hash, Action<Hashtable> callback, Action<string> errorCallback)
    {
        // An empty hash ends the routine silently, with neither callback invoked.
        if (string.IsNullOrEmpty(hash))
        {
            yield break;
        }

        var authLink = string.Format("https://standalone.{1}/api/editor/?id={0}", hash, WWWHelper.urlServer);
        // Only the part before the query is logged, which keeps the hash out of the log.
        var logUrl = authLink.Split('?')[0];

        UnityWebRequest www = UnityWebRequest.PostWwwForm(authLink, "version=1");
        yield return www.SendWebRequest();

        if (WWWHelper.IsUWRError(www))
        {
            Debug.LogErrorFormat("On request to {0} error is {1}", logUrl, www.error);
            errorCallback?.Invoke(www.error);
            yield break;
        }
        else
            Debug.LogFormat("On request to {0}\nresponce received", logUrl);

        Hashtable dataH = JSON.JsonDecodeH(www.downloadHandler.text);

        if (dataH == null)
        {
            Debug.LogWarning("Error init: response is NULL!");
            errorCallback?.Invoke(www.error);
            yield break;
        }

        // The response is accepted only when success is true; otherwise errorText goes to
        // errorCallback.
        var success = (bool)CUtility.TryGetValue(dataH, "success", false);
        if (!success)
        {
            var errorText = (string)CUtility.TryGetValue(dataH, "errorText", string.Empty);
            Debug.LogErrorFormat("On request to {0} error is {1}", logUrl, errorText);
            errorCallback?.Invoke(errorText);
            yield break;
        }

        var data = (Hashtable)CUtility.TryGetValue(dataH, "data");
        if (data == null)
        {
            Debug.Log("Error init: data is NULL!");
            errorCallback?.Invoke(www.error);
            yield break;
        }

        // The caller receives the raw data before the domain and tokens are applied. A missing
        // token_expired defaults to 30 * 60 = 1800.
        callback?.Invoke(data);


        apiTelromex.SetDomain(CUtility.TryGetString(data, "host", APITelromex.RootDomain));
        apiTelromex.Init(CUtility.TryGetString(data, "token", string.Empty), CUtility.TryGetString(data, "refresh_token", string.Empty), CUtility.TryGetFloat(data, "token_expired", 30 * 60));

        // Runs without parameters or catalog, like the other token entries.
        yield return Initialize(false, false, errorCallback);
    }

    public IEnumerator InitParamsFromWeb(Action<string> errorCallback = null, bool initCatalogNow = true)
    {
        string initResp = "";

        yield return WWWHelper.WWWPop("/users/initdata/",
              resp =>
              {
                  initResp = resp;
              }, errorCallback, true);

        // An empty or failed response stops here and leaves initialized false.
        if (string.IsNullOrEmpty(initResp))
            yield break;

        // Teams load concurrently, and teamsInitialized turns true only when that coroutine ends.
        // InitData also calls SetupTeams, so whichever finishes last decides the list, though
        // TeamObjects are reused by id.
        CommonHelper.RunCoroutine(UpdateTeams(), () => { teamsInitialized = true; });
        yield return InitData(!string.IsNullOrEmpty(initResp) ? JSON.JsonDecodeH(initResp) : null);

        if (initCatalogNow)
            yield return InitCatalog();
    }

    public IEnumerator InitCatalogFrom(string[] _catalogAccessKeys, bool initLibrariesPresetsFabricatorsMaterialsFilters = true)
    {
        // Supplies access keys directly; a later InitData would overwrite them.
        catalogAccessKeys = _catalogAccessKeys;
        yield return InitCatalog(initLibrariesPresetsFabricatorsMaterialsFilters);
    }


    IEnumerator InitData(Hashtable hData)
    {
        // A null table clears iData, which makes a later InitCatalog skip the library.
        iData = hData != null ? new InitData(hData) : null;
        yield return InitData(iData);
    }

    IEnumerator InitData(InitData iData)
    {
        // Fields are copied before ProjectInicializator and StatusManager run, so those see the
        // new id and keys. initialized and initializeTime are set only after every dependent step
        // has finished.
        if (iData != null)
        {
            id = iData.userId;
            catalogAccessKeys = iData.catalogAccessKeys; 
            nickName = iData.userName;
            avatar = iData.userAvatar; 
            lang = iData.lang; 
            email = iData.userEmail;
            statusUpdateKey = iData.statusUpdateKey;

            SetupTeams(iData.teams);

            if (ProjectInicializator.handler != null)
                yield return ProjectInicializator.handler.InitParamsIE(iData, false, id);

            StatusManager.Init(this);
            yield return ProjectsViewer.InitOtherProgramComponents();

            initialized = true;

            initializeTime = Time.realtimeSinceStartupAsDouble;
        }
    }

    IEnumerator InitLibrary()
    {
        library = new UserLibrary(catalogObject, savedObjectApi);

        // Base initialization runs first, then favorites and recently, which query the catalog.
        // Tariff limits are applied last, once Library exists.
        yield return library.Initialize();
        yield return library.InitializeFavAndRecentlyAndCommon();

        if (library.Library != null)
            library.Library.UpdateTariffLimits(StoreManager.Tariff.AllowShareCategory, StoreManager.Tariff.AllowShareLots, StoreManager.Tariff.AllowedNestingLevelOfUserDirectoryFolders);

    }

    IEnumerator UpdateTeams()
    {
        yield return WWWHelper.WWWPop("/teams/",
              resp =>
              {
                  // An empty error callback means a failed request keeps the teams from init data.
                  var teamsData = CUtility.TryGetValue(resp, "data") as Hashtable;
                  if (teamsData != null)
                      SetupTeams(CUtility.TryGetArray(teamsData, "teams"));
              }, err =>
              {
              }, false);
    }

    #region TEAMS
    void SetupTeams(ArrayList _teams)
    {
        // A missing or empty list clears teams, so GetTeam returns null; currentTeam is not
        // cleared here.
        if (_teams == null || _teams.Count <= 0)
        {
            teams = null;
            return;
        }

        List<TeamObject> newTeams = new List<TeamObject>();

        for (int i = 0; i < _teams.Count; i++)
        {
            var t = _teams[i] as Hashtable;
            if (t != null)
            {

                // Entries without a non-negative id are skipped.
                int tid = CUtility.TryGetInt(t, "id", -1);
                if (tid >= 0)
                {
                    TeamObject team = null;

                    // A match by id reuses and updates the existing TeamObject, which keeps its
                    // loaded state and the reference in currentTeam. Teams absent from the new
                    // list are dropped; for example, old [1,2] and new [2,3] give team 2 updated
                    // and team 3 created.
                    if (teams != null)
                    {
                        for (int j = 0; j < teams.Length; j++)
                        {
                            if (teams[j].Id == tid)
                            {
                                team = teams[j];
                                break;
                            }
                        }
                    }

                    if (team == null)
                        team = TeamObject.CreateNew(t, lang, id, this);
                    else
                        team.UpdateFrom(t);

                    newTeams.Add(team);
                }
            }
        }

        teams = newTeams.ToArray();
    }

    public TeamObject GetTeam(int id)
    {
        if (teams == null)
            return null;

        foreach (var t in teams)
        {
            // Returns the first match, or null when nothing matches or no teams are loaded.
            if (t.Id.Equals(id))
            {
                return t;
            }
        }

        return null;
    }

    /// <summary>
    /// The old team is always deactivated first, even when teamId names the same team. An unknown
    /// id leaves currentTeam null, which routes the Current members back to the user's own library.
    /// OnChangeTeam is raised with the requested id in every case.
    /// </summary>
    public IEnumerator ChangeCurrentTeam(int teamId)
    {
        if(currentTeam != null)
        {
            yield return currentTeam.Activate(false);
        }
        
        currentTeam = GetTeam(teamId);

        if (currentTeam != null)
        {
            if (!currentTeam.Initialized)
                yield return currentTeam.Initialize();

            yield return currentTeam.Activate(true);
        }

        OnChangeTeam?.Invoke(teamId);
    }

    public Action<int> OnChangeTeam;
    #endregion
}
