/*
 * Holds the colours used to draw a 2D plan: a serializable list of named colour sets, each with
 * per-element colours, per-room-type floor colours and display flags. Constructors seed element
 * colours from UGlobalParameters.handler and build a private lookup keyed by UI button name. Floor
 * colours live in floorColors, keyed by a caption that is either a room type id as a string or a
 * name from the handler's list. Lookups fall back to white when a key or caption is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlanColorSets
{
	/// <summary>
	/// Starts at -1, which is outside any valid index of sets.
	/// </summary>
	public int lastApplied = -1;
	public List<PlanColorSet> sets = new List<PlanColorSet>();
}

[Serializable]
public class PlanColorSet
{
	/// <summary>
	/// Lookup keyed by button name and filled from the colour fields by CreateColors. SetColor
	/// changes only this lookup, not the fields, and it stays null until CreateColors or the copy
	/// constructor runs.
	/// </summary>
	private Dictionary<string, Color> colors;

	public int id;

	public bool disableDoors;

	public bool disableWindows;

	public bool reassignTextColor;

	public bool transpBG;

	public bool show = false;

	public bool isDefault = false;

	public Color windows = Color.white;

	public Color doors = Color.white;

	public Color walls = Color.white;

	public Color wallContours = Color.black;

	public Color balkonWalls = Color.white;

	public Color floor = new Color(0.886f, 0.894f, 0.902f);

	public Color label = Color.white;

	public Color floorBalcony = new Color(0.457f, 0.602f, 0.574f);

	public Color floorBath = Color.white;

	public Color furniture = Color.white;

	public Color lightings = Color.white;

	public Color sanitary = Color.white;

	public Color stairs = Color.white;

	public Color railingContour = Color.white;

	public Color railing = Color.white;

	public Color bg = Color.white;

	public string name = "new color set";

	public string floorTypeCaption = "4";

	public List<floorColor> floorColors = new List<floorColor>();

	public Color GetFloorColor(string _cap)
	{
		if (string.IsNullOrEmpty(_cap) || floorColors == null)
		{
			return Color.white;
		}
		// A non-numeric caption is treated as a room type alias and converted to its id string, so
		// "living room" and that type's id find the same entry.
		if (!MathsEvaluator.IsNumeric(_cap))
		{
			_cap = UGlobalParameters.RoomTypeIdByAlias(_cap).ToString();
		}
		// The first exact match wins; an unknown caption gives white.
		for (int i = 0; i < floorColors.Count; i++)
		{
			if (floorColors[i].caption.Equals(_cap))
			{
				return floorColors[i].color;
			}
		}
		return Color.white;
	}

	public void SetFloorColor(string _cap, Color _c)
	{
		// Unlike GetFloorColor there is no alias conversion, so the caption must match the stored
		// form; every entry with that caption is updated.
		if (!string.IsNullOrEmpty(_cap) && floorColors != null)
		{
			for (int i = 0; i < floorColors.Count; i++)
			{
				if (floorColors[i].caption.Equals(_cap))
				{
					// floorColor is a struct, so the element is copied, changed and written back;
					// changing the copy alone would leave the list untouched.
					floorColor value = floorColors[i];
					value.color = _c;
					floorColors[i] = value;
				}
			}
		}
	}

	public PlanColorSet()
	{
		name = "New color set";
		// Without a handler the field defaults remain and colors stays null, so getColor returns
		// white for every name.
		if (!(UGlobalParameters.handler == null))
		{
			windows = UGlobalParameters.handler.windowColor;
			doors = UGlobalParameters.handler.doorColor;
			walls = UGlobalParameters.handler.wallColor;
			balkonWalls = UGlobalParameters.handler.balkonWall;
			furniture = UGlobalParameters.handler.furnitureColor;
			label = Color.black;
			CreateColors(false);
		}
	}

	/// <summary>
	/// This overload reads the handler without a null check and passes its flag to CreateColors, so
	/// floor entries are filled in only when the flag is true.
	/// </summary>
	public PlanColorSet(bool n)
	{
		name = "New color set";
		windows = UGlobalParameters.handler.windowColor;
		doors = UGlobalParameters.handler.doorColor;
		walls = UGlobalParameters.handler.wallColor;
		balkonWalls = UGlobalParameters.handler.balkonWall;
		furniture = UGlobalParameters.handler.furnitureColor;
		label = Color.black;
		CreateColors(n);
	}

	/// <summary>
	/// Takes a snapshot of the current field values; rebuilding it discards any values set through
	/// SetColor.
	/// </summary>
	public void CreateColors(bool _checkFloorColors = false)
	{
		colors = new Dictionary<string, Color>();
		colors.Add("wall_color_button", walls);
		colors.Add("wall_contour_button", wallContours);
		colors.Add("railing_color_button", railing);
		colors.Add("railing_contour_button", railingContour);
		colors.Add("windows_button", windows);
		colors.Add("door_button", doors);
		colors.Add("floor_color_button", floor);
		colors.Add("bath_color_button", floorBath);
		colors.Add("balcony_color_button", floorBalcony);
		colors.Add("furn_color_button", furniture);
		colors.Add("lighting_color_button", lightings);
		colors.Add("sanitary_color_button", sanitary);
		colors.Add("stairs_color_button", stairs);
		colors.Add("text_button", label);
		colors.Add("bg_button", bg);
		if (_checkFloorColors)
		{
			CheckFloorColors();
		}
	}

	public void CheckFloorColors()
	{
		// When room types are loaded, each type id not already present is added with that type's
		// colour. Otherwise each missing handler name gets the colour currently stored for the
		// living room alias, which is white if there is none. Entries are only added, never
		// removed or recoloured.
		if (UGlobalParameters.roomTypes != null)
		{
			for (int i = 0; i < UGlobalParameters.roomTypes.Count; i++)
			{
				string text = UGlobalParameters.roomTypes[i].id.ToString();
				if (!ContainsColorCaption(text))
				{
					floorColors.Add(new floorColor(text, UGlobalParameters.roomTypes[i].color));
				}
			}
		}
		else
		{
			for (int j = 0; j < UGlobalParameters.handler.planColorsNames.Count; j++)
			{
				if (!ContainsColorCaption(UGlobalParameters.handler.planColorsNames[j]))
				{
					floorColors.Add(new floorColor(UGlobalParameters.handler.planColorsNames[j], GetFloorColor("living room")));
				}
			}
		}
	}

	public bool ContainsColorCaption(string _col)
	{
		// Exact, case-sensitive match with no alias conversion.
		if (floorColors == null || string.IsNullOrEmpty(_col))
		{
			return false;
		}
		for (int i = 0; i < floorColors.Count; i++)
		{
			if (floorColors[i].caption.Equals(_col))
			{
				return true;
			}
		}
		return false;
	}

	public void SetColor(string _name, Color _c)
	{
		if (colors != null && colors.ContainsKey(_name))
		{
			colors[_name] = _c;
		}
	}

	public Color getColor(string _name)
	{
		if (colors != null && colors.ContainsKey(_name))
		{
			return colors[_name];
		}
		return Color.white;
	}

	/// <summary>
	/// floorColors gets a new list of struct copies and colors is copied key by key, so editing the
	/// copy leaves _s untouched; id, reassignTextColor and floorTypeCaption are not copied and keep
	/// their defaults.
	/// </summary>
	public PlanColorSet(PlanColorSet _s)
	{
		name = _s.name;
		isDefault = _s.isDefault;
		disableDoors = _s.disableDoors;
		disableWindows = _s.disableWindows;
		transpBG = _s.transpBG;
		wallContours = _s.wallContours;
		windows = _s.windows;
		doors = _s.doors;
		walls = _s.walls;
		balkonWalls = _s.balkonWalls;
		floor = _s.floor;
		label = _s.label;
		floorBalcony = _s.floorBalcony;
		floorBath = _s.floorBath;
		furniture = _s.furniture;
		railing = _s.railing;
		railingContour = _s.railingContour;
		sanitary = _s.sanitary;
		bg = _s.bg;
		stairs = _s.stairs;
		lightings = _s.lightings;
		show = _s.show;
		floorColors = new List<floorColor>(_s.floorColors);
		colors = new Dictionary<string, Color>();
		if (_s.colors != null)
		{
			foreach (string key in _s.colors.Keys)
			{
				colors.Add(key, _s.colors[key]);
			}
		}
	}

	[Serializable]
	public struct floorColor
	{
		/// <summary>
		/// Either a room type id written as a string or a name from the handler's plan colour
		/// names.
		/// </summary>
		public string caption;

		public Color color;

		public floorColor(string _cap, Color _col)
		{
			caption = _cap;
			color = _col;
		}
	}
}
