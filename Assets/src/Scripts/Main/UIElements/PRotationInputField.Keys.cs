using UnityEngine;
using UnityEngine.UIElements;

// Keys in the field: Enter submits the angle, Escape cancels the edit, the up and down arrows turn it by a step.
public partial class PRotationInputField
{
    public void OnInputChange(KeyDownEvent _ev)
    {
        switch (_ev.keyCode)
        {
            case KeyCode.Return:
            case KeyCode.KeypadEnter:
                // Enter fires onSubmit and then onEndEdit, both with the current value, before the
                // field loses focus.
                onSubmit?.Invoke(value);
                onEndEdit?.Invoke(value);
                Blur();
                break;
            case KeyCode.Escape:
                onCancel?.Invoke();
                Blur();
                break;
            case KeyCode.UpArrow:
                ChangeIntFieldWithSubmit(arrowStep);
                _ev.StopPropagation();
                break;
            case KeyCode.DownArrow:
                ChangeIntFieldWithSubmit(-arrowStep);
                _ev.StopPropagation();
                break;
        }
    }
}
