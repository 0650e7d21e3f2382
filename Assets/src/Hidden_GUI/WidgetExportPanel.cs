using System;
using System.Collections;
using UnityEngine;

// The export panel of the widget: open or not, and the 2D plan it makes (a preview, or a plan saved to the server).
public class WidgetExportPanel : MonoBehaviour
{
    public static WidgetExportPanel handler;

    public static bool IsOpened => handler != null && handler.gameObject.activeInHierarchy;

    void Awake()
    {
        handler = this;
    }

    // Makes the plan of the floor (the current one) by ScreenShotManager; with save the plan is sent to the server
    // and the callback gets the server's answer, else it gets null and the plan is in POPGui.handler.exp_pla.
    // A saved SVG plan is the floor's SVG, sent as the plan export sends it (SimpleExportGUI.CreateSavePlan).
    public static void GetPreviewPlan(Floor floor, Action<Hashtable> callback, bool save, float width, float height, float padding, bool usePNG, bool useSVG)
    {
        CommonHelper.RunCoroutine(GetPreviewPlanIE(floor, callback, save, width, height, padding, usePNG, useSVG));
    }

    static IEnumerator GetPreviewPlanIE(Floor floor, Action<Hashtable> callback, bool save, float width, float height, float padding, bool usePNG, bool useSVG)
    {
        if (save && useSVG && floor != null)
        {
            string resp = null;
            yield return SimpleExportGUI.CreateSavePlan(floor, StoreManager.widgetPlan ?? StoreManager.planGood, width, height, padding, usePNG, true,
                CameraControl.GetBoundsOfFloor(floor), r => resp = r);
            callback?.Invoke(JSON.JsonDecodeH(resp));
            yield break;
        }
        if (ScreenShotManager.handler == null || floor == null)
        {
            callback?.Invoke(null);
            yield break;
        }
        if (ProjectsManager.CurrentFlat != null && ProjectsManager.CurrentFlat.currentFloor != floor)
            Debug.LogWarningFormat("Plan of floor {0} asked, the current floor is made", floor.id);

        bool enableSave = ScreenShotManager.EnableSavePlan;
        ScreenShotManager.EnableSavePlan = save;
        ProgressBarItem pi = new ProgressBarItem();
        ProgressBarManager.ShowProgressBar(pi);
        yield return ScreenShotManager.handler.Create2DPlan(pi, width, height, padding, usePNG);
        ProgressBarManager.HideProgressBar();
        ScreenShotManager.EnableSavePlan = enableSave;

        callback?.Invoke(save && !string.IsNullOrEmpty(pi.result) ? JSON.JsonDecodeH(pi.result) : null);
    }
}
