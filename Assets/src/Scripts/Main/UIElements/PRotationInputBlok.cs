/*
 * Drag-to-step control for a PRotationInputField that works like the integer block. Each step goes
 * through the field's ChangeIntFieldWithSubmit, so Alt and Shift scaling and the delayed onEndEdit
 * also apply while dragging. Releasing the pointer reports the value through onEndEdit at once.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class PRotationInputBlok
{
    public VisualElement main;
    public PRotationInputField myField;
    public Label caption;
    bool sliding;
    float sign;
    public int sliderStep = 1;
    float sens = 0.05f;

    public PRotationInputBlok()
    {
        
    }

    public PRotationInputBlok(VisualElement parent)
    {
        Init(parent);
    }

    public void Init(VisualElement _ve)
    {
        main = _ve;
        myField = main.Q<PRotationInputField>();
        myField.Init();
        caption = main.Q<Label>("Caption");
        caption.RegisterCallback<PointerDownEvent>(OnBeginSlide);
        caption.RegisterCallback<PointerMoveEvent>(OnSlide);
        caption.RegisterCallback<PointerUpEvent>(OnEndSlide);
    }

    public void SetValueWithoutNotify(int value)
    {
        // Does nothing if Init has not yet set myField.
        myField?.SetValueWithoutNotify(value);
    }

    void OnBeginSlide(PointerDownEvent _ev)
    {
        sliding = true;
        MouseCaptureController.CaptureMouse(caption);
        sign = 0f;
    }

    void OnSlide(PointerMoveEvent _ev)
    {
        if (!sliding)
        {
            return;
        }

        // Motion is scaled by 0.01 and compared with sens, so roughly 5 horizontal pixels make one
        // step, and the accumulator resets only after a step.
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
    
    void SetupIntField(int step)
    {
        myField.ChangeIntFieldWithSubmit(step);
    }

    void OnEndSlide(PointerUpEvent _ev)
    {
        sliding = false;
        MouseCaptureController.ReleaseMouse(caption);
        myField.onEndEdit?.Invoke(myField.value);
    }
}
