/*
 * Turns the selectable element into an on/off toggle. A mouse release flips Value, and Value is
 * mirrored into SelectedState so an "on" toggle keeps the selected color. The change is reported
 * through a single callback.
 */
using UnityEngine.UIElements;
using System;

public class PToggleElement : PSelectableVisualElement, IToggle
{
    private bool m_value = false;
    public bool Value
    {
        get
        { return m_value; }
        set
        {
            // Both fields receive the same value, so right after this setter the selected look
            // matches Value.
            m_value = SelectedState = value;
        }
    }
    public Action<bool> onValueChanged;

    #region start/exit
    public override void OnMouseExit(MouseLeaveEvent ev)
    {
        HoveredState = false;
        // Restores the look to Value instead of clearing the selection as the base handler does.
        SelectedState = Value;
        UpdateView();

    }
    #endregion
    #region up/down
    /// <summary>
    /// Any mouse release flips Value and then reports the new value; the base checks for the button
    /// and for ControlByParrent are not repeated here.
    /// </summary>
    public override void OnMouseUp(MouseUpEvent ev)
    {
        HoveredState = false;
        Value = !Value;
        UpdateView();
        onValueChanged?.Invoke(Value);
    }
    /// <summary>
    /// Left empty so that pressing does not change the color before the release.
    /// </summary>
    public override void OnMouseDown(MouseDownEvent ev)
    {
    }
    #endregion

    public void SetValue(bool val, bool callOnValueChageEvent = false)
    {
        Value = val;
        UpdateView();
        if(callOnValueChageEvent)
        {
            onValueChanged?.Invoke(Value);
        }

    }
    /// <summary>
    /// Assignment replaces any earlier callback, so only one listener is kept.
    /// </summary>
    public void SetValueChangedCallback(Action<bool> callback)
    {
        onValueChanged = callback;
    }

    #region xml
    public new class UxmlFactory : UxmlFactory<PToggleElement, UxmlTraits>
    {
    }

    public new class UxmlTraits : PSelectableVisualElement.UxmlTraits
    {
        private UxmlBoolAttributeDescription m_Value = new UxmlBoolAttributeDescription { name = "Value", defaultValue = false };

        public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
        {
            base.Init(ve, bag, cc);
            (ve as PToggleElement).Value = m_Value.GetValueFromBag(bag, cc);
            (ve as PToggleElement).UpdateView();
        }
    }
    #endregion
}
