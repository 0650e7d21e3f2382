/*
 * A form item that edits its value as plain text in an InputField.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LFTextItem : LotFormItemUI
{
    public InputField input;
    public override void Init(Hashtable _data)
    {
        base.Init(_data);
        // A null value shows as an empty field; any other value shows as its ToString text.
        input.text = value != null ? value.ToString() : "";
    }

    public void OnEndEdit(string val)
    {
        // The stored value becomes a string from here on, whatever type it had from the data.
        value = val;
    }
}
