/*
 * Drives the floor-selection window of a project and the floor operations behind it. Awake stores
 * the one instance in `handler`, which the static members go through. OnEnable subscribes to
 * project events, and those events rebuild, recolor or enable the cloned floor buttons. Adding or
 * copying a floor can first save the project and ask the server, then record add-and-switch as one
 * undo entry. Copies are made by turning a floor into an FSFloor snapshot and rebuilding it on the
 * target floor, then matching rooms by point mask to carry room settings over. State shared across
 * calls includes `floorsObjs`, `floorButtons`, `ShowingWholeProject` and
 * `HiddenControlPanel.exportFullHouse`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class FloorsManager : MonoBehaviour, IScreenAreaWindow
{
    /// <summary>
    /// Set in Awake and used by every static entry point to reach instance state, so the most
    /// recent Awake decides which instance the static calls use.
    /// </summary>
    public static FloorsManager handler;
    /// <summary>
    /// Template cloned once per floor by AddFloorToggle, with each clone placed under the
    /// template's own parent. If it is unset, RebuildMenu logs a warning and creates no floor
    /// buttons.
    /// </summary>
    public GameObject flObj;
    /// <summary>
    /// Template for the left-panel floor list built by ShowFloorList. It is separate from flObj,
    /// which feeds the floors window.
    /// </summary>
    public GameObject floorButtonPrefab;
    public GameObject allHouse;
    public GameObject floorsScroll;
    public CanvasGroup listButtonCG;
    public ToggleGroup flTG;
    public Toggle catalogToggle;
    public Toggle allHouseToggle;
    /// <summary>
    /// Set to true by ShowAllHouse and back to false when StartSwitchToFloor picks a single floor.
    /// </summary>
    public static bool ShowingWholeProject = false;
    /// <summary>
    /// Maps each left-panel toggle to the id of the floor it selects. ShowFloorList replaces the
    /// whole map, and ShowFloor reads it.
    /// </summary>
    private Dictionary<Toggle, int> floorButtons = new Dictionary<Toggle, int>();

    /// <summary>
    /// Finds the window by walking up from the toggle group's object to an ancestor named "Floors".
    /// It returns null when no instance has registered.
    /// </summary>
    public static GameObject FloorsWindow
    {
        get 
        {
            if (handler == null)
                return null;
            return CUtility.GetParentByName(handler.flTG.gameObject, "Floors");
        }
    }

    /// <summary>
    /// True only while the current project's 3D builder reports a build in progress. It is false
    /// when there is no handler, flat or project.
    /// </summary>
    public static bool In3DBuildProgress
    {
        get
        {
            if (handler == null || handler.currentFlat?.MyProject == null)
                return false;

            return handler.currentFlat.MyProject.Flat3DBuilder.BuildInProgress;
        }
    }

    /// <summary>
    /// Ceiling taken from the current store tariff. With a limit of 3 and 3 existing floors,
    /// AddFloor and StartCopyFloor both refuse and show the limit hint.
    /// </summary>
    public static int MaxFloorCountLimit
    {
        get
        {
            return StoreManager.Tariff.MaxFloorsCount;
        }
    }

    public static void Reset()
    { 
    }

    /// <summary>
    /// Registering with the right-area controller lets ShowFloorsMenu hide the other registered
    /// windows. allowSwitchOff lets the floor toggle group have no toggle on.
    /// </summary>
    void Awake()
    {
        UITMain.RightScreenAreaController.RegistryWindow(this);

        handler = this;        
        flTG.allowSwitchOff = true;        
	}

    /// <summary>
    /// Null until OnEnable has created the subscriber, so the members that read it return early or
    /// fail before the first enable.
    /// </summary>
    private Flat currentFlat
    {
        get
        {
            return flatSubscriber?.CurrentFlat;
        }
    }

    /// <summary>
    /// The subscriber is created once and reused across enable and disable cycles.
    /// </summary>
    void OnEnable()
    {        
        if (flatSubscriber == null)
        {
            flatSubscriber = new ProjectEventsSubscriber(
                OnCurrentProjectChange,
                OnCurrentFoorChange,
                OnFlatChange,
                null,
                null,
                OnProjectViewModeChange);
        }
        flatSubscriber.Subscribe(true);

        ActiveWindowController controller = FloorsWindow.GetComponent<ActiveWindowController>();
        if (controller != null)
        {
            // Runtime listeners are cleared before one is added, so repeated enabling leaves a
            // single runtime hide listener on the close button.
            controller.closeButton.onClick.RemoveAllListeners();
            controller.closeButton.onClick.AddListener(delegate { HideFloorsMenu(); });
        }
    }

    void OnDisable()
    {
        // Pairs with the Subscribe call in OnEnable, so a disabled manager gets no project events.
        // The subscriber is kept for the next enable.
        flatSubscriber?.Unsubscribe();
    }

    private ProjectEventsSubscriber flatSubscriber;
    /// <summary>
    /// Controllers of the cloned floor buttons in creation order. The list is null until the first
    /// RebuildMenu and is recreated on every rebuild.
    /// </summary>
    private List<FloorController> floorsObjs;

    void OnCurrentProjectChange(Project project)
    {
        // A null project clears the buttons and builds none, because RebuildMenu returns on a null
        // flat.
        RebuildMenu(project?.Flat);
    }

    void OnFlatChange()
    {
        RebuildMenu(currentFlat);
    }

    /// <summary>
    /// Recolors the existing buttons instead of rebuilding them. It needs floorsObjs to have been
    /// built by RebuildMenu.
    /// </summary>
    void OnCurrentFoorChange(Floor floor)
    {
        foreach (FloorController fc in floorsObjs)
        {
            fc.ChooseToggleColor();
        }
    }

    void OnProjectViewModeChange(ProjectViewMode mode)
    {
        // Only the 2D and pre-3D modes change the "All house" toggle. Other modes leave it as it
        // is.
        switch(mode)
        {
            case ProjectViewMode.In2D:
                {
                    OnGoTo2D();
                    break;
                }
            case ProjectViewMode.InPre3D:
                {
                    OnGoTo3D();
                    break;
                }
        }
    }

    public void InitByCurrentFlat()
    {
    }

    /// <summary>
    /// The old clones are destroyed first, so every early return below leaves an empty menu.
    /// Holding Space during a rebuild returns straight after clearing.
    /// </summary>
    private void RebuildMenu(Flat flat)
    {
        ClearFloorObjs();
        if (Input.GetKey(KeyCode.Space))
            return;

        floorsObjs = new List<FloorController>();
        gameObject.SetActive(true);
        // The "All house" toggle can be used only in 3D. This matches OnGoTo2D and OnGoTo3D.
        allHouseToggle.interactable = URGui.in3D;
        // The "All house" toggle carries its own FloorController, which is given this manager
        // again on every rebuild.
        FloorController floorHouse = allHouseToggle.GetComponent<FloorController>();
        if (floorHouse != null)
        {
            floorHouse.SetFloorsManager(this);
        }
        if (flat == null)
            return;
        if (flObj == null)
        {
            Debug.LogWarning("Floor button object is not set!");
            return;
        }

        if((flat != null)&&(flat.floors != null))
        {
            // Floors are walked from the last index to the first, and each clone is added as the
            // parent's last child. With floors 0, 1 and 2, the buttons appear in the order 2, 1,
            // 0, so the top floor is listed first.
            for (int i = flat.floors.Count - 1; i >= 0; i--)
            {
                if (flat.floors[i] != null)
                {
                    AddFloorToggle(flat.floors[i]);
                }
            }
        }
    }

    private FloorController AddFloorToggle(Floor floor)
    {
        // Clones are made from the handler's template. Passing the toggle group to Init puts every
        // floor button into the same mutually exclusive group.
        GameObject go = Instantiate(handler.flObj, handler.flObj.transform.parent);
        go.SetActive(true);
        // The `true` argument lets this find a FloorController on an inactive child.
        FloorController fc = go.GetComponentInChildren<FloorController>(true);
        fc.Init(handler, floor, handler.flTG);
        floorsObjs.Add(fc);
        return fc;
    }

    //деактивация кнопки «Весь дом», если был сделан переход из режима 3D в режим 2D
    private void OnGoTo3D()
    {
        allHouseToggle.interactable = true;
    }

    /// <summary>
    /// Disables "All house" in 2D, consistent with RebuildMenu, which enables it only when
    /// URGui.in3D is set.
    /// </summary>
    private void OnGoTo2D()
    {
        allHouseToggle.interactable = false;
    }

    public static void HideFloorsMenu()
    {
        // The window is deactivated only when it is currently active.
        if(FloorsWindow.activeSelf)
            FloorsWindow.SetActive(false);
    }

    /// <summary>
    /// Satisfies the screen-area window contract by hiding the floors window.
    /// </summary>
    public void HideWindow()
    {
        HideFloorsMenu();
    }

    public static void ShowFloorsMenu()
    {
        // Other registered windows are hidden first. The window is then activated and its buttons
        // are rebuilt from the current flat.
        UITMain.RightScreenAreaController.HideAllEcept(handler);
        
        FloorsWindow.SetActive(true);        
        if (handler != null)
            handler.RebuildMenu(handler.currentFlat);
    }

    /// <summary>
    /// Entries that are already destroyed are skipped, because Unity's null check is true for
    /// destroyed objects. Destroy takes effect at the end of the frame, so the clones stay in the
    /// hierarchy until then, while the list is cleared at once.
    /// </summary>
    private void ClearFloorObjs()
    {
        if (floorsObjs == null)
            return;

        for (int i = 0; i < floorsObjs.Count; i++)
        {
            if (floorsObjs[i] == null || floorsObjs[i].gameObject == null)
                continue;
            Destroy(floorsObjs[i].gameObject);
        }

        floorsObjs.Clear();
    }

    #region Current floor

    public static Floor GetFloor(int id)
    {
        // Looks up the floor only inside the current flat. It returns null when no handler or flat
        // exists.
        if (handler == null || handler.currentFlat == null)
            return null;
        return handler.currentFlat.GetFloor(id);
    }

    public void AddFloorLocal()
    {
        // The id is allocated before the server check, so the same id is sent in floorsOrder and
        // later used to create the floor.
        int newFloorId = Floor.AllocateID;

        StartCoroutine(CheckForAddFloor(newFloorId, delegate { DoAddFloor(newFloorId); }));
    }

    /// <summary>
    /// If the tariff is not initialized, accessAction runs at once with no server call. Otherwise
    /// the project is optionally saved, and the server is asked to accept the new floor order.
    /// accessAction runs only when the response has success=true. A false or missing flag, or a
    /// request error, shows the floor-limit hint instead.
    /// </summary>
    public static IEnumerator CheckForAddFloor(int newFloorId, Action accessAction, bool saveNow = true)
    {
        if (handler == null || handler.currentFlat == null)
            yield break;
        if (StoreManager.Tariff.Inited)
        {
            if (saveNow)
            {
                //перед запросом на сервер сохраняем тек проект
                UGlobalParameters.Busy = true;
                // The outcome of the save is read from LastSaveProjectStatus. A canceled save, an
                // error or a license error stops the flow and clears Busy before leaving.
                yield return handler.currentFlat.MyProject.SaveNow();
                if (handler.currentFlat.MyProject.LastSaveProjectStatus is SaveProjectStatus.Canceled or SaveProjectStatus.Error or SaveProjectStatus.ErrorLicense)
                {
                    UITHintManager.ShowHintFromTranslation("Error then add floor");
                    UGlobalParameters.Busy = false;
                    yield break;
                }
            }

            // Appends the new id to the current order. For example, an order of "3,5" with new id
            // 8 becomes "3,5,8".
            string floorsOrder = string.Format("{0},{1}", handler.currentFlat.FloorsOrder, newFloorId);
            Dictionary<string, object> param = new Dictionary<string, object>() { { "id", UGlobalParameters.ProjectId }, { "floorsOrder", floorsOrder } };
            yield return WWWHelper.WWWPop("/projects/addfloor", param, delegate (string resp) {
                // A response without a "success" key counts as false.
                if((bool)CUtility.TryGetValue(resp, "success", false))
                {
                    accessAction?.Invoke();
                }
                else
                {
                    UITHintManager.ShowHintFromTranslation("floors_count_limit");
                }
            }, delegate (string error) {
                UITHintManager.ShowHintFromTranslation("floors_count_limit");
            }, false, true, false);
            // Busy is cleared after the request finishes, whichever callback ran.
            UGlobalParameters.Busy = false;
        }
        else
        {
            accessAction?.Invoke();
        }
    }

    /// <summary>
    /// The old current-floor id is read before AddFloor switches floors. If AddFloor returns null
    /// at the floor limit, no undo entry is recorded. Add and switch go into one URList, so one
    /// undo step reverses both.
    /// </summary>
    private void DoAddFloor(int newId)
    {
        List<ICommand> commands = new List<ICommand>(0);
        int oldFloorId = currentFlat.currentFloor.id;
        Floor newFloor = AddFloor(newId);
        if (newFloor == null)
            return;
        commands.Add(new FloorAdd(newFloor.id));
        commands.Add(new FloorSwitch(oldFloorId, newId));
        UndoRedo.InsertIntoUndoRedo(new URList(commands));
        // When the project is in 3D, the 3D scene is rebuilt in the background to include the new
        // floor.
        if (currentFlat.MyProject.In3D)
            CommonHelper.RunCoroutine(currentFlat.MyProject.Flat3DBuilder.Build3D());
    }

    /// <summary>
    /// Passes an empty name, so the private overload generates the default name.
    /// </summary>
    public static Floor AddFloor(int _id, bool switchTo = true)
    {
        if (handler == null)
            return null;
        return handler.AddFloor(_id, switchTo, string.Empty);
    }

    /// <summary>
    /// The limit check runs before anything changes. When switching, the old current floor is
    /// hidden first. A floor created without switching is hidden, so only the current floor stays
    /// visible.
    /// </summary>
    private Floor AddFloor(int _id, bool switchTo, string _name)
    {

        if (currentFlat.floors.Count >= MaxFloorCountLimit)
        {
            UITHintManager.ShowHintFromTranslation("floors_count_limit");
            return null;
        }

        if (switchTo)
            currentFlat.currentFloor.Hide(true);

        // Uses the count before the floor is added. With 2 existing floors, the name is the
        // translated default word followed by " 3".
        if (string.IsNullOrEmpty(_name))
            _name = LanguageManager.GetTranslateWord("def.floor.name") + " " + (currentFlat.floors.Count + 1);

        Floor floor = new Floor(_name, _id);
        currentFlat.AddFloor(floor);
        floor.CreateRoots();
        floor.CreateSubstrate(new FSSubstrate());
        if (!switchTo)
        {
            floor.Hide(true);
        }
        else
        {
            // The current floor is assigned before the switch event is raised, so handlers of that
            // event see the new floor as current.
            currentFlat.currentFloor = floor;
            currentFlat.CallOnSwitchFloor(floor);
        }

        return floor;
    }

    /// <summary>
    /// The undo entry goes from the flat's current floor to the chosen one and is recorded before
    /// the switch coroutine starts. Choosing a single floor ends the whole-project view flag.
    /// </summary>
    public void StartSwitchToFloor(FloorController _floorC)
    {
        if (_floorC == null || _floorC.myFloor == null)
        {
            return;
        }
        ShowingWholeProject = false;
        UndoRedo.InsertIntoUndoRedo(new FloorSwitch(_floorC.myFloor.myFlat.currentFloor.id, _floorC.myFloor.id));
        StartCoroutine(_floorC.myFloor.myFlat.SwitchToFloor(_floorC.myFloor));        
    }

    private static void CallOnShowWholeProject()
    {
        OnShowWholeProject?.Invoke();
    }
    /// <summary>
    /// Raised by ShowAllHouse only when the top floor is already current.
    /// </summary>
    public static Action OnShowWholeProject;

    public static IEnumerator SwitchToFloor(int _floorID)
    {
        if (handler == null)
            yield break;

        // Searches from the top floor down and switches to the first floor with a matching id. If
        // no id matches, nothing happens.
        for (int i = handler.currentFlat.floors.Count - 1; i >= 0; i--)
        {
            if (handler.currentFlat.floors[i] != null && handler.currentFlat.floors[i].id == _floorID)
            {
                yield return handler.currentFlat.SwitchToFloor(handler.currentFlat.floors[i]);
                break;
            }
        }
    }

    //функция переключения этажа на следующий или предыдущий
    public static void SwitchToNextFloor(int dir, Action onDone = null)
    {
        // Needs at least two floors. `dir` is added to the current floor index, so +1 asks for the
        // next index and -1 for the previous one. onDone runs after the switch coroutine.
        if (handler == null || handler.currentFlat == null || handler.currentFlat.floors == null ||
            handler.currentFlat.floors.Count <= 1)
            return;
        CommonHelper.RunCoroutine(handler.currentFlat.SwitchToFloor(handler.currentFlat.floors[TriangulatorD.GetCircleIndex(handler.currentFlat.currentFloorIndex + dir, handler.currentFlat.floors.Count)]), onDone);
    }

    #endregion Current floor

    #region Destroy floor

    /// <summary>
    /// Does anything only in 3D, where every floor is shown together with its roofs. In 2D the call
    /// has no effect.
    /// </summary>
    public static void ShowAllFloors(Flat flat)
    {
        if (URGui.in3D)
        {
            for (int i = 0; i < flat.floors.Count; i++)
            {
                flat.floors[i].Hide(true, false, true);
                flat.floors[i].ShowRoofs(true);
            }
        }
    }

    /// <summary>
    /// The floor is removed from the flat before its button is removed. The broadcast then lets
    /// every remaining sibling button recolor, and DontRequireReceiver keeps objects without that
    /// method from raising errors.
    /// </summary>
    public void DestroyFloor(FloorController _fc)
    {
        DestroyFloor(_fc.myFloor);
        floorsObjs.Remove(_fc);
        Destroy(_fc.gameObject);
        handler.flObj.transform.parent.BroadcastMessage("ChooseToggleColor", SendMessageOptions.DontRequireReceiver);
    }
    /// <summary>
    /// Removes the floor data first and then the first button whose floor has this id.
    /// </summary>
    public static void DestroyFloor(int floorId)
    {
        if (handler == null)
            return;
        handler.currentFlat.DestroyFloor(handler.currentFlat.GetFloor(floorId));

        if (handler.floorsObjs == null)
            return;
        foreach (FloorController fc in handler.floorsObjs)
        {
            if (fc.myFloor.id == floorId)
            {
                handler.floorsObjs.Remove(fc);
                Destroy(fc.gameObject);
                // The break is required, because the list was just changed inside its own foreach,
                // and continuing the enumeration would throw.
                break;
            }
        }
    }
    /// <summary>
    /// The callback receives true whenever any response arrives and false only on a request error.
    /// The response body is not inspected. The order sent is whatever GetFloorsOrder returns for
    /// this floor id.
    /// </summary>
    public static IEnumerator RequestForDeleteFloor(int floorId, Action<bool> allowCallback)
    {
        if (handler == null)
            yield break;
        Dictionary<string, object> param = new Dictionary<string, object>() { { "id", UGlobalParameters.ProjectId }, { "floorIndex", floorId.ToString() }, { "floorsOrder", handler.currentFlat.GetFloorsOrder(floorId) } };
        yield return WWWHelper.WWWPop("/projects/deletefloor", param, delegate (string resp) {
            allowCallback?.Invoke(true);
        }, delegate (string err) {
            allowCallback?.Invoke(false);
        }, false, true, false);
    }
    /// <summary>
    /// A null floor is ignored. Otherwise the removal goes through the floor's own flat.
    /// </summary>
    private void DestroyFloor(Floor floor)
    {
        if (floor == null)
            return;
        floor.myFlat.DestroyFloor(floor);
    }

    #endregion Destroy floor

    #region Copy floor

    public void StartCopyFloor(FloorController _fc)
    {
        // The limit is checked locally before the server request, so a copy beyond the limit never
        // reaches the server.
        if (currentFlat.floors.Count >= MaxFloorCountLimit)
        {
            UITHintManager.ShowHintFromTranslation("floors_count_limit");
            return;
        }

        int newFloorId = Floor.AllocateID;

        StartCoroutine(CheckForAddFloor(newFloorId, delegate { DoDuplicateFloor(_fc, newFloorId); }));
    }
    //копирует все рум на указанный этаж, координаты блока остаются прежними
    private static IEnumerator CopyFloorTo(Floor srcFloor, Floor destFloor, Dictionary<int, SimplePoint> pointsLincs, Vector3 shift, bool callOnFloorChange = true)
    {
        // Turns the source into an FSFloor snapshot first, so the copy is built from serialized
        // data rather than from the live objects.
        yield return CopyFloorTo(FloorToFSFloor(srcFloor), destFloor, pointsLincs, shift, callOnFloorChange);
    }
    public static IEnumerator CopyFloorTo(FSFloor srcFloor, Floor destFloor, Dictionary<int, SimplePoint> pointsLincs, Vector3 shift, bool callOnFloorChange = true) {
        // A fresh object id and the positional shift are applied to all ids in the snapshot before
        // it is added to the destination floor.
        int stubId = POPObject.AllocateId;
        srcFloor.AddShiftToAllIds(stubId, shift);
        yield return destFloor.myFlat.MyProject.Flat2DBuilder.AddFsFloor2Floor(destFloor, srcFloor, callOnFloorChange: callOnFloorChange);
        // Every point of the destination floor is added to pointsLincs under its id, not just the
        // copied ones. Callers pass an empty map, because Dictionary.Add throws on a duplicate
        // key.
        if (srcFloor.points != null && pointsLincs != null)
        {
            foreach (SimplePoint p in destFloor.points)
                pointsLincs.Add(p.id, p);
        }
    }

    /// <summary>
    /// With onlySelected, the snapshot keeps points attached to a selected wall, selected walls and
    /// rooms whose walls are all selected. With onlyConstructiv, it stops after points, walls and
    /// rooms. A missing substrate becomes an empty FSSubstrate.
    /// </summary>
    public static FSFloor FloorToFSFloor(Floor currentFloor, bool onlySelected = false, bool onlyConstructiv = false)
    {
        FSFloor result = new FSFloor();
        result.id = currentFloor.id;
        result.name = currentFloor.name;
        result.options = currentFloor.options;
        result.startWalkPosition = currentFloor.startWalkPosition;
        result.startWalkRotation = currentFloor.startWalkRotation;
        result.walkLitePoints = currentFloor.walkLitePoints;
        result.substrate = (currentFloor.substrate != null) ? currentFloor.substrate.SerializeToFS() : new FSSubstrate();
        result.height = currentFloor.Height;
        if (currentFloor.points != null)
        {
            result.points = new List<FSPoint>();
            if (!onlySelected)
            {
                // In full mode every non-null point is kept along with its height. The
                // selected-only branch below does not set height.
                for (int i = 0; i < currentFloor.points.Count; i++)
                {
                    if (currentFloor.points[i] == null)
                        continue;
                    FSPoint fsp = new FSPoint();
                    fsp.Position = currentFloor.points[i].transform.localPosition;
                    fsp.size = currentFloor.points[i].size;
                    fsp.id = currentFloor.points[i].id;
                    fsp.height = currentFloor.points[i].height;
                    result.points.Add(fsp);
                }
            }
            else
            {
                for (int i = 0; i < currentFloor.points.Count; i++)
                {
                    bool isSelect = false;
                    // A point is kept when at least one attached wall is selected.
                    for (int j = 0; j < currentFloor.points[i].walls.Count; j++)
                    {
                        if (currentFloor.points[i].walls[j].msSelected)
                        {
                            isSelect = true;
                            break;
                        }
                    }
                    if (isSelect && currentFloor.points[i] != null)
                    {
                        FSPoint fsp = new FSPoint();
                        fsp.Position = currentFloor.points[i].transform.localPosition;
                        fsp.size = currentFloor.points[i].size;
                        fsp.id = currentFloor.points[i].id;
                        result.points.Add(fsp);
                    }
                }
            }
        }
        if (currentFloor.walls != null)
        {
            result.walls = new List<FSWall>();
            for (int i = 0; i < currentFloor.walls.Count; i++)
            {
                // Walls without both end points are skipped in both modes.
                if (currentFloor.walls[i].pointStart == null || currentFloor.walls[i].pointEnd == null)
                    continue;
                if (!onlySelected || currentFloor.walls[i].msSelected)
                {
                    FSWall fsw = currentFloor.walls[i].SerealizeToFS();
                    result.walls.Add(fsw);
                }
            }
        }
        if (currentFloor.rooms != null)
        {
            result.rooms = new List<FSRoom>();
            int Iterator = 0;
            if (!onlySelected)
            {
                for (int i = 0; i < currentFloor.rooms.Count; i++)
                {
                    result.rooms.Add(currentFloor.rooms[i].SerializeToFS());
                    Iterator++;
                }
            }
            else
            {
                for (int i = 0; i < currentFloor.rooms.Count; i++)
                {
                    // A room is kept only if every wall is selected. A room with no walls passes,
                    // because isSelect starts as true.
                    bool isSelect = true;
                    List<UFWallsPlan> walls = currentFloor.rooms[i].walls;
                    for (int j = 0; j < walls.Count; j++)
                    {
                        if (!walls[j].msSelected)
                        {
                            isSelect = false;
                            break;
                        }
                    }
                    if (isSelect)
                    {
                        result.rooms.Add(currentFloor.rooms[i].SerializeToFS());
                        Iterator++;
                    }
                }
            }
        }

        // In constructive-only mode, furniture, lights and the other lists below stay unset in the
        // result.
        if (onlyConstructiv)
            return result;

        if (currentFloor.furnitures != null)
        {
            result.furnitures = new List<FSFurniture>();
            for (int i = 0; i < currentFloor.furnitures.Count; i++)
            {
                FurnitureControl fc = currentFloor.furnitures[i];
                if (fc == null || fc.transform == null)
                    continue;
                // Furniture, light sources, labels, polylines and tables respect onlySelected.
                // Groups, contours, roofs, sizes, dimension lines, notes, figures, chains and wall
                // plans are always taken whole.
                if (!onlySelected || fc.msSelected)
                {
                    FSFurniture fsf = fc.SerializeToFS();
                    result.furnitures.Add(fsf);
                }
            }
        }

        if (currentFloor.lightSources != null)
        {
            result.lightSources = new List<FSLightSource>();
            for (int i = 0; i < currentFloor.lightSources.Count; i++)
            {
                LightSourceControl fc = currentFloor.lightSources[i];
                if (fc == null || fc.transform == null)
                    continue;
                if (!onlySelected || fc.msSelected)
                {
                    FSLightSource fsf = fc.SerializeToFS();
                    result.lightSources.Add(fsf);
                }
            }
        }
        if (currentFloor.groups != null)
        {
            result.groups = new List<FSGroup>();
            for (int i = 0; i < currentFloor.groups.Count; i++)
            {
                result.groups.Add(currentFloor.groups[i].SerializeToFS());
            }
        }

        if (currentFloor.labels != null)
        {
            result.labels = new List<FSLabel>();
            for (int i = 0; i < currentFloor.labels.Count; i++)
            {
                if (!onlySelected || currentFloor.labels[i].msSelected)
                    result.labels.Add(currentFloor.labels[i].SerializeToFS());
            }
        }

        if (currentFloor.contours != null)
        {
            result.contours = new List<FSContourElement>();
            for (int i = 0; i < currentFloor.contours.Count; i++)
            {
                if (currentFloor.contours[i] != null)
                    result.contours.Add(currentFloor.contours[i].SerializeToFS());
            }
        }

        if (currentFloor.advcontours != null)
        {
            result.advContours = new List<FSAdvancedContour>();
            for (int i = 0; i < currentFloor.advcontours.Count; i++)
            {
                if (currentFloor.advcontours[i] != null)
                    result.advContours.Add(currentFloor.advcontours[i].SerializeToFS());
            }
        }

        if (currentFloor.roofs != null)
        {
            result.roofs = new List<FSRoof>();
            for (int i = 0; i < currentFloor.roofs.Count; i++)
            {
                if (currentFloor.roofs[i] != null)
                    result.roofs.Add(currentFloor.roofs[i].SerializeToFS());
            }
        }
        if (currentFloor.sSizes != null)
        {
            result.sizes = new List<FSSSize>();
            for (int i = 0; i < currentFloor.sSizes.Count; i++)
            {
                if (currentFloor.sSizes[i] == null)
                    continue;
                // The size lot is created once, and only if the floor has at least one non-null
                // size and a lot.
                if (result.sSizeLot == null && currentFloor.sSizelot != null)
                {
                    result.sSizeLot = new FSLot(currentFloor.sSizelot.id);
                }
                result.sizes.Add(currentFloor.sSizes[i].SerializeToFS());
            }
        }

        if (currentFloor.polyLines != null)
        {
            result.polyLines = new List<FSPolyLine>();
            for (int i = 0; i < currentFloor.polyLines.Count; i++)
            {
                if (!onlySelected || currentFloor.polyLines[i].msSelected)
                    result.polyLines.Add(currentFloor.polyLines[i].SerializeToFS());
            }
        }

        if (currentFloor.dimensionLines != null)
        {
            result.dimensionLines = new List<FSDimensionLine>();
            for (int i = 0; i < currentFloor.dimensionLines.Count; i++)
            {
                result.dimensionLines.Add(currentFloor.dimensionLines[i].SerializeToFS());
            }
        }

        if (currentFloor.noteObjects != null)
        {
            result.noteObjects = new List<FSNoteObject>();
            for (int i = 0; i < currentFloor.noteObjects.Count; i++)
            {
                result.noteObjects.Add(currentFloor.noteObjects[i].SerializeToFS());
            }
        }

        if (currentFloor.figures != null)
        {
            result.figures = new List<FSFigure2D>();
            for (int i = 0; i < currentFloor.figures.Count; i++)
            {
                result.figures.Add(currentFloor.figures[i].SerializeToFS());
            }
        }

        if (currentFloor.polygonalChains != null)
        {
            result.polygonalChains = new List<FSPolygonalChain>();
            for (int i = 0; i < currentFloor.polygonalChains.Count; i++)
            {
                result.polygonalChains.Add(currentFloor.polygonalChains[i].SerializeToFS());
            }
        }

        if (currentFloor.tables != null)
        {
            result.tables = new List<FSDrawedTable>();
            for (int i = 0; i < currentFloor.tables.Count; i++)
            {
                if (!onlySelected || currentFloor.tables[i].msSelected)
                result.tables.Add(currentFloor.tables[i].SerializeToFS());
            }
        }

        if (currentFloor.wallsPlans != null)
        {
            result.wallsPlans = new List<FSWallsPlans>();
            for (int i = 0; i < currentFloor.wallsPlans.Count; i++)
            {
                // Wall plans are added through their own Clone method rather than SerializeToFS.
                result.wallsPlans.Add(currentFloor.wallsPlans[i].Clone());
            }
        }

        return result;
    }

    /// <summary>
    /// StartCoroutine runs DuplicateFloor up to its first yield, and AddFloor runs before that
    /// yield, so the new floor already exists when the undo list is recorded. The copy itself then
    /// finishes over later frames. FloorAdd also carries the source floor id.
    /// </summary>
    void DoDuplicateFloor(FloorController _fc, int newId)
    {
        List<ICommand> commands = new List<ICommand>();
        int oldFloorId = currentFlat.currentFloor.id;
        commands.Add(new FloorAdd(newId, _fc.myFloor.id));
        StartCoroutine(DuplicateFloor(newId, _fc.myFloor, 1, true));
        commands.Add(new FloorSwitch(oldFloorId, newId));
        UndoRedo.InsertIntoUndoRedo(new URList(commands));
    }

    /// <summary>
    /// Each pass creates a floor, copies the source into it, rebuilds it, and then carries each
    /// source room's parameters, colors and, in 3D, materials to the cloned room with the same
    /// point mask. All passes use the same _id. The last button in floorsObjs receives UpdateValues
    /// at the end.
    /// </summary>
    public static IEnumerator DuplicateFloor(int _id, Floor floor, int count, bool switchTo)
    {
        if (handler == null)
        {
            yield break;
        }
        UGlobalParameters.Busy = true;
        for (int i = 0; i < count; i++)
        {
            Dictionary<int, SimplePoint> pointsLincs = new Dictionary<int, SimplePoint>();
            // Busy is off while AddFloor runs and back on for the copy and rebuild steps.
            UGlobalParameters.Busy = false;
            Floor newFloor = handler.AddFloor(_id, switchTo, string.Empty);
            newFloor.Height = floor.Height;
            UGlobalParameters.Busy = true;
            yield return CopyFloorTo(floor, newFloor, pointsLincs, Vector3.zero, false);
            yield return newFloor.ReBuildCommonFloorIE(null, false);

            if (floor != null && floor.rooms != null)
            {
                foreach (Room oldRoom in floor.rooms)
                {
                    List<SimplePoint> points = new List<SimplePoint>();
                    foreach (SimplePoint p in oldRoom.points)
                    {
                        // Points missing from the link map are dropped, so the mask is built only
                        // from points that exist on the new floor.
                        if (pointsLincs.ContainsKey(p.id))
                            points.Add(pointsLincs[p.id]);
                    }
                    // The mask is built from the new floor's linked points, so it matches the
                    // cloned room that has the same outline.
                    string roomSMask = Room.GetSMaskByPoints(points);
                    foreach (Room cloneRoom in newFloor.rooms)
                    {
                        if (cloneRoom.roomSMask == roomSMask)
                        {
                            // When the source room is inactive, matching stops for that room and
                            // its settings are not copied.
                            if (!oldRoom.gameObject.activeSelf)
                                break;
                            cloneRoom.GetParamsOfRoom(oldRoom);
                            cloneRoom.Apply2dColor();
                            yield return cloneRoom.SetupColors(oldRoom.GetColors());
                            // In 2D only the parameters and colors are carried over. The materials
                            // step runs only in 3D.
                            if (!URGui.in3D)
                                break;
                            yield return cloneRoom.SetupMatsTo(cloneRoom.floorGO, false);
                            break;
                        }
                    }
                }
            }
            newFloor.CallOnFloorChange();
        }

        if (floor.myFlat.MyProject.In3D)
        {
            UGlobalParameters.Busy = true;
            // The 3D rebuild runs in the background, and its completion callback clears Busy
            // again.
            CommonHelper.RunCoroutine(floor.myFlat.MyProject.Rebuild3D(), () => { UGlobalParameters.Busy = false; });
        }
        handler.floorsObjs[handler.floorsObjs.Count - 1].SendMessage("UpdateValues", SendMessageOptions.DontRequireReceiver);
        UGlobalParameters.Busy = false;
    }

    /// <summary>
    /// Adds a snapshot to the current floor and places it beside that floor's contents, then
    /// reapplies each room's saved settings to the matching rebuilt room.
    /// </summary>
    public static IEnumerator CreateCopyNear(FSFloor fsFloor)
    {
        if (handler == null)
        {
            yield break;
        }
        Floor floor = handler.currentFlat.currentFloor;
        Bounds bc = CameraControl.GetBoundsOfCurrentFloor(useLimits:true);
        Bounds br = fsFloor.GetBounds();
        // The shift moves the snapshot's center onto the current bounds' center, then right and
        // forward by both half-sizes plus 2. For current bounds centered at (0,0,0) with size x10,
        // z6 and a snapshot centered at (5,0,5) with size x4, z4, the shift is (-5+9, 0, -5+7) =
        // (4,0,2). That leaves a gap of 2 on both x and z.
        Vector3 shift = bc.center - br.center + Vector3.right * (bc.size.x * 0.5f + br.size.x * 0.5f + 2f) +
            Vector3.forward * (bc.size.z * 0.5f + br.size.z * 0.5f + 2f);
        // y is zeroed, so the copy stays at the floor's own level.
        shift.y = 0;
        Dictionary<int, SimplePoint> pointsLincs = new Dictionary<int, SimplePoint>();
        yield return CopyFloorTo(fsFloor, floor, pointsLincs, shift);
        yield return floor.ReBuildCommonFloorIE(null, false);

        List<Room> newRooms = new List<Room>();
        // A snapshot of the rooms taken after the rebuild is iterated, so rooms added to
        // floor.rooms later in the loop are not visited.
        newRooms.AddRange(floor.rooms);
        if (floor != null && floor.rooms != null)
        {
            foreach (FSRoom fsRoom in fsFloor.rooms)
            {
                List<SimplePoint> points = new List<SimplePoint>();
                for (int i = 0; i < fsRoom.pointsIds.Count; i++)
                {
                    // Every point id of the room must be in the link map, because a lookup of a
                    // missing key throws.
                    points.Add(pointsLincs[fsRoom.pointsIds[i]]);
                }
                string roomSMask = Room.GetSMaskByPoints(points);
                foreach (Room cloneRoom in newRooms)
                {
                    if (cloneRoom.roomSMask == roomSMask)
                    {
                        bool end = false;
                        // The loop yields one frame at a time until UpdateFromFS reports
                        // completion, so rooms are updated one after another.
                        cloneRoom.UpdateFromFS(fsRoom, () => { end = true; });
                        while (!end)
                            yield return null;
                        break;
                    }
                }
            }
        }
    }
    #endregion Copy floor

    #region Roofs

    //кнопка «Добавить крышу»
    public void AddRoof()
    {
        // Opens the catalog filtered to roofs.
        UITMain.CatalogController.ShowLotsByType(CatalogType.Roof);
    }
    
    #endregion Roofs

    #region Left panel

    /// <summary>
    /// The previous toggles are destroyed before the config check, so a disabled floors menu ends
    /// up with no floor toggles. The "All house" toggle mirrors exportFullHouse and is usable only
    /// in 3D.
    /// </summary>
    public void ShowFloorList()
    {
        Toggle activeTg;
        foreach (Toggle tg in floorButtons.Keys)
        {
            if (tg != null)
                Destroy(tg.gameObject);
        }

        if (!UGlobalParameters.clientConfig.showFloorsMenu)
        {
            return;
        }
        allHouse.SetActive(true);
        activeTg = allHouse.GetComponent<Toggle>();
        if (activeTg != null)
        {
            activeTg.SetValue(HiddenControlPanel.exportFullHouse);
            activeTg.interactable = URGui.in3D;
        }

        floorButtons = new Dictionary<Toggle, int>();
        // Floors are listed from the top down. The current floor's toggle is turned on unless
        // full-house export is active.
        for (int i = currentFlat.floors.Count - 1; i >= 0; i--)
        {
            if (currentFlat.floors[i] != null)
            {
                GameObject go = Instantiate(floorButtonPrefab, floorButtonPrefab.transform.parent) as GameObject;
                go.SetActive(true);
                activeTg = go.GetComponent<Toggle>();
                if (!HiddenControlPanel.exportFullHouse && activeTg != null && i == currentFlat.currentFloorIndex)
                {
                    activeTg.SetValue(true);
                }
                go.SendMessage("SetTextWithName", new KeyValuePair<string, string>("Caption", currentFlat.floors[i].name), SendMessageOptions.DontRequireReceiver);
                // The number label is the one-based index, so floor index 0 shows "1".
                go.SendMessage("SetTextWithName", new KeyValuePair<string, string>("Number", (i + 1).ToString()), SendMessageOptions.DontRequireReceiver);
                floorButtons.Add(activeTg, currentFlat.floors[i].id);
            }
        }
    }

    /// <summary>
    /// Only a toggle that turned on and is in the map records an undo entry and switches floors by
    /// id. exportFullHouse is cleared on every call, including when a toggle turns off.
    /// </summary>
    public void ShowFloor(Toggle _g)
    {
        if (_g.isOn && floorButtons.ContainsKey(_g))
        {
            UndoRedo.InsertIntoUndoRedo(new FloorSwitch(currentFlat.currentFloor.id, floorButtons[_g]));
            CommonHelper.RunCoroutine(SwitchToFloor(floorButtons[_g]), () => { });
        }
        HiddenControlPanel.exportFullHouse = false;
    }

    public void ShowAllHouse(Toggle _g)
    {
        // Reacts only when the toggle turns on, so switching it off does nothing.
        if (!_g.isOn)
            return;
        ShowAllHouse();
    }

    /// <summary>
    /// The top floor is the last entry in the list. If it is not current, the method switches there
    /// and afterwards shows its roofs and turns the "All house" toggle on. If it is already
    /// current, the method only raises OnShowWholeProject.
    /// </summary>
    public void ShowAllHouse()
    {
        ShowingWholeProject = true;
        currentFlat.currentFloor.ShowRoofs(true);
        Floor upperFloor = currentFlat.floors[currentFlat.floors.Count - 1];
        if (upperFloor.id != currentFlat.currentFloor.id)
        {
            UndoRedo.InsertIntoUndoRedo(new FloorSwitch(currentFlat.currentFloor.id, upperFloor.id));
            CommonHelper.RunCoroutine(currentFlat.SwitchToFloor(upperFloor), () => { upperFloor.ShowRoofs(true);
                if (allHouseToggle.gameObject.activeInHierarchy)
                    allHouseToggle.SetValue(true);
            });
        }
        else
        {
            CallOnShowWholeProject();
        }
        // Set at once, before any switch coroutine has finished.
        HiddenControlPanel.exportFullHouse = true;
    }
    #endregion Left panel
}
