/*
 * Adds two outputs to a Slider: every value change is sent as a formatted string, and
 * OnEndChangeValue fires once when a mouse drag ends. It can also stretch a fill rect from the
 * slider's center to the handle. Listeners are added in OnEnable and removed in OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Helper component for slider, add additional events.
/// OnEndChangeValue - end of dragging slider, OnSliderUpdate - formatted value on every change
/// </summary>
[RequireComponent(typeof(Slider))]
public class SliderHelper : MonoBehaviour
{
    #region Variables

    public bool shouldChecOnValueChange = true;

    public string format = "f0";

    public OnChangeEvent OnSliderUpdate = new OnChangeEvent();

    public bool filledFromCenter;
    public RectTransform fillRect;

    Slider mySlider;

    public ProjectsViewer.NoParamsEvent OnEndChangeValue;

    #endregion

    private void OnEnable()
    {
        mySlider = GetComponent<Slider>();

        if (mySlider == null) return;

        if (shouldChecOnValueChange)
        {
            mySlider.onValueChanged.AddListener(OnValueChange);
            // Called once so that listeners get the starting value.
            OnValueChange(mySlider.value);
        }

        if (filledFromCenter && fillRect != null)
        {
            mySlider.onValueChanged.AddListener(OnUpdateFillRect);
            OnUpdateFillRect(mySlider.value);
        }
    }

    private void OnDisable()
    {
        if (shouldChecOnValueChange) mySlider.onValueChanged.RemoveListener(OnValueChange);
        if (filledFromCenter) mySlider.onValueChanged.RemoveListener(OnUpdateFillRect);
    }

    void OnValueChange(float val)
    {
        if (OnSliderUpdate != null)
            OnSliderUpdate.Invoke(val.ToString(format));

        StartCoroutine(WaitForEndChangeValue());
    }

    bool waitingStarted;
    IEnumerator WaitForEndChangeValue()
    {
        // A coroutine starts on every change but returns at once if one is already waiting or the
        // left button is not held, so keyboard or code changes never raise OnEndChangeValue.
        if (waitingStarted || !InputVCR.handler.GetMouseButton(0)) yield break;

        waitingStarted = true;

        while (true)
        {
            if (InputVCR.handler.GetMouseButtonUp(0)) break;
            yield return null;
        }

        if (OnEndChangeValue != null) OnEndChangeValue.Invoke();

        waitingStarted = false;
    }

    public void OnUpdateFillRect(float _val)
    {
        // The argument is ignored and the fill uses the 0..1 position instead: 0.8 spans anchors
        // 0.5 to 0.8, and 0.2 spans 0.2 to 0.5.
        _val = mySlider.normalizedValue;

        if(_val > 0.5f)
        {
            fillRect.anchorMax = new Vector2(_val, fillRect.anchorMax.y);
            fillRect.anchorMin = new Vector2(0.5f, fillRect.anchorMin.y);
        }
        else
        {
            fillRect.anchorMax = new Vector2(0.5f, fillRect.anchorMax.y);
            fillRect.anchorMin = new Vector2(_val, fillRect.anchorMin.y);
        }
    }

    #region Subclasses

    [System.Serializable]
    public class OnChangeEvent : UnityEvent<string> { }

    #endregion
}
