/*
 * Lets the user pick a saved project, load its flat from a URL, list that flat's floors and rooms,
 * and copy one design room onto the room currently selected in the scene. Show starts the chain:
 * OpenFolder fetches projects and builds clickable cards. A card click runs ShowFlatInfo, which
 * builds floor separators and room rows. A room click runs ApplyDisignFrom, which replaces
 * furniture, plinths, options, surface colors and wall materials, matching walls by compass side,
 * and then rescales the copied furniture layout to the current room. Spawned UI rows are tracked
 * in two dictionaries that map each clone to its data, and every scene change is gathered into one
 * undo entry.
 */
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// A scene component that drives the design-copy UI; the static handler gives other code access to
/// it.
/// </summary>
public class AutodesignManager : MonoBehaviour 
{
    /// <summary>
    /// Root panel, switched on by Show and off when a room or URL design is applied.
    /// </summary>
    public GameObject goUI;

    /// <summary>
    /// Templates cloned for project cards, room rows and floor separators; each clone is activated
    /// and parented next to its template, so the template's parent container holds the list.
    /// </summary>
    public GameObject goProject;
    public GameObject goRoom;
    public GameObject goFlatSep;

    /// <summary>
    /// Panel listing the loaded flat's rooms; shown once a flat loads, hidden after a room is
    /// chosen.
    /// </summary>
    public GameObject goFlatInfo;

    /// <summary>
    /// Its text is used as the download URL by ApplyDesignFromUrl.
    /// </summary>
    public InputField ifDesignProjectUrl;

    /// <summary>
    /// Set in Awake to the most recently awakened instance; Show dereferences it, so calling Show
    /// before any Awake throws a NullReferenceException.
    /// </summary>
    public static AutodesignManager handler;

    /// <summary>
    /// Card clone to its project. It stays null until the first ClearCards call creates it, which
    /// is why CreateCards clears before adding.
    /// </summary>
    private Dictionary<GameObject, UProject> gosProjects;
    /// <summary>
    /// Row clone to its (room, floor) pair. Floor separators are stored with a (null, null) pair
    /// only so that ClearRooms destroys them too.
    /// </summary>
    private Dictionary<GameObject, KeyValuePair<FSRoom, FSFloor>> gosRooms;

    private void Awake()
    {
        handler = this;
    }

    public static void Show()
    {
        handler.goUI.SetActive(true);
        // Lists folder 0 and passes no completion callback.
        CommonHelper.RunCoroutine(handler.OpenFolder(0), null);
    }

    public IEnumerator OpenFolder(int folderId)
    {
        // Busy stays raised until the request finishes, whether or not any projects came back.
        UGlobalParameters.Busy = true;
        UserProjects uProjs = null;
        // The callback stores the result in uProjs so it can be read after the yield. If the
        // result is null, no cards are rebuilt and the previous cards stay.
        yield return ProjectsViewer.GetProjects((UserProjects res) =>
        {
            uProjs = res;
        }, folderId, 30, 0);
        if (uProjs != null)
        {
            CreateCards(uProjs.projects);
        }
        UGlobalParameters.Busy = false;
    }

    private void CreateCards(UProject[] projects)
    {
        // Clearing first also creates gosProjects on the first run, so the Add in CreateCard never
        // meets a null dictionary.
        ClearCards();
        for (int i = 0; i < projects.Length; ++i)
        {
            CreateCard(projects[i]);
        }
    }

    private void ClearCards()
    {
        if (gosProjects == null)
        {
            gosProjects = new Dictionary<GameObject, UProject>();
        }
        else
        {
            // Destroy does not touch the dictionary, so iterating its keys while destroying is
            // fine; the entries are removed afterwards by Clear.
            foreach (GameObject go in gosProjects.Keys)
            {
                Destroy(go);
            }
            gosProjects.Clear();
        }
    }

    private void ClearRooms()
    {
        // Same lazy creation and teardown as ClearCards, for the room list and its separators.
        if (gosRooms == null)
        {
            gosRooms = new Dictionary<GameObject, KeyValuePair<FSRoom, FSFloor>>();
        }
        else
        {
            foreach (GameObject go in gosRooms.Keys)
            {
                Destroy(go);
            }
            gosRooms.Clear();
        }
    }

    private void CreateCard(UProject p)
    {
        GameObject go = Instantiate(goProject);
        go.SetActive(true);
        // Passing false keeps the template's local layout values instead of preserving the world
        // position.
        go.transform.SetParent(goProject.transform.parent, false);

        gosProjects.Add(go, p);

        Button b = go.GetComponentInChildren<Button>();
        if (b != null)
        {
            // The lambda captures this clone, so the click looks up its own entry in gosProjects
            // by object reference.
            b.onClick.AddListener(() =>
            {
                OnProjectClick(go);
            });
        }

        // Sends the project name to every component in the card's hierarchy that has
        // SetTextWithName; DontRequireReceiver means a missing receiver raises no error.
        go.BroadcastMessage("SetTextWithName", new KeyValuePair<string, string>("Name", p.name), SendMessageOptions.DontRequireReceiver);
    }

