/*
 * Makes the removal of a window undoable, the reverse of placing one. The constructor saves the
 * window's id, host wall, lot, size, position and options string. Execute removes the window from
 * the objects list and destroys its GameObject. UnExecute recreates it on the saved wall with the
 * saved values, restores its original id and options, and lists it again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class URWindowRemove : ICommand
{
    string lotId;
    int pobjId;
    int wallId;

    float startPDist;
    float w;
    float h;
    float of;
    /// <summary>
    /// Options string from GetOptions, passed back through SetupOptions when the window is
    /// recreated.
    /// </summary>
    string options;
    string caption;

    public URWindowRemove(UFWindow o)
    {
        if (o.lot == null)
            return;

        lotId = o.lot.id;
        pobjId = o.id;
        wallId = o.myWall.id;

        startPDist = o.startPointDist;
        w = o.width;
        h = o.height;
        of = o.over_floor;
        options = o.GetOptions();
        caption = o.Caption;

        uType = UpdateType.UpdateWindows;
        sType = UndoRedoStateType.o2d;
    }

    public override IEnumerator Execute()
    {
        yield return base.Execute();

        UFWindow o = MyFloor.GetWindow(pobjId);

        if (o != null)
        {
            UITObjectsList.OnRemovePopObject(o);
            GameObject.Destroy(o.gameObject);

        }
    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();
        // The host wall is found by its id; if that wall no longer exists, the window is not
        // recreated.
        UFWallsPlan wall = UFWallsPlan.GetById(wallId);
        if (wall != null)
        {
            var o = HoleManager.CreateWindow(wall, w, h, of, startPDist, lotId);
            if (o != null)
            {
                o.id = pobjId;
                o.SetupOptions(options);
                UITObjectsList.OnAddPopObj(o);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Exposes the window id as the command's object id.
    /// </summary>
    public override int objId { get { return pobjId; } }

    public POPObject pObject
    {
        get
        {
            Floor floor = MyFloor;
            if (floor == null)
                return null;
            return floor.GetPOPObject(pobjId);
        }
    }
    public override string Message { get { return LanguageManager.GetTranslateWord("undo.window.remove") + " <color=#9e9e9eff>" + caption + "</color>"; } }
}
