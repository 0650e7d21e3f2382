using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The virtual tour panel of the widget: the tour cameras of the floor with their render tasks,
// the links between them, and which cameras go to the server.
public class TourSettings : MonoBehaviour, IScreenAreaWindow {

    public static TourSettings handler;

    // camera whose links are shown on the plan (null: all links)
    public static FSCamera activeCam;

    public FSCameraGUI camGUIPrefab;
    public TourCamGUI tourCamGUI;
    public Toggle dontSendCamsToggle;
    public Toggle sendAllCamsToggle;

    public RenderTaskStatus taskStatus = RenderTaskStatus.None;

    /// <summary>
    /// Static, so the list outlives this panel; CreateCamsGuis destroys the old rows before
    /// building new ones each time the panel is enabled.
    /// </summary>
    static List<FSCameraGUI> tourCamsGuis = new List<FSCameraGUI>();
    public static List<FSCameraGUI> TourCamsGuis => tourCamsGuis;

    // only the map is sent, no camera
    public static bool DontSendCams => handler != null && handler.dontSendCamsToggle != null && handler.dontSendCamsToggle.isOn;

    // every camera is sent, not only the changed ones
    public static bool SendAllCams => handler != null && handler.sendAllCamsToggle != null && handler.sendAllCamsToggle.isOn;

    void Awake() {
        handler = this;
    }

    void OnEnable() {
        CreateCamsGuis();
        HiddenControlPanel.SwitchToPage(ProjectsManager.CurrentFlat, HiddenControlPanel.GUIWidgetPage.Tour, null);
    }

    void OnDisable() {
        HiddenControlPanel.OnStopGUIWidgetPage();
    }

    // The tour's render: the map and the pano cameras to send (HiddenControlPanel's Tour page, PanoManager.SaveTour).
    public void StartExport() {
        HiddenControlPanel.ExportWidget(ProjectsManager.CurrentFlat, HiddenControlPanel.GUIWidgetPage.Tour, null);
    }

    public void HideWindow() {
        if (gameObject.activeSelf) {
            ActiveWindowController.CloseActiveWindow();
        }
    }

    void CreateCamsGuis() {
        for (int i = 0; i < tourCamsGuis.Count; i++) {
            if (tourCamsGuis[i] != null)
                Destroy(tourCamsGuis[i].gameObject);
        }
        // A new list replaces the static one; the destroyed rows leave the scene at the end of the
        // frame.
        tourCamsGuis = new List<FSCameraGUI>();
        Flat flat = ProjectsManager.CurrentFlat;
        if (flat == null || flat.currentFloor == null || camGUIPrefab == null)
            return;
        // One row per pano camera of the flat, cloned from the template under the same parent.
        foreach (FSCamera cam in CamerasManager.PanoCameras(flat)) {
            FSCameraGUI gui = Instantiate(camGUIPrefab, camGUIPrefab.transform.parent);
            gui.gameObject.SetActive(true);
            gui.myCam = cam;
            gui.tourSettings = this;
            gui.tourCamGUI = tourCamGUI;
            tourCamsGuis.Add(gui);
        }
    }

    // The tour's render tasks, one for each camera ({cam_id, preview, original, task_status}).
    public void CreateFromArray(ArrayList tours) {
        taskStatus = RenderTaskStatus.None;
        if (tours == null)
            return;
        // False on an empty list, so having no tasks never counts as complete.
        bool allComplete = tours.Count > 0;
        bool anyWaiting = false, anyInProcess = false, anyFail = false;
        foreach (object o in tours) {
            Hashtable t = o as Hashtable;
            if (t == null)
                continue;
            // cam_id, falling back to id; with neither, -1 matches only a camera whose id is -1.
            int camId = CUtility.TryGetInt(t, "cam_id", CUtility.TryGetInt(t, "id", -1));
            RenderTaskStatus st = (RenderTaskStatus)CUtility.TryGetInt(t, "task_status", (int)RenderTaskStatus.None);
            anyWaiting |= st == RenderTaskStatus.Waiting;
            anyInProcess |= st == RenderTaskStatus.InProcess;
            anyFail |= st == RenderTaskStatus.Fail;
            allComplete &= st == RenderTaskStatus.Complete;
            // Every row showing this camera gets the values, not only the first one.
            for (int i = 0; i < tourCamsGuis.Count; i++) {
                if (tourCamsGuis[i] == null || tourCamsGuis[i].myCam == null || tourCamsGuis[i].myCam.id != camId)
                    continue;
                tourCamsGuis[i].taskStatus = st;
                tourCamsGuis[i].preview = CUtility.TryGetString(t, "preview", string.Empty);
                tourCamsGuis[i].original = CUtility.TryGetString(t, "original", string.Empty);
            }
        }
        if (anyInProcess) taskStatus = RenderTaskStatus.InProcess;
        else if (anyWaiting) taskStatus = RenderTaskStatus.Waiting;
        else if (anyFail) taskStatus = RenderTaskStatus.Fail;
        else if (allComplete) taskStatus = RenderTaskStatus.Complete;
    }

