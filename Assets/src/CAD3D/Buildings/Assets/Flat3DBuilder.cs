/*
 * Turns a flat's 2D floors into stacked 3D geometry as a Unity coroutine and records whether that
 * build has finished. Build3D clears ReadCreateManager's loaded flags and then runs Try3DBuild.
 * Try3DBuild builds each floor's walls, stacks the floors, cuts holes, rebuilds flagged rooms,
 * returns to the floor that was current and waits for its furniture. Optional callbacks report
 * when the floors are placed and when important furniture is ready.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Flat3DBuilder {
	/// <summary>
	/// Set only at the end of Build3D and cleared only by ReturnTo2D.
	/// </summary>
	public bool Builded { get; private set; }

	private Flat myFlat;

	public Flat3DBuilder(Flat flat) {
		myFlat = flat;
	}

	public void ReturnTo2D() {
		Builded = false;
	}
	
	public IEnumerator Build3D(System.Action callbackFirstFloorBuilded = null, System.Action callbackImportnatFurnLoaded = null) {
		// Cleared before building so the loading checks do not see results from an earlier build.
		ReadCreateManager.furnitureLoaded = false;
		ReadCreateManager.roomsLoaded = false;
		yield return Try3DBuild(myFlat, callbackFirstFloorBuilded, callbackImportnatFurnLoaded);
		Activate2DFurnitureColliders(false);
		Builded = true;
	}

	public bool All3DFloorsBuilded { get; private set; }
	public bool BuildInProgress { get; private set;	}
	
    private IEnumerator Try3DBuild(Flat flat, System.Action callbackFirstFloorBuilded = null, System.Action callbackImportnatFurnLoaded = null) {
        All3DFloorsBuilded = false;
        BuildInProgress = true;
        Floor currFloor = flat.currentFloor;
        flat.currentFloor.Hide(true);
        Vector3 shift = Vector3.zero;
        var pbc = new ProgressBarController(2);
        pbc.NextStep(LanguageManager.GetTranslateWord("begin of construction planning"));
        // Each floor is made current and built at the origin, then its 3D root is moved down by
        // the running sum of height plus thickness and its 3D view hidden before the next floor is
        // built.
        for (int i = 0; i < flat.floors.Count; ++i) {
            Floor floor = flat.floors[i];
            floor.Hide(false);
            flat.currentFloor = floor;
            yield return UFWallsSolid.Build(Vector3.zero, floor, pbc);
            shift -= Vector3.up * (floor.Height + floor.FloorThickness);
            floor.root3DObject.transform.position = shift;
            floor.Hide(hide3d: true, hide2d: false, shifting: true);
            yield return null;
        }
        pbc.NextStep(LanguageManager.GetTranslateWord("completion of construction planning"));
        // Second pass stacks floors upward from zero: with height 3 and thickness 0.2 on each
        // floor, floor 0 sits at y 0, floor 1 at 3.2 and floor 2 at 6.4.
        shift = Vector3.zero;
        foreach(var f in flat.floors) {
            f.root3DObject.transform.position = shift;
            shift += Vector3.up * (f.Height + f.FloorThickness);
        }
        
        callbackFirstFloorBuilded?.Invoke();
        
        yield return flat.CutAllHoles2();
        
        for (int i = 0; i < flat.floors.Count; ++i) {
            if (flat.floors[i].rooms != null) {
                for (int idxRoom = 0; idxRoom < flat.floors[i].rooms.Count; ++idxRoom) {
                    Room rm = flat.floors[i].rooms[idxRoom];
                    // Only rooms marked needRebuild3D are sliced and given materials, and the flag
                    // is cleared so a later build skips them.
                    if (rm != null && rm.needRebuild3D) {
                        yield return rm.ApplySlice(rm.floorGO);
                        yield return null;
                        yield return rm.SetupMatsTo(rm.floorGO);
                        rm.ClearMatsOfObject();
                        rm.needRebuild3D = false;
                    }
                }
            }
            
            if (flat.environments != null) {
                foreach (PanoramaControl penv in flat.environments) {
                    penv.Update3DPosition(Vector3.zero);
                }
            } 
        } 

        //back
        yield return flat.SwitchToFloor(currFloor, true);

        while (!ReadCreateManager.AllImportantFurnitureLoaded(currFloor)) yield return null;
        // Fires once the starting floor's important furniture is loaded; GoTo3D ends its own wait
        // on this signal.
        callbackImportnatFurnLoaded?.Invoke();
       
        pbc.Stop();
        // Дожидаемся полной загрузки мебели
        if(!ReadCreateManager.AllFurnituresLoaded(currFloor)){
	        yield return ReadCreateManager.WaitForLoadedAllFurnitures(currFloor);
        }
       
        All3DFloorsBuilded = true;
        BuildInProgress = false;
    }

	private void Activate2DFurnitureColliders(bool act) {
		if(myFlat.currentFloor == null || myFlat.currentFloor.furnitures == null)
			return;
		for(int i=0; i<myFlat.currentFloor.furnitures.Count; i++){
			var f = myFlat.currentFloor.furnitures[i];
			if(f != null && f.GetComponent<Collider>() != null)
				f.GetComponent<Collider>().enabled = !f.HiddenByGroup;
		}
	}
}
