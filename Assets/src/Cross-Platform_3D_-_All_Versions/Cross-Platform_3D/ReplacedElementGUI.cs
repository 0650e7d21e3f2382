/*
 * Drives one editable row describing a replaceable element: a dummy name, a default catalog lot
 * with its preview, a comma-separated list of alternative lot ids and a filter string. Init fills
 * the row from a Hashtable, and Serialize writes the same keys back as JSON, adding the row's
 * sibling index as "order". Choosing the default lot or the alternatives opens search or display
 * views; parentCG is made non-interactive while they are open and re-enabled in their callbacks.
 * Static minimum and maximum sibling indices, shared by every row and widened by each Init, bound
 * how far OnMoveUp and OnMoveDown can move a row.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ReplacedElementGUI : MonoBehaviour
{
	public Text defaultLot;

	public RawImage defaultLotPreview;

	public Text otherLots;

	public Text otherFilters;

	public InputField dumName;

	public CanvasGroup parentCG;

	public Dropdown dummiesList;

	private Lot currentLot;

	private LotEditGUI editUI;

	private List<LotElement> lastDisplayedlots;

	private List<string> freeDummies;

	/// <summary>
	/// Both bounds start outside any real index (max 0, min 10000), so the first Init narrows them
	/// to that row's own index, and later rows widen the range.
	/// </summary>
	private static int maxSiblinIndex = 0;

	private static int minSiblinIndex = 10000;

	/// <summary>
	/// Restores the starting bounds so the next series of Init calls rebuilds the movable range
	/// from scratch.
	/// </summary>
	public static void ResetSibling()
	{
		maxSiblinIndex = 0;
		minSiblinIndex = 10000;
	}

	public void Init(Hashtable data, LotEditGUI _editUI)
	{
		if (data != null)
		{
			// If the default id is not found in the catalog, SetupLot returns false and the name,
			// alternatives and filters keep their previous text.
			if (SetupLot(CatalogObjectStatic.GetLotById(CUtility.TryGetValue(data, "default", "").ToString())))
			{
				dumName.text = CUtility.TryGetValue(data, "dumName", "").ToString();
				string text = CUtility.TryGetValue(data, "other", "").ToString();
				otherLots.text = text;
				otherFilters.text = CUtility.TryGetValue(data, "otherFilters", "").ToString();
			}
		}
		else
		{
			defaultLot.text = "";
		}
		// The sibling range is updated even when data is null or the lot lookup failed.
		minSiblinIndex = Mathf.Min(base.transform.GetSiblingIndex(), minSiblinIndex);
		maxSiblinIndex = Mathf.Max(base.transform.GetSiblingIndex(), maxSiblinIndex);
		editUI = _editUI;
	}

	/// <summary>
	/// Rebuilds the comma-separated list through AddIfNotContains, adds l after the existing
	/// entries and joins the result with commas. A null or empty l returns lots unchanged.
	/// </summary>
	private string AddLotToLots(string l, string lots)
	{
		if (string.IsNullOrEmpty(l))
		{
			return lots;
		}
		string[] array = lots.Split(',');
		List<string> list = new List<string>();
		foreach (string elem in array)
		{
			list.AddIfNotContains(elem);
		}
		list.AddIfNotContains(l);
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		for (int j = 0; j < list.Count; j++)
		{
			if (j > 0)
			{
				stringBuilder.Append(",");
			}
			stringBuilder.Append(list[j]);
		}
		return stringBuilder.ToString();
	}

	private bool SetupLot(Lot l)
	{
		if (l == null)
		{
			return false;
		}
		currentLot = l;
		defaultLot.text = l.id;
		StartCoroutine(LoadPreview());
		return true;
	}

	/// <summary>
	/// Waits for the size-70 preview to load and assigns it only if it exists, so a failed load
	/// keeps the previous texture.
	/// </summary>
	private IEnumerator LoadPreview()
	{
		Lot lot = currentLot;
		if (!(lot == null))
		{
			yield return currentLot.LoadPreviewImage(70);
			if (currentLot.GetPreviewImage(70) != null)
			{
				defaultLotPreview.texture = currentLot.GetPreviewImage(70);
			}
		}
	}

	/// <summary>
	/// Uses the same keys Init reads. "default" and "type" are written only when a lot is chosen.
	/// </summary>
	public string Serialize()
	{
		Hashtable data = new Hashtable();
		data.Add("dumName", dumName.text);
		if (currentLot != null)
		{
			data.Add("default", currentLot.id);
			data.Add("type", currentLot.type.ToString());
		}
		data.Add("other", otherLots.text);
		data.Add("otherFilters", otherFilters.text);
		data.Add("order", base.transform.GetSiblingIndex());
		return JSON.JsonEncodeH(data, true);
	}

	public void OnEditDefaultLot()
	{
		// The dummy name is required first because a door's sub-furniture is set up by that name
		// once a lot is picked.
		if (string.IsNullOrEmpty(dumName.text))
		{
			UITHintManager.ShowHint("Setup dummy name before!");
			return;
		}
		parentCG.interactable = false;
		SearchLotGUI.SerachLot(delegate(Lot l)
		{
			// Picking a lot of another type clears alternatives and filters, because
			// OnSetupLotsClick looks them up in the group named by the default lot's type.
			if (currentLot != null && currentLot.type != l.type)
			{
				otherFilters.text = "";
				otherLots.text = "";
			}
			currentLot = l;
			defaultLot.text = l.id;
			StartCoroutine(LoadPreview());
			parentCG.interactable = true;
			if (editUI.currPobj is UFDoor)
			{
				(editUI.currPobj as UFDoor).SetupSubFurniture(dumName.text, l);
			}
		}, delegate
		{
			parentCG.interactable = true;
		});
	}

	public void OnSetupLotsClick()
	{
		// The default lot's type selects the group of lots to show, so nothing can be listed
		// without it.
		if (currentLot == null)
		{
			UITHintManager.ShowHint("Choose default lot before!");
			return;
		}
		parentCG.interactable = false;
		lastDisplayedlots = new List<LotElement>();
		StartCoroutine(UGlobalParameters.CurrentUser.CatalogObject.FindLotsByGroup(currentLot.type.ToString(), delegate(SearchLotsResult sres)
		{
			// If the search returns no lots, the panel is re-enabled here. Otherwise it stays
			// disabled until OnCloseAnalogs.
			if (sres.lots != null)
			{
				List<string> fls = new List<string>();
				fls.AddRange(otherFilters.text.Split(','));
				List<string> list = new List<string>();
				string[] array = otherLots.text.Split(',');
				for (int i = 0; i < array.Length; i++)
				{
					// Empty entries are skipped. For example, an empty otherLots splits into a
					// single "" entry, which would otherwise be kept.
					if (!string.IsNullOrEmpty(array[i]))
					{
						list.AddIfNotContains(array[i]);
					}
				}
				lastDisplayedlots.AddRange(LotsDisplayGUI.DisplayLots(sres.lots, fls, true, OnCloseAnalogs, delegate(Lot l)
				{
					// Clicking a lot in the list makes it the new default lot. Ticking its toggle
					// marks it as an alternative.
					SetupLot(l);
					if (editUI.currPobj is UFDoor)
					{
						(editUI.currPobj as UFDoor).SetupSubFurniture(dumName.text, l);
					}
				}, null, OnFiltersOrSelecteChange));
				for (int j = 0; j < lastDisplayedlots.Count; j++)
				{
					lastDisplayedlots[j].selectToggle.gameObject.SetActive(value: true);
					lastDisplayedlots[j].selectToggle.isOn = list.Contains(lastDisplayedlots[j].myLot.id);
				}
			}
			else
			{
				parentCG.interactable = true;
			}
		}));
	}

	private void OnFiltersOrSelecteChange(string filtersSelected)
	{
		SetSelectedLots(lastDisplayedlots, filtersSelected);
	}

	private void OnCloseAnalogs(string filtersSelected)
	{
		SetSelectedLots(lastDisplayedlots, filtersSelected);
		parentCG.interactable = true;
	}

	/// <summary>
	/// Collects the ids of ticked lots, excluding the default lot, and appends the default id last
	/// if anything was ticked. Example: a and b ticked with default d gives "a,b,d". Nothing ticked
	/// gives "". The filter string replaces otherFilters as it is.
	/// </summary>
	private void SetSelectedLots(List<LotElement> les, string filtersSelected)
	{
		bool anySelected = false;
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		for (int i = 0; i < les.Count; i++)
		{
			if (les[i].selectToggle.isOn && !string.IsNullOrEmpty(les[i].myLot.id) && !les[i].myLot.id.Equals(defaultLot.text))
			{
				stringBuilder.AppendFormat(string.Format("{1}{0}", les[i].myLot.id, anySelected ? "," : ""));
				anySelected = true;
			}
		}
		if (anySelected && !string.IsNullOrEmpty(defaultLot.text))
		{
			stringBuilder.AppendFormat(string.Format(",{0}", defaultLot.text));
		}
		otherLots.text = stringBuilder.ToString();
		otherFilters.text = filtersSelected;
	}

	public void OnMoveUp()
	{
		int siblingIndex = base.transform.GetSiblingIndex();
		// Clamping to the shared range keeps the row among the rows registered through Init. At
		// the top of the range it stays in place.
		base.transform.SetSiblingIndex(Mathf.Clamp(siblingIndex - 1, minSiblinIndex, maxSiblinIndex));
	}

	public void OnMoveDown()
	{
		int siblingIndex = base.transform.GetSiblingIndex();
		base.transform.SetSiblingIndex(Mathf.Clamp(siblingIndex + 1, minSiblinIndex, maxSiblinIndex));
	}

	public void OnOtherLotsClear()
	{
		otherLots.text = "";
	}

	public void OnOtherFiltersClear()
	{
		otherFilters.text = "";
	}

	public void OnDelete()
	{
		editUI.RemoveRE(this);
	}

	public void OnDummySelect()
	{
		freeDummies = editUI.GetFreeDummys();
		if (freeDummies == null || freeDummies.Count <= 0)
		{
			UITHintManager.ShowHint("No free dummys!");
			return;
		}
		// A blank first entry lets the dropdown choose an empty dummy name, so index 0 maps to ""
		// and index i maps to freeDummies[i].
		freeDummies.Insert(0, "");
		dummiesList.options = new List<Dropdown.OptionData>();
		for (int i = 0; i < freeDummies.Count; i++)
		{
			dummiesList.options.Add(new Dropdown.OptionData(freeDummies[i]));
		}
		dummiesList.Show();
	}

	/// <summary>
	/// An index outside the list is ignored. The list is dropped after each choice, so a later
	/// callback without a fresh OnDummySelect() changes nothing.
	/// </summary>
	public void OnDummySelect(int idx)
	{
		if (freeDummies != null && idx >= 0 && idx < freeDummies.Count)
		{
			dumName.text = freeDummies[idx];
		}
		freeDummies = null;
	}
}
