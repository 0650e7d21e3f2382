/*
 * Reusable integer control that pairs a numeric input field with a slider and keeps the two in
 * step. It re-exposes their start, change and end events as onStartChange, onChange and
 * onEndChange. Value reads the input field and writes it without notifying, so SetValue also
 * pushes the value to the slider. Input edits raise the events and then move the slider, while
 * slider moves write the value into the field. MinValue and MaxValue set both limits at once, so a
 * caller that wants a wider typed range must set pIntInputBlok.MaxLimit afterwards.
 */
using System;
using UnityEngine.UIElements;

public class UITIntInputSliderModule : UITObjCommonModule
{
    public PIntSlider pSlider;
    public PIntInputBlok pIntInputBlok;
    public Label inputCaption;
    PIconButton about;
    public string aboutAlias;
    public int MinValue
    {
        set
        {
            if (pSlider != null)
                pSlider.MinLimit = value;

            if (pIntInputBlok != null)
                pIntInputBlok.MinLimit = value;
        }
    }
    public int MaxValue
    {
        set
        {
            if (pSlider != null)
                pSlider.MaxLimit = value;

            if (pIntInputBlok != null)
                pIntInputBlok.MaxLimit = value;
        }
    }

    /// <summary>
    /// Only the input field backs Value. Setting it neither moves the slider nor raises onChange.
    /// </summary>
    public int Value { 
        get {         
            return pIntInputBlok.myField.value; 
        }
        set
        {
            pIntInputBlok.SetValueWithoutNotify(value);
        }
    }

    public string unitsCaption
    {
        set
        {
            if (pIntInputBlok != null)
                pIntInputBlok.myField.units.text = value;
        }
    }

    public Action onStartChange;
    public Action<int> onChange;
    public Action<int> onEndChange;

    public override void Init(VisualElement _parent)
    {
        main = UXMLElements.DefaultElements.intInputSliderModule.Instantiate().Q<VisualElement>("RootPanel");
        GetElements();
        base.Init(_parent);
    }

    void GetElements()
    {
        pIntInputBlok = new PIntInputBlok(main.Q<VisualElement>("IntInputBlok"));
        pIntInputBlok.myField.onChange += OnChangeInput;
        pIntInputBlok.myField.onEndEdit += OnSubmitInput;
        pIntInputBlok.myField.onStartEdit += OnStartChangeInput;
        inputCaption = pIntInputBlok.caption;

        // Units stay blank until a caller sets unitsCaption.
        pIntInputBlok.myField.units.text = "";

        pSlider = main.Q<PIntSlider>();
        pSlider.onStartChangeValue += OnStartChangeSlider;
        pSlider.onChangeValue += OnChangeSlider;
        pSlider.onEndChangeValue += OnEndChangeSlider;

        about = main.Q<PIconButton>("AboutButton");
        about.clicked += OnShowAbout;
    }

    public void SetValue(int val)
    {
        Value = val;
        UpdateSliderValue();
    }

    void UpdateSliderValue()
    {
        pSlider.SetValueAndUpdate(Value);
    }

    void OnShowAbout()
    {
        // With no alias set, the about button does nothing.
        if (!string.IsNullOrEmpty(aboutAlias))
        {
            ReleaseNoteManager.handler.ShowInfoBanneraByAlias(aboutAlias);
        }
    }

    void OnStartChangeInput()
    {
        onStartChange?.Invoke();
    }

    void OnChangeInput(int val)
    {
        onChange?.Invoke(val);
        UpdateSliderValue();
    }

    void OnSubmitInput(int val)
    {
        onEndChange?.Invoke(val);
        UpdateSliderValue();
    }

    void OnStartChangeSlider(float val)
    {
        onStartChange?.Invoke();
    }

    void OnChangeSlider(float val)
    {
        // The slider reports floats, and the cast truncates them, so 149.7 is stored and reported
        // as 149.
        Value = (int)val;
        onChange?.Invoke(Value);
    }

    void OnEndChangeSlider(float val)
    {
        Value = (int)val;
        onEndChange?.Invoke(Value);
    }
}
