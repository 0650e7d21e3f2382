/*
 * Opens an editor with one line per language (en, ru, de) for a Hashtable of translations. The
 * static Init works on the instance registered in Awake. If a session is already open, Init closes
 * it first so its callback still fires. BuildUI then creates the lines from the sourceLine
 * template. OnClose gathers the texts, removes the lines, calls the callback once and hides the
 * root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class TranslateSetupUI : MonoBehaviour
{
    public GameObject uiRoot;
    public GameObject sourceLine;
    
    private static TranslateSetupUI handler;

    /// <summary>
    /// Cleared after each call, so a callback runs at most once per session.
    /// </summary>
    private static Action<Hashtable> callbackOnClose;
    private Hashtable i18nData;
    private List<InputField> ifTranslates;
    string[] langs = new string[]{"en","ru","de"};

    private void Awake()
    {
        handler = this;
    }

    private void BuildUI()
    {
        ifTranslates = new List<InputField>();
        if(i18nData == null)
        {
            i18nData = new Hashtable();
        }
        for(int i = 0; i < langs.Length; i++)
        {
            var ob = FUtilities.InctanceUIElement(sourceLine);
            var ifl = ob.GetComponentInChildren<InputField>();
            // A language missing from the data starts with an empty field.
            ifl.text = CUtility.TryGetValue(i18nData, langs[i], string.Empty).ToString();
            ob.SendMessage("SetTextWithName", new KeyValuePair<string,string>("Caption", langs[i]), SendMessageOptions.DontRequireReceiver);
            ifTranslates.Add(ifl);
        }
    }

    public void OnClose()
    {
        // A new table is filled, so the one passed to Init is not changed; languages left empty
        // are not stored.
        i18nData = new Hashtable();

        for (int i = 0; i < ifTranslates.Count; i++)
        {
            if (!string.IsNullOrEmpty(ifTranslates[i].text))
            {
                i18nData.Add(langs[i], ifTranslates[i].text);
            }
            // Each input sits inside its created line, so the parent object is destroyed to remove
            // the whole line.
            Destroy(ifTranslates[i].transform.parent.gameObject);
        }

        ifTranslates.Clear();
        
        callbackOnClose?.Invoke(i18nData);
        callbackOnClose = null;

        uiRoot.SetActive(false);
    }

    public static void Init(Hashtable data, Action<Hashtable> callback)
    {
        if (handler == null)
            return;

        if (handler.uiRoot.activeSelf)
        {
            handler.OnClose();
        }

        handler.i18nData = data;
        callbackOnClose = callback;
        
        handler.uiRoot.SetActive(true);

        handler.BuildUI();
    }

}
