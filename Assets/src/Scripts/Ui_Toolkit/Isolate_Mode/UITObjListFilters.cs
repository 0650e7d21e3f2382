/*
 * A filter panel with one toggle per object super type. Unchecked types are kept as an alias
 * string, FilteredAlises. Init wires the close, reset and switch-all buttons and starts a
 * coroutine that builds the toggles once FiltersManager is ready. Any toggle change rebuilds
 * FilteredAlises and raises onFiltersChange. Each row also opens UITObjFiltersActionsWindow to
 * show only that type, or every other type, in the objects list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UIElements;

public class UITObjListFilters {

    private VisualElement main;
    /// <summary>
    /// Maps each filter item to its toggle; it is filled by CreateToggles after FiltersManager is
    /// initialised.
    /// </summary>
    private Dictionary<Filters.item, PIconToggle> filterToggles;

    private System.Action onFiltersChange;

    private UITObjFiltersActionsWindow filterActionsWindow;

    public void Init(VisualElement _parent, System.Action _onClose, System.Action _onFiltersChange) {
        main = _parent;

        onFiltersChange = _onFiltersChange;

        filterToggles = new Dictionary<Filters.item, PIconToggle>();

        main.Q<PIconButton>("close-main").clicked = _onClose;
        main.Q<PIconButton>("reset-button").clicked = ResetFilters;
        main.Q<VisualElement>("SwitchAllButton").AddManipulator(new Clickable(SwitchAll));
        UITTranslationsManager.BindLabel(main.Q<VisualElement>("SwitchAllButton").Q<Label>(), "hide show all types");
        new UITTooltipObject(main.Q<PIconButton>("reset-button"), "44_todefault");
        UITTranslationsManager.BindLabel(main.Q<Label>("parent-caption"),"filters");

        CommonHelper.RunCoroutine(CreateToggles());
    }

    public void Show(bool _show) {
        main.SetVisible(_show);
    }

    /// <summary>
    /// Waits for FiltersManager, then adds one toggle per filter in the super type group. A toggle
    /// starts checked unless its alias appears in FilteredAlises.
    /// </summary>
    IEnumerator CreateToggles() {
        yield return new WaitUntil(() => FiltersManager.Initialized);
        var filter_group = FiltersManager.SuperTypeGroup;
        if (filter_group == null) yield break;
        var togglesblok = main.Q<VisualElement>("TogglesBlok");

        for (int i = 0; i < filter_group.filters.Count; i++) {
            var inSceneTg = new PIconToggle();
            var val = string.IsNullOrEmpty(FilteredAlises) || !FilteredAlises.Contains(filter_group.filters[i].alias);
            inSceneTg.Init(togglesblok, UXMLElements.DefaultElements.objFiltersToggle, val, OnFilterItemChange);
            inSceneTg.main.Q<VisualElement>("icon-type").style.backgroundImage = UITSuperTypeIcons.GetIconBySuperTypeAlias(filter_group.filters[i].alias);
            new BindingData<string,string>(filter_group.filters[i], "name", inSceneTg.main.Q<Label>("filter-caption"),"text");
            inSceneTg.main.AddManipulator(new Clickable(() => {
                inSceneTg.SetValue(!inSceneTg.Value); // triggers OnFilterItemChange
            }));
            filterToggles.Add(filter_group.filters[i], inSceneTg);
            var actButton = inSceneTg.main.Q<PIconButton>("ActionsButton");
            inSceneTg.main.RegisterCallback<PointerEnterEvent>((_ev)=> {
                actButton.visible = true;
            });
            inSceneTg.main.RegisterCallback<PointerLeaveEvent>((_ev) => {
                actButton.visible = false;
            });
            // Copied to a local inside the loop, because the lambda would otherwise capture the
            // shared loop variable i and read its final value.
            var _item = filter_group.filters[i];
            actButton.clicked += () => {
                ShowFilterActions(_item);
            };
        }
    }

    void ShowFilterActions(Filters.item _item) {
        if (filterActionsWindow == null) filterActionsWindow = new UITObjFiltersActionsWindow();
        filterActionsWindow.ShowActions(() => OnShowFilter(_item), () => OnExceptFilter(_item));
    }

    private void OnShowFilter(Filters.item _item) {
        UITObjectsList.SetVisibleSuperCategory(_item.alias);
      
    }

    private void OnExceptFilter(Filters.item _item) {
        UITObjectsList.SetVisibleAllButThis(_item.alias);
    }

    /// <summary>
    /// The new value is ignored. The string is rebuilt from all toggles, each unchecked alias
    /// followed by "_". With "a" and "b" off, it is "a_b_", and with all on, it is empty.
    /// </summary>
    private void OnFilterItemChange(bool _val) {
      
        if (filterToggles == null) return;
        StringBuilder sb = new StringBuilder();

        foreach (var f in filterToggles.Keys) {
            if (!filterToggles[f].Value)
                sb.Append(f.alias + "_");
        }
        FilteredAlises = sb.ToString();
        
        onFiltersChange?.Invoke();
        
    }
    bool switched;
    /// <summary>
    /// The first click passes false and hides all types. Each later click flips between showing all
    /// and hiding all.
    /// </summary>
    void SwitchAll() {
        
        SetFilters(switched);
        switched = !switched;
    }

    public void ResetFilters() {
       
        SetFilters();
    }

    public string FilteredAlises = "";

    /// <summary>
    /// Sets each item's check flag and its toggle without raising events. It then rebuilds the
    /// string and notifies listeners once.
    /// </summary>
    public void SetFilters(bool val = true) {
        if (filterToggles == null) return;
        foreach (var f in filterToggles.Keys) {
            f.check = val;
            filterToggles[f].SetValueWithoutNotify(val);
        }
        OnFilterItemChange(true);
    }
}
