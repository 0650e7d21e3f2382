/*
 * Gives an instance-style front to the static ProfileManager. Every method passes its arguments
 * straight to the ProfileManager member of the same name and returns that result unchanged, so
 * missing keys and wrong types behave exactly as ProfileManager handles them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ProfileSettings
{
    public bool HasSettings(string key)
    {
        return ProfileManager.HasSettings(key);
    }

    public object GetSettingByName(string settingName, Type t)
    {
        return ProfileManager.GetSettingByName(settingName, t);
    }

    public Hashtable GetSettingByNameJSON(string settingName)
    {
        return ProfileManager.GetSettingByNameJSON(settingName);
    }

    public List<string> GetSetting(string settingName, List<string> def)
    {
        return ProfileManager.GetSetting(settingName, def);
    }

    public object GetSettingByNameXML(string settingName, Type t)
    {
        return ProfileManager.GetSettingByNameXML(settingName, t);
    }

    public string GetSetting(string settingName, string def = "")
    {
        return ProfileManager.GetSetting(settingName, def);
    }
}
