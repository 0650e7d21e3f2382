/*
 * Copies the current selection into a static buffer of serialized entries, each holding the
 * object's type and its offset from the selection's floor-level center. Paste rebuilds each entry
 * as a new object on a floor, then a coroutine drags the set under the cursor until a left click
 * places it or Escape or a right click cancels it. A placement is recorded as one undo entry.
 * Duplicate clones the selection shifted by duplicateDelta, but only after AddToClipBoard has
 * armed it. The pasted flag blocks a second paste while a drag or commit is still running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class ClipboardManager
{
	/// <summary>
	/// True from the moment Paste creates objects until DragObjects commits or cancels them; Paste
	/// does nothing while it is set.
	/// </summary>
	private static bool pasted = false;

	/// <summary>
	/// Stays null until the first non-empty Copy, and each later Copy replaces it whole, so the
	/// same buffer can be pasted many times.
	/// </summary>
	private static List<clipBoardItem> hBuffer;

	/// <summary>
	/// Offset added to each clone's local position in DuplicateObject, and also broadcast to the
	/// selected object's UpdateCenter after duplicating.
	/// </summary>
	public static Vector3 duplicateDelta;

	/// <summary>
	/// Set by AddToClipBoard and cleared by ResetDuplicatedItem; Duplicate exits at once while it
	/// is false.
	/// </summary>
	public static bool allowDuplicate = false;

	public static bool InProcess
	{
		get { return pasted; }
	}

	/// <summary>
	/// Filled at the start of DragObjects, so the 3D branch of RaycastPos relies on DragObjects
	/// running before it is read.
	/// </summary>
	private static int castIn3DMask;
	/// <summary>
	/// In 2D the cursor ray is cut with the plan plane; in 3D it hits the layers in castIn3DMask,
	/// and the hit details are dropped.
	/// </summary>
	private static Vector3 RaycastPos
	{
		get 
		{
			if (URGui.in2D)
			{
				return FUtilities.MouseRayToPlanePos;
			}
			else
			{
				RaycastHit hit;
				return FUtilities.MouseRayToMask(castIn3DMask, out hit);
			}
		}
	}

	/// <summary>
	/// Each pair's Value is the object's offset from the cursor point, and the loop below advances
	/// one frame per iteration.
	/// </summary>
	private static IEnumerator DragObjects(List<KeyValuePair<POPObject, Vector3>> pastedObjs)
	{
		castIn3DMask = LayerMask.GetMask("MainPlane", "floor", "ceil", "Wall3D");

		bool doUpdateHoveredWall = false;
		// Holes are laid side by side: each adds its width plus a 0.05 gap, e.g. widths 0.9 and
		// 1.0 give 2.0, so the correction starts at -1.0 to center the row on the cursor.
		float holeWidthSum = 0.0f;

		for(int i = 0; i < pastedObjs.Count; i++)
		{
			if (pastedObjs[i].Key is UFHole)
			{
				holeWidthSum += (pastedObjs[i].Key as UFHole).width + 0.05f;
				doUpdateHoveredWall = true;
			}
			pastedObjs[i].Key.BeforeSimpleDrag();
		}

		// The correction is passed by ref through the holes in list order, so the order of
		// pastedObjs matters.
		float holesCorrection = -holeWidthSum * 0.5f;
		for (int i = 0; i < pastedObjs.Count; i++)
		{
			if (pastedObjs[i].Key is UFHole)
			{
				(pastedObjs[i].Key as UFHole).CalculateStartDiff(ref holesCorrection);
			}
		}

		Vector3 pos = RaycastPos;
		bool placed = false;

		do
		{
			// Yields before reading input, so each iteration handles a fresh frame.
			yield return null;

			pos = RaycastPos;
			if (doUpdateHoveredWall)
			{
				PlanManager.hoveredWall = FUtilities.FindClosestWall(pos);
			}

			// Breaking here skips this frame's move, but pos already holds this frame's point,
			// which the limit check below uses.
			if (InputVCR.handler.GetMouseButtonDown(0))
            {
				placed = true;
				break;
			}

			// Reset every frame so the holes start from the same correction each time.
			holesCorrection = -holeWidthSum * 0.5f;

            for (int i = 0; i < pastedObjs.Count; i++)
            {
				if (pastedObjs[i].Key is UFHole)
						(pastedObjs[i].Key as UFHole).SimpleDrag(pos + pastedObjs[i].Value, ref holesCorrection);
				else
				{	pastedObjs[i].Key.SimpleDrag(pos + pastedObjs[i].Value);
					pastedObjs[i].Key.ChooseColor();
				}
			}
		}
		// The loop ends on Escape or a right-button press; reaching here that way leaves placed
		// false.
		while (!InputVCR.handler.GetKeyDown(KeyCode.Escape)
			&& !InputVCR.handler.GetMouseButtonDown(1));

		// Cancel path: every pasted object is destroyed and no undo entry is made.
		if (!placed)
		{
			for (int i = 0; i < pastedObjs.Count; i++)
			{
				pastedObjs[i].Key.DestroyThis();
			}

			pasted = false;
			yield break;
		}

		// Commit path: objects whose final spot is outside the space limit are destroyed and left
		// out of the undo list.
		List<ICommand> urs = new List<ICommand>();
		for(int i = 0; i < pastedObjs.Count; i++)
        {
			if (pastedObjs[i].Key == null) continue;

			if (SpaceLimiter.OutOfLimit(pos + pastedObjs[i].Value, false))
			{
				pastedObjs[i].Key.DestroyThis();
				continue;
            }

			// Waits frame by frame until the group reports its furniture is no longer parented,
			// then records an add command for each furniture ahead of the group's own command.
			if (pastedObjs[i].Key is GroupControl)
			{
				while ((pastedObjs[i].Key as GroupControl).FurnitureParented)
                {
					yield return null;
                }
				var furnitures = ( pastedObjs[i].Key as GroupControl).Furnitures;
				if (furnitures != null)
				{
					for (int j = 0; j < furnitures.Count; j++)
						urs.Add(new URAddPOPObj(furnitures[j], true));
				}
			}
			else if (pastedObjs[i].Key is UFHole)
			{
				(pastedObjs[i].Key as UFHole).DropDragStartPos();
			}
			
            // Every kept object updates its room and ends the drag before its add command is
            // recorded.
            pastedObjs[i].Key.UpdateMyRoom();
            pastedObjs[i].Key.AfterSimpleDrag();
            urs.Add(new URAddPOPObj(pastedObjs[i].Key, true));
		}

		// One URList undoes the whole paste at once; pasted is cleared only here, so paste stays
		// blocked while groups are being waited on.
		UndoRedo.InsertIntoUndoRedo(new URList(urs, false));
		pasted = false;
	}


	/// <summary>
	/// Picks the first source that has something: the 2D multiselection, the 3D multiselection
	/// mapped to their plan objects with nulls dropped, the single selection, then the 2D object
	/// selected in the 3D controls. Returns an empty list when nothing is selected.
	/// </summary>
	private static List<POPObject> GetSelected()
	{
		List<POPObject> goses = new List<POPObject>();

		if (MultiselectManager.HasSelected)
		{
			goses.AddRange(MultiselectManager.GetSelected);
		}
		else if (MultiselectManager.HasSelected3D)
        {
			var selected = MultiselectManager.GetSelected3D;
            for (int i = 0; i < selected.Count; i++)
            {
                POPObject pobj = selected[i].myPObject;
                if (pobj != null)
                {
                    goses.Add(pobj);
                }
            }
        }
		else if (MultiselectManager.Selected != null)
		{
			goses.Add(MultiselectManager.Selected);
		}
		else if (Controls3DManager.selected2DObject != null)
		{
			goses.Add(CUtility.GetPOPObject(Controls3DManager.selected2DObject));
		}
		return goses;
	}


	/// <summary>
	/// Copy runs first because destroying the selection first would leave nothing to copy.
	/// </summary>
	public static void Cut(Floor floor)
	{
		Copy();
		HotKeysManager.DestroySelected(floor, true);
	}

	public static void Copy()
	{
		var goses = GetSelected();

		Copy(goses);
	}

	private static void Copy(List<POPObject> goses)
	{
		// An empty selection leaves the previous buffer untouched.
		if (goses == null || goses.Count <= 0)
			return;

		hBuffer = new List<clipBoardItem>();

		// Обчислення середньої (центральної) точки копіюваних об"єктів
		Vector3 center = Vector3.zero;
		// Example: centers (0,1,0) and (4,3,2) average to (2,2,1), flattened to (2,0,1), giving
		// deltas (-2,1,-1) and (2,3,1).
		for (int i = 0; i < goses.Count; i++)
		{
			if (goses[i] == null) continue;

			if (i == 0)
			{
				center = goses[i].Center;
			}
			else
			{
				center += goses[i].Center;
			}		
		}
		center = center / goses.Count;
		center.y = 0; // Зачищення них. координат
		for (int i = 0; i < goses.Count; i++)
		{
			POPObject item = goses[i];
			if (item == null) continue;
			// Walls count toward the center above but are never stored.
			if (item is UFWallsPlan) continue;

			clipBoardItem cb;
			cb.delta = goses[i].Center - center; // Різниця між поточним об"єктом і середньою точкою
			cb.type = item.GetType(); // Тип об"єкту
			// Groups use their own clipboard form, which PasteGroup reads back with
			// DeserializeFromClipBoard.
			if (item is GroupControl) // Серіалізація
				cb.obj = (item as GroupControl).SerializeToClipBoard();
			else cb.obj = item.Serialize();
			hBuffer.Add(cb);
		}
	}

	/// <summary>
	/// Does not touch the buffer; it only arms Duplicate with the offset.
	/// </summary>
	public static void AddToClipBoard(Vector3 _delta)
	{
		allowDuplicate = true;
		duplicateDelta = _delta;
	}

	/// <summary>
	/// Entries that fail to rebuild are dropped. With startDrag false, pasted is cleared at once
	/// and objects stay where they were created. The callback runs only when something was created,
	/// right after the drag starts and so before placement.
	/// </summary>
	public static void Paste(Floor floor, Action<List<KeyValuePair<POPObject, Vector3>>> _onPaste = null, bool startDrag = true)
	{
		if (hBuffer == null) return;
		if (hBuffer.Count > 0 && !pasted)
		{
			List<KeyValuePair<POPObject, Vector3>> goses = new List<KeyValuePair<POPObject, Vector3>>();
			for (int i = 0; i < hBuffer.Count; i++)
			{
				if (hBuffer[i].obj != null)
				{
					var kv = PasteItem(floor, hBuffer[i].obj, hBuffer[i].delta, hBuffer[i].type);
					if (kv.Key != null)
					{
						goses.Add(kv);
					}
				}
			}
			pasted = true;
			if (goses.Count > 0)
			{
				if (startDrag)
				{
					CommonHelper.RunCoroutine(DragObjects(goses), () => {});
				}
				else pasted = false;
				_onPaste?.Invoke(goses);
			}
			else pasted = false;
		}
	}

	/// <summary>
	/// Doors and windows get a zero offset, so they follow the cursor itself. Unmatched types, and
	/// tables when the tariff forbids them, return a default pair with a null Key, which Paste
	/// discards.
	/// </summary>
	private static KeyValuePair<POPObject, Vector3> PasteItem(Floor floor, string _pobj, Vector3 _delta, Type _type)
	{
		KeyValuePair<POPObject, Vector3> pobj = new KeyValuePair<POPObject, Vector3>();

		if (_type == typeof(FurnitureControl))// Вставка Мебели
			pobj = new KeyValuePair<POPObject, Vector3>(PasteFurniture(floor, JSON.JsonDecodeH(_pobj)), _delta);
		else if (_type == typeof(UFDoor))// Вставка двери
			pobj = new KeyValuePair<POPObject, Vector3>(PasteDoor(JSON.JsonDecodeH(_pobj)), Vector3.zero);
		else if (_type == typeof(UFWindow))// Вставка окна
			pobj = new KeyValuePair<POPObject, Vector3>(PasteWindow(JSON.JsonDecodeH(_pobj)), Vector3.zero);
		else if (_type == typeof(GroupControl))// Вставка группы
			pobj = new KeyValuePair<POPObject, Vector3>(PasteGroup(floor, JSON.JsonDecodeH(_pobj)), _delta);
		else if (_type == typeof(AdvContour))// Вставка расширенного контура
			pobj = new KeyValuePair<POPObject, Vector3>(PasteAdvContour(floor, JSON.JsonDecodeH(_pobj)), _delta);
		else if (_type == typeof(LightSourceControl)) // Вставка источника света
			pobj = new KeyValuePair<POPObject, Vector3>(PasteLightSource(floor, JSON.JsonDecodeH(_pobj)), _delta);
		else if (_type == typeof(Figure2D)) // Вставка 2d объекта
			pobj = new KeyValuePair<POPObject, Vector3>(PasteFigure2D(floor, JSON.JsonDecodeH(_pobj)), _delta);
		else if (_type == typeof(PolygonalChain)) // Вставка ломаной
			pobj = new KeyValuePair<POPObject, Vector3>(PastePolygonalChain(floor, JSON.JsonDecodeH(_pobj)), _delta);
		else if (_type == typeof(LabelControl)) // Вставка надписи
			pobj = new KeyValuePair<POPObject, Vector3>(PasteLabelControl(floor, JSON.JsonDecodeH(_pobj)), _delta);
		else if (_type == typeof(RoofObject)) // Вставка крыши
			pobj = new KeyValuePair<POPObject, Vector3>(PasteRoof(floor, JSON.JsonDecodeH(_pobj)), _delta);
		else if (_type == typeof(DrawedTable) && StoreManager.Tariff.AllowAddTables) // Вставка таблицы
			pobj = new KeyValuePair<POPObject, Vector3>(PasteTable(floor, JSON.JsonDecodeH(_pobj)), _delta);
		else if (_type == typeof(DimensionLine)) // Вставка отрезка
			pobj = new KeyValuePair<POPObject, Vector3>(PasteDimLine(floor, JSON.JsonDecodeH(_pobj)), _delta);
		else if (_type == typeof(NoteObject)) // Вставка стикера
			pobj = new KeyValuePair<POPObject, Vector3>(PasteNoteObject(floor, JSON.JsonDecodeH(_pobj)), _delta);

		return pobj;
	}

	/// <summary>
	/// One buffered entry: the concrete type chooses the rebuild path in PasteItem, obj is the
	/// serialized text, and delta is the offset from the copy center.
	/// </summary>
	private struct clipBoardItem
	{
		public Type type;
		public string obj;
		public Vector3 delta;
	}

	public static void ResetDuplicatedItem()
    {
		allowDuplicate = false;	
	}


	/// <summary>
	/// Each selected object in the 2D or 3D list is cloned in its own coroutine, and a counter
	/// raised by the completion callbacks holds this routine until all have finished. A single
	/// selection is waited on by a flag in 2D and inline in 3D. All collected commands go into one
	/// undo entry.
	/// </summary>
	public static IEnumerator Duplicate()
	{
		if (! allowDuplicate) yield break;

		List<ICommand> commands = new List<ICommand>();
		bool end = false;

		if (URGui.in2D)
		{
			if (MultiselectManager.selectedObjectsList2D.Count > 0)
			{
				int duplicatedCount = 0;
				for (int i = 0; i < MultiselectManager.selectedObjectsList2D.Count; i++)
				{
					CommonHelper.RunCoroutine(DuplicateObject(MultiselectManager.selectedObjectsList2D[i], (ur) => { commands.AddRange(ur); }), () => { duplicatedCount++; });
				}
				while (duplicatedCount < MultiselectManager.selectedObjectsList2D.Count)
                {
					yield return null;
                }
			}
			else if (MultiselectManager.Selected != null)
			{
				end = false;
				CommonHelper.RunCoroutine(DuplicateObject(MultiselectManager.Selected, (ur) => { commands.AddRange(ur); }), () => { end = true; });
				while (!end)
					yield return null;
			}
		}
		else
        {
			if (MultiselectManager.selectedObjectsList3D.Count > 0)
			{
				int duplicatedCount = 0;
				for (int i = 0; i < MultiselectManager.selectedObjectsList3D.Count; i++)
				{
					CommonHelper.RunCoroutine(DuplicateObject(MultiselectManager.selectedObjectsList3D[i].myPObject, (ur) => { commands.AddRange(ur); }), () => { duplicatedCount++; });
				}
				while (duplicatedCount < MultiselectManager.selectedObjectsList3D.Count)
				{
					yield return null;
				}
			}
			else if (MultiselectManager.Selected != null)
			{
				yield return DuplicateObject(MultiselectManager.Selected, (ur) => { commands.AddRange(ur); });
			}
		}

		if (MultiselectManager.Selected != null)
		{
			MultiselectManager.Selected.BroadcastMessage("UpdateCenter", duplicateDelta, SendMessageOptions.DontRequireReceiver);
		}
		UndoRedo.InsertIntoUndoRedo(new URList(commands, true));
	}

	/// <summary>
	/// Returns without calling addUR when the object is null, not duplicatable, or its shifted
	/// position is outside the limit. The clone is made at the pose of instanceGO when present,
	/// otherwise the object's own transform; then p's undo state is taken before p is moved by
	/// duplicateDelta, so GetUR can record the move.
	/// </summary>
	private static IEnumerator DuplicateObject(POPObject p, Action<List<ICommand>> addUR)
	{
		if (p == null || p.isDuplicatable == false
			|| SpaceLimiter.OutOfLimit(p.transform.localPosition + duplicateDelta, false))
        {
			yield break;
        }

		List<ICommand> commands = new List<ICommand>();

		Transform link;
		if (p.instanceGO != null) link = p.instanceGO.transform; else link = p.transform;

		yield return p.OnlyCloneThis(link.localPosition, link.eulerAngles, null, (urs) => { commands.AddRange(urs); });
		p.InitURState();
		p.MoveToPosition(p.transform.localPosition + duplicateDelta);
		p.Update3D();
		FUtilities.AddIfNotNull<ICommand>(commands, p.GetUR());

		addUR?.Invoke(commands);
	}

	/// <summary>
	/// Shared pattern for the catalog-based pastes: decode the record, reset its id to 0, find the
	/// catalog lot by id, ask the floor for a new object, then apply the record; a null at any step
	/// returns null. The same list is passed for both dependency refs.
	/// </summary>
	private static POPObject PasteFurniture(Floor floor, Hashtable currH)
	{
		if (currH == null) return null;

		List<string> dependIds = new List<string>();
		FSFurniture fsfurn = new FSFurniture(currH, ref dependIds, ref dependIds);
		if (fsfurn == null) return null;
		fsfurn.id = 0;

		Lot catalogLot = CatalogObjectStatic.FindLotById(fsfurn.lotId);
		if (catalogLot == null) return null;

		FurnitureControl furn = floor.AddFurniture(catalogLot, true, true, false);
		if (furn == null) return null;

		furn.UpdateFromFS(fsfurn, null);
		return furn;
	}

	private static POPObject PasteLightSource(Floor floor, Hashtable currH)
	{
		if (currH == null) return null;

		List<string> dependIds = new List<string>();
		FSLightSource fslight = new FSLightSource(currH, ref dependIds, ref dependIds);
		if (fslight == null) return null;
		fslight.id = 0;

		Lot catalogLot = CatalogObjectStatic.FindLotById(fslight.lotId);
		if (catalogLot == null) return null;

		LightSourceControl obj = floor.AddLightSource(catalogLot, 0, true);
		if (obj == null) return null;

		obj.UpdateFromFS(fslight, null);
		return obj;
	}

	/// <summary>
	/// Needs no catalog lot; the floor creates an empty figure that the record then fills.
	/// </summary>
	private static POPObject PasteFigure2D(Floor floor, Hashtable currH)
	{
		if (currH == null) return null;

		FSFigure2D figure2D = new FSFigure2D(currH);
		if (figure2D == null) return null;
		figure2D.id = 0;

		Figure2D obj = floor.AddFigure2D(0, true);
		if (obj == null) return null;

		obj.UpdateFromFS(figure2D, null);
		return obj;
	}

	private static POPObject PasteDimLine(Floor floor, Hashtable currH)
	{
		if (currH == null) return null;

		FSDimensionLine dimLine = new FSDimensionLine(currH);
		if (dimLine == null) return null;
		dimLine.id = 0;

		DimensionLine obj = floor.AddDimensionLine(0, true);
		if (obj == null) return null;

		obj.UpdateFromFS(dimLine, null, true);
		return obj;
	}

	private static POPObject PasteNoteObject(Floor floor, Hashtable currH)
	{
		if (currH == null) return null;

		FSNoteObject note = new FSNoteObject(currH);
		if (note == null) return null;
		note.id = 0;

		NoteObject obj = floor.AddNoteObject(0, true);
		if (obj == null) return null;

		obj.UpdateFromFS(note, null, true);
		return obj;
	}

	/// <summary>
	/// The table is created with 3 and 4 as arguments, then overwritten from the record.
	/// </summary>
	private static POPObject PasteTable(Floor floor, Hashtable currH)
	{
		if (currH == null) return null;

		List<string> dependIds = new List<string>();
		FSDrawedTable table = new FSDrawedTable(currH, ref dependIds);
		if (table == null) return null;
		table.id = 0;

		DrawedTable obj = floor.AddDrawedTable(0, 3, 4, true);
		if (obj == null) return null;

		obj.UpdateFromFS(table, null);
		return obj;
	}

	private static POPObject PastePolygonalChain(Floor floor, Hashtable currH)
	{
		if (currH == null) return null;

		FSPolygonalChain fsChain = new FSPolygonalChain(currH);
		if (fsChain == null) return null;
		fsChain.id = 0;

		PolygonalChain obj = floor.AddPolygonalChain(0, true);
		if (obj == null) return null;

		obj.UpdateFromFS(fsChain, null, false);
		return obj;
	}

	private static POPObject PasteLabelControl(Floor floor, Hashtable currH)
	{
		if (currH == null) return null;

		FSLabel fslabel = new FSLabel(currH);
		if (fslabel == null) return null;
		fslabel.id = 0;

		LabelControl label = floor.AddLabel(null, -1, true);
		if (label == null) return null;

		label.UpdateFromFS(fslabel, null);
		return label;
	}

	/// <summary>
	/// The lot is found through the record's lotid field.
	/// </summary>
	private static POPObject PasteRoof(Floor floor, Hashtable currH)
	{
		if (currH == null) return null;

		List<string> dependIds = new List<string>();
		FSRoof fsroof = new FSRoof(currH, ref dependIds);

		if (fsroof == null) return null;

		Lot catalogLot = CatalogObjectStatic.FindLotById(fsroof.lotid);
		if (catalogLot == null) return null;

		RoofObject obj = floor.AddRoof(catalogLot, true);
		if (obj == null) return null;

		obj.UpdateFromFS(fsroof, null);
		return obj;
	}

	/// <summary>
	/// The group is created first, then filled from the clipboard form written by
	/// SerializeToClipBoard.
	/// </summary>
	private static POPObject PasteGroup(Floor floor, Hashtable currH)
	{
		if (currH == null) return null;

		GroupControl newControl = floor.AddGroup(true);
		newControl.DeserializeFromClipBoard(currH, null);
		return newControl;
	}

	/// <summary>
	/// The wall id is reset and the door is bound to the wall nearest the cursor on the plan plane;
	/// with no wall a hint is shown and null returned. hoveredWall is set before CreateDoor runs,
	/// and the wall is assigned again after the record is applied.
	/// </summary>
	private static POPObject PasteDoor(Hashtable currH)
	{
		if (currH == null) return null;

		List<string> dependIds = new List<string>();
		FSDoor fsdoor = new FSDoor(currH, ref dependIds, ref dependIds);
		if (fsdoor == null) return null;
		fsdoor.id = 0;
		fsdoor.wallId = 0;

		Lot catalogLot = CatalogObjectStatic.FindLotById(fsdoor.lotID);
		if (catalogLot == null) return null;
		UFWallsPlan wall = FUtilities.FindClosestWall(FUtilities.MouseRayToPlanePos);
		if (wall == null)
		{
			UITHintManager.ShowHintFromTranslation("Error then past door!");
			return null;
		}
		PlanManager.hoveredWall = wall;
		UFDoor door = HoleManager.CreateDoor(catalogLot, InputVCR.handler.mousePosition, null, true);
		if (door == null) return null;

		door.UpdateFromFS(fsdoor, null);
		door.ChangeMyWall(wall);
		return door;
	}

	/// <summary>
	/// Same flow as PasteDoor, except CreateWindow is given the wall and the record directly.
	/// </summary>
	private static POPObject PasteWindow(Hashtable currH)
	{
		if (currH == null) return null;

		List<string> dependIds = new List<string>();
		FSWindow fswindow = new FSWindow(currH, ref dependIds, ref dependIds);
		if (fswindow == null) return null;
		fswindow.id = 0;
		fswindow.wallId = 0;

		Lot catalogLot = CatalogObjectStatic.FindLotById(fswindow.lotID);
		if (catalogLot == null) return null;
		UFWallsPlan wall = FUtilities.FindClosestWall(FUtilities.MouseRayToPlanePos);
		if (wall == null)
		{
			UITHintManager.ShowHintFromTranslation("Error then past window!");
			return null;
		}

		PlanManager.hoveredWall = wall;
		UFWindow window = HoleManager.CreateWindow(0, wall, fswindow);
		if (window == null) return null;

		window.UpdateFromFS(fswindow, null);
		window.ChangeMyWall(wall);
		return window;
	}

	/// <summary>
	/// Same catalog-based flow as PasteFurniture, creating an advanced contour from the lot.
	/// </summary>
	private static POPObject PasteAdvContour(Floor floor, Hashtable currH)
	{
		if (currH == null) return null;

		List<string> dependIds = new List<string>();
		FSAdvancedContour fsac = new FSAdvancedContour(currH, ref dependIds);
		if (fsac == null) return null;
		fsac.id = 0;
		Lot catalogLot = CatalogObjectStatic.FindLotById(fsac.lotId);
		if (catalogLot == null) return null;
		AdvContour ac = floor.AddAdvancedContour(catalogLot, true);
		ac.UpdateFromFS(fsac, null);
		return ac;
	}
}
