/*
 * Base behaviour for a render-task widget in the right screen area. Awake registers it with the
 * area controller. Each enable subscribes to project events, clears the selection and hides the
 * other windows in that area. CreateFromHT fills preview, original and task status from a
 * hashtable, then refreshes the status text, the preview image and the button states. Restart,
 * stop and delete are sent as HiddenControlPanel requests, with stop and delete asking for
 * confirmation first. On success, restart and stop trigger a status check, while delete clears the
 * widget.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using TMPro;
using System.Collections.Generic;

public class WidgetCommonElement : MonoBehaviour, IScreenAreaWindow {
    public Image previewImage;
    public Image statusBg;
    public Texture noPrev;
    public TextMeshProUGUI status;
    public GameObject topObject;

    public Button restartButton;
    public Button stopButton;
    public Button downloadButton;
    public Button deleteButton;

    public string preview = "";
    public string original = "";

    /// <summary>
    /// alias is sent with DeleteWidget, and action with the restart and cancel requests.
    /// </summary>
    public string alias = "";
    public string action = "";
    public RenderTaskStatus taskStatus = RenderTaskStatus.None;
    private float id = 0f;

    private ProjectEventsSubscriber flatSubscriber;
    
    /// <summary>
    /// Both are null until the first OnEnable creates the subscriber.
    /// </summary>
    protected Flat currentFlat => flatSubscriber?.CurrentFlat;
    
    protected Project currentProject => flatSubscriber?.CurrentProject;

    private void Awake() {
        UITMain.RightScreenAreaController.RegistryWindow(this);
    }
    
    public virtual void OnEnable() {
        // The subscriber is created once and reused, so each enable and disable subscribes and
        // unsubscribes the same instance.
        if (flatSubscriber == null) {
            flatSubscriber = new ProjectEventsSubscriber(
                OnCurrentProjectChange,
                OnSwitchFloor,
                null,
                null,
                null,
                OnProjectViewModeChange);
        }
        flatSubscriber.Subscribe();
        
        MultiselectManager.UnselectAll(true, true);
        // Opening this widget leaves it as the only visible window registered with the right
        // screen area.
        UITMain.RightScreenAreaController.HideAllEcept(this);
    }
    
    public virtual void OnDisable() {
        flatSubscriber.Unsubscribe();
    }
    
    /// <summary>
    /// Empty hooks for subclasses, wired to the subscriber created in OnEnable.
    /// </summary>
    protected virtual void OnCurrentProjectChange(Project project) { }
    
    protected virtual void OnSwitchFloor(Floor floor) { }

    protected virtual void OnProjectViewModeChange(ProjectViewMode mode) { }

    /// <summary>
    /// Static, so the flag is shared by every widget. Each assignment shows a hint with the
    /// translated on or off word in upper case.
    /// </summary>
    static bool showPreview_local = true;
    public static bool showPreview {
        get {
            return showPreview_local;
        }
        set {
            showPreview_local = value;
            if(value) {
                UITHintManager.ShowHint(string.Format(LanguageManager.GetTranslateWord("preview mode"), LanguageManager.GetTranslateWord("on").ToUpper()));
            } else {
                UITHintManager.ShowHint(string.Format(LanguageManager.GetTranslateWord("preview mode"), LanguageManager.GetTranslateWord("off").ToUpper()));
            }
        }
    }

    public  void OnUseNewInterface(bool _use) {
        topObject.SetActive(_use);        
    }

    public void UpdatePreview() {
        CommonHelper.RunCoroutine(UpdatePreviewIE());
    }

    IEnumerator UpdatePreviewIE() {
        // Returns without loading when the image is missing. An empty preview shows the noPrev
        // texture instead.
        if(previewImage == null) {
            yield break;
        }
        if(string.IsNullOrEmpty(preview)) {
            FUtilities.SetTextureToImage(previewImage, noPrev as Texture2D);
            yield break;
        }
        // The texture loads asynchronously, and the image is updated only inside the callback.
        yield return LoadManager.LoadGUITexture(preview, (Texture t) => {
            FUtilities.SetTextureToImage(previewImage, t as Texture2D);
        });
    }

    public void CreateFromHT(Hashtable _t) {
        Init(_t);
    }

    void Init(Hashtable data) {
        if(data != null) {
            original = CUtility.TryGetString(data, "original", null);
            preview = CUtility.TryGetString(data, "preview", null);
            // The preview address is passed through FUtilities.GetImageSize with 76 x 76 before it
            // is loaded.
            preview = FUtilities.GetImageSize(preview, 76, 76);
            id = CUtility.TryGetFloat(data, "id", 0);

            // Both key spellings are accepted, with task_status checked first. A value that cannot
            // be read becomes -1. If neither key exists, taskStatus keeps its previous value.
            if(data.ContainsKey("task_status")) {
                taskStatus = (RenderTaskStatus)CUtility.TryGetInt(data, "task_status", -1);
            } else if(data.ContainsKey("taskStatus")) {
                taskStatus = (RenderTaskStatus)CUtility.TryGetInt(data, "taskStatus", -1);
            }
        } else {
            // Null data resets the widget to an empty, no-render state; StartDeleteRender uses
            // this after a successful delete.
            original = preview = null;
            taskStatus = RenderTaskStatus.None;
        }
        UpdateTextStatus();
        UpdatePreview();
        UpdateControlButtonsStatus();
    }

    
    public virtual void UpdateControlButtonsStatus() {
        if(restartButton != null) {
            // Restart is offered only for finished tasks (Complete, Fail, Cancel, Reject), and
            // stop only for Waiting or InProcess. Download depends only on an original address
            // being present.
            restartButton.interactable = taskStatus == RenderTaskStatus.Complete || taskStatus == RenderTaskStatus.Fail || taskStatus == RenderTaskStatus.Cancel || taskStatus == RenderTaskStatus.Reject;
        }

        if(stopButton != null) {
            stopButton.interactable = taskStatus == RenderTaskStatus.InProcess || taskStatus == RenderTaskStatus.Waiting;
        }

        if(downloadButton != null) {
            downloadButton.interactable = !string.IsNullOrEmpty(original);
        }

        if(deleteButton != null) {
            deleteButton.gameObject.SetActive(false);
            deleteButton.interactable = taskStatus == RenderTaskStatus.Complete;
        }
    }

    public virtual void UpdateTextStatus() {
        if(status != null) {
            status.text = GetTextStatus(taskStatus);
        }
        if(statusBg != null) {
            statusBg.color = WidgetGUICOntroller.ColorGetStatusColor(taskStatus);
        }
    }

    /// <summary>
    /// Fail and Reject share one text. Any value not listed, such as -1 from a missing status,
    /// falls to "no render".
    /// </summary>
    public static string GetTextStatus(RenderTaskStatus _taskStatus) {
        switch(_taskStatus) {
            case RenderTaskStatus.None: return LanguageManager.GetTranslateWord("no render");
            case RenderTaskStatus.Waiting: return LanguageManager.GetTranslateWord("in line");
            case RenderTaskStatus.InProcess: return LanguageManager.GetTranslateWord("in progress");
            case RenderTaskStatus.Complete: return LanguageManager.GetTranslateWord("render completed");
            case RenderTaskStatus.Cancel: return LanguageManager.GetTranslateWord("canceled");
            case RenderTaskStatus.Fail:
            case RenderTaskStatus.Reject: return LanguageManager.GetTranslateWord("render error");
            case RenderTaskStatus.InQuickImport: return LanguageManager.GetTranslateWord("quick preview ready");
            default: return LanguageManager.GetTranslateWord("no render");
        }
    }

    /// <summary>
    /// Every status except Rejected, including InProcess, returns the moderation text.
    /// </summary>
    public static string GetShareStatusText(PublishType status) {
        switch(status) {
            case PublishType.InProcess: return LanguageManager.GetTranslateWord("moderation");
            case PublishType.Rejected: return LanguageManager.GetTranslateWord("rejected");
        }
        return LanguageManager.GetTranslateWord("moderation");
    }

    //Вызывается по клику на кнопку открытия галлереи
    public void OnPreviewClick() {
        if(!string.IsNullOrEmpty(original))
            UIAPI.ShowGallery(UGlobalParameters.ProjectId, null, original);
    }

    public void RestartTask() {
        // A current floor is required, because its id is sent with the request along with action
        // and the project id.
        if (currentFlat?.currentFloor == null)
            return;
        
        HiddenControlPanel.RestartRenderTask((Hashtable _t) => {
            if((bool)CUtility.TryGetValue(_t, "success", false)) {
                UITHintManager.ShowHintFromTranslation("task restarted");
                StatusManager.CheckNow();
            }
        }, () => {
            UITHintManager.ShowHintFromTranslation("restart task fail");
        }, action, currentProject.ProjectId, currentFlat.currentFloor.id);
    }

    public void StopTask() {
        // The cancel request starts only through StartCancelTask passed as the balloon's second
        // callback; the first callback does nothing.
        ConfirmBaloonGUI.handler.CreateConfirmationBaloon(LanguageManager.GetTranslateWord("warning"), LanguageManager.GetTranslateWord("stop task"), () => { }, StartCancelTask);
    }

    void StartCancelTask() {
        if (currentFlat?.currentFloor == null)
            return;
        
        HiddenControlPanel.CancelRenderTask((Hashtable _t) => {
            if((bool)CUtility.TryGetValue(_t, "success", false)) {
                UITHintManager.ShowHintFromTranslation("task canceled");
                StatusManager.CheckNow();
            }
        }, () => {
            UITHintManager.ShowHintFromTranslation("error cancel task");
        }, action, currentProject.ProjectId, currentFlat.currentFloor.id);
    }

    public void DeleteRender() {
        ConfirmBaloonGUI.handler.CreateConfirmationBaloon(LanguageManager.GetTranslateWord("warning"), LanguageManager.GetTranslateWord("delete images from widget"), () => { }, StartDeleteRender);
    }
    void StartDeleteRender() {
        // On success the widget is cleared through CreateFromHT(null). No failure callback is
        // passed.
        HiddenControlPanel.DeleteWidget((Hashtable _t) => {
            if((bool)CUtility.TryGetValue(_t, "success", false)) {
                CreateFromHT(null);
            }
        } ,null, alias);
    }

    public void DownloadRender() {
        if(!string.IsNullOrEmpty(original)) {
            FileSaveManager.SaveImageOnDisk(original);
        }
    }

    public void HideWindow() {
        // The active window is closed only while this widget is active.
        if(gameObject.activeSelf) {
            ActiveWindowController.CloseActiveWindow();
        }
    }
}
