/*
 * Handles the moment a catalog item (a Lot) is dropped in the editor and turns it into a change to
 * the current floor. On Awake the singleton follows the current project through ProjectsManager
 * and registers one callback per CatalogType with EndDragLotManager. Many callbacks start a
 * coroutine that waits for the left mouse button (read through InputVCR) to be released, then use
 * the plan point or a raycast under the cursor to place furniture, holes, groups, labels, roofs
 * and contours, or to apply walls, plinths, materials, wall templates and room designs. The static
 * AddLotToScene is the shared factory that builds a scene object from a Lot by its catalog type
 * and then applies any "InitState" modifier; several handlers and the favorites path call it. The
 * flat-building coroutines near the end clear the current project and rebuild it from a
 * deserialized FSFlat.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EndDragLotFunctions : MonoBehaviour
{
    /// <summary>
    /// Set to this instance in Awake, so if more than one component exists the last one to wake
    /// wins.
    /// </summary>
    public static EndDragLotFunctions handler;

    /// <summary>
    /// Updated only by OnCurrentProjectChange. Every handler reaches the floor it edits through
    /// this field.
    /// </summary>
    private Project currentProject;
    /// <summary>
    /// Uses a null-conditional read, so it is null while no project is set, and any handler that
    /// dereferences currentFlat.currentFloor needs a project to be set first.
    /// </summary>
    private Flat currentFlat
    {
        get
        { 
            return currentProject?.Flat;
        }
    }

    /// <summary>
    /// A one-shot action. It is invoked and then cleared only after a material or a wall template
    /// has been applied successfully. Handlers that leave early keep it for the next successful
    /// application.
    /// </summary>
    public Action callBack;

    /// <summary>
    /// Registers the drop callbacks, all with the Int32(Lot) shape. Several categories share one
    /// callback: Furniture, PlanElements, Light, Mixers and Piles go to OnEndDragLotFurniture;
    /// Material and Markers go to OnEndDragLotMaterials; Doors and Windows go to OnEndDragLotHole.
    /// </summary>
    private void Awake()
    {
        handler = this;
        // Keeps currentProject in step with ProjectsManager, because every handler below reads the
        // floor through it.
        ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange, true);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.Furniture, OnEndDragLotFurniture);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.PlanElements, OnEndDragLotFurniture);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.Light, OnEndDragLotFurniture);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.Mixers, OnEndDragLotFurniture);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.Piles, OnEndDragLotFurniture);

        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.WallPresets, OnEndDragWallPreset);

        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.Walls, OnEndDragLotWallType);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.Plinths, OnEndDragLotPlinths);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.PlinthsCeil, OnEndDragLotPlinthsCeil);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.Material, OnEndDragLotMaterials);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.Markers, OnEndDragLotMaterials);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.TypalRoom, OnEndDragLotTypalRoom);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.Common, OnEndDragLotCommon);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.ContourElement, OnEndDragLotContourElement);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.AdvancedContour, OnEndDragLotAdvancedContour);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.Roof, OnEndDragLotRoof);

        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.Labels, OnEndDragLotLabel);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.GroupFurniture, OnEndDragLotGroupFurniture);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.WallTemplate, OnEndDragLotWallTemplate);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.TilePattern, OnEndDragLotTilePattern);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.Doors, OnEndDragLotHole);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.Windows, OnEndDragLotHole);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.Favorites, OnEndDragLotFavorites);
        EndDragLotManager.AddOnEndDragLotFunction(CatalogType.LightSource, OnEndDragLotLightSource);
    }

    /// <summary>
    /// Stores the project that ProjectsManager reports; currentFlat follows it automatically.
    /// </summary>
    private void OnCurrentProjectChange(Project project)
    {
        currentProject = project;
    }

    /// <summary>
    /// Works only in 2D; in 3D it shows the 2D-only warning and does nothing else. Only a lot
    /// without a sourceGO and with a "WallsPreset" modifier builds anything. If that modifier's
    /// JSON fails to decode into a Hashtable, the drop is ignored.
    /// </summary>
    private Int32 OnEndDragWallPreset(Lot lot)
    {
        if (URGui.in3D)
        {
            Show2dWarning();
            return 0;
        }

        if (lot.sourceGO != null)
        {
            // A preset lot that carries a sourceGO is only logged; nothing is built for it.
            Debug.LogError("It is posible where?");
        }
        else if (lot.HasModifier("WallsPreset"))
        {
            Hashtable val = JSON.JsonDecodeH(lot.Get2DModifierValue("WallsPreset", ""));
            if (val != null)
                StartCoroutine(BuildPresetIE(val, lot));
        }
        return 0;
    }

    /// <summary>
    /// Parses the "points" array, records the floor for undo, builds the walls, and then configures
    /// the room if one appeared. When there are no points, nothing is built and no undo entry is
    /// added. Each point is a string parsed with ParseVector2, and a string that cannot be parsed
    /// becomes Vector2.zero.
    /// </summary>
    private IEnumerator BuildPresetIE(Hashtable data, Lot lot)
    {
        var preset = new WallPreset();
        var points = CUtility.TryGetValue(data, "points") as ArrayList;
        if (points != null && points.Count > 0)
        {
            preset.points = new List<Vector2>();
            for (var i = 0; i < points.Count; i++)
            {
                preset.points.Add(((string)points[i]).ParseVector2(Vector2.zero));
            }
            // Snapshot of the room count. A later count above it is how a new room is detected:
            // for example, 3 rooms before and 4 after means LastRoom is treated as the room this
            // preset created.
            var saveRoomCount = currentFlat.currentFloor.rooms != null ? currentFlat.currentFloor.rooms.Count : 0;

            // Created before BuildPreset and completed with UpdateNewState after it, so the single
            // undo entry covers the whole preset build, including the room setup.
            var urFloor = new URFloorConstructChange(currentFlat.currentFloor);

            // lot.size is narrowed to Vector2 and passed as the preset size; the build runs to
            // completion before the code continues.
            yield return StartCoroutine(WallsPresets.BuildPreset(currentFlat.currentFloor, preset, (Vector2)lot.size));
            // Lets five frames pass before the room list is checked.
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;

            // If no room was added, the walls stay as built, but no room type, sets or heights are
            // applied. The undo entry is still recorded.
            if (currentFlat.currentFloor.rooms != null && currentFlat.currentFloor.rooms.Count > saveRoomCount)
            {
                var r = currentFlat.currentFloor.LastRoom;
                if (r != null)
                {
                    // Falls back to "living room" when the preset data has no roomType.
                    r.sType = (string)CUtility.TryGetValue(data, "roomType", "living room");
                    if (lot.sets != null && lot.sets.Count > 0)
                        yield return StartCoroutine(r.SetupSets(lot));

                    // Looks up the lot's set whose id is "walls". It is applied to both sides of
                    // each wall below.
                    SetItem wallsSet = null;
                    if (lot.sets != null && lot.sets.Count > 0)
                        for (int i = 0; i < lot.sets.Count; i++)
                        {
                            if (lot.sets[i].id == "walls")
                            {
                                wallsSet = lot.sets[i];
                                break;
                            }
                        }
                    // Falls back to the current floor height when the preset gives no wallsHeight.
                    var wallsHeight = (float)CUtility.TryGetValue(data, "wallsHeight", currentFlat.currentFloor.Height);
                    var pn = r.GetWalls();
                    for (var i = 0; i < pn.Count; i++)
                    {
                        pn[i].height = wallsHeight;
                        if (wallsSet != null)
                        {
                            // The same SetItem is reused with its id rewritten for each wall side.
                            // For wall id 12, SetMat receives "wall3d_12_p1" and then
                            // "wall3d_12_p2". The id is then restored to "walls" so the set keeps
                            // its original id for the lookup and for later use.
                            wallsSet.id = "wall3d_" + pn[i].id + "_p1";
                            pn[i].SetMat(wallsSet);
                            wallsSet.id = "wall3d_" + pn[i].id + "_p2";
                            pn[i].SetMat(wallsSet);
                            wallsSet.id = "walls";
                        }
                    }
                    // The room's materials are rebuilt only when the lot carries sets, matching
                    // the SetupSets call above.
                    if (lot.sets != null && lot.sets.Count > 0)
                        yield return StartCoroutine(r.SetupMatsIE());
                }
            }

            urFloor.UpdateNewState();
            UndoRedo.InsertIntoUndoRedo(urFloor);
        }
    }

    /// <summary>
    /// The work runs in OnEndDragLotFavoritesIE; the callback itself returns 3 at once.
    /// </summary>
    private Int32 OnEndDragLotFavorites(Lot lot)
    {
        StartCoroutine(OnEndDragLotFavoritesIE(lot));
        return 3;
    }

    /// <summary>
    /// First resolves the lot's source lot by sourceLotId. A favorite without an "ObjectState"
    /// modifier is placed as plain furniture from that source lot. Otherwise the decoded state
    /// gives "type", a full CLR type name compared with typeof(...).ToString(), and "data", the
    /// saved object state. The code then branches on that type.
    /// </summary>
    private IEnumerator OnEndDragLotFavoritesIE(Lot lot)
    {
        Lot sourceLot = null;
        if (!String.IsNullOrEmpty(lot.sourceLotId))
        {
            // The callback keeps the first returned lot. If none comes back, sourceLot stays null
            // and the later branches report "cant create object" or "wrong fav lot".
            yield return CatalogObjectStatic.GetLotsByIds(new List<string> { lot.sourceLotId }, (sres) =>
            {
                if (sres.lots != null && sres.lots.Count > 0)
                    sourceLot = sres.lots[0];
            });
        }

        if (!lot.HasModifier("ObjectState"))
        {
            if (sourceLot == null)
            {
                UITHintManager.ShowHintFromTranslation("wrong fav lot");
                yield break;
            }
            OnEndDragLotFurniture(sourceLot);
            yield break;
        }
        var hLot = JSON.JsonDecodeH(lot.Get2DModifierValue("ObjectState", ""));
        var type = CUtility.TryGetString(hLot, "type");
        var sObj = CUtility.TryGetString(hLot, "data");

        // For windows and doors, the closest wall is tracked every frame while the button is held,
        // so hoveredWall is set when the hole is created after release.
        var objectIsHole = type.Equals(typeof(UFWindow).ToString()) || type.Equals(typeof(UFDoor).ToString());
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
            if (objectIsHole)
                PlanManager.hoveredWall = FUtilities.FindClosestWall(FUtilities.MouseRayToPlanePos);
        }

        // The furniture is created from sourceLot. After one frame, the saved FSFurniture state is
        // applied over it with id reset to 0. A null sourceLot makes AddLotToScene return null,
        // which leads to the hint.
        if (type.Equals(typeof(FurnitureControl).ToString()))
        {
            var pobj = AddFurnitureToScene(currentFlat.currentFloor, sourceLot) as FurnitureControl;
            yield return null;
            if (pobj != null)
            {
                var hFurn = JSON.JsonDecodeH(sObj);
                if (hFurn != null)
                {
                    var errors = new List<String>();
                    // The same list is passed for both error arguments of the FSFurniture
                    // constructor.
                    var fFurn = new FSFurniture(hFurn, ref errors, ref errors);
                    fFurn.id = 0;
                    pobj.UpdateFromFS(fFurn);
                }
                else
                {
                    UITHintManager.ShowHintFromTranslation("cant create object");
                }
            }
            else
            {
                UITHintManager.ShowHintFromTranslation("cant create object");
            }
        }
        else if (type.Equals(typeof(GroupControl).ToString()))
        {
            // A group favorite becomes a temporary GroupFurniture lot whose GroupLotsParameters
            // holds the saved data. The group coroutine then runs nested inside this one.
            var l = new Lot() { groupType = CatalogType.GroupFurniture };
            l.Set2DModifierValues("GroupLotsParameters", new List<string>() { sObj });
            yield return OnEndDragLotGroupFurnitureIE(l);
        }
        else if (type.Equals(typeof(Room).ToString()))
        {
            // Room designs can only be applied in 2D.
            if (URGui.in3D)
            {
                Show2dWarning();
                yield break;
            }

            // Builds a temporary TypalRoom lot. The room type id goes into GetRoomTypeAsDesign and
            // the saved flat, as UTF-8 bytes, goes into unity3dBytes. This makes ApplyDesign
            // deserialize those bytes instead of downloading a design.
            var l = new Lot() { groupType = CatalogType.TypalRoom, typeOnPlan = PlanObjectType.None };
            l.Set2DModifierValues("GetRoomTypeAsDesign", new List<string>() { CUtility.TryGetString(hLot, "roomTypeId") });
            l.unity3dBytes = System.Text.Encoding.UTF8.GetBytes(sObj);
            yield return ApplyDesign(l);
        }
        else if (objectIsHole)
        {
            // The mouse was already released by the loop above, so the hole coroutine's own wait
            // ends at once. That coroutine leaves the created hole in lastAddedHole, or null if
            // none was created.
            yield return OnEndDragLotHoleIE(sourceLot);
            if (lastAddedHole != null)
            {
                var hHole = JSON.JsonDecodeH(sObj);
                if (hHole != null)
                {
                    var errors = new List<String>();
                    if (type.Equals(typeof(UFWindow).ToString()))
                    {
                        var fHole = new FSWindow(hHole, ref errors, ref errors);
                        fHole.id = 0;
                        // The saved id, startPointDist and wallId are replaced with 0, -1 and 0
                        // before the state is applied, so the saved wall placement values are not
                        // reused.
                        fHole.startPointDist = -1;
                        fHole.wallId = 0;
                        (lastAddedHole as UFWindow).UpdateFromFS(fHole);
                    }
                    else
                    {
                        var fHole = new FSDoor(hHole, ref errors, ref errors);
                        fHole.id = 0;
                        fHole.startPointDist = -1;
                        fHole.wallId = 0;
                        (lastAddedHole as UFDoor).UpdateFromFS(fHole);
                    }
                }
                else
                {
                    UITHintManager.ShowHintFromTranslation("cant create object");
                }
            }
        }
        else if (type.Equals(typeof(LightSourceControl).ToString()))
        {
            // Light sources go straight through AddLotToScene, not AddFurnitureToScene, so they
            // get no facing correction and no favorites registration here.
            var pobj = AddLotToScene(currentFlat.currentFloor, sourceLot) as LightSourceControl;
            yield return null;
            if (pobj != null)
            {
                var hLight = JSON.JsonDecodeH(sObj);
                if (hLight != null)
                {
                    var polPos = FUtilities.MouseRayToPlanePos;
                    var errors = new List<String>();
                    var fLight = new FSLightSource(hLight, ref errors, ref errors);
                    fLight.id = 0;
                    // x and z come from the cursor's plan point and the height from the saved
                    // state. For example, a cursor at (2, 0, 5) and a saved y of 2.4 give (2, 2.4,
                    // 5). The rotation is reset to zero.
                    fLight.position = new Vector3(polPos.x, fLight.position.y, polPos.z);
                    fLight.rotationEuler = Vector3.zero;
                    pobj.UpdateFromFS(fLight);
                }
                else
                {
                    UITHintManager.ShowHintFromTranslation("cant create object");
                }
            }
            else
            {
                UITHintManager.ShowHintFromTranslation("cant create object");
            }
        }
    }

    /// <summary>
    /// Shared by the Furniture, PlanElements, Light, Mixers and Piles categories. PlanElements are
    /// refused in 3D. The user's own Furniture lot is refused with a hint while it has no
    /// unity3dURL. Everything else is placed at once.
    /// </summary>
    private Int32 OnEndDragLotFurniture(Lot lot)
    {
        if (lot.groupType == CatalogType.PlanElements
            && URGui.in3D)
        {
            Show2dWarning();
            return 0;
        }
        
        if (lot.isMyLot && lot.groupType == CatalogType.Furniture)
        {
            if (String.IsNullOrEmpty(lot.unity3dURL))
            {
                UITHintManager.ShowHintFromTranslation("model now on import");
                return 0;
            }
        }

        AddFurnitureToScene(currentFlat.currentFloor, lot);
        return 0;
    }

    /// <summary>
    /// Places the lot through AddLotToScene and, if an object results, starts its catalog drag. The
    /// result is cast to FurnitureControl, so it expects a lot type that AddLotToScene turns into
    /// furniture.
    /// </summary>
    private static POPObject AddFurnitureToScene(Floor floor, Lot lot)
    {
        POPObject pobj = AddLotToScene(floor, lot);
        if (pobj != null)
        {
            var fcontrol = pobj as FurnitureControl;
            ((fcontrol)).gameObject.SendMessage("StartDragFromCatalog");
            // In 3D, a positive dot product means the object's forward and the camera's forward
            // point the same way, so its front faces away from the viewer. It is then turned 180°
            // about world up. For example, both forwards (0, 0, 1) give a dot of 1 and trigger the
            // turn.
            if (URGui.in3D)
            {
                if (Vector3.Dot(fcontrol.transform.forward, CCamera.main.transform.forward) > 0)
                    fcontrol.transform.Rotate(Vector3.up, 180, Space.World);
            }
            // Registers the dragged lot and object with the custom favorites manager.
            UGlobalParameters.handler.hcp.customFavManager.SetDraggedlot(lot, fcontrol);
        }
        return pobj;
    }

    /// <summary>
    /// The work runs in OnEndDragLotGroupFurnitureIE; the callback returns 3 at once.
    /// </summary>
    private Int32 OnEndDragLotGroupFurniture(Lot lot)
    {
        StartCoroutine(OnEndDragLotGroupFurnitureIE(lot));
        return 3;
    }

    /// <summary>
    /// Shows a warning balloon. One of its two actions does nothing; the other calls URGui's plan
    /// toggle.
    /// </summary>
    private static void Show2dWarning()
    {
        ConfirmBaloonGUI.handler.CreateConfirmationBaloon(
            LanguageManager.GetTranslateWord("warning"),
            LanguageManager.GetTranslateWord("187_object_only_2d"),
            () => {},
            () => {URGui.handler.OnPlanToggleClick();},
            true);
    }

    /// <summary>
    /// Waits for release, ignores drops outside the space limiter, then collects the group data. It
    /// loads every member lot by id, creates each member, waits for all of them to initialize,
    /// wraps them in a new group at the cursor, and records one compound undo entry.
    /// </summary>
    private IEnumerator OnEndDragLotGroupFurnitureIE(Lot lot)
    {
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
        }

        if (SpaceLimiter.OutOfLimit(FUtilities.MouseRayToPlanePos, false))
        {
            yield break;
        }

        // CollectGroupData fills lot.GroupData (lotIds, center, objs). An empty id list ends the
        // drop with the "create group error" hint.
        yield return lot.CollectGroupData();
        if (lot.GroupData.lotIds == null || lot.GroupData.lotIds.Count <= 0)
        {
            UITHintManager.ShowHintFromTranslation("create group error");
            yield break;
        }
        var ids = lot.GroupData.lotIds;
        var center = lot.GroupData.center;
        var objs = lot.GroupData.objs;
        List<Lot> lots = null; 
        // The lots are fetched before the loop so that FindLotById below can find them.
        yield return CatalogObjectStatic.GetLotsByIds(ids, (sres) =>
            {
                lots = sres.lots;
            });
        if (lots.Count <= 0)
        {
            Debug.Log("Count wrong");
            yield break; // all object must be loaded before use
        }
        List<POPObject> furns = new List<POPObject>();

        for (int i = 0; i < objs.Count; i++)
        {
            // Members without a lotId, or whose lot cannot be found or placed, are skipped without
            // a message.
            Hashtable o = objs[i] as Hashtable;
            string lotId = (string)CUtility.TryGetValue(o, "lotId", String.Empty);
            if (!String.IsNullOrEmpty(lotId))
            {
                var objLot = CatalogObjectStatic.FindLotById(lotId);
                if (objLot != null)
                {
                    var popObj = AddLotToScene(currentFlat.currentFloor, objLot);
                    if (popObj != null)
                    {
                        var state = CUtility.TryGetHash(o, "state");
                        if (state != null)
                        {
                            // A saved state is applied as a whole, with its id reset to 0.
                            if (state.ContainsKey("id"))
                            {
                                state["id"] = 0;
                            }
                            popObj.Deserialize(JSON.JsonEncodeH(state), null);
                        }
                        else
                        {
                            // Members without a saved state use older fields. The position is
                            // stored relative to the group center: for example, a position of (5,
                            // 0, 3) with a center of (4, 0, 2) gives a localPosition of (1, 0, 1).
                            // The full Euler angles go to eulerOf3DObject, but the transform gets
                            // only the Y rotation.
                            popObj.transform.localPosition = Extensions.ParseVector((string)CUtility.TryGetValue(o, "position", "(0, 0, 0)")) - center;
                            popObj.eulerOf3DObject = Extensions.ParseVector((string)CUtility.TryGetValue(o, "rotation", "(0, 0, 0)"));
                            popObj.transform.rotation = Quaternion.Euler(new Vector3(0f, popObj.eulerOf3DObject.y, 0f));

                            if (o.ContainsKey("size"))
                                popObj.transform.localScale = Extensions.ParseVector((string)CUtility.TryGetValue(o, "size", popObj.transform.localScale.ToString("f3")));

                            List<FSSurface> colors = null;
                            ArrayList arrColors = CUtility.TryGetArray(o, "colors");
                            // When colors are saved, they are applied through SetupColors and
                            // setsSetuped is marked true. Otherwise the lot's default sets are
                            // applied. Either way the member is cast to SurfacedObject.
                            if (arrColors != null && arrColors.Count > 0)
                            {
                                colors = new List<FSSurface>();
                                for (Int32 j = 0; j < arrColors.Count; j++)
                                {
                                    Hashtable cols = arrColors[j] as Hashtable;
                                    if (cols != null)
                                    {
                                        var col = new FSSurface(cols);
                                        if (col != null)
                                            colors.Add(col);
                                    }
                                }
                                StartCoroutine((popObj as SurfacedObject).SetupColors(colors, true));
                                (popObj as SurfacedObject).setsSetuped = true;
                            }
                            else
                            {
                                StartCoroutine((popObj as SurfacedObject).SetupSets(objLot));
                            }
                        }
                        // In 3D, advanced contours get their 3D geometry built at once.
                        if (URGui.in3D && popObj is AdvContour)
                            (popObj as AdvContour).Build3D();
                        furns.Add(popObj);
                    }
                }
            }
        }
        // Blocks until every created member reports IsInited; this wait has no timeout.
        for (Int32 i = 0; i < furns.Count; i++)
        {
            while (!furns[i].IsInited)
                yield return null;
        }

        // The group is sized from its members and moved to the cursor's plan point. Its height is
        // kept at the bounds center so only x and z follow the mouse.
        var gr = currentFlat.currentFloor.AddGroup();
        gr.lot = lot;
        gr.AddFurnitures(furns);
        gr.UpdateSize();
        Vector3 pos = FUtilities.MouseRayToPlanePos;
        pos.y = gr.groupBounds.center.y;
        gr.MoveToPosition(pos);

        gr.Name = lot.caption;
        // In 2D, the selection is cleared and two frames pass. In 3D, the code waits up to 20
        // real-time seconds per member for its instanceGO before positioning the group in 3D.
        if (!URGui.in3D)
        {
            MultiselectManager.UnselectAll(true);
            yield return null;
            yield return null;
        }
        else
        {
            for (Int32 i = 0; i < furns.Count; i++)
            {
                var startInstTime = Time.realtimeSinceStartup;
                while (furns[i].instanceGO == null)
                {
                    yield return null;
                    if (Time.realtimeSinceStartup - startInstTime > 20f)
                    {
                        break;
                    }
                }
            }
            gr.Update3DPosition(Vector3.zero);
        }

        gr.UpdateOFFurns();

        // Undo gets one URAddPOPObj per member, then the group's own add, group and select
        // commands. They are inserted as a single URList, after the group has been selected.
        List<ICommand> comms = new List<ICommand>();
        for (Int32 i = 0; i < furns.Count; i++)
            comms.Add(new URAddPOPObj(furns[i]));
        if (URGui.in2D)
            MultiselectManager.Selected = gr;
        else
            MultiselectManager.SelectObject(gr.Root3D);
        comms.Add(new URAddPOPObj(gr));
        comms.Add(new URGroup(gr));
        comms.Add(new URSelectObject(gr));
        UndoRedo.InsertIntoUndoRedo(new URList(comms));
    }

    /// <summary>
    /// In 3D with the button still held, it only waits for release and shows the 2D-only warning.
    /// In every other case the label is added at once.
    /// </summary>
    private Int32 OnEndDragLotLabel(Lot lot)
    {
        if (URGui.in3D && InputVCR.handler.GetMouseButton(0))
        {
            StartCoroutine(WaitForMouseUpAndShowOnly2D());
            return 3;
        }
        StartCoroutine(OnEndDragLotLabelIE(lot));
        return 0;
    }

    private IEnumerator OnEndDragLotLabelIE(Lot lot)
    {
        // AddLabel may return null, in which case nothing else happens. Otherwise the label gets a
        // freshly allocated id and starts its catalog drag.
        var lc = currentFlat.currentFloor.AddLabel(lot);
        if (lc == null)
            yield break;
        lc.id = POPObject.AllocateId;
        lc.gameObject.SendMessage("StartDragFromCatalog");
        yield break;
    }

    /// <summary>
    /// Waits for the left button to be released, then shows the 2D-only warning.
    /// </summary>
    private IEnumerator WaitForMouseUpAndShowOnly2D()
    {
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
        }
        Show2dWarning();
    }

    private Int32 OnEndDragLotWallType(Lot lot)
    {
        StartCoroutine(OnEndDragLotWallTypeIE(lot));
        return 3;
    }

    /// <summary>
    /// While the button is held, hoveredWall follows the closest wall to the cursor (using
    /// FindClosestWall's second argument, true). On release, AddLotToScene's Walls branch applies
    /// the lot to that wall or shows a hint.
    /// </summary>
    private IEnumerator OnEndDragLotWallTypeIE(Lot lot)
    {
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
            PlanManager.hoveredWall = FUtilities.FindClosestWall(FUtilities.MouseRayToPlanePos, true);
        }
        AddLotToScene(currentFlat.currentFloor, lot);
    }

    /// <summary>
    /// Acts only if the button is still held when the drag ends; otherwise the drop does nothing.
    /// </summary>
    private Int32 OnEndDragLotContourElement(Lot _l)
    {
        if ( InputVCR.handler.GetMouseButton(0))
        {
            StartCoroutine(OnEndDragLotContourElementIE(_l));
        }        
        return 0;
    }

    /// <summary>
    /// Adds the contour element, resets it and starts its catalog drag. The loop afterwards only
    /// keeps the coroutine alive until release.
    /// </summary>
    private IEnumerator OnEndDragLotContourElementIE(Lot _l)
    {
        if ( _l == null)
            yield break;

        var contour = currentFlat.currentFloor.AddContourElement(_l); 
        contour.Reset();
        contour.gameObject.SendMessage("StartDragFromCatalog");
        while ( InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
        }
    }

    /// <summary>
    /// Like the contour element, this acts only while the button is still held.
    /// </summary>
    private Int32 OnEndDragLotRoof(Lot _l)
    {
        if (InputVCR.handler.GetMouseButton(0))
        {
            StartCoroutine(OnEndDragLotRoofIE(_l));
        }
        return 0;
    }

    /// <summary>
    /// Roofs are 2D only. The roof is added and starts its catalog drag, and the coroutine then
    /// waits for release.
    /// </summary>
    private IEnumerator OnEndDragLotRoofIE(Lot _l)
    {
        if (_l == null)
            yield break;

        if (URGui.in3D)
        {
            Show2dWarning();
            yield break;
        }

        currentFlat.currentFloor.AddRoof(_l).StartDragFromCatalog();
        
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
        }
    }

    /// <summary>
    /// Acts only while the button is still held.
    /// </summary>
    private Int32 OnEndDragLotAdvancedContour(Lot _l)
    {
        if (InputVCR.handler.GetMouseButton(0))
        {
            StartCoroutine(OnEndDragLotAdvancedContourIE(_l));
        }
        return 0;
    }

    /// <summary>
    /// 2D only. AddLotToScene creates the contour and its start points, and the result is cast to
    /// AdvContour to start the drag.
    /// </summary>
    private IEnumerator OnEndDragLotAdvancedContourIE(Lot _l)
    {
        if (_l == null)
            yield break;
        if (URGui.in3D)
        {
            Show2dWarning();
            yield break;
        }
        (AddLotToScene(currentFlat.currentFloor, _l) as AdvContour).gameObject.SendMessage("StartDragFromCatalog");
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
        }
    }

    /// <summary>
    /// Places the light source at once and starts its drag. Like AddFurnitureToScene, it registers
    /// the lot with the custom favorites manager.
    /// </summary>
    private Int32 OnEndDragLotLightSource(Lot _l)
    {
        POPObject pobj = AddLotToScene(currentFlat.currentFloor, _l);
        if (pobj != null)
        {
            var lcontrol = pobj as LightSourceControl;
            lcontrol.gameObject.SendMessage("StartDragFromCatalog");
            
            UGlobalParameters.handler.hcp.customFavManager.SetDraggedlot(_l, lcontrol);
        }
        return 0;
    }

    /// <summary>
    /// Acts only if the button is still held when the drag ends, but returns 3 either way.
    /// </summary>
    private Int32 OnEndDragLotCommon(Lot _l)
    {
        if (InputVCR.handler.GetMouseButton(0))
        {
            StartCoroutine(OnEndDragLotCommonIE(_l));
        }
        return 3;
    }

    /// <summary>
    /// After release, it ignores null lots and drops outside the limiter, and refuses lots with the
    /// IsSimpleSize modifier. It then loads the lot's objects and, if a sourceGO results,
    /// instantiates it.
    /// </summary>
    private IEnumerator OnEndDragLotCommonIE(Lot l)
    {
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
        }

        if (l == null)
            yield break;

        if (SpaceLimiter.OutOfLimit(FUtilities.MouseRayToPlanePos, false))
        {
            yield break;
        }
        
        if (l.HasModifier("IsSimpleSize"))
        {
            UITHintManager.ShowHintFromTranslation("simple size is obsolete");
            yield break;
        }

        yield return StartCoroutine(l.LoadObjects());

        if (l.sourceGO != null)
        {
            // Instantiate yields until the copy exists. Its Result is activated if needed, and
            // OnEndDragLot is broadcast to it and its children; receivers are optional.
            var wgo = l.sourceGO.Instantiate();
            yield return wgo;
            var go = wgo.Result;
            if (!go.activeSelf)
                go.SetActive(true);
            go.BroadcastMessage("OnEndDragLot", SendMessageOptions.DontRequireReceiver);
        }
    }


    /// <summary>
    /// Adds an SSize object with a newly allocated id and calls its OnEndDragLot.
    /// </summary>
    private void CreateSimpleSize()
    {
        currentFlat.currentFloor.AddSSize(POPObject.AllocateId).OnEndDragLot();
    }

    private Int32 OnEndDragLotPlinths(Lot lot)
    {
        StartCoroutine(OnEndDragLotPlinthsIE(lot));
        return 3;
    }

    /// <summary>
    /// After release, raycasts up to 1000 units against the floor layer only. Hitting a Room
    /// applies the plinth lot and confirms with a hint. A hit on a non-room object shows nothing. A
    /// miss shows the "setup wrong" hint.
    /// </summary>
    private IEnumerator OnEndDragLotPlinthsIE(Lot lot)
    {
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
        }

        RaycastHit hit;
        bool res = Physics.Raycast(CCamera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 1000f, 1 << LayerMask.NameToLayer("floor"));
        if (res)
        {
            var roomGot = CUtility.GetPOPObject(hit.collider.gameObject) as Room;
            if (roomGot != null)
            {
                roomGot.SetupLot(lot);
                UITHintManager.ShowHint(LanguageManager.GetTranslateWord("186_plinth_setuped"));
            }
        }
        else
        {
            UITHintManager.ShowHint(LanguageManager.GetTranslateWord("185_plinth_setup_wrong"));
        }
    }

    private Int32 OnEndDragLotPlinthsCeil(Lot lot)
    {
        StartCoroutine(OnEndDragLotPlinthsCeilIE(lot));
        return 3;
    }

    private IEnumerator OnEndDragLotPlinthsCeilIE(Lot lot)
    {
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
        }

        RaycastHit hit;
        // Ceiling plinths accept hits on either the floor or the ceil layer, then go through
        // SetupPlinthCeilLot.
        var mask = FUtilities.GetMaskForLayers(new[] { 
            LayerMask.NameToLayer("floor"),
            LayerMask.NameToLayer("ceil")
        });
        bool res = Physics.Raycast(CCamera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 1000f, mask);
        if (res)
        {
            var roomGot = CUtility.GetPOPObject(hit.collider.gameObject) as Room;
            if (roomGot != null)
            {
                roomGot.SetupPlinthCeilLot(lot);
                UITHintManager.ShowHint(LanguageManager.GetTranslateWord("186_plinth_setuped"));
            }
        }
        else
        {
            UITHintManager.ShowHint(LanguageManager.GetTranslateWord("185_plinth_setup_wrong"));
        }
    }

    private Int32 OnEndDragLotMaterials(Lot lot)
    {
        StartCoroutine(OnEndDragLotMaterialsIE(lot));
        return 3;
    }

    /// <summary>
    /// Applies a material or marker to the 3D surface under the cursor. It needs 3D, waits a frame
    /// after release, and ignores clicks on the interface. The hit must lead through
    /// ShowHintClickMe.forGO to a MaterialSetter, and the surface must not be locked and must allow
    /// colouring. Most refusals send DoDestroyHO to the clicked object or its forGO; the layer and
    /// furniture lock ends with a broadcast of it.
    /// </summary>
    private IEnumerator OnEndDragLotMaterialsIE(Lot lot)
    {
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
        }

        if (URGui.in2D)
        {
            UITHintManager.ShowHintFromTranslation("warning.setup.material.in2d");
            yield break;
        }

        yield return null;

        if (FUtilities.IsPointOnInterface())
            yield break;

        // Uses the 3D mask minus four helper layers, so the ray cannot stop on those layers.
        int mask = FUtilities.RemoveLayersFromMask(URGui.mask3D, new int[]{
            LayerMask.NameToLayer("Substrate"),
            LayerMask.NameToLayer("MainPlane"),
            LayerMask.NameToLayer("3DControls"),
            LayerMask.NameToLayer("Ignore Raycast 3D")});

        Ray ray = CCamera.main.ScreenPointToRay(InputVCR.handler.mousePosition);
        RaycastHit hit;
        bool res = Physics.Raycast(ray, out hit, 1000, mask);
        if (res)
        {
            var go = hit.collider.gameObject;
            ShowHintClickMe baseClicker = go.GetComponent<ShowHintClickMe>();
            if (baseClicker == null)
            {
                Debug.LogWarning("ClickMe not found! " + go.name);
                go.SendMessage("DoDestroyHO");
                UITHintManager.ShowHintFromTranslation("513_dont_paint");
                yield break;
            }

            MaterialSetter mset = baseClicker.forGO.GetComponent<MaterialSetter>();
            if (mset == null)
            {
                Debug.LogWarning("MaterialSetter not found! " + baseClicker.forGO);
                baseClicker.forGO.SendMessage("DoDestroyHO", SendMessageOptions.DontRequireReceiver);
                UITHintManager.ShowHintFromTranslation("513_dont_paint");
                yield break;
            }

            Boolean customLocked = false;

            // Each global Disable* flag locks its own surface kind: ceil, floor and Wall3D by
            // layer, and windows and doors by the "UFHole" tag.
            if (UGlobalParameters.DisableCustomizationCeils && baseClicker.forGO.layer == LayerMask.NameToLayer("ceil"))
            {
                customLocked = true;
            }
            if (UGlobalParameters.DisableCustomizationFloors && baseClicker.forGO.layer == LayerMask.NameToLayer("floor"))
            {
                customLocked = true;
            }
            if (UGlobalParameters.DisableCustomizationWalls && baseClicker.forGO.layer == LayerMask.NameToLayer("Wall3D"))
            {
                customLocked = true;
            }
            if (UGlobalParameters.DisableCustomizationWinDoors && baseClicker.forGO.CompareTag("UFHole"))
            {
                customLocked = true;
            }

            POPObject pbj = CUtility.GetPOPObject(go);
            if (pbj != null)
            {
                // Furniture is also locked when it cannot be edited or is not customable. Any
                // object outside the space limiter is locked as well and gets its own hint.
                FurnitureControl fobj = pbj as FurnitureControl;
                if (fobj != null && fobj != null)
                    if (!fobj.canBeEdited || !fobj.isCustomable)
                        customLocked = true;

                if (pbj.IsOutOfLimit)
                {
                    UITHintManager.ShowHintFromTranslation("object outside the grid");
                    customLocked = true;
                }
            }
            if (customLocked)
            {
                Debug.LogWarning("Custome color locked for this GO! " + baseClicker.forGO);
                baseClicker.forGO.BroadcastMessage("DoDestroyHO");
                yield break;
            }
            Lot setupedLot = null;
            MeshMatConfig conf = null;
            // Prefers the config whose renderer is the one the ray hit, and falls back to the
            // first config. A MaterialSetter with no configs cannot be painted.
            for (int i = 0; i < mset.confs.Count; i++)
            {
                if (mset.confs[i].mr == go.GetComponent<Renderer>())
                {
                    conf = mset.confs[i];
                    setupedLot = conf.setupedLot;
                    break;
                }
            }
            if (conf == null)
            {
                if (mset.confs.Count > 0)
                {
                    conf = mset.confs[0];
                    setupedLot = conf.setupedLot;
                }
                else
                {
                    baseClicker.forGO.SendMessage("DoDestroyHO");
                    UITHintManager.ShowHintFromTranslation("513_dont_paint");
                    Debug.LogWarning("MaterialSetter.configs is zero");
                    yield break; // not a material for setup
                }
            }
            
            if (!conf.canBeColored)
            {
                UITHintManager.ShowHintFromTranslation("513_dont_paint");
                yield break;
            }

            // The global UI stays disabled from here until the material has been applied, at the
            // end of this method.
            GLobalUI.enableGlobalUI = false;

            SetterInfo info1 = new SetterInfo(conf.id, setupedLot);
            var cc = go.GetComponent<ColorChanger>();
            // If the clicked object's ColorChanger saved a colour for this shared material, that
            // colour is written back before MatMod captures the material.
            if (cc != null && cc.savedColors.ContainsKey(conf.mr.sharedMaterials[conf.matIndx]))
            {
                conf.mr.sharedMaterials[conf.matIndx].color = cc.savedColors[conf.mr.sharedMaterials[conf.matIndx]];
            }
            info1.mod = new MatMod(conf.mr.sharedMaterials[conf.matIndx]);

            var info = new SetterInfo(conf.id, lot);

            // The undo subject is re-read from forGO, not from the hit object. InitURState before
            // and CheckAddUR after bracket the material change.
            pbj = CUtility.GetPOPObject(baseClicker.forGO);
            if (pbj != null)
                pbj.InitURState();

            UGlobalParameters.EnableAnimationRing = true;
            // The lot's texture is loaded before the SetupMatConfigFromLot message, so the setter
            // receives a lot whose texture is ready.
            yield return StartCoroutine(lot.LoadSourceTex(false));
            baseClicker.forGO.SendMessage("SetupMatConfigFromLot", info);
            // If the view switched to 2D while this ran, the object is told to refresh for 2D.
            if (URGui.in2D)
                baseClicker.forGO.SendMessage("OnGoTo2D", SendMessageOptions.DontRequireReceiver);

            if (MaterialSetterGUI.handler.panoramaUI.gameObject.activeSelf)
                MaterialSetterGUI.handler.panoramaUI.UpdatePreviewForGO(baseClicker.forGO);


            if (pbj != null)
                pbj.CheckAddUR();

            UGlobalParameters.EnableAnimationRing = false;
            GLobalUI.enableGlobalUI = true;

            if (callBack != null)
            {
                callBack.Invoke();
                callBack = null;
            }
        }
    }

    /// <summary>
    /// In 3D with the button still held, it only waits for release and shows the 2D-only warning. A
    /// lot with GetRoomTypeAsDesign applies a design to the room under the cursor; any other lot
    /// downloads a full layout from unity3dURL.
    /// </summary>
    private Int32 OnEndDragLotTypalRoom(Lot _lot)
    {
        if (URGui.in3D && InputVCR.handler.GetMouseButton(0))
        {
            StartCoroutine(WaitForMouseUpAndShowOnly2D());
            return 3;
        }

        if (_lot.HasModifier("GetRoomTypeAsDesign"))
            StartCoroutine(ApplyDesign(_lot));
        else
            StartCoroutine(PreloadRoom(_lot.unity3dURL));

        return 3;
    }

    /// <summary>
    /// Needs a design source (a URL or bytes) and a room under the cursor. It deserializes the
    /// bytes or downloads the flat, picks a source room, and copies its design onto the target
    /// room. Busy is set once loading starts and cleared at the end on every later path.
    /// </summary>
    private IEnumerator ApplyDesign(Lot l)
    {
        while (InputVCR.handler.GetMouseButton(0))
            yield return null;
        yield return null;
        if (String.IsNullOrEmpty(l.unity3dURL) && l.unity3dBytes == null)
        {
            UITHintManager.ShowHintFromTranslation("Design not ready");
            yield break;
        }

        var targetRoom = Room.GetRoomUnderPoint(FUtilities.MouseRayToPlanePos);
        if (targetRoom == null)
        {
            UITHintManager.ShowHint("Can be aply only to room!");
            yield break;
        }

        UGlobalParameters.Busy = true;
        FSFlat designFlat = null;
        string errorText = "";
        // Inline bytes take priority over the URL. A failed deserialize sets errorText, and so
        // does the download's error callback.
        if (l.unity3dBytes != null)
        {
            designFlat = ProjectSaverStatic.DeserializeProject(l.unity3dBytes);
            if (designFlat == null) errorText = "Deserialize project error!";
        }
        else
        {
            yield return StartCoroutine(AutodesignManager.handler.LoadDisignFlat(l.unity3dURL, (flat) => { designFlat = flat; }, (err) => { errorText = err; }));
        }
        if (!String.IsNullOrEmpty(errorText))
        {
            UITHintManager.ShowHint("Apply design error: " + errorText);
        }
        else
        {
            var roomTypeId = l.Get2DModifierValue("GetRoomTypeAsDesign");
            FSRoom designRoom = null;
            FSFloor designFloor = null;
            if (designFlat != null && designFlat.floors != null)
            {
                // A flat with exactly one floor holding exactly one room uses that room whatever
                // its type. Otherwise floors are scanned in order for the first room whose sType
                // equals the requested id. For example, with the id "kitchen" and floor 0 holding
                // [bedroom, kitchen], room 1 of floor 0 is chosen.
                for (var i = 0; i < designFlat.floors.Count; i++)
                {
                    if (designFlat.floors[i] != null && designFlat.floors[i].rooms != null)
                    {
                        if (designFlat.floors.Count == 1 && designFlat.floors[i].rooms.Count == 1)
                        {
                            designRoom = designFlat.floors[i].rooms[0];
                            designFloor = designFlat.floors[i];
                            break;
                        }
                        for (var j = 0; j < designFlat.floors[i].rooms.Count; j++)
                        {
                            if (designFlat.floors[i].rooms[j] != null && designFlat.floors[i].rooms[j].sType == roomTypeId)
                            {
                                designRoom = designFlat.floors[i].rooms[j];
                                designFloor = designFlat.floors[i];
                                break;
                            }
                        }
                        if (designRoom != null)
                            break;
                    }
                }
            }
            // If no room matches, nothing is applied and no hint is shown.
            if (targetRoom != null && designRoom != null)
            {
                yield return AutodesignManager.handler.ApplyDisignFrom(designRoom, targetRoom, designFloor);
            }
        }
        UGlobalParameters.Busy = false;
    }

    /// <summary>
    /// After release, asks for confirmation. One action does nothing. The other rebuilds the
    /// project from conf via CreateFlatConf, with no substrates and applyGlobals false, and then
    /// centers the camera.
    /// </summary>
    private IEnumerator OnEndDragTypalRoomIE(FSFlat conf)
    {
        while (InputVCR.handler.GetMouseButton(0))
            yield return null;

        ConfirmBaloonGUI.handler.CreateConfirmationBaloon(
            LanguageManager.GetTranslateWord("warning"),
            LanguageManager.GetTranslateWord("182_typal_warning"),
            LanguageManager.GetTranslateWord("217_yes"),
            LanguageManager.GetTranslateWord("218_no"),
            () =>
            {
            },
            () =>
            {
                CommonHelper.RunCoroutine(CreateFlatConf(conf, null, false), () =>
                {
                    CommonHelper.RunCoroutine(CameraControlFunctions.CenterCamera());
                });
            },
            true,
            true);
    }

    /// <summary>
    /// Does nothing for a null lot; otherwise it downloads and builds from the lot's unity3dURL.
    /// </summary>
    public IEnumerator CreateTypalRoomFromLot(Lot _lot)
    {
        if (_lot == null)
            yield break;

        yield return StartCoroutine(CreateTypalRoomFromLot(_lot.unity3dURL));
    }

    /// <summary>
    /// Busy stays true across the download and the build. With addNear, only the first floor of the
    /// downloaded flat is copied next to the existing floors. Without it, the whole project is
    /// replaced through CreateFlatFromBytes. A download error is only logged.
    /// </summary>
    public IEnumerator CreateTypalRoomFromLot(string urlFile, Boolean addNear = false, Hashtable substrates = null)
    {
        UGlobalParameters.Busy = true;

        var www = WWWHelper.GetUWR(urlFile);
        // The callback replaces www, so the error and data checked below come from the request it
        // hands back.
        yield return StartCoroutine(WWWHelper.ThreeTriesWebRequest(www, w => { www = w; }));
        if (String.IsNullOrEmpty(www.error))
        {
            if (addNear)
            {
                var conf = ProjectSaverStatic.DeserializeProject(www.downloadHandler.data);
                if (conf != null && conf.floors != null && conf.floors.Count > 0)
                {
                    yield return StartCoroutine(FloorsManager.CreateCopyNear(conf.floors[0]));
                }
            }
            else
            {
                yield return StartCoroutine(CreateFlatFromBytes(www.downloadHandler.data, substrates));
            }

        }
        else
        {
            Debug.LogError(www.error);
        }

        UGlobalParameters.Busy = false;
    }

    /// <summary>
    /// Downloads a layout, checks that it deserializes to at least one floor, and works on that
    /// first floor. After release and one more frame, it starts the confirmation that replaces the
    /// project.
    /// </summary>
    private IEnumerator PreloadRoom(String url)
    {
        if (String.IsNullOrEmpty(url))
            yield break;
        
        LoadManager.DownloadItem di = new LoadManager.DownloadItem(url, false);
        yield return new WaitUntil(() => di.isDone);
        if (di.isError || di.bytes == null)
        {
            Debug.LogError("Error preload room " + di.error + " from " + url);
            yield break;
        }
        var conf = ProjectSaverStatic.DeserializeProject(di.bytes);
        if (conf == null || conf.floors == null || conf.floors.Count <= 0)
        {
            Debug.LogErrorFormat("Error deserialize flat from {0}", url);
            yield break;
        }
        var flConfig = conf.floors[0];

        // Dictionary.Add throws on a duplicate point id, and the lookups below throw for a wall
        // whose point id is not in the floor.
        var pointsById = new Dictionary<Int32, FSPoint>();
        for (var i = 0; i < flConfig.points.Count; i++)
        {
            pointsById.Add(flConfig.points[i].id, flConfig.points[i]);
        }
        var wallsPoints = new List<Vector3>();
        var mPos = FUtilities.MouseRayToPlanePos;
        // Each wall adds its end point and then its start point, offset by the cursor's plan
        // point. For example, a point at (3, 0, 2) with the cursor at (1, 0, 1) becomes (2, 0, 1).
        for (var i = 0; i < flConfig.walls.Count; i++)
        {
            var wall = flConfig.walls[i];
            wallsPoints.Add(pointsById[wall.pointEnd].Position - mPos);
            wallsPoints.Add(pointsById[wall.pointStart].Position - mPos);
        }
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
        }
        yield return null;
        StartCoroutine(OnEndDragTypalRoomIE(conf));
    }

    /// <summary>
    /// Switches view with ChangeView(0, null), clears the current project and resizes the space
    /// limiter around the cursor. It then builds the 2D flat under a progress bar and, if the
    /// editor is now in 3D, builds 3D and waits for rooms and furniture. conf must have at least
    /// one floor, because floors[0] is read before the build.
    /// </summary>
    public IEnumerator CreateFlatConf(FSFlat conf, Hashtable substrates = null, bool applyGlobals = true)
    {
        URGui ug = URGui.handler;
        if (ug == null) yield break;

        yield return ug.ChangeView(0, null);

        currentProject.Clear();
        SpaceLimiter.handler.UpdateLimitAreaByBounds(FUtilities.GetBoundsFor(conf.floors[0], FUtilities.MouseRayToPlanePos));
        UGlobalParameters.Busy = true;

        // The progress bar's step count comes from the floor count, and the null-conditionals pass
        // null when conf or its floors are null.
        ProgressBarController pbc = new ProgressBarController(Flat2DBuilder.Build2DFlatProgressStepsCount(conf?.floors?.Count));

        // Build failures are reported only through the hint callback; the code below still runs.
        yield return currentProject.Build2DFlat(conf, () =>
        {
            UITHintManager.ShowHintFromTranslation("error_open_project1");
        }, false, substrates, pbc);

        pbc.Stop();
        SpaceLimiter.UpdateCurrent();
        UGlobalParameters.Busy = false;
        URGui.handler.ResetSavedCameraPosition();

        if (ug != null)
        {
            if (URGui.in3D)
            {
                yield return ReadCreateManager.WaitForLoadedAllRooms2D(currentFlat.currentFloor);
                yield return null;
                yield return currentProject.Flat3DBuilder.Build3D(null, null);
                yield return ReadCreateManager.WaitForLoadedAllFurnitures(currentFlat.currentFloor);
            }
        }
    }


    /// <summary>
    /// Bytes that do not deserialize are dropped without a message.
    /// </summary>
    public IEnumerator CreateFlatFromBytes(byte[] bytes, Hashtable substrates = null)
    {
        var conf = ProjectSaverStatic.DeserializeProject(bytes);

        if (conf == null) yield break;

        yield return StartCoroutine(CreateFlatConf(conf, substrates, true));
    }

    private Int32 OnEndDragLotWallTemplate(Lot lot)
    {
        StartCoroutine(OnEndDragLotWallTemplateIE(lot));
        return 3;
    }

    /// <summary>
    /// Applies a wall template lot to the part under the cursor. It needs 3D, a hit on a Wall3D,
    /// floor or ceil collider that leads to a MaterialSetter, and no customization lock. The object
    /// must be a ModificableSurfacedObject whose runtime type matches the lot. The template is
    /// applied asynchronously, and the coroutine waits for its completion callback.
    /// </summary>
    private IEnumerator OnEndDragLotWallTemplateIE(Lot lot)
    {
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
        }

        if (URGui.in2D)
        {
            UITHintManager.ShowHintFromTranslation("warning.setup.material.in2d");
            yield break;
        }

        yield return null;

        if (FUtilities.IsPointOnInterface())
            yield break;

        // Only wall, floor and ceiling colliders count here, unlike the broader mask used for
        // materials.
        int maskWall = LayerMask.GetMask(new string[] { "Wall3D", "floor", "ceil" });

        Ray ray = CCamera.main.ScreenPointToRay(InputVCR.handler.mousePosition);
        RaycastHit hit;
        bool res = Physics.Raycast(ray, out hit, 1000, maskWall);
        if (!res)
        {
            UITHintManager.ShowHintFromTranslation("warning.canbestupetonwall");                
            yield break;
        }
        
        var go = hit.collider.gameObject;
        ShowHintClickMe baseClicker = go.GetComponent<ShowHintClickMe>();
        if (baseClicker == null)
        {
            Debug.LogWarning("ClickMe not found! " + go.name);
            go.SendMessage("DoDestroyHO");
            UITHintManager.ShowHintFromTranslation("513_dont_paint");
            yield break;
        }

        MaterialSetter mset = baseClicker.forGO.GetComponent<MaterialSetter>();
        if (mset == null)
        {
            Debug.LogWarning("MaterialSetter not found! " + baseClicker.forGO);
            baseClicker.forGO.SendMessage("DoDestroyHO");
            UITHintManager.ShowHintFromTranslation("513_dont_paint");
            yield break;
        }

        Boolean customLocked = false;

        if (UGlobalParameters.DisableCustomizationCeils && baseClicker.forGO.layer == LayerMask.NameToLayer("ceil"))
        {
            customLocked = true;
        }
        if (UGlobalParameters.DisableCustomizationFloors && baseClicker.forGO.layer == LayerMask.NameToLayer("floor"))
        {
            customLocked = true;
        }
        if (UGlobalParameters.DisableCustomizationWalls && baseClicker.forGO.layer == LayerMask.NameToLayer("Wall3D"))
        {
            customLocked = true;
        }
        if (UGlobalParameters.DisableCustomizationWinDoors && baseClicker.forGO.CompareTag("UFHole"))
        {
            customLocked = true;
        }
        if (customLocked)
        {
            Debug.LogWarning("Custome color locked for this GO! " + baseClicker.forGO);
            baseClicker.forGO.BroadcastMessage("DoDestroyHO");
            yield break;
        }

        ModificableSurfacedObject pobj = CUtility.GetPOPObject(baseClicker.forGO) as ModificableSurfacedObject;
        if (pobj == null)
        {
            Debug.LogWarningFormat("Error get popobject for {0}", baseClicker.forGO.name);
            baseClicker.forGO.BroadcastMessage("DoDestroyHO");
            yield break;
        }

        // Occurrences of ".," in the template data are replaced with ";" before use.
        var jsonTemplate = lot.Get2DModifierValue("WallTemplateData", "").Replace(".,", ";");
        if (String.IsNullOrEmpty(jsonTemplate))
        {
            Debug.LogWarningFormat("Error get slice data for lot {0}", lot.id);
            baseClicker.forGO.BroadcastMessage("DoDestroyHO");
            yield break;
        }

        // With no ApplicableToType, the template targets UFWallsPlan. The comparison is an exact
        // full type-name match, so a subclass of the named type does not qualify.
        var usuppTypes = lot.Get2DModifierValue("ApplicableToType");
        if (String.IsNullOrEmpty(usuppTypes))
        {
            usuppTypes = typeof(UFWallsPlan).ToString();
        }
        if (!usuppTypes.Equals(pobj.GetType().ToString()))
        {
            UITHintManager.ShowHintFromTranslation("warning.canbestupetonwall");
            yield break;
        }

        // InitURState before the change and CheckAddUR at the end bracket the template change for
        // undo.
        pobj.InitURState();

        UGlobalParameters.Busy = true;
        bool end = false;
        var templateData = JSON.JsonDecodeH(jsonTemplate);
        if (jsonTemplate != null)
        {
            pobj.ApplyTemplateForPart(baseClicker.forGO, jsonTemplate, () => { end = true; });
        }
        else
        {
            end = true;
        }
        // Polls each frame until ApplyTemplateForPart reports completion; Busy stays true for the
        // whole wait.
        while (!end)
        {
            yield return null;
        }
        UGlobalParameters.Busy = false;

        if (callBack != null)
        {
            callBack.Invoke();
            callBack = null;
        }
        pobj.CheckAddUR();
    }

    /// <summary>
    /// Registered for TilePattern; it does no placement and returns 3.
    /// </summary>
    private Int32 OnEndDragLotTilePattern(Lot lot)
    {
        return 3;
    }

    /// <summary>
    /// Yields one frame and ends.
    /// </summary>
    private IEnumerator OnEndDragLotLotTilePatternIE(Lot lot)
    {
        yield return null;
    }

    /// <summary>
    /// Public entry for doors and windows. In 3D it shows the 2D-only warning and returns 0.
    /// Otherwise the work runs through CommonHelper.RunCoroutine instead of this component's
    /// StartCoroutine.
    /// </summary>
    public Int32 OnEndDragLotHole(Lot lot)
    {
        if (URGui.in3D)
        {
            Show2dWarning();
            return 0;
        }
        CommonHelper.RunCoroutine(OnEndDragLotHoleIE(lot));
        return 3;
    }

    /// <summary>
    /// Set by OnEndDragLotHoleIE and read by the favorites path after it awaits that coroutine.
    /// Each run clears it first, so a hole from an earlier drop is not reused.
    /// </summary>
    UFHole lastAddedHole;

    /// <summary>
    /// While the button is held, hoveredWall follows the closest wall. After release, the hole is
    /// created only if wall editing is enabled and the wall is a Simple wall inside the limiter.
    /// Each other case gets its own hint, and a null lot with a wall found does nothing.
    /// </summary>
    private IEnumerator OnEndDragLotHoleIE(Lot lot)
    {
        lastAddedHole = null;
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
            PlanManager.hoveredWall = FUtilities.FindClosestWall(FUtilities.MouseRayToPlanePos);
        }
        if (UGlobalParameters.DisableEditWalls)
        {
            UITHintManager.ShowHintFromTranslation("cannot be installed on this wall");
            yield break;
        }

        if (lot != null && PlanManager.hoveredWall != null)
        {
            if (PlanManager.hoveredWall.type == WallType.Simple && !PlanManager.hoveredWall.IsOutOfLimit)
            {
                lastAddedHole = AddLotToScene(currentFlat.currentFloor, lot) as UFHole;
            }
            else if (PlanManager.hoveredWall.IsOutOfLimit)
            {
                UITHintManager.ShowHintFromTranslation("cannot be installed on this wall");
            }
            else
            {
                UITHintManager.ShowHint(LanguageManager.GetTranslateWord(
                    lot.groupType == CatalogType.Doors ? "209_door_on_simple_wall" : "210_window_on_simple_wall"
                ));
            }
        }
        else if (PlanManager.hoveredWall == null)
        {
            if (URGui.in2D)
            {
                UITHintManager.ShowHint(LanguageManager.GetTranslateWord(
                    lot.groupType == CatalogType.Doors ? "177_d_install" : "177_w_install"
                ));
            }
            else
            {
                UITHintManager.ShowHintFromTranslation("action_only_for_2d");
            }
        }

        yield break;
    }

    /// <summary>
    /// Favorites, furniture, lights and light sources can always be added. Doors, windows and roofs
    /// can be added only in 2D, and every other type cannot be added. This checks lot.type, while
    /// AddLotToScene chooses door or window by groupType.
    /// </summary>
    public static Boolean CanAddLotToScene(Lot lot)
    {
        switch (lot.type)
        {
            case CatalogType.Favorites:
            case CatalogType.Furniture:
            case CatalogType.Light:
            case CatalogType.FurnitureElectric:
            case CatalogType.FurnitureSanitaryEngineering:
            case CatalogType.LightSource:
                return true;
            case CatalogType.Doors:
            case CatalogType.Windows:
            case CatalogType.Roof:
                return URGui.in2D;
            default:
                return false;
        }
    }

    /// <summary>
    /// Builds a scene object for a lot by its catalog type. Walls and plinths change existing
    /// objects and leave the result null, and material types do nothing. Afterwards, an "InitState"
    /// modifier is deserialized onto the result, with onStateInited passed along. Without that
    /// modifier, onStateInited runs at once. ignorePool reaches only the furniture branch.
    /// </summary>
    public static POPObject AddLotToScene(
        Floor floor,
        Lot lot,
        Action onSetsSetuped = null,
        Action onStateInited = null,
        bool ignorePool = false)
    {
        if (lot == null)
            return null;

        POPObject pobj = null;
        switch (lot.type)
        {
            case CatalogType.Furniture:
            case CatalogType.Piles:
            case CatalogType.Mixers:
            case CatalogType.Light:
            case CatalogType.PlanElements:
            case CatalogType.FurnitureElectric:
            case CatalogType.FurnitureSanitaryEngineering:
                // onSetsSetuped runs when the lot's sets have been applied.
                FurnitureControl fcontrol = floor.AddFurniture(lot, true, true, ignorePool);
                CommonHelper.RunCoroutine(fcontrol.SetupSets(lot), onSetsSetuped);
                fcontrol.transform.localScale *= lot.scaleFactor;
                float ObjBeginOFloor;
                // SetupBeginOverfloor, if it parses, sets the starting height, clamped to [-1000,
                // 1000]. For example, "2500" becomes 1000. The height is then passed to UpdateOF.
                if (FUtilities.FloatTryParse(lot.Get2DModifierValue("SetupBeginOverfloor", ""), out ObjBeginOFloor))
                {
                    fcontrol.transform.localPosition = new Vector3(fcontrol.transform.localPosition.x, Mathf.Clamp(ObjBeginOFloor, -1000, 1000), fcontrol.transform.localPosition.z);
                    fcontrol.UpdateOF(fcontrol.transform.localPosition.y);
                }
                pobj = fcontrol;
                break;
            case CatalogType.Walls:
                // Walls are applied to the currently hovered wall, unless it is outside the
                // limiter; without a hovered wall only a hint is shown.
                if (PlanManager.hoveredWall != null)
                {
                    if (PlanManager.hoveredWall.IsOutOfLimit)
                    {
                        UITHintManager.ShowHint(LanguageManager.GetTranslateWord("cannot be installed on this wall"));
                    }
                    else
                    {
                        PlanManager.hoveredWall.gameObject.SendMessage("SetWallLot", lot);
                    }
                }
                else UITHintManager.ShowHint(LanguageManager.GetTranslateWord("181_walltype_install"));
                break;
            case CatalogType.Plinths:
            case CatalogType.PlinthsCeil:
                // Plinths go to the floor's first room, if any, chosen by groupType. The raycast
                // handlers instead choose the room under the cursor.
                Room roomGot = floor.rooms != null && floor.rooms.Count > 0 ? floor.rooms[0] : null;
                if (roomGot != null)
                {
                    if (lot.groupType == CatalogType.Plinths)
                        roomGot.SetupLot(lot);
                    else
                        roomGot.SetupPlinthCeilLot(lot);
                }
                break;
            case CatalogType.AdvancedContour:
                pobj = floor.AddAdvancedContour(lot);
                (pobj as AdvContour).CreateStartPoints();
                break;
            case CatalogType.Roof:
                pobj = floor.AddRoof(lot);
                (pobj as RoofObject).GetStartData();
                break;
            case CatalogType.Doors:
            case CatalogType.Windows:
                // Finds the closest wall to the cursor if none is hovered yet, before HoleManager
                // creates the door or window. CalculateVerts runs only when a hole was created.
                if (PlanManager.hoveredWall == null)
                    PlanManager.hoveredWall = FUtilities.FindClosestWall(FUtilities.MouseRayToPlanePos);

                if (lot.groupType == CatalogType.Doors)
                {
                    pobj = HoleManager.CreateDoor(lot);
                }
                else
                {
                    pobj = HoleManager.CreateWindow(lot);
                }
                if (pobj != null)
                {
                    (pobj as UFHole).CalculateVerts();
                }
                break;
            case CatalogType.LightSource:
                pobj = floor.AddLightSource(lot);
                // Light sources use the same clamped SetupBeginOverfloor height as furniture, and
                // then take their parameters from the lot.
                float ObjBeginOFloorLS;
                if (FUtilities.FloatTryParse(lot.Get2DModifierValue("SetupBeginOverfloor", ""), out ObjBeginOFloorLS))
                {
                    pobj.transform.localPosition = new Vector3(pobj.transform.localPosition.x, Mathf.Clamp(ObjBeginOFloorLS, -1000, 1000), pobj.transform.localPosition.z);
                    (pobj as LightSourceControl).UpdateOF(pobj.transform.localPosition.y);
                }
                (pobj as LightSourceControl).InitParamsFromLot();
                break;
            case CatalogType.Favorites:
                // Favorites recurse on their SourceLot, passing both callbacks, and after one
                // frame apply the saved state. The position and rotation in that state are
                // replaced by the new object's current transform, so the copy stays where it was
                // placed. A favorite whose type is neither branch, or whose SourceLot is null,
                // yields no object.
                var hLot = JSON.JsonDecodeH(lot.Get2DModifierValue("ObjectState", ""));
                var type = CUtility.TryGetString(hLot, "type");
                var sObj = CUtility.TryGetString(hLot, "data");

                if (type.Equals(typeof(FurnitureControl).ToString()) && lot.SourceLot != null)
                {
                    var fpcontrol = AddLotToScene(floor, lot.SourceLot, onSetsSetuped, onStateInited) as FurnitureControl;
                    CommonHelper.WaitForFrame(() =>
                    {
                        if (fpcontrol != null)
                        {
                            var hFurn = JSON.JsonDecodeH(sObj);
                            if (hFurn != null)
                            {
                                var errors = new List<String>();
                                var fFurn = new FSFurniture(hFurn, ref errors, ref errors);
                                fFurn.id = 0;
                                fFurn.position = fpcontrol.transform.localPosition;
                                fFurn.rotationEuler = fpcontrol.transform.eulerAngles;
                                fpcontrol.UpdateFromFS(fFurn);
                            }
                            else
                            {
                                UITHintManager.ShowHintFromTranslation("cant create object");
                            }
                        }
                        else
                        {
                            UITHintManager.ShowHintFromTranslation("cant create object");
                        }
                    });
                    pobj = fpcontrol;
                }
                else if (type.Equals(typeof(LightSourceControl).ToString()) && lot.SourceLot != null)
                {
                    var lscontrol = AddLotToScene(floor, lot.SourceLot, onSetsSetuped, onStateInited) as LightSourceControl;
                    CommonHelper.WaitForFrame(() =>
                    {
                        if (lscontrol != null)
                        {
                            var hLight = JSON.JsonDecodeH(sObj);
                            if (hLight != null)
                            {
                                var errors = new List<String>();
                                var fLight = new FSLightSource(hLight, ref errors, ref errors);
                                fLight.id = 0;
                                fLight.position = lscontrol.transform.localPosition;
                                fLight.rotationEuler = lscontrol.transform.eulerAngles;
                                lscontrol.UpdateFromFS(fLight);
                            }
                            else
                            {
                                UITHintManager.ShowHintFromTranslation("cant create object");
                            }
                        }
                        else
                        {
                            UITHintManager.ShowHintFromTranslation("cant create object");
                        }
                    });
                    pobj = lscontrol;
                }
                break;
            case CatalogType.MaterialWall:
            case CatalogType.MaterialCeil:
            case CatalogType.MaterialRoof:
            case CatalogType.MaterialGround:
            case CatalogType.MaterialFurniture:
                break;

        }

        if (lot.HasModifier("InitState"))
        {
            pobj.Deserialize(lot.Get2DModifierValue("InitState"), onStateInited);
        }
        else
        {
            if (onStateInited != null)
                onStateInited();
        }

        return pobj;
    }

    /// <summary>
    /// Returns null for a null list. For each lot with InitState, it runs that state through the
    /// matching FS constructor with res as the list argument, and returns what those constructors
    /// appended to res.
    /// </summary>
    public static List<string> CollectIntStateLots(List<Lot> lots)
    {
        if (lots == null) return null;

        List<String> res = new List<string>();
        for (var i = 0; i < lots.Count; i++)
        {
            if (lots[i].HasModifier("InitState"))
            {
                var state = lots[i].Get2DModifierValue("InitState");
                if (state != null)
                    CollectLotsFromInitState(lots[i].type, state, ref res);
            }
        }

        return res;
    }

    /// <summary>
    /// A null res is replaced with a new list. The constructed FS objects are discarded; only what
    /// they add to res is kept. Catalog types not listed add nothing.
    /// </summary>
    private static void CollectLotsFromInitState(CatalogType catType, String state, ref List<String> res)
    {
        if (res == null) res = new List<string>();

        var val = JSON.JsonDecodeH(state);

        switch (catType)
        {
            case CatalogType.Furniture:
            case CatalogType.Piles:
            case CatalogType.Mixers:
            case CatalogType.Light:
            case CatalogType.PlanElements:
            case CatalogType.FurnitureElectric:
            case CatalogType.FurnitureSanitaryEngineering:
                new FSFurniture(val, ref res, ref res);
                break;
            case CatalogType.Windows:
                new FSWindow(val, ref res, ref res);
                break;
            case CatalogType.Doors:
                new FSDoor(val, ref res, ref res);
                break;
            case CatalogType.LightSource:
                new FSLightSource(val, ref res, ref res);
                break;
            case CatalogType.AdvancedContour:
                new FSAdvancedContour(val, ref res);
                break;
            case CatalogType.Roof:
                new FSRoof(val, ref res);
                break;
        }
    }
}
