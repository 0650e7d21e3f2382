/*
 * Keeps per-part wall plan data in a list keyed by wallPartId, which is matched against a part's
 * GameObject name. A lookup returns null when there is no list or no match; storing replaces the
 * first entry with the same id, or appends one.
 */
using System.Collections.Generic;
using UnityEngine;

public class WallsPlanObject : ModificableSurfacedObject
{
    public List<FSWallPlan> wallsPlans;

    public FSWallPlan GetWallPLanForPart(GameObject part)
    {
        if (wallsPlans == null) return null;

        foreach (var wp in wallsPlans)
        {
            if (wp.wallPartId == part.name)
                return wp;
        }

        return null;
    }

    public void SetWallPlanForPart(FSWallPlan wp)
    {
        if (wallsPlans == null)
        {
            wallsPlans = new List<FSWallPlan>();
        }

        for (int i = 0; i < wallsPlans.Count; i++)
        {
            if (wallsPlans[i].wallPartId == wp.wallPartId)
            {
                wallsPlans[i] = wp;
                return;
            }
        }

        wallsPlans.Add(wp);
    }
}
