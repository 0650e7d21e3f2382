using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Puts the translation of translate_key into the text on its object (uGUI Text or TextMeshPro),
// again when the language changes; Translated is raised after each translation.
public class TextTranslationSetter : MonoBehaviour
{
    public string translate_key = string.Empty;
    public bool toUpperCase = false;

    public event Action Translated;

    private bool subscribed = false;

    void Start()
    {
        if (!string.IsNullOrEmpty(translate_key))
            GetTranslation();
    }

    void OnEnable()
    {
        // The handler is added only once. Only OnDestroy removes it, so a disabled object is still
        // retranslated on language change.
        if (!subscribed)
        {
            LanguageManager.OnLanguageChange += GetTranslation;
            subscribed = true;
        }
    }

    void OnDestroy()
    {
        if (subscribed)
        {
            LanguageManager.OnLanguageChange -= GetTranslation;
            subscribed = false;
        }
    }

    public void SetTranslation(string key)
    {
        translate_key = key;
        GetTranslation();
    }

    public void GetTranslation()
    {
        // Unity's destroyed-object check: a language change that arrives after destruction does
        // nothing here.
        if (this == null || string.IsNullOrEmpty(translate_key))
            return;
        string text = LanguageManager.GetTranslateWord(translate_key);
        if (toUpperCase && text != null)
            text = text.ToUpper();

        // Both text kinds are set when both exist. The null case is left to the components.
        Text uiText = GetComponent<Text>();
        if (uiText != null)
            uiText.text = text;
        TMP_Text tmpText = GetComponent<TMP_Text>();
        if (tmpText != null)
            tmpText.text = text;

        Translated?.Invoke();
    }
}
