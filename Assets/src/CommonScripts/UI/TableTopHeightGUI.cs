using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

// A list of a furniture's option values in the material panel (tabletop height, socle height, shift, box sizes):
// shows the option's captions with the current one chosen and hands the chosen index to MaterialGUI.
public class TableTopHeightGUI : MonoBehaviour
{
    public TMP_Dropdown dropdown;

    private Action<int> onChange;

    public void SetupStartData(MaterialGUI matGUI, fo_TabletopHeight obj)
    {
        Setup(obj.captions, obj.idxOfHeight, matGUI.OnChangeTableTopHeight);
    }

    public void SetupStartData(MaterialGUI matGUI, fo_SocleHeight obj)
    {
        if (obj == null)
            return;
        Setup(obj.captions, obj.idxOfHeight, matGUI.OnChangeSocleHeight);
    }

    public void SetupStartData(MaterialGUI matGUI, fo_ShiftPaz obj)
    {
        Setup(obj.captions, obj.idxOfShift, matGUI.OnChangeShiftPaz);
    }

    public void SetupStartData(MaterialGUI matGUI, fo_BoxSize obj, Action<int> callback)
    {
        Setup(obj.captions, obj.idxOfCurrVal, callback);
    }

    void Setup(GUIContent[] captions, int current, Action<int> callback)
    {
        // Clearing first removes the old listener and options, so repeated setups neither stack
        // listeners nor duplicate entries.
        Clear();
        onChange = callback;
        // The callback is kept even on this early return, but no listener is attached, so it is
        // never called.
        if (dropdown == null || captions == null)
            return;
        List<string> options = new List<string>();
        for (int i = 0; i < captions.Length; i++)
            options.Add(captions[i] != null ? captions[i].text : string.Empty);
        dropdown.AddOptions(options);
        // The value is set without notify, so showing the current value does not call the
        // callback. The clamp maps 5 with 3 options to 2, and -1 to 0.
        dropdown.SetValueWithoutNotify(Mathf.Clamp(current, 0, Mathf.Max(0, options.Count - 1)));
        dropdown.onValueChanged.AddListener(OnValueChanged);
    }

    void OnValueChanged(int i)
    {
        onChange?.Invoke(i);
    }

    public void Clear()
    {
        onChange = null;
        if (dropdown == null)
            return;
        dropdown.onValueChanged.RemoveListener(OnValueChanged);
        dropdown.ClearOptions();
    }
}
