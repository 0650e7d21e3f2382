/*
 * Edits one lot: its caption, article, replaceable-element rows and light-dummy rows. A scene
 * instance registers itself as the static handler in Awake, and EditLot opens it through Init.
 * Init builds one row per stored entry from the lot's 2D modifier JSON. OnClose serializes the
 * rows back into the lot, applies changed replaceable elements to the placed object, destroys the
 * rows and calls the stored callback. GetFreeDummys lets rows choose from dummy children that no
 * row has claimed yet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lot edit GUI.
/// </summary>
public class LotEditGUI : MonoBehaviour {

	public Text lotId;
	public InputField lotCaption;
	public InputField lotArticle;
	public RawImage preview;

	public GameObject ui;

	public GameObject sourceRE;
	public GameObject sourceLS;

	Action onClose = null;
	public POPObject currPobj;

	/// <summary>
	/// Single live editor, assigned in Awake; EditLot and Close go through it.
	/// </summary>
	static LotEditGUI handler = null;

	List<ReplacedElementGUI> repElements = null;
	List<LightSetupGUI> lightElements = null;

	public static void EditLot(POPObject pobj, Action onClose)
	{
		// With no editor in the scene, the callback still runs at once, so the caller is not left
		// waiting.
		if(handler == null)
		{
			if(onClose != null)
				onClose();
			return;
		}
		CommonHelper.RunCoroutine(handler.Init(pobj), null);
		handler.onClose = onClose;
	}

	public static void Close()
	{
		if(handler != null && handler.ui.activeSelf)
			handler.OnClose();
	}

	public IEnumerator Init(POPObject pobj)
	{
		currPobj = pobj;
		ui.SetActive(true);			
		lotId.text = string.Format("Lot ID: {0}", pobj.lot.id);
		lotCaption.text = pobj.lot.caption;
		lotArticle.text = pobj.lot.article;
		// The preview loads at size 100 asynchronously; the white texture is used if no image
		// results.
		CommonHelper.RunCoroutine(pobj.lot.LoadPreviewImage(100), () => {
			if(pobj.lot.GetPreviewImage(100) != null)
				preview.texture = pobj.lot.GetPreviewImage(100);
			else
				preview.texture = UGlobalParameters.WhiteTexture;
		});
		List<string> jsons = pobj.lot.Get2DModifierValues( "ReplaceableElement");
		if(jsons != null)
		{
			var sortedEls = new List<Hashtable>();
			// Entries that fail to decode are dropped.
			for(int i = 0; i < jsons.Count; i ++)
			{
				var el = JSON.JsonDecodeH(jsons[i]);
				if(el != null)
					sortedEls.Add(el);
			}
			// Rows follow each entry's "order" value, truncated to int. Example: orders 2, 0, 1
			// produce rows in order 0, 1, 2; a missing order reads as 0.
			sortedEls.Sort((a, b) => {
				var aOrd = (int)CUtility.TryGetFloat(a, "order");
				var bOrd = (int)CUtility.TryGetFloat(b, "order");
				return aOrd.CompareTo(bOrd);
			});
			List<string> ids = new List<string>();		
			for(int i = 0; i < sortedEls.Count; i ++)
			{
				// Collects the distinct default lot ids, with "0" when absent, and loads them
				// before any row is built.
				ids.AddIfNotContains(
					CUtility.TryGetValue(sortedEls[i], "default", "0")
					.ToString());
			}
			yield return StartCoroutine (CatalogObjectStatic.GetLotsByIds (ids));
			repElements = new List<ReplacedElementGUI> ();
			ReplacedElementGUI.ResetSibling();
			for(int i = 0; i < sortedEls.Count; i ++)
			{
				AddRE(sortedEls[i]);
			}
		}
		if (pobj.lot.groupType == CatalogType.Light) {
			// Light rows are built only for light lots whose instance has children named with
			// "lightdum_".
			List<GameObject> dums = CUtility.GetObjectsByContainsName (currPobj.instanceGO, "lightdum_");
			if (dums != null && dums.Count > 0) {
				List<string> names = new List<string>();
				Hashtable allDums = JSON.JsonDecodeH(pobj.lot.Get2DModifierValue ("ConfigureLights", ""));
				lightElements = new List<LightSetupGUI> ();
				if (allDums != null) {
					// Configured dummies come first; the names list keeps each dummy to one row.
					foreach (string key in allDums.Keys) {
						if (!names.Contains (key)) {
							AddLS (key, allDums [key] as Hashtable);
							names.Add (key);
						}
					}
				}
				if (dums.Count > 0) {
					for (int i = 0; i < dums.Count; i++) {
						// The dummy name is the text between the first and second underscore, so
						// "lightdum_Top" gives "Top"; unconfigured dummies get an empty setup.
						string dumName = dums [i].name.Split ('_') [1];
						if (!names.Contains (dumName)) {
							AddLS (dumName, new Hashtable ());
							names.Add(dumName);
						}
					}
				}
			}
		}
	}
	
	void AddRE(Hashtable data)
	{
		// A null data argument, as sent by OnAddNewRE, creates an empty row.
		ReplacedElementGUI reUI = FUtilities.InctanceUIElement(sourceRE).GetComponent<ReplacedElementGUI>();
		reUI.Init(data, this);
		repElements.Add(reUI);
	}

	void AddLS(string dumName, Hashtable data)
	{
		LightSetupGUI lsUI = FUtilities.InctanceUIElement(sourceLS).GetComponent<LightSetupGUI>();
		lsUI.Init(dumName, data, this);
		lightElements.Add(lsUI);
	}

	void Awake()
	{
		handler = this;
	}

	public void RemoveRE(ReplacedElementGUI reUI)
	{
		if(repElements != null)
		{
			repElements.Remove(reUI);
			Destroy(reUI.gameObject);
		}
	}

	public void OnAddNewRE()
	{
		// The list is null when Init found no ReplaceableElement entries.
		if(repElements == null)
			repElements = new List<ReplacedElementGUI>();
		AddRE(null);
	}
	public void OnClose()
	{
		LotsDisplayGUI.Close();
		Lot lot = currPobj.lot;
		if(repElements != null)
		{
			List<string> jsons = new List<string>();
			for(int i = 0; i < repElements.Count; i ++)
			{
				if(repElements[i] == null)
					continue;
				string json = repElements[i].Serialize();
				jsons.Add(json);
				Destroy(repElements[i].gameObject);
				// The row's dummy and default lot are read back from its JSON. On a change, the
				// object is treated as a SurfacedObject to store the option and as a UFDoor to
				// rebuild the sub-furniture; the other-lots and filter options are written for
				// every row.
				string s_relemDummy = CUtility.TryGetValue(json, "dumName", "").ToString(),
				s_lot = CUtility.TryGetValue(json, "default", "").ToString();
				if(!string.IsNullOrEmpty(s_relemDummy) 
					&& !string.IsNullOrEmpty(s_lot) 
					&& !((currPobj as SurfacedObject).GetOption(string.Format("s_re{0}", s_relemDummy), string.Empty)).ToString().Equals(s_lot))
				{
					(currPobj as SurfacedObject).SetOption(string.Format("s_re{0}", s_relemDummy), s_lot);
					(currPobj as UFDoor).SetupSubFurniture(s_relemDummy, CatalogObjectStatic.GetLotById(s_lot), null);
				}
				(currPobj as SurfacedObject).SetOption(string.Format("s_SelectedLotsFor_{0}", s_relemDummy), CUtility.TryGetValue(json, "other", "").ToString());
				(currPobj as SurfacedObject).SetOption(string.Format("s_SelectedFiltersFor_{0}", s_relemDummy), CUtility.TryGetValue(json, "otherFilters", "").ToString());
			}
			repElements.Clear();
			// The saved list follows row order, so rows added later sort after existing ones until
			// orders change.
			lot.Set2DModifierValues("ReplaceableElement", jsons);
		}
		if(lightElements != null)
		{
			Hashtable allDums = new Hashtable();
			for(int i = 0; i < lightElements.Count; i ++)
			{
				if(lightElements[i] == null)
					continue;
				// Light rows are keyed by dummy name; for a duplicated name only the first row is
				// saved, and the rest are destroyed unsaved.
				if(!allDums.ContainsKey(lightElements[i].dumName.text))
				{
					allDums.Add(lightElements[i].dumName.text, lightElements[i].Serialize());
					Destroy(lightElements[i].gameObject);
				}
				else
				{
					Destroy(lightElements[i].gameObject);
				}
			}
			lightElements.Clear();
			// All light setups are stored as one JSON object in a single modifier value.
			lot.Set2DModifierValues("ConfigureLights", new List<string>(){JSON.JsonEncodeH(allDums)});
		}
		lot.caption = lotCaption.text;
		lot.article = lotArticle.text;
		currPobj.lot = lot;
		ui.SetActive(false);
		if(onClose != null)
			onClose();
	}

	/// <summary>
	/// Dummy names that no row has claimed yet. This method reads repElements, so that list must
	/// already exist.
	/// </summary>
	public List<string> GetFreeDummys()
	{
		List<GameObject> dums = CUtility.GetObjectsByContainsName(currPobj.instanceGO, "dum_");
		var dRootChanger = currPobj.instanceGO.GetComponent<DoorRootChanger>();
		if(dRootChanger != null)
		{
			dums.AddRange(CUtility.GetObjectsByContainsName(dRootChanger.root, "dum_"));
		}
		List<string> freeDums = new List<string>();
		for(int i = 0; i < dums.Count; i ++)
		{
			// Dummies whose name contains "_mz" are never offered.
			if(dums[i].name.Contains("_mz"))
				continue;
			bool add = true;
			for(int j = 0; j < repElements.Count; j ++)
			{
				if(!string.IsNullOrEmpty(repElements[j].dumName.text) && dums[i].name.Contains(repElements[j].dumName.text))
				{
					add = false;
					break;
				}
			}
			if(add)
				freeDums.AddIfNotContains(dums[i].name.Substring(4));
		}
		return freeDums;
	}
}