    private void CreateFlorSeparate(string cap)
    {
        GameObject go = Instantiate(goFlatSep);
        go.SetActive(true);
        go.transform.SetParent(goFlatSep.transform.parent, false);

        // No click listener is attached to a separator, so its null pair is never passed to
        // OnRoomClick.
        gosRooms.Add(go, new KeyValuePair<FSRoom, FSFloor>(null, null));
        go.SendMessage("SetText_GES", cap, SendMessageOptions.DontRequireReceiver);
    }

    private void CreateRoom(FSRoom r, FSFloor f)
    {
        GameObject go = Instantiate(goRoom);
        go.SetActive(true);
        go.transform.SetParent(goRoom.transform.parent, false);

        gosRooms.Add(go, new KeyValuePair<FSRoom, FSFloor>(r, f));

        Button b = go.GetComponentInChildren<Button>();
        if (b != null)
        {
            b.onClick.AddListener(() =>
            {
                OnRoomClick(go);
            });
        }

        // Caption fallback chain: a failed int.TryParse leaves sType at 0. The settings for that
        // type are used if found, otherwise the default room type, and the literal "default" if
        // both are null.
        string rCaption = "default";
        int sType = 0;
        int.TryParse(r.sType, out sType);
        RoomTypeSettings rType = UGlobalParameters.GetRoomTypeSettings(sType);
        if (rType == null)
        {
            rType = UGlobalParameters.DefaultRoomType;
        }
        if (rType != null)
        {
            rCaption = rType.Caption;
        }

        string desc = string.Format("{0}_{1}_{2}", r.id, rCaption, r.area);

        // For id 12, caption "Kitchen" and area 14.256, the label reads "[ID12] Kitchen 14.3 м²",
        // because "f1" rounds to one decimal.
        go.BroadcastMessage("SetTextWithName", new KeyValuePair<string, string>("Name", 
            string.Format("[ID{0}] {1} {2} м²", r.id, rCaption, r.area.ToString("f1"))), 
            SendMessageOptions.DontRequireReceiver);
    }

    private void OnProjectClick(GameObject go)
    {
        // Ignores clicks from cards that are no longer registered, for example after ClearCards
        // ran.
        if (gosProjects == null || !gosProjects.ContainsKey(go))
        {
            return;
        }

        UProject p = gosProjects[go];
        Debug.LogFormat("load {0} from {1}", p.id, p.pathFile);

        StartCoroutine(ShowFlatInfo(p));
    }

    private IEnumerator ShowFlatInfo(UProject p)
    {
        UGlobalParameters.Busy = true;
        FSFlat flat = null;
        // The error callback is empty; a failed load is detected only through flat staying null.
        yield return LoadDisignFlat(p.pathFile, (FSFlat f) => {
            flat = f;
        }, (string err) => {
        });
        UGlobalParameters.Busy = false;
        // A flat without a floors list is treated the same as a failed load: a hint is shown and
        // the room list is left as it was.
        if (flat == null || flat.floors == null)
        {
            UITHintManager.ShowHint("Ошибка при загрузке проекта");
            yield break;
        }

        // Old rows are destroyed only after a successful load, so a failure keeps the previous
        // list.
        ClearRooms();

        goFlatInfo.SetActive(true);

        // Each non-null floor gets a separator followed by its non-null rooms, so rows appear
        // grouped under their floor in file order.
        for (int i = 0; i < flat.floors.Count; ++i)
        {
            FSFloor floor = flat.floors[i];
            if (floor == null)
            {
                continue;
            }
            CreateFlorSeparate(floor.name);

            if (floor.rooms != null)
            {
                for (int j = 0; j < floor.rooms.Count; ++j)
                {
                    FSRoom room = floor.rooms[j];
                    if (room == null)
                    {
                        continue;
                    }

                    CreateRoom(room, floor);
                }
            }
        }
    }

    private void OnRoomClick(GameObject go)
    {
        if (gosRooms == null || !gosRooms.ContainsKey(go))
        {
            return;
        }

        UGlobalParameters.Busy = true;
        // The design room and floor are read from gosRooms here, before ClearRooms runs below. The
        // target is the current selection cast with as; if it is not a Room it becomes null and
        // ApplyDisignFrom exits at once. Busy is lowered only in the completion callback.
        CommonHelper.RunCoroutine(ApplyDisignFrom(gosRooms[go].Key, MultiselectManager.Selected as Room, gosRooms[go].Value), 
            () =>
        {
            UGlobalParameters.Busy = false;
        });

        // The UI is torn down right away while the copy coroutine keeps running on its own
        // arguments.
        goFlatInfo.SetActive(false);
        ClearRooms();
        goUI.SetActive(false);
        ClearCards();
    }

    public void ApplyDesignFromUrl()
    {
        StartCoroutine(ApplyDesignFromUrlIE(ifDesignProjectUrl.text));
    }

    public IEnumerator ApplyDesignFromUrlIE(string url)
    {
        // Waits one frame before hiding the UI and raising Busy.
        yield return null;
        goUI.SetActive(false);
        UGlobalParameters.Busy = true;
        FSFlat designFlat = null;
        string errorText = "";
        yield return LoadDisignFlat(url, (FSFlat flat) =>
        {
            designFlat = flat;
        }, (string err) =>
        {
            errorText = err;
        });

        // On success, the first room of the design's first floor is copied onto the first room of
        // the current flat's current floor; it is skipped when either side has no rooms.
        if (!string.IsNullOrEmpty(errorText))
        {
            UITHintManager.ShowHint("Apply design error: " + errorText);
        }
        else if (designFlat.floors != null && designFlat.floors.Count > 0 && designFlat.floors[0] != null && designFlat.floors[0].rooms != null && designFlat.floors[0].rooms.Count > 0
            && ProjectsManager.CurrentFlat.currentFloor.rooms != null && ProjectsManager.CurrentFlat.currentFloor.rooms.Count > 0)
        {
            yield return ApplyDisignFrom(designFlat.floors[0].rooms[0], ProjectsManager.CurrentFlat.currentFloor.rooms[0], designFlat.floors[0]);
        }

        UGlobalParameters.Busy = false;
    }
    
