/*
 * Lets a numeric input field work as a horizontal drag slider and limits typed characters to a
 * number format. While enabled it replaces the validation callback of a UGUI and/or TMP input
 * field on the same object, and restores the saved callback on disable. Hovering shows a shared
 * cursor helper and hides the system cursor. OnStartSlider runs a coroutine that, while the left
 * mouse button is held, sums horizontal mouse movement. Each time the sum passes sens, it steps
 * the value through the KeyInputHelper's up or down buttons or through the GUIElementSetter. A
 * static flag tells other code that a drag is in progress.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

/*
 * Компонента для изменения слайдера при нажатии на поле выделенное стрелками.
 * Используется в двух случаях: если слайдер изменяет значение поля float с помощью компоненты GUIElementSetter, 
 * то надо выбрать callEndEditOnValueChange = true; и еще надо скрипт FloatInputSetterFixed (компонента GUIElementSetter)
 * использовать изменённый (FloatInputSetterFixed), так как slider.onEndEdit в нём заменён на slider.onValueChanged
 * Если же ничего не меняем - то callEndEditOnValueChange = false. Это может быть полезно балонами, вставленными в другие балоны,
 * которые не реагируют на событие OnEndEdit. А также если слайдер обрабатывается компонентой KeyInputHelper
*/

public class FloatInputUIHelper : MonoBehaviour
{
    public bool callEndEditOnValueChange = false;
    public float sens = 0.25f;
    public bool tryUseUpDownButtonsForSlider = true;
    public float sliderStep = 1f;

    public KeyInputHelper keyHelper;
    public GUIElementSetter ges;

    InputField input;
    /// <summary>
    /// The previous validators are kept here so OnDisable can put back whatever was installed
    /// before.
    /// </summary>
    InputField.OnValidateInput saved;

    TMP_InputField tInput;
    TMP_InputField.OnValidateInput tSaved;

    bool dragging = false;
    bool mouseOver = false;

    public static bool SliderOrColorChangeInProcess { get; set; } = false;

    void OnEnable()
    {
        input = gameObject.GetComponent<InputField>();
        if (input != null)
        {
            saved = input.onValidateInput;
            input.onValidateInput = OnValidateInput;
        }

        tInput = gameObject.GetComponent<TMP_InputField>();
        if (tInput != null)
        {
            tSaved = tInput.onValidateInput;
            tInput.onValidateInput = OnValidateInput;
        }
    }

    void OnDisable()
    {
        if (input != null)
        {
            input.onValidateInput = saved;
        }

        if (tInput != null)
        {
            tInput.onValidateInput = tSaved;
        }
        ShowArrows(false);
    }

    char OnValidateInput(string text, int charIndex, char addedChar)
    {
        // A comma is turned into a period, so both decimal separators produce the same text. A
        // minus, a period and any digit pass through. Any other character returns '\0', which the
        // input field treats as rejected.
        if (addedChar == ',')
            return '.';
        if (addedChar == '.')
            return '.';
        if (addedChar == '-')
            return addedChar;
        if (char.IsDigit(addedChar))
            return addedChar;
        return '\0';
    }

    public void ShowArrows(bool show)
    {
        UGlobalParameters.handler.cursor_slider_helper.SetActive(show);

        // The helper object and the system cursor are switched together: showing the arrows hides
        // the cursor, and hiding them brings it back.
        Cursor.visible = !show;
    }

    public void OnMouseEnter()
    {
        ShowArrows(true);
        mouseOver = true;
    }

    public void OnMouseExit()
    {
        // During a drag, leaving the field keeps the arrows. The drag coroutine hides them when it
        // ends if the pointer is not back over the field.
        if (!dragging)
            ShowArrows(false);
        mouseOver = false;
    }

    public void OnStartSlider()
    {
        StartCoroutine(StartSliderIE());
    }

    IEnumerator StartSliderIE()
    {
        SliderOrColorChangeInProcess = true;
        dragging = true;
        // s holds the horizontal movement since the last step. With sens 0.25 and frames of 0.1,
        // 0.1 and 0.1, s reaches 0.3 on the third frame, one up step fires and s resets. Moving
        // left the same way fires a down step.
        float s = 0f;
        while (InputVCR.handler.GetMouseButton(0))
        {
            s += Input.GetAxis("Mouse X");
            // The up/down buttons are used when allowed and both are assigned. Otherwise the
            // setter is used, with or without submit according to callEndEditOnValueChange. With
            // neither available, dragging changes nothing.
            if (tryUseUpDownButtonsForSlider && keyHelper != null && keyHelper.up != null && keyHelper.down != null)
            {
                if (s > sens)
                {
                    keyHelper.up.onClick.Invoke();
                }
                else if (s < -sens)
                {
                    keyHelper.down.onClick.Invoke();
                }
            }
            else if (ges != null)
            {
                if (callEndEditOnValueChange)
                {
                    if (s > sens)
                    {
                        ges.ChangeFloatFieldWithSubmit(sliderStep);
                    }
                    else if (s < -sens)
                    {
                        ges.ChangeFloatFieldWithSubmit(-sliderStep);
                    }
                }
                else
                {
                    if (s > sens)
                    {
                        ges.ChangeFloatField(sliderStep);
                    }
                    else if (s < -sens)
                    {
                        ges.ChangeFloatField(-sliderStep);
                    }
                }
            }
            // The reset follows a step in either direction, so at most one step fires per frame
            // however fast the mouse moves.
            if (Mathf.Abs(s) > sens)
                s = 0f;
            yield return null;
        }
        // After release, when the button path is not in use (judged by keyHelper and its up
        // button), a zero change is submitted through the setter to commit the final value.
        if (!tryUseUpDownButtonsForSlider || keyHelper == null || keyHelper.up == null)
        {
            if (ges != null)
            {
                ges.ChangeFloatFieldWithSubmit(0f);
            }
        }
        dragging = false;
        if (!mouseOver)
            ShowArrows(false);
        // The flag is cleared only when the drag coroutine reaches its end.
        SliderOrColorChangeInProcess = false;
    }
}
