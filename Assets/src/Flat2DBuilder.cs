/*
 * Turns a saved flat description (FSFlat) into the live Flat object. Build copies project-wide
 * settings onto the Flat, upgrades data saved under older version tags, preloads the catalog lots
 * the project uses, then creates one Floor per saved floor and fills it through AddFsFloor2Floor.
 * AddFsFloor2Floor starts the wall, furniture, label and simple-size coroutines and creates the
 * other drawing objects synchronously. It adds groups, rooms, outer-wall materials and roofs only
 * after those four coroutines finish, then rebuilds the floor. All the work runs as Unity
 * coroutines that yield between steps, so callers must drive Build with a coroutine runner and can
 * read Builded to learn whether the last run reached its end.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Holds the target Flat. Build and AddFsFloor2Floor are the public entry points, and the private
/// creators each fill one kind of object on a single Floor.
/// </summary>
public class Flat2DBuilder
{
    /// <summary>
    /// The Flat that Build and its helpers fill. It is set once by the constructor, and Build stops
    /// with an error when it is null.
    /// </summary>
    private Flat myFlat;

    public Flat2DBuilder(Flat flat)
    {
        myFlat = flat;
    }

    /// <summary>
    /// The FSFlat passed to the last Build call that got past the null checks. Build upgrades and
    /// renumbers this same object in place, so it reflects those changes.
    /// </summary>
    public FSFlat StateFromBuilded { get; private set; }

    /// <summary>
    /// False while Build runs or after it stops early. It becomes true only in Build's last step.
    /// </summary>
    public bool Builded  { get; private set; }


    #region [build iterators]

    /// <summary>
    /// The result is 4 whatever floorsCount is. Null becomes 1 and other values are clamped to the
    /// range 1 to 10000 first.
    /// </summary>
    public static int Build2DFlatProgressStepsCount(int? floorsCount = 1)
    {
        floorsCount = Mathf.Clamp(floorsCount ?? 1, 1, 10000);

        return 4;
    }

    /// <summary>
    /// Coroutine that rebuilds myFlat from fsFlat. Errors are reported through callbackError, if
    /// given, followed by yield break, so a failed run ends without an exception and leaves Builded
    /// false. substrates maps keys of the form floor_&lt;id&gt; to substrate URLs and is also
    /// stored on the Flat.
    /// </summary>
    public IEnumerator Build(FSFlat fsFlat, bool _useSettings = true, Hashtable substrates = null, System.Action<string> callbackError = null, ProgressBarController progressBarController = null)
    {
        // Reset first so that any early exit below leaves the builder marked as not built.
        SetAsBuilded(false);

        if (fsFlat == null)
        {
            callbackError?.Invoke("The fsFlat argument cannot be null.");
            yield break;
        }
        if (myFlat == null)
        {
            callbackError?.Invoke("The myFlat field value cannot be null.");
            yield break;
        }

        StateFromBuilded = fsFlat;

        progressBarController?.NextStep(LanguageManager.GetTranslateWord("preparation to build"));

        //#0 load lots used in project
        bool errorGetLots = false;
        {
            // Data saved under an older version tag is upgraded in place on fsFlat before anything
            // is read from it.
            if (fsFlat.version != FSFlat.CurrentFileVersion)
            {
                // 01.02.20 - IDs of floors were reset (converted to single integers)
                // fix for older data
                if (fsFlat.version == "new")
                {
                    if (fsFlat.floors != null)
                    {
                        // Floor ids are renumbered by list position starting at 1, and newids maps
                        // each old id to its new one so that the edited floor, cameras and tour
                        // links can be remapped. Example: floors with ids 17 and 42 become 1 and
                        // 2, and a camera on floor 42 then points at floor 2. Dictionary.Add
                        // throws if two floors share an old id.
                        var newids = new Dictionary<int, int>();
                        for (int i = 0; i < fsFlat.floors.Count; i++)
                        {
                            newids.Add(fsFlat.floors[i].id, i + 1);
                            fsFlat.floors[i].id = i + 1;
                        }
                        // An edited floor id with no match is left unchanged here. The check
                        // before the floor loop below then replaces it with the first floor's id.
                        if (newids.ContainsKey(fsFlat.editedFloorId))
                            fsFlat.editedFloorId = newids[fsFlat.editedFloorId];

                        if (fsFlat.cameras != null)
                        {
                            for (int i = 0; i < fsFlat.cameras.Count; i++)
                            {
                                // Cameras, and tour links below, whose floor id is not in the map
                                // keep their old id.
                                if (!newids.ContainsKey(fsFlat.cameras[i].floorId))
                                {
                                    continue;
                                }
                                fsFlat.cameras[i].floorId = newids[fsFlat.cameras[i].floorId];
                            }
                        }
                        if (fsFlat.tourLinks != null)
                        {
                            for (int i = 0; i < fsFlat.tourLinks.Count; i++)
                            {
                                if (!newids.ContainsKey(fsFlat.tourLinks[i].floorId))
                                {
                                    continue;
                                }
                                fsFlat.tourLinks[i].floorId = newids[fsFlat.tourLinks[i].floorId];
                            }
                        }
                    }
                    fsFlat.lastEstimateHash = string.Empty; // пересчет расчетов
                }

                // 07.2021 - обновление могло прерваться до обновления версии и файла сцены, однако обновившиеся комнаты не должны быть обновлены снова. проверяем и ставим флаг b_UseOldRoomCenterUpdateAlgorithm, если так
                if (fsFlat.version == "1.1" && fsFlat.floors != null)
                {
                    // Every non-null room on every floor gets the flag appended. Because the bool
                    // is interpolated, the appended text is
                    // ;b_UseOldRoomCenterUpdateAlgorithm:True. A null options string is turned
                    // into an empty one first.
                    foreach (var floor in fsFlat.floors)
                    {
                        if (floor?.rooms != null)
                        {
                            foreach (var room in floor.rooms)
                            {
                                if (room != null)
                                {
                                    if(string.IsNullOrEmpty(room.options))
                                        room.options = "";
                                    room.options += $";b_UseOldRoomCenterUpdateAlgorithm:{true}";
                                }
                            }
                        }
                    }
                }
            }

            Debug.LogFormat($"Try get lots used in project");
            // Waits for the catalog request covering all ids in fsFlat.UsedLots. The error
            // callback only raises a flag; the builder then reports one message and stops before
            // any value is copied onto myFlat.
            yield return LoadLotsUsedInProject(fsFlat.UsedLots, err => { errorGetLots = true; });
            if (errorGetLots)
            {
                callbackError?.Invoke("Error loading lots from the server.");
                yield break;
            }
        }

        // Project-wide settings are copied from the saved data onto the Flat before any floor is
        // created.
        myFlat.sliceColor = fsFlat.sliceColor;
        myFlat.sliceLot = fsFlat.sliceLot;
        myFlat.snaps = fsFlat.settings.snaps;
        myFlat.northDir = fsFlat.northDir;

        myFlat.sunRot = fsFlat.sunRot;
        myFlat.sunIntensity = fsFlat.sunIntensity;
        myFlat.hEnv = fsFlat.hEnv;
        myFlat.dateInfo = fsFlat.dateInfo;
        
        myFlat.camHeightinWalk = fsFlat.camHeightinWalk;

        // When the saved flat carries no widget settings, the profile setting named
        // userWidgetSettings is used instead. If that setting is of another type, the as-cast
        // yields null.
        myFlat.wSettings = fsFlat.wSettings ?? ProfileManager.GetSettingByName("userWidgetSettings", typeof(FSWidgetSettings)) as FSWidgetSettings;

        // projectState is stored as JSON text and decoded here into a Hashtable.
        myFlat.projectState = JSON.JsonDecodeH(fsFlat.projectState);
        myFlat.lastPlanColorScheme = fsFlat.lastPlanColorScheme;
        myFlat.lastEstimateHash = fsFlat.lastEstimateHash;

        myFlat.InitFlatData(fsFlat.data, fsFlat.options);
        // The Flat's floor list starts empty, and AddFloor in the loop below repopulates it from
        // the saved floors.
        myFlat.floors = new List<Floor>();
        myFlat.substrates = substrates;
        myFlat.camera2DPosition = fsFlat.camera2DPosition;
        myFlat.camera2DZoom = fsFlat.camera2DZoom;

        // Start time for the duration that is logged once floors and panoramas are built.
        var startBuild = Time.time;
        progressBarController?.NextStep(LanguageManager.GetTranslateWord("105_creating") + "... ");
        List<int> addedFloorsIds = new List<int>();

        {//устанавливаем текущий этаж, если его id не найден
            // Makes editedFloorId point at an existing floor. If no saved floor has that id, the
            // first floor's id is used; with no floors the id stays as it is.
            var floorIdFound = false;
            for (int i = 0; i < fsFlat.floors.Count; i++)
            {
                if (fsFlat.editedFloorId == fsFlat.floors[i].id)
                {
                    floorIdFound = true;
                    break;
                }
            }
            if (!floorIdFound && fsFlat.floors.Count>0)
            {
                fsFlat.editedFloorId = fsFlat.floors[0].id;
            }
        }

        for (var floorItem = 0; floorItem < fsFlat.floors.Count; floorItem ++)
        {
            var currFSFloor = fsFlat.floors[floorItem];

            // Floors whose id was already seen are skipped, so with ids 1, 2, 2 only two floors
            // are created and the first occurrence wins.
            if (addedFloorsIds.Contains(currFSFloor.id)) continue;
            addedFloorsIds.Add(currFSFloor.id);
            var floor = new Floor(currFSFloor.name, currFSFloor.id);

            // An unnamed floor gets the translated default name followed by its 1-based list
            // position, so the third saved floor ends in 3.
            if (string.IsNullOrEmpty(floor.name))
            {
                floor.name = $"{LanguageManager.GetTranslateWord("def.floor.name")} {floorItem+1}";
            }

            yield return null;
            myFlat.AddFloor(floor);
            // The current floor is found by matching editedFloorId, and SetCurrentFloorIndex
            // receives that floor's position in the saved list.
            var isCurrentFloor = fsFlat.editedFloorId == currFSFloor.id;
            if (isCurrentFloor)
            {
                myFlat.SetCurrentFloorIndex(floorItem);
            }
            // Passing false for callOnFloorChange means filling the floor raises no floor-change
            // notification during the load.
            yield return AddFsFloor2Floor(floor, currFSFloor, substrates, false, null, progressBarController);
            // Point positions are recalculated here only for floors that are not current.
            if (!isCurrentFloor)
            {
                FUtilities.CalculateAllPoints(floor);
            }
            // Every floor is hidden once it is filled; only the current floor is shown again
            // below.
            floor.Hide(true);
        }
        
        progressBarController?.NextStep(LanguageManager.GetTranslateWord("completion of construction planning"));
        
        // if there are no levels (erroneous old project), create an empty one
        if (myFlat.currentFloor == null)
        {
            myFlat.AddFloor(new Floor());
        }

        // The current floor is unhidden and shown. The coroutine then waits frame by frame until
        // Show's callback sets endc, so CallOnSwitchFloor runs only after Show reports completion.
        myFlat.currentFloor.Hide(false, true, true);
        var endc = false;
        myFlat.currentFloor.Show(true, () => endc = true);
        while (!endc)
        {
            yield return null;
        }
        myFlat.CallOnSwitchFloor(myFlat.currentFloor);

        // Panoramas are built one at a time. Each environment not flagged isold is added, and the
        // loop waits for its UpdateFromFS callback before moving to the next one.
        if (fsFlat.environments != null)
            for (var floorItem = 0; floorItem < fsFlat.environments.Count; floorItem++)
        {
            if (!fsFlat.environments[floorItem].isold)
            {
                var pano = myFlat.AddPanorama(fsFlat.environments[floorItem].id);
                var end = false;
                pano.UpdateFromFS(fsFlat.environments[floorItem], () => end = true);
                while (!end)
                {
                    yield return null;
                }
            }
        }

        Debug.Log("Build 2D plan on " + (Time.time - startBuild) + " seconds.");

        // The camera whose id equals startPanoId marks its floor's start camera. A camera whose
        // floor id GetFloor cannot resolve is ignored.
        if (fsFlat.cameras != null)
            for (var i = 0; i < fsFlat.cameras.Count; i++)
            {
                if (fsFlat.startPanoId == fsFlat.cameras[i].id)
                {
                    var f = myFlat.GetFloor(fsFlat.cameras[i].floorId);
                    if (f != null)
                    {
                        f.StartCamId = fsFlat.startPanoId;
                    }
                }
            }

        // The Flat takes the saved camera list itself. Tour links are rebuilt from the saved ones
        // and are given that camera list.
        myFlat.cameras = fsFlat.cameras;

        myFlat.tourLinks = new List<PanoManager.TourLink>();
        if (fsFlat.tourLinks != null)
        {
            foreach (var a in fsFlat.tourLinks)
            {
                myFlat.tourLinks.Add(new PanoManager.TourLink(a, myFlat.cameras));
            }
        }

        // When door moving is disabled globally, every UFDoor under each floor's 2D door root is
        // made non-transformable and refreshed.
        if (UGlobalParameters.DisableMoveDoors && myFlat != null && myFlat.floors != null)
        {
            for (int i = 0; i < myFlat.floors.Count; i++)
            {
                var floor = myFlat.floors[i];
                if (floor != null && floor.door2DRoot != null)
                {
                    var doors = floor.door2DRoot.GetComponentsInChildren<UFDoor>();
                    for (int j = 0; j < doors.Length; j++)
                    {
                        doors[j].isTransformable = false;
                        doors[j].UpdateState();
                    }
                }
            }
        }

        // Reached only when every step above has completed.
        SetAsBuilded(true);
    }

    /// <summary>
    /// Sets the Builded flag. Build calls it with false at its start and with true at its end.
    /// </summary>
    public void SetAsBuilded(bool builded)
    {
        Builded = builded;
    }

    /// <summary>
    /// Fills floor from one saved floor. Each creation helper is passed false for its own
    /// notifications; callOnFloorChange decides only whether floor.CallOnFloorChange runs at the
    /// very end. The ordering matters: rooms, outer-wall colors and roofs are handled only after
    /// the wall, furniture, label and size coroutines have all finished.
    /// </summary>
    public IEnumerator AddFsFloor2Floor(Floor floor, FSFloor currFSFloor, Hashtable substrates = null, bool callOnFloorChange = true, System.Action<string> callbackError = null, ProgressBarController progressBarController = null)
    {
        //#1 floor
        floor.startWalkPosition = currFSFloor.startWalkPosition;
        floor.startWalkRotation = currFSFloor.startWalkRotation;
        floor.walkLitePoints = currFSFloor.walkLitePoints;
        floor.options = currFSFloor.options;
        floor.Height = currFSFloor.height;

        // A missing point list shows a hint and is replaced by an empty one. Every wall lookup
        // then finds no points, so each wall is skipped instead of failing on null.
        if (currFSFloor.points == null)
        {
            UITHintManager.ShowHintFromTranslation("zero length");
            currFSFloor.points = new List<FSPoint>();
        }

        var s = floor.CreateSubstrate(currFSFloor.substrate);
        // The substrate URL comes from the substrates table under the key floor_<id>, for example
        // floor_3 for floor id 3. When no table is given, the null-conditional passes null.
        s.SetUrl(substrates?.TryGetString($"floor_{floor.id}", ""));
        var progressInfo = string.Empty;
        progressBarController?.UpdateCurrent($"{progressInfo}{LanguageManager.GetTranslateWord("8_windows")}, {LanguageManager.GetTranslateWord("9_doors")}");

        //#2 walls
        var wallsdone = false;
        var furndone = false;
        var labelsdone = false;
        var sSizesDone = false;
        // Each coroutine is started through CommonHelper.RunCoroutine with a callback that sets
        // its done flag. The wait loop below depends on all four flags.
        CommonHelper.RunCoroutine(CreateWalls(currFSFloor, floor, false), () => wallsdone = true);

        //#3 furniture
        CommonHelper.RunCoroutine(CreateFurniture(currFSFloor, floor, false), () => furndone = true);

        //#4 labels
        CommonHelper.RunCoroutine(CreateLabels(currFSFloor, floor, false), () => labelsdone = true);

        //#5 simple sizes
        CommonHelper.RunCoroutine(CreateSimpleSizes(currFSFloor, floor, currFSFloor.sSizeLot, false), () => sSizesDone = true);

        //#6 contours
        CreateContours(currFSFloor, floor, false);

        //#6.1 ContourObjects
        CreateAdvancedContours(currFSFloor, floor, false);

        //#7 light sources
        CreateLightSources(currFSFloor, floor, false);

        //#8 polylines
        CreatePolyLines(currFSFloor, floor, false);

        //#9 dimension lines
        CreateDimensionLines(currFSFloor, floor, false);

        //#10 note objects
        CreateNoteObjects(currFSFloor, floor, false);

        //#11 fgures
        CreateFigures(currFSFloor, floor, false);

        //#11 chains
        CreatePolygonalChains(currFSFloor, floor, false);

        //#11 tables
        CreateDrawedTables(currFSFloor, floor, false);

        progressBarController?.UpdateCurrent($"{progressInfo}{LanguageManager.GetTranslateWord("12_furniture")}");

        // Waits frame by frame until walls, furniture, labels and simple sizes have all reported
        // completion.
        while (!wallsdone || !furndone || !labelsdone || !sSizesDone)
        {
            yield return null;
        }

        //#13 groups
        CreateGroups(currFSFloor, floor, false);

        //#14 rooms
        progressBarController?.UpdateCurrent($"{progressInfo}{LanguageManager.GetTranslateWord("29_rooms")}");
        if (currFSFloor.rooms != null)
        {
            // create rooms
            for (var i = 0; i < currFSFloor.rooms.Count; i++)
            {
                // skip rooms that duplicate an already added room
                var roomSMaskNew = Room.GetSMaskByPoints(currFSFloor.rooms[i].pointsIds);
                // A room is skipped as a duplicate when its SMask, computed from its point ids,
                // equals that of a room already on the floor.
                if (floor.rooms != null)
                {
                    var isRoomDuplicationFound = false;
                    for (int j = 0; j < floor.rooms.Count; j++)
                    {
                        if (floor.rooms[j].roomSMask == roomSMaskNew)
                        {
                            isRoomDuplicationFound = true;
                            break;
                        }
                    }
                    if (isRoomDuplicationFound)
                        continue;
                }

                if (currFSFloor.rooms[i].plinthLot != null)
                {
                    var plinthLot = CatalogObjectStatic.FindLotById(currFSFloor.rooms[i].plinthLot.id);
                }

                if (currFSFloor.rooms[i].plinthCeilLot != null)
                {
                    var plinthCeilLot = CatalogObjectStatic.FindLotById(currFSFloor.rooms[i].plinthCeilLot.id);
                }

                // AddRoom can return null, in which case the saved room is skipped. Otherwise the
                // loop waits for the room's UpdateFromFS callback before creating the next room.
                var room = floor.AddRoom(currFSFloor.rooms[i]);
                if (room == null) continue;
                var endUpdateRoom = false;
                room.UpdateFromFS(currFSFloor.rooms[i], () =>
                {
                    endUpdateRoom = true;
                });
                while (!endUpdateRoom)
                    yield return null;
            }
        }
        // For outer-wall materials, the floor's COW object is created first if it does not exist
        // yet.
        if (currFSFloor.outwalls != null && currFSFloor.outwalls.wallMats != null)
        {
            if (floor.goCOW == null)
                floor.CreateCOW();
            // Each container id is cut before its first _out_wall, so abc_out_wall becomes abc;
            // this changes the saved data itself. Every wall then applies the list under the key
            // wall3d_<wall id>, one awaited call per wall.
            for (int k = 0; k < currFSFloor.outwalls.wallMats.Count; k++)
                if (currFSFloor.outwalls.wallMats[k].containerId.Contains("_out_wall"))
                    currFSFloor.outwalls.wallMats[k].containerId = currFSFloor.outwalls.wallMats[k].containerId.Substring(0, currFSFloor.outwalls.wallMats[k].containerId.IndexOf("_out_wall"));
            for (int i = 0; i < floor.walls.Count; i++)
                yield return floor.walls[i].SetupColors(currFSFloor.outwalls.wallMats, false, "wall3d_" + floor.walls[i].id);
        }

        floor.wallsPlans = currFSFloor.wallsPlans;

        // Roofs whose lot is not in the catalog are logged and skipped. The others get a freshly
        // allocated id rather than a saved one, and because UpdateFromFS is given no callback it
        // is not awaited.
        if (currFSFloor.roofs != null)
        {
            foreach (var roof in currFSFloor.roofs)
            {
                var roofLot = CatalogObjectStatic.FindLotById(roof.lotid);
                if (roofLot == null)
                    Debug.LogWarning("No lot " + roof.lotid);
                else
                {
                    var rfc = floor.AddRoof(roofLot, POPObject.AllocateId, false);
                    rfc.UpdateFromFS(roof, null);
                }
            }
        }

        // Sorting indices are applied once all drawing objects exist. The coroutine then waits for
        // ReBuildCommonFloor to signal completion.
        floor.ApplyDrawingObjectsSortingIndex(true);

        var end = false;
        floor.ReBuildCommonFloor(() => end = true);
        while (!end)
        {
            yield return null;
        }

        if(callOnFloorChange)
            floor.CallOnFloorChange();
    }

    /// <summary>
    /// Requests all used lots from the catalog, then a second batch made of the lot ids found in
    /// the returned lots' options. Errors from either request go to errorCallback.
    /// </summary>
    private IEnumerator LoadLotsUsedInProject(List<string> usedLotsIds, System.Action<string> errorCallback = null)
    {
        var usedInSceneLot = new List<Lot>();
        // On a non-null result, the returned lots plus their child lots become the list whose
        // options are scanned. Requested ids that were not returned are joined with commas and
        // logged; requesting a, b, c and receiving only b logs 2 lots not found: a,c. A null
        // result leaves the list empty, so no second request is made.
        yield return CatalogObjectStatic.GetLotsByIds(usedLotsIds, sres =>
        {
            if (sres != null && sres.lots != null)
            {
                usedInSceneLot = sres.lots;
                if (sres.childrenLots != null)
                    usedInSceneLot.AddRange(sres.childrenLots);
                var unloadedIds = new List<string>();
                unloadedIds.AddRange(usedLotsIds);
                for (int i = 0; i < sres.lots.Count; i++)
                {
                    if (unloadedIds.Contains(sres.lots[i].id))
                        unloadedIds.Remove(sres.lots[i].id);
                    else if (sres.lots[i].id.StartsWith("def"))
                        unloadedIds.Remove(sres.lots[i].id);
                }
                StringBuilder ids = new StringBuilder();
                for (int i = 0; i < unloadedIds.Count; i++)
                {
                    ids.AppendFormat("{0}{1}", i > 0 ? "," : "", unloadedIds[i]);
                }
                if (unloadedIds.Count > 0)
                    Debug.LogFormat("Then load project, requested {0} lots not found: {1}", unloadedIds.Count, ids.ToString());
            }
        }, errorCallback, true);

        // подгружаем лоты из опций лотов
        if (usedInSceneLot != null)
        {
            var usedInSceneLotInOption = new List<string>();

            for (var i = 0; i < usedInSceneLot.Count; i++)
            {
                var lot = usedInSceneLot[i];
                CollectLotsFromOptions(lot, ref usedInSceneLotInOption);
                
            }

            // The second request is made only when the options named at least one lot, and it
            // passes no success callback.
            if (usedInSceneLotInOption.Count > 0)
            {
                yield return CatalogObjectStatic.GetLotsByIds(usedInSceneLotInOption, null, errorCallback, true);
            }
        }
    }

    
    /// <summary>
    /// Scans the lot's HModifiers table. For each value that is an ArrayList, every element's text
    /// is decoded as a JSON Hashtable, and CUtility.GetLotIds adds the lot ids it finds to
    /// usedLots. Null keys, null values, values of other types and elements that decode to null are
    /// skipped.
    /// </summary>
    private void CollectLotsFromOptions(Lot lot, ref List<string> usedLots)
    {
        var options = lot.HModifiers;
        if (options == null)
            return;

        foreach (var settingKey in options.Keys)
        {
            if (settingKey != null)
            {
                var settingValue = options[settingKey];
                if (settingValue != null)
                {
                    var settingValueFormattedAsHashtableCollection = settingValue as ArrayList;
                    if (settingValueFormattedAsHashtableCollection != null)
                    {
                        for (int hi = 0; hi < settingValueFormattedAsHashtableCollection.Count; hi++)
                        {
                            var settingValueAsHashtable = JSON.JsonDecodeH(settingValueFormattedAsHashtableCollection[hi].ToString());
                            if(settingValueAsHashtable != null)
                                CUtility.GetLotIds(settingValueAsHashtable, ref usedLots);
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region [creating overload functions]

    /// <summary>
    /// Creates a group for each non-null saved group. The name is the catalog lot's caption when
    /// lotId resolves to a lot, otherwise the saved name. Rotation is set before local position,
    /// and UpdateFromFS then applies the rest.
    /// </summary>
    private void CreateGroups(FSFloor fsFloor, Floor currentFloor, bool callOnFloorChange = true)
    {
        if (fsFloor.groups == null || fsFloor.groups.Count <= 0) return;

        for (int i = 0; i < fsFloor.groups.Count; i++)
        {
            var fsGroup = fsFloor.groups[i];
            if (fsGroup != null)
            {
                var group = currentFloor.AddGroup(fsGroup.id, callOnFloorChange);
                if (!string.IsNullOrEmpty(fsGroup.lotId))
                {
                    group.lot = CatalogObjectStatic.FindLotById(fsGroup.lotId);
                }
                group.Name = group.lot != null ? group.lot.caption : fsGroup.name;

                group.transform.eulerAngles = fsGroup.rotationEuler;
                group.transform.localPosition = fsGroup.position;
                group.UpdateFromFS(fsGroup);
            }
        }
    }

    /// <summary>
    /// Builds the walls one after another with one tempPoints table shared by all of them, so
    /// linkable wall ends at the same rounded position are joined through one point. Point
    /// positions for the whole floor are recalculated once, after all walls exist.
    /// </summary>
    private IEnumerator CreateWalls(FSFloor fsFloor, Floor currentFloor, bool callOnFloorChange = true)
    {
        if (fsFloor.walls == null)
        {
            yield break;
        }

        // Create walls
        Dictionary<string, SimplePoint> tempPoints = new Dictionary<string, SimplePoint>();

        for (var i = 0; i < fsFloor.walls.Count; i++)
        {
            yield return CreateWallIE(fsFloor.walls[i], fsFloor.points, currentFloor, tempPoints,
                () =>
                {
                }, callOnFloorChange);
        }

        FUtilities.CalculateAllPoints(currentFloor);
    }

    /// <summary>
    /// Creates one wall with its end points, windows and doors. A wall is not created when either
    /// end id is missing from fsPoints, or when its ends match to three decimals or share an id.
    /// tempPoints maps a position formatted with three decimals to a point created earlier in the
    /// same pass, and onProgressChange fires once per saved window and door.
    /// </summary>
    public IEnumerator CreateWallIE(FSWall fsWall, List<FSPoint> fsPoints, Floor currentFloor,
        Dictionary<string, SimplePoint> tempPoints, System.Action onProgressChange = null, bool callOnFloorChange = true)
    {
        //creating points
        var pointStart = GetPointFromList(fsPoints, fsWall.pointStart);
        var pointEnd = GetPointFromList(fsPoints, fsWall.pointEnd);
        
        if (pointEnd == null || pointStart == null)
        {
            yield break;
        } 
        
        if (pointStart.Position.ToString("f3").Equals(pointEnd.Position.ToString("f3")) || pointStart.id == pointEnd.id)
        {
            yield break;
        } 
        
        var wall = PlanManager.CreateWall(fsWall.id, currentFloor, callOnFloorChange);
        wall.unlinkable = fsWall.unlinkable;
        wall.includeToPlan = fsWall.includeToPlan;
        wall.SetupOptions(fsWall.options);
        
        if (fsWall.myLot != null)
            wall.lot = CatalogObjectStatic.FindLotById(fsWall.myLot.id);
        else
            wall.lot = null;

        //point start
        var startPoint = currentFloor.GetPoint(fsWall.pointStart);
        // A start point is found in this order: an existing point on the floor with the saved id;
        // for a linkable wall, a point already created at the same rounded position whose first
        // wall is linkable; otherwise a new point. Example: ends saved with different ids at x
        // 1.0004 and 1.0001 both format as 1.000 and share one point.
        if (startPoint == null && !wall.unlinkable && tempPoints.ContainsKey(pointStart.Position.ToString("f3")))
        {
            var p = tempPoints[pointStart.Position.ToString("f3")];
            if (p.walls != null && p.walls.Count >= 1 && !p.walls[0].unlinkable)
            {
                startPoint = p;
            }
        }
        if (startPoint == null)
        {
            startPoint = PlanManager.CreateNewPoint(pointStart.Position, pointStart.id, pointStart.height, currentFloor);
            startPoint.GetComponent<Renderer>().material.SetColor("_Color", UGlobalParameters.handler.pointColor);
            startPoint.size = pointStart.size;
            startPoint.unlinkable = wall.unlinkable;
            // Only linkable new points are registered in tempPoints, and the first point created
            // at a position keeps that slot.
            if (!startPoint.unlinkable && !tempPoints.ContainsKey(pointStart.Position.ToString("f3")))
            {
                tempPoints.Add(pointStart.Position.ToString("f3"), startPoint);
            }
        }
        wall.pointStart = startPoint;

        //point end 
        var endPoint = currentFloor.GetPoint(fsWall.pointEnd);
        // The end point follows the same lookup order as the start point above.
        if (endPoint == null && !wall.unlinkable && tempPoints.ContainsKey(pointEnd.Position.ToString("f3")))
        {
            var p = tempPoints[pointEnd.Position.ToString("f3")];
            if (p.walls != null && p.walls.Count >= 1 && !p.walls[0].unlinkable)
            {
                endPoint = p;
            }
        }
        if (endPoint == null)
        {
            endPoint = PlanManager.CreateNewPoint(pointEnd.Position, pointEnd.id, pointEnd.height, currentFloor);
            endPoint.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", UGlobalParameters.handler.pointColor);
            endPoint.size = pointEnd.size;
            endPoint.unlinkable = wall.unlinkable;
            if (!endPoint.unlinkable && !tempPoints.ContainsKey(pointEnd.Position.ToString("f3")))
            {
                tempPoints.Add(pointEnd.Position.ToString("f3"), endPoint);
            }
        }
        wall.pointEnd = endPoint;
        // The wall is attached to both of its points before its dimensions and colors are set.
        endPoint.AddWall(wall);
        startPoint.AddWall(wall);

        //setting parametrs
        wall.width = fsWall.width;
        wall.height = fsWall.height;
        wall.startShift = fsWall.startShift;
        wall.endShift = fsWall.endShift;
        wall.splinePoint = fsWall.splinePOint;
        wall.curve = fsWall.curve;
        wall.DontCut = fsWall.dont_cut;
        wall.buildtoroof = fsWall.buildtoroof;
        wall.namePart1 = fsWall.namePart1;
        wall.namePart2 = fsWall.namePart2;
        wall.wallsPlans = fsWall.wallsPlans;
        if (fsWall.myLot != null)
            wall.lot = CatalogObjectStatic.FindLotById(fsWall.myLot.id);
        if (fsWall.myMats != null)
            wall.myMats = fsWall.myMats;
        
        // Wall colors are applied and awaited first. The wall is then added to the floor before
        // any window or door is created on it.
        yield return wall.SetupColors(fsWall.myMats, true);

        currentFloor.AddWall(wall, true);

        //загружаем окна
        if (fsWall.windows != null)
        {
            for (var i = 0; i < fsWall.windows.Count; i++)
            {
                var window = HoleManager.CreateWindow(fsWall.windows[i].id, wall, fsWall.windows[i]);
                if (window != null)
                {
                    window.over_floor = fsWall.windows[i].over_floor;
                    window.shiftOnWall = fsWall.windows[i].shiftOnWall;
                    window.SetupOptions(fsWall.windows[i].options);
                    window.mirrored = fsWall.windows[i].mirrored;

                    // Saved colors take precedence; without any, the window's colors come from its
                    // lot's sets. Either call is awaited before the next window is created.
                    if (fsWall.windows[i].colors != null && fsWall.windows[i].colors.Count > 0)
                        yield return window.SetupColors(fsWall.windows[i].colors);
                    else
                        yield return window.SetupSets(window.lot);
                }
                // Progress is reported for every saved window, including any that HoleManager did
                // not create.
                if (onProgressChange != null)
                    onProgressChange.Invoke();
            }
        }

        //загружаем двери
        if (fsWall.doors != null)
        {
            for (var i = 0; i < fsWall.doors.Count; i++)
            {
                var door = HoleManager.CreateDoor(fsWall.doors[i].id, wall, fsWall.doors[i]);
                if (door != null)
                {
                    door.over_floor = fsWall.doors[i].over_floor;
                    door.SetupOptions(fsWall.doors[i].options);
                    door.openType = fsWall.doors[i].openType;

                    // Doors follow the same rule as windows: saved colors if present, otherwise
                    // the lot's sets, awaited each time.
                    if (fsWall.doors[i].colors != null && fsWall.doors[i].colors.Count > 0)
                        yield return door.SetupColors(fsWall.doors[i].colors);
                    else
                        yield return door.SetupSets(door.lot);
                }
                if (onProgressChange != null)
                    onProgressChange.Invoke();
            }
        }

        wall.ChooseColor();
    }

    /// <summary>
    /// Linear search by id. It returns null and writes a debug message when no point matches.
    /// </summary>
    private FSPoint GetPointFromList(List<FSPoint> points, long _id)
    {
        for (int i = 0; i < points.Count; i++)
        {
            if (points[i].id == _id)
                return points[i];
        }
        DevDebug.Log(string.Format("GetWallFromList -> can't find {0} point", _id)); 
        return null;
    }

    /// <summary>
    /// Adds saved furniture whose lot exists and is not a material. Ids are made unique within the
    /// floor: the list starts with 0, so a saved id of 0 or one already used gets a newly allocated
    /// id, and ids 5, 5, 0 become 5, new, new. ReadCreateManager.furnitureLoaded is set true when
    /// the floor has no furniture list, and false before any furniture is created.
    /// </summary>
    private IEnumerator CreateFurniture(FSFloor fsFloor, Floor currentFloor, bool callOnFloorChange = true)
    {
        var furnitureIds = new List<int> { 0 };

        if (fsFloor.furnitures == null)
        {
            ReadCreateManager.furnitureLoaded = true;
            yield break;
        }
        ReadCreateManager.furnitureLoaded = false;
        
        for (int i = 0; i < fsFloor.furnitures.Count; i++)
        {
            if (fsFloor.furnitures[i] != null)
            {
                var lot = CatalogObjectStatic.FindLotById(fsFloor.furnitures[i].lotId);
                if (lot != null && lot.type != CatalogType.Material)
                {
                    if (furnitureIds.Contains(fsFloor.furnitures[i].id))
                        fsFloor.furnitures[i].id = POPObject.AllocateId;
                    furnitureIds.Add(fsFloor.furnitures[i].id);

                    var fr = currentFloor.AddFurniture(lot, true, fsFloor.furnitures[i].id, callOnFloorChange, false);

                    fr.UpdateFromFS(fsFloor.furnitures[i]);
                }
            }
        }
        furnitureIds.Clear();
        yield return null;
    }

    /// <summary>
    /// Adds the labels one by one, yielding two fixed-update steps after each label, so this
    /// coroutine spans at least two physics steps per label.
    /// </summary>
    private IEnumerator CreateLabels(FSFloor fsFloor, Floor currentFloor, bool callOnFloorChange = true)
    {
        //создаем labels
        if (fsFloor.labels != null)
        {
            for (var i = 0; i < fsFloor.labels.Count; i++)
            {
                currentFloor.AddLabel(fsFloor.labels[i], callOnFloorChange);
                yield return new WaitForFixedUpdate();
                yield return new WaitForFixedUpdate();
            }
        }
    }

    /// <summary>
    /// Creates simple size drawers only when the saved floor names a size lot that the catalog
    /// resolves; otherwise it returns without adding any. The resolved lot is set on the floor and
    /// on each drawer.
    /// </summary>
    private IEnumerator CreateSimpleSizes(FSFloor _fl, Floor _cfl, FSLot _lot, bool callOnFloorChange = true)
    {
        if (_lot == null)
        {
            yield break;
        }

        var ssizlot = CatalogObjectStatic.FindLotById(_lot.id);

        if (ssizlot == null)
        {
            Debug.LogWarning("Simple size lot is null. " + _lot.id);
            yield break;
        }

        _cfl.sSizelot = ssizlot;
        
        for (int i = 0; i < _fl.sizes.Count; i++)         
        {
            SimpleSizeDrawer dr = _cfl.AddSSize(_fl.sizes[i].id, callOnFloorChange);
            if (dr != null)
            {
                dr.lot = ssizlot;

                // X coordinates above 9000 are shifted down by a whole multiple of 10000. For
                // example, 10500 becomes 500, 9500 becomes -500 and 25000 becomes 5000.
                if (_fl.sizes[i].p1.x > 9000)
                    _fl.sizes[i].p1.x -= Mathf.Floor((_fl.sizes[i].p1.x + 1000) / 10000) * 10000;
                if (_fl.sizes[i].p2.x > 9000)
                    _fl.sizes[i].p2.x -= Mathf.Floor((_fl.sizes[i].p2.x + 1000) / 10000) * 10000;

                // A size whose two ends match to three decimals gets its second end moved 0.2
                // along x, so the size has a length.
                if (_fl.sizes[i].p2.ToString("f3").Equals(_fl.sizes[i].p1.ToString("f3")))
                {
                    _fl.sizes[i].p2 += Vector3.right * 0.2f;
                }

                // A drawer without a positive id gets 600000 plus its 1-based list position, so
                // the first size gets 600001.
                if (dr.id <= 0)
                    dr.id = 600000 + i + 1;

                dr.UpdateFromFS(_fl.sizes[i]);
            }
        }

        yield break;
    }

    /// <summary>
    /// Contours are added by lot id and control id. An entry is skipped when AddContourElement
    /// returns null.
    /// </summary>
    private void CreateContours(FSFloor _fl, Floor floor, bool callOnFloorChange = true)
    {
        if (_fl.contours != null)
        {
            for (int i = 0; i < _fl.contours.Count; i++)
            {
                var c = floor.AddContourElement(_fl.contours[i].lotid, _fl.contours[i].controlId, callOnFloorChange);
                if(c != null)
                    c.UpdateFromFS(_fl.contours[i]);

            }
        }
    }

    /// <summary>
    /// Each saved polyline is added under its saved id and then filled from its saved data.
    /// </summary>
    private void CreatePolyLines(FSFloor _fl, Floor floor, bool callOnFloorChange = true)
    {
        if (_fl.polyLines == null)
            return;

        for (int i = 0; i < _fl.polyLines.Count; i++)
        {
            var pl = floor.AddPolyLine(_fl.polyLines[i].id, callOnFloorChange);
            pl.UpdateFromFS(_fl.polyLines[i]);
        }
    }

    /// <summary>
    /// Tables, dimension lines, note objects, figures and polygonal chains are handed to the
    /// floor's add methods as saved. A null list adds nothing.
    /// </summary>
    private void CreateDrawedTables(FSFloor _fl, Floor floor, bool callOnFloorChange = true)
    {
        if (_fl.tables == null)
            return;
        for (int i = 0; i < _fl.tables.Count; i++)
        {
            floor.AddDrawedTable(_fl.tables[i], callOnFloorChange);
        }
    }

    private void CreateDimensionLines(FSFloor _fl, Floor floor, bool callOnFloorChange = true)
    {
        if (_fl.dimensionLines == null)
            return;
        for (int i = 0; i < _fl.dimensionLines.Count; i++)
        {
            floor.AddDimensionLine(_fl.dimensionLines[i], callOnFloorChange);
        }
    }
    private void CreateNoteObjects(FSFloor _fl, Floor floor, bool callOnFloorChange = true)
    {
        if (_fl.noteObjects == null)
            return;
        for (int i = 0; i < _fl.noteObjects.Count; i++)
        {
            floor.AddNoteObject(_fl.noteObjects[i], callOnFloorChange);
        }
    }

    private void CreateFigures(FSFloor _fl, Floor floor, bool callOnFloorChange = true)
    {
        if (_fl.figures == null)
            return;
        for (int i = 0; i < _fl.figures.Count; i++)
        {
            floor.AddFigure2D(_fl.figures[i], callOnFloorChange);
        }
    }

    private void CreatePolygonalChains(FSFloor _fl, Floor floor, bool callOnFloorChange = true)
    {
        if (_fl.polygonalChains == null)
            return;
        for (int i = 0; i < _fl.polygonalChains.Count; i++)
        {
            floor.AddPolygonalChain(_fl.polygonalChains[i], callOnFloorChange);
        }
    }

    /// <summary>
    /// Advanced contours whose lot is missing from the catalog are logged and skipped. A saved id
    /// of 0 is replaced by a newly allocated one.
    /// </summary>
    private void CreateAdvancedContours(FSFloor _fl, Floor floor, bool callOnFloorChange = true)
    {
        if (_fl.advContours == null)
            return;

        for (int i = 0; i < _fl.advContours.Count; i++)
        {
            var lot = CatalogObjectStatic.FindLotById(_fl.advContours[i].lotId);
            if (lot == null)
            {
                Debug.LogWarning("No lot " + _fl.advContours[i].lotId);
                continue;
            }
            var adv = floor.AddAdvancedContour(lot, _fl.advContours[i].id != 0 ? _fl.advContours[i].id : POPObject.AllocateId, callOnFloorChange);
            adv.UpdateFromFS(_fl.advContours[i]);
        }

    }

    /// <summary>
    /// Lights follow the same rule as advanced contours: an unknown lot is logged and skipped, and
    /// id 0 gets a newly allocated id.
    /// </summary>
    private void CreateLightSources(FSFloor _fl, Floor floor, bool callOnFloorChange = true)
    {
        if (_fl.lightSources == null)
            return;

        for (int i = 0; i < _fl.lightSources.Count; i++)
        {
            var lot = CatalogObjectStatic.FindLotById(_fl.lightSources[i].lotId);
            if (lot == null)
            {
                Debug.LogWarning("No lot " + _fl.lightSources[i].lotId);
                continue;
            }
            var light = floor.AddLightSource(lot, _fl.lightSources[i].id != 0 ? _fl.lightSources[i].id : POPObject.AllocateId, callOnFloorChange);
            light.UpdateFromFS(_fl.lightSources[i]);
        }
    }

    #endregion
}
