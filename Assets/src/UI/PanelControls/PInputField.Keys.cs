using UnityEngine;
using UnityEngine.UIElements;

// Клавиши в текстовом поле: Enter отправляет введённое, Escape отменяет ввод
public partial class PInputField
{
    public void OnKeyDown(KeyDownEvent _ev)
    {
        switch (_ev.keyCode)
        {
            case KeyCode.Return:
            case KeyCode.KeypadEnter:
                // The text is trimmed before onSubmit, so subscribers and the field itself both
                // get the trimmed text. Escape leaves the value as it is.
                if (TrimValue)
                    this.value = this.value.Trim();
                onSubmit?.Invoke(value);
                Blur();
                break;
            case KeyCode.Escape:
                onCancel?.Invoke();
                Blur();
                break;
        }
    }
}
