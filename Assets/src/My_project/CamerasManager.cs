/*
 * Keeps the current flat's saved viewpoints (FSCamera records) and moves the live Unity camera to
 * them, either by orbiting, by walking or by placing it directly. It applies each record's
 * depth-of-field and clipping on arrival and undoes both on exit. One MonoBehaviour instance
 * stores itself in the static handler during Awake. Most static methods reach the pro panel and
 * render settings through that instance, so they depend on Awake having run. When the current
 * project changes, Init gives the flat's cameras ids, floors and rooms, and CheckAddMoreCams
 * updates the add-camera cap. Static fields currCamera, inCamera, dof and clipping hold the shared
 * camera-mode state that the panel rows read and write.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CamerasManager : MonoBehaviour
{
    /// <summary>
    /// The single live instance, set in Awake. RemoveCam, ShowNextCustomCam, currentRatio's setter
    /// and the show callbacks use it without a null check.
    /// </summary>
    public static CamerasManager handler;
    public GameObject camsListParent;
    public ProPanelGUI proPanelGUI;
    public RenderSettingsGUI renderSettingsGUI;
    public Transform focusIcon;

    /// <summary>
    /// Rebuilt as a new list by OnCreateRenderFromCams and UpdateCamsForRender. It holds
    /// GetCameraForRender results for rows that are selected or currently shown.
    /// </summary>
    public static List<FSCamera> camsForRender;

    private Flat currentFlat;

    /// <summary>
    /// The record whose view is active. It is set when a show transition completes for ids of -2
    /// and above, and cleared by ExitFromCam. The standard views use id -3, so they never become
    /// currCamera.
    /// </summary>
    public static FSCamera currCamera;

    /// <summary>
    /// Static counter for new ids, so it is not reset per flat. Init raises it to one past each
    /// loaded id, and new ids are pre-incremented. For example, loading ids 5 and 3 leaves it at 6,
    /// and the next new camera gets 7.
    /// </summary>
    private static int AllokateID = 0;

    /// <summary>
    /// Setting this needs handler to exist, because the setter refreshes the panel's ratio toggle
    /// and the render frame.
    /// </summary>
    public static int currentRatio
    {
        get { return UGlobalParameters.currentRenderOrientationIdx; }
        set
        {
            UGlobalParameters.currentRenderOrientationIdx = value;
            handler.proPanelGUI.UpdateRatioToggle();
            handler.renderSettingsGUI.UpdateFame();
        }

    }
    public static bool canAddCamera = true;

    /// <summary>
    /// Captures the far clip plane that RestoreClipping later restores. It reads CCamera.main first
    /// and falls back to Unity's Camera.main.
    /// </summary>
    private void Awake()
    {
        handler = this;
        if (CCamera.main != null)
        {
            defaultFarClip = CCamera.main.farClipPlane;
        }
        else
        {
            defaultFarClip = Camera.main.farClipPlane;
        }

    }

    private void OnEnable()
    {
        ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange);
    }

    private void OnDisable()
    {
        ProjectsManager.UnSubscribeOnCurrentProjectChange(OnCurrentProjectChange);
    }

    /// <summary>
    /// A null project leaves currentFlat null and skips Init.
    /// </summary>
    private void OnCurrentProjectChange(Project project)
    {
        currentFlat = project?.Flat;
        if(currentFlat != null)
        {
            Init(currentFlat, currentFlat.CurrentFloorID);
        }
    }

    /// <summary>
    /// Coroutine that first waits for the switch to 3D and for the exit from walking, if needed. It
    /// then builds a temporary straight-down view with fov 45 and shows it. The flag it passes is
    /// the current inCamera value. It reads currentFlat.currentFloor, so a flat must be loaded.
    /// </summary>
    public IEnumerator ShowCamStandartTopView()
    {
        if (!URGui.in3D)
        {
            yield return URGui.handler.GoTo3D();
        }
        if (URGui.walking)
        {
            yield return URGui.handler.ReturnFromWalk(true);
        }


        FSCamera cam = new FSCamera();
        cam.name = LanguageManager.GetTranslateWord("115_top_view");
        cam.fov = 45;
        // Id -3 tells StartShowCam to leave the active row's toggle on and not to replace
        // currCamera.
        cam.id = -3;
        cam.typeOfCam = 1;
        cam.floorId = currentFlat.currentFloor.id;

        HiddenControlPanel.CalculateCamPosition(
            0, 
            0, 
            Screen.width, 
            Screen.height, 
            false, 
            false, 
            0, 
            1.4f, 
            cam.fov, 
            out cam.position, 
            out cam.euler, 
            out cam.targetPosition
        );

        MouseOrbit.handler.enabled = true;
        ShowCam(cam, inCamera);
    }

    /// <summary>
    /// Same sequence as the top view, but CalculateCamPosition gets angles 45 and 45 for a
    /// three-quarter view.
    /// </summary>
    public IEnumerator ShowCamStandart3DView()
    {
        if (!URGui.in3D)
        {
            yield return URGui.handler.GoTo3D();
        }
        if (URGui.walking)
        {
            yield return URGui.handler.ReturnFromWalk(true);
        }

        FSCamera cam = new FSCamera();
        cam.name = LanguageManager.GetTranslateWord("116_three_quat");
        cam.fov = 45;
        cam.id = -3;
        cam.typeOfCam = 1;
        cam.floorId = currentFlat.currentFloor.id;

        HiddenControlPanel.CalculateCamPosition(
            45,
            45,
            Screen.width,
            Screen.height,
            false,
            false,
            0,
            1.4f,
            cam.fov,
            out cam.position,
            out cam.euler,
            out cam.targetPosition
        );
        MouseOrbit.handler.enabled = true;
        ShowCam(cam, inCamera);
    }

    

    /// <summary>
    /// Steps through the panel rows by dir, usually +1 or -1. It does nothing with fewer than two
    /// rows and starts at the first row when nothing is shown. Otherwise the shown row's index plus
    /// dir goes to TriangulatorD.GetCircleIndex together with the row count.
    /// </summary>
    public static void ShowNextCustomCam(int dir)
    {
        List<FSCameraHandler> objs = handler.proPanelGUI.camObjs;
        if (objs == null || objs.Count <= 1)
            return;
        int showIndex;
        if (ProPanelGUI.showedCam == null)
            showIndex = 0;
        else
            showIndex = TriangulatorD.GetCircleIndex(objs.IndexOf(ProPanelGUI.showedCam) + dir, objs.Count);
        objs[showIndex].ShowThisCam();
    }

    /// <summary>
    /// Returns non-pano cameras on every floor, with no floor filter. CheckAddMoreCams compares
    /// this count against MaxCamsCount.
    /// </summary>
    public static List<FSCamera> CustomCameras(Flat flat)
    {
        List<FSCamera> camslist = new List<FSCamera>();
        for (int i = 0; i < flat.cameras.Count; i++)
        {
            if (!flat.cameras[i].isForPano)
            {
                camslist.Add(flat.cameras[i]);
            }
        }
        return camslist;
    }

    /// <summary>
    /// Unlike CustomCameras, this keeps only panorama cameras on the flat's current floor.
    /// </summary>
    public static List<FSCamera> PanoCameras(Flat flat)
    {
        List<FSCamera> camslist = new List<FSCamera>();
        for (int i = 0; i < flat.cameras.Count; i++)
        {
            if (flat.cameras[i].isForPano && flat.cameras[i].floorId == flat.currentFloor.id)
            {
                camslist.Add(flat.cameras[i]);
            }
        }
        return camslist;
    }

    /// <summary>
    /// Narrows PanoCameras to records flagged changed that are not jump cameras.
    /// </summary>
    public static List<FSCamera> PanoCamerasChanged(Flat flat)
    {
        List<FSCamera> camslist = new List<FSCamera>();
        for (int i = 0; i < flat.cameras.Count; i++)
        {
            if (!flat.cameras[i].isJump && flat.cameras[i].isForPano && flat.cameras[i].changed && flat.cameras[i].floorId == flat.currentFloor.id)
            {
                camslist.Add(flat.cameras[i]);
            }
        }
        return camslist;
    }

    /// <summary>
    /// Loops over a separate list from PanoCameras, so removing from flat.cameras inside the loop
    /// is allowed. Each removed camera's panel row is dropped as well, then the cap is recomputed.
    /// </summary>
    public static void RemovePanoCams(Flat flat)
    {
        List<FSCamera> cams = PanoCameras(flat);
        foreach (var cam in cams)
        {
            if (cam != null && cam.myHandler != null)
            {
                handler.proPanelGUI.camObjs.Remove(cam.myHandler);
            }
            flat.cameras.Remove(cam);
        }

        CheckAddMoreCams(flat);
    }

    //##########################################################################################
    // Привести старые модели с камерами к "Новому состоянию системы камер" 
    void Init(Flat flat, int defFloorId)
    {
        // For each loaded camera, a zero id gets a fresh id and a zero floorId gets defFloorId.
        // The room is looked up again from the position. If the current floor has no start camera,
        // the first panorama camera in list order becomes it. A null list becomes an empty one.
        currentFlat = flat;
        if (currentFlat.cameras != null)
        {
            foreach (FSCamera item in currentFlat.cameras)
            {
                // With the counter at 6, an id-0 item becomes 7. An item with id 9 instead raises
                // the counter to 10.
                if (item.id == 0)
                    item.id = ++AllokateID;
                else
                    AllokateID = Mathf.Max(item.id + 1, AllokateID);

                if (item.floorId == 0)
                    item.floorId = defFloorId;

                Room r = CUtility.GetRoomAtPoint(item.position);
                if (r != null)
                    item.roomId = r.id;

                if (currentFlat.currentFloor.StartCamId == 0 && item.isForPano)
                    currentFlat.currentFloor.StartCamId = item.id;
            }
        }
        else
            currentFlat.cameras = new List<FSCamera>();

        CheckAddMoreCams(flat);
    }
    //##########################################################################################

    public void CheckToSaveCams(System.Action _afterCheck)
    {
        // With no rows, or no row reporting hasChanges, the callback runs at once with no prompt.
        if (proPanelGUI.camObjs == null || proPanelGUI.camObjs.Count == 0)
        {
            _afterCheck?.Invoke();
            return;
        }
        bool haveChanges = false;
        for(int i = 0; i < proPanelGUI.camObjs.Count; i ++)
        {
            if(proPanelGUI.camObjs[i].hasChanges)
            {
                haveChanges = true;
                break;
            }
        }
        if(!haveChanges)
        {
            _afterCheck?.Invoke();
            return;
        }
        // One choice passes _afterCheck unchanged. The other first commits every row with
        // UpdateThisCamera. In both cases the callback runs last.
        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("cameras settings not saved", "cameras save settings description", "4_save", "dont_save", _afterCheck, () => {
            for (int i = 0; i < proPanelGUI.camObjs.Count; i++)
            {
                proPanelGUI.camObjs[i].UpdateThisCamera();
            }
            _afterCheck?.Invoke();
        });
    }

    /// <summary>
    /// Cap on non-pano cameras across all floors, enforced through canAddCamera.
    /// </summary>
    public static int MaxCamsCount = 100;

    public static List<FSCamera> GetCamsForCurrentFlat()
    {
        // Returns the flat's live list, not a copy, or null when there is no handler or flat.
        return handler != null && handler.currentFlat != null ? handler.currentFlat.cameras : null;
    }

    /// <summary>
    /// Drops the camera's panel row first, which needs handler, then removes the record and
    /// refreshes the cap.
    /// </summary>
    public static void RemoveCam(Flat flat, FSCamera cam)
    {
        if (cam != null && cam.myHandler != null)
        {
            handler.proPanelGUI.camObjs.Remove(cam.myHandler);
        }
        flat.cameras.Remove(cam);
        CheckAddMoreCams(flat);
    }

    /// <summary>
    /// Runs the unsaved-changes prompt first. Only after it does it collect the selected or shown
    /// rows and open render settings.
    /// </summary>
    public void OnCreateRenderFromCams()
    {
        CheckToSaveCams(()=> {
            CamerasManager.camsForRender = new List<FSCamera>();
            for (int i = 0; i < proPanelGUI.camObjs.Count; i++)
            {
                if (proPanelGUI.camObjs[i].selected.isOn || proPanelGUI.camObjs[i].showCam.isOn)
                {
                    CamerasManager.camsForRender.Add(proPanelGUI.camObjs[i].GetCameraForRender());
                }
            }
            URGui.handler.renderSettingsGUI.SetEnabled(2);
        });
    }

    /// <summary>
    /// Collects the same rows as OnCreateRenderFromCams but with no save prompt, then refreshes the
    /// render button label.
    /// </summary>
    public void UpdateCamsForRender()
    {
        CamerasManager.camsForRender = new List<FSCamera>();
        for (int i = 0; i < proPanelGUI.camObjs.Count; i++)
        {
            if (proPanelGUI.camObjs[i].selected.isOn || proPanelGUI.camObjs[i].showCam.isOn)
            {
                CamerasManager.camsForRender.Add(proPanelGUI.camObjs[i].GetCameraForRender());
            }
        }
        renderSettingsGUI.UpdateRenderButtonText();
    }

    /// <summary>
    /// Derives the camera type from the current mode. Walking is checked first and gives 2. 3D
    /// gives 1 and takes the orbit target if a MouseOrbit is attached. Anything else gives 0 with a
    /// zero target.
    /// </summary>
    public static FSCamera AddCameraFrom(Flat flat, Camera cam, string camName)
    {
        int typeOfCam = 0;
        Vector3 targetPos = Vector3.zero;
        if (URGui.walking)
        {
            typeOfCam = 2;
        }
        else if (URGui.in3D)
        {
            typeOfCam = 1;
            var comp = cam.gameObject.GetComponent<MouseOrbit>();
            if (comp != null)
            {
                targetPos = comp.target.position;
            }
        }
        return AddCameraFrom(flat, cam.transform.position, cam.transform.eulerAngles, cam.fieldOfView, camName, typeOfCam, targetPos);
    }

    public static FSCamera AddCameraFrom(Flat flat, Vector3 pos, Vector3 euler, float fov, string camName, int camType, Vector3 targetPos)
    {
        FSCamera cam = new FSCamera();
        cam.position = pos;
        cam.euler = euler;
        cam.fov = fov;
        // The record stores the current render orientation and the scene's cut-walls flag at
        // creation time.
        cam.orientation = currentRatio;
        cam.typeOfCam = camType;
        cam.targetPosition = targetPos;
        cam.cutWalls = HiddenControlPanel.cutScene;
        cam.id = ++AllokateID;
        // The new id is appended to the given name, so "Camera" with id 7 becomes "Camera 7".
        cam.name = string.Format("{0} {1}", camName, cam.id);
        cam.floorId = flat.currentFloor.id;
        var r = CUtility.GetRoomAtPoint(cam.position);
        if (r != null)
            cam.roomId = r.id;
        if (flat.cameras == null)
            flat.cameras = new List<FSCamera>();
        // Inserting at index 0 keeps the newest camera first in the list.
        flat.cameras.Insert(0, cam);
        CheckAddMoreCams(flat);
        return cam;
    }

    /// <summary>
    /// Clones an existing record, adds "_copy" to its name, gives it a new id and inserts it first.
    /// Floor and room come from the source record.
    /// </summary>
    public static FSCamera AddCameraFrom(Flat flat, FSCamera _c)
    {
        FSCamera cam = _c.Clone();
        cam.name += "_copy";
        cam.id = ++AllokateID;
        if (flat.cameras == null)
            flat.cameras = new List<FSCamera>();
        flat.cameras.Insert(0, cam);
        return cam;
    }

    
    /// <summary>
    /// Works as a toggle: if every row is selected all are cleared, otherwise all are selected. The
    /// render list is rebuilt afterwards.
    /// </summary>
    public void SelectAllCameras()
    {
        bool canSelect = !allCamsSelecteed;
        for(int i = 0; i < proPanelGUI.camObjs.Count; i ++)
        {
            proPanelGUI.camObjs[i].selected.SetValue(canSelect);
            proPanelGUI.camObjs[i].CheckActiveElements();
        }
        UpdateCamsForRender();
    }
    private bool allCamsSelecteed
    {
        get
        {
            // No rows counts as not all selected, so SelectAllCameras would then try to select.
            if (proPanelGUI.camObjs == null || proPanelGUI.camObjs.Count == 0)
                return false;
            for (int i = 0; i < proPanelGUI.camObjs.Count; i++)
            {
                if(!proPanelGUI.camObjs[i].selected.isOn)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Commits only selected rows. Unselected rows keep their unsaved edits.
    /// </summary>
    public void SaveAllSelectedCameras()
    {
        for (int i = 0; i < proPanelGUI.camObjs.Count; i++)
        {
            if (proPanelGUI.camObjs[i].selected.isOn)
            {
                proPanelGUI.camObjs[i].UpdateThisCamera();
            }
        }
    }

    public static bool CheckAddMoreCams(Flat flat)
    {
        // With 99 custom cameras this is true, and at 100 it is false. Panorama cameras are never
        // counted.
        canAddCamera = CamerasManager.CustomCameras(flat).Count < MaxCamsCount;
        // DontRequireReceiver stops the broadcast from logging errors for children without
        // UpdateLockedState.
        if (handler != null && handler.proPanelGUI != null && handler.proPanelGUI.camsList != null)   // the add button's lock follows the count
            handler.proPanelGUI.camsList.BroadcastMessage("UpdateLockedState", SendMessageOptions.DontRequireReceiver);
        return canAddCamera;
    }


    /// <summary>
    /// Overwrites the pose, fov, type and orbit target of an existing record from the live camera.
    /// The type follows the same rules as AddCameraFrom. Id, name, orientation, DOF and clipping
    /// are untouched.
    /// </summary>
    public static void SaveToCameraFrom(Camera cam, FSCamera fsCam)
    {
        int typeOfCam = 0;
        Vector3 targetPos = Vector3.zero;
        if (URGui.walking)
        {
            typeOfCam = 2;
        }
        else if (URGui.in3D)
        {
            typeOfCam = 1;
            var comp = cam.gameObject.GetComponent<MouseOrbit>();
            if (comp != null)
            {
                targetPos = comp.target.position;
            }
        }

        fsCam.position = cam.transform.position;
        fsCam.euler = cam.transform.eulerAngles;
        fsCam.fov = cam.fieldOfView;
        fsCam.typeOfCam = typeOfCam;
        fsCam.targetPosition = targetPos;
    }

    public static void ShowCam(FSCamera cam, bool _inCam = true, System.Action _callback = null)
    {
        // Asking again for the record that is already current does nothing, since records are
        // compared by id.
        if ((currCamera != null) && (currCamera.id == cam.id))
            return;
        StartShowCam(cam, _inCam, _callback);
    }

    /// <summary>
    /// When walking, the orbit move starts only in the completion of ReturnFromWalk, so the two
    /// transitions never overlap. The callback runs after the orbit move finishes.
    /// </summary>
    public static void GoToCameraPosition(Vector3 position, Vector3 euler, Vector3  targetPosition, float fov, System.Action callback)
    {
        if (URGui.walking)
        {
            CommonHelper.RunCoroutine(URGui.handler.ReturnFromWalk(true), () => { 
                CommonHelper.RunCoroutine(URGui.handler.GoTo3D1(position, euler, targetPosition, true, fov), callback); 
            });
        }
        else
        {
            CommonHelper.RunCoroutine(URGui.handler.GoTo3D1(position, euler, targetPosition, true, fov), callback);
        }
    }

    private static void StartShowCam(FSCamera cam, bool _inCam, System.Action _callback = null)
    {
        // Clipping is reset and the selection target and material balloon are cleared before
        // moving. inCamera stays false until the transition completes.
        RestoreClipping();
        Controls3DManager.SetTargetToNullImmidliate();
        MaterialSetterGUI.CloseMaterialBaloon();
        inCamera = false;
        // если ID = -3 (Top View) то currCamera не гасить в Off положенияя
        if (cam.id > -2 && currCamera != null && currCamera.myHandler != null)
            currCamera.myHandler.showCam.isOn = false;

        Camera camUnity = CCamera.current;
        // Busy stays set for the whole transition and is cleared in each branch's completion. In
        // the direct branch the callback runs before Busy is cleared.
        UGlobalParameters.Busy = true;
        // Type 1 orbits through GoToCameraPosition and type 2 enters walk mode. Any other type
        // places the Unity camera directly.
        if (cam.typeOfCam == 1)
        {
            GoToCameraPosition(cam.position, cam.euler, cam.targetPosition, cam.fov, () => {
                UGlobalParameters.Busy = false;

                inCamera = _inCam;

                if (cam.id >= -2)
                {
                    currCamera = cam;
                    SetDoFSettings(currCamera);
                    handler.proPanelGUI.cutWalls.isOn = cam.cutWalls;
                }
                MouseOrbit.handler.enabled = true;
                _callback?.Invoke();
            });
        }
        else if (cam.typeOfCam == 2)
        {
            CommonHelper.RunCoroutine(URGui.handler.GoToWalk3(cam.position, cam.euler, true, cam.fov), () => {
                UGlobalParameters.Busy = false;
                inCamera = _inCam;
                if (cam.id >= -2)
                {
                    currCamera = cam;
                    handler.proPanelGUI.cutWalls.isOn = cam.cutWalls;
                    SetDoFSettings(currCamera);
                }
                _callback?.Invoke();
            });
        }
        else
        {
            // A parented camera is detached, and any CWalker object in the scene is destroyed
            // before the camera is positioned.
            if (camUnity.transform.parent != null)
            {
                camUnity.transform.parent = null;
                CWalker walker = FindObjectOfType(typeof(CWalker)) as CWalker;
                if (walker != null)
                {
                    Destroy(walker.gameObject);
                }
            }
            camUnity.transform.position = cam.position;
            camUnity.transform.eulerAngles = cam.euler;
            camUnity.fieldOfView = cam.fov;
            inCamera = _inCam;

            if (cam.id >= -2)
            {
                currCamera = cam;
                SetDoFSettings(currCamera);
                handler.proPanelGUI.cutWalls.isOn = cam.cutWalls;
            }
            _callback?.Invoke();
            UGlobalParameters.Busy = false;
        }
    }

    /// <summary>
    /// Leaves camera mode but keeps the current view, because ResetWithoutChangeView does not move
    /// the camera.
    /// </summary>
    public void OnEscapeKey()
    {
        if (inCamera)
        {
            ResetWithoutChangeView();
        }
    }

    /// <summary>
    /// True only after a show transition has completed with _inCam set. It is cleared when a new
    /// show starts and on exit.
    /// </summary>
    public static bool inCamera = false;

    

    /// <summary>
    /// Shared DOF and clipping state. TryGetDOF and TrySetDOF copy dof from and to
    /// PostProcessingManager.
    /// </summary>
    public static DOFValue dof = new DOFValue();
    public static ClippingValue clipping = new ClippingValue();


    /// <summary>
    /// Replaces both with fresh objects holding the class defaults.
    /// </summary>
    public static void ResetCommonValues()
    {
        dof = new DOFValue();
        clipping = new ClippingValue();
    }

    public static void TryGetDOF()
    {
        dof.enabled = PostProcessingManager.DOFEnable;
        dof.aperture = PostProcessingManager.DOFAperture;
        dof.focalDistance = PostProcessingManager.DOFFocalDistance;
    }

    public static void TrySetDOF()
    {
        PostProcessingManager.DOFEnable = dof.enabled;
        PostProcessingManager.DOFAperture = dof.aperture;
        PostProcessingManager.DOFFocalDistance = dof.focalDistance;
    }

    private static void SetDoFSettings(FSCamera _cam)
    {
        if (_cam == null)
            return;

        dof.enabled = _cam.dofEnabled;
        dof.aperture = _cam.dof_aperture;
        dof.focalDistance = _cam.dof_focusLength;
        TrySetDOF();

        clipping.enabled = _cam.clippingEnabled;
        // When the record's clipping is off, the planes keep the values RestoreClipping set at the
        // start of StartShowCam.
        if (_cam.clippingEnabled)
        {
            clipping.near = _cam.nearClip;
            clipping.far = _cam.farClip;
            CCamera.current.nearClipPlane = _cam.nearClip;
            CCamera.current.farClipPlane = _cam.farClip;
        }
    }

    /// <summary>
    /// Writes the live camera's pose, clip planes and fov back into currCamera, plus the shared DOF
    /// and the orbit target when one exists. Orientation and the clipping flag are stored only
    /// while a panel row is shown, and that row's preview is then regenerated.
    /// </summary>
    public void UpdateCurrentCam()
    {
        if (currCamera == null)
            return;

        Camera camUnity = CCamera.current;

        currCamera.euler = camUnity.transform.eulerAngles;
        currCamera.position = camUnity.transform.position;
        currCamera.nearClip = camUnity.nearClipPlane;
        currCamera.farClip = camUnity.farClipPlane;
        currCamera.fov = camUnity.fieldOfView;

        if(dof != null)
        {
            currCamera.dofEnabled = dof.enabled;
            currCamera.dof_aperture = dof.aperture;
            currCamera.dof_focusLength = dof.focalDistance;
        }
        if (MouseOrbit.handler != null && MouseOrbit.handler.target != null)
        {
            currCamera.targetPosition = MouseOrbit.handler.target.position;
        }

        if (ProPanelGUI.showedCam != null)
        {
            currCamera.orientation = currentRatio;
            currCamera.clippingEnabled = clipping.enabled;
            CommonHelper.RunCoroutine(ProPanelGUI.showedCam.UpdatePreview(camUnity, currentFlat?.MyProject));
        }
    }

    public static void ResetWithoutChangeView()
    {
        inCamera = false;
        ExitFromCam();
    }

    /// <summary>
    /// Turns the row's toggle off, restores default clipping and clears currCamera.
    /// </summary>
    public static void ExitFromCam()
    {
        if (currCamera != null && currCamera.myHandler != null)
            currCamera.myHandler.showCam.isOn = false;
        RestoreClipping();

        currCamera = null;

        // DOF is switched off in post-processing, but dof.enabled is restored afterwards. Sync
        // code reading dof therefore still sees the camera's setting, for example true, while the
        // effect is off.
        if (dof != null)
        {
            bool wasEnabled = dof.enabled;
            dof.enabled = false;
            TrySetDOF();
            dof.enabled = wasEnabled;
        }
    }

    /// <summary>
    /// Near plane 0.01 and the far plane captured in Awake.
    /// </summary>
    public static void RestoreClipping()
    {
        if (CCamera.current != null)
        {
            CCamera.current.nearClipPlane = 0.01f;
            CCamera.current.farClipPlane = defaultFarClip;
        }
    }

    public static void OnCloseMenu()
    {

        Reset();

    }

    /// <summary>
    /// Clears inCamera and returns early when no camera is current. Otherwise it exits camera mode
    /// through ExitFromCam.
    /// </summary>
    public static void Reset()
    {
        inCamera = false;
        if (currCamera == null) return;
        ExitFromCam();

        if (currCamera != null && currCamera.typeOfCam == 1)
        {
            CommonHelper.RunCoroutine(URGui.handler.GoTo3D1(currCamera.position, currCamera.euler, currCamera.targetPosition, true, currCamera.fov));
        } 
        else if (currCamera != null && currCamera.typeOfCam == 2)
        {
            CommonHelper.RunCoroutine(URGui.handler.GoToWalk3(currCamera.position, currCamera.euler, true, currCamera.fov));
        }
    }
    
    /// <summary>
    /// Overwritten in Awake. The value 1000 only applies if RestoreClipping runs before any Awake.
    /// </summary>
    public static float defaultFarClip = 1000f;
}

public class DOFValue
{
    public bool enabled = false;
    public float focalDistance = 10f;
    public float aperture = 11.5f;
    /// <summary>
    /// Maps fov linearly to a lens length, where fov 30 gives 70 and fov 120 gives 10. It then
    /// halves the lens, divides by apert and by 1000. For example, fov 60 gives lens 50, and with
    /// apert 11.5 the result is about 0.00217, logged as 2.17 mm. Fov values outside 30 to 120
    /// follow the same line. In the luxcore case the fov is converted first and the result is
    /// scaled.
    /// </summary>
    public static float VrayAperture(float apert, float fov, bool luxcore = false, float widthByHeight = 1f)
    {
        if (luxcore)
        {
            fov = FOV.UnityToLuxFov(fov, widthByHeight);
        }
        float lens = ((1f - (fov - 30f) / (120f - 30f)) * (70f - 10f)) + 10f;
        float lensAperture = 0.5f * lens / apert / 1000f;

        if (luxcore)
        {
            lensAperture *= 0.6437903f;
        }

        Debug.LogFormat("aperure {0}({4} mm), f {3}, fov {1}, lens {2}", lensAperture, fov, lens, apert, lensAperture * 1000);
        return lensAperture;
    }
}

/// <summary>
/// Near and far planes applied by SetDoFSettings when a record enables clipping.
/// </summary>
public class ClippingValue
{
    public bool enabled = false;
    public float near = 0.01f;
    public float far = 200;
}
