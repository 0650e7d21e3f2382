/*
 * Checks server replies for success. Typed responses are judged by their success flag, and JSON
 * text is first decoded to a Hashtable. Hashtables are read through their "success", "errorText"
 * and "data" keys. The Hashtable overloads also return the error text and can show a translated
 * hint for a permissions error.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Анализатор ошибок с сервера
/// </summary>
public class ServerErrorAnalizer : MonoBehaviour
{
    public static bool AnalizeResponse(ServerResponceBase resp)
    {
        return AnalizeResponse(resp, true);
    }

    public static bool AnalizeResponse(ServerResponceBase resp, bool showError)
    {
        // Default rect is a 20x20 square centred on the screen.
        return AnalizeResponse(resp, new Rect(Screen.width * .5f - 10, Screen.height * .5f - 10, 20, 20), showError);
    }

    public static bool AnalizeResponse(ServerResponceBase resp, Rect rect, bool showError)
    {
        // A null reply counts as failure.
        if (resp == null) return false;
        if (resp.success) return true;
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Анализирует ответ с сервера и в случае ошибки выдает подсказку
    /// </summary>   
    public static bool AnalizeResponse(string resp, bool showHint = false)
    {
        return AnalizeResponse(JSON.JsonDecodeH(resp), showHint);
    }

    public static bool AnalizeResponse(string resp, out string errorText, bool showHint = false)
    {
        return AnalizeResponse(JSON.JsonDecodeH(resp), out errorText, showHint);
    }

    /// <summary>
    /// Анализирует ответ с сервера и в случае ошибки выдает подсказку
    /// </summary>   
    public static bool AnalizeResponse(Hashtable resp, bool showHint = false)
    {
        string _errorText;
        return AnalizeResponse(resp, out _errorText, showHint);        
    }

    public static bool AnalizeResponse(Hashtable resp, out string errorText, bool showHint = false)
    {
        errorText = "";
        if (resp == null) return false;
        // Anything but a true "success" value is a failure, and the reply's errorText is then
        // handed back.
        if (CUtility.TryGetBool(resp, "success", false)) return true;
        else
        {
            errorText = CUtility.TryGetString(resp, "errorText", "");
            // The hint appears only for the exact text "Permissions denied".
            if (showHint && errorText == "Permissions denied") UITHintManager.ShowHintFromTranslation("team permissions denied");
            return false;
        }
    }

    public static bool AnalizeResponse(Hashtable hResp, out Hashtable hData, out string errorText, bool showHint = false)
    {
        hData = null;

        if (hResp == null)
        {
            errorText = "JSON from responce is null.";
            return false;
        }

        hData = CUtility.TryGetHash(hResp, "data");

        errorText = CUtility.TryGetString(hResp, "errorText", "");
		// Fails with "Data is null." only when both data and errorText are missing; with "success"
		// true, a reply holding neither returns false, while one with errorText but no data goes
		// on to return true with hData null.
		if(hData == null && string.IsNullOrEmpty(errorText))
		{
            errorText = "Data is null.";
            return false;
		}

        if (showHint && errorText == "Permissions denied") UITHintManager.ShowHintFromTranslation("permissions denied");

        // The result follows only the success flag, so the data and error checks above do not
        // affect it once they pass.
        return CUtility.TryGetBool(hResp, "success", false);
    }
}
