using UnityEngine;
using UnityEngine.UIElements;

// Keys in the field: Enter ends the edit, Escape cancels it, the up and down arrows step the value.
public partial class PIntInputField
{
    public void OnInputChange(KeyDownEvent _ev)
    {
        switch (_ev.keyCode)
        {
            case KeyCode.Return:
            case KeyCode.KeypadEnter:
                onEndEdit?.Invoke(value);
                Blur();
                break;
            case KeyCode.Escape:
                onCancel?.Invoke();
                Blur();
                break;
            case KeyCode.UpArrow:
                // Arrow keys stop propagation so ancestors don't also handle them. Enter and
                // Escape keep propagating after blurring the field.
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
