/*
 * Shows a paged, scroll-loaded grid of catalog lots for one query at a time: a category, a
 * library, a text or brand search, a filter list, replacement ids or a catalog type, with sort,
 * filter and icon-size controls. Each entry point resets or sets the query fields, then LoadLots
 * or UpdateList runs GetLotsByIE. That coroutine picks one query mode by a fixed priority and
 * fetches lotsCount lots starting at offset. UpdateLots turns the returned lots into UITLotElement
 * views, reusing cached ones by lot id, then schedules a scroll check that fetches the next page
 * once the view nears its end. Init must run before Show and the other entry points, since it
 * looks up the controls they use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.UIElements;

/// <summary>
/// Query state lives in the fields below; DropSearch clears most of them and the Show and Search
/// methods then set one mode, so GetLotsByIE sees a single intended query.
/// </summary>
public class UITLotsList : UIRoot
{
    /// <summary>
    /// Together with filtersavailable, decides in ShowCategory and ShowLibrary whether the filter
    /// and sort group is visible.
    /// </summary>
    public bool showFiltersToggle = true;
    /// <summary>
    /// Recomputed from the category or library on each ShowCategory or ShowLibrary; Show draws the
    /// filters list only when it is true.
    /// </summary>
    public bool filtersavailable = true;

    /// <summary>
    /// A non-empty value outranks every other query mode in GetLotsByIE; it starts non-null because
    /// ShowLots and SearchLotsInMyCategory call Equals on it.
    /// </summary>
    private string searchString = "";
    /// <summary>
    /// Used only while searchString is empty, sent as the single brand of a text search.
    /// </summary>
    private string searchBrandId = "";

    /// <summary>
    /// Passed to every catalog query; changed only through OnSortLots, which reloads from the first
    /// page.
    /// </summary>
    private SortingType sortType = SortingType.Unsorting;

    /// <summary>
    /// The browsed category and library are the lowest-priority query modes; searchCategory and
    /// searchLibrary only scope a non-empty searchString.
    /// </summary>
    public Category myCategory;
    public Category searchCategory;
    public Library myLibrary;
    public Library searchLibrary;

    /// <summary>
    /// Elements currently shown, in load order; its count is compared with the result total to stop
    /// paging, and its last item becomes lastElement.
    /// </summary>
    private List<UITLotElement> lotElements;
    /// <summary>
    /// Every element created since the last reset; FindLE looks here by lot id so a reload can
    /// re-attach an existing view instead of building a new one.
    /// </summary>
    private List<UITLotElement> allLEs;
    /// <summary>
    /// Rebuilt from the checked and enabled filters on each FilterLots call and cleared on a
    /// structure change; brands are kept apart from other filters.
    /// </summary>
    private List<string> checkedFilters = new List<string>();
    private List<string> checkedBrands = new List<string>();
    private PToggleGroupElement sizeGroup;

    /// <summary>
    /// Null until a non-empty page is shown; OnScrollChange does nothing while it is null, so
    /// scroll loading starts only after the first lots appear.
    /// </summary>
    private UITLotElement lastElement;

    private ScrollView scroll;

    private UITFiltersList filtersList;
    /// <summary>
    /// Last page result; LoadLots reads it to decide whether more pages exist, and the filter list
    /// is built from it. Null means no page has arrived for the current query.
    /// </summary>
    private SearchLotsResult lastSearchRes;
    private PIconToggleElement filtersToggle;

    /// <summary>
    /// Page size from icon size and panel state: size 0 gives 6, size 2 gives 24, any other value
    /// gives 12, doubled when the panel is expanded, so size 2 expanded asks for 48. It is read on
    /// every request, so a size change mid-scroll changes the step of later pages.
    /// </summary>
    private int lotsCount { get { var i = catSettings.panelExpanded ? 2 : 1; switch (catSettings.currentLotSize) { case 0: return 6 * i; default: return 12 * i; case 2: return 24 * i; } } }

    //replacements
    private List<string> filters;
    /// <summary>
    /// Replacement ids, used only when no search string, brand id or filter list is set.
    /// </summary>
    private int[] replacements;
    private CatalogType searchType;
    /// <summary>
    /// Number of lots already consumed for the current query, sent as the start index; DropOffset
    /// sets it to 0 before a new query and GetLotsByIE advances it.
    /// </summary>
    private int offset;

    public Action hideCatsListCallback;
    private VisualElement groupFilterSort;
    /// <summary>
    /// Size range copied from the filter list in FilterLots and sent with category, library, text
    /// and filter queries; reset to zero vectors on a structure change.
    /// </summary>
    private Vector3 minSizeSetuped;
    private Vector3 maxSizeSetuped;
    /// <summary>
    /// True while a scroll-triggered page load is running, so further scroll events start no second
    /// request until its callback clears the flag.
    /// </summary>
    private bool waitREquest;

    public override void Init(VisualTreeAsset _myAsset, UITCatalogSettings _catSettings)
    {
        base.Init(_myAsset, _catSettings);
        var btnHideCatStructure = main.Q<PIconButton>("hide-category-list");
        // The delegate held in hideCatsListCallback at this moment is what gets subscribed;
        // assigning the field after Init does not change what the button calls.
        btnHideCatStructure.clicked += hideCatsListCallback;
        new UITTooltipObject(btnHideCatStructure, "show/hide structure");

        filtersList = new UITFiltersList();
        filtersList.Init(catSettings.catalogContentParent.Q<VisualElement>("FiltersContainer"), catSettings);
        filtersToggle = main.Q<PIconToggleElement>("filters-toggle");
        filtersToggle.onValueChanged = (val) =>
        {
            AnalitycsSender.AddAction("uicatalog.showfilters", val.ToString(), true);
            filtersList.Show(val);
        };

        // Closing the panel from its own button turns the toggle off with SetValue passing true,
        // so the toggle's state follows the panel.
        filtersList.onCloseButton = () => { filtersToggle.SetValue(false, true); };
        var btnResetFilters = main.Q<VisualElement>("ResetFiltersButtonParent");
        btnResetFilters.Q<VisualElement>("Button").AddManipulator(new Clickable(filtersList.ResetFilters));
        UITTranslationsManager.BindLabel(btnResetFilters.Q<VisualElement>("Button").Q<Label>(), "reset filters");

        groupFilterSort =  main.Q<VisualElement>("RightGroup");
        var btnSort = main.Q<PIconButton>("sort-button");
        btnSort.clicked += ShowSortWindow;
        new UITTooltipObject(btnSort, "sort");

        scroll = main.Q<ScrollView>();
        if (scroll != null)
        {
            // Scrolling feeds OnScrollChange, which fetches the next page near the bottom.
            scroll.verticalScroller.valueChanged += OnScrollChange;
        }

        var addLotBtn = main.Q<VisualElement>("add-lot-button");
        addLotBtn.AddManipulator(new Clickable(OnAddLotToCat));
        UITTranslationsManager.BindLabel(addLotBtn.Q<Label>(), "77_add");


        sizeGroup = main.Q<PToggleGroupElement>("SizeGroup");
        sizeGroup.onValueChanged += OnSizeChange;

        // Any layout change of the content, such as new lots or a resize, re-runs the scroll check
        // one frame later, so a list that does not yet fill the viewport keeps loading pages.
        scroll.contentContainer.RegisterCallback<GeometryChangedEvent>(OnGeometryChange);
        UITTranslationsManager.BindLabel(main.Q<VisualElement>("EmptySearch").Q<Label>("caption"), "found nothing");

        UITTranslationsManager.BindLabel(main.Q<VisualElement>("EmptyCat").Q<Label>("caption"), "this folder is empty");

    }


    /// <summary>
    /// Syncs toggle and panel without the user-toggle handler and its analytics action: it calls
    /// filtersList.Show itself.
    /// </summary>
    private void ShowHideFilterListWOAnalitycEvent(bool val)
    {
        filtersToggle.SetValue(val, false);
        filtersList.Show(val);
    }

    public override void Show(VisualElement _root)
    {
        base.Show(_root);
        var addLotBtn = main.Q<VisualElement>("add-lot-button");

        // Uploading is offered only for a set category that allows some upload type and is not
        // external in its hierarchy.
        if (myCategory == null || myCategory.TypesForUploading == Category.TypesAllowedForLoading.None || myCategory.IsExternalInHierarchy)
            addLotBtn.SetVisible(false);
        else
            addLotBtn.SetVisible(true);


        if (sizeGroup != null)
            sizeGroup.SetValue(catSettings.currentLotSize);
        // Routes filter changes through catSettings to FilterLots, replacing whatever handler was
        // assigned before.
        catSettings.filterLotsEvent = FilterLots;

        if (filtersavailable == true)
        {
            filtersList.DrawThis(true);
            // Keeps the panel open if it was open or any filter is active, so returning to the
            // list still shows active filters.
            ShowHideFilterListWOAnalitycEvent(filtersList.isShown || filtersList.anyFilterSet);
        }
    }

    private void OnAddLotToCat()
    {
        // Opens the add window for the current category; a texture picked there arrives in
        // OnAddTextureToCat.
        catSettings.addToCategoryWindow.ShowWindow(myCategory, OnCloseAddMenu, catSettings, false, null, OnAddTextureToCat, catSettings.ReplacementInProgress);
    }

    private void OnAddTextureToCat(Texture2D _t)
    {
        // A null texture means nothing was picked, so no upload starts.
        if (_t == null)
            return;

        CommonHelper.RunCoroutine(CreateLotFromTexture(_t, myCategory));
    }

    /// <summary>
    /// Uploads a texture as a new lot, holding UGlobalParameters.Busy true from the start until
    /// CreateLot's coroutine finishes.
    /// </summary>
    public static IEnumerator CreateLotFromTexture(Texture2D _t, Category cat)
    {
        UGlobalParameters.Busy = true;

        // Formats with an alpha channel are encoded as PNG to keep transparency, others as JPG;
        // the matching extension is passed with the data.
        var hasAlpha = GraphicsFormatUtility.HasAlphaChannel(_t.graphicsFormat);
        byte[] data = hasAlpha ? _t.EncodeToPNG() : _t.EncodeToJPG();

        // Uses the category's editable library only when the category, its Lib and that
        // EditableLibrary all exist; otherwise the current user's library.
        BaseLibrary  lib = cat != null && cat.Lib != null && cat.Lib.EditableLibrary != null ? cat.Lib.EditableLibrary : UGlobalParameters.CurrentUser.CurrentElibrary;

        yield return lib.CreateLot(l => UITHintManager.ShowHintFromTranslation("textures.save.success"), err =>
        {
            // An error containing the limit text shows a balloon whose text key depends on partner
            // status plus a hint; any other error shows the generic save-error hint.
            if (err.Contains("Out of limit"))
            {
                URGui.ShowBaloonCreateRenderLate("", LanguageManager.GetTranslateWord(UGlobalParameters.isPartner ? "out_of_cash" : "out_of_count"), null);
                UITHintManager.ShowHintFromTranslation("textures.save.outoflimit");
            }

            else
                UITHintManager.ShowHintFromTranslation("textures.save.error");
        
        
        }, _t.name, cat, null,  false, null, null, null, null, null, hasAlpha ? "png" : "jpg", null, "jpg", data);
        
        UGlobalParameters.Busy = false;
    }


    private void OnCloseAddMenu()
    {
    }


    /// <summary>
    /// Only the first supplied argument in the order filters, replacements, type, lots is used. The
    /// first three start a query whose result rebuilds the filter list; a lot list is shown
    /// directly without a request.
    /// </summary>
    public void ShowReplacements(List<Lot> _lots = null, List<string> _filters = null, int[] _replacements = null, CatalogType type = CatalogType.None)
    {
        DropSearch();
        filtersList.CreateFilters(null);
        if (_filters != null)
        {
            filters = _filters;
            LoadLots(() => { UpdateFiltersList(lastSearchRes); });
            return;
        }

        if (_replacements != null)
        {
            replacements = _replacements;
            LoadLots(() => { UpdateFiltersList(lastSearchRes); });
            return;
        }

        if (type != CatalogType.None)
        {
            searchType = type;
            LoadLots(() => { UpdateFiltersList(lastSearchRes); });
            return;
        }

        if (_lots != null)
            UpdateLots(_lots);
    }

    private void DropOffset()
    {
        offset = 0;
    }

    private void ShowSortWindow()
    {
        AnalitycsSender.AddAction("uicatalog.showsortmenu", true.ToString(), true);
        catSettings.sortLotsWindow.ShowWindow(OnSortLots, catSettings,  sortType, () =>
        {
            AnalitycsSender.AddAction("uicatalog.showsortmenu", false.ToString(), true);
        });
    }

    /// <summary>
    /// A new sort order reloads from the first page so the shown elements follow it.
    /// </summary>
    void OnSortLots(SortingType _type)
    {
        sortType = _type;
        AnalitycsSender.AddAction("uicatalog.sortby", _type.ToString(), true);
        UpdateList();
    }

    /// <summary>
    /// Group id -10 holds brands: its entries go to checkedBrands, every other group's go to
    /// checkedFilters. An entry counts only when both checked and enabled, so a checked but
    /// disabled filter is ignored. The lists are replaced, then the first page is reloaded with
    /// them.
    /// </summary>
    public void FilterLots(List<FilterGroup> filtersGroups, string _type)
    {
        checkedFilters = new List<string>();
        checkedBrands = new List<string>();
        if (filtersGroups != null)
        {
            for (int i = 0; i < filtersGroups.Count; i++)
            {
                if (filtersGroups[i].id == -10)
                {
                    for (int k = 0; k < filtersGroups[i].filters.Count; k++)
                    {
                        if (!(filtersGroups[i].filters[k].check && filtersGroups[i].filters[k].enabled))
                        {
                            continue;
                        }

                        checkedBrands.Add(filtersGroups[i].filters[k].id);
                    }
                    continue;
                }

                for (int j = 0; j < filtersGroups[i].filters.Count; j++)
                {
                    if (!(filtersGroups[i].filters[j].check && filtersGroups[i].filters[j].enabled))
                        continue;
                    
                    checkedFilters.Add(filtersGroups[i].filters[j].id);
                }
            }
        }

        // The size range is read from the filter list now and sent with every later page of this
        // query.
        minSizeSetuped = filtersList.minSize;
        maxSizeSetuped = filtersList.maxSize;
        
        UpdateList();
        // The dot on the filters toggle shows whether any filter is active.
        SetFilterActivatedIndicator(filtersList.anyFilterSet);
    }

    public void UpdateFiltersList(SearchLotsResult _res)
    {
        if (_res != null)
            filtersList.CreateFilters(_res);
    }

    public void ReloadThisList()
    {
        UpdateView();
    }

    public override void Hide()
    {
        base.Hide();
        filtersList.DrawThis(false);
    }

    /// <summary>
    /// Resets the element lists, updates filter-group visibility and icon size, subscribes to
    /// structure changes, then calls LoadLots, whose callback builds the filter list from
    /// lastSearchRes.
    /// </summary>
    public void ShowCategory(Category _cat)
    {
        myCategory = _cat;
        lotElements = new List<UITLotElement>();
        allLEs = new List<UITLotElement>();
        filtersavailable = myCategory != null && myCategory.FilteringAvailable;
        if (groupFilterSort != null)
            groupFilterSort.SetVisible(showFiltersToggle && filtersavailable);
        if (sizeGroup != null)
            sizeGroup.SetValue(catSettings.currentLotSize);
        _cat.OnCategoryChangeStructure += OnChangeStructure;
        LoadLots(() => { UpdateFiltersList(lastSearchRes); });
    }

    /// <summary>
    /// A structure change drops the selected filters and size range, reloads the first page and
    /// rebuilds the filter list from the new result.
    /// </summary>
    void OnChangeStructure()
    {
        checkedFilters.Clear();
        checkedBrands.Clear();
        minSizeSetuped = Vector3.zero;
        maxSizeSetuped = Vector3.zero;
        UpdateList(() =>
        {
            UpdateFiltersList(lastSearchRes);
        });
    }

    public void ShowLibrary(Library _lib)
    {
        myLibrary = _lib;
        lotElements = new List<UITLotElement>();
        allLEs = new List<UITLotElement>();
        filtersavailable = myLibrary != null && myLibrary.FilteringAvailable;
        if (groupFilterSort != null)
            groupFilterSort.SetVisible(showFiltersToggle && filtersavailable);
        if (sizeGroup != null)
            sizeGroup.SetValue(catSettings.currentLotSize);
        myLibrary.OnLibraryChangeStructure += OnChangeStructure;
        LoadLots(() => { UpdateFiltersList(lastSearchRes); });

    }

    /// <summary>
    /// Starts over with offset 0 and no last result, fetches one page and replaces the shown
    /// elements; _afterUpdate runs after the elements are built.
    /// </summary>
    public void UpdateList(Action _afterUpdate = null)
    {
        DropOffset();
        lastSearchRes = null;
        
        GetLotsBy(
            
        (SearchLotsResult res) =>
        {
            lastSearchRes = res;
            UpdateLots(lastSearchRes.lots, true);
            _afterUpdate?.Invoke();
        });
    }

    /// <summary>
    /// Clears the query modes and detaches all elements from the UI. With _resetLists false the
    /// allLEs cache stays, so later pages can re-attach views by lot id. searchCategory and
    /// searchLibrary are not cleared here.
    /// </summary>
    public void DropSearch(bool _resetLists = true)
    {
        lastSearchRes = null;
        DropOffset();
        RemoveAllLotsFromUI();
        if (_resetLists)
        {
            lotElements = new List<UITLotElement>();
            allLEs = new List<UITLotElement>();
        }

        searchString = string.Empty;
        searchBrandId = string.Empty;
        filters = null;
        replacements = null;
        searchType = CatalogType.None;
        CheckEmptySearch();
        SetFilterActivatedIndicator(false);
    }

    void SetFilterActivatedIndicator(bool val)
    {
        filtersToggle.Q<VisualElement>("FiltersActivated").SetVisible(val);
    }

    public void ShowLotsByType(CatalogType _type)
    {
        // Called without a callback, so the filter list is not rebuilt for a type view.
        DropSearch();
        searchType = _type;
        LoadLots();
    }

    /// <summary>
    /// Returns at once if the search string equals the current one, even if the other arguments
    /// differ. _filter becomes the only base filter, but a non-empty search string outranks filters
    /// in GetLotsByIE, so it applies only when _searchString and _brandID are empty.
    /// </summary>
    public void ShowLots(string _searchString, string _filter, string _brandID = null, Category _searchCategory = null, Library _searchLib = null)
    {
        if (searchString.Equals(_searchString))
            return;

        DropSearch();
        searchString = _searchString;
        searchBrandId = _brandID;
        filters = new List<string> { _filter };
        searchCategory = _searchCategory;
        searchLibrary = _searchLib;
        LoadLots(() => { UpdateFiltersList(lastSearchRes); });
    }

    /// <summary>
    /// With the search string empty the brand branch runs when _brandId is non-empty; otherwise the
    /// empty filter list becomes the query.
    /// </summary>
    public void SearchByBrand(string _brandId)
    {
        DropSearch();
        searchString = string.Empty;
        searchBrandId = _brandId;
        filters = new List<string>();
        searchCategory = null;
        searchLibrary = null;
        LoadLots(() => { UpdateFiltersList(lastSearchRes); });
    }

    /// <summary>
    /// Keeps the allLEs cache so lots already seen reuse their views, scrolls to the top and
    /// replaces the shown elements with the first page; the same string returns early.
    /// </summary>
    public void SearchLotsInMyCategory(string _searchString)
    {
        if (searchString.Equals(_searchString))
            return;

        DropSearch(false);
        searchString = _searchString;
        searchCategory = myCategory;
        scroll.verticalScroller.value = 0;
        LoadLots(() => { UpdateFiltersList(lastSearchRes); }, true);
    }

    void GetLotsBy(Action<SearchLotsResult> resCallback)
    {
        CommonHelper.RunCoroutine(GetLotsByIE(resCallback));
    }

    /// <summary>
    /// Each pass queries once, in priority order: search string (scoped by searchCategory, else
    /// searchLibrary, else the whole catalog), brand id, filter list, replacement ids, catalog
    /// type, browsed category, browsed library. If none applies, no request is made and res stays
    /// null.
    /// </summary>
    private IEnumerator GetLotsByIE(Action<SearchLotsResult> resCallback)
    {
        SearchLotsResult res = null;

        while (true)
        {
            if (!string.IsNullOrEmpty(searchString))
            {
                if (searchCategory != null)
                {
                    yield return catSettings.userObject.CatalogObject.FindLotsByCategory
                        (
                            searchCategory, 
                            (SearchLotsResult sr) => { res = sr; },
                            ErrorSearch, lotsCount, offset, sortType, checkedFilters, minSizeSetuped, maxSizeSetuped, checkedBrands, searchString
                        );
                }
                else if (searchLibrary != null)
                {
                    yield return catSettings.userObject.CatalogObject.FindLotsByLibrary(
                        searchLibrary, (SearchLotsResult sr) => { res = sr; }, ErrorSearch,
                        lotsCount, offset, sortType, checkedFilters, minSizeSetuped, maxSizeSetuped, checkedBrands, searchString);
                }
                else
                {
                    yield return catSettings.userObject.CatalogObject.FindLotsByText(
                        searchString, (SearchLotsResult sr) => { res = sr; }, ErrorSearch,
                        lotsCount, offset, sortType, checkedFilters, minSizeSetuped, maxSizeSetuped, checkedBrands);
                }
            }
            
            else if (!string.IsNullOrEmpty(searchBrandId))
            {
                yield return catSettings.userObject.CatalogObject.FindLotsByText(
                    searchString, (SearchLotsResult sr) => { res = sr; }, ErrorSearch,
                    lotsCount, offset, sortType, checkedFilters, minSizeSetuped, maxSizeSetuped, new List<string>() {searchBrandId});
            }
        
            
            else if (filters != null)
            {
                // The base filters are copied before the checked ones are added, so the filters
                // field itself stays unchanged across pages.
                List<string> fts = new List<string>(filters);
                if (checkedFilters != null)
                    fts.AddRange(checkedFilters);

                yield return catSettings.userObject.CatalogObject.FindLotsByFilters(fts, (SearchLotsResult sr) => { res = sr; },
                    ErrorSearch, lotsCount, offset, sortType, checkedBrands, minSizeSetuped, maxSizeSetuped);
            }
            else if (replacements != null)
            {
                yield return catSettings.userObject.CatalogObject.FindLotsByReplacements(replacements, 
                    (SearchLotsResult sr) => { res = sr; }, 
                    ErrorSearch, lotsCount, offset, sortType);
            }
            else if (searchType != CatalogType.None)
            {
                // The catalog type is sent by its enum name, without filters, brands or size
                // range.
                yield return catSettings.userObject.CatalogObject.FindLotsByGroup(searchType.ToString(), (SearchLotsResult sr) => { res = sr; }, ErrorSearch, lotsCount, offset, null, sortType);
            }
            
            else if (myCategory != null)
            {
                yield return catSettings.userObject.CatalogObject.FindLotsByCategory(
                    myCategory, (SearchLotsResult sr) => { res = sr; }, 
                    ErrorSearch, 
                    lotsCount, 
                    offset, 
                    sortType, 
                    checkedFilters, 
                    minSizeSetuped, 
                    maxSizeSetuped, checkedBrands);
            }
            else if (myLibrary != null)
            {
                yield return catSettings.userObject.CatalogObject.FindLotsByLibrary(
                    myLibrary, (SearchLotsResult sr) => { res = sr; }, ErrorSearch,
                    lotsCount, offset, sortType, checkedFilters, minSizeSetuped, maxSizeSetuped, checkedBrands);                
            }

            //if have lots - finish
            if (res == null)
                res = new SearchLotsResult();

            // Stops when the page has lots, or when nothing matches at all.
            if (res.lots != null && res.lots.Count > 0 || res.total <= 0)
                break;

            // Also stops once the next step would reach the total, so a run of empty pages cannot
            // loop forever: with 12 per page and total 30, empty pages at offsets 0 and 12 move on
            // to 24, and an empty page there stops because 24 + 12 is at least 30.
            if (offset + lotsCount >= res.total)
                break;

            //if no lots, but need load more
            offset += lotsCount;
        }

        // Offset advances by the lots actually received, so a short page of 5 at offset 24 leaves
        // 29 for the next request.
        offset += res.lots.Count;
        resCallback?.Invoke(res);
        
    }

    /// <summary>
    /// A failed search only refreshes the empty-state captions; res stays null and becomes an empty
    /// result in the loop.
    /// </summary>
    private void ErrorSearch(string _err)
    {
        CheckEmptySearch();
    }
    
    /// <summary>
    /// Skips the request when the last result shows nothing more, meaning the shown count equals
    /// the total or the last page was empty; the callback still runs, so waitREquest is cleared.
    /// newList true replaces the shown elements, false appends.
    /// </summary>
    void LoadLots(Action callback = null, bool newList = false)
    {
        if (lastSearchRes != null)
        {
            if (lastSearchRes.total == lotElements.Count || lastSearchRes.lots == null || lastSearchRes.lots.Count <= 0)
            {
                callback?.Invoke();
                return;
            }
        }

        
        
        GetLotsBy(
            (SearchLotsResult res) =>
            {
                
                lastSearchRes = res;
                UpdateLots(lastSearchRes.lots, newList);
                callback?.Invoke();
            });
    }

    private void OnGeometryChange(GeometryChangedEvent _ev)
    {
        // Waits a frame so the resolved sizes the scroll check reads are up to date.
        CommonHelper.WaitForFrame(() => { OnScrollChange(scroll.verticalScroller.value); });
    }

    private void OnScrollChange(float f)
    {
        if (lastElement == null) return;

        // Loads more when the scroll range is zero or less (content fits), when scrolled at least
        // 75% of the range, or when at the top with the viewport over 75% of the content height;
        // with highValue 400, a value of 300 gives 0.75 and loads.
        if (scroll.verticalScroller.highValue <= 0 || f / scroll.verticalScroller.highValue >= 0.75f ||
            (f == 0 && scroll.contentViewport.resolvedStyle.height/scroll.contentContainer.resolvedStyle.height >0.75f))
        {
            if(!waitREquest)
                CommonHelper.RunCoroutine(LoadLotsIE());
        }
    }

    /// <summary>
    /// The flag is set before LoadLots and cleared in its callback; the coroutine just waits until
    /// then.
    /// </summary>
    private IEnumerator LoadLotsIE()
    {
        if (waitREquest)
            yield break;
        waitREquest = true;
        LoadLots(() => { waitREquest = false; });
        yield return new WaitWhile(() => waitREquest);
    }


    public void UpdateView()
    {
        if (sizeGroup != null)
            sizeGroup.SetValue(catSettings.currentLotSize);

        UpdateLotsSize();
    }



    public bool ShowCatsButtonVisible
    {
        set
        {
            main.Q<PIconButton>("hide-category-list").visible = value;
        }
    }

    #region -------------------- lotElementsList -------------------
    /// <summary>
    /// Elements are only detached; they stay in allLEs for reuse.
    /// </summary>
    private void RemoveAllLotsFromUI()
    {
        if (allLEs == null) return;

        for (int i = 0; i < allLEs.Count; i++)
            allLEs[i].RemoveFromParent();
    }

    /// <summary>
    /// Matches by lot id and returns the first hit; a null lot or cache gives null.
    /// </summary>
    private UITLotElement FindLE(Lot _l)
    {
        if (allLEs == null || _l == null) return null;

        for (int i = 0; i < allLEs.Count; i++)
            if (allLEs[i].myLot.id == _l.id)
                return allLEs[i];

        return null;
    }

    /// <summary>
    /// Each lot reuses its cached element, re-added to the parent, or gets a new one.
    /// AddIfNotContains keeps a lot repeated across pages from appearing twice. Then the empty
    /// state, sizes and a scroll check follow, and that check can fetch the next page.
    /// </summary>
    private void UpdateLots(List<Lot> lots, bool _newList = false)
    {
        if (_newList)
        {
            RemoveAllLotsFromUI();
            lotElements = new List<UITLotElement>();
        }

        var parent = main.Q<VisualElement>("LotsListRoot");

        for (int i = 0; i < lots.Count; i++)
        {
            var el = FindLE(lots[i]);

            if (el == null)
            {
                el = new UITLotElement();
                el.Init(lots[i], myCategory, parent, catSettings);
                allLEs.AddIfNotContains(el);
            }
            else
                parent.Add(el.main);

            lotElements.AddIfNotContains(el);
        }

        CheckEmptySearch();
        UpdateView();
        UpdateScroll();
    }

    /// <summary>
    /// Unlike UpdateLots, always builds new elements without looking in the cache.
    /// </summary>
    private void CreateLots(List<Lot> lots)
    {
        var parent = main.Q<VisualElement>("LotsListRoot");

        foreach (var l in lots)
        {
            var el = new UITLotElement();
            el.Init(l, myCategory, parent, catSettings);
            lotElements.AddIfNotContains(el);
            allLEs.AddIfNotContains(el);
        }

        CheckEmptySearch();
        UpdateView();
        UpdateScroll();
    }

    /// <summary>
    /// Empty captions show only when no element is shown: in search mode "found nothing", with the
    /// reset button when a filter is set, otherwise "this folder is empty".
    /// </summary>
    private void CheckEmptySearch()
    {
        var searchTab = main.Q<VisualElement>("EmptySearch");
        var catTab = main.Q<VisualElement>("EmptyCat");

        if (!string.IsNullOrEmpty(searchString))
        {
            catTab.SetVisible(false);
            searchTab.SetVisible(lotElements.Count == 0);
            searchTab.Q<VisualElement>("ResetFiltersButtonParent").SetVisible(filtersList.anyFilterSet);
        }
        else
        {
            searchTab.SetVisible(false);
            catTab.SetVisible(lotElements.Count == 0);
        }
    }

    /// <summary>
    /// The newest element becomes lastElement, and the scroll check a frame later may chain another
    /// load if the view is still not filled.
    /// </summary>
    private void UpdateScroll()
    {
        if (lotElements.Count > 0)
        {
            lastElement = lotElements[lotElements.Count - 1];
            CommonHelper.WaitForFrame(() => { OnScrollChange(scroll.verticalScroller.value); });
        }
    }

    /// <summary>
    /// Attaches an element built elsewhere; it joins lotElements but not allLEs, so FindLE never
    /// reuses it and RemoveAllLotsFromUI never detaches it.
    /// </summary>
    public void AddLot(UITLotElement _el)
    {
        if (_el == null) return;
        var parent = main.Q<VisualElement>("LotsListRoot");
        parent.Add(_el.main);
        _el.parent = parent;
        _el.myCat = myCategory;
        lotElements.AddIfNotContains(_el);
    }

    /// <summary>
    /// The size goes into the shared settings, which also changes lotsCount for later pages; only
    /// 0, 1 and 2 are logged, as big, middle and small icons.
    /// </summary>
    private void OnSizeChange(int _size)
    {
        catSettings.currentLotSize = _size;
        UpdateLotsSize();

        switch (_size)
        {
            case 0:
                AnalitycsSender.AddAction("uicatalog.bigicons", "", true);
                break;
            case 1:
                AnalitycsSender.AddAction("uicatalog.middleicons", "", true);
                break;
            case 2:
                AnalitycsSender.AddAction("uicatalog.smallicons", "", true);
                break;
        }
    }

    #endregion
    /// <summary>
    /// Each shown element updates for the current size; a scroll check follows a frame later, since
    /// smaller icons can leave empty space to fill.
    /// </summary>
    private void UpdateLotsSize()
    {
        if (lotElements == null) return;
        for (int i = 0; i < lotElements.Count; i++)
            lotElements[i].UpdateState();

        CommonHelper.WaitForFrame(() => { OnScrollChange(scroll.verticalScroller.value); });
    }
}
