/*
 * Makes a change to a wall's length undoable, measured at the center or along either of two sides
 * as chosen by WallLength. The constructor stores the wall id, the value, the type number and the
 * side. Execute calls the ChangeLength variant for that side with the value, and UnExecute calls
 * the same variant with the value negated. Both then rebuild the floor and raise the wall's change
 * event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class WallLengthChange : ICommand
{
    /// <summary>
    /// Center selects ChangeLength, Length1 selects ChangeLength1 and Length2 selects
    /// ChangeLength2.
    /// </summary>
    public enum WallLength { Center, Length1, Length2 }
    /// <summary>
    /// Passed as it is on redo and negated on undo; for example, 0.5 is applied as 0.5 and then as
    /// -0.5.
    /// </summary>
    float newL;
    int wallid;
    /// <summary>
    /// Passed unchanged to every ChangeLength call, in both directions.
    /// </summary>
    int ltype;

    WallLength lengthType;

    public WallLengthChange(UFWallsPlan _w, float _nL, int _type, WallLength lenType)
    {
        wallid = _w.id;
        newL = _nL;
        ltype = _type;
        lengthType = lenType;
    }

    public override IEnumerator Execute()
    {
        yield return base.Execute();

        UFWallsPlan wall = MyFloor.GetWall(wallid);
        if (wall != null)
        {
            if (lengthType == WallLength.Center)
                wall.ChangeLength(newL, ltype);
            else if (lengthType == WallLength.Length1)
                wall.ChangeLength1(newL, ltype);
            else if (lengthType == WallLength.Length2)
                wall.ChangeLength2(newL, ltype);

            MyFloor.ReBuildCommonFloor(false);
            wall.CallOnObjectChange();

        }
    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();

        UFWallsPlan wall = MyFloor.GetWall(wallid);
        if (wall != null)
        {
            // Undo uses the same method as redo, so one value with its sign flipped drives both
            // directions.
            if (lengthType == WallLength.Center)
                wall.ChangeLength(-newL, ltype);
            else if (lengthType == WallLength.Length1)
                wall.ChangeLength1(-newL, ltype);
            else if (lengthType == WallLength.Length2)
                wall.ChangeLength2(-newL, ltype);

            MyFloor.ReBuildCommonFloor(false);
            wall.CallOnObjectChange();
        }
    }

    public override string Message { get { return LanguageManager.GetTranslateWord("undo.wall.length") ?? ""; } }
}
