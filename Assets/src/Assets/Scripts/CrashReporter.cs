/*
 * AddMessageToErrorQueue calls the hosting web page's unityCrash function; the enable and disable
 * handlers do nothing.
 */
using UnityEngine;

public class CrashReporter : MonoBehaviour {
    void OnEnable()
    {
    }

    void AddMessageToErrorQueue(string msg)
    {
        Application.ExternalCall("unityCrash");
    }

    void OnDisable()
    {
    }
}