    // the camera selected in the list, when only it is to be sent
    public static FSCamera GetSelectedIfOnlySelected() {
        if (SendAllCams)
            return null;
        for (int i = 0; i < tourCamsGuis.Count; i++) {
            if (tourCamsGuis[i] != null && tourCamsGuis[i].camToggle != null && tourCamsGuis[i].camToggle.isOn)
                return tourCamsGuis[i].myCam;
        }
        return null;
    }

    /// <summary>
    /// Sets the changed flag of every pano camera of the flat to the toggle's value.
    /// </summary>
    public void OnEnableExportOnAllCameras(bool _val) {
        Flat flat = ProjectsManager.CurrentFlat;
        if (flat == null || flat.currentFloor == null)
            return;
        foreach (FSCamera cam in CamerasManager.PanoCameras(flat))
            cam.changed = _val;
    }

    public void RemoveCameraConfirm(FSCameraGUI gui, Action yes, Action no) {
        ConfirmBaloonGUI.handler.CreateConfirmationBaloon(LanguageManager.GetTranslateWord("warning"),
            LanguageManager.GetTranslateWord("confirm delete tour object"),
            LanguageManager.GetTranslateWord("217_yes"),
            LanguageManager.GetTranslateWord("218_no"),
            no, yes);
    }

    // Removes the camera from the flat together with its links.
    public void RemoveCamera(FSCameraGUI gui) {
        if (gui == null || gui.myCam == null)
            return;
        Flat flat = ProjectsManager.CurrentFlat;
        if (flat != null) {
            if (flat.tourLinks != null) {
                // Loops over a copy, so removing links from the flat does not disturb the
                // iteration.
                List<PanoManager.TourLink> links = new List<PanoManager.TourLink>(flat.tourLinks);
                foreach (var link in links) {
                    if (link.HasCam(gui.myCam)) {
                        if (link.iconGO != null)
                            Destroy(link.iconGO);
                        PanoManager.RemoveLink(flat, link);
                    }
                }
            }
            CamerasManager.RemoveCam(flat, gui.myCam);
        }
        // Clears the plan filter so it does not keep pointing at a removed camera.
        if (activeCam == gui.myCam)
            activeCam = null;
        tourCamsGuis.Remove(gui);
        Destroy(gui.gameObject);
    }

    public void RemoveLink(LinkObjectGUI linkGUI) {
        if (linkGUI == null)
            return;
        Flat flat = ProjectsManager.CurrentFlat;
        if (flat != null && linkGUI.myLink != null)
            PanoManager.RemoveLink(flat, linkGUI.myLink);
        Destroy(linkGUI.gameObject);
    }

    // Links the camera with the next camera that the user selects in the list (Escape cancels).
    public IEnumerator CreateLinkFromCamIE(FSCamera cam1) {
        Flat flat = ProjectsManager.CurrentFlat;
        if (flat == null || cam1 == null)
            yield break;
        activeCam = cam1;
        UITHintManager.ShowHintFromTranslation("select.second.cam");
        FSCamera cam2 = null;
        // Polls once a frame, starting the frame after the call. The first toggled row other than
        // cam1, in list order, becomes the second camera.
        while (cam2 == null) {
            yield return null;
            if (InputVCR.handler.GetKeyDown(KeyCode.Escape))
                break;
            for (int i = 0; i < tourCamsGuis.Count; i++) {
                if (tourCamsGuis[i] != null && tourCamsGuis[i].myCam != cam1 && tourCamsGuis[i].camToggle != null && tourCamsGuis[i].camToggle.isOn) {
                    cam2 = tourCamsGuis[i].myCam;
                    break;
                }
            }
        }
        // Reset on every exit after the wait, Escape included.
        activeCam = null;
        if (cam2 == null)
            yield break;
        // Links only join cameras on the same floor.
        if (cam1.floorId != cam2.floorId) {
            UITHintManager.ShowHintFromTranslation("cant create link");
            yield break;
        }
        // The link icon sits halfway: cameras at (0,0,0) and (4,0,2) put it at (2,0,1).
        PanoManager.CreateLink(flat, cam1.floorId, cam1, cam2, (cam1.position + cam2.position) * 0.5f);
    }
}
