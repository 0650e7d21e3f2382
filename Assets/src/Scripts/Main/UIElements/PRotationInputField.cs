/*
 * Integer rotation field with no clamping, plus quick buttons that add 45 or 90 and appear while
 * the field is hovered. The UXML traits store the element as main and wire key, value-change, blur
 * and focus-out events, and Init, which needs main, then finds the units label and buttons. Quick
 * buttons raise onChange at once, while ChangeIntFieldWithSubmit changes the value and reports
 * onEndEdit after a quiet period tracked in waitForArrowsSubmitTime.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System;
using System.Collections;

public partial class PRotationInputField : IntegerField
{
    public Action<int> onChange;
    public Action<int> onSubmit;
    public Action<int> onEndEdit;
    public Action onCancel;

    VisualElement main;
    VisualElement units;
    VisualElement buttonsBlok;

    public bool showRotateButtons = true;
    public int arrowStep = 1;
    public float submitWaitLimit = 0.5f;

    public void Init()
    {
        units = main.Q<Label>("units");
        buttonsBlok = main.Q<VisualElement>("ButtonsBlok");
        // Each quick button adds its fixed amount; while HotKeysManager.ShiftDown is set, that
        // becomes 450 or 900.
        buttonsBlok.Q<VisualElement>("45").AddManipulator(new Clickable(()=> ChangeFloatFieldWithSubmit(45)));
        buttonsBlok.Q<VisualElement>("90").AddManipulator(new Clickable(() => ChangeFloatFieldWithSubmit(90)));
        main.RegisterCallback<PointerEnterEvent>(OnPointerEnter);
        main.RegisterCallback<PointerLeaveEvent>(OnPointerExit);
    }

    private void OnBlur(BlurEvent _ev)
    {

    }

    public void OnUnfocus(FocusOutEvent _ev)
    {
        onEndEdit?.Invoke(value);
    }

    void OnPointerEnter(PointerEnterEvent _ev)
    {
        units.SetVisible(false);
        buttonsBlok.SetVisible(showRotateButtons);
    }

    void OnPointerExit(PointerLeaveEvent _ev)
    {
        units.SetVisible(true);
        buttonsBlok.SetVisible(false);
    }

    void ChangeFloatFieldWithSubmit(int step)
    {
        if (HotKeysManager.ShiftDown)
        {
            step *= 10;
        }
        // The value is written without a change event, so onChange is raised here exactly once
        // instead of through ChangeEvent.
        SetValueWithoutNotify(value + step);
        onChange?.Invoke(value);
    }

    void OnArrowDown()
    {
        ChangeIntFieldWithSubmit(-arrowStep);
    }

    void OnArrowUp()
    {
        ChangeIntFieldWithSubmit(arrowStep);
    }

    public void ChangeIntFieldWithSubmit(int step)
    {
        // Alt takes a rounded tenth of the step and takes precedence over Shift, which multiplies
        // by ten; with step 10, Alt gives 1 and Shift gives 100.
        if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
        {
            step = Mathf.RoundToInt(step * 0.1f);
        }
        else if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            step *= 10;
        }
        value += step;

        // Zero means no submit is pending, so the first step starts the countdown coroutine and
        // later steps only restart the countdown; a burst of steps ends in one onEndEdit.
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
            waitForArrowsSubmitTime -= Time.deltaTime;
            if (waitForArrowsSubmitTime <= 0f)
            {
                break;
            }

            yield return null;
        }

        waitForArrowsSubmitTime = 0;
        onEndEdit?.Invoke(value);
    }

    float waitForArrowsSubmitTime;

    public void ChangeEvent(ChangeEvent<int> _ev)
    {
        // Passes the new value on unchanged, because this field has no limits.
        onChange?.Invoke(_ev.newValue);
    }

    public class UxmlFactory : UxmlFactory<PRotationInputField, UxmlTraits>
    {
    }

    public new class UxmlTraits : VisualElement.UxmlTraits
    {
        public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
        {
            base.Init(ve, bag, cc);
            PRotationInputField myField = ve as PRotationInputField;
            myField.main = ve;
            myField.RegisterCallback<KeyDownEvent>(myField.OnInputChange, TrickleDown.TrickleDown);
            myField.RegisterValueChangedCallback(myField.ChangeEvent);
            myField.RegisterCallback<BlurEvent>(myField.OnBlur, TrickleDown.NoTrickleDown);
            myField.RegisterCallback<FocusOutEvent>(myField.OnUnfocus, TrickleDown.TrickleDown);
        }
    }

}
