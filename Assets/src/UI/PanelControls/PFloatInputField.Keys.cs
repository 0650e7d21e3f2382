using UnityEngine;
using UnityEngine.UIElements;

// Клавиши в поле: Enter завершает ввод, Escape отменяет его, стрелки вверх и вниз меняют значение на шаг
public partial class PFloatInputField
{
    /// <summary>
    /// Enter and Escape let the key event propagate after the field blurs; the arrows stop it so
    /// the key does not reach parent elements.
    /// </summary>
    public void OnInputChange(KeyDownEvent _ev)
    {
        switch (_ev.keyCode)
        {
            case KeyCode.Return:
            case KeyCode.KeypadEnter:
                // onEndEdit receives the value before Blur runs.
                onEndEdit?.Invoke(value);
                Blur();
                break;
            case KeyCode.Escape:
                onCancel?.Invoke();
                Blur();
                break;
            case KeyCode.UpArrow:
                ChangeFloatFieldWithSubmit(arrowStep);
                _ev.StopPropagation();
                break;
            case KeyCode.DownArrow:
                ChangeFloatFieldWithSubmit(-arrowStep);
                _ev.StopPropagation();
                break;
        }
    }
}
