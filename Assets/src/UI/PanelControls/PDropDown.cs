/*
 * Shows a list of string choices as a pop-up under a given element and reports the clicked index.
 * Show builds one button per choice, marks the current index, then positions the window below the
 * parent, again on each geometry change. Clicking a listed button invokes the callback with its
 * index and closes, and closing removes all buttons so the next Show rebuilds them.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UIElements;

public class PDropDown: ActionsWindow {

    private Action<int> onChoose;

    private List<VisualElement> buttons;


    VisualElement parent;


    private int m_value;
    int Value {
        get {
            return m_value;
        }
        set 
        {
            m_value = value;
            if (buttons != null)
            {
                // Marks only the button whose index equals the value; an index outside the list
                // leaves none marked.
                for (int i=0;i<buttons.Count;i++)
                {
                    buttons[i].EnableInClassList("dropdown-button-active", i == value);

                    buttons[i].Q<VisualElement>("check").SetVisible(i == value);
                }
            }
        }
    }

    public void Show(Action<int> _onChoose, int _value, List<string> _choices, VisualElement _parent = null)
    {
        onChoose = _onChoose;

        Init(UXMLElements.DefaultElements.dropDownList);
        CreateList(_choices);
        Value = _value;

        parent = _parent;

        window.RegisterCallback<GeometryChangedEvent>(ev => { SetPosition(); });

        Show(false);
        SetPosition();
    }


    void SetPosition()
    {
        if (parent == null) return;

        Rect place = parent.worldBound;

        // Example: a parent at x 100, y 50, 200 wide and 30 high puts the list at top 80, left
        // 100, width 200, directly below and as wide as the parent.
        window.style.top = place.y + place.height;
        window.style.left = place.x;
        window.style.width = place.width;

    }
    
    void CreateList(List<string> _list)
    {
        buttons = new List<VisualElement>();

        for (int i=0;i<_list.Count;i++)
        {
            VisualElement button = UXMLElements.DefaultElements.dropDownButton.Instantiate().Q<VisualElement>("RootPanel");
            button.AddManipulator(new Clickable(() => OnButtonClick(button)));
            UITTranslationsManager.BindLabel(button.Q<Label>(), _list[i]);
            window.Add(button);
            buttons.Add(button);
        }
    }

    public void UpdateList(List<string> _list)
    {
        ClearItems();
        CreateList(_list);
    }

    

    
    void OnButtonClick(VisualElement _b)
    {
        // A button not in the current list closes the pop-up without invoking the callback.
        if (buttons == null || !buttons.Contains(_b)) 
        {
            OnClose();
            return;
        }

        onChoose?.Invoke(buttons.IndexOf(_b));
        OnClose();
    }

    void ClearItems()
    {
        if (buttons != null)
        {
            for (int i=0;i<buttons.Count;i++)
            {
                buttons[i].RemoveFromHierarchy();
            }

            buttons.Clear();
        }
    }
    

    public override void OnClose()
    {
        base.OnClose();

        ClearItems();
    }



}
