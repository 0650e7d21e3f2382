/*
 * Makes the ungrouping of a furniture group undoable. The constructor notifies the objects list
 * and records the group's id, floor, lot and caption. It stores the members' ids as a
 * comma-separated string. Execute finds the group on its floor and removes its furniture.
 * UnExecute parses the stored ids, looks each one up and gives the groupable ones back to the
 * group before notifying the list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using System.Text;

public class URUnGroup : ICommand
{

    string state;
    string lotId;
    string caption;
    int pobjId;
    public URUnGroup(GroupControl o)
    {
        UITObjectsList.OnUnGroup(o);
        pobjId = o.id;
        // Member ids are joined as, for example, "12,15,40": a comma comes before every id except
        // the first.
        StringBuilder stringState = new StringBuilder();
        for (int i = 0; i < o.Furnitures.Count; i++)
        {
            if (i > 0)
                stringState.Append(",");
            stringState.Append(o.Furnitures[i].id);

        }
        state = stringState.ToString();

        floorId = o.myFloor.id;

        if (o.lot != null)
            lotId = o.lot.id;
        caption = o.Caption;
        sType = UndoRedoStateType.b2d3d;
    }
    public override IEnumerator Execute()
    {
        yield return base.Execute();

        Floor floor = MyFloor;
        if (floor == null)
            yield break;

        GroupControl o = floor.GetPOPObject(pobjId) as GroupControl;
        if (o == null)
            yield break;

        UITObjectsList.OnUnGroup(o);
        o.RemoveFurnitures();

    }

    public override IEnumerator UnExecute()
    {
        yield return base.UnExecute();
        Floor floor = MyFloor;
        if (floor == null)
            yield break;

        GroupControl o = floor.GetPOPObject(pobjId) as GroupControl;
        if (o == null)
            yield break;

        // Splitting an empty state gives one empty string, which TryParse rejects, so a group
        // recorded with no members gets none back.
        string[] dataAsStrings = state.Split(',');
        if (dataAsStrings == null || dataAsStrings.Length == 0)
            yield break;
        List<POPObject> furnitures = new List<POPObject>();
        for (int i = 0; i < dataAsStrings.Length; i++)
        {
            int pobjectId = 0;
            if (Int32.TryParse(dataAsStrings[i], out pobjectId))
            {
                POPObject popObj = floor.GetPOPObject(pobjectId);
                // Ids that fail to parse, no longer exist or are not groupable are skipped, and
                // the undo continues with the rest.
                if (popObj == null || !popObj.Groupable) continue;
                furnitures.Add(popObj);

            }

        }
        o.AddFurnitures(furnitures);
        UITObjectsList.OnGroup(o);

    }
    /// <summary>
    /// Looks up the group on the current floor by its id; returns null when there is no floor.
    /// </summary>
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

    public override string Message { get { return LanguageManager.GetTranslateWord("undo.object.ungroup") + " " + state + " <color=#9e9e9eff>" + caption + "</color>"; } }
}