    public void OnCloseInterface()
    {
        ClearCards();
    }

    public void OnCloseFlatInfo()
    {
        ClearRooms();
    }

    /// <summary>
    /// Copies one design room onto currentRoom. Every change it makes is recorded as an ICommand in
    /// urs, and the list is inserted into undo history once at the end, so a single undo reverts
    /// the whole copy. When any argument is null it returns before changing anything and records no
    /// undo.
    /// </summary>
    public System.Collections.IEnumerator ApplyDisignFrom(FSRoom designRoom, Room currentRoom, FSFloor designFloor)
    {
        if (designFloor == null || designRoom == null || currentRoom == null)
        {
            yield break;
        }
        yield return null;
        List<ICommand> urs = new List<ICommand>();
        // Existing furniture in the room is removed only when the design floor has any furniture
        // at all, even if none of it belongs to the design room.
        if (designFloor.furnitures != null && designFloor.furnitures.Count > 0)
        {
            List<FurnitureControl> toDelete = new List<FurnitureControl>();
            // Items are collected first and destroyed in a second pass, so the loop over
            // myFloor.furnitures is not running while objects are destroyed. Membership is decided
            // by matching myRoom.id.
            for (int i = 0; i < currentRoom.myFloor.furnitures.Count; ++i)
            {
                if (currentRoom.myFloor.furnitures[i].myRoom != null && currentRoom.myFloor.furnitures[i].myRoom.id == currentRoom.id)
                {
                    toDelete.Add(currentRoom.myFloor.furnitures[i]);
                }
            }

            for (int i = 0; i < toDelete.Count; ++i)
            {
                if (toDelete[i] == null)
                {
                    continue;
                }
                // A grouped item removes its whole group. The group's undo commands are gathered
                // before DestroyThis, and a frame is yielded after each group.
                if (toDelete[i].inGroup)
                {
                    List<ICommand> drs = toDelete[i].myGroup.CollectURForDestroy();
                    toDelete[i].myGroup.DestroyThis();
                    urs.AddRange(drs);
                    yield return null;
                }
                else
                {
                    urs.Add(new URRemovePOPObj(toDelete[i]));
                    toDelete[i].DestroyThis();
                }
            }
        }

        // Gathers the lot ids for the plinths and surfaces so they can be requested from the
        // catalog in one batch before they are looked up.
        List<string> neededLotsIds = new List<string>();
        if (designRoom.plinthLot != null)
        {
            neededLotsIds.Add(designRoom.plinthLot.id);
        }
        if (designRoom.plinthCeilLot != null)
        {
            neededLotsIds.Add(designRoom.plinthCeilLot.id);
        }
        if (designRoom.colors != null)
        {
            for (int i = 0; i < designRoom.colors.Count; ++i)
            {
                FSSurface fsSurface = designRoom.colors[i];
                if (fsSurface != null && fsSurface.lot != null)
                {
                    neededLotsIds.Add(fsSurface.lot.id);
                }
            }
        }
        if (neededLotsIds.Count > 0)
        {
            yield return CatalogObjectStatic.GetLotsByIds(neededLotsIds);
        }

        Lot plinthLot = null;
        Lot plinthCeilLot = null;
        if (designRoom.plinthLot != null)
        {
            plinthLot = CatalogObjectStatic.FindLotById(designRoom.plinthLot.id);
        }
        if (designRoom.plinthCeilLot != null)
        {
            plinthCeilLot = CatalogObjectStatic.FindLotById(designRoom.plinthCeilLot.id);
        }
        // A plinth is changed only when the lot differs. A design without a plinth yields null and
        // so removes it. The second argument is 0 for plinthLot and 1 for plinthCeilLot.
        if (currentRoom.plinthLot != plinthLot)
        {
            urs.Add(new URChangeRoomPlinth(currentRoom, 0, currentRoom.plinthLot, plinthLot));
            currentRoom.plinthLot = plinthLot;
        }
        if (currentRoom.plinthCeilLot != plinthCeilLot)
        {
            urs.Add(new URChangeRoomPlinth(currentRoom, 1, currentRoom.plinthCeilLot, plinthCeilLot));
            currentRoom.plinthCeilLot = plinthCeilLot;
        }

        if (!string.IsNullOrEmpty(designRoom.options))
        {
            currentRoom.SetupOptions(designRoom.options);
        }

        if (designRoom.colors != null)
        {
            for (int i = 0; i < designRoom.colors.Count; ++i)
            {
                FSSurface fsSurface = designRoom.colors[i];
                if (fsSurface != null && fsSurface.lot != null)
                {
                    // Surfaces are applied one at a time, each waiting for the previous one to
                    // finish.
                    yield return currentRoom.SetupColors(fsSurface, true);
                }
            }
        }

        // Material lists and side flags for the design room's four outline walls. The useP2 flags
        // say which part of each design wall holds that room's surfaces.
        List<FSSurface> matWest = null;
        List<FSSurface> matEast = null;
        List<FSSurface> matNorth = null;
        List<FSSurface> matSouth = null;
        bool useP2North = false;
        bool useP2South = false;
        bool useP2East = false;
        bool useP2West = false;
        {
            FSWall eastFSWall = GetEastWall(designRoom, designFloor, out useP2East);
            if (eastFSWall != null)
            {
                matEast = GetWallPartMats(eastFSWall, useP2East);
            }
            FSWall westFSWall = GetWestWall(designRoom, designFloor, out useP2West);
            if (westFSWall != null)
            {
                matWest = GetWallPartMats(westFSWall, useP2West);
            }
            FSWall northFSWall = GetNorthWall(designRoom, designFloor, out useP2North);
            if (northFSWall != null)
            {
                matNorth = GetWallPartMats(northFSWall, useP2North);
            }
            FSWall southFSWall = GetSouthWall(designRoom, designFloor, out useP2South);
            if (southFSWall != null)
            {
                matSouth = GetWallPartMats(southFSWall, useP2South);
            }
            // Classifies each current wall by its normal. The direction is end minus start when
            // this room is roomForPart1, otherwise reversed with invertWall set. For a wall from
            // (0,0,0) to (4,0,0) on part 1, Cross((4,0,0), up) normalizes to (0,0,1), which
            // matches forward, so it gets the south materials.
            for (int i = 0; i < currentRoom.walls.Count; ++i)
            {
                UFWallsPlan currentWallPlan = currentRoom.walls[i];

                Vector3 currentWallNormal = Vector3.forward;
                bool invertWall = false;
                if (currentWallPlan.roomForPart1 != null && currentWallPlan.roomForPart1.id == currentRoom.id)
                {
                    currentWallNormal = Vector3.Normalize(Vector3.Cross(currentWallPlan.pointEnd.Position - currentWallPlan.pointStart.Position, Vector3.up));
                }
                else
                {
                    currentWallNormal = Vector3.Normalize(Vector3.Cross(currentWallPlan.pointStart.Position - currentWallPlan.pointEnd.Position, Vector3.up));
                    invertWall = true;
                }

                // A dot product of at least 0.96 means the normal is within about 16 degrees of
                // the axis. Walls that match no axis keep their current design.
                if (Vector3.Dot(currentWallNormal, -Vector3.forward) >= 0.96f)
                {
                    // invertWall is passed as usePart2, telling SetupWallDesign which side of the
                    // current wall to dress.
                    yield return SetupWallDesign(matNorth, currentWallPlan, northFSWall, invertWall, useP2North);
                }
                else if (Vector3.Dot(currentWallNormal, Vector3.forward) >= 0.96f)
                {
                    yield return SetupWallDesign(matSouth, currentWallPlan, southFSWall, invertWall, useP2South);
                }
                else if (Vector3.Dot(currentWallNormal, -Vector3.right) >= 0.96f)
                {
                    yield return SetupWallDesign(matEast, currentWallPlan, eastFSWall, invertWall, useP2East);
                }
                else if (Vector3.Dot(currentWallNormal, Vector3.right) >= 0.96f)
                {
                    yield return SetupWallDesign(matWest, currentWallPlan, westFSWall, invertWall, useP2West);
                }
            }
        }

        Vector3 centerCR = currentRoom.GetCenterOfRoom();

        // Only furniture whose roomId equals the design room's id. A null result skips placement,
        // grouping and fitting entirely.
        List<FSFurniture> furns = GetRoomFurniture(designRoom, designFloor);
        if (furns != null)
        {
            List<POPObject> addedFurns = new List<POPObject>();

            // Also stored in DI_center2 for the gizmo display.
            Vector3 centerDR = GetRoomCenter(designRoom, designFloor);
            DI_center2 = centerCR;

            // One catalog request covers every piece; repeated lot ids are requested as they
            // appear.
            List<string> lotsIds = new List<string>();
            for (int i = 0; i < furns.Count; ++i)
            {
                lotsIds.Add(furns[i].lotId);
            }

            List<Lot> lots = null;
            yield return StartCoroutine(CatalogObjectStatic.GetLotsByIds(lotsIds, (SearchLotsResult sres) =>
            {
                lots = sres.lots;
            }));

            if (lots != null)
            {
                int doneCount = 0;
                // add furn
                for (int i = 0; i < furns.Count; ++i)
                {
                    // Furniture whose lot is not in the result is counted as done right away, so
                    // the wait loop below can still finish.
                    Lot l = null;
                    for (int j = 0; j < lots.Count; ++j)
                    {
                        if (lots[j].id == furns[i].lotId)
                        {
                            l = lots[j];
                            break;
                        }
                    }
                    if(l == null)
                    {
                        doneCount++;
                        continue;
                    }
                    // Moves the piece from the design room's frame to the current one. With
                    // centerCR (10,0,5), centerDR (2,0,1) and position (3,0,2), the piece lands at
                    // (11,0,6). This overwrites the position stored in the loaded design record.
                    furns[i].position = centerCR + furns[i].position - centerDR;
                    FurnitureControl newPop = currentRoom.myFloor.AddFurniture(l, false, true);
                    addedFurns.Add(newPop);
                    furns[i].id = 0;
                    // Each finished update increments doneCount; the loop below polls once per
                    // frame until added and skipped pieces together equal furns.Count.
                    newPop.UpdateFromFS(furns[i], () =>
                    {
                        doneCount++;
                    });
                }

                while (doneCount < furns.Count)
                {
                    yield return null;
                }
            }

            for (int i = 0; i < addedFurns.Count; i++)
            {
                urs.Add(new URAddPOPObj(addedFurns[i], true));
            }
            // A group is created even if no lot was found and addedFurns is empty.
            GroupControl g = currentRoom.myFloor.AddGroup(addedFurns);
            g.UpdateSize(true);

            // Room bounds come from the 2D object or the 3D instance, depending on URGui.in2D.
            Vector3 roomSize = FUtilities.GetBoundsOfHierarchy(URGui.in2D ? currentRoom.gameObject : currentRoom.instanceGO, false).size;
            Vector3 groupSize = g.GroupSize;
            bool needRotGroup = false;

            // When room and group disagree about which horizontal axis is longer, the room size is
            // swapped and the group is later turned 90 degrees. A 6x3 room (ratio 2) with a 1x2
            // group (ratio 0.5) becomes a 3x6 target.
            if((roomSize.x / roomSize.z <= 1 && groupSize.x / groupSize.z > 1) || (roomSize.x / roomSize.z > 1 && groupSize.x / groupSize.z <= 1))
            {
                float roomSizeXBackUp = roomSize.x;
                roomSize.x = roomSize.z;
                roomSize.z = roomSizeXBackUp;
                needRotGroup = true;
            }

            // Per-axis stretch factors. A 3x6 target with a 1x2 group gives (3, 3). Only offsets
            // from the group origin are scaled; the pieces keep their own size.
            Vector2 modScale = new Vector2(roomSize.x / groupSize.x, roomSize.z / groupSize.z);
            for (int i = 0; i < addedFurns.Count; i++)
            {
                POPObject popObj = addedFurns[i];
                if (popObj == null)
                {
                    continue;
                }
                // Converts the position into group space, scales x and z, and converts back, so
                // the layout spreads or shrinks about the group's origin.
                Vector3 inPosG = g.transform.InverseTransformPoint(popObj.transform.localPosition);
                inPosG.x *= modScale.x;
                inPosG.z *= modScale.y;
                popObj.transform.localPosition = g.transform.TransformPoint(inPosG);
            }
            // The size is recomputed after scaling. The rotation is bracketed by OnBeginRotation
            // and OnEndRotation.
            g.UpdateSize(true);
            if(needRotGroup)
            {
                g.OnBeginRotation();
                g.transform.Rotate(Vector3.up, 90f, Space.World);
                g.OnEndRotation();
            }
            urs.Add(new URAddPOPObj(g, true));
            urs.Add(new URGroup(g));
        }
        // Inserts a single undo entry with a localized label that covers every step recorded
        // above.
        UndoRedo.InsertIntoUndoRedo(new URList(LanguageManager.GetTranslateWord("undo.room.applydesign"), urs));
    }

