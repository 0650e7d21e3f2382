/*
 * Holds one storey of the plan editor: lists of walls, points, rooms, furniture, drawing objects
 * and other placed items, plus the 2D and 3D root GameObjects they hang under. Add and Remove
 * methods create or drop objects and parent them under lazily created sub-roots placed below roots
 * built by CreateRoots. Most of them then call CallOnFloorChange, which invokes OnFloorChange and
 * sets IsDirty. While WallsPlansManager is enabled, notes, dimension lines, tables, polygonal
 * chains, figures and labels go to that manager instead of the floor's lists. Room detection runs
 * in ReBuildCommonFloorIE: closed wall loops become rooms, room meshes are rebuilt, wall sides are
 * matched to rooms through sphere casts on the floor layer, and rooms nested in others are
 * deactivated. Hide can move the roots 2000 units along x instead of disabling them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

[Serializable]
public class Floor : Optionable
{
	/// <summary>
	/// Identifier of this floor. The first two constructors take it from the static counter and the
	/// third takes it from the caller.
	/// </summary>
	public int id;

	public List<UFWallsPlan> walls;

	public List<SimplePoint> points;

	public List<Room> rooms;

	public List<ContourControl> contours;

	public List<AdvContour> advcontours;

	public List<RoofObject> roofs;

	public List<FurnitureControl> furnitures;

	public List<LabelControl> labels;

	public List<SimpleSizeDrawer> sSizes;

	public List<GroupControl> groups;

	public List<LightSourceControl> lightSources;

	public List<PolyLineControl> polyLines;

	public List<DimensionLine> dimensionLines;

	public List<NoteObject> noteObjects;

	public List<Figure2D> figures;

	public List<PolygonalChain> polygonalChains;

	public List<DrawedTable> tables;

	public List<FSWallsPlans> wallsPlans;

	public Substrate substrate;

	public FSSubstrate fsSubstrate;

	public Lot sSizelot;

	public Vector3 startWalkPosition;

	public Vector3 startWalkRotation;

	public Flat myFlat;

	/// <summary>
	/// Invoked by CallOnFloorChange after each change made with callOnFloorChange set, and at the
	/// end of every full rebuild.
	/// </summary>
	public Action OnFloorChange;

	/// <summary>
	/// Parent of this floor's 3D objects, created by CreateRoots under the flat's 3D root.
	/// TotalHeight and TotalYPosition read its world y.
	/// </summary>
	public GameObject root3DObject;

	/// <summary>
	/// Parent of the 2D objects. The lazily created sub-roots for sizes, furniture, contours,
	/// roofs, rooms, doors and the substrate are placed under it through PlaceObjectUnderRoot.
	/// </summary>
	public GameObject root2DObject;

	public GameObject goCOW;

	public GameObject window2DRoot;

	public GameObject door2DRoot;

	public GameObject simpleSizesRoot;

	public GameObject polyLine2DRoot;

	public GameObject polyLine3DRoot;

	public GameObject drawingObjects2DRoot;

	public GameObject noteObjects2DRoot;

	public GameObject walls3DObjects;

	public GameObject points3DObjects;

	public GameObject wallLimits3DObjects;

	public GameObject sizes3DObjects;

	public GameObject rooms2DRoot;

	/// <summary>
	/// Snapshot used for undo and redo. It stays null until InitURState runs, and until then
	/// CheckAddUR and GetUR do nothing.
	/// </summary>
	private URFloorConstructChange urConstructChange;

	public GameObject rootFor2DRoofInstances;

	public FSFloor fsFloor;

	/// <summary>
	/// Distance along x by which Shift2d and Shift3d move a hidden root. GlobalShift turns it into
	/// a vector.
	/// </summary>
	private const float shiftValue = 2000f;

	/// <summary>
	/// Last id handed out by AllocateID. The counter is shared by every Floor instance.
	/// </summary>
	private static int allocateId;

	public GameObject rootFor2DFurnitureInstances;

	private GameObject rootFor2DContourElementInstances;

	private GameObject rootFor2DAdvContourInstances;

	/// <summary>
	/// GameObjects made by BuildFloorForPlanShot, kept here so RemoveFloorsForShot can destroy
	/// them.
	/// </summary>
	private List<GameObject> tempFloors;

	public GameObject goUpWallsPlane;

	public string name = string.Empty;

	public string urlSubstrateImage = string.Empty;

	public string saveWidgetPlanOriginalUrl = string.Empty;

	public string saveTopViewOriginalUrl = string.Empty;

	public string walkLitePoints = string.Empty;

	/// <summary>
	/// Storey height in world units. Write it through Height so that fsFloor stays in step.
	/// </summary>
	private float height = 2.8f;

	private float floorThickness = 0.1f;

	/// <summary>
	/// Wall ids that FUtilities.FindCloseAreaPoints is told to skip. Both room search passes
	/// replace or clear this list before tracing.
	/// </summary>
	public List<int> ignoredWallsId = new List<int>();

	public bool isBuilding = true;

	/// <summary>
	/// Creates the core lists and takes the next id from the static counter. The other lists stay
	/// null until a method that fills them creates them.
	/// </summary>
	public Floor()
	{
		walls = new List<UFWallsPlan>();
		points = new List<SimplePoint>();
		labels = new List<LabelControl>();
		sSizes = new List<SimpleSizeDrawer>();
		furnitures = new List<FurnitureControl>();
		lightSources = new List<LightSourceControl>();
		id = AllocateID;
	}

	public Floor(string _name)
	{
		name = _name;
		walls = new List<UFWallsPlan>();
		points = new List<SimplePoint>();
		labels = new List<LabelControl>();
		sSizes = new List<SimpleSizeDrawer>();
		furnitures = new List<FurnitureControl>();
		lightSources = new List<LightSourceControl>();
		id = AllocateID;
	}

	/// <summary>
	/// Meant for a known id, such as one from stored data. Raising allocateId to at least this id
	/// keeps later AllocateID calls above it: with allocateId at 3, new Floor("a", 10) leaves the
	/// counter at 10, and the next AllocateID returns 11. This constructor also creates an empty
	/// fsSubstrate.
	/// </summary>
	public Floor(string _name, int _id)
	{
		name = _name;
		walls = new List<UFWallsPlan>();
		points = new List<SimplePoint>();
		labels = new List<LabelControl>();
		sSizes = new List<SimpleSizeDrawer>();
		furnitures = new List<FurnitureControl>();
		id = _id;
		allocateId = Mathf.Max(allocateId, _id);
		fsSubstrate = new FSSubstrate();
	}

	public void Show(bool show)
	{
		Show(show, null);
	}

	/// <summary>
	/// Toggles wall and point renderers and label visibility together, then starts an asynchronous
	/// room rebuild. onDone runs when that coroutine finishes, not when this method returns.
	/// </summary>
	public void Show(bool show, Action onDone)
	{
		if (walls != null)
		{
			for (int i = 0; i < walls.Count; i++)
			{
				walls[i].GetComponent<Renderer>().enabled = show;
				walls[i].enabled = show;
			}
		}
		if (points != null)
		{
			for (int j = 0; j < points.Count; j++)
			{
				points[j].GetComponent<Renderer>().enabled = show;
			}
		}
		ShowLabels(show);
		ReBuildCommonFloor(onDone);
	}

	/// <summary>
	/// Skips roof entries that are null or have no instance yet. Colliders are toggled along with
	/// renderers, so physics casts do not hit hidden roofs.
	/// </summary>
	public void ShowRoofs(bool show)
	{
		if (roofs == null)
		{
			return;
		}
		for (int i = 0; i < roofs.Count; i++)
		{
			if (!(roofs[i] == null) && !(roofs[i].instanceGO == null))
			{
				MeshRenderer[] componentsInChildren = roofs[i].instanceGO.GetComponentsInChildren<MeshRenderer>();
				for (int j = 0; j < componentsInChildren.Length; j++)
				{
					componentsInChildren[j].enabled = show;
					Collider component = componentsInChildren[j].GetComponent<Collider>();
					if (component != null)
					{
						component.enabled = show;
					}
				}
			}
		}
	}

	/// <summary>
	/// A label may lack a renderer or a collider, so each is checked before it is toggled.
	/// </summary>
	public void ShowLabels(bool show)
	{
		if (labels != null)
		{
			for (int i = 0; i < labels.Count; i++)
			{
				if (!(labels[i] == null))
				{
					if (labels[i].GetComponent<Renderer>() != null)
					{
						labels[i].GetComponent<Renderer>().enabled = show;
					}
					if (labels[i].GetComponent<Collider>() != null)
					{
						labels[i].GetComponent<Collider>().enabled = show;
					}
				}
			}
		}
	}

	public void ShowFurnitures(bool show)
	{
		if (furnitures != null)
		{
			for (int i = 0; i < furnitures.Count; i++)
			{
				furnitures[i].ShowCounter(show);
			}
		}
	}

	/// <summary>
	/// Sets the per-wall flag and the global WallSizesManager switch together. Nothing happens when
	/// the wall list is null.
	/// </summary>
	public void ShowSizes(bool show)
	{
		if (walls != null)
		{
			for (int i = 0; i < walls.Count; i++)
			{
				walls[i].showSize = show;
			}
			WallSizesManager.ShowSizes(show);
		}
	}

	/// <summary>
	/// Instantiates the size prefab, registers its SimpleSizeDrawer under the given id if the
	/// prefab has one, and parents the instance under a lazily created root. The return value comes
	/// from a second lookup on the same instance, so it is null when the prefab carries no
	/// SimpleSizeDrawer.
	/// </summary>
	public SimpleSizeDrawer AddSSize(int id, bool callOnFloorChange = true)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(UGlobalParameters.handler.simpleSizePrefab);
		SimpleSizeDrawer componentInChildren = gameObject.GetComponentInChildren<SimpleSizeDrawer>();
		if (componentInChildren != null)
		{
			componentInChildren.myFloor = this;
			componentInChildren.id = id;
			sSizes.Add(componentInChildren);
		}
		if (simpleSizesRoot == null)
		{
			simpleSizesRoot = new GameObject("2DSimpleSizes");
			PlaceObjectUnderRoot(simpleSizesRoot);
			simpleSizesRoot.transform.localPosition = Vector3.zero;
		}
		gameObject.transform.parent = simpleSizesRoot.transform;
		if (callOnFloorChange)
		{
			CallOnFloorChange();
		}
		return gameObject.GetComponentInChildren<SimpleSizeDrawer>();
	}

	public void RemoveSSize(SimpleSizeDrawer _s)
	{
		sSizes.Remove(_s);
		CallOnFloorChange();
	}

	/// <summary>
	/// Only takes the room out of the list. Its GameObjects stay in the scene.
	/// </summary>
	public void RemoveRoom(Room r)
	{
		if (rooms == null)
		{
			return;
		}
		rooms.Remove(r);
		CallOnFloorChange();
	}

	/// <summary>
	/// Ignores null and any wall whose id is already listed, so adding the same wall twice has no
	/// effect. The wall is pointed back at this floor before it is listed.
	/// </summary>
	public void AddWall(UFWallsPlan _wall, bool callOnFloorChange = true)
	{
		if (_wall == null)
		{
			return;
		}
		if (HasWall(_wall))
		{
			return;
		}
		if (walls == null)
		{
			walls = new List<UFWallsPlan>();
		}
		_wall.myFloor = this;
		walls.Add(_wall);
		if (callOnFloorChange)
		{
			CallOnFloorChange();
		}
	}

	public void RemoveWall(UFWallsPlan _wall)
	{
		RemoveWall(_wall.id);
	}

	/// <summary>
	/// Windows and doors are removed from the wall before it leaves the list. The change event
	/// fires even when no wall has this id.
	/// </summary>
	public void RemoveWall(long _wallID)
	{
		if (walls == null)
		{
			return;
		}
		for (int i = 0; i < walls.Count; i++)
		{
			if (walls[i].id == _wallID)
			{
				walls[i].RemoveAllWindows();
				walls[i].RemoveAllDoors();
				walls.RemoveAt(i);
				break;
			}
		}
		CallOnFloorChange();
	}

	public UFWallsPlan GetWall(long _wallId)
	{
		if (walls == null)
		{
			return null;
		}
		for (int i = 0; i < walls.Count; i++)
		{
			if (walls[i].id == _wallId)
			{
				return walls[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Asks each wall in list order and returns the first door any of them reports for this id.
	/// Returns null when none does.
	/// </summary>
	public UFDoor GetDoor(int _id)
	{
		if (walls == null)
		{
			return null;
		}
		for (int i = 0; i < walls.Count; i++)
		{
			UFDoor door = walls[i].GetDoor(_id);
			if (door != null)
			{
				return door;
			}
		}
		return null;
	}

	public UFWindow GetWindow(int _id)
	{
		if (walls == null)
		{
			return null;
		}
		for (int i = 0; i < walls.Count; i++)
		{
			UFWindow window = walls[i].GetWindow(_id);
			if (window != null)
			{
				return window;
			}
		}
		return null;
	}

	public bool HasWall(UFWallsPlan _wall)
	{
		return HasWall(_wall.id);
	}

	public bool HasWall(long _wallId)
	{
		if (walls == null)
		{
			return false;
		}
		for (int i = 0; i < walls.Count; i++)
		{
			if (walls[i].id == _wallId)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns an empty array rather than null when the 2D root does not exist yet.
	/// </summary>
	public POPObject[] GetPOPObjects()
	{
		if (root2DObject == null)
		{
			return new POPObject[0];
		}
		return root2DObject.GetComponentsInChildren<POPObject>();
	}

	/// <summary>
	/// Searches three places in order: components under the 2D root, then under the 3D root, then,
	/// only while WallsPlansManager is enabled, under that manager's root. The first component
	/// whose id matches wins. When there is no 2D root, the search stops at once and returns null.
	/// </summary>
	public POPObject GetPOPObject(int id)
	{
		if (root2DObject == null)
		{
			return null;
		}
		POPObject[] componentsInChildren = root2DObject.GetComponentsInChildren<POPObject>();
		int index2D = 0;
		POPObject result;
		while (true)
		{
			if (index2D >= componentsInChildren.Length)
			{
				componentsInChildren = root3DObject.GetComponentsInChildren<POPObject>();
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					if (componentsInChildren[i].id == id)
					{
						return componentsInChildren[i];
					}
				}
				if (!WallsPlansManager.Enabled)
				{
					return null;
				}
				componentsInChildren = WallsPlansManager.RootObject.GetComponentsInChildren<POPObject>();
				int planIndex = 0;
				while (true)
				{
					if (planIndex >= componentsInChildren.Length)
					{
						return null;
					}
					if (componentsInChildren[planIndex].id == id)
					{
						break;
					}
					planIndex++;
				}
				result = componentsInChildren[planIndex];
				break;
			}
			if (componentsInChildren[index2D].id == id)
			{
				result = componentsInChildren[index2D];
				break;
			}
			index2D++;
		}
		return result;
	}

	/// <summary>
	/// Ids are compared as strings, so each entry must equal the decimal text of a POPObject id.
	/// Only objects under the 2D root are considered.
	/// </summary>
	public List<POPObject> GetPOPObjectsById(string[] ids)
	{
		List<POPObject> list = new List<POPObject>();
		if (root2DObject == null)
		{
			return list;
		}
		POPObject[] componentsInChildren = root2DObject.GetComponentsInChildren<POPObject>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			for (int j = 0; j < ids.Length; j++)
			{
				if (ids[j].Equals(componentsInChildren[i].id.ToString()))
				{
					list.Add(componentsInChildren[i]);
					break;
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Linear search by id. Returns null when the list is missing, empty or has no match.
	/// </summary>
	public FurnitureControl GetFurniture(int id)
	{
		if (furnitures == null || furnitures.Count <= 0)
		{
			return null;
		}
		for (int i = 0; i < furnitures.Count; i++)
		{
			if (furnitures[i].id == id)
			{
				return furnitures[i];
			}
		}
		return null;
	}

	public void RemoveCountourElement(ContourControl _c)
	{
		if (_c == null || contours == null)
		{
			return;
		}
		contours.Remove(_c);
		CallOnFloorChange();
	}

	public void RemoveAdvCountour(AdvContour _c)
	{
		if (_c == null || advcontours == null)
		{
			return;
		}
		advcontours.Remove(_c);
		CallOnFloorChange();
	}

	public void RemovePolyLine(PolyLineControl _c)
	{
		if (_c == null || polyLines == null)
		{
			return;
		}
		polyLines.Remove(_c);
	}

	public void RemoveDimensionLine(DimensionLine _l)
	{
		if (WallsPlansManager.Enabled)
		{
			WallsPlansManager.RemoveDimensionLine(_l);
		}
		else if (!(_l == null) && dimensionLines != null)
		{
			dimensionLines.Remove(_l);
			CallOnFloorChange();
		}
	}

	public void RemoveNoteObject(NoteObject _n)
	{
		if (WallsPlansManager.Enabled)
		{
			WallsPlansManager.RemoveNote(_n);
		}
		else if (!(_n == null) && noteObjects != null)
		{
			noteObjects.Remove(_n);
			CallOnFloorChange();
		}
	}

	/// <summary>
	/// The change event fires only when the furniture was actually listed. Its GameObject is left
	/// alone.
	/// </summary>
	public void RemoveFurniture(FurnitureControl fc)
	{
		if (furnitures.Contains(fc))
		{
			furnitures.Remove(fc);
			CallOnFloorChange();
		}
	}

	public GroupControl AddGroup(bool callOnFloorChange = true)
	{
		return AddGroup(POPObject.AllocateId, callOnFloorChange);
	}

	/// <summary>
	/// Creates an empty group object under the furniture root and gives it rotate, settings and
	/// COverFloorControl components. The display name counts the existing groups: with two groups
	/// listed, the new one gets the translated group.new word followed by 3. In 3D mode its 3D part
	/// is built right away.
	/// </summary>
	public GroupControl AddGroup(int id, bool callOnFloorChange = true)
	{
		if (groups == null)
		{
			groups = new List<GroupControl>();
		}
		GameObject gameObject = new GameObject("Group_" + id);
		gameObject.tag = "Group";
		PlaceUnder2DFurnitureRoot(gameObject, true);
		GroupControl groupControl = gameObject.AddComponent<GroupControl>();
		groupControl.id = id;
		groupControl.myFloor = this;
		groupControl.Name = $"{LanguageManager.GetTranslateWord("group.new")} {groups.Count + 1}";
		groupControl.isMirrorable = true;
		groups.Add(groupControl);
		gameObject.AddComponent<RotateOption>();
		gameObject.AddComponent<SettingsOption>();
		gameObject.AddComponent<COverFloorControl>();
		if (URGui.in3D)
		{
			groupControl.Build3D();
		}
		if (callOnFloorChange)
		{
			CallOnFloorChange();
		}
		return groupControl;
	}

	/// <summary>
	/// The group gets a freshly allocated id, and the change event fires before the furniture is
	/// moved into the group.
	/// </summary>
	public GroupControl AddGroup(List<POPObject> furns)
	{
		GroupControl groupControl = AddGroup();
		groupControl.AddFurnitures(furns);
		return groupControl;
	}

	/// <summary>
	/// The group's GameObject is destroyed only when this floor lists the group.
	/// </summary>
	public void RemoveGroup(GroupControl gr)
	{
		if (groups.Contains(gr))
		{
			groups.Remove(gr);
			UnityEngine.Object.Destroy(gr.gameObject);
			CallOnFloorChange();
		}
	}

	/// <summary>
	/// Creates the furniture root on first use. worldPositionsStays decides whether the child keeps
	/// its world pose or its local one.
	/// </summary>
	public void PlaceUnder2DFurnitureRoot(GameObject go, bool worldPositionsStays = true)
	{
		if (rootFor2DFurnitureInstances == null)
		{
			rootFor2DFurnitureInstances = new GameObject("2DFurnitures");
			PlaceObjectUnderRoot(rootFor2DFurnitureInstances);
			rootFor2DFurnitureInstances.transform.localPosition = Vector3.zero;
		}
		go.transform.SetParent(rootFor2DFurnitureInstances.transform, worldPositionsStays);
	}

	public FurnitureControl AddFurniture(Lot lot, bool instant, bool callOnFloorChange = true, bool ignorePool = false)
	{
		return AddFurniture(lot, instant, POPObject.AllocateId, callOnFloorChange, ignorePool);
	}

	/// <summary>
	/// Takes an instance from ObjectsPool unless ignorePool is set; in that case CreateFurniture
	/// builds a new one, and DoNotPoolCounter records the choice on the instance. The object is
	/// reparented keeping its local values. StartInit is scheduled through Invoke rather than
	/// called directly.
	/// </summary>
	public FurnitureControl AddFurniture(Lot lot, bool instant, int pobjId, bool callOnFloorChange = true, bool ignorePool = false)
	{
		FurnitureControl furnitureControl = ((!ignorePool) ? ObjectsPool.GetObject<FurnitureControl>(new FurniturePoolHelper(lot, this, pobjId)) : CreateFurniture(new FurniturePoolHelper(lot, this, pobjId)));
		furnitureControl.DoNotPoolCounter = ignorePool;
		furnitures.Add(furnitureControl);
		PlaceUnder2DFurnitureRoot(furnitureControl.gameObject, false);
		furnitureControl.Invoke("StartInit", 0f);
		furnitureControl.ShowInstancedGO();
		if (callOnFloorChange)
		{
			CallOnFloorChange();
		}
		return furnitureControl;
	}

	/// <summary>
	/// Builds a furniture GameObject scaled to the lot size. A lot that carries the MirrorCondition
	/// modifier fixes the mirror state: the value Mirrored sets mirrored, and in either case
	/// isMirrorable is turned off. Lots without that modifier stay mirrorable.
	/// </summary>
	public FurnitureControl CreateFurniture(FurniturePoolHelper poolHelper)
	{
		GameObject gameObject = new GameObject($"{poolHelper.Lot.id}_{poolHelper.Lot.caption}");
		FurnitureControl furnitureControl = gameObject.AddComponent<FurnitureControl>();
		furnitureControl.lot = poolHelper.Lot;
		furnitureControl.myFloor = poolHelper.Floor;
		furnitureControl.id = poolHelper.Id;
		gameObject.name = $"2DFurn_{furnitureControl.id}_{furnitureControl.lot.id}_{furnitureControl.lot.caption}";
		gameObject.transform.localScale = furnitureControl.lot.size;
		gameObject.tag = "furniture";
		furnitureControl.lot.ApplyModifiers2D(gameObject);
		if (furnitureControl.lot.HasModifier("MirrorCondition"))
		{
			if (furnitureControl.lot.Get2DModifierValue("MirrorCondition", string.Empty).Equals("Mirrored"))
			{
				furnitureControl.mirrored = true;
			}
			furnitureControl.isMirrorable = false;
		}
		else
		{
			furnitureControl.isMirrorable = true;
		}
		return furnitureControl;
	}

	/// <summary>
	/// Returns null when the catalog has no lot with this id.
	/// </summary>
	public ContourControl AddContourElement(string lotid, int _id, bool callOnFloorChange = true)
	{
		Lot lot = CatalogObjectStatic.FindLotById(lotid);
		if (lot == null)
		{
			return null;
		}
		return AddContourElement(lot, _id, callOnFloorChange);
	}

	/// <summary>
	/// After the element is created with a new id, SetupSets runs as a coroutine, so the sets may
	/// not be ready when this method returns.
	/// </summary>
	public ContourControl AddContourElement(Lot lot, bool callOnFloorChange = true)
	{
		ContourControl contourControl = AddContourElement(lot, POPObject.AllocateId, callOnFloorChange);
		CommonHelper.RunCoroutine(contourControl.SetupSets(lot));
		return contourControl;
	}

	/// <summary>
	/// A requested id that is already taken is bumped to one above the largest id seen so far in
	/// the scan. With contours [2, 5] and _id 2, the first entry matches and _id becomes 3; 5 does
	/// not match, so 3 is kept. maxId starts at 1, so a bumped id is at least 2.
	/// </summary>
	public ContourControl AddContourElement(Lot lot, int _id, bool callOnFloorChange = true)
	{
		if (rootFor2DContourElementInstances == null)
		{
			rootFor2DContourElementInstances = new GameObject("2DContourEllements");
			PlaceObjectUnderRoot(rootFor2DContourElementInstances);
			rootFor2DContourElementInstances.transform.localPosition = Vector3.zero;
		}
		GameObject gameObject = new GameObject($"{lot.id}_{lot.caption}");
		gameObject.transform.parent = rootFor2DContourElementInstances.transform;
		ContourControl contourControl = gameObject.AddComponent<ContourControl>();
		contourControl.lot = lot;
		int maxId = 1;
		if (contours == null)
		{
			contours = new List<ContourControl>();
		}
		else
		{
			foreach (ContourControl contour in contours)
			{
				maxId = Mathf.Max(maxId, contour.id);
				if (contour.id == _id)
				{
					_id = maxId + 1;
				}
			}
		}
		contourControl.id = _id;
		contours.Add(contourControl);
		contourControl.myFloor = this;
		gameObject.tag = "furniture";
		contourControl.lot.ApplyModifiers2D(gameObject);
		if (callOnFloorChange)
		{
			CallOnFloorChange();
		}
		return contourControl;
	}

	public AdvContour AddAdvancedContour(Lot lot, bool callOnFloorChange = true)
	{
		AdvContour advContour = AddAdvancedContour(lot, POPObject.AllocateId, callOnFloorChange);
		CommonHelper.RunCoroutine(advContour.SetupSets(lot));
		return advContour;
	}

	/// <summary>
	/// Uses the same id rule as AddContourElement, applied to the advanced contour list.
	/// </summary>
	public AdvContour AddAdvancedContour(Lot lot, int _id, bool callOnFloorChange = true)
	{
		if (rootFor2DAdvContourInstances == null)
		{
			rootFor2DAdvContourInstances = new GameObject("2DAdvancedContours");
			PlaceObjectUnderRoot(rootFor2DAdvContourInstances);
			rootFor2DAdvContourInstances.transform.localPosition = Vector3.zero;
		}
		GameObject gameObject = new GameObject($"{lot.id}_{lot.caption}");
		gameObject.transform.parent = rootFor2DAdvContourInstances.transform;
		AdvContour advContour = gameObject.AddComponent<AdvContour>();
		advContour.lot = lot;
		int maxId = 1;
		if (advcontours == null)
		{
			advcontours = new List<AdvContour>();
		}
		else
		{
			foreach (AdvContour advcontour in advcontours)
			{
				maxId = Mathf.Max(maxId, advcontour.id);
				if (advcontour.id == _id)
				{
					_id = maxId + 1;
				}
			}
		}
		advContour.id = _id;
		advcontours.Add(advContour);
		gameObject.tag = "furniture";
		advContour.lot.ApplyModifiers2D(gameObject);
		advContour.myFloor = this;
		if (callOnFloorChange)
		{
			CallOnFloorChange();
		}
		return advContour;
	}

	/// <summary>
	/// Makes sure both floor roots exist, then creates the 2D or 3D line root from the canvas
	/// prefab on first use. The 2D root is reparented without keeping world values, and the 3D root
	/// is instantiated directly under the 3D floor root.
	/// </summary>
	public Transform GetParentForPolyLine(bool for2D)
	{
		Transform transform = null;
		CreateRoots();
		if (for2D)
		{
			if (polyLine2DRoot == null)
			{
				polyLine2DRoot = UnityEngine.Object.Instantiate(UGlobalParameters.handler.canvas3DPrefabForFloorLines, Vector3.zero, Quaternion.identity);
				polyLine2DRoot.transform.SetParent(root2DObject.transform, false);
				polyLine2DRoot.name = "2DPolyLines";
			}
			transform = polyLine2DRoot.transform;
		}
		else
		{
			if (polyLine3DRoot == null)
			{
				polyLine3DRoot = UnityEngine.Object.Instantiate(UGlobalParameters.handler.canvas3DPrefabForFloorLines, Vector3.zero, Quaternion.identity, root3DObject.transform);
				polyLine3DRoot.name = "3DPolyLines";
			}
			transform = polyLine3DRoot.transform;
		}
		return transform;
	}

	/// <summary>
	/// While WallsPlansManager is enabled and has a drawing root, drawing objects go under that
	/// root instead of under this floor.
	/// </summary>
	public Transform GetParentForDrawingObjects()
	{
		CreateRoots();
		if (WallsPlansManager.Enabled && WallsPlansManager.DrawingObjectsRoot != null)
		{
			return WallsPlansManager.DrawingObjectsRoot.transform;
		}
		if (drawingObjects2DRoot == null)
		{
			drawingObjects2DRoot = CreateDrawingObjectsRoot(root2DObject.transform);
		}
		return drawingObjects2DRoot.transform;
	}

	/// <summary>
	/// Falls back to an empty GameObject when no canvas prefab is assigned. The watcher component
	/// is added only if it is missing.
	/// </summary>
	public static GameObject CreateDrawingObjectsRoot(Transform parent)
	{
		GameObject gameObject = ((!(UGlobalParameters.handler.canvas3DPrefabForFloorLines != null)) ? new GameObject() : UnityEngine.Object.Instantiate(UGlobalParameters.handler.canvas3DPrefabForFloorLines, Vector3.zero, Quaternion.identity));
		gameObject.transform.SetParent(parent, false);
		gameObject.name = "DrawingObjects";
		gameObject.AddComponentIfNotExists<GlobalUIScaleWatcher>();
		return gameObject;
	}

	public PolyLineControl AddPolyLine(int _id = 0, bool callOnFloorChange = true)
	{
		return AddPolyLine(new List<FSPolyLinePoint>(), ColorHelper.RGBFromHex("E756FA"), true, _id, callOnFloorChange);
	}

	/// <summary>
	/// An _id of zero or less takes a new POPObject id. If the prefab lacks PolyLineControl, the
	/// method logs an error and returns null without listing anything.
	/// </summary>
	public PolyLineControl AddPolyLine(List<FSPolyLinePoint> points, Color color, bool for2D, int _id = 0, bool callOnFloorChange = true)
	{
		int newId = ((_id <= 0) ? POPObject.AllocateId : _id);
		GameObject gameObject = UnityEngine.Object.Instantiate(GLobalUI.PolyLinePrefab, Vector3.zero, Quaternion.identity, GetParentForPolyLine(for2D));
		gameObject.name = $"PolyLine_{newId}";
		PolyLineControl component = gameObject.GetComponent<PolyLineControl>();
		if (component == null)
		{
			Debug.LogError("Create PolyLine control error!");
			return null;
		}
		component.id = newId;
		component.is2D = for2D;
		component.myFloor = this;
		component.lineWidth = PolyLineControl.GetLineWidth(for2D);
		component.LineColor = color;
		component.Points = points.ToArray();
		if (polyLines == null)
		{
			polyLines = new List<PolyLineControl>();
		}
		polyLines.Add(component);
		if (callOnFloorChange)
		{
			CallOnFloorChange();
		}
		return component;
	}

	/// <summary>
	/// The note is created with the stored id, then filled from the stored data.
	/// </summary>
	public NoteObject AddNoteObject(FSNoteObject fs, bool callOnFloorChange = true)
	{
		NoteObject noteObject = AddNoteObject(fs.id, callOnFloorChange);
		noteObject.UpdateFromFS(fs);
		return noteObject;
	}

	/// <summary>
	/// Style fields copy the last selected note when there is one; otherwise they use the wall
	/// colour and the default text size. sortIndex is the new object's sibling position under the
	/// drawing root. Under WallsPlansManager the note goes to that manager and no change event
	/// fires, so callOnFloorChange only matters on the floor-list path.
	/// </summary>
	public NoteObject AddNoteObject(int _id = 0, bool callOnFloorChange = true)
	{
		int newId = ((_id <= 0) ? POPObject.AllocateId : _id);
		GameObject gameObject = UnityEngine.Object.Instantiate(GLobalUI.NoteObjectPrefab);
		gameObject.transform.SetParent(GetParentForDrawingObjects(), false);
		gameObject.SetActive(true);
		gameObject.name = $"NoteObject_{newId}";
		NoteObject component = gameObject.GetComponent<NoteObject>();
		if (component == null)
		{
			Debug.LogError("Create NoteObject Error.");
			return null;
		}
		component.id = newId;
		component.myFloor = this;
		component.lineColor = ((NoteObject.LastSelectedNoteObject != null) ? NoteObject.LastSelectedNoteObject.lineColor : UGlobalParameters.WallColor);
		component.fontColor = ((NoteObject.LastSelectedNoteObject != null) ? NoteObject.LastSelectedNoteObject.fontColor : UGlobalParameters.WallColor);
		component.fontSize = ((NoteObject.LastSelectedNoteObject != null) ? NoteObject.LastSelectedNoteObject.fontSize : URGui.textSizeInt);
		component.p1Type = ((NoteObject.LastSelectedNoteObject != null) ? NoteObject.LastSelectedNoteObject.p1Type : 0);
		component.text.alignment = (TextAlignmentOptions)((NoteObject.LastSelectedNoteObject != null) ? NoteObject.LastSelectedNoteObject.textAlign : 257);
		component.UpdateParams();
		component.sortIndex = gameObject.transform.GetSiblingIndex();
		CUtility.TryAddComponent<SettingsOption>(gameObject);
		CUtility.TryAddComponent<RotateOption>(gameObject);
		if (WallsPlansManager.Enabled)
		{
			WallsPlansManager.AddNote(component);
		}
		else
		{
			if (noteObjects == null)
			{
				noteObjects = new List<NoteObject>();
			}
			noteObjects.Add(component);
			if (callOnFloorChange)
			{
				CallOnFloorChange();
			}
		}
		return component;
	}

	public DimensionLine AddDimensionLine(FSDimensionLine fs, bool callOnFloorChange = true)
	{
		DimensionLine dimensionLine = AddDimensionLine(fs.id, callOnFloorChange);
		dimensionLine.UpdateFromFS(fs);
		return dimensionLine;
	}

	/// <summary>
	/// Follows the same pattern as notes, with both end types defaulting to 1. The object is placed
	/// at the local origin of the drawing root, and UpdateParams(false) runs once the style is set.
	/// </summary>
	public DimensionLine AddDimensionLine(int _id = 0, bool callOnFloorChange = true)
	{
		int newId = ((_id <= 0) ? POPObject.AllocateId : _id);
		GameObject gameObject = UnityEngine.Object.Instantiate(GLobalUI.DimensionLinePrefab);
		gameObject.transform.SetParent(GetParentForDrawingObjects(), false);
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.SetActive(true);
		gameObject.name = $"DimensionLine_{newId}";
		DimensionLine component = gameObject.GetComponent<DimensionLine>();
		if (component == null)
		{
			Debug.LogError("Create DimensionLine Error.");
			return null;
		}
		component.id = newId;
		component.myFloor = this;
		component.lineColor = ((DimensionLine.LastSelectedDimensionLine != null) ? DimensionLine.LastSelectedDimensionLine.lineColor : UGlobalParameters.WallColor);
		component.fontColor = ((DimensionLine.LastSelectedDimensionLine != null) ? DimensionLine.LastSelectedDimensionLine.fontColor : UGlobalParameters.WallColor);
		component.fontSize = ((DimensionLine.LastSelectedDimensionLine != null) ? DimensionLine.LastSelectedDimensionLine.fontSize : URGui.dimensionLineTextSizeInt);
		component.p1Type = ((DimensionLine.LastSelectedDimensionLine != null) ? DimensionLine.LastSelectedDimensionLine.p1Type : 1);
		component.p2Type = ((DimensionLine.LastSelectedDimensionLine != null) ? DimensionLine.LastSelectedDimensionLine.p2Type : 1);
		component.UpdateParams(false);
		component.sortIndex = gameObject.transform.GetSiblingIndex();
		CUtility.TryAddComponent<SettingsOption>(gameObject);
		CUtility.TryAddComponent<RotateOption>(gameObject);
		if (WallsPlansManager.Enabled)
		{
			WallsPlansManager.AddDimensionLine(component);
		}
		else
		{
			if (dimensionLines == null)
			{
				dimensionLines = new List<DimensionLine>();
			}
			dimensionLines.Add(component);
			if (callOnFloorChange)
			{
				CallOnFloorChange();
			}
		}
		return component;
	}

	/// <summary>
	/// The table is first built with 3 rows and 4 columns, and its stored data is then applied over
	/// that grid.
	/// </summary>
	public DrawedTable AddDrawedTable(FSDrawedTable fs, bool callOnFloorChange = true)
	{
		DrawedTable drawedTable = AddDrawedTable(fs.id, 3, 4, callOnFloorChange);
		drawedTable.UpdateFromFS(fs, null);
		return drawedTable;
	}

	/// <summary>
	/// Sets up a table with one initial cell, the requested grid size, a one-unit black border and
	/// fixed selection margin and sizes. Only then is it registered with the manager or the floor
	/// list.
	/// </summary>
	public DrawedTable AddDrawedTable(int _id = 0, int rowsCount = 3, int columnsCount = 4, bool callOnFloorChange = true)
	{
		int newId = ((_id <= 0) ? POPObject.AllocateId : _id);
		GameObject gameObject = UnityEngine.Object.Instantiate(GLobalUI.TableUI);
		gameObject.transform.SetParent(GetParentForDrawingObjects(), false);
		gameObject.SetActive(true);
		gameObject.name = $"DrawedTable_{newId}";
		DrawedTable component = gameObject.GetComponent<DrawedTable>();
		component.id = newId;
		component.myFloor = this;
		component.InitFirstCell();
		component.Rows = rowsCount;
		component.Columns = columnsCount;
		component.BorderThickness = 1f;
		component.BorderColor = Color.black;
		component.MarginSelectedElement = 5;
		component.HeightForSelectedElement = 60f;
		component.WidthForSelectedElement = 200f;
		component.sortIndex = gameObject.transform.GetSiblingIndex();
		CUtility.TryAddComponent<SettingsOption>(gameObject);
		CUtility.TryAddComponent<RotateOption>(gameObject);
		if (WallsPlansManager.Enabled)
		{
			WallsPlansManager.AddTable(component);
		}
		else
		{
			if (tables == null)
			{
				tables = new List<DrawedTable>();
			}
			tables.Add(component);
			if (callOnFloorChange)
			{
				CallOnFloorChange();
			}
		}
		return component;
	}

	public PolygonalChain AddPolygonalChain(FSPolygonalChain fs, bool callOnFloorChange = true)
	{
		PolygonalChain polygonalChain = AddPolygonalChain(fs.id, callOnFloorChange);
		polygonalChain.UpdateFromFS(fs);
		return polygonalChain;
	}

	/// <summary>
	/// Style copies the last selected chain, or falls back to line type 0, width 2 and end types 0.
	/// ResetTransformPosition runs after UpdateParams.
	/// </summary>
	public PolygonalChain AddPolygonalChain(int _id = 0, bool callOnFloorChange = true)
	{
		int newId = ((_id <= 0) ? POPObject.AllocateId : _id);
		GameObject gameObject = UnityEngine.Object.Instantiate(GLobalUI.PolygonalChainPrefab);
		gameObject.transform.SetParent(GetParentForDrawingObjects(), false);
		gameObject.SetActive(true);
		gameObject.name = $"Polychain_{newId}";
		PolygonalChain component = gameObject.GetComponent<PolygonalChain>();
		if (component == null)
		{
			Debug.LogError("Create PolygonalChain Error.");
			return null;
		}
		component.id = newId;
		component.myFloor = this;
		component.LineType = (UILineType)((PolygonalChain.LastSelectedPolygonalChain != null) ? PolygonalChain.LastSelectedPolygonalChain.lineType : 0);
		component.LineThinckness = ((PolygonalChain.LastSelectedPolygonalChain != null) ? PolygonalChain.LastSelectedPolygonalChain.lineWidth : 2f);
		component.LineColor = ((PolygonalChain.LastSelectedPolygonalChain != null) ? PolygonalChain.LastSelectedPolygonalChain.lineColor : ColorHelper.RGBFromHex("4A4A4A"));
		component.p1Type = ((PolygonalChain.LastSelectedPolygonalChain != null) ? PolygonalChain.LastSelectedPolygonalChain.p1Type : 0);
		component.p2Type = ((PolygonalChain.LastSelectedPolygonalChain != null) ? PolygonalChain.LastSelectedPolygonalChain.p2Type : 0);
		component.UpdateParams();
		component.sortIndex = gameObject.transform.GetSiblingIndex();
		component.ResetTransformPosition();
		CUtility.TryAddComponent<SettingsOption>(gameObject);
		CUtility.TryAddComponent<RotateOption>(gameObject);
		if (WallsPlansManager.Enabled)
		{
			WallsPlansManager.AddPolygonalChain(component);
		}
		else
		{
			if (polygonalChains == null)
			{
				polygonalChains = new List<PolygonalChain>();
			}
			polygonalChains.Add(component);
			if (callOnFloorChange)
			{
				CallOnFloorChange();
			}
		}
		return component;
	}

	public Figure2D AddFigure2D(FSFigure2D fs, bool callOnFloorChange = true)
	{
		Figure2D figure2D = AddFigure2D(fs.id, callOnFloorChange);
		figure2D.UpdateFromFS(fs, null);
		return figure2D;
	}

	/// <summary>
	/// Unlike the other drawing objects, sortIndex is set from LastDrawingSortingIndex, so a new
	/// figure sorts above every existing drawing object. A figure also gets a ResizeOption.
	/// </summary>
	public Figure2D AddFigure2D(int _id = 0, bool callOnFloorChange = true)
	{
		int newId = ((_id <= 0) ? POPObject.AllocateId : _id);
		GameObject gameObject = UnityEngine.Object.Instantiate(GLobalUI.Figure2DPrefab);
		gameObject.transform.SetParent(GetParentForDrawingObjects(), false);
		gameObject.SetActive(true);
		gameObject.name = $"Figure_{newId}";
		Figure2D component = gameObject.GetComponent<Figure2D>();
		if (component == null)
		{
			Debug.LogError("Create Figure2D Error.");
			return null;
		}
		component.id = newId;
		component.myFloor = this;
		component.sortIndex = LastDrawingSortingIndex;
		component.LineThinckness = ((Figure2D.LastSelected != null) ? Figure2D.LastSelected.lineWidth : 2f);
		component.LineColor = ((Figure2D.LastSelected != null) ? Figure2D.LastSelected.lineColor : ColorHelper.RGBFromHex("4A4A4A"));
		component.FillColor = ((Figure2D.LastSelected != null) ? Figure2D.LastSelected.fillColor : Color.white);
		component.ShapeType = (Shape.ShapeType)((Figure2D.LastSelected != null) ? Figure2D.LastSelected.type : 2);
		component.LineType = (UILineType)((Figure2D.LastSelected != null) ? Figure2D.LastSelected.lineType : 0);
		component.UpdateParams();
		CUtility.TryAddComponent<SettingsOption>(gameObject);
		CUtility.TryAddComponent<ResizeOption>(gameObject);
		CUtility.TryAddComponent<RotateOption>(gameObject);
		if (WallsPlansManager.Enabled)
		{
			WallsPlansManager.AddFigure(component);
		}
		else
		{
			if (figures == null)
			{
				figures = new List<Figure2D>();
			}
			figures.Add(component);
			if (callOnFloorChange)
			{
				CallOnFloorChange();
			}
		}
		return component;
	}

	/// <summary>
	/// Under WallsPlansManager, removal goes to that manager. Otherwise the figure is destroyed
	/// only if this floor lists it, and the same pattern holds for tables and chains below.
	/// </summary>
	public void RemoveFigure2D(Figure2D figure)
	{
		if (WallsPlansManager.Enabled)
		{
			WallsPlansManager.RemoveFigure(figure);
		}
		else if (figures.Contains(figure))
		{
			figures.Remove(figure);
			UnityEngine.Object.Destroy(figure.gameObject);
			CallOnFloorChange();
		}
	}

	public void RemoveDrawedTable(DrawedTable table)
	{
		if (WallsPlansManager.Enabled)
		{
			WallsPlansManager.RemoveTable(table);
		}
		else if (tables.Contains(table))
		{
			tables.Remove(table);
			UnityEngine.Object.Destroy(table.gameObject);
			CallOnFloorChange();
		}
	}

	public void RemovePolygonalChain(PolygonalChain polyChain)
	{
		if (WallsPlansManager.Enabled)
		{
			WallsPlansManager.RemovePolygonalChain(polyChain);
		}
		else if (polygonalChains.Contains(polyChain))
		{
			polygonalChains.Remove(polyChain);
			UnityEngine.Object.Destroy(polyChain.gameObject);
			CallOnFloorChange();
		}
	}

	/// <summary>
	/// One above the key of the last entry DrawingManager returns, or 1 when there are none. Keys
	/// 2, 5 and 9 give 10.
	/// </summary>
	public int LastDrawingSortingIndex
	{
		get
		{
			List<KeyValuePair<int, Transform>> sortedDrawingObjects = GetSortedDrawingObjects();
			if (sortedDrawingObjects.Count <= 0)
			{
				return 1;
			}
			return sortedDrawingObjects[sortedDrawingObjects.Count - 1].Key + 1;
		}
	}

	/// <summary>
	/// One below the key of the first entry, or 0 when there are none. Keys 2, 5 and 9 give 1.
	/// </summary>
	public int FirstDrawingSortingIndex
	{
		get
		{
			List<KeyValuePair<int, Transform>> sortedDrawingObjects = GetSortedDrawingObjects();
			if (sortedDrawingObjects.Count <= 0)
			{
				return 0;
			}
			return sortedDrawingObjects[0].Key - 1;
		}
	}

	/// <summary>
	/// Moving each transform to the end of its siblings in list order leaves the hierarchy in list
	/// order. With resetIndeces set, each object is sent SetSortingIndex with its position, so the
	/// indices become 0, 1, 2 and so on.
	/// </summary>
	public void ApplyDrawingObjectsSortingIndex(bool resetIndeces = false)
	{
		List<KeyValuePair<int, Transform>> sortedDrawingObjects = GetSortedDrawingObjects();
		for (int i = 0; i < sortedDrawingObjects.Count; i++)
		{
			sortedDrawingObjects[i].Value.SetAsLastSibling();
			if (resetIndeces)
			{
				sortedDrawingObjects[i].Value.SendMessage("SetSortingIndex", i, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// Count from the latest GetSortedDrawingObjects call. Both sorting-index getters and
	/// ApplyDrawingObjectsSortingIndex update it as a side effect.
	/// </summary>
	public int SortedDrawingObjectsCount { get; private set; }

	private List<KeyValuePair<int, Transform>> GetSortedDrawingObjects()
	{
		List<KeyValuePair<int, Transform>> sortedDrawingObjects = DrawingManager.GetSortedDrawingObjects(this);
		SortedDrawingObjectsCount = sortedDrawingObjects.Count;
		return sortedDrawingObjects;
	}

	/// <summary>
	/// A point whose id is already listed is ignored. A new point takes the floor's current height.
	/// </summary>
	public void AddPoint(SimplePoint _point)
	{
		if (_point == null || HasPoint(_point.id))
		{
			return;
		}
		points.Add(_point);
		_point.myFloor = this;
		_point.height = Height;
	}

	public void RemovePoint(SimplePoint _point)
	{
		RemovePoint(_point.id);
	}

	/// <summary>
	/// Removes the point from each room that holds it and rebuilds that room's mask from the points
	/// left. A room left with no points keeps its old mask.
	/// </summary>
	public void RemovePointFromRooms(SimplePoint _p)
	{
		if (rooms == null)
		{
			return;
		}
		for (int i = 0; i < rooms.Count; i++)
		{
			if (rooms[i].points.Contains(_p))
			{
				rooms[i].points.Remove(_p);
				if (rooms[i].points.Count > 0)
				{
					rooms[i].roomSMask = Room.GetSMaskByPoints(rooms[i].points);
				}
			}
		}
	}

	/// <summary>
	/// Only the list changes here: rooms are not updated and no change event fires.
	/// </summary>
	public void RemovePoint(long _pointId)
	{
		if (points == null)
		{
			return;
		}
		for (int i = 0; i < points.Count; i++)
		{
			if (points[i].id == _pointId)
			{
				points.RemoveAt(i);
				break;
			}
		}
	}

	public SimplePoint GetPoint(long _pointId)
	{
		if (points == null)
		{
			return null;
		}
		for (int i = 0; i < points.Count; i++)
		{
			if (points[i].id == _pointId)
			{
				return points[i];
			}
		}
		return null;
	}

	public bool HasPoint(SimplePoint _point)
	{
		return HasPoint(_point.id);
	}

	public bool HasPoint(long _pointId)
	{
		if (points == null)
		{
			return false;
		}
		for (int i = 0; i < points.Count; i++)
		{
			if (points[i].id == _pointId)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The stored lot id is resolved through the catalog before the label is created with the
	/// stored id and filled from the stored data.
	/// </summary>
	public LabelControl AddLabel(FSLabel fs, bool callOnFloorChange = true)
	{
		Lot lot = CatalogObjectStatic.FindLotById(fs.lotId);
		LabelControl labelControl = AddLabel(lot, fs.id, callOnFloorChange);
		labelControl.UpdateFromFS(fs, null);
		return labelControl;
	}

	/// <summary>
	/// Under WallsPlansManager the label is handed to that manager and is not added to this floor's
	/// labels list.
	/// </summary>
	public LabelControl AddLabel(Lot lot, int id = -1, bool callOnFloorChange = true)
	{
		LabelControl label = LabelControl.Create(lot, GetParentForDrawingObjects(), id);
		label.myFloor = this;
		if (WallsPlansManager.Enabled)
		{
			WallsPlansManager.AddLabel(label);
		}
		else
		{
			labels.Add(label);
			if (callOnFloorChange)
			{
				CallOnFloorChange();
			}
		}
		return label;
	}

	public void RemoveLabel(LabelControl label)
	{
		if (WallsPlansManager.Enabled)
		{
			WallsPlansManager.RemoveLabel(label);
		}
		else if (labels.Contains(label))
		{
			labels.Remove(label);
			UnityEngine.Object.Destroy(label.gameObject);
			CallOnFloorChange();
		}
	}

	/// <summary>
	/// Expects rooms to be non-null. Returns the first room with the id, or null.
	/// </summary>
	public Room GetRoomById(int _id)
	{
		for (int i = 0; i < rooms.Count; i++)
		{
			if (rooms[i].id == _id)
			{
				return rooms[i];
			}
		}
		return null;
	}

	public Room GetRoomBySMask(string sMask)
	{
		for (int i = 0; i < rooms.Count; i++)
		{
			if (rooms[i].roomSMask == sMask)
			{
				return rooms[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Tears down every object on the floor, then destroys both roots immediately. Several loops
	/// only touch index 0 and stop when the list is empty, so the DestroyThis calls they make must
	/// remove their own item. When the substrate is kept, it is first moved under the flat's 2D
	/// root, so it survives the destruction of root2DObject's children. RestoreSubstrate then puts
	/// it under a newly created root.
	/// </summary>
	public void DestroyAll(bool destroySubstrate = true)
	{
		DevDebug.Log($"Destroy all floor {id}");
		while (furnitures.Count > 0)
		{
			FurnitureControl furnitureControl = furnitures[0];
			if (furnitureControl != null)
			{
				furnitureControl.DestroyThis();
			}
			else
			{
				furnitures.RemoveAt(0);
			}
		}
		furnitures.Clear();
		while (walls.Count > 0)
		{
			walls[0].DestroyThis(false);
		}
		walls.Clear();
		while (sSizes.Count > 0)
		{
			sSizes[0].DestroyThis();
			sSizes.RemoveAt(0);
		}
		sSizes.Clear();
		for (int i = 0; i < labels.Count; i++)
		{
			if (labels[i] != null)
			{
				UnityEngine.Object.Destroy(labels[i].gameObject);
			}
		}
		labels.Clear();
		points.Clear();
		if (contours != null)
		{
			while (contours.Count > 0)
			{
				contours[0].DestroyThis();
			}
			contours.Clear();
		}
		if (advcontours != null)
		{
			while (advcontours.Count > 0)
			{
				advcontours[0].DestroyThis();
			}
			advcontours.Clear();
		}
		if (lightSources != null)
		{
			while (lightSources.Count > 0)
			{
				lightSources[0].DestroyThis();
			}
			lightSources.Clear();
		}
		if (polyLines != null)
		{
			while (polyLines.Count > 0)
			{
				polyLines[0].DestroyThis();
			}
			polyLines.Clear();
		}
		if (figures != null)
		{
			for (int j = 0; j < figures.Count; j++)
			{
				if (figures[j] != null)
				{
					UnityEngine.Object.Destroy(figures[j].gameObject);
				}
			}
			figures.Clear();
		}
		if (polygonalChains != null)
		{
			for (int k = 0; k < polygonalChains.Count; k++)
			{
				if (polygonalChains[k] != null)
				{
					UnityEngine.Object.Destroy(polygonalChains[k].gameObject);
				}
			}
			polygonalChains.Clear();
		}
		// Only rooms that have an instance object are destroyed, but the list is cleared either
		// way.
		if (rooms != null)
		{
			for (int l = 0; l < rooms.Count; l++)
			{
				if (rooms[l] != null && rooms[l].instanceGO != null)
				{
					UnityEngine.Object.Destroy(rooms[l].instanceGO);
					UnityEngine.Object.Destroy(rooms[l].gameObject);
				}
			}
			rooms.Clear();
		}
		if (destroySubstrate)
		{
			DestroySubstrate();
		}
		else
		{
			SaveSubstrate();
		}
		if (goCOW != null)
		{
			UnityEngine.Object.Destroy(goCOW);
			goCOW = null;
		}
		UnityEngine.Object.DestroyImmediate(root2DObject);
		root2DObject = null;
		UnityEngine.Object.DestroyImmediate(root3DObject);
		root3DObject = null;
		if (!destroySubstrate)
		{
			RestoreSubstrate();
		}
	}

	/// <summary>
	/// Clears the lists and releases point data without destroying any GameObjects, then drops the
	/// substrate. The root objects are left in place.
	/// </summary>
	public void DestroyAllFast()
	{
		if (furnitures != null)
		{
			furnitures.Clear();
		}
		if (walls != null)
		{
			walls.Clear();
		}
		if (sSizes != null)
		{
			sSizes.Clear();
		}
		if (labels != null)
		{
			labels.Clear();
		}
		if (points != null)
		{
			foreach (SimplePoint point in points)
			{
				if (point != null)
				{
					point.ReleaseData();
				}
			}
			points.Clear();
		}
		if (contours != null)
		{
			contours.Clear();
		}
		if (advcontours != null)
		{
			advcontours.Clear();
		}
		if (lightSources != null)
		{
			lightSources.Clear();
		}
		if (roofs != null)
		{
			roofs.Clear();
		}
		if (rooms != null)
		{
			rooms.Clear();
		}
		if (groups != null)
		{
			groups.Clear();
		}
		if (polyLines != null)
		{
			polyLines.Clear();
		}
		DestroySubstrate();
	}

	/// <summary>
	/// Destroys the substrate image and hides the substrate but keeps its GameObject. fsSubstrate
	/// is dropped.
	/// </summary>
	public void DestroySubstrate()
	{
		if (substrate != null)
		{
			UnityEngine.Object.Destroy(substrate.image);
			substrate.SetImage(null);
			substrate.SetShow(false);
		}
		fsSubstrate = null;
	}

	private void SaveSubstrate()
	{
		if (substrate == null)
		{
			return;
		}
		substrate.transform.SetParent(myFlat.Root2D.transform, true);
	}

	private void RestoreSubstrate()
	{
		if (substrate == null)
		{
			return;
		}
		PlaceObjectUnderRoot(substrate.gameObject);
	}

	/// <summary>
	/// A lighter room pass than ReBuildCommonFloorIE. It does no wall recalculation, no furniture
	/// or light room updates and no inner-wall placement before nested rooms are disabled.
	/// </summary>
	public IEnumerator TryFindAllRooms(Vector3 offset)
	{
		FindAllRooms();
		Update2DRoomMeshes(offset, false);
		UpdateRoomsForWallParts();
		CutAllRoomWalls(rooms);
		yield return DisableContainedRooms();
	}

	/// <summary>
	/// Runs the same steps as TryFindAllRooms synchronously, with no offset and without disabling
	/// nested rooms.
	/// </summary>
	public void ReBuildCommonFloorTotal()
	{
		FindAllRooms();
		Update2DRoomMeshes(Vector3.zero, false);
		UpdateRoomsForWallParts();
		CutAllRoomWalls(rooms);
	}

	/// <summary>
	/// Refreshes each room's wall list from its own points. It then samples points 0.01 units to
	/// each side of every wall's middle, one unit up, to find the rooms on both sides within a
	/// radius of 2. When the two rooms differ, the wall is added as an inner wall to each room that
	/// does not already list it among its walls.
	/// </summary>
	private void PlaceOnesWalls()
	{
		for (int i = 0; i < rooms.Count; i++)
		{
			if (rooms[i].wallsIn == null)
			{
				rooms[i].wallsIn = new List<UFWallsPlan>();
			}
			rooms[i].walls = rooms[i].GetWalls();
		}
		for (int j = 0; j < walls.Count; j++)
		{
			UFWallsPlan uFWallsPlan = walls[j];
			Vector3 wallMiddle = uFWallsPlan.GetPosition(0.5f) + Vector3.up;
			Vector3 normal = uFWallsPlan.GetNormal(0.5f);
			Room roomUnderPoint = Room.GetRoomUnderPoint(wallMiddle + normal * 0.01f, 2f);
			Room roomUnderPoint2 = Room.GetRoomUnderPoint(wallMiddle - normal * 0.01f, 2f);
			if (!(roomUnderPoint == null) && !(roomUnderPoint2 == null))
			{
				if (roomUnderPoint.wallsIn == null)
				{
					roomUnderPoint.wallsIn = new List<UFWallsPlan>();
				}
				if (roomUnderPoint2.wallsIn == null)
				{
					roomUnderPoint2.wallsIn = new List<UFWallsPlan>();
				}
				if (roomUnderPoint2.id != roomUnderPoint.id)
				{
					if (!roomUnderPoint.walls.Contains(uFWallsPlan))
					{
						roomUnderPoint.AddWallIn(uFWallsPlan);
					}
					if (!roomUnderPoint2.walls.Contains(uFWallsPlan))
					{
						roomUnderPoint2.AddWallIn(uFWallsPlan);
					}
				}
				if (!roomUnderPoint.walls.Contains(uFWallsPlan))
				{
					roomUnderPoint.AddWallIn(uFWallsPlan);
				}
			}
		}
	}

	public void ReplacePointInRooms(SimplePoint _old, SimplePoint _new)
	{
		if (rooms == null || rooms.Count == 0)
		{
			return;
		}
		foreach (Room room in rooms)
		{
			room.ReplacePoint(_old, _new);
		}
	}

	/// <summary>
	/// Copies the two face materials of a split wall to both halves under their own keys. With wall
	/// 12 split into 20 and 21, the entry wall3d_12_p1 is copied to wall3d_20_p1 and wall3d_21_p1,
	/// and the _p2 entry likewise. Each half gets its own Clone result, and existing entries are
	/// overwritten. Nothing happens if any wall is null or the old wall has no material map.
	/// </summary>
	public void ReplaceWallMatsAfterSplit(UFWallsPlan _w, UFWallsPlan _n1, UFWallsPlan _n2)
	{
		if (!(_w == null) && !(_n1 == null) && !(_n2 == null) && _w._matsOfFurniture != null)
		{
			string key = "wall3d_" + _w.id + "_p1";
			string key2 = "wall3d_" + _w.id + "_p2";
			string key3 = "wall3d_" + _n1.id + "_p1";
			string key4 = "wall3d_" + _n2.id + "_p1";
			string key5 = "wall3d_" + _n1.id + "_p2";
			string key6 = "wall3d_" + _n2.id + "_p2";
			if (_n1._matsOfFurniture == null)
			{
				_n1._matsOfFurniture = new Dictionary<string, MatModContainer>();
			}
			if (_n2._matsOfFurniture == null)
			{
				_n2._matsOfFurniture = new Dictionary<string, MatModContainer>();
			}
			if (_w._matsOfFurniture.ContainsKey(key))
			{
				if (_n1._matsOfFurniture.ContainsKey(key3))
				{
					_n1._matsOfFurniture[key3] = _w._matsOfFurniture[key].Clone();
				}
				else
				{
					_n1._matsOfFurniture.Add(key3, _w._matsOfFurniture[key].Clone());
				}
				if (_n2._matsOfFurniture.ContainsKey(key4))
				{
					_n2._matsOfFurniture[key4] = _w._matsOfFurniture[key].Clone();
				}
				else
				{
					_n2._matsOfFurniture.Add(key4, _w._matsOfFurniture[key].Clone());
				}
			}
			if (_w._matsOfFurniture.ContainsKey(key2))
			{
				if (_n1._matsOfFurniture.ContainsKey(key5))
				{
					_n1._matsOfFurniture[key5] = _w._matsOfFurniture[key2].Clone();
				}
				else
				{
					_n1._matsOfFurniture.Add(key5, _w._matsOfFurniture[key2].Clone());
				}
				if (_n2._matsOfFurniture.ContainsKey(key6))
				{
					_n2._matsOfFurniture[key6] = _w._matsOfFurniture[key2].Clone();
				}
				else
				{
					_n2._matsOfFurniture.Add(key6, _w._matsOfFurniture[key2].Clone());
				}
			}
		}
	}

	/// <summary>
	/// When UpdateRoomByWall returns 1, the index is stepped back so the same slot is visited
	/// again, which suits a room that has dropped out of the list.
	/// </summary>
	public void UpdateRoomByPointReplace()
	{
		if (rooms == null || rooms.Count == 0)
		{
			return;
		}
		for (int i = 0; i < rooms.Count; i++)
		{
			if (rooms[i].UpdateRoomByWall() == 1)
			{
				i--;
			}
		}
	}

	public void RemoveFloorsForShot()
	{
		if (tempFloors == null)
		{
			return;
		}
		for (int i = 0; i < tempFloors.Count; i++)
		{
			UnityEngine.Object.Destroy(tempFloors[i]);
		}
		tempFloors.Clear();
		tempFloors = null;
	}

	/// <summary>
	/// Coroutine that adds a floor mesh under every shown, active room with positive area for the
	/// plan image. Rooms with a closed ceiling are lifted to Height plus 0.1 and painted in the
	/// wall colour; the others sit one unit lower. Custom rooms and room types with
	/// SetupRealMaterialOnPlan use the real floor material, with its texture loaded first; the rest
	/// get a plain colour from the current scheme. With no rooms, the Common floor object is
	/// destroyed instead.
	/// </summary>
	public IEnumerator BuildFloorForPlanShot()
	{
		if (rooms == null || rooms.Count <= 0)
		{
			Debug.Log("rooms is NULL " + rooms);
			UnityEngine.Object.Destroy(GameObject.Find("Common floor"));
			yield break;
		}
		tempFloors = new List<GameObject>();
		int i = 0;
		while (i < rooms.Count)
		{
			Room currRoom = rooms[i];
			if (currRoom.showFloor && currRoom.gameObject.activeSelf && !(currRoom.area <= 0f))
			{
				GameObject currGO = currRoom.GetFloorMeshForPlan();
				currGO.layer = LayerMask.NameToLayer("2DFloor");
				currGO.transform.parent = currRoom.transform;
				currGO.transform.position += (currRoom.closeCeil ? ((Height + 0.1f) * Vector3.up) : (-Vector3.up));
				MatModContainer mmc = currRoom.GetMatWithId("floor");
				if ((currRoom.sType == "custom" || UGlobalParameters.RoomTypeHasOption(currRoom.typeId, "SetupRealMaterialOnPlan")) && mmc != null)
				{
					if (mmc.lot != null)
					{
						yield return mmc.lot.LoadSourceTex(false);
					}
					Material material = (Material)MaterialsManager.GenerateMaterialFromProps(mmc.lot, mmc.mod);
					material.shader = MaterialsManager.VertexLitRotate;
					CUtility.TryAddComponent<MeshRenderer>(currGO).material = material;
				}
				else
				{
					CUtility.TryAddComponent<MeshRenderer>(currGO).material = new Material(MaterialsManager.VertexLitRotate);
					currGO.GetComponent<MeshRenderer>().sharedMaterial.color = PlanSettingsGUI.lastAppliedScheme.GetFloorColor(currRoom.sType);
				}
				if (currRoom.closeCeil)
				{
					currGO.GetComponent<MeshRenderer>().sharedMaterial.color = UGlobalParameters.handler.wallColor;
				}
				tempFloors.Add(currGO);
			}
			int num = i + 1;
			i = num;
		}
	}

	public void ReBuildCommonFloor(bool useOldFineRooms = false)
	{
		ReBuildCommonFloor(null, useOldFineRooms);
	}

	/// <summary>
	/// Runs the rebuild as a coroutine, so the caller gets control back before any room changes.
	/// </summary>
	public void ReBuildCommonFloor(Action onDone, bool useOldFineRooms = false)
	{
		Debug.Log("Rebuild floors s");
		CommonHelper.RunCoroutine(ReBuildCommonFloorIE(onDone, useOldFineRooms));
	}

	/// <summary>
	/// The order matters. Rooms are found and walls recalculated before the room meshes are
	/// rebuilt, and the wall-side lookups that follow cast against room floors on the floor layer.
	/// One frame passes at the start and another after the mesh rebuild. Nested rooms are disabled
	/// after walls are cut; then sizes are combined, objects under the 2D root get
	/// UpdateConnectedObjects, the change event fires, and onDone runs last.
	/// </summary>
	public IEnumerator ReBuildCommonFloorIE(Action onDone = null, bool useOldFineRooms = false)
	{
		yield return null;
		FindAllRooms(useOldFineRooms);
		UndoRedoHelper.RecalculateAllWalls(this);
		Update2DRoomMeshes(Vector3.zero, false);
		yield return null;
		UpdateRoomsForWallParts();
		UpdateRoomsForFurnituresAndSourceLights();
		PlaceOnesWalls();
		CutAllRoomWalls(rooms);
		yield return DisableContainedRooms();
		WallSizesManager.CheckForCombine(myFlat);
		root2DObject.BroadcastMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
		CallOnFloorChange();
		if (onDone != null)
		{
			onDone();
		}
	}

	public void BuildRoomFloors()
	{
		Update2DRoomMeshes(Vector3.zero, true);
	}

	/// <summary>
	/// Chooses between the full wall scan (useOldFineRooms) and the pass that first re-maps
	/// existing rooms.
	/// </summary>
	public void FindAllRooms(bool useOldFineRooms = false)
	{
		if (useOldFineRooms)
		{
			FindAllRooms(null);
		}
		else
		{
			FindAllRooms_NEW();
		}
	}

	/// <summary>
	/// Traces closed loops twice for each wall, with the last FindCloseAreaPoints flag set true and
	/// then false. A loop counts when the call returns 0 with more than two points. A loop matching
	/// an existing room's mask updates that room; otherwise a new room is created, but on the
	/// second trace only when CheckDirection is positive. roomMasks keeps the same new loop from
	/// being created twice in one pass.
	/// </summary>
	public void FindAllRooms(List<int> _ignoredWallsId)
	{
		if (rooms == null)
		{
			rooms = new List<Room>();
		}
		List<string> roomMasks = new List<string>();
		float maxArea = 0f;
		// Existing rooms keyed by their points mask, captured before the scan. When two rooms
		// share a mask, the later one wins.
		Dictionary<string, Room> dictionary = new Dictionary<string, Room>();
		foreach (Room room3 in rooms)
		{
			if (dictionary.ContainsKey(room3.roomPointsMask))
			{
				dictionary[room3.roomPointsMask] = room3;
			}
			else
			{
				dictionary.Add(room3.roomPointsMask, room3);
			}
		}
		List<Room> foundRooms = new List<Room>();
		// A list passed in replaces the ignored ids. Otherwise the stored list is created or
		// emptied.
		if (_ignoredWallsId != null)
		{
			ignoredWallsId = _ignoredWallsId;
		}
		else if (ignoredWallsId == null)
		{
			ignoredWallsId = new List<int>();
		}
		else
		{
			ignoredWallsId.Clear();
		}
		for (int i = 0; i < walls.Count; i++)
		{
			List<SimplePoint> areaPoints = new List<SimplePoint>();
			int closeAreaResult = FUtilities.FindCloseAreaPoints(walls[i], areaPoints, ignoredWallsId, true);
			if (areaPoints.Count > 2 && closeAreaResult == 0)
			{
				string sMaskByPoints = Room.GetSMaskByPoints(areaPoints);
				Room room = TryUpdateRoom(sMaskByPoints, areaPoints);
				if (room == null)
				{
					if (roomMasks.Contains(sMaskByPoints))
					{
						continue;
					}
					room = Room.CreateRoom(areaPoints, walls[i], 0, this);
					roomMasks.Add(room.roomSMask);
					maxArea = Mathf.Max(maxArea, room.area);
					rooms.Add(room);
				}
				else if (string.IsNullOrEmpty(room.sType))
				{
					room.sType = "living room";
					room.typeId = UGlobalParameters.DefaultRoomTypeId;
				}
				if (room != null && !foundRooms.Contains(room))
				{
					foundRooms.Add(room);
					room.RecalcArea();
				}
			}
			areaPoints = new List<SimplePoint>();
			closeAreaResult = FUtilities.FindCloseAreaPoints(walls[i], areaPoints, ignoredWallsId, false);
			if (areaPoints.Count <= 2 || closeAreaResult != 0)
			{
				continue;
			}
			int direction = CheckDirection(areaPoints);
			string sMaskByPoints2 = Room.GetSMaskByPoints(areaPoints);
			Room room2 = TryUpdateRoom(sMaskByPoints2, areaPoints);
			if (room2 == null && direction > 0)
			{
				if (roomMasks.Contains(sMaskByPoints2))
				{
					Debug.Log("KOSYK");
					continue;
				}
				room2 = Room.CreateRoom(areaPoints, walls[i], 0, this);
				roomMasks.Add(room2.roomSMask);
				maxArea = Mathf.Max(maxArea, room2.area);
				rooms.Add(room2);
			}
			if (room2 != null && !foundRooms.Contains(room2))
			{
				foundRooms.Add(room2);
				room2.RecalcArea();
			}
		}
		// Settings are inherited and unmatched rooms removed only when the number of found rooms
		// differs from the number listed.
		if (foundRooms.Count != rooms.Count)
		{
			CopyOldRoomParamsToHeirNewRooms(dictionary, foundRooms);
			ClearRooms(foundRooms, rooms);
		}
		foundRooms.Dispose();
		roomMasks.Dispose();
		GetParentForDrawingObjects().BroadcastMessage("UpdateFloor", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// First re-traces each existing room from one of its walls. Then it scans all walls for loops
	/// that are still new, and finally it destroys rooms whose mask matches none of the found
	/// rooms.
	/// </summary>
	public void FindAllRooms_NEW()
	{
		if (rooms == null)
		{
			rooms = new List<Room>();
		}
		Dictionary<string, Room> dictionary = new Dictionary<string, Room>();
		foreach (Room room2 in rooms)
		{
			if (dictionary.ContainsKey(room2.roomPointsMask))
			{
				dictionary[room2.roomPointsMask] = room2;
			}
			else
			{
				dictionary.Add(room2.roomPointsMask, room2);
			}
		}
		if (ignoredWallsId == null)
		{
			ignoredWallsId = new List<int>();
		}
		else
		{
			ignoredWallsId.Clear();
		}
		// Groups existing rooms by the mask of their re-traced loop. The loop points are kept with
		// the first room seen for each mask.
		Dictionary<string, KeyValuePair<List<SimplePoint>, List<Room>>> dictionary2 = new Dictionary<string, KeyValuePair<List<SimplePoint>, List<Room>>>();
		foreach (Room room3 in rooms)
		{
			var (canUpdate, roomSMask, areaPoints) = CheckRoomForUpdate(room3, ignoredWallsId);
			if (!canUpdate)
			{
				continue;
			}
			if (dictionary2.ContainsKey(roomSMask))
			{
				dictionary2[roomSMask].Value.Add(room3);
				continue;
			}
			dictionary2.Add(roomSMask, new KeyValuePair<List<SimplePoint>, List<Room>>(areaPoints, new List<Room> { room3 }));
		}
		List<Room> foundRooms = new List<Room>();
		foreach (KeyValuePair<string, KeyValuePair<List<SimplePoint>, List<Room>>> item in dictionary2)
		{
			// When several rooms now share one loop, the largest by area takes the new points and
			// mask. The others are not added to foundRooms.
			if (item.Value.Value.Count > 1)
			{
				item.Value.Value.Sort((Room a, Room b) => b.area.CompareTo(a.area));
			}
			UpdateRoomByNewPoints(item.Value.Value[0], item.Value.Key, item.Key);
			foundRooms.Add(item.Value.Value[0]);
		}
		List<string> roomSMasks = new List<string>();
		for (int i = 0; i < walls.Count; i++)
		{
			TryAddNewRoomByParams(roomSMasks, foundRooms, walls[i]);
		}
		ClearRooms(foundRooms, rooms);
		foundRooms.Dispose();
		roomSMasks.Dispose();
		GetParentForDrawingObjects().BroadcastMessage("UpdateFloor", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Scans one wall as the old FindAllRooms loop does. The first trace may match or create a
	/// room, the second creates one only when CheckDirection is positive, and roomSMasks prevents
	/// duplicates within the pass.
	/// </summary>
	private void TryAddNewRoomByParams(List<string> roomSMasks, List<Room> newandUpdatedRooms, UFWallsPlan wall)
	{
		List<SimplePoint> areaPoints = new List<SimplePoint>();
		int closeAreaResult = FUtilities.FindCloseAreaPoints(wall, areaPoints, ignoredWallsId, true);
		if (areaPoints.Count > 2 && closeAreaResult == 0)
		{
			string sMaskByPoints = Room.GetSMaskByPoints(areaPoints);
			Room room = TryUpdateRoom(sMaskByPoints, areaPoints);
			if (room == null)
			{
				if (roomSMasks.Contains(sMaskByPoints))
				{
					return;
				}
				room = Room.CreateRoom(areaPoints, wall, 0, this);
				roomSMasks.Add(room.roomSMask);
				rooms.Add(room);
			}
			else if (string.IsNullOrEmpty(room.sType))
			{
				room.sType = "living room";
				room.typeId = UGlobalParameters.DefaultRoomTypeId;
			}
			if (room != null && !newandUpdatedRooms.Contains(room))
			{
				newandUpdatedRooms.Add(room);
				room.RecalcArea();
			}
		}
		areaPoints = new List<SimplePoint>();
		closeAreaResult = FUtilities.FindCloseAreaPoints(wall, areaPoints, ignoredWallsId, false);
		if (areaPoints.Count <= 2 || closeAreaResult != 0)
		{
			return;
		}
		int direction = CheckDirection(areaPoints);
		string sMaskByPoints2 = Room.GetSMaskByPoints(areaPoints);
		Room room2 = TryUpdateRoom(sMaskByPoints2, areaPoints);
		if (room2 == null && direction > 0)
		{
			if (roomSMasks.Contains(sMaskByPoints2))
			{
				Debug.Log("KOSYK");
				return;
			}
			room2 = Room.CreateRoom(areaPoints, wall, 0, this);
			roomSMasks.Add(room2.roomSMask);
			rooms.Add(room2);
		}
		if (room2 != null && !newandUpdatedRooms.Contains(room2))
		{
			newandUpdatedRooms.Add(room2);
			room2.RecalcArea();
		}
	}

	private void UpdateRoomByNewPoints(Room room, List<SimplePoint> points, string roomSMask)
	{
		room.points = points;
		room.roomSMask = roomSMask;
	}

	/// <summary>
	/// Finds a wall shared by two consecutive room points and traces the loop from it, with the
	/// flag telling whether that point is the wall's start. An update is allowed only for a closed
	/// trace of more than two points with a positive CheckDirection result; its mask and points are
	/// then returned. Throws for a null room.
	/// </summary>
	private (bool canUpdate, string roomSMask, List<SimplePoint> points) CheckRoomForUpdate(Room room, List<int> ignoredWallsId)
	{
		if (room == null)
		{
			throw new ArgumentNullException("room");
		}
		Debug.Log($"FARN, CheckRoomForUpdate: room: [{room.id}]{room.Caption}");
		var (uFWallsPlan, simplePoint) = GetExistsWallForUpdate(room);
		Debug.Log($"FARN, CheckRoomForUpdate: wall: {uFWallsPlan?.id}, sp: {simplePoint?.id}");
		if (uFWallsPlan == null || simplePoint == null)
		{
			return (canUpdate: false, roomSMask: null, points: null);
		}
		List<SimplePoint> areaPoints = new List<SimplePoint>();
		int closeAreaResult = FUtilities.FindCloseAreaPoints(uFWallsPlan, areaPoints, ignoredWallsId, uFWallsPlan.pointStart == simplePoint);
		Debug.Log($"FARN, CheckRoomForUpdate: fcaRes: {closeAreaResult}, points: {areaPoints?.Count} count");
		if (areaPoints.Count > 2 && closeAreaResult == 0)
		{
			int direction = CheckDirection(areaPoints);
			Debug.Log($"FARN, CheckRoomForUpdate: dirRes: {direction}");
			if (direction > 0)
			{
				string sMaskByPoints = Room.GetSMaskByPoints(areaPoints);
				Debug.Log("FARN, CheckRoomForUpdate: TRUE newRoomSMask: " + sMaskByPoints);
				return (canUpdate: true, roomSMask: sMaskByPoints, points: areaPoints);
			}
		}
		Debug.Log("FARN, CheckRoomForUpdate: FALSE");
		return (canUpdate: false, roomSMask: null, points: null);
	}

	/// <summary>
	/// Walks consecutive point pairs, wrapping from the last point to the first, and returns the
	/// first shared wall together with the first point of that pair. Both parts are null when the
	/// room has fewer than three points or no pair shares a wall.
	/// </summary>
	private (UFWallsPlan wall, SimplePoint point) GetExistsWallForUpdate(Room room)
	{
		if (room.points != null && room.points.Count > 2)
		{
			for (int i = 0; i < room.points.Count; i++)
			{
				UFWallsPlan commonWall = room.points[i].GetCommonWall(room.points[TriangulatorD.GetCircleIndex(i + 1, room.points.Count)]);
				if (!(commonWall == null))
				{
					return (wall: commonWall, point: room.points[i]);
				}
			}
		}
		return (wall: null, point: null);
	}

	/// <summary>
	/// Adds up the sign of the cross product's y component at each corner of the closed loop, so a
	/// loop turning one way gives a positive total and the other way a negative one. For x,z
	/// corners (0,0), (1,0), (1,1), (0,1), each corner gives -1 and the result is -4; the reverse
	/// order gives 4. Straight corners add 0, and corners with a missing point or transform are
	/// skipped.
	/// </summary>
	public static int CheckDirection(List<SimplePoint> pts)
	{
		int turnSignSum = 0;
		for (int i = 0; i < pts.Count; i++)
		{
			SimplePoint simplePoint = pts[CUtility.CircleIndex(pts, i - 1)];
			SimplePoint simplePoint2 = pts[i];
			SimplePoint simplePoint3 = pts[CUtility.CircleIndex(pts, i + 1)];
			if (!(simplePoint == null) && !(simplePoint.thisTransform == null) && !(simplePoint2 == null) && !(simplePoint2.thisTransform == null) && !(simplePoint3 == null) && !(simplePoint3.thisTransform == null))
			{
				Vector3 position = simplePoint.thisTransform.position;
				Vector3 position2 = simplePoint2.thisTransform.position;
				Vector3 position3 = simplePoint3.thisTransform.position;
				Vector3 from = position2 - position;
				Vector3 to = position3 - position2;
				float y = Vector3.Cross(from, to).y;
				turnSignSum += Math.Sign(y);
			}
		}
		return turnSignSum;
	}

	/// <summary>
	/// Coroutine that waits three frames, sorts rooms largest first and reactivates them all. Each
	/// room except the smallest is then tested wall by wall, just off both faces of the wall's
	/// middle at half the wall width plus 0.0055. A room is deactivated when a cast there hits more
	/// than one room, including itself, and every room hit holds that wall.
	/// </summary>
	public IEnumerator DisableContainedRooms()
	{
		yield return null;
		yield return null;
		yield return null;
		rooms.Sort((Room a, Room b) => b.area.CompareTo(a.area));
		for (int i = 0; i < rooms.Count; i++)
		{
			if (rooms[i] != null && rooms[i].gameObject != null)
			{
				rooms[i].gameObject.SetActive(true);
			}
			if (rooms[i].ceilGOF != null)
			{
				rooms[i].ceilGOF.SetActive(true);
			}
		}
		for (int j = 0; j < rooms.Count - 1; j++)
		{
			Room room = rooms[j];
			if (room == null || room.walls == null)
			{
				continue;
			}
			bool isBadRoom = false;
			for (int k = 0; k < room.walls.Count; k++)
			{
				UFWallsPlan uFWallsPlan = room.walls[k];
				if (uFWallsPlan == null)
				{
					continue;
				}
				float d = uFWallsPlan.width * 0.5f + 0.0055f;
				Vector3 wallMiddle = uFWallsPlan.GetPosition(0.5f) + uFWallsPlan.myFloor.root2DObject.transform.position;
				Vector3 normalOffset = uFWallsPlan.GetNormal(0.5f) * d;
				isBadRoom = CheckIfBadRoom(wallMiddle + normalOffset, room.id, uFWallsPlan.id);
				if (!isBadRoom)
				{
					isBadRoom = CheckIfBadRoom(wallMiddle - normalOffset, room.id, uFWallsPlan.id);
				}
				if (isBadRoom)
				{
					break;
				}
			}
			if (isBadRoom)
			{
				room.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// True only when at least two rooms lie under p, one of them is roomId, and all of them
	/// contain wallId. The cast is filtered by this floor's id.
	/// </summary>
	private bool CheckIfBadRoom(Vector3 p, int roomId, int wallId)
	{
		List<Room> roomsBySphereCast = GetRoomsBySphereCast(p, id, 0.01f);
		if (roomsBySphereCast != null && roomsBySphereCast.Count > 1)
		{
			bool containsRoom = false;
			bool allHaveWall = true;
			for (int i = 0; i < roomsBySphereCast.Count; i++)
			{
				if (roomsBySphereCast[i].id == roomId)
				{
					containsRoom = true;
				}
				if (!roomsBySphereCast[i].HasWall(wallId))
				{
					allHaveWall = false;
				}
			}
			return allHaveWall && containsRoom;
		}
		return false;
	}

	/// <summary>
	/// Clears both room slots of every wall, then fills them from the outlines of active rooms.
	/// IsRightPointsDirection, together with whether an edge starts at the wall's start point,
	/// decides whether the room goes into part 1 or part 2.
	/// </summary>
	public void UpdateRoomsForWallParts()
	{
		if (walls != null)
		{
			for (int i = 0; i < walls.Count; i++)
			{
				walls[i].roomForPart1 = null;
				walls[i].roomForPart2 = null;
			}
		}
		foreach (Room room in rooms)
		{
			if (!room.gameObject.activeSelf)
			{
				continue;
			}
			bool isRightDirection = IsRightPointsDirection(room.points);
			for (int j = 0; j < room.points.Count; j++)
			{
				SimplePoint simplePoint = room.points[j];
				SimplePoint simplePoint2 = room.points[TriangulatorD.GetCircleIndex(j + 1, room.points.Count)];
				UFWallsPlan commonWall = simplePoint.GetCommonWall(simplePoint2);
				if (commonWall == null)
				{
					continue;
				}
				if (isRightDirection)
				{
					if (simplePoint == commonWall.pointStart)
					{
						commonWall.roomForPart2 = room;
					}
					else
					{
						commonWall.roomForPart1 = room;
					}
				}
				else if (simplePoint == commonWall.pointStart)
				{
					commonWall.roomForPart1 = room;
				}
				else
				{
					commonWall.roomForPart2 = room;
				}
			}
		}
		if (walls == null)
		{
			return;
		}
		List<Room> list = new List<Room>();
		// Walls still missing a side are cast from their mesh centre, half the width plus 0.011
		// along the normal for part 1 and against it for part 2, taking the smallest room hit.
		// Walls with neither side found are cast at both end points, and the first hit fills both
		// slots.
		for (int k = 0; k < walls.Count; k++)
		{
			if (walls[k] == null || (walls[k].roomForPart1 != null && walls[k].roomForPart2 != null))
			{
				continue;
			}
			Vector3 wallCenter = walls[k].GetCenterMeshPoint() + walls[k].myFloor.root2DObject.transform.position;
			Vector3 normal = walls[k].GetNormal(0.5f);
			float d = 0.01f;
			Vector3 normalOffset = (walls[k].width * 0.5f + d + 0.001f) * normal;
			Room room2 = null;
			if (walls[k].roomForPart1 == null)
			{
				room2 = GetSmallesRoomBySphereCast(wallCenter + normalOffset, walls[k].myFloor.id, d);
				if (room2 != null)
				{
					walls[k].roomForPart1 = room2;
					room2.AddWallIn(walls[k]);
					FUtilities.AddIfNotContains(list, room2);
				}
			}
			if (walls[k].roomForPart2 == null)
			{
				room2 = GetSmallesRoomBySphereCast(wallCenter - normalOffset, walls[k].myFloor.id, d);
				if (room2 != null)
				{
					walls[k].roomForPart2 = room2;
					room2.AddWallIn(walls[k]);
					FUtilities.AddIfNotContains(list, room2);
				}
			}
			if (!(walls[k].roomForPart1 != null) && !(walls[k].roomForPart2 != null))
			{
				Vector3[] array = new Vector3[2]
				{
					walls[k].pointStart.Position + walls[k].myFloor.root2DObject.transform.position,
					walls[k].pointEnd.Position + walls[k].myFloor.root2DObject.transform.position
				};
				for (int l = 0; l < array.Length; l++)
				{
					room2 = GetSmallesRoomBySphereCast(array[l], walls[k].myFloor.id, 0.01f);
					if (!(room2 != null))
					{
						continue;
					}
					if (walls[k].roomForPart1 == null)
					{
						walls[k].roomForPart1 = room2;
						room2.AddWallIn(walls[k]);
						FUtilities.AddIfNotContains(list, room2);
					}
					if (walls[k].roomForPart2 == null)
					{
						walls[k].roomForPart2 = room2;
						room2.AddWallIn(walls[k]);
						FUtilities.AddIfNotContains(list, room2);
					}
				}
			}
		}
	}

	/// <summary>
	/// Casts a sphere of the given radius from one unit above the point straight down for 1.1 units
	/// against the floor layer. It returns the room of the first hit if that room belongs to the
	/// given floor.
	/// </summary>
	public Room GetRoomBySphereCast(Vector3 castPoint, int myFloorId, float radius = 0.01f)
	{
		RaycastHit hitInfo;
		if (Physics.SphereCast(castPoint + Vector3.up, radius, -Vector3.up, out hitInfo, 1.1f, 1 << LayerMask.NameToLayer("floor")))
		{
			Room room = CUtility.GetPOPObject(hitInfo.collider.gameObject) as Room;
			if (room != null && room.myFloor.id == myFloorId)
			{
				return room;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the room with the smallest area among those under the point, so a room nested inside
	/// a larger one wins.
	/// </summary>
	private Room GetSmallesRoomBySphereCast(Vector3 castPoint, int myFloorId, float radius = 0.01f)
	{
		List<Room> roomsBySphereCast = GetRoomsBySphereCast(castPoint, myFloorId, radius);
		if (roomsBySphereCast == null || roomsBySphereCast.Count <= 0)
		{
			return null;
		}
		roomsBySphereCast.Sort((Room a, Room b) => a.area.CompareTo(b.area));
		return roomsBySphereCast[0];
	}

	/// <summary>
	/// Returns null, not an empty list, when nothing on this floor is hit. Each room appears once
	/// even if several of its colliders are hit.
	/// </summary>
	public List<Room> GetRoomsBySphereCast(Vector3 castPoint, int myFloorId, float radius = 0.01f)
	{
		List<Room> rooms = null;
		RaycastHit[] hits = Physics.SphereCastAll(castPoint + Vector3.up, radius, -Vector3.up, 1.1f, 1 << LayerMask.NameToLayer("floor"));
		if (hits != null && hits.Length != 0)
		{
			for (int i = 0; i < hits.Length; i++)
			{
				Room room = CUtility.GetPOPObject(hits[i].collider.gameObject) as Room;
				if (room != null && room.myFloor.id == myFloorId)
				{
					if (rooms == null)
					{
						rooms = new List<Room>(0);
					}
					FUtilities.AddIfNotContains(rooms, room);
				}
			}
		}
		return rooms;
	}

	/// <summary>
	/// Adds up the sign of the cross product's y at each corner, skipping corners where the two
	/// normalized edges are parallel. A positive total means one winding and a negative total the
	/// other; a tie falls back to IsRightPointDirNew. Every point must have a transform, since none
	/// is checked here.
	/// </summary>
	public static bool IsRightPointsDirection(List<SimplePoint> points)
	{
		float turnSignSum = 0f;
		for (int i = 0; i < points.Count; i++)
		{
			Vector3 position = points[TriangulatorD.GetCircleIndex(i - 1, points.Count)].thisTransform.position;
			Vector3 position2 = points[i].thisTransform.position;
			Vector3 position3 = points[TriangulatorD.GetCircleIndex(i + 1, points.Count)].thisTransform.position;
			Vector3 inDir = Vector3.Normalize(position2 - position);
			Vector3 outDir = Vector3.Normalize(position3 - position2);
			if (Math.Abs(Vector3.Dot(inDir, outDir)) < 1f)
			{
				float crossY = Vector3.Cross(inDir.normalized, outDir.normalized).y;
				turnSignSum += Mathf.Sign(crossY);
			}
		}
		if (turnSignSum == 0f)
		{
			return IsRightPointDirNew(points);
		}
		return turnSignSum > 0f;
	}

	/// <summary>
	/// Adds up the angles between rays from the first point to each following pair of points and
	/// reports whether the sum is positive.
	/// </summary>
	private static bool IsRightPointDirNew(List<SimplePoint> points)
	{
		float f = 0f;
		Vector3 position = points[0].thisTransform.position;
		for (int i = 1; i < points.Count - 1; i++)
		{
			Vector3 from = points[i].thisTransform.position - position;
			Vector3 to = points[i + 1].thisTransform.position - position;
			f += Vector3.Angle(from, to);
		}
		return (int)Mathf.Sign(f) > 0;
	}

	public void UpdateRoomsForFurnituresAndSourceLights()
	{
		if (furnitures != null)
		{
			for (int i = 0; i < furnitures.Count; i++)
			{
				furnitures[i].UpdateMyRoom();
			}
		}
		if (lightSources != null)
		{
			for (int j = 0; j < lightSources.Count; j++)
			{
				lightSources[j].UpdateMyRoom();
			}
		}
	}

	public void UpdateChangedRooms(bool onlyMove, UFWallsPlan changedWall)
	{
		List<int> pointsIds = GetPointsIds(changedWall);
		UpdateChangedRooms(onlyMove, pointsIds);
	}

	public void UpdateChangedRooms(bool onlyMove, SimplePoint changedpoint)
	{
		List<int> pointsIds = GetPointsIds(changedpoint);
		UpdateChangedRooms(onlyMove, pointsIds);
	}

	/// <summary>
	/// The point ids and onlyMove are not used. Like the other UpdateChangedRooms and TryAddNewRoom
	/// overloads, this starts a full asynchronous rebuild.
	/// </summary>
	public void UpdateChangedRooms(bool onlyMove, List<int> pointsIds)
	{
		ReBuildCommonFloor();
	}

	public void UpdateChangedRooms(UFWallsPlan oldWall, UFWallsPlan newWall1, UFWallsPlan newWall2, SimplePoint newPoint)
	{
		ReBuildCommonFloor();
	}

	public void UpdateChangedRooms(SimplePoint point, bool isRemoved)
	{
		ReBuildCommonFloor();
	}

	public void TryAddNewRoom(UFWallsPlan wall)
	{
		ReBuildCommonFloor();
	}

	public void TryAddNewRoomByChangeWall(SimplePoint p1, SimplePoint p2)
	{
		TryAddNewRoomByChangeWall(p1, p2, null);
	}

	public void TryAddNewRoomByChangeWall(SimplePoint p1, SimplePoint p2, UFWallsPlan wall)
	{
		ReBuildCommonFloor();
	}

	public void TryAddNewRoomByCreateNewWall(UFWallsPlan wall)
	{
		TryAddNewRoomByChangeWall(wall.pointStart, wall.pointEnd, wall);
	}

	private List<int> GetPointsIds(UFWallsPlan wall)
	{
		return new List<int> { wall.pointStart.id, wall.pointEnd.id };
	}

	private List<int> GetPointsIds(SimplePoint point)
	{
		return new List<int> { point.id };
	}

	/// <summary>
	/// Rebuilds a stored room from its point ids, skipping ids with no matching point. It needs at
	/// least two points whose first two share a wall; otherwise it logs a warning and returns null.
	/// An id of 0, or one already taken by a listed room, is replaced with a fresh POPObject id,
	/// which is written back into fsRoom.
	/// </summary>
	public Room AddRoom(FSRoom fsRoom)
	{
		List<int> pointsIds = fsRoom.pointsIds;
		List<SimplePoint> list = new List<SimplePoint>();
		for (int i = 0; i < pointsIds.Count; i++)
		{
			SimplePoint point = GetPoint(pointsIds[i]);
			if (!(point == null))
			{
				list.Add(point);
			}
		}
		if (list.Count <= 1)
		{
			Debug.LogWarning("rPoints.Count: " + list.Count);
			return null;
		}
		UFWallsPlan uFWallsPlan = list[0].GetCommonWall(list[1]);
		if (uFWallsPlan == null)
		{
			Debug.LogWarning("sWall: is NULL");
			return null;
		}
		if (fsRoom.id == 0)
		{
			fsRoom.id = POPObject.AllocateId;
		}
		else if (rooms != null)
		{
			for (int j = 0; j < rooms.Count; j++)
			{
				if (fsRoom.id == rooms[j].id)
				{
					fsRoom.id = POPObject.AllocateId;
				}
			}
		}
		Room room = Room.CreateRoom(list, uFWallsPlan, fsRoom.id, this);
		if (rooms == null)
		{
			rooms = new List<Room>();
		}
		rooms.Add(room);
		return room;
	}

	/// <summary>
	/// Gives the new point list to the first room with this mask, so that room keeps its settings
	/// across a re-trace. Returns null when no room matches.
	/// </summary>
	public Room TryUpdateRoom(string roomSMask, List<SimplePoint> points)
	{
		for (int i = 0; i < rooms.Count; i++)
		{
			if (rooms[i].roomSMask == roomSMask)
			{
				rooms[i].points = points;
				return rooms[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Skips inactive rooms. With standard shaders only the reflection probes are refreshed;
	/// otherwise the cube map and the reflection are.
	/// </summary>
	public void UpdateRoomsReflect()
	{
		if (rooms == null || rooms.Count <= 0)
		{
			return;
		}
		for (int i = 0; i < rooms.Count; i++)
		{
			if (rooms[i].gameObject.activeSelf)
			{
				if (MaterialsManager.StandardShadersUsed)
				{
					rooms[i].UpdateReflectionProbes();
					continue;
				}
				rooms[i].UpdateCubeMap();
				rooms[i].UpdateReflect(false);
			}
		}
	}

	/// <summary>
	/// Walks the original list in place. A room whose mask matches a found room keeps its slot and
	/// the index moves on. An unmatched room has its instance and GameObject destroyed and is
	/// removed, so the same index is read again.
	/// </summary>
	public void ClearRooms(List<Room> newFoundRooms, List<Room> orignRooms)
	{
		bool done = false;
		int roomIndex = 0;
		while (!done && roomIndex < orignRooms.Count)
		{
			bool found = false;
			for (int i = 0; i < newFoundRooms.Count; i++)
			{
				if (!(newFoundRooms[i].roomSMask == orignRooms[roomIndex].roomSMask))
				{
					continue;
				}
				roomIndex++;
				found = true;
				break;
			}
			if (!found)
			{
				if (orignRooms[roomIndex].instanceGO != null)
				{
					UnityEngine.Object.Destroy(orignRooms[roomIndex].instanceGO);
				}
				UnityEngine.Object.Destroy(orignRooms[roomIndex].gameObject);
				orignRooms.RemoveAt(roomIndex);
			}
		}
	}

	/// <summary>
	/// For each new room, collects old rooms with a different id whose mask contains any edge of
	/// the new room as an ordered pair of point ids. Materials and parameters are then copied from
	/// the one with the largest real area.
	/// </summary>
	private void CopyOldRoomParamsToHeirNewRooms(Dictionary<string, Room> oldRoomsPairs, List<Room> newRooms)
	{
		foreach (Room newRoom in newRooms)
		{
			List<Room> list = new List<Room>();
			foreach (KeyValuePair<string, Room> oldRoomsPair in oldRoomsPairs)
			{
				if (newRoom.id == oldRoomsPair.Value.id)
				{
					continue;
				}
				for (int i = 0; i < newRoom.points.Count; i++)
				{
					if (RoomMaskContains(oldRoomsPair.Key, newRoom.points[i].id, newRoom.points[CUtility.CircleIndex(newRoom.points, i + 1)].id))
					{
						list.Add(oldRoomsPair.Value);
						break;
					}
				}
			}
			if (list.Count > 0)
			{
				list.Sort((Room a, Room b) => b.realArea.CompareTo(a.realArea));
				CopyParams(newRoom, list[0]);
			}
		}
	}

	/// <summary>
	/// Doubling the mask lets the edge from the last id back to the first be found: for a mask like
	/// 3_7_9 the search text is 3_7_9_3_7_9, which contains 9_3. The check is a plain substring
	/// test.
	/// </summary>
	private bool RoomMaskContains(string roomMask, int id1, int id2)
	{
		return (roomMask + "_" + roomMask).Contains($"{id1}_{id2}");
	}

	private void CopyParams(Room r, Room from)
	{
		DevDebug.Log($"copy from {from.id} to {r.id}");
		r.GetMatsOfOldRoom(from);
		r.GetParamsOfRoom(from);
	}

	public void Update2DRoomMeshes(SimplePoint point, Vector3 offset)
	{
		if (!(point == null))
		{
			Update2DRoomMeshes(point.MyRooms, offset);
		}
	}

	/// <summary>
	/// Marks every room touching either end of the wall as dirty, each room once, and refreshes
	/// only those rooms.
	/// </summary>
	public void Update2DRoomMeshes(UFWallsPlan wall, Vector3 offset)
	{
		if (wall == null || wall.pointEnd == null || wall.pointStart == null)
		{
			return;
		}
		List<Room> list = new List<Room>();
		list.AddRange(wall.pointStart.MyRooms);
		List<Room> myRooms = wall.pointEnd.MyRooms;
		for (int i = 0; i < myRooms.Count; i++)
		{
			FUtilities.AddIfNotContains(list, myRooms[i]);
		}
		for (int j = 0; j < list.Count; j++)
		{
			list[j].SetDitry();
		}
		UpdateDirty2DRooms();
	}

	public void Update2DRoomMeshes(Vector3 offset, bool cutAllWalls = true)
	{
		Update2DRoomMeshes(rooms, offset, cutAllWalls);
	}

	/// <summary>
	/// Resets walckerFarClipping and raises it to the largest room bounds diagonal, so it ends up
	/// as the size of the biggest room rebuilt in this call.
	/// </summary>
	public void Update2DRoomMeshes(List<Room> _rooms, Vector3 offset, bool cutAllWalls = true)
	{
		GraphicSetting.walckerFarClipping = 0f;
		for (int i = 0; i < _rooms.Count; i++)
		{
			_rooms[i].Update2DMesh(offset, cutAllWalls);
			GraphicSetting.walckerFarClipping = Mathf.Max(_rooms[i].boundsSizeRoom.magnitude, GraphicSetting.walckerFarClipping);
		}
	}

	/// <summary>
	/// Rebuilds only the dirty rooms, then recomputes wall sides for all walls and cuts walls for
	/// those rooms. Window and door data are recalculated on every wall, and finally the areas are
	/// updated and the dirty flags cleared.
	/// </summary>
	public void UpdateDirty2DRooms()
	{
		if (rooms == null)
		{
			return;
		}
		List<Room> list = new List<Room>();
		for (int i = 0; i < rooms.Count; i++)
		{
			if (rooms[i].Dirty)
			{
				list.Add(rooms[i]);
			}
		}
		Update2DRoomMeshes(list, Vector3.zero, false);
		UpdateRoomsForWallParts();
		CutAllRoomWalls(list);
		if (walls != null)
		{
			for (int j = 0; j < walls.Count; j++)
			{
				walls[j].CalculateVertsWinDoors();
			}
		}
		for (int k = 0; k < list.Count; k++)
		{
			list[k].UpdateAreas();
			list[k].DropDirty();
		}
	}

	private void CutAllRoomWalls(List<Room> _rooms)
	{
		for (int i = 0; i < _rooms.Count; i++)
		{
			_rooms[i].CutAllInWallsFrom();
		}
	}

	/// <summary>
	/// Works like Update2DRoomMeshes with cutting on, but the clip distance never goes below 20 and
	/// is set one frame after the meshes.
	/// </summary>
	public IEnumerator BuildRooms(Vector3 offset)
	{
		float maxLenRoom = 20f;
		for (int i = 0; i < rooms.Count; i++)
		{
			rooms[i].Update2DMesh(offset, true);
			float magnitude = rooms[i].boundsSizeRoom.magnitude;
			if (magnitude > maxLenRoom)
			{
				maxLenRoom = magnitude;
			}
		}
		yield return null;
		GraphicSetting.walckerFarClipping = maxLenRoom;
	}

	public FSWallsPlans GetWallsPlansFor(int pobjId)
	{
		if (wallsPlans == null)
		{
			return null;
		}
		foreach (FSWallsPlans wallsPlan in wallsPlans)
		{
			if (wallsPlan.forPobjId == pobjId)
			{
				return wallsPlan;
			}
		}
		return null;
	}

	/// <summary>
	/// Replaces the entry with the same forPobjId or appends a new one. If the list is filled only
	/// through here, it holds at most one entry per id.
	/// </summary>
	public void SetWallsPlans(FSWallsPlans wp)
	{
		if (wallsPlans == null)
		{
			wallsPlans = new List<FSWallsPlans>();
		}
		for (int i = 0; i < wallsPlans.Count; i++)
		{
			if (wallsPlans[i].forPobjId == wp.forPobjId)
			{
				wallsPlans[i] = wp;
				return;
			}
		}
		wallsPlans.Add(wp);
	}

	/// <summary>
	/// Sets IsDirty after the listeners have run. Nothing in this class clears it.
	/// </summary>
	public void CallOnFloorChange()
	{
		DevDebug.Log("Call OnFloorChange");
		OnFloorChange?.Invoke();
		IsDirty = true;
	}

	public bool IsDirty { get; private set; }

	/// <summary>
	/// Returns 0 when the floor has no flat, the same value a first floor gets.
	/// </summary>
	public int IndexInMyFlatFloors
	{
		get
		{
			if (myFlat == null)
			{
				return 0;
			}
			return myFlat.IndexOfFloor(this);
		}
	}

	/// <summary>
	/// Without a flat, or when the flat has no first or last floor, this floor counts as both first
	/// and last.
	/// </summary>
	public bool IsFirstFloor
	{
		get
		{
			if (myFlat == null || myFlat.FirstFloor == null)
			{
				return true;
			}
			return myFlat.FirstFloor.id == id;
		}
	}

	public bool IsLastFloor
	{
		get
		{
			if (myFlat == null || myFlat.LastFloor == null)
			{
				return true;
			}
			return myFlat.LastFloor.id == id;
		}
	}

	public int StartCamId
	{
		get
		{
			return GetOption("startcamid", 0);
		}
		set
		{
			SetOption("startcamid", value);
		}
	}

	/// <summary>
	/// Top of the floor content: the larger of height and each furniture top plus 0.1. With height
	/// 2.8 and a piece at local y 2.5 with size y 0.4, the result is 3.0. Assignments are ignored.
	/// </summary>
	public float HeightBounds2d
	{
		get
		{
			float maxHeight = height;
			if (furnitures != null)
			{
				for (int i = 0; i < furnitures.Count; i++)
				{
					maxHeight = Mathf.Max(furnitures[i].transform.localPosition.y + furnitures[i].Size.y + 0.1f, maxHeight);
				}
			}
			return maxHeight;
		}
		set
		{
		}
	}

	public GameObject Door2DRoot
	{
		get
		{
			if (door2DRoot == null)
			{
				door2DRoot = new GameObject("2DDoors");
				PlaceObjectUnderRoot(door2DRoot);
				door2DRoot.transform.localPosition = Vector3.zero;
			}
			return door2DRoot;
		}
	}

	/// <summary>
	/// Builds a new list of every window and door on each access.
	/// </summary>
	public List<UFHole> holes
	{
		get
		{
			List<UFHole> list = new List<UFHole>();
			if (walls == null)
			{
				return list;
			}
			for (int i = 0; i < walls.Count; i++)
			{
				for (int j = 0; j < walls[i].Windows.Count; j++)
				{
					list.Add(walls[i].Windows[j]);
				}
				for (int k = 0; k < walls[i].Doors.Count; k++)
				{
					list.Add(walls[i].Doors[k]);
				}
			}
			return list;
		}
	}

	public void InitURState()
	{
		urConstructChange = new URFloorConstructChange(this);
	}

	/// <summary>
	/// Refreshes the snapshot's new state and pushes it into UndoRedo only when it reports changes.
	/// The same object is inserted on every call that finds changes.
	/// </summary>
	public void CheckAddUR()
	{
		if (urConstructChange == null)
		{
			return;
		}
		urConstructChange.UpdateNewState();
		if (urConstructChange.HasChanges())
		{
			UndoRedo.InsertIntoUndoRedo(urConstructChange);
		}
	}

	public URFloorConstructChange GetUR()
	{
		if (urConstructChange != null)
		{
			urConstructChange.UpdateNewState();
			if (urConstructChange.HasChanges())
			{
				return urConstructChange;
			}
		}
		return null;
	}

	public void PrepareForPlan(bool _prepare)
	{
		UpdateLabelPositions();
	}

	/// <summary>
	/// Lifts simple sizes to just above the content, capped at 0.1 below the camera, then lowers
	/// them by the height DrawingManager reports for drawing objects. With content up to 3.0, the
	/// camera at 10 and a reported 0.05, the labels end up at 2.96.
	/// </summary>
	public void UpdateLabelPositions()
	{
		float labelY = Mathf.Min(HeightBounds2d + 0.01f, CCamera.current.transform.position.y - 0.1f) - DrawingManager.TotalDrawingObjectsCollideHeight(this);
		if (sSizes != null)
		{
			for (int i = 0; i < sSizes.Count; i++)
			{
				sSizes[i].transform.parent.localPosition = new Vector3(sSizes[i].transform.parent.localPosition.x, labelY, sSizes[i].transform.parent.localPosition.z);
			}
		}
		if (walls != null)
		{
			for (int j = 0; j < walls.Count; j++)
			{
				if (walls[j] != null)
				{
					walls[j].UpdateSizesPositions();
				}
			}
		}
	}

	public Vector3 ToLocalPosition(Vector3 p)
	{
		return root2DObject.transform.InverseTransformPoint(p);
	}

	/// <summary>
	/// The room with the highest id, or null when there are no rooms.
	/// </summary>
	public Room LastRoom
	{
		get
		{
			if (rooms != null && rooms.Count > 0)
			{
				Room room = rooms[0];
				for (int i = 1; i < rooms.Count; i++)
				{
					if (room.id < rooms[i].id)
					{
						room = rooms[i];
					}
				}
				return room;
			}
			return null;
		}
	}

	public RoofObject GetRoof(int id)
	{
		if (roofs == null)
		{
			return null;
		}
		foreach (RoofObject roof in roofs)
		{
			if (roof.id == id)
			{
				return roof;
			}
		}
		return null;
	}

	public RoofObject AddRoof(Lot lot, bool callOnFloorChange = true)
	{
		RoofObject roofObject = AddRoof(lot, POPObject.AllocateId, callOnFloorChange);
		CommonHelper.RunCoroutine(roofObject.SetupSets(roofObject.lot));
		return roofObject;
	}

	/// <summary>
	/// Places the roof one floor height above the roof root. A taken _id follows the contour rule
	/// and becomes one above the largest id seen so far.
	/// </summary>
	public RoofObject AddRoof(Lot lot, int _id, bool callOnFloorChange = true)
	{
		if (rootFor2DRoofInstances == null)
		{
			rootFor2DRoofInstances = new GameObject("2DRoofs");
			PlaceObjectUnderRoot(rootFor2DRoofInstances);
			rootFor2DRoofInstances.transform.localPosition = Vector3.zero;
		}
		GameObject gameObject = new GameObject($"{lot.id}_{lot.caption}");
		gameObject.transform.parent = rootFor2DRoofInstances.transform;
		gameObject.transform.localPosition += Vector3.up * Height;
		RoofObject roofObject = gameObject.AddComponent<RoofObject>();
		roofObject.lot = lot;
		roofObject.myFloor = this;
		int maxId = 1;
		if (roofs == null)
		{
			roofs = new List<RoofObject>();
		}
		else
		{
			foreach (RoofObject roof in roofs)
			{
				maxId = Mathf.Max(maxId, roof.id);
				if (roof.id == _id)
				{
					_id = maxId + 1;
				}
			}
		}
		roofObject.id = _id;
		roofs.Add(roofObject);
		gameObject.tag = "furniture";
		roofObject.lot.ApplyModifiers2D(gameObject);
		if (callOnFloorChange)
		{
			CallOnFloorChange();
		}
		return roofObject;
	}

	public void RemoveRoof(RoofObject _r)
	{
		if (_r == null || roofs == null)
		{
			return;
		}
		roofs.Remove(_r);
		CallOnFloorChange();
	}

	/// <summary>
	/// An _id of zero or less takes a new POPObject id.
	/// </summary>
	public LightSourceControl AddLightSource(Lot lot, int _id = 0, bool callOnFloorChange = true)
	{
		_id = ((_id > 0) ? _id : POPObject.AllocateId);
		GameObject gameObject = new GameObject($"Light_{_id}");
		PlaceUnder2DFurnitureRoot(gameObject, true);
		LightSourceControl lightSourceControl = gameObject.AddComponent<LightSourceControl>();
		lightSourceControl.lot = lot;
		lightSourceControl.id = _id;
		lightSourceControl.myFloor = this;
		lightSourceControl.lot.ApplyModifiers2D(gameObject);
		gameObject.tag = "LightSource";
		if (lightSources == null)
		{
			lightSources = new List<LightSourceControl>();
		}
		lightSources.Add(lightSourceControl);
		if (callOnFloorChange)
		{
			CallOnFloorChange();
		}
		return lightSourceControl;
	}

	public void RemoveLightSource(LightSourceControl ls)
	{
		if (ls == null || lightSources == null)
		{
			return;
		}
		lightSources.Remove(ls);
		CallOnFloorChange();
	}

	public void EnableBPointColliders(bool en)
	{
		if (walls == null)
		{
			return;
		}
		for (int i = 0; i < walls.Count; i++)
		{
			walls[i].EnableBPointColliders(en);
		}
	}

	public void CreateCOW()
	{
	}

	public void PlaceRoomUnder2DRoot(GameObject go)
	{
		if (rooms2DRoot == null)
		{
			rooms2DRoot = new GameObject("2DRooms");
			PlaceObjectUnderRoot(rooms2DRoot);
			rooms2DRoot.transform.localPosition = Vector3.zero;
		}
		go.transform.parent = rooms2DRoot.transform;
	}

	public void CreateWallSizesRoot()
	{
		if (sizes3DObjects == null)
		{
			sizes3DObjects = new GameObject("2DWallSizes");
			PlaceObjectUnderRoot(sizes3DObjects);
			sizes3DObjects.transform.localPosition = Vector3.zero;
		}
	}

	public void Place3DObjectUnderThis(GameObject go, bool worlPositionStays = false)
	{
		CreateRoots();
		go.transform.SetParent(root3DObject.transform, worlPositionStays);
	}

	/// <summary>
	/// The setter keeps fsFloor.height in step when stored data is attached.
	/// </summary>
	public float Height
	{
		get
		{
			return height;
		}
		set
		{
			height = value;
			if (fsFloor != null)
			{
				fsFloor.height = value;
			}
		}
	}

	/// <summary>
	/// Moves points and walls that sat at the old height (within 0.0001) to the new one and leaves
	/// custom heights alone: changing 2.8 to 3.0 keeps a 2.4 wall at 2.4. SnapToCeil objects at the
	/// old height follow, everything under the 2D root gets DropNeedRebuild, and walls are
	/// recalculated only when this is the flat's current floor.
	/// </summary>
	public void ApplyNewHeight(float newHeight)
	{
		float oldHeight = Height;
		Height = newHeight;
		if (points != null)
		{
			for (int i = 0; i < points.Count; i++)
			{
				if (Extensions.Approximately(points[i].height, oldHeight, 0.0001f))
				{
					points[i].height = newHeight;
				}
			}
		}
		if (walls != null)
		{
			for (int j = 0; j < walls.Count; j++)
			{
				if (Extensions.Approximately(walls[j].height, oldHeight, 0.0001f))
				{
					walls[j].height = newHeight;
				}
			}
		}
		if (root2DObject != null)
		{
			SnapToCeil[] componentsInChildren = root2DObject.GetComponentsInChildren<SnapToCeil>();
			for (int k = 0; k < componentsInChildren.Length; k++)
			{
				if (Extensions.Approximately(componentsInChildren[k].transform.localPosition.y, oldHeight, 0.001f))
				{
					componentsInChildren[k].ChangeOF(newHeight);
				}
			}
			root2DObject.BroadcastMessage("DropNeedRebuild", SendMessageOptions.DontRequireReceiver);
		}
		if (id == myFlat.CurrentFloorID && points != null)
		{
			for (int l = 0; l < points.Count; l++)
			{
				points[l].RecalculateAllWalls(false);
			}
		}
	}

	public float FloorThickness
	{
		get
		{
			return floorThickness;
		}
		set
		{
			floorThickness = value;
			if (fsFloor != null)
			{
				fsFloor.floorThickness = value;
			}
		}
	}

	/// <summary>
	/// World y of the 3D root plus Height, or just Height when there is no root.
	/// </summary>
	public float TotalHeight
	{
		get
		{
			if (root3DObject != null)
			{
				return root3DObject.transform.position.y + Height;
			}
			return Height;
		}
	}

	public float TotalYPosition
	{
		get
		{
			if (root3DObject != null)
			{
				return root3DObject.transform.position.y;
			}
			return 0f;
		}
	}

	/// <summary>
	/// Adds up the heights of the floors listed before this one in the flat, each plus the
	/// thickness of the floor after it. With floors of height 2.8 and 3.0 and thickness 0.1 each,
	/// the third floor sits at 2.8 + 0.1 + 3.0 + 0.1 = 6.0.
	/// </summary>
	public float TotalYPosition2D
	{
		get
		{
			float yPosition = 0f;
			for (int i = 0; i < myFlat.floors.Count; i++)
			{
				if (myFlat.floors[i].id == id)
				{
					break;
				}
				yPosition += myFlat.floors[i].Height;
				if (i < myFlat.floors.Count - 1)
				{
					yPosition += myFlat.floors[i + 1].FloorThickness;
				}
			}
			return yPosition;
		}
	}

	public void Hide(bool hide)
	{
		Hide(hide, hide, true);
	}

	public static Vector3 GlobalShift
	{
		get
		{
			return Vector3.right * shiftValue;
		}
	}

	/// <summary>
	/// Shifts the roots when shifting is true and informs objects under the 2D root through
	/// Hide2DFloor. Wall components are disabled whenever the 2D part is hidden.
	/// </summary>
	public void Hide(bool hide2d, bool hide3d, bool shifting = true)
	{
		if (shifting)
		{
			Shift2d(hide2d);
		}
		if (root2DObject != null)
		{
			root2DObject.BroadcastMessage("Hide2DFloor", hide2d, SendMessageOptions.DontRequireReceiver);
		}
		if (shifting)
		{
			Shift3d(hide3d);
		}
		if (walls != null)
		{
			foreach (UFWallsPlan wall in walls)
			{
				if (wall != null)
				{
					wall.enabled = !hide2d;
				}
			}
		}
	}

	/// <summary>
	/// Shifts away only from exactly x 0 and back only from exactly shiftValue, so repeated calls
	/// do not stack. On the way back, the substrate is reparented to the 2D root.
	/// </summary>
	private void Shift2d(bool hide2d)
	{
		if (hide2d)
		{
			if (root2DObject != null && root2DObject.transform.position.x == 0f)
			{
				root2DObject.transform.position += GlobalShift;
			}
		}
		else if (root2DObject != null && root2DObject.transform.position.x == shiftValue)
		{
			root2DObject.transform.position -= GlobalShift;
			MoveSubstrateTo(root2DObject.transform);
		}
	}

	/// <summary>
	/// Same rule for the 3D root. Showing it again moves the substrate under the 3D root.
	/// </summary>
	private void Shift3d(bool hide3d)
	{
		if (hide3d)
		{
			if (root3DObject != null && root3DObject.transform.position.x == 0f)
			{
				root3DObject.transform.position += GlobalShift;
			}
		}
		else if (root3DObject != null && root3DObject.transform.position.x == shiftValue)
		{
			root3DObject.transform.position -= GlobalShift;
			MoveSubstrateTo(root3DObject.transform);
		}
	}

	private void MoveSubstrateTo(Transform target)
	{
		if (substrate == null)
		{
			return;
		}
		substrate.transform.SetParent(target, false);
	}

	public Vector3 WorldToLocal2DRootPoint(Vector3 p)
	{
		return root2DObject.transform.InverseTransformPoint(p);
	}

	public Vector3 Local2DRootPointToWorld(Vector3 p)
	{
		return root2DObject.transform.TransformPoint(p);
	}

	/// <summary>
	/// Because the roots are created first, the first call on a new floor also builds both roots,
	/// which requires myFlat.
	/// </summary>
	public void PlaceObjectUnderRoot(GameObject go)
	{
		if (go == null)
		{
			return;
		}
		CreateRoots();
		go.transform.parent = root2DObject.transform;
	}

	/// <summary>
	/// Uses pre-increment, so with the counter at 0 the first id handed out is 1, and every read
	/// uses up a number.
	/// </summary>
	public static int AllocateID
	{
		get
		{
			return ++allocateId;
		}
	}

	/// <summary>
	/// Creates each missing root under the flat's matching root. myFlat must be set.
	/// </summary>
	public void CreateRoots()
	{
		if (root2DObject == null)
		{
			root2DObject = new GameObject($"2DFloor_{id}");
			root2DObject.transform.SetParent(myFlat.Root2D.transform);
		}
		if (root3DObject == null)
		{
			root3DObject = new GameObject($"3DFloor_{id}");
			root3DObject.transform.SetParent(myFlat.Root3D.transform);
		}
	}

	/// <summary>
	/// Stores the data and creates the substrate under the 2D root only once. Later calls refresh
	/// the same substrate.
	/// </summary>
	public Substrate CreateSubstrate(FSSubstrate fs)
	{
		fsSubstrate = fs;
		if (substrate == null)
		{
			substrate = Substrate.CreateNew();
			PlaceObjectUnderRoot(substrate.gameObject);
		}
		substrate.myFloor = this;
		substrate.UpdateFromFS(fs);
		return substrate;
	}

	public List<UFDoor> GetDoors()
	{
		if (walls == null)
		{
			return new List<UFDoor>();
		}
		List<UFDoor> list = new List<UFDoor>();
		for (int i = 0; i < walls.Count; i++)
		{
			if (walls[i].Doors != null)
			{
				for (int j = 0; j < walls[i].Doors.Count; j++)
				{
					list.Add(walls[i].Doors[j]);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Orders doors by z descending, then by x ascending, after rounding both to thousandths. For
	/// two doors at the same z with x at 1.2 and 0.5, the 0.5 door comes first.
	/// </summary>
	public List<UFDoor> GetSortedDoors()
	{
		List<UFDoor> doors = GetDoors();
		doors.Sort((UFDoor x, UFDoor y) => (Mathf.RoundToInt(x.transform.position.z * 1000f) >= Mathf.RoundToInt(y.transform.position.z * 1000f)) ? ((Mathf.RoundToInt(x.transform.position.z * 1000f) != Mathf.RoundToInt(y.transform.position.z * 1000f)) ? (-1) : ((Mathf.RoundToInt(x.transform.position.x * 1000f) >= Mathf.RoundToInt(y.transform.position.x * 1000f)) ? 1 : (-1))) : 1);
		return doors;
	}

	public List<UFWindow> GetWindows()
	{
		if (walls == null)
		{
			return new List<UFWindow>();
		}
		List<UFWindow> list = new List<UFWindow>();
		for (int i = 0; i < walls.Count; i++)
		{
			if (walls[i].Windows != null)
			{
				for (int j = 0; j < walls[i].Windows.Count; j++)
				{
					list.Add(walls[i].Windows[j]);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Uses the same order as GetSortedDoors. A null window compares as equal to anything.
	/// </summary>
	public List<UFWindow> GetSortedWindows()
	{
		List<UFWindow> windows = GetWindows();
		windows.Sort((UFWindow x, UFWindow y) => (x == null || y == null) ? 0 : ((Mathf.RoundToInt(x.transform.position.z * 1000f) >= Mathf.RoundToInt(y.transform.position.z * 1000f)) ? ((Mathf.RoundToInt(x.transform.position.z * 1000f) != Mathf.RoundToInt(y.transform.position.z * 1000f)) ? (-1) : ((Mathf.RoundToInt(x.transform.position.x * 1000f) >= Mathf.RoundToInt(y.transform.position.x * 1000f)) ? 1 : (-1))) : 1));
		return windows;
	}

	/// <summary>
	/// Returns null when there is no furniture list; otherwise a possibly empty list of the
	/// furniture whose lot group matches.
	/// </summary>
	public List<FurnitureControl> GetFurnituresByType(CatalogType type)
	{
		if (furnitures == null)
		{
			return null;
		}
		List<FurnitureControl> list = new List<FurnitureControl>();
		for (int i = 0; i < furnitures.Count; i++)
		{
			if (furnitures[i].lot.groupType == type)
			{
				list.Add(furnitures[i]);
			}
		}
		return list;
	}

	/// <summary>
	/// Walls with at least one side lacking a room, as set by UpdateRoomsForWallParts.
	/// </summary>
	public List<UFWallsPlan> GetOutWalls()
	{
		if (walls == null)
		{
			return null;
		}
		List<UFWallsPlan> list = new List<UFWallsPlan>();
		for (int i = 0; i < walls.Count; i++)
		{
			if (walls[i].roomForPart1 == null || walls[i].roomForPart2 == null)
			{
				list.Add(walls[i]);
			}
		}
		return list;
	}

	/// <summary>
	/// For each closed outer contour, CheckDirection decides whether the left or the right outline
	/// of the walls is taken, with zero counting as the left case. Empty contours and empty
	/// outlines are skipped.
	/// </summary>
	public List<List<Vector3>> GetOutFloorPoints()
	{
		List<List<SimplePoint>> closetContours = GetClosetContours();
		List<List<Vector3>> list = new List<List<Vector3>>();
		if (closetContours == null)
		{
			return list;
		}
		for (int i = 0; i < closetContours.Count; i++)
		{
			if (closetContours[i] == null || closetContours[i].Count <= 0)
			{
				continue;
			}
			Vector3[] outlinePoints = null;
			outlinePoints = ((CheckDirection(closetContours[i]) >= 0) ? CalcAreaFromPoint.GetRealLeftPointsOfCloseArea(closetContours[i], true, false) : CalcAreaFromPoint.GetRealRightPointsOfCloseArea(closetContours[i], true, false));
			if (outlinePoints != null && outlinePoints.Length != 0)
			{
				List<Vector3> contourPoints = new List<Vector3>();
				contourPoints.AddRange(outlinePoints);
				list.Add(contourPoints);
			}
		}
		return list;
	}

	/// <summary>
	/// Starts from walls with a room on one side only, fewest connections first. Walls with no room
	/// on either side are dropped, and so are walls whose start or end touches only themselves once
	/// already-dropped walls are discounted.
	/// </summary>
	public List<List<SimplePoint>> GetClosetContours()
	{
		List<UFWallsPlan> outWalls = GetOutWalls();
		if (outWalls == null || outWalls.Count <= 0)
		{
			return null;
		}
		outWalls.Sort((UFWallsPlan a, UFWallsPlan b) => (a.pointStart.walls.Count + a.pointEnd.walls.Count).CompareTo(b.pointStart.walls.Count + b.pointEnd.walls.Count));
		int wallIndex = 0;
		List<int> removedWallIds = new List<int>();
		while (wallIndex < outWalls.Count)
		{
			if (outWalls[wallIndex].roomForPart1 == null && outWalls[wallIndex].roomForPart2 == null)
			{
				outWalls.RemoveAt(wallIndex);
				continue;
			}
			int connectedCount = outWalls[wallIndex].pointStart.walls.Count;
			for (int i = 0; i < outWalls[wallIndex].pointStart.walls.Count; i++)
			{
				if (removedWallIds.Contains(outWalls[wallIndex].pointStart.walls[i].id))
				{
					connectedCount--;
				}
			}
			if (connectedCount <= 1)
			{
				removedWallIds.Add(outWalls[wallIndex].id);
				outWalls.RemoveAt(wallIndex);
				continue;
			}
			connectedCount = outWalls[wallIndex].pointEnd.walls.Count;
			for (int j = 0; j < outWalls[wallIndex].pointEnd.walls.Count; j++)
			{
				if (removedWallIds.Contains(outWalls[wallIndex].pointEnd.walls[j].id))
				{
					connectedCount--;
				}
			}
			if (connectedCount <= 1)
			{
				removedWallIds.Add(outWalls[wallIndex].id);
				outWalls.RemoveAt(wallIndex);
			}
			else
			{
				wallIndex++;
			}
		}
		// The remaining walls are chained through shared point ids. Each contour grows from its
		// first wall until a wall returns to the first point, no wall extends it, or the walls run
		// out.
		List<List<SimplePoint>> closedContours = new List<List<SimplePoint>>();
		while (outWalls.Count > 0)
		{
			List<SimplePoint> contour = new List<SimplePoint>();
			UFWallsPlan uFWallsPlan = outWalls[0];
			outWalls.RemoveAt(0);
			contour.Add(uFWallsPlan.pointStart);
			contour.Add(uFWallsPlan.pointEnd);
			bool closed;
			bool extended;
			do
			{
				SimplePoint simplePoint = contour[contour.Count - 1];
				closed = false;
				extended = false;
				for (int j = 0; j < outWalls.Count; j++)
				{
					if (outWalls[j].pointEnd.id == simplePoint.id)
					{
						if (outWalls[j].pointStart.id != contour[0].id)
						{
							contour.Add(outWalls[j].pointStart);
							extended = true;
						}
						else
						{
							closed = true;
						}
						outWalls.RemoveAt(j);
						break;
					}
					if (outWalls[j].pointStart.id == simplePoint.id)
					{
						if (outWalls[j].pointEnd.id != contour[0].id)
						{
							contour.Add(outWalls[j].pointEnd);
							extended = true;
						}
						else
						{
							closed = true;
						}
						outWalls.RemoveAt(j);
						break;
					}
				}
			}
			while (!closed && outWalls.Count > 0 && extended);
			closedContours.Add(contour);
		}
		return closedContours;
	}
}
