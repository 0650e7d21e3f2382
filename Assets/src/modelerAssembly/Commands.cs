/*
 * Undo/redo commands for the floor-plan editor. Each class derives from ICommand and overrides the
 * Execute and UnExecute coroutines, which first yield the base implementation and then apply or
 * revert one change. Most commands keep ids, captions or JSON snapshots rather than object
 * references. When they run, they look the objects up again, usually on MyFloor, and usually stop
 * quietly if the floor or object is gone. URList and ReplaceHole combine other commands into one
 * step, and several Message properties append the object caption inside a grey rich-text color
 * tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

#region ===== URFloorConstruct

/// <summary>
/// Snapshots a floor's construction as JSON before an edit and, once UpdateNewState is called,
/// after it. Execute and UnExecute then reconcile the live floor's points, walls and rooms with the
/// matching snapshot by id.
/// </summary>
public class URFloorConstructChange : ICommand
{
    /// <summary>
    /// Encoded FSFloor snapshots; newState stays null until UpdateNewState runs.
    /// </summary>
    private string newState, oldState;

    public URFloorConstructChange(Floor o)
    {
        // With a null floor no snapshot is taken and floorId is not assigned here.
        if (o == null) return;
        oldState = JSON.JsonEncodeH(FloorsManager.FloorToFSFloor(o, false, true).GetHFloor(), true);
        floorId = o.id;
    }

    /// <summary>
    /// Call this once the edit is finished; until then newState is null and HasChanges returns
    /// false.
    /// </summary>
    public void UpdateNewState()
    {
        Floor floor = MyFloor;
        if (floor == null) return;
        newState = JSON.JsonEncodeH(FloorsManager.FloorToFSFloor(floor, false, true).GetHFloor(), true);
    }

    /// <summary>
    /// Compares the encoded strings, so any textual difference in the JSON counts as a change.
    /// </summary>
    public bool HasChanges() { return newState != null && !newState.Equals(oldState); }

    #region ===== ICommand

    public override IEnumerator Execute()
    {
        yield return base.Execute();

        Floor floor = MyFloor;
        if (floor == null) yield break;

        List<string> pobjsErrors = new List<string>();
        // Decodes the after-snapshot; one error list is passed for both error parameters.
        FSFloor fsFloor = new FSFloor(JSON.JsonDecodeH(newState), ref pobjsErrors, ref pobjsErrors);
        if (fsFloor == null) yield break;

        yield return UpdateFloorConstructFromFS(floor, fsFloor);
    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();

        Floor floor = MyFloor;
        if (floor == null) yield break;

        List<string> pobjsErrors = new List<string>();
        // Same as Execute but rebuilds from the before-snapshot.
        FSFloor fsFloor = new FSFloor(JSON.JsonDecodeH(oldState), ref pobjsErrors, ref pobjsErrors);
        if (fsFloor == null) yield break;

        yield return UpdateFloorConstructFromFS(floor, fsFloor);
    }

    #endregion

    #region ===== help methods

    /// <summary>
    /// The lookups below scan a collection linearly and return the first element with a matching
    /// id, or null when the collection or id is missing.
    /// </summary>
    private FSPoint GetFSPoint(FSFloor fs, int id)
    {
        if (fs == null || fs.points == null) return null;
        for (int i = 0; i < fs.points.Count; i++)
        {
            if (fs.points[i].id == id) return fs.points[i];
        }
        return null;
    }

    private FSWall GetFSWall(FSFloor fs, int id)
    {
        if (fs == null || fs.walls == null) return null;
        for (int i = 0; i < fs.walls.Count; i++)
        {
            if (fs.walls[i].id == id) return fs.walls[i];
        }
        return null;
    }

    private FSRoom GetFSRoom(FSFloor fs, int id)
    {
        if (fs == null || fs.rooms == null) return null;
        for (int i = 0; i < fs.rooms.Count; i++)
        {
            if (fs.rooms[i].id == id) return fs.rooms[i];
        }
        return null;
    }

    /// <summary>
    /// Searches the live floor's walls rather than a snapshot.
    /// </summary>
    private UFWallsPlan GetWall(Floor fs, int id)
    {
        if (fs == null || fs.walls == null) return null;
        for (int i = 0; i < fs.walls.Count; i++)
        {
            if (fs.walls[i].id == id) return fs.walls[i];
        }
        return null;
    }

    private Room GetRoom(Floor fl, int id)
    {
        if (fl == null || fl.rooms == null) return null;
        for (int i = 0; i < fl.rooms.Count; i++)
        {
            if (fl.rooms[i].id == id) return fl.rooms[i];
        }
        return null;
    }

    /// <summary>
    /// Reconciles the live floor with a snapshot in three passes: points, then walls, then rooms.
    /// Each pass removes objects whose id is absent from the snapshot, updates those present and
    /// creates the missing ones, and a single floor rebuild follows. Points come first because new
    /// walls are built from snapshot points.
    /// </summary>
    private IEnumerator UpdateFloorConstructFromFS(Floor floor, FSFloor fsFloor)
    {
        yield return null;

        //  points
        for (int i = floor.points.Count - 1; i >= 0; i--)
        {
            // Iterating from the end keeps the remaining indices valid if RemovePoint drops the
            // entry from floor.points.
            SimplePoint item = floor.points[i];
            // A point without a transform is neither moved nor removed.
            if (item == null || item.thisTransform == null) continue;
            FSPoint fsPointItem = GetFSPoint(fsFloor, item.id);
            // An id missing from the snapshot means the point is deleted; otherwise only its local
            // position is restored.
            if (fsPointItem == null)
            {
                floor.RemovePoint(item.id);
                item.DestroyThis();
            }
            else item.thisTransform.localPosition = fsPointItem.Position;
        }

        // Creates points that exist only in the snapshot, keeping their ids and heights so
        // snapshot walls can refer to them.
        for (int i = 0; i < fsFloor.points.Count; i++)
        {
            FSPoint item = fsFloor.points[i];
            if (item == null) continue;
            if (floor.GetPoint(item.id) == null) PlanManager.CreateNewPoint(item.Position, item.id, item.height, floor);
        }

        //  walls
        List<UFWallsPlan> toDestroy = new List<UFWallsPlan>();
        // Walls missing from the snapshot are collected and destroyed after this loop, so
        // floor.walls is not changed while it is indexed forward.
        for (int i = 0; i < floor.walls.Count; i++)
        {
            UFWallsPlan item = floor.walls[i];
            if (item == null) continue;

            FSWall fsWallItem = GetFSWall(fsFloor, item.id);
            if (fsWallItem == null)
            {
                toDestroy.Add(item);
                continue;
            }
            else item.UpdateFromFS(fsWallItem, () => { });
        }

        for (int i = 0; i < toDestroy.Count; i++)
        {
            if (toDestroy[i] == null) continue;
            toDestroy[i].DestroyThis(false);
        }

        // Yields a frame between destroying old walls and creating new ones.
        yield return null;

        // Maps each point id to the walls ending at it; the map is built from scratch and then
        // replaces the points' walls lists.
        Dictionary<int, List<UFWallsPlan>> wallsPoint = new Dictionary<int, List<UFWallsPlan>>();

        for (int i = 0; i < fsFloor.walls.Count; i++)
        {
            FSWall currFS = fsFloor.walls[i];
            if (currFS != null)
            {
                UFWallsPlan currPW = GetWall(floor, currFS.id);

                // A wall that exists only in the snapshot is built by the project's Flat2DBuilder
                // and then looked up again, since the coroutine does not hand it back.
                if (currPW == null)
                {
                    Dictionary<string, SimplePoint> pts2 = new Dictionary<string, SimplePoint>();
                    yield return floor.myFlat.MyProject.Flat2DBuilder.CreateWallIE(currFS, fsFloor.points, floor, pts2, null, true);
                    currPW = GetWall(floor, currFS.id);
                }

                if (currPW != null)
                {
                    // Each wall is registered at both ends; for example, a wall from point 3 to
                    // point 7 lands in the lists under keys 3 and 7.
                    AddPointWallConnection(currPW, currPW.pointStart, ref wallsPoint);
                    AddPointWallConnection(currPW, currPW.pointEnd, ref wallsPoint);
                }
            }
        }

        // Only points whose id appears in the map get a new walls list.
        for (int i = 0; i < floor.points.Count; i++)
        {
            if (wallsPoint.ContainsKey(floor.points[i].id)) floor.points[i].walls = wallsPoint[floor.points[i].id];
        }

        //  rooms
        for (int i = floor.rooms.Count - 1; i >= 0; i--)
        {
            // Rooms are walked backwards for the same index reason as points, in case DestroyThis
            // removes them from floor.rooms.
            Room item = floor.rooms[i];
            if (item == null) continue;
            FSRoom fsRoomItem = GetFSRoom(fsFloor, item.id);
            if (fsRoomItem == null) item.DestroyThis();
            else item.UpdateFromFS(fsRoomItem, () => { });
        }

        // Rooms that exist only in the snapshot are added from their FSRoom and then updated from
        // it.
        if (fsFloor.rooms != null)
        {
            for (int i = 0; i < fsFloor.rooms.Count; i++)
            {
                FSRoom item = fsFloor.rooms[i];
                if (item == null) continue;
                if (GetRoom(floor, item.id) == null)
                {
                    Room r = floor.AddRoom(item);
                    if (r != null) r.UpdateFromFS(item, () => { });
                }
            }
        }

        // Rebuilds once, after points, walls and rooms all match the snapshot.
        yield return floor.ReBuildCommonFloorIE();
    }

    /// <summary>
    /// Appends the wall to the list for the point's id, creating the list on first use.
    /// </summary>
    private void AddPointWallConnection(UFWallsPlan wall, SimplePoint sp, ref Dictionary<int, List<UFWallsPlan>> wallsPoint)
    {
        if (wallsPoint.ContainsKey(sp.id)) wallsPoint[sp.id].Add(wall);
        else wallsPoint.Add(sp.id, new List<UFWallsPlan>() { wall });
    }

    #endregion

    #region ===== properties

    /// <summary>
    /// Falls back to an empty string when the lookup returns null.
    /// </summary>
    public override string Message { get { return LanguageManager.GetTranslateWord("undo.floor.change") ?? ""; } }

    #endregion
}

#endregion

#region ===== URFloorRemove

/// <summary>
/// Deletes a floor on redo and recreates it from a JSON snapshot on undo.
/// </summary>
public class FloorRemove : ICommand
{
    /// <summary>
    /// id is the removed floor's id; idx is its position among the flat's floors.
    /// </summary>
    private int id, idx;
    private string state = string.Empty;

    public FloorRemove(Floor floor)
    {
        // The floor's id is kept in the private id field, while floorId is set to -1.
        floorId = -1;
        sType = UndoRedoStateType.o2d;

        id = floor.id;
        if (floor != null) 
        {
            idx = floor.IndexInMyFlatFloors;
            // The snapshot is taken at construction; its last flag is false, whereas
            // URFloorConstructChange passes true.
            state = JSON.JsonEncodeH(FloorsManager.FloorToFSFloor(floor, false, false).GetHFloor(), true);
        }
    }

    #region ===== ICommand

    public override IEnumerator Execute()
    {
        yield return base.Execute();

        bool allowDelete = false;
        // Deletion happens only if FloorsManager's callback reports permission; otherwise redo
        // does nothing.
        yield return FloorsManager.RequestForDeleteFloor(id, (bool allow) => { allowDelete = allow; });
        if (allowDelete) FloorsManager.DestroyFloor(id);
    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();

        List<string> errors = new List<string>();
        // Undo decodes the snapshot, asks whether a floor with that id may be added, and if so
        // adds it, switches to it and copies the snapshot into it, in that order.
        FSFloor fsFloor = new FSFloor(JSON.JsonDecodeH(state), ref errors, ref errors);
        bool allowAdd = false;
        yield return FloorsManager.CheckForAddFloor(fsFloor.id, () => { allowAdd = true; }, false);
        if (allowAdd)
        {
            Floor targetFloor = FloorsManager.AddFloor(fsFloor.id, true);
            yield return FloorsManager.SwitchToFloor(fsFloor.id);
            // Copies with an empty point map and a zero offset.
            yield return FloorsManager.CopyFloorTo(fsFloor, targetFloor, new Dictionary<int, SimplePoint>(), Vector3.zero, true);
        }
    }

    #endregion

    #region ===== properties

    public override string Message { get { return LanguageManager.GetTranslateWord("undo.floor.remove"); } }

    #endregion
}

#endregion

#region ===== URFloorSwitch

/// <summary>
/// Switches the active floor: redo goes to toId and undo goes back to fromId.
/// </summary>
public class FloorSwitch : ICommand
{
    private int fromId, toId;

    public FloorSwitch(int from, int to)
    {
        floorId = -1;
        fromId = from;
        toId = to;
    }

    #region ===== ICommand

    public override IEnumerator Execute()
    {
        yield return base.Execute();
        yield return FloorsManager.SwitchToFloor(toId);
    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();
        yield return FloorsManager.SwitchToFloor(fromId);
    }

    #endregion
    #region ===== properties

    public override string Message { get { return LanguageManager.GetTranslateWord("undo.floor.switch") ?? ""; } }

    #endregion
}

#endregion
#region ===== URGroup

/// <summary>
/// Puts furniture into an existing GroupControl on redo and ungroups it on undo. Membership is
/// stored as a comma-separated list of furniture ids.
/// </summary>
public class URGroup : ICommand
{
    private string state, lotId, caption;
    private int pobjId;

    public URGroup(GroupControl o)
    {
        pobjId = o.id;
        
        // For three furnitures with ids 12, 15 and 20, state becomes "12,15,20"; an empty group
        // gives an empty string.
        var states = new StringBuilder();
        for (int i = 0; i < o.Furnitures.Count; i++)
        {
            if (i > 0) states.Append(",");
            states.Append(o.Furnitures[i].id);
        }
        state = states.ToString();

        floorId = o.myFloor.id;        
        if (o.lot != null) lotId = o.lot.id;

        caption = o.Caption;
        sType = UndoRedoStateType.b2d3d;
    }

    #region ===== ICommand

    public override IEnumerator Execute()
    {
        yield return base.Execute();

        Floor floor = MyFloor;
        if (floor == null) yield break;

        var pobj = floor.GetPOPObject(pobjId) as GroupControl;
        if (pobj == null) yield break;

        // Split returns at least one element, so an empty state yields one empty string that fails
        // to parse and adds nothing.
        string[] fIds = state.Split(',');
        if (fIds == null || fIds.Length == 0) yield break;

        var objs = new List<POPObject>();
        for (int i = 0; i < fIds.Length; i++)
        {
            int id = 0;
            if (int.TryParse(fIds[i], out id))
            {
                POPObject fitem = floor.GetPOPObject(id);
                // Ids that no longer resolve, or whose objects are not Groupable, are dropped
                // without notice.
                if (fitem != null && fitem.Groupable) objs.Add(fitem);
            }
        }

        pobj.AddFurnitures(objs);
        UITObjectsList.OnGroup(pobj);
    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();

        Floor floor = MyFloor;
        if (floor == null) yield break;

        var pobj = floor.GetPOPObject(pobjId) as GroupControl;
        if (pobj == null) yield break;

        // Notifies the objects list before removing the furnitures, the opposite order to Execute.
        UITObjectsList.OnUnGroup(pobj);
        pobj.RemoveFurnitures();
    }

    #endregion

    #region ===== properties

    /// <summary>
    /// Resolves the group on each access; null when the floor or object is gone.
    /// </summary>
    public POPObject pObject
    {
        get
        {
            Floor floor = MyFloor;
            return floor == null ? null : floor.GetPOPObject(pobjId);
        }
    }

    /// <summary>
    /// The caption is captured at construction, so the message shows the name the group had then.
    /// </summary>
    public override string Message { get { return LanguageManager.GetTranslateWord("undo.object.group") + " <color=#9e9e9eff>" + caption + "</color>"; } } 

    #endregion
}

#endregion

#region ===== URList

/// <summary>
/// Runs several commands as one undo step, optionally followed by a support command.
/// </summary>
public class URList : ICommand
{
    public ICommand[] commands;
    public ICommand support;
    /// <summary>
    /// When true, commands flagged canBeParraleled are started with CommonHelper.RunCoroutine
    /// instead of being awaited, and a frame is yielded after every 100 of them.
    /// </summary>
    public bool proceedInOneFrame;
    public string message = "";

    public URList(params ICommand[] _commands)
    {
        commands = _commands;
    }

    public URList(string mess, params ICommand[] _commands)
    {
        message = mess;
        commands = _commands;
    }

    public URList(List<ICommand> _commands, bool _proceedInOneFrame = false)
    {
        commands = _commands.ToArray();
        proceedInOneFrame = _proceedInOneFrame;
    }

    public URList(string mess, List<ICommand> _commands, ICommand _support = null)
    {
        message = mess;
        commands = _commands.ToArray();
        support = _support;
    }

    /// <summary>
    /// Copies the array into a list and back, so each Add reallocates the array.
    /// </summary>
    public void Add(ICommand _command)
    {
        List<ICommand> list = new List<ICommand>(commands);
        list.Add(_command);
        commands = list.ToArray();
    }

    #region ===== ICommand

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();
        if (commands == null) yield break;

        int totalCount = 0;
        if (proceedInOneFrame)
        {
            int count = 0;
            for (int i = commands.Length - 1; i >= 0; i--)
            {
                if (commands[i].canBeParraleled)
                {
                    // Not awaited, so these undo steps may still be running when the loop moves
                    // on.
                    CommonHelper.RunCoroutine(commands[i].UnExecute());
                    // With 250 parallel commands, for example, frames are yielded after the 100th
                    // and 200th starts, and the last 50 start in the third frame.
                    if (++count >= 100)
                    {
                        count = 0;
                        yield return null;
                    }
                }
                else yield return commands[i].UnExecute();
                totalCount++;
            }

            while (totalCount < commands.Length) yield return null;
        }
        else
        {
            // Sequential undo runs in the reverse of Execute's order, awaiting each command.
            for (int i = commands.Length - 1; i >= 0; i--) yield return commands[i].UnExecute();
        }

        // The support command is executed, not undone, in both directions.
        if (support != null) yield return support.Execute();
    }

    public override IEnumerator Execute()
    {
        yield return base.Execute();
        if (commands == null) yield break;

        int totalCount = 0;
        if (proceedInOneFrame)
        {
            int count = 0;
            // In one-frame mode Execute also walks the array from the last command to the first.
            for (int i = commands.Length - 1; i >= 0; i--)
            {
                if (commands[i].canBeParraleled)
                {
                    CommonHelper.RunCoroutine(commands[i].Execute());
                    if (++count >= 100)
                    {
                        count = 0;
                        yield return null;
                    }
                }
                else yield return commands[i].Execute();
                totalCount++;
            }

            while (totalCount < commands.Length) yield return null;
        }
        else
        {
            // Sequential redo runs the commands in array order, each finishing before the next
            // starts.
            for (int i = 0; i < commands.Length; i++) yield return commands[i].Execute();
        }

        if (support != null) yield return support.Execute();
    }

    #endregion
    
    #region ===== properties

    public override string Message
    {
        get
        {
            // A single wrapped command shows its own message; otherwise a header line (the custom
            // message or the translated default) is followed by one line per command.
            if (commands.Length == 1) return commands[0].Message;

            StringBuilder builder = new StringBuilder();
            if (!String.IsNullOrEmpty(message)) builder.AppendLine(message);
            else builder.AppendLine(LanguageManager.GetTranslateWord("undo.actions"));
            // The newline goes only between entries, so the text has no trailing line break.
            for (int i = 0; i < commands.Length; i++) builder.AppendFormat("{0}{1}", commands[i].Message, i < commands.Length - 1 ? "\n" : "");
            return builder.ToString();
        }
    }

    #endregion
}
#endregion

#region ===== URMirrorPOPObj

/// <summary>
/// Mirrors a POPObject. Undo sends the same MirrorObject message again, so reverting relies on a
/// second mirror restoring the first.
/// </summary>
public class URMirrorPOPObj : ICommand
{
    private readonly string caption;
    private readonly int pobjId;

    public URMirrorPOPObj(POPObject o)
    {
        pobjId = o.id;
        caption = o.Caption;
        sType = UndoRedoStateType.b2d3d;
    }

    #region ===== ICommand

    public override IEnumerator Execute()
    {
        yield return base.Execute();
        Floor floor = MyFloor;
        if (floor == null) yield break;

        POPObject pobj = floor.GetPOPObject(pobjId);
        if (pobj == null) yield break;

        // With DontRequireReceiver, Unity raises no error if no component handles MirrorObject.
        pobj.SendMessage("MirrorObject", SendMessageOptions.DontRequireReceiver);
    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();
        Floor floor = MyFloor;
        if (floor == null) yield break;

        POPObject pobj = floor.GetPOPObject(pobjId);
        if (pobj == null) yield break;

        pobj.SendMessage("MirrorObject", SendMessageOptions.DontRequireReceiver);
    }

    #endregion

    #region ===== properties

    public override string Message { get { return LanguageManager.GetTranslateWord("undo.object.mirror") + " <color=#9e9e9eff>" + caption + "</color>"; } }

    #endregion
}

#endregion

#region ===== URMoveContour

/// <summary>
/// Moves a POPObject between two local positions. nPos is read from its transform at construction,
/// after the move, and oPos is passed in as the position before it.
/// </summary>
public class URMoveContour : ICommand
{
    private Vector3 nPos, oPos;
    private int id;
    private string caption;

    public URMoveContour(POPObject o, Vector3 prevPos)
    {
        id = o.id;
        nPos = o.transform.localPosition;
        oPos = prevPos;
        floorId = o.myFloor.id;
        caption = o.Caption;
    }

    #region ===== ICommand

    public override IEnumerator Execute()
    {
        yield return base.Execute();

        // MoveToPosition gets absolute positions, so repeated redo and undo do not drift.
        POPObject pobj = MyFloor.GetPOPObject(id);
        if (pobj != null) pobj.MoveToPosition(nPos);
    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();

        POPObject pobj = MyFloor.GetPOPObject(id);
        if (pobj != null) pobj.MoveToPosition(oPos);
    }

    #endregion

    #region ===== properties

    public override string Message { get { return LanguageManager.GetTranslateWord("undo.object.move") + " <color=#9e9e9eff>" + caption + "</color>"; } }

    #endregion
}

#endregion

#region ===== URMoveWall

/// <summary>
/// Moves both end points of a wall by deltaPos; undo subtracts the same delta.
/// </summary>
public class MoveWall : ICommand
{
    private int id;
    private Vector3 deltaPos;
    private List<SimpleDoorInfo> doors;
    private List<SimpleWindowInfo> windows;

    public MoveWall(UFWallsPlan _wall, Vector3 _deltaPos)
    {
        id = _wall.id;
        deltaPos = _deltaPos;
        // Records every door and window on the floor at construction, so undo can pass them to
        // CreateCollidedWD.
        doors = UndoRedoHelper.CreateAllDoors(_wall.myFloor);
        windows = UndoRedoHelper.CreateAllWindows(_wall.myFloor);
        uType = UpdateType.RebuildAll;
        sType = UndoRedoStateType.o2d;
    }

    #region ===== ICommand

    public override IEnumerator Execute()
    {
        yield return base.Execute();
        UFWallsPlan wall = MyFloor.GetWall(id);
        if (wall != null)
        {
            // Both ends move by the same world-space delta, so the wall keeps its length and
            // direction.
            wall.pointEnd.thisTransform.position += deltaPos;
            wall.pointStart.thisTransform.position += deltaPos;
            // Walls attached at either end are refreshed, then all walls are recalculated and the
            // floor is rebuilt once.
            wall.pointEnd.UpdateMyWallsObjs();
            wall.pointStart.UpdateMyWallsObjs();
            UndoRedoHelper.RecalculateAllWalls(MyFloor);
            MyFloor.ReBuildCommonFloor(false);
        }
    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();
        UFWallsPlan wall = MyFloor.GetWall(id);
        if (wall != null)
        {
            wall.pointEnd.thisTransform.position -= deltaPos;
            wall.pointStart.thisTransform.position -= deltaPos;

            // Undo restores doors and windows from the recorded lists before refreshing the walls.
            UndoRedoHelper.CreateCollidedWD(doors, windows, MyFloor);
            wall.pointEnd.UpdateMyWallsObjs();
            wall.pointStart.UpdateMyWallsObjs();
            UndoRedoHelper.RecalculateAllWalls(MyFloor);
            MyFloor.ReBuildCommonFloor(false);
        }
    }

    #endregion

    #region ===== properties

    public override string Message { get { return LanguageManager.GetTranslateWord("undo.wall.move") ?? ""; } }

    #endregion
}

#endregion

#region ===== Open Render Menu

/// <summary>
/// Opens the render settings panel for a render type on redo and deactivates its GameObject on
/// undo; base Execute and UnExecute are not called here.
/// </summary>
public class UROpenRenderMenu : ICommand
{
    private int renderType = 1;

    public UROpenRenderMenu(int _type)
    {
        renderType = _type;
    }

    public override IEnumerator Execute()
    {
        if (URGui.handler.renderSettingsGUI != null)
        {
            URGui.handler.renderSettingsGUI.SetEnabled(renderType);
        }
        yield break;
    }

    public override IEnumerator UnExecute()
    {
        if (URGui.handler.renderSettingsGUI != null)
        {
            URGui.handler.renderSettingsGUI.gameObject.SetActive(false);
        }
        yield break;
    }

    #region ===== properties

    /// <summary>
    /// A fixed English string, not looked up through LanguageManager.
    /// </summary>
    public override string Message { get { return "Open render menu"; } }

    #endregion
}

#endregion

#region ===== URMovePoint

/// <summary>
/// Moves one plan point by a delta and keeps doors, windows, walls and the floor in step.
/// </summary>
public class PointMove : ICommand
{
    private int _id;
    private Vector3 _deltaPos;
    private List<SimpleDoorInfo> doors;
    private List<SimpleWindowInfo> windows;

    public PointMove(SimplePoint point, Vector3 deltaPos)
    {
        _id = point.id;
        _deltaPos = deltaPos;
        // Door and window lists are captured before the move. Execute passes them to
        // DeleteCollidedWD after moving, and UnExecute passes them to CreateCollidedWD after
        // moving back.
        doors = UndoRedoHelper.CreateAllDoors(point.myFloor);
        windows = UndoRedoHelper.CreateAllWindows(point.myFloor);
        uType = UpdateType.UpdateAll;
        sType = UndoRedoStateType.o2d;
    }

    #region ===== ICommand

    public override IEnumerator Execute()
    {
        yield return base.Execute();
        SimplePoint p = MyFloor.GetPoint(_id);
        if(p == null) yield break;

        // The delta is applied in world space: a point at (2,0,3) moved by (1,0,0) goes to
        // (3,0,3), and undo brings it back to (2,0,3).
        p.thisTransform.position += _deltaPos;
        UndoRedoHelper.DeleteCollidedWD(doors, windows, MyFloor);
        // Order: move the point, adjust doors and windows, refresh the point's walls, recalculate
        // all walls on its floor, then rebuild the floor.
        p.UpdateMyWallsObjs();
        UndoRedoHelper.RecalculateAllWalls(p.myFloor);
        p.myFloor.ReBuildCommonFloor(false);
    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();
        SimplePoint p = MyFloor.GetPoint(_id);
        if(p == null) yield break;

        p.thisTransform.position -= _deltaPos;
        UndoRedoHelper.CreateCollidedWD(doors, windows, MyFloor);
        p.UpdateMyWallsObjs();
        UndoRedoHelper.RecalculateAllWalls(p.myFloor);
        p.myFloor.ReBuildCommonFloor(false);
    }

    #endregion

    #region ===== properties

    public override string Message { get { return LanguageManager.GetTranslateWord("undo.point.move") ?? ""; } }

    #endregion
}

#endregion

#region ===== URRecalculateConstruct

/// <summary>
/// Reruns wall and room recalculation for the points and rooms touched by a set of walls. Execute
/// and UnExecute do the same work.
/// </summary>
public class RecalculateConstruct : ICommand
{
    private readonly List<int> pointsIds;
    private readonly List<int> roomsIds;

    /// <summary>
    /// Collects distinct point ids from both ends of every wall and distinct ids of the rooms on
    /// either side; null walls are skipped.
    /// </summary>
    public RecalculateConstruct(List<UFWallsPlan> walls)
    {
        pointsIds = new List<int>();
        roomsIds = new List<int>();
        for (int i = 0; i < walls.Count; i++)
        {
            if (walls[i] == null) continue;

            pointsIds.AddIfNotContains(walls[i].pointStart.id);
            pointsIds.AddIfNotContains(walls[i].pointEnd.id);

            if (walls[i].roomForPart1 != null) roomsIds.AddIfNotContains(walls[i].roomForPart1.id);
            if (walls[i].roomForPart2 != null) roomsIds.AddIfNotContains(walls[i].roomForPart2.id);

            // floorId is overwritten only while it is zero or negative, so the first wall whose
            // floor has a positive id fixes it; a wall with no floor sets -1 and lets a later wall
            // try again.
            if (floorId <= 0) floorId = walls[i].myFloor == null ? -1 : walls[i].myFloor.id;
        }
    }

    #region ===== ICommand

    public override IEnumerator Execute()
    {
        yield return base.Execute();
        yield return DoIE();
    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();
        yield return DoIE();
    }

    /// <summary>
    /// Points recalculate their walls first; the touched rooms are then marked dirty, and the floor
    /// updates all dirty 2D rooms in one pass.
    /// </summary>
    private IEnumerator DoIE()
    {
        Floor floor = MyFloor;
        if (floor == null) yield break;

        for (int i = 0; i < pointsIds.Count; i++)
        {
            SimplePoint p = floor.GetPoint(pointsIds[i]);
            if (p == null) continue;
            p.RecalculateAllWalls();
        }

        for (int i = 0; i < roomsIds.Count; i++)
        {
            Room r = floor.GetRoomById(roomsIds[i]);
            if (r == null) continue;
            r.SetDitry();
        }

        floor.UpdateDirty2DRooms();
    }

    #endregion

    #region ===== properties

    public override string Message { get { return "Recalc construct"; } }

    #endregion
}

#endregion

#region ===== URRemoveFromMSObject

/// <summary>
/// Removes an object from the multi-selection on redo and adds it back on undo, taking the 2D or 3D
/// path according to the view active at run time.
/// </summary>
public class URRemoveFromMSObject : ICommand
{
    private int pobjId;
    private string caption = "", objType = typeof(POPObject).ToString();

    public URRemoveFromMSObject(POPObject po)
    {
        if (po is Room) po = po as Room;
        pobjId = po.id;
        caption = po.Caption;
        objType = po.GetType().ToString();
    }

    #region ===== ICommand

    public override IEnumerator Execute()
    {
        yield return base.Execute();
        Floor floor = MyFloor;
        if (floor == null) yield break;

        POPObject po = floor.GetPOPObject(pobjId);
        if (po == null) yield break;

        if (URGui.in2D)
        {
            // In 2D, unselecting is first allowed on AdvContour before the object leaves the
            // selection list.
            AdvContour.AllowUnselect();
            MultiselectManager.RemoveFromSelecteObjectsList(po, true);
        }
        else
        {
            MultiselectManager.RemoveFromMultiSelect3D(po.instanceGO);
        }
    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();
        Floor floor = MyFloor;
        if (floor == null) yield break;

        POPObject po = floor.GetPOPObject(pobjId);
        if (po == null) yield break;

        // 3D reselection goes through the POPObjectPart component on the object's instance
        // GameObject; without an instance nothing happens.
        if (URGui.in2D) MultiselectManager.AddToMultiSelect(po);
        else if (po.instanceGO != null) MultiselectManager.AddToMultiSelect3D(po.instanceGO.GetComponent<POPObjectPart>(), false);
    }

    #endregion

    #region ===== properties

    public override string Message { get { return LanguageManager.GetTranslateWord("undo.object.select.remove") + " <color=#9e9e9eff>" + caption + "</color>"; } }

    #endregion
}

#endregion

#region ===== URRemovePOPObj

/// <summary>
/// Deletes a POPObject, and on undo recreates it from its serialized state, its runtime type name
/// and its catalog lot.
/// </summary>
public class URRemovePOPObj : ICommand
{
    /// <summary>
    /// poSType holds the runtime type name, used on undo to choose which class to create.
    /// </summary>
    private readonly string state, lotId, caption, poSType = typeof(POPObject).ToString();
    private readonly int pobjId;

    public URRemovePOPObj(POPObject o)
    {
        pobjId = o.id;
        state = o.Serialize();
        floorId = o.myFloor.id;

        if (o.lot != null) lotId = o.lot.id;

        caption = o.Caption;
        poSType = o.GetType().ToString();
        sType = UndoRedoStateType.b2d3d;
    }

    #region ===== ICommand

    public override IEnumerator Execute()
    {
        yield return base.Execute();
        Floor floor = MyFloor;
        if (floor == null) yield break;

        POPObject pobj = floor.GetPOPObject(pobjId);
        if (pobj == null) yield break;

        UITObjectsList.OnRemovePopObject(pobj);
        pobj.DestroyThis();
    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();
        Floor floor = MyFloor;
        if (floor == null) yield break;

        // Undo stops if the lot is not found, unless UndoRedo allows this type without a lot.
        Lot lot = CatalogObjectStatic.GetLotById(lotId);
        if (lot == null && !UndoRedo.CanBeWithoutLot(poSType)) yield break;

        UFWallsPlan pw = null;
        List<String> errors = new List<String>();

        POPObject pobj = UndoRedo.CreatePOPObjectByStringType(poSType, floor, pobjId, lot, state, ref errors, ref pw);
        if (pobj == null) yield break;

        // The original id is reassigned so other commands that store pobjId find the recreated
        // object.
        pobj.id = pobjId;

        bool end = false;
        // Deserialize signals completion through a callback; the loop waits a frame at a time
        // until it fires, and only then is the objects list told about the object.
        pobj.Deserialize(state, () => end = true);
        while (!end) yield return null;
        UITObjectsList.OnAddPopObj(pobj);
    }

    #endregion

    #region ===== properties

    public override string Message { get { return LanguageManager.GetTranslateWord("undo.object.remove") + " <color=#9e9e9eff>" + caption + "</color>"; } }

    /// <summary>
    /// Exposes the removed object's id through the base objId property.
    /// </summary>
    public override int objId { get { return pobjId; } }

    public POPObject pObject
    {
        get
        {
            Floor floor = MyFloor;
            return floor == null ? null : floor.GetPOPObject(pobjId);
        }
    }

    #endregion
}

#endregion

#region ===== ReplaceHole

/// <summary>
/// Swaps one hole for another by combining four commands: deselect old, remove old, add new, select
/// new. Undo runs them in reverse.
/// </summary>
public class ReplaceHole : ICommand
{
    private readonly string state, lotId, caption;
    private readonly int pobjIdOld, pobjIdNew;
    private readonly ICommand removeOld, addNew, deselectOld, selectNew;
    private readonly bool shouldSelect = true, shouldRebuild = true;
    
    public ReplaceHole(UFHole _old, UFHole _new, bool _shouldSelect = true, bool _shouldRebuild = true)
    {
        pobjIdOld = _old.id;
        pobjIdNew = _new.id;
        floorId = _old.myFloor.id;
        shouldSelect = _shouldSelect;
        shouldRebuild = _shouldRebuild;

        // The sub-commands are built at construction, so both holes' state is captured at that
        // moment.
        removeOld = new URRemovePOPObj(_old);
        deselectOld = new URUnSelectObject(_old);
        addNew = new URAddPOPObj(_new, true);
        selectNew = new URSelectObject(_new);
    }

    #region ===== ICommand

    public override IEnumerator Execute()
    {
        yield return base.Execute();
        // The selection steps run only when shouldSelect is set; removal and addition always run.
        if (shouldSelect) yield return deselectOld.Execute();
        yield return removeOld.Execute();
        yield return addNew.Execute();
        // In 3D the new hole is built into the solid walls and its plinth is checked, with
        // shouldRebuild passed on.
        if (URGui.in3D)
        {
            UFHole holeNew = GetPObject(pobjIdNew);
            yield return UFWallsSolid.BuildUHole(holeNew);
            yield return holeNew.CheckUpdatePlinth(shouldRebuild);
        }
        if (shouldSelect) yield return selectNew.Execute();
    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();
        if (shouldSelect) yield return selectNew.UnExecute();
        yield return addNew.UnExecute();
        yield return removeOld.UnExecute();
        if (URGui.in3D)
        {
            // On undo the old hole is looked up by id after removeOld.UnExecute has recreated it.
            UFHole holeOld = GetPObject(pobjIdOld);
            yield return UFWallsSolid.BuildUHole(holeOld);
            yield return holeOld.CheckUpdatePlinth(shouldRebuild);
        }
        if (shouldSelect) yield return deselectOld.UnExecute();
    }

    #endregion

    #region ===== properties

    public override string Message { get { return "Recalc construct"; } }

    /// <summary>
    /// Returns the object with the given id on MyFloor cast to UFHole, or null if the floor is
    /// missing, the object is missing or its type differs.
    /// </summary>
    public UFHole GetPObject(int pobjId)
    {
        Floor floor = MyFloor;
        if (floor == null) return null;

        return floor.GetPOPObject(pobjId) as UFHole;
    }

    #endregion
}

#endregion
