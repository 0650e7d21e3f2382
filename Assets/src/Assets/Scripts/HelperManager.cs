/*
 * Opens web helpers through UIAPI.ShowWebAssistant, choosing which one to show by matching an
 * interface alias against the client config string.
 */
using UnityEngine;

public class HelperManager : MonoBehaviour
{
    public static HelperManager handler;

    void Awake()
    {
        handler = this;

    }

    public static void CheckOpenHelper(string _alias)
    {
        if (string.IsNullOrEmpty(UGlobalParameters.clientConfig.interfaceHelperKeys))
            return;

        // Entries have the form helper:keys and are separated by ';'. The match is a substring
        // test on the keys, and only the first matching entry opens; for example, "a:plan,room"
        // with "room" opens "a".
        foreach (string v in UGlobalParameters.clientConfig.interfaceHelperKeys.Split(';'))
        {
            string[] ed = v.Split(':');
            if(ed.Length >= 2 && ed[1].Contains(_alias))
            {
                ShowHelperByAlias(ed[0]);
                break;
            }
        }
    }

    public static void ShowHelperByAlias(string _alias)
    {
        UIAPI.ShowWebAssistant(_alias, false);
    }

    public void ShowHellper()
    {
        UIAPI.ShowWebAssistant("", true);
    }
}
