/*
 * Opens the walls-plan view for a room, found either from a Room or, in 3D, from the clicked part
 * of a UFWallsPlan wall. SetObject resolves myRoom and closes the module when none is found.
 * OnShowWallsPlanMode logs an analytics action, then a coroutine switches to 3D if needed, waits
 * for the floor's furniture and opens WallsPlanUI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WallsPlanUIModule : ObjUIModule
{
    private Room myRoom;

    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        // Cleared first so a room from the previous object never survives a failed lookup.
        myRoom = null;
        if (MultiselectManager.hasMultiSelectedGroups)
        {
            CloseModule();
            return;
        }

        base.SetObject(_pobj, _myParent, enable);
        if (pobj is UFWallsPlan && URGui.in3D && (MaterialSetterGUI.ClickedGO != null))
        {
            clickedGO = MaterialSetterGUI.ClickedGO.gameObject;
            var gops = pobj as UFWallsPlan;
            myRoom = gops.GetRoomForPart(clickedGO);
        }

        if (pobj is Room)
        {
            myRoom = pobj as Room;
        }

        if (myRoom == null)
        {
            CloseModule();
        }
    }

    public override void CloseModule()
    {
        base.CloseModule();
        myRoom = null;
    }

    public void OnShowWallsPlanMode()
    {
        if (myRoom == null)
        {
            return;
        }
        
        var anParams = new Hashtable();
        anParams.Add("viewMode", "3d");
        if (pobj is Room)
        {
            anParams.Add("objType", "room");
        } else if (pobj is UFWallsPlan)
        {
            anParams.Add("objType", "wall");
        }

        AnalitycsSender.AddAction("uiobjsettings.openwallsplan", JSON.JsonEncodeH(anParams, true), true);
        CommonHelper.RunCoroutine(ShowWallsPlanMode());
    }

    private IEnumerator ShowWallsPlanMode()
    {
        // Busy stays set across the view switch and furniture loading, and is cleared before the
        // UI opens.
        UGlobalParameters.Busy = true;
        if (URGui.in2D)
        {
            yield return URGui.handler.GoTo3D();
        }

        yield return ReadCreateManager.WaitForLoadedAllFurnitures(myRoom.myFloor);
        UGlobalParameters.Busy = false;
        WallsPlanUI.handler.ShowUI(myRoom);
    }
}
