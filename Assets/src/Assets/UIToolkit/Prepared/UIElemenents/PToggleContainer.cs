/*
 * Clickable toggle container: a click flips a bool and notifies listeners. onChangeState fires on
 * every SetValue so visuals can redraw. onValueChanged fires only for clicks or when asked, and
 * the plain Value setter notifies nobody.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class PToggleContainer: VisualElement, IToggle
{
    public void Init()
    {
        this.AddManipulator(new Clickable(OnClick));
    }

    private void OnClick()
    {
        SetValue(!m_value, true);
    }


    /// <inheritdoc/>
    public bool Value
    {
        get => m_value;
        set => m_value = value;
    }

    /// <summary>
    /// onChangeState always fires, while onValueChanged needs callOnValueChageEvent true. A click
    /// passes true.
    /// </summary>
    public void SetValue(bool val, bool callOnValueChageEvent = false)
    {
        Value = val;
        onChangeState?.Invoke();

        if (callOnValueChageEvent)
            onValueChanged?.Invoke(Value);
    }

    /// <summary>
    /// Replaces any earlier callback instead of adding to it.
    /// </summary>
    public void SetValueChangedCallback(Action<bool> callback)
    {
        onValueChanged = callback;
    }
    public Action<bool> onValueChanged;

    public Action onChangeState;
    private bool m_value;

    /// <summary>
    ///     Can you add this element to the UI Builder
    /// </summary>
    public new class UxmlFactory: UxmlFactory<PToggleContainer, UxmlTraits> { }

    /// <summary>
    ///     Can you add this element to the UI Builder
    /// </summary>
    public new class UxmlTraits: VisualElement.UxmlTraits
    {
        /// <inheritdoc />
        public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
        {
            base.Init(ve, bag, cc);
            // Attaches the click manipulator when the element comes from UXML, which is what Init
            // does for code-built instances.
            ve.AddManipulator(new Clickable((ve as PToggleContainer).OnClick));
        }
    }
}
