/*
 * Reads the application's absolute URL. When it contains the open command for the current protocol
 * and the user is not authorized, the payload after "open?" is stored under the projectOpen
 * preference and a logout is triggered; otherwise only diagnostics are logged.
 */
using UnityEngine;

public class DeepLink : MonoBehaviour 
{
    public static string AbsoluteURL { get; private set; } = string.Empty;
    public static string protocol
    {
        get
        {
            if (WWWHelper.IsPelmerel)
                return "pelmerel";
            else
                return "telromex";
        }
    }

    void OnAbsoluteURLUpdate()
    {
        AbsoluteURL = Application.absoluteURL ?? string.Empty;
        Debug.Log($"OnAbsoluteURLUpdate {AbsoluteURL}");
        if (AbsoluteURL.Contains($"{protocol}:open") && !UGlobalParameters.CurrentUser.Authorized)
        {
            // For protocol:open?abc the split gives [protocol, open?abc] and data becomes abc. Any
            // further colon in the URL cuts data at that colon.
            var parts = AbsoluteURL.Split(':');
            Debug.Log($"OnAbsoluteURLUpdate {parts.Length} count by split :");
            if (parts.Length > 1)
            {
                Debug.Log($"OnAbsoluteURLUpdate {parts[1]}");
                if (parts[1].Contains("open"))
                {
                    var data = parts[1].Replace("open?", "");
                    Debug.Log($"SetString(\"projectOpen\", {data})");
                    if (!string.IsNullOrEmpty(data))
                    {
                        LocalPrefs.SetString("projectOpen", data);
                        ProjectsViewer.LogoutNow();
                    }
                }
            }
        }
        else
        {
            Debug.Log($"OnAbsoluteURLUpdate AbsoluteURL.Contains(\"{protocol}:open\") = {AbsoluteURL.Contains($"{protocol}:open")}\nUser authorized = {UGlobalParameters.CurrentUser.Authorized}");
        }
    }
}
