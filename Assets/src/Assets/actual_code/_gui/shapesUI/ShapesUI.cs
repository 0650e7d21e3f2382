/*
 * Runs an orthographic editing mode for cutting rectangles, ellipses and polygons into one surface
 * part of a modifiable object, such as a wall side, a floor or a ceiling. ShowUI saves the part's
 * pose and turns it into an edit pose in front of the camera. It then lays out the neighbouring
 * parts, copies of nearby furniture and a small room map, and rebuilds shapes from the JSON option
 * stored for that part. Each add, delete or reorder goes through SliceWall, which cuts the part
 * along the shape outlines and then writes the serialized shapes back as the part's option.
 * InitURState before a change and CheckAddUR after it turn the before and after snapshots into one
 * undo step, which RestoreFromState replays. ExitFromEditor restores the poses, and when asked
 * also the camera and UI; the static handler, selectedShape and myCam are shared by instance code
 * and the static helpers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// One live instance is expected: Awake stores it in handler, and every static member below reads
/// its fields through that reference.
/// </summary>
public class ShapesUI : MonoBehaviour {
    public GameObject shapesUI;
    public GameObject shapesParent;
    public GameObject cornersParent;
    public GameObject squarePrefab;
    public GameObject ellipsePrefab;
    public GameObject polygonPrefab;
    public GameObject tTransform;
    public GameObject objectBorder;
    public GameObject rightUIParent;
    public GameObject gl;
    public GameObject gr;
    public GameObject mapObject;
    public GameObject mapLetter;

    public GameObject furnitureParent;
    
    /// <summary>
    /// The part being edited. While the editor is open it sits in the edit pose, and its own pose
    /// is kept in savedRot and savedPos until ExitFromEditor puts it back.
    /// </summary>
    public GameObject clickedGO;

    public ShapeSizeChanger shapeResizer;

    public CanvasGroup cg;
    public CanvasGroup wallsPlanButtonCG;
    public Shader transparentShader;
    public Texture2D defPatternTexture;
    /// <summary>
    /// Assigned from the main camera in ShowUI. CamSizeCoef and the corner label projection read
    /// it, so they only hold meaningful values after the editor has opened once.
    /// </summary>
    public static Camera myCam;
    public Camera mapCam;
    public UILines wallOnMapPrefab;

    /// <summary>
    /// Set in Awake; the static helpers and properties reach instance state only through this
    /// reference.
    /// </summary>
    public static ShapesUI handler;

    /// <summary>
    /// True from ShowUI until ExitFromEditor runs with a camera reset; a switch to another part
    /// through the map keeps it true.
    /// </summary>
    public static bool isActive = false;

    public ShapesUIController uiController;
    public ShapeMenu shapeMenu;
    public Button uButton;
    public Button rButton;
    public Toggle snaps;

    /// <summary>
    /// Returned by SnapGridStep while an instance exists.
    /// </summary>
    public float snapGridStep = 0.01f;
    public float camSizeCoef = 0.01f;

    /// <summary>
    /// The shape whose settings are shown, or null when the wall itself or nothing is selected.
    /// GetState records its id so that undo can reselect it.
    /// </summary>
    public static Shape selectedShape;

    /// <summary>
    /// The list order is both the order of cut lines passed to slicing and the order written by
    /// Serealize, which is why MoveShapeUp reslices after reordering.
    /// </summary>
    public List<Shape> shapes = new List<Shape>();

    /// <summary>
    /// Number of outline points produced for every ellipse; 36 gives one point every 10 degrees.
    /// </summary>
    public float ellipseSegments = 36;
    public float defaultPolygonSegments = 3;

    /// <summary>
    /// The object owning clickedGO, found again on every ShowUI; it is null when the clicked object
    /// is not a modifiable surfaced object.
    /// </summary>
    private ModificableSurfacedObject mso = null;
    
    /// <summary>
    /// World bounds of the clicked part in its edit pose. They size the border and the camera,
    /// anchor the corner labels and are stored as objectSize.
    /// </summary>
    public Bounds goBounds;
    /// <summary>
    /// Upper zoom-out limit. ShowUI only ever raises it, and a full exit resets it to 0 so the next
    /// part starts fresh.
    /// </summary>
    public float maxCamSize;

    /// <summary>
    /// Poses saved before the edit layout is applied. The plain pair belongs to clickedGO, the L/R
    /// pairs to the neighbouring wall parts gl and gr, and the cam fields to the camera, which is
    /// only saved when the camera is reset.
    /// </summary>
    private Quaternion savedRot, camRot;
    private Quaternion savedRotL, savedRotR;
    private Vector3 savedPos, camPos;
    private Vector3 savedPosL, savedPosR, savedCamTargetPos;
    private Transform saveCamParent;
   

    /// <summary>
    /// Invoked with true after a full open and with false after a full exit; a switch between parts
    /// through the map does not invoke it.
    /// </summary>
    public static Action<bool> OnShowShapesUI;

    public CornersPreparer CornersPreparer { get; set; }
    
    private void OnEnable()
    {
        // Keeps currentFlat in step with the current project, so ShowUI and the room layout code
        // read the active flat.
        ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange, true);
    }

    private void OnDisable()
    {
        ProjectsManager.UnSubscribeOnCurrentProjectChange(OnCurrentProjectChange);
    }

    private void OnCurrentProjectChange(Project project)
    {
        // The null-conditional leaves currentFlat null when the project is cleared.
        currentFlat = project?.Flat;
    }

    private CornerUI rightCornerUI;
    private CornerUI leftCornerUI;
    
    /// <summary>
    /// Backed by the canvas group's interactable flag. Update reads it, so turning it off during
    /// slicing also stops camera and key handling.
    /// </summary>
    public static bool enableUI
    {
        get { return handler.cg.interactable; }
        set
        {
            handler.cg.interactable = value;
        }
    }

    /// <summary>
    /// Falls back to 0.001 when no instance exists yet, so callers never need a null check.
    /// </summary>
    public static float SnapGridStep
    {
        get
        {
            if (handler == null)
            {
                return 0.001f;
            }
            return handler.snapGridStep;
        }
    }

    /// <summary>
    /// Scales with zoom: an orthographic size of 5 with a coefficient of 0.01 gives 0.05, so sizes
    /// derived from it stay the same on screen.
    /// </summary>
    public static float CamSizeCoef
    {
        get
        {
            if (handler == null)
            {
                return 0.001f;
            }
            return myCam.orthographicSize * handler.camSizeCoef;
        }
    }
    
    /// <summary>
    /// Decides whether the walls-plan button can be used: always for a room, and for a wall only
    /// when the clicked side belongs to a room.
    /// </summary>
    bool wallsPlanEnabled
    {
        get
        {
            if (mso == null)
            {
                return false;
            }
            if (mso is Room)
            {
                return true;
            }
            if (mso is UFWallsPlan)
            {
                return (mso as UFWallsPlan).GetRoomForPart(clickedGO) != null;
            }
            return false;
        }
    }

    private Room myRoom = null;
    /// <summary>
    /// Maps each map outline button to the wall part it opens; ClearMap destroys the buttons and
    /// replaces the dictionary.
    /// </summary>
    private Dictionary<UILineHoverChecker, GameObject> mapButtons = null;
    /// <summary>
    /// Maps each map corner letter to its corner; the corner's idx chooses which letters are drawn
    /// at full opacity.
    /// </summary>
    private Dictionary<GameObject, WallPlanCorner> mapLetters = null;
    private List<savedMRColor> savedMRColors = new List<savedMRColor>();
    /// <summary>
    /// True while the wall itself, not a shape, is selected; GetState stores it as the selection
    /// value -2.
    /// </summary>
    bool objectSelceted = false;

    /// <summary>
    /// Remembers the furniture toggle so that roots built for a later part are shown or hidden the
    /// same way.
    /// </summary>
    bool furnitureShowed = true;
    /// <summary>
    /// Cloned furniture groups, one per edited or neighbouring surface. DestroyFurnitureRoots
    /// empties the list each time ShowUI runs.
    /// </summary>
    public List<ShapesFurnituresRoot> furnitureRoots = new List<ShapesFurnituresRoot>();

    private Flat currentFlat = null;

    /// <summary>
    /// Filled from the objectSize stored with the shapes during Deserialize.
    /// </summary>
    private Vector3 objSize = Vector3.one;

    /// <summary>
    /// Snapshot taken by InitURState; CheckAddUR compares against it before adding an undo step.
    /// </summary>
    private static URChangeShapes currentState;

    private void Awake()
    {
        // Must run before any static member is used, since they all dereference handler.
        handler = this;
        
        CornersPreparer = new CornersPreparer();
    }

    // Update is called once per frame
    void Update()
    {
        // The editor only handles input while its panel is visible and the UI is not locked by a
        // running slice.
        if (shapesUI.activeSelf && enableUI)
        {
            ControlCamera();
            ControlKeys();
            UpdateCornersPosition();
        }
    }

    Vector3 lastCamPos = Vector3.zero;

    void ControlCamera()
    {
        // Zoom and pan are ignored while the pointer is over the interface.
        if (FUtilities.IsPointOnInterface())
        {
            return;
        }

        // The scroll delta is subtracted from the orthographic size, so scrolling up makes the
        // size smaller and zooms in.
        float scroll = InputVCR.handler.GetAxis("Mouse ScrollWheel");
        if (GLobalUI.PointerOnHTMLInterface)
        {
            scroll = 0;
        }
        myCam.orthographicSize -= scroll;
        // Clamped between 0.2 and maxCamSize, so the view can never zoom out past the bounds set
        // in ShowUI.
        myCam.orthographicSize = Mathf.Clamp(myCam.orthographicSize, 0.2f, maxCamSize);
        if (scroll != 0)
        {
            // The resize handles follow screen space, so they are moved again whenever the zoom
            // changes.
            shapeResizer.UpdateControlPosition();
        }

        if (InputVCR.handler.GetMouseButtonDown(1))
        {
            // Records the viewport position where the right-button drag starts.
            lastCamPos = myCam.ScreenToViewportPoint(InputVCR.handler.mousePosition);
        }
        if (InputVCR.handler.GetMouseButton(1))
        {
            // The delta is measured in viewport units (0 to 1) since the previous frame.
            lastCamPos = myCam.ScreenToViewportPoint(InputVCR.handler.mousePosition) - lastCamPos;
            // The viewport spans twice the orthographic size in height and that times the aspect
            // in width. With size 5, aspect 16/9 and a 0.1 horizontal delta, the camera moves 0.1
            // × 5 × 1.78 × 2 ≈ 1.78 units, so the content stays under the cursor.
            myCam.transform.position -= new Vector3(lastCamPos.x * myCam.orthographicSize * ((float)Screen.width / Screen.height), lastCamPos.y * myCam.orthographicSize, 0) * 2;
            // Stores the current position so the next frame measures only the new movement.
            lastCamPos = myCam.ScreenToViewportPoint(InputVCR.handler.mousePosition);
        }
    }

    void ControlKeys()
    {
        // Delete and Backspace both remove the selected shape; with no selected shape, nothing
        // happens.
        if (InputVCR.handler.GetKeyDown(KeyCode.Delete) || InputVCR.handler.GetKeyDown(KeyCode.Backspace))
        {
            if (selectedShape != null)
            {
                RemoveShape(selectedShape);
            }
        }

        // Clicks on the interface or during colour picking do not start the click check.
        if (InputVCR.handler.GetMouseButtonDown(0) && !FUtilities.IsPointOnInterface() && !Pipetka.waitingPipetka)
        {
            StartCoroutine(WaitForClick());
        }
    }

    /// <summary>
    /// Turns a left press into a click on another surface, ignoring drags.
    /// </summary>
    IEnumerator WaitForClick()
    {
        // The press position is kept so that, on release, a drag can be told apart from a click.
        Vector3 spos = InputVCR.handler.mousePosition;
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
        }
        // A release within a tolerance of 1 of the press position counts as a click; larger
        // movement is treated as a drag and ignored.
        if (Extensions.EqualsAp(spos, InputVCR.handler.mousePosition, 1f))
        {
            // A hit on the Furniture layer blocks switching, so clicks on furniture copies never
            // open a new part.
            if (!Physics.Raycast(FUtilities.MouseRay, 1000, LayerMask.GetMask("Furniture")))
            {
                List<GameObject> gos = new List<GameObject>();
                MouseControl.GetPopObjectsUnderMouseByDistance(ref gos);
                // Only the nearest object under the mouse is tried, and clicking the part already
                // being edited does nothing.
                if (gos != null && gos.Count > 0 && gos[0] != clickedGO)
                {
                    POPObject pObject = CUtility.GetPOPObject(gos[0]);
                    if (pObject != null && pObject is ModificableSurfacedObject)
                    {
                        // Leaves without resetting the camera, then reopens on the new part, so
                        // the saved camera pose and isolate mode from the first open remain in
                        // force.
                        ExitFromEditor(false);
                        CommonHelper.RunCoroutine(ShowUI(gos[0], false));
                    }
                }
            }
        }
    }

    void RemoveShape(Shape _s)
    {
        // The snapshot must be taken before the shape is removed, or CheckAddUR would see no
        // difference.
        InitURState();
        shapes.Remove(_s);
        Destroy(_s.gameObject);
        uiController.RemoveShape(_s);
        // Clears the selection because the removed shape may have been the one selected.
        DeselectShape();
        // Reslicing rebuilds the part without the removed shape's cut and saves the new shape
        // list.
        SliceWall();
        CheckAddUR();
    }

    public IEnumerator ShowUI(GameObject _g, bool _resetCamera = true)
    {
        // Coroutine that opens the editor on one part. With _resetCamera false it is used to
        // switch parts while the camera and map stay in place.
        CommonHelper.RunCoroutine(currentFlat.SetActiveEnvironments(false));

        // Refreshed on every open so that the static camera always points at the current main
        // camera.
        myCam = CCamera.main; 
        UGlobalParameters.handler.hcp.HideURList();
        
        // The material panel is only redirected when it is showing a different object.
        if (MaterialSetterGUI.handler.clickedGO != _g) 
        {
            MaterialSetterGUI.ShowMaterialForGO(_g);
        }
        yield return null;
        MultiselectManager.UnselectAll(true, true);
        yield return null;

        // A new part opens with nothing selected until SelectWall runs at the end of this
        // coroutine.
        objectSelceted = false;

        clickedGO = _g;
        isActive = true;
        // A fresh list is needed because ExitFromEditor destroys the shape objects but leaves the
        // old list in place.
        shapes = new List<Shape>();
        URGui.ShowNaviArrows(false);

        // Stays null when the clicked object is not a modifiable surfaced object.
        mso = CUtility.GetPOPObject(clickedGO) as ModificableSurfacedObject;

        shapesParent.SetActive(true);
        shapesUI.SetActive(true);
        uiController.Reset();


        

        HighlightManager.Highlight(_g, true);
        
        
        // The room corners and the map are only built on a full open. On a switch, the existing
        // map just updates which button and letters are highlighted.
        if (_resetCamera)
        {
            CornersPreparer.Prepare(mso.GetRoomForPart(clickedGO));
            CreateMap();
        }
        else
        {
            CheckActiveMapButton();
            CheckActiveMapLetters();
        }

        yield return null;

        // The original pose is captured before the part is moved, and ExitFromEditor restores it.
        savedRot = clickedGO.transform.rotation;
        savedPos = clickedGO.transform.position;

        // Any furniture copies left from the previous part are destroyed before new ones are built
        // for this part.
        DestroyFurnitureRoots();
        if (mso as UFWallsPlan != null)
        {
            furnitureParent = new GameObject("FurnitureParent");
            // For a wall, only the furniture its owner returns as near that side is copied;
            // AddIfNotNull skips a null result.
            FUtilities.AddIfNotNull(furnitureRoots, PlaceNearFurniture(mso as UFWallsPlan, clickedGO));
        }
        else if (mso is Room)
        {
            furnitureParent = new GameObject("FurnitureParent");
            // For a floor or ceiling, furniture of the whole room is filtered by height inside
            // PlaceNearFurniture.
            furnitureRoots.Add(PlaceNearFurniture(clickedGO, mso as Room));
        }
        // The part is turned so its surface faces the camera and is moved to the editor origin.
        // Bounds, shapes and neighbours are all computed from this edit pose.
        clickedGO.transform.rotation = mso.GetRotationForEdit(clickedGO);
        clickedGO.transform.position = shapesParent.transform.position;

        goBounds = FUtilities.GetTrullyBoundsOfHierarchy(_g);

        // The camera pose, parent and orbit target are saved only on a full open, so a switch
        // between parts still returns to the first saved view.
        if (_resetCamera)
        {
            savedCamTargetPos = MouseOrbit.TargetCamPosition;
            saveCamParent = myCam.transform.parent;
            camRot = myCam.transform.rotation;
            camPos = myCam.transform.position;

            // The camera is placed 10 units in front of the part along -Z, looking straight at it.
            myCam.transform.position = goBounds.center - Vector3.forward * 10;
            myCam.transform.rotation = Quaternion.identity;

            snaps.SetValue(EditSettings.MoveSnaps);

            // The camera is detached so that its parent's movement cannot drag the orthographic
            // view.
            myCam.transform.SetParent(null);
        }

        // Orthographic view, every layer visible and a solid background; ExitFromEditor sets these
        // back to perspective, the 3D mask and the skybox.
        myCam.orthographic = true;
        myCam.cullingMask = -1;
        myCam.clearFlags = CameraClearFlags.SolidColor;

        

        savedMRColors = new List<savedMRColor>();

        // Neighbours are laid out a frame later, after the clicked part has settled in its edit
        // pose, because their placement is measured from its current transform.
        CommonHelper.WaitForFrame(() =>
        {
            PlaceConnectedObjects(mso, true);
        });

        // Corner letters are only shown for a wall side that belongs to a room.
        Room _r = mso as UFWallsPlan != null ? (mso as UFWallsPlan).GetRoomForPart(clickedGO) : null;

        if (mso as UFWallsPlan != null && _r != null)
        {
            ShowPreviousSymbols();
            // The 0.5 offset raises the letters half a unit above the top edge of the bounds.
            AddSymbolsForActiveWall(clickedGO, 0.5f);
        }
        else
        {
            HidePreviousSymbols();
        }

        // Moves the object panel 1000 units to the right to get it out of view; ExitFromEditor
        // moves it back by the same amount.
        CommonHelper.WaitForFrame(() =>
        {
            PlanObjectGUI.handler.transform.position += Vector3.right * 1000;
            uiController.UpdateGOSizeTooltip(myCam, goBounds);
        });

        var size = goBounds.size;
        // A flat part has almost no depth, so the border gets at least 0.1 in Z.
        size.z = Mathf.Max(0.1f, size.z);

        objectBorder.transform.localScale = size;
        var t = objectBorder.transform.position;
        t.y = goBounds.center.y;
        t.x = goBounds.center.x;
        objectBorder.transform.position = t;

        // A collider on the part gives later raycasts something to hit; its Z size is set to 0 to
        // make it flat. ExitFromEditor removes it.
        BoxCollider bc = clickedGO.AddComponent<BoxCollider>();
        bc.size = new Vector3(bc.size.x, bc.size.y, 0);

        // The zoom limit becomes the diagonal of the bounds: a 4 × 3 × 0.2 part gives about 5.0.
        // On a full open the camera starts fully zoomed out at that size.
        maxCamSize = Mathf.Max(maxCamSize, goBounds.size.magnitude);
        if (_resetCamera)
        {
            myCam.orthographicSize = maxCamSize;
        }

        // Builds the shape objects from the option stored for this part, if there is one.
        UpdateFromMSO(mso);

        wallsPlanButtonCG.interactable = wallsPlanEnabled;

        // After 0.2 seconds the furniture copies are shown or hidden and moved onto their walls'
        // current poses, which by then include the edit layout.
        CommonHelper.WaitForSeconds(0.2f, () => {
            FinalizeFurnitures(furnitureRoots);
        });

        if (handler.mso != null)
        {
            handler.mso.CallOnObjectChange();
        }

        yield return null;

        // The wall is selected by default, and that state is also what an undo snapshot records as
        // -2.
        SelectWall();
        if (_resetCamera)
        {
            // The top panel events are subscribed only on a full open and unsubscribed only on a
            // full exit, so switching parts cannot add duplicate handlers.
            UITTopPanel.OnDragShapeButton += OnEndDragShape;
            UITTopPanel.OnCloseShapesUIButton += ExitFromEditor;

            // 1) first step: hide unnecessary UI components. Hided components can be shown by outside of shapes
            UITMain.ActivateIsolateMode();

            OnShowShapesUI?.Invoke(true);
        }
    }

    private void DestroyFurnitureRoots()
    {
        // Each root is destroyed, then furnitureParent is destroyed as well, since it holds the
        // roots built by PlaceNearFurniture.
        foreach (var val in furnitureRoots)
        {
            Destroy(val);
        }
        furnitureRoots.Clear();

        if (furnitureParent != null)
        {
            Destroy(furnitureParent);
        }
    }

    public void ShowFurnitureRoots(bool value)
    {
        // The choice is kept in furnitureShowed so that roots built later follow it too.
        furnitureShowed = value;
        ShowFurnituresRoots(value);
    }


    private void ShowFurnituresRoots(bool value)
    {
        foreach (var r in furnitureRoots)
        {
            r.gameObject.SetActive(value);
        }
    }

    private void FinalizeFurnitures(List<ShapesFurnituresRoot> furnitures)
    {
        // Applies the saved visibility, then snaps each root onto its wall.
        ShowFurnituresRoots(furnitureShowed);
        RetransformFurnitures(furnitures);
    }

    private void RetransformFurnitures(List<ShapesFurnituresRoot> furnitures)
    {
        foreach (var f in furnitures)
        {
            // Each root was built matching its wall's original pose, with the copies as children.
            // Copying the wall's current pose carries the copies along into the edit layout.
            f.transform.position = f.TargetWallTransform.position;
            f.transform.rotation = f.TargetWallTransform.rotation;
        }
    }
    
    private ShapesFurnituresRoot PlaceNearFurniture(UFWallsPlan wall, GameObject goWall)
    {
        var room = CUtility.GetPOPObject(goWall).GetRoomForPart(goWall);
        var furns = wall.GetNearFurnirures(room, goWall);
        return PlaceNearFurniture(furns, goWall, room);
    }

    private ShapesFurnituresRoot PlaceNearFurniture(GameObject goWall, Room room)
    {
        // The ceiling and floor are told apart only by the clicked object's layer.
        bool isCeil = goWall.layer == LayerMask.NameToLayer("ceil");
        List<FurnitureControl> furns = room.GetFurnitures();
        for (int i = 0; i < furns.Count; i++)
        {
            // On a ceiling, furniture whose overFloor is below the floor height minus 0.1 is
            // dropped. On a floor, anything more than 0.1 above it is dropped; with a height of
            // 2.7, an item at 2.65 stays for the ceiling and one at 2.5 is removed.
            var awayFromSurface = isCeil ? furns[i].overFloor < room.myFloor.Height - 0.1f : furns[i].overFloor > 0.1f;
            if (awayFromSurface)
            {
                // The index is stepped back after removal so that the next item, which shifts into
                // this slot, is not skipped.
                furns.RemoveAt(i--);
            }
        }
        // The filtered list is sent to the shared builder; the list object returned by
        // GetFurnitures is changed in place by the removals.
        return PlaceNearFurniture(furns, goWall, room);

    }

    private ShapesFurnituresRoot PlaceNearFurniture(List<FurnitureControl> furns, GameObject goWall, Room room)
    {
        GameObject root = new GameObject("Root");
        var furnRoot = root.AddComponent<ShapesFurnituresRoot>();
        
        // The root starts exactly at the wall's pose, so the cloned furniture keeps its placement
        // relative to the wall.
        root.transform.localPosition = goWall.transform.position;
        root.transform.localRotation = goWall.transform.rotation;

        var gos = new List<GameObject>();
        foreach (FurnitureControl f in furns)
        {
            FUtilities.AddIfNotNull(gos, f.instanceGO);
        }
        foreach (GameObject g in gos)
        {
            // Each furniture instance is cloned at its world pose under the root; furniture
            // without an instance is skipped.
            WallsPlansManager.ClearObject(Instantiate(g, g.transform.position, g.transform.rotation, root.transform));
        }
        // RetransformFurnitures later moves the root onto this wall transform.
        furnRoot.TargetWallTransform = goWall.transform;
        // furnitureParent must already exist; ShowUI creates it before any furniture roots are
        // built.
        root.transform.SetParent(furnitureParent.transform);
        return furnRoot;
    }

    /// <summary>
    /// Visibility of the map panel; reading it with no instance gives false, and setting it is
    /// ignored.
    /// </summary>
    public static bool mapEnabled
    {
        get
        {
            if (handler == null)
            {
                return false;
            }
            return handler.mapObject.activeSelf;
        }
        set
        {
            if (handler != null)
            {
                handler.mapObject.SetActive(value);
            }
        }
    }

    void CreateMap()
    {
        // The map is only for wall sides inside a room; otherwise it is hidden and any old buttons
        // and letters are removed.
        if (!(mso is UFWallsPlan))
        {
            mapEnabled = false;
            ClearMap();
            return;
        }
        myRoom = (mso as UFWallsPlan).GetRoomForPart(clickedGO);
        if (myRoom == null)
        {
            mapEnabled = false;
            ClearMap();
            return;
        }
        // The map camera is fitted to the combined bounds of the room object and all its walls in
        // a 230 × 230 window, and renders once.
        mapEnabled = true;
        mapCam.gameObject.SetActive(true);
        
        List<GameObject> gos = new List<GameObject>();
        gos.Add(myRoom.instanceGO);
        for (int i = 0; i < myRoom.wallsGO.Count; i++)
        {
            gos.Add(myRoom.wallsGO[i]);
        }

        Bounds b = FUtilities.GetTrullyBoundsOfGameObjects(gos);
        HiddenControlPanel.SetupCamToPosition(b, mapCam, 0, 0, 230, 230, false, false, 5, currentFlat.CurrentFloorTotalHeight);
        mapCam.Render();
        // Buttons and letters are built a frame later, after the map camera has taken its new
        // setup, because they are placed using its screen projection.
        CommonHelper.WaitForFrame(() => {
            gos = RoomWallsGO();
            CreateWallsMapButtons(gos);
            CreateMapLetters(b, gos);
        });
    }

    List<GameObject> RoomWallsGO()
    {
        List<GameObject> gos = new List<GameObject>();
        for (int i = 0; i < myRoom.walls.Count; i++)
        {
            // Only the side of each wall that faces this room is taken, and AddIfNotContains drops
            // any repeated part.
            if (myRoom.walls[i].roomForPart1 == myRoom)
            {
                gos.AddIfNotContains(myRoom.walls[i].solidWallPart1);
            }
            if (myRoom.walls[i].roomForPart2 == myRoom)
            {
                gos.AddIfNotContains(myRoom.walls[i].solidWallPart2);
            }
        }
        return gos;
    }
    void CreateWallsMapButtons(List<GameObject> _wallsGO)
    {
        // Buttons are added to the existing dictionary, which ClearMap empties beforehand on a
        // full open.
        if (mapButtons == null)
        {
            mapButtons = new Dictionary<UILineHoverChecker, GameObject>();
        }

        Vector2 windowSize = new Vector2(230, 230);
        for (int i = 0; i < _wallsGO.Count; i++)
        {
            POPObject pObj = CUtility.GetPOPObject(_wallsGO[i]);
            Transform t = _wallsGO[i].transform;
            Bounds _b = FUtilities.GetTrullyBoundsOfGameObjects(new List<GameObject>() { _wallsGO[i] });
            // The bounds size is rotated by the wall's rotation, so size.x and size.y are measured
            // along its own right and up axes.
            Vector3 size = t.rotation * _b.size;

            UILines _l = Instantiate(wallOnMapPrefab.gameObject, wallOnMapPrefab.transform.parent).GetComponentInChildren<UILines>(true);
            _l.gameObject.SetActive(true);
            List<Vector2> _points = new List<Vector2>();
            List<Vector3> _pointsGUI = new List<Vector3>();

            // Each corner of the wall's box is projected by the map camera, in the order
            // top-right, bottom-right, bottom-left, top-left.
            Vector3 p = mapCam.WorldToScreenPoint(_b.center + t.right * size.x * 0.5f + t.up * size.y * 0.5f);
            // Offsets are taken from the middle of the 230-pixel window. A point at (200, 60)
            // becomes (85, −55), which is stored as is for hit testing and divided by 230 to
            // (0.37, −0.24) for the line points.
            p = new Vector2(p.x - (windowSize.x * 0.5f), p.y - (windowSize.y * 0.5f));
            _pointsGUI.Add(p);
            _points.Add(p / windowSize.x);

            p = mapCam.WorldToScreenPoint(_b.center + t.right * size.x * 0.5f - t.up * size.y * 0.5f);
            p = new Vector2(p.x - (windowSize.x * 0.5f), p.y - (windowSize.y * 0.5f));
            _pointsGUI.Add(p);
            _points.Add(p / windowSize.x);

            p = mapCam.WorldToScreenPoint(_b.center - t.right * size.x * 0.5f - t.up * size.y * 0.5f);
            p = new Vector2(p.x - (windowSize.x * 0.5f), p.y - (windowSize.y * 0.5f));
            _pointsGUI.Add(p);
            _points.Add(p / windowSize.x);

            p = mapCam.WorldToScreenPoint(_b.center - t.right * size.x * 0.5f + t.up * size.y * 0.5f);
            p = new Vector2(p.x - (windowSize.x * 0.5f), p.y - (windowSize.y * 0.5f));
            _pointsGUI.Add(p);
            _points.Add(p / windowSize.x);

            // When the corner order winds in the negative direction, both lists are reversed so
            // every outline on the map uses the same winding.
            if (CutManager.CheckDirection(_points) < 0)
            {
                _points.Reverse();
                _pointsGUI.Reverse();
            }

            UILineHoverChecker checker = _l.gameObject.GetComponent<UILineHoverChecker>();
            if (checker != null)
            {
                checker.SetupPoints(_pointsGUI);
            }
            // The button remembers its object so CheckActiveMapButton can compare it with mso.
            checker.myPobj = pObj;

            checker.activeElement.points = _points.ToArray();
            checker.activeElement.Recalc();
            _l.points = _points.ToArray();

            _l.Recalc();
            // Clicking this button later opens the wall part it is mapped to here.
            mapButtons.Add(checker, _wallsGO[i]);
        }

        CheckActiveMapButton();
    }

    void CreateMapLetters(Bounds b, List<GameObject> _wallsGO)
    {
        if (mapLetters == null)
        {
            mapLetters = new Dictionary<GameObject, WallPlanCorner>();
        }
        for (int i = 0; i < _wallsGO.Count; i++)
        {
            UFWallsPlan _w = CUtility.GetPOPObjectPart(_wallsGO[i]).myPObject as UFWallsPlan;
            if (_w == null)
            {
                return;
            }
            GameObject _tG = _wallsGO[i];
            // The corner point is chosen from the part's name: "_p1" uses p2x, "_p2" uses p4x,
            // "_ps" uses p1x, and any other name uses p3x.
            Vector3 point = _tG.name.Contains("_p1") ? _w.p2x : _tG.name.Contains("_p2") ? _w.p4x : _tG.name.Contains("_ps") ? _w.p1x : _w.p3x;
            WallPlanCorner _corner = CornersPreparer.GetCornerForPoint(point);
            GameObject l = Instantiate(mapLetter, mapLetter.transform.parent);
            l.SetActive(true);
            l.SendMessage("SetText_GES", _corner.caption);
            mapLetters.Add(l, _corner);
            // The letter is placed at the map projection of the corner, raised by the height of
            // the room bounds.
            l.transform.localPosition = mapCam.WorldToScreenPoint(point + b.size.y * Vector3.up);
        }
        CheckActiveMapLetters();
    }

    void CheckActiveMapLetters()
    {
        if (mapLetters == null || mapLetters.Count == 0 || !(mso is UFWallsPlan))
        {
            return;
        }


        UFWallsPlan _w = mso as UFWallsPlan;
        // The clicked part's two end points are found by name in the same way as in
        // CreateMapLetters and AddSymbolsForActiveWall.
        Vector3 point2 = clickedGO.name.Contains("_p1") ? _w.p2x : clickedGO.name.Contains("_p2") ? _w.p4x : clickedGO.name.Contains("_ps") ? _w.p1x : _w.p3x;
        Vector3 point1 = clickedGO.name.Contains("_p1") ? _w.p3x : clickedGO.name.Contains("_p2") ? _w.p1x : clickedGO.name.Contains("_ps") ? _w.p2x : _w.p4x;
        WallPlanCorner c1 = CornersPreparer.GetCornerForPoint(point1);
        WallPlanCorner c2 = CornersPreparer.GetCornerForPoint(point2);

        // The letters for the two ends of the current wall are shown at full opacity, and all
        // others at half.
        foreach (var _g in mapLetters.Keys)
        {
            if (mapLetters[_g].idx == c1.idx || mapLetters[_g].idx == c2.idx)
            {
                _g.SendMessage("SetCGAlpha", 1.0f, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                _g.SendMessage("SetCGAlpha", 0.5f, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    void CheckActiveMapButton()
    {
        if (mapButtons == null || mapButtons.Count == 0)
        {
            return;
        }

        foreach (var item in mapButtons.Keys)
        {
            // A button is highlighted when it belongs to the same object as the part being edited.
            item.SetActiveElement(item.myPobj == mso);
        }
    }

    public void OnSelectFromMap(UILineHoverChecker _checker)
    {
        // Checkers that are not in the map dictionary are ignored.
        if (mapButtons == null || !mapButtons.ContainsKey(_checker))
        {
            return;
        }

        // if select anothe object - exit from current object, and cleare all modications those appear in the current editor
        ExitFromEditor(false);
        
        CommonHelper.RunCoroutine(ShowUI(mapButtons[_checker], false));
    }

    void ClearMap()
    {
        if(mapButtons == null)
        {
            return;
        }
        // Both dictionaries are replaced with empty ones after their objects are destroyed, so the
        // next CreateMap starts clean.
        foreach (UILineHoverChecker item in mapButtons.Keys)
        {
            Destroy(item.gameObject);
        }
        mapButtons = new Dictionary<UILineHoverChecker, GameObject>();

        foreach (GameObject item in mapLetters.Keys)
        {
            Destroy(item);
        }
        mapLetters = new Dictionary<GameObject, WallPlanCorner>();
    }

    void AddSymbolsForActiveWall(GameObject WallPart, float heightOffset = 0)
    {
        UFWallsPlan _w = CUtility.GetPOPObjectPart(WallPart).myPObject as UFWallsPlan;

        if (_w == null)
        {
            return;
        }

        // The start and end corners of the wall side are chosen by the part's name, using the same
        // rule as the map letters.
        Vector3 
            startPoint = WallPart.name.Contains("_p1") ? _w.p3x : WallPart.name.Contains("_p2") ? _w.p1x : WallPart.name.Contains("_ps") ? _w.p2x : _w.p4x, 
            endPoint = WallPart.name.Contains("_p1") ? _w.p2x : WallPart.name.Contains("_p2") ? _w.p4x : WallPart.name.Contains("_ps") ? _w.p1x : _w.p3x;

        Bounds b = goBounds;


        rightCornerUI = PlaceCornerUI(rightCornerUI, endPoint);
        leftCornerUI = PlaceCornerUI(leftCornerUI, startPoint);

        // The labels are anchored to the top corners of the part bounds, the end point on the
        // right and the start point on the left, lifted by heightOffset.
        rightCornerUI.Shift = new Vector3(b.max.x, b.max.y + heightOffset, 0);
        leftCornerUI.Shift = new Vector3(b.min.x, b.max.y + heightOffset, 0);
    }

    CornerUI PlaceCornerUI(CornerUI cornerUI, Vector3 targetWallPoint)
    {
        // Label objects are created once and reused later, with only their caption changed.
        if (cornerUI == null)
        {
            cornerUI = CreateCornerUI(targetWallPoint);
        }
        else
        {
            cornerUI.Caption = CornersPreparer.GetCornerForPoint(targetWallPoint).caption;
        }
        return cornerUI;
    }

    CornerUI CreateCornerUI(Vector3 targetWallPoint)
    {
        var cornerUI = WallsPlansManager.AddCornerUI(CornersPreparer.GetCornerForPoint(targetWallPoint).caption, cornersParent.transform);
        cornerUI.transform.rotation = Quaternion.identity;
        cornerUI.transform.localScale = Vector3.one;
        return cornerUI;
    }

    void UpdateCornersPosition()
    {
        UpdateWorldToScreenPointCornerPos(rightCornerUI);
        UpdateWorldToScreenPointCornerPos(leftCornerUI);
    }

    void UpdateWorldToScreenPointCornerPos(CornerUI cornerUI)
    {
        if (cornerUI == null)
            return;

        Transform t = clickedGO.transform;
        // The shift is converted to world space by this component's transform and then projected
        // to the screen.
        Vector3 p = transform.TransformPoint(cornerUI.Shift);
        cornerUI.transform.position = myCam.WorldToScreenPoint(p);
        // Z is set to 0 so the label sits flat on the screen-space canvas.
        cornerUI.transform.position = Vector3.Scale(
            cornerUI.transform.position,
            new Vector3(1, 1, 0));
    }

    void DestroyPreviousSymbols()
    {
        // Unity's overloaded bool test skips labels that were never created or are already
        // destroyed.
        if (rightCornerUI)
            Destroy(rightCornerUI.gameObject);

        if (leftCornerUI)
            Destroy(leftCornerUI.gameObject);
    }

    void HidePreviousSymbols()
    {
        // Hiding rather than destroying keeps the labels ready to show again when the next part is
        // a wall side.
        if (rightCornerUI)
            rightCornerUI.gameObject.SetActive(false);

        if (leftCornerUI)
            leftCornerUI.gameObject.SetActive(false);
    }

    void ShowPreviousSymbols()
    {
        if (rightCornerUI)
            rightCornerUI.gameObject.SetActive(true);

        if (leftCornerUI)
            leftCornerUI.gameObject.SetActive(true);
    }

    void UpdateFromMSO(ModificableSurfacedObject _mso)
    {
        if (_mso != null)
        {
            // Each part has its own option key, so the shapes of every side or surface are stored
            // apart.
            var key = _mso.GetKeyOptionForPart(clickedGO);
            if (_mso.HasOption(key))
            {
                // The stored value is URL-escaped JSON and is unescaped before parsing.
                Deserialize(WWW.UnEscapeURL(_mso.GetOption(key)));
            }
        }
    }

    void PlaceConnectedObjects(ModificableSurfacedObject _p, bool _forEdit)
    {
        if (_p == null)
        {
            return;
        }

        // Walls lay out or restore their side neighbours; for rooms the floor and ceiling are
        // handled below.
        if (_p is UFWallsPlan)
        {
            // On leaving, the neighbours go back to their saved poses, and gl/gr are cleared so a
            // second restore does nothing.
            if (!_forEdit)
            {
                if (gr != null)
                {
                    gr.transform.position = savedPosR;
                    gr.transform.rotation = savedRotR;
                    gr = null;
                }
                if (gl != null)
                {
                    gl.transform.position = savedPosL;
                    gl.transform.rotation = savedRotL;
                    gl = null;
                }
                return;
            }

            UFWallsPlan wp = _p as UFWallsPlan;
            Room _rectRoom = null;

            gr = null;
            gl = null;

            // Side 1 takes its left neighbour from the wall's start point and its right neighbour
            // from its end point. Side 2 faces the other way, so the ends are swapped. In each
            // case the neighbour is the first other wall at that point with a side in the same
            // room.
            if (clickedGO == wp.solidWallPart1)
            {
                _rectRoom = wp.roomForPart1;

                foreach (var u in wp.pointStart.walls)
                {
                    if (u == wp) continue;

                    if (u.roomForPart1 == _rectRoom)
                    {
                        gl = u.solidWallPart1;
                        break;
                    }
                    else if (u.roomForPart2 == _rectRoom)
                    {
                        gl = u.solidWallPart2;
                        break;
                    }
                }

                foreach (var u in wp.pointEnd.walls)
                {
                    if (u == wp) continue;

                    if (u.roomForPart1 == _rectRoom)
                    {
                        gr = u.solidWallPart1;
                        break;
                    }
                    else if (u.roomForPart2 == _rectRoom)
                    {
                        gr = u.solidWallPart2;
                        break;
                    }
                }
            }
            else
            {
                _rectRoom = wp.roomForPart2;

                foreach (var u in wp.pointStart.walls)
                {
                    if (u == wp) continue;

                    if (u.roomForPart1 == _rectRoom)
                    {
                        gr = u.solidWallPart1;
                        break;
                    }
                    else if (u.roomForPart2 == _rectRoom)
                    {
                        gr = u.solidWallPart2;
                        break;
                    }
                }

                foreach (var u in wp.pointEnd.walls)
                {
                    if (u == wp) continue;

                    if (u.roomForPart1 == _rectRoom)
                    {
                        gl = u.solidWallPart1;
                        break;
                    }
                    else if (u.roomForPart2 == _rectRoom)
                    {
                        gl = u.solidWallPart2;
                        break;
                    }
                }
            }

            

            // The bounds of the clicked part in its edit pose are the reference for placing both
            // neighbours.
            Bounds currentBound = FUtilities.GetBoundsOfHierarchy(clickedGO, false);


            if (gr != null)
            {
                // Furniture of the neighbouring side is copied too, before that side is moved.
                FUtilities.AddIfNotNull(furnitureRoots, PlaceNearFurniture(wp, gr));
                savedPosR = gr.transform.position;
                savedRotR = gr.transform.rotation;
                POPObject pobj = CUtility.GetPOPObject(gr);
                if (pobj != null && pobj is ModificableSurfacedObject)
                {
                    
                    gr.transform.rotation = (pobj as ModificableSurfacedObject).GetRotationForEdit(gr);
                    Bounds _g = FUtilities.GetBoundsOfHierarchy(gr.gameObject, false);
                    // The right neighbour is turned into its own edit pose and shifted along the
                    // clicked part's right axis by half of both widths, so the two sit edge to
                    // edge.
                    Vector3 newPos = clickedGO.transform.position - currentBound.center + _g.center + clickedGO.transform.right * (currentBound.size.x * 0.5f + _g.size.x * 0.5f);
                    // Height keeps the original vertical difference between the two parts: for
                    // equal saved heights of 1.35, the neighbour is placed at y = 0.
                    newPos.y = -(savedPos.y - savedPosR.y);
                    gr.transform.position = newPos;
                }
            }
            if (gl != null)
            {
                FUtilities.AddIfNotNull(furnitureRoots, PlaceNearFurniture(wp, gl));
                savedPosL = gl.transform.position;
                savedRotL = gl.transform.rotation;
                POPObject pobj = CUtility.GetPOPObject(gl);
                if (pobj != null && pobj is ModificableSurfacedObject)
                {
                    gl.transform.rotation = (pobj as ModificableSurfacedObject).GetRotationForEdit(gl);
                    Bounds _g = FUtilities.GetBoundsOfHierarchy(gl.gameObject, false);
                    // Mirror of the right neighbour: shifted the other way along the clicked
                    // part's right axis.
                    Vector3 newPos = clickedGO.transform.position - currentBound.center + _g.center - clickedGO.transform.right * (currentBound.size.x * 0.5f + _g.size.x * 0.5f);
                    newPos.y = -(savedPos.y - savedPosL.y);
                    gl.transform.position = newPos;
                }
            }
        }
        else if (_p is Room)
        {
            // Floors and ceilings lay out the other rooms' matching surfaces around the clicked
            // one; other parts of a room have no neighbours laid out.
            if (clickedGO == (_p as Room).floorGO)
            {
                PlaceRooms(_forEdit);
            }
            else if (clickedGO == (_p as Room).ceilGOF)
            {
                PlaceCeils(_forEdit);
            }
        }
    }

    void PlaceRooms(bool _forEdit)
    {
        if (currentFlat == null || currentFlat.currentFloor == null)
            return;

        POPObject po = CUtility.GetPOPObject(clickedGO);
        if (po == null || !(po is Room))
        {
            return;
        }

        Room _r = po as Room;

        // The delta is how far the clicked floor moved from its saved pose. ExitFromEditor calls
        // this before restoring the clicked part, so the same delta is found on both the way in
        // and the way out.
        Vector3 deltaPos = _r.floorGO.transform.position - savedPos;
        foreach (Room r in currentFlat.currentFloor.rooms)
        {
            if (r == _r) continue;
            if (r.floorGO == null) continue;

            // Going in, each other floor gets a furniture copy, moves by the delta, then turns
            // −90° about world X around the clicked floor. Going out reverses the steps, turning
            // back +90° first and then subtracting the delta.
            if (_forEdit)
            {
                furnitureRoots.Add(PlaceNearFurniture(r.floorGO, r));

                r.floorGO.transform.position += deltaPos;
                r.floorGO.transform.RotateAround(_r.floorGO.transform.position, Vector3.right, -90);
            }
            else
            {
                r.floorGO.transform.RotateAround(_r.floorGO.transform.position, Vector3.right, 90);
                r.floorGO.transform.position -= deltaPos;
            }
        }
    }

    void PlaceCeils(bool _forEdit)
    {
        if (currentFlat == null || currentFlat.currentFloor == null)
            return;

        if (mso == null || !(mso is Room))
        {
            return;
        }

        Room _r = mso as Room;

        // Same layout as PlaceRooms, but for ceilings and with the rotation sign reversed.
        Vector3 deltaPos = _r.ceilGOF.transform.position - savedPos;
        foreach (Room r in currentFlat.currentFloor.rooms)
        {
            if (r == _r) continue;
            if (r.ceilGOF == null) continue;

            if (_forEdit)
            {
                furnitureRoots.Add(PlaceNearFurniture(r.ceilGOF, r));

                r.ceilGOF.transform.position += deltaPos;
                // Going in turns +90° and going out turns −90°, the opposite of the floor case.
                r.ceilGOF.transform.RotateAround(_r.ceilGOF.transform.position, Vector3.right, 90);
            }
            else
            {
                r.ceilGOF.transform.RotateAround(_r.ceilGOF.transform.position, Vector3.right, -90);
                r.ceilGOF.transform.position -= deltaPos;
            }
        }
    }

    /// <summary>
    /// Mirrors every stored shape of the object so its cuts follow a mirrored surface. Options
    /// whose key lacks "s_slicePart", and slice options that fail to parse or lack a "shapes"
    /// array, are copied unchanged.
    /// </summary>
    public static void FlipMSOBy(ModificableSurfacedObject _mso, Vector3 _normal, Vector3 _cpoint)
    {
        if (_mso.options == null)
        {
            return;
        }

        // A temporary transform set to each part's edit rotation, in which stored positions and
        // angles are read; it is destroyed at the end.
        Transform parent = new GameObject("CurrentMSO").transform;

        Hashtable options = new Hashtable();
        foreach (string key in _mso.options.Keys)
        {
            if (!key.Contains("s_slicePart"))
            {
                options.Add(key, _mso.options[key]);
                continue;
            }

            // Slice options are stored URL-escaped and are unescaped before decoding; they are
            // escaped again after being rewritten.
            Hashtable shapes = JSON.JsonDecodeH(WWW.UnEscapeURL(_mso.GetOption(key)));
            if (shapes == null)
            {
                options.Add(key, _mso.options[key]);
                continue;
            }

            ArrayList shps = CUtility.TryGetArray(shapes, "shapes");

            if (shps == null)
            {
                options.Add(key, _mso.options[key]);
                continue;
            }

            // Each key may have its own edit rotation, so the frame is set again for every slice
            // option.
            parent.rotation = _mso.GetRotationForEdit(key);
            for (int i = 0; i < shps.Count; i++)
            {
                shps[i] = FlipShapeBy(_mso, parent , shps[i] as Hashtable, _normal);
            }
            CUtility.TrySetValue(shapes, "shapes", shps);

            options.Add(key, WWW.EscapeURL(JSON.JsonEncodeH(shapes, true)));
        }

        // The rebuilt table replaces the object's options in one assignment.
        _mso.options = options.Clone() as Hashtable;
        DestroyImmediate(parent.gameObject);
    }

    static Hashtable FlipShapeBy(ModificableSurfacedObject _mso, Transform _parent, Hashtable _s, Vector3 _normal )
    {
        // A temporary child of the frame holds the shape's stored local pose, so Unity does the
        // angle and position maths.
        Transform shapeTransform = new GameObject("temp").transform;
        shapeTransform.SetParent(_parent);
        shapeTransform.localPosition = Vector3FromHT(CUtility.TryGetHash(_s, "pos"));
        shapeTransform.localEulerAngles = Vector3FromHT(CUtility.TryGetHash(_s, "rot"));


        // rotate to up
        float angle = Vector3.Angle(shapeTransform.up, Vector3.up);
        // The turn is twice the gap between the shape's up and 90°, signed by the Z of the cross
        // product. An up already at 90° gives 0; an up tilted 30° toward +X gives −120, which
        // leaves it 150° from world up.
        angle = 2 * (90 - angle) * Mathf.Sign(Vector3.Cross(Vector3.up, shapeTransform.up).z);
        shapeTransform.Rotate(Vector3.forward, angle);

        // Rooms reflect across the given normal, and other objects across the frame's right axis.
        Vector3 p = (_mso is Room) ? _normal : _parent.right;
        // Subtracting twice the projection reflects the position: with p = (1, 0, 0), (0.4, 1, 0)
        // becomes (−0.4, 1, 0).
        shapeTransform.localPosition -= 2 * Vector3.Project(shapeTransform.localPosition, p);
        
        CUtility.TrySetVector3(_s, "pos", shapeTransform.localPosition);

        CUtility.TrySetVector3(_s, "rot", shapeTransform.localEulerAngles);
        DestroyImmediate(shapeTransform.gameObject);
        return _s;
    }

    /// <summary>
    /// Turns every stored shape of the object by the given angle, using the same option walk and
    /// pass-through rules as FlipMSOBy.
    /// </summary>
    public static void RotateMSO(ModificableSurfacedObject _mso, float _angle)
    {
        if (_mso.options == null)
        {
            return;
        }

        Transform parent = new GameObject("CurrentMSO").transform;

        Hashtable options = new Hashtable();
        foreach (string key in _mso.options.Keys)
        {
            if (!key.Contains("s_slicePart"))
            {
                options.Add(key, _mso.options[key]);
                continue;
            }

            Hashtable shapes = JSON.JsonDecodeH(WWW.UnEscapeURL(_mso.GetOption(key)));
            if (shapes == null)
            {
                options.Add(key, _mso.options[key]);
                continue;
            }

            ArrayList shps = CUtility.TryGetArray(shapes, "shapes");

            if (shps == null)
            {
                options.Add(key, _mso.options[key]);
                continue;
            }

            // The frame takes each part's edit rotation, so the turn happens in that part's own
            // plane.
            parent.rotation = _mso.GetRotationForEdit(key);
            for (int i = 0; i < shps.Count; i++)
            {
                shps[i] = RotateShape(parent, shps[i] as Hashtable, _angle);
            }
            CUtility.TrySetValue(shapes, "shapes", shps);

            options.Add(key, WWW.EscapeURL(JSON.JsonEncodeH(shapes, true)));
        }

        _mso.options = options.Clone() as Hashtable;
        DestroyImmediate(parent.gameObject);
    }

    static Hashtable RotateShape(Transform _parent, Hashtable _s, float _angle)
    {
        // Full-height and full-width shapes are returned unchanged, since their placement is tied
        // to the part's bounds.
        if (CUtility.TryGetString(_s, "fullHeight", "0") == "1" || CUtility.TryGetString(_s, "fullWidth", "0") == "1")
        {
            return _s;
        }
        Transform shapeTransform = new GameObject("temp").transform;
        shapeTransform.SetParent(_parent);
        shapeTransform.localPosition = Vector3FromHT(CUtility.TryGetHash(_s, "pos"));
        shapeTransform.localEulerAngles = Vector3FromHT(CUtility.TryGetHash(_s, "rot"));

        // Rotating around the frame origin about −Z turns both the position and the orientation of
        // the shape.
        shapeTransform.RotateAround(_parent.position, -Vector3.forward, _angle);

        CUtility.TrySetVector3(_s, "pos", shapeTransform.localPosition);
        bool full = CUtility.TryGetString(_s, "fullHeight", "0") == "1" || CUtility.TryGetString(_s, "fullWidth", "0") == "1";
        if (!full)
        {
            CUtility.TrySetVector3(_s, "rot", shapeTransform.localEulerAngles);
        }

        DestroyImmediate(shapeTransform.gameObject);
        return _s;
    }

    public void OnStartDragShape(GameObject _g)
    {
        // The snapshot is taken when the drag starts, so the shape created at the end forms a
        // single undo step.
        InitURState();
        // A copy of the palette item follows the pointer; the original stays where it is.
        GameObject g = Instantiate(_g, _g.transform.parent);
        g.SetActive(true);
        g.transform.position = _g.transform.position;
    }

    public void OnDragShape(GameObject _g)
    {
        // Set straight from the pointer's screen position.
        _g.transform.position = Input.mousePosition;
    }

    public void OnEndDragShape(GameObject _g)
    {
        Shape s = _g.GetComponent<Shape>();

        // The copy is turned into a real shape from the prefab that matches its type, then
        // removed.
        CreateShapeAfetrDrag(GetPrefabByShape(_g), s != null ? s.fullHeight : false, s != null ? s.fullWidth : false);
        Destroy(_g);
    }

    void OnEndDragShape(Shape.ShapeType _type)
    {
        // Drops from the top panel; the FullHeight and FullWidth types use the square prefab with
        // the matching flag set.
        CreateShapeAfetrDrag(GetPrefabByType(_type), _type == Shape.ShapeType.FullHeight, _type == Shape.ShapeType.FullWidth);
    }
    void CreateShapeAfetrDrag(GameObject g, bool _fh = false, bool _fw = false)
    {
        if (g == null)
        {
            return;
        }
        RaycastHit hit;
        // A shape is only created when the pointer is over something on the 3D mask within 100
        // units; otherwise nothing changes and no undo step is added.
        Ray ray = Camera.main.ScreenPointToRay(InputVCR.handler.mousePosition);
        if (Physics.Raycast(ray, out hit, 100, URGui.mask3D))
        {
            g = Instantiate(g, g.transform.parent);
            g.SetActive(true);
            g.transform.rotation = Quaternion.identity;

            Shape s = g.GetComponent<Shape>();
            if (s != null)
            {
                s.fullHeight = _fh;
                s.fullWidth = _fw;
            }

            if (s != null)
            {
                // The hit point becomes the shape's local position on the part, with unit scale.
                // Full-height or full-width flags stretch it to the part's bounds.
                SetTransformPos(clickedGO, g.transform, clickedGO.transform.InverseTransformPoint(hit.point), GetLocalEuler(clickedGO.transform, g.transform), Vector3.one, s.shapeType, s.fullHeight, s.fullWidth);

                // A fresh id links the shape to its cut line, its sliced mesh part and its undo
                // selection, and is added to the object name.
                s.id = Shape.AllocateId;
                g.name = g.name + "_" + s.id;

                shapes.Add(s);
                uiController.AddShape(s);
                // Selection waits for the slice callback so that the shape's mesh part exists when
                // the material UI updates.
                SliceWall(() => {
                    SelectShape(g);
                });
            }
            CheckAddUR();
        }
    }

    public void SliceWall(System.Action _callback = null)
    {
        // Without an owning object there is nothing to cut, so the call does nothing.
        if (mso == null)
        {
            return;
        }
        StartCoroutine(SliceWallIE(_callback));
    }

    IEnumerator SliceWallIE(System.Action _callback = null)
    {
        // The UI stays locked for the whole slice, which also pauses camera, key and click
        // handling in Update.
        enableUI = false;
        var shps = new List<CutManager.CutLine>();

        // Cut lines follow the list order, and each is closed and carries its shape's id.
        for (int i = 0; i < shapes.Count; i++)
        {
            shps.Add(ConvertShape(shapes[i]));
        }

        yield return mso.SliceIE(clickedGO, shps);

        // Each shape is linked to its newly sliced mesh part before the menu reads the part.
        GetShapesParts();

        shapeMenu.GetWallPart();

        // Two frames pass before materials are refreshed, giving the new parts time to settle.
        yield return null;
        yield return null;

        if (shapeMenu.patternToggle.isOn)
        {
            shapeMenu.UpdateMaterials(true);
        }


        // Saving after slicing writes the shape list that produced the current cut.
        SaveShapes();
        
        enableUI = true;

        // The callback runs last, after the UI has been unlocked.
        if (_callback != null)
        {
            _callback();
        }
    }


    public void GetShapesParts()
    {
        // Without a MaterialSetter, shapes keep their old part references.
        MaterialSetter ms = clickedGO.GetComponent<MaterialSetter>();
        if (ms != null)
        {
            for (int i = 0; i < shapes.Count; i++)
            {
                // The sliced part's material id comes from the part and the shape id; shapes with
                // no matching renderer keep their previous myPart.
                MeshMatConfig _c = ms.GetConfigById(CutManager.GetSlicedPartMatId(clickedGO, shapes[i].id));
                if (_c != null && _c.mr != null)
                {
                    shapes[i].myPart = _c.mr.gameObject;
                }
            }
        }
    }

    void SaveShapes()
    {
        string shape = Serealize();
        ModificableSurfacedObject p = CUtility.GetPOPObject(clickedGO) as ModificableSurfacedObject;
        string option = p.GetKeyOptionForPart(clickedGO);

        // An empty shape list removes the option entirely rather than storing an empty string.
        if (string.IsNullOrEmpty(shape))
        {
            p.DeleteOption(option);
            return;
        }

        p.SetOption(option, shape);
    }

    CutManager.CutLine ConvertShape(Shape _s)
    {
        CutManager.CutLine _c = new CutManager.CutLine();
        _c.points = new List<Vector3>();

        _c.points.AddRange(ShapePoints(_s));
        _c.closed = true;
        // The shared id ties this cut line to the sliced part and to the shape.
        _c.id = _s.id;

        return _c;
    }

    public void MoveShapeUp(Shape _s, int _step)
    {
        if (shapes.Contains(_s))
        {
            int _i = shapes.IndexOf(_s);
            // Moving the first shape down or the last shape up does nothing. With three shapes,
            // index 0 and step 1 moves the shape to index 1.
            if ((_i == 0 && _step == -1) || (_i == shapes.Count - 1 && _step == 1))
            {
                return;
            }
            shapes.Remove(_s);
            shapes.Insert(_i + _step, _s);

            // The hierarchy order is shifted by the same step, so it matches the list order.
            _i = _s.transform.GetSiblingIndex();
            _s.transform.SetSiblingIndex(_i + _step);

            // Reslicing applies the new order to the cut.
            SliceWall();
        }
    }

    public int ShapeIndex(Shape _s)
    {
        return shapes.IndexOf(_s);
    }

    public void ExitFromEditor()
    {
        // Parameterless overload for UI and event callbacks; it always does a full exit.
        ExitFromEditor(true);
    }

    public void ExitFromEditor(bool _resetCamera = true)
    {
        shapeMenu.DisableOptions();
        // The shape objects are destroyed but the list is left as it is; ShowUI and
        // RestoreFromState replace it.
        for (int i = 0; i < shapes.Count; i++)
        {
            Destroy(shapes[i].gameObject);
        }
        DeselectShape();

        // Only a full exit restores the camera, panels, map, highlight and event handlers; a
        // switch to another part skips all of this.
        if (_resetCamera)
        {
            isActive = false;
            MouseOrbit.TargetCamPosition = savedCamTargetPos;
            PlanObjectGUI.handler.transform.position -= Vector3.right * 1000;
            PlanObjectGUI.handler.surfaceDesignUIModule.UpdateSaveDesignButton();
            URGui.ShowNaviArrows(UserSettings.ShowNaviArrows);
            GLobalUI.handler.CheckStandalone();
            shapesParent.SetActive(false);
            myCam.orthographic = false;
            myCam.cullingMask = URGui.mask3D;
            myCam.clearFlags = CameraClearFlags.Skybox;

            myCam.transform.position = camPos;
            myCam.transform.rotation = camRot;
            myCam.transform.SetParent(saveCamParent);

            // Resetting the limit lets the next part set its own zoom range.
            maxCamSize = 0;

            shapesUI.SetActive(false);
        
            ClearMap();
        
            HighlightManager.Dislight();

            UITTopPanel.OnDragShapeButton -= OnEndDragShape;
            UITTopPanel.OnCloseShapesUIButton -= ExitFromEditor;

            // 1) first step: recover deactived components
            UITMain.DeactivateIsolateMode();

            OnShowShapesUI?.Invoke(false);
        }

        // Neighbours are restored before the clicked part goes back, because the floor and ceiling
        // layouts compute their delta from the clicked part's edit pose.
        PlaceConnectedObjects(mso, false);

        if (clickedGO != null)
        {
            clickedGO.transform.rotation = savedRot;
            clickedGO.transform.position = savedPos;
            // Removes the flat collider added in ShowUI.
            Destroy(clickedGO.GetComponent<BoxCollider>());
        }

        // Pairs with the SetActiveEnvironments(false) call at the start of ShowUI.
        CommonHelper.RunCoroutine(currentFlat.RevertActiveValueEnvironments());

        mso.ClearMatsOfObject();
    }

    public void OnOpenWallsPlanMode()
    {
        if (mso == null)
        {
            return;
        }
        AnalitycsSender.AddAction("uishapes.openwallsplan","",true);
        StartCoroutine(OpenWallsPlanIE());
    }

    IEnumerator OpenWallsPlanIE()
    {
        // The editor is fully closed and a frame passes before the walls plan opens on the room; a
        // wall side opens its own room, and one without a room does nothing.
        if (mso is Room)
        {
            ExitFromEditor();
            yield return null;
            WallsPlanUI.handler.ShowUI(mso as Room);
        }
        if (mso is UFWallsPlan)
        {
            Room room = (mso as UFWallsPlan).GetRoomForPart(clickedGO);
            if (room != null)
            {
                ExitFromEditor();
                yield return null;
                WallsPlanUI.handler.ShowUI(room);
            }
        }
    }

    public string Serealize()
    {
        // No shapes gives an empty string, which SaveShapes treats as "delete the option".
        if (shapes == null || shapes.Count <= 0)
        {
            return string.Empty;
        }

        Hashtable ht = new Hashtable();
        ArrayList array = new ArrayList();
        for (int i = 0; i < shapes.Count; i++)
        {
            array.Add(ExportShape(shapes[i]));
        }
        
        ht.Add("shapes", array);
        // The part size at save time is stored next to the shapes.
        ht.Add("objectSize", VectorToHT(goBounds.size));
        return JSON.JsonEncodeH(ht, true);
    }

    Hashtable ExportShape(Shape s)
    {
        Hashtable ht = new Hashtable();

        ht.Add("type", (int)s.shapeType);
        ht.Add("pos", VectorToHT(GetLocalPos(clickedGO.transform, s.transform)));
        ht.Add("rot", VectorToHT(GetLocalEuler(clickedGO.transform, s.transform)));
        ht.Add("segments", s.segments);
        // The flags are only written when set; readers treat a missing flag as "0".
        if (s.fullHeight)
            ht.Add("fullHeight", "1");
        if(s.fullWidth)
            ht.Add("fullWidth", "1");
        ht.Add("scale", VectorToHT(s.transform.localScale));
        ht.Add("id", s.id);

        return ht;
    }

    #region deserialize and convert from server to cut
    

    /// <summary>
    /// Builds closed cut lines for an object straight from stored JSON, without creating shape
    /// objects. It returns null when the JSON or its "shapes" array is missing.
    /// </summary>
    public static List<CutManager.CutLine> GetCutLines(string _json, GameObject go)
    {
        List<CutManager.CutLine> cutLines = new List<CutManager.CutLine>();
        Hashtable ht = JSON.JsonDecodeH(_json);
        if (ht == null)
        {
            return null;
        }
        ArrayList array = CUtility.TryGetArray(ht, "shapes");
        if (array == null)
        {
            return null;
        }

        for (int i = 0; i < array.Count; i++)
        {
            Hashtable hashtable = array[i] as Hashtable;
            if (hashtable == null)
            {
                continue;
            }

            CutManager.CutLine s = new CutManager.CutLine();
            s.points = new List<Vector3>();
            s.closed = true;
            // A missing id becomes 0.
            s.id = CUtility.TryGetInt(hashtable, "id", 0);
            s.points.AddRange(ShapePoints(hashtable, go));

            cutLines.Add(s);
        }

        // The shared tTransform used for sampling is put back under this component with unit
        // scale, since sampling leaves the last shape's scale on it.
        handler.tTransform.transform.SetParent(handler.transform);
        handler.tTransform.transform.localScale = Vector3.one;

        return cutLines;
    }

    public void Deserialize(string _json)
    {
        Hashtable ht = JSON.JsonDecodeH(_json);
        // The stored part size is kept in objSize.
        objSize = Vector3FromHT(CUtility.TryGetHash(ht, "objectSize"));
        ArrayList array = CUtility.TryGetArray(ht, "shapes");
        
        if (array == null)
        {
            return;
        }

        // Shapes are added to the current list, so callers must clear it first.
        for (int i = 0; i < array.Count; i++)
        {
            CreateShape(array[i] as Hashtable);
        }

        // Links the new shapes to existing sliced parts before any reslice.
        GetShapesParts();
    }

    public void CreateShape(Hashtable _s)
    {
        // Type, pos, rot and scale decide how each entry is rebuilt. Types other than rectangle,
        // ellipse and polygon are skipped.
        Shape.ShapeType _type = (Shape.ShapeType) CUtility.TryGetInt(_s, "type", 0);
        switch (_type)
        {
            case Shape.ShapeType.Rectangle:
                {
                    CreateSquare(_s);
                    break;
                }
            case Shape.ShapeType.Ellipse:
                {
                    CreateEllipse(_s);
                    break;
                }
            case Shape.ShapeType.Polygon:
                {
                    CreatePolygon(_s);
                    break;
                }
            default:
                return;
                
        }
    }

    public void CreateSquare(Hashtable _s)
    {
        GameObject go = Instantiate(squarePrefab, squarePrefab.transform.parent);
        go.SetActive(true);
        Shape s = go.GetComponent<Shape>();
        if (s != null)
        {
            // Only the literal string "1" sets a full-height or full-width flag.
            if (CUtility.TryGetString(_s, "fullHeight", "0").Equals("1"))
            {
                s.fullHeight = true;
            }
            if (CUtility.TryGetString(_s, "fullWidth", "0").Equals("1"))
            {
                s.fullWidth = true;
            }
            // A stored id is kept so that cut parts and undo selection still match; an entry with
            // no id gets a new one.
            s.id = CUtility.TryGetInt(_s, "id", Shape.AllocateId);
            go.name = go.name + "_" + s.id;
            // Rectangles go through SetTransformPos so their full-height and full-width stretching
            // is worked out again from the part's current bounds.
            SetTransformPos(_s, clickedGO, go.transform);

            shapes.Add(s);
            uiController.AddShape(s);
        }
    }

    public void CreateEllipse(Hashtable _s)
    {
        GameObject go = Instantiate(ellipsePrefab, squarePrefab.transform.parent);
        go.SetActive(true);

        // Ellipses and polygons take their stored local pose and scale as they are.
        SetPosition(clickedGO.transform, go.transform, Vector3FromHT(CUtility.TryGetHash(_s, "pos")), Vector3FromHT(CUtility.TryGetHash(_s, "rot")));
        go.transform.localScale = Vector3FromHT(CUtility.TryGetHash(_s, "scale"));

        Shape s = go.GetComponent<Shape>();
        if (s != null)
        {
            s.id = CUtility.TryGetInt(_s, "id", Shape.AllocateId);
            go.name = go.name + "_" + s.id;
            shapes.Add(s);
            uiController.AddShape(s);
        }
    }

    public void CreatePolygon(Hashtable _s)
    {
        GameObject go = Instantiate(polygonPrefab, squarePrefab.transform.parent);
        go.SetActive(true);

        SetPosition(clickedGO.transform, go.transform, Vector3FromHT(CUtility.TryGetHash(_s, "pos")), Vector3FromHT(CUtility.TryGetHash(_s, "rot")));
        go.transform.localScale = Vector3FromHT(CUtility.TryGetHash(_s, "scale"));

        Shape s = go.GetComponent<Shape>();
        if (s != null)
        {
            s.id = CUtility.TryGetInt(_s, "id", Shape.AllocateId);
            // A missing segment count falls back to defaultPolygonSegments.
            s.segments = CUtility.TryGetFloat(_s, "segments", defaultPolygonSegments);
            go.name = go.name + "_" + s.id;

            shapes.Add(s);
            uiController.AddShape(s);
        }
    }
    #endregion

    #region improve deserialization and serialization process
    
    static Hashtable VectorToHT(Vector3 _p)
    {
        return new Hashtable() {
                {"x", _p.x },
                {"y", _p.y },
                {"z", _p.z }
            };
    }
    static Hashtable QuatrenionToHT(Quaternion _p)
    {
        return new Hashtable() {
                {"x", _p.x },
                {"y", _p.y },
                {"z", _p.z },
                {"w", _p.w }
            };
    }
    /// <summary>
    /// Each missing component defaults to 1, so a shape with no stored scale gets unit scale.
    /// </summary>
    static Vector3 Vector3FromHT(Hashtable _ht)
    {
        return new Vector3(CUtility.TryGetFloat(_ht, "x", 1), CUtility.TryGetFloat(_ht, "y", 1), CUtility.TryGetFloat(_ht, "z", 1));
    }
    /// <summary>
    /// Missing components give the identity rotation.
    /// </summary>
    static Quaternion QuaternionFromHT(Hashtable _ht)
    {
        return new Quaternion(CUtility.TryGetFloat(_ht, "x", 0), CUtility.TryGetFloat(_ht, "y", 0), CUtility.TryGetFloat(_ht, "z", 0), CUtility.TryGetFloat(_ht, "w", 1));
    }

    static void SetPosition(Transform _parent, Transform _s, Vector3 _pos, Vector3 _rot)
    {
        // The target is briefly parented to the reference so that the local values are relative to
        // it. Reparenting back keeps its world pose, because SetParent keeps world position by
        // default.
        Transform oldParent = _s.parent;
        _s.SetParent(_parent);
        _s.localPosition = _pos;
        _s.localEulerAngles = _rot;
        _s.SetParent(oldParent);
    }

    static Vector3 GetLocalEuler(Transform _parent, Transform _s)
    {
        // Same temporary reparenting as SetPosition, used to read an angle relative to the
        // reference.
        Transform oldParent = _s.parent;
        _s.SetParent(_parent);
        Vector3 result = _s.localEulerAngles;
        _s.SetParent(oldParent);
        return result;
    }
    static Vector3 GetLocalPos(Transform _parent, Transform _s)
    {
        // Reads the position in the parent's local space, including the parent's scale.
        return _parent.InverseTransformPoint(_s.position);
    }

    private static List<Vector3> ShapePoints(Transform _p, Transform _s, Shape.ShapeType _type, float _segments = 3)
    {
        var result = new List<Vector3>();
        // A shape's outline is its unit shape scaled by localScale, so half the scale is its
        // half-extent.
        Vector3 extents = _s.localScale * 0.5f;
        switch (_type)
        {
            case Shape.ShapeType.Rectangle:
                {
                    // Rectangle corners run top-left, top-right, bottom-right, bottom-left in the
                    // shape's own axes and are converted into the reference's local space.
                    result.Add(_p.InverseTransformPoint(_s.position - _s.right * extents.x + _s.up * extents.y));
                    result.Add(_p.InverseTransformPoint(_s.position + _s.right * extents.x + _s.up * extents.y));
                    result.Add(_p.InverseTransformPoint(_s.position + _s.right * extents.x - _s.up * extents.y));
                    result.Add(_p.InverseTransformPoint(_s.position - _s.right * extents.x - _s.up * extents.y));
                    break;
                }
            case Shape.ShapeType.Ellipse:
                {
                    Vector3 point = Vector3.one;
                    // Ellipse points lie on a circle of radius 0.5 in the shape's local space and
                    // are scaled by its transform. They start at +X and go counter-clockwise, one
                    // every 10° with 36 segments.
                    float angleStep = 360 / handler.ellipseSegments;
                    for (int i = 0; i < handler.ellipseSegments; i++)
                    {
                        point = new Vector3(Mathf.Cos(Mathf.Deg2Rad * i * angleStep), Mathf.Sin(Mathf.Deg2Rad * i * angleStep), 0) * 0.5f;
                        point = _s.TransformPoint(point);
                        point = _p.InverseTransformPoint(point);
                        result.Add(point);
                    }
                    break;
                }
            case Shape.ShapeType.Polygon:
                {
                    Vector3 point = Vector3.one;
                    float angleStep = 360 / _segments;
                    for (int i = 0; i < _segments; i++)
                    {
                        // Sine and cosine are swapped here, so the first vertex is at the top.
                        // Three segments give (0, 0.5), (0.43, −0.25) and (−0.43, −0.25) before
                        // scaling.
                        point = new Vector3(Mathf.Sin(Mathf.Deg2Rad * i * angleStep), Mathf.Cos(Mathf.Deg2Rad * i * angleStep), 0) * 0.5f;
                        point = _s.TransformPoint(point);
                        point = _p.InverseTransformPoint(point);
                        result.Add(point);
                    }
                    break;
                }
        }
        return result;
    }

    private static List<Vector3> ShapePoints(Shape _s)
    {
        // Live shapes are sampled relative to the clicked part.
        return ShapePoints(handler.clickedGO.transform, _s.transform, _s.shapeType, _s.segments);
    }

    private static List<Vector3> ShapePoints(Hashtable _s, GameObject _g)
    {
        // Stored shapes are sampled by first posing the shared tTransform from the data;
        // GetCutLines resets that transform afterwards.
        SetTransformPos(_s, _g, handler.tTransform.transform);
        return ShapePoints(_g.transform, handler.tTransform.transform, 
            (Shape.ShapeType) CUtility.TryGetInt(_s, "type", 0), CUtility.TryGetFloat(_s, "segments", handler.defaultPolygonSegments));
    }

    private static void SetTransformPos(Hashtable _s, GameObject _g, Transform _target)
    {
        Shape.ShapeType _type = (Shape.ShapeType)CUtility.TryGetInt(_s, "type", 0);

        Vector3 pos = Vector3FromHT(CUtility.TryGetHash(_s, "pos"));
        Vector3 rot = Vector3FromHT(CUtility.TryGetHash(_s, "rot"));
        Vector3 scale = Vector3FromHT(CUtility.TryGetHash(_s, "scale"));
        // Only the string "1" counts as true; missing keys give "0".
        bool _fh = CUtility.TryGetString(_s, "fullHeight", "0").Equals("1");
        bool _fw = CUtility.TryGetString(_s, "fullWidth", "0").Equals("1");

        SetTransformPos(_g, _target, pos, rot, scale, _type, _fh, _fw);
    }

    private static void SetTransformPos(GameObject _g, Transform _target, Vector3 pos, Vector3 rot, Vector3 scale, Shape.ShapeType type, bool _fh, bool _fw)
    {
        ModificableSurfacedObject msot = CUtility.GetPOPObject(_g) as ModificableSurfacedObject;
        Bounds b = FUtilities.GetBoundsOfHierarchy(_g, false);
        // The slice plane is described by two axes: SliceUp, and its cross product with
        // SliceNormal, which acts as the horizontal axis.
        Vector3 normal = Vector3.Cross(msot.SliceNormal(_g), msot.SliceUp(_g));

        // The bounds size, bounds centre and shape position are all rotated by the part's rotation
        // before being split along the two slice axes.
        Vector3
            vsizeWOR = _g.transform.rotation * b.size,
            vcenterWOR = _g.transform.rotation * b.center,
            vposition = _g.transform.rotation * pos;

        // Each vector becomes 2D coordinates along the horizontal and up axes. Position and centre
        // keep their sign from the dot product, while size keeps only magnitudes.
        Vector3 
            position = new Vector3(Vector3.Project(vposition, normal).magnitude * GetSign(vposition, normal),
                Vector3.Project(vposition, msot.SliceUp(_g)).magnitude * GetSign(vposition, msot.SliceUp(_g)), 0),
                sizeWOR = new Vector3(Vector3.Project(vsizeWOR, normal).magnitude, Vector3.Project(vsizeWOR, msot.SliceUp(_g)).magnitude, 0),
                centerWOR = new Vector3(Vector3.Project(vcenterWOR, normal).magnitude * GetSign(vcenterWOR, normal),
                Vector3.Project(vcenterWOR, msot.SliceUp(_g)).magnitude * GetSign(vcenterWOR, msot.SliceUp(_g)), 0);

        // Full height keeps the shape's horizontal place but moves its vertical local coordinate
        // to the bounds centre. Rooms use local Z for that, other objects local Y, and the scale
        // becomes the part's full height.
        if (_fh)
        {
            if (msot is Room)
            {
                pos.z = _g.transform.InverseTransformPoint(_g.transform.position + normal * position.x + msot.SliceUp(_g) * centerWOR.y).z;
            }
            else
            {
                pos.y = _g.transform.InverseTransformPoint(_g.transform.position + normal * position.x + msot.SliceUp(_g) * centerWOR.y).y;
            }
            // A 2.7-high wall gives every full-height shape a Y scale of 2.7, whatever was stored.
            scale.y = sizeWOR.y;
        }
        // Full width does the same along the horizontal axis: X goes to the bounds centre and the
        // X scale becomes the part's width.
        if (_fw)
        {
            pos.x = _g.transform.InverseTransformPoint(_g.transform.position + normal * centerWOR.x + msot.SliceUp(_g) * position.y).x;
            scale.x = sizeWOR.x;
        }

        _target.localScale = scale;
        SetPosition(_g.transform, _target, pos, rot);
    }

    /// <summary>
    /// A zero dot product gives +1, since Mathf.Sign returns 1 for 0.
    /// </summary>
    static float GetSign(Vector3 p1, Vector3 p2)
    {
        return Mathf.Sign(Vector3.Dot(p1, p2)); 
    }

    #endregion

    public static void InitURState()
    {
        // Stores the state before an edit; call it before changing shapes, options or selection.
        currentState = new URChangeShapes(GetState());
    }

    public static void CheckAddUR()
    {
        // Without a prior snapshot there is nothing to compare, so no step is added.
        if (currentState == null)
        {
            return;
        }

        currentState.UpdateNewState(GetState());

        // An undo step is only added when the state really changed.
        if (currentState.HasChanges())
        {
            UndoRedo.InsertIntoUndoRedo(currentState);
            // The highlight is rebuilt so that it matches the changed geometry.
            if (handler.clickedGO.GetComponent<HighlightableObject>() != null)
            {
                HighlightManager.Dislight();
                HighlightManager.Highlight(handler.clickedGO, true);
            }
        }
    }

    static string GetState()
    {
        Hashtable newState = new Hashtable();

        // The snapshot holds the serialized shapes, the object's options and colours, and the
        // selection.
        CUtility.TrySetValue(newState, "shapes", handler.Serealize());

        if (handler.mso != null)
        {
            var key = handler.mso.GetKeyOptionForPart(handler.clickedGO);
            CUtility.TrySetValue(newState, "options", handler.mso.GetOptions());
            CUtility.TrySetValue(newState, "colors", handler.mso.GetColorsH());
        }

        // The selection is saved as the shape id, as −2 for the wall, or not at all, which
        // restores as "nothing selected".
        if (selectedShape != null)
        {
            CUtility.TrySetValue(newState, "selected", selectedShape.id);
        }
        else if (handler.objectSelceted)
        {
            CUtility.TrySetValue(newState, "selected", -2);
        }

        return JSON.JsonEncodeH(newState, true);
    }

    /// <summary>
    /// Replays a snapshot from GetState; an empty string leaves everything as it is.
    /// </summary>
    public static IEnumerator RestoreFromState(string _json)
    {
        if (string.IsNullOrEmpty(_json))
        {
            yield break;
        }

        bool sliced = false;

        // Current shape objects are destroyed and the list and controller reset before the stored
        // ones are built.
        for (int i = 0; i < handler.shapes.Count; i++)
        {
            Destroy(handler.shapes[i].gameObject);
        }
        handler.shapes = new List<Shape>();
        handler.uiController.Reset();

        Hashtable data = JSON.JsonDecodeH(_json);

        // Options and colours are restored before the shapes, so the reslice works on the restored
        // options.
        if (handler.mso != null)
        {            
            if (data.ContainsKey("options"))
            {
                var key = handler.mso.GetKeyOptionForPart(handler.clickedGO);
                handler.mso.SetupOptions(CUtility.TryGetString(data, "options", string.Empty));
            }
            if (data.ContainsKey("colors"))
            {
                yield return handler.mso.SetupColorsH(CUtility.TryGetHash(data, "colors"));
            }
        }

        

        string shapes = CUtility.TryGetString(data, "shapes", string.Empty);
        // The coroutine waits on a flag set by the slice callback, so the selection is only
        // restored after the new parts exist.
        if (!string.IsNullOrEmpty(shapes))
        {
            handler.Deserialize(shapes);
            handler.SliceWall(()=> {
                sliced = true;
            });
            while (!sliced)
            {
                yield return null;
            }
        }
        else
        {
            // With no stored shapes the part is still resliced to drop the old cuts, and the
            // object is told it changed.
            handler.SliceWall(() => {
                sliced = true;
            });
            while (!sliced)
            {
                yield return null;
            }
            if (handler.mso != null)
            {
                handler.mso.CallOnObjectChange();
            }
        }

        // −2 selects the wall, a missing value (−1) clears the selection, and any other value
        // reselects the shape with that id if it still exists.
        int _id = CUtility.TryGetInt(data, "selected", -1);
        if (_id == -2)
        {
            handler.SelectWall();
        }
        else if (_id == -1)
        {
            handler.DeselectShape();
        }
        else
        {
            foreach (Shape s in handler.shapes)
            {
                if (s.id == _id)
                {
                    handler.SelectShape(s.gameObject);
                    break;
                }
            }
        }

        yield return null;
    }

    public static void UpdateURButtons()
    {
        // Each button is enabled only when its history stack has entries.
        handler.uButton.interactable = UndoRedo.UndoCount > 0;
        handler.rButton.interactable = UndoRedo.RedoCount > 0;
    }

    public static void UpdateMaterialsAfterFrame()
    {
        CommonHelper.RunCoroutine(UpdateMaterialsAfterFrameIE());
    }

    /// <summary>
    /// Waits one frame, then refreshes the shape menu and material panel materials if they exist.
    /// </summary>
    static IEnumerator UpdateMaterialsAfterFrameIE()
    {
        yield return null;

        if (handler != null)
        {
            if (handler.shapeMenu != null)
            {
                handler.shapeMenu.UpdateMaterials(true);
            }
            if (MaterialSetterGUI.handler != null)
            {
                MaterialSetterGUI.handler.materialUIModule.UpdateMats(handler.clickedGO);
            }
        }
    }

    
    /// <summary>
    /// Selects the object for the resize handles even when it has no Shape component; only a Shape
    /// updates selectedShape and the settings.
    /// </summary>
    public void OnSelectShape(GameObject _g)
    {
        Shape s = _g.GetComponent<Shape>();
        if (s != null)
        {
            selectedShape = s;
            shapeMenu.ShowSettings(s);
        }
        shapeResizer.SelectShape(_g, true);
    }

    /// <summary>
    /// The wall itself becomes the selection: the resize handles attach to the part and the wall
    /// settings are shown.
    /// </summary>
    public void SelectWall()
    {
        Debug.Log("SELECT WALL");
        selectedShape = null;
        // This flag is what GetState writes as −2.
        objectSelceted = true;
        shapeResizer.SelectShape(clickedGO, false);
        shapeMenu.ShowSettingsForWall(clickedGO);
        uiController.OnSelectWall();
    }

    /// <summary>
    /// The material panel is refreshed for the part before the shape's settings are shown.
    /// </summary>
    public void SelectShape(GameObject _g)
    {
        objectSelceted = false;
        if (MaterialSetterGUI.handler != null && MaterialSetterGUI.handler.materialUIModule != null)
        {
            MaterialSetterGUI.handler.materialUIModule.UpdateMats(clickedGO);
        }
        OnSelectShape(_g);
        uiController.OnSelectGO(_g);
        shapeMenu.UpdateStrings();
    }

    /// <summary>
    /// Clears both the shape and the wall selection, so a following snapshot records no selection.
    /// </summary>
    public void DeselectShape()
    {
        objectSelceted = false;
        selectedShape = null;
        shapeResizer.Deselect();
        shapeMenu.DisableOptions();
    }

    /// <summary>
    /// Returns null for objects without a Shape; CreateShapeAfetrDrag then does nothing.
    /// </summary>
    GameObject GetPrefabByShape(GameObject _g)
    {
        Shape s = _g.GetComponent<Shape>();
        if (s != null)
        {
            return GetPrefabByType(s.shapeType);
        }
        return null;
    }

    GameObject GetPrefabByType(Shape.ShapeType _type)
    {
        switch (_type)
        {
            case Shape.ShapeType.Ellipse: { return ellipsePrefab; }
            case Shape.ShapeType.Polygon: { return polygonPrefab; }
            // Every type other than ellipse and polygon, full-height and full-width included, uses
            // the rectangle prefab.
            default: { return squarePrefab; }
        }
    }

    /// <summary>
    /// Holds a renderer together with a shader and colour; ShowUI clears the savedMRColors list of
    /// these each time it opens.
    /// </summary>
    private struct savedMRColor
    {
        public MeshRenderer mr;
        public Shader shader;
        public Color color;

    }
}
