/*
 * Switches the current floor between its normal view and a plan-export view by toggling renderers
 * and 2D helper objects according to the shared plan options. Prepare stores the current floor in
 * a static field and hides content. Drop undoes it on that same stored floor, so Prepare must run
 * first, and Prepared reports which state is active.
 */
using UnityEngine;
using UnityEngine.UI;
using URCommon;

public static class PlanPreparer
{
	/// <summary>
	/// Set only by Prepare. Drop acts on this floor even if the current floor has changed since.
	/// </summary>
	static Floor floor;

	public static bool Prepared {
		get;
		set;
	}

	public static void Prepare()
	{
		floor = ProjectsManager.CurrentFlat.currentFloor;
		Do (false);
	}

	public static void Drop()
	{
		Do (true);
	}
	
	/// <summary>
	/// en false hides for export and en true restores. With no stored floor, nothing changes,
	/// Prepared included.
	/// </summary>
	static void Do(bool en)
	{
		if (floor == null)
			return;
		Prepared = !en;
		for (int i = 0; i < floor.furnitures.Count; i++) {
			if (!floor.furnitures [i].HiddenByGroup) {
				// When preparing, an item stays visible only if the furniture option is on and the
				// item is marked for the plan. Dropping turns every such item back on.
				if (!en) {
					if (!URGui.handler.plan_with_furniture)
						floor.furnitures [i].rendererEnabled = false;
					else
						floor.furnitures [i].rendererEnabled = floor.furnitures [i].ShowingOnPlan;
				} else
					floor.furnitures [i].rendererEnabled = true;
			}
		}

		if (floor.walls != null)
		{
			for (int i = 0; i < floor.walls.Count; i++)
			{
				// Only unlinkable walls not marked for the plan are affected, together with their
				// GL drawing and end point objects.
				if (floor.walls[i].unlinkable && !floor.walls[i].ShowingOnPlan)
				{
					floor.walls[i].RendererEnabled = en;
					floor.walls[i].drawGLOnPlanExport = en;
					if (floor.walls[i].pointEnd != null)
						floor.walls[i].pointEnd.gameObject.SetActive(en);
					if (floor.walls[i].pointStart != null)
						floor.walls[i].pointStart.gameObject.SetActive(en);
				}
			}
		}
		if(floor.tables != null)
		{
			for (int i = 0; i < floor.tables.Count; i++)
			{
				if (!floor.tables [i].Visible)
					floor.tables [i].RendererEnabled = en;
			}
		}

			// During export this root stays active only if dimension lines are requested.
			if (floor.drawingObjects2DRoot != null)
				floor.drawingObjects2DRoot.SetActive (en || URGui.handler.plan_with_dimension_lines);
			
			if (floor.myFlat.Root2D != null)
			{
				// The wall size labels are looked up by object name under the flat's 2D root.
				var fsp = CUtility.GetObjectByName (floor.myFlat.Root2D, "2DWallSizes");
				if (fsp != null)
					fsp.SetActive (en || URGui.handler.plan_with_wall_sizes);
			}
	
	}
}
