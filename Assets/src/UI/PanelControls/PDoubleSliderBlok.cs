/*
 * Ties two numeric fields to a two-thumb slider so a range can be edited either way. Init builds
 * the block from a template and wires both directions: typed input moves the thumbs, and slider
 * moves or values set from code are written back into the fields through UpdateStrings. The slider
 * holds the current min and max, and the fields only mirror them. Init must run before Show,
 * SetMinValue or SetMaxValue, since those use the main and slider that Init creates.
 */
using System;

using UnityEngine;
using UnityEngine.UIElements;

using TMPro;


// Блок из инпута, почти равного (+/- 1 пиксель) ему ползунка и ещё одного погуще.
// Например, для расположения 'От'... 'До'...
// A.k.: PDoubleSlider.

public class PDoubleSliderBlok {
    
    // ВЛОЖЕННЫЕ ЭЛЕМЕНТЫ
    public PFloatInputBlok minInput, maxInput;
    PDoubleSlider slider;
    
    // ШАБЛОН
    public VisualElement main;
    
    // CALLBACKS
    // Вызываются только в процессе правки.
    public Action<float> onMinChange, onMaxChange;
    
    // Вызываются по окончании правки.
    public Action<float> onMinSubmit, onMaxSubmit;

    // ПРОЧЕЕ
    bool inited;

    // АЙДИШНИКИ
    public float minValue {get{return slider.MinValue;}}
    public float maxValue {get{return slider.MaxValue;}}
    public Label minCaption {get{ if (minInput!=null) return minInput.caption; return null;}}
    public Label maxCaption {get{ if (maxInput!=null) return maxInput.caption; return null;}}
    /// <summary>
    /// True when either thumb sits away from its limit by more than Approximately allows; for
    /// limits 0..10, values 0 and 10 give false, while a min of 2 gives true.
    /// </summary>
    public bool sliderChanged {get {return !slider.MinValue.Approximately(slider.MinLimit) || !slider.MaxValue.Approximately(slider.MaxLimit);}}

    // РАБОТА С ИНТЕРФЕЙСОМ

    public void Init(VisualElement _parent, VisualTreeAsset _myAsset)
    {
        // Repeat calls return here, so the template is instantiated and the events subscribed only
        // once.
        if (inited) return;

        main = _myAsset.Instantiate().Q<VisualElement>("RootPanel");
        _parent.Add(main);

        // ИНПУТЫ ОТ-ДО
        minInput = new PFloatInputBlok();
        minInput.Init(main.Q<VisualElement>("LeftInputBlok"));
        minInput.myField.onChange += OnMinInputChange;
        minInput.myField.onEndEdit += OnMinInputSubmit;
        // After the slider takes the typed value, this lambda writes the slider's values back into
        // both fields, so the text shows what the slider actually holds.
        minInput.myField.onChange += (val) => {OnMinInputChange(val); UpdateStrings();};

        maxInput = new PFloatInputBlok();
        maxInput.Init(main.Q<VisualElement>("RightInputBlok"));
        maxInput.myField.onChange += OnMaxInputChange;
        maxInput.myField.onEndEdit += OnMaxInputSubmit;
        maxInput.myField.onChange += (val) => {OnMaxInputChange(val); UpdateStrings();};

        // ОСНОВНОЙ СЛАЙДЕР
        slider = main.Q<PDoubleSlider>();
        slider.onMinChange += OnMinSliderChange;
        slider.onMaxChange += OnMaxSliderChange;
        // Releasing a thumb counts as finishing the edit; dragging itself only refreshes the
        // fields and does not raise onMinChange or onMaxChange.
        slider.onEndDragMin += (val) => {onMinSubmit?.Invoke(val);};
        slider.onEndDragMax += (val) => {onMaxSubmit?.Invoke(val);};

        inited = true;
    }

    /// <summary>
    /// The argument order differs here: Show takes each limit before its value, while the slider's
    /// Init receives both limits first.
    /// </summary>
    public void Show(float _minLimit, float _minValue, float _maxLimit, float _maxValue)
    {
        main.SetVisible(true);

        // ПРИСВОЙКА
        slider.Init(_minLimit, _maxLimit, _minValue, _maxValue);
        UpdateStrings();
    }

    public void Hide()
    {
        main.SetVisible(false);
    }

    public void SetMinValue(float _val, bool callSubmit = false)
    {
        slider.MinValue = _val;
        slider.UpdatePositions();

        UpdateStrings();

        // The submit callback gets the value passed in, not the slider's value read back after the
        // assignment.
        if (callSubmit) onMinSubmit?.Invoke(_val);
    }

    public void SetMaxValue(float _val, bool callSubmit = false)
    {
        slider.MaxValue = _val;
        slider.UpdatePositions();

        UpdateStrings();

        if (callSubmit) onMaxSubmit?.Invoke(_val);
    }

    // ВНУТРЕННИЕ МЕТОДЫ
    void UpdateStrings()
    {
        // Assigning MetricValue goes through SetValueWithoutNotify, so refreshing the text does
        // not raise the fields' change events and loop back into the slider.
        minInput.myField.MetricValue = slider.MinValue;
        maxInput.myField.MetricValue = slider.MaxValue;
    }


    // ОТКЛИКИ
    void OnMinSliderChange(float val)
    {
        UpdateStrings();
    }

    void OnMaxSliderChange(float val)
    {
        UpdateStrings();
    }

    void OnMinInputChange(float _val)
    {
        slider.MinValue = _val;
        slider.UpdatePositions();

        onMinChange?.Invoke(slider.MinValue);
    }

    void OnMinInputSubmit(float _val)
    {
        UpdateStrings();

        onMinSubmit?.Invoke(slider.MinValue);
    }

    void OnMaxInputChange(float _val)
    {
        slider.MaxValue = _val;
        slider.UpdatePositions();

        onMaxChange?.Invoke(slider.MaxValue);
    }

    void OnMaxInputSubmit(float _val)
    {
        UpdateStrings();
        onMaxSubmit?.Invoke(slider.MaxValue);
    }

}
