/*
 * Runs an isolated model-editing mode for one library lot. Show works on a copy of the lot and
 * builds a preview rig far below the scene: a root, an orbiting camera root, a target and a grid.
 * It then parks the main camera's settings and loads the lot as a furniture object under that
 * root. A coroutine hides the grid while the camera is below it. Hide asks whether to save
 * changes, with different prompts when offline and online. It may write importer config modifiers
 * and save the copy, or a new lot, through the library. It then restores the camera and global
 * controls and destroys the rig. Show must come after Init, and each Show is expected to be ended
 * by Hide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;


public class UITObjImporter : IIsolateMode {    

    private UITObjImporterWindow uITObjImporterWindow;

    private POPObject pOPObject;

    /// <summary>
    /// Library category that holds the lot; it is passed to SaveLot so the saved lot goes back to
    /// the same category.
    /// </summary>
    private Category myTrullyLotCategory;
    /// <summary>
    /// Edited copy of the lot; all changes and saves go through this copy, while currOriginalLot is
    /// only touched to mark its queue status.
    /// </summary>
    private Lot currCopyLot;
    private Lot currOriginalLot;
    private Project projectForInstance;
    /// <summary>
    /// Static so other code can check whether the mode is open; it also keeps the grid watcher
    /// coroutine running.
    /// </summary>
    public static bool IsActive { get; private set; }

    public bool DisbleDeselect => true;

    private GameObject RootObject { get; set; }
    private GameObject CameraRootObject { get; set; }

    /// <summary>
    /// The preview rig sits 100 units below the world origin, at (0, -100, 0), away from the normal
    /// scene.
    /// </summary>
    private static Vector3 RootCenter => -100f * Vector3.up;

    /// <summary>
    /// Counts as changed when the undo stack is not empty or the copy has any HModifiers. A null
    /// copy gives false, because the null-conditional count compares as false.
    /// </summary>
    private bool lotHasChanges => UndoRedo.UndoCount > 0 || currCopyLot?.HModifiers.Count > 0;

    private string lotCaptionOnStart = "";

    private BaseLibrary eLibrary;

    private Telromex.ModelsImporter.ObserverChangesModel modelObserver;

    private const string MODIFIER_NAME_ObjectImporterConfig = "ObjectImporterConfig";
    private const string MODIFIER_NAME_ImportConfig = "ImportConfig";
    private const string OPTION_NAME_ImportPipelineHQ = "ImportPipelineHQ";

    public void Init(VisualElement windowParent) {
        uITObjImporterWindow = new UITObjImporterWindow();
        uITObjImporterWindow.Init(windowParent);
        
    }

    /// <summary>
    /// Entry point. It copies the lot, builds the rig, hides environments and navigation, and
    /// starts the load coroutine. Loading happens asynchronously, so the model is not ready when
    /// Show returns.
    /// </summary>
    public void Show(Lot lot, BaseLibrary library) {
        MultiselectManager.UnselectAll(true, true);
        currOriginalLot = lot;
        currCopyLot = new Lot(lot);
        // The copy starts with no source GameObject, so loading builds a new instance rather than
        // reusing the original's.
        currCopyLot.sourceGO = null;
        // When the render file is a ".pab" file, the copy's unity3d URL and md5 are taken from the
        // original's render file fields.
        if (!string.IsNullOrEmpty(currCopyLot.renderFileURL) && currCopyLot.renderFileURL.Contains(".pab")) {
            currCopyLot.unity3dURL = lot.renderFileURL;
            currCopyLot.unity3dURLmd5    = lot.renderFileURLMd5;
        }

        // The starting caption is kept so OnExitFromMode can put it back when nothing is saved or
        // the lot is saved as new.
        lotCaptionOnStart = lot.caption;
        eLibrary = library;
        // Must run before Prepare and CameraWatcherGridcontrol, which use CameraRootObject,
        // camTarget, mouseOrbit and mrGrid.
        PrepareRoot();
        
        myTrullyLotCategory = eLibrary?.Library.GetCategoryContainsLot(currCopyLot);
        CommonHelper.RunCoroutine(ProjectsManager.CurrentFlat.SetActiveEnvironments(false));
        UGlobalParameters.handler.hcp.HideURList();
        URGui.ShowNaviArrows(false);
        IsActive = true;
        HoverManager.Hovered = null;
        StoreManager.OnUpdateStore += OnUpdateStore;
        OnUpdateStore();

        // Two steps, matching the two NextStep calls in LoadObject.
        ProgressBarController pBar = new ProgressBarController(2);
        // When loading ends, a model is highlighted. With no model, the mode is left straight away
        // without the save prompt.
        CommonHelper.RunCoroutine(Prepare(currCopyLot, CCamera.main, pBar), () => {
            if (currModel != null)
                HighlightManager.Highlight(currModel, true);
            else {
                Hide(false);
            }
            pBar.Stop();
        });

        MouseControl.Enable = false;
        UITMain.ActivateIsolateMode(false, true, true,this);
        CommonHelper.RunCoroutine(CameraWatcherGridcontrol(CameraRootObject.transform, mrGrid));
    }


    private void CenterCamera() {
        mouseOrbit.CenterCamera(CCamera.main, currModel.GetTrullyBoundsOfHierarchy());
    }

    /// <summary>
    /// Exit is asynchronous: with checkChages true, the coroutine may wait on a dialog, or stop and
    /// stay in the mode.
    /// </summary>
    public void Hide(bool checkChages = true) {
        CommonHelper.RunCoroutine(OnExitFromMode(checkChages));
    }

    IEnumerator OnExitFromMode(bool checkChages = true) {
        if (checkChages) {
            if (lotHasChanges) {
                // Prompts appear only for editable models with changes; otherwise the code goes
                // straight to teardown.
                if (currCopyLot != null && currCopyLot.IsEditableModel) {
                    bool wait = true;
                    // Offline there is no saving. One dialog answer only clears wait, and the
                    // coroutine breaks out and stays in the mode. The other also sets exit, so
                    // teardown goes ahead without saving.
                    if (!StatusManager.ConnectedToServer) {
                        bool exit = false;
                        ConfirmBaloonGUI.handler.CreateConfirmationBaloon(
                            LanguageManager.GetTranslateWord("warning"),
                            LanguageManager.GetTranslateWord("modelimporter.exit no internet"),
                            LanguageManager.GetTranslateWord("217_yes"),
                            LanguageManager.GetTranslateWord("218_no"),
                            () => {
                                wait = false;
                            }
                            ,
                            () => {
                                wait = false;
                                exit = true;
                            }
                            , true);
                        yield return new WaitWhile(() => { return wait; });
                        wait = true;
                        if (!exit) {
                            yield break;
                        }
                    }
                    else {
                        // Online dialog with three outcomes. The first callback sets save (save
                        // over the copy), the second sets save and asNew, and the third
                        // ("dont_save") leaves both false and just exits.
                        bool save = false;
                        wait = true;
                        bool asNew = false;
                        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys(
                            "warning",
                            "modelimporter.save model",
                            "save as new",
                            "save current",
                            new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f),
                            () => {
                                save = true;
                                wait = false;
                            }
                            ,
                            () => {
                                asNew = true;
                                save = true;
                                wait = false;
                            }
                            ,
                            () => {
                                wait = false;
                            }
                            , false,false, "dont_save");
                        yield return new WaitWhile(() => { return wait; });
                        if (save) {
                            UGlobalParameters.Busy = true;
                            // The furniture object's current options are stored as JSON under the
                            // ObjectImporterConfig modifier. Prepare reads them back on the next
                            // load.
                            var d = new Hashtable() { { "options", (pOPObject as SurfacedObject).GetOptions() } };

                            currCopyLot.Set2DModifierValues(MODIFIER_NAME_ObjectImporterConfig, new List<string>() {
                                JSON.JsonEncodeH(d, true)
                            });

                            // Makes sure the import config "parameters" contain ImportPipelineHQ.
                            // A missing modifier gets a new table. An empty value becomes
                            // "ImportPipelineHQ". A value "A" becomes "A;ImportPipelineHQ". A
                            // value that already contains it stays the same.
                            Hashtable importConfig = null;
                            if (!currCopyLot.HasModifier(MODIFIER_NAME_ImportConfig)) {
                                importConfig = new Hashtable() { { "parameters", OPTION_NAME_ImportPipelineHQ} };
                            }else {
                                importConfig = JSON.JsonDecodeH(currCopyLot.Get2DModifierValue(MODIFIER_NAME_ImportConfig, ""));

                                var opt = CUtility.TryGetString(importConfig, "parameters", string.Empty);
                                if (string.IsNullOrEmpty(opt)) {
                                    opt = OPTION_NAME_ImportPipelineHQ;
                                }else if (!opt.Contains(OPTION_NAME_ImportPipelineHQ)) {
                                    opt += ";" + OPTION_NAME_ImportPipelineHQ;
                                }
                                CUtility.TrySetValue(importConfig,"parameters", opt);
                            }
                            currCopyLot.Set2DModifierValues(MODIFIER_NAME_ImportConfig, new List<string>() {
                                JSON.JsonEncodeH(importConfig, true)
                            });

                            // The "InitState" modifier values are removed before saving.
                            currCopyLot.Remove2DModifierValues("InitState");
                            // The observer's change data decides in SaveLotIE whether an import
                            // task is created. A null observer passes null, which gives no task.
                            yield return SaveLotIE(modelObserver?.GetImportDataByChanges(),asNew);
                            UGlobalParameters.Busy = false;
                        }
                        // Uses the non-short-circuit | on two bools. The caption goes back to its
                        // start value when nothing was saved or when the copy was saved as a new
                        // lot.
                        if (!save | asNew) {
                            currCopyLot.caption = lotCaptionOnStart;
                        }
                    }
                }
            }
        }
        // Teardown order matters. The model is un-highlighted before Clear destroys it. IsActive
        // goes false, which ends the grid watcher. ReturnCameraBack reparents the main camera out
        // of CameraRootObject before Clear destroys RootObject and its children.
        modelObserver = null;
        HighlightManager.Dislight(currModel);
        uITObjImporterWindow.HideWindow();
        IsActive = false;
        UITMain.DeactivateIsolateMode(false, true);
        HoverManager.Hovered = null;
        URGui.ShowNaviArrows(UserSettings.ShowNaviArrows);
        GLobalUI.handler.CheckStandalone();
        StoreManager.OnUpdateStore -= OnUpdateStore;
        CommonHelper.RunCoroutine(ProjectsManager.CurrentFlat.RevertActiveValueEnvironments());
        ReturnCameraBack(CCamera.main);
        MouseControl.Enable = true;
        Clear();
    }


    /// <summary>
    /// Checks the change and editability conditions again, so it does nothing for an unchanged or
    /// non-editable lot.
    /// </summary>
    IEnumerator SaveLotIE(Hashtable importData,bool asNew) {
        if (lotHasChanges) {
            if (currCopyLot != null && currCopyLot.IsEditableModel) {

                // An import task is requested only when the observer reports at least one change;
                // null or empty data gives false.
                bool createTaskImport = importData?.Count > 0;

                if (asNew) {
                    // Saving as new uses a further copy with an empty id. sourceLotId links it to
                    // the copy's id, and the original lot is left as it was.
                    var copiedLot = new Lot(currCopyLot);
                    copiedLot.id = "";
                    yield return eLibrary.SaveLot(copiedLot,
                        l => {

                            UITHintManager.ShowHintFromTranslation("lot saved");
                        },
                        err => {
                            UITHintManager.ShowHintFromTranslation("error saving lot");
                        },
                        myTrullyLotCategory,
                        pOPObject,
                        createTaskImport,
                        !createTaskImport,
                        importData: importData,
                        sourceLotId: currCopyLot.id

                        );
                }
                else {
                    yield return eLibrary.SaveLot(currCopyLot,
                        l => {
                            UITHintManager.ShowHintFromTranslation("lot saved");

                            // Only when saving over the lot and an import task was created is the
                            // original lot marked as queued.
                            if (createTaskImport) {
                                currOriginalLot.MarStatusInQueue();
                            }
                        },
                        err => {
                            UITHintManager.ShowHintFromTranslation("error saving lot");
                        }
                        ,myTrullyLotCategory
                        ,pOPObject
                        ,createTaskImport
                        , !createTaskImport
                        ,importData: importData
                        );
                }


            }
        }
    }

    private void OnUpdateStore(Hashtable _data = null) {
    }

    /// <summary>
    /// Builds the rig only when RootObject is null. Clear destroys it, so every Show after a Hide
    /// builds it again.
    /// </summary>
    private void PrepareRoot() {
        if (RootObject == null) {
            RootObject = new GameObject("Model preview Root");
            RootObject.transform.position = RootCenter;

            CameraRootObject = new GameObject("Camera Root");

            CameraRootObject.transform.SetParent(RootObject.transform);

            // Offset of 5 along forward, pitched up 30° and then turned 45° about up: about (3.06,
            // 2.5, 3.06) from the root. The camera looks down at the model from a diagonal.
            CameraRootObject.transform.localPosition = 5f * (Quaternion.AngleAxis(45f, Vector3.up)
                * Quaternion.AngleAxis(-30f, Vector3.right) * Vector3.forward);

            CameraRootObject.transform.LookAt(RootCenter);

            // The camera root is inactive while SimpleMouseOrbit is added and set up, so Unity
            // defers the component's Awake/OnEnable until the fields are filled in.
            CameraRootObject.SetActive(false);

            camTarget = new GameObject("Camera target");

            camTarget.transform.SetParent(RootObject.transform);

            mouseOrbit = CameraRootObject.AddComponent<SimpleMouseOrbit>();
            mouseOrbit.distance = 10f;
            mouseOrbit.yMinLimit = -80f;
            mouseOrbit.scrollSpeed = 220f;
            mouseOrbit.xSpeed = mouseOrbit.ySpeed = 470f;
            mouseOrbit.target = camTarget.transform;
            // Orbit stays off until ActivateCameraControl has moved the main camera into the rig.
            mouseOrbit.enabled = false;

            CameraRootObject.SetActive(true);

            //// create grid
            GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
            mrGrid = plane.GetComponent<MeshRenderer>();
            mrGrid.sharedMaterial.shader = Shader.Find("Unlit/Texture");
            // The grid takes its texture from the scene object named "WorkPlane" and tiles it 10
            // times across the plane.
            mrGrid.sharedMaterial.mainTexture = GameObject.Find("WorkPlane").GetComponent<Renderer>().sharedMaterial.mainTexture;
            mrGrid.sharedMaterial.mainTextureScale = 10 * Vector2.one;
            plane.transform.SetParent(RootObject.transform);
            plane.transform.localPosition = Vector3.zero;
            plane.transform.localRotation = Quaternion.identity;
        }
    }


    /// <summary>
    /// Per-session state shared by the coroutines. currModel is set by LoadObject, and camTarget is
    /// the orbit pivot created in PrepareRoot.
    /// </summary>
    GameObject currModel, camTarget;
    SimpleMouseOrbit mouseOrbit;
    MeshSimplify meshSimplify;
    RuntimeMeshSimplifier rtMeshSimplify;
    MeshRenderer mrGrid;
    int startTrisCount;

    /// <summary>
    /// Sets up the camera first, then loads the model with the options stored under
    /// ObjectImporterConfig. If no model results, it clears Busy and stops. Show's completion
    /// callback then leaves the mode.
    /// </summary>
    IEnumerator Prepare(Lot l, Camera cam, ProgressBarController progressBar = null) {
        UGlobalParameters.Busy = true;
        yield return ActivateCameraControl(cam);
        var data = JSON.JsonDecodeH(l.Get2DModifierValue(MODIFIER_NAME_ObjectImporterConfig, ""));
        yield return LoadObject(l,CUtility.TryGetString(data, "options", ""),null, progressBar);
        if (currModel == null) {
            UGlobalParameters.Busy = false;
            yield break;
        }
        CenterCamera();
        UGlobalParameters.Busy = false;

        uITObjImporterWindow.ShowObjectSettings(pOPObject);
    }

    IEnumerator LoadObject(Lot l, string options, Action<bool> callback = null, ProgressBarController progressBar = null) {
        progressBar?.NextStep(LanguageManager.GetTranslateWord("modeleditor.model.load"));

        // The background project with one floor is created once and reused for later loads; the
        // instance is placed on that floor, not in the user's flat.
        if (projectForInstance == null) {
            projectForInstance = new Project();
            projectForInstance.ResetProjectId("model_editor");
            var ffloor = new Floor();
            projectForInstance.Flat.AddFloor(ffloor);
            ProjectsManager.AddToBackgound(projectForInstance);
        }
         var cpl = l;
        yield return cpl.LoadObjects();

        progressBar?.NextStep(LanguageManager.GetTranslateWord("modeleditor.model.create"));

        // Only FurnitureControl instances are supported; for other types the hint is shown and
        // loading stops with currModel unchanged.
        pOPObject = EndDragLotFunctions.AddLotToScene(projectForInstance.Flat.currentFloor, cpl);
        

        var fc = pOPObject as FurnitureControl; 
        if (fc == null) {
            UITHintManager.ShowHintFromTranslation("this lot is not supported");
            callback?.Invoke(false);
            yield break;
        }

        // Options are applied before the instance is waited on, so the model is built with the
        // stored importer settings.
        fc.SetupOptions(options);

        if (URGui.in2D) {
            yield return fc.InstanceGO(Vector3.zero);
        }
        // Waits frame by frame until the furniture object reports loaded; there is no timeout.
        while (!fc.loaded)
            yield return null;

        currModel = pOPObject.instanceGO;
        if (currModel == null) {
            UITHintManager.ShowHintFromTranslation("error then load model");
            callback?.Invoke(false);
            yield break;
        }


        // The model is placed at the root's origin, so the camera offsets and grid line up with
        // it.
        currModel.transform.parent = RootObject.transform;
        currModel.transform.localPosition = Vector3.zero;
        currModel.transform.localRotation = Quaternion.identity;
        currModel.AddComponent<LocalAxisGLDrawer>();

        startTrisCount = currModel.GetTrisCountOfHierarchy();

        // The change observer is created after the model is placed. GetImportDataByChanges then
        // reports what changed relative to this state.
        modelObserver = new Telromex.ModelsImporter.ObserverChangesModel(currModel);
    }


    /// <summary>
    /// Main camera state saved by ActivateCameraControl and restored by ReturnCameraBack; the
    /// initial values apply only if restore runs before a save.
    /// </summary>
    Transform saveCamParent;
    Vector3 saveCamPos;
    Quaternion saveCamRot;
    CameraClearFlags saveClearFlags = CameraClearFlags.Skybox;
    bool saveOrthograpthic = true;
    float saveOrthographicSize = 1f;
    int saveCullingMask;
    float saveFarCliping = 1000f;
    float saveNearCliping = 0.15f;

    bool mouseLookActive = false, cWalkerActive = false, mouseOrbitActive = false, cameraControlEnable = false;


    /// <summary>
    /// Saves the camera and global camera-controller flags, turns those controllers off, and waits
    /// three frames before taking over the camera.
    /// </summary>
    IEnumerator ActivateCameraControl(Camera cam) {
        saveCamParent = cam.transform.parent;
        saveCamPos = cam.transform.position;
        saveCamRot = cam.transform.rotation;
        saveClearFlags = cam.clearFlags;
        saveOrthograpthic = cam.orthographic;
        saveOrthographicSize = cam.orthographicSize;
        saveCullingMask = cam.cullingMask;
        saveFarCliping = cam.farClipPlane;
        saveNearCliping = cam.nearClipPlane;

        mouseOrbitActive = MouseOrbit.Active;
        mouseLookActive = MouseLook.Active;
        cWalkerActive = CWalker.Active;
        cameraControlEnable = CameraControl.Enable;

        MouseOrbit.Active = false;
        CameraControl.Enable = false;
        MouseLook.Active = false;
        CWalker.Active = false;

        PostProcessingManager.EdgeDetectEnable = true;


        yield return null;
        yield return null;
        yield return null;

        cam.cullingMask = URGui.mask3D;
        cam.orthographic = false;
        cam.farClipPlane = 90f;
        cam.nearClipPlane = 0.01f;
        cam.transform.SetParent(CameraRootObject.transform);
        cam.transform.localPosition = Vector3.zero;
        cam.transform.localRotation = Quaternion.identity;
        cam.clearFlags = CameraClearFlags.SolidColor;
        // The pivot sits at half the lot height. With size.y = 2, the target is at (0, -99, 0),
        // and the camera root is lifted by 1 on top of the diagonal offset.
        camTarget.transform.position = RootCenter + 0.5f * currCopyLot.size.y * Vector3.up;
        CameraRootObject.transform.localPosition = currCopyLot.size.y * 0.5f * Vector3.up +
            5f * (Quaternion.AngleAxis(45f, Vector3.up)
            * Quaternion.AngleAxis(-30f, Vector3.right) * Vector3.forward);
        CameraRootObject.transform.LookAt(camTarget.transform);
       
        mouseOrbit.enabled = true;
    }

    /// <summary>
    /// Restores everything ActivateCameraControl saved. The world position and rotation are set
    /// first, and then the parent is assigned, which keeps that world pose.
    /// </summary>
    void ReturnCameraBack(Camera cam) {
        mouseOrbit.enabled = false;
        cam.clearFlags = saveClearFlags;

        cam.orthographic = saveOrthograpthic;
        cam.orthographicSize = saveOrthographicSize;

        cam.transform.SetPositionAndRotation(saveCamPos, saveCamRot);
        cam.cullingMask = saveCullingMask;

        cam.farClipPlane = saveFarCliping;

        cam.nearClipPlane = saveNearCliping;
        cam.transform.parent = saveCamParent;

        MouseOrbit.Active = mouseOrbitActive;
        MouseLook.Active = mouseLookActive;
        CWalker.Active = cWalkerActive;
        CameraControl.Enable = cameraControlEnable;

        URGui.handler.UpdateEdgeDetector();
    }

    /// <summary>
    /// Checks about every 0.01 s and shows the grid only while the camera root is above the root
    /// plane (local y &gt; 0). It stops when the mode closes or either object is destroyed.
    /// </summary>
    IEnumerator CameraWatcherGridcontrol(Transform camRoot, MeshRenderer mrGrid) {
        var yi = new WaitForSeconds(0.01f);
        while (IsActive) {
            yield return yi;
            if (camRoot==null|| mrGrid==null) {
                yield break;
            }
            mrGrid.enabled = camRoot.localPosition.y > 0;
        }
    }

    /// <summary>
    /// Destroys the whole rig, including the grid, camera root and model parented under RootObject.
    /// A furniture object is flagged DoNotPoolCounter before DestroyThis.
    /// </summary>
    void Clear() {
        GameObject.Destroy(RootObject);

        if ((pOPObject as FurnitureControl)!=null) {
            (pOPObject as FurnitureControl).DoNotPoolCounter = true;
        }
        pOPObject.DestroyThis();
        currOriginalLot = currCopyLot = null;

        myTrullyLotCategory = null;

        eLibrary = null;
    }

    /// <summary>
    /// Starts the exit coroutine and always returns false; leaving the mode finishes later, inside
    /// Hide.
    /// </summary>
    public bool TryExitFromMode() {
        Hide();
        return false;
    }
}
