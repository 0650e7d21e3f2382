/*
 * Records one wall that joined an old point and rebuilds it so that it runs from its far point to
 * a new point, as an undoable command. The constructor captures the state, and Deserialize
 * restores the same fields from a Hashtable. Execute recreates the wall from the saved copy and
 * attaches it to both points. UnExecute destroys that wall by its id. Both methods then
 * recalculate the affected points' walls and rebuild the floor.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;



[System.Serializable]
public class ReplacePoint : ICommand
{
    public int newPoint;
    public int prevPoint;
    public SimpleWallInfo pwall;
    public Vector3 prePos;
    public ReplacePoint() : base() { }
    /// <summary>
    /// Only the first wall of _old is used, so _old must have at least one wall; the copy's end is
    /// redirected to _new while its far point's id and world position are kept.
    /// </summary>
    public ReplacePoint(SimplePoint _old, SimplePoint _new) : base()
    {
        newPoint = _new.id;
        pwall = new SimpleWallInfo(_old.walls[0]);
        prevPoint = _old.walls[0].GetOtherPoint(_old).id;
        prePos = _old.walls[0].GetOtherPoint(_old).thisTransform.position;
        pwall.endPointId = _new.id;
        uType = UpdateType.RebuildAll;
        sType = UndoRedoStateType.o2d;
    }
    /// <summary>
    /// Missing keys fall back to 0 or Vector3.zero; with no pwall entry the method returns and
    /// pwall keeps its current value.
    /// </summary>
    public override void Deserialize(Hashtable hashComm)
    {
        base.Deserialize(hashComm);
        newPoint = CUtility.TryGetInt(hashComm, nameof(newPoint), 0);
        prevPoint = CUtility.TryGetInt(hashComm, nameof(prevPoint), 0);
        prePos = CUtility.TryGetVector3(hashComm, nameof(prePos), Vector3.zero);

        Hashtable wall = (Hashtable)CUtility.TryGetValue(hashComm, nameof(pwall), null);
        if (wall == null)
            return;
        pwall = new SimpleWallInfo(wall);
    }
    public override IEnumerator Execute()
    {
        yield return base.Execute();


        UFWallsPlan wall = pwall.CreateThisWall(false);

        SimplePoint p_Prev = MyFloor.GetPoint(prevPoint);

        if (p_Prev == null)
        {
            Debug.LogWarningFormat("{1}: Can't find point with id {0}", prevPoint, Message);
            // A missing far point is recreated with its saved id and position, so the wall still
            // has a start.
            p_Prev = PlanManager.CreateNewPoint(MyFloor, prePos, prevPoint);
        }

        p_Prev.AddWall(wall);

        wall.pointStart = p_Prev;
        // The position is reset even for an existing point, which restores where it stood when the
        // command was built.
        p_Prev.thisTransform.position = prePos;

        SimplePoint p_New = MyFloor.GetPoint(newPoint);

        if (p_New == null)
        {
            Debug.LogWarningFormat("{1}: Can't find point {0}", newPoint, Message);
            yield break;
        }

        p_New.AddWall(wall);
        wall.pointEnd = p_New;


        p_New.RecalculateAllWalls(false);

        MyFloor.ReBuildCommonFloor(false);


    }
    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();


        SimplePoint p_New = MyFloor.GetPoint(newPoint);

        if (p_New == null)
        {
            Debug.LogWarningFormat("{1}: Can't find point {0}", newPoint, Message);
            yield break;
        }

        // The saved wall id finds the wall Execute created; if it is already gone, no wall is
        // destroyed.
        UFWallsPlan wall = MyFloor.GetWall(pwall.id);
        if (wall != null)
        {
            wall.DestroyThis();
        }
        SimplePoint p_Prev = MyFloor.GetPoint(prevPoint);



        if (p_Prev != null)
        {
            p_Prev.RecalculateAllWalls(false);
        }

        p_New.RecalculateAllWalls(false);


        MyFloor.ReBuildCommonFloor(false);

    }
    public override string Message { get { return "Point move 3."; } }
}
