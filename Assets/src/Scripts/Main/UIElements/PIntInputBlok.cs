/*
 * Turns horizontal drags on a caption label into integer steps on a PIntInputField found in the
 * same container. Init must run before any drag: it finds the field and caption and registers
 * pointer down, move and up handlers, which share the sliding flag and the sign accumulator.
 * Releasing the pointer reports the final value through the field's onEndEdit.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class PIntInputBlok
{
    public VisualElement main;
    public PIntInputField myField;
    public Label caption;
    bool sliding;
    float sign;
    public int sliderStep = 1;
    /// <summary>
    /// Threshold for the drag accumulator; because move deltas are scaled by 0.01, about 5 pixels
    /// of horizontal motion make one step.
    /// </summary>
    float sens = 0.05f;

    public PIntInputBlok()
    {

    }

    public PIntInputBlok(VisualElement _main)
    {
        Init(_main);
    }

    public void Init(VisualElement _ve)
    {
        main = _ve;
        myField = main.Q<PIntInputField>();
        myField.Init();
        caption = main.Q<Label>("Caption");
        caption.RegisterCallback<PointerDownEvent>(OnBeginSlide);
        caption.RegisterCallback<PointerMoveEvent>(OnSlide);
        caption.RegisterCallback<PointerUpEvent>(OnEndSlide);
    }

    public int MinLimit
    {
        set { myField.MinValue = value; }
    }

    public int MaxLimit
    {
        set { myField.MaxValue = value; }
    }

    void OnBeginSlide(PointerDownEvent _ev)
    {
        sliding = true;
        // Capturing the pointer keeps move and up events coming to the caption even after the
        // pointer leaves it.
        MouseCaptureController.CaptureMouse(caption);
        sign = 0f;
    }

    void OnSlide(PointerMoveEvent _ev)
    {
        if (!sliding)
        {
            return;
        }

        // Example: moves of 3 and 3 pixels give 0.03 and then 0.06, which is over 0.05, so one
        // +sliderStep is applied and the accumulator resets; a total of exactly 0.05 keeps
        // accumulating.
        sign += _ev.deltaPosition.x * 0.01f;
        if (sign > sens)
        {
            SetupIntField(sliderStep);
        }
        else if (sign < -sens)
        {
            SetupIntField(-sliderStep);
        }
        if (Mathf.Abs(sign) > sens)
        {
            sign = 0f;
        }
    }

    public void SetValueWithoutNotify(int value)
    {
        if (myField != null)
        {
            myField.value = value;
        }
    }

    void SetupIntField(int step)
    {
        // Goes through the field's value setter, so the result is clamped to MinValue and
        // MaxValue.
        myField.value += step;
    }

    void OnEndSlide(PointerUpEvent _ev)
    {
        sliding = false;
        MouseCaptureController.ReleaseMouse(caption);
        myField.onEndEdit?.Invoke(myField.value);
    }


}
