using UnityEngine;
using UnityEngine.UIElements;

// Блок из подписи и инпута. 
// Например, для числовых полей тел, где слева, в подписи, наименование переменной, и справа поле под её значением
// По сути, ПодписьИинпут.

public class PFloatInputBlok
{
    // ЭЛЕМЕНТЫ
    // У корневого - стиль (column и align end) или (row и center), проперти marginRight
    public VisualElement main;
    // У инпута - стиль input-field-text
    public PFloatInputField myField;
    public Label caption;
    
    // ПОДАВИТЬ ИСПОЛЬЗОВАНИЕ В МЕТОДАХ МЕТРИЧЕСКОЙ СИСТЕМЫ ОТ КЛАССА PFLOATINPUTFIELD
    public bool shoulCheckMetricSystem
    {
        get {return shouldCheckMetricSystem_local;}
        set {
            // Kept locally so a value set before Init still reaches the field there.
            shouldCheckMetricSystem_local = value;
            if (myField != null)
                myField.shoulCheckMetricSystem = value;
        }
    }
    bool shouldCheckMetricSystem_local = true;

    // НАСТРОЙКИ ПОДВИГАНИЯ СЛАЙДЕРОМ
    public float sliderStep = 0.1f;
    float sens = 0.05f;


    // КОНСТРУКТОРЫ
    public PFloatInputBlok (){}
    public PFloatInputBlok (VisualElement _main)
    {
        Init (_main);
    }

    // УСТАНОВКА ЗОНЫ АКТИВА
    public void Init (VisualElement _ve)
    {
        main = _ve;
        myField = main.Q<PFloatInputField>();
        myField.Init();
        myField.shoulCheckMetricSystem = shouldCheckMetricSystem_local;

        caption = main.Q<Label>("Caption");

        caption.RegisterCallback<PointerDownEvent>(OnBeginSlide);
        caption.RegisterCallback<PointerMoveEvent>(OnSlide);
        caption.RegisterCallback<PointerUpEvent>(OnEndSlide);

    }

    // ПРОПЕРТИ
    public float MinLimit {
        set {myField.MinValue = value;}
    }

    public float MaxLimit {
        set {myField.MaxValue = value;}
    }


    // ВНУТРЕННИЕ МЕТОДЫ
    
    // ЗАДВИГАНИЕ ЗНАЧЕНИИЯ ПОКРУЧЕНИЯ
    bool sliding = false;
    float sign;

    void OnBeginSlide(PointerDownEvent _ev)
    {
        sliding = true;

        // Captured so move and up events keep arriving when the pointer leaves the caption.
        caption.CaptureMouse();

        sign = 0;


    }

    void OnSlide(PointerMoveEvent _ev)
    {
        if (!sliding) return;

        // Horizontal drag scaled by 0.01. With sens 0.05, about 5 px of travel makes one step;
        // e.g. 6 px gives 0.06 and one step of +sliderStep.
        sign += _ev.deltaPosition.x * 0.01f;
        if (sign > sens) SetupFloatField(sliderStep);
        if (sign < -sens) SetupFloatField(-sliderStep);
        // Reset after a step so each step needs fresh travel.
        if (Mathf.Abs(sign) > sens) sign = 0;
        
    }

    public void SetValueWithoutNotify(float value)
    {
        if (myField != null) myField.MetricValue = value;
    }

    void SetupFloatField(float step)
    {
        myField.ChangeFloatFieldWithSubmit(step);
    }


    void OnEndSlide(PointerUpEvent _ev)
    {
        sliding = false;

        caption.ReleaseMouse();

        // onEndEdit fires once, on release, with the final value rather than per step.
        myField.onEndEdit?.Invoke(myField.MetricValue);
    }

    
}
