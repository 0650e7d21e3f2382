/*
 * Turns a state name into the matching color of its ColorBlock and raises OnColorStateChange with
 * that color; names are matched exactly, case included.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class StateTransitionHelper : MonoBehaviour
{
    public UnityEngine.UI.ColorBlock colors;

    [UnityEngine.SerializeField]
    public OutputEvent OnColorStateChange;

    private void OnStateChange(string state)
    {
        Color c;
        switch (state)
        {
            case "Normal":
                c = colors.normalColor;
                break;
            case "Selected":
                c = colors.selectedColor;
                break;
            case "Highlighted":
                c = colors.highlightedColor;
                break;
            case "Pressed":
                c = colors.pressedColor;
                break;
            case "Disabled":
                c = colors.disabledColor;
                break;
            // Any other name, such as "normal" in lower case, falls back to the normal color.
            default:
                c = colors.normalColor;
                break;
        }

        OnColorStateChange.Invoke(c);
    }

    [Serializable]
    public class OutputEvent : UnityEvent<Color> { }
}
