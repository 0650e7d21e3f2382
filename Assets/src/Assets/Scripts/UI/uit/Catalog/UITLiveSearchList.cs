/*
 * Shows live search suggestions under the catalog's search field. Init subscribes to the input's
 * change and submit events and to the catalog LiveSearch result event; typing forwards the text to
 * CollectItemsByString, and the results come back through UpdateList, which rebuilds the
 * suggestion buttons. Submitting or clicking a suggestion raises onStringSearch, onCatSearch or
 * onBrandSearch for the owner to run the search, and logs an analytics action. Empty input shows
 * the start hint block instead of suggestions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UITLiveSearchList : UIRoot
{
    /// <summary>
    /// Tracks the buttons added to hintsParent so that ClearButtons removes exactly those and no
    /// other children.
    /// </summary>
    private List<LSButtonHelper> catButtonsList;
    private VisualElement hintsParent;
    private VisualElement startBlok;

    public Action onLiveSearchChange;
    public Action<string> onCatSearch;
    public Action<string> onBrandSearch;
    public Action<string, string> onStringSearch;

    public override void Init(VisualTreeAsset _myAsset, UITCatalogSettings _catSettings)
    {
        base.Init(_myAsset, _catSettings);
        startBlok = main.Q<VisualElement>("StartBlok");

        UITTranslationsManager.BindLabel(startBlok.Q<Label>("caption"), "enter search term in the line above", false, false);

        catSettings.searchInput.onChange += OnSearchChange;
        catSettings.searchInput.onSubmit += OnSubmitSearch;

        catButtonsList = new List<LSButtonHelper>();

        catSettings.userObject.CatalogObject.LiveSearch.OnLiveSearchChange += UpdateList;

        hintsParent = main.Q<VisualElement>("SearchParent");
    }

    /// <summary>
    /// Clears old suggestions and focuses the input only when it is not already focused.
    /// </summary>
    public void Show()
    {
        ClearButtons();
        if (catSettings.searchInput.panel.focusController.focusedElement != catSettings.searchInput)
        {
            catSettings.searchInput.Focus();
        }
    }

    private void OnSearchChange(string _val)
    {
        onLiveSearchChange?.Invoke();
        if (_val.Length < 1)
        {
            startBlok.SetVisible(true);
            ClearButtons();
        }
        else
        {
            // Ctrl+V held during a change counts as a paste and runs the full search at once
            // instead of collecting suggestions.
            if (HotKeysManager.ControlDown && Input.GetKey(KeyCode.V))
            {
                OnSubmitSearch(_val);
            }
            else
            {
                catSettings.userObject.CatalogObject.LiveSearch.CollectItemsByString(_val);
            }
        }
    }

    private void OnSubmitSearch(string _val)
    {
        if (string.IsNullOrEmpty(_val))
        {
            return;
        }
        AnalitycsSender.AddAction("uicatalog.searchinput", "str:" + _val, true);
        onStringSearch?.Invoke(_val, string.Empty);
    }

    private void ClearButtons()
    {
        foreach (var _b in catButtonsList)
        {
            hintsParent.Remove(_b.UI);
        }
        catButtonsList.Clear();
    }

    /// <summary>
    /// One counter caps all groups: brands stop at 3, categories stop at a running total of 3 (but
    /// always add at least one), words end the method at 9 and skip filters, and filters stop at 7.
    /// For example, 0 brands, 2 categories, 1 word and 10 filters give 2, then 3, then 4 filters, 7
    /// buttons in total.
    /// </summary>
    private void UpdateList(List<string> words, List<KeyValuePair<string, string>> cats, List<KeyValuePair<string, string>> filters, List<KeyValuePair<string, string>> brands)
    {
        ClearButtons();

        startBlok.SetVisible(false);

        int _count = 0;

        for (int i = 0; i < brands.Count; i++)
        {
            VisualElement _el = UXMLElements.DefaultElements.liveSearchButton.Instantiate().Q<VisualElement>("RootPanel");

            catButtonsList.Add(new LSButtonHelper(brands[i].Value, brands[i].Key, _el, OnBrandButtonClick, true, "brand:"));
            hintsParent.Add(_el);
            _count++;
            if (_count >= 3)
            {
                break;
            }
        }

        for (int i = 0; i < cats.Count; i++)
        {
            VisualElement _el = UXMLElements.DefaultElements.liveSearchButton.Instantiate().Q<VisualElement>("RootPanel");
            catButtonsList.Add(new LSButtonHelper(cats[i].Value, cats[i].Key, _el, OnCatButtonClick, true, "cat:"));
            hintsParent.Add(_el);
            _count++;
            if (_count >= 3)
            {
                break;
            }
        }

        for (int i = 0; i < words.Count; i++)
        {
            VisualElement _el = UXMLElements.DefaultElements.liveSearchButton.Instantiate().Q<VisualElement>("RootPanel");
            // For words the caption and the search value are the same string, and no icon is
            // shown.
            catButtonsList.Add(new LSButtonHelper(words[i], words[i], _el, OnWordButtonClick, false, "str:"));
            hintsParent.Add(_el);
            _count++;
            if (_count >= 9)
            {
                return;
            }
        }

        for (int i = 0; i < filters.Count; i++)
        {
            VisualElement _el = UXMLElements.DefaultElements.liveSearchButton.Instantiate().Q<VisualElement>("RootPanel");
            // Filters use Value as both caption and search value and go through the word handler.
            catButtonsList.Add(new LSButtonHelper(filters[i].Value, filters[i].Value, _el, OnWordButtonClick, false, "str:"));
            hintsParent.Add(_el);
            _count++;
            if (_count >= 7)
            {
                break;
            }
        }

    }

    private void OnCatButtonClick(string catId)
    {
        if (string.IsNullOrEmpty(catId))
        {
            return;
        }
        onCatSearch?.Invoke(catId);
        // Clears the input without a change event, so no new live search starts.
        catSettings.searchInput.SetValueWithoutNotify(string.Empty);
    }

    private void OnBrandButtonClick(string brandId)
    {
        if (string.IsNullOrEmpty(brandId))
        {
            return;
        }
        onBrandSearch?.Invoke(brandId);
        catSettings.searchInput.SetValueWithoutNotify(string.Empty);
    }

    private void OnWordButtonClick(string val)
    {
        if (string.IsNullOrEmpty(val))
        {
            return;
        }
        // Puts the chosen word into the input silently and runs a plain string search with an
        // empty second argument.
        catSettings.searchInput.SetValueWithoutNotify(val);
        onStringSearch?.Invoke(val, string.Empty);
    }

    /// <summary>
    /// Pairs a suggestion element with the value passed to its callback; the analytics entry
    /// records the prefix plus the visible label, while the callback gets _val, which for
    /// categories and brands is the key, not the caption.
    /// </summary>
    private struct LSButtonHelper
    {
        public VisualElement UI => _el;
        private VisualElement _el;
        private Action<string> _callback;
        private string _val;
        private string _prefix;

        public LSButtonHelper(string cap, string val, VisualElement el, Action<string> callback, bool visibleIcon, string prefix)
        {
            _el = el;
            _callback = callback;
            _val = val;
            _prefix = prefix;
            _el.Q<Label>().text = cap;
            _el.Q<VisualElement>("icon").visible = visibleIcon;
            // Brand buttons swap the general icon for the brand icon, whatever visibleIcon says.
            if (prefix.Equals("brand:"))
            {
                _el.Q<VisualElement>("icon").SetVisible(false);
                _el.Q<VisualElement>("icon-brand").SetVisible(true);
            }
            _el.AddManipulator(new Clickable(OnClick));
        }

        private void OnClick()
        {
            AnalitycsSender.AddAction("uicatalog.searchinput", _prefix + _el.Q<Label>().text, true);
            _callback?.Invoke(_val);
        }
    }
}
