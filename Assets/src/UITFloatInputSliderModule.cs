/*
 * Pairs a numeric input field with a slider over one float value, keeping the two in step and
 * forwarding start, change and end events. Limits, units and metric-system checking are passed to
 * the child controls only once those exist, so they must be set after Init. An edit in either
 * control updates Value and the other control, while SetValue pushes a value from code into both.
 */
using System;


using UnityEngine;
using UnityEngine.UIElements;

public class UITFloatInputSliderModule : UITObjCommonModule
{
    public string aboutAlias;

    public Action onStartChange;
    public Action<float> onChange;
    public Action<float> onEndChange;

    /// <summary>
    /// Defaults to true. The value is kept here and copied to the input block whenever it is set
    /// after GetElements has created it.
    /// </summary>
    private bool shouldCheckMetricSystem_local = true;

    public bool ShouldCheckMetricSystem
    {
        get
        {
            return shouldCheckMetricSystem_local;
        }
        set
        {
            shouldCheckMetricSystem_local = value;

            if (pFloatInputBlok != null)
            {
                pFloatInputBlok.shoulCheckMetricSystem = value;
            }
        }
    }

    /// <summary>
    /// MinValue and MaxValue are write-only and not stored here, so setting them before Init has no
    /// effect.
    /// </summary>
    public float MinValue
    {
        set
        {
            if (pSlider != null)
            {
                pSlider.MinLimit = value;
            }

            if (pFloatInputBlok != null)
            {
                pFloatInputBlok.MinLimit = value;
            }
        }
    }

    public float MaxValue
    {
        set
        {
            if (pSlider != null)
            {
                pSlider.MaxLimit = value;
            }

            if (pFloatInputBlok != null)
            {
                pFloatInputBlok.MaxLimit = value;
            }
        }
    }

    private float localValue;
    public float Value
    {
        get
        {
            // With roundToInt, the value is rounded both when stored and when read: setting 2.6
            // stores 3. Reading also rounds a fractional value stored before roundToInt was turned
            // on, so 2.4 reads as 2.
            return roundToInt ? Mathf.Round(localValue) : localValue;
        }
        set
        {
            localValue = roundToInt ? Mathf.Round(value) : value;
        }
    }

    public bool roundToInt;

    public string unitsCaption
    {
        set
        {
            if (pFloatInputBlok != null)
            {
                pFloatInputBlok.myField.units.text = value;
            }
        }
    }

    /// <summary>
    /// Both controls are created in GetElements; the setters above check for null to cope with
    /// calls made before Init.
    /// </summary>
    public PSlider pSlider;
    public PFloatInputBlok pFloatInputBlok;

    public Label inputCaption;
    PIconButton about;

    public override void Init(VisualElement _parent)
    {
        main = UXMLElements.DefaultElements.floatInputSliderModule.Instantiate().Q<VisualElement>("RootPanel");
        GetElements();
        base.Init(_parent);
    }

    void GetElements()
    {
        pFloatInputBlok = new PFloatInputBlok(main.Q<VisualElement>("FloatInputBlok"));
        pFloatInputBlok.myField.onChange += OnChangeInput;
        pFloatInputBlok.myField.onEndEdit += OnSubmitInput;
        pFloatInputBlok.myField.onStartEdit += OnStartChangeInput;

        inputCaption = pFloatInputBlok.caption;

        pSlider = main.Q<PSlider>();
        pSlider.onStartChangeValue += OnStartChangeSlider;
        pSlider.onChangeValue += OnChangeSlider;
        pSlider.onEndChangeValue += OnEndChangeSlider;

        about = main.Q<PIconButton>("AboutButton");
        about.clicked += OnShowAbout;
    }

    /// <summary>
    /// The input is updated without notification and the slider is updated from the same rounded
    /// Value.
    /// </summary>
    public void SetValue(float val)
    {
        Value = val;
        UpdateInputValue();
        UpdateSliderValue();
    }

    void UpdateInputValue()
    {
        pFloatInputBlok.SetValueWithoutNotify(Value);
    }

    void UpdateSliderValue()
    {
        pSlider.SetValueAndUpdate(Value);
    }

    #region ABOUT BUTTON

    void OnShowAbout()
    {
        if (!string.IsNullOrEmpty(aboutAlias))
        {
            ReleaseNoteManager.handler.ShowInfoBanneraByAlias(aboutAlias);
        }
    }
    #endregion

    #region VALUES

    void OnStartChangeInput()
    {
        onStartChange?.Invoke();
    }

    /// <summary>
    /// onChange receives the raw input value, while Value holds the rounded one. With roundToInt,
    /// typing 2.6 raises onChange(2.6) and stores 3.
    /// </summary>
    void OnChangeInput(float val)
    {
        Value = val;
        onChange?.Invoke(val);
        UpdateSliderValue();
    }

    void OnSubmitInput(float val)
    {
        Value = val;
        onEndChange?.Invoke(val);
        UpdateSliderValue();
    }

    void OnStartChangeSlider(float val)
    {
        onStartChange?.Invoke();
    }

    /// <summary>
    /// The input is updated without notification, so its own onChange does not fire and loop back
    /// into the slider.
    /// </summary>
    void OnChangeSlider(float val)
    {
        Value = val;
        UpdateInputValue();
        onChange?.Invoke(Value);
    }

    void OnEndChangeSlider(float val)
    {
        Value = val;
        UpdateInputValue();
        onEndChange?.Invoke(Value);
    }
    #endregion
}
