/*
 * Keeps a dictionary of named string settings. Each entry tracks its current value, the value it
 * was loaded with, and an unsaved flag. One of the InitSettings overloads fills the store. After
 * that, SetSetting marks entries unsaved, and CollectUnsaved gathers those values and clears the
 * flags. Reads and writes before the first successful initialisation return the default or are
 * ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PopSettings {
    public bool isInit;

    public Dictionary<string, SettingItem> settings = new Dictionary<string, SettingItem>();

    public string settingsCheckSum = "";

    public void InitSettings(Hashtable inSettings)
    {
        if (inSettings == null)
            return;
        // isInit is false while loading. A null input returns early and leaves the previous state
        // untouched.
        isInit = false;
        // If the input holds a nested "unitySettings" table, that table supplies the values and
        // the outer table supplies the checksum. Otherwise the whole input is treated as the
        // settings, and the checksum keeps its previous value.
        Hashtable settingsTable = CUtility.TryGetHash(inSettings, "unitySettings");
        if (settingsTable != null)
        {
            settingsCheckSum = CUtility.TryGetString(inSettings, "unitySettingsChecksum", "");
        }
        else
        {
            settingsTable = inSettings;
        }
        foreach(string key in settingsTable.Keys)
        {
            string value = settingsTable[key].ToString();
            // Keys that already exist are replaced by fresh entries, which drops any unsaved edits
            // to them.
            if(settings.ContainsKey(key))
            {
                settings[key] = new SettingItem()
                {
                    key = key,
                    currentValue = value,
                    initValue = value,
                    unSaved = false
                };
            }
            else
            {
                settings.Add(key, new SettingItem()
                {
                    key = key,
                    currentValue = value,
                    initValue = value,
                    unSaved = false
                });
            }
        }
        isInit = true;
    }

    public void InitSettings(string[][] inSettings, string setingsChecksum = "")
    {
        if (inSettings == null)
            return;
        isInit = false;
        for (int i = 0; i < inSettings.Length; i++)
        {
            // Each row is read as [0] key and [1] value. Dictionary.Add throws ArgumentException
            // for a key that is already present, including one from an earlier load.
            string key = inSettings[i][0];
            string value = inSettings[i][1];
            settings.Add(key, new SettingItem()
            {
                key = key,
                currentValue = value,
                initValue = value,
                unSaved = false
            });
        }
        // The checksum is always replaced, and becomes empty when no checksum argument is passed.
        settingsCheckSum = setingsChecksum;
        isInit = true;
    }

    public bool HasUnsavedData()
    {
        if (settings == null)
            return false;
        foreach(KeyValuePair<string, SettingItem> item in settings)
        {
            if (item.Value.unSaved)
                return true;
        }
        return false;
    }

    public Dictionary<string, string> CollectUnsaved(bool markAsSaved = true)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        if (settings == null)
            return result;
        foreach (KeyValuePair<string, SettingItem> item in settings)
        {
            if (item.Value.unSaved)
            {
                result.Add(item.Key, item.Value.currentValue);
            }
            // With markAsSaved true, every entry is cleared, not just the collected ones. Passing
            // false returns the pending values without changing any flags.
            if (markAsSaved)
                item.Value.SetSaved();
        }
        return result;
    }

    public bool HasSetting(string key)
    {
        if (!isInit || settings == null)
            return false;
        return settings.ContainsKey(key);
    }

    public void SetSetting(string key, string value)
    {
        if (!isInit || settings == null)
            return;

        if (settings.ContainsKey(key))
        {
            SettingItem item = settings[key];
            item.currentValue = value;
            item.unSaved = true;
            // SettingItem is a class, so this assignment stores the same object that was just
            // modified.
            settings[key] = item;
        }
        else
        {
            // A new key has no loaded value, so initValue is empty and the entry counts as
            // unsaved.
            settings.Add(key, new SettingItem()
            {
                key = key,
                currentValue = value,
                initValue = "",
                unSaved = true
            });
        }
    }

    public string GetSetting(string key, string def = "")
    {
        if (!isInit || settings == null)
            return def;
        // A key that is missing, or any read made before initialisation, yields def.
        if (settings.ContainsKey(key))
            return settings[key].currentValue;
        return def;
    }

    public class SettingItem
    {
        public string key;
        public string currentValue;
        public string initValue;

        public bool unSaved;

        /// <summary>
        /// Only the flag is cleared. initValue stays at the value from the last load.
        /// </summary>
        public void SetSaved()
        {
            unSaved = false;
        }
    }
}
