/*
 * Shows catalog lots as clones of one template element, keeps the caller's callbacks, and pages
 * lots in from the catalog search. An instance registers itself as the static handler in Awake,
 * and the static DisplayLots and Close entry points act through it, so they do nothing until an
 * instance has woken. The coroutine overload resets the search state, fetches one page through
 * UpdateLastLotsRequest and hands the result to the list overload. That overload builds the
 * elements and, when filters are shown, marks the filter groups from the selected ids and passes
 * them to FilterLots. Closing reports the selected ids as one comma-joined string and then
 * destroys the built elements.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class LotsDisplayGUI : MonoBehaviour
{
	/// <summary>
	/// Elements built so far. DisplayLots appends to this list without clearing it, and only
	/// OnClose empties it.
	/// </summary>
	public List<LotElement> lotsGos = null;
	public GameObject ui = null;
	public GameObject defaultLotButton = null;
	public GameObject filtersButton = null;

	/// <summary>
	/// Template cloned for each lot, with every clone placed under the template's parent. Awake
	/// hides it so that only the clones show, and if it is unassigned Awake looks it up by the name
	/// LotElement through CUtility.
	/// </summary>
	public GameObject lotSource = null;

	Action<string> onClose = null;
	Action onDefaultLotClick;
	Action<Lot> onLotClick;
	Action<string> onFiltersOrSelectLotCahnge = null;

    /// <summary>
    /// Set by the latest instance to run Awake. Both the static entry points and the instance
    /// handlers read their callbacks from it.
    /// </summary>
    static private LotsDisplayGUI handler = null;

    /// <summary>
    /// Page size and paging cursor. Each successful request moves offset forward by count, and
    /// total is copied once from the first result after a search reset. DropOffset puts offset back
    /// to 0 and total back to 10000.
    /// </summary>
    int count = 96,
    offset = 0,
    total = 10000;
    List<string> categoryFiltres = null;
    List<string> checkedFilters = null;
    List<string> checkedBrands = null;
    string searchString = null;
    string searchGroupType = null;
    /// <summary>
    /// Stays true until the first result after DropSearch arrives, and controls the one-time copy
    /// of that result's total.
    /// </summary>
    bool rebuildFilters = true;
    bool lotsSearched = false;
    bool createLotsInProgress = false;
    /// <summary>
    /// Comma-joined ids of the filters selected when DisplayLots was called. OnClose passes this
    /// string to onClose and then empties it.
    /// </summary>
    string selectedFiltersIds = string.Empty;

    Vector3 minSizeSetuped = Vector3.zero;
    Vector3 maxSizeSetuped = Vector3.zero;

	void Awake()
	{
		handler = this;
		if(lotSource == null)
			lotSource = CUtility.GetObjectByName(gameObject, "LotElement");
		lotSource.SetActive(false);
	}

	/// <summary>
	/// Only runs while the UI is active. OnClose runs first so that the close callback and element
	/// cleanup happen before the panel is hidden.
	/// </summary>
	public static void Close()
	{
		if(handler != null && handler.ui.activeSelf)
		{
			handler.OnClose();
			handler.ui.SetActive(false);
		}
			
	}

	/// <summary>
	/// Same as the full overload, with no filter-change callback.
	/// </summary>
	public static LotElement[] DisplayLots(List<Lot> lots, List<string> selectedFilters, bool showFiltersButton, Action<string> _onClose, Action<Lot> _onLotClick, Action _onDefaultLotClick = null)
	{
		return DisplayLots(lots, selectedFilters, showFiltersButton, _onClose, _onLotClick, _onDefaultLotClick, null);
	}
	public static LotElement[] DisplayLots(List<Lot> lots, List<string> selectedFilters, bool showFiltersButton, Action<string> _onClose, Action<Lot> _onLotClick, Action _onDefaultLotClick, Action<string> _onFiltersOrSelectLotCahnge)
	{
		// Returns null and leaves the UI untouched when no instance exists or lots is null.
		if(handler == null || lots == null)
			return null;
		handler.ui.SetActive(true);
		if(handler.filtersButton != null)
			handler.filtersButton.SetActive(showFiltersButton);
		handler.onClose = _onClose;
		handler.onLotClick = _onLotClick;
		handler.onDefaultLotClick = _onDefaultLotClick;
		handler.onFiltersOrSelectLotCahnge = _onFiltersOrSelectLotCahnge;
		if(handler.defaultLotButton != null)
			handler.defaultLotButton.SetActive(_onDefaultLotClick != null);
		// Joins the ids with commas: ["a","b","c"] gives "a,b,c". An empty or null list resets the
		// string to empty.
		if(selectedFilters != null && selectedFilters.Count > 0)
		{
			for(int i = 0; i < selectedFilters.Count; i ++)
			{
				if(i > 0)
					handler.selectedFiltersIds += "," + selectedFilters[i];
				else
					handler.selectedFiltersIds = selectedFilters[i];
			}
		}
		else
			handler.selectedFiltersIds = string.Empty;
		if(handler.defaultLotButton != null)
			handler.defaultLotButton.SetActive(handler.onDefaultLotClick != null);

		if(handler.lotsGos == null)
			handler.lotsGos = new List<LotElement>();
		
		for(int i = 0; i < lots.Count; i ++)
		{
			Lot lot = lots[i];
            GameObject lotGo = Instantiate(handler.lotSource);
            lotGo.SetActive(true);
			lotGo.transform.SetParent(handler.lotSource.transform.parent, false);
			LotElement lotEl = lotGo.GetComponent<LotElement>();
			// Clones without a LotElement are destroyed, so the returned array holds only set-up
			// elements.
			if(lotEl != null)
			{
				lotEl.SetupLot(lot);
				handler.lotsGos.Add(lotEl);
			}
			else
			{
                Destroy(lotGo);
			}
		}
        if (showFiltersButton)
        {
            // Filter groups are built only when the filters button is shown.
            var filters = FiltersManager.GetFiltersForLots(lots);

            if (!UGlobalParameters.DisableFabricatorFilter)
            {
                var fabrFilters = FiltersManager.CreateFabricatorFilters(lots);
                if (fabrFilters != null)
                {
                    if (filters == null)
                        filters = new List<FilterGroup>();

                    // The fabricator group goes in front of the other groups.
                    filters.Insert(0, fabrFilters);
                }
            }


            if (filters != null && filters.Count > 0)
            {
                for (int i = 0; i < filters.Count; i++)
                {
                    for (int j = 0; j < filters[i].filters.Count; j++)
                    {
                        string filterId = filters[i].filters[j].id;
                        // Ids in group -10 are matched against the selection with an "f_" prefix.
                        // FilterLotsByFabricator records active ids with the same prefix.
                        if (filters[i].id == -10)
                            filterId = "f_" + filterId;
                        if (selectedFilters != null && selectedFilters.Contains(filterId))
                        {
                            filters[i].filters[j].check = true;

                        }
                        else
                        {
                            filters[i].filters[j].check = false;
                        }
                    }
                }
                // FilterLots starts a new request from these checks. The elements built above stay
                // as they are.
                handler.FilterLots(filters);
            }

        }


		return handler.lotsGos.ToArray();
	}
	public static IEnumerator DisplayLots(SearchLotsRequest sreq, List<string> selectedFilters, bool showFiltersButton, Action<string> _onClose, Action<Lot> _onLotClick, Action _onDefaultLotClick, Action<string> _onFiltersOrSelectLotCahnge, Action<LotElement[]> callback)
	{
		if(handler == null)
			yield break;
        // DropSearch must come before the assignments below because it clears searchGroupType.
        handler.DropSearch();
        handler.searchString = sreq.searchText;
        handler.searchGroupType = sreq.type;
        
        // The result lots are rendered through the list overload with the same callbacks.
        yield return handler.UpdateLastLotsRequest ((SearchLotsResult res) => DisplayLots(res.lots, selectedFilters, showFiltersButton, _onClose, _onLotClick, _onDefaultLotClick, _onFiltersOrSelectLotCahnge));
		// The callback receives every element in lotsGos, including any left from earlier calls
		// that were not closed.
		if(callback != null && handler.lotsGos != null)
			callback(handler.lotsGos.ToArray());
		yield return null;
	}

	void DropOffset()
	{
		offset = 0;
		total = 10000;
	}

    void DropSearch()
    {
        DropOffset();
        rebuildFilters = true;
        checkedFilters = null;
        checkedBrands = null;
        categoryFiltres = null;
        searchGroupType = null;
    }

    /// <summary>
    /// Fetches one page of count lots starting at offset, using the current search text, brands,
    /// categories and filters. The optional callback receives the merged result.
    /// </summary>
    IEnumerator UpdateLastLotsRequest(Action<SearchLotsResult> resCallback = null)
    {
        createLotsInProgress = true;
        SearchLotsResult sres = null;
        UGlobalParameters.ShowAnimRing(transform as RectTransform);
        // The error callback does nothing, so a failed fetch leaves sres null. In that case no
        // callback runs and offset does not move.
        yield return StartCoroutine(CatalogObjectStatic.GetLotsBy(searchString, checkedBrands, categoryFiltres, checkedFilters, null, searchGroupType, string.Empty, count, offset, Vector3.zero, Vector3.zero, (SearchLotsResult res) => {
            sres = res;
        }, (string _error) => {           
        }));
        // A numeric search text is also looked up as a lot id, and the match is added to the text
        // results.
        if(!string.IsNullOrEmpty(searchString) && MathsEvaluator.IsNumeric(searchString))
        {
            List<string> ids = new List<string>();
            ids.Add(searchString);
            yield return StartCoroutine(CatalogObjectStatic.GetLotsByIds(ids, (SearchLotsResult res) => {
                if(res != null && res.lots != null && res.lots.Count > 0)
                {
                    // If the text search returned nothing, the id result is used as the whole
                    // result.
                    if(sres == null)
                    {
                        sres = res;
                        return;
                    }
                    // Only the first lot of the id result is merged. Its filters and brands are
                    // added when they are not already present.
                    sres.lots.AddIfNotContains(res.lots[0]);
                    if(res.filters != null)
                    {
                        for(int i = 0; i < res.filters.Count; i ++)
                        {
                            sres.filters.AddIfNotContains(res.filters[i]);
                        }
                    }
                    if(res.brands != null)
                    {
                        for(int i = 0; i < res.brands.Count; i ++)
                        {
                            sres.brands.AddIfNotContains(res.brands[i]);
                        }
                    }
                }
            }, null, true));
        }
        if(sres != null)
        {
            if(rebuildFilters)
            {
                rebuildFilters = false;
                total = sres.total;
            }
            // With count 96, the first page after a reset moves offset from 0 to 96 and the next
            // page moves it to 192.
            offset += count;
            if(resCallback != null)
                resCallback(sres);
        }
        UGlobalParameters.EnableAnimationRing = false;
    }

    public void OnLotElementClick(LotElement el)
    {
        Debug.Log("Click on " + el.myLot.id);
        if (handler.onLotClick != null)
            handler.onLotClick(el.myLot);
    }

    public void OnClose()
    {
        if (handler.onClose != null)
            handler.onClose(selectedFiltersIds);
        if (handler.lotsGos != null)
        {
            for (int i = 0; i < handler.lotsGos.Count; i++)
            {
                Destroy(handler.lotsGos[i].gameObject);
            }
            handler.lotsGos.Clear();
        }
        handler.selectedFiltersIds = string.Empty;
    }

    public void OnDefaultButtonClick()
    {
        if (handler.onDefaultLotClick != null)
            handler.onDefaultLotClick();
        Close();
    }

    /// <summary>
    /// Collects the checked and enabled filters. Ids in group -10 go into checkedBrands and all
    /// other ids into checkedFilters, then a request is started with those lists.
    /// </summary>
    public void FilterLots(List<FilterGroup> filtersGroups)
    {
        checkedFilters = new List<string>();
        checkedBrands = new List<string>();
        for (int i = 0; i < filtersGroups.Count; i++)
        {
            if (filtersGroups[i].id == -10)
            {
                for (int j = 0; j < filtersGroups[i].filters.Count; j++)
                {
                    if (filtersGroups[i].filters[j].check && filtersGroups[i].filters[j].enabled)
                    {
                        checkedBrands.Add(filtersGroups[i].filters[j].id);
                    }
                }
            }
            else
            {
                for (int j = 0; j < filtersGroups[i].filters.Count; j++)
                {
                    if (filtersGroups[i].filters[j].check && filtersGroups[i].filters[j].enabled)
                    {
                        checkedFilters.Add(filtersGroups[i].filters[j].id);
                    }

                }
            }

        }
        minSizeSetuped = Vector3.zero;
        maxSizeSetuped = Vector3.zero;
        // The request runs without a result callback. The fetched lots are not passed on here, and
        // only the paging state and total change.
        CommonHelper.RunCoroutine(UpdateLastLotsRequest(), () =>
        {

        });
    }

    /// <summary>
    /// Forwards the scroll event to each built element.
    /// </summary>
    public void OnScrollChange()
    {
        if(lotsGos != null)
        {
            for(int i = 0; i < lotsGos.Count; i ++)
            {
                lotsGos[i].OnScrollChange();
            }
        }
    }

    /// <summary>
    /// Narrows the element list to lots whose fabricator matches a checked filter in the group. The
    /// matched ids are recorded in activeFilters with an "f_" prefix.
    /// </summary>
    void FilterLotsByFabricator(FilterGroup fab, ref List<LotElement> les, ref List<string> activeFilters)
    {
        if (!fab.HasCheckedFilter)
            return;
        List<LotElement> out_list = new List<LotElement>();
        for (int i = 0; i < les.Count; i++)
        {
            // A lot with no fabricator is kept only when the filter with id "0" is checked.
            if (les[i].myLot.fabricator == null)
            {
                for (int j = 0; j < fab.filters.Count; j++)
                {
                    if (fab.filters[j].check && fab.filters[j].id == "0")
                    {
                        out_list.Add(les[i]);
                        activeFilters.AddIfNotContains("f_" + fab.filters[j].id);
                        break;
                    }
                }
            }
            else
            {
                for (int j = 0; j < fab.filters.Count; j++)
                {
                    if (fab.filters[j].check && les[i].myLot.fabricator.id == fab.filters[j].id)
                    {
                        out_list.Add(les[i]);
                        activeFilters.AddIfNotContains("f_" + fab.filters[j].id);
                        break;
                    }
                }
            }


        }
        // Replaces the caller's list through the reference. When the group has nothing checked,
        // the list is left unchanged.
        les = out_list;
    }
}
