/*
 * Manages named "favourite" groups of furniture and labels that can be placed again on a plan. The
 * sets are a protobuf message, Base64-encoded into one profile setting. GetCustomSets loads them
 * and UpdateCustomSets writes them back, and both rebuild one UI entry per set from setPrefab.
 * TryAddSet captures the 2D multiselection and shows the naming panel, and StartAdding stores each
 * item's offset from the group's horizontal center. CreateCustomSet waits for a click on the plan,
 * loads the needed catalog lots, places each item at its offset from the clicked point, and
 * selects the created furniture.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;
using ProtoBuf;
using System;
using TMPro;

public class CustomSetsManager : MonoBehaviour {
	string settingSetsName = "custom_favourite_sets";
	/// <summary>
	/// Maps each instantiated UI entry to the set it shows, so handlers that receive the entry
	/// GameObject can find their set.
	/// </summary>
	Dictionary<GameObject, MainScene.PCustomSet> objs = new Dictionary<GameObject, MainScene.PCustomSet>();
	/// <summary>
	/// Holds the selection taken in TryAddSet until StartAdding saves it under the typed name.
	/// </summary>
	List<POPObject> selGoses = new List<POPObject>();
	public MainScene.PCustomFavSets sets;
	public GameObject setPrefab;
	public GameObject adder;

	public void GetCustomSets () {
		sets = new MainScene.PCustomFavSets();
		sets.sets = new List<MainScene.PCustomSet>();

		// An empty setting means nothing is saved: sets stays an empty list and existing UI
		// entries are left as they are.
		string by = ProfileManager.GetSetting(settingSetsName, "");
		if (string.IsNullOrEmpty(by))
			return;

		Debug.Log("Custom sets response: " + by);
		
		MainScene.PCustomFavSets loadedSets;

		// Bad Base64 or protobuf data is logged and dropped, leaving sets empty.
		try {
	    	Stream stream = new MemoryStream(Convert.FromBase64String(by));
	    	loadedSets = Serializer.Deserialize<MainScene.PCustomFavSets>(stream);
	    	stream.Close();
		}
		catch (Exception e) {
			Debug.LogWarning(e);
			return;
		}

		if (loadedSets == null || loadedSets.sets == null)
			return;

		sets = loadedSets;
		CreateObjects();
	}

	public void UpdateCustomSets () {
		MemoryStream stream = new MemoryStream();
		Serializer.Serialize<MainScene.PCustomFavSets>(stream, sets);
		byte[] byteData = new byte[stream.Length];
		byteData = stream.ToArray();
		ProfileManager.SetSetting(settingSetsName, Convert.ToBase64String(byteData));
		CreateObjects();
	}

	public void Close () {
		foreach (GameObject g in objs.Keys) {
			Destroy(g);
		}
		objs = new Dictionary<GameObject, MainScene.PCustomSet>();
		this.gameObject.SetActive(false);
	}

	void CreateObjects () {
		// Old entries are destroyed first, so reloading or saving does not duplicate rows.
		foreach (GameObject g in objs.Keys) {
			Destroy(g);
		}
		objs = new Dictionary<GameObject, MainScene.PCustomSet>();

		for (int i = 0; i < sets.sets.Count; i++) {
			GameObject g = Instantiate(setPrefab);
			g.SetActive(true);
			g.transform.SetParent(setPrefab.transform.parent, false);
			// The set name goes to every child that handles SetText_GES, and entries without a
			// handler cause no error.
			g.BroadcastMessage("SetText_GES", sets.sets[i].name, SendMessageOptions.DontRequireReceiver);
			objs.Add(g, sets.sets[i]);
		}
	}

	public void AddCustomSet (List<POPObject> gos, string _name) {
		if (gos == null || gos.Count == 0)
			return;

		List<FurnitureControl> fcs = new List<FurnitureControl>();
		List<LabelControl> lcs = new List<LabelControl>();

		for (int i = 0; i < gos.Count; i++) {
			if (gos[i] == null)
				continue;

			// Objects that are neither FurnitureControl nor LabelControl are skipped.
			FurnitureControl fc = gos[i] as FurnitureControl;
			if (fc != null) {
				fcs.Add(fc);
			}
			else {
				LabelControl l = gos[i] as LabelControl;
				if (l != null) {
					lcs.Add(l);
				}
			}
		}

		if (fcs.Count == 0 && lcs.Count == 0) {
			UITHintManager.ShowHint("Failed saving new custom set: no furniture selected.");
			return;
		}

		// The center is the mean position of all kept items with y set to 0. For example, items at
		// (0,1,2) and (4,3,2) give center (2,0,2), so the stored shifts are (-2,1,0) and (2,3,0)
		// and keep each item's height.
		Vector3 center = Vector3.zero;
		for (int i = 0; i < fcs.Count; i++) {
			center += fcs[i].transform.position;
		}

		for (int i = 0; i < lcs.Count; i++) {
			center += lcs[i].transform.position;
		}

		center /= fcs.Count + lcs.Count;
		center = new Vector3(center.x, 0f, center.z);

		MainScene.PCustomSet set = new MainScene.PCustomSet();
		set.furniture = new List<MainScene.PCustomFurniture>();
		set.labels = new List<MainScene.PLabel>();
		set.name = _name;

		for (int i = 0; i < fcs.Count; i++) {
			FurnitureControl fc = fcs[i];
			FSFurniture furn = new FSFurniture();
			furn.lotId = fc.lot.id;
			furn.overFloor = fc.overFloor;
			furn.position = fc.transform.position;
			furn.rotationEuler = fc.eulerOf3DObject;
			furn.size = ResizeOption.GetRealSize(fc.transform);
			furn.colors = fc.GetColors();
			// A negative x scale marks a mirrored item; CreateCustomSet restores it from this
			// sign.
			furn.xSign = Mathf.Sign(fc.transform.localScale.x);
			furn.doState = fc.doState;
			furn.options = fc.GetOptions();
			furn.mirrored = fc.mirrored;

			if (fc.subFurnitures != null && fc.subFurnitures.Count > 0) {
				furn.subFurnitures = new List<FSSubFurniture>();
				for (int k = 0; k < fc.subFurnitures.Count; k++) {
					FSSubFurniture fssf = new FSSubFurniture();
					fssf.lot = new FSLot(fc.subFurnitures[k].lot.id);
					fssf.optionId = fc.subFurnitures[k].optionId;
					furn.subFurnitures.Add(fssf);
				}
			}

			MainScene.PCustomFurniture customFurn = new MainScene.PCustomFurniture();
			customFurn.furn = furn.GetPFurniture();
			customFurn.shift = FUtilities.CreatePVector3(fcs[i].transform.localPosition - center);
			set.furniture.Add(customFurn);
		}

		for (int i = 0; i < lcs.Count; i++) {
			FSLabel label = lcs[i].SerializeToFS();
			// point set from local center in local pos
			label.position = lcs[i].transform.localPosition - center;
			MainScene.PLabel l = label.GetPLabel();
			set.labels.Add(l);
		}

		sets.sets.Add(set);
		Debug.LogFormat("add set with {0} furns and {1} labels", set.furniture.Count, set.labels.Count);
		UpdateCustomSets();
		UITHintManager.ShowHint("New custom set saved.");
	}

	public void StopAddingSet () {
		adder.SetActive(false);
	}

	public void RemoveCustomSet (GameObject _g) {
		if (objs.ContainsKey(_g)) {
			RemoveCustomSet(objs[_g]);
		}
	}

	public void RemoveCustomSet (MainScene.PCustomSet set) {
		if (sets.sets.Contains(set)) {
			sets.sets.Remove(set);
			UpdateCustomSets();
		}
	}

	public void RemoveCustomSet (int index) {
		// Indexes past the end are ignored.
		if (sets.sets.Count > index) {
			sets.sets.RemoveAt(index);
			UpdateCustomSets();
		}
	}

	public void TryAddSet () {
		if (URGui.in3D) {
			UITHintManager.ShowHint("Custom sets are available only in 2D.");
			return;
		}

		if (MultiselectManager.selectedObjectsList2D == null || MultiselectManager.selectedObjectsList2D.Count == 0) {
			UITHintManager.ShowHint("Select more than one object.");
			return;
		}

		selGoses = MultiselectManager.selectedObjectsList2D;
		adder.SetActive(true);

	}

	public void StartAdding (InputField _i) {
		AddCustomSet(selGoses, _i.text);
		adder.SetActive(false);
	}

	public void CreateBaloon () {
		this.gameObject.SetActive(true);
		GetCustomSets();
	}

	public void CreateCustomSet (GameObject _g) {
		if (objs.ContainsKey(_g)) {
			StartCoroutine(CreateCustomSet(objs[_g]));
		}
	}

	public IEnumerator CreateCustomSet (MainScene.PCustomSet _set) {
		// Both lists must be absent to be rejected; the log line below reads both counts.
		if (_set == null || (_set.furniture == null && _set.labels == null)) {
			UITHintManager.ShowHint("No set to create.");
			yield break;
		}
		Debug.LogFormat("create {0} furns and {1} labels", _set.furniture.Count, _set.labels.Count);
		UITHintManager.ShowHint("Click on place where to create set.");
		MouseModeManager.SetupMode(MouseMode.SelectAndMove);

		// Polls once per frame until the left button is released over the plan rather than over
		// UI, then uses that point as the new center.
		while (true) {
			if (InputVCR.handler.GetMouseButtonUp(0) && FUtilities.IsPointOnInterface() == false)
				break;
			yield return null;
		}

		// The global UI is disabled while objects are created and enabled again at the end.
		GLobalUI.enableGlobalUI = false;

		ProgressBarItem pi = new ProgressBarItem();
		pi.text = " Creating custom set";
		pi.progress = 0f;
		ProgressBarManager.ShowProgressBar(pi);

		Vector3 center = FUtilities.MouseRayToPlanePos;
		List<GameObject> goses = new List<GameObject>();

		List<string> usedObjs = new List<string>();
		List<string> usedmats = new List<string>();

		List<string> lotsids = new List<string>();

		for (int i = 0; i < _set.furniture.Count; i++) {
			lotsids.Add(_set.furniture[i].furn.lotid);
		}

		// All lots are requested in one call before placement, so that FindLotById below can
		// resolve them.
		yield return StartCoroutine(CatalogObjectStatic.GetLotsByIds (lotsids, null, null));

		for (int i = 0; i < _set.furniture.Count; i++) {
			FSFurniture fsf = new FSFurniture(_set.furniture[i].furn, ref usedObjs, ref usedmats);
			Lot lot = CatalogObjectStatic.FindLotById(fsf.lotId);

			// Furniture whose lot is not found is skipped, and the remaining items are still
			// placed.
			if (lot == null) {
				Debug.Log("Didn't find lot " + fsf.lotId);
				continue;
			}

			yield return StartCoroutine(lot.Preload(false));

			FurnitureControl fc = ProjectsManager.CurrentFlat.currentFloor.AddFurniture(lot, true, true, false);
			GameObject go = fc.gameObject;
			goses.Add(go);
			go.transform.localPosition = FUtilities.CreateV3(_set.furniture[i].shift) + center;
			fc.eulerOf3DObject = fsf.rotationEuler;
			go.transform.rotation = Quaternion.Euler(new Vector3(0, fc.eulerOf3DObject.y, 0));
			go.transform.localScale = lot.size;

			// The scale is derived from the saved real size. Its height is capped at the wall
			// height, so an item 4 units tall on a 3-unit wall gets y = 3.
			Vector3 info = ResizeOption.GetScaleFromSize(fsf.size, lot.size, go.transform.localScale);
			if (Mathf.Abs(info.y) > UGlobalParameters.wallHeight) {
				info.y = UGlobalParameters.wallHeight;
			}
			go.transform.localScale = info;
			if (fsf.xSign < 0) {
				go.transform.localScale = new Vector3(-go.transform.localScale.x, go.transform.localScale.y, go.transform.localScale.z);
			}

			fc.SetupOptions(fsf.options);
			yield return StartCoroutine(fc.SetupColors(fsf.colors));

			fc.setsSetuped = true;
			fc.UpdateOF();
			
			// Progress grows by i/count for each item.
			pi.progress += (float)i/(float)_set.furniture.Count;
		}

		for (int i = 0; i < _set.labels.Count; i++) {
			FSLabel fsl = new FSLabel(_set.labels[i]);
			Lot lot = CatalogObjectStatic.FindLotById(fsl.lotId);

			if (lot != null)   // a label drawn on the plan has none (DrawingManager.AddLabelIE)
				yield return StartCoroutine(lot.LoadObjects());

			// Called even when lot is null, as happens for labels drawn on the plan.
			LabelControl label = ProjectsManager.CurrentFlat.currentFloor.AddLabel(lot, -1, true);

			if (label == null)
				continue;

			label.transform.eulerAngles = new Vector3(label.transform.eulerAngles.x, fsl.angle, label.transform.eulerAngles.z);

			fsl.position = FUtilities.CreateV3(_set.labels[i].pos) + center;
			// The saved height is replaced by the current floor's height.
			fsl.position.y = ProjectsManager.CurrentFlat.currentFloor.Height;
			label.gameObject.transform.localPosition = fsl.position;
			label.input.SetTextWithoutNotify(fsl.caption);
			label.text.alignment = (TextAlignmentOptions)fsl.align;
			LabelControl.SetFontSize(label.text, fsl.size);
			label.ResetCollider();
			// The new label gets a fresh id instead of the one stored in the set.
			label.id = POPObject.AllocateId;
			label.text.color = label.fontColor = fsl.color;
			label.SendMessage("ChooseColor");
		}

		// Only the placed furniture is selected; created labels are not added to goses.
		MultiselectManager.handler.SelectGoses(goses);
		ProgressBarManager.HideProgressBar();

		GLobalUI.enableGlobalUI = true;
	}
}
