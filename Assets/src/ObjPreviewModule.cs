/*
 * Drives an object-properties preview panel: when an object is set, every preview widget is
 * hidden, then the one matching the object's runtime type is shown, falling back to a catalog-lot
 * image or a strip of thumbnails when several objects are selected. It also replaces the object
 * with an analog lot. ShowAnalogs or DisplayLots offers candidate lots, ReplaceThisMan starts
 * ReplaceThisManIE, and that coroutine builds the new furniture, door, window or light source,
 * copies options and placement from the old one, and records one combined undo entry. The static
 * replacedPobj marks the freshly built replacement, so the next SetObject call for it leaves the
 * open lot views alone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ObjPreviewModule : ObjUIModule {
	/// <summary>
	/// Indexed in the same order GetIndexOfShapeType returns: 0 Rectangle, 1 Triangle, 2 Ellipse, 3
	/// Arrow, so at least four toggles are needed.
	/// </summary>
	public List<Toggle> shapeTypeToggles = new List<Toggle>();
	/// <summary>
	/// Indices 0 to 3 are read for the table, row, column and cell states, so four textures are
	/// needed.
	/// </summary>
	public List<Texture2D> tablePreviews = new List<Texture2D>();
	public Image preview, previewGroup, dimensionPreview, labelPreview, notePreview, polyLinePreview, tablePreview;
	public GameObject figurePreview;
	public Texture2D roomPreview, simpleWallPreview, dryWallPrev;
	public UILines floorPrev;
	public Button replaceButton;
	public CanvasGroup cgRoot;
	Lot defLot;
	/// <summary>
	/// Set by ReplaceThisManIE to the object it creates, then compared and cleared by SetObject, so
	/// it affects only the next SetObject call.
	/// </summary>
	private static POPObject replacedPobj;
	/// <summary>
	/// Thumbnails instantiated from the previewGroup template, destroyed by ClearGroupPrevs or at
	/// the start of CreateGroupPreviews.
	/// </summary>
	List<GameObject> groupPrevs = new List<GameObject>();

	/// <summary>
	/// Every widget is reset first, so whichever type branch returns early leaves only its own
	/// preview visible. The replace button starts non-interactable and is enabled only by
	/// UpdatePreviewIE once a lot that is not isMyLot has loaded.
	/// </summary>
	public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true) {
		base.SetObject(_pobj, _myParent, enable);
		ActivateGroupPreview(false);
		floorPrev.gameObject.SetActive(false);
		if(!preview.gameObject.activeSelf) {
			preview.gameObject.SetActive(true);
		}
		replaceButton.gameObject.SetActive(true);
		replaceButton.interactable = false;
		dimensionPreview.gameObject.SetActive(false);
		notePreview.gameObject.SetActive(false);
		labelPreview.gameObject.SetActive(false);
		figurePreview.SetActive(false);
		polyLinePreview.gameObject.SetActive(false);
		tablePreview.gameObject.SetActive(false);
		// A different object means any open lot list and replacement view belong to the previous
		// object, so both are closed. For the replacement just built by ReplaceThisManIE they are
		// left open.
		if(_pobj != replacedPobj) {
			LotsDisplayGUI.Close();
			CallReplacementsClose();
		}
		replacedPobj = null;
		// Type checks run in this order and the first match returns. An object matching none of
		// them goes on to the lot-image path below.
		if(pobj is Room) {
			CreateFloorPreview(pobj as Room); /// Create preview
			return;
		}
		if(pobj is UFWallsPlan) {
			UpdateWallPreview();
			return;
		}
		if(pobj is DimensionLine) {
			dimensionPreview.gameObject.SetActive(true);
			preview.gameObject.SetActive(false);
			return;
		}
		if(pobj is Figure2D) {
			figurePreview.SetActive(true);
			preview.gameObject.SetActive(false);
			replaceButton.gameObject.SetActive(false);
			// The toggle is synced to the figure's current shape. If this toggle event reaches
			// OnChangeShapeType, that method returns without changes because the shape already
			// matches.
			shapeTypeToggles[GetIndexOfShapeType((pobj as Figure2D).ShapeType)].isOn = true;
			return;
		}
		if(pobj is NoteObject) {
			notePreview.gameObject.SetActive(true);
			preview.gameObject.SetActive(false);
			return;
		}
		if(pobj is DrawedTable) {
			tablePreview.gameObject.SetActive(true);
			preview.gameObject.SetActive(false);
			// Any state other than these four leaves whatever texture the image already had.
			switch((pobj as DrawedTable).State) {
				case DrawedTable.TableState.TableSelected:
					FUtilities.SetTextureToImage(tablePreview, tablePreviews[0]);
					break;
				case DrawedTable.TableState.RowSelected:
					FUtilities.SetTextureToImage(tablePreview, tablePreviews[1]);
					break;
				case DrawedTable.TableState.ColumnSelected:
					FUtilities.SetTextureToImage(tablePreview, tablePreviews[2]);
					break;
				case DrawedTable.TableState.CellSelected:
					FUtilities.SetTextureToImage(tablePreview, tablePreviews[3]);
					break;
			}
			return;
		}
		if(pobj is LabelControl) {
			labelPreview.gameObject.SetActive(true);
			preview.gameObject.SetActive(false);
			return;
		}
		if(pobj is PolygonalChain) {
			polyLinePreview.gameObject.SetActive(true);
			preview.gameObject.SetActive(false);
			return;
		}
		// GetDefaultLot loads asynchronously, so defLot may still be null when DisplayLots next
		// runs.
		GetDefaultLot();
		UpdateObjectPreview();
	}

	/// <summary>
	/// Inverse of GetIndexOfShapeType. An index outside 0 to 3, such as -1 from IndexOf on an
	/// unknown toggle, gives Rectangle.
	/// </summary>
	private Shape.ShapeType GetShapeTypeByIndex(int _index) {
		switch(_index) {
			case 0:
				return Shape.ShapeType.Rectangle;
			case 1:
				return Shape.ShapeType.Triangle;
			case 2:
				return Shape.ShapeType.Ellipse;
			case 3:
				return Shape.ShapeType.Arrow;
			default:
				return Shape.ShapeType.Rectangle;
		}
	}

	/// <summary>
	/// Unlisted shape types map to index 0, the Rectangle toggle.
	/// </summary>
	private int GetIndexOfShapeType(Shape.ShapeType _t) {
		switch(_t) {
			case Shape.ShapeType.Rectangle:
				return 0;
			case Shape.ShapeType.Triangle:
				return 1;
			case Shape.ShapeType.Ellipse:
				return 2;
			case Shape.ShapeType.Arrow:
				return 3;
			default:
				return 0;
		}
	}

	/// <summary>
	/// Does nothing unless the current object is a wall.
	/// </summary>
	private void OnWallReset() { /// Update the preview image of the wall
		if(pobj is UFWallsPlan) {
			UpdateWallPreview();
			return;
		}
	}

	/// <summary>
	/// Projects the room outline onto the x/z plane, centres it and scales by its larger extent.
	/// For points (0,0,0), (4,0,0), (4,0,2) and (0,0,2), the centre is (2,0,1) and the size is 4,
	/// giving (-0.5,-0.25), (0.5,-0.25), (0.5,0.25) and (-0.5,0.25).
	/// </summary>
	private void CreateFloorPreview(Room _r) {
		if(_r == null) {
			return;
		}
		List<Vector3> rights = _r.realRightsWTLine;
		List<Vector2> points = new List<Vector2>();
		Bounds bounds = new Bounds();
		for(int i = 0; i < rights.Count; i++) { /// calculate bounds
			// The bounds are seeded from the first point, because a default Bounds sits at the
			// origin and encapsulating from it would stretch the box to include the origin.
			if(i == 0) {
				bounds = new Bounds(rights[i], Vector3.zero);
			}
			bounds.Encapsulate(rights[i]);
		}
		// Dividing both axes by the same larger extent keeps the outline's aspect ratio.
		float size = Mathf.Max(bounds.size.x, bounds.size.z);
		for(int i = 0; i < rights.Count; i++) {
			rights[i] -= bounds.center;
			points.Add(new Vector2(rights[i].x / size, rights[i].z / size));
		}
		preview.gameObject.SetActive(false);
		floorPrev.points = points.ToArray();
		floorPrev.gameObject.SetActive(true);
		floorPrev.Recalc();
	}

	/// <summary>
	/// Closing the replacement view when the module is disabled keeps it from outliving the panel
	/// that opened it.
	/// </summary>
	void OnDisable() {
		CallReplacementsClose();
	}

	/// <summary>
	/// Holds the closer returned by CatalogController.ShowReplacements. It is invoked and cleared
	/// by CallReplacementsClose.
	/// </summary>
	private Action closeReplacementsCallback = null;
	/// <summary>
	/// Clearing after the call means repeated calls close the view at most once.
	/// </summary>
	private void CallReplacementsClose() {
		if(closeReplacementsCallback != null) {
			closeReplacementsCallback();
		}
		closeReplacementsCallback = null;
	}

	public override void CloseModule() {
		base.CloseModule();
		ActivateGroupPreview(false);
	}

	/// <summary>
	/// Update wall preview image
	/// </summary>
	private void UpdateWallPreview() {
		if(!(pobj is UFWallsPlan)) {
			return;
		}
		ActivateGroupPreview(false);
		UFWallsPlan myWall = pobj as UFWallsPlan;
		// There are three image sources: the lot image loaded asynchronously, the dry-wall texture
		// for unlinkable walls, or the plain wall texture.
		if(myWall.lot != null) {
			CommonHelper.RunCoroutine(myWall.lot.LoadPreviewImage(68), () => {
				// The wall or its lot may be gone by the time the load finishes.
				if(myWall != null && myWall.lot != null) {
					FUtilities.SetTextureToImage(preview, myWall.lot.GetPreviewImage(68) as Texture2D);
				}
			});
		} else if(myWall.unlinkable) {
			FUtilities.SetTextureToImage(preview, dryWallPrev);
		} else {
			FUtilities.SetTextureToImage(preview, simpleWallPreview);
		}
	}

	/// <summary>
	/// StopAllCoroutines cancels coroutines started on this component, such as an earlier
	/// UpdatePreviewIE, so an older load cannot overwrite this preview. Coroutines cannot be
	/// started on an inactive GameObject, hence the early return.
	/// </summary>
	public void UpdateObjectPreview() {
		StopAllCoroutines();
		if(!gameObject.activeSelf || !gameObject.activeInHierarchy) {
			return;
		}
		List<POPObject> popos = MultiselectManager.GetSelectedPOPobjects();
		// With more than one object selected, thumbnails replace the single preview.
		if(popos.Count > 1) {
			CreateGroupPreviews(popos);
			return;
		}
		StartCoroutine(UpdatePreviewIE());
	}

	/// <summary>
	/// myLot is checked again after the load yields, because the object may have changed meanwhile.
	/// A lot without an image, or no lot and no group, destroys the current sprite before dropping
	/// the reference. Unity sprites are objects that stay alive until destroyed.
	/// </summary>
	IEnumerator UpdatePreviewIE() {
		if(myLot != null) {
			yield return myLot.LoadPreviewImage(68);
			if(myLot == null) {
				yield break;
			}
			if(myLot.GetPreviewImage(68) != null) {
				FUtilities.SetTextureToImage(preview, myLot.GetPreviewImage(68) as Texture2D);
			} else {
				if(preview.sprite) {
					Destroy(preview.sprite);
				}
				preview.sprite = null;
			}
			// Replacement is allowed only for lots that are not the user's own.
			if(!myLot.isMyLot)
				replaceButton.interactable = true;
		} else if(pobj is GroupControl) {
			CreateGroupPreviews((pobj as GroupControl).Furnitures);
		} else {
			if(preview.sprite) {
				Destroy(preview.sprite);
			}
			preview.sprite = null;
		}
	}

	/// <summary>
	/// Create group previews for group selection
	/// </summary>
	private void CreateGroupPreviews(List<POPObject> _f) {
		// Objects without a lot contribute only if they are groups, through GetGroupPreview.
		// Objects with a lot get one thumbnail per lot id, named "lotId_objectId". Lot thumbnails
		// stop once count exceeds 4, although group thumbnails raise count without that check.
		Debug.LogWarning("CreateGroupPreviews CreateGroupPreviews");
		ActivateGroupPreview(true);
		for(int i = 0; i < groupPrevs.Count; i++) {
			Destroy(groupPrevs[i]);
		}
		groupPrevs = new List<GameObject>();
		List<string> prevNames = new List<string>();
		int count = 0;
		for(int i = 0; i < _f.Count; i++) {
			POPObject po = _f[i];
			if(po.lot == null) {
				if(po is GroupControl) {
					GameObject gr = GetGroupPreview(po as GroupControl);
					groupPrevs.Add(gr);
					count++;
					prevNames.Add(gr.name);
				}
				continue;
			}
			// The check runs before adding, so with count at 5 the loop breaks; count values 0 to
			// 4 still create thumbnails.
			if(count > 4) {
				break;
			}
			bool isSimilarPrev = false;
			for(int j = 0; j < prevNames.Count; j++) {
				// The trailing underscore keeps lot "1" from matching a thumbnail named "12_7".
				if(prevNames[j].StartsWith(string.Format("{0}_", po.lot.id))) {
					isSimilarPrev = true;
					break;
				}
			}
			if(isSimilarPrev == false) {
				string prevName = string.Format("{0}_{1}", po.lot.id, po.id);
				GameObject newPrev = Instantiate(previewGroup.gameObject, previewGroup.transform.parent);
				newPrev.name = prevName;
				newPrev.SetActive(true);
				groupPrevs.Add(newPrev);
				CommonHelper.RunCoroutine(po.lot.LoadPreviewImage(38), () => {
					if(newPrev != null) {
						FUtilities.SetTextureToImage(newPrev.GetComponent<Image>(), po.lot.GetPreviewImage(38) as Texture2D);
					}
				});
				count++;
				prevNames.Add(prevName);
			}
		}
		/// find first example of each lot, if it doesn't defined previously
		for(int i = 0; i < _f.Count; i++) {
			POPObject po = _f[i];
			if(po.lot != null) {
				string prevName = string.Format("{0}_{1}", po.lot.id, po.id);
				if(prevNames.Contains(prevName) == false) {
					GameObject newPrev = Instantiate(previewGroup.gameObject, previewGroup.transform.parent);
					newPrev.name = prevName;
					groupPrevs.Add(newPrev);
					CommonHelper.RunCoroutine(po.lot.LoadPreviewImage(38), () => {
						if(newPrev != null) {
							newPrev.SetActive(true);
							if(newPrev != null) {
								FUtilities.SetTextureToImage(newPrev.GetComponent<Image>(), po.lot.GetPreviewImage(38) as Texture2D);
							}
						}
					});
					count++;
					prevNames.Add(prevName);
					if(count == _f.Count || count > 4) {
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Get group preview for contained group: contain first furniture images or group stamp preview
	/// </summary>
	/// <param name="_g">Contained group</param>
	private GameObject GetGroupPreview(GroupControl _g) {
		string groupName = "";
		GameObject newPrev = null;
		if(_g.lot != null) {
			groupName = string.Format("{0}_{1}", _g.lot.id, _g.id);
			newPrev = Instantiate(previewGroup.gameObject, previewGroup.transform.parent);
			newPrev.name = groupName;
			newPrev.SetActive(true);
			CommonHelper.RunCoroutine(_g.lot.LoadPreviewImage(38),() => {
				if(newPrev != null) {
					FUtilities.SetTextureToImage(newPrev.GetComponent<Image>(),_g.lot.GetPreviewImage(38) as Texture2D);
				}
			});
			return newPrev;
		}
		List<POPObject> furs = _g.Furnitures;
		List<string> prevNames = new List<string>();
		newPrev = Instantiate(previewGroup.gameObject, previewGroup.transform.parent);
		newPrev.name = string.Format("_{0}", _g.name);
		newPrev.SetActive(true);
		int count = 0;
		// Members without a lot and repeats of a lot id are skipped. Because count is tested
		// before adding, at most five children are made.
		for(int i = 0; i < furs.Count; i++) {
			if(count > 4) {
				break;
			}
			if(furs[i].lot != null && prevNames.Contains(furs[i].lot.id) == false) {
				Lot lot = furs[i].lot;
				GameObject smallGroupPrev = Instantiate(previewGroup.gameObject, newPrev.transform);
				smallGroupPrev.name = groupName;
				smallGroupPrev.SetActive(true);
				CommonHelper.RunCoroutine(lot.LoadPreviewImage(19), () => {
					if(smallGroupPrev != null && smallGroupPrev != null) {
						FUtilities.SetTextureToImage(smallGroupPrev.GetComponent<Image>(), lot.GetPreviewImage(19) as Texture2D);
					}
				});
				prevNames.Add(lot.id);
				count++;
			}
		}
		return newPrev;
	}

	/// <summary>
	/// Activate or deactivate group preview for selectiosn with more than 1 object
	/// </summary>
	public void ActivateGroupPreview(bool _activate) {
		if(!_activate) {
			ClearGroupPrevs();
		}
		preview.transform.parent.gameObject.SetActive(!_activate);
		previewGroup.transform.parent.parent.gameObject.SetActive(_activate);
	}

	/// <summary>
	/// Destroy created group previews in case of update
	/// </summary>
	public void ClearGroupPrevs() {
		if(groupPrevs != null) {
			for(int i = 0; i < groupPrevs.Count; i++) {
				Destroy(groupPrevs[i]);
			}
		}
		groupPrevs = new List<GameObject>();
	}

	/// <summary>
	/// Setup replacement lot from project settings
	/// </summary>
	void GetDefaultLot() {
		// Reset first, so a default lot from the previous object is not offered for this one. The
		// id is fetched asynchronously, and defLot is set only if the result contains at least one
		// lot.
		defLot = null;
		if(surfObj != null && surfObj.HasOption("s_DefaultLotForAnalogs")) {
			string defLotId = surfObj.GetOption("s_DefaultLotForAnalogs", string.Empty);
			if(!string.IsNullOrEmpty(defLotId)) {
				CommonHelper.RunCoroutine(CatalogObjectStatic.GetLotsByIds(new List<string>() { defLotId }, (sres) => {
					if(sres != null && sres.lots != null && sres.lots.Count > 0) {
						defLot = sres.lots[0];
						Debug.Log("Setup default lot to " + defLot.id);
					}
				}));
			}
		}
	}

	/// <summary>
	/// Needs a lot and a surfaced object. The panel stays non-interactable until the replacement
	/// view's close callback runs, or until no search parameters are found.
	/// </summary>
	public void ShowAnalogs() {
		if(myLot == null || pobj == null || !(pobj is SurfacedObject)) {
			return;
		}
		cgRoot.interactable = false;
		string selected = surfObj.GetOption("s_analogs", string.Empty); /// is there user selected analogs?
		List<string> ifs = null;
		// Filters are used only outside master mode and only when no explicit analog list has been
		// saved on the object.
		if(UGlobalParameters.MasterInMasterProject == false && string.IsNullOrEmpty(selected)) { /// searching analogs by filters
			ifs = GetSelectedFilters();
		}
		int[] groups;
		List<string> types;
		CatalogType catT;
		UGlobalParameters.CurrentUser.CatalogObject.GetAnalogsSearchParamsForLot(myLot, ifs, out groups, out types, out catT);
		// The view opens if any search parameter came back: groups, types, or a non-empty catalog
		// type.
		if(groups != null || types != null || catT != CatalogType.Empty) {
			// The returned closer is stored so that OnDisable, or switching to another object, can
			// close the view. The close callback passes an empty filter string to OnAnalogsClose.
			closeReplacementsCallback = UITMain.CatalogController.ShowReplacements(this.ReplaceThisMan, () => {
				OnAnalogsClose(string.Empty);
				this.closeReplacementsCallback = null;
				this.cgRoot.interactable = true;
			}, null, types, groups, catT);
		} else {
			UITHintManager.ShowHintFromTranslation("no analogs");
			cgRoot.interactable = true;
		}
	}

	/// <summary>
	/// Events from toggles switching off are ignored. The new shape is applied to every selected
	/// Figure2D, skipping other objects, but only when the primary figure's shape differs.
	/// </summary>
	public void OnChangeShapeType(Toggle _t) {
		if(!_t.isOn) {
			return;
		}
		Figure2D f = pobj as Figure2D;
		if(f != null && f.ShapeType != GetShapeTypeByIndex(shapeTypeToggles.IndexOf(_t))) {
			MultiselectManager.ApplyToSelectedPOPObjects((_p) => {
				if((_p as Figure2D) == null) {
					return;
				}
				(_p as Figure2D).ShapeType = GetShapeTypeByIndex(shapeTypeToggles.IndexOf(_t));
				(_p as Figure2D).UpdateParams();
			});
			// Sent to the parent hierarchy so any captions can refresh. Receivers are optional.
			myParent.BroadcastMessage("UpdateObjectCaption", SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Outside master mode, when an analog list is saved, lots not in it are removed in place from
	/// the caller's list. For example, lots [a, b, c] with a saved "a,c" become [a, c]. The
	/// default-lot callback is passed only if defLot has loaded by now.
	/// </summary>
	private void DisplayLots(List<Lot> lots) {
		if(lots == null || lots.Count <= 0) {
			return;
		}
		cgRoot.interactable = false;
		if(UGlobalParameters.MasterInMasterProject == false) {
			List<string> selected = GetSelectedLots();
			if(selected.Count > 0) {
				int s = 0;
				// s advances only when a lot is kept, because RemoveAt shifts later items down.
				while(s < lots.Count) {
					if(selected.Contains(lots[s].id) == false) {
						lots.RemoveAt(s);
					} else {
						s++;
					}
				}
			}
		}
		if(lastDisplayedlots == null) {
			lastDisplayedlots = new List<LotElement>();
		} else {
			lastDisplayedlots.Clear();
		}
		LotElement[] lotElements = null;
		if(defLot == null) {
			lotElements = LotsDisplayGUI.DisplayLots(lots, GetSelectedFilters(), UGlobalParameters.MasterInMasterProject, OnAnalogsClose, ReplaceThisMan);
		} else {
			lotElements = LotsDisplayGUI.DisplayLots(lots, GetSelectedFilters(), UGlobalParameters.MasterInMasterProject, OnAnalogsClose, ReplaceThisMan, OnDefaultLotClick);
		}
		if(lotElements != null && lotElements.Length > 0) {
			lastDisplayedlots.AddRange(lotElements);
		}
		ConfigurateLotElement(lastDisplayedlots);
	}

	/// <summary>
	/// Elements from the latest DisplayLots call, read by OnAnalogsClose and ConfigurateLotElement.
	/// </summary>
	List<LotElement> lastDisplayedlots = null;
	/// <summary>
	/// In master mode the toggled lots and the chosen filters are saved as the object's options
	/// before the list is cleared.
	/// </summary>
	private void OnAnalogsClose(string filtersSelected) {
		cgRoot.interactable = true;
		if(UGlobalParameters.MasterInMasterProject && lastDisplayedlots != null) {
			SetSelectedLots(lastDisplayedlots, filtersSelected);
		}
		if(lastDisplayedlots != null) {
			lastDisplayedlots.Clear();
		}
	}

	private void OnDefaultLotClick() {
		ReplaceThisMan(defLot);
	}

	/// <summary>
	/// Skipped when there is no current lot or the chosen lot has the same id.
	/// </summary>
	private void ReplaceThisMan(Lot lot) {
		if(myLot != null && myLot.id != lot.id) {
			CommonHelper.RunCoroutine(ReplaceThisManIE(lot));
		}
	}

	/// <summary>
	/// Only in master mode: select toggles are shown and switched on for lots already in the saved
	/// list.
	/// </summary>
	private void ConfigurateLotElement(List<LotElement> les) {
		if(UGlobalParameters.MasterInMasterProject) {
			List<string> selected = GetSelectedLots();
			for(int i = 0; i < les.Count; i++) {
				if(les[i].selectToggle != null) {
					les[i].selectToggle.gameObject.SetActive(true);
					les[i].selectToggle.isOn = selected.Contains(les[i].myLot.id);
				}
			}
		}
	}

	/// <summary>
	/// Splits a comma-separated option with no trimming; "12,15" gives ["12", "15"], and an empty
	/// option gives an empty list.
	/// </summary>
	private List<string> GetSelectedFilters() {
		List<string> result = new List<string>();
		string s = surfObj.GetOption("s_analogsfilters", string.Empty);
		if(!string.IsNullOrEmpty(s)) {
			result.AddRange(s.Split(','));
		}
		return result;
	}

	private List<string> GetSelectedLots() {
		List<string> result = new List<string>();
		string s = surfObj.GetOption("s_analogs", string.Empty);
		if(!string.IsNullOrEmpty(s)) {
			result.AddRange(s.Split(','));
		}
		return result;
	}

	/// <summary>
	/// Joins the ids of toggled elements with commas, skipping empty ids. Toggled ids 12 and 15
	/// give "12,15"; none give an empty string.
	/// </summary>
	private void SetSelectedLots(List<LotElement> les, string filtersSelected) {
		string s = string.Empty;
		for(int i = 0; i < les.Count; i++) {
			if(les[i].selectToggle != null && les[i].selectToggle.isOn && !string.IsNullOrEmpty(les[i].myLot.id)) {
				if(!string.IsNullOrEmpty(s)) {
					s += string.Format(",{0}", les[i].myLot.id);
				} else {
					s = les[i].myLot.id;
				}
			}
		}
		surfObj.SetOption("s_analogs", s);
		surfObj.SetOption("s_analogsfilters", filtersSelected);
	}

	/// <summary>
	/// The Busy flag is set for the whole replacement. Each branch records undo commands in order:
	/// add new, unselect old, select new, group state, remove old. The old object is destroyed
	/// after its commands are built, and everything is inserted as one URList at the end.
	/// </summary>
	IEnumerator ReplaceThisManIE(Lot lot) {
		UGlobalParameters.Busy = true;
		List<ICommand> urs = new List<ICommand>();
		if(lot.type == CatalogType.Furniture || lot.type == CatalogType.Light || lot.type == CatalogType.PlanElements) { /// a comnmon furniture element
			FurnitureControl f = pobj as FurnitureControl;
			Debug.Log("Replace furniture on " + lot.id);
			FurnitureControl fNew = ProjectsManager.CurrentFlat.currentFloor.AddFurniture(lot, true);
			FurnitureControl fOld = f;
			replacedPobj = fNew;
			GameObject newO = fNew.gameObject;
			newO.transform.rotation = f.transform.rotation;
			// The position shifts along forward by half the depth difference; an old depth of 0.6
			// and a new depth of 0.8 move it by 0.1.
			newO.transform.localPosition = f.transform.localPosition + f.transform.forward * (fNew.lot.size.z - fOld.lot.size.z) * 0.5f;
			fNew.isTransformable = fOld.isTransformable;
			fNew.isCustomable = fOld.isCustomable;
			fNew.eulerOf3DObject = f.eulerOf3DObject;
			fNew.SetOption("s_analogs", fOld.GetOption("s_analogs", string.Empty));
			fNew.SetOption("s_analogsfilters", fOld.GetOption("s_analogsfilters", string.Empty));
			fNew.SetOption("b_DisableTransformation", fOld.GetOption("b_DisableTransformation", false));
			fNew.SetOption("b_DisableCustomization", fOld.GetOption("b_DisableCustomization", false));
			bool b_FixScaleAnalogs = fOld.GetOption("b_FixScaleAnalogs", false);
			fNew.SetOption("b_FixScaleAnalogs", b_FixScaleAnalogs);
			if(b_FixScaleAnalogs) {
				fNew.gameObject.transform.localScale = fOld.transform.localScale;
			}
			if(fOld.HasOption("s_DefaultLotForAnalogs")) {
				fNew.SetOption("s_DefaultLotForAnalogs", fOld.GetOption("s_DefaultLotForAnalogs", string.Empty));
			}
			GroupControl g = fOld.myGroup;
			// InitURState is called before the membership change and GetUR after it, so the
			// group's undo entry reflects the swap.
			if(fOld.inGroup && g != null) {
				g.InitURState();
				g.AddFurniture(fNew);
				g.RemoveFurniture(fOld);
			}
			yield return null;
			yield return null;
			urs.Add(new URAddPOPObj(fNew, true));
			urs.Add(new URUnSelectObject(fOld));
			urs.Add(new URSelectObject(fNew));
			if(g != null) {
				FUtilities.AddIfNotNull<ICommand>(urs, g.GetUR());	/// Take the latest state of the group
			}
			urs.Add(new URRemovePOPObj(fOld));
			StartCoroutine(fNew.SetupSets(fNew.lot));
			// In 3D, selection waits until the new object's materials are set up, then selects its
			// instance. In 2D, the plan object is selected.
			if(URGui.in3D) {
				while(!fNew.MaterialsSetuped) {
					yield return null;
				}
				MultiselectManager.SelectObject(fNew.instanceGO);
			} else {
				MultiselectManager.CheckAddSelect(fNew);
			}
			fOld.DestroyThis();
		} else if(lot.type == CatalogType.Doors) { /// door replacement
			Debug.Log("Replace door on " + lot.id);
			UFDoor d = pobj as UFDoor;
			UFDoor oldDoor = d;
			Vector3 doorParams = new Vector3(d.width, d.height, d.over_floor);
			float dist = d.startPointDist;
			int type = d.openType;
			UFWallsPlan wall = d.myWall;
			// The new door keeps the old wall, width, height, distance, open type and height over
			// floor. CreateDoor takes distance before height over floor, while CreateWindow takes
			// them the other way round.
			UFDoor newDoor = HoleManager.CreateDoor(wall, doorParams.x, doorParams.y, dist, type, lot.id, doorParams.z);
			replacedPobj = newDoor;
			newDoor.isTransformable = oldDoor.isTransformable;
			newDoor.isCustomable = oldDoor.isCustomable;
			newDoor.UpdateState();
			newDoor.SetOption("s_analogs", oldDoor.GetOption("s_analogs", string.Empty));
			newDoor.SetOption("s_analogsfilters", oldDoor.GetOption("s_analogsfilters", string.Empty));
			newDoor.SetOption("b_DisableTransformation", oldDoor.GetOption("b_DisableTransformation", false));
			newDoor.SetOption("b_DisableCustomization", oldDoor.GetOption("b_DisableCustomization", false));
			if(oldDoor.HasOption("s_DefaultLotForAnalogs")) {
				newDoor.SetOption("s_DefaultLotForAnalogs", oldDoor.GetOption("s_DefaultLotForAnalogs", string.Empty));
			}
			newDoor.doState = oldDoor.doState;
			yield return null;
			yield return null;
			StartCoroutine(newDoor.SetupSets(newDoor.lot));
			yield return Build3DAndSelect(newDoor, oldDoor);
			// Room polygons within 0.001 count as unchanged. The result goes to the undo command
			// and to the plinth update.
			bool hasChanged = !(Extensions.EqualsAp(newDoor.polyForRoom1, oldDoor.polyForRoom1, 0.001f) && Extensions.EqualsAp(newDoor.polyForRoom2, oldDoor.polyForRoom2, 0.001f));
			urs.Add(new ReplaceHole(oldDoor, newDoor, true, hasChanged));
			wall.RemoveDoor(oldDoor);
			oldDoor.DestroyThis();
			if(URGui.in3D) {
				yield return newDoor.CheckUpdatePlinth(hasChanged);
			}
		} else if(lot.type == CatalogType.Windows) { /// window replacement
			Debug.Log("Replace window on " + lot.id);
			UFWindow w = pobj as UFWindow;
			UFWindow oldWin = w;
			Vector3 winParams = new Vector3(w.width, w.height, w.over_floor);
			float dist = w.startPointDist;
			UFWallsPlan wall = w.myWall;
			UFWindow newWin = HoleManager.CreateWindow(wall, winParams.x, winParams.y, winParams.z, dist, lot.id);
			replacedPobj = newWin;
			newWin.isTransformable = oldWin.isTransformable;
			newWin.isCustomable = oldWin.isCustomable;
			newWin.SetOption("s_analogs", oldWin.GetOption("s_analogs", string.Empty));
			newWin.SetOption("s_analogsfilters", oldWin.GetOption("s_analogsfilters", string.Empty));
			newWin.SetOption("b_DisableTransformation", oldWin.GetOption("b_DisableTransformation", false));
			newWin.SetOption("b_DisableCustomization", oldWin.GetOption("b_DisableCustomization", false));
			if(oldWin.HasOption("s_DefaultLotForAnalogs")) {
				newWin.SetOption("s_DefaultLotForAnalogs", oldWin.GetOption("s_DefaultLotForAnalogs", string.Empty));
			}
			newWin.doState = oldWin.doState;
			yield return null;
			yield return null;
			StartCoroutine(newWin.SetupSets(newWin.lot));
			yield return Build3DAndSelect(newWin, oldWin);
			bool hasChanged = !(Extensions.EqualsAp(newWin.polyForRoom1, oldWin.polyForRoom1, 0.001f) && Extensions.EqualsAp(newWin.polyForRoom2, oldWin.polyForRoom2, 0.001f));
			urs.Add(new ReplaceHole(oldWin, newWin, true, hasChanged));
			wall.RemoveWindow(oldWin);
			oldWin.DestroyThis();
			if(URGui.in3D) {
				yield return newWin.CheckUpdatePlinth(hasChanged);
			}
		} else if(lot.type == CatalogType.LightSource) {
			LightSourceControl l = pobj as LightSourceControl;
			Debug.Log("Replace light source on " + lot.id);
			// The old light is serialized with the new lot's size and type, then fed to the new
			// light, so the new one keeps the old settings.
			LightSourceControl poNew = ProjectsManager.CurrentFlat.currentFloor.AddLightSource(lot);
			poNew.InitParamsFromLot();
			replacedPobj = poNew;
			LightSourceControl poOld = l;
			// Created before poOld's size and type are overwritten, so anything it captures on
			// construction predates those changes.
			ICommand remOld = new URRemovePOPObj(poOld);
			poOld.LightSize = poNew.LightSize;
			poOld.LightSettingsData.Type = poNew.LightSettingsData.Type;
			FSLightSource fsls = poOld.SerializeToFS();
			// The id is reset and lotId switched, so the data describes an object of the new lot.
			fsls.id = 0;
			fsls.lotId = lot.id;
			// Moves along up by the difference of lot heights, where DummyShiftToDown counts a
			// height as 0. Old 0.3 and new 0.2 without shifts move it by 0.1.
			fsls.position = poOld.transform.localPosition + poOld.transform.up * ((poOld.DummyShiftToDown ? 0 : poOld.lot.size.y) - (poNew.DummyShiftToDown ? 0 : poNew.lot.size.y));
			bool end = false;
			poNew.UpdateFromFS(fsls, () => {
				end = true;
			});
			// Waits for UpdateFromFS to report completion through its callback.
			while(!end) {
				yield return null;
			}
			GroupControl g = poOld.myGroup;
			if(poOld.inGroup && g != null) {
				g.InitURState();
				g.AddFurniture(poNew);
				g.RemoveFurniture(poOld);
			}
			yield return null;
			yield return null;
			urs.Add(new URAddPOPObj(poNew, true));
			urs.Add(new URUnSelectObject(poOld));
			urs.Add(new URSelectObject(poNew));
			if(g != null) {
				FUtilities.AddIfNotNull<ICommand>(urs, g.GetUR());	/// Take the latest state of the group
			}
			urs.Add(remOld);
			MultiselectManager.RemoveFromSelecteObjectsList(poOld, true);
			if(URGui.in3D) {
				while(!poNew.MaterialsSetuped) {
					yield return null;
				}
				MultiselectManager.SelectObject(poNew.instanceGO);
			} else {
				MultiselectManager.CheckAddSelect(poNew);
			}
			poOld.DestroyThis();
		} else {
			UITHintManager.ShowHintFromTranslation("not_supported");
		}
		UGlobalParameters.Busy = false;
		if(urs.Count > 0) {
			UndoRedo.InsertIntoUndoRedo(new URList(urs));
		}
	}

	/// <summary>
	/// In 3D the hole geometry is built before its instance is selected; in 2D the plan object is
	/// selected.
	/// </summary>
	IEnumerator Build3DAndSelect(UFHole hole, UFHole oldHole) {
		if(URGui.in3D) {
			yield return UFWallsSolid.BuildUHole(hole);
			MultiselectManager.SelectObject(hole.instanceGO);
		} else {
			MultiselectManager.CheckAddSelect(hole);
		}
	}
}
