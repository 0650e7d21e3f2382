/*
 * Looks up the default floor, wall and ceiling lots named by catalog options and exposes them
 * through three getters. Init starts one search for all three ids and sorts the results into
 * static fields by comparing each lot id with the options again. The fields are therefore shared
 * by every instance, while the inited flag belongs to each instance.
 */
using System.Collections.Generic;
using System;

public class DefaultLotsObject
{
    private bool inited;

    private static Lot wall;
    private static Lot floor;
    private static Lot ceil;

    public Lot DefaultWallLot
    {
        get
        {
            if (!inited) return null;
            return wall;
        }
    }
    public Lot DefaultFloorLot
    {
        get
        {
            if (!inited)
                return null;
            return floor;
        }
    }
    public Lot DefaultCeilLot
    {
        get
        {
            if (!inited) return null;
            return ceil;
        }
    }
    public void Init(CatalogObject catObj)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("disregard_price", "1");
        data.Add("disregard_structure", "1");

        var defWalls = new List<string>() { catObj.Options.GetOption("floor.defaultLotID", ""),
                                            catObj.Options.GetOption("wall.defaultLotID", ""),
                                            catObj.Options.GetOption("ceil.defaultLotID", "")};
        CommonHelper.RunCoroutine(catObj.FindLotsByIds(defWalls, delegate (SearchLotsResult res)
        {
            // An empty or failed search leaves the static fields as they were.
            if (res != null && res.lots != null && res.lots.Count > 0)
            {
                for (int i = 0; i < res.lots.Count; i++)
                {
                    if (res.lots[i].id.Equals(catObj.Options.GetOption("wall.defaultLotID", "")))
                    {
                        wall = res.lots[i];
                    }
                    else if (res.lots[i].id.Equals(catObj.Options.GetOption("floor.defaultLotID", "")))
                    {
                        floor = res.lots[i];
                    }
                    else if (res.lots[i].id.Equals(catObj.Options.GetOption("ceil.defaultLotID", "")))
                    {
                        ceil = res.lots[i];
                    }
                }
            }
        }));
        // This is set as soon as the search coroutine starts, not when it finishes, so the getters
        // can return null after Init until the callback has run.
        inited = true;
    }
}