    /// <summary>
    /// Gives one side of a current wall the surfaces and options of one side of a design wall.
    /// usePart2 selects the current side and fsUsePart2 the design side. Nothing at all is changed
    /// when _mats is null.
    /// </summary>
    public static IEnumerator SetupWallDesign(List<FSSurface> _mats, UFWallsPlan wall, FSWall fsWall, bool usePart2, bool fsUsePart2)
    {
        if (_mats != null)
        {
            // Works on new FSSurface objects, so renaming container ids below leaves the loaded
            // design wall's surfaces unchanged.
            _mats = _mats.ConvertAll(m => new FSSurface(m.containerId, m.indxSurfsce) { lot = m.lot, matMod = m.matMod, area = m.area });
            for (int i = 0; i < _mats.Count; ++i)
            {
                // A "wall3d" container is retargeted to this wall and side; for wall id 7 and
                // usePart2 true it becomes "wall3d_7_p2". A "part" container has every p1 swapped
                // for p2, or the reverse, but only when the two sides differ.
                if (_mats[i].containerId.Contains("wall3d"))
                {
                    _mats[i].containerId = string.Format("wall3d_{0}_{1}", wall.id, usePart2 ? "p2" : "p1");
                }
                else if (_mats[i].containerId.Contains("part"))
                {
                    if (usePart2 != fsUsePart2)
                    {
                        if (usePart2)
                        {
                            _mats[i].containerId = _mats[i].containerId.Replace("p1", "p2");
                        }
                        else
                        {
                            _mats[i].containerId = _mats[i].containerId.Replace("p2", "p1");
                        }
                    }
                }
            }

            wall.NeedReduild3D = true;

            // Options on the target side are removed first. Keys are matched by substring, for
            // example "p1" or "slicePart1" when usePart2 is false.
            List<string> keyToRemove = new List<string>();
            Hashtable curOptions = SurfacedObject.OptionsStringToHashtable(wall.GetOptions());
            string curPart = usePart2 ? "2" : "1";
            string fsPart = fsUsePart2 ? "2" : "1";
            foreach (string k in curOptions.Keys)
            {
                if(k.Contains("p" + curPart) || k.Contains("slicePart" + curPart))
                {
                    keyToRemove.Add(k);
                }
            }

            for (int i = 0; i < keyToRemove.Count; ++i)
            {
                wall.DeleteOption(keyToRemove[i]);
            }

            string patTemplCur = string.Format("s_Pattern_wall3d_{0}_p1", fsWall.id);
            string patTemplFromDesignWall = string.Format("s_Pattern_wall3d_{0}_p2", fsWall.id);

            // Copies the design side's options under target-side keys. Pattern keys are rebuilt
            // with this wall's id, the slice key is renamed to the current part, and part-pattern
            // keys have their p index replaced. Matching keys of any other kind are not copied.
            Hashtable fsOptions = SurfacedObject.OptionsStringToHashtable(fsWall.options);
            foreach (string k in fsOptions.Keys)
            {
                if (k.Contains("p" + fsPart) || k.Contains("s_slicePart" + fsPart))
                {
                    if (k.Contains("s_Pattern_wall3d"))
                    {
                        wall.SetOption(string.Format("s_Pattern_wall3d_{0}_p{1}", wall.id, curPart), fsOptions[k]);
                    }
                    else if (k.Contains("s_slicePart"))
                    {
                        wall.SetOption(string.Format("s_slicePart{0}", curPart), fsOptions[k]);
                    }
                    else if (k.Contains("s_Pattern_part"))
                    {
                       wall.SetOption(k.Replace("p" + fsPart, "p" + curPart), fsOptions[k]);
                    }
                }
            }
            // Applies the renamed surfaces after the options, so both take effect together.
            yield return wall.SetupColors(_mats, true);
        }
    }

