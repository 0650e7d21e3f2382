/*
 * A static facade over one Hashtable that is stored in the profile under "userSettings". Every
 * getter first calls GetValues, which loads the table lazily, and then reads its key with a
 * fallback default. Every setter loads the table, writes the key, and saves the whole table back
 * through SaveValues. Reset drops the cached table, so the next access reloads it from
 * ProfileManager.
 */
using System.Collections;
using UnityEngine;

public static class UserSettings
{
    /// <summary>
    /// The table is shared by all properties and stays null until the first access, or again after
    /// Reset.
    /// </summary>
    static Hashtable settings;

    public static bool fovSeen
    {
        get
        {
            GetValues();
            return CUtility.TryGetBool(settings, "fovSeen", true);
        }
        set
        {
            GetValues();
            CUtility.TrySetValue(settings, "fovSeen", value);
            SaveValues();
        }
    }

    public static bool drawDailyAdvices
    {
        get
        {
            GetValues();
            return CUtility.TryGetBool(settings, "drawDailyAdvices", true);
        }
        set
        {
            GetValues();
            CUtility.TrySetValue(settings, "drawDailyAdvices", value);
            SaveValues();
        }
    }

    public static bool ShowNaviArrows
    {
        get
        {
            GetValues();
            // The stored key is "showNaviArrows" while the property is ShowNaviArrows. Hashtable
            // keys are case-sensitive, so renaming a key string would orphan values already saved
            // under the old one.
            return CUtility.TryGetBool(settings, "showNaviArrows", false);
        }
        set
        {
            GetValues();
            CUtility.TrySetValue(settings, "showNaviArrows", value);
            SaveValues();
        }
    }

    public static bool showObjectEdges
    {
        get
        {
            GetValues();
            return CUtility.TryGetBool(settings, "showObjectEdges", true);
        }
        set
        {
            GetValues();
            CUtility.TrySetValue(settings, "showObjectEdges", value);
            SaveValues();
        }
    }

    public static bool HideImportModelInfo
    {
        get
        {
            GetValues();
            return CUtility.TryGetBool(settings, "hideImportModelInfo", false);
        }
        set
        {
            GetValues();
            CUtility.TrySetValue(settings, "hideImportModelInfo", value);
            SaveValues();
        }
    }

    public static bool hideRenderInfo
    {
        get
        {
            GetValues();
            return CUtility.TryGetBool(settings, "hideRenderInfo", false);
        }
        set
        {
            GetValues();
            CUtility.TrySetValue(settings, "hideRenderInfo", value);
            SaveValues();
        }
    }

    public static bool hideVRInfo
    {
        get
        {
            GetValues();
            return CUtility.TryGetBool(settings, "hideVRInfo", false);
        }
        set
        {
            GetValues();
            CUtility.TrySetValue(settings, "hideVRInfo", value);
            SaveValues();
        }
    }

    public static bool showFiltersBal
    {
        get
        {
            GetValues();
            return CUtility.TryGetBool(settings, "showFiltersBal", false);
        }
        set
        {
            GetValues();
            CUtility.TrySetValue(settings, "showFiltersBal", value);
            SaveValues();
        }
    }

    public static bool showGrid
    {
        get
        {
            GetValues();
            return CUtility.TryGetBool(settings, "showGrid", true);
        }
        set
        {
            GetValues();
            CUtility.TrySetValue(settings, "showGrid", value);
            SaveValues();
        }
    }

    public static bool walkerCollidy
    {
        get
        {
            GetValues();
            return CUtility.TryGetBool(settings, "walkerCollidy", false);
        }
        set
        {
            GetValues();
            CUtility.TrySetValue(settings, "walkerCollidy", value);
            SaveValues();
        }
    }

    public static int iconsSize
    {
        get
        {
            GetValues();
            // The value is read as a float and truncated, so a stored 2.7 comes back as 2. The
            // default is 2.
            return (int)CUtility.TryGetFloat(settings, "iconsSize", 2);
        }
        set
        {
            GetValues();
            CUtility.TrySetValue(settings, "iconsSize", value);
            SaveValues();
        }
    }

    public static string sizeText
    {
        get
        {
            GetValues();
            // The value is returned via ToString, so a number stored here comes back as text. The
            // default "06" keeps its leading zero.
            return CUtility.TryGetValue(settings, "sizeText", "26").ToString();
        }
        set
        {
            GetValues();
            CUtility.TrySetValue(settings, "sizeText", value);
            SaveValues();
        }
    }

    public static string currentBGPresetIndex
    {
        get
        {
            GetValues();
            return CUtility.TryGetValue(settings, "currentBGPresetIndex", "0").ToString();
        }
        set
        {
            GetValues();
            CUtility.TrySetValue(settings, "currentBGPresetIndex", value);
            SaveValues();
        }
    }

