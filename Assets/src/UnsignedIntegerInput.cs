/*
 * Removes every minus sign from an InputField's text whenever its value changes. It listens only
 * while enabled, and other characters pass through unchanged.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(InputField))]
public class UnsignedIntegerInput : MonoBehaviour
{
    private InputField ifCurrent;
    private void Awake()
    {
        ifCurrent = GetComponent<InputField>();
    }

    private void OnEnable()
    {
        // The listener is added on enable and removed on disable, so it is never registered twice.
        ifCurrent.onValueChanged.AddListener(OnValueChange);
    }

    private void OnDisable()
    {
        ifCurrent.onValueChanged.RemoveListener(OnValueChange);
    }

    /// <summary>
    /// Параметр text сожержит текст из InputField
    /// </summary>
    /// <param name="text"></param>
    public void OnValueChange(string text)
    {
        ifCurrent.SetText(text.Replace("-", ""), true);
    }
}
