/*
 * Keeps the plan editor's selection in two static lists: POPObjects picked in the 2D plan and
 * POPObjectParts picked in the 3D view. A separate focused element is read through Selected, and
 * every static member reaches the scene through the handler instance that Awake sets. Clicks, keys
 * and drag frames go through CheckAddSelect in 2D or SelectObject in 3D. Those calls change the
 * lists, build ICommand lists and usually push them into UndoRedo as one URList. Each change only
 * raises SelectionChanged; LateUpdate turns that into one SelectionChangeHappened event per frame,
 * which drives the size drawer and settings panel. When the view mode changes, coroutines move the
 * selection between 2D and 3D, waiting until the 3D objects are built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class MultiselectManager : MonoBehaviour {
	/// <summary>
	/// The size drawer for the object whose info is shown. ShowSize destroys it and makes a new
	/// one, so at most one exists; HideSize destroys it.
	/// </summary>
	private SizeDrawerCommon sdc;
	public Material eresizeControl;
	public Material erotateControl;
	public Material eheightControl;
	public Material eoverfloorControl;
	public Material WallWidthControl;
	public static Material resizeControl;
	public static Material rotateControl;
	public static Material heightControl;
	public static Material overfloorControl;
	/// <summary>
	/// Mouse position at right-button press. On release it is compared with the current position,
	/// so a right click deselects only if the mouse moved less than 0.1 in between, not after a
	/// drag.
	/// </summary>
	private Vector3 posOnMouseRightDown = Vector3.zero;
	
	/// <summary>
	/// Raised from LateUpdate with the count of GeneralSelectedObjectsList. Start subscribes
	/// ShowInfoSelectedObjs, so the panels follow the selection with at most one frame of delay.
	/// </summary>
	public UnityAction<int> SelectionChangeHappened { get; set; }
	
	private ProjectEventsSubscriber flatSubscriber;
	/// <summary>
	/// Null until OnEnable has created the subscriber and it has received a flat; the 3D frame
	/// selection checks for null before using it.
	/// </summary>
	private Flat currentFlat => flatSubscriber?.CurrentFlat;

	/// <summary>
	/// Copy of the 2D selection taken when the switch to 3D starts. Send2DobjsToi3DIE reads it once
	/// the view is in 3D and then sets it to null.
	/// </summary>
	private List<POPObject> tempSelectedObjectsList2D;
	/// <summary>
	/// Selection colour with alpha 0.2, used to fill the drag frames. Start sets it, and the 3D
	/// frame sets it again in case the selection colour changed.
	/// </summary>
	private Color transp;
	private static List<POPObject> selectedObjectsList;
	
	/// <summary>
	/// Runs from SelectionChangeHappened. A count of 0 hides size and settings. A count of 1 takes
	/// the last non-null entry, drops its multiselect mark so it shows as a plain single selection,
	/// and focuses it. Larger counts focus the last entry and mark it as multiselected in 2D. If
	/// every entry has been destroyed, pobj is null: Select catches the exception from calling
	/// Select on null, and ShowSelectedInfo returns at once.
	/// </summary>
	private void ShowInfoSelectedObjs(int selectedCount) {
			if (selectedCount == 0) {
				HideSize();
				return;
			}
			
			if (selectedCount == 1) {
				POPObject pobj = GetLastNonNull();
				// AllowUnselect comes right before UnselectMS here, the same pairing used for
				// Escape and for undoing an unselect.
				if (pobj != null && pobj.msSelected) {
					AdvContour.AllowUnselect();
					pobj.UnselectMS();
				}

				Select(pobj);
				ShowSelectedInfo(pobj);
				return;
			}
			
			// >> MULTI-SELECTIOn
			POPObject lastObj = GetLastNonTable();
			// Select last object if its not
			if (lastObj != null && lastObj.msSelected == false && URGui.in2D) {
				lastObj.SelectMS();
			}
			AdvContour.AllowUnselect();
			Select(lastObj);
			ShowSelectedInfo(lastObj);
		}

		/// <summary>
		/// Order matters: the size drawer and settings are built for pobj first, then the total
		/// square, the object list and the settings frame are refreshed from the new state.
		/// </summary>
		private void ShowSelectedInfo(POPObject pobj) {
			if (pobj == null) {
				return;
			}
			ShowSize(pobj);
			ShowSettings(pobj);

			PlanObjectGUI.UpdateTotalSquare();
			UITObjectsList.UpdateSelected();
			SettingsOption.UpdateFrame();
		}

		/// <summary>
		/// The old drawer goes before the 3D check, so entering 3D still removes a 2D size drawer
		/// while no new one is created there.
		/// </summary>
		private void ShowSize(POPObject pobj) {
			if (sdc != null) {
				Destroy(sdc.gameObject);
			}
			if (URGui.in3D) {
				return;
			}
			sdc = SizeDrawerManager.CreateSizeDrawer(pobj);
			pobj.InvokeDrawOptionControl();
		}

		/// <summary>
		/// Also closes the settings panel. The drawer's field is not cleared, but Unity's null
		/// check on the destroyed object makes it read as null afterwards.
		/// </summary>
		private void HideSize() {
			if (sdc != null) {
				Destroy(sdc.gameObject);
			}
			
			PlanObjectGUI.CloseSettings();
		}
		

		/// <summary>
		/// Scans from the end so the most recently added object wins. Each read of
		/// GeneralSelectedObjectsList clears and refills a shared list, so the loop rebuilds it on
		/// every step; the result holds as long as the source lists do not change in between.
		/// </summary>
		public POPObject GetLastNonNull() {
			for (int i = GeneralSelectedObjectsList.Count - 1; i >= 0; i--) {
				POPObject curr = GeneralSelectedObjectsList[i];
				if (curr != null) {
					return curr;
				}
			}

			return null;
		}

		/// <summary>
		/// Uses the same backward scan as GetLastNonNull and returns the same object.
		/// </summary>
		public POPObject GetLastNonTable() {
			for (int i = GeneralSelectedObjectsList.Count - 1; i >= 0; i--) {
				POPObject curr = GeneralSelectedObjectsList[i];
				if (curr != null) {
					return curr;
				}
			}

			return null;
		}

		/// <summary>
		/// View-only flats get no settings. The loop removes destroyed entries and steps i back so
		/// the element that shifts into slot i is not skipped. Every remaining object gets
		/// SetOptionsStartData, and RequireReceiver makes Unity log an error for any object that
		/// lacks that method. The new or old settings UI is then chosen for pobj alone.
		/// </summary>
		public virtual void ShowSettings(POPObject pobj) {
			if (pobj.myFlat.ViewOnly) {
				return;
			}
			for (int i = 0; i < selectedObjectsList2D.Count; i++) {
				if (selectedObjectsList2D[i] == null) {
					selectedObjectsList2D.RemoveAt(i);
					--i;
				}
				else {
					selectedObjectsList2D[i].SendMessage("SetOptionsStartData", SendMessageOptions.RequireReceiver);	
				}
			}

			if (PlanObjectGUI.ShouldUseNewUIFor(pobj)) {
				UITMain.UITObjectSettings.ShowObjectSettings(pobj);
			} else {
				PlanObjectGUI.ShowSettingsFor(pobj);
			}
		}
		
		/// <summary>
		/// Switches the handler component on or off. While it is off, Update and LateUpdate stop,
		/// which pauses keyboard deselect, arrow moves and change events. Reads false when there is
		/// no handler.
		/// </summary>
		public static bool Enabled {
			get {
				if (handler != null) {
					return handler.enabled;
				}
				return false;
			}
			set {
				if (handler != null) {
					handler.enabled = value;
				}
			}
		}

		/// <summary>
		/// True only when the focused element is a DrawedTable; multiselected objects are not
		/// checked.
		/// </summary>
		public static bool SelectedHasDropReceiver => Selected is DrawedTable;
		/// <summary>
		/// The single focused element, kept apart from the multiselect lists. Setting it goes
		/// through CheckAddSelect, so the Ctrl/Shift state and undo recording apply, and assigning
		/// null clears the selection.
		/// </summary>
		public static POPObject Selected {
			get {
				if (handler == null) {
					return null;
				}
				return handler.selectedElement;
			}

			set {
				CheckAddSelect(value);
			}
		}
		
		/// <summary>
		/// Clears only the focused element, not the 2D or 3D lists. It dereferences handler
		/// directly, so Awake must have run.
		/// </summary>
		public static void Unselect() {
			if (handler.selectedElement != null) {
				handler.selectedElement.Unselect();
				handler.selectedElement = null;
			}
		}

		/// <summary>
		/// Replaces the focused element. With pobj null, the Select call on the null field throws;
		/// the exception is caught and logged, and selectedElement stays null.
		/// </summary>
		private static void Select(POPObject pobj) {
			try {
				Unselect();
				handler.selectedElement = pobj;
				handler.selectedElement.Select();
			}
			catch (Exception ex) {
				Debug.Log(ex.Message);
			}
		}

		/// <summary>
		/// Same as CheckAddSelect with its defaults, so the change is recorded in UndoRedo and
		/// follows Ctrl/Shift.
		/// </summary>
		public static void SetSelectWithUR(POPObject obj) {
			CheckAddSelect(obj);
		}
		
		private POPObject selectedElement;
		/// <summary>
		/// Singleton instance set in Awake; most static members dereference it without a check.
		/// </summary>
		public static MultiselectManager handler;

		/// <summary>
		/// Any number of changes in one frame produce a single event. The flag is reset whether or
		/// not the event fired.
		/// </summary>
		private void CheckForSendSelectedChage() {
			if (SelectionChanged) {
				handler.SelectionChangeHappened?.Invoke(GeneralSelectedObjectsList.Count); // group
			}

			SelectionChanged = false;
		}
		
		/// <summary>
		/// Input is ignored in 3D and while clipboard work, the editor GUI or UITMain blocks
		/// deselect. Arrow moves also pause while an input field has focus, so arrow keys typed
		/// into it do not move objects.
		/// </summary>
		private void Update() {
			if (URGui.in3D || ClipboardManager.InProcess || WECommonGUI.isActive || UITMain.DisableDeselect) {
				return;
			}
			DeselectByRightClickOrESC();
			if (!GLobalUI.FocusInInputField) {
				MoveSelectedElementWithArrowButtons();
			}
		}

		private void LateUpdate() {
			CheckForSendSelectedChage();
		}

		/// <summary>
		/// Right click and Escape both go through CheckAddSelect(null): with no Ctrl/Shift held
		/// that clears the whole selection as one undo entry, and with Ctrl/Shift held null returns
		/// without changes.
		/// </summary>
		private void DeselectByRightClickOrESC() {
			if (InputVCR.handler.GetMouseButtonDown(1)) {
				posOnMouseRightDown = InputVCR.handler.mousePosition;
			}

			if (InputVCR.handler.GetMouseButtonUp(1)) {
				if ((posOnMouseRightDown - InputVCR.handler.mousePosition).magnitude < .1f) {
					CheckAddSelect(null);
				}
			}
			
			if (InputVCR.handler.GetKeyDown(KeyCode.Escape)) {
				AdvContour.AllowUnselect();
				CheckAddSelect(null);
			}
		}

		/// <summary>
		/// Moves only the focused element, one step per key press, and only while Ctrl is held. The
		/// step is 0.01; Alt makes it 0.001 and Shift 0.1, and Alt wins when both are held. Up/Down
		/// move along world forward (z) and Right/Left along x.
		/// </summary>
		private void MoveSelectedElementWithArrowButtons() {
			if (Selected != null) {
				if (HotKeysManager.ControlDown) {
					float k = 0.01f;
					if (HotKeysManager.AltDown) k *= .1f;
					else if (HotKeysManager.ShiftDown) k *= 10;

					if (InputVCR.handler.GetKeyDown(KeyCode.UpArrow)) {
						Selected.Translate(Vector3.forward * k);
					}

					if (InputVCR.handler.GetKeyDown(KeyCode.DownArrow)) {
						Selected.Translate(Vector3.forward * -k);
					}

					if (InputVCR.handler.GetKeyDown(KeyCode.RightArrow)) {
						Selected.Translate(Vector3.right * k);
					}

					if (InputVCR.handler.GetKeyDown(KeyCode.LeftArrow)) {
						Selected.Translate(Vector3.right * -k);
					}
				}
			}
		}

		/// <summary>
		/// In 2D, when pobj is not already focused, this builds an unselect command for the
		/// previous focus and a select command for pobj, then focuses pobj. The commands are
		/// returned, not inserted, so the caller must record them. In 3D it calls SelectObject,
		/// which records undo on its own, and returns an empty list. Null input returns null rather
		/// than an empty list.
		/// </summary>
		public static List<ICommand> SelectAndReturnUR(POPObject pobj) {
			if (pobj == null) {
				return null;
			}

			List<ICommand> urs = new List<ICommand>();
			if (URGui.in3D) {
				if (pobj.instanceGO != null) {
					SelectObject(pobj.instanceGO);
				}
			}
			else { //F2D
				if (pobj != handler.selectedElement) {
					if (handler.selectedElement != null) {
						urs.Add(new URUnSelectObject(handler.selectedElement));
					}

					urs.Add(new URSelectObject(pobj));
					Select(pobj);
				}
			}
			return urs;
		}
		
		/// <summary>
		/// An out-of-limit hover shows a hint and stops. A locked hover only shows a hint and still
		/// falls through, so CheckAddSelect receives Hovered, and a null Hovered clears the
		/// selection.
		/// </summary>
		public static void SelectHovered() {
			if (HoverManager.Hovered != null && HoverManager.Hovered.IsOutOfLimit) {
				UITHintManager.ShowHintFromTranslation("object outside the grid");
				return;
			}

			if (HoverManager.LockedHovered != null) {
				UITHintManager.ShowHintFromTranslation("object locked");
			}

			CheckAddSelect(HoverManager.Hovered);
		}

		/// <summary>
		/// Wired to a plain left click in 2D. Only walls and rooms are selected; any other hovered
		/// object, or none, leaves the selection as it is.
		/// </summary>
		public static void SelectWallOrRoom() {
			if (HoverManager.Hovered != null && HoverManager.Hovered.IsOutOfLimit) {
				UITHintManager.ShowHintFromTranslation("object outside the grid");
				return;
			}
			
			var hovered = HoverManager.Hovered;
			if (hovered is UFWallsPlan || hovered is Room) {
				CheckAddSelect(hovered);	
			}
		}

		/// <summary>
		/// Adapter for the MouseControl event, using the current modifier state.
		/// </summary>
		private static void ClickToNotLockedGameObject(GameObject go) {
			SelectObject(go);
		}
		
		/// <summary>
		/// Ctrl-mode toggling applies when Ctrl or Shift is held, unless the mouse is on a move
		/// axis so that dragging a gizmo never toggles selection.
		/// </summary>
		public static List<ICommand> SelectObject(GameObject forSelect) {
			return SelectObject(forSelect, HotKeysManager.ControlOrShiftDown && !ObjectHoverrHelper.mouseOnMoveAxis);
		}
		
		/// <summary>
		/// Handles 3D selection by GameObject. With ctrlDown, a click on an unlisted object adds it
		/// and a click on a listed object removes it. Without ctrlDown, the 3D list is cleared and
		/// forSelect becomes the only selection, recorded as unselect-previous plus select in one
		/// URList. Alt adds related objects: Ctrl+Alt on a wall adds all walls of its room, Alt
		/// alone on furniture adds furniture of the same room sharing the lot id. Only the non-Ctrl
		/// change path returns its commands; every other path returns an empty list.
		/// </summary>
		public static List<ICommand> SelectObject(GameObject forSelect, bool ctrlDown, bool addUndo = true) {
			if (forSelect != null) {
				if (ctrlDown) {
					if (!Contains3DObject(forSelect)) {
						// When the 3D list is empty, the first Ctrl click either records a select
						// and shows the material, or, if a clicked object already exists, adds
						// that object to the list so it becomes part of the group.
						if (!HasSelected3D) {
							if (MaterialSetterGUI.handler.clickedGO == null) {
								if (addUndo)
									UndoRedo.InsertIntoUndoRedo(new URSelectObject( forSelect, ctrlDown));
								
								MaterialSetterGUI.ShowMaterialForGO(forSelect);
							}
							else {
								AddToMultiSelect3D(MaterialSetterGUI.handler.clickedGO, true);
							}
						}

						// Makes forSelect the material target as well as a list member, so the
						// material balloon always shows the last object added.
						if (forSelect != MaterialSetterGUI.handler.clickedGO) {
							MaterialSetterGUI.handler.clickedGO = CUtility.GetPOPObjectPart(forSelect);
							AddToMultiSelect3D(forSelect, true);
							MaterialSetterGUI.ShowMaterialForGO(forSelect);
						}
					}
					else {
						RemoveFromMultiSelect3D(forSelect);
					}
					
					// SELECT ALL ROOM OBJECTS
					if (HotKeysManager.AltDown && HotKeysManager.ControlDown) {
						POPObject pobj = forSelect.GetPOPObject();
						if (pobj != null && pobj is UFWallsPlan) {
							Room room = (pobj as UFWallsPlan).GetRoomForPart(forSelect);
							if (room != null) {
								// select room walls
								for (int i = 0; i < room.wallsGO.Count; i++) {
									// removeIfExists is false so walls already in the list stay
									// selected instead of being toggled off.
									AddToMultiSelect3D(room.wallsGO[i], false);
								}
							}
						}
					}
				}
				else {
					// DeselectAll3D also drops the focused element and leaves the 2D list
					// untouched.
					if (HasSelected3D) {
						DeselectAll3D();
					}
					if(MaterialSetterGUI.handler.clickedGO != forSelect){
						List<ICommand> urs = new List<ICommand>(0);

						if (MaterialSetterGUI.handler.clickedGO != null) {
							urs.Add(new URUnSelectObject( MaterialSetterGUI.handler.clickedGO.gameObject, ctrlDown));
						}

						urs.Add(new URSelectObject(forSelect, ctrlDown));
						if (addUndo) {
							UndoRedo.InsertIntoUndoRedo(new URList(urs, false));	
						}
						
						MaterialSetterGUI.ShowMaterialForGO(forSelect, true);
						AddToMultiSelect3D(forSelect, true);

						// SELECT ALL LOT OBJECTS
						FurnitureControl fc = CUtility.GetPOPObject(forSelect) as FurnitureControl;
						if (HotKeysManager.AltDown && fc != null && fc.lot != null && fc.myRoom != null) {
							List<FurnitureControl> furnitures = fc.myRoom.GetFurnitures();
							if (furnitures != null) {
								for (int i = 0; i < furnitures.Count; i++) {
									if (furnitures[i] != null && furnitures[i].lot != null && furnitures[i].instanceGO != null && furnitures[i].lot.id == fc.lot.id) {
										AddToMultiSelect3D(furnitures[i].instanceGO, true);
									}
								}	
							}
						}
						
						return urs;
					}
				}
			}
			else {
				// A click on nothing clears the 3D selection unless a modifier is held, so
				// Ctrl/Shift clicks that miss keep the group.
				if (!HotKeysManager.ControlOrShiftDown) {
					CloseBaloonsAndDeselectAll3D(addUndo);
				}
			}

			return new List<ICommand>();
		}

		/// <summary>
		/// Central 2D selection entry. Objects with CanBeSelect false count as null. In toggle mode
		/// (Ctrl/Shift with checkCtrl, or addToSelectedPermanently) pobj is added or removed.
		/// Otherwise the selection is replaced; e.g. list [A,B] and a plain click on C give [Remove
		/// B, Remove A, Add C]. The commands go into one URList when addUR is set and the list is
		/// not empty, and are always returned so callers passing addUR false can merge them.
		/// </summary>
		public static List<ICommand> CheckAddSelect(POPObject pobj, bool addUR = true, bool checkCtrl = true, bool addToSelectedPermanently = false) {
			if (pobj != null && !pobj.CanBeSelect) {
				pobj = null;
			}

			List<ICommand> urs = new List<ICommand>();
			// When the focused element refuses to be unselected, the call only unselects it,
			// records a state-change entry if anything changed, and returns an empty list; the
			// requested object is not selected.
			if (handler.selectedElement != null && !handler.selectedElement.CanUnselectNow) {
				URChangeSelectStateTable changeState = new URChangeSelectStateTable(Selected);
				handler.selectedElement.Unselect();
				changeState.UpdateNewState();
				if (changeState.HasChanges()) {
					UndoRedo.InsertIntoUndoRedo(changeState);
				}

				return urs;
			}

			if ((checkCtrl && HotKeysManager.ControlOrShiftDown) || addToSelectedPermanently) {
				if (pobj == null) {
					return urs;
				}

				if (!selectedObjectsList2D.Contains(pobj)) {
					// Going from one selected object to two, the existing one is marked as
					// multiselected first, so both show the group marking.
					if (selectedObjectsList2D.Count == 1) {
						selectedObjectsList2D[0].SelectMS();
					}

					urs.Add(new URAddToMSObject(pobj));
					AddToSelectedObjectList(pobj);
				}
				else {
					urs.Add(new URRemoveFromMSObject(pobj));
					RemoveFromSelecteObjectsList(pobj);	
				}
				
				SettingsOption.UpdateFrame();
			}
			else {
				// Removal commands are built from the end, reverse of selection order, before
				// UnselectAll empties the list.
				for (int i = selectedObjectsList2D.Count - 1; i >= 0; i--) {
					urs.Add(new URRemoveFromMSObject(selectedObjectsList2D[i]));
				}
				UnselectAll();

				if (pobj != null) {
					urs.Add(new URAddToMSObject(pobj));
					AddToSelectedObjectList(pobj);
				}
			}

			if (addUR && urs.Count > 0) {
				UndoRedo.InsertIntoUndoRedo(new URList(urs, false));
			}

			return urs;
		}

		/// <summary>
		/// Adds without undo, skipping duplicates and objects outside the grid limit.
		/// </summary>
		public static void AddToMultiSelect(POPObject pobj) {
			if (!selectedObjectsList2D.Contains(pobj) && !pobj.IsOutOfLimit) {
				AddToSelectedObjectList(pobj);
			}
		}

		/// <summary>
		/// No undo is recorded; callers that need one add URRemoveFromMSObject themselves, as
		/// CheckAddSelect does.
		/// </summary>
		public static void RemoveFromSelecteObjectsList(POPObject pobj, bool checkForMultiSelect = true) {
			if (selectedObjectsList2D == null || pobj == null) {
				return;
			}

			selectedObjectsList2D.Remove(pobj);
			pobj.UnselectMS();

			if (checkForMultiSelect) {
				PlanObjectGUI.CheckForMultiSelect(pobj.gameObject, false);		
			}
			SelectionChanged = true;
		}

		/// <summary>
		/// Works on a copy because callers may pass selectedObjectsList2D itself (UnselectAll2D
		/// does), and Remove would change the list during the loop. Null entries are skipped and
		/// stay in the list.
		/// </summary>
		public static void RemoveFromSelecteObjectsList(List<POPObject> pobjList, bool checkForMultiSelect = true) {
			if (selectedObjectsList2D == null || pobjList == null) {
				return;
			}

			var copyPobjList = new List<POPObject>(pobjList);
			
			foreach (POPObject pobj in copyPobjList) {
				if (pobj == null) {
					continue;
				}
				selectedObjectsList2D.Remove(pobj);
				pobj.UnselectMS();
				if (checkForMultiSelect) {
					PlanObjectGUI.CheckForMultiSelect(pobj.gameObject, false);		
				}
			}
			copyPobjList.Clear();
			SelectionChanged = true;
		}
		
		public static bool shouldCheckUnselect = true;
		
		public static Color prevColor = Color.grey;
			
		/// <summary>
		/// Read-only projects ignore additions. The object is added only once, but SelectMS and the
		/// change flag run even when it was already in the list.
		/// </summary>
		private static void AddToSelectedObjectList(POPObject pobj) {
			if (URGui.CanEditProject == false) {
				return;
			}

			if (pobj == null) {
				return;
			}
			if (!selectedObjectsList2D.Contains(pobj)) {
				Debug.LogFormat("SELECT MS: {0}", pobj.name);
				selectedObjectsList2D.Add(pobj);
			}
			
			pobj.SelectMS();
			SelectionChanged = true;
		}

		/// <summary>
		/// Copies the input for the same reason as the removal overload.
		/// </summary>
		private static void AddToSelectedObjectList(List<POPObject> pobjList) {
			if (URGui.CanEditProject == false) {
				return;
			}

			if (pobjList == null) {
				return;
			}
			
			var copyPobjList = new List<POPObject>(pobjList);
			foreach (POPObject pobj in copyPobjList) {
				if (pobj == null) {
					continue;
				}
				
				if (!selectedObjectsList2D.Contains(pobj)) {
					Debug.LogFormat("SELECT MS: {0}", pobj.name);
					selectedObjectsList2D.Add(pobj);
				}
				
				pobj.SelectMS();
			}
			copyPobjList.Clear();
			
			SelectionChanged = true;
		}

		/// <summary>
		/// Returns without a handler. Otherwise it clears the debug bounds, then the 2D list and
		/// marks, then the 3D highlights, and finally the focused element. Only the 2D path sets
		/// SelectionChanged; the 3D path leaves that to its callers.
		/// </summary>
		public static void UnselectAll(bool unselectAll2d = true, bool unselectAll3d = true) {
			if (handler == null) {
				return;
			}
			
			handler.DI_bounds.Clear();
			if (unselectAll2d) {
				UnselectAll2D();
				SelectionChanged = true;
			}

			if (unselectAll3d) {
				UnselectAll3D();
			}
			Unselect();

			UITObjectsList.UpdateSelected();
		}
		/// <summary>
		/// The removal loop skips null entries, so the final Clear is what drops destroyed objects
		/// from the list.
		/// </summary>
		private static void UnselectAll2D() {
			RemoveFromSelecteObjectsList(selectedObjectsList2D, false);

			selectedObjectsList2D.Clear();
		}

		/// <summary>
		/// Each listed part that carries an HOObject has its size drawer disabled and the HOObject
		/// destroyed. Parts without an HOObject are left alone, but all entries leave the list.
		/// </summary>
		private static void UnselectAll3D() {
			for (int i = 0; i < selectedObjectsList3D.Count; i++) {
				if (selectedObjectsList3D[i] == null) {
					continue;
				}

				HOObject hoObject = selectedObjectsList3D[i].GetComponent<HOObject>();
				if (hoObject == null) {
					continue;
				}

				if (selectedObjectsList3D[i].TryGetComponent<SizeFromToWallDrawer>(out var sizeDrawer)) {
					sizeDrawer.enabled = false;
				}

				Destroy(hoObject);
			}

			selectedObjectsList3D.Clear();
			UpdateHightlightForSelected3D();
		}

		/// <summary>
		/// Waits one frame, then selects through CheckAddSelect, so the Ctrl/Shift state of that
		/// later frame and undo recording apply.
		/// </summary>
		public IEnumerator SelectAfterFrame(POPObject _obj) {
			yield return null;
			CheckAddSelect(_obj);
		}

		/// <summary>
		/// Finds the object under Root2D with exactly this type (subclasses do not match) and id,
		/// and needs currentFlat to be set. In 2D the callback gets the POPObject and a null
		/// GameObject. In 3D it gets null and the part to select: the room floor when surfId
		/// contains "floor", else the ceiling; a wall's common part, else the side whose
		/// MaterialSetter has surfId; a group's root. Other objects first wait, as many frames as
		/// needed, for their materials and then give instanceGO.
		/// </summary>
		private static IEnumerator GetObjectBy(int pobjId, string surfId, Type type, Action<POPObject, GameObject> callback) {
			List<POPObject> pobjs = new List<POPObject>();
			POPObject pobj = null;
			GameObject forSelect = null;
			pobjs.AddRange(handler.currentFlat.Root2D.GetComponentsInChildren<POPObject>());
			
			for (int i = 0; i < pobjs.Count; ++i) {
				if (pobjs[i].GetType() != type) {
					continue;
				}

				if (pobjs[i].id != pobjId) {
					continue;
				}

				if (!URGui.in3D) {
					pobj = pobjs[i];
					break;
				}

				if (pobjs[i] is Room) {
					if (!string.IsNullOrEmpty(surfId) && surfId.Contains("floor")) {
						forSelect = ((Room)pobjs[i]).floorGO;
						break;
					}

					forSelect = ((Room)pobjs[i]).ceilGOF;
					break;
				}

				if (pobjs[i] is UFWallsPlan) {
					UFWallsPlan wall = pobjs[i] as UFWallsPlan;
					if (wall.solidWallCommonPart != null) {
						forSelect = wall.solidWallCommonPart;
						break;
					}

					MaterialSetter ms = null;
					if (wall.solidWallPart1 != null) {
						ms = wall.solidWallPart1.GetComponent<MaterialSetter>();
						if (ms != null && ms.HasConfigById(surfId)) {
							forSelect = wall.solidWallPart1;
						}
					}

					if (wall.solidWallPart2 != null && forSelect == null) {
						ms = wall.solidWallPart2.GetComponent<MaterialSetter>();
						if (ms != null && ms.HasConfigById(surfId)) {
							forSelect = wall.solidWallPart2;
						}
					}

					break;
				}

				if (pobjs[i] is GroupControl) {
					forSelect = ((GroupControl)pobjs[i]).Root3D;
					break;
				}

				while (!pobjs[i].MaterialsSetuped) {
					yield return null;
				}
				forSelect = pobjs[i].instanceGO;
				break;
			}
			
			Extensions.Dispose(pobjs);

			callback?.Invoke(pobj, forSelect);
		}

		/// <summary>
		/// Replays a select by looking the object up by id and type, not by reference. In 2D it
		/// adds to the list, and in 3D it calls SelectObject with addUndo false, so the replay
		/// writes nothing new to the history.
		/// </summary>
		public static IEnumerator UndoSelectObjectBy(int pobjId, string surfId, Type type, bool ctrlDown) {
			Debug.Log($"=================================== UndoSelectObjectBy pobjId: {pobjId}, surfId: {surfId}");
			POPObject pobj = null;
			GameObject forSelect = null;
			yield return GetObjectBy(pobjId, surfId, type, (po, go) => {
				pobj = po;
				forSelect = go;
			});

			if (URGui.in2D) {
				if (pobj != null) {
					AddToSelectedObjectList(pobj);
				}
			}
			else if (forSelect != null) {
				SelectObject(forSelect, ctrlDown, false);
			}

			SettingsOption.UpdateFrame();
		}

		/// <summary>
		/// A 2D object is removed from the list. A 3D part goes through RemoveFromMultiSelect3D,
		/// which toggles membership. The settings panel is then closed and the frame refreshed.
		/// </summary>
		public static IEnumerator UndoUnselect(int pobjId, string surfId, Type type, bool ctrlDown) {
			POPObject pobj = null;
			GameObject forSelect = null;
			yield return GetObjectBy(pobjId, surfId, type, (po, go) => {
				pobj = po;
				forSelect = go;
			});

			if (pobj != null) {
				AdvContour.AllowUnselect();
				RemoveFromSelecteObjectsList(pobj);
			}
			else if (forSelect != null) {
				RemoveFromMultiSelect3D(forSelect);
			}
			UITObjectsList.UpdateSelected();
			PlanObjectGUI.CloseSettings();
			SettingsOption.UpdateFrame();
		}

		/// <summary>
		/// Also removes destroyed entries, stepping i back after each removal, so later reads of
		/// the list do not see them.
		/// </summary>
		public static bool HasSelected {
			get {
				for (int i = 0; i < selectedObjectsList2D.Count; i++) {
					if (selectedObjectsList2D[i] == null) {
						selectedObjectsList2D.RemoveAt(i);
						--i;
					}
				}
				
				return selectedObjectsList2D.Count > 0;
			}
		}

		/// <summary>
		/// Same purge for the 3D list before counting.
		/// </summary>
		public static bool HasSelected3D {
			get {
				for (int i = 0; i < selectedObjectsList3D.Count; i++) {
					if (selectedObjectsList3D[i] == null) {
						selectedObjectsList3D.RemoveAt(i);
						--i;
					}
				}
				
				return selectedObjectsList3D.Count > 0;
			}
		}
		
		/// <summary>
		/// Leaving SelectAndMove mode clears both lists and the focused element.
		/// </summary>
		private void OnMouseModeChange(MouseMode n, MouseMode o) {
			if (o == MouseMode.SelectAndMove) {
				UnselectAll();
			}
		}

		/// <summary>
		/// Raised when the view returns to 2D. Send2DobjsToi3D attaches StopSelectionIn3d, which
		/// detaches itself after one call.
		/// </summary>
		private System.Action OnGoTo2D;

		/// <summary>
		/// handler must be set before any static member runs, since most of them dereference it.
		/// </summary>
		void Awake() {
			handler = this;
			MouseModeManager.AddDelegate(OnMouseModeChange);
		}

		/// <summary>
		/// The subscriber is created once and subscribed on every enable, matching the unsubscribe
		/// in OnDisable, so subscriptions never pile up.
		/// </summary>
		private void OnEnable() {
			if (flatSubscriber == null) {
				flatSubscriber = new ProjectEventsSubscriber(
					onProjectViewModeChange: OnProjectViewModeChange);
			}
			
			flatSubscriber.Subscribe();
		}

		private void OnDisable() {
			flatSubscriber.Unsubscribe();
		}

		/// <summary>
		/// InStartTo3D copies the 2D selection before the 3D build starts, In3D moves that copy
		/// into 3D, and In2D first stops any transfer still running, then moves the 3D selection
		/// back.
		/// </summary>
		private void OnProjectViewModeChange(ProjectViewMode mode) {
			if (mode == ProjectViewMode.In2D) {
				OnGoTo2D?.Invoke();
				Send3DobjsToi2D();
			}
			else if (mode == ProjectViewMode.InStartTo3D) {
				tempSelectedObjectsList2D = new List<POPObject>(selectedObjectsList2D);
			}
			else if (mode == ProjectViewMode.In3D) {
				Send2DobjsToi3D();
			}
		}

		/// <summary>
		/// mask limits frame selection and under-mouse picks. The check mask adds Ignore Raycast,
		/// so pressing on any such object prevents a frame from starting.
		/// </summary>
		void Start() {
			mask = LayerMask.GetMask("2DWalls", "Furniture", "WallObjects", "3DLabels", "UI");
			maskForMultiselectCheck = LayerMask.GetMask("2DWalls", "Furniture", "WallObjects", "3DLabels", "UI", "Ignore Raycast");
			transp = new Color(UGlobalParameters.handler.selectedColor.r, UGlobalParameters.handler.selectedColor.g, UGlobalParameters.handler.selectedColor.b, 0.2f);
			SelectionChangeHappened += ShowInfoSelectedObjs;
			if (MouseControl.handler != null) {
				MouseControl.handler.ClickToNotLockedGameObject += ClickToNotLockedGameObject;
				MouseControl.handler.SimpleLeftClickIn2D += SelectWallOrRoom;
				MouseControl.handler.SimpleLeftClickIn2D += () => {
					AnalitycsSender.AddAction("workplane.simpleleftclickin2D");
				};
				MouseControl.handler.SlidingLeftClickIn2D += TryStartSelect;
				MouseControl.handler.SimpleRightClickIn3D += CloseBaloonsAndDeselectAll3D;
				MouseControl.handler.SimpleLeftClickIn3D += CloseBaloonsAndDeselectAll3D;
			}
			HotKeysManager.EscapeBtnDownIn3D += CloseBaloonsAndDeselectAll3D;
		}

		/// <summary>
		/// Parameterless form for event wiring; it records undo.
		/// </summary>
		public static void CloseBaloonsAndDeselectAll3D() {
			CloseBaloonsAndDeselectAll3D(true);
		}
		
		/// <summary>
		/// Records an unselect of the clicked object's POPObject if there is one, then clears the
		/// 3D controls target, closes the material balloon and clears the 3D list together with the
		/// focused element.
		/// </summary>
		public static void CloseBaloonsAndDeselectAll3D(bool addUndo) {
			if (MaterialSetterGUI.handler.clickedGO != null) {
				if (addUndo) {
					UndoRedo.InsertIntoUndoRedo(new URUnSelectObject(MaterialSetterGUI.handler.clickedGO.myPObject));
				}
			}

			Controls3DManager.SetTargetToNullImmidliate();
			MaterialSetterGUI.CloseMaterialBaloon();
			DeselectAll3D();
		}

		/// <summary>
		/// A single 3D part becomes the focus through the Selected setter, which replaces the 2D
		/// selection and records undo. Several parts are added without undo, and with none nothing
		/// is added. The 3D list is then cleared and the change flag raised.
		/// </summary>
		private void Send3DobjsToi2D() {
			// send 3d selected objects to 2d selected objects
			if (selectedObjectsList3D.Count == 1) {
				Selected = selectedObjectsList3D[0].myPObject;
			}
			else {
				foreach (POPObjectPart ppp in selectedObjectsList3D) {
					AddToMultiSelect(ppp.myPObject);
				}
			}
			
			// deselect objects in 3d workspace
			UnselectAll3D();
			OpenPropertiesFirstSelectedObject();
		}
		
		/// <summary>
		/// Keeps the coroutine handle and hooks OnGoTo2D, so a switch back to 2D before all objects
		/// are built stops the transfer.
		/// </summary>
		private void Send2DobjsToi3D() {
			send2DobjsToi3DI = StartCoroutine(Send2DobjsToi3DIE());
			OnGoTo2D += StopSelectionIn3d;
		}

		private void StopSelectionIn3d() {
			OnGoTo2D -= StopSelectionIn3d;

			if (send2DobjsToi3DI != null) {
				StopCoroutine(send2DobjsToi3DI);
			}
		}
			
		Coroutine send2DobjsToi3DI;
		/// <summary>
		/// Clears the 2D list first, then selects the copied objects one at a time, each waiting
		/// for its 3D build. tempSelectedObjectsList2D must have been set by InStartTo3D.
		/// </summary>
		private IEnumerator Send2DobjsToi3DIE() {
			UnselectAll2D();
			if (tempSelectedObjectsList2D.Count > 0) {
				for (int i = 0; i < tempSelectedObjectsList2D.Count; i++) {
					yield return StartCoroutine(SelectAfterBuild3D(tempSelectedObjectsList2D[i]));
				}
			}
			tempSelectedObjectsList2D = null;
		}
		
		/// <summary>
		/// Hidden objects are skipped. Furniture, holes and other plain objects share one counter
		/// across both waits and give up once it passes 120; e.g. 100 frames waiting for the part
		/// and 21 more for materials ends the wait. Walls and rooms wait for their floor's rooms to
		/// load, rooms also for all 3D floors, and groups for every member instance, with no frame
		/// limit. A found part also becomes the material target.
		/// </summary>
		private IEnumerator SelectAfterBuild3D(POPObject pobj) {
			if (pobj == null || pobj.Hidden) {
				yield break;
			}

			int framesOut = 120;
			int framesCounter = 0;
				
			GameObject toSelectedGameObj = null;
			if (pobj is FurnitureControl || pobj is UFHole) { //furnuture & holes
				while (pobj.SelectedParfOfGameObjIn3D == null) {
					if (framesCounter > framesOut) {
						yield break;
					}
					++framesCounter;
					yield return null;
				}

				while (!pobj.MaterialsSetuped) {
					if (framesCounter > framesOut) {
						yield break;
					}
					++framesCounter;
					yield return null;
				}
				toSelectedGameObj = pobj.SelectedParfOfGameObjIn3D;
			}
			else if (pobj is UFWallsPlan) {
				yield return ReadCreateManager.WaitForLoadedAllRooms(pobj.myFloor);
				UFWallsPlan ufwp = pobj as UFWallsPlan;
				if (ufwp.SelectedParfOfGameObjIn3D != null) {
					toSelectedGameObj = ufwp.SelectedParfOfGameObjIn3D;
				}
			}
			else if (pobj is Room) {
				yield return ReadCreateManager.WaitForLoadedAllRooms(pobj.myFloor);
				// The part is read before and after the all-floors wait, so the later value
				// replaces the earlier one when the floors finish.
				if (((Room) pobj).SelectedParfOfGameObjIn3D != null) {
					toSelectedGameObj = ((Room) pobj).SelectedParfOfGameObjIn3D;
				}
				
				while (!pobj.myFlat.MyProject.Flat3DBuilder.All3DFloorsBuilded) {
					yield return null;
				}
				if (((Room) pobj).SelectedParfOfGameObjIn3D != null) {
					toSelectedGameObj = ((Room) pobj).SelectedParfOfGameObjIn3D;
				}
			}
			else if (pobj is GroupControl) {
				List<POPObject> furns = ((GroupControl) pobj).Furnitures;
				if (furns != null && furns.Count > 0) {
					for (int i = 0; i < furns.Count; i++) {
						while (furns[i].instanceGO == null) {
							yield return null;
						}
					}
					toSelectedGameObj = ((GroupControl) pobj).Root3D;	
				}
			}
			else {
				while (pobj.SelectedParfOfGameObjIn3D == null) {
					if (framesCounter > framesOut) {
						yield break;
					}
					++framesCounter;
					yield return null;
				}

				while (!pobj.MaterialsSetuped) {
					if (framesCounter > framesOut) {
						yield break;
					}
					++framesCounter;
					yield return null;
				}

				try {
					toSelectedGameObj = pobj.SelectedParfOfGameObjIn3D;
				}
				catch (Exception e) {
					Debug.LogWarning(e.Message);
				}
			}

			if (toSelectedGameObj != null) {
				MaterialSetterGUI.handler.clickedGO = CUtility.GetPOPObjectPart(toSelectedGameObj);
				MaterialSetterGUI.handler.matSet = toSelectedGameObj.GetComponent<MaterialSetter>();
			}

			AddToMultiSelect3D(toSelectedGameObj, true);
		}
		

		/// <summary>
		/// Shared buffer that every read of GeneralSelectedObjectsList clears and refills; a
		/// reference kept by a caller changes on the next read.
		/// </summary>
		private static List<POPObject> generalSelectedObjectsList = new List<POPObject>();
		/// <summary>
		/// In 3D each selected part is mapped to its owning object, so an object with several
		/// selected parts appears several times. In 2D the list is a copy of the 2D selection.
		/// </summary>
		public static List<POPObject> GeneralSelectedObjectsList {
			get {
				generalSelectedObjectsList.Clear();
				if (URGui.in3D) {
					List<POPObject> objects3D = new List<POPObject>();
					foreach (POPObjectPart popObjectPart in selectedObjectsList3D) {
						objects3D.Add(popObjectPart.myPObject);
					}
					generalSelectedObjectsList.AddRange(objects3D);
				}
				else {
					generalSelectedObjectsList.AddRange(selectedObjectsList2D);	
				}
				return generalSelectedObjectsList;
			}
		}

		/// <summary>
		/// Fresh list with one entry per selected 3D part; duplicates are possible.
		/// </summary>
		public static List<POPObject> selectedPOPObjects3D { //for 3D multiselect only
			get {
				var pobjs = new List<POPObject>();
				for (int i = 0; i < selectedObjectsList3D.Count; i++) {
					pobjs.Add(selectedObjectsList3D[i].myPObject);
				}

				return pobjs;
			}
		}

		/// <summary>
		/// Union of both lists without duplicates. HasSelected and HasSelected3D purge destroyed
		/// entries first, which is why the 2D loop does not check for null.
		/// </summary>
		public static List<POPObject> GetSelectedPOPobjects() {
			List<POPObject> output = new List<POPObject>();

			if (HasSelected) {
				for (int i = 0; i < selectedObjectsList2D.Count; i++) {
					POPObject curr = selectedObjectsList2D[i];
					output.AddIfNotContains(curr);
				}
			}

			if (HasSelected3D) {
				for (int i = 0; i < selectedObjectsList3D.Count; i++) {
					POPObject curr = selectedObjectsList3D[i].myPObject;
					if (curr != null) {
						output.AddIfNotContains(curr);
					}
				}
			}

			return output;
		}

		/// <summary>
		/// True only for two or more distinct selected objects where at least one is a group.
		/// </summary>
		public static bool hasMultiSelectedGroups {
			get {
				List<POPObject> selected = GetSelectedPOPobjects();
				if (selected == null || selected.Count < 2) {
					return false;
				}

				for (int i = 0; i < selected.Count; i++) {
					if (selected[i] is GroupControl) {
						return true;
					}
				}

				return false;
			}
		}
		
		/// <summary>
		/// Needs two or more selected objects, one of them with super type "drawings".
		/// </summary>
		public static bool hasMultiselectDrawing {
			get {
				List<POPObject> selected = GetSelectedPOPobjects();
				if (selected == null || selected.Count < 2) {
					return false;
				}

				for (int i = 0; i < selected.Count; i++) {
					if (selected[i].SuperTypeAlias.Equals("drawings")) {
						return true;
					}
				}

				return false;
			}
		}
		
		/// <summary>
		/// True for two or more distinct objects across both lists.
		/// </summary>
		public static bool hasMultiselectedOjects {
			get {
				List<POPObject> selected = GetSelectedPOPobjects();
				if (selected == null || selected.Count < 2) {
					return false;
				}

				return true;
			}
		}
		
		/// <summary>
		/// Reads only the list of the current view mode, skipping null and non-groupable objects.
		/// In 3D one object can appear once for each selected part.
		/// </summary>
		public static List<POPObject> GetSelectedGroupableObjects() {
			List<POPObject> output = new List<POPObject>();
			if (URGui.in3D) {
				if (selectedObjectsList3D == null) {
					return output;
				}
				
				for (int i = 0; i < selectedObjectsList3D.Count; i++) {
					POPObject curr = selectedObjectsList3D[i].myPObject;
					if (curr == null) {
						continue;
					}

					if (!curr.Groupable) {
						continue;
					}
					
					output.Add(curr);
				}
			}
			else {
				if (selectedObjectsList2D == null) {
					return output;
				}
				
				for (int i = 0; i < selectedObjectsList2D.Count; i++) {
					POPObject curr = selectedObjectsList2D[i];
					if (curr == null) {
						continue;
					}

					if (!curr.Groupable) {
						continue;
					}
					
					output.Add(curr);
				}
			}

			return output;
		}

		/// <summary>
		/// Needs at least two objects; the group is created on the floor of the first one. The
		/// group is then selected without undo: in 3D through SelectObject, in 2D by clearing the
		/// focus and 3D list and replacing the 2D selection. A single history entry is recorded, in
		/// this order: removals of the members from the multiselect, the group's creation, the
		/// grouping, and its selection.
		/// </summary>
		public static void GroupSelectedObjects(List<POPObject> selectedGroupableObjects) {
			if (selectedGroupableObjects == null || selectedGroupableObjects.Count < 2) {
				return;
			}
			GroupControl myGroup = selectedGroupableObjects[0].myFloor.AddGroup();
			myGroup.AddObjects(selectedGroupableObjects);
			myGroup.Update3DPosition(Vector3.zero);

			if (URGui.in3D) {
				SelectObject(myGroup.Root3D, false, false);
			}
			else {
				Unselect();
				DeselectAll3D();
				CheckAddSelect(myGroup, false, false);
			}

			List<ICommand> urs = new List<ICommand>();
			// add remove from ms commands
			foreach (POPObject fur in myGroup.Furnitures) {
				urs.Add(new URRemoveFromMSObject(fur));	
			}
			
			UndoRedo.InsertIntoUndoRedo(new URList(new List<ICommand> { 
				new URList(urs, false), 
				new URAddPOPObj(myGroup, true), 
				new URGroup(myGroup),
				new URSelectObject(myGroup)
			}, false));
		}

		public static void UnGroupSelected(GroupControl groupControl, Action callback = null) {
			if (groupControl == null) {
				return;
			}
			// The callback is passed to the coroutine helper together with the ungroup coroutine.
			CommonHelper.RunCoroutine(UnGroupIE(groupControl), callback);
		}
		
		/// <summary>
		/// The members are copied before ClearFurnitures empties the group, and one frame passes
		/// after the group is removed before they are selected. In 2D members join the multiselect
		/// and raise the change event; in 3D their instances are added and the first one's material
		/// is shown. Unselect, ungroup, removal and the additions form one URList.
		/// </summary>
		private static IEnumerator UnGroupIE(GroupControl myGroup) {
			if (myGroup == null) {
				yield break;
			}
			var fcs = new List<POPObject>();
			if (myGroup.Furnitures != null) {
				fcs.AddRange(myGroup.Furnitures);	
			}
			List<ICommand> urs = new List<ICommand> {
				new URUnSelectObject(myGroup),
				new URUnGroup(myGroup),
				new URRemovePOPObj(myGroup)
			};

			myGroup.ClearFurnitures();
			myGroup.myFloor.RemoveGroup(myGroup);
			POPObject forSel = null;
			yield return null;
			if (URGui.in3D == false) {
				for (int i = 0; i < fcs.Count; i++) {
					if (fcs[i] == null) {
						continue;
					}
					AddToMultiSelect(fcs[i]);
					urs.Add(new URAddToMSObject(fcs[i]));
				}
				handler.OpenPropertiesFirstSelectedObject();
			}
			else {
				for (int i = 0; i < fcs.Count; i++) {
					if (fcs[i] == null) {
						continue;
					}
					
					if (forSel == null) {
						forSel = fcs[i];
						MaterialSetterGUI.ShowMaterialForGO(forSel.instanceGO);
					}
					AddToMultiSelect3D(fcs[i].instanceGO, false);
					urs.Add(new URAddToMSObject(fcs[i]));
				}
			}
			UndoRedo.InsertIntoUndoRedo(new URList(urs, false));
		}

		/// <summary>
		/// Captures undo state of selected objects of exactly type T before an edit;
		/// CollectURsForSelected&lt;T&gt; later reads the result.
		/// </summary>
		public static void PreinitURStateForSelected<T>() {
			List<POPObject> selected = GetSelectedPOPobjects();
			if (selected.Count > 0) {
				for (int i = 0; i < selected.Count; i++) {
					if (selected[i].GetType() == typeof(T)) {
						selected[i].InitURState();
					}
				}
			}
		}

		/// <summary>
		/// Collects commands only from objects of exactly type T. With insertUndo the URList is
		/// inserted even when it is empty.
		/// </summary>
		public static List<ICommand> CollectURsForSelected<T>(string urMess = "", bool insertUndo = true) {
			List<POPObject> selected = GetSelectedPOPobjects();
			List<ICommand> urs = new List<ICommand>();
			if (selected.Count > 0) {
				for (int i = 0; i < selected.Count; i++) {
					if (selected[i].GetType() == typeof(T)) {
						urs.AddIfNotNull(selected[i].GetUR());
					}
				}
			}

			if (insertUndo) {
				UndoRedo.InsertIntoUndoRedo(new URList(urMess, urs));	
			}
			
			return urs;
		}

		/// <summary>
		/// Runs action on every selected object. Outside a slider or colour drag it captures state
		/// first (except for excludeURInitObj), then collects GetUR, or a removal command when the
		/// action destroyed the object. During a drag nothing is recorded here, and one
		/// WaitForSliderEnd, guarded by waitForSlider, records a single entry when the drag ends.
		/// Walls passed on to RecalculateConstruct let the undo entry rebuild the construction.
		/// </summary>
		public static void ApplyToSelectedPOPObjects(Action<POPObject> action, 
			string urMess = "", 
			bool updateObjSettingsWindow = false,
			bool insertUndo = true, 
			POPObject excludeURInitObj = null) {

			List<POPObject> selected = GetSelectedPOPobjects();
			if (selected.Count <= 0) {
				return;
			}

			if (FloatInputUIHelper.SliderOrColorChangeInProcess && !waitForSlider) {
				CommonHelper.RunCoroutine(WaitForSliderEnd(selected, urMess));
			}

			URRemovePOPObj ur = null;
			List<UFWallsPlan> walls = new List<UFWallsPlan>();
			List<ICommand> urs = new List<ICommand>();
			for (int i = 0; i < selected.Count; i++) {
				if (!FloatInputUIHelper.SliderOrColorChangeInProcess) {
					ur = new URRemovePOPObj(selected[i]);
					if (excludeURInitObj != selected[i]) {
						selected[i].InitURState();
					}
				}

				action?.Invoke(selected[i]);

				selected[i].UpdateMyGroupIfExist();

				if (!FloatInputUIHelper.SliderOrColorChangeInProcess) {
					// Unity's null check is true for an object the action destroyed, so the
					// removal command captured before the action stands in for its undo.
					if (selected[i] != null) {
						urs.AddIfNotNull(selected[i].GetUR());
					}
					else if(ur != null) {
						urs.Add(ur);
					}	
				}
				
				if (selected[i] is UFWallsPlan) {
					walls.Add(selected[i] as UFWallsPlan);
				}
			}
			
			if (urs.Count > 0) {
				RecalculateConstruct rc = null;
				if (walls.Count > 0) {
					rc = new RecalculateConstruct(walls);
				}
			
				if (insertUndo) {
					UndoRedo.InsertIntoUndoRedo(new URList(urMess, urs, rc));	
				}
			}
		}

		/// <summary>
		/// Task form: actions run one after another, each awaited before the next object starts.
		/// There is no exclude parameter, so every object captures state.
		/// </summary>
		public static async Task ApplyToSelectedPOPObjects(Func<POPObject, Task> action, 
			string urMess = "", 
			bool updateObjSettingsWindow = false,
			bool insertUndo = true) {

			List<POPObject> selected = GetSelectedPOPobjects();
			if (selected.Count <= 0) {
				return;
			}

			if (FloatInputUIHelper.SliderOrColorChangeInProcess && !waitForSlider) {
				CommonHelper.RunCoroutine(WaitForSliderEnd(selected, urMess));
			}

			URRemovePOPObj ur = null;
			List<UFWallsPlan> walls = new List<UFWallsPlan>();
			List<ICommand> urs = new List<ICommand>();
			for (int i = 0; i < selected.Count; i++) {
				if (!FloatInputUIHelper.SliderOrColorChangeInProcess) {
					ur = new URRemovePOPObj(selected[i]);
					selected[i].InitURState();
				}

				await action.Invoke(selected[i]);

				selected[i].UpdateMyGroupIfExist();

				if (!FloatInputUIHelper.SliderOrColorChangeInProcess) {
					if (selected[i] != null) {
						urs.AddIfNotNull(selected[i].GetUR());
					}
					else if(ur != null) {
						urs.Add(ur);
					}
				}
				
				if (selected[i] is UFWallsPlan) {
					walls.Add(selected[i] as UFWallsPlan);
				}
			}
		
			if (urs.Count > 0) {
				RecalculateConstruct rc = null;
				if (walls.Count > 0) {
					rc = new RecalculateConstruct(walls);
				}
			
				if (insertUndo) {
					UndoRedo.InsertIntoUndoRedo(new URList(urMess, urs, rc));	
				}
			}
		}

		/// <summary>
		/// Captures state of all objects when the drag starts, waits until it ends, then records
		/// one URList. ursRemove is filled in the same order as pobjs, so index i gives the removal
		/// command of object i when that object was destroyed during the drag.
		/// </summary>
		public static IEnumerator WaitForSliderEnd(List<POPObject> pobjs, string urMess) {
			if (waitForSlider) {
				yield break;
			}
		
			waitForSlider = true;
		
			List<ICommand> urs = new List<ICommand>();
			List<ICommand> ursRemove = new List<ICommand>();
			List<UFWallsPlan> walls = new List<UFWallsPlan>();

			for (int i = 0; i < pobjs.Count; i++) {
				ursRemove.Add(new URRemovePOPObj(pobjs[i]));
				pobjs[i].InitURState();

				if (pobjs[i] is UFWallsPlan) {
					walls.Add(pobjs[i] as UFWallsPlan);
				}
			}

			while (FloatInputUIHelper.SliderOrColorChangeInProcess) {
				yield return null;
			}

			for (int i = 0; i < pobjs.Count; i++) {
				if (pobjs[i] != null) {
					urs.AddIfNotNull(pobjs[i].GetUR());		
				}
				else {
					urs.Add(ursRemove[i]);
				}
			}

			if (urs.Count > 0) {
				RecalculateConstruct rc = null;
				if (walls.Count > 0) {
					rc = new RecalculateConstruct(walls);
				}
				UndoRedo.InsertIntoUndoRedo(new URList(urMess, urs, rc));	
			}
			waitForSlider = false;
		}

		/// <summary>
		/// True while WaitForSliderEnd runs; blocks a second waiter for the same drag.
		/// </summary>
		public static bool waitForSlider = false;

		/// <summary>
		/// Replaces the 2D selection with the objects of the given GameObjects, without undo;
		/// objects that resolve to null are ignored.
		/// </summary>
		public void SelectGoses(List<GameObject> _goses) {
			if (_goses == null) {
				return;
			}

			UnselectAll();
			for (int i = 0; i < _goses.Count; i++) {
				AddToSelectedObjectList(_goses[i].GetPOPObject());
			}
		}

		public void TryStartSelect() {
			// Equal zero points plus a released button make this a single click that selects the
			// hovered object.
			TryStartSelect(Vector3.zero, Vector3.zero);
		}
		
		/// <summary>
		/// Returns early in 3D, outside SelectAndMove, while drawing or importing, with the global
		/// UI off, over interface elements, or with Space or Alt held. A press on a soft-shadow or
		/// point object also stops here. A click selects the hovered object; a drag starts frame
		/// selection if CheckMultiselectPossible allows it.
		/// </summary>
		public void TryStartSelect(Vector3 beginClickPos, Vector3 endClickPos) {
			if (URGui.in3D || MouseModeManager.currentMode != MouseMode.SelectAndMove ||  DrawingManager.Drawing ||
			    UITObjImporter.IsActive || !GLobalUI.enableGlobalUI || FUtilities.IsPointOnInterface() || 
			    HotKeysManager.SpaceDown || HotKeysManager.AltDown) {
				return;
			}

			if (CrossingMousePositionWithLayerSoftShadows()) {
				return;
			}
			
			if ((beginClickPos == endClickPos) && !InputVCR.handler.GetMouseButton(0)) {
				SelectHovered();
			}
			else if (CheckMultiselectPossible()) {
				StartCoroutine(MultiselectWithFrame());	
			}

			Debug.Log("Try select");
		}
		
		private bool CrossingMousePositionWithLayerSoftShadows() {
			int maskForLayer = FUtilities.GetMaskForLayers(LayerMask.NameToLayer("SimplePoint"), LayerMask.NameToLayer("SoftShadows"));
			return CrossingMousePositionWithMask(maskForLayer, out RaycastHit hitInfo);
		}
		
		private bool CrossingMousePositionWithMask(int mask, out RaycastHit hitInfo) {
			// Casts up to 100000 units from the current camera through the mouse position.
			return Physics.Raycast(CCamera.current.ScreenPointToRay(InputVCR.handler.mousePosition), out hitInfo, 100000, mask);
		}

		/// <summary>
		/// Shared by 2D and 3D frame selection so only one frame runs at a time; every exit path
		/// clears it. Setting stopSelect aborts a running frame without recording undo.
		/// </summary>
		public static bool InSelectProgress = false;
		public static bool stopSelect = false;
		
		/// <summary>
		/// In 2D these are points on the work plane in world space; in 3D they are screen pixels
		/// with z fixed at 0.1.
		/// </summary>
		private Vector3 bPoint = Vector3.zero;
		private Vector3 ePoint = Vector3.zero;

		/// <summary>
		/// Commands gathered during one frame selection and inserted as one URList at the end.
		/// </summary>
		private List<ICommand> ObjectListForUndoRedo = new List<ICommand>();
		int mask = -1;
		int maskForMultiselectCheck = -1;
		
		/// <summary>
		/// Each frame the end point follows the mouse and the quad is queued again. Release without
		/// movement records only what was gathered (nothing, after the Clear) and stops. Release
		/// after a drag clears the current selection with removal commands, selects what the frame
		/// crosses, raises the change event and inserts one undo entry.
		/// </summary>
		private IEnumerator MultiselectWithFrame() {
			ObjectListForUndoRedo.Clear();
			bPoint = FUtilities.MouseRayToPlanePos;

			while (true) {
				ePoint = FUtilities.MouseRayToPlanePos;

				if (!GLobalUI.enableGlobalUI || stopSelect) {
					InSelectProgress = false;
					yield break;
				}

				DrawSelectingQuad();

				if (InputVCR.handler.GetMouseButtonUp(0)) {
					if (ePoint != bPoint) {
						break;
					}
					else {
						CallToUndoRedo();
						InSelectProgress = false;
						yield break;
					}
				}
				
				yield return null;
			}

			UndoRedoForUnselectAll();
			CheckCrossWithSelectionQuad();
			OpenPropertiesFirstSelectedObject();
			CallToUndoRedo();
			InSelectProgress = false;
		}

		/// <summary>
		/// Only raises SelectionChanged; the LateUpdate event then makes ShowInfoSelectedObjs show
		/// the last selected object.
		/// </summary>
		public void OpenPropertiesFirstSelectedObject() {
			SelectionChanged = true;
		}
		
		/// <summary>
		/// A press over a selectable layer means a click on an object, so no frame starts.
		/// Otherwise the frame claims InSelectProgress and clears stopSelect; a frame already
		/// running returns false.
		/// </summary>
		private bool CheckMultiselectPossible() {
			if (CrossingMousePositionWithMask(maskForMultiselectCheck, out RaycastHit hitInfo)) {
				GameObject curr = hitInfo.collider.gameObject;
				POPObject pop = CUtility.GetPOPObject(curr);
				return false;
			}
			
			if (InSelectProgress) {
				return false;
			}
			InSelectProgress = true;
			stopSelect = false;
			return true;
		}

		/// <summary>
		/// Records a removal for every 2D entry, then clears everything. With an empty 2D list
		/// nothing is recorded and the 3D list and focus stay as they are.
		/// </summary>
		private void UndoRedoForUnselectAll() {
			if (selectedObjectsList2D.Count > 0) {
				for (int i = 0; i < selectedObjectsList2D.Count; i++) {
					ObjectListForUndoRedo.Add(new URRemoveFromMSObject(selectedObjectsList2D[i]));
				}

				UnselectAll();
			}
		}

		/// <summary>
		/// Queued for GLDrawer each frame. The fill is the rectangle spanned by the two corners in
		/// the x/z plane at bPoint's height, and the outline is drawn as edges from each corner.
		/// </summary>
		private void DrawSelectingQuad() {
			GLDrawer.AddDrawer(() => {
				GL.Begin(GL.QUADS);
				GL.Color(transp);
				GL.Vertex(bPoint);
				GL.Vertex(new Vector3(bPoint.x, bPoint.y, ePoint.z));
				GL.Vertex(ePoint);
				GL.Vertex(new Vector3(ePoint.x, bPoint.y, bPoint.z));
				GL.End();
				GL.Begin(GL.LINES);
				GL.Color(UGlobalParameters.handler.selectedColor);
				GL.Vertex(bPoint); GL.Vertex(new Vector3(bPoint.x, bPoint.y, ePoint.z));
				GL.Vertex(bPoint); GL.Vertex(new Vector3(ePoint.x, bPoint.y, bPoint.z));
				GL.Vertex(ePoint); GL.Vertex(new Vector3(ePoint.x, ePoint.y, bPoint.z));
				GL.Vertex(ePoint); GL.Vertex(new Vector3(bPoint.x, ePoint.y, ePoint.z));
				GL.End();
			});
		}

		/// <summary>
		/// Empty command lists are not inserted, so an aborted or empty frame leaves the history
		/// unchanged.
		/// </summary>
		private void CallToUndoRedo() {
			if (ObjectListForUndoRedo.Count > 0) {
				UndoRedo.InsertIntoUndoRedo(new URList(ObjectListForUndoRedo, false));
			}
		}

		/// <summary>
		/// Kept as a field so OnDrawGizmos can show the last frame.
		/// </summary>
		private Bounds selBounds;		
		/// <summary>
		/// The box spans the two corners, with a height of 500 so object height does not matter.
		/// Dragging toward smaller values gives negative sizes, and the two Encapsulate calls
		/// repair that: b=(2,0,5) and e=(0,0,1) give x 0..2, z 1..5 and y -250..250.
		/// </summary>
		private void CheckCrossWithSelectionQuad() {
			Vector3 v3sz = ePoint - bPoint;
			v3sz.y = 500;
			selBounds = new Bounds((ePoint + bPoint) * 0.5f, v3sz);
			selBounds.Encapsulate(ePoint);
			selBounds.Encapsulate(bPoint);
			List<GameObject> gos = FUtilities.FindObjectsByMask(mask);
			int cnt = 0;
			int wallMask = LayerMask.NameToLayer("2DWalls");
			int furnMask = LayerMask.NameToLayer("Furniture");
			for (int i = 0; i < gos.Count; i++) {
				GameObject go = gos[i];
				if (!go.activeSelf) {
					continue;
				}			

				// Children of a Group-tagged parent are skipped; the group itself is reached
				// through its members' myGroup below.
				if (go.transform.parent != null && go.transform.parent.gameObject.CompareTag("Group")) {
					continue;
				}
				
				if (go.GetComponent<Collider>() == null || go.GetComponent<Collider>().enabled == false) {
					continue;
				}
				
				if (selBounds.Intersects(go.GetComponent<Collider>().bounds)) {
					// When wall editing is disabled, walls and wall objects cannot be picked by
					// the frame.
					if (!UGlobalParameters.DisableEditWalls || (go.layer != wallMask && 
					                                            go.layer != LayerMask.NameToLayer("WallObjects"))) {

						POPObject pop = CUtility.GetPOPObject(go);
						if (pop == null || pop.IsOutOfLimit) {
							continue;
						}

						if (pop.LockedByGroup) {
							continue;
						}

						if (!pop.CanBeSelect) {
							continue;
						}
						
						// Grouped objects are replaced by their group, so a frame over any member
						// selects the whole group.
						if (pop.inGroup) {
							pop = pop.myGroup;
						}
						bool cross = false;

						// For walls, overlapping bounds are not enough: a wall edge must cross the
						// box. Curved walls test their border polylines segment by segment,
						// straight walls the p1-p3 and p2-p4 sides, and both test the end edges
						// p1-p2 and p3-p4.
						if (go.layer == wallMask) {
							UFWallsPlan uf = go.GetComponent<UFWallsPlan>();
							if (uf != null) {
								if (uf.curve) {
									for (int j = 0; j < uf.leftBorder.Count - 1; j++) {
										if (CUtility.IntesectLine(selBounds, uf.leftBorder[j], uf.leftBorder[j + 1])) {
											cross = true;
											break;
										}
									}

									if (!cross) {
										for (int j = 0; j < uf.rightBorder.Count - 1; j++) {
											if (CUtility.IntesectLine(selBounds, uf.rightBorder[j], uf.rightBorder[j + 1])) {
												cross = true;
												break;
											}
										}
									}
								}
								else {
									if (CUtility.IntesectLine(selBounds, uf.p1, uf.p3) || CUtility.IntesectLine(selBounds, uf.p2, uf.p4)) {
										cross = true;
									}
								}
								if (CUtility.IntesectLine(selBounds, uf.p1, uf.p2) || CUtility.IntesectLine(selBounds, uf.p3, uf.p4)) {
									cross = true;
								}
								if (!cross) {
									continue;
								}
							}
						}
						else {
							// Other objects test the edges of the unit square in their local x/z
							// plane, transformed to world space, so scale and rotation shape the
							// footprint.
							Transform tr = go.transform;
							Vector3 p1 = tr.TransformPoint(new Vector3(0.5f, 0, 0.5f));
							Vector3 p2 = tr.TransformPoint(new Vector3(-0.5f, 0, 0.5f));
							Vector3 p3 = tr.TransformPoint(new Vector3(0.5f,  0, -0.5f));
							Vector3 p4 = tr.TransformPoint(new Vector3(-0.5f, 0, -0.5f));
							if (CUtility.IntesectLine(selBounds, p1, p2) || CUtility.IntesectLine(selBounds, p3, p4) ||
							    CUtility.IntesectLine(selBounds, p2, p4) || CUtility.IntesectLine(selBounds, p1, p3)) {
								cross = true;
							}

							if (cross && go.layer == furnMask) {
								POPObject fc = go.GetPOPObject();
								if (fc != null) {
									if (fc.inGroup) {
										// go becomes the group's object so that the collected
										// debug bounds show the group's collider.
										go = fc.myGroup.gameObject;
									}
								}
							}
						}

						if (go.GetComponent<Collider>() != null && !DI_bounds.Contains(go.GetComponent<Collider>().bounds)) {
							DI_bounds.Add(go.GetComponent<Collider>().bounds);	
						}

						// Adds straight to the list, without the CanEditProject check and without
						// the change flag; MultiselectWithFrame raises the event afterwards.
						// Objects hidden by their group are left out.
						if (cross && !selectedObjectsList2D.Contains(pop)) {
							if (!pop.HiddenByGroup) {
								selectedObjectsList2D.Add(pop);
								pop.SelectMS();
								ObjectListForUndoRedo.Add(new URAddToMSObject(pop));
								cnt++;
							}
						}
					}
				}
			}

			// With nothing picked, CheckAddSelect(null) runs; the selection was already cleared,
			// so it normally records nothing.
			if (cnt < 1) {
				CheckAddSelect(null);	
			}

			Debug.LogFormat("Selected {0} count", cnt);
		}
		
		/// <summary>
		/// Debug bounds of picked objects, drawn by OnDrawGizmos and cleared by UnselectAll.
		/// </summary>
		private List<UnityEngine.Bounds> DI_bounds = new List<Bounds>();

		/// <summary>
		/// Same gates as the 2D version, minus the mouse mode and key checks.
		/// </summary>
		public void TryStartSelect3D() {
			if (!URGui.in3D || !GLobalUI.enableGlobalUI || FUtilities.IsPointOnInterface()) {
				return;
			}

			if (CrossingMousePositionWithLayerSoftShadows()) {
				return;
			}
			
			Debug.Log("Try select 3d");
			
			StartCoroutine(MultiselectWithFrame3D());
		}

		/// <summary>
		/// Phase one waits while the mouse stays within 1 pixel of the press; a release then
		/// toggles the furniture under the mouse, showing its material if the clicked object is not
		/// in the list. Phase two draws the screen frame until release, then clears the 3D
		/// selection. With no real movement it stops. Otherwise, furniture of the current floor not
		/// locked by a group is added when any collider's centre projects into the frame; the first
		/// one's material is shown.
		/// </summary>
		private IEnumerator MultiselectWithFrame3D() {
			if (InSelectProgress) {
				yield break;
			}

			bPoint = InputVCR.handler.mousePosition;
			while (bPoint.EqualsAp(InputVCR.handler.mousePosition, 1)) {
				if (InputVCR.handler.GetMouseButtonUp(0)) {
					GameObject furUnderMouse = FUtilities.GetFurnitureUnderMouse();
					if (furUnderMouse != null) {
						// perform single click like multiclick, fixes 289 ISSUR
						if (!selectedObjectsList3D.Contains(MaterialSetterGUI.ClickedGO)) {
							MaterialSetterGUI.ShowMaterialForGO(furUnderMouse);
						}
						AddToMultiSelect3D(furUnderMouse);
					}
					InSelectProgress = false;
					yield break;
				}
				
				yield return null;
			}
			
			InSelectProgress = true;
			stopSelect = false;
			bPoint = InputVCR.handler.mousePosition;
			bPoint.z = 0.1f;
			transp = new Color(UGlobalParameters.handler.selectedColor.r, UGlobalParameters.handler.selectedColor.g, UGlobalParameters.handler.selectedColor.b, 0.2f);
			while (InputVCR.handler.GetMouseButton(0)) {
				yield return null;

				if (!GLobalUI.enableGlobalUI || stopSelect) {
					InSelectProgress = false;
					yield break;
				}
				
				ePoint = InputVCR.handler.mousePosition;
				ePoint.z = 0.1f;
				DrawSelectingFrame3D();
			}
			
			MaterialSetterGUI.CloseMaterialBaloon();
			DeselectAll3D();

			if (ePoint.EqualsAp(bPoint, .01f)) {
				InSelectProgress = false;
				yield break;
			}

			// select all furnitures [FOREACH]

			GameObject forSelect = null;

			// The Rect starts at the smaller corner with absolute sizes, e.g. b=(300,200) and
			// e=(100,50) give Rect(100,50,200,150), whichever way the drag went.
			Rect selectRect = new Rect(Mathf.Min(bPoint.x, ePoint.x),
									Mathf.Min(bPoint.y, ePoint.y), 
									Mathf.Abs(ePoint.x - bPoint.x), 
									Mathf.Abs(ePoint.y - bPoint.y));	
			if (currentFlat != null && currentFlat.currentFloor != null && currentFlat.currentFloor.furnitures != null) {
				for (int i = 0; i < currentFlat.currentFloor.furnitures.Count; i++) {
					FurnitureControl fc = currentFlat.currentFloor.furnitures[i];
					if (fc == null || fc.instanceGO == null) {
						continue;
					}

					if (fc.LockedByGroup) {
						continue;
					}

					Collider[] colliders = fc.instanceGO.GetComponentsInChildren<Collider>();
					for (int j = 0; j < colliders.Length; j++) {
						Vector3 pos = CCamera.main.WorldToScreenPoint(colliders[j].bounds.center);
						if (selectRect.Contains(pos)) {
							if (forSelect == null) {
								forSelect = fc.instanceGO;
								MaterialSetterGUI.ShowMaterialForGO(forSelect);
							}
							AddToMultiSelect3D(fc.instanceGO);
							break;
						}
					}

					// One frame per furniture item, so large floors are spread over many frames;
					// InSelectProgress stays set until the loop ends.
					yield return null;
				}
			}
			
			InSelectProgress = false;
		}

		/// <summary>
		/// Disables the size drawer, then toggles through AddToMultiSelect3D; a part that is not in
		/// the list gets added instead.
		/// </summary>
		public static void RemoveFromMultiSelect3D(GameObject go) {
			if (go.TryGetComponent<SizeFromToWallDrawer>(out var sizeDrawer)) {
				sizeDrawer.enabled = false;
			}
			AddToMultiSelect3D(go);
		}

		public static void AddToMultiSelect3D(GameObject go, bool removeIfExists = true) {
			// Resolves the part belonging to the GameObject and uses the part overload.
			AddToMultiSelect3D(go.GetPOPObjectPart(), removeIfExists);
		}
		
		/// <summary>
		/// Read-only projects are ignored. A new part is added, stored as its object's selected 3D
		/// part and given an HOObject, and the settings update. A listed part is removed only when
		/// removeIfExists is set; the settings then close if the list is empty or switch to the
		/// first part. The object list refresh and change flag run on every path after the null
		/// check.
		/// </summary>
		public static void AddToMultiSelect3D(POPObjectPart ppp, bool removeIfExists = true) {
			if (URGui.CanEditProject == false) {
				return;
			}

			if (ppp == null) {
				return;
			}

			if (!selectedObjectsList3D.Contains(ppp)) {
				Debug.LogWarning("Add to MS3D " + ppp.name);
				selectedObjectsList3D.Add(ppp);
				ppp.myPObject.SelectedParfOfGameObjIn3D = ppp.gameObject;
				ppp.gameObject.AddComponentIfNotExists<HOObject>();
				PlanObjectGUI.CheckForMultiSelect(ppp, true);
			}
			else {
				if (removeIfExists) {
					Debug.Log("Remove from MS3D " + ppp.name);
					selectedObjectsList3D.Remove(ppp);
					if (selectedObjectsList3D.Count <= 0) {
						PlanObjectGUI.CloseSettings();
					}
					else {
						PlanObjectGUI.CheckForMultiSelect(selectedObjectsList3D[0], false);
					}
				}
			}

			UITObjectsList.UpdateSelected();
			UpdateHightlightForSelected3D();
			SelectionChanged = true;
		}

		public static void UpdateHightlightForSelected3D() {
			if (selectedObjectsList3D == null || selectedObjectsList3D.Count <= 0) {
				return;
			}

			for (int i = 0; i < selectedObjectsList3D.Count; i++) {
				if (selectedObjectsList3D[i] == null || selectedObjectsList3D[i].gameObject == null) {
					return;
				}
			}
		}

		/// <summary>
		/// Returns the live list, so a caller's edits change the selection directly.
		/// </summary>
		public static List<POPObjectPart> GetSelected3D => selectedObjectsList3D;

		public static bool Contains3DObject(GameObject go) {
			// Searches the object and its children, including inactive ones, for the part.
			return Contains3DObject(go.GetComponentInChildren<POPObjectPart>(true));
		}
		
		public static bool Contains3DObject(POPObjectPart _part) {
			if (selectedObjectsList3D == null || _part == null) {
				return false;
			}

			return selectedObjectsList3D.Contains(_part);
		}


		/// <summary>
		/// Clears the 3D list, the focused element and the debug bounds; the 2D list stays.
		/// </summary>
		public static void DeselectAll3D() {
			UnselectAll(false);
		}

		/// <summary>
		/// LoadPixelMatrix makes the vertices screen pixels, matching the mouse positions kept in
		/// bPoint and ePoint.
		/// </summary>
		private void DrawSelectingFrame3D() {
			GLDrawer.AddDrawer(() => {
				GL.LoadPixelMatrix();
				GL.Viewport(new Rect(0, 0, Screen.width, Screen.height));
				GL.Begin(GL.QUADS);
				GL.Color(transp);
				GL.Vertex(bPoint);
				GL.Vertex(new Vector3(bPoint.x, ePoint.y, 0.1f));
				GL.Vertex(ePoint);
				GL.Vertex(new Vector3(ePoint.x, bPoint.y, 0.1f));
				GL.End();
				GL.Begin(GL.LINES);
				GL.Color(UGlobalParameters.handler.selectedColor);
				GL.Vertex(bPoint); GL.Vertex(new Vector3(bPoint.x, ePoint.y, 0.1f));
				GL.Vertex(bPoint); GL.Vertex(new Vector3(ePoint.x, bPoint.y, 0.1f));
				GL.Vertex(ePoint); GL.Vertex(new Vector3(ePoint.x, bPoint.y, 0.1f));
				GL.Vertex(ePoint); GL.Vertex(new Vector3(bPoint.x, ePoint.y, 0.1f));
				GL.End();
			});
		}
		
		/// <summary>
		/// 2D count, destroyed entries included until a purge runs.
		/// </summary>
		public static int CountSelected {
			get {
				if (selectedObjectsList2D == null) {
					return 0;
				}
				
				return selectedObjectsList2D.Count;
			}
		}
		
		/// <summary>
		/// New list without null entries; null only if the 2D list itself is null.
		/// </summary>
		public static List<POPObject> GetSelected {
			get {
				if (selectedObjectsList2D == null) {
					return null;
				}
				
				List<POPObject> gos = new List<POPObject>();
				for (int i = 0; i < selectedObjectsList2D.Count; i++) {
					if (selectedObjectsList2D[i] != null) {
						gos.Add(selectedObjectsList2D[i]);
					}
				}

				return gos;
			}
		}

		/// <summary>
		/// Adds removal commands only when more than one object is selected, creating the caller's
		/// list if needed.
		/// </summary>
		public static void AddUnselectMS(ref List<ICommand> urs) {
			var selected = GetSelected;
			if (selected != null && selected.Count > 1) {
				if (urs == null) {
					urs = new List<ICommand>();
				}

				for (int i = 0; i < selected.Count; i++) {
					urs.Add(new URRemoveFromMSObject(selected[i]));
				}
			}
		}

		/// <summary>
		/// Only furniture, light sources, groups and drawings count as draggable.
		/// </summary>
		public static List<POPObject> GetSelectedDraggable {
			get {
				if (selectedObjectsList2D == null) {
					return null;
				}
				
				List<POPObject> gos = new List<POPObject>();
				for (int i = 0; i < selectedObjectsList2D.Count; i++) {
					if (selectedObjectsList2D[i] == null) {
						continue;
					}
				
					if (selectedObjectsList2D[i] is FurnitureControl || 
					    selectedObjectsList2D[i] is LightSourceControl || 
					    selectedObjectsList2D[i] is GroupControl ||
					    selectedObjectsList2D[i].SuperTypeAlias == "drawings") {
						gos.Add(selectedObjectsList2D[i]);
					}
				}

				return gos;
			}
		}
		
		public static bool IsSelected(POPObject go) {
			return selectedObjectsList2D.Contains(go);
		}


		/// <summary>
		/// Needs more than one selected object, but only those tagged "furniture" move. Furniture
		/// at (0,0,0) and (2,0,4) gives centre (1,0,2); each piece turns angle degrees about the
		/// vertical through that centre, then its Euler values and 3D copy are updated.
		/// </summary>
		public static void RotateAroundCenter(float angle) {
			if (selectedObjectsList2D == null || selectedObjectsList2D.Count <= 1) {
				return;
			}
			Vector3 center = Vector3.zero;
			List<FurnitureControl> furs = new List<FurnitureControl>();
			for (int i = 0; i < selectedObjectsList2D.Count; i++) {
				if (selectedObjectsList2D[i].tag != "furniture") {
					continue;
				}
				furs.Add(selectedObjectsList2D[i].GetComponent<FurnitureControl>());
				center += selectedObjectsList2D[i].transform.position;
			}
			center /= furs.Count;
			for (int i = 0; i < furs.Count; i++) {
				furs[i].transform.RotateAround(center, Vector3.up, angle);
				furs[i].UpdateEulers();
				furs[i].Update3D(Vector3.zero);
			}
		}

		/// <summary>
		/// Each frame, a left-button release clears the selection unless it is over a selected
		/// object or UI, the camera is moving, or dontUnselect is set.
		/// </summary>
		private IEnumerator WaitForUnselect() {
			while (true) {
				if (InputVCR.handler.GetKeyUp(KeyCode.Mouse0) && !SelectedContains(FUtilities.UnderTheMouse())
						&& !FUtilities.IsPointOnInterface() && !FUtilities.moveCamera && !dontUnselect) {
					UnselectAll();
				}
				yield return null;
			}
		}

		/// <summary>
		/// Editor gizmos: the last frame box in red and the collected bounds in blue.
		/// </summary>
		private void OnDrawGizmos() {
			Gizmos.color = Color.red;
			Gizmos.DrawWireCube(selBounds.center, selBounds.size);
			
			Gizmos.color = Color.blue;
			if (DI_bounds == null) {
				return;
			}

			for (int i = 0; i < DI_bounds.Count; i++) {
				Gizmos.DrawWireCube(DI_bounds[i].center, DI_bounds[i].size);					
			}
		}

		public static bool dontUnselect = false;

		private static GroupControl selectedGroup = null;

		/// <summary>
		/// The 2D multiselect. Destroyed entries can remain until HasSelected or ShowSettings
		/// purges them.
		/// </summary>
		public static List<POPObject> selectedObjectsList2D = new List<POPObject>();
		/// <summary>
		/// The 3D multiselect, one entry per selected part.
		/// </summary>
		public static List<POPObjectPart> selectedObjectsList3D = new List<POPObjectPart>();

		/// <summary>
		/// Uses is T, so subclasses count too, unlike the exact type match in the undo helpers.
		/// </summary>
		public static int SelectedCount<T>() {
			if (selectedObjectsList2D == null || selectedObjectsList2D.Count <= 0) {
				return 0;
			}

			int cnt = 0;
			for (int i = 0; i < selectedObjectsList2D.Count; i++) {
				if (selectedObjectsList2D[i] is T) {
					cnt++;
				}
			}
			return cnt;
		}

		/// <summary>
		/// Set by every change, consumed once per frame in LateUpdate.
		/// </summary>
		private static bool SelectionChanged { get; set; } = false;

		public static bool SelectedContains(GameObject _g) {
			if (_g == null) {
				return false;
			}
			return SelectedContains(_g.GetPOPObject());
		}

		/// <summary>
		/// True only when pobj is the one and only 2D selection.
		/// </summary>
		public static bool SelectedOnlyContains(POPObject _p) {
			if (_p == null) {
				return false;
			}

			return selectedObjectsList2D.Count == 1 && selectedObjectsList2D.Contains(_p);
		}

		/// <summary>
		/// True when pobj is selected together with at least one other object.
		/// </summary>
		public static bool SelectedMoreThanThis(POPObject _p) {
			if (_p == null) {
				return false;
			}

			return selectedObjectsList2D.Count > 1 && selectedObjectsList2D.Contains(_p);
		}

		public static bool SelectedContains(POPObject pobj) {
			if (pobj == null) {
				return false;
			}

			return selectedObjectsList2D.Contains(pobj);
		}

		/// <summary>
		/// A null lot sends FreeWallLot, still with the null argument; otherwise SetWallLot with
		/// the lot. RequireReceiver makes Unity log an error for any selected object without the
		/// method.
		/// </summary>
		public static void ChangeWallLot(Lot _lot) {
			string messageName = "SetWallLot";
			if (_lot == null) {
				messageName = "FreeWallLot";
			}
			SendAllMessage(messageName, _lot);
		}

		/// <summary>
		/// Runs act on each non-null 2D entry, without undo.
		/// </summary>
		public static void ApplyForAll(Action<POPObject> act) {
			for (int i = 0; i < selectedObjectsList2D.Count; i++) {
				if (selectedObjectsList2D[i] != null) {
					act(selectedObjectsList2D[i]);
				}
			}
		}

		public static void ApplyForAll3D(Action<POPObjectPart> act) {
			for (int i = 0; i < selectedObjectsList3D.Count; i++) {
				if (selectedObjectsList3D[i] != null) {
					act(selectedObjectsList3D[i]);
				}
			}
		}

		/// <summary>
		/// Each message goes to every non-null 2D entry; RequireReceiver makes Unity log an error
		/// when an object has no matching method. The typed senders below work the same way.
		/// </summary>
		public static void SendAllMessage(string _methodName, object _of) {
			for (int i = 0; i < selectedObjectsList2D.Count; i++) {
				if (selectedObjectsList2D[i] != null) {
					selectedObjectsList2D[i].SendMessage(_methodName, _of, SendMessageOptions.RequireReceiver);	
				}
			}
		}

		public static void AfterEditCallback(string _methodName) {
			for (int i = 0; i < selectedObjectsList2D.Count; i++) {
				if (selectedObjectsList2D[i] != null) {
					selectedObjectsList2D[i].SendMessage(_methodName, SendMessageOptions.RequireReceiver);
				}
			}
		}

		public static void SendFloatToAllSelected(string _methodName, float _val) {
			for (int i = 0; i < selectedObjectsList2D.Count; i++) {
				if(selectedObjectsList2D[i] != null){
						selectedObjectsList2D[i].SendMessage(_methodName, _val, SendMessageOptions.RequireReceiver);
				}
			}
		}

		public static void SendMessageToAllSelected(string _methodName) {
			for (int i = 0; i < selectedObjectsList2D.Count; i++) {
				if (selectedObjectsList2D[i] != null) {
					selectedObjectsList2D[i].SendMessage(_methodName, SendMessageOptions.RequireReceiver);	
				}
			}
		}

		public static void SendIntToAllSelected(string _methodName, int _val) {
			for (int i = 0; i < selectedObjectsList2D.Count; i++) {
				if (selectedObjectsList2D[i] != null) {
					selectedObjectsList2D[i].SendMessage(_methodName, _val, SendMessageOptions.RequireReceiver);		
				}
			}
		}

		public static void SendBoolToAllSelected(string _methodName, bool _val) {
			for (int i = 0; i < selectedObjectsList2D.Count; i++) {
				if (selectedObjectsList2D[i] != null) {
					selectedObjectsList2D[i].SendMessage(_methodName, _val, SendMessageOptions.RequireReceiver);		
				}
			}
		}

		/// <summary>
		/// Picks the object under the mouse using the frame mask, swaps a grouped object for its
		/// group, skips out-of-limit or group-locked ones, and selects through CheckAddSelect so
		/// Ctrl/Shift toggles it.
		/// </summary>
		public void SelectObjectUnderMouse() {
			if (CrossingMousePositionWithMask(mask, out RaycastHit hitInfo)) {
					GameObject curr = hitInfo.collider.gameObject;
					if (curr == null) {
						return;
					}

					Debug.Log("Hit to " + curr.name);
					POPObject pop = CUtility.GetPOPObject(curr);
					if (pop == null) {
						return;
					}

					if (pop.inGroup) {
						pop = pop.myGroup;
					}

					if (pop.IsOutOfLimit || pop.LockedByGroup) {
						return;
					}

					CheckAddSelect(pop);	
			}
			else {
				Debug.Log("Nothing hited");
			}
		}
	}