    /// <summary>
    /// A strict ordering test between two positions, used by GetWall to find the most extreme
    /// vertex and to break ties.
    /// </summary>
    private delegate bool CompareDelegate(Vector3 p1, Vector3 p2);

    /// <summary>
    /// Geometric median of the room's outline vertices; Vector3.zero when no points resolve.
    /// </summary>
    private Vector3 GetRoomCenter(FSRoom room, FSFloor floor)
    {
        List<FSPoint> roomPoints = GetRoomPoints(room, floor);
        if (roomPoints == null || roomPoints.Count <= 0)
        {
            return Vector3.zero;
        }
        List<Vector3> rp = new List<Vector3>();
        for (int i = 0; i < roomPoints.Count; ++i)
        {
            rp.Add(roomPoints[i].Position);
        }

        return MathsEvaluator.GeometricMedian(rp);
    }

    /// <summary>
    /// Resolves the room's point ids in pointsIds order, so the outline order is kept. Ids with no
    /// matching floor point are skipped.
    /// </summary>
    private List<FSPoint> GetRoomPoints(FSRoom room, FSFloor floor)
    {
        if (room == null || floor == null || room.pointsIds == null || floor.points == null)
        {
            return null;
        }
        List<FSPoint> roomPoints = new List<FSPoint>(); 
        for (int i = 0; i < room.pointsIds.Count; ++i)
        {
            for (int j = 0; j < floor.points.Count; ++j)
            {
                if (floor.points[j].id == room.pointsIds[i])
                {
                    roomPoints.Add(floor.points[j]);
                    break;
                }
            }
        }
        return roomPoints;
    }

