using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The words of the application's interface in the user's language. They come from the server's
/// translation files, upload/i18n/unity3d_{lang}.xml: elements with a "key" attribute whose text is the word.
/// A word that is not there is shown as its key.
/// </summary>
public static class LanguageManager
{
    const string DefaultLanguage = "en";

    static Dictionary<string, string> words = new Dictionary<string, string>();

    /// <summary>Called after the words of another language are loaded.</summary>
    public static Action OnLanguageChange;

    /// <summary>Words of a language are loaded.</summary>
    public static bool initilized { get; private set; }

    /// <summary>Language of the loaded words.</summary>
    public static string CurrentLanguage { get; private set; } = DefaultLanguage;

    /// <summary>Languages the application is translated to (from the server; English and Russian until asked).</summary>
    public static List<string> AvailiableAppLanguages { get; private set; } = new List<string> { "en", "ru" };

    static string LanguagesUrl { get { return WWWHelper.ServerApi + "/upload/i18n/languages.json"; } }

    static string WordsUrl(string lang) { return WWWHelper.ServerApi + "/upload/i18n/unity3d_" + lang + ".xml"; }

    public static string GetTranslateWord(string key, string defaultValue = null)
    {
        // A null or empty key returns defaultValue, or the key itself when no default is given.
        if (string.IsNullOrEmpty(key))
            return defaultValue ?? key;
        // A key that is not in the loaded words also falls back to defaultValue, else to the key,
        // so untranslated text shows its key.
        return words.TryGetValue(key, out string word) ? word : (defaultValue ?? key);
    }

    public static bool HasTranslate(string key)
    {
        return !string.IsNullOrEmpty(key) && words.ContainsKey(key);
    }

    /// <summary>Asks the server which languages the application is translated to (a JSON list of codes).</summary>
    public static IEnumerator GetAvailiableLanguages()
    {
        using (UnityWebRequest www = UnityWebRequest.Get(LanguagesUrl))
        {
            yield return www.SendWebRequest();
            // If the request fails, the previous list, English and Russian at first, is kept.
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarningFormat("LanguageManager: can't get the languages list: {0}", www.error);
                yield break;
            }
            ArrayList list = JSON.JsonDecodeA(www.downloadHandler.text);
            // An unparsable or empty answer also keeps the previous list.
            if (list == null || list.Count == 0)
                yield break;
            List<string> langs = new List<string>();
            // Nulls and repeated codes are dropped, and the server's order is kept.
            foreach (object l in list)
                if (l != null && !langs.Contains(l.ToString()))
                    langs.Add(l.ToString());
            AvailiableAppLanguages = langs;
        }
    }

    /// <summary>The language of the system when the application is translated to it, else English.</summary>
    public static string GetAvailiableApplicationLanguageByCurrentSystemLanguage()
    {
        string system = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        if (AvailiableAppLanguages.Contains(system))
            return system;
        // An empty list also gives English. Otherwise the first listed language is used when
        // English is not among them.
        return AvailiableAppLanguages.Contains(DefaultLanguage) || AvailiableAppLanguages.Count == 0 ? DefaultLanguage : AvailiableAppLanguages[0];
    }

    /// <summary>Loads the words of a language from the server.</summary>
    public static IEnumerator ChangeLanguage(string lang)
    {
        if (string.IsNullOrEmpty(lang))
            lang = DefaultLanguage;
        yield return Load(WordsUrl(lang), lang);
    }

    /// <summary>Loads the words from the translation file at the url (the language is the file's, unity3d_{lang}.xml).</summary>
    public static IEnumerator LoadLanguageUnity(string url)
    {
        // The query string is removed before the name is taken. For example,
        // ".../unity3d_de.xml?t=1" gives "unity3d_de", so the language is "de". Any other file
        // name keeps the current language.
        string name = System.IO.Path.GetFileNameWithoutExtension(url.Split('?')[0]);
        yield return Load(url, name.StartsWith("unity3d_") ? name.Substring("unity3d_".Length) : CurrentLanguage);
    }

    static IEnumerator Load(string url, string lang)
    {
        using (UnityWebRequest www = UnityWebRequest.Get(url))
        {
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogErrorFormat("LanguageManager: can't load words from {0}: {1}", url, www.error);
                // After a failure the old words and CurrentLanguage stay and OnLanguageChange is
                // not raised. initilized is still set, so code waiting for it can go on.
                initilized = true; // keys stand for the words
                yield break;
            }
            Dictionary<string, string> loaded = ParseWords(www.downloadHandler.text);
            if (loaded == null)
            {
                Debug.LogErrorFormat("LanguageManager: {0} is not a translation file", url);
                initilized = true;
                yield break;
            }
            // The words are replaced as a whole, not merged, so keys missing from the new file
            // show as keys.
            words = loaded;
            CurrentLanguage = lang;
            initilized = true;
            OnLanguageChange?.Invoke();
        }
    }

    static Dictionary<string, string> ParseWords(string xml)
    {
        XmlDocument doc = new XmlDocument();
        try
        {
            doc.LoadXml(xml);
        }
        catch (XmlException)
        {
            // Only XML parse errors count as "not a translation file". Other exceptions propagate.
            return null;
        }
        Dictionary<string, string> result = new Dictionary<string, string>();
        // Elements at any depth are read. A repeated key keeps the last element's text, and
        // InnerText includes the text of child elements.
        foreach (XmlElement e in doc.GetElementsByTagName("*"))
        {
            string key = e.GetAttribute("key");
            if (!string.IsNullOrEmpty(key))
                result[key] = e.InnerText;
        }
        return result;
    }

    /// <summary>Forgets the words (ProjectsViewer.ResetAllManagers, before the scene loads).</summary>
    public static void Reset()
    {
        words = new Dictionary<string, string>();
        initilized = false;
        CurrentLanguage = DefaultLanguage;
        // Reset also drops every subscriber, so listeners such as UITTranslationsManager must
        // subscribe again after it.
        OnLanguageChange = null;
    }
}
