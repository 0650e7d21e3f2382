/*
 * Undoable editor commands for objects, walls, floors, rooms, tables, windows, the camera and the
 * view mode. Each class has an Execute coroutine that applies or redoes its change, an UnExecute
 * coroutine that reverts it, and a Message label for the undo list. Most commands keep ids, room
 * masks or serialized snapshots instead of live objects, and find the live target again when they
 * run, through MyFloor or a global lookup. When the target is gone, they skip the step without
 * error. Change-style commands capture the old state in the constructor, then take the new state
 * through UpdateNewState after the edit, and HasChanges tells whether the command is worth
 * keeping. Restores that finish through a callback are awaited by yielding one frame at a time
 * until the callback sets a flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records an object that was added. Redo builds it again from a serialized snapshot, with the same
/// id and runtime type, and undo looks it up by that id and destroys it.
/// </summary>
public class URAddPOPObj : ICommand
{
    /// <summary>
    /// Serialized form of the object as it was at construction. Redo creates the object and then
    /// deserializes this text into it.
    /// </summary>
    private readonly string state;
    private readonly string lotId;
    private readonly string caption;
    private readonly int pobjId;
    /// <summary>
    /// The initializer value only holds until the constructor replaces it with the runtime type
    /// name of the recorded object. That name picks which subclass the factory in Execute creates.
    /// </summary>
    private readonly string poSType = "POPObject";

    /// <summary>
    /// o.myFloor is dereferenced here, so the object must belong to a floor. floorId, sType and
    /// canBeParraleled are set on the base command.
    /// </summary>
    public URAddPOPObj(POPObject o, bool _canBeParraleled = true)
    {
        this.pobjId = o.id;
        this.state = o.Serialize();
        this.floorId = o.myFloor.id;
        // lotId stays null for an object without a lot. Execute then rebuilds it only if
        // UndoRedo.CanBeWithoutLot accepts the recorded type name.
        if (o.lot != null)
            this.lotId = o.lot.id;
        this.caption = o.Caption;
        this.poSType = o.GetType().ToString();
        this.sType = UndoRedoStateType.b2d3d;
        this.canBeParraleled = _canBeParraleled;
    }

    public override IEnumerator Execute()
    {
        URAddPOPObj urAddPopObj = this;
        yield return base.Execute();
        // The floor is resolved again from the stored floor id, so redo does nothing if that floor
        // no longer exists.
        Floor f = urAddPopObj.MyFloor;
        if (f != null)
        {
            Lot lot = CatalogObjectStatic.GetLotById(urAddPopObj.lotId);
            if (lot != null || UndoRedo.CanBeWithoutLot(urAddPopObj.poSType))
            {
                UFWallsPlan invalidParent = null;
                List<string> invaloidParentCommands = new List<string>();
                // The factory builds an object of the recorded type on this floor, with the given
                // id, lot and state. The two ref arguments are out-channels the factory may fill.
                POPObject pobj = UndoRedo.CreatePOPObjectByStringType(urAddPopObj.poSType, f, urAddPopObj.pobjId, lot, urAddPopObj.state, ref invaloidParentCommands, ref invalidParent);
                if (pobj != null)
                {
                    // The id is assigned again after creation so that pObject, UnExecute and any
                    // later command keyed on pobjId find this same instance.
                    pobj.id = urAddPopObj.pobjId;
                    bool end = false;
                    // Deserialize signals completion through its callback. The loop yields one
                    // frame at a time until then, so the object list is told about the object only
                    // once it is fully restored.
                    pobj.Deserialize(urAddPopObj.state, () => end = true);
                    while (!end)
                        yield return null;
                    UITObjectsList.OnAddPopObj(pobj);
                }
            }
        }
    }

    /// <summary>
    /// Undo finds the object by id on the recorded floor. It is taken out of the object list before
    /// DestroyThis runs, so the list never holds a destroyed entry.
    /// </summary>
    public override IEnumerator UnExecute()
    {
        URAddPOPObj urAddPopObj = this;
        yield return base.UnExecute();
        POPObject o = urAddPopObj.pObject;
        // The explicit comparison with null follows the Unity object equality convention, under
        // which a destroyed object also compares equal to null, so an object that is already gone
        // is skipped.
        if (!(o == null))
        {
            UITObjectsList.OnRemovePopObject(o);
            o.DestroyThis();
        }
    }

    /// <summary>
    /// Looks the object up again by id on every access. It returns null when the floor or the
    /// object is missing.
    /// </summary>
    public POPObject pObject
    {
        get
        {
            Floor myFloor = this.MyFloor;
            return myFloor != null ? myFloor.GetPOPObject(this.pobjId) : null;
        }
    }

    public override string Message
    {
        get
        {
            // Translated label followed by the caption, wrapped in a grey rich-text color tag for
            // the undo list.
            return LanguageManager.GetTranslateWord("undo.object.add") + " <color=#9e9e9eff>" + this.caption + "</color>";
        }
    }
}

/// <summary>
/// Adds one object to the multi-selection on redo and removes it on undo. The object is found by id
/// each time, and the current view mode decides whether 2D or 3D selection is used.
/// </summary>
public class URAddToMSObject : ICommand
{
    private int pobjId;
    private string caption = "";
    private string objType = typeof (POPObject).ToString();

    public URAddToMSObject(POPObject po)
    {
        // Only the id and caption are needed to replay the selection. The object itself is looked
        // up again by id on the recorded floor.
        this.pobjId = po.id;
        this.caption = po.Caption;
        this.objType = po.GetType().ToString();
    }

    public override IEnumerator Execute()
    {
        URAddToMSObject urAddToMsObject = this;
        yield return base.Execute();
        Floor f = urAddToMsObject.MyFloor;
        if (f != null)
        {
            POPObject o = f.GetPOPObject(urAddToMsObject.pobjId);
            if (!(o == null))
            {
                // In 2D the object itself joins the selection. In 3D its instance GameObject's
                // POPObjectPart component is added instead, and nothing happens when the object
                // has no instance yet.
                if (URGui.in2D)
                    MultiselectManager.AddToMultiSelect(o);
                else if (o.instanceGO != null)
                    MultiselectManager.AddToMultiSelect3D(o.instanceGO.GetComponent<POPObjectPart>());
            }
        }
    }

    public override IEnumerator UnExecute()
    {
        URAddToMSObject urAddToMsObject = this;
        yield return base.UnExecute();
        Floor f = urAddToMsObject.MyFloor;
        if (f != null)
        {
            POPObject o = f.GetPOPObject(urAddToMsObject.pobjId);
            if (!(o == null))
            {
                // The 2D path allows contour unselect before removing the object from the selected
                // list. The 3D path removes the instance GameObject from the 3D multi-selection.
                if (URGui.in2D)
                {
                    AdvContour.AllowUnselect();
                    MultiselectManager.RemoveFromSelecteObjectsList(o, true);
                }
                else
                    MultiselectManager.RemoveFromMultiSelect3D(o.instanceGO);
            }
        }
    }

    public override string Message
    {
        get
        {
            return LanguageManager.GetTranslateWord("undo.object.select.add") + " <color=#9e9e9eff>" + this.caption + "</color>";
        }
    }
}

/// <summary>
/// Serializable, and it can be rebuilt from a Hashtable through the parameterless constructor plus
/// Deserialize, as well as from a live wall.
/// </summary>
[System.Serializable]
public class AddWall : ICommand
{
    /// <summary>
    /// Snapshot of the created wall. Redo builds the wall from it, and undo uses its id to find the
    /// wall to remove.
    /// </summary>
    public SimpleWallInfo swall;

    /// <summary>
    /// Left empty so that Deserialize can fill the command afterwards.
    /// </summary>
    public AddWall()
    {
    }

    public AddWall(UFWallsPlan _wall)
    {
        // Takes the snapshot now, so later edits to the live wall do not change what redo
        // rebuilds. UpdateAll and o2d are stored on the base command.
        this.swall = new SimpleWallInfo(_wall);
        this.uType = UpdateType.UpdateAll;
        this.sType = UndoRedoStateType.o2d;
    }

    /// <summary>
    /// Base fields are restored first. If the table has no "swall" entry the method returns early
    /// and swall keeps its current value, which is null after the parameterless constructor.
    /// </summary>
    public override void Deserialize(Hashtable hashComm)
    {
        base.Deserialize(hashComm);
        Hashtable hashtable = (Hashtable) CUtility.TryGetValue(hashComm, "swall", null);
        if (hashtable == null)
            return;
        this.swall = new SimpleWallInfo(hashtable);
    }

    public override IEnumerator Execute()
    {
        AddWall addWall = this;
        yield return base.Execute();
        // The wall is recreated from the snapshot, then the shared floor geometry is rebuilt so it
        // takes in the new wall.
        addWall.swall.CreateThisWall();
        addWall.MyFloor.ReBuildCommonFloor();
    }

    public override IEnumerator UnExecute()
    {
        AddWall addWall = this;
        yield return base.UnExecute();
        // Both end points are read before the wall is destroyed, because the wall object cannot be
        // used afterwards. Walls still attached at each end point are then recalculated so their
        // joints adjust to the gap.
        UFWallsPlan wall = addWall.MyFloor.GetWall(addWall.swall.id);
        if (wall != null)
        {
            SimplePoint pointStart = wall.pointStart;
            SimplePoint pointEnd = wall.pointEnd;
            wall.DestroyThis();
            pointStart.RecalculateAllWalls();
            pointEnd.RecalculateAllWalls();
        }
        // The floor is rebuilt even when the wall was not found, so undo always leaves the floor
        // geometry refreshed.
        addWall.MyFloor.ReBuildCommonFloor();
    }

    public override string Message
    {
        get
        {
            // The null-coalescing fallback gives an empty label when the translation lookup
            // returns null.
            return LanguageManager.GetTranslateWord("undo.wall.create") ?? "";
        }
    }
}

/// <summary>
/// Moves the camera between two stored points, the new point on redo and the old point on undo.
/// Unlike most commands here, it does not call the base Execute or UnExecute.
/// </summary>
public class URCameraMove : ICommand
{
    private readonly CamPoint newPoint;
    private readonly CamPoint oldPoint;

    public URCameraMove(CamPoint _newPoint, CamPoint _oldPoint)
    {
        this.newPoint = _newPoint;
        this.oldPoint = _oldPoint;
    }

    public override IEnumerator Execute()
    {
        yield return URGui.MoveCameraToPos(this.newPoint);
    }

    public override IEnumerator UnExecute()
    {
        yield return URGui.MoveCameraToPos(this.oldPoint);
    }

    public override string Message
    {
        get
        {
            return LanguageManager.GetTranslateWord("undo.camera.move") ?? "";
        }
    }
}

/// <summary>
/// Switches a floor between the old height oH and the new height nH, then refreshes the floor's
/// on-screen controller so it shows the applied value.
/// </summary>
public class URChangeFloorHeight : ICommand
{
    private float oH;
    private float nH;
    private int myfloorId;

    /// <summary>
    /// Resolves the floor by myfloorId through the flat that owns MyFloor. The null-conditional
    /// chain returns null when the floor or its flat is missing, and Execute and UnExecute then do
    /// nothing.
    /// </summary>
    private Floor Floor
    {
        get
        {
            Floor myFloor = this.MyFloor;
            return myFloor?.myFlat?.GetFloor(this.myfloorId);
        }
    }

    public URChangeFloorHeight(Floor floor, float _oldHeight, float _newHeight)
    {
        this.myfloorId = floor.id;
        this.oH = _oldHeight;
        this.nH = _newHeight;
        this.sType = UndoRedoStateType.o2d;
    }

    public override IEnumerator Execute()
    {
        URChangeFloorHeight urChangeFloorHeight = this;
        yield return base.Execute();
        // The Floor property is evaluated again on each use here. Each evaluation walks MyFloor,
        // then the flat, then the floor lookup.
        if (urChangeFloorHeight.Floor != null)
        {
            urChangeFloorHeight.Floor.ApplyNewHeight(urChangeFloorHeight.nH);
            urChangeFloorHeight.UpdateFloorControllerValue(urChangeFloorHeight.Floor);
        }
    }

    public override IEnumerator UnExecute()
    {
        URChangeFloorHeight urChangeFloorHeight = this;
        yield return base.UnExecute();
        if (urChangeFloorHeight.Floor != null)
        {
            urChangeFloorHeight.Floor.ApplyNewHeight(urChangeFloorHeight.oH);
            urChangeFloorHeight.UpdateFloorControllerValue(urChangeFloorHeight.Floor);
        }
    }

    /// <summary>
    /// Scans all FloorController objects that Unity finds in the scene and sends UpdateValues only
    /// to the first one bound to this floor. DontRequireReceiver keeps a controller without that
    /// method from raising an error.
    /// </summary>
    private void UpdateFloorControllerValue(Floor fl)
    {
        FloorController[] objectsOfType = Object.FindObjectsOfType<FloorController>();
        for (int index = 0; index < objectsOfType.Length; ++index)
        {
            if (objectsOfType[index].myFloor == fl)
            {
                objectsOfType[index].SendMessage("UpdateValues", SendMessageOptions.DontRequireReceiver);
                break;
            }
        }
    }

    public override string Message
    {
        get
        {
            return LanguageManager.GetTranslateWord("undo.floor.height") ?? "";
        }
    }
}

/// <summary>
/// Sets the build-in-plinth flag for a group of holes on one floor. Holes are kept as ids and
/// resolved again on each run.
/// </summary>
public class URChangeHoleBuildInPlinth : ICommand
{
    private bool oBi;
    private bool nBi;
    private int myfloorId;
    private int[] holesIds;

    /// <summary>
    /// The list must have at least one hole, because holes[0] supplies the floor id. The undo value
    /// oBi is taken as the opposite of the new value nBi, not read from the holes.
    /// </summary>
    public URChangeHoleBuildInPlinth(List<UFHole> holes, bool newVal)
    {
        this.nBi = newVal;
        this.oBi = !this.nBi;
        this.myfloorId = holes[0].myFloor.id;
        this.holesIds = new int[holes.Count];
        for (int index = 0; index < holes.Count; ++index)
            this.holesIds[index] = holes[index].id;
    }

    /// <summary>
    /// Returns null when MyFloor is missing. Otherwise it returns the ids that still resolve to a
    /// UFHole, dropping ids whose object is gone or is not a hole. For example, ids {5, 9} with 9
    /// deleted give a list holding only hole 5.
    /// </summary>
    private List<UFHole> CollectHoles(int floorId, int[] ids)
    {
        if (this.MyFloor == null)
            return null;
        List<UFHole> ufHoleList = new List<UFHole>();
        for (int index = 0; index < ids.Length; ++index)
            ufHoleList.AddIfNotNull<UFHole>(this.MyFloor.GetPOPObject(ids[index]) as UFHole);
        return ufHoleList;
    }

    public override IEnumerator Execute()
    {
        URChangeHoleBuildInPlinth buildInPlinth = this;
        yield return base.Execute();
        List<UFHole> ufHoleList = buildInPlinth.CollectHoles(buildInPlinth.floorId, buildInPlinth.holesIds);
        // The plinth update is skipped when no hole could be resolved, so an empty list is never
        // passed on.
        if (ufHoleList != null && ufHoleList.Count > 0)
            yield return UFWallsSolid.SetBuildInPlinthForHoles(ufHoleList, buildInPlinth.nBi);
    }

    public override IEnumerator UnExecute()
    {
        URChangeHoleBuildInPlinth buildInPlinth = this;
        yield return base.UnExecute();
        List<UFHole> ufHoleList = buildInPlinth.CollectHoles(buildInPlinth.floorId, buildInPlinth.holesIds);
        if (ufHoleList != null && ufHoleList.Count > 0)
            yield return UFWallsSolid.SetBuildInPlinthForHoles(ufHoleList, buildInPlinth.oBi);
    }

    public override string Message
    {
        get
        {
            return LanguageManager.GetTranslateWord("undo.holes.buildinplinth") ?? "";
        }
    }
}

/// <summary>
/// Records an object edit as two serialized snapshots. Usage order: construct before the edit, call
/// UpdateNewState after it, and keep the command only if HasChanges is true.
/// </summary>
public class URChangePOPObj : ICommand
{
    public string newState;
    public string caption;
    public readonly string oldState;
    public int pobjId;

    /// <summary>
    /// A null object leaves every field at its default. Otherwise the caption, id, pre-edit
    /// snapshot, floor id (-1 without a floor) and project id are taken, and the project id
    /// requires o.myFlat and its project to exist.
    /// </summary>
    public URChangePOPObj(POPObject o)
    {
        if (o == null)
            return;
        this.caption = o.Caption;
        this.pobjId = o.id;
        this.oldState = o.Serialize();
        this.floorId = o.myFloor != null ? o.myFloor.id : -1;
        this.projectId = o.myFlat.MyProject.ProjectId;
    }

    /// <summary>
    /// Serializes the object again as it is now. If the floor or object cannot be found, newState
    /// is left as it was, which is null if never set.
    /// </summary>
    public void UpdateNewState()
    {
        Floor myFloor = this.MyFloor;
        if (myFloor == null)
            return;
        POPObject popObject = myFloor.GetPOPObject(this.pobjId);
        if (popObject == null)
            return;
        this.newState = popObject.Serialize();
    }

    /// <summary>
    /// False until UpdateNewState has stored a snapshot. After that it is false only when the two
    /// serializations are equal strings; for example, a move that is cancelled back to the same
    /// spot gives equal text and false.
    /// </summary>
    public bool HasChanges()
    {
        return this.newState != null && !this.newState.Equals(this.oldState);
    }

    public override IEnumerator Execute()
    {
        URChangePOPObj urChangePopObj = this;
        yield return base.Execute();
        Floor f = urChangePopObj.MyFloor;
        if (f != null)
        {
            POPObject pobj = f.GetPOPObject(urChangePopObj.pobjId);
            if (!(pobj == null))
            {
                bool end = false;
                // Redo applies newState. The loop waits frame by frame for the deserialize
                // callback before refreshing any view.
                pobj.Deserialize(urChangePopObj.newState, () => end = true);
                while (!end)
                    yield return null;
                // In 3D the control labels are refreshed when the 3D control GUI exists, the
                // object's 3D view is rebuilt, and the target bounds are recalculated. The
                // highlight message is sent in both 2D and 3D.
                if (URGui.in3D)
                {
                    if (Controls3DManager.handler != null && Controls3DManager.handler.control3dGUI != null)
                        Controls3DManager.handler.control3dGUI.UpdateStrings();
                    pobj.Update3D();
                    Controls3DManager.handler.UpdateTargetBounds();
                }
                pobj.SendMessage("UpdateHightlight3D", SendMessageOptions.DontRequireReceiver);
                // One more frame is yielded after the highlight refresh before the command
                // completes.
                yield return null;
            }
        }
    }

    public override IEnumerator UnExecute()
    {
        URChangePOPObj urChangePopObj = this;
        yield return base.UnExecute();
        Floor f = urChangePopObj.MyFloor;
        if (f != null)
        {
            POPObject pobj = f.GetPOPObject(urChangePopObj.pobjId);
            if (!(pobj == null))
            {
                bool end = false;
                // Undo mirrors redo, applying oldState and then running the same 3D and highlight
                // refresh.
                pobj.Deserialize(urChangePopObj.oldState, () => end = true);
                while (!end)
                    yield return null;
                if (URGui.in3D)
                {
                    if (Controls3DManager.handler != null && Controls3DManager.handler.control3dGUI != null)
                        Controls3DManager.handler.control3dGUI.UpdateStrings();
                    pobj.Update3D();
                    Controls3DManager.handler.UpdateTargetBounds();
                }
                pobj.SendMessage("UpdateHightlight3D", SendMessageOptions.DontRequireReceiver);
                yield return null;
            }
        }
    }

    public override string Message
    {
        get
        {
            return LanguageManager.GetTranslateWord("undo.object.change") + " <color=#9e9e9eff>" + this.caption + "</color>";
        }
    }

    /// <summary>
    /// Resolves the live object by id on the recorded floor at each access.
    /// </summary>
    public POPObject pObject
    {
        get
        {
            return this.MyFloor.GetPOPObject(this.pobjId);
        }
    }
}

/// <summary>
/// Swaps a room's floor plinth lot (plType 0) or ceiling plinth lot (any other plType) between oPl
/// and nPl. The room is identified by its mask string, so it is found again after rebuilds.
/// </summary>
public class URChangeRoomPlinth : ICommand
{
    private Lot oPl;
    private Lot nPl;
    private string mask;
    private int myfloorId;
    private int plType;
    private Hashtable colors;

    /// <summary>
    /// This overload reads the new lot from the room itself, so it must be called after the room
    /// has been updated. When that lot is null, the room's colors are captured for undo to restore.
    /// </summary>
    public URChangeRoomPlinth(Room _r, int plinth_type, Lot _oldPlinth)
    {
        this.myfloorId = _r.myFloor.id;
        this.mask = _r.roomSMask;
        this.plType = plinth_type;
        this.oPl = _oldPlinth;
        if (this.plType == 0)
            this.nPl = _r.plinthLot;
        else
            this.nPl = _r.plinthCeilLot;
        this.sType = UndoRedoStateType.o2d;
        if (this.nPl != null)
            return;
        this.colors = _r.GetColorsH();
    }

    /// <summary>
    /// Both lots are given explicitly here, and no colors are captured.
    /// </summary>
    public URChangeRoomPlinth(Room _r, int plinth_type, Lot _oldPlinth, Lot _newPlinth)
    {
        this.myfloorId = _r.myFloor.id;
        this.mask = _r.roomSMask;
        this.plType = plinth_type;
        this.oPl = _oldPlinth;
        this.nPl = _newPlinth;
        this.sType = UndoRedoStateType.o2d;
    }

    public override IEnumerator Execute()
    {
        URChangeRoomPlinth urChangeRoomPlinth = this;
        yield return base.Execute();
        if (urChangeRoomPlinth.MyFloor != null)
        {
            Room roomBySmask = urChangeRoomPlinth.MyFloor.GetRoomBySMask(urChangeRoomPlinth.mask);
            if (!(roomBySmask == null))
            {
                // The same plType switch is used in Execute and UnExecute, so the command always
                // writes the same slot, floor or ceiling, that it recorded.
                if (urChangeRoomPlinth.plType == 0)
                    roomBySmask.SetupLot(urChangeRoomPlinth.nPl, null);
                else
                    roomBySmask.SetupPlinthCeilLot(urChangeRoomPlinth.nPl, null);
            }
        }
    }

    public override IEnumerator UnExecute()
    {
        URChangeRoomPlinth urChangeRoomPlinth = this;
        yield return base.UnExecute();
        if (urChangeRoomPlinth.MyFloor != null)
        {
            Room roomBySmask = urChangeRoomPlinth.MyFloor.GetRoomBySMask(urChangeRoomPlinth.mask);
            if (!(roomBySmask == null))
            {
                if (urChangeRoomPlinth.plType == 0)
                    roomBySmask.SetupLot(urChangeRoomPlinth.oPl, null);
                else
                    roomBySmask.SetupPlinthCeilLot(urChangeRoomPlinth.oPl, null);
                // When the recorded new lot was null, the captured colors are applied after the
                // old lot is put back, and the coroutine waits for that to finish.
                if (urChangeRoomPlinth.nPl == null)
                    yield return roomBySmask.SetupColorsH(urChangeRoomPlinth.colors);
            }
        }
    }

    public override string Message
    {
        get
        {
            return LanguageManager.GetTranslateWord("undo.room.plinth") ?? "";
        }
    }
}

/// <summary>
/// Keeps the room's floor id, mask and earlier type. Message is a fixed English string rather than
/// a translation key.
/// </summary>
public class URChangeRoomType : ICommand
{
    private RoomType oType;
    private RoomType nType;
    private string mask;
    private int myfloorId;

    public URChangeRoomType(Room _r, RoomType _oldType)
    {
        this.myfloorId = _r.myFloor.id;
        this.mask = _r.roomSMask;
        this.oType = _oldType;
        this.sType = UndoRedoStateType.o2d;
    }

    public override IEnumerator Execute()
    {
        URChangeRoomType urChangeRoomType = this;
        yield return base.Execute();
        if (urChangeRoomType.MyFloor != null)
        {
            urChangeRoomType.MyFloor.GetRoomBySMask(urChangeRoomType.mask);
        }
    }

    public override IEnumerator UnExecute()
    {
        URChangeRoomType urChangeRoomType = this;
        yield return base.UnExecute();
        if (urChangeRoomType.MyFloor != null)
        {
            urChangeRoomType.MyFloor.GetRoomBySMask(urChangeRoomType.mask);
        }
    }

    public override string Message
    {
        get
        {
            return "Change room type";
        }
    }
}

/// <summary>
/// Records the selected cell and state of a DrawedTable before and after a change, using the same
/// construct, UpdateNewState, HasChanges order as the object snapshot command.
/// </summary>
public class URChangeSelectStateTable : ICommand
{
    public string caption;
    public TableCell newCell;
    public readonly TableCell oldCell;
    public DrawedTable.TableState newState;
    public DrawedTable.TableState oldState;
    public int pobjId;

    /// <summary>
    /// Objects that are not a DrawedTable leave the command empty. The floor id falls back to -1
    /// when the table has no floor.
    /// </summary>
    public URChangeSelectStateTable(POPObject o)
    {
        DrawedTable drawedTable = o as DrawedTable;
        if (drawedTable == null)
            return;
        this.caption = drawedTable.Caption;
        this.pobjId = drawedTable.id;
        this.oldCell = drawedTable.SelectedTableCell;
        this.oldState = drawedTable.State;
        this.floorId = drawedTable.myFloor != null ? drawedTable.myFloor.id : -1;
    }

    /// <summary>
    /// Reads the current cell and state. Both are left as they were if the floor or table cannot be
    /// found.
    /// </summary>
    public void UpdateNewState()
    {
        Floor myFloor = this.MyFloor;
        if (myFloor == null)
            return;
        DrawedTable popObject = myFloor.GetPOPObject(this.pobjId) as DrawedTable;
        if (popObject == null)
            return;
        this.newCell = popObject.SelectedTableCell;
        this.newState = popObject.State;
    }

    /// <summary>
    /// True when either the selected cell or the state differs between the recorded old and new
    /// values.
    /// </summary>
    public bool HasChanges()
    {
        if (this.newCell == this.oldCell && this.newState == this.oldState)
            return false;
        return true;
    }

    public override IEnumerator Execute()
    {
        URChangeSelectStateTable changeSelectStateTable = this;
        yield return base.Execute();
        Floor f = changeSelectStateTable.MyFloor;
        if (f != null)
        {
            DrawedTable drawedTable = f.GetPOPObject(changeSelectStateTable.pobjId) as DrawedTable;
            if (!(drawedTable == null))
            {
                // Cell and state are assigned first. Then change listeners are notified and the
                // cluster controls are updated, so both see the restored selection.
                drawedTable.SelectedTableCell = changeSelectStateTable.newCell;
                drawedTable.State = changeSelectStateTable.newState;
                drawedTable.CallOnObjectChange();
                drawedTable.UpdateClusterControlers();
            }
        }
    }

    public override IEnumerator UnExecute()
    {
        URChangeSelectStateTable changeSelectStateTable = this;
        yield return base.UnExecute();
        Floor f = changeSelectStateTable.MyFloor;
        if (f != null)
        {
            DrawedTable drawedTable = f.GetPOPObject(changeSelectStateTable.pobjId) as DrawedTable;
            if (!(drawedTable == null))
            {
                drawedTable.SelectedTableCell = changeSelectStateTable.oldCell;
                drawedTable.State = changeSelectStateTable.oldState;
                drawedTable.CallOnObjectChange();
                drawedTable.UpdateClusterControlers();
            }
        }
    }

    public override string Message
    {
        get
        {
            return LanguageManager.GetTranslateWord("undo.object.change") + " <color=#9e9e9eff>" + this.caption + "</color>";
        }
    }
}

/// <summary>
/// Holds the whole shapes state as two strings. Redo and undo restore the shapes UI from the new or
/// old string, without calling the base command.
/// </summary>
public class URChangeShapes : ICommand
{
    public string old;
    public string current;

    public URChangeShapes(string _state)
    {
        this.old = _state;
    }

    public void UpdateNewState(string _state)
    {
        this.current = _state;
    }

    /// <summary>
    /// Needs both strings non-empty and different. For example, old "A" with current still null
    /// gives false, so an unfinished edit is not kept.
    /// </summary>
    public bool HasChanges()
    {
        return !string.IsNullOrEmpty(this.old) && !string.IsNullOrEmpty(this.current) && !this.old.Equals(this.current);
    }

    public override IEnumerator Execute()
    {
        yield return ShapesUI.RestoreFromState(this.current);
    }

    public override IEnumerator UnExecute()
    {
        yield return ShapesUI.RestoreFromState(this.old);
    }

    public override string Message
    {
        get
        {
            return "Change shapes";
        }
    }
}

/// <summary>
/// Switches the main view between two indices. The caps array labels indices 0, 1 and 2 as "2D",
/// "3D" and "Walk".
/// </summary>
public class URChangeView : ICommand
{
    private int idxFrom;
    private int idxTo;
    private string[] caps = new string[3]{ "2D", "3D", "Walk" };

    public URChangeView(int _idxFrom, int _idxTo)
    {
        this.idxFrom = _idxFrom;
        this.idxTo = _idxTo;
    }

    public override IEnumerator Execute()
    {
        if (URGui.handler != null)
        {
            bool end = false;
            // ChangeView is run as a separate coroutine. The flag set by its completion callback
            // is polled each frame, so this command ends only after the view switch has finished.
            CommonHelper.RunCoroutine(URGui.handler.ChangeView(this.idxTo, null), () => end = true);
            while (!end)
                yield return null;
        }
    }

    public override IEnumerator UnExecute()
    {
        if (URGui.handler != null)
        {
            bool end = false;
            CommonHelper.RunCoroutine(URGui.handler.ChangeView(this.idxFrom, null), () => end = true);
            while (!end)
                yield return null;
        }
    }

    /// <summary>
    /// Overridden with an empty coroutine, so this command does no camera positioning of its own.
    /// </summary>
    public override IEnumerator MoveCameraToPosition()
    {
        yield break;
    }

    public override string Message
    {
        get
        {
            return LanguageManager.GetTranslateWord("undo.view.change") ?? "";
        }
    }
}

/// <summary>
/// Holds two parametric hole objects, the state before and after, and rebuilds the window editor
/// from one of them on redo or undo.
/// </summary>
public class URChangeWindow : ICommand
{
    public FSParametricHole old;
    public FSParametricHole current;

    public URChangeWindow(FSParametricHole _hole)
    {
        this.old = _hole;
    }

    public void UpdateNewState(FSParametricHole _hole)
    {
        this.current = _hole;
    }

    /// <summary>
    /// Compares the JSON text of both serialized holes rather than the objects. Identical
    /// parameters give identical text, so the result is false even for two distinct instances.
    /// </summary>
    public bool HasChanges()
    {
        return this.old != null && this.current != null && !JSON.JsonEncodeH(this.old.Serialize(), true).Equals(JSON.JsonEncodeH(this.current.Serialize(), true));
    }

    public override IEnumerator Execute()
    {
        yield return WECommonGUI.handler.CreateFromFSPHUR(this.current);
    }

    public override IEnumerator UnExecute()
    {
        yield return WECommonGUI.handler.CreateFromFSPHUR(this.old);
    }

    public override string Message
    {
        get
        {
            return "Change window";
        }
    }
}

/// <summary>
/// Toggles the window editor between its 2D toggle (type 0) and its 3D toggle (any other value),
/// and stores the raw type value in the common view mode.
/// </summary>
public class URChangeWindowViewType : ICommand
{
    public int oldType;
    public int newType;

    public URChangeWindowViewType(int _old, int _new)
    {
        this.oldType = _old;
        this.newType = _new;
    }

    /// <summary>
    /// The toggle is set before viewMode. Any value other than 0, such as 1 or 2, selects the 3D
    /// toggle, but viewMode keeps the exact number.
    /// </summary>
    public override IEnumerator Execute()
    {
        if (this.newType == 0)
            WEditorUI.handler.t_2d.SetValue(true);
        else
            WEditorUI.handler.t_3d.SetValue(true);
        WECommonGUI.viewMode = this.newType;
        yield break;
    }

    public override IEnumerator UnExecute()
    {
        if (this.oldType == 0)
            WEditorUI.handler.t_2d.SetValue(true);
        else
            WEditorUI.handler.t_3d.SetValue(true);
        WECommonGUI.viewMode = this.oldType;
        yield break;
    }

    public override string Message
    {
        get
        {
            return "Change window view type";
        }
    }
}

/// <summary>
/// Redo hides the render settings panel. Undo enables it again with the stored render type.
/// </summary>
public class URCloseRenderMode : ICommand
{
    private int renderType;

    public URCloseRenderMode(int _type)
    {
        this.renderType = _type;
    }

    public override IEnumerator Execute()
    {
        if (URGui.handler.renderSettingsGUI != null)
            URGui.handler.renderSettingsGUI.gameObject.SetActive(false);
        yield break;
    }

    public override IEnumerator UnExecute()
    {
        if (URGui.handler.renderSettingsGUI != null)
            URGui.handler.renderSettingsGUI.SetEnabled(this.renderType);
        yield break;
    }

    public override string Message
    {
        get
        {
            return "Close render menu";
        }
    }
}

/// <summary>
/// Toggles a wall between a previous (p) and new (n) curve flag and spline point, with the n values
/// applied on redo and the p values on undo.
/// </summary>
public class CurveWall : ICommand
{
    private Vector3 pSplinePoint;
    private Vector3 nSplinePoint;
    private bool pCurve;
    private bool nCurve;
    private int id;

    public CurveWall(int _id, Vector3 _pSplinePoint, Vector3 _nSplinePoint, bool _pCurve, bool _nCurve)
    {
        this.id = _id;
        this.pSplinePoint = _pSplinePoint;
        this.pCurve = _pCurve;
        this.nCurve = _nCurve;
        this.nSplinePoint = _nSplinePoint;
        this.uType = UpdateType.UpdateWalls;
        this.sType = UndoRedoStateType.o2d;
    }

    public override IEnumerator Execute()
    {
        CurveWall curveWall = this;
        yield return base.Execute();
        // The wall is found by id on the recorded floor. After the shape changes, walls at both
        // end points are recalculated and the floor is rebuilt so joints and the floor outline
        // follow the new curve.
        UFWallsPlan wall = curveWall.MyFloor.GetWall(curveWall.id);
        if (wall != null)
        {
            wall.curve = curveWall.nCurve;
            wall.splinePoint = curveWall.nSplinePoint;
            wall.pointStart.RecalculateAllWalls();
            wall.pointEnd.RecalculateAllWalls();
            curveWall.MyFloor.ReBuildCommonFloor();
        }
    }

    public override IEnumerator UnExecute()
    {
        CurveWall curveWall = this;
        yield return base.UnExecute();
        UFWallsPlan wall = curveWall.MyFloor.GetWall(curveWall.id);
        if (wall != null)
        {
            wall.curve = curveWall.pCurve;
            wall.splinePoint = curveWall.pSplinePoint;
            wall.pointStart.RecalculateAllWalls();
            wall.pointEnd.RecalculateAllWalls();
            curveWall.MyFloor.ReBuildCommonFloor();
        }
    }

    public override string Message
    {
        get
        {
            return "Wall curve";
        }
    }
}

/// <summary>
/// Records a door that was added. Redo creates it again on its wall with the stored geometry and
/// lot, and undo removes it from the recorded floor by id.
/// </summary>
public class URDoorAdd : ICommand
{
    private string lotId;
    private int pobjId;
    private int wallId;
    private int _openType;
    private string caption;
    private float startPDist;
    private float w;
    private float h;
    private float of;

    /// <summary>
    /// A door without a lot returns early, leaving every field, the update type and the state type
    /// at their defaults.
    /// </summary>
    public URDoorAdd(UFDoor o)
    {
        if (o.lot == null)
            return;
        this.lotId = o.lot.id;
        this.pobjId = o.id;
        this.wallId = o.myWall.id;
        this.startPDist = o.startPointDist;
        this.w = o.width;
        this.h = o.height;
        this.of = o.over_floor;
        this._openType = o.openType;
        this.caption = o.Caption;
        this.uType = UpdateType.UpdateDoors;
        this.sType = UndoRedoStateType.o2d;
    }

    public override IEnumerator Execute()
    {
        URDoorAdd urDoorAdd = this;
        yield return base.Execute();
        // The wall is found through the global wall lookup by id, not through MyFloor. The door is
        // then created with the stored width, height, distance from the start point, open type,
        // lot and height over the floor.
        UFWallsPlan wall = UFWallsPlan.GetById(urDoorAdd.wallId);
        if (wall != null)
        {
            UFDoor popObj = HoleManager.CreateDoor(wall, urDoorAdd.w, urDoorAdd.h, urDoorAdd.startPDist, urDoorAdd._openType, urDoorAdd.lotId, urDoorAdd.of);
            // The recorded id is assigned again so that UnExecute and later commands can find this
            // door.
            popObj.id = urDoorAdd.pobjId;
            UITObjectsList.OnAddPopObj(popObj);
            yield return null;
        }
    }

    public override IEnumerator UnExecute()
    {
        URDoorAdd urDoorAdd = this;
        yield return base.UnExecute();
        UFDoor door = urDoorAdd.MyFloor.GetDoor(urDoorAdd.pobjId);
        if (door != null)
        {
            UITObjectsList.OnRemovePopObject(door);
            door.DestroyThis();
        }
    }

    public POPObject pObject
    {
        get
        {
            Floor myFloor = this.MyFloor;
            return myFloor != null ? myFloor.GetPOPObject(this.pobjId) : null;
        }
    }

    public override string Message
    {
        get
        {
            return LanguageManager.GetTranslateWord("undo.door.add") + " <color=#9e9e9eff>" + this.caption + "</color>";
        }
    }
}

/// <summary>
/// Records a removed door, including its option string. Redo deletes it again, and undo rebuilds it
/// with the same geometry, lot, id and options.
/// </summary>
public class URDoorRemove : ICommand
{
    private string lotId;
    private int pobjId;
    private int wallId;
    private int _openType;
    private float startPDist;
    private float w;
    private float h;
    private float of;
    private string options;
    private string caption;

    /// <summary>
    /// A door without a lot returns early, so lotId stays null. UnExecute then only logs a warning
    /// instead of restoring the door.
    /// </summary>
    public URDoorRemove(UFDoor o)
    {
        if (o.lot == null)
            return;
        this.lotId = o.lot.id;
        this.wallId = o.myWall.id;
        this.startPDist = o.startPointDist;
        this.w = o.width;
        this.h = o.height;
        this.of = o.over_floor;
        this._openType = o.openType;
        this.pobjId = o.id;
        this.options = o.GetOptions();
        this.caption = o.Caption;
        this.uType = UpdateType.UpdateDoors;
        this.sType = UndoRedoStateType.o2d;
    }

    public override IEnumerator Execute()
    {
        URDoorRemove urDoorRemove = this;
        yield return base.Execute();
        UFDoor door = urDoorRemove.MyFloor.GetDoor(urDoorRemove.pobjId);
        if (door != null)
        {
            UITObjectsList.OnRemovePopObject(door);
            // The door's GameObject is passed to Object.Destroy, which Unity carries out at the
            // end of the current frame. It is removed from the object list first.
            Object.Destroy(door.gameObject);
        }
        else
            Debug.LogWarning("Can't find door to destroy with id = " + urDoorRemove.pobjId.ToString());
    }

    public override IEnumerator UnExecute()
    {
        URDoorRemove urDoorRemove = this;
        yield return base.UnExecute();
        UFWallsPlan wall = UFWallsPlan.GetById(urDoorRemove.wallId);
        if (wall != null)
        {
            if (urDoorRemove.lotId != null)
            {
                UFDoor popObj = HoleManager.CreateDoor(wall, urDoorRemove.w, urDoorRemove.h, urDoorRemove.startPDist, urDoorRemove._openType, urDoorRemove.lotId, urDoorRemove.of);
                popObj.id = urDoorRemove.pobjId;
                // Options are applied after the door is created and given its id, so they act on
                // the restored door.
                popObj.SetupOptions(urDoorRemove.options);
                UITObjectsList.OnAddPopObj(popObj);
                yield return null;
            }
            else
                Debug.LogWarning("Can't restore delted door: lot is null!");
        }
    }

    /// <summary>
    /// Exposes the door id to callers that work with the base command.
    /// </summary>
    public override int objId
    {
        get
        {
            return this.pobjId;
        }
    }

    public POPObject pObject
    {
        get
        {
            Floor myFloor = this.MyFloor;
            return myFloor != null ? myFloor.GetPOPObject(this.pobjId) : null;
        }
    }

    public override string Message
    {
        get
        {
            return LanguageManager.GetTranslateWord("undo.door.remove") + " <color=#9e9e9eff>" + this.caption + "</color>";
        }
    }
}

/// <summary>
/// Adds a floor with a given id, either empty or as a copy of a source floor. Undo deletes it
/// again. The base floorId is -1 because the command is not tied to an existing floor.
/// </summary>
public class FloorAdd : ICommand
{
    private int newFloorId;
    private int sourceFloorId = -1;

    public FloorAdd(int _id)
    {
        this.floorId = -1;
        this.sType = UndoRedoStateType.o2d;
        this.newFloorId = _id;
        this.sourceFloorId = -1;
    }

    public FloorAdd(int _id, int _sourceFloorId)
    {
        this.floorId = -1;
        this.sType = UndoRedoStateType.o2d;
        this.newFloorId = _id;
        this.sourceFloorId = _sourceFloorId;
    }

    public override IEnumerator Execute()
    {
        bool allowAdd = false;
        // Adding goes ahead only if the check coroutine fires its callback, which sets allowAdd.
        yield return FloorsManager.CheckForAddFloor(this.newFloorId, () => allowAdd = true, false);
        if (allowAdd)
        {
            // A source id above 0 means copy that floor. If the source floor no longer exists,
            // nothing is added. With the default -1, an empty floor is added.
            if (this.sourceFloorId > 0)
            {
                Floor floor = FloorsManager.GetFloor(this.sourceFloorId);
                if (floor != null)
                    yield return FloorsManager.DuplicateFloor(this.newFloorId, floor, 1, true);
            }
            else
                FloorsManager.AddFloor(this.newFloorId);
        }
    }

    public override IEnumerator UnExecute()
    {
        bool allowDelete = false;
        // The delete request reports the decision as a bool, and the floor is destroyed only when
        // it is true.
        yield return FloorsManager.RequestForDeleteFloor(this.newFloorId, allow => allowDelete = allow);
        if (allowDelete)
            FloorsManager.DestroyFloor(this.newFloorId);
    }

    public override string Message
    {
        get
        {
            // The label tells a cloned floor from a plain added floor, using the same source-id
            // test as Execute.
            if (this.sourceFloorId > 0)
                return LanguageManager.GetTranslateWord("undo.floor.clone");
            return LanguageManager.GetTranslateWord("undo.floor.add");
        }
    }
}
