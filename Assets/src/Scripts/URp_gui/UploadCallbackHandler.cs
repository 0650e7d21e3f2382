using UnityEngine;

// Receives the answers of the web page to the uploads that the app asks for with Application.ExternalCall
// (the page calls back by SendMessage to this object).
public class UploadCallbackHandler : MonoBehaviour
{
    // upload address of the social network's wall, answered to "getWallUploadServer"
    public static string wallUploadServerUrl = string.Empty;

    public void SetWallUploadServer(string url)
    {
        Debug.Log("Wall upload server: " + url);
        // When the page passes null, the address is stored as empty instead.
        wallUploadServerUrl = url ?? string.Empty;
    }
}
