/*
 * Holds the settings panel's values and pushes them to the app through a polling coroutine. The
 * constructor starts SyncDataWithOldAPI, which first loads each property from UserSettings,
 * LocalPrefs or GraphicSetting. It then checks every 0.2 s for properties the UI has changed and
 * forwards each change to URGui. UI code only assigns properties; nothing is applied until the
 * next poll.
 */
using System;
using System.Collections;
using UnityEngine;

public class AppSettings
{
    public enum CameraControlType
    {
        mouse = 0,
        trackPad
    }
    

    public AppSettings()
    {
        CommonHelper.RunCoroutine(SyncDataWithOldAPI());
    }

    public CameraControlType CamControlType { get; set; }
    public bool ShowArrows { get; set; }
    public float CurrentQuality{ get; set; }
    public bool AntiAliasing { get; set; }
    public bool ObjectsEdges { get; set; }
    public bool AutoStopApp { get; set; }
    public bool CameraMovingOptimization { get; set; }
    public bool UseLocalCache { get; set; }
    public string CacheSize { get; set; }
    public Action onClearCache;


    /// <summary>
    /// Each local snapshot holds the last value applied, so a change is forwarded once. For
    /// example, setting ShowArrows to true calls SetupShowNaviArrows(true) on the next tick and
    /// never again until it changes. Prefs defaults: pauseInBackground and 3dmoveOptimize are on
    /// (1), anti-aliasing and useLocalCache are off (0). The loop never exits.
    /// </summary>
    IEnumerator SyncDataWithOldAPI()
    {

        var showArrows = ShowArrows = UserSettings.ShowNaviArrows;
        var objectsEdges = ObjectsEdges = UserSettings.showObjectEdges;
        // At load the stored anti-aliasing flag is also written into GraphicSetting.antiAliasing.
        var antiAliasing = GraphicSetting.antiAliasing = AntiAliasing = LocalPrefs.GetInt("unityantiAliasing", 0) == 1;
        var autoStopApp = AutoStopApp = LocalPrefs.GetInt("pauseInBackground", 1) == 1;
        var cameraMovingOptimization = CameraMovingOptimization = (LocalPrefs.GetInt("3dmoveOptimize", 1) == 1);
        var useLocalCache = UseLocalCache = LocalPrefs.GetInt("useLocalCache", 0) == 1;
        var currentQuality = CurrentQuality = GraphicSetting.unityQualityLevel;
        while (true)
        {
            yield return new WaitForSeconds(0.2f);
            if (showArrows != ShowArrows)
            {
                showArrows = ShowArrows;
                URGui.handler.SetupShowNaviArrows(ShowArrows);
            }

           
            if (currentQuality != CurrentQuality)
            {
                currentQuality = CurrentQuality;
                URGui.handler.SetupQuality(CurrentQuality);
            }





            if (antiAliasing != AntiAliasing)
            {
                antiAliasing = AntiAliasing;
                URGui.handler.SetupAA(AntiAliasing);
            }

            if (objectsEdges != ObjectsEdges)
            {
                // Object edges go straight into the handler's field instead of through a Setup
                // method.
                objectsEdges = URGui.handler.showObjectEdges = ObjectsEdges;
            }

            if (autoStopApp != AutoStopApp)
            {
                autoStopApp = AutoStopApp;
                URGui.handler.SetupPaiseInBackground(AutoStopApp);
            }

            if (cameraMovingOptimization != CameraMovingOptimization)
            {
                cameraMovingOptimization = CameraMovingOptimization;
                URGui.handler.SetupMotionOptimization(CameraMovingOptimization);
            }

            if (useLocalCache != UseLocalCache)
            {
                useLocalCache = UseLocalCache;
                URGui.OnUseLocalCache(UseLocalCache);
            }
        }
    }
}
