/*
 * Records and replays the merge of one plan point into another as an undoable command. The
 * constructor snapshots the walls attached to each point, the floor's doors and windows, both
 * point ids and the old point's position. Only ids are kept for points and walls, so Execute and
 * UnExecute look them up again on the current floor each time. Execute hands the merge to
 * PlanManager and drops openings that now collide. UnExecute recreates the old point if it is
 * gone, moves its recorded walls back from the new point and restores the openings.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class ReplacePointWalls : ICommand
{
    /// <summary>
    /// Snapshots of the walls that touched the old point; UnExecute uses their ids to move each
    /// wall back or rebuild it.
    /// </summary>
    List<SimpleWallInfo> oPWalls;
    List<SimpleWallInfo> nPWalls;

    List<SimpleDoorInfo> doors;
    List<SimpleWindowInfo> windows;

    int oPoint;
    int nPoint;

    Vector3 oldPos;

    public ReplacePointWalls(SimplePoint _old, SimplePoint _new, Vector3 _oldPos)
    {
        oPWalls = new List<SimpleWallInfo>();
        // Contains relies on SimpleWallInfo equality to skip a wall listed more than once on the
        // point.
        for (int i = 0; i < _old.walls.Count; i++)
        {
            SimpleWallInfo wallinfo = new SimpleWallInfo(_old.walls[i]);
            if (!oPWalls.Contains(wallinfo))
                oPWalls.Add(wallinfo);
        }
        nPWalls = new List<SimpleWallInfo>();
        for (int i = 0; i < _new.walls.Count; i++)
        {
            SimpleWallInfo wallinfo = new SimpleWallInfo(_new.walls[i]);
            if (!nPWalls.Contains(wallinfo))
                nPWalls.Add(wallinfo);
        }

        // Openings of the whole floor are captured now, so Execute can remove those that collide
        // after the merge and UnExecute can put them back.
        windows = UndoRedoHelper.CreateAllWindows(_new.myFloor);
        doors = UndoRedoHelper.CreateAllDoors(_new.myFloor);

        oPoint = _old.id;
        nPoint = _new.id;

        oldPos = _oldPos;

        uType = UpdateType.RebuildAll;
        sType = UndoRedoStateType.o2d;
    }

    public override IEnumerator Execute()
    {
        yield return base.Execute();

        SimplePoint oldP = MyFloor.GetPoint(oPoint);
        SimplePoint newP = MyFloor.GetPoint(nPoint);

        // Either point may be missing if the floor changed since recording; in that case nothing
        // is replayed.
        if (oldP != null && newP != null)
        {
            PlanManager.ReplacePointWalls(oldP, newP, true);

            UndoRedoHelper.DeleteCollidedWD(doors, windows, MyFloor);
            oldP.myFloor.ReBuildCommonFloor(false);
        }
    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();

        SimplePoint oldP = MyFloor.GetPoint(oPoint);
        SimplePoint newP = MyFloor.GetPoint(nPoint);

        if (newP == null)
            yield break;


        // The merge can remove the old point, so it is rebuilt at the recorded position with its
        // original id, and later lookups by oPoint find it again.
        if (oldP == null)
        {
            oldP = PlanManager.CreateNewPoint(newP.myFloor, oldPos, oPoint);
        }

        for (int i = 0; i < oPWalls.Count; i++)
        {
            UFWallsPlan wall = MyFloor.GetWall(oPWalls[i].id);

            if (wall != null)
            {
                // A surviving wall is moved back by swapping its endpoint and fixing both points'
                // wall lists; the Contains check keeps oldP from listing the same wall twice.
                wall.ReplacePoint(oldP, newP);

                if (!oldP.walls.Contains(wall))
                    oldP.walls.Add(wall);

                newP.RemoveWall(wall);
            }
            else
            {
                // A recorded wall that no longer exists on the floor is rebuilt from its snapshot.
                wall = oPWalls[i].CreateThisWall(false);
            }
        }

        UndoRedoHelper.CreateCollidedWD(doors, windows, MyFloor);
        UndoRedoHelper.RecalculateAllWalls(newP.myFloor);
        newP.myFloor.ReBuildCommonFloor(false);
    }
    /// <summary>
    /// Reports whether a snapshot with the given wall id is in the list; a null list counts as not
    /// containing it.
    /// </summary>
    bool ListContains(List<SimpleWallInfo> _list, int _id)
    {
        if (_list == null)
            return false;
        for (int i = 0; i < _list.Count; i++)
        {
            if (_list[i].id == _id)
                return true;
        }
        return false;
    }

    public override string Message { get { return LanguageManager.GetTranslateWord("undo.point.merge") ?? ""; } }
}
