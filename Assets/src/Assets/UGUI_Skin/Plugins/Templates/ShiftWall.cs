/*
 * Makes a change to a wall's start and end shift offsets undoable. The constructor stores the
 * previous shifts passed in and snapshots the wall, whose current shifts become the redo values,
 * along with the floor's doors and windows. Both directions set the two shifts, recalculate the
 * walls at each endpoint and rebuild the floor. Execute removes colliding openings before
 * recalculating, and UnExecute restores them after.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class ShiftWall : ICommand
{
    SimpleWallInfo wall;
    /// <summary>
    /// Shift values from before the edit, which UnExecute writes back.
    /// </summary>
    Vector3 ps;
    Vector3 pe;

    List<SimpleDoorInfo> doors;
    List<SimpleWindowInfo> windows;

    public ShiftWall(UFWallsPlan _wall, Vector3 _prevS, Vector3 _prevE)
    {
        doors = UndoRedoHelper.CreateAllDoors(_wall.myFloor);
        windows = UndoRedoHelper.CreateAllWindows(_wall.myFloor);

        ps = _prevS;
        pe = _prevE;
        wall = new SimpleWallInfo(_wall);
        uType = UpdateType.UpdateWalls;
        sType = UndoRedoStateType.o2d;
    }

    public override IEnumerator Execute()
    {
        yield return base.Execute();

        UFWallsPlan thisWall = MyFloor.GetWall(wall.id);
        if (thisWall != null)
        {
            // The redo values come from the snapshot taken at construction, so the command has to
            // be built after the new shift is applied.
            thisWall.startShift = wall.sShift;
            thisWall.endShift = wall.eShift;

            UndoRedoHelper.DeleteCollidedWD(doors, windows, MyFloor);
            thisWall.pointEnd.RecalculateAllWalls(false);
            thisWall.pointStart.RecalculateAllWalls(false);

            thisWall.myFloor.ReBuildCommonFloor(false);
        }
    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();

        UFWallsPlan thisWall = MyFloor.GetWall(wall.id);
        if (thisWall != null)
        {
            thisWall.startShift = ps;
            thisWall.endShift = pe;

            thisWall.pointEnd.RecalculateAllWalls(false);
            thisWall.pointStart.RecalculateAllWalls(false);

            UndoRedoHelper.CreateCollidedWD(doors, windows, MyFloor);

            thisWall.myFloor.ReBuildCommonFloor(false);
        }
    }

    public override string Message { get { return LanguageManager.GetTranslateWord("undo.wall.shift") ?? ""; } }
}
