/*
 * Builds a captioned text-input panel from the textInputModule template and relays the edit events
 * of its PInputField to the public onChange, onEndEdit and onCancel callbacks. Showing the module
 * loads the shown object's Caption into the field without raising a change event.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class UITTextfieldModule : UITObjCommonModule
{
    public Label caption;

    PInputField myField;

    public System.Action<string> onChange;
    public System.Action<string> onEndEdit;
    public System.Action onCancel;
    public System.Func<string, string> onEndEditValidator;

    public int MaxTextLengh
    {
        set
        {
            // Ignored when Init found no PInputField in the template.
            if (myField != null)
            {
                myField.maxLength = value;
            }
        }
    }

    public bool TrimName
    {
        set
        {
            myField.TrimValue = value;
        }
    }

    /// <summary>
    /// Returns early when already initialised, so the field's handlers are subscribed only once.
    /// </summary>
    public override void Init(VisualElement _parent)
    {
        if (inited)
        {
            return;
        }
        main = UXMLElements.DefaultElements.textInputModule.Instantiate().Q<VisualElement>("RootPanel");
        caption = main.Q<Label>("Caption");
        myField = main.Q<PInputField>();
        if (myField != null)
        {
            myField.onChange += OnChange;
            myField.onEndEdit += OnEndEdit;
            myField.onCancel += OnCancel;
        }
        base.Init(_parent);
    }

    public override void Show(POPObject pOPObject, bool in3D)
    {
        base.Show(pOPObject, in3D);
        UpdateValues();
    }

    public override void Show()
    {
        base.Show();
    }

    public override void UpdateValues()
    {
        SetValue(myObj.Caption);
    }

    public void SetValue(string _value)
    {
        myField.SetValueWithoutNotify(_value);
    }

    void OnChange(string val)
    {
        if (onChange != null)
        {
            onChange(val);
        }
    }

    /// <summary>
    /// When a validator is set, its result is written back into the field silently and is also the
    /// value passed to onEndEdit, so listeners see the corrected text.
    /// </summary>
    void OnEndEdit(string val)
    {
        if (onEndEditValidator != null)
        {
            val = onEndEditValidator(val);
            SetValue(val);
        }

        if (onEndEdit != null)
        {
            onEndEdit(val);
        }
    }

    void OnCancel()
    {
        if (onCancel != null)
        {
            onCancel();
        }
    }
}
