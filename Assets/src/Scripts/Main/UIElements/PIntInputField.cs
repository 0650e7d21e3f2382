/*
 * Integer entry field that clamps every value to MinValue..MaxValue and shows arrow buttons while
 * hovered. The UXML traits store the element as main and wire key, focus, value-change and panel
 * events, and Init then looks up the units label and arrow container, so it needs main to be set
 * already. Arrow clicks change the value at once but report onEndEdit only after a quiet period,
 * through a coroutine that shares waitForArrowsSubmitTime. Losing focus reports onEndEdit
 * directly.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System;
using System.Collections;

public partial class PIntInputField : IntegerField
{
    public Action<int> onChange;
    public Action<int> onEndEdit;
    public Action onCancel;
    
    public Action onStartEdit;

    public bool showArrows = true;
    public int arrowStep = 1;
    public float submitWaitLimit = 0.5f;

    VisualElement main;
    VisualElement buttonsBlok;
    public Label units;

    /// <summary>
    /// These default to the full int range, so nothing is clamped until a caller narrows them, for
    /// example through PIntInputBlok's MinLimit and MaxLimit.
    /// </summary>
    public int MinValue = int.MinValue;
    public int MaxValue = int.MaxValue;

    public override int value
    {
        get { return base.value; }
        set
        {
            // Every assignment, including the += from arrows and drags, is clamped; with MaxValue
            // 100, assigning 130 stores 100.
            int val = Mathf.Clamp(value, MinValue, MaxValue);
            base.value = val;
        }
    }

    public void Init()
    {
        units = main.Q<Label>("units");
        buttonsBlok = main.Q<VisualElement>("ButtonsBlok");
        
        // Clickable's own activator handles a plain left click, and the extra filters let left
        // clicks with Shift, Control or Alt held fire as well, so ChangeIntFieldWithSubmit can
        // read those modifiers.
        Clickable upArrowC = new Clickable(OnArrowUp);
        upArrowC.activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Shift });
        upArrowC.activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Control });
        upArrowC.activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Alt });
        Clickable downArrowC = new Clickable(OnArrowDown);
        downArrowC.activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Shift });
        downArrowC.activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Control });
        downArrowC.activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Alt });
        buttonsBlok.Q<VisualElement>("ArrowDown").AddManipulator(downArrowC);
        buttonsBlok.Q<VisualElement>("ArrowUp").AddManipulator(upArrowC);
        main.RegisterCallback<PointerEnterEvent>(OnPointerEnter);
        main.RegisterCallback<PointerLeaveEvent>(OnPointerExit);
    }

    public void AttachToPanel(AttachToPanelEvent _ev)
    {
    }

    public void DetachFromPanel(DetachFromPanelEvent _ev)
    {

    }

    private void OnBlur(BlurEvent _ev)
    {

    }

    public void OnFocus(FocusInEvent _ev)
    {
        onStartEdit?.Invoke();
        
    }

    public void OnUnfocus(FocusOutEvent _ev)
    {
        onEndEdit?.Invoke(value);
    }

    
    void OnPointerEnter(PointerEnterEvent _ev)
    {
        // Hovering swaps the units label for the arrow buttons, which appear only when showArrows
        // is set; leaving the field restores the units label.
        units.SetVisible(false);
        buttonsBlok.SetVisible(showArrows);
    }

    void OnPointerExit(PointerLeaveEvent _ev)
    {
        units.SetVisible(true);
        buttonsBlok.SetVisible(false);
    }

    void OnArrowDown()
    {
        ChangeIntFieldWithSubmit(-arrowStep);
    }

    void OnArrowUp()
    {
        ChangeIntFieldWithSubmit(arrowStep);        
    }

    void ChangeIntFieldWithSubmit(int step)
    {
        // Alt takes a rounded tenth of the step and takes precedence over Shift, which multiplies
        // by ten; with arrowStep 10, Alt gives 1 and Shift gives 100.
        if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
        {
            step = Mathf.RoundToInt(step * 0.1f);
        }
        else if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            step *= 10;
        }
        value += step;

        // Zero means no submit coroutine is pending, so the first click starts one; later clicks
        // only reset the countdown, so a burst of clicks ends in a single onEndEdit.
        if (waitForArrowsSubmitTime == 0f)
        {
            waitForArrowsSubmitTime = submitWaitLimit;
            CommonHelper.RunCoroutine(WaitForSubmit());
            return;
        }
        waitForArrowsSubmitTime = submitWaitLimit;
    }

    IEnumerator WaitForSubmit()
    {
        while (true)
        {
            // Counts down by frame time; with submitWaitLimit 0.5, onEndEdit fires about half a
            // second after the last arrow click.
            waitForArrowsSubmitTime -= Time.deltaTime;
            if(waitForArrowsSubmitTime <= 0f)
            {
                break;
            }

            yield return null;
        }

        // Setting this back to zero lets the next arrow click start a new coroutine.
        waitForArrowsSubmitTime = 0;
        onEndEdit?.Invoke(value);
    }
    
    float waitForArrowsSubmitTime;

    public void ChangeEvent(ChangeEvent<int> _ev)
    {
        // Clamps the incoming value again, stores it without raising another change event, and
        // then passes the stored value to onChange.
        int val = Mathf.Clamp(_ev.newValue, MinValue, MaxValue);
        SetValueWithoutNotify(val);
        onChange?.Invoke(value);
    }

    public class UxmlFactory : UxmlFactory<PIntInputField, UxmlTraits>
    {
    }

    public new class UxmlTraits : VisualElement.UxmlTraits
    {
        public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
        {
            base.Init(ve, bag, cc);
            PIntInputField myField = ve as PIntInputField;
            myField.main = ve;
            // KeyDown and FocusOut handlers are registered for the trickle-down phase, so they run
            // before the field's child elements handle those events.
            myField.RegisterCallback<KeyDownEvent>(myField.OnInputChange, TrickleDown.TrickleDown);
            myField.RegisterCallback<FocusOutEvent>(myField.OnUnfocus, TrickleDown.TrickleDown);
            myField.RegisterValueChangedCallback(myField.ChangeEvent);
            myField.RegisterCallback<BlurEvent>(myField.OnBlur, TrickleDown.NoTrickleDown);
            myField.RegisterCallback<FocusInEvent> (myField.OnFocus, TrickleDown.NoTrickleDown);
            myField.RegisterCallback<AttachToPanelEvent>(myField.AttachToPanel);
            myField.RegisterCallback<DetachFromPanelEvent>(myField.DetachFromPanel);
        }
    }

}
