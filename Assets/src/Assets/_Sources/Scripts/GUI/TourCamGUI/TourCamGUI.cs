/*
 * Shows and edits the settings of one tour camera. SetupCam binds the panel to an FSCameraGUI and
 * fills the controls from its data (myCam.myCam). The UI callbacks then write edits straight back
 * into that data, or pass them on to the camera GUI, TourSettings or HiddenControlPanel. OnEnable
 * subscribes to tariff changes so the camera-type dropdown is rebuilt, and OnDisable unsubscribes
 * and clears myCam. Every callback that reads myCam therefore depends on SetupCam having run since
 * the panel was last enabled.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TourCamGUI : MonoBehaviour {

    public InputField nameInput;
    public InputField heightInput;

    public Toggle exportThis;
    public Toggle minimizeTourToggle;
    public Toggle showOnPlanToggle;

    public Button restartButton;
    public Button stopButton;
    public Button deleteButton;
    public Button startCam;

    public float UIshift;

    public TextMeshProUGUI statusText;
    public TextMeshProUGUI cameraID;
    public Image statusBg;
    public Image preview;
    public GameObject startImage;
    public GameObject startBg;

    public Texture noPrev;

    public ActiveWindowController tourSettingsWindow;

    public FSCameraGUI myCam;
    public TMP_Dropdown camTypesList;

    /// <summary>
    /// Jump cameras get a locked name field and start button, and their status and preview are not
    /// refreshed. myCam is assigned before the panel is activated, so everything after that point
    /// reads the new camera.
    /// </summary>
    public void SetupCam(FSCameraGUI _c) {
        nameInput.interactable = !_c.myCam.isJump;
        if (startCam != null)
            startCam.interactable = !_c.myCam.isJump;
        if (startImage != null)
            startImage.SetActive(_c.isStartCam);
        if (startBg != null)
            startBg.SetActive(!_c.isStartCam);
        myCam = _c;

        if (cameraID != null)
            cameraID.text = string.Format("ID: {0}", myCam.myCam.id);

        nameInput.SetText(myCam.myCam.name);

        // Uses the same formatting as OnChangeHeightSubmit, so the field shows the height the same
        // way however it was set.
        heightInput.SetText( FUtilities.FloatToString(myCam.myCam.position.y, "0.##", true, "#0.###"));
        // If the panel was inactive, this fires OnEnable, which fills the dropdown options before
        // UpdateCurrentType selects one by index.
        gameObject.SetActive(true);
        exportThis.SetValue(myCam.myCam.changed);
        showOnPlanToggle.SetValue(myCam.myCam.showOnPlan);
        if (!myCam.myCam.isJump) {
            UpdateCameraStatus();
            UpdatePreview();
        }
        UpdateCurrentType();
    }

    void OnEnable() {
        if (minimizeTourToggle != null)
            minimizeTourToggle.isOn = false;
        if (tourSettingsWindow != null)
            tourSettingsWindow.donCloseByEcape = true;
        StoreManager.OnTariffChange += CheckCamTypesDD;
        CheckCamTypesDD(null);
    }

    void Update() {
        // Escape closes the panel through the camera's toggle rather than by deactivating this
        // object.
        if (InputVCR.handler.GetKeyDown(KeyCode.Escape)) {
            CloseThisMan();
        }
        // A right click counts only when it starts outside the interface; the coroutine then
        // decides between a click and a drag.
        if (!FUtilities.pointOnInterface && InputVCR.handler.GetMouseButtonDown(1)) {
            StartCoroutine(WaitForRightClick());
        }
        if (InputVCR.handler.GetKeyDown(KeyCode.Delete)) {
            DeleteThisCam();
        }

    }

    /// <summary>
    /// Records where the press started and closes the panel only if the button is released without
    /// the cursor moving more than 2 pixels. For example, pressing at (100,100) and releasing at
    /// (101,101) is a distance of about 1.41, so the panel closes; moving to (103,100) abandons the
    /// close.
    /// </summary>
    IEnumerator WaitForRightClick() {
        Vector3 pos = InputVCR.handler.mousePosition;
        while (InputVCR.handler.GetMouseButton(1)) {
            if ((pos - InputVCR.handler.mousePosition).magnitude > 2f)
                yield break;
            yield return null;
        }

        CloseThisMan();
    }

    public void UpdateCameraStatus()
    {
        // If the panel is hidden or the status widgets are unassigned, nothing is updated,
        // including the buttons.
        if (!gameObject.activeSelf || statusBg == null || statusText == null)
            return;

        statusBg.color = WidgetGUICOntroller.ColorGetStatusColor(myCam.taskStatus);
        statusText.text = WidgetCommonElement.GetTextStatus(myCam.taskStatus);

        UpdateControlButtonsStatus();
    }

    private void UpdateControlButtonsStatus()
    {
        // Restart is enabled only for finished tasks (Complete, Fail, Cancel, Reject), and stop
        // only for InProcess or Waiting. Any other status disables both buttons.
        restartButton.interactable = myCam.taskStatus == RenderTaskStatus.Complete || myCam.taskStatus == RenderTaskStatus.Fail || myCam.taskStatus == RenderTaskStatus.Cancel || myCam.taskStatus == RenderTaskStatus.Reject;
        stopButton.interactable = myCam.taskStatus == RenderTaskStatus.InProcess || myCam.taskStatus == RenderTaskStatus.Waiting;
    }

    public void UpdatePreview() {
        CommonHelper.RunCoroutine(UpdatePreviewIE());
    }

    /// <summary>
    /// An empty preview path shows the noPrev placeholder; otherwise the texture is loaded
    /// asynchronously and applied in the callback.
    /// </summary>
    IEnumerator UpdatePreviewIE() {
        if (string.IsNullOrEmpty(myCam.preview)) {
            FUtilities.SetTextureToImage(preview, noPrev as Texture2D);
            yield break;
        }

        yield return LoadManager.LoadGUITexture(myCam.preview, new System.Action<Texture>((t) => {
            FUtilities.SetTextureToImage(preview, t as Texture2D);
            return;
        }));
        
    }

    void OnDisable() {
        if (minimizeTourToggle != null)
            minimizeTourToggle.isOn = true;
        // Clearing the binding here means callbacks that arrive after the panel closes find myCam
        // null.
        myCam = null;
        if (tourSettingsWindow != null)
            tourSettingsWindow.donCloseByEcape = false;
        StoreManager.OnTariffChange -= CheckCamTypesDD;
    }

    /// <summary>
    /// When the types are not loaded, the dropdown is disabled and captioned with the translated
    /// "not specified". Otherwise a camera with no alias selects the first isDefault entry, and one
    /// with an alias selects the entry whose alias matches. With Cameras [A(default), B], an empty
    /// alias picks 0 and B's alias picks 1; if nothing matches, the selection is left as it was.
    /// </summary>
    void UpdateCurrentType() {
        camTypesList.interactable = StoreManager.Tariff.TourCamTypes.IsInitialized;
        camTypesList.captionText.text = (StoreManager.Tariff.TourCamTypes.IsInitialized ? "" : LanguageManager.GetTranslateWord("not specified"));
        if (StoreManager.Tariff.TourCamTypes.IsInitialized) {
            for (int i = 0; i < StoreManager.Tariff.TourCamTypes.Cameras.Count; i++) {
                if (string.IsNullOrEmpty(myCam.myCam.camAlias)) {
                    if (StoreManager.Tariff.TourCamTypes.Cameras[i].isDefault) {
                        camTypesList.SetValue(i);
                        return;
                    }
                    continue;
                }
                if (myCam.myCam.camAlias.Equals(StoreManager.Tariff.TourCamTypes.Cameras[i].alias)) {
                    camTypesList.SetValue(i);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// The Hashtable argument is ignored. Options are rebuilt in the same order as Cameras, so
    /// option i is Cameras[i], which both UpdateCurrentType and OnCamTypeChange rely on. Before the
    /// types are loaded, the existing options are kept.
    /// </summary>
    private void CheckCamTypesDD(Hashtable data) {
        camTypesList.interactable = StoreManager.Tariff.TourCamTypes.IsInitialized;
        if (!camTypesList.interactable)
            return;
        camTypesList.ClearOptions();
        List<TMP_Dropdown.OptionData> ops = new List<TMP_Dropdown.OptionData>();
        for (int i = 0; i < StoreManager.Tariff.TourCamTypes.Cameras.Count; i++) {
            ops.Add(new TMP_Dropdown.OptionData(StoreManager.Tariff.TourCamTypes.Cameras[i].name));
        }
        camTypesList.AddOptions(ops);
    }

    public void OnCamTypeChange(int _type) {
        // An index at or past the end of Cameras leaves camAlias unchanged.
        if (StoreManager.Tariff.TourCamTypes.IsInitialized && StoreManager.Tariff.TourCamTypes.Cameras.Count > _type)
            myCam.myCam.camAlias = StoreManager.Tariff.TourCamTypes.Cameras[_type].alias;
    }

    public void CloseCamMenu() {
        gameObject.SetActive(false);
    }

    public void CloseThisMan() {
        myCam.camToggle.isOn = false;
    }

    

    /// <summary>
    /// The gallery opens only when the camera has an original image path.
    /// </summary>
    public void OnPreviewClick() {
        if (!string.IsNullOrEmpty(myCam.original))
            UIAPI.ShowGallery(UGlobalParameters.ProjectId, null, myCam.original);
    }

    /// <summary>
    /// Puts the indicators into the same state SetupCam shows for a start camera.
    /// </summary>
    public void SetAsStartCam() {
        myCam.SetThisCamAsStart();
        startImage.SetActive(true);
        startBg.SetActive(false);
    }

    public void OnRenameSubmit(string _name) {
        myCam.myCam.name = _name;
    }

    /// <summary>
    /// Input that fails to parse leaves y unchanged, but the field is still rewritten, so invalid
    /// text reverts to the current height. "12.5" is clamped to 10 and "-1" to 0.
    /// </summary>
    public void OnChangeHeightSubmit(string _h) {
        float h = 0f;
        if (FUtilities.TryStringToFloat(_h, out h))
            myCam.myCam.position.y = Mathf.Clamp(h, 0f, 10f);
        if (heightInput != null)
            heightInput.text = FUtilities.FloatToString(myCam.myCam.position.y, "0.##", true, "#0.###");
    }

    /// <summary>
    /// The camera is removed through TourSettings only if the user confirms, and the callback reads
    /// myCam when it runs.
    /// </summary>
    public void DeleteThisCam() {
        ConfirmBaloonGUI.handler.CreateConfirmationBaloon(LanguageManager.GetTranslateWord("warning"),
            LanguageManager.GetTranslateWord("confirm delete tour object"),
            LanguageManager.GetTranslateWord("217_yes"),
            LanguageManager.GetTranslateWord("218_no"),
            null,
            delegate { TourSettings.handler.RemoveCamera(myCam); });
    }
    /// <summary>
    /// Does nothing unless there is a current project with a flat and a current floor. It sends the
    /// "uploadtour" task kind, the project id, the floor id and the camera id as a string; a
    /// failure shows the translated error hint.
    /// </summary>
    public void RestartTask()
    {
        Project currentProject = ProjectsManager.CurrentProject;
        if (currentProject?.Flat?.currentFloor == null)
            return;

        HiddenControlPanel.RestartRenderTask(delegate (Hashtable _t) {
            var success = (bool)_t.TryGetValue("success", false);
        }, delegate () { UITHintManager.ShowHintFromTranslation("error cancel task"); }, "uploadtour", currentProject.ProjectId, currentProject.Flat.currentFloor.id, myCam.myCam.id.ToString());
    }
    /// <summary>
    /// Cancelling is deferred to StartCancelTask and runs only if the user confirms.
    /// </summary>
    public void StopTask()
    {
        ConfirmBaloonGUI.handler.CreateConfirmationBaloon(LanguageManager.GetTranslateWord("warning"),
            LanguageManager.GetTranslateWord("stop task"),
            delegate { return; },
            StartCancelTask);
    }

    private void StartCancelTask() {
        Project currentProject = ProjectsManager.CurrentProject;
        if (currentProject?.Flat?.currentFloor == null)
            return;

        // The "task canceled" hint appears only when the response carries a true success flag.
        HiddenControlPanel.CancelRenderTask(delegate (Hashtable _t) {
            if ((bool)_t.TryGetValue("success", false))
                UITHintManager.ShowHintFromTranslation("task canceled");
        }, delegate () { UITHintManager.ShowHintFromTranslation("error cancel task"); }, "uploadtour", currentProject.ProjectId, currentProject.Flat.currentFloor.id, myCam.myCam.id.ToString());
    }
    public void AddLink() {
        CommonHelper.RunCoroutine(TourSettings.handler.CreateLinkFromCamIE(myCam.myCam), delegate { return; });
    }

    public void OnExportToggle(bool _val) {
        // SetupCam reads this flag back into the export toggle the next time the panel is bound.
        myCam.myCam.changed = _val;
    }

    public void OnShowOnPlanToggle(bool _val) {
        myCam.OnShowOnPlanToggle(_val);
    }

    /// <summary>
    /// Hides the menu through its CanvasGroup while the object stays active, so OnDisable does not
    /// run and myCam stays bound. Without a CanvasGroup it does nothing.
    /// </summary>
    private void HideMenu(bool hide) {
        CanvasGroup cg = GetComponent<CanvasGroup>();
        if (cg == null)
            return;

        cg.interactable = !hide;
        cg.alpha = (hide ? 0f : 1f);
        cg.blocksRaycasts = !hide;
    }
}
