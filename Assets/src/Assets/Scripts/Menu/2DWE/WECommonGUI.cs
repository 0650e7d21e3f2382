/*
 * Runs the 2D window-opening editor. It builds a graph of points and lines under shared parent
 * objects and finds the closed sections those lines enclose. The outer section's bounds set the
 * window size. Edits such as dragging in lines, mouldings and sills, resizing, uniting sections or
 * deleting go between InitURState and CheckAddUR. Those two export the whole graph through
 * ExportForUR into an FSParametricHole before and after the edit, and push an undo step only if
 * something changed. CreateFromFSPHUR rebuilds the graph from such a snapshot, so the same format
 * serves loading a lot, undo and redo. A static handler set in Awake lets the static creation
 * helpers and the view-mode switch reach scene objects, and points, lines, sections and unions all
 * draw ids from one shared counter.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// Single scene instance reached through the static handler. Most static members below dereference
/// handler, so they need Awake to have run first.
/// </summary>
public class WECommonGUI : MonoBehaviour
{
    /// <summary>
    /// point and line are templates. New points are cloned under point's parent and new lines under
    /// lines, and ExportForUR, GetPointByID and GetLineByID search the parents of point and line
    /// for the live graph.
    /// </summary>
    public GameObject editorUI, point, line, lines, sectionPrefab, sUnionPrefab, sections;
    [SerializeField]
    public GameObject objectsGo, handle, windowGO;
    public GameObject h_maldingGO, v_maldingGO, sillGO;
    public GameObject parent_2d, parent_3d;
    public static WECommonGUI handler;
    public CanvasGroup topButtonsCG;

	/// <summary>
	/// Outer profile size of the current profile, or (0.8, 0.035) when there is none. Its y
	/// component is used as the frame width added on each side of the outer section, and its x
	/// component offsets sills downward. Assigned values are discarded.
	/// </summary>
	public Vector2 currentProfSize {
		get {
			return weditorUI.currentProfile != null ? weditorUI.currentProfile.GetOutbaseSize() : new Vector2(0.8f, 0.035f);
		}
		set {
			
		}
	}
	
	/// <summary>
	/// Same fallback as currentProfSize, but read from the profile's open base size.
	/// </summary>
	public Vector2 currentOpenProfileSize {
		get {
			return weditorUI.currentProfile != null ? weditorUI.currentProfile.GetOpenBaseSize() : new Vector2(0.8f, 0.035f);
		}
		set {
			
		}
	}

    public RectTransform rightParent;
    public RectTransform horSizeText, vertSizeText;
    public InputField horInpit, vertInput;
    public Color lineColor, sectionColor, hoverColor, maldingColor;
    public Shader winShader, winGlassShader;

    public CreateMaldingNetUI createMaldingnetUI;

    public SSAOEffect ssao;

    /// <summary>
    /// Gates Update, so hotkeys and camera control only run between ShowUI and StartExitFromEditor
    /// (or Reset).
    /// </summary>
    public static bool isActive = false;
    /// <summary>
    /// When false, ControlCamera ignores wheel zoom and right-button panning.
    /// </summary>
    public static bool controlCamera = true;
    /// <summary>
    /// 0 is the orthographic 2D editing view and 1 is the 3D orbit view, as applied by the viewMode
    /// setter.
    /// </summary>
    private static int local_viewMode = 0;
    /// <summary>
    /// Shared counter behind AllocateId, used for point, line, section and union ids alike.
    /// </summary>
    private static int _idNum = 0;

    /// <summary>
    /// Sections found by the last successful FindSectionsN, including outSection.
    /// </summary>
    public List<WESection> weSecs = new List<WESection>();
    /// <summary>
    /// Union sections created by UniteSectionsByLine or loaded from a snapshot, each grouping child
    /// sections by id.
    /// </summary>
    public List<WESection> unions = new List<WESection>();

    public List<SectionProfile> profiles;

    public List<WESill> sills;

    public SectionProfile currProfile;

    public Vector3 winSize = new Vector3(2, 1.5f, 0);

    public WEDragger dragger;

    public WEditorUI weditorUI;
    public FSParametricHole savedFSP;

	public Camera myCam;
    public Lot currentLot;

    private URChangeWindow ur;

    /// <summary>
    /// Unlike isActive, this reads the editor UI object's active state directly, and yields false
    /// when no handler or UI exists.
    /// </summary>
    public static bool Active {
        get {
            if (handler == null || handler.editorUI == null) {
                return false;
            }
            return handler.editorUI.activeSelf;
        }
    }

    //reset (after side change)
    public static void Reset() {
        isActive = false;
        controlCamera = true;
    }

    /// <summary>
    /// Returns early when the mode is unchanged, so re-selecting the current mode does not
    /// overwrite the saved camera position. Mode 0 turns on the orthographic camera, 2D objects,
    /// size labels and top buttons. Mode 1 turns on the orbit controller, SSAO, the 3D parent and
    /// the built window object.
    /// </summary>
    public static int viewMode {
        get {
            return local_viewMode;
        }
        set {
            if (value == local_viewMode) {
                return;
            }
            
            handler.myCam.orthographic = value == 0;
            handler.orbit.enabled = value == 1;

            local_viewMode = value;

            handler.topButtonsCG.interactable = value == 0 ? true : false;
            handler.horSizeText.gameObject.SetActive(value == 0);
            handler.vertSizeText.gameObject.SetActive(value == 0);
            handler.objectsGo.SetActive(value == 0);
            if (handler.windowGO != null) {
                handler.windowGO.SetActive(value == 1);
            }
            handler.parent_2d.SetActive(value == 0);
            handler.parent_3d.SetActive(value == 1);

            handler.ssao.enabled = value == 1;

            handler.topButtonsCG.interactable = value == 0;

            // Entering 2D: the camera goes back to the position stored when 3D was entered. The
            // orbit's current position is saved first so the next switch to 3D resumes there.
            if (local_viewMode == 0) {

                handler.myCam.transform.rotation = Quaternion.identity;
                handler.myCam.transform.position = camPrevPos;
                handler.myCam.clearFlags = CameraClearFlags.Color;
                
                handler.UpdateGOSizeTooltip(handler.myCam);

                handler.orbit.SaveCurrentPosition();
                handler.goPreviewController.ShowPreview = true;
            }
            else {
                // Entering 3D: stores the 2D camera position for the return trip, then lets the
                // orbit restore its saved view. The UI's export runs as a coroutine.
                camPrevPos = handler.myCam.transform.position;
                handler.myCam.clearFlags = CameraClearFlags.Skybox;
                handler.orbit.RestoreSavedPosition();
                
                CommonHelper.RunCoroutine(handler.weditorUI.OnExport(true));

                handler.goPreviewController.ShowPreview = false;
            }
        }
    }
    /// <summary>
    /// Static and shared with the viewMode setter. ShowUI also sets it one frame after opening.
    /// </summary>
    static Vector3 camPrevPos;

    /// <summary>
    /// The getter pre-increments, so after a reset the first id handed out is 1. The setter only
    /// ever raises the counter. For example, with the counter at 3, assigning 10 makes the next id
    /// 11, while assigning 5 afterwards leaves it at 10. Loading code assigns saved ids here so
    /// newly allocated ids never collide with them.
    /// </summary>
    public static int AllocateId {
        get {
            return ++_idNum;
        }
        set {
            _idNum = Mathf.Max(_idNum, value);
        }
    }
    /// <summary>
    /// The section enclosing the whole graph, as reported by DNodeSystem. Its bounds drive the size
    /// fields, the preview and resizing, and FindSectionsN hides it when inner sections exist.
    /// </summary>
    public WESection outSection;

    public SurfacedObject surface;

    /// <summary>
    /// Hides the main camera and navigation, switches CCamera.current to the editor camera and
    /// creates a fresh SurfacedObject. When _createNewWindow is true, it clears the lot and builds
    /// a _w by _h rectangle centred at the origin, then finds its sections and refreshes the
    /// preview. Callers passing false must build the graph themselves, as StartEditWindow does
    /// through CreateFromFSPHUR. Each call adds another OnUpdateURList subscription.
    /// </summary>
    public void ShowUI(float _w, float _h, bool _createNewWindow = true, Category category = null, Action _modelCreated = null) {
		modelCreated = _modelCreated;
		URGui.EnableWidgetRightPanel(false);
		editorUI.SetActive(true);

        if (GLobalUI.handler != null) {
            URGui.ShowNaviArrows(false);
            MouseControl.watchMouse = false;
            CCamera.main.gameObject.SetActive(false);
        }

        // The surface component holds colour and material sets used by ExportForUR and
        // CreateFromFSPHUR. StartExitFromEditor destroys the component.
        GameObject surfaceGO = new GameObject();
        surface = surfaceGO.AddComponent<SurfacedObject>();
		
        myCam.gameObject.SetActive(true);

        CCamera.current = myCam;

        sills = new List<WESill>();

        dragger.enabled = true;
        isActive = true;

        if (_createNewWindow) {
            currentLot = null;
            winSize = new Vector3(_w, _h, 0);
            weSecs = new List<WESection>();
            CreateWindow(winSize);
            UpdateSections();
			UpdatePreview(ExportForUR());
        }

        // Deferred one frame so layout and camera activation have settled before the labels are
        // placed and the 2D camera position is recorded.
        CommonHelper.WaitForFrame(() => {
			WEditorUI.handler.categoryForSave = category;
			UpdateGOSizeTooltip(myCam);
            camPrevPos = myCam.transform.position;
        });
        UITMain.ActivateIsolateMode(true, false, false, null);
        UndoRedo.OnUpdateURList += OnUpdateURList;
    }

    /// <summary>
    /// Update undo-redo buttons activity
    /// </summary>
    private void OnUpdateURList() {
        weditorUI.UpdateURButtons();
    }
    
    /// <summary>
    /// Compares the JSON of a fresh export with the snapshot saved by StartEditWindow. If they
    /// differ, or if no snapshot exists (a window opened through ShowUI alone), the user is asked
    /// before closing; otherwise the editor closes at once. The undo-list handler is removed right
    /// away, whatever the user answers.
    /// </summary>
    public void ExitFromEditor() {
		// Проверка изменения параметрического проёма.
		FSParametricHole currentFSP = ExportForUR();
		// Изменения были, спрашиваем о сохранении.
		if (savedFSP == null || !JSON.JsonEncodeH(currentFSP.Serialize(), true).Equals(JSON.JsonEncodeH(savedFSP.Serialize(), true))) {
			ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "close windows editor", null, () => StartExitFromEditor(), true);
		}
		// Изменений не было, выходим без всяких вопросов.
		else {
			StartExitFromEditor();
		}
        UndoRedo.OnUpdateURList -= OnUpdateURList;
	}

	/// <summary>
	/// Configurates window editor for edit (without refreshing mesth)
	/// </summary>
	/// <param name="_l"></param>
	public void StartEditWindow(Lot _l, Category cat = null) {
		// Only lots carrying a ParametricHole modifier can be edited here; others are silently
		// ignored.
		if (!_l.HasModifier("ParametricHole")) {
			return;
		}
		
        MultiselectManager.UnselectAll(true, true);
        SubstrateControl.handler.CloseUI();
        MultiselectManager.UnselectAll(true, true);
        MaterialSetterGUI.CloseMaterialBaloon();

		currentLot = _l;
        // The decoded modifier becomes both the graph to rebuild and savedFSP, the baseline that
        // ExitFromEditor compares against.
        FSParametricHole fsp = new FSParametricHole(JSON.JsonDecodeH(_l.Get2DModifierValue("ParametricHole", "")));
		savedFSP = fsp;
		// Passes false so ShowUI creates no default rectangle; the graph comes from the snapshot
		// instead.
		ShowUI(0, 0, false, cat);

        if (surface != null) {
            surface.lot = _l;
        }

        // Surface sets and the preview are set up only after the coroutine has rebuilt the graph,
        // since both read the recreated objects.
        CommonHelper.RunCoroutine(CreateFromFSPHUR(fsp), () => {
            UpdateGOSizeTooltip(myCam);
            StartCoroutine(surface.SetupSets(_l));
            UpdatePreview(fsp);
        });	
	}

    /// <summary>
    /// Tears the editor down: clears the callback, resets the 2D toggle and destroys the 3D window
    /// object, the whole graph and the surface component. The return to the main camera and mouse
    /// watching is deferred one frame.
    /// </summary>
    private void StartExitFromEditor() {
        modelCreated = null;
        weditorUI.t_2d.isOn = true;
        isActive = false;
		URGui.EnableWidgetRightPanel(true);

        editorUI.SetActive(false);
        currentLot = null;
        dragger.enabled = false;

        if (windowGO != null) {
            Destroy(windowGO);
        }
        DestroyAll();

        Destroy(surface);
        CommonHelper.WaitForFrame(()=> {
            URGui.ShowNaviArrows(UserSettings.ShowNaviArrows);
            myCam.gameObject.SetActive(false);
            CCamera.main.gameObject.SetActive(true);
            CCamera.current = CCamera.main;
            MouseControl.watchMouse = true;
        });
        UITMain.DeactivateIsolateMode(true, false);
    }

	/// <summary>
	/// Copies the outer section's bounds into winSize and refreshes the size labels; does nothing
	/// without an outer section.
	/// </summary>
	public void UpdateWindowSize() {
        if (outSection == null) {
            return;
        }
        winSize = outSection.bounds.size;
        
        UpdateGOSizeTooltip(myCam);
	}

    /// <summary>
    /// Comparer that orders by descending area. It never returns 0, so equal areas compare as 1.
    /// </summary>
    int SortSectionsByArea(WESection A, WESection B) {
        if (A.area > B.area) {
            return -1;
        }
        return 1;
    }

    void Awake() {
        handler = this;
    }

    void Start() {

    }

    /// <summary>
    /// Per-frame input only while the editor is open and its camera exists.
    /// </summary>
    void Update() {
        if (!isActive) {
            return;
        }

        if (myCam != null) {
            CheckHotKeys();
            ControlCamera();
        }
    }

    /// <summary>
    /// Destroy only takes effect at the end of the frame, so the one-frame wait lets the old graph
    /// disappear before ShowUI builds a new 1 by 1 window.
    /// </summary>
    public void ResetAll() {
        DestroyAll();

        CommonHelper.RunCoroutine(WaitForCoroutine(), () =>
        {
            ShowUI(1, 1);
        });
    }

    /// <summary>
    /// Guards StartDragLine and StartDragSquare so only one drag coroutine runs at a time.
    /// </summary>
    bool dragging;

    #region DragAndDropStuff
    public void OnClickDragingObject() {
        UITHintManager.ShowHintFromTranslation("184_lot_drag_hint");
    }
    /// <summary>
    /// A source object whose name contains "Vert" makes a vertical moulding (type 0); any other
    /// makes a horizontal one (type 1).
    /// </summary>
    public void OnStartCreateMalding(GameObject _g) {
        StartCoroutine(StartCreateMalding(Instantiate(_g, _g.transform.parent), _g.name.Contains("Vert") ? 0 : 1));
    }

    public void OnStartCreateMaldingNet(GameObject _g) {
        StartCoroutine(StartCreateMalding(Instantiate(_g, _g.transform.parent), 2));
    }

    /// <summary>
    /// While the left button is held, the clone follows the mouse. For types 0 and 1 it is
    /// stretched to five times the screen height or width so its guide line spans the view. On
    /// release the clone is destroyed and a real moulding is cloned from the vertical or horizontal
    /// template, which sets its own position on CountStartPos. Type 2 only opens the moulding-net
    /// dialog and records no undo step.
    /// </summary>
    IEnumerator StartCreateMalding(GameObject _g, int type) {
        if (type != 2)
            InitURState();
        if (type == 0) {
            (_g.transform as RectTransform).sizeDelta = new Vector2((_g.transform as RectTransform).sizeDelta.x, Screen.height * 5);
            _g.GetComponentInChildren<UILine>(true).gameObject.SetActive(true);
            _g.GetComponent<Image>().enabled = false;
        }
        else if (type == 1) {
            (_g.transform as RectTransform).sizeDelta = new Vector2(Screen.width * 5, (_g.transform as RectTransform).sizeDelta.y);
            _g.GetComponentInChildren<UILine>(true).gameObject.SetActive(true);
            _g.GetComponent<Image>().enabled = false;
        }

        while (InputVCR.handler.GetMouseButton(0)) {
            _g.transform.position = InputVCR.handler.mousePosition;
            yield return null;
        }


        Destroy(_g);

        if (type == 0) {
            GameObject go = Instantiate(v_maldingGO, v_maldingGO.transform.parent);
            go.SetActive(true);
            go.BroadcastMessage("CountStartPos", SendMessageOptions.DontRequireReceiver);
        }
        else if (type == 1) {
            GameObject go = Instantiate(h_maldingGO, h_maldingGO.transform.parent);
            go.SetActive(true);
            go.BroadcastMessage("CountStartPos", SendMessageOptions.DontRequireReceiver);
        }
        else if (type == 2) {
            createMaldingnetUI.ShowUI();
        }
        if (type != 2)
            CheckAddUR();
    }

    /// <summary>
    /// Places a moulding at a given position without dragging: type 0 uses the vertical template
    /// and any other value the horizontal one. The position is forwarded through
    /// CountStartPosFromPos.
    /// </summary>
    public void CreateMalding(Vector3 _position, int type) {
        GameObject go;
        if (type == 0) {
            go = Instantiate(v_maldingGO, v_maldingGO.transform.parent);
        } else {
            go = Instantiate(h_maldingGO, h_maldingGO.transform.parent);
        }
        go.name = go.name.Replace("(Clone)", "");
        go.transform.position = _position;
        go.SetActive(true);
        go.BroadcastMessage("CountStartPosFromPos", _position, SendMessageOptions.DontRequireReceiver);
    }

    public void OnStartCreateSill(GameObject _g) {
        StartCoroutine(StartCreateSill(Instantiate(_g, _g.transform.parent)));
    }

    /// <summary>
    /// The dragged clone follows the mouse until release, then a sill is created at the release
    /// point's world position. The undo state is checked one frame later.
    /// </summary>
    IEnumerator StartCreateSill(GameObject _g) {
        InitURState();
        while (InputVCR.handler.GetMouseButton(0)) {
            _g.transform.position = InputVCR.handler.mousePosition;
            yield return null;
        }

        Destroy(_g);
        CreateSill(myCam.ScreenToWorldPoint(InputVCR.handler.mousePosition));
        yield return null;
        CheckAddUR();
    }

    /// <summary>
    /// Pins the sill's z to its parent's z so it sits in the drawing plane. CheckDraggedSill then
    /// sizes and snaps it to a wall under the mouse, if there is one.
    /// </summary>
    GameObject CreateSill(Vector3 _pos) {
        GameObject go = Instantiate(sillGO, sillGO.transform.parent);
        go.name = go.name.Replace("(Clone)", "");
        _pos.z = sillGO.transform.parent.position.z;
        go.transform.position = _pos;
        go.SetActive(true);
        WESill sill = go.GetComponentInChildren<WESill>(true);
        if (sill != null) {
            CheckDraggedSill(sill);
        }
        return go;
    }

    /// <summary>
    /// Snaps a new sill to the horizontal wall line under the mouse; non-horizontal lines and
    /// misses leave it as placed. From each end of the hit line it raycasts outward up to 200 units
    /// against points. Each hit point that shares a line with the current end replaces it, so the
    /// sill can span several joined segments. The sill width becomes the span length.
    /// </summary>
    void CheckDraggedSill(WESill _sill) {
        RaycastHit ray;

        if (Physics.Raycast(myCam.ScreenPointToRay(InputVCR.handler.mousePosition), out ray, 100, 1 << LayerMask.NameToLayer("2DWalls"))) {
            WELine t_line = ray.transform.GetComponent<WELine>();

			if (t_line == null) {
				return;
			}
			// Если стена имеет не строго горизонтальное положение - не даём создать подоконник.
			if (!t_line.end.transform.position.y.Approximately(t_line.start.transform.position.y)) {
				return;
			}

            WEPoint start = t_line.start, end = t_line.end;
            Vector3 dir = (end.transform.position - start.transform.position).normalized;
            RaycastHit[] rays = Physics.RaycastAll(start.transform.position, -dir, 200, 1 << LayerMask.NameToLayer("SimplePoint"));
            for (int i = 0; i < rays.Length; i++) {
                WEPoint p = rays[i].transform.GetComponent<WEPoint>();
                if (p != null && p != start && p.HasCommonLine(start)) {
                    start = p;
                }
            }
            rays = Physics.RaycastAll(end.transform.position, dir, 200, 1 << LayerMask.NameToLayer("SimplePoint"));
            for (int i = 0; i < rays.Length; i++) {
                WEPoint p = rays[i].transform.GetComponent<WEPoint>();
                if (p != null && p != end && p.HasCommonLine(end)) {
                    end = p;
                }
            }

            _sill.SetupSize((start.transform.position - end.transform.position).magnitude);
            // Centres the sill on the span and lowers it by half of (sill height plus profile x).
            // For example, a height of 0.05 with the 0.8 fallback profile drops it by 0.425 below
            // the wall.
            _sill.transform.position = Vector3.Lerp(start.transform.position, end.transform.position, 0.5f) - Vector3.up * (_sill.size.y + currentProfSize.x) * 0.5f;
        }
    }
    #endregion

    #region PointsSpawn
    /// <summary>
    /// Compares only the first point found against every other point, not all pairs. Fewer than two
    /// points give false.
    /// </summary>
    bool PointsAreClose(float _dist) {
        WEPoint[] arr = FindObjectsOfType(typeof(WEPoint)) as WEPoint[];
        if (arr.Length < 2) {
            return false;
        }
        WEPoint A = arr[0];
        for (int i = 0; i < arr.Length; i++) {
            if (arr[i] == A) {
                continue;
            }
            if (Vector3.Distance(arr[i].transform.position, A.transform.position) < _dist) {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Each line is detached from both endpoints before being destroyed. Then points, listed
    /// sections, unions, stray section objects, sills and mouldings are destroyed and the lists
    /// reset. Unity's Destroy is deferred to the end of the frame, which is why callers wait a
    /// frame before rebuilding.
    /// </summary>
    void DestroyAll() {
        WELine[] lines = FindObjectsOfType(typeof(WELine)) as WELine[];
        for (int i = 0; i < lines.Length; i++) {
            if (lines[i] != null) {
                lines[i].start.RemoveLine(lines[i]);
                lines[i].end.RemoveLine(lines[i]);
                Destroy(lines[i].gameObject);
            }
        }
        WEPoint[] points = point.transform.parent.gameObject.GetComponentsInChildren<WEPoint>();
        for (int i = 0; i < points.Length; i++) {
            if (points[i] != null) {
                Destroy(points[i].gameObject);
            }
        }
        for (int i = 0; i < lines.Length; i++) {
            if (lines[i] != null) {
                lines[i].start.RemoveLine(lines[i]);
                lines[i].end.RemoveLine(lines[i]);
                Destroy(lines[i].gameObject);
            }
        }
        // The outer section is hidden when inner sections exist, so it is reactivated before the
        // teardown below.
        if (outSection != null) {
            outSection.gameObject.SetActive(true);
        }
        if (weSecs != null) {
            foreach (var item in weSecs) {
                item.DestroyThisMan();
            }
            weSecs = new List<WESection>();
        }
        if (unions != null) {
            foreach (var item in unions) {
                item.DestroyThisMan();
            }
            unions = new List<WESection>();
        }
        // Catches section objects not held in either list. BroadcastMessage only reaches active
        // objects.
        sections.BroadcastMessage("DestroyThisMan", SendMessageOptions.DontRequireReceiver);
        sillGO.transform.parent.gameObject.BroadcastMessage("DestroyThisMan", SendMessageOptions.DontRequireReceiver);
        h_maldingGO.transform.parent.BroadcastMessage("DestroyThisMan", SendMessageOptions.DontRequireReceiver);
        outSection = null;
        weSecs = new List<WESection>();
        sills = new List<WESill>();
    }

    /// <summary>
    /// Scales each point's offset from the outer bounds centre by winSize divided by the current
    /// bounds size. For example, bounds 2 wide and winSize.x of 3 give a factor of 1.5, so a point
    /// 1 unit right of centre moves to 1.5.
    /// </summary>
    void ChangeWindowSize() {
        if (outSection == null) {
            return;
        }
        WEPoint[] arr = FindObjectsOfType(typeof(WEPoint)) as WEPoint[];
        Bounds t_bounds = outSection.bounds;
        Vector3 t_size = new Vector3(winSize.x / t_bounds.size.x, winSize.y / t_bounds.size.y, 0);
        Vector3 t_v;
        foreach (var item in arr) {
            t_v = item.transform.position - t_bounds.center;
            item.transform.position = t_bounds.center + new Vector3(t_v.x * t_size.x, t_v.y * t_size.y, 0);
            item.RecountLines(false);
        }
        RecountAllSections();
    }

    public void RecountAllSections() {
        sections.BroadcastMessage("RecountMesh", SendMessageOptions.DontRequireReceiver);
    }
    #endregion

    #region UnionSection
    /// <summary>
    /// Finds the first two distinct sections containing the line; with fewer than two, nothing
    /// happens. Otherwise their unions are resolved through parentId. Four cases follow: neither
    /// has a union (create one), only one has a union (add both to it), or both have different
    /// unions (the second is merged into the first and destroyed). When both already share a union,
    /// only a recount happens. The change is recorded for undo.
    /// </summary>
    public void UniteSectionsByLine(WELine _l) {
        if (_l == null || weSecs == null) {
            return;
        }
        WESection mySection = null;
        WESection otherSection = null;
        for (int i = 0; i < weSecs.Count; i++) {
            WESection cur = weSecs[i];
            if (cur.HasLine(_l)) {
                if (mySection == null) {
                    mySection = cur;
                } else if (mySection != cur) {
                    otherSection = cur;
                    break;
                }
            }
        }

        if (mySection == null || otherSection == null) {
            return;
        }

        InitURState();
        WESection myUnion = GetUnionByID(mySection.parentId);
        WESection otherUnion = GetUnionByID(otherSection.parentId);

        // A new union takes its opening type and section type from the first section that is not
        // closed. If both are closed it becomes a left-opening door.
        if (myUnion == null && otherUnion == null) //не было 
        {
            myUnion = CreateUnion();
            myUnion.AddChild(mySection);
            myUnion.AddChild(otherSection);
            if (mySection.opentType != WESection.openType.closed) {
                myUnion.opentType = mySection.opentType;
                myUnion.type = mySection.type;
            }
            else if (otherSection.opentType != WESection.openType.closed) {
                myUnion.opentType = otherSection.opentType;
                myUnion.type = otherSection.type;
            }
            else {
                myUnion.opentType = WESection.openType.left;
                myUnion.type = WESection.sType.Door;
            }
        } else if (otherUnion == null) //was только y меня
          {
            myUnion.AddChild(mySection);
            myUnion.AddChild(otherSection);
        } else if (myUnion == null) //was union была только у него
          {
            otherUnion.AddChild(mySection);
            otherUnion.AddChild(otherSection);
        } else if (myUnion != otherUnion) //were was у обоих, сносим одного, остальных перетаскиваем
          {
            if (otherUnion.children != null) {
                for (int i = 0; i < otherUnion.children.Count; i++) {
                    myUnion.AddChild(otherUnion.children[i]);
                }
            }
            unions.Remove(otherUnion);
            Destroy(otherUnion.gameObject);
            otherUnion = null;
        }
        if (myUnion != null) {
            myUnion.RecountUnion();
        }
        if (otherUnion != null) {
            otherUnion.RecountUnion();
        }
        CheckAddUR();
    }

    WESection CreateUnion() {
        return CreateUnion(AllocateId);
    }

    /// <summary>
    /// Clones the union template, adds a WESection if the clone lacks one, marks it as a union and
    /// registers it in unions with the given id.
    /// </summary>
    WESection CreateUnion(int _id) {
        GameObject go = Instantiate(sUnionPrefab, sUnionPrefab.transform.parent);
        go.SetActive(true);
        WESection sec = go.GetComponent<WESection>();
        if (sec == null) {
            sec = go.AddComponent<WESection>();
        }
        sec.id = _id;
        sec.isUnion = true;
        unions.Add(sec);
        return sec;
    }

    /// <summary>
    /// Linear search by id; returns null when no union matches, including for a section whose
    /// parentId names no union.
    /// </summary>
    public WESection GetUnionByID(int _id) {
        if (unions == null) {
            return null;
        }
        for (int i = 0; i < unions.Count; i++) {
            if (unions[i].id == _id) {
                return unions[i];
            }
        }
        return null;
    }
    #endregion

    #region UndoRedo
    /// <summary>
    /// Snapshot before an edit. CheckAddUR later compares it with the state after the edit.
    /// </summary>
    public void InitURState() {
        ur = new URChangeWindow(ExportForUR());
    }

    /// <summary>
    /// Does nothing unless InitURState has run. An undo entry is inserted, and the preview
    /// refreshed, only when the new export differs from the stored one.
    /// </summary>
    public void CheckAddUR() {
        if(ur == null) {
            return;
        }

        FSParametricHole exportedFsp = ExportForUR();

        ur.UpdateNewState(exportedFsp);

        if (ur.HasChanges()) {
		    UndoRedo.InsertIntoUndoRedo(ur);
		    UpdatePreview(exportedFsp);
        }
    }

    /// <summary>
    /// Deleted objects vanish only at the end of the frame, so exporting one frame later leaves
    /// them out of the new state.
    /// </summary>
    IEnumerator CheckAddURAfterFrame() {
        yield return null;
        CheckAddUR();
    }
    #endregion

    #region ImportExport
	public string Formula {
		get {
			return goPreviewController != null ? goPreviewController.Formula : null;
		}
	}
    /// <summary>
    /// Builds the full snapshot. It needs WEditorUI.handler.currentProfile to be set. Outer contour
    /// ids follow outSection's sorted point order. Sills are stored as endpoint pairs, and colours
    /// are included only when the surface reports any. The same data feeds undo, the exit
    /// comparison and CreateFromFSPHUR.
    /// </summary>
    public FSParametricHole ExportForUR() {
        FSParametricHole holeFS = new FSParametricHole();
		holeFS.version = 2;
        holeFS.profileAlias = WEditorUI.handler.currentProfile.alias;

		if (outSection != null) {
			outSection.SortPoints();
			holeFS.outContourIDS = new int[outSection.points.Count];

			for (int i = 0; i < outSection.points.Count; i++) {
				holeFS.outContourIDS[i] = outSection.points[i].id;
			}
		}

		WEPoint[] points = point.transform.parent.GetComponentsInChildren<WEPoint>();
        holeFS.points = new FSParametricHole.PHPoint[points.Length];
        for (int i = 0; i < points.Length; i++) {
            // Side effect: every point's local z is forced to 0 before it is written.
            points[i].transform.localPosition = new Vector3(points[i].transform.localPosition.x, points[i].transform.localPosition.y, 0);
            holeFS.points[i] = new FSParametricHole.PHPoint(points[i]);
        }
        WELine[] lines = line.transform.parent.GetComponentsInChildren<WELine>();
        holeFS.lines = new FSParametricHole.PHLine[lines.Length];
        for (int i = 0; i < lines.Length; i++) {
            holeFS.lines[i] = new FSParametricHole.PHLine(lines[i]);
        }
        List<FSParametricHole.PHSection> wSections = new List<FSParametricHole.PHSection>();
        for (int i = 0; i < weSecs.Count; i++) {
            // The outer section is skipped whenever others exist. A lone outer section is exported
            // as the only section.
            if (weSecs[i] == outSection && weSecs.Count > 1) {
                continue;
            }
            if (weSecs[i] == null) {
                continue;
            }
			wSections.Add(weSecs[i].ExportForUR());
        }

        holeFS.sections = wSections.ToArray();

        List<FSParametricHole.PHSection> usections = new List<FSParametricHole.PHSection>();
        for (int i = 0; i < unions.Count; i++) {
            usections.Add(unions[i].ExportForUR());
        }
        holeFS.unions = usections.ToArray();
        List<Vector3> slls = new List<Vector3>();
        for (int i = 0; i < sills.Count; i++) {
            // Right end first, then left. For example, a sill at local x 1 with width 0.6 yields
            // 1.3 then 0.7. CreateFromFSPHUR reads each pair back as midpoint plus distance.
            slls.Add(sills[i].transform.localPosition + Vector3.right * sills[i].size.x * 0.5f);
            slls.Add(sills[i].transform.localPosition - Vector3.right * sills[i].size.x * 0.5f);
        }
        if (slls.Count > 0) {
            holeFS.sillLines = slls.ToArray();
        }
        List<FSSurface> surfaceList = surface.GetColors();
        if(surfaceList != null && surfaceList.Count > 0) {
			holeFS.colors = surfaceList.ToArray();
        }
        return holeFS;
    }

    /// <summary>
    /// In 2D mode it clears the graph and resets point and line id counters, then waits a frame for
    /// the deferred destroys. It recreates points, lines and sections with their saved ids,
    /// re-finds sections, rebuilds unions and sills, and recounts. Colours are applied in either
    /// mode. In 3D mode materials are applied to the built window instead. The preview is updated
    /// last.
    /// </summary>
    public IEnumerator CreateFromFSPHUR(FSParametricHole _h) {
        if (viewMode == 0) {
            if (windowGO != null) {
                Destroy(windowGO);
            }
            DestroyAll();
            WEPoint.ResetIDNum();
            WELine.ResetIDNum();
            yield return null;
            for (int i = 0; i < _h.points.Length; i++) {
                // Raises the shared counter to each saved id before creating, so later allocations
                // stay above loaded ids.
                AllocateId = _h.points[i].id;
                CreatePoint(_h.points[i].pos, _h.points[i].id);
            }
            for (int i = 0; i < _h.lines.Length; i++) {
                CreateLine(_h.lines[i]);
            }
            for (int i = 0; i < _h.sections.Length; i++) {
                GameObject go = Instantiate(sectionPrefab, sections.transform);
                go.SetActive(true);
                WESection sec = go.GetComponent<WESection>();
                go.transform.localPosition = Vector3.zero;
                go.transform.Translate(Vector3.forward * 0.09f);
                sec.id = _h.sections[i].id;
                // Raises the counter to the saved id. A saved id of 0 is then replaced by a fresh
                // one: with the counter at 7, the setter leaves it at 7 and the getter returns 8.
                AllocateId = sec.id;
                if (sec.id == 0) {
                    sec.id = AllocateId;
                }
                go.name = go.name + "_" + sec.id;
                sec.CreateFromPHSectionUR(_h.sections[i]);
            }

            // FindSectionsN matches the just-created sections by string id, so loaded sections are
            // kept rather than duplicated.
            UpdateSections();

            if (_h.unions != null) {
                for (int i = 0; i < _h.unions.Length; i++) {
                    AllocateId = _h.unions[i].id;
                    WESection un = CreateUnion(_h.unions[i].id);
                    un.CreateFromPHSectionUR(_h.unions[i]);
                    un.CollectChildren();
                }
            }
            if (_h.sillLines != null) {
                // Entries are read in pairs. Each sill is created at the pair's midpoint and sized
                // to the distance between the two entries.
                for (int i = 0; i < _h.sillLines.Length; i += 2) {
                    CreateSill(Vector3.Lerp(_h.sillLines[i], _h.sillLines[i + 1], 0.5f)).BroadcastMessage("SetupSize", Vector3.Distance(_h.sillLines[i], _h.sillLines[i + 1]), SendMessageOptions.DontRequireReceiver);
                }
            }


            UpdateUnions();
            UpdateGOSizeTooltip(myCam);
		}
		if (_h.colors != null) {
			List<FSSurface> arr = new List<FSSurface>();
			for (int i = 0; i < _h.colors.Length; i++) {
				arr.Add(_h.colors[i]);
			}
            yield return surface.SetupColors(arr, true);
		}

		yield return null;
        if (viewMode == 1) {
            yield return surface.SetupMatsTo(windowGO);
			yield return null;
            weditorUI.CreateMats(windowGO);
        }

        UpdatePreview(_h);
	}

    public void Undo() {
        StartCoroutine(UndoRedo.Undo());
    }

    public void Redo() {
        StartCoroutine(UndoRedo.Redo());
    }

    /// <summary>
    /// Get the WEPoint by the localPosition
    /// </summary>
    /// <param name="_pos"></param>
    public WEPoint GetPointByPos(Vector3 _pos) {
        WEPoint[] arr = point.transform.parent.GetComponentsInChildren<WEPoint>();
        for (int i = 0; i < arr.Length; i++) {
            if (arr[i].transform.localPosition.EqualsAp(_pos, 0.000001f)) {
                return arr[i];
            }
        }
        if(weSecs != null && weSecs.Count > 0) {
			for (int i = 0; i < weSecs.Count; i++) {
				WESection curSection = weSecs[i];
				if (curSection.points != null && curSection.points.Count > 0) {
					for (int j = 0; j < curSection.points.Count; j++) {
						if (curSection.points[j].transform.localPosition.EqualsAp(_pos, 0.000001f)) {
							return curSection.points[j];
						}
					}
				}
			}
		}
        return null;
    }

    /// <summary>
    /// Get the WEPoint by the id
    /// </summary>
    /// <param name="_id"></param>
    public WEPoint GetPointByID(int _id) {
        WEPoint[] arr = point.transform.parent.GetComponentsInChildren<WEPoint>();
        for (int i = 0; i < arr.Length; i++) {
            if (arr[i].id == _id) {
                return arr[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Get the WELine by the id
    /// </summary>
    /// <param name="_id"></param>
    public WELine GetLineByID(int _id) {
        WELine[] arr = line.transform.parent.GetComponentsInChildren<WELine>();
        for (int i = 0; i < arr.Length; i++) {
            if (arr[i].id == _id) {
                return arr[i];
            }
        }
        return null;
    }
    #endregion

    #region ActionWithComponents
    public System.Action modelCreated;
    public MouseOrbit orbit;
    /// <summary>
    /// Controls of the curren GO width and height in edit mode
    /// </summary>
    void ControlCamera() {
        if (!controlCamera || viewMode != 0) {
            return;
        }
        float wheel = InputVCR.handler.GetAxis("Mouse ScrollWheel");
		if (GLobalUI.PointerOnHTMLInterface) {
			wheel = 0f;
		}
		myCam.orthographicSize -= wheel;
        myCam.orthographicSize = Mathf.Clamp(myCam.orthographicSize, 0.5f, 5f);
        if (wheel != 0) {
            UpdateGOSizeTooltip(myCam);
        }

        if (InputVCR.handler.GetMouseButtonDown(1)) {
            lastCamPos = myCam.ScreenToViewportPoint(InputVCR.handler.mousePosition);
        }

        if (InputVCR.handler.GetMouseButton(1)) {
            // A viewport unit spans 2 times orthographicSize world units vertically, and that
            // times the aspect ratio horizontally. For example, with size 2 on a 1920 by 1080
            // screen, a 0.1 horizontal drag moves the camera about 0.71 units.
            lastCamPos = myCam.ScreenToViewportPoint(InputVCR.handler.mousePosition) - lastCamPos;
            myCam.transform.position -= new Vector3(lastCamPos.x * myCam.orthographicSize * ((float)Screen.width / Screen.height), lastCamPos.y * myCam.orthographicSize) * 2;
            lastCamPos = myCam.ScreenToViewportPoint(InputVCR.handler.mousePosition);
            UpdateGOSizeTooltip(myCam);
        }
    }
    
    Vector3 lastCamPos;

    /// <summary>
    /// Redraw 2d controls
    /// </summary>
    public void UpdateGOSizeTooltip(Camera _c) {
        if (outSection == null) {
            return;
        }
        Bounds t_b = outSection.GetBounds();
        horInpit.SetText((t_b.size.x + currentProfSize.y * 2).FloatToString(), true);
        vertInput.SetText((t_b.size.y + currentProfSize.y * 2).FloatToString(), true);
        Vector3 t_pos = _c.WorldToScreenPoint(t_b.center + objectsGo.transform.position);
        Vector3 t_v = _c.WorldToScreenPoint(t_b.center + objectsGo.transform.position - Vector3.right * (t_b.size.x + currentProfSize.y) * 0.5f + Vector3.up * (t_b.size.y + currentProfSize.y) * 0.5f);
        horSizeText.position = t_pos - Vector3.up * (t_v.y - t_pos.y + 40);
        Vector2 ss = horSizeText.sizeDelta;
        ss.x = Mathf.Abs(t_v.x - t_pos.x) * 2 / horSizeText.lossyScale.x;
        horSizeText.sizeDelta = ss;
        vertSizeText.position = t_pos - Vector3.right * (t_pos.x - t_v.x + 60);
        ss = vertSizeText.sizeDelta;
        ss.x = Mathf.Abs(t_v.y - t_pos.y) * 2 / vertSizeText.lossyScale.x;
        vertSizeText.sizeDelta = ss;
    }

    /// <summary>
    /// Set vertical size of GO
    /// </summary>
    /// <param name="_s"></param>
    public void SetVertSize(string _s) {
        InitURState();
        Bounds t_b = outSection.GetRealBounds();
        float ppp = Mathf.Max(_s.StringToFloat() - currentProfSize.y * 2, 0.01f) / t_b.size.y;
        WEPoint[] arr = point.transform.parent.GetComponentsInChildren<WEPoint>();
        Vector3 t_v;
        for (int i = 0; i < arr.Length; i++) {
            t_v = arr[i].transform.position - t_b.center;
            t_v.y *= ppp;
            arr[i].transform.position = t_b.center + t_v;
        }
        lines.BroadcastMessage("RecountMesh", SendMessageOptions.DontRequireReceiver);
        RecalcSection();
        UpdateGOSizeTooltip(myCam);
        CheckAddUR();
    }

    /// <summary>
    /// Set horizontal size of GO
    /// </summary>
    /// <param name="_s"></param>
    public void SetHorSize(string _s) {
        InitURState();
        Bounds t_b = outSection.GetRealBounds();
        float ppp = Mathf.Max(_s.StringToFloat() - currentProfSize.y * 2, 0.01f) / t_b.size.x;
        WEPoint[] arr = point.transform.parent.GetComponentsInChildren<WEPoint>();
        Vector3 t_v;
        for (int i = 0; i < arr.Length; i++) {
            t_v = arr[i].transform.position - t_b.center;
            t_v.x *= ppp;
            arr[i].transform.position = t_b.center + t_v;
        }
        lines.BroadcastMessage("RecountMesh", SendMessageOptions.DontRequireReceiver);
        RecalcSection();
        UpdateGOSizeTooltip(myCam);
        CheckAddUR();
    }
    #endregion

    /// <summary>
    /// Recalculating all areas on lines or point change
    /// </summary>
    public void RecalcSection() {
        for (int i = 0; i < weSecs.Count; i++) {
            weSecs[i].RecountMesh();
        }
        if (unions != null) {
            for (int i = 0; i < unions.Count; i++) {
                unions[i].RecountUnion();
            }
        }
    }

    /// <summary>
    /// Updating all sections after edit mode
    /// </summary>
    public void UpdateSections() {
        List<WESection> secs = FindSectionsN();

        if (secs != null) {
            for (int i = 0; i < weSecs.Count; i++) {
                if (!secs.Contains(weSecs[i])) {
                    weSecs[i].gameObject.SetActive(true);
                    weSecs[i].SendMessage("DestroyThisMan", SendMessageOptions.DontRequireReceiver);
                }
            }
            weSecs = new List<WESection>();
            weSecs.AddRange(secs);
        }

        h_maldingGO.transform.parent.BroadcastMessage("UpdateSection", SendMessageOptions.DontRequireReceiver);
        UpdateGOSizeTooltip(myCam);
    }

    /// <summary>
    /// Updating all unions
    /// </summary>
    public void UpdateUnions() {
        if (unions != null) {
            for (int i = 0; i < unions.Count; i++) {
                unions[i].RecountUnion();
            }
        }
    }

	/// <summary>
	/// Created lazily by UpdatePreview; the Formula property returns null until then.
	/// </summary>
	ParametricHole2DPreview goPreviewController;

	/// <summary>
	/// Обновление изображения 2д проёма в 3д.
	/// </summary>
	void UpdatePreview(FSParametricHole fsPHole) {
		if (goPreviewController == null) {
            goPreviewController = new GameObject("2D Preview Controller", typeof(ParametricHole2DPreview)).GetComponent<ParametricHole2DPreview>();
            goPreviewController.transform.position = new Vector3(0, 0, 9990);
			goPreviewController.transform.eulerAngles = new Vector3(90, 0, 0);
		}
        Bounds displayBounds = new Bounds(outSection.bounds.center, outSection.bounds.size + new Vector3(2 * currentProfSize.y, 2 * currentProfSize.y + 1.2f, 0f));
        goPreviewController.OnParametricHoleChange(fsPHole, displayBounds);
    }

	#region LogicSectionCalc
	/// <summary>
	/// Any active line that crosses another aborts the search: that line is animated, a hint is
	/// shown and null is returned. Otherwise DNodeSystem finds the enclosed sections. Each is
	/// matched by string id to an existing active section or created new, and the outer one is
	/// hidden when inner sections exist.
	/// </summary>
	List<WESection> FindSectionsN()
	{
		WELine[] arrL = line.transform.parent.GetComponentsInChildren<WELine>();

		for (int i = 0; i < arrL.Length; i++) {
			if (arrL[i].gameObject.activeSelf && arrL[i].LineCrossed(arrL)) {
				StartCoroutine(arrL[i].AnimateTransform());
				UITHintManager.ShowHintFromTranslation("сross lines found");
				return null;
			}
		}

		List<WESection> tweSecs = new List<WESection>();
		if (outSection != null) {
			// The outer section may be hidden from a previous call, and GetSectionByStringID skips
			// inactive sections, so it is activated to stay matchable.
			outSection.gameObject.SetActive(true);
		}
		WESection[] arrS = sections.GetComponentsInChildren<WESection>(true);
		DNodeSystem dns = DNodeSystem.Init(point.transform.parent.GetComponentsInChildren<WEPoint>(), arrL);

		DNodeSystem.DSection outsec = null;
		var foundSections = dns.FindSections(out outsec);
		for (int i = 0; i < foundSections.Count; i++) {
			var sec = foundSections[i];
			WESection weSec = GetSectionByStringID(arrS, sec.GetStringID());
			if (weSec != null) {
				tweSecs.Add(weSec);
			}
			else {
				weSec = CreateSection(sec);
				weSec.RecountMesh();
				tweSecs.Add(weSec);
			}
		}

		if (tweSecs.Count > 0) {
			outSection = GetSectionByStringID(tweSecs.ToArray(), outsec.GetStringID());
			if (tweSecs.Count > 1) {
				outSection.gameObject.SetActive(false);
			}
		}
		return tweSecs;
	}

	/// <summary>
	/// Only active sections can match. A null or empty id, or an empty array, gives null.
	/// </summary>
	WESection GetSectionByStringID(WESection[] _sections, String stringId) {
		if (_sections == null || _sections.Length == 0) {
			return null;
		}
		if (string.IsNullOrEmpty(stringId)) {
			return null;
		}
		string idStr = stringId;
		for (int i = 0; i < _sections.Length; i++) {
			if (_sections[i].gameObject.activeSelf && idStr.Equals(_sections[i].GetStringID())) {
				return _sections[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The new section gets a fresh id, and its points and lines are resolved from the node
	/// system's ids.
	/// </summary>
	WESection CreateSection(DNodeSystem.DSection dsec) {
		GameObject go = GameObject.Instantiate(sectionPrefab, sections.transform);
		go.SetActive(true);
		WESection sec = go.GetComponent<WESection>();
		go.transform.localPosition = Vector3.zero;
		// Same 0.09 forward offset that CreateFromFSPHUR gives loaded sections.
		go.transform.Translate(Vector3.forward * 0.09f);
		sec.id = AllocateId;
		go.name = string.Format("{0}_{1}", go.name.Replace("(Clone)", ""), sec.id);
		sec.points = new List<WEPoint>();
		for (int i = 0; i < dsec.points.Count; i++) {
			sec.points.Add(GetPointByID(dsec.points[i].id));
		}
		sec.lines = new List<WELine>();
		for (int i = 0; i < dsec.links.Count; i++) {
			sec.lines.Add(GetLineByID(dsec.links[i].id));
		}

		return sec;
	}
	#endregion

	/// <summary>
	/// Getting right line of some line in one point (used for create sections)
	/// </summary>
	/// <param name="_l"></param>
	/// <param name="_p"></param>
	public WELine GetRightLine(WELine _l, WEPoint _p) {
        float max = -180, angle = 0;

        Vector3 form = _p.transform.localPosition - _l.GetOtherpoint(_p).transform.localPosition;
        Vector3 angle2;
        int index = -1;

        for (int i = 0; i < _p.lines.Count; i++) {
            if (_p.lines[i] == null || _l.id == _p.lines[i].id || _p.lines[i].GetOtherpoint(_p) == null || _p.lines[i].GetOtherpoint(_p).lines == null || _p.lines[i].GetOtherpoint(_p).lines.Count < 2) {
                continue;
            }
            angle2 = _p.lines[i].GetOtherpoint(_p).transform.localPosition - _p.transform.localPosition;

            angle = Vector3.Angle(form, angle2) * Mathf.Sign(Vector3.Cross(angle2, form).z);
            if (angle > max) {
                max = angle;
                index = i;
            }
        }
        if (index != -1) {
            return _p.lines[index];
        }
        return null;
    }

    /// <summary>
    /// Pressing Del key event
    /// </summary>
    void CheckHotKeys() {
        if (InputVCR.handler.GetKeyDown(KeyCode.Delete)) {
            InitURState();
            h_maldingGO.transform.parent.BroadcastMessage("DestroyThis", SendMessageOptions.DontRequireReceiver);
            RaycastHit t_ray;
            if (Physics.Raycast(myCam.ScreenPointToRay(InputVCR.handler.mousePosition), out t_ray, 100)) {
                WELine line = t_ray.transform.GetComponent<WELine>();
                if (outSection != null && outSection.HasLine(line)) {
                    UITHintManager.ShowHintFromTranslation("сannot delete outside line");
                    return;
                }
                t_ray.transform.BroadcastMessage("DestroyThis", SendMessageOptions.DontRequireReceiver);
            }
            StartCoroutine(CheckAddURAfterFrame());
        }
    }

    /// <summary>
    /// Empty coroutine
    /// </summary>
    public IEnumerator WaitForCoroutine() {
        yield return null;
    }

    /// <summary>
    /// Waits for the left button's release, then passes the release point's world coordinates to
    /// CreateWindow and re-finds sections.
    /// </summary>
    IEnumerator StartDragSquare(Texture2D icon) {
        if (dragging) {
            yield break;
        }
        dragging = true;
        while (true) {
            if (InputVCR.handler.GetMouseButtonUp(0)) {
                break;
            }
            yield return null;
        }
        Vector3 t_pos = myCam.ScreenToWorldPoint(InputVCR.handler.mousePosition);
        t_pos = new Vector3(t_pos.x, t_pos.y, 0);
        CreateWindow(t_pos);
        UpdateSections();
        dragging = false;
    }

    /// <summary>
    /// Starting dragging new line
    /// </summary>
    /// <param name="_g"></param>
    public void StartCreateVerticalLine(GameObject _g) {
        StartCoroutine(StartDragLine(_g, 0));
    }
    /// <summary>
    /// Starting dragging new line
    /// </summary>
    /// <param name="_g"></param>
    public void StartCreateHorizontalLine(GameObject _g) {
        StartCoroutine(StartDragLine(_g, 1));
    }
    /// <summary>
    /// A clone of the button follows the mouse until release. CheckCreatingNewLine then runs to
    /// completion before the drag guard is cleared and the undo step is checked.
    /// </summary>
    IEnumerator StartDragLine(GameObject _g, int _type) {
        if (dragging) {
            yield break;
        }
        InitURState();
        dragging = true;
        GameObject go = Instantiate(_g, _g.transform.parent);
        while (true) {
            if (InputVCR.handler.GetMouseButtonUp(0)) {
                break;
            }
            go.transform.position = InputVCR.handler.mousePosition;
            yield return null;
        }
        Destroy(go);
        Vector3 t_pos = myCam.ScreenToWorldPoint(InputVCR.handler.mousePosition);
        t_pos = new Vector3(t_pos.x, t_pos.y, 0);
        yield return CheckCreatingNewLine(_type);
        dragging = false;
        CheckAddUR();
    }

    /// <summary>
    /// The release must be over a section and not over an existing wall line. From the hit point it
    /// looks both ways along the line's axis for an existing point, or a wall to split. If either
    /// side finds nothing, creation is refused. The new line is typed 0 for vertical, 1 for
    /// horizontal.
    /// </summary>
    IEnumerator CheckCreatingNewLine(int _type) {
        RaycastHit ray;
        if (Physics.Raycast(myCam.ScreenPointToRay(InputVCR.handler.mousePosition), out ray, 100, 1 << LayerMask.NameToLayer("2DWalls"))) {
            UITHintManager.ShowHintFromTranslation("сant create line in this place");
            yield break;
        }
        WESection section = null;
        if (Physics.Raycast(myCam.ScreenPointToRay(InputVCR.handler.mousePosition), out ray, 100, 1 << LayerMask.NameToLayer("Additional"))) {
            section = ray.transform.GetComponent<WESection>();
        }
        if (section == null) {
            UITHintManager.ShowHintFromTranslation("сant create line in this place");
            yield break;
        }

        Vector3 dir = _type == 0 ? Vector3.up : Vector3.right;
        Vector3 origin = ray.point;
        Vector3 rayDir = Vector3.Cross(Vector3.forward, dir);

        WEPoint p1 = null, p2 = null;

        yield return TryCreatePoint(origin, dir, (_p) => p1 = _p);
        yield return TryCreatePoint(origin, -dir, (_p) => p2 = _p);

        if (p1 == null || p2 == null) {
            UITHintManager.ShowHintFromTranslation("сant create line in this place");
            yield break;
        }
        // When at least one endpoint has at most two lines, one endpoint is moved so the line is
        // straight: the vertical case copies x, the horizontal case copies y. If p1 is a junction
        // with more than two lines, p2 moves to match it; otherwise p1 moves to match p2.
        if (p1.lines.Count <= 2 || p2.lines.Count <= 2) {
            if (_type == 0) {
                if (p1.lines.Count > 2) {
                    p2.SetPosition(new Vector3(p1.transform.position.x, p2.transform.position.y, p2.transform.position.z));
                }
                else {
                    p1.SetPosition(new Vector3(p2.transform.position.x, p1.transform.position.y, p1.transform.position.z));
                }
            }
            else {
                if (p1.lines.Count > 2) {
                    p2.SetPosition(new Vector3(p2.transform.position.x, p1.transform.position.y, p2.transform.position.z));
                }
                else {
                    p1.SetPosition(new Vector3(p1.transform.position.x, p2.transform.position.y, p1.transform.position.z));
                }
            }
        }

        WELine line = CreateLine();
        line.type = (WELine.LineType)_type;
        line.start = p1;
        line.end = p2;
        p1.lines.Add(line);
        p2.lines.Add(line);
        line.RecountMesh();
        UpdateSections();
    }

    /// <summary>
    /// An existing point hit within 100 units is used as is. Otherwise a wall line hit gets a new
    /// point at the hit position, and frames are yielded around WEDragger.CheckDragedPoint. The
    /// callback fires only when a point results, so the caller's variable stays null on a miss.
    /// </summary>
    IEnumerator TryCreatePoint(Vector3 origin, Vector3 dir, System.Action<WEPoint> callback) {
        WEPoint p = null;
        RaycastHit ray;
        if (Physics.Raycast(new Ray(origin, dir), out ray, 100, 1 << LayerMask.NameToLayer("SimplePoint"))) {
            p = ray.transform.GetComponent<WEPoint>();
        }
        if (p != null) {
            if (callback != null) {
                callback.Invoke(p);
            }
            yield break;
        }
        WELine line = null;
        if (Physics.Raycast(new Ray(origin, dir), out ray, 100, 1 << LayerMask.NameToLayer("2DWalls"))) {
            line = ray.transform.GetComponent<WELine>();
        }
        if (line == null) {
            yield break;
        }
        p = CreatePoint(line.PointOnThis(ray.point));
        yield return null;
        WEDragger.CheckDragedPoint(p);
        yield return null;
        if (callback != null) {
            callback.Invoke(p);
        }
    }

    #region MAIN_CREATION_STUFF
    /// <summary>
    /// Creating window quad
    /// </summary>
    /// <param name="_size"></param>
    void CreateWindow(Vector3 _size) {
        WEPoint p1 = CreatePoint(new Vector3(-_size.x * 0.5f, -_size.y * 0.5f, 0));
        WEPoint p2 = CreatePoint(new Vector3(-_size.x * 0.5f, _size.y * 0.5f, 0));
        WEPoint p3 = CreatePoint(new Vector3(_size.x * 0.5f, _size.y * 0.5f, 0));
        WEPoint p4 = CreatePoint(new Vector3(_size.x * 0.5f, -_size.y * 0.5f, 0));

        WELine l1 = CreateLine(p1, p2);
        WELine l2 = CreateLine(p2, p3);
        WELine l3 = CreateLine(p3, p4);
        WELine l4 = CreateLine(p4, p1);
        l1.type = WELine.LineType.vertical;
        l2.type = WELine.LineType.horizontal;
        l3.type = WELine.LineType.vertical;
        l4.type = WELine.LineType.horizontal;

        p1.RecountLines(false);
        p3.RecountLines(false);
    }

    /// <summary>
    /// Waits for a left click, then adds a 1-unit vertical segment centred on the click's world
    /// position.
    /// </summary>
    IEnumerator CreateSplitter() {
        while (true) {
            if (InputVCR.handler.GetMouseButtonDown(0)) {
                Vector3 t_pos = myCam.ScreenToWorldPoint(InputVCR.handler.mousePosition);
                t_pos = new Vector3(t_pos.x, t_pos.y, 0);
                WEPoint p0 = CreatePoint(t_pos - Vector3.up * 0.5f);
                WEPoint p1 = CreatePoint(t_pos + Vector3.up * 0.5f);
                WELine l = CreateLine();
                l.start = p0;
                l.end = p1;
                p0.lines.Add(l);
                p1.lines.Add(l);
                p0.RecountLines(false);
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Type 0 gives a vertical segment and any other value a horizontal one, 1 unit long and
    /// centred on _pos.
    /// </summary>
    public static WELine CreateNewLine(Vector3 _pos, int _type) {
        Vector3 v;
        if (_type == 0) {
            v = Vector3.up;
        } else {
            v = Vector3.right;
        }
        WEPoint p0 = CreatePoint(-v * 0.5f + _pos);
        WEPoint p1 = CreatePoint(v * 0.5f + _pos);
        WELine l = CreateLine();
        l.start = p0;
        l.end = p1;
        p0.lines.Add(l);
        p1.lines.Add(l);
        p0.RecountLines(false);
        return l;
    }

    public static WEPoint CreatePoint(Vector3 _pos) {
        return CreatePoint(_pos, AllocateId);
    }
    /// <summary>
    /// Clones the point template under its parent at the given local position with z forced to 0,
    /// then adds a WEPoint component and names the object after the id.
    /// </summary>
    public static WEPoint CreatePoint(Vector3 _pos, int _id) {
        GameObject go = Instantiate(handler.point);
        go.SetActive(true);
        go.transform.parent = handler.point.transform.parent;
        _pos.z = 0;
        go.transform.localPosition = _pos;
        WEPoint p = go.AddComponent<WEPoint>();
        p.id = _id;
        go.name = string.Format("{0}_{1}", go.name.Replace("(Clone)", ""), p.id);
        return p;
    }

    public static WELine CreateLine() {
        return CreateLine(AllocateId);
    }
    /// <summary>
    /// An existing line with the same id is returned instead of a duplicate, which keeps loading
    /// and undo from doubling lines.
    /// </summary>
    public static WELine CreateLine(int _id) {
        WELine[] lines = handler.lines.transform.GetComponentsInChildren<WELine>();
        for (int i = 0; i < lines.Length; i++) {
            if (lines[i].id == _id) {
                return lines[i];
            }
        }
        GameObject go = Instantiate(handler.line, handler.lines.transform);
        go.SetActive(true);
        WELine l = go.GetComponent<WELine>();
        l.id = _id;
        go.name = string.Format("{0}_{1}", go.name.Replace("(Clone)", ""), l.id);
        return l;
    }

    /// <summary>
    /// Registers the new line on both endpoints, then recounts both.
    /// </summary>
    public static WELine CreateLine(WEPoint _start, WEPoint _end) {
        WELine l0 = CreateLine();
        l0.start = _start;
        l0.end = _end;
        _start.lines.Add(l0);
        _end.lines.Add(l0);
        _start.RecountLines(false);
        _end.RecountLines(false);
        return l0;
    }

    /// <summary>
    /// Raises the id counter to the saved id and reuses any line already holding it. An endpoint id
    /// of -1 means none. AddIfNotContains keeps a reused line from being registered twice on its
    /// points.
    /// </summary>
    public static WELine CreateLine(FSParametricHole.PHLine _l) {
        AllocateId = _l.id;
        WELine l0 = CreateLine(_l.id);
        WEPoint p0 = null;
        if (_l.sID != -1) {
            p0 = handler.GetPointByID(_l.sID);
        }
        WEPoint p1 = null;
        if (_l.eID != -1) {
            p1 = handler.GetPointByID(_l.eID);
        }
        l0.type = (WELine.LineType)_l.type;
        l0.start = p0;
        l0.end = p1;
        p0.lines.AddIfNotContains(l0);
        p1.lines.AddIfNotContains(l0);
        l0.radius = _l.radius;
        l0.UpdateKofr();
        p0.RecountLines(false);
        p1.RecountLines(false);
        return l0;
    }
    #endregion

    /// <summary>
    /// Splits the graph at _pointStart. A new point at the same position takes over _l's end that
    /// was attached to _pointStart. A new line of the given type, starting at zero length, joins
    /// the old point to the new one and is returned.
    /// </summary>
    public static WELine InsertLineInPoint(WEPoint _pointStart, WELine _l, WELine.LineType _type) {

        WEPoint p = CreatePoint(_pointStart.transform.localPosition);
        WELine l1 = CreateLine();
        l1.start = _pointStart;
        l1.type = _type;
        l1.end = p;
        p.lines.Add(l1);
        _pointStart.lines.Add(l1);
        _pointStart.RemoveLine(_l);
        if (_l.end == _pointStart) {
            _l.end = p;
        }
        else {
            _l.start = p;
        }
        p.lines.Add(_l);

        _pointStart.RecountLines(false);
        p.RecountLines(false);

        return l1;
    }

    private static MonoBehaviour last_hovered;

    /// <summary>
    /// Setting sends Unhover to the previous object and Hover to the new one. Setting the same
    /// object again sends it both messages.
    /// </summary>
    public static MonoBehaviour hovered {
        get { return last_hovered; }
        set {
            if (last_hovered != null) {
                last_hovered.gameObject.SendMessage("Unhover", SendMessageOptions.DontRequireReceiver);
            }
            last_hovered = value;
            if (last_hovered != null) {
                last_hovered.gameObject.SendMessage("Hover", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// Raycasts up to 10000 units against the section layer; null when no section is under the
    /// mouse.
    /// </summary>
    public static WESection SectionUnderMouse () {
		RaycastHit ray;
		if (Physics.Raycast(handler.myCam.ScreenPointToRay(InputVCR.handler.mousePosition), out ray, 10000, 1 << LayerMask.NameToLayer("Additional"))) {
            return ray.transform.GetComponent<WESection>();
        }
        return null;
    }
}
