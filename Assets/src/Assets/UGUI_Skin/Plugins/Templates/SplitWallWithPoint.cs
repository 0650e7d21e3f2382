/*
 * Makes the split of one wall into two at a point undoable. The constructor records the two new
 * wall ids, a snapshot of the wall being split, the point's id with its old and new positions, and
 * the first wall already at that point with its far end. It also snapshots every wall, door,
 * window and room on the floor. Execute rebuilds the point and its attached wall if they are
 * missing, then lets PlanManager split the old wall. UnExecute restores the recorded walls, moves
 * doors and windows back to their recorded walls, destroys the two new walls and returns the point
 * to its old place.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class SplitWallWithPoint : ICommand
{
    /// <summary>
    /// Ids given to the two halves of the split; UnExecute destroys the walls with these ids.
    /// </summary>
    public int newWall1;
    public int newWall2;
    public int moved;
    /// <summary>
    /// Wall the point was attached to before the split, or -1 when it had none; Execute rebuilds it
    /// if the point is missing.
    /// </summary>
    public int prevWallID;
    public SimpleWallInfo oldWall;

    /// <summary>
    /// Point position before and after the move, used by UnExecute and Execute respectively.
    /// </summary>
    public Vector3 prevPointOldPos;
    public Vector3 prevPointNewPos;



    /// <summary>
    /// Far end of the wall recorded in prevWallID.
    /// </summary>
    int oppositePoint;

    public List<SimpleWallInfo> oldWalls;
    List<SimpleDoorInfo> doors;
    List<SimpleWindowInfo> windows;

    public List<SimpleRoom> oldRooms;
    public List<SimpleRoom> newRooms;


    public SplitWallWithPoint(int _w1, int _w2, SimplePoint _old,
                              UFWallsPlan _oldWall, Vector3 _prevPos)
    {
        // With null arguments the error is logged and the command keeps default field values.
        if (_old == null || _oldWall == null)
        {
            Debug.LogError("Try create ICommand:SplitWallWithPoint(null arguments)!");
            return;
        }

        newWall1 = _w1;
        newWall2 = _w2;
        oldWall = new SimpleWallInfo(_oldWall);
        moved = _old.id;
        prevPointOldPos = _prevPos;
        prevPointNewPos = _old.thisTransform.position;

        oldWalls = UndoRedoHelper.CreateAllWalls(MyFloor);
        doors = UndoRedoHelper.CreateAllDoors(MyFloor);
        windows = UndoRedoHelper.CreateAllWindows(MyFloor);

        // Only the first attached wall is recorded; with no wall, -1 tells Execute that no wall
        // needs rebuilding.
        if (_old.walls.Count >= 1)
        {
            oppositePoint = _old.walls[0].GetOtherPoint(_old).id;
            
            prevWallID = _old.walls[0].id;
            
            
        }
        else
        {
            prevWallID = -1;
        }


        oldRooms = UndoRedoHelper.CreateRooms(_old.myFloor);

        uType = UpdateType.RebuildAll;

        sType = UndoRedoStateType.o2d;
    }

    public override IEnumerator Execute()
    {
        yield return base.Execute();

        SimplePoint p = MyFloor.GetPoint(moved);

        // The split wall is rebuilt from its snapshot first, since SplitWallByPoint receives it as
        // the wall to break.
        UFWallsPlan _oldWall = oldWall.CreateThisWall(false);

        // If the point is gone, it is recreated with its recorded id at the new position. The wall
        // it first belonged to is then rebuilt from the opposite point, using the lot of the
        // snapshot wall.
        if (p == null)
        {
            p = PlanManager.CreateNewPoint(MyFloor, prevPointNewPos, moved);

            if (prevWallID != -1)
            {
                SimplePoint o = MyFloor.GetPoint(oppositePoint);
                UFWallsPlan w = PlanManager.CreateWall(MyFloor, prevWallID);
                w.pointStart = o;
                w.lot = oldWall.myLot;
                o.AddWall(w);
                w.pointEnd = p;
                p.AddWall(w);
                // Vertices are computed only after both endpoints are set and the wall is
                // registered on each of them.
                w.CalculateVerts();
            }
        }

        // set position for new point
        p.thisTransform.position = prevPointNewPos;
        // break wall...




        PlanManager.SplitWallByPoint(p, _oldWall, newWall1, newWall2);

        // After the split, openings that collide with the new geometry are removed, the floor is
        // fully rebuilt, and room materials are reapplied from newRooms.
        UndoRedoHelper.DeleteCollidedWD(doors, windows, MyFloor);
        MyFloor.ReBuildCommonFloorTotal();


        UndoRedoHelper.RestoreRoomMaterials(MyFloor, newRooms);

        p.commonWall = null;
        yield return null;
    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();




        // Without the point nothing is undone; walls and openings stay as they are.
        SimplePoint p = MyFloor.GetPoint(moved);

        if (p == null)
        {
            yield break;
        }

        // Walls that existed at construction but are now missing are recreated, so the loops below
        // can find each opening's recorded wall.
        for (int i = 0; i < oldWalls.Count; i++)
        {

            if (MyFloor.GetWall(oldWalls[i].id) == null)
                UndoRedoHelper.CreateWallFromSimple(oldWalls[i], MyFloor);
        }


        for (int i = 0; i < doors.Count; i++)
        {
            UFDoor door = MyFloor.GetDoor(doors[i].id);
            if (door != null)
            {
                // A door whose host id differs from the recorded one is moved back. It is detached
                // from its current wall and attached to the recorded wall, and its distance from
                // the start point is recomputed.
                if (door.myWall.id != doors[i].wallId)
                {
                    UFWallsPlan wall = MyFloor.GetWall(doors[i].wallId);
                    if (wall != null)
                    {
                        door.myWall.RemoveDoor(door);
                        door.myWall = wall;
                        wall.AddDoor(door);
                        door.CalculateStartDist();
                    }
                }
            }
        }
        // Windows are moved back the same way as doors.
        for (int i = 0; i < windows.Count; i++)
        {
            UFWindow window = MyFloor.GetWindow(windows[i].id);
            if (window != null)
            {
                if (window.myWall.id != windows[i].wallId)
                {
                    UFWallsPlan wall = MyFloor.GetWall(windows[i].wallId);
                    if (wall != null)
                    {
                        window.myWall.RemoveWindow(window);
                        window.myWall = wall;
                        wall.AddWindow(window);
                        window.CalculateStartDist();
                    }
                }
            }
        }


        // remove our two walls
        UFWallsPlan wall1 = MyFloor.GetWall(newWall1);
        if (wall1 != null)
            wall1.DestroyThis();
        UFWallsPlan wall2 = MyFloor.GetWall(newWall2);
        if (wall2 != null)
            wall2.DestroyThis();


        UndoRedoHelper.CreateCollidedWD(doors, windows, MyFloor);

        // If the point has one wall left and that wall's far end sits at the old position, the
        // wall is destroyed instead of moving the point. Example: a point dragged from A to B with
        // a single wall back to A would otherwise end with both ends at A.
        if (p.walls.Count == 1 && p.walls[0].GetOtherPoint(p).thisTransform.position == prevPointOldPos)
            p.walls[0].DestroyThis();
        else
            p.thisTransform.position = prevPointOldPos;

        UndoRedoHelper.RecalculateAllWalls(MyFloor);
        MyFloor.ReBuildCommonFloorTotal();

        // Room materials come from the snapshot made at construction.
        UndoRedoHelper.RestoreRoomMaterials(MyFloor, oldRooms);


        p.commonWall = null;
        yield return null;
    }


    public override string Message { get { return LanguageManager.GetTranslateWord("undo.wall.split") ?? ""; } }
}
