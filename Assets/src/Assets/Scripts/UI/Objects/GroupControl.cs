/*
 * Binds a list of POPObject members into one unit that can be moved, rotated, mirrored, selected,
 * cloned and saved as a whole, in both the 2D plan and the 3D view. Most edits follow one pattern:
 * GoParent makes the members children of the group transform, the group transform is changed so
 * the members follow, and UnParent returns them to the group's parent. After that,
 * Update3DPosition or UpdateRotation3D copies the result onto the members' 3D objects. In 3D, a
 * separate GameObject (instanceGO, reached through Root3D) is the pivot, and GoParent3D/UnParent3D
 * parent the members' 3D instances under it. The saved form stores members by id and waits in a
 * coroutine until they exist. The clipboard form embeds each member's full data so that pasting
 * creates new members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

/// <summary>
/// Members are kept in furns, and each member points back to the group through myGroup. Outside
/// edit operations, the members are siblings of the group transform rather than its children.
/// </summary>
public class GroupControl : SurfacedObject, ISelectable
{
	public List<POPObject> Furnitures
	{
		get
		{
			return furns;
		}
	}

	public override string SuperTypeAlias
	{
		get
		{
			return "group";
		}
	}

	/// <summary>
	/// In 2D this is true when the group transform has any child at all. In 3D it checks the
	/// children of the 3D instance, and is false if no instance has been built. GetBounds reads it
	/// so it can restore the parenting it found.
	/// </summary>
	public bool FurnitureParented
	{
		get
		{
			if (URGui.in2D)
			{
				return transform.childCount > 0;
			}
			else
			{
				if(instanceGO == null)
				{
					return false;
				}

				return instanceGO.transform.childCount > 0;
			}
		}
	}

	public override bool CanRotateInMultiselect
	{
		get {
			return true;
		}
	}
	/// <summary>
	/// Only a group that has a catalog lot can be added to favorites.
	/// </summary>
	public override bool CanAddToFavorite
	{
		get
		{
			return lot != null;
		}
	}

	/// <summary>
	/// Forwards variable application to every member and skips null entries.
	/// </summary>
	public override void ApplyVariables()
	{
		if (HasFurns)
		{
			for (int i = 0; i < furns.Count; i++)
			{
				if (furns[i] == null) continue;
				furns[i].ApplyVariables();
			}
		}
	}

	private bool HasFurns
	{
		get
		{
			return furns != null && furns.Count > 0;
		}
	}

	public string Name = "Group";
	public bool isPreGroup;
	/// <summary>
	/// AddFurnitures and AddObjects assign a new list rather than clearing this one. A list
	/// obtained earlier through Furnitures then no longer follows the group's members.
	/// </summary>
	List<POPObject> furns = new List<POPObject>();

	/// <summary>
	/// The FSGroup form refers to members only by id, so the members must be saved and loaded on
	/// their own for the group to resolve them.
	/// </summary>
	public override string Serialize()
	{
		return JSON.JsonEncodeH(SerializeToFS().GetHGroup(), true);
	}

	public FSGroup SerializeToFS()
	{
		FSGroup fs = new FSGroup
		{
			id = id,
			name = Name,
			options = GetOptions(),
			includeToPlan = includeToPlan
		};

		if(lot != null)
		{
			fs.lotId = lot.id;
		}

		// Unity's overloaded equality makes a destroyed component compare equal to null, so the
		// transform fields are written only while the object is alive.
		if (this != null && transform != null)
		{
			fs.rotationEuler = transform.eulerAngles;
			fs.position = transform.localPosition;
			fs.size = GroupSize;
		}

		// Ids are joined with commas and no trailing separator. For example, members 4, 9 and 12
		// give "4,9,12", and an empty list gives "".
		if (furns != null)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < furns.Count; i++)
			{
				sb.AppendFormat("{0}{1}",
					furns[i].id,
					(i < furns.Count - 1) ? "," : "");
			}
			fs.furnIds = sb.ToString();
		}

		return fs;
	}

	/// <summary>
	/// Unlike SerializeToFS, this stores each member's full serialized string in the "furns" array.
	/// DeserializeFromClipBoard can therefore build new members instead of looking up existing
	/// ones.
	/// </summary>
	public string SerializeToClipBoard()
	{
		Hashtable ht = new Hashtable();
		CUtility.TrySetValue(ht, "id", id);
		CUtility.TrySetValue(ht, "name", Name);
		CUtility.TrySetValue(ht, "options", GetOptions());
		CUtility.TrySetValue(ht, "includeToPlan", includeToPlan);
		
		if (this.lot != null)
		{
			CUtility.TrySetValue(ht, "lotId", this.lot.id);
		}

		if (this != null && transform != null)
		{
			CUtility.TrySetVector3(ht, "position", transform.localPosition);
			CUtility.TrySetVector3(ht, "rotation", transform.eulerAngles);
			CUtility.TrySetVector3(ht, "size", GroupSize);
		}

		if (HasFurns)
		{
			ArrayList arr = new ArrayList();
			for (int i = 0; i < furns.Count; i++)
			{
				arr.Add(furns[i].Serialize());
			}
			if (arr.Count > 0)
			{
				CUtility.TrySetValue(ht, "furns", arr);
			}
		}

		return JSON.JsonEncodeH(ht, true);
	}

	/// <summary>
	/// Rebuilds a group from the clipboard Hashtable by creating a new scene object from each
	/// member entry's lot. It collects one URAddPOPObj per created member, then one for the group,
	/// and hands them to _action so the caller can record them together.
	/// </summary>
	public void DeserializeFromClipBoard(Hashtable _ht, Action<List<ICommand>> _action = null)
	{
		Name = CUtility.TryGetString(_ht, "name", "group");
		SetupOptions(CUtility.TryGetString(_ht, "options", string.Empty));

		// A missing lotId is looked up as an empty id. If the result is null, CanAddToFavorite is
		// false.
		lot = CatalogObjectStatic.FindLotById(CUtility.TryGetString(_ht, "lotId", string.Empty));
		includeToPlan = CUtility.TryGetBool(_ht, "includeToPlan", true);

		if (this != null && transform != null)
		{
			transform.localPosition = CUtility.TryGetVector3(_ht, "position", transform.localPosition);
			transform.eulerAngles = CUtility.TryGetVector3(_ht, "rotation", transform.eulerAngles);
			// Size falls back to Vector3.one here. It is recomputed by UpdateSize once the members
			// finish initialising.
			GroupSize = CUtility.TryGetVector3(_ht, "size", Vector3.one);
		}

		var urs = new List<ICommand>();

		var arr = CUtility.TryGetValue(_ht, "furns", null) as ArrayList;
		if (arr != null)
		{
			var lPOPObjs = new List<POPObject>();
			List<string> emptyStringList = new List<string>();
			List<string> emptyMaterialIdsList = new List<string>();

			for (int i = 0; i < arr.Count; i++)
			{
				// Each entry is a JSON string produced by a member's Serialize and is decoded
				// again here. An entry with no "type" is treated as FSFurniture.
				var objHT = JSON.JsonDecodeH((string)arr[i]);
				var type = CUtility.TryGetString(objHT, "type", "FSFurniture");
				if (type.Equals("FSFurniture"))
				{
					var fs = new FSFurniture(objHT, ref emptyMaterialIdsList, ref emptyStringList);
					if (fs == null) continue;

					// The copied id is reset to 0 before the data is applied to the newly added
					// object. An entry whose lot is not found, or whose scene object is not the
					// expected control type, is skipped without a command.
					fs.id = 0;
					var lot = CatalogObjectStatic.FindLotById(fs.lotId);
					if(lot != null)
					{
						var furniture = EndDragLotFunctions.AddLotToScene(myFloor, lot) as FurnitureControl;
						if(furniture != null)
						{
							furniture.UpdateFromFS(fs, null);
							lPOPObjs.Add(furniture);

							urs.Add(new URAddPOPObj(furniture, true));
						}
					}
				}
				else if (type.Equals("FSAdvancedContour"))
				{
					var fs = new FSAdvancedContour(objHT, ref emptyMaterialIdsList);
					if (fs == null) continue;

					fs.id = 0;
					var lot = CatalogObjectStatic.FindLotById(fs.lotId);
					if (lot != null)
					{
						var advContour = EndDragLotFunctions.AddLotToScene(myFloor, lot) as AdvContour;
						if (advContour != null)
						{
							advContour.UpdateFromFS(fs, null);
							lPOPObjs.Add(advContour);

							urs.Add(new URAddPOPObj(advContour, true));
						}
					}
				}
				else if (type.Equals("FSLightSource"))
				{
					var fs = new FSLightSource(objHT, ref emptyMaterialIdsList, ref emptyStringList);
					if (fs == null) continue;

					fs.id = 0;
					var lot = CatalogObjectStatic.FindLotById(fs.lotId);
					if (lot != null)
					{
						var lightSource = EndDragLotFunctions.AddLotToScene(myFloor, lot);
						var lsc = lightSource as LightSourceControl;
						if (lsc != null)
						{
							lsc.UpdateFromFS(fs, null);
							lPOPObjs.Add(lsc);

							urs.Add(new URAddPOPObj(lsc, true));
						}
					}
				}
			}

			// Replaces the member list with the objects created above. An entry that was skipped
			// leaves no member behind.
			AddFurnitures(lPOPObjs);
		}

		// UpdateSize runs only after WaitForInitFurns has seen every member report IsInited.
		StartCoroutine(WaitForInitFurns(() =>
		{
			UpdateSize();
		}));

		// The group's own add command comes after the commands for its members.
		urs.Add(new URAddPOPObj(this, true));

		if (_action != null)
		{
			_action.Invoke(urs);
		}
	}

	/// <summary>
	/// Checks the members in order, yielding one frame at a time while the current member is not
	/// yet initialised. It then waits two more frames before invoking call. A null list ends the
	/// coroutine without invoking call.
	/// </summary>
	IEnumerator WaitForInitFurns(Action call)
	{
		if (furns == null) yield break;

		for (int i = 0; i < furns.Count; i++)
		{
			while (!furns[i].IsInited)
			{
				yield return null;
			}
		}

		yield return null;
		yield return null;

		call?.Invoke();
	}
	
	/// <summary>
	/// The ids list is passed by ref into the FSGroup constructor, so a null argument is replaced
	/// by a fresh list first.
	/// </summary>
	public override void Deserialize(string data, Action onDone, List<string> ids = null)
	{
		if(ids == null)
		{
			ids = new List<string>();
		}

		var fsg = new FSGroup(JSON.JsonDecodeH(data), ref ids);
		UpdateFromFS(fsg, onDone);
	}

	/// <summary>
	/// Every 0.1 s, while the project scene is still loading, it asks the floor for the member ids
	/// and stops early once the count matches. If the scene is already loaded on entry, the loop
	/// never runs, los stays null, and the failure branch is taken with an empty missing list.
	/// </summary>
	IEnumerator WaitForFurniture(FSGroup fsg, Action onDone, Floor currFloor = null)
	{
		if(currFloor == null)
		{
			currFloor = myFloor;
		}

		var furnsIds = fsg.furnIds.Split(',');

		List<POPObject> los = null;
		while (!currFloor.myFlat.MyProject.SceneLoaded)
		{
			yield return new WaitForSeconds(0.1f);
			los = currFloor.GetPOPObjectsById(furnsIds);
			// The check compares counts only, not which ids came back.
			if (los != null && los.Count == furnsIds.Length)
			{
				break;
			}
		}

		// On success, UpdateFromFS is called again and repeats the lookup itself. Otherwise onDone
		// still runs so the caller is not left waiting. The log lists each missing id followed by
		// a comma; for example, ids "3,7,8" with 3 and 8 found gives "7,".
		if (los != null && los.Count == furnsIds.Length)
		{
			UpdateFromFS(fsg, onDone);
		}
		else
		{
			var sb = new StringBuilder();
			if (los != null)
			{
				for (int i = 0; i < furnsIds.Length; i++)
				{
					var founded = false;
					for (int j = 0; j < los.Count; j++)
					{
						if (furnsIds[i].Equals(los[j].id.ToString()))
						{
							founded = true;
							break;
						}
					}

					if (!founded)
					{
						sb.Append(furnsIds[i] + ",");
					}
				}
			}

			if (onDone != null) onDone();

			Debug.Log(string.Format("Can't get furnitures for group {0}, not found: {1}.", id, sb.ToString()));
		}
	}

	/// <summary>
	/// If any member id cannot be resolved yet, this starts WaitForFurniture and returns, with only
	/// Name and includeToPlan applied. Otherwise it applies, in order: members, rotation, size and
	/// bounds, position, options, 3D sync, the size message, onDone, and the change notification.
	/// </summary>
	public void UpdateFromFS(FSGroup fsg, Action onDone = null)
	{
		Name = fsg.name;
		includeToPlan = fsg.includeToPlan;

		var furnsIds = fsg.furnIds.Split(',');
		var los = myFloor.GetPOPObjectsById(furnsIds);

		if(los == null || los.Count != furnsIds.Length)
		{
			Debug.Log("Can't get furnitures for group, try wait...");
			StartCoroutine(WaitForFurniture(fsg, onDone));
			return;
		}

		RemoveFurnitures();
		if (los.Count > 0)
		{
			AddFurnitures(los);
		}

		// OnBeginRotation records the forward direction and parents the members, so setting
		// eulerAngles turns them with the group. OnEndRotation then unparents them and applies the
		// yaw change to their 3D objects.
		if (transform.eulerAngles != fsg.rotationEuler)
		{
			OnBeginRotation();
			transform.eulerAngles = fsg.rotationEuler;
			OnEndRotation();
		}

		GroupSize = fsg.size;
		UpdateBBGroup();

		// The members are unparented at this point, so moving the pivot to the bounds centre
		// leaves them in place. MoveToPosition then carries them, with the group, to the stored
		// position.
		transform.localPosition = bbGroup.center;
		if(transform.localPosition != fsg.position)
		{
			MoveToPosition(fsg.position);
		}

		// A stored size with magnitude at or below 0.001 is treated as absent and measured from
		// the members.
		if(fsg.size.magnitude <= 0.001f)
		{
			UpdateSize();
		}

		SetupOptions(fsg.options);

		if (URGui.in3D)
		{
			UpdatePositions3D();
		}

		// DontRequireReceiver means no error is raised when no component on this object handles
		// UpdateGroupSizesIE.
		SendMessage("UpdateGroupSizesIE", SendMessageOptions.DontRequireReceiver);

		if (onDone != null) onDone();

		CallOnObjectChange();
	}

	/// <summary>
	/// Resolves the ids on the floor, drops the ones already in the group, and appends the rest,
	/// keeping the existing members. Rotation is set on the group transform alone, without the
	/// OnBeginRotation/OnEndRotation pair that UpdateFromFS uses.
	/// </summary>
	public void CloneFromFS(FSGroup fsg, Action onDone)
	{
		Name = fsg.name;
		SetupOptions(fsg.options);

		var furnsIds = fsg.furnIds.Split(',');
		var los = myFloor.GetPOPObjectsById(furnsIds);

		if (HasFurns)
		{
			for (int i = 0; i < furns.Count; i++)
			{
				// The break removes at most one matching entry per existing member.
				for (int j = 0; j < los.Count; j++)
				{
					if (los[j].id == furns[i].id)
					{
						los.RemoveAt(j);
						break;
					}
				}
			}
		}

		if (los.Count > 0)
		{
			for (int i = 0; i < los.Count; i++)
			{
				AddFurniture(los[i]);
			}
		}

		transform.eulerAngles = fsg.rotationEuler;
		if (transform.localPosition != fsg.position)
		{
			MoveToPosition(fsg.position);
		}

		if (onDone != null) onDone();
	}
	
	/// <summary>
	/// Starts a new list and adds each object through AddFurniture, so every member gets the list
	/// notification and the myGroup link.
	/// </summary>
	public void AddFurnitures(List<POPObject> furs)
	{		
		furns = new List<POPObject>();
		for (int i = 0; i < furs.Count; i++)
		{
			AddFurniture(furs[i]);
		}
	}

	/// <summary>
	/// The list UI is notified before the object is added. There is no duplicate check, so adding
	/// the same object twice lists it twice.
	/// </summary>
	public void AddFurniture(POPObject fur)
	{
		if (furns == null) furns = new List<POPObject>();

		UITObjectsList.OnAddGroupSingle(this, fur);

		furns.Add(fur);
		fur.myGroup = this;
	}

	/// <summary>
	/// A linear search over the members by id. An empty or null list gives false.
	/// </summary>
	public bool HasPopObject(int _id)
	{
		if (Furnitures == null || Furnitures.Count == 0)
		{
			return false;
		}

		for (int i = 0; i < Furnitures.Count; i++)
		{
			if (Furnitures[i].id == _id)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Unlinks every non-null member and notifies the list UI, then empties the list. Size and
	/// bounds are not recomputed here.
	/// </summary>
	public void RemoveFurnitures()
	{
		if (furns == null)
		{
			return;
		}

		for (int i = 0; i < furns.Count; i++)
		{
			if (furns[i] == null) continue;
			UITObjectsList.OnUnGroupSingle(this, furns[i]);
			furns[i].myGroup = null;
		}

		furns.Clear();
	}

	public void RemoveFurniture(FurnitureControl _f)
	{
		RemoveFurniture((POPObject)(_f));
	}

	/// <summary>
	/// Unlike RemoveFurnitures, this recomputes size and bounds and resyncs the 3D positions for
	/// the remaining members.
	/// </summary>
	public void RemoveFurniture(POPObject _f)
	{
		UITObjectsList.OnUnGroupSingle(this, _f);

		_f.myGroup = null;
		furns.Remove(_f);

		UpdateSize();
		UpdatePositions3D();
	}

	/// <summary>
	/// With updateSize false, the stored GroupSize is kept and only the bounds are refreshed. The
	/// pivot then moves to the bounds centre; the members are not parented here, so they stay where
	/// they are.
	/// </summary>
	public void UpdateSize(bool updateSize = true)
	{
		if (updateSize) GroupSize = SetSize();

		UpdateBBGroup();
		transform.localPosition = bbGroup.center;
		Debug.Log($"============== = UpdateSize size: {GroupSize}, bb.size: {bbGroup.size}");
	}

	/// <summary>
	/// Keeps only non-null objects whose Groupable is true. Unlike AddFurniture, it does not notify
	/// UITObjectsList.
	/// </summary>
	public void AddObjects(List<POPObject> gos)
	{
		furns = new List<POPObject>();
		for (int i = 0; i < gos.Count; i++)
		{
			POPObject fc = gos[i];
			if (fc == null) continue;

			if (fc.Groupable)
			{
				furns.Add(fc);
				fc.myGroup = this;
			}
		}

		UpdateSize();
	}

	/// <summary>
	/// Mirrors across the plane through the group's world position, with the group's right axis as
	/// its normal.
	/// </summary>
	public override void MirrorObject()
	{
		MirrorFurns(transform.position, transform.right);
	}

	public void MirrorFurns(Vector3 _point, Vector3 _normal)
	{
		HiddenControlPanel.FlipFurnitures(furns, _point, _normal, false);
	}

	/// <summary>
	/// In 3D, the members' 3D instances are first moved out from under Root3D. Each member's
	/// myGroup is cleared, but the list itself is kept.
	/// </summary>
	public void ClearFurnitures()
	{
		if (furns == null)
		{
			return;
		}

		if (URGui.in3D)
		{
			UnParent3D();
		}

		for (int i = 0; i < furns.Count; i++)
			furns[i].myGroup = null;
	}

	/// <summary>
	/// A group whose stored size is near zero is measured on selection, provided it has members.
	/// </summary>
	public override void Select()
	{
		base.Select();

		if (furns == null || furns.Count == 0)
		{
			return;
		}

		if (GroupSize.magnitude <= 0.001f)
		{
			UpdateSize();
		}
	}

	/// <summary>
	/// In a view-only flat, multiselect is ignored. Otherwise the group's msSelected flag is copied
	/// to every member before they are recoloured.
	/// </summary>
	public override void SelectMS()
	{
		if (myFloor.myFlat.ViewOnly)
			return;

		base.SelectMS();

		for (int i = 0; i < furns.Count; i++)
		{
			furns[i].msSelected = msSelected;
		}

		ChooseColor();
	}

	public override void UnselectMS()
	{
		base.UnselectMS();

		for (int i = 0; i < furns.Count; i++)
		{
			furns[i].msSelected = msSelected;
		}

		ChooseColor();
	}

	/// <summary>
	/// Colour priority is: multiselect colour, then the selected colour (which equals the default),
	/// then the uncut colour for DontCut groups (unless a plan screenshot is being made), then the
	/// default furniture colour. The chosen colour is applied to every member.
	/// </summary>
	public override void ChooseColor()
	{
		if (furns == null)
		{
			return;
		}

		Color c = UGlobalParameters.handler.furnitureColor;

		if (msSelected)
		{
			c = UGlobalParameters.handler.multiSelectColor;
		}
		else if (isSelected)
		{
			c = UGlobalParameters.handler.furnitureColor;
		}
		else if (DontCut && !ScreenShotManager.createPlanInProgress)
		{
			c = UGlobalParameters.handler.uncutedColor;
		}

		for (int i = 0; i < furns.Count; i++)
		{
			furns[i].ChooseColor(c);
		}
	}

	/// <summary>
	/// One static slot is shared by all groups. Any group's UnHover sets it to null, whichever
	/// group was stored.
	/// </summary>
	public static GroupControl currentHovered;

	public override void Hover()
	{
		if (furns == null)
		{
			return;
		}

		for (int i = 0; i < furns.Count; i++)
		{
			furns[i].Hover();
		}

		currentHovered = this;
	}

	public override void UnHover()
	{
		if (furns == null)
		{
			return;
		}

		for (int i = 0; i < furns.Count; i++)
		{
			furns[i].UnHover();
		}

		currentHovered = null;
	}
	
	/// <summary>
	/// Holds the group's forward direction at the start of a rotation or drag. UpdateRotation3D
	/// measures the yaw change against it.
	/// </summary>
	Vector3 forwSave = Vector3.forward;
	/// <summary>
	/// Must be followed by OnEndRotation, which unparents the members and applies the rotation to
	/// their 3D objects.
	/// </summary>
	public void OnBeginRotation()
	{
		forwSave = transform.forward;
		GoParent();
	}

	public override void Update2DFrom3D()
	{
		if (instanceGO == null)
			return;

		Update2DFrom3D(instanceGO.transform.localPosition);
	}

	/// <summary>
	/// Moves the group with its members parented, then unparents them, tells each member to run
	/// UpdateOF if it has one, and resyncs the 3D objects.
	/// </summary>
	public void Update2DFrom3D(Vector3 pos)
	{
		GoParent();
		transform.localPosition = pos;
		UnParent();
		UpdateOFFurns();
		UpdatePositions3D();
	}

	public void UpdateOFFurns()
	{
		if (furns == null)
		{
			return;
		}

		for (int i = 0; i < furns.Count; i++)
			furns[i].SendMessage("UpdateOF", SendMessageOptions.DontRequireReceiver);
	}

	public void OnEndRotation()
	{
		UnParent();
		UpdateRotation3D();
	}

	void OnBeginMove3D()
	{
		GoParent3D();
	}

	void OnEndMove3D()
	{
		UnParent3D();
		Update2D();
	}

	public void OnBeginRotate3D()
	{
		GoParent3D();
	}

	public void RatateOnAngle(Vector3 _center, Vector3 _axis, float _angle)
	{
		GoParent();
		transform.RotateAround(_center, _axis, _angle);
		UnParent();

		UpdateEulerFor3D();
		UpdatePositions3D();
	}

	public void OnEndRotate3D()
	{
		UnParent3D();
		Update2D();
	}

	/// <summary>
	/// Only yaw is passed to the members. For example, with forwSave (0,0,1) and forward (1,0,0),
	/// the angle is 90 and the cross product's y is -1, so the sign is +1 and members get +90
	/// degrees about up.
	/// </summary>
	void UpdateRotation3D()
	{
		if (furns == null)
		{
			return;
		}

		var angle = Vector3.Angle(forwSave, transform.forward) *
			Mathf.Sign(-Vector3.Cross(transform.forward, forwSave).y);
		var quat = Quaternion.AngleAxis(angle, Vector3.up);
		for (int i = 0; i < furns.Count; i++)
			furns[i].Update3DRotation(quat);

		if(instanceGO != null)
		{
			instanceGO.transform.localPosition = transform.localPosition;
			instanceGO.transform.rotation = transform.rotation;
		}
	}

	/// <summary>
	/// The height is clamped to [-1000, 1000], so 1500 becomes 1000. With a 3D instance, the
	/// instance is moved first and the 2D side then follows it.
	/// </summary>
	void SetupOverFloor(float _y)
	{
		if(instanceGO != null)
		{
			instanceGO.transform.localPosition = new Vector3(instanceGO.transform.localPosition.x, Mathf.Clamp(_y, -1000f, 1000f), instanceGO.transform.localPosition.z);
			Update2DFrom3D();
		}
		else
		{
			Update2DFrom3D(new Vector3(transform.localPosition.x, Mathf.Clamp(_y, -1000f, 1000f), transform.localPosition.z));
		}
	}

	void UpdatePositions3D()
	{
		Update3DPosition(Vector3.zero);
	}

	/// <summary>
	/// Each member receives the same offset, and the group's 3D instance is placed at the 2D local
	/// position plus that offset.
	/// </summary>
	public override void Update3DPosition(Vector3 offset)
	{
		if (furns == null)
		{
			return;
		}

		for (int i = 0; i < furns.Count; i++)
			furns[i].Update3DPosition(offset);

		if (instanceGO != null)
		{
			instanceGO.transform.localPosition = transform.localPosition + offset;
			instanceGO.transform.rotation = transform.rotation;
		}
	}

	/// <summary>
	/// Runs after a 3D move or rotate. Members copy their 2D state from their 3D objects, and the
	/// group transform copies Root3D's pose; reading Root3D builds the 3D object if it is missing.
	/// </summary>
	private void Update2D()
	{
		if (furns == null)
		{
			return;
		}

		for (int i = 0; i < furns.Count; i++)
		{
			furns[i].Update2DFrom3D();
			furns[i].UpdateEulerFor3D();
		}

		transform.localPosition = Root3D.transform.localPosition;
		transform.rotation = Root3D.transform.rotation;
	}

	public override void UpdateEulerFor3D()
	{
		if (furns == null)
		{
			return;
		}

		for (int i = 0; i < furns.Count; i++)
			furns[i].UpdateEulerFor3D();
	}

	/// <summary>
	/// Drags with the given horizontal offset and keeps the group's height relative to the cursor
	/// plane.
	/// </summary>
	public override void StartDragOffset(Vector3 d)
	{
		base.StartDragOffset(d);
		StartDragThis(d);
	}

	public override void StartDragMan()
	{
		StartDragThis(Vector3.zero);
	}

	/// <summary>
	/// The drag lasts only while the left mouse button is held at the moment it starts.
	/// </summary>
	public override void StartDrag()
	{
		TryDragSelected(false);
	}

	/// <summary>
	/// The group's size is GroupSize, which is set by SetSize through UpdateSize or read from saved
	/// data.
	/// </summary>
	public override Vector3 Size
	{
		get
		{
			return GroupSize;
		}
	}

	public Vector3 GroupSize { get; set; }

	public Bounds groupBounds
	{
		get
		{
			return bbGroup;
		}
		set
		{
			bbGroup = value;
		}
	}

	/// <summary>
	/// Reading Root3D creates the 3D object if none exists yet.
	/// </summary>
	public override Vector3 rotationCenter
	{
		get
		{
			if (Root3D == null)
			{
				return transform.position;
			}

			return Root3D.transform.position;
		}
	}

	Bounds bbGroup;
	Coroutine cor;

	public void UpdateBBGroup()
	{
		bbGroup = GetGlobalBBGroup();
	}

	/// <summary>
	/// With the members parented, and the group rotation temporarily set to identity when oriented
	/// is true, the members' BBounds are merged. The centre is then passed through the group's
	/// TransformPoint and, in 3D, through root2DObject's InverseTransformPoint. Members are
	/// parented again only if they were parented on entry.
	/// </summary>
	public Bounds GetBounds(bool oriented = true)
	{
		bool fRParented = FurnitureParented;
		Quaternion qSave = transform.rotation;

		Bounds bb = new Bounds();
		GoParent();

		if (oriented)
		{
			transform.rotation = Quaternion.identity;
		}

		if (furns == null)
		{
			return bb;
		}

		for (int i = 0; i < furns.Count; i++)
		{
			if (i == 0)
			{
				bb = furns[i].BBounds;
			}
			else
			{
				bb.Encapsulate(furns[i].BBounds);
			}
		}

		if (oriented)
		{
			transform.rotation = qSave;
		}

		UnParent();

		bb.center = transform.TransformPoint(bb.center);

		if (URGui.in3D)
		{
			bb.center = myFloor.root2DObject.transform.InverseTransformPoint(bb.center);
		}

		if (fRParented)
		{
			GoParent();
		}

		return bb;
	}

	public Bounds GetGlobalBBGroup(bool oriented = true)
	{
		return GetBounds(oriented);
	}

	/// <summary>
	/// Starts from the hierarchy bounds of the group object, which include the members while they
	/// are parented. It adds each member's local pivot and a point Size.y along its up axis, or
	/// down when DummyShiftToDown is set. For example, a member at the origin with Size.y 2 adds
	/// (0,2,0). A null list gives Vector3.one.
	/// </summary>
	Vector3 SetSize()
	{
		if (furns == null)
		{
			return Vector3.one;
		}

		GoParent();
		Bounds bnd = FUtilities.GetBoundsOfHierarchy(base.gameObject);

		foreach (POPObject fc in furns)
		{
			bnd.Encapsulate(fc.transform.localPosition);
			bnd.Encapsulate(fc.transform.localPosition + (fc.DummyShiftToDown ? -1f : 1f) * fc.Size.y * fc.transform.up);
		}
		UnParent();
		return bnd.size;
	}

	/// <summary>
	/// Sets DontCut on every member and then on the group, so members and group end up with the
	/// same value.
	/// </summary>
	public void SetDontCutValue(bool _dontCut)
	{
		for (int i = 0; i < furns.Count; i++)
		{
			furns[i].DontCut = _dontCut;
		}

		DontCut = _dontCut;
	}

	/// <summary>
	/// Each member is cast with as SurfacedObject before the flag is copied, and the group's own
	/// flag is set last.
	/// </summary>
	public override void OnDontShowOnRednerChange(bool _val)
	{
		for (int i = 0; i < furns.Count; i++)
		{
			(furns[i] as SurfacedObject).DontShowOnReder = _val;
		}

		DontShowOnReder = _val;
	}

	public override void OnDontCutOn360Change(bool _val)
	{
		for (int i = 0; i < furns.Count; i++)
		{
			(furns[i] as SurfacedObject).SetOption("b_dontcut_uploadwidget", _val);
		}

		SetOption("b_dontcut_uploadwidget", _val);
	}

	/// <summary>
	/// Setting the value writes it to every member first, then to the group.
	/// </summary>
	public override bool CutOn360
	{
		get => base.CutOn360;
		set
		{
			for (int i = 0; i < furns.Count; i++)
			{
				(furns[i] as SurfacedObject).CutOn360 = value;
			}
			base.CutOn360 = value;
		}
	}

	public override bool CutOn3D
	{
		get => base.CutOn3D;
		set
		{
			for (int i = 0; i < furns.Count; i++)
			{
				(furns[i] as SurfacedObject).CutOn3D = value;
			}
			base.CutOn3D = value;
		}
	}

	/// <summary>
	/// With startNow, only the vertical offset is kept, so the group jumps under the cursor
	/// horizontally. Otherwise the full offset between group and cursor point is kept, so the group
	/// does not jump.
	/// </summary>
	public void TryDragSelected(bool startNow)
	{
		Vector3 planePos = FUtilities.MouseRayToPlanePos;

		if (startNow)
		{
			StartCoroutine(DragActivator(true, Vector3.up * (transform.localPosition.y - planePos.y)));
		}
		else
		{
			StartCoroutine(DragActivator(transform.localPosition - planePos));
		}
	}

	/// <summary>
	/// In 3D, each member is briefly moved back to the group's parent so Update3DPosition reads its
	/// position in the unparented space, then it is parented to the group again before the final
	/// UnParent.
	/// </summary>
	public override void SimpleDrag(Vector3 pos)
	{
		GoParent();
		base.SimpleDrag(pos);

		if (URGui.in3D)
		{
			for (int i = 0; i < furns.Count; i++)
			{
				furns[i].transform.parent = transform.parent;
				furns[i].Update3DPosition(Vector3.zero);
				furns[i].transform.parent = transform;
			}
		}

		UnParent();
	}

	/// <summary>
	/// Applies the group's proposed displacement to every member. For example, moving the group
	/// from (0,0,0) to (2,0,0) tests a member at (5,0,1) at (7,0,1). Any member out of limit
	/// rejects the move.
	/// </summary>
	public bool IsWilOutOfLimit(Vector3 pos)
	{
		for (int i = 0; i < furns.Count; i++)
		{
			if (SpaceLimiter.OutOfLimit(furns[i].LocalPosition + (pos - transform.localPosition), false))
			{
				return true;
			}
		}

		return false;
	}

	public void StartDragThis(Vector3 _delta)
	{
		Vector3 planePos = FUtilities.MouseRayToPlanePos;

		StartCoroutine(DragActivator(true, _delta + Vector3.up * (transform.position.y - planePos.y)));
	}

	IEnumerator DragActivator(Vector3 d)
	{
		yield return StartCoroutine(DragActivator(InputVCR.handler.GetMouseButton(0), d));
	}

	bool dragging = false;

	/// <summary>
	/// The dragging flag prevents a second drag from starting while one is running. Members stay
	/// parented and on the Ignore Raycast layer until the button is released, then their layers are
	/// restored and the 3D objects are resynced. Snapping applies unless Ctrl is held or MoveSnaps
	/// is off.
	/// </summary>
	IEnumerator DragActivator(bool dragged, Vector3 d)
	{
		if (dragging || UGlobalParameters.DisableDragAndDrop)
		{
			yield break;
		}
		dragging = true;

		int wallLayerMask = FUtilities.GetMaskForLayers(
						LayerMask.NameToLayer("Wall3D"),
						LayerMask.NameToLayer("2DWalls"));

		List<ICommand> urs = new List<ICommand>();

		URList ur2 = new URList(MultiselectManager.CheckAddSelect(this));
		urs.Add(ur2);

		Vector3 savePos = transform.position;
		forwSave = transform.forward;
		Vector3 rightSave = transform.right;
		Vector3 newUp = transform.up;

		URChangePOPObj ur = new URChangePOPObj(this);

		bool cloned = false;
		if (HotKeysManager.AltDown)
		{
			// With Alt, a copy is made at the current pose before the drag, so the copy stays at
			// the start position while this group moves.
			yield return OnlyCloneThis(savePos, transform.eulerAngles, (POPObject clon) => { }, (List<ICommand> _urs) =>
			{
				urs.AddRange(_urs);
			});

			cloned = true;
		}

		GoParent();
		DropLayersOn(LayerMask.NameToLayer("Ignore Raycast"));
		while (dragged)
		{
			yield return null;

			if (InputVCR.handler.GetMouseButtonUp(0))
			{
				break;
			}

			if (!IsWilOutOfLimit(FUtilities.MouseRayToPlanePos + d))
			{
				var point = FUtilities.MouseRayToPlanePos + d;
				var forw = forwSave;
				if (!HotKeysManager.ControlDown && EditSettings.MoveSnaps)
				{
					bool snapped;
					DragManager.CollisionSnapping(point, forwSave, rightSave, transform.position.y, false, 
						bbGroup.size, wallLayerMask, 
						out snapped, out forw, out newUp, out point);
					if (!snapped) forw = forwSave;
				}

				transform.localPosition = point;
				transform.rotation = Quaternion.LookRotation(forw, newUp);

				if (URGui.in3D && instanceGO != null)
				{
					instanceGO.transform.localPosition = transform.localPosition;
					instanceGO.transform.rotation = transform.rotation;
				}
			}
		}

		UnParent();
		RestoreLayers();
		UpdatePositions3D();
		UpdateRotation3D();

		// Moves of 0.01 or less record no undo step. Otherwise the group's change is recorded
		// together with the selection command and any clone commands.
		if ((savePos - transform.position).magnitude > 0.01f)
		{
			ur.UpdateNewState();

			if (urs.Count > 0)
			{
				urs.Add(ur);
				UndoRedo.InsertIntoUndoRedo(new URList(urs, false));
			}
			else
			{
				UndoRedo.InsertIntoUndoRedo(ur);
			}
		}

		if (cloned)
		{
			// After an Alt clone, the drag displacement is passed to
			// ClipboardManager.AddToClipBoard.
			ClipboardManager.AddToClipBoard(transform.localPosition - savePos);
		}

		dragging = false;
	}

	/// <summary>
	/// The group's remove command comes first, followed by one for each member.
	/// </summary>
	public List<ICommand> CollectURForDestroy()
	{
		var urs = new List<ICommand>();
		urs.Add(new URRemovePOPObj(this));
		if (HasFurns)
		{
			for (int i = 0; i < furns.Count; i++)
				urs.Add(new URRemovePOPObj((POPObject)(furns[i])));
		}

		return urs;
	}

	/// <summary>
	/// Unselect commands are inserted at the front so they come before the removals in the undo
	/// list. The group is destroyed only after the undo entry is recorded.
	/// </summary>
	public void DestroyThisMan()
	{
		List<ICommand> urs = CollectURForDestroy();

		if (isSelected)
		{
			urs.Insert(0, new URUnSelectObject(this));
		}

		if (URGui.in3D)
		{
			if (MaterialSetterGUI.ClickedGO != null)
			{
				var pobj = MaterialSetterGUI.ClickedGO.myPObject;
				if (pobj != null && pobj.id == id)
				{
					urs.Insert(0, new URUnSelectObject(this));
				}
			}
		}
		else
		{
			if (isSelected)
			{
				urs.Insert(0, new URUnSelectObject(this));
			}
		}

		UndoRedo.InsertIntoUndoRedo(new URList(urs, false));

		DestroyThis();
	}

	/// <summary>
	/// The 3D instance is not a child of this object, so it has to be destroyed explicitly.
	/// </summary>
	void OnDestroy()
	{
		if (instanceGO != null)
		{
			Destroy(instanceGO);
		}
	}

	/// <summary>
	/// Does nothing unless isTransformable is set. Otherwise every member is destroyed, the plan
	/// panel is hidden if it shows this group, and the floor drops the group.
	/// </summary>
	public override void DestroyThis()
	{
		if (!isTransformable)
			return;
		if (MultiselectManager.Selected == this as ISelectable) MultiselectManager.Unselect();

		if (HasFurns)
		{
			for (int i = 0; i < furns.Count; i++)
			{
				furns[i].DestroyThis();
			}
		}

		if (UGlobalParameters.PlanObjectGUI.pobj == this)
		{
			UGlobalParameters.PlanObjectGUI.gameObject.SetActive(false);
		}

		myFloor.RemoveGroup(this);
	}

	public void DestroyThisManWithOutRecalc()
	{
		DestroyThisMan();
	}

	void CloneThisMan()
	{
		StartCoroutine(CloneThis());
	}

	void CloneThisManWShift(Vector3 _shift)
	{
		StartCoroutine(CloneThis(_shift, false));
	}

	IEnumerator CloneThis()
	{
		yield return StartCoroutine(CloneThis(Vector3.zero, true));
	}

	/// <summary>
	/// Clones members one at a time at their position plus shift, with their 3D euler angles, and
	/// skips failed clones. In 3D it waits for each clone to finish loading. A frame passes between
	/// building the new group and measuring it, and the new group is selected and dragged when
	/// _dragCloned is true.
	/// </summary>
	IEnumerator CloneThis(Vector3 shift, bool _selectAfterDrag, bool _dragCloned = true)
	{
		if (furns == null)
		{
			yield break;
		}

		MultiselectManager.Unselect();

		List<POPObject> cloned = new List<POPObject>();
		for (int i = 0; i < furns.Count; i++)
		{
			POPObject fcClon = null;
			yield return furns[i].OnlyCloneThis(furns[i].transform.localPosition + shift, furns[i].eulerOf3DObject, (POPObject fc) =>
			{
				fcClon = fc;
			}, null);

			if (fcClon == null) continue;

			cloned.Add(fcClon);

			if (URGui.in3D)
			{
				while (fcClon.Loading)
				{
					yield return null;
				}
			}
		}

		GroupControl gr = myFloor.AddGroup();
		gr.Name = Name;
		gr.SetupOptions(GetOptions());
		gr.AddFurnitures(cloned);

		yield return null;

		gr.UpdateSize();

		UndoRedo.InsertIntoUndoRedo(new URAddPOPObj(gr, true));

		if (_dragCloned)
		{
			MultiselectManager.Selected = gr;
			gr.TryDragSelected(true);
		}
	}

	/// <summary>
	/// pos and eul are not read. The copy is an exact clipboard round trip of the group's current
	/// state, placed on a new group from the floor.
	/// </summary>
	public override IEnumerator OnlyCloneThis(Vector3 pos, Vector3 eul, Action<POPObject> callback, Action<List<ICommand>> urAction)
	{
		myFloor.AddGroup().DeserializeFromClipBoard(JSON.JsonDecodeH(SerializeToClipBoard()), urAction);

		yield break;
	}

	/// <summary>
	/// Members are parented during the move, so they keep their offsets from the group.
	/// </summary>
	public override void MoveToPosition(Vector3 pos)
	{
		GoParent();
		transform.localPosition = pos;
		UnParent();
		UpdatePositions3D();
	}

	public void FlipGroup(Vector3 center, Vector3 normal)
	{
		HiddenControlPanel.FlipFurnitures(furns, center, normal, false);
		UpdateSize();
		UpdatePositions3D();
		UpdateEulerFor3D();
	}

	/// <summary>
	/// Maps each member's GameObject to the layer it had before DropLayersOn. The map is emptied on
	/// every drop and every restore.
	/// </summary>
	Dictionary<GameObject, int> savedLayers;

	void DropLayersOn(int layer)
	{
		if (furns == null) return;

		int dropLayer = LayerMask.NameToLayer("Ignore Raycast");
		if (savedLayers == null)
		{
			savedLayers = new Dictionary<GameObject, int>();
		}
		else
		{
			savedLayers.Clear();
		}

		for (int i = 0; i < furns.Count; i++)
		{
			if (furns[i] == null) continue;

			savedLayers.Add(furns[i].gameObject, furns[i].gameObject.layer);
			CUtility.SetLayer(furns[i].gameObject, dropLayer);
			Debug.LogWarning(furns[i]);
		}
	}

	void RestoreLayers()
	{
		if (savedLayers == null) return;

		foreach (var kv in savedLayers)
		{
			// Members destroyed during the drag are skipped.
			if (kv.Key == null) continue;
			CUtility.SetLayer(kv.Key, kv.Value);
		}

		savedLayers.Clear();
	}

	/// <summary>
	/// Must be paired with UnParent. Between the two calls, changes to the group transform move
	/// every non-null member.
	/// </summary>
	void GoParent()
	{
		if (furns == null)
		{
			return;
		}

		for (int i = 0; i < furns.Count; i++)
		{
			if (furns[i] == null) continue;

			furns[i].transform.parent = transform;
		}
	}

	/// <summary>
	/// Members become siblings of the group, with their world poses unchanged.
	/// </summary>
	void UnParent()
	{
		if (furns == null)
		{
			return;
		}

		for (int i = 0; i < furns.Count; i++)
		{
			if (furns[i] == null) continue;

			furns[i].transform.parent = transform.parent;
		}
	}

	/// <summary>
	/// Pairs with UnParent3D. Members without a 3D instance are skipped, and reading Root3D builds
	/// the group's 3D object if needed.
	/// </summary>
	public void GoParent3D()
	{
		if (furns == null)
		{
			return;
		}

		for (int i = 0; i < furns.Count; i++)
		{
			if (furns[i] == null) continue;

			if(furns[i].instanceGO != null)
			{
				furns[i].instanceGO.transform.SetParent(Root3D.transform);
			}
		}
	}

	public void UnParent3D()
	{
		if (furns == null)
		{
			return;
		}

		for (int i = 0; i < furns.Count; i++)
		{
			if (furns[i] == null) continue;

			if (furns[i].instanceGO != null)
			{
				furns[i].instanceGO.transform.SetParent(Root3D.transform.parent);
			}
		}
	}

	/// <summary>
	/// The members' 3D instances are parented under Root3D only while ShowMaterialForGO runs, so it
	/// covers them as part of the group.
	/// </summary>
	public void UpdateHightlight3D()
	{
		Root3D.SendMessage("UpdateHightlight", SendMessageOptions.DontRequireReceiver);
		GoParent3D();
		MaterialSetterGUI.ShowMaterialForGO(Root3D, true, true);
		UnParent3D();
	}

	/// <summary>
	/// Does nothing if the instance already exists. The new object is placed under the floor,
	/// copies the group's pose, and links back to this group through Reference22D.object2D and
	/// POPObjectPart.myPObject.
	/// </summary>
	public void Build3D()
	{
		if (instanceGO != null) return;
		instanceGO = new GameObject("Group3D_" + id.ToString());
		instanceGO.tag = "Group";
		myFloor.Place3DObjectUnderThis(instanceGO, false);
		instanceGO.transform.localPosition = transform.localPosition;
		instanceGO.transform.rotation = transform.rotation;

		instanceGO.AddComponent<ShowHintClickMe>();

		var tr = instanceGO.AddComponent<Reference22D>();
		tr.object2D = gameObject;

		instanceGO.AddComponentIfNotExists<POPObjectPart>().myPObject = this;
		instanceGO.layer = LayerMask.NameToLayer("3DMoveObjects");
	}

	/// <summary>
	/// The 3D object is built on demand, so reading this property is never just a lookup when no
	/// instance exists.
	/// </summary>
	public GameObject Root3D
	{
		get
		{
			if (instanceGO != null) return instanceGO;
			Build3D();
			return instanceGO;
		}
	}

	void OnDrawGizmos()
	{
		// The gizmo is drawn at the world position with the bounds size and does not show the
		// group's rotation.
		Gizmos.DrawWireCube(transform.position, bbGroup.size);
	}


}
