using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProfileManager : MonoBehaviour
{
    public static string CurrentTeamLicense => UGlobalParameters.CurrentUser.InTeam ? UGlobalParameters.CurrentUser.CurrentTeam.License : null; // получает лицензию текущей тимы, если мы вошли в тиму

    static PopSettings userSettings = new PopSettings();
    static PopSettings teamSettings = new PopSettings();

    public static bool IsInited => userSettings == null ? false : userSettings.isInit; // true, если настрйоки запросились и сохранились в userSetings

    public static string currentInfoVersion = "0";

    static StoreManager.RenderQuality[] userRenderQualities = null;


    private static readonly List<string> teamSettingsKeys = new List<string>() { "userWidgetSettings", "renderQualityList", "tariffAlias", "tariffTrial",
"customColorSchemes", "catalog_access_keys", "widgetLimits" };

    private static PopSettings GetCurrentSettings(string settingName) => IsSettingsForTeam(settingName) ? teamSettings : userSettings;

    public static StoreManager.RenderQuality[] UserRenderQualities
    {
        get
        {
            if (HasSettings("renderQualityList") == false)
            {
                return null;
            }
            if (userRenderQualities == null)
            {
                userRenderQualities = StoreManager.Tariff.ToRenderQualities(GetSetting("renderQualityList", ""));
            }
            return userRenderQualities;
        }
    }

    static string UrlGetUser { get { return "/users/getsettings"; } }
    static string UrlGetTeam { get { return "/teams/getsettings"; } }
    static string UrlSetUser { get { return "/users/settings"; } }
    static string UrlSetTeam { get { return "/teams/settings"; } }

    public static event System.Action OnTeamSettingsUpdate;//срабатывает при обновлении team-настроек

    public static bool AllowCreatePIA
    {
        get
        {
            if (HiddenControlPanel.AdministaratorModeEnabled)
            {
                return true;
            }

            if (HasSettings("allowCreatePopIA"))
            {
                return true;
            }

            if (UGlobalParameters.clientConfig == null) return false;
            return UGlobalParameters.clientConfig.allowCreatePopIA;
        }
    }

    /// <summary>Использовать стандартные шейдеры: true, если это есть в настройках (<see cref="HasSettings(string)"/>),
    /// иначе значение из командной строки.</summary>
    public static bool UseStandardShaders
    {
        get
        {
            if (HasSettings("useStandardShaders"))
                return true;

            return CommandLineArguments.Handler.StandardShadersArgument;
        }
    }

    /// <summary> Дополнительная обработка настроек со стороны пользователя </summary>
    public static void InitUserSettings(string[][] settings, string setingsChecksum = "")
    {
        if (userSettings == null) return;
        userSettings.InitSettings(settings, setingsChecksum);
    }

    /// <summary>использует этот код после смены юзера или с тимы на тиму</summary>
    public static void Reset()
    {
        userSettings = new PopSettings();
        teamSettings = new PopSettings();
        userRenderQualities = null;
        DiskUsage.Reset();
        UserSettings.Reset();
    }
    /// <summary>Сброс настроек тимы перед перезагрузкой</summary>
    public static IEnumerator ReInitTeamSettingsFromServer()
    {
        if (UGlobalParameters.CurrentUser.InTeam)
        {
            teamSettings = new PopSettings();
            bool end = false;
            CommonHelper.RunCoroutine(UpdateTeamSettingsIE(() =>
            {
                end = true;
            }));

            while (!end)
            {
                yield return null;
            }
        }
        else
        {
            HiddenControlPanel.Reset();
            yield return null;
        }
    }

    static IEnumerator UpdateTeamSettingsIE(System.Action onFirstUpdateDone)
    {
        int currTeam = UGlobalParameters.CurrentUser.CurrentTeamId;
        bool firstUpdateDonCalled = false;
        while (currTeam == UGlobalParameters.CurrentUser.CurrentTeamId)
        {
            bool fb = false;
            if (firstUpdateDonCalled && teamSettings.HasUnsavedData())
            {
                //Если мы уже инициализировались и есть неотправленные данные, то отправляем свои изменения на сервер и получаем сервер
                yield return SaveTeamSettingsOnServer();
                fb = true;
            }
            if (fb == false)
            {
                yield return WWWHelper.WWWPop(UrlGetTeam, resp =>
                 {
                     System.Collections.Hashtable jsonResp = JSON.JsonDecodeH(resp);
                     if (jsonResp != null)
                     {
                         teamSettings.InitSettings(CUtility.TryGetHash(jsonResp, "data"));
                     }
                 }, error =>
                 {
                 }, false);
            }

            //теперь получаем все настройки, весиджеты и прочее, все, что было сохранено
            HiddenControlPanel.InitWidgetSettings(ProjectsManager.CurrentFlat, !firstUpdateDonCalled);
            if (!firstUpdateDonCalled)
            {
                firstUpdateDonCalled = true;
                onFirstUpdateDone?.Invoke();
            }

            OnTeamSettingsUpdate?.Invoke();
            yield return new WaitForSeconds(5f);
        }
    }

    public static IEnumerator InitUserSettingsIE()
    {
        yield return WWWHelper.WWWPop(UrlGetUser, resp =>
         {
             System.Collections.Hashtable jsonResp = JSON.JsonDecodeH(resp);
             if (jsonResp != null)
             {
                 userSettings.InitSettings(CUtility.TryGetHash(jsonResp, "data"));
                 UserSettings.Reset();
                 URGui.UpdateSettingsValues();
             }
         }, error =>
         {

         }, false);
    }

    public static IEnumerator ChangeTeam(int newTeamId)
    {
        if (TeamObject.CurrentTeamId == newTeamId) yield break;//уже тут

        yield return SaveSettingsOnServer();
        yield return SaveTeamSettingsOnServer();
        UGlobalParameters.Busy = true;
        MultiselectManager.UnselectAll(true, true);
        MultiselectManager.UnselectAll(true, true);
        UndoRedo.Clear();

        //Сохраняем 3D проект и переходим на новую тиму(если это сделали)
        yield return ProjectsManager.SaveCurrentProject();
        yield return UGlobalParameters.CurrentUser.ChangeCurrentTeam(newTeamId);

        //После перехода на новую комманду пере обновляем серверные team-настройки
        yield return ReInitTeamSettingsFromServer();
        StoreManager.UpdateGoods(() =>
        {
            URGui.handler.OnStoreGoodsClose();
            URGui.handler.OnUserBalanceClick();
            DailyAdvice.Enable = StoreManager.Tariff.Inited && StoreManager.Tariff.ShowBanners;
        });

        yield return ProfileManager.DiskUsage.UpdateDiskInfo();
        UGlobalParameters.Busy = false;
    }

    public static bool HasSettings(string settingName) => GetCurrentSettings(settingName)?.HasSetting(settingName) ?? false;

    public static void RemoveSetting(string settingName)
    {
        var profile = GetCurrentSettings(settingName);
        if (profile == null)
            return;

        if (profile.HasSetting(settingName))
            profile.SetSetting(settingName, string.Empty);
    }

    public static string FavoritesLotsIdsSettingName => "favourite_lots_ids";
    public static string RecentlyLotsIdsSettingName => "recently_lots_ids";

    private static bool IsSettingsForTeam(string key)
    {
        if (!UGlobalParameters.CurrentUser.InTeam)
        {
            return false;
        }

        bool isTeamKey = teamSettingsKeys.Contains(key);
        foreach (var element in teamSettingsKeys)
        {
            if (key.StartsWith(element))
                return true;
        }

        return isTeamKey;
    }

    /// <summary>Устарел, либо помечен как обсолютный(absolet). Есть проблемы с null значением.</summary>
    public static object GetSettingByName(string settingName, System.Type t)
    {
        string val = GetSetting(settingName, "");
        if (string.IsNullOrEmpty(val))
        {
            return null;
        }

        val = val.Replace('<', '[').Replace('>', ']').Replace('(', '{').Replace(')', '}').Replace("`", "\"").Replace('=', ':');
        return JSON.JsonDecode(val, t);
    }
    /// <summary>Устарел, либо помечен как обсолютный(absolet). Есть проблемы с null значением.</summary>
    public static System.Collections.Hashtable GetSettingByNameJSON(string settingName)
    {
        string val = GetSetting(settingName, "");
        if (string.IsNullOrEmpty(val))
        {
            return null;
        }

        val = val.Replace('<', '[').Replace('>', ']').Replace('(', '{').Replace(')', '}').Replace("`", "\"").Replace('=', ':');
        return JSON.JsonDecodeH(val);
    }
    public static List<string> GetSetting(string settingName, List<string> def)
    {
        string val = GetSetting(settingName, "");
        if (string.IsNullOrEmpty(val))
        {
            return def;
        }

        List<string> ret = new List<string>();
        ret.AddRange(val.Split(','));
        return ret;
    }
    /// <summary>Устарел, либо помечен как обсолютный(absolet). Есть проблемы с null значением.</summary>
    public static object GetSettingByNameXML(string settingName, System.Type t)
    {
        string val = GetSetting(settingName, "");
        if (string.IsNullOrEmpty(val))
        {
            return null;
        }

        return XmlParser.DeserializeObject(val, t);
    }
    public static string GetSetting(string settingName, string def = "")
    {
        PopSettings settings = GetCurrentSettings(settingName);
        if (settings == null)
        {
            return def;
        }
        return settings.GetSetting(settingName, def);
    }
    public static long GetSetting(string settingName, long def)
    {
        PopSettings settings = GetCurrentSettings(settingName);
        if (settings == null)
        {
            return def;
        }
        string settingValue = settings.GetSetting(settingName, def.ToString());
        long.TryParse(settingValue, out long val);

#if UNITY_EDITOR
        Debug.Log($"<b> <color=#FF00FF> DEBUG: From profile manager you get setting </color></b>" +
            $" (long value): name = {settingName}, default = {def.ToString()}, result = {val}");
#endif
        return val;
    }
    /// <summary>Устарел, либо помечен как обсолютный(absolet). Есть проблемы с null значением.</summary>
    public static void SetSettingByName(string name, object value)
    {
        string val = JSON.JsonEncode(value).Replace('[', '<').Replace(']', '>').Replace('{', '(').Replace('}', ')').Replace("\"", "`").Replace(':', '=');
        SetSetting(name, val);
    }
    /// <summary>Устарел, либо помечен как обсолютный(absolet). Есть проблемы с null значением.</summary>
    public static void SetSettingByNameJSON(string name, System.Collections.Hashtable value)
    {
        string val = JSON.JsonEncodeH(value, true).Replace('[', '<').Replace(']', '>').Replace('{', '(').Replace('}', ')').Replace("\"", "`").Replace(':', '=');
        SetSetting(name, val);
    }

    public static void SetSetting(string settingName, List<string> values)
    {
        if(values == null)
        {
            return;
        }
        string s = string.Join(",", values);
        SetSetting(settingName, s);
    }

    public static void SetSetting(string settingName, string value)
    {
        PopSettings settings = GetCurrentSettings(settingName);
        if(settings == null)
        {
            settings = new PopSettings();
        }
        settings.SetSetting(settingName, value);
    }

    public static void SetSetting(string settingName, long value)
    {
        PopSettings settings = GetCurrentSettings(settingName);
        if (settings == null)
        {
            settings = new PopSettings();
        }

        settings.SetSetting(settingName, value.ToString());

#if UNITY_EDITOR
        Debug.Log($"<b> <color=#FF00FF> DEBUG: From profile manager you set setting </color></b>" +
            $" (long value): name = {settingName}, give value = {value.ToString()} ");
#endif
    }
    /// <summary>Устарел, либо помечен как обсолютный(absolet). Есть проблемы с null значением.</summary>
    public static void SetSettingByNameXML(string name, object value)
    {
        if (value == null)
        {
            return;
        }
        string val = XmlParser.SerializeObject(value);
        SetSetting(name, val);
    }

    private void OnEnable()
    {
        StartCoroutine(AutoSaveSettings());
    }

    IEnumerator AutoSaveSettings()
    {
        while (enabled)
        {
            yield return new WaitForSeconds(20f);
            yield return SaveSettingsOnServer();
        }
    }

    static bool saveInProgress = false;
    public static IEnumerator SaveSettingsOnServer()
    {
        if (saveInProgress)
            yield break;

        saveInProgress = true;
        yield return SaveUserSettingsOnServer();

        saveInProgress = false;
    }

    static IEnumerator SaveUserSettingsOnServer()
    {
        if (userSettings == null || userSettings.isInit == false || userSettings.HasUnsavedData() == false)
        {
            yield break;
        }

        // собирает данные на сохранение
        Dictionary<string, string> settingsForSave = userSettings.CollectUnsaved(true);
        // отправляем закинутые на сохранение данные на сервер
        for (int i = 0; i < 3; i++)
        {
            Hashtable newSettings = null;
            string newChecksum = "";
            yield return SaveSettingsOnServer(UrlSetUser, settingsForSave, userSettings.settingsCheckSum, (Hashtable set, string sum) => { newSettings = set; newChecksum = sum; });
            if (string.IsNullOrEmpty(newChecksum))
                break;

            userSettings.settingsCheckSum = newChecksum;
        }
    }

    static IEnumerator SaveTeamSettingsOnServer()
    {
        if (teamSettings == null || teamSettings.isInit == false || teamSettings.HasUnsavedData() == false)
        {
            yield break;
        }

        var settingsForSave = teamSettings.CollectUnsaved(true);
        Debug.Log("Start save team settings on server");
        for (int i = 0; i < 3; i++)
        {
            Hashtable newSettings = null;
            string newChecksum = "";
            yield return SaveSettingsOnServer(UrlSetTeam, settingsForSave, teamSettings.settingsCheckSum, (Hashtable set, string sum) => { newSettings = set; newChecksum = sum; });
            if (string.IsNullOrEmpty(newChecksum))
                break;

            Debug.Log("Newer settings on server! Reinit!");
            teamSettings.settingsCheckSum = newChecksum;
            teamSettings.InitSettings(newSettings);//в случае командных преференсов мы переинитим настройки
        }
    }
    /// <summary>
    /// Отправляет на сервер настройки и, если какие-то настроки за время предыдущих получились более новые - закачивает их
    /// </summary>
    static IEnumerator SaveSettingsOnServer(string url, Dictionary<string, string> settingsForSave, string lastSaveSettingsHashSystem, Action<Hashtable, string> onHasNewerSettingsOnServer)
    {
        if (string.IsNullOrEmpty(UGlobalParameters.serverUserUrl) || UGlobalParameters.CurrentUser.Id == "0" || settingsForSave == null || settingsForSave.Count <= 0)
        {
            yield break;
        }

        Dictionary<string, object> ss = new Dictionary<string, object>();
        int index = 0;
        foreach (var element in settingsForSave)
        {
            ss.Add(string.Format("name[{0}]", index), element.Key);
            ss.Add(string.Format("value[{0}]", index), element.Value);
            index++;
        }

        if (string.IsNullOrEmpty(lastSaveSettingsHashSystem) == false)
        {
            ss.Add("checksum", lastSaveSettingsHashSystem);
        }
        string errorSave = "";

        Hashtable hResp = null;
        yield return WWWHelper.WWWPop(url, ss, resp =>
        {
            hResp = JSON.JsonDecodeH(resp);
        }, error =>
        {
            errorSave = error;
        }, false, true, false);
        if (hResp != null)
        {
            string errorText = CUtility.TryGetString(hResp, "errorText", "");
            Hashtable hddata = CUtility.TryGetHash(hResp, "data");
            if (hddata != null)
            {
                string sum = CUtility.TryGetString(hddata, "unitySettingsChecksum", "");
                if (errorText.Contains("Invalid checksum"))
                {
                    Hashtable newSettings = CUtility.TryGetHash(hddata, "unitySettings");
                    onHasNewerSettingsOnServer(newSettings, sum);
                    yield break;
                }
            }
        }
        settingsForSave.Clear();
    }

    public static string StoreId => GetSetting("StoreId", "");

    public static class DiskUsage
    {
        public static long FreeDiskSpace { get; private set; }

        public static long UsedDiskSpace { get; private set; }

        public static long TotalDiskSpace { get; private set; }

        /// <summary> в процентах и как бы наоборот </summary>
        public static float FreeDiskSpacePercent => Mathf.Clamp(FreeDiskSpace, 0, TotalDiskSpace) / (float)TotalDiskSpace * 100;
        public static bool Inited => inited;
        public static bool Processing { get; private set; }

        private static bool inited = false, isError = false;
        private static bool addNotisAboutLowDiskSpase = true;

        public static void Init(string resp)
        {
            Hashtable result = JSON.JsonDecodeH(resp);

            if (!CUtility.TryGetBool(result, "success", false))
            {
                isError = true;
                inited = false;
                Processing = CUtility.TryGetString(result, "errorText", "").Equals("Disk in process");
                return;
            }

            Processing = false;

            var data = CUtility.TryGetValue(resp, "data", false);

            if (data == null)
            {
                return;
            }

            if (data is bool)
            {
                inited = false;
                return;
            }
            var hData = data as Hashtable;
            if (hData == null)
            {
                return;
            }

            TotalDiskSpace = CUtility.TryGetLong(hData, "quota_limit", 0);
            UsedDiskSpace = CUtility.TryGetLong(hData, "quota_usage", 0);
            FreeDiskSpace = TotalDiskSpace - UsedDiskSpace;
            if (FreeDiskSpace <= 0)
                FreeDiskSpace = 0;

            if (ProjectsManager.CurrentProjectSceneLoaded && FreeDiskSpacePercent < 15)
            {
                if (addNotisAboutLowDiskSpase)
                    URGui.handler.ShowDiskSpaceModal(FreeDiskSpacePercent);
                addNotisAboutLowDiskSpase = false;
            }
            inited = true;
        }
        public static void Reset()
        {
            inited = false;
            addNotisAboutLowDiskSpase = true;
            FreeDiskSpace = 0;
            TotalDiskSpace = 0;
        }

        public static IEnumerator UpdateDiskInfo()
        {
            string url = UGlobalParameters.CurrentUser.InTeam ? "/teams/diskusage/" : "/users/diskusage/";

            yield return WWWHelper.WWWPop(url, resp => { Init(resp); }, error => { Reset(); });
        }
    }
}