    public static string currentLotIconSize
    {
        get
        {
            GetValues();
            return CUtility.TryGetValue(settings, "currentLotIconSize", "06").ToString();
        }
        set
        {
            GetValues();
            CUtility.TrySetValue(settings, "currentLotIconSize", value);
            SaveValues();
        }
    }

    public static Color interfaceColor
    {
        get
        {
            GetValues();

            Hashtable colorInfos = CUtility.TryGetValue(settings, "interfaceColor", null) as Hashtable;
            // The default is a light grey of 0.87 on each channel. If the stored table lacks a
            // channel, that channel alone falls back to 0.87.
            Color result = new Color(0.87f, 0.87f, 0.87f);
            if (colorInfos != null)
            {
                // Alpha is not read back, so the Color constructor sets it to 1 whatever alpha was
                // stored.
                result = new Color(
                    CUtility.TryGetFloat(colorInfos, "r", 0.87f),
                    CUtility.TryGetFloat(colorInfos, "g", 0.87f),
                    CUtility.TryGetFloat(colorInfos, "b", 0.87f));
            }
            return result;
        }
        set
        {
            GetValues();
            Hashtable hash = new Hashtable();
            hash.Add("r", value.r);
            hash.Add("g", value.g);
            hash.Add("b", value.b);
            // Alpha is written to the nested table, but the getter above ignores it.
            hash.Add("a", value.a);
            CUtility.TrySetValue(settings, "interfaceColor", hash);
            SaveValues();
        }
    }

    public static float downFloorAlpha
    {
        get
        {
            GetValues();
            return CUtility.TryGetFloat(settings, "downFloorAlpha", 1f);
        }
        set
        {
            GetValues();
            CUtility.TrySetValue(settings, "downFloorAlpha", value);
            SaveValues();
        }
    }

    public static int mouseMode
    {
        get
        {
            GetValues();
            // If the key is absent, 3 is returned.
            return CUtility.TryGetInt(settings, "mouseMode", 3);
        }
        set
        {
            GetValues();
            CUtility.TrySetValue(settings, "mouseMode", value);
            SaveValues();
        }
    }

    public static System.Collections.Generic.List<Color> savedColors
    {
        get
        {
            // Each read builds a new list. Changing the returned list persists nothing until the
            // list is assigned back through the setter.
            System.Collections.Generic.List<Color> result = new System.Collections.Generic.List<Color>();
            GetValues();
            Hashtable hash = CUtility.TryGetValue(settings, "savedColors", null) as Hashtable;
            if (hash == null)
                return result;
            // The stored shape is { "colors": [ {r,g,b}, ... ] }. A missing or empty array gives
            // an empty list, and any missing channel reads as 1.
            ArrayList array = CUtility.TryGetArray(hash, "colors");
            if (array == null || array.Count == 0)
                return result;
            for (int i = 0; i < array.Count; i++)
            {
                Hashtable colorData = array[i] as Hashtable;
                result.Add(new Color(
                    CUtility.TryGetFloat(colorData, "r", 1f),
                    CUtility.TryGetFloat(colorData, "g", 1f),
                    CUtility.TryGetFloat(colorData, "b", 1f)));
            }
            return result;
        }
        set
        {
            GetValues();
            Hashtable hash = new Hashtable();
            ArrayList array = new ArrayList();
            // A null list is saved as an empty "colors" array. Alpha is never stored, so colors
            // always read back opaque.
            if (value != null)
            {
                for (int i = 0; i < value.Count; i++)
                {
                    Hashtable colorData = new Hashtable();
                    colorData.Add("r", value[i].r);
                    colorData.Add("g", value[i].g);
                    colorData.Add("b", value[i].b);
                    array.Add(colorData);
                }
            }
            hash.Add("colors", array);
            CUtility.TrySetValue(settings, "savedColors", hash);
            SaveValues();
        }
    }

    static void GetValues()
    {
        if (settings == null)
        {
            // The table loads once. If the profile has nothing stored, an empty table is used, so
            // every getter returns its default, and nothing is written until a setter runs.
            settings = ProfileManager.GetSettingByNameJSON("userSettings");
            if (settings == null)
                settings = new Hashtable();
        }
    }

    static void SaveValues()
    {
        // The whole table is written every time, not just the key that changed.
        if (settings != null)
            ProfileManager.SetSettingByNameJSON("userSettings", settings);
    }

    public static void Reset()
    {
        if (settings != null)
        {
            // Cleared values are not saved. The next property access reloads whatever the profile
            // currently holds.
            settings.Clear();
            settings = null;
        }
    }
}
