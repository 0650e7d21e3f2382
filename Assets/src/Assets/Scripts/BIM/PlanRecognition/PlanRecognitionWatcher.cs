/*
 * Polls a server for plan-recognition results on the current floor and, when a result arrives,
 * marks the floor ready and can rebuild the floor from it after asking the user. StartWatch ticks
 * every five seconds and queries only while the floor's status option reads "sent".
 * CheckRecognitionStatus sends the request, CheckResponse checks each layer of the reply, and
 * CreateProjectFromSubstrate closes open editors, clears the floor and builds walls from the plan
 * data. The status option is shared state: HasUnusedRecognize reads it, SetupRecognitionStatus
 * writes it, and both push it to the AI button. The last plan config built is kept in a static
 * field for gizmo drawing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class PlanRecognitionWatcher : MonoBehaviour
{
#region API

    public const string floorPlanRecognitionStatusOption = "plan_recognition_status";

    /// <summary>
    /// Last plan config returned by the importer, read by OnDrawGizmos; it is overwritten on every
    /// creation attempt, with null when import fails.
    /// </summary>
    private static VisioPlanConfig DI_plan;

    public static IEnumerator StartWatch()
    {
        // Never ends by itself; the coroutine runs until whoever started it stops it.
        while (true)
        {
            yield return new WaitForSeconds(5f);

            if (ProjectsManager.CurrentFlat != null)
            {
                // Besides deciding whether to query, HasUnusedRecognize refreshes the AI button
                // status on every tick.
                if (HasUnusedRecognize(ProjectsManager.CurrentFlat.currentFloor))
                {
                    yield return CheckRecognitionStatus(ProjectsManager.CurrentFlat.currentFloor);
                }
            }
        }
    }

    public static IEnumerator CheckRecognitionStatus(Floor floor, bool shouldAsk = false)
    {
        // The id is read before the request so that, after the wait, a floor whose id has changed
        // in the meantime is treated as stale and its reply dropped.
        int saveFloor = floor.id;
        string url = WWWHelper.ServerApi + "/projects/getPlanRecognition/";
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("id", floor.myFlat.MyProject.ProjectId);
        data.Add("floorId", floor.id);

        UnityWebRequest www = WWWHelper.GetUWR(url, data);
        yield return www.SendWebRequest();
        
        if (floor == null || saveFloor != floor.id)
        {
            yield break;
        }

        yield return CheckResponse(floor, www, shouldAsk);
    }

    static IEnumerator CheckResponse(Floor floor, UnityWebRequest www, bool shouldAsk)
    {
        // Each check below logs and stops without touching the status, so the floor stays "sent"
        // and the watcher asks again on its next tick.
        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogErrorFormat("On request to {0} error is {1}", www.url, www.error);
            yield break;
        }
        Hashtable resp = JSON.JsonDecodeH(www.downloadHandler.text);
        if (resp == null)
        {
            Debug.LogWarning("getPlanRecognition: resp is NULL!");
            yield break;
        }
        bool success = (bool) CUtility.TryGetValue(resp, "success", false);
        if (!success)
        {
            Debug.LogWarning("getPlanRecognition: resp is false!");
            yield break;
        }
        Hashtable hData = CUtility.TryGetHash(resp, "data");
        if (hData == null)
        {
            Debug.LogWarning("getPlanRecognition: data is null!");
            yield break;
        }
        Hashtable hPlan = CUtility.TryGetHash(hData, "planrecognition");
        if (hPlan == null)
        {
            Debug.LogWarning("getPlanRecognition: plan data is null!");
            yield break;
        }
        // The status leaves "sent" before the user is asked, so polling stops even if the user
        // declines.
        SetupRecognitionStatus(floor, "ready_to_use");
        if (shouldAsk)
        {
            bool wait = true;
            bool allow = false;
            // Only the second callback sets allow; either callback ends the wait loop below.
            ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("planrecognition title",
                "planrecognition ready",
                "confirm", "33_cancel",
                () => { wait = false; }, () =>
                {
                    wait = false;
                    allow = true;
                }, true);
            // Yields one frame at a time until one of the balloon callbacks runs.
            while (wait)
            {
                yield return null;
            }
            if (allow)
            {
                SubstrateControl.handler.CloseUI();
                // The plan table is encoded back to a JSON string because the creation coroutine
                // takes the plan as text.
                yield return CreateProjectFromSubstrate(floor, JSON.JsonEncodeH(hPlan, true));
                // Runs once the creation coroutine has returned, including when it stopped early
                // because the importer gave no plan config.
                SetupRecognitionStatus(floor, "applied");
            }
        }
    }

    /// <summary>
    /// Keeps the stored floor option and the AI button showing the same status.
    /// </summary>
    public static void SetupRecognitionStatus(Floor floor, string status)
    {
        floor.SetOption(floorPlanRecognitionStatusOption, status);
        SubstrateControl.SetAIButtonStatus(status);
    }

    /// <summary>
    /// Only the first open editor in the else-if chain is closed, with a frame waited after it; the
    /// window, paints list, undo/redo list, selection and 3D view are then handled one by one.
    /// </summary>
    static IEnumerator PrepareForCreateProject()
    {
        if (ShapesUI.isActive && (ShapesUI.handler != null))
        {
            ShapesUI.handler.ExitFromEditor();
            yield return null;
        }

        else if (WECommonGUI.isActive && (WECommonGUI.handler != null))
        {
            WECommonGUI.handler.ExitFromEditor();
            yield return null;
        }       

        else if (WallsPlanUI.isActive && (WallsPlanUI.handler != null))
        {
            WallsPlanUI.handler.ExitFromMode();
            yield return null;
        }

        else if (UITObjImporter.IsActive)
        {
            UITMain.HideImportModelUI();
            yield return null;
        }       

        if(ActiveWindowController.currentActiveWindow != null)
        {
            ActiveWindowController.currentActiveWindow.CloseThisWindow();
        }

        if (PaintsListUI.IsActive)
        {
            PaintsListUI.CloseStatic();
            yield return null;
        }

        if (HiddenControlPanel.handler != null)
        {
            HiddenControlPanel.handler.HideURList();
        }

        MultiselectManager.Unselect();
        if (URGui.in3D)
        {
            yield return URGui.handler.GoTo2D();
        }
    }

    /// <summary>
    /// Downloads plan data from a task URL for the flat's current floor; a failed request or an
    /// empty body ends without any change.
    /// </summary>
    public static IEnumerator CreateProjectFromSubstrateTaskUrl(Flat flat, string url)
    {
        UnityWebRequest wr = UnityWebRequest.Get(url);
        yield return wr.SendWebRequest();
        string _res = wr.downloadHandler.text;
        if (wr.result != UnityWebRequest.Result.Success || string.IsNullOrEmpty(_res))
        {
            yield break;
        }
        yield return CreateProjectFromSubstrate(flat.currentFloor, _res);
    }

    public static IEnumerator CreateProjectFromSubstrate(Floor floor, string _res)
    {
        yield return PrepareForCreateProject();

        // Busy stays set for the whole rebuild; both exit paths below clear it and resume the
        // point scale watch.
        UGlobalParameters.Busy = true;
        // The floor is emptied before import so the new plan does not overlap old objects.
        floor.DestroyAll(false);
        yield return null;

        yield return CameraControlFunctions.CenterCamera();

        SimplePoint.StopWatchScale(0.1f);

        VisioPlanConfig planConf = null;
        // The importer places the plan at the substrate's left-bottom corner and scale, and
        // returns its config through the callback into planConf.
        yield return SDImporter.CreateFlatFromDataString(_res, (VisioPlanConfig vp) => { planConf = vp; },
            floor.substrate.TransformLeftBottomCorner, floor.substrate.TransformScale, true);
        DI_plan = planConf;
        if (planConf == null)
        {
            UGlobalParameters.Busy = false;
            SimplePoint.ResumeWatchScale();
            Debug.LogError("Create flat from data error!");
            yield break;
        }

        yield return WallsPresets.CreateFlatFromVisio(floor, planConf);
        Debug.Log("Create flat done!");
        UGlobalParameters.Busy = false;
        SimplePoint.ResumeWatchScale();
    }

    static bool HasUnusedRecognize(Floor floor)
    {
        if (floor == null)
        {
            return false;
        }

        // A floor without the option reads as "none"; only the exact value "sent" counts as a
        // pending result.
        string status = floor.GetOption(floorPlanRecognitionStatusOption, "none");
        SubstrateControl.SetAIButtonStatus(status);
        if (status != "sent")
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The plan field is static, so any instance in the scene draws the last imported plan.
    /// </summary>
    void OnDrawGizmos()
    {
        if (DI_plan != null)
        {
            DI_plan.DrawPlan(Vector3.zero);
        }
    }

#endregion   
}
