/*
 * Holds one open project: its identifiers, a lazily created flat with its 2D and 3D builders, an
 * undo stack, a serializer and camera state kept between views. Initialize either creates an empty
 * one-floor plan or loads a saved plan, offering a newer local temporary copy and trying a
 * fallback file on failure, then creates the serializer unless the project is view-only. GoTo2D
 * and GoTo3D switch views by resetting floors and colliders and running the 3D builder. Each view
 * change goes through CallOnProjectViewModeChange, which updates In3D and notifies subscribers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Project {
    public string ProjectId { get; private set; } = string.Empty;
    public string ProjectName { get; set; } = string.Empty;
    public string WidgetURL { get; private set; } = string.Empty;

    private Flat flat;
    /// <summary>
    /// Created on first access, so the builders and any other caller share one Flat per project.
    /// </summary>
    public Flat Flat {
        get {
            if(flat == null) {
                flat = new Flat(this);
            }
            return flat;
        }
    }
    public int currStepBuidProgress;
    public bool Loaded { get; private set; }
    public bool ViewOnly { get; set; }
    public bool IsActive { get; private set; } = true;
    public bool IsProjectFileEmpty { get; private set; }
    public bool InTeam => _teamObject != null;

    /// <summary>
    /// Reading this creates the 2D builder if none exists yet.
    /// </summary>
    public bool SceneLoaded => Flat2DBuilder.Builded;
    public bool SaveInProcess => FlatSerializer != null && FlatSerializer.SaveInProcess;
    
    /// <summary>
    /// Starts in 2D and changes only through CallOnProjectViewModeChange.
    /// </summary>
    private ProjectViewMode LastProjectViewMode { get; set; } = ProjectViewMode.In2D;
    
    private Flat2DBuilder flat2DBuilder;
    public Flat2DBuilder Flat2DBuilder {
        get {
            if (flat2DBuilder == null)
            {
                flat2DBuilder = new Flat2DBuilder(Flat);
            }
            return flat2DBuilder;
        }
    }
    
    private Flat3DBuilder flat3DBuilder;
    public Flat3DBuilder Flat3DBuilder {
        get {
            if (flat3DBuilder == null)
            {
                flat3DBuilder = new Flat3DBuilder(Flat);
            }
            return flat3DBuilder;
        }
    }
    
    public UndoRedoStack UndoRedoStack { get; private set; } = new UndoRedoStack(true);
    
    private UserObject _userObject;
    private TeamObject _teamObject;
    private ProjectSerializer flatSerializer;
    public ProjectSerializer FlatSerializer => flatSerializer;
    public SaveProjectStatus LastSaveProjectStatus { get; private set; }
    public long LastSaveProjectTimeStump => flatSerializer.LastSaveTimeStamp;
    /// <summary>
    /// True for InPre3D and In3D, but false during InStartTo3D, so the 3D state counts from the
    /// moment the first floor is placed.
    /// </summary>
    public bool In3D => LastProjectViewMode == ProjectViewMode.InPre3D || LastProjectViewMode == ProjectViewMode.In3D;
    public System.Action OnPreProjectSerialize;
    public System.Action<SaveProjectStatus> OnProjectSaved;
    public System.Action<ProjectViewMode> OnProjectViewModeChange;
    public Vector3 saved3DCameraPosition = Vector3.zero;
    public Vector3 saved3DCameraTargetPosition = Vector3.zero;
    public Vector3 saved3DCameraEuler = Vector3.zero;
    public Vector3 saveCamPosition = Vector3.zero;
    public float saveOrthoSize = 1.0f;

    public Project()
    { }

    ~ Project()
    {
        flatSerializer?.Dispose();
    }

    public void Show() {
        Show(true);
    }

    public void Hide() {
        Show(false);
    }
    
    /// <summary>
    /// Showing puts the flat root at the origin. Hiding translates it by minus one million on every
    /// axis, and each further hide moves it by the same amount again. Show always resets to zero,
    /// however many hides came before.
    /// </summary>
    private void Show(bool show) {
        IsActive = show;
        if (IsActive) {
            this.Flat.RootFlat.transform.position = Vector3.zero;
        } else {
            this.Flat.RootFlat.transform.Translate(-1000000 * Vector3.one);
        }
    }

    /// <summary>
    /// Keeps WidgetURL in step with the new id; Initialize, by contrast, prefers a supplied widget
    /// URL.
    /// </summary>
    public void ResetProjectId(string projectId) {
        ProjectId = projectId;
        WidgetURL = MaketWidgetUrl;
    }
    
    // Url of the project widget
    private string MaketWidgetUrl => $"{WWWHelper.ServerApi}/projects/widget/?id={ProjectId}";
    
    /// <summary>
    /// Returns once the plan is built or has failed, and the serializer is created last so it sees
    /// the builder's final state. errorCallback runs only after both the main file and any fallback
    /// have failed.
    /// </summary>
    public IEnumerator Initialize(string pathFile, string projName, string projectId, string panoramaFile, string showingLotId,
				string substrateFile, string widgetURL, Hashtable substrates, long projLastModified, string pathFileFallback = null, 
				bool viewOnly = false, System.Action errorCallback = null, ProgressBarController progressBarController = null,
				   bool checkTemporary = true, UserObject userObject = null)
    {
	    ProjectId = projectId;
	    _userObject = userObject;
        _teamObject = userObject?.CurrentTeam;
        WidgetURL = !string.IsNullOrEmpty(widgetURL) ? widgetURL : MaketWidgetUrl;
        
        ProjectName = projName;
        ViewOnly = viewOnly;
        IsProjectFileEmpty = string.IsNullOrEmpty(pathFile);

        // create and open empty project for pre-setted Project Name before save
        if (string.IsNullOrEmpty(pathFile) && !CApplication.IsStandForServer)
        {
            // New projects get a single floor named from the translated default name plus 1. They
            // are marked as built without any loading, so SceneLoaded is true at once.
            this.Flat.AddFloor(new Floor($"{LanguageManager.GetTranslateWord("def.floor.name")} 1"));
            this.Flat.SetCurrentFloorIndex(0);
            this.Flat.SetOption(nameof(MaterialsManager.UseTrueShaderScale), true);
            this.Flat.MyProject.SetAsBuilded();
            Loaded = true;
        }
        else
        {
            if(!string.IsNullOrEmpty(panoramaFile))
                EnvLoader.panoramaFile = panoramaFile;
            
            var needLoadServerProject = true;
            
            if (checkTemporary)
            {
                // A temporary local copy is only considered when checkTemporary is set and one
                // exists for this id.
                var useTempProject = ProjectSaverStatic.HasTemporaryProject(projectId);
                if (useTempProject)
                {
                    progressBarController?.NextStep(LanguageManager.GetTranslateWord("loading project"));
                    
                    ProjectSaverStatic.loadedProjectType = useTempProject ? ProjectType.Local : ProjectType.Server;
                    if (!ProjectSaverStatic.TryGetTemporaryProject(projectId, out var buffer, out var localModified))
                    {
                        Debug.LogError("Trying to get project bytes array from disk but it is null!");
                    }

                    // A nonzero local timestamp is shifted by the NTP delta before comparison: a
                    // local value of 1000 with a delta of 5 becomes 1005, which beats a server
                    // value of 1003.
                    if (localModified != 0)
                    {
                        localModified += (int) NTPClient.DeltaTimeInSeconds;
                    }

                    Debug.Log($"Project {projectId} has temp local save at {localModified} ({new DateTime(1970, 1, 1).ToLocalTime().AddSeconds(localModified).ToString("dd.MM.yy HH:mm:ss")}), " +
                              $"server save at {projLastModified}({new DateTime(1970, 1, 1).ToLocalTime().AddSeconds(projLastModified).ToString("dd.MM.yy HH:mm:ss")}). " +
                              $"Local bytes: {buffer?.Length}");
                    
                    // The user is asked only when local bytes exist and are strictly newer than
                    // the server save.
                    if (buffer != null && buffer.Length > 0 && localModified > projLastModified)
                    {
                        var useLocal = false;
                        var waitFor = false;
                        
                        var localDate = "??.??.??";
                        var serverDate = "??.??.??";
                        try
                        {
                            localDate = new DateTime(1970, 1, 1).ToLocalTime().AddSeconds(projLastModified).ToString("dd.MM.yy HH:mm:ss");
                            serverDate = new DateTime(1970, 1, 1).ToLocalTime().AddSeconds(localModified).ToString("dd.MM.yy HH:mm:ss");
                        }
                        catch (Exception ex)
                        {
                            Debug.LogFormat("Error then create date {0}", ex.Message);
                        }
                        
                        waitFor = true;
                        // When either timestamp is zero, a prompt without dates is shown. Each
                        // button callback sets useLocal to its own value and clears waitFor, which
                        // ends the WaitWhile below.
                        ConfirmBaloonGUI.handler.CreateConfirmationBaloon(
                            LanguageManager.GetTranslateWord("warning"), 
                            projLastModified == 0 || localModified == 0 ? 
                                LanguageManager.GetTranslateWord("194_restore_from_local") : 
                                String.Format(LanguageManager.GetTranslateWord("restore_from_local"), serverDate, localDate), 
                            LanguageManager.GetTranslateWord("restore_from_local.load_local"),
                            LanguageManager.GetTranslateWord("restore_from_local.load_web"),
                            () => {
                                useLocal = false;
                                waitFor = false;
                            }, () => {
                            useLocal = true;
                            waitFor = false;
                        });
                        
                        yield return new WaitWhile(() => waitFor);
                        // Choosing local builds from the stored bytes and skips the server
                        // download. Choosing the server deletes the temporary backup, so the
                        // question is not asked again.
                        if (useLocal)
                        {
                            var fsh = ProjectSaverStatic.DeserializeProject(buffer);
                            progressBarController?.SetStepCount(Flat2DBuilder.Build2DFlatProgressStepsCount(fsh?.floors?.Count));
                            yield return Build2DFlat(fsh, null, _useSettings: true, progressBarController: progressBarController);
                            needLoadServerProject = false;
                        }
                        else
                        {
                            ProjectSaverStatic.RemoveTemporaryProjectBackup(projectId);
                        }
                    }
                }
            }
            
            // build flat from save file
            if (needLoadServerProject)
            {
                bool loadProjectErr = false;
                yield return Build2DFlat(pathFile, () => {
                    loadProjectErr = true;
                }, substrates, progressBarController: progressBarController);

                // The fallback file is tried only after the main file has failed, and
                // errorCallback goes to that second attempt. Without a fallback, the error is
                // reported at once.
                if (loadProjectErr && !string.IsNullOrEmpty(pathFileFallback))
                {
                    yield return Build2DFlat(pathFileFallback, errorCallback, substrates);
                }
                else if (loadProjectErr)
                {
                    errorCallback?.Invoke();
                }
            }
            
            var criticalReboot = ProfileManager.GetSettingByNameJSON("criticalReboot");
            // The notice is shown only for the project named in the criticalReboot setting, and
            // the setting is then removed so it appears once.
            if (criticalReboot != null && projectId == criticalReboot.TryGetString("projectId"))
            {
                ConfirmBaloonGUI.handler.CreateConfirmationBaloon(string.Empty,
                    String.Format(LanguageManager.GetTranslateWord("project.restored_after_critical"),
                        new DateTime(1970, 1, 1).ToLocalTime().AddSeconds(projLastModified)
                            .ToString("dd.MM.yy HH:mm:ss")),
                    "Ok", string.Empty, null, () => { }, true, true);
                ProfileManager.RemoveSetting("criticalReboot");
            }
        }
        
        // View-only projects get no serializer, so SaveNow does nothing and SaveAndDestroy returns
        // without destroying.
        if (!viewOnly)
        {
            InitSerializer(_userObject, _teamObject);
        }
    }

    public void InitSerializer(UserObject userObject = null, TeamObject teamObject = null)
    {
        // Passes the 2D builder's StateFromBuilded, or null when no 2D builder has been created.
        flatSerializer = new ProjectSerializer(this, flat2DBuilder?.StateFromBuilded, userObject, teamObject, CallOnProjectSaved, CallOnPreProjectSerialize);
    }

    public IEnumerator Build2DFlat(string url, System.Action errorCallback, Hashtable substrates = null, bool showErrorMessage = true, ProgressBarController progressBarController = null)
    {
        Debug.Log("Start load project '" + url + "'");
        progressBarController?.NextStep(LanguageManager.GetTranslateWord("loading project"));
        
        // Download with a 60-second timeout; ThreeTriesWebRequest may replace the request through
        // its callback, so the error and data are read from the latest one.
        var www = WWWHelper.GetUWR(url);
        www.timeout = 60;
        yield return WWWHelper.ThreeTriesWebRequest(www, w => www = w);
        
        // A failed download shows the dialog only when showErrorMessage is set, calls
        // errorCallback and stops before any deserialization.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogWarning($"Load project error: {www.error}");
            if (showErrorMessage)
            {
                ConfirmBaloonGUI.handler.CreateConfirmationBaloon(string.Empty,
                    LanguageManager.GetTranslateWord("error_open_project1"), LanguageManager.GetTranslateWord("217_yes"),
                    LanguageManager.GetTranslateWord("218_no"), null, () => UIAPI.OpenCabinet("layouts"), true, true);
            }

            errorCallback?.Invoke();
            yield break;
        }
        
        Debug.Log("Project loaded!");
        
        var data = ProjectSaverStatic.DeserializeProject(www.downloadHandler.data);
        // Step count is set from the number of floors before building, so the progress bar matches
        // the work about to run.
        progressBarController?.SetStepCount(Flat2DBuilder.Build2DFlatProgressStepsCount(data?.floors?.Count));
        yield return Build2DFlat(data, errorCallback, true, substrates, progressBarController);
    }

    public IEnumerator Build2DFlat(FSFlat fsFlat, System.Action errorCallback, bool _useSettings = true, Hashtable substrates = null, ProgressBarController progressBarController = null)
    {
        var errorBuild = false;
        // Both a null FSFlat and an error reported by the builder end in errorCallback plus the
        // error dialog. CallOnFlatChange runs only on success.
        if (fsFlat != null)
        {
            yield return Flat2DBuilder.Build(fsFlat, _useSettings, substrates,
                err => { errorBuild = true; }, progressBarController);
        }
        else
        {
            errorBuild = true;
        }

        if (errorBuild)
        {
            errorCallback?.Invoke();
            ConfirmBaloonGUI.handler.CreateConfirmationBaloon(
                string.Empty, LanguageManager.GetTranslateWord("error_open_project1"),
                LanguageManager.GetTranslateWord("217_yes"), LanguageManager.GetTranslateWord("218_no"),
                null, () => {
                    UIAPI.OpenCabinet("layouts");
                });
            yield break;
        }
        Flat.CallOnFlatChange();
    }
    
    /// <summary>
    /// Serializer callback: the status is stored before subscribers are told, so they can read
    /// LastSaveProjectStatus.
    /// </summary>
    private void CallOnProjectSaved(SaveProjectStatus status) {
        LastSaveProjectStatus = status;
        OnProjectSaved?.Invoke(status);
    }
    
    /// <summary>
    /// Single entry point for view changes, so In3D and subscribers always see the same mode.
    /// </summary>
    private void CallOnProjectViewModeChange(ProjectViewMode mode) {
        Debug.Log($"On view mode change fo {ProjectId}, on {mode}");
        
        LastProjectViewMode = mode;
        OnProjectViewModeChange?.Invoke(mode);
    }

    private void CallOnPreProjectSerialize() {
        OnPreProjectSerialize?.Invoke();
    }

    public IEnumerator SaveNow() {
        if (flatSerializer != null)
        {
	        yield return flatSerializer.SerializeAndSaveNow();
        }
    }

    /// <summary>
    /// A project without a serializer is left undestroyed; otherwise a final save completes before
    /// disposal.
    /// </summary>
    public IEnumerator SaveAndDestroy()
    {
        if (flatSerializer == null)
        {
            yield break;
        }
        
        yield return SaveNow();
        yield return DisposeAndDestroy();
    }
    
    /// <summary>
    /// One frame passes between disposing the serializer and destroying the flat root.
    /// </summary>
    public IEnumerator DisposeAndDestroy()
    {
        flatSerializer?.Dispose();
        yield return null;
        UnityEngine.Object.Destroy(this.Flat.RootFlat);
    }
    
    public void SetAsBuilded() {
        Flat2DBuilder.SetAsBuilded(true);
    }
    
    /// <summary>
    /// Also resets the global UseTrueShaderScale flag, which new projects set to true.
    /// </summary>
    public void Clear() {
        MultiselectManager.UnselectAll();
        Flat.DestroyAll();
        MaterialsManager.UseTrueShaderScale = false;
    }

    /// <summary>
    /// Camera state is saved only from full In3D, not from InPre3D or InStartTo3D, so an unfinished
    /// 3D entry does not overwrite the saved view. The mode switches to In2D only after floors are
    /// reset and one frame has passed.
    /// </summary>
    public IEnumerator GoTo2D() {
        DevDebug.Log("GoTo2D");
        
        // Save position camera at 3D
        if (LastProjectViewMode == ProjectViewMode.In3D) {
            saved3DCameraTargetPosition = MouseOrbit.TargetCamPosition;
            saved3DCameraPosition = CCamera.main.transform.position;
            saved3DCameraEuler = CCamera.main.transform.eulerAngles;
        }
        
        PrepareToGoTo2D();

        Reset2DToCurrent();
        
        ResetFloor3DRootsFor2D();

        yield return null;
        
        CallOnProjectViewModeChange(ProjectViewMode.In2D);
    }
    
    /// <summary>
    /// Rebuilding runs only in a 3D mode. Walking state and camera position are captured before
    /// GoTo2D, so the project can return to walking at the same spot or to the orbit 3D view.
    /// </summary>
    public IEnumerator Rebuild3D() {
        if (!In3D) {
            yield break;
        }

        var wasWalkState = URGui.walking;
        var camPos = CCamera.main.transform.position;
        
        // Go in 2d mode
        yield return GoTo2D();

        if (wasWalkState) {
            yield return URGui.handler.GoToWalk(camPos);
        } else {
            yield return GoTo3D(); 
        }
    }
    
    /// <summary>
    /// Reapplies the current floor index, then hides 3D on every floor and 2D on every floor except
    /// the current one.
    /// </summary>
    private void Reset2DToCurrent() {
	    Flat.SetCurrentFloorIndex(Flat.currentFloorIndex);
        HiddenControlPanel.exportFullHouse = false; 
        foreach (var floor in Flat.floors) {
            floor.Hide(hide2d: floor != Flat.currentFloor, hide3d: true, shifting: true);    
        }
    }
    
    /// <summary>
    /// Sets each built floor's 3D root back to y 0, undoing the vertical stacking from the 3D build
    /// while keeping x and z.
    /// </summary>
    private void ResetFloor3DRootsFor2D()
    {
	    foreach (var floor in Flat.floors) {
		    if (floor.root3DObject != null) {
				floor.root3DObject.transform.position = new Vector3(floor.root3DObject.transform.position.x, 0, floor.root3DObject.transform.position.z);    
			}
	    }
    }
    
    /// <summary>
    /// Every floor's furniture switches to its 2D icon with colliders off, and roof colliders are
    /// disabled. Furniture colliders on the current floor are then switched back on, so only that
    /// floor stays clickable in 2D.
    /// </summary>
    private void PrepareToGoTo2D() {
        if (Flat.floors != null) {
            foreach (Floor floor in Flat.floors) {
                if (floor.furnitures != null) {
                    for (int i = 0; i < floor.furnitures.Count; i++) {
                        var furn = floor.furnitures[i];
                        if (furn == null) continue;
                        furn.Show2DIcon();
                        furn.ActivateColliders(false);
                    }
                }
                
                if (floor.roofs != null && floor.roofs.Count > 0) {
                    for (int i = 0; i < floor.roofs.Count; i++) {
                        if (floor.roofs[i].instanceGO != null) {
                            var cols = floor.roofs[i].instanceGO.GetComponentsInChildren<Collider>();
                            foreach (var col in cols) {
                                col.enabled = false;
                            }
                        }
                    }
                }
            }   
        }
        Activate2DFurnitureColliders(true);
        Flat.currentFloor.ShowSizes(Plan2DFilter.showSize);
    }

    /// <summary>
    /// Each collider on the current floor's furniture is enabled unless the piece is HiddenByGroup.
    /// Null entries and furniture without a collider are skipped.
    /// </summary>
    public void Activate2DFurnitureColliders(bool act) {
        if(Flat.currentFloor == null || Flat.currentFloor.furnitures == null)
			return;
		for(int i=0; i< Flat.currentFloor.furnitures.Count; i++){
			var f = Flat.currentFloor.furnitures[i];
			if(f != null && f.GetComponent<Collider>() != null)
				f.GetComponent<Collider>().enabled = !f.HiddenByGroup;
		}
	}
    
    /// <summary>
    /// Starts in InStartTo3D and saves the 2D camera position and ortho size.
    /// </summary>
    public IEnumerator GoTo3D(System.Action onFirstFloorBuildedCallback = null) {
        CallOnProjectViewModeChange(ProjectViewMode.InStartTo3D);

        // Save camera
        saveCamPosition = CCamera.main.transform.position;
        saveOrthoSize = CCamera.main.orthographicSize;
        
        // Start 3D building
        bool importanFurnLoaded = false;
        // The 3D build runs as a separate coroutine and goes on loading the rest of the furniture
        // after this method returns. Its first-floor callback hides sizes and moves to InPre3D.
        CommonHelper.RunCoroutine(Flat3DBuilder.Build3D(
	        callbackFirstFloorBuilded: (() => {
	        
		        Flat.currentFloor.ShowSizes(false);
		        CallOnProjectViewModeChange(ProjectViewMode.InPre3D);
		        onFirstFloorBuildedCallback?.Invoke();
	        }),
	        callbackImportnatFurnLoaded: (() => {
		        importanFurnLoaded = true;
	        })));

        // Await for preload furniture 
        while (!importanFurnLoaded) {
            yield return null;
        }

        Activate2DFurnitureColliders(true);
        CallOnProjectViewModeChange(ProjectViewMode.In3D);
    }
}
