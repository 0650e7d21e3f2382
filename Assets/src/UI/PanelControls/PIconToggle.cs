/*
 * A toggle whose only visual state is the active class on its Graphic child, refreshed right after
 * base Init and whenever UpdateState is called.
 */
using System;

using UnityEngine;
using UnityEngine.UIElements;

public class PIconToggle : PToggleController
{
    VisualElement graphic;
    public override void Init (VisualElement _parent, VisualTreeAsset _myAsset, bool _val = false, Action<bool> _onValueChanged = null)
    {
        base.Init(_parent, _myAsset, _val, _onValueChanged);

        graphic = main.Q<VisualElement>("Graphic");

        UpdateState();
    }

    public override void UpdateState()
    {
        graphic.EnableInClassList("toggle_graphic_active", Value);
    }
}
