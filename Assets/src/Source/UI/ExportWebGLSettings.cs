/*
 * Controls a panel for exporting the current project as a WebGL walkthrough and previewing the
 * result. While the panel is enabled it follows project changes and switches the hidden control
 * panel to the WalkLite page. Export requests are sent through the store's pay-product flow.
 * Server data loaded by CreateFromHT decides whether a preview link exists or can be built.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ExportWebGLSettings : MonoBehaviour
{
    public Toggle normalizeIndoorLight;
    public Toggle disableLodsForExport;

    public RenderTaskStatus taskStatus;
    public string resultLink = "";

    private Flat currentFlat;

    private void OnCurrentProjectChange(Project project)
    {
        currentFlat = project?.Flat;
    }

    private void OnEnable()
    {
        ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange, true);
        // Global UI stays off until the page switch reports completion.
        GLobalUI.enableGlobalUI = false;
        HiddenControlPanel.SwitchToPage(currentFlat, HiddenControlPanel.GUIWidgetPage.WalkLite, () => {
            GLobalUI.enableGlobalUI = true;
        });
    }
    private void OnDisable()
    {
        ProjectsManager.UnSubscribeOnCurrentProjectChange(OnCurrentProjectChange);
        HiddenControlPanel.OnStopGUIWidgetPage();
    }
    public void CreateFromHT(Hashtable data)
    {
        if (data != null)
        {
            // Either key spelling is accepted; if data has neither key, the earlier taskStatus is
            // kept, and a missing value becomes -1 before the cast.
            if (data.ContainsKey("task_status"))
            {
                taskStatus = (RenderTaskStatus)CUtility.TryGetInt(data, "task_status", -1);
            }
            else if (data.ContainsKey("taskStatus"))
            {
                taskStatus = (RenderTaskStatus)CUtility.TryGetInt(data, "taskStatus", -1);
            }
            resultLink = CUtility.TryGetString(data, "original", "");
        }
        else
        {
            // Null data resets the status but leaves resultLink unchanged.
            taskStatus = RenderTaskStatus.None;
        }
    }
    public void StartPreview()
    {
        if (string.IsNullOrEmpty(resultLink))
        {
            if (taskStatus == RenderTaskStatus.Complete)
            {
                // Without a server link, a completed task still gets a link built from the user's
                // domain, user id and project id, with a timestamp query added.
                int domain = UGlobalParameters.CurrentUser.APITelromex.Domain == APITelromex.RootDomain ? 1 : 30;
                resultLink = string.Format("https://files.planner.example/upload/userdata/{0}/{1}/projects/{2}/poplight/flat.json?{3}", domain, UGlobalParameters.CurrentUser.Id, UGlobalParameters.ProjectId, PostUtility.TimeStamp);
                Debug.Log("Hasnt result link from server, but task complete, try build link: " + resultLink);
            }
            else
            {
                UITHintManager.ShowHintFromTranslation("not ready");
                return;
            }
        }
        else
        {
            Debug.Log("Has result link from server: " + resultLink);
        }
        string popiaPreview = UGlobalParameters.clientConfig.popiaPreviewLink;
        // An empty configured template falls back to a built-in one; its {0} receives the result
        // link.
        if (string.IsNullOrEmpty(popiaPreview))
        {
            popiaPreview = "https://planner.example/pia/preview/?flat={0}";
        }
        URGui.OpenURLAddLangWOAuthStatic(string.Format(popiaPreview, resultLink));
    }

    public void StartExport()
    {
        GLobalUI.enableGlobalUI = false;
        CommonHelper.RunCoroutine(StartExportIE(false, normalizeIndoorLight.isOn, disableLodsForExport.isOn), () => {
            GLobalUI.enableGlobalUI = true;
        });
        return;
    }

    public void StartExportBakery()
    {
        GLobalUI.enableGlobalUI = false;
        CommonHelper.RunCoroutine(StartExportIE(true, normalizeIndoorLight.isOn, disableLodsForExport.isOn), () => {
            GLobalUI.enableGlobalUI = true;
        });
        return;
    }
    IEnumerator StartExportIE(bool useBakery = false, bool normalizeIndoorLight = false, bool disableLods = false)
    {
        Dictionary<string, object> postObj = new Dictionary<string, object>();
        string prodParams = "addLightToDarkRooms";
        // The fixed flags end with a space, so appended flags are separated by two spaces when no
        // extra text is supplied.
        string additionalImportParams = " -useExrLightmap -convertAllPngToJpg " + 
                                        (HiddenControlPanel.handler != null && HiddenControlPanel.handler.additionalImportParams != null && !string.IsNullOrEmpty(HiddenControlPanel.handler.additionalImportParams.text) ? HiddenControlPanel.handler.additionalImportParams.text : "");
        if (useBakery)
        {
            additionalImportParams += " -LightmapperBakery";
        }
        if (normalizeIndoorLight)
        {
            additionalImportParams += " -NormalizeIndoorLight";
        }
        if (disableLods)
        {
            // Options are joined with ';' after the fixed addLightToDarkRooms option.
            prodParams += ";DisableLods";
        }
        if(!string.IsNullOrEmpty(additionalImportParams))
        {
            // Example with bakery and disabled LODs:
            // addLightToDarkRooms;DisableLods;additionalImportParams= -useExrLightmap
            // -convertAllPngToJpg  -LightmapperBakery.
            prodParams += ";" + string.Format("additionalImportParams={0}", additionalImportParams);
        }
        // Options go into a JSON-shaped string by concatenation, with no escaping of quotes in the
        // extra text.
        postObj.Add("data", "{\"data\":\"" + prodParams + "\"}");
        // With no walk product, nothing is sent; the RunCoroutine callback turns global UI back
        // on.
        if(StoreManager.widgetWalk != null)
        {
            string text = LanguageManager.GetTranslateWord("pop light cost");
            string productTitle = string.Format(LanguageManager.GetTranslateWord("goods cost count"), 1, StoreManager.widgetWalk.caption);
            yield return WWWHelper.CheckSavePayProduct(StoreManager.widgetWalk.id, "exportprojectwebgl", 1.ToString(), postObj, text, productTitle, OnTaskCompleted, OnTaskFailedLFCB, 0, 2, false);
            GLobalUI.enableGlobalUI = true;
        }
        yield break;
    }

    static void OnTaskFailedLFCB(string err)
    {
        return;
    }

    void OnTaskCompleted(string response)
    {
        UITHintManager.ShowHintFromTranslation("Task sent to render");
    }

    public void ShowPaintsList()
    {
        // FindObjectsOfTypeAll also returns inactive objects, so a hidden panel can be found and
        // switched on; the first match is used.
        PaintsListUI[] uis = Resources.FindObjectsOfTypeAll<PaintsListUI>();
        if (uis == null || uis.Length == 0)
        {
            UITHintManager.ShowHintFromTranslation("not ready");
            return;
        }
        uis[0].gameObject.SetActive(true);
    }
}
