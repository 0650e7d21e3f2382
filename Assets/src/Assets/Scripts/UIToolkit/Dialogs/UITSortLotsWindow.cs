/*
 * Shows a list of sort options built from the configured sort items, marks the sorting type in
 * use, and reports the picked type through a callback. ShowWindow stores the callbacks, builds the
 * rows only on the first Init, then updates the marker and shows the window. Picking a row calls
 * onChoose and then closes the window, which also calls onClose.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using static UXMLElements;

public class UITSortLotsWindow : ActionsWindow
{
    private SortingType currentType = SortingType.Unsorting;
    System.Action<SortingType> onChoose;
    System.Action onClose;
    /// <summary>
    /// Maps each instantiated row to its sorting type; null until the first Init.
    /// </summary>
    Dictionary<VisualElement, SortingType> buttons;
    public void ShowWindow(System.Action<SortingType> _onChoose, UITCatalogSettings _catSettings, SortingType _currentType, System.Action _onClose)
    {
        catSettings = _catSettings;
        onChoose = _onChoose;
        onClose = _onClose;
        // Init returns early once inited, so later calls reuse the rows. The row click handlers
        // read the onChoose and onClose fields at click time, so callbacks replaced here take
        // effect.
        Init(UXMLElements.DefaultElements.sortLotsWindow);
        currentType = _currentType;
        // Must run after currentType is updated so the marker reflects the new value.
        CheckCurrent();
        Show(true);
    }
    /// <summary>
    /// Makes the "active" child visible on every row whose type equals currentType and hides it on
    /// the rest. If two items share a number, both are marked.
    /// </summary>
    private void CheckCurrent()
    {
        if (buttons == null)
            return;
        foreach (VisualElement el in buttons.Keys)
        {
            if(buttons[el] == currentType)
            {
                el.Q<VisualElement>("active").visible = true;
            } else
            {
                el.Q<VisualElement>("active").visible = false;
            }
        }
    }
    public override void Init(VisualTreeAsset _vta)
    {
        if (inited)
            return;
        base.Init(_vta);
        UITTranslationsManager.BindLabel(main.Q<VisualElement>("CaptionBlok").Q<Label>(), "sort");

        buttons = new Dictionary<VisualElement, SortingType>();
        foreach(SortTypeItem stItem in UXMLElements.DefaultElements.sortItems)
        {
            VisualElement sortTypeButton = DefaultElements.sortTypeButton.Instantiate().Q<VisualElement>("RootPanel");
            sortTypeButton.Q<Label>().text = LanguageManager.GetTranslateWord(stItem.translationKey);
            VisualElement icon = sortTypeButton.Q<VisualElement>("icon");
            // Rows without an icon hide the icon element rather than keeping an empty slot.
            if (stItem.icon != null)
            {
                icon.style.backgroundImage = stItem.icon;
            }
            else
                icon.SetVisible(false);
            buttons.Add(sortTypeButton, stItem.number);
            sortTypeButton.AddManipulator(new Clickable(() =>
            {
                OnChoose(sortTypeButton);
            }));
            window.Add(sortTypeButton);
        }
    }

    void OnChoose(VisualElement _b)
    {
        if(buttons == null || !buttons.ContainsKey(_b))
            return;
        // The caller receives the chosen type before OnClose runs and fires onClose.
        onChoose?.Invoke(buttons[_b]);
        OnClose();
    }

    public override void OnClose()
    {
        base.OnClose();
        onClose?.Invoke();
    }
}
