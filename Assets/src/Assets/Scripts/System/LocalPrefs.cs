/*
 * Stores key-value preferences in an in-memory Hashtable persisted as JSON to a prefs file under
 * ApplicationPaths.DataPath. Every getter and setter first calls CheckForInit. On first use it
 * picks the file name, migrates a file from the older Application.dataPath location, loads it, and
 * starts a coroutine that saves every ten seconds. SaveToFile writes only when the MD5 of the
 * encoded JSON differs from the last successful write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class LocalPrefs
{
    private static bool firstEntry = true;
    private static bool inited = false;
    private static Hashtable prefs = null;
    private static string prefsPath = null;
    private static string lastSaveHash = "";

    /// <summary>
    /// Temp folder for textures, built from the temp path, the company name, the product name
    /// without spaces, then PrefsTextures; it is created during initialisation.
    /// </summary>
    public static string TexturesPath => Path.Combine(Path.GetTempPath(), Application.companyName, ProductName, "PrefsTextures");
    /// <summary>
    /// True when no prefs file existed at initialisation; false once a file was found, even if
    /// reading it failed.
    /// </summary>
    public static bool FirstEntry
    {
        get
        {
            CheckForInit();
            return firstEntry;
        }
    }

    /// <summary>
    /// Exits at once if started before initialisation; otherwise it saves every ten seconds for as
    /// long as the coroutine runs.
    /// </summary>
    private static IEnumerator CheckForSave()
    {
        if (!inited)
            yield break;
        while (true)
        {
            yield return new WaitForSeconds(10.0f);
            SaveToFile();
        }
    }

    private static void SaveToFile()
    {
        string prefsJson = JSON.JsonEncodeH(prefs, true);
        string md5Hash = CEncrypt.Md5Sum(prefsJson);
        // lastSaveHash starts empty, so the first save always writes. It is updated only after a
        // successful write, so a failed write is retried on the next tick.
        if (lastSaveHash.Equals(md5Hash))
            return;
        try
        {
            File.WriteAllText(prefsPath, prefsJson);
            lastSaveHash = md5Hash;
        }
        catch (Exception e)
        {
            Debug.LogErrorFormat("Save prefs to file error: {0}", e.Message);
        }
    }

    public static void DeleteAll()
    {
        // Replaces the whole table without initialising and writes it immediately.
        prefs = new Hashtable();
        SaveToFile();
    }

    public static void DeleteKey(string key)
    {
        CheckForInit();
        prefs.Remove(key);
    }

    public static float GetFloat(string key, float defaultValue = 0.0f)
    {
        CheckForInit();
        return CUtility.TryGetFloat(prefs, key, defaultValue);
    }

    public static int GetInt(string key, int defaultValue = 0)
    {
        CheckForInit();
        return CUtility.TryGetInt(prefs, key, defaultValue);
    }

    public static string GetString(string key, string defaultValue = "")
    {
        CheckForInit();
        return CUtility.TryGetString(prefs, key, defaultValue);
    }

    public static Hashtable GetHash(string key)
    {
        CheckForInit();
        return CUtility.TryGetHash(prefs, key);
    }

    /// <summary>
    /// Lists are stored as a comma-joined string. An item containing a comma therefore reads back
    /// as several items, and an empty list saved as "" reads back as defaultValue.
    /// </summary>
    public static List<string> GetList(string key, List<string> defaultValue = null)
    {
        string strValue = GetString(key);
        if (string.IsNullOrEmpty(strValue))
        {
            return defaultValue;
        }
        else
        {
            List<string> res = new List<string>();
            res.AddRange(strValue.Split(','));
            return res;
        }
    }

    public static bool HasKey(string key)
    {
        CheckForInit();
        return prefs.ContainsKey(key);
    }

    public static void Save()
    {
        SaveToFile();
    }

    public static void SetFloat(string key, float value)
    {
        CheckForInit();
        CUtility.TrySetValue(prefs, key, value);
    }

    public static void SetInt(string key, int value)
    {
        CheckForInit();
        CUtility.TrySetValue(prefs, key, value);
    }

    public static void SetString(string key, string value)
    {
        CheckForInit();
        CUtility.TrySetValue(prefs, key, value);
    }

    public static void SetHash(string key, Hashtable value)
    {
        CheckForInit();
        CUtility.TrySetValue(prefs, key, value);
    }

    public static void SetList(string key, List<string> values)
    {
        // A null list leaves any stored value unchanged.
        if (values == null)
            return;
        string strValue = string.Join(",", values);
        SetString(key, strValue);
    }

    public static string ProductName => Application.productName.Replace(" ", "");

    /// <summary>
    /// The next access reloads from disk. lastSaveHash is kept, so an unchanged reload is not
    /// rewritten.
    /// </summary>
    public static void Reset()
    {
        inited = false;
        prefs = null;
    }

    /// <summary>
    /// The command line is scanned on every call, before the inited check; any argument containing
    /// -usetestserver adds a _dev suffix to the file name.
    /// </summary>
    private static void CheckForInit()
    {
        bool isForTestServer = false;
        string[] cmdL = Environment.CommandLine.Split(' ');
        foreach (string arg in cmdL)
        {
            if (arg.Contains("-usetestserver"))
            {
                isForTestServer = true;
                break;
            }
        }

        if (inited)
            return;
        {
            string prefsPathOld = Path.Combine(Application.dataPath, "prefs" + (isForTestServer ? "_dev" : "") + ".dat");
            prefsPath = Path.Combine(ApplicationPaths.DataPath, "prefs" + (isForTestServer ? "_dev" : "") + ".dat");
            try
            {
                // An old file is copied only if the new one is absent, and is then deleted either
                // way; errors are logged and loading continues.
                if (File.Exists(prefsPathOld))
                {
                    if (!File.Exists(prefsPath))
                        File.Copy(prefsPathOld, prefsPath);
                    File.Delete(prefsPathOld);
                }
            }
            catch (System.Exception e)
            {
                Debug.Log("Then try move pefs.dat file from: " + prefsPathOld + " to " + prefsPath + ", ex: " + e.Message);
            }
            Debug.Log("Set prefs path: " + prefsPath);
            try
            {
                string direcoryPath = Path.GetDirectoryName(prefsPath);
                if (!Directory.Exists(direcoryPath))
                {
                    Directory.CreateDirectory(direcoryPath);
                }
                if (!Directory.Exists(TexturesPath))
                {
                    Directory.CreateDirectory(TexturesPath);
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Create directore for prefs error: {0}", e.Message);
            }

            Debug.LogFormat("Try load prefs from {0}", prefsPath);
            if (File.Exists(prefsPath))
            {
                try
                {
                    // A read or parse error leaves an empty table, which the next save then writes
                    // over the file.
                    prefs = JSON.JsonDecodeH(File.ReadAllText(prefsPath));
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("Read prefs error: {0}", e.Message);
                    prefs = new Hashtable();
                }
                firstEntry = false;
            }
            else
            {
                prefs = new Hashtable();
                firstEntry = true;
            }
            inited = true;
            // Started after inited is set, so CheckForSave does not exit at once.
            CommonHelper.RunCoroutine(CheckForSave());
        }
    }
}
