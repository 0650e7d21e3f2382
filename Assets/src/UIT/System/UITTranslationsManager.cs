/*
 * Keeps labels showing translated text. Each bound label is stored with its key and case flags,
 * set at once, and rewritten from LanguageManager whenever OnLanguageChange fires. Init lazily
 * creates the registry and subscribes once; Reset clears the registry and unsubscribes, and the
 * next BindLabel then starts over.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public static class UITTranslationsManager
{
    struct keyStruct
    {
        public string key;
        public bool upper;
        public bool lower;
    }
    static Dictionary<Label, keyStruct> labels;
    static bool inited;

    static void Init()
    {
        if (inited)
            return;
        labels = new Dictionary<Label, keyStruct>();
        LanguageManager.OnLanguageChange += OnChangeLanguage;
        inited = true;
    }

    public static void BindLabel(this Label _l, string _key, bool _upper = false, bool _lower = false)
    {
        if (!inited)
            Init();
        // Null labels are ignored, and a label that is already bound keeps its first key and
        // flags, because a second bind with another key does nothing.
        if (_l != null && !labels.ContainsKey(_l))
        {
            keyStruct _kStruct = new keyStruct
            {
                key = _key,
                upper = _upper,
                lower = _lower
            };
            labels.Add(_l, _kStruct);
            SetLabel(_l, _kStruct);
        }
    }

    public static void UnBindLabel(this Label _l)
    {
        if (!inited)
            return;
        labels.Remove(_l);
    }

    public static void Reset()
    {
        labels = new Dictionary<Label, keyStruct>();
        LanguageManager.OnLanguageChange -= OnChangeLanguage;
        inited = false;
    }

    static void OnChangeLanguage()
    {
        if (!inited)
            return;
        foreach (var _l in labels.Keys)
        {
            SetLabel(_l, labels[_l]);
        }
    }

    static void SetLabel(Label l, keyStruct _key)
    {
        l.text = LanguageManager.GetTranslateWord(_key.key);
        // Upper is applied before lower, so a label with both flags set ends up lowercase.
        if (_key.upper)
            l.text = l.text.ToUpper();
        if (_key.lower)
            l.text = l.text.ToLower();
    }
}
