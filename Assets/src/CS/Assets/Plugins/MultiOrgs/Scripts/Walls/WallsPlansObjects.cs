/*
 * Lays out a room's walls, floor and ceiling as flat elevation plans in a separate area below the
 * 3D scene, views them with a top-down orthographic camera, and keeps the 2D drawings made on
 * them. PrepareForRoom saves camera and edit settings in StartMode, waits for the 3D floors,
 * creates the shared root objects, then builds the plans. BuildWallsPlans groups collinear wall
 * parts in CombineStraightSections, clones each group into a plan through BuildWallPlan and
 * PrepareWallForPlan, and lays the plans out in PlaceWallsPlans. Saved drawings are recreated
 * after the plans exist, and ControlCamera then handles panning and zoom. StopMode saves
 * everything, destroys the plans and restores the saved camera and settings. All state is static,
 * so one room's plans exist at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

/// <summary>
/// Every member is static; PrepareForRoom and StopMode bracket one session, and the fields below
/// are shared across those calls.
/// </summary>
public class WallsPlansManager {
    /// <summary>
    /// Gap in world units left between neighbouring plans when PlaceWallsPlans lines them up along
    /// +X.
    /// </summary>
    private const float stepBetweenWalls = 0.2f;
    /// <summary>
    /// Plans are built 100 units below the world origin, away from the 3D model; each read returns
    /// a new vector.
    /// </summary>
    private static Vector3 RootCenter { get { return -100f * Vector3.up; } }
    /// <summary>
    /// Created once by PrepareForRoom, when still null, and parent to every plan object, the
    /// drawing root and the background plane.
    /// </summary>
    public static GameObject RootObject { get; private set; } = null;
    public static GameObject RootLinesObject { get; private set; } = null;
    public static GameObject DrawingObjectsRoot { get; private set; }
    private static Dictionary<SimplePoint, int> dicPointNumbers;
    /// <summary>
    /// Constant id written into every FSWallsPlans produced by SaveState.
    /// </summary>
    private static int Id => 0;
    /// <summary>
    /// True from StartMode until StopMode; ControlCamera keeps looping while this holds and
    /// StopMode does nothing while it is false.
    /// </summary>
    public static bool Enabled { get; private set; } = false;
    /// <summary>
    /// When false, ControlCamera still runs each frame but skips drag start, position smoothing and
    /// zoom.
    /// </summary>
    public static bool cameraControlActive { get; set; } = true;
    /// <summary>
    /// The save* fields hold the camera and snap values captured in StartMode, which StopMode
    /// writes back.
    /// </summary>
    private static Vector3 saveCamPos = Vector3.zero;
    private static Quaternion saveCamRot = Quaternion.identity;
    private static CameraClearFlags saveClearFlags = CameraClearFlags.Skybox;
    private static bool saveOrthograpthic = true;
    private static float saveOrthographicSize = 1f;
    private static float saveSnapGridStep = 0f;
    /// <summary>
    /// Id of the room being planned; used as the key for saved drawings in RestoreState, SaveState
    /// and PlaceWallsPlans.
    /// </summary>
    private static int pobjId = 0;
    private static Floor floor;
    /// <summary>
    /// Reading gives false while no plane exists. Setting creates the background from the handler's
    /// prefab on first use, as the first child of RootObject, one unit below RootCenter and turned
    /// 90 degrees on X so it lies flat under the plans.
    /// </summary>
    public static bool bgPlaneEnabled {
        get { return bgPlane == null ? false : bgPlane.activeSelf; }
        set {
            if (bgPlane == null && UGlobalParameters.handler != null && UGlobalParameters.handler.wallsPlanBGPrefab != null && RootObject != null) {
                bgPlane = MonoBehaviour.Instantiate(UGlobalParameters.handler.wallsPlanBGPrefab, RootObject.transform);
                bgPlane.transform.SetAsFirstSibling();
                bgPlane.transform.position = RootCenter - Vector3.up;
                bgPlane.transform.rotation = Quaternion.Euler(90, 0, 0);
            }
            bgPlane.SetActive(value);
        }
    }
    private static GameObject bgPlane;
    /// <summary>
    /// These four hold the camera controller states from before the mode disabled them; StopMode
    /// writes them back.
    /// </summary>
    private static bool mouseLookActive = false;
    private static bool cWalkerActive = false;
    private static bool mouseOrbitActive = false;
    private static bool cameraControlEnabled = true;
    /// <summary>
    /// Built per room in PrepareForRoom; PrepareWallForPlan asks it for the corner at each wall
    /// end, so Prepare must run before BuildWallsPlans.
    /// </summary>
    private static CornersPreparer cornerPreparer;
    /// <summary>
    /// Unity calls this before the first scene loads, so static values left by an earlier run do
    /// not carry over.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void Reset() {
        dicPointNumbers = null;
        wallsPlans = null;
        saveCamPos = Vector3.zero;
        saveCamRot = Quaternion.identity;
        saveClearFlags = CameraClearFlags.Skybox;
        saveOrthograpthic = true;
        saveOrthographicSize = 1f;
        saveSnapGridStep = 0f;
        pobjId = 0;
        floor = null;
        bgPlane = null;
        mouseLookActive = false;
        cWalkerActive = false;
        mouseOrbitActive = false;
        cornerPreparer = null;
    }
    /// <summary>
    /// Coroutine that enters the mode for one room; a null room logs an error and ends before any
    /// state is touched.
    /// </summary>
    public static IEnumerator PrepareForRoom(Room room) {
        if(room == null) {
            Debug.LogError("room is null");
            yield break;
        }
        // Refreshes which room each furniture and light belongs to, since room.GetFurnitures and
        // the wall's near-furniture lookup rely on it later.
        room.myFloor.UpdateRoomsForFurnituresAndSourceLights();
        pobjId = room.id;
        floor = room.myFloor;

        cornerPreparer = new CornersPreparer();
        cornerPreparer.Prepare(room);

        // StartMode runs before anything changes the camera, so the values it captures are those
        // of the normal view.
        StartMode();
        // While the 3D floors are still being built, the global Busy flag is raised and the
        // coroutine waits one frame at a time.
        if (!floor.myFlat.MyProject.Flat3DBuilder.All3DFloorsBuilded) {
            UGlobalParameters.Busy = true;
            while (!floor.myFlat.MyProject.Flat3DBuilder.All3DFloorsBuilded) {
                yield return null;
            }
            UGlobalParameters.Busy = false;
        }
        Debug.Log("Try prepare for " + room.name);

        // Root objects are created on first entry and reused later. The main plane is a flat 1000
        // by 1000 collider at RootCenter on the MainPlane layer, giving hits anywhere in the plan
        // area.
        if (RootObject == null) {
            RootObject = new GameObject("Walls plans");
            RootObject.transform.position = RootCenter;
            DrawingObjectsRoot = Floor.CreateDrawingObjectsRoot(null);
            DrawingObjectsRoot.transform.SetParent(RootObject.transform);
            DrawingObjectsRoot.transform.localPosition = Vector3.zero;

            GameObject mainPlane = new GameObject("MainPlane_ForWallPlans");
            mainPlane.transform.SetParent(RootObject.transform);
            mainPlane.transform.localPosition = Vector3.zero;
            BoxCollider bc = mainPlane.AddComponent<BoxCollider>();
            bc.size = new Vector3(1000, 0, 1000);
            mainPlane.layer = LayerMask.NameToLayer("MainPlane");
            mainPlane.tag = "Global";
           
        }
        // World-space canvas under RootObject that serves as the parent for line UI.
        if (RootLinesObject == null) {
            RootLinesObject = new GameObject("LinesParent");
            RootLinesObject.transform.position = RootCenter;
            RootLinesObject.transform.SetParent(RootObject.transform);
            Canvas canvas = RootLinesObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
        }
        bgPlaneEnabled = true;

        // Clears any selection carried over from the 3D view before the plan objects appear.
        MultiselectManager.UnselectAll();

        // Yielding the nested coroutine runs BuildWallsPlans to its end first, so RestoreState
        // adds saved drawings after the plans they sit on exist.
        yield return BuildWallsPlans(room);
        RestoreState();

        floor.ApplyDrawingObjectsSortingIndex();
        while (URGui.InRestoring3DPosition) {
            yield return null;
        }
        // Controller states are captured after the 3D position restore finishes, then each
        // controller is switched off so it cannot move the plan camera.
        mouseOrbitActive = MouseOrbit.Active;
        mouseLookActive = MouseLook.Active;
        cWalkerActive = CWalker.Active;
        cameraControlEnabled = CameraControl.Enable;
        MouseOrbit.Active = false;
        CameraControl.Enable = false;
        MouseLook.Active = false;
        CWalker.Active = false;
        // Three frames pass before the camera is changed.
        yield return null;
        yield return null;
        yield return null;
        // Top-down orthographic view with size 5; ControlCamera takes this size as its starting
        // zoom target.
        CCamera.main.orthographic = true;
        CCamera.main.orthographicSize = 5f;
        CCamera.main.clearFlags = CameraClearFlags.Color;
        CCamera.main.transform.eulerAngles = new Vector3(90, 0, 0);
        CommonHelper.RunCoroutine(ControlCamera(CCamera.main));
        // Needs at least one entry in wallsPlans. The target is 50 units along the first plan's
        // forward axis; MoveCameraTo passes on the position, and ControlCamera moves the camera
        // toward it smoothly.
        MoveCameraTo(wallsPlans[0].transform.position + wallsPlans[0].transform.forward * 50f, Quaternion.LookRotation(-wallsPlans[0].transform.forward, Vector3.up));
        // Saving the project while in the mode first stores the plans and drawings; StopMode
        // removes this handler.
        floor.myFlat.MyProject.OnPreProjectSerialize += OnPreProjectSave;
    }
    /// <summary>
    /// Plans of the current room, filled by BuildWallsPlans; walls come first, then floor and
    /// ceiling.
    /// </summary>
    private static List<WallPlanControl> wallsPlans = null;

    public static List<WallPlanControl> WPControls { get { return wallsPlans; } }

    private static void OnPreProjectSave() {
        SaveState();
    }

    /// <summary>
    /// Captures camera, projection and snap values for StopMode to restore, then sets a 0.1 snap
    /// step, pauses SpaceLimiter and gives the mode its own undo stack so plan edits stay off the
    /// project's stack.
    /// </summary>
    static void StartMode() {
        saveCamPos = CCamera.main.transform.position;
        saveCamRot = CCamera.main.transform.rotation;
        saveClearFlags = CCamera.main.clearFlags;
        saveOrthograpthic = CCamera.main.orthographic;
        saveOrthographicSize = CCamera.main.orthographicSize;
        saveSnapGridStep = EditSettings.SnapGridStep;
        EditSettings.SnapGridStep = 0.1f;
        Enabled = true;
        SpaceLimiter.Paused = true;
        UndoRedo.saveCameraPositionOnUndo = false;
        UndoRedo.SetCurrentUndoRedoStack(new UndoRedoStack(false));
    }


    /// <summary>
    /// Repeat calls return at once. The project undo stack is reinstated and the state saved before
    /// ReturnAllBack, because SaveState serializes the very objects ReturnAllBack destroys.
    /// </summary>
    public static void StopMode() {
        if(!Enabled) {
            return;
        }
        Enabled = false;
        UndoRedo.SetCurrentUndoRedoStack(floor.myFlat.MyProject.UndoRedoStack);
        floor.myFlat.MyProject.OnPreProjectSerialize -= OnPreProjectSave;
        SaveState();
        UndoRedo.saveCameraPositionOnUndo = true;
        ReturnAllBack();
        CCamera.main.clearFlags = saveClearFlags;
        CCamera.main.orthographic = saveOrthograpthic;
        CCamera.main.orthographicSize = saveOrthographicSize;
        CCamera.main.transform.SetPositionAndRotation(saveCamPos, saveCamRot);
        MouseOrbit.Active = mouseOrbitActive;
        MouseLook.Active = mouseLookActive;
        CWalker.Active = cWalkerActive;
        CameraControl.Enable = cameraControlEnabled;
        SpaceLimiter.Paused = false;
        EditSettings.SnapGridStep = saveSnapGridStep;
        bgPlaneEnabled = false;
    }

    /// <summary>
    /// Recreates the drawings stored for this room through the floor's Add methods, passing true to
    /// each; null lists in the stored record are skipped.
    /// </summary>
    static void RestoreState() {
        FSWallsPlans fs = floor.GetWallsPlansFor(pobjId);
        if(fs == null) {
            return;
        }
        if(fs.dimensionLines != null) {
            foreach(FSDimensionLine info in fs.dimensionLines) {
                floor.AddDimensionLine(info, true);
            }
        }
        if(fs.figures != null) {
            foreach(FSFigure2D info in fs.figures) {
                floor.AddFigure2D(info, true);
            }
        }
        if(fs.labels != null) {
            foreach(FSLabel info in fs.labels) {
                floor.AddLabel(info, true);
            }
        }
        if(fs.notes != null) {
            foreach(FSNoteObject info in fs.notes) {
                floor.AddNoteObject(info, true);
            }
        }
        if(fs.polygonalChains != null) {
            foreach(FSPolygonalChain info in fs.polygonalChains) {
                floor.AddPolygonalChain(info, true);
            }
        }
        if(fs.tables != null) {
            foreach(FSDrawedTable info in fs.tables) {
                floor.AddDrawedTable(info, true);
            }
        }
    }
    /// <summary>
    /// Stores each plan's own settings on its wall, then builds one FSWallsPlans from the live
    /// drawing lists and hands it to the floor. A drawing list that is null stays null in the
    /// record, which RestoreState then skips.
    /// </summary>
    static void SaveState() {
        if (wallsPlans != null) {
            foreach (var wPlan in wallsPlans) {
                wPlan.wall.SetWallPlanForPart(wPlan.SerializeToFS());
            }
        }
        FSWallsPlans fs = new FSWallsPlans();
        fs.forPobjId = pobjId;
        fs.id = Id;

        if(dimensionLines != null) {
            fs.dimensionLines = new List<FSDimensionLine>();
            foreach(var ex in dimensionLines) {
                fs.dimensionLines.Add(ex.SerializeToFS());
            }
        }
        if(notes != null) {
            fs.notes = new List<FSNoteObject>();
            foreach(var ex in notes) {
                fs.notes.Add(ex.SerializeToFS());
            }
        }
        if(labels != null) {
            fs.labels = new List<FSLabel>();
            foreach(var ex in labels) {
                fs.labels.Add(ex.SerializeToFS());
            }
        }
        if(polygonalChains != null) {
            fs.polygonalChains = new List<FSPolygonalChain>();
            foreach(var ex in polygonalChains) {
                fs.polygonalChains.Add(ex.SerializeToFS());
            }
        }
        if(figures != null) {
            fs.figures = new List<FSFigure2D>();
            foreach(var ex in figures) {
                fs.figures.Add(ex.SerializeToFS());
            }
        }
        if(tables != null) {
            fs.tables = new List<FSDrawedTable>();
            foreach(var ex in tables) {
                fs.tables.Add(ex.SerializeToFS());
            }
        }

        floor.SetWallsPlans(fs);
    }

    /// <summary>
    /// Destroys every MonoBehaviour on the object and its active children, so a clone keeps its
    /// meshes and colliders but none of its scripts; Destroy takes effect at the end of the frame.
    /// </summary>
    public static void ClearObject(GameObject go) {
        foreach(var comp in go.GetComponentsInChildren<MonoBehaviour>()) {
            MonoBehaviour.Destroy(comp);
        }
    }

    /// <summary>
    /// Pairs a wall with one of its part objects; several containers can refer to the same wall.
    /// </summary>
    public class WallPlanContainer {
        public UFWallsPlan wall;
        public Room room;
        public GameObject part;

        public WallPlanControl wpc;

        /// <summary>
        /// Picks one of the wall's p-points by the part's name, checked in order "_p1", "_p2",
        /// "_ps", else the fallback: "_p1" gives p3x, "_p2" p1x, "_ps" p2x, anything else p4x. Zero
        /// when part or wall is null.
        /// </summary>
        public Vector3 pl {
            get {
                if (part == null) return Vector3.zero;
                if (wall != null) {
                    if (!part.name.Contains("_p1")) {
                        if (!part.name.Contains("_p2")) {
                            if (!part.name.Contains("_ps")) {
                                return wall.p4x;
                            } else {
                                return wall.p2x;
                            }
                        } else {
                            return wall.p1x;
                        }
                    } else {
                        return wall.p3x;
                    }
                }
                return Vector3.zero;
            }
        }

        /// <summary>
        /// Counterpart of pl with the same name checks: "_p1" gives p2x, "_p2" p4x, "_ps" p1x,
        /// anything else p3x. These pairs match pb and pe in PrepareWallForPlan.
        /// </summary>
        public Vector3 pr {
            get {
                if (part == null) return Vector3.zero;
                if (wall != null) {
                    if (!part.name.Contains("_p1")) {
                        if (!part.name.Contains("_p2")) {
                            if (!part.name.Contains("_ps")) {
                                return wall.p3x;
                            } else {
                                return wall.p1x;
                            }
                        } else {
                            return wall.p4x;
                        }
                    } else {
                        return wall.p2x;
                    }
                }
                return Vector3.zero;
            }
        }

        /// <summary>
        /// Unit vector from pl to pr; zero when both points coincide.
        /// </summary>
        public Vector3 dir => (pr - pl).normalized;
    }

    /// <summary>
    /// Coroutine that builds one plan per collinear group of wall parts, then floor and ceiling
    /// plans, waiting a frame after each, and finally lays them out. wallPlanPos is carried by ref
    /// so each build moves it right.
    /// </summary>
    private static IEnumerator BuildWallsPlans(Room room) {
        Vector3 wallPlanPos = RootCenter;
        wallsPlans = new List<WallPlanControl>(0);
        // Works on a copy of room.walls; walls from wallsIn are appended unless already present,
        // so no wall is handled twice.
        List<UFWallsPlan> walls = new List<UFWallsPlan>(room.walls);
        if(room.wallsIn != null) {
            foreach(UFWallsPlan wallIn in room.wallsIn) {
                walls.AddIfNotContains(wallIn);
            }
        }
        List<WallPlanContainer> wallPlanContainers = new List<WallPlanContainer>();
        for (int a = 0; a < walls.Count; a++) {
            UFWallsPlan wall = walls[a];
            // Lot walls, walls shorter than 0.08 and walls lower than 0.01 get no plan.
            if (wall.IsLotWall) {
                continue;
            }
            if (wall.length < 0.08f) {
                continue;
            }
            if (wall.height < 0.01f) {
                continue;
            }
            bool partAdded = false;
            // One container per wall side that faces this room, so a wall with the room on both
            // sides gives two.
            if (wall.roomForPart1 == room) {
                wallPlanContainers.Add(new WallPlanContainer() { wall = walls[a], part = wall.solidWallPart1 });
                partAdded = true;
            }
            if (wall.roomForPart2 == room) {
                wallPlanContainers.Add(new WallPlanContainer() { wall = walls[a], part = wall.solidWallPart2 });
                partAdded = true;
            }
            // The S and E parts of an unlinkable wall are added as well, but only when at least
            // one side part was added above.
            if(partAdded && wall.unlinkable) {
                wallPlanContainers.Add(new WallPlanContainer() { wall = walls[a], part = wall.solidWallPartS });
                wallPlanContainers.Add(new WallPlanContainer() { wall = walls[a], part = wall.solidWallPartE });
            }
        }
        List<WallPlanCombine> combines = CombineStraightSections(wallPlanContainers);
        foreach (WallPlanCombine combine in combines) {

            WallPlanControl planControl = BuildWallPlan(combine, room, ref wallPlanPos);
            wallsPlans.AddIfNotNull(planControl);
            yield return null;
        }
        if (room.floorGO != null && room.floorGO.activeSelf) {
            WallPlanControl planControl = BuildWallPlanRoom(room.floorGO, room, ref wallPlanPos);
            wallsPlans.AddIfNotNull(planControl);
            yield return null;
        }
        if (room.ceilGOF != null && room.ceilGOF.activeSelf) {
            WallPlanControl planControl = BuildWallPlanRoom(room.ceilGOF, room, ref wallPlanPos);
            wallsPlans.AddIfNotNull(planControl);
            yield return null;
        }
        // Building placed the plans side by side; PlaceWallsPlans then moves them into their final
        // order and positions.
        PlaceWallsPlans(wallPlanPos);
    }

    /// <summary>
    /// Greedy chaining: take the first remaining container, then join every container that lines up
    /// with either end of the growing chain. Each container ends up in exactly one group, and a
    /// lone part forms a group of one.
    /// </summary>
    static List<WallPlanCombine> CombineStraightSections(List<WallPlanContainer> wallPlanContainers) {
        List<WallPlanCombine> result = new List<WallPlanCombine>();
        List<WallPlanContainer> wpcCopy = new List<WallPlanContainer>();
        wpcCopy.AddRange(wallPlanContainers);
        while (wpcCopy.Count > 0) {
            WallPlanContainer tStep = wpcCopy[0];
            wpcCopy.RemoveAt(0);
            Vector3 pl = tStep.pl;
            Vector3 pr = tStep.pr;
            // The direction is taken from the first container and kept while the chain's ends move
            // outward.
            Vector3 dir = (pr - pl).normalized;
            WallPlanCombine combine = new WallPlanCombine() { wallsplans = new List<WallPlanContainer>() { tStep } };
            for (int b = 0; b < wpcCopy.Count; b++) {
                WallPlanContainer step = wpcCopy[b];
                bool inbegin;
                // InSameDir with tolerance 0.003 decides whether the candidate continues the chain
                // and, through inbegin, on which side: a join at the start is inserted first and
                // moves pl, a join at the end is appended and moves pr.
                if (WallSizesManager.InSameDir(pl, pr, step.pl, step.pr, dir, step.dir, out inbegin, 0.003f)) {
                    if (inbegin) {
                        combine.wallsplans.Insert(0, step);
                        pl = step.pl;
                    } else {
                        combine.wallsplans.Add(step);
                        pr = step.pr;
                    }
                    wpcCopy.RemoveAt(b);
                    // Setting b to -1 restarts the scan after each join, so containers rejected
                    // against the old ends are tried again. For parts A, C, B where C touches B
                    // but not A, B joins A first and the rescan then lets C join B.
                    b = -1;
                    continue;
                }
            }
            result.Add(combine);
        }
        return result;
    }

    /// <summary>
    /// A group of wall parts shown as one plan; the first entry, after any inserts at the start,
    /// supplies the main wall and part.
    /// </summary>
    public class WallPlanCombine {
        public List<WallPlanContainer> wallsplans;

        public UFWallsPlan MainWall {
            get {
                if(wallsplans == null || wallsplans.Count <= 0) {
                    return null;
                }
                return wallsplans[0].wall;
            }
        }

        public GameObject MainWallPart {
            get {
                if(wallsplans == null || wallsplans.Count <= 0) {
                    return null;
                }
                return wallsplans[0].part;
            }
        }
    }

    /// <summary>
    /// Builds one plan for a group: each part is cloned and flattened, parts are placed next to
    /// each other inside a common parent, a thin collider is fitted, and a WallPlanControl is
    /// added. Saved settings of the main part, when present, supply the id and are applied at the
    /// end.
    /// </summary>
    static WallPlanControl BuildWallPlan(WallPlanCombine wallsCombine, Room room, ref Vector3 wallPlanPos) {
        FSWallPlan fs = wallsCombine.MainWall.GetWallPLanForPart(wallsCombine.MainWallPart);
        Vector3 startPos = wallPlanPos;
        List<WallPlanCorner> corners = new List<WallPlanCorner>();
        List<GameObject> furnitures = new List<GameObject>();
        GameObject goLeftPart = null;
        GameObject goWallInstance = null;
        GameObject goRoot = null;
        Bounds bounds = new Bounds();
        List<WallsPlanObject> plansObjects = new List<WallsPlanObject>();
        List<GameObject> wallParts = new List<GameObject>();
        List<GameObject> wallInstances = new List<GameObject>();
        for (int a = 0; a < wallsCombine.wallsplans.Count; a++) {
            WallPlanContainer container = wallsCombine.wallsplans[a];
            // startPos is a local copy, so wallPlanPos itself is left for PlaceWallsPlans to
            // advance.
            GameObject currRoot = PrepareWallForPlan(container.wall, container.part, room, ref startPos, ref corners, out Bounds bbWall, out GameObject wallInst, out GameObject root, ref furnitures);
            plansObjects.Add(container.wall);
            wallParts.Add(container.part);
            // A multi-part group gets a new "WallsPlansCombine" parent aligned with the first
            // part. A single part becomes the plan root itself, with a collider raised by half the
            // part's height.
            if (a == 0) {
                if (wallsCombine.wallsplans.Count > 1) {
                    goLeftPart = new GameObject("WallsPlansCombine");
                    goLeftPart.layer = LayerMask.NameToLayer("WallObjects");
                    goLeftPart.transform.position = wallPlanPos;
                    goLeftPart.transform.rotation = currRoot.transform.rotation;
                    goLeftPart.transform.SetParent(RootObject.transform);
                } else {
                    BoxCollider bc = currRoot.AddComponent<BoxCollider>();
                    bc.center = bbWall.center + 0.5f * bbWall.size.y * Vector3.up;
                    goLeftPart = currRoot;
                }
                goWallInstance = wallInst;
                goRoot = root;
                bounds = bbWall;
            } else {
                // Each later part is moved right by half the width gathered so far plus half its
                // own. With widths 2 and 3 the second center moves 1 + 1.5 = 2.5, so the two
                // touch.
                bbWall.center += 0.5f * bounds.size.x * Vector3.right + 0.5f * bbWall.size.x * Vector3.right;
                bounds.Encapsulate(bbWall);
            }
            wallInstances.Add(wallInst);
            currRoot.transform.SetParent(goLeftPart.transform);
        }
        // The children are shifted along X by the hierarchy's center, so the combined parent's
        // origin sits at the middle of the group.
        if (wallsCombine.wallsplans.Count > 1) {
            bounds = FUtilities.GetBoundsOfHierarchy(goLeftPart, false);
            Vector3 shift = bounds.center;
            shift.y = 0;
            shift.z = 0;
            for (int a = 0; a < goLeftPart.transform.childCount; a++) {
                goLeftPart.transform.GetChild(a).localPosition -= shift;
            }
        }
        // The collider covers the whole plan with a fixed depth of 0.1 on local Z, and its center
        // is moved in world space onto the RootCenter height before being turned back into local
        // space.
        bounds = FUtilities.GetBoundsOfHierarchy(goLeftPart, false);
        BoxCollider goLeftPartBC = goLeftPart.TryAddComponent<BoxCollider>();
        Vector3 toAllSize = bounds.size;
        toAllSize.z = 0.1f;
        bounds.size = toAllSize;
        goLeftPartBC.size = bounds.size;
        Vector3 wpcSize = goLeftPart.transform.TransformPoint(bounds.center);
        wpcSize.y = RootCenter.y;
        wpcSize = goLeftPart.transform.InverseTransformPoint(wpcSize);

        goLeftPartBC.center = wpcSize;
        WallPlanControl wpc = goLeftPart.AddComponent<WallPlanControl>();
        wpc.id = fs != null ? fs.id : POPObject.AllocateId;
        // PrepareWallForPlan added two corners per part, so the first and last entries are the
        // outer ends of the group.
        wpc.cornerLeft = corners[0];
        wpc.cornerRight = corners[corners.Count - 1];
        // Corner captions are pinned at the top edge of the bounds, one at +half width and one at
        // -half width along local X.
        wpc.uiCornerLeft = AddCornerUI(wpc.cornerLeft.caption, wpc.transform, 0.5f * bounds.size.x * Vector3.right + (bounds.center.y + 0.5f * bounds.size.y) * Vector3.up, Vector3.up);
        wpc.uiCornerRight = AddCornerUI(wpc.cornerRight.caption, wpc.transform, -0.5f * bounds.size.x * Vector3.right + (bounds.center.y + 0.5f * bounds.size.y) * Vector3.up, Vector3.up);
        wpc.goRoot = goRoot;
        wpc.goWallInstance = goWallInstance;
        wpc.wallParts = wallParts;
        wpc.walls = plansObjects;
        wpc.forRoom = room;
        wpc.Bounds = bounds;
        wpc.furnitures = furnitures;
        wpc.wallInstances = wallInstances;
        // Saved settings are applied after every field is set, so UpdateFromFS can use them.
        if (fs != null) {
            wpc.UpdateFromFS(fs);
        }
        return wpc;
    }

    /// <summary>
    /// Clones one wall part and its nearby furniture into a new flat plan object, records the
    /// part's two end corners, and moves wallPlanPos right by the part's full width, half before
    /// and half after placing it.
    /// </summary>
    static GameObject PrepareWallForPlan(UFWallsPlan wall, GameObject goWall, Room room, ref Vector3 wallPlanPos, ref List<WallPlanCorner> corners, out Bounds bbWall, out GameObject goWallInstance, out GameObject goRoot, ref List<GameObject> furnitures) {
        wall.GetWallPLanForPart(goWall);
        bbWall = FUtilities.GetBoundsOfHierarchy(goWall, false);
        wallPlanPos = wallPlanPos + bbWall.size.x * 0.5f * Vector3.right;
        GameObject goLeftPart = new GameObject("WallPlan_" + goWall.name);
        goLeftPart.transform.position = goWall.transform.position;
        goLeftPart.transform.rotation = goWall.transform.rotation;
        goRoot = new GameObject("Root");
        goRoot.transform.SetParent(goLeftPart.transform);
        goRoot.transform.localPosition = Vector3.zero;
        goRoot.transform.localRotation = Quaternion.identity;
        // Same name-to-point choice as pl and pr in WallPlanContainer; "_p1", for example, gives
        // p3x and p2x.
        Vector3 pb = goWall.name.Contains("_p1") ? wall.p3x :
                goWall.name.Contains("_p2") ? wall.p1x :
                goWall.name.Contains("_ps") ? wall.p2x : wall.p4x;
        Vector3 pe = goWall.name.Contains("_p1") ? wall.p2x :
            goWall.name.Contains("_p2") ? wall.p4x :
            goWall.name.Contains("_ps") ? wall.p1x : wall.p3x;
        corners.Add(cornerPreparer.GetCornerForPoint(pb));
        corners.Add(cornerPreparer.GetCornerForPoint(pe));
        List<GameObject> nearObs = new List<GameObject>();
        nearObs.Add(goWall);
        // Furniture near this wall part is cloned along with it, except pieces hidden by a group.
        List<FurnitureControl> fcs = wall.GetNearFurnirures(room, goWall);
        foreach (FurnitureControl fc in fcs) {
            if (fc.HiddenByGroup) {
                continue;
            }
            nearObs.AddIfNotNull(fc.instanceGO);
        }
        goWallInstance = null;
        foreach (var near in nearObs) {
            // Clones keep their world pose under goRoot. The wall clone is marked by a name
            // suffix; furniture clones are recoloured and collected in furnitures.
            GameObject clone = MonoBehaviour.Instantiate(near, near.transform.position, near.transform.rotation, goRoot.transform);
            if (near == goWall) {
                goWallInstance = clone;
                clone.name = clone.name + "_add_outline_edge";
            } else {
                PrepareInstForPlan(clone);
                furnitures.Add(clone);
            }
            ClearObject(clone);
        }

        // goRoot is shifted so the part's bounding box center lands at the plan origin, moved by
        // half its depth along Z and raised by half its height.
        goRoot.transform.localPosition = -bbWall.center - 0.5f * bbWall.size.z * Vector3.forward + 0.5f * bbWall.size.y * Vector3.up;
        goLeftPart.transform.position = wallPlanPos;
        // Rotation of -90, 0, -180 lays the wall face flat under the top-down camera.
        goLeftPart.transform.eulerAngles = new Vector3(-90, 0, -180);

        goLeftPart.layer = LayerMask.NameToLayer("WallObjects");
        goLeftPart.transform.SetParent(RootObject.transform);

        wallPlanPos = wallPlanPos + bbWall.size.x * 0.5f * Vector3.right;
        return goLeftPart;
    }

    const float thrColor = 0.95f;

    /// <summary>
    /// Gives near-white untextured materials a flat grey so they stand out on the plan. A material
    /// whose r, g and b all exceed 0.95, with no main texture and one of the two matched shader
    /// render queues, gets 1 when its alpha, or the lower of alpha and _ReflectColor alpha, exceeds
    /// 0.4, else 0.5. Writing mr.material gives the renderer its own copy, so the shared material
    /// is unchanged.
    /// </summary>
    static void PrepareInstForPlan(GameObject inst) {
        if (inst == null) {
            return;
        }
        MeshRenderer[] mrs = inst.GetComponentsInChildren<MeshRenderer>();
        foreach (var mr in mrs) {
            Material m = mr.sharedMaterial;
            if (m.color.r > thrColor && m.color.g > thrColor && m.color.b > thrColor && m.mainTexture == null) {
                if (m.shader.renderQueue == 3000 || m.shader.renderQueue == 2450) {
                    float colorValue = (m.HasColor("_ReflectColor") ? Mathf.Min(m.GetColor("_ReflectColor").a, m.color.a) : m.color.a) > 0.4f ? 1 : 0.5f;
                    mr.material.color = new Color(colorValue, colorValue, colorValue, m.color.a);
                }
            }
        }
    }

    /// <summary>
    /// Shared by ControlCamera and DragCamera: beginPos is the last mouse viewport position,
    /// tempCamPos the position the camera moves toward.
    /// </summary>
    static Vector3 beginPos;
    static Vector3 tempCamPos;

    /// <summary>
    /// Builds a plan for the floor or ceiling object: one clone set from PrepareRoomForPlan, moved
    /// to wallPlanPos, with a collider 0.1 deep and a WallPlanControl whose wall list holds the
    /// room.
    /// </summary>
    static WallPlanControl BuildWallPlanRoom(GameObject roomPart, Room room, ref Vector3 wallPlanPos) {
        FSWallPlan fs = room.GetWallPLanForPart(roomPart);
        Vector3 startPos = wallPlanPos;
        List<WallPlanCorner> corners = new List<WallPlanCorner>();
        List<GameObject> furnitures = new List<GameObject>();
        GameObject goLeftPart = null;
        GameObject goRoomPartInstance = null;
        GameObject goRoot = null;
        Bounds bounds = new Bounds();
        GameObject rPInstance = PrepareRoomForPlan(room, roomPart, ref startPos, ref corners, out Bounds bbRoomPart, out GameObject rPartInst, out GameObject root, ref furnitures);
        List<GameObject> wallParts = new List<GameObject>();
        wallParts.Add(roomPart);
        rPInstance.layer = LayerMask.NameToLayer("WallObjects");
        rPInstance.transform.position = wallPlanPos;
        rPInstance.transform.SetParent(RootObject.transform);
        goLeftPart = rPartInst;
        goRoomPartInstance = root;
        goRoot = root;
        bounds = bbRoomPart;
        bounds = FUtilities.GetBoundsOfHierarchy(rPInstance, false);
        BoxCollider goLeftPartBC = rPInstance.TryAddComponent<BoxCollider>();
        Vector3 toAllSize = bounds.size;
        toAllSize.z = 0.1f;
        bounds.size = toAllSize;
        goLeftPartBC.size = bounds.size;
        goLeftPartBC.center = bounds.center;
        WallPlanControl wpc = rPInstance.AddComponent<WallPlanControl>();
        wpc.id = fs != null ? fs.id : POPObject.AllocateId;
        // A corner index of 100000 sorts this plan after plans with smaller corner indices in
        // PlaceWallsPlans.
        wpc.cornerLeft = new WallPlanCorner() { idx = 100000 };
        wpc.goRoot = goRoot;
        wpc.goWallInstance = goLeftPart;
        wpc.wallParts = wallParts;
        wpc.walls = new List<WallsPlanObject>() { room };
        wpc.forRoom = room;
        wpc.Bounds = bounds;
        wpc.furnitures = furnitures;
        if (fs != null) {
            wpc.UpdateFromFS(fs);
        }
        return wpc;
    }

    /// <summary>
    /// Clones the floor or ceiling with matching furniture into a plan object. A name containing
    /// "floor" marks the floor; anything else is treated as the ceiling.
    /// </summary>
    static GameObject PrepareRoomForPlan(Room room, GameObject goRoom, ref Vector3 roomPartPlanPos, ref List<WallPlanCorner> corners, out Bounds bbRoomPart, out GameObject goRoomInstance, out GameObject goRoot, ref List<GameObject> furnitures) {
        bbRoomPart = FUtilities.GetBoundsOfHierarchy(goRoom, false);
        roomPartPlanPos = roomPartPlanPos + bbRoomPart.size.x * 0.5f * Vector3.right;
        GameObject goLeftPart = new GameObject("WallPlan_" + goRoom.name);
        goLeftPart.transform.position = goRoom.transform.position;
        goLeftPart.transform.rotation = goRoom.transform.rotation;
        goRoot = new GameObject("Root");
        goRoot.transform.SetParent(goLeftPart.transform);
        goRoot.transform.localPosition = Vector3.zero;
        goRoot.transform.localRotation = Quaternion.identity;
        bool isFloor = goRoom.name.Contains("floor");
        List<GameObject> nearObs = new List<GameObject>();
        nearObs.Add(goRoom);
        foreach (var fc in room.GetFurnitures()) {
            // The near-wall cache of each furniture is reset before it is tested.
            fc.ResetNearWallPartsCache();
            if (fc.HiddenByGroup) {
                continue;
            }
            // The floor keeps furniture whose bottom is at most 0.1; the ceiling keeps furniture
            // reaching within 0.1 of the floor height. With a height of 2.7, a piece is kept if
            // its top is at least 2.6.
            if (isFloor) {
                if (fc.BBounds.min.y > 0.1f) {
                    continue;
                }
            } else {
                if (fc.BBounds.max.y < room.myFloor.Height - 0.1f) {
                    continue;
                }
            }
            nearObs.AddIfNotNull(fc.instanceGO);
        }
        goRoomInstance = null;
        foreach (var near in nearObs) {
            GameObject clone = MonoBehaviour.Instantiate(near, near.transform.position, near.transform.rotation, goRoot.transform);
            if (near == goRoom) {
                goRoomInstance = clone;
                clone.name = clone.name + "_add_outline_edge";
            } else {
                PrepareInstForPlan(clone);
                furnitures.Add(clone);
            }
            ClearObject(clone);
        }
        // The shift swaps Y and Z and negates X because goRoot is turned by -90, -90, -90 below,
        // which maps the horizontal slab into the plan's vertical layout.
        Vector3 shiftLocal = new Vector3(-bbRoomPart.center.x, bbRoomPart.center.z, bbRoomPart.center.y);
        goRoot.transform.localPosition = -shiftLocal - 0.5f * bbRoomPart.size.y * Vector3.forward + 0.5f * bbRoomPart.size.z * Vector3.up;
        goLeftPart.transform.position = roomPartPlanPos;
        goLeftPart.transform.eulerAngles = new Vector3(-90, 0, -180);
        goRoot.transform.localEulerAngles = new Vector3(-90, -90, -90);
        // The ceiling is mirrored with a Y scale of -1; the floor keeps scale 1.
        goRoot.transform.localScale = new Vector3(1, 1 * (isFloor ? 1 : -1), 1);
        goLeftPart.layer = LayerMask.NameToLayer("WallObjects");
        goLeftPart.transform.SetParent(RootObject.transform);

        roomPartPlanPos = roomPartPlanPos + bbRoomPart.size.x * 0.5f * Vector3.right;
        return goLeftPart;
    }

    /// <summary>
    /// Creates a corner caption from the CornerUI resource, attached to a transform at a local
    /// point and offset, under the drawing root.
    /// </summary>
    public static CornerUI AddCornerUI(string caption, Transform linkTransform, Vector3 linkPoint, Vector3 shift) {
        GameObject goUI = MonoBehaviour.Instantiate(Resources.Load("CornerUI") as GameObject);
        CornerUI ui = goUI.GetComponent<CornerUI>();
        ui.LinkedTransform = linkTransform;
        ui.Caption = caption;
        ui.Shift = shift;
        ui.LinkPoint = linkPoint;
        ui.transform.SetParent(DrawingObjectsRoot.transform);
        return ui;
    }
    /// <summary>
    /// Creates a corner caption with no linked transform under the given parent.
    /// </summary>
    public static CornerUI AddCornerUI(string caption, Transform parent) {
        GameObject goUI = MonoBehaviour.Instantiate(Resources.Load("CornerUI") as GameObject);
        CornerUI ui = goUI.GetComponent<CornerUI>();
        ui.Caption = caption;
        ui.transform.SetParent(parent);
        return ui;
    }

    /// <summary>
    /// Shows or hides the corner captions of every plan; wallsPlans must already exist.
    /// </summary>
    public static void OnShowAllCornersUI(bool value) {
        if (value) {
            ShowAllCornersUI();
        } else {
            HideAllCornersUI();
        }
    }

    private static void ShowAllCornersUI() {
        foreach (var wp in wallsPlans) {
            wp.ShowUiCorners();
        }
    }

    private static void HideAllCornersUI() {
        foreach (var wp in wallsPlans) {
            wp.HideUiCorners();
        }
    }

    /// <summary>
    /// With no saved state every plan is laid out. With saved state, plans whose part has saved
    /// settings keep their places and enlarge a bounding box from the start position; the rest are
    /// laid out beyond it.
    /// </summary>
    private static void PlaceWallsPlans(Vector3 wallPlanPos) {
        FSWallsPlans fsWallsPlan = floor.GetWallsPlansFor(pobjId);
        List<WallPlanControl> toPlace = null;
        if (fsWallsPlan != null) {
            toPlace = new List<WallPlanControl>();
            Bounds cBounds = new Bounds(wallPlanPos, Vector3.zero);
            foreach (var wp in wallsPlans) {
                if (wp.wall.GetWallPLanForPart(wp.wallPart) != null) {
                    cBounds.Encapsulate(wp.BBounds);
                } else {
                    toPlace.Add(wp);
                }
            }
            float savedY = wallPlanPos.y;
            // Placement resumes past the saved group plus the gap, at the old height. A box
            // centered at x = 4 with width 6 starts new plans at 4 + 3 + 0.2 = 7.2.
            wallPlanPos = cBounds.center + (0.5f * cBounds.size.x + stepBetweenWalls) * Vector3.right;
            wallPlanPos.y = savedY;
        } else {
            toPlace = wallsPlans;
        }

        // Plans are ordered by left-corner index, so walls follow the order of their corners.
        toPlace.Sort((WallPlanControl a, WallPlanControl b) => { return a.cornerLeft.idx.CompareTo(b.cornerLeft.idx); });

        foreach (var wPlan in toPlace) {
            wPlan.wall.GetWallPLanForPart(wPlan.wallPart);
            // Each plan's center goes half its width ahead, then the cursor moves past its other
            // half and the gap. From x = 0 with widths 2 and 4, centers land at 1 and 4.2, and the
            // cursor ends at 6.4.
            wallPlanPos = wallPlanPos + wPlan.Size.x * 0.5f * Vector3.right;
            wPlan.transform.position = wallPlanPos;
            wallPlanPos = wallPlanPos + (wPlan.Size.x * 0.5f + stepBetweenWalls) * Vector3.right;
            wPlan.UpdateUiCorners();
            wPlan.UpdateEdgePosition();
        }
    }

    /// <summary>
    /// Adds every plan's snap points to snapPoints, and lets each plan add its lines to snapLines;
    /// nothing happens before plans exist.
    /// </summary>
    public static void GetSnapPoints(ref List<Vector3> snapPoints, ref List<Vector3> snapLines) {
        if (wallsPlans == null) {
            return;
        }
        foreach (WallPlanControl wpc in wallsPlans) {
            snapPoints.AddRange(wpc.GetSnapPoints(ref snapLines));
        }
    }

    /// <summary>
    /// Shows or hides the cloned furniture on every plan.
    /// </summary>
    public static void OnShowFurniture(bool _show) {
        if (wallsPlans == null) {
            return;
        }
        foreach (var wp in wallsPlans) {
            wp.ShowFurnitures(_show);
        }
    }

    /// <summary>
    /// Destroys every plan object and every drawing, then clears the drawing lists so the next
    /// session starts empty.
    /// </summary>
    private static void ReturnAllBack() {
        if (wallsPlans != null) {
            foreach (var wallPlan in wallsPlans) {
                MonoBehaviour.Destroy(wallPlan.gameObject);
            }
        }
        DestroyPObjs(dimensionLines);
        DestroyPObjs(polygonalChains);
        DestroyPObjs(notes);
        DestroyPObjs(figures);
        DestroyPObjs(labels);
        DestroyPObjs(tables);

        dimensionLines = null;
        polygonalChains = null;
        notes = null;
        figures = null;
        labels = null;
        tables = null;
        drawingsCommonList = null;
    }

    private static void DestroyPObjs<T>(List<T> objs) where T : POPObject {
        if (objs == null) {
            return;
        }
        foreach (T pObj in objs) {
            if (pObj != null) {
                MonoBehaviour.Destroy(pObj.gameObject);
            }
        }
    }

    /// <summary>
    /// Every drawing of any kind, filled by the Add methods and searched by GetSnappedDrawings.
    /// </summary>
    private static List<POPObject> drawingsCommonList = null;

    /// <summary>
    /// Returns the drawings lying on the given plan. Dimension lines are tested at both ends,
    /// chains at each point, notes at P1W, labels and figures at their position. Kinds not listed
    /// are never returned.
    /// </summary>
    public static List<POPObject> GetSnappedDrawings(WallPlanControl wallPlan) {
        List<POPObject> result = new List<POPObject>();
        if (wallPlan == null) {
            return result;
        }
        if (drawingsCommonList == null) {
            return result;
        }
        foreach (var pobj in drawingsCommonList) {
            DimensionLine pObjAsDim = pobj as DimensionLine;
            if (pObjAsDim != null) {
                if (GetWallPlanUnderPoint(wallPlan, pObjAsDim.P1W, pObjAsDim.P2W)) {
                    result.Add(pObjAsDim);
                }
            } else {
                PolygonalChain pObjAsPoly = pobj as PolygonalChain;
                if (pObjAsPoly != null) {
                    if (GetWallPlanUnderPoint(wallPlan, pObjAsPoly.GlobalPoints)) {
                        result.Add(pObjAsPoly);
                    }
                } else {
                    NoteObject pObjAsNote = pobj as NoteObject;
                    if (pObjAsNote != null) {
                        if (GetWallPlanUnderPoint(wallPlan, pObjAsNote.P1W)) {
                            result.Add(pObjAsNote);
                        }
                    } else {
                        LabelControl pObjAsLabel = pobj as LabelControl;
                        if (pObjAsLabel != null) {
                            if (GetWallPlanUnderPoint(wallPlan, pObjAsLabel.transform.position)) {
                                result.Add(pObjAsLabel);
                            }
                        } else {
                            Figure2D pObjAsFigure = pobj as Figure2D;
                            if (pObjAsFigure != null) {
                                if (GetWallPlanUnderPoint(wallPlan, pObjAsFigure.transform.position)) {
                                    result.Add(pObjAsFigure);
                                }
                            }
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// For each point, casts a tiny sphere down from one unit above it for 100 units against the
    /// WallObjects layer; true as soon as a hit resolves to a plan with the same id.
    /// </summary>
    private static bool GetWallPlanUnderPoint(WallPlanControl wall, params Vector3[] points) {
        int mask = LayerMask.GetMask("WallObjects");
        for (int a = 0; a < points.Length; a++) {
            if (Physics.SphereCast(points[a] + Vector3.up, 0.001f, -Vector3.up, out RaycastHit hitInfo, 100f, mask)) {
                WallPlanControl wpc = hitInfo.collider.gameObject.GetPOPObject() as WallPlanControl;
                if (wpc != null && wpc.id == wall.id)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Linear search of the plans for the one whose wallPart is the given object; null when none
    /// match or no plans exist.
    /// </summary>
    public static WallPlanControl GetWPCForWallPart(GameObject _wallPart) {
        if (_wallPart == null || wallsPlans == null) {
            return null;
        }
        for (int a = 0; a < wallsPlans.Count; a++) {
            if (wallsPlans[a].wallPart == _wallPart) {
                return wallsPlans[a];
            }
        }
        return null;
    }

    /// <summary>
    /// Runs each frame while the mode is enabled: starts drags, moves the camera toward tempCamPos
    /// and eases the orthographic size toward a clamped target.
    /// </summary>
    private static IEnumerator ControlCamera(Camera thisCamera) {
        float smoothCoef = 10f;
        float tempOSize = thisCamera.orthographicSize;
        float maxOrthoSize = 20f;
        tempCamPos = thisCamera.transform.position;
        while (Enabled) {
            if (cameraControlActive) {
                // A right-button press with the left button up starts a separate drag coroutine
                // for that press.
                if (InputVCR.handler.GetMouseButtonDown(1) && !InputVCR.handler.GetMouseButton(0)) {
                    CommonHelper.RunCoroutine(DragCamera(thisCamera));
                }
                // The camera eases toward tempCamPos by deltaTime times 10 per frame and stops
                // once within 0.01.
                if (Vector3.Distance(thisCamera.transform.position, tempCamPos) > 0.01f) {
                    thisCamera.transform.position = Vector3.Lerp(thisCamera.transform.position, tempCamPos, Time.deltaTime * smoothCoef);
                }
                float time = Time.fixedDeltaTime;
                float scroll = InputVCR.handler.GetAxis("Mouse ScrollWheel");
                if (GLobalUI.PointerOnHTMLInterface) {
                    scroll = 0;
                }
                // Any scroll amount counts as plus or minus 0.1, so wheel speed does not matter.
                // With a fixed step of 0.02, each scrolling frame changes the target size by 0.1 ×
                // 0.02 × 105 = 0.21; scrolling up lowers it, which zooms in.
                if (!scroll.Approximately(0, 0.000001f)) {
                    scroll = Mathf.Sign(scroll) * 0.1f;
                }
                float wheelInFrame = -scroll * time * 105f;
                if (tempOSize < maxOrthoSize || tempOSize > 0.05f) {
                    tempOSize += wheelInFrame;
                    // The target size stays between 0.05 and 20.
                    tempOSize = Mathf.Clamp(tempOSize, 0.05f, maxOrthoSize);
                }
                thisCamera.orthographicSize = Mathf.Lerp(thisCamera.orthographicSize, tempOSize, Time.deltaTime * smoothCoef);
            }
            yield return null;
        }
    }

    /// <summary>
    /// While the right button is held, mouse movement in viewport units becomes world movement of
    /// tempCamPos. Scaling by twice the orthographic size, and X by the aspect ratio, makes the
    /// plan follow the cursor. The camera height stays as it is.
    /// </summary>
    private static IEnumerator DragCamera(Camera thisCamera) {
        float kofAtt = (float)Screen.width / (float)Screen.height;
        beginPos = thisCamera.ScreenToViewportPoint(InputVCR.handler.mousePosition);
        tempCamPos = thisCamera.transform.position;
        while (InputVCR.handler.GetMouseButton(1)) {
            Vector3 cPos = thisCamera.ScreenToViewportPoint(InputVCR.handler.mousePosition);
            Vector3 dif = beginPos - cPos;
            beginPos = cPos;
            tempCamPos = tempCamPos + (dif.y * thisCamera.transform.up + dif.x * kofAtt * thisCamera.transform.right) * thisCamera.orthographicSize * 2;
            tempCamPos = new Vector3(tempCamPos.x, thisCamera.transform.position.y, tempCamPos.z);
            yield return null;
        }
    }

    /// <summary>
    /// Sets the target that ControlCamera moves toward; the rotation argument is not used.
    /// </summary>
    static void MoveCameraTo(Vector3 pos, Quaternion rot) {
        tempCamPos = pos;
    }

    /// <summary>
    /// The common list is created on the first add.
    /// </summary>
    private static void AddToCommonList(POPObject pobj) {
        if (drawingsCommonList == null) {
            drawingsCommonList = new List<POPObject>();
        }
        drawingsCommonList.Add(pobj);
    }

    private static void RemoveFromCommonList(POPObject pobj) {
        if (drawingsCommonList == null) {
            return;
        }
        drawingsCommonList.Remove(pobj);
    }

    /// <summary>
    /// Dimension lines drawn in the mode; the six drawing kinds share the same pattern: Add creates
    /// the list on first use and also adds to the common list, Remove ignores null, unlinks and
    /// destroys the object.
    /// </summary>
    private static List<DimensionLine> dimensionLines = null;

    public static List<DimensionLine> DimensionLines { get { return dimensionLines; } }

    public static void AddDimensionLine(DimensionLine obj) {
        if (dimensionLines == null) {
            dimensionLines = new List<DimensionLine>();
        }
        dimensionLines.Add(obj);
        AddToCommonList(obj);
    }

    /// <summary>
    /// Removal takes the line out of both lists and destroys its GameObject.
    /// </summary>
    public static void RemoveDimensionLine(DimensionLine obj) {
        if (dimensionLines == null || obj == null) {
            return;
        }
        dimensionLines.Remove(obj);
        RemoveFromCommonList(obj);
        MonoBehaviour.Destroy(obj.gameObject);
    }

    private static List<PolygonalChain> polygonalChains = null;
    public static List<PolygonalChain> PolygonalChains { get { return polygonalChains; } }
    public static void AddPolygonalChain(PolygonalChain obj) {
        if (polygonalChains == null) {
            polygonalChains = new List<PolygonalChain>();
        }
        polygonalChains.Add(obj);
        AddToCommonList(obj);
    }

    public static void RemovePolygonalChain(PolygonalChain obj) {
        if (polygonalChains == null || obj == null) {
            return;
        }
        polygonalChains.Remove(obj);
        RemoveFromCommonList(obj);
        MonoBehaviour.Destroy(obj.gameObject);
    }

    private static List<NoteObject> notes = null;
    public static List<NoteObject> Notes { get { return notes; } }
    public static void AddNote(NoteObject obj) {
        if (notes == null) {
            notes = new List<NoteObject>();
        }
        notes.Add(obj);
        AddToCommonList(obj);
    }

    public static void RemoveNote(NoteObject obj) {
        if (notes == null || obj == null) {
            return;
        }
        notes.Remove(obj);
        RemoveFromCommonList(obj);
        MonoBehaviour.Destroy(obj.gameObject);
    }

    private static List<Figure2D> figures = null;
    public static List<Figure2D> Figures { get { return figures; } }

    public static void AddFigure(Figure2D obj) {
        if (figures == null) {
            figures = new List<Figure2D>();
        }
        figures.Add(obj);
        AddToCommonList(obj);
    }

    public static void RemoveFigure(Figure2D obj) {
        if (figures == null || obj == null) {
            return;
        }
        figures.Remove(obj);
        RemoveFromCommonList(obj);
        MonoBehaviour.Destroy(obj.gameObject);
    }

    private static List<LabelControl> labels = null;
    public static List<LabelControl> Labels { get { return labels; } }

    public static void AddLabel(LabelControl obj) {
        if (labels == null) {
            labels = new List<LabelControl>();
        }
        labels.Add(obj);
        AddToCommonList(obj);
    }

    public static void RemoveLabel(LabelControl obj) {
        if (labels == null || obj == null) {
            return;
        }
        labels.Remove(obj);
        RemoveFromCommonList(obj);
        MonoBehaviour.Destroy(obj.gameObject);
    }

    private static List<DrawedTable> tables = null;
    public static List<DrawedTable> Tables { get { return tables; } }
    public static void AddTable(DrawedTable obj) {
        if (tables == null) {
            tables = new List<DrawedTable>();
        }
        tables.Add(obj);
        AddToCommonList(obj);
    }

    public static void RemoveTable(DrawedTable obj) {
        if (tables == null || obj == null) {
            return;
        }
        tables.Remove(obj);
        RemoveFromCommonList(obj);
        MonoBehaviour.Destroy(obj.gameObject);
    }
}
