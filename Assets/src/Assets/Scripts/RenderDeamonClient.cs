/*
 * Shows a payment confirmation balloon with translated yes and no labels. The shorter overload
 * supplies a translated default caption and forwards to the full one.
 */
using UnityEngine;
using System;
using System.Collections;
using Newtonsoft.Json.Linq;

public class RenderDeamonClient : MonoBehaviour
{
    public delegate void AfterExportAction(Hashtable attr);

    #region Buisness Model
    public static void ShowPaymentBaloon(string _text, Action _yes, Action _no)
    {
        ShowPaymentBaloon(LanguageManager.GetTranslateWord("confirm payment"), _text, _yes, _no);
    }

    public static void ShowPaymentBaloon(string _caption, string _text, Action _yes, Action _no = null)
    {
        ConfirmBaloonGUI.handler.CreateConfirmationBaloon(_caption,
            _text, LanguageManager.GetTranslateWord("217_yes") , LanguageManager.GetTranslateWord("218_no"), _no, _yes);
    }
    #endregion
}
