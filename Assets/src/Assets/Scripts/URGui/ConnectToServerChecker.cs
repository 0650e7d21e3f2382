/*
 * Polls connectivity while enabled. An HTTP check against the app server comes first; if it fails,
 * a ping to a configured host separates a server failure from an internet failure. A failure is
 * reported only when it occurs on two rounds in a row. The result goes to the global status text
 * and to the static Connected flag. Polling ends for good once StatusManager.Enabled is true.
 */
using System.Collections;
using UnityEngine;

public class ConnectToServerChecker : MonoBehaviour
{
    private void OnEnable()
    {
        StartCoroutine(CheckConnection());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    public enum ConnectionStatus
    {
        Ok = 1,
        ServerFail = 2,
        InternetFail = 3
    }

    private ConnectionStatus Status { get; set; }

    public static bool Connected { get; private set; }

    private IEnumerator CheckConnection()
    {
        var errorCount = 0;
        while (enabled)
        {
            if (StatusManager.Enabled)
                yield break;

            // Reset every round, so the server check always runs.
            Status = ConnectionStatus.ServerFail;

            if (Status != ConnectionStatus.Ok)
                yield return CheckTelromexConnection(res => Status = res ? ConnectionStatus.Ok : ConnectionStatus.ServerFail);

            // A successful ping keeps ServerFail; a failed ping turns it into InternetFail.
            if (Status == ConnectionStatus.ServerFail)
                yield return CheckHostConnection(CommandLineArguments.Handler.InternetCheckHost, res => Status = res ? Status : ConnectionStatus.InternetFail);

            // The first failure waits 4 s and retries silently. The second failure in a row
            // (errorCount 2) is reported, and the count is reset.
            if (Status != ConnectionStatus.Ok && ++errorCount < 2)
            {
                yield return new WaitForSeconds(4);
                continue;
            }

            errorCount = 0;

            GLobalUI.ConnectToServerStatus = Status == ConnectionStatus.Ok
                ? ""
                : Status == ConnectionStatus.ServerFail
                    ? LanguageManager.GetTranslateWord("no server connection")
                    : LanguageManager.GetTranslateWord("no internet connection");

            if (Status == ConnectionStatus.Ok)
            {
                SetConnectedValue(true);
                yield return new WaitForSeconds(4);
            }
            else
            {
                // No wait after a reported failure, so the next round starts at once.
                SetConnectedValue(false);
            }
        }
    }

    private static void SetConnectedValue(bool connected)
    {
        Connected = connected;
        URGui.DisplayLostConnection(!connected);
    }

    /// <summary>
    /// Counts as reachable only if the ping has finished within one second.
    /// </summary>
    private IEnumerator CheckHostConnection(string ipAddress, System.Action<bool> callback)
    {
        var p = new Ping(ipAddress);
        yield return new WaitForSeconds(1);
        callback?.Invoke(p.isDone);
        p.DestroyPing();
        yield return null;
    }

    /// <summary>
    /// Succeeds only on HTTP status 200 from the server's check_connect endpoint.
    /// </summary>
    private IEnumerator CheckTelromexConnection(System.Action<bool> callback)
    {
        var www = UnityEngine.Networking.UnityWebRequest.Get("https://" + WWWHelper.urlServer + "/check_connect");
        yield return www.SendWebRequest();

        callback?.Invoke(www.responseCode == 200);
        yield return null;
    }
}
