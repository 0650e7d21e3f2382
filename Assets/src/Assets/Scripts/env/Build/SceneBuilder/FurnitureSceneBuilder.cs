/*
 * Adds the model lot to the given floor and waits for the add callback. It then moves the new
 * object to the origin, builds the flat's 3D geometry and exposes the instance object as
 * BuildResult.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FurnitureSceneBuilder : SceneBuilder
{
    private Lot _modelLot;

    public FurnitureSceneBuilder(Lot modelLot)
    {
        _modelLot = modelLot;
    }

    protected override IEnumerator BuildScene(Floor floor)
    {
        bool end = false;
        POPObject pobj = EndDragLotFunctions.AddLotToScene(floor, _modelLot,  null, () => end = true, false);
        
        yield return new WaitUntil(() => end);
        
        pobj.MoveToPosition(Vector3.zero);
        
        yield return floor.myFlat.MyProject.Flat3DBuilder.Build3D(null, null);
        
        BuildResult = pobj.instanceGO;
    }
}