    /// <summary>
    /// Returns null rather than an empty list when no furniture belongs to the room.
    /// </summary>
    private List<FSFurniture> GetRoomFurniture(FSRoom room, FSFloor floor)
    {
        if (floor == null || room == null || floor.furnitures == null)
        {
            return null;
        }
        List<FSFurniture> furns = null;
        for (int i = 0; i < floor.furnitures.Count; ++i)
        {
            if (floor.furnitures[i].roomId == room.id)
            {
                if (furns == null)
                {
                    furns = new List<FSFurniture>();
                }
                furns.Add(floor.furnitures[i]);
            }
        }
        return furns;
    }

    /// <summary>
    /// Returns the first surface whose containerId contains "_p2" or "_p1", depending on usePart2,
    /// or null if none does.
    /// </summary>
    private FSSurface GetWallPartMat(FSWall wall, bool usePart2)
    {
        if (wall.myMats == null)
        {
            return null;
        }
        for (int i = 0; i < wall.myMats.Count; ++i)
        {
            if (usePart2)
            {
                if (wall.myMats[i].containerId.Contains("_p2"))
                {
                    return wall.myMats[i];
                }
            }
            else
            {
                if (wall.myMats[i].containerId.Contains("_p1"))
                {
                    return wall.myMats[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// All surfaces for one side. The result is empty when none match and null only when myMats is
    /// null.
    /// </summary>
    public static List<FSSurface> GetWallPartMats(FSWall wall, bool usePart2)
    {
        if (wall.myMats == null)
        {
            return null;
        }
        List<FSSurface> mats = new List<FSSurface>();
        for (int i = 0; i < wall.myMats.Count; ++i)
        {
            if (usePart2)
            {
                if (wall.myMats[i].containerId.Contains("_p2"))
                {
                    mats.Add(wall.myMats[i]);
                }
            }
            else
            {
                if (wall.myMats[i].containerId.Contains("_p1"))
                {
                    mats.Add(wall.myMats[i]);
                }
            }
        }
        return mats;
    }

    private FSPoint GetPoint(FSFloor floor, int id)
    {
        if (floor == null || floor.points == null)
        {
            return null;
        }
        for (int i = 0; i < floor.points.Count; ++i)
        {
            if (floor.points[i].id == id)
            {
                return floor.points[i];
            }
        }
        return null;
    }

    /// <summary>
    /// usePart2 is true when the wall is stored in the same direction as the requested start-to-end
    /// pair, and false when it is reversed or when no wall is found.
    /// </summary>
    private UFWallsPlan GetWallByPointsId(int sPointId, int ePointId, Floor floor, out bool usePart2)
    {
        for (int i = 0; i < floor.walls.Count; ++i)
        {
            if (floor.walls[i].pointStart.id == sPointId && floor.walls[i].pointEnd.id == ePointId)
            {
                usePart2 = true;
                return floor.walls[i];
            }
            if (floor.walls[i].pointEnd.id == sPointId && floor.walls[i].pointStart.id == ePointId)
            {
                usePart2 = false;
                return floor.walls[i];
            }
        }
        usePart2 = false;
        return null;
    }
    /// <summary>
    /// Downloads and deserializes a saved flat. Each failure path calls only errorCallback, with
    /// the response error or a deserialize message; success calls only callback. The final yield
    /// adds one frame after the callback.
    /// </summary>
    public IEnumerator LoadDisignFlat(string url, System.Action<FSFlat> callback, System.Action<string> errorCallback)
    {
        UnityWebRequest wr = UnityWebRequest.Get(url);
        yield return wr.SendWebRequest();
        string err = CommonAPI.AnalizeResponse(wr);
        if (!string.IsNullOrEmpty(err))
        {
            if (errorCallback != null)
            {
                errorCallback(err);
            }
            yield break;
        }
        FSFlat fsFlat = ProjectSaverStatic.DeserializeProject(wr.downloadHandler.data);

        if (fsFlat == null)
        {
            if (errorCallback != null)
            {
                errorCallback("Deserialize project error!");
            }
            yield break;
        }

        if (callback != null)
        {
            callback(fsFlat);
        }

        yield return null;
    }

    /// <summary>
    /// Finds the outline edge on one extreme side. compare1 picks the most extreme vertex; the
    /// first index wins ties because the test is strict. The neighbour that is more extreme by
    /// compare1, or else by compare2, closes the edge. For the square (0,0),(4,0),(4,3),(0,3) with
    /// the east test, mi becomes 1, neighbour 2 at x=4 wins, and the edge runs from point 1 to
    /// point 2.
    /// </summary>
    private FSWall GetWall(FSRoom room, FSFloor floor, out bool usePart2, CompareDelegate compare1, CompareDelegate compare2)
    {
        int sPI = 0;
        int ePI = 1;

        List<FSPoint> roomPoints = GetRoomPoints(room, floor);
        int mi = 0;
        for (int i = 1; i < roomPoints.Count; ++i)
        {
            if (compare1(roomPoints[i].Position, roomPoints[mi].Position))
            {
                mi = i;
            }
        }

        // Neighbours at mi-1 and mi+1, with the indexes passed through
        // TriangulatorD.GetCircleIndex along with the point count.
        FSPoint p1 = roomPoints[TriangulatorD.GetCircleIndex(mi - 1, roomPoints.Count)];
        FSPoint p2 = roomPoints[TriangulatorD.GetCircleIndex(mi + 1, roomPoints.Count)];

        if (compare1(p1.Position, p2.Position))
        {
            sPI = TriangulatorD.GetCircleIndex(mi - 1, roomPoints.Count);
            ePI = mi;
        }
        else if (compare1(p2.Position, p1.Position))
        {
            sPI = mi;
            ePI = TriangulatorD.GetCircleIndex(mi + 1, roomPoints.Count);
        }
        else if (compare2(p1.Position, p2.Position))
        {
            sPI = TriangulatorD.GetCircleIndex(mi - 1, roomPoints.Count);
            ePI = mi;
        }
        else
        {
            sPI = mi;
            ePI = TriangulatorD.GetCircleIndex(mi + 1, roomPoints.Count);
        }

        // Indexes are turned into point ids, because walls are matched by the ids of their end
        // points.
        sPI = roomPoints[sPI].id;
        ePI = roomPoints[ePI].id;        

        return GetWallByPointsId(sPI, ePI, floor, out usePart2);
    }

    /// <summary>
    /// East is the largest x, with ties broken toward larger z. West, north and south below use the
    /// smallest x, the largest z and the smallest z.
    /// </summary>
    private FSWall GetEastWall(FSRoom room, FSFloor floor, out bool usePart2)
    {
        return GetWall(room, floor, out usePart2, (Vector3 p1, Vector3 p2) =>
        {
            return p1.x > p2.x;
        },
        (Vector3 p1, Vector3 p2) =>
        {
            return p1.z > p2.z;
        });
    }

    private FSWall GetWestWall(FSRoom room, FSFloor floor, out bool usePart2)
    {
        return GetWall(room, floor, out usePart2, (Vector3 p1, Vector3 p2) =>
        {
            return p1.x < p2.x;
        },
        (Vector3 p1, Vector3 p2) =>
        {
            return p1.z > p2.z;
        });
    }

    private FSWall GetNorthWall(FSRoom room, FSFloor floor, out bool usePart2)
    {
        return GetWall(room, floor, out usePart2, (Vector3 p1, Vector3 p2) =>
        {
            return p1.z > p2.z;
        },
        (Vector3 p1, Vector3 p2) =>
        {
            return p1.x < p2.x;
        });
    }

    private FSWall GetSouthWall(FSRoom room, FSFloor floor, out bool usePart2)
    {
        return GetWall(room, floor, out usePart2, (Vector3 p1, Vector3 p2) =>
        {
            return p1.z < p2.z;
        },
        (Vector3 p1, Vector3 p2) =>
        {
            return p1.x < p2.x;
        });
    }

    /// <summary>
    /// Same direction rule as the other overload, but design walls store their end points as plain
    /// int ids.
    /// </summary>
    private FSWall GetWallByPointsId(int sPointId, int ePointId, FSFloor floor, out bool usePart2)
    {
        for (int i = 0; i < floor.walls.Count; ++i)
        {
            if (floor.walls[i].pointStart == sPointId && floor.walls[i].pointEnd == ePointId)
            {
                usePart2 = true;
                return floor.walls[i];
            }
            if (floor.walls[i].pointEnd == sPointId && floor.walls[i].pointStart == ePointId)
            {
                usePart2 = false;
                return floor.walls[i];
            }
        }
        usePart2 = false;
        return null;
    }

    /// <summary>
    /// Same edge search on a live Room, using each point's localPosition and looking the wall up on
    /// room.myFloor.
    /// </summary>
    private UFWallsPlan GetWall(Room room, out bool usePart2, CompareDelegate compare1, CompareDelegate compare2)
    {
        int sPI = 0;
        int ePI = 1;

        int mi = 0;
        for (int i = 1; i < room.points.Count; ++i)
        {
            if (compare1(room.points[i].thisTransform.localPosition, room.points[mi].thisTransform.localPosition))
            {
                mi = i;
            }
        }

        SimplePoint p1 = room.points[TriangulatorD.GetCircleIndex(mi - 1, room.points.Count)];
        SimplePoint p2 = room.points[TriangulatorD.GetCircleIndex(mi + 1, room.points.Count)];

        if (compare1(p1.thisTransform.localPosition, p2.thisTransform.localPosition))
        {
            sPI = TriangulatorD.GetCircleIndex(mi - 1, room.points.Count);
            ePI = mi;
        }
        else if (compare1(p2.thisTransform.localPosition, p1.thisTransform.localPosition))
        {

            sPI = mi;
            ePI = TriangulatorD.GetCircleIndex(mi + 1, room.points.Count);
        }
        else if (compare2(p1.thisTransform.localPosition, p2.thisTransform.localPosition))
        {
            sPI = TriangulatorD.GetCircleIndex(mi - 1, room.points.Count);
            ePI = mi;
        }
        else
        {
            sPI = mi;
            ePI = TriangulatorD.GetCircleIndex(mi + 1, room.points.Count);
        }
        sPI = room.points[sPI].id;
        ePI = room.points[ePI].id;

        return GetWallByPointsId(sPI, ePI, room.myFloor, out usePart2);
    }

    private UFWallsPlan GetEastWall(Room room, out bool usePart2)
    {
        return GetWall(room, out usePart2, (Vector3 a, Vector3 b) =>
        {
            return a.x > b.x;
        },
        (Vector3 a, Vector3 b) =>
        {
            return a.z > b.z;
        });
    }

    private UFWallsPlan GetWestWall(Room room, out bool usePart2)
    {
        return GetWall(room, out usePart2, (Vector3 a, Vector3 b) =>
        {
            return a.x < b.x;
        },
        (Vector3 a, Vector3 b) =>
        {
            return a.z > b.z;
        });
    }

    /// <summary>
    /// Here north picks the smallest z and south the largest z, the reverse of the FSRoom helpers
    /// above.
    /// </summary>
    private UFWallsPlan GetNorthWall(Room room, out bool usePart2)
    {
        return GetWall(room, out usePart2, (Vector3 a, Vector3 b) =>
        {
            return a.z < b.z;
        },
        (Vector3 a, Vector3 b) =>
        {
            return a.x < b.x;
        });
    }

    private UFWallsPlan GetSouthWall(Room room, out bool usePart2)
    {
        return GetWall(room, out usePart2, (Vector3 a, Vector3 b) =>
        {
            return a.z > b.z;
        },
        (Vector3 a, Vector3 b) =>
        {
            return a.x < b.x;
        });
    }

    /// <summary>
    /// Values for the editor gizmos drawn in OnDrawGizmos.
    /// </summary>
    private List<Vector3> DI_roomPoints;
    private Vector3 DI_center;
    private Vector3 DI_center2;

    /// <summary>
    /// Draws only when DI_roomPoints is set: grey spheres at its points, white at DI_center and
    /// green at DI_center2, each with radius 0.1.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (DI_roomPoints != null)
        {
            Gizmos.color = Color.grey;
            for (int i = 0; i < DI_roomPoints.Count; ++i)
            {
                Gizmos.DrawSphere(DI_roomPoints[i], 0.1f);
            }

            Gizmos.color = Color.white;
            Gizmos.DrawSphere(DI_center, 0.1f);

            Gizmos.color = Color.green;
            Gizmos.DrawSphere(DI_center2, 0.1f);
        }
    }
}
