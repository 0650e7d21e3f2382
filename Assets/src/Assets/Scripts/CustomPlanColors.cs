/*
 * Applies a plan color scheme. It records the scheme as the last applied one in PlanSettingsGUI
 * and copies its window, door, balcony-wall, wall and furniture colors into UGlobalParameters. It
 * then asks every non-null furniture, room, hole, label and wall on the flat's current floor to
 * pick its color again. Init loads the saved sets from profile settings and falls back to an empty
 * collection.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomPlanColors : MonoBehaviour {
	private static string settingsName = "customColorSets";
	public static CustomPlanColors handler;
	private static PlanColorSets sets = new PlanColorSets();
	public PlanColorSet defPlanColors;

	void Awake () {
		handler = this;
	}

	public static void Init () {
		// If the lookup gives null or an object that is not a PlanColorSets, the "as" cast yields
		// null and sets is replaced by an empty collection.
		sets = ProfileManager.GetSettingByNameXML(settingsName, typeof(PlanColorSets)) as PlanColorSets;
		if (sets == null)
			sets = new PlanColorSets();
	}

	public static void ApplyPlanColorSet (Flat flat, PlanColorSet set) {
		PlanSettingsGUI.lastAppliedScheme = set;
		PlanSettingsGUI.OnApplyScheme(set);

		// These globals are written before any early return, so even a null flat or a missing
		// current floor still updates them.
		UGlobalParameters.handler.windowColor = set.windows;
		UGlobalParameters.handler.doorColor = set.doors;
		UGlobalParameters.handler.balkonWall = set.balkonWalls;
		UGlobalParameters.handler.wallColor = set.walls;
		UGlobalParameters.handler.furnitureColor = set.furniture;

		// Without a flat, only the scheme record and the global colors change.
		if (flat == null)
			return;

		if (flat.wSettings != null) {
			flat.wSettings.usePNGPlan = set.transpBG;
		}

		if (flat.currentFloor == null)
			return;

		if (flat.currentFloor.furnitures != null)
			for (int i = 0; i < flat.currentFloor.furnitures.Count; i++) {
				if (flat.currentFloor.furnitures[i] == null)
					continue;
				flat.currentFloor.furnitures[i].ChooseColor();
			}

		if (flat.currentFloor.rooms != null)
			for (int i = 0; i < flat.currentFloor.rooms.Count; i++) {
				if (flat.currentFloor.rooms[i] == null)
					continue;
				flat.currentFloor.rooms[i].Apply2dColor();
			}


		List<UFHole> holes = flat.currentFloor.holes;
		if (holes != null)
			for (int i = 0; i < holes.Count; i++) {
				if (holes[i] == null)
					continue;
				holes[i].ChooseColor();
			}

		// Labels keep their own font color unless the set asks for reassignment; only then is
		// set.label copied onto each label before it recolors.
		if (set.reassignTextColor && flat.currentFloor.labels != null)
			for (int i = 0; i < flat.currentFloor.labels.Count; i++) {
				if (flat.currentFloor.labels[i] == null)
					continue;
				flat.currentFloor.labels[i].fontColor = set.label;
				flat.currentFloor.labels[i].ChooseColor();
			}

		if (flat.currentFloor.walls != null)
			for (int i = 0; i < flat.currentFloor.walls.Count; i++) {
				if (flat.currentFloor.walls[i] == null)
					continue;
				flat.currentFloor.walls[i].ChooseColor();
			}
	}
}
