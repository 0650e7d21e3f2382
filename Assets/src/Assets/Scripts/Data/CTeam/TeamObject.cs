/*
 * Holds one team's runtime state, filled from a server hashtable by UpdateFrom, and drives its
 * license and catalog lifecycle. CreateNew builds the object. Initialize then waits for the user's
 * catalog and builds the team catalog, TeamLibrary and SavedObjectsAPI in that order. Activate
 * issues or revokes the team license through the /teams/ endpoints and pushes or clears the team's
 * catalog libraries on the user's catalog. While a license is held, a background renewal loop
 * calls the renewal endpoint every 300 seconds and issues a new license if the server rejects the
 * current one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Linq;
using Newtonsoft.Json;


[CreateAssetMenu(fileName = "Team", menuName = "ScriptableObjects/Team", order = 1)]
public class TeamObject : ScriptableObject
{
    public TeamLibrary Library { get { return library; } }
    public CatalogObject CatalogObject { get { return catalogObject; } }
    public string Caption { get { return caption; } }
    public string IconUrl { get { return iconUrl; } }
    public string License { get { return license; } }
    public  int Id { get { return id; } }
    public  int AccessMask { get { return accessMask; } }
    public string CreatorID { get { return creatorId; } }
    public SavedObjectsAPI SavedObjectApi { get { return savedObjectApi; } }
    public bool Initialized { get { return initialized; } }
    public UserObject User { get { return userObject; } }
    public ProfileSettings Settings { get { return settings; } }
    public string StatusUpdateKey { get { return statusUpdateKey; } }

    /// <summary>
    /// Each value is a bit position in accessMask: UpdateFrom sets bit 1 &lt;&lt; n for every
    /// permission number n the server sends.
    /// </summary>
    public enum AccesRules
    {
        ACL_TEAM_ACCESS = 1,
        ACL_PROJECTS = 2,
        ACL_FOLDERS = 3,
        ACL_LIBRARIES = 4,
        ACL_CATALOG = 5,
        ACL_USERS = 6,
        ACL_BALANCE = 7,
        ACL_BUY = 8,
        ACL_SHARE_LIBRARIES = 9,
        ACL_ADMIN_MANAGE = 10
    }

    /// <summary>
    /// UpdateFrom maps the server's role strings onto these values.
    /// </summary>
    public enum Role
    {
        ROLE_OWNER = 1,
        ROLE_ADMINISTRATOR = 2,
        ROLE_BLOCKED = 3,
        ROLE_MEMBER = 4
    }
    [NonSerialized]
    TeamLibrary library;
    [NonSerialized]
    SavedObjectsAPI savedObjectApi;
    [NonSerialized]
    UserObject userObject;
    [NonSerialized]
    CatalogObject catalogObject;
    [NonSerialized]
    bool initialized;
    [NonSerialized]
    int id;
    [NonSerialized]
    int accessMask;
    [NonSerialized]
    int licenseCount;
    [NonSerialized]
    string lang = "en";
    [NonSerialized]
    string[] catalogAccessKeys;
    [NonSerialized]
    string caption = "";
    [NonSerialized]
    string iconUrl = "";
    [NonSerialized]
    List<TeamMember> members;
    [NonSerialized]
    Role role;
    [NonSerialized]
    string license;
    [NonSerialized]
    string creatorId = "";
    [NonSerialized]
    string userId = "";
    [NonSerialized]
    ProfileSettings settings;
    [NonSerialized]
    string statusUpdateKey;

    /// <summary>
    /// One team member as returned by the /teams/members/ request in GetMembers.
    /// </summary>
    public class TeamMember
    {
        public int id;
        public int projectsCount;
        public string name, email, avatar;
        public long lastActivity;
        public Texture2D avaImage;
        string loadedAvatarURL = string.Empty;        
        public TeamMember() { }
        /// <summary>
        /// Null data leaves every field at its default, so the member has id 0 and null strings.
        /// </summary>
        public TeamMember(Hashtable _data)
        {
            if (_data == null)
                return;
            id = CUtility.TryGetInt(_data, "id");
            email = CUtility.TryGetString(_data, "email");
            name = CUtility.TryGetString(_data, "name");
            avatar = CUtility.TryGetString(_data, "avatar");
            projectsCount = CUtility.TryGetInt(_data, "projects_count");
            lastActivity = CUtility.TryGetLong(_data, "last_activity");
        }
    }
    /// <summary>
    /// A team counts as active exactly while it holds a non-empty license string from IssueLicense;
    /// RevokeLicense and failed issues set it back to null.
    /// </summary>
    public bool IsActive
    {
        get
        {
            return !string.IsNullOrEmpty(license);
        }
    }
    public bool IsCurrent
    {
        get
        {
            return userObject.CurrentTeamId == id;
        }
    }

    /// <summary>
    /// Returns 0 when the current user is not in a team.
    /// </summary>
    public static int CurrentTeamId
    {
        get
        {
            return UGlobalParameters.CurrentUser.InTeam ? UGlobalParameters.CurrentUser.CurrentTeam.Id : 0;
        }
    }
    public static bool CanAccess(int accessMask, AccesRules rule)
    {
        return FUtilities.CompareByMask(accessMask, (int)rule);
    }
    /// <summary>
    /// userId is set before UpdateFrom because UpdateFrom compares it with creatorId to pick the
    /// role when the data has no "role" key.
    /// </summary>
    public static TeamObject CreateNew(Hashtable curr, string _lang, string _userId, UserObject usrObj)
    {
        TeamObject ret = ScriptableObject.CreateInstance<TeamObject>();

        ret.lang = _lang;
        ret.userId = _userId;
        ret.UpdateFrom(curr);
        ret.userObject = usrObj;
        ret.settings = new ProfileSettings();

        return ret;
    }

    /// <summary>
    /// Re-reads team fields from a server hashtable and can be called again on an existing object.
    /// Keys that are absent fall back to defaults, except catalogAccessKeys, role and
    /// statusUpdateKey, which keep their previous values in some cases.
    /// </summary>
    public void UpdateFrom(Hashtable curr)
    {
        caption = CUtility.TryGetString(curr, "caption", "");
        id = CUtility.TryGetInt(curr, "id");
        iconUrl = CUtility.TryGetString(curr, "logo", "");
        licenseCount = CUtility.TryGetInt(curr, "license_count");
        creatorId = CUtility.TryGetString(curr, "users_id");

        ArrayList tempAccessKeysArr = CUtility.TryGetValue(curr, "catalog_access_keys") as ArrayList;
        // An absent or empty array leaves the previous keys in place, which are null on a fresh
        // object.
        if (tempAccessKeysArr != null && tempAccessKeysArr.Count > 0)
        {
            catalogAccessKeys = new string[tempAccessKeysArr.Count];
            for (int i = 0; i < tempAccessKeysArr.Count; i++)
            {
                catalogAccessKeys[i] = tempAccessKeysArr[i].ToString();
            }
        }

        // For example, permissions [1, 3] give accMask = (1 << 1) | (1 << 3) = 2 | 8 = 10. A
        // present key with a null array gives mask 0.
        if (curr.ContainsKey("permissions"))
        {
            int accMask = 0;
            ArrayList tempArr = CUtility.TryGetArray(curr, "permissions");
            if (tempArr != null)
            {
                for (int i = 0; i < tempArr.Count; i++)
                {
                    accMask |= 1 << CUtility.ToInt(tempArr[i].ToString());
                }
            }
            accessMask = accMask;
        }
        else
        {
            // Without a "permissions" key, the mask is built from all ten AccesRules values plus
            // layers 11 to 20.
            accessMask = FUtilities.GetMaskForLayers(
                (int)AccesRules.ACL_TEAM_ACCESS,
                (int)AccesRules.ACL_PROJECTS,
                (int)AccesRules.ACL_FOLDERS,
                (int)AccesRules.ACL_LIBRARIES,
                (int)AccesRules.ACL_CATALOG,
                (int)AccesRules.ACL_USERS,
                (int)AccesRules.ACL_BALANCE,
                (int)AccesRules.ACL_BUY,
                (int)AccesRules.ACL_SHARE_LIBRARIES,
                (int)AccesRules.ACL_ADMIN_MANAGE,
                11, 12, 13, 14, 15, 16, 17, 18, 19, 20);
        }
        if (curr.ContainsKey("role"))
        {
            // A role string that matches no case leaves role unchanged.
            switch (CUtility.TryGetString(curr, "role", "member"))
            {
                case "member":
                    role = Role.ROLE_MEMBER;
                    break;
                case "blocked":
                    role = Role.ROLE_BLOCKED;
                    break;
                case "administrator":
                    role = Role.ROLE_ADMINISTRATOR;
                    break;
                case "owner":
                    role = Role.ROLE_OWNER;
                    break;
            }
        }
        else
        {
            // Without a "role" key, the creator of the team is treated as owner and everyone else
            // as member.
            role = creatorId == userId ? Role.ROLE_OWNER : Role.ROLE_MEMBER;
        }
        // The current key is passed as the fallback, so a response without "status_key" keeps it.
        statusUpdateKey = CUtility.TryGetString(curr, "status_key", statusUpdateKey);
    }

    /// <summary>
    /// Coroutine that must finish before library, SavedObjectApi or catalogObject are used;
    /// Initialized stays false until the last step completes.
    /// </summary>
    public IEnumerator Initialize()
    {
        initialized = false;
        float timeStart = Time.realtimeSinceStartup;
        yield return new WaitUntil(() => { return userObject.CatalogInitialized; });

        // The team catalog is only built when the user's catalog exists, and it reuses that
        // catalog's validator for already loaded libraries.
        if (userObject != null && userObject.CatalogObject != null)
        {
            catalogObject = new CatalogObject(catalogAccessKeys, "https://catalog." + WWWHelper.urlServer + "/api/v2.1", lang);
            yield return catalogObject.InitializeOnlyLibrariesWithValidator(userObject.CatalogObject.AlreadyLoadedValidator);
        }
        // The library needs the saved objects API, but the API is built from the library, so it is
        // attached afterwards with SetSavedObjectAPI before saved objects are fetched.
        library = new TeamLibrary(this, userObject.CatalogObject);
        yield return library.Initialize();
        savedObjectApi = new SavedObjectsAPI(userObject.CatalogObject, library);
        library.SetSavedObjectAPI(savedObjectApi);
        yield return savedObjectApi.UpdateSaved();
        initialized = true;
        DevDebug.Log(string.Format("Initialize team {0} took: {1} sec", Id, Time.realtimeSinceStartup - timeStart));        
    }

    /// <summary>
    /// Replaces members with the server list for this team. On a request error or a missing "data"
    /// or "users" entry, the coroutine stops and the previous list stays as it was.
    /// </summary>
    public IEnumerator GetMembers()
    {
        WWWForm wf = new WWWForm();
        wf.AddField("team_id", Id);


        Dictionary<string, string> headers = WWWHelper.GetStandaloneReuesrtHeaders(wf.headers);
        WWWHelper.AddCommonPartToRequest(wf);

        UnityWebRequest www = WWWHelper.GetUWR(WWWHelper.ServerApi + "/teams/members/", wf, headers);

        yield return www.SendWebRequest();

        string error = CommonAPI.AnalizeResponse(www, true);

        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(www.error);
            yield break;
        }        

        Hashtable respHash = JSON.JsonDecodeH(www.downloadHandler.text);
        if (respHash == null) yield break;
        Hashtable teamData = CUtility.TryGetHash(respHash, "data");
        if (teamData == null) yield break;
        ArrayList userList = CUtility.TryGetArray(teamData, "users");
        if (userList == null) yield break;
        members = new List<TeamMember>();
        for (int i = 0; i < userList.Count; i++)
        {
            var member = new TeamMember(userList[i] as Hashtable);
            if (member != null)
            {
                members.Add(member);
            }
        }
    }

    /// <summary>
    /// Does nothing when the requested state already matches IsActive. Activation issues a license
    /// and then starts the renewal loop without waiting for it.
    /// </summary>
    public IEnumerator Activate(bool activate)
    {
        if (activate == IsActive)
        {
            yield break;
        }
        if (activate)
        {
            yield return IssueLicense();
            CommonHelper.RunCoroutine(RenewalLicense());
        }
        else
        {
            // Clearing the flag before revoking makes a running RenewalLicense loop exit on its
            // next frame.
            renewalInProcess = false;
            yield return RevokeLicense();
        }

        // This runs even if the issue or revoke request failed. It uses catalogObject, which only
        // exists after Initialize has built it.
        userObject.CatalogObject.SetExtendLibraries(activate ? catalogObject.Libraries : null, activate ? catalogAccessKeys : null);
    }

    /// <summary>
    /// The license is only sent once one is held, so the first issue request carries just the team
    /// id.
    /// </summary>
    public Dictionary<string, object> GetWForm()
    {
        Dictionary<string, object> wf = new Dictionary<string, object>();
        wf.Add("team_id", Id);
        if (!string.IsNullOrEmpty(license))
        {
            wf.Add("license", license);
        }

        return wf;
    }

    /// <summary>
    /// On any failure, license ends up null, so IsActive turns false. Two known server error texts
    /// map to user messages: no free licenses, and team locked.
    /// </summary>
    public IEnumerator IssueLicense()
    {
        Dictionary<string, object> wf = GetWForm();
        yield return WWWHelper.WWWPop("/teams/licenseissue/", wf,
            resp => {
                Hashtable respHash = JSON.JsonDecodeH(resp);
                if (CUtility.TryGetBool(respHash, "success", false))
                {
                    Hashtable respData = CUtility.TryGetHash(respHash, "data");
                    if (respData != null)
                    {
                        license = CUtility.TryGetString(respData, "license");
                    }
                    else
                    {
                        license = null;
                    }
                }
                else
                {
                    license = null;
                    string error = CUtility.TryGetString(respHash, "errorText");
                    if (error.Contains("Method not allowed"))
                    {
                        UITHintManager.ShowHintFromTranslation("No free licenses available");
                    }
                    else if (error.Contains("Team locked"))
                    {
                        URGui.ShowMessageAboutLicenseRevoked();
                    }
                    else
                    {
                        Debug.LogErrorFormat("Issue license error: {0}", CUtility.TryGetString(respHash, "errorText"));
                    }
                }
            },
            err => {
                license = null;
                Debug.LogErrorFormat("Issue license error: {0}", err);
            }, false, true, false);
        yield return null;
    }

    /// <summary>
    /// license is only cleared on success, so after a failed revoke the team still counts as
    /// active.
    /// </summary>
    IEnumerator RevokeLicense()
    {
        Dictionary<string, object> wf = GetWForm();
        yield return WWWHelper.WWWPop("/teams/licenserevoke/", wf, resp => {
            Hashtable respHash = JSON.JsonDecodeH(resp);
            if (CUtility.TryGetBool(respHash, "success", false))
            {
                Debug.Log("Current license revoked successfully.");
                license = null;
            }
            else
            {
                string errMessage = CUtility.TryGetString(respHash, "errorText");
                Debug.LogErrorFormat("Revoke license error: {0}", errMessage);
                if (errMessage.Contains("Team locked"))
                {
                    URGui.ShowMessageAboutLicenseRevoked();
                }
            }
        }, err => {
            Debug.LogErrorFormat("Revoke license error: {0}", err);
        }, false, true, false);
    }

    /// <summary>
    /// Guards against running two renewal loops at once and is the stop signal that Activate(false)
    /// clears.
    /// </summary>
    bool renewalInProcess = false;
    IEnumerator RenewalLicense()
    {
        if (renewalInProcess)
        {
            yield break;
        }
        renewalInProcess = true;
        Debug.Log("RenewalLicense start.");
        // The loop also ends when a renewal ends with no license, because IsActive is then false.
        while (IsActive)
        {
            float timeStart = Time.realtimeSinceStartup;
            // Waits 300 seconds of real time, checking the stop flag every frame so deactivation
            // takes effect within a frame.
            while (Time.realtimeSinceStartup - timeStart < 300f)
            {
                yield return null;
                if (!renewalInProcess)
                {
                    Debug.Log("RenewalLicense break.");
                    yield break;
                }
            }
            yield return RenewalLicenseImmediate();
            Debug.Log("RenewalLicense continue.");
        }
        Debug.Log("RenewalLicense end.");
    }

    /// <summary>
    /// Sends one renewal request. When the server answers "Invalid license", the flag set inside
    /// the callback makes it issue a fresh license after the request finishes.
    /// </summary>
    IEnumerator RenewalLicenseImmediate()
    {
        Dictionary<string, object> wf = GetWForm();
        bool needIssueNew = false;
        yield return WWWHelper.WWWPop("/teams/licenserenewal", wf, resp => {
            Hashtable respHash = JSON.JsonDecodeH(resp);
            if (CUtility.TryGetBool(respHash, "success", false))
            {
                Debug.Log("Current license Renewal successfully.");
            }
            else
            {
                string errMessage = CUtility.TryGetString(respHash, "errorText");
                Debug.LogErrorFormat("Renewal license error: {0}", errMessage);
                if (errMessage.Contains("Invalid license"))
                {
                    needIssueNew = true;                    
                }
                else if (errMessage.Contains("Team locked"))
                {
                    URGui.ShowMessageAboutLicenseRevoked();
                }
            }
        }, err => {
            Debug.LogErrorFormat("Renewal license error: {0}", err);
        }, false, true, false);
        if (needIssueNew)
        {
            yield return IssueLicense();
        }
    }
};
