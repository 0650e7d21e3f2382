/*
 * One paint row in the paint list UI. Its surfacesSets table is keyed per selected furniture dummy
 * or material surface, and each entry carries the lot slots chosen for that surface; the row also
 * holds per-language captions, paint captions, a group id and an id. A row is built either from
 * saved Hashtable data or from a selection of SelObjConfig objects, and Serialize writes back the
 * same keys Init reads. The remaining methods drive the UI: choosing a group from temporary button
 * rows, reordering among siblings, selecting the paint's objects in 3D, and picking lots from a
 * catalog search, with the chosen lots kept as a comma list in ifLots.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;


public class PaintItem : MonoBehaviour {
	public CanvasGroup cg;
	public Text caption;
	public Text captionSelectGroupButton;
	public InputField ifLots;
	public InputField ifFilters;
	public Toggle tgFixMapping;
	public PaintSetsUI setsUI;

	public PaintsListUI paintList;
	public PaintsListUI.PaintType type = PaintsListUI.PaintType.Multi;
	public GameObject selectGroupRoot;
	public GameObject groupLine;
	public int groupId = 0;
	public int id;
	public string currentLot;
	public string surfIds;
	/// <summary>
	/// Only round-trips the "type" key: it is true unless the saved value differs from "materials",
	/// and it is saved back as "materials" or "objects".
	/// </summary>
	private bool itsMaterials = true;
	public Hashtable surfacesSets;

	public Hashtable captioni18n;
	public ArrayList paintsCaptions;

	/// <summary>
	/// Same scheme as the group counter: the getter pre-increments and the setter only raises the
	/// value, so freshly issued ids stay above every id loaded so far.
	/// </summary>
	private static int _pId=0;
	public static int PaintId {
		get {
			return ++_pId;
		}
		set {
			_pId = Mathf.Max (_pId, value);
		}
	}
	/// <summary>
	/// Maps each temporary group-choice row to the group id it selects, with 0 for the reset row.
	/// </summary>
	private Dictionary<GameObject, int> buttonsSelectGroup;

	public void Init(Hashtable item) {
		
		itsMaterials           = CUtility.TryGetValue (item, "type", "materials").ToString().Equals("materials");
		surfacesSets           = CUtility.TryGetValue (item, "surfacesSets", null) as Hashtable;
		captioni18n            = CUtility.TryGetValue (item, "captioni18n", null) as Hashtable;
		paintsCaptions         = CUtility.TryGetArray (item, "paintsCaptions");
		groupId                = (int)CUtility.TryGetFloat (item, "groupId", 0);
		id                     = (int)CUtility.TryGetFloat(item, "id", 0);
		// A missing id reads as 0, and in that case a new id is taken from the counter; otherwise
		// the counter is raised to the loaded id.
		if (id == 0) id = PaintId; else PaintId = id;

		// Data without a caption table uses the plain "caption" key and seeds a new table with it
		// under the current language.
		if (captioni18n == null) {
			caption.text = (string)CUtility.TryGetValue (item, "caption", string.Empty);
			captioni18n = new Hashtable ();
			CUtility.TrySetValue (captioni18n, UGlobalParameters.lang, caption.text);
		}
		else {
			caption.text = CUtility.TryGetValue (captioni18n, UGlobalParameters.lang, caption.text).ToString();
		}

		// Refreshes the group button caption only when a group is set.
		if (groupId > 0) this.OnGroupChange (groupId);
	}

	/// <summary>
	/// Builds a new Multi paint from a selection. surfacesSets is replaced before UpdateSurfaces
	/// runs, so an entry is added for every selected surface that has a usable lot; a new id is
	/// taken last.
	/// </summary>
	public void Init(List<SelObjConfig> objs) {
		type = PaintsListUI.PaintType.Multi;
		surfacesSets = new Hashtable ();
		UpdateSurfaces (objs);
		id = PaintId;
	}

	/// <summary>
	/// Reconciles surfacesSets with the given selection. Entries whose key matches no selected
	/// object are removed, and each selected object without an entry gets a new one. The objs list
	/// is also sorted in place by room id.
	/// </summary>
	public void UpdateSurfaces(List<SelObjConfig> objs) {
		Dictionary<string, ArrayList> currentLotsForKeys = new Dictionary<string, ArrayList>();
		// Stays 1 when there are no existing entries. Otherwise the key loop keeps reading
		// lot-list lengths until it finds a list longer than 1, and new entries get that many lot
		// slots.
		int lotsCount = 1;
		if (surfacesSets == null) {
			surfacesSets = new Hashtable ();
		} else {
			foreach(string key in surfacesSets.Keys) {
				Hashtable v = surfacesSets[key] as Hashtable;
				if (v!=null){
					ArrayList lts = CUtility.TryGetValue(v, "lots", null) as ArrayList;
					if (lts != null) {
						currentLotsForKeys.Add(key, lts);
					}
				}
			}
			List<string> removeKeys = new List<string>();
			foreach(string key in surfacesSets.Keys) {
				if (lotsCount <= 1) {
					Hashtable v = surfacesSets[key] as Hashtable;
					if (v != null){
						ArrayList lts = CUtility.TryGetValue(v, "lots", null) as ArrayList;
						if (lts != null) {
							lotsCount = lts.Count;
						}
					}
				}
				// An entry survives only if a selected furniture object builds the same key
				// "dummName:objectId:catalogType", or a selected material builds the same key
				// "materialConfigId:objectId".
				bool itsRemovedObj = true;
				itsRemovedObj = true;
				for(int i = 0; i < objs.Count; i++) {
					if(objs[i].pobj != null) { 
						if (objs[i].type == SelObjConfig.SelType.ReplacedFurniture || objs[i].type == SelObjConfig.SelType.Furniture)
						{
							string keyFurn = string.Format("{0}:{1}:{2}", objs[i].dummName, objs[i].pobj.id, objs[i].lotsCatalogType);
							if (key.Equals(keyFurn)) {
								itsRemovedObj = false;
								break;
							}
						}
						else if (objs[i].type == SelObjConfig.SelType.Material) {
							if (objs[i].meshMatConfig != null) {
								string keyMat = string.Format("{0}:{1}", objs[i].meshMatConfig.id, objs[i].pobj.id);
								if (key.Equals(keyMat)) { 
									itsRemovedObj = false; 
									break; 
								}
							}
						}
					}
				}
				if (itsRemovedObj) removeKeys.Add(key);
			}
			for(int i = 0; i < removeKeys.Count; i++) {
				surfacesSets.Remove (removeKeys[i]);
			}
		}
		// The sort by room id sets the "order" value stored on each new entry; objects without a
		// room get -1.
		objs.Sort ((SelObjConfig a, SelObjConfig b) => {
			return a.RoomId.CompareTo (b.RoomId);
		});
		for(int i = 0; i < objs.Count; i++) {
			if (objs[i].pobj != null) {
				Hashtable ht = new Hashtable ();
				// The order is the position after sorting, and objects without a POPObject still
				// take up a position.
				CUtility.TrySetValue (ht, "order", i);
				string key = string.Empty; 
				if (objs [i].type == SelObjConfig.SelType.ReplacedFurniture || objs [i].type == SelObjConfig.SelType.Furniture) {
					key = string.Format("{0}:{1}:{2}", objs[i].dummName, objs[i].pobj.id, objs[i].lotsCatalogType);
					if (!surfacesSets.ContainsKey(key)) {
						// For the "-root-" dummy, the current lot is the object's own lot; for any
						// other dummy it is the object's "s_re" option for that dummy. Objects
						// with no current lot get no entry.
						string currFurnLot = objs[i].dummName.Equals("-root-")
							? objs[i].pobj.lot.id : (objs[i].pobj as SurfacedObject).GetOption(string.Format ("s_re{0}", objs[i].dummName), string.Empty).ToString();
						if (string.IsNullOrEmpty (currFurnLot)) {
							continue;
						}
						ArrayList currLotsValuesForKey = null;
						if (currentLotsForKeys.ContainsKey (key)) {
							currLotsValuesForKey = currentLotsForKeys [key]; 
						}

						// The first slot holds the current lot and the remaining slots are left
						// empty; for example, lotsCount 3 gives [lot, "", ""].
						if (currLotsValuesForKey == null || currLotsValuesForKey.Count != lotsCount) {
							currLotsValuesForKey = new ArrayList ();
							currLotsValuesForKey.Add (currFurnLot);
							if (lotsCount > 1) {
								for (int j = 1; j < lotsCount; j++) {
									currLotsValuesForKey.Add (string.Empty);
								}
							}
						}
						ht.Add ("lots", currLotsValuesForKey);
						ht.Add ("isMaterial", false);
						ht.Add ("setupedLot", currFurnLot);
					} else {
						continue;
					}
				} else if (objs[i].type == SelObjConfig.SelType.Material) { 
					if (objs[i].meshMatConfig == null) {
						continue;
					}
					key = string.Format("{0}:{1}", objs[i].meshMatConfig.id, objs[i].pobj.id);
					if (!surfacesSets.ContainsKey(key)) {
						string currMatLot = string.Empty;
						// The current lot is taken only when the surface's hint component points
						// at an object that carries a MaterialSetter. Lots whose id contains "def"
						// are skipped, which leaves an empty string in the first slot.
						ShowHintClickMe sh = objs [i].meshMatConfig.mr.gameObject.GetComponent<ShowHintClickMe> ();
						if (sh != null && sh.forGO != null && sh.forGO.GetComponent<MaterialSetter> () != null) {

							Lot lot = objs [i].meshMatConfig.setupedLot;
							if (lot != null && (!lot.id.Contains ("def"))) {
								currMatLot = lot.id;
							}
						}

						ArrayList currLotsValuesForKey = null;
						if (currentLotsForKeys.ContainsKey (key)) {
							currLotsValuesForKey = currentLotsForKeys [key]; 
						}

						if (currLotsValuesForKey == null || currLotsValuesForKey.Count != lotsCount) {
							currLotsValuesForKey = new ArrayList ();
							currLotsValuesForKey.Add (currMatLot);
							if (lotsCount > 1) {
								for (int j = 1; j < lotsCount; j++) {
									currLotsValuesForKey.Add (string.Empty);
								}
							}
						}
						ht.Add ("lots", currLotsValuesForKey);
						ht.Add ("fixMapping", false);
						ht.Add ("toEstimate", false);
						ht.Add ("toShowList", true);
						ht.Add ("isMaterial", true);
						ht.Add ("instanceId", objs [i].meshMatConfig.mr.gameObject.GetInstanceID ());
						ht.Add ("setupedLot", currMatLot);
					} else {
						continue;
					}
				}
				surfacesSets.Add (key, ht);
			} 
		}

		// Defaults the caption to "Paint" and seeds the caption table when none exists yet.
		if (string.IsNullOrEmpty (caption.text)) caption.text = "Paint";
		if (captioni18n == null) {
			captioni18n = new Hashtable ();
			captioni18n.Add (UGlobalParameters.lang, caption.text);
		}
	}

	/// <summary>
	/// Writes the keys that Init(Hashtable) reads. The surfacesSets and paintsCaptions collections
	/// are stored by reference.
	/// </summary>
	public Hashtable Serialize(){
		Hashtable retHash = new Hashtable ();
		retHash.Add ("caption", caption.text);
		if (captioni18n == null) {
			captioni18n = new Hashtable();
			CUtility.TrySetValue (captioni18n, UGlobalParameters.lang, caption.text);
		}
		retHash.Add ("captioni18n", captioni18n);

		retHash.Add ("surfacesSets", surfacesSets);
		retHash.Add ("paintsCaptions", paintsCaptions);
		retHash.Add ("type", itsMaterials? "materials": "objects");
		retHash.Add ("groupId", groupId);
		retHash.Add ("id", id);
		return retHash;
	}

	/// <summary>
	/// Returns an empty table when the list is missing or the index is past the end; an element
	/// that is not a Hashtable yields null through the as cast.
	/// </summary>
	public Hashtable GetCaptionByIdx(int idx) {
		if (paintsCaptions == null || idx >= paintsCaptions.Count) {
			return new Hashtable ();
		}
		return paintsCaptions[idx] as Hashtable;
	}

	public void SetCaptionByIdx(int idx, Hashtable caption) {
		if (paintsCaptions == null) paintsCaptions = new ArrayList ();
		// Pads the list with empty tables until the index exists; for example, setting index 2 on
		// an empty list adds three tables and then replaces the last one.
		while (paintsCaptions.Count <= idx) {
			paintsCaptions.Add (new Hashtable ());
		}
		paintsCaptions [idx] = caption;
	}

	public void RemoveCaptionByIdx(int idx) {
		if (paintsCaptions == null || idx >= paintsCaptions.Count) {
			return;
		}
		paintsCaptions.RemoveAt (idx);
	}

	/// <summary>
	/// Builds a chooser with a "Reset" row mapped to group 0, followed by one row per existing
	/// group mapped to its id. The paint row stays non-interactive until one of the buttons is
	/// pressed.
	/// </summary>
	public void OnSelectGroup() {
		if (paintList.paintGroups == null) {
			UITHintManager.ShowHint ("No groups");
			return;
		}
		buttonsSelectGroup = new Dictionary<GameObject, int> ();
		cg.interactable = false;
		selectGroupRoot.SetActive (true);
		GameObject currLine = FUtilities.InctanceUIElement(groupLine);
		// Each closure captures its own row variable, so the clicked row can be looked up in
		// buttonsSelectGroup.
		currLine.GetComponentInChildren<Button>().onClick.AddListener (delegate() {
			OnGroupChange(currLine);
		});
		buttonsSelectGroup.Add (currLine, 0);
		currLine.SendMessage ("SetTextWithName", new KeyValuePair<string, string> ("Caption", "Reset"), SendMessageOptions.DontRequireReceiver);
		 
		for (int i = 0; i < paintList.paintGroups.Count; i++) {
			GameObject currLine2 = FUtilities.InctanceUIElement(groupLine);
			currLine2.GetComponentInChildren<Button>().onClick.AddListener (delegate() {
				OnGroupChange(currLine2);
			});
			buttonsSelectGroup.Add (currLine2, paintList.paintGroups[i].id);
			currLine2.SendMessage ("SetTextWithName", new KeyValuePair<string, string> ("Caption", paintList.paintGroups[i].caption.text), SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Applies the group of the clicked row, then destroys every chooser row and makes the paint
	/// row interactive again.
	/// </summary>
	private void OnGroupChange(GameObject goGroupLine) {
		selectGroupRoot.SetActive (false);
		OnGroupChange(buttonsSelectGroup[goGroupLine]);
		foreach(GameObject go in buttonsSelectGroup.Keys) {
			Destroy (go);
		}
		buttonsSelectGroup.Clear ();
		cg.interactable = true;
	}

	public void OnGroupChange(int _groupId) {
		if (paintList.paintGroups != null) {
			this.groupId = _groupId;
			// The placeholder caption stays when no group has the id, which includes id 0 from the
			// Reset row.
			captionSelectGroupButton.text = "Выбрать группу";
			for (int i = 0; i < paintList.paintGroups.Count; i++) {
				if (paintList.paintGroups[i].id == this.groupId) {
					captionSelectGroupButton.text = paintList.paintGroups[i].caption.text;
					break;
				}
			}
		}
	}

	public void OnTranslateClick() {
		cg.interactable = false;
		TranslateSetupUI.Init (captioni18n, delegate(Hashtable data) {
			cg.interactable = true; captioni18n = data; if (captioni18n != null) caption.text = CUtility.TryGetValue (captioni18n, UGlobalParameters.lang, caption.text).ToString();});
	}

	public void OnEditPaint() {
		if (surfacesSets == null) {
			return;
		}
		cg.interactable = false;
		setsUI.ShowForPaint (this);
	}

	public void OnCloseEditPaint() {
		cg.interactable = true;
	}

	public void OnShowObjects() {
		// Acts only in 3D view. It clears the current 3D selection, then adds each object found
		// for a key, using the part of the key before the first colon as the dummy name.
		if (!URGui.in3D)
			return;
		MultiselectManager.DeselectAll3D();
		MaterialSetterGUI.CloseMaterialBaloon();
		if (surfacesSets == null) {
			return;
		}
		foreach(string key in surfacesSets.Keys) {
			POPObject pobj = UGlobalParameters.GetPopObjectById( key );
			if (pobj != null) {
				string dummName = key;
				if (key.Contains (":")) {
					dummName = key.Split(':')[0];
				}
				GameObject tg = CUtility.GetInstance3d(pobj,dummName);
				if (tg != null && !MultiselectManager.Contains3DObject(tg)) {
					MultiselectManager.AddToMultiSelect3D(tg, false);
				}
			}
		}
	}

	public void OnUpdateObjects() {
		paintList.UpdatePaintFromSelection (this);
	}

	public void OnMoveUp() {
		Move (-1);
	}

	public void OnMoveDown() {
		Move (1);
	}

	private void Move(int step) {
		// Uses the same sibling arithmetic as group rows, offset by minSiblingIndexForPaint and
		// kept in step with paintList.paintsGos.
		int count = paintList.paintsGos.Count + paintList.minSiblingIndexForPaint;
		int newSiblingIndex = transform.GetSiblingIndex () + step;
		if (newSiblingIndex >= paintList.minSiblingIndexForPaint && newSiblingIndex < count) {
			transform.SetSiblingIndex (newSiblingIndex);
			paintList.paintsGos.Remove (this);
			paintList.paintsGos.Insert (newSiblingIndex - paintList.minSiblingIndexForPaint, this);
		}
	}

	public void OnDelete() {
		paintList.RemovePaint (this);
	}

	public void OnDisplayLots() {
		// Floor paints search the "MaterialFloor" group; every other type searches "MaterialWall".
		string group = "MaterialWall";
		switch (type) {
		case PaintsListUI.PaintType.Wall: group = "MaterialWall"; break;
		case PaintsListUI.PaintType.Floor: group = "MaterialFloor"; break;
		}

		cg.interactable = false;
		// isInit stays false until the search result has been displayed and the toggles
		// configured, so change callbacks fired during building are ignored.
		isInit = false;
		StartCoroutine (UGlobalParameters.CurrentUser.CatalogObject.FindLotsByGroup(group, delegate(SearchLotsResult res) {
			if (res.lots != null) {
				if (lastDisplayedlots == null) lastDisplayedlots = new List<LotElement>(); else lastDisplayedlots.Clear ();
				// The close callback and the filter-change callback both rewrite ifLots from the
				// toggles. The filter list comes from ifFilters and is null when that field is
				// empty.
				lastDisplayedlots.AddRange(LotsDisplayGUI.DisplayLots (res.lots, GetSelectedFilters(), true, delegate(string obj) {
					OnAnalogsClose(obj);
				}, null, null, delegate(string obj) {
					OnFiltersOrSelectedChange(obj);
				}));
				ConfigurateLotElement(lastDisplayedlots);
				isInit = true;
			} else {
				UITHintManager.ShowHintFromTranslation("error.critical.caption");
			}
		}));
	}

	private void ConfigurateLotElement(List<LotElement> les) {
		List<string> currPaintLots = GetSelectedLots ();
		for (int i = 0; i < les.Count; i++) {
			if (les [i].selectToggle != null) {
				les [i].selectToggle.gameObject.SetActive (true);
				// Each toggle starts on when its lot id appears in the comma list in ifLots. Any
				// toggle change saves the selection again with the current filter text.
				les [i].selectToggle.isOn = currPaintLots.Contains (les [i].myLot.id);
				les [i].OnToogleSelectChange = delegate(string lotId, bool sel) {
					OnFiltersOrSelectedChange(ifFilters.text);
				};
			}
		}
	}

	private List<string> GetSelectedLots() {
		if (string.IsNullOrEmpty (ifLots.text)) {
			return new List<string> ();
		}
		List<string> retLots = new List<string> ();
		retLots.AddRange (ifLots.text.Split (','));
		return retLots;
	}

	private List<string> GetSelectedFilters() {
		if (string.IsNullOrEmpty (ifFilters.text)) {
			return null;
		}
		List<string> retLots = new List<string> ();
		retLots.AddRange (ifFilters.text.Split (','));
		return retLots;
	}

	/// <summary>
	/// Makes the row interactive again, saves the selection, then clears the cached lot elements.
	/// </summary>
	private void OnAnalogsClose(string filtersSelected) {
		if (cg != null) cg.interactable = true;
		SetSelectedLots (lastDisplayedlots, filtersSelected);
		lastDisplayedlots.Clear ();
	}

	private List<LotElement> lastDisplayedlots;
	private bool isInit;

	private void OnFiltersOrSelectedChange(string filtersSelected) {
		if (!isInit)
			return;
		SetSelectedLots (lastDisplayedlots, filtersSelected);
	}

	/// <summary>
	/// Joins the ids of switched-on lots with commas and skips empty ids; for example, switched-on
	/// lots "a" and "b" give "a,b". The passed filter text replaces ifFilters.
	/// </summary>
	private void SetSelectedLots(List<LotElement> les, string filtersSelected) {
		string lots = string.Empty;
		for (int i = 0; i < les.Count; i++) {
			if (les [i].selectToggle != null && les [i].selectToggle.isOn) {	
				if (!string.IsNullOrEmpty (les [i].myLot.id)) {
					if (!string.IsNullOrEmpty (lots)) {
						lots += string.Format (",{0}", les [i].myLot.id);
					} else {
						lots = les [i].myLot.id;
					}
				}
			}
		}
		ifLots.text = lots;
		ifFilters.text = filtersSelected;
	}
}
