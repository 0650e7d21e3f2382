using UnityEngine;

public class RIBManager : MonoBehaviour
{
    // Wouldn't make a sense, but this file helps to do not forget about  "Run In Background" functionality,
    // and everything will be fine in editor if you will not forget to disable it after  
    public const int defaultRIBPrefsValue = 1; // 1==true, 0==false

    private bool prevVal = true;

    void Start()
    {
        // If this differs from the first computed state, the first Update applies the new value.
        prevVal = Application.runInBackground;
    }

    private void Update()
    {
        // Run in background while any of these activities is in progress.
        bool newVal = !GLobalUI.enableGlobalUI ||
                      ProgressBarManager.Showed ||
                      UGlobalParameters.EnableAnimationRing ||
                      ProjectsManager.AnyProjectSaveInProgress ||
                      GLobalUI.PointerOnHTMLInterface;
        // runInBackground is written only on a change, so a value set elsewhere is not overwritten
        // every frame.
        if (prevVal != newVal)
        {
            prevVal = newVal;
            if (!newVal)
            {
                // A stored 0 means run in background. The default 1 pauses in the background.
                Application.runInBackground = LocalPrefs.GetInt("pauseInBackground", defaultRIBPrefsValue) == 0;
                Debug.LogWarning($"Return runInBackground to {Application.runInBackground}");
            }
            else
            {
                Application.runInBackground = true;
                Debug.LogWarning($"Set runInBackground to {Application.runInBackground}");
            }
        }
    }
}
