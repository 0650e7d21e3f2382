/*
 * A text field created from UXML that forwards change, focus and unfocus events to assignable
 * callbacks and keeps an optional placeHolder label visible only while the text is empty. Each
 * handler that can change or reveal the text, SetValueWithoutNotify and Reset included, rechecks
 * the placeholder.
 */
using System;

using UnityEngine;
using UnityEngine.UIElements;

// Текстовый инпут-филд, реагирущий на ввод с клавиатуры

public partial class PInputField: TextField
{
    public class UxmlFactory: UxmlFactory<PInputField, UxmlTraits> {}

    // ON INITIALIZATION
    public new class UxmlTraits: VisualElement.UxmlTraits
    {
        public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
        {
            base.Init(ve, bag, cc);
            ((ve as PInputField) as VisualElement).RegisterCallback<KeyDownEvent>(((ve as PInputField).OnKeyDown), TrickleDown.TrickleDown);
            (ve as PInputField).RegisterCallback<ChangeEvent<string>>((ve as PInputField).OnInputChange);
            (ve as PInputField).RegisterCallback<FocusInEvent>((ve as PInputField).OnFocus, TrickleDown.TrickleDown);
            (ve as PInputField).RegisterCallback<FocusOutEvent>((ve as PInputField).OnUnfocus, TrickleDown.TrickleDown);
            (ve as PInputField).RegisterCallback<BlurEvent>((ve as PInputField).OnBlur, TrickleDown.TrickleDown);


        }
	}

    // Actions
    public Action<string> onChange;
    public Action<string> onSubmit;
    public Action<string> onEndEdit;
    public Action onCancel;
    public Action onFocus;

    public bool TrimValue;

    // Labels
    public Label placeHolder;

    // Methods
    public void OnInputChange (ChangeEvent<string> _val)
    {
        onChange?.Invoke(_val.newValue);

        CheckPlaceHolder();
    }


    public void OnFocus (FocusInEvent _ev)
    {
        CheckPlaceHolder();
        onFocus?.Invoke();
    }

    public void OnUnfocus(FocusOutEvent _ev)
    {
        CheckPlaceHolder();

        // With TrimValue set, leading and trailing whitespace is removed before onEndEdit receives
        // the value; if that changes the text, the assignment also raises a change event and
        // onChange.
        if (TrimValue)
            this.value = this.value.Trim();

        onEndEdit?.Invoke(value);
    }

    public void CheckPlaceHolder ()
    {
        // The label is looked up on each check, so a missing placeHolder child just leaves nothing
        // to show or hide.
        placeHolder = this.Q<Label>("placeHolder");
        if (placeHolder != null) placeHolder.SetVisible(string.IsNullOrEmpty (this.value));


    }

    public void OnBlur(BlurEvent _ev)
    {
        placeHolder = this.Q<Label>("placeHolder");
        if (placeHolder != null) placeHolder.SetVisible(string.IsNullOrEmpty (this.value));
    }


    

    public void Reset()
    {
        // Clearing the value raises the usual change callbacks before onCancel runs.
        value = string.Empty;
        onCancel?.Invoke();
        CommonHelper.WaitForFrame( ()=> {this.MarkDirtyRepaint();} );
        CheckPlaceHolder();
    }


    public override void SetValueWithoutNotify(string newValue)
    {
        base.SetValueWithoutNotify(newValue);
        CheckPlaceHolder();
    }
}
