/*
 * Builds the catalog filter panel: three range sliders for width, height and length, plus one
 * toggle group per visible filter group, rebuilt from each SearchLotsResult. Init runs once.
 * CreateFilters then clears the old groups, sets the sliders from the result's size bounds, and
 * puts the type and brand groups ahead of the others. Any toggle change or slider submit calls
 * OnFiltersChange, which sends the current groups to catSettings.filterLotsEvent. The checked
 * state lives on the Filters.item objects themselves: toggles write to it, and UpdateChecked
 * overwrites it from lists of ids. UITFilters holds one such set of ids and size bounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UITFiltersList
{
    private VisualElement main;
    private VisualElement filtersParent;

    private VisualElement parent;

    private UITCatalogSettings catSettings;

    private PDoubleSliderBlok xSize;
    private PDoubleSliderBlok ySize;
    private PDoubleSliderBlok zSize;

    /// <summary>
    /// Maps each visible group to its UI block. The keys are what OnFiltersChange sends and what
    /// anyFilterSet inspects.
    /// </summary>
    private Dictionary<FilterGroup, UITFilterGroup> groupObjects;

    private ScrollView scroll;
    /// <summary>
    /// The last result passed to CreateFilters. It is reused to rebuild the panel on reset, on a
    /// number-type change, and when FiltersManager finishes initializing.
    /// </summary>
    private SearchLotsResult currentSearchList;

    public Action onCloseButton;
    /// <summary>
    /// True only when the inline display style is explicitly Flex.
    /// </summary>
    public bool isShown => main.style.display == DisplayStyle.Flex;

    private bool inited;
    
    /// <summary>
    /// True when any group has a checked filter or any of the three sliders has been moved.
    /// </summary>
    public bool anyFilterSet
    {
        get
        {
            if (groupObjects != null)
            {
                foreach (FilterGroup fg in groupObjects.Keys)
                {
                    if (fg.HasCheckedFilter)
                    {
                        return true;
                    }
                }
            }
            if (xSize.sliderChanged || ySize.sliderChanged || zSize.sliderChanged)
            {
                return true;
            }

            return false;
        }
    }
    
    public void Init(VisualElement _parent, UITCatalogSettings _settings)
    {
        if (inited)
        {
            return;
        }
        
        groupObjects = new Dictionary<FilterGroup, UITFilterGroup>();

        catSettings = _settings;
        VisualTreeAsset asset = UXMLElements.DefaultElements.filtersList;
        main = asset.Instantiate().Q<VisualElement>("RootElement");
        parent = _parent;

        scroll = main.Q<ScrollView>();

        PIconButton closeButton = main.Q<PIconButton>("close-main");
        if (closeButton != null)
        {
            // Plain assignment replaces any earlier click handlers. The button logs an analytics
            // action and then invokes onCloseButton.
            closeButton.clicked = () =>
            {
                AnalitycsSender.AddAction("uicatalog.closefiltersmenu");
                onCloseButton?.Invoke();
            };
        }

        PIconButton updateButton = main.Q<PIconButton>("update-button");
        updateButton.clicked += ResetFilters;

        new UITTooltipObject(updateButton, "44_todefault", helperWindowAlign: ScrollViewMode.VerticalAndHorizontal, sizeScaleForShift: 1);
        
        filtersParent = main.Q<VisualElement>("ListParent");

        UITTranslationsManager.BindLabel(main.Q<Label>("parent-caption"), "filters");

        xSize = new PDoubleSliderBlok();
        xSize.Init(filtersParent, UXMLElements.DefaultElements.doubleSliderBlok);
        UITTranslationsManager.BindLabel(xSize.minCaption, "32_width");

        // The max caption is hidden, so the min caption labels the whole slider.
        xSize.maxCaption.visible = false;

        xSize.onMinSubmit += OnSizeFilterChange;
        xSize.onMaxSubmit += OnSizeFilterChange;

        xSize.minInput.myField.submitWaitLimit = 1;
        xSize.maxInput.myField.submitWaitLimit = 1;

        ySize = new PDoubleSliderBlok();
        ySize.Init(filtersParent, UXMLElements.DefaultElements.doubleSliderBlok);
        UITTranslationsManager.BindLabel(ySize.minCaption, "31_height");
        ySize.maxCaption.visible = false;

        ySize.onMinSubmit += OnSizeFilterChange;
        ySize.onMaxSubmit += OnSizeFilterChange;

        ySize.minInput.myField.submitWaitLimit = 1;
        ySize.maxInput.myField.submitWaitLimit = 1;

        zSize = new PDoubleSliderBlok();
        zSize.Init(filtersParent, UXMLElements.DefaultElements.doubleSliderBlok);
        UITTranslationsManager.BindLabel(zSize.minCaption, "78_length");
        zSize.maxCaption.visible = false;

        zSize.onMinSubmit += OnSizeFilterChange;
        zSize.onMaxSubmit += OnSizeFilterChange;

        zSize.minInput.myField.submitWaitLimit = 1;
        zSize.maxInput.myField.submitWaitLimit = 1;

        // Re-shows the sliders from the stored result, which also resets their selected range to
        // the full range of that result.
        UGlobalParameters.onNumTypeChange += () =>
        {
            if (currentSearchList != null)
            {
                SetSliders(currentSearchList);
            }
        };

        // When FiltersManager finishes initializing, the groups are rebuilt, but only if the panel
        // is shown and a result is stored.
        FiltersManager.OnInitDone += () =>
        {
            if (isShown == true && currentSearchList != null)
            {
                CreateFilters(currentSearchList);
            }
        };
        
        inited = true;
    }

    /// <summary>
    /// Changes visibility only. Attaching the panel to its parent is handled separately by
    /// DrawThis.
    /// </summary>
    public void Show(bool _show)
    {
        main.SetVisible(_show);
    }

    public void DrawThis(bool _draw)
    {
        if (_draw)
        {
            // The parent is checked first, so repeated calls leave the hierarchy unchanged.
            if (main.parent != parent)
            {
                parent.Add(main);
            }
        }
        else
        {
            if (main.parent == parent)
            {
                parent.Remove(main);
            }
        }
    }

    public void CreateFilters(SearchLotsResult _res)
    {
        // Clearing runs before the null check, so a null result leaves an empty panel with hidden
        // sliders and no stored result.
        ClearFilters();
        currentSearchList = _res;

        if (_res == null)
        {
            return;
        }
        SetSliders(_res);

        List<FilterGroup> groups = FiltersManager.GetAllFiltersForLots(_res.filters);
        FilterGroup brands = FiltersManager.CreateFabricatorFilters(_res.brands);
        FilterGroup types = FiltersManager.CreateTypeFilter();

        if (brands != null)
        {
            if (groups == null)
            {
                groups = new List<FilterGroup>();
            }
            // Brands are inserted at index 0 and types after them, also at 0, so the final order
            // is types, brands, then the remaining groups. A list is created if FiltersManager
            // returned none.
            groups.Insert(0, brands);
        }
        if (types != null)
        {
            if (groups == null)
            {
                groups = new List<FilterGroup>();
            }
            groups.Insert(0, types);
        }

        if (groups != null)
        {
            for (int i = 0; i < groups.Count; i++)
            {
                // Hidden groups get no UI block and are left out of groupObjects, so
                // OnFiltersChange never sends them.
                if (!groups[i].hidden)
                {
                    UITFilterGroup _fg = new UITFilterGroup();
                    _fg.Init(filtersParent, groups[i], catSettings, OnFiltersChange);
                    groupObjects.Add(groups[i], _fg);
                }
            }
        }
        // Scrolls back to the top after a rebuild.
        scroll.verticalScroller.value = 0;
    }

    /// <summary>
    /// Sets every toggle without firing its callback and writes the same state to the item: checked
    /// when its id appears in either list. Slider values are also set with notification off, so
    /// nothing is sent to filterLotsEvent. Only items that have toggles, that is enabled ones, are
    /// updated.
    /// </summary>
    public void UpdateChecked(List<string> checkedFilters, List<string> checkedBrands, Vector3 _minSize, Vector3 _maxSize)
    {
        foreach (UITFilterGroup g in groupObjects.Values)
        {
            foreach (Filters.item f in g.filters.Keys)
            {
                g.filters[f].SetValueWithoutNotify((checkedFilters.Contains(f.id) || checkedBrands.Contains(f.id)));
                f.check = (checkedFilters.Contains(f.id) || checkedBrands.Contains(f.id));
            }
        }

        xSize.SetMinValue(_minSize.x, false);
        xSize.SetMaxValue(_maxSize.x, false);

        ySize.SetMinValue(_minSize.y, false);
        ySize.SetMaxValue(_maxSize.y, false);

        zSize.SetMinValue(_minSize.z, false);
        zSize.SetMaxValue(_maxSize.z, false);
    }

    /// <summary>
    /// Each slider is shown with both its current and limit values at the result's bounds. It is
    /// hidden when min equals max, since there is no range to choose; for example, if every width
    /// is 60, the width slider is hidden.
    /// </summary>
    void SetSliders(SearchLotsResult _res)
    {
        xSize.Show(_res.minSize.x, _res.minSize.x, _res.maxSize.x, _res.maxSize.x);
        if (_res.minSize.x == _res.maxSize.x)
        {
            xSize.Hide();
        }

        ySize.Show(_res.minSize.y, _res.minSize.y, _res.maxSize.y, _res.maxSize.y);
        if (_res.minSize.y == _res.maxSize.y)
        {
            ySize.Hide();
        }

        zSize.Show(_res.minSize.z, _res.minSize.z, _res.maxSize.z, _res.maxSize.z);
        if (_res.minSize.z == _res.maxSize.z)
        {
            zSize.Hide();
        }
    }

    /// <summary>
    /// Rebuilds the panel from the stored result and then sends the filter change.
    /// </summary>
    public void ResetFilters()
    {
        AnalitycsSender.AddAction("uicatalog.updatecurrentcatalog");
        CreateFilters(currentSearchList);
        OnFiltersChange();
    }

    /// <summary>
    /// Removes the group blocks from the panel and starts a new dictionary. The sliders stay hidden
    /// until SetSliders runs.
    /// </summary>
    void ClearFilters()
    {
        foreach (FilterGroup key in groupObjects.Keys)
        {
            filtersParent.Remove(groupObjects[key].main);
        }

        groupObjects = new Dictionary<FilterGroup, UITFilterGroup>();

        zSize.Hide();
        ySize.Hide();
        xSize.Hide();
    }

    /// <summary>
    /// Components follow the slider bindings: x is width, y is height, z is length.
    /// </summary>
    public Vector3 minSize => new Vector3(xSize.minValue, ySize.minValue, zSize.minValue);
    public Vector3 maxSize => new Vector3(xSize.maxValue, ySize.maxValue, zSize.maxValue);

    void OnSizeFilterChange(float _val)
    {
        OnFiltersChange();
    }

    /// <summary>
    /// Sends every visible group, not only the checked ones. Receivers read each item's check flag
    /// to see which filters apply.
    /// </summary>
    void OnFiltersChange()
    {
        List<FilterGroup> checkedFilters = new List<FilterGroup>();
        foreach (FilterGroup fg in groupObjects.Keys)
        {
            checkedFilters.AddIfNotContains(fg);
        }
        
        catSettings.filterLotsEvent?.Invoke(checkedFilters, "");
    }
}

/// <summary>
/// One block per filter group: the group name as the caption and one toggle per enabled filter.
/// </summary>
public class UITFilterGroup
{
    public VisualElement main;

    private FilterGroup myFG;
    private UITCatalogSettings catSettings;

    public Dictionary<Filters.item, PSimpleToggle> filters;

    private Action onFiltersCahnge;
    
    public void Init(VisualElement _parent, FilterGroup _fg, UITCatalogSettings _catSettings, Action _onFiltersChange)
    {
        myFG = _fg;
        catSettings = _catSettings;
        onFiltersCahnge = _onFiltersChange;

        VisualTreeAsset asset = UXMLElements.DefaultElements.filterTogglesBlock;
        main = asset.Instantiate().Q<VisualElement>("RootElement");

        main.Q<Label>().text = myFG.name;

        filters = new Dictionary<Filters.item, PSimpleToggle>();
        for (int i = 0; i < myFG.filters.Count; i++)
        {
            // Disabled items get no toggle, so UpdateChecked never changes them.
            if (myFG.filters[i].enabled)
            {
                CreateFilter(myFG.filters[i], main);
            }
        }

        _parent.Add(main);
    }

    void CreateFilter(Filters.item item, VisualElement _parent)
    {
        PSimpleToggle t = new PSimpleToggle();
        // The toggle callback writes item.check before calling the change action, so
        // OnFiltersChange already sees the new state.
        t.Init(_parent, UXMLElements.DefaultElements.simpleToggle, item.check, (bool val) =>
        {
            item.check = val;
            onFiltersCahnge?.Invoke();
        }, item.name);

        t.SetValueWithoutNotify(item.check);
        t.main.style.marginBottom = 8;

        filters.Add(item, t);
    }
}

/// <summary>
/// A plain holder of checked filter and brand ids and size bounds, in the same shape as
/// UpdateChecked's parameters.
/// </summary>
public class UITFilters
{
    public Vector3 maxSize;
    public Vector3 minSize;

    public List<string> checkedFilters = new List<string>();
    public List<string> checkedBrands = new List<string>();
}
