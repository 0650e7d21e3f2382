/*
 * A float field that clamps to a range, optionally works in the user's chosen units, and offers
 * hover arrows that step the value. The UXML factory wires focus, change and panel events at
 * creation, while Init, which must be called afterwards, finds the units label and arrow block and
 * hooks up the arrows and hover. Each arrow step changes the value at once, and onEndEdit follows
 * when no step has come for submitWaitLimit seconds; losing focus also raises onEndEdit.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UIElements;

// Цифровое поле, ограниченное по вводу выбранными параметрами...
// и реагирующее на врезанные в него стрелочки для подкрутки

public partial class PFloatInputField : FloatField
{
    public class UxmlFactory: UxmlFactory<PFloatInputField, UxmlTraits> {}

    // SERIALIZED
    public bool showArrows = true;
    public float arrowStep = 0.01f;
    public float submitWaitLimit = 0.5f;
    public float MinValue = float.MinValue;
    public float MaxValue = float.MaxValue;
    public bool shoulCheckMetricSystem = true;

    // INSPECTOR
    public new class UxmlTraits: VisualElement.UxmlTraits
    {
        public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
        {
            base.Init(ve, bag, cc);
            var p = ve as PFloatInputField;
            // The field is its own root, so Init later searches its own children for the units
            // label and ButtonsBlok.
            p.main = ve;

            p.RegisterCallback<KeyDownEvent>(p.OnInputChange, TrickleDown.TrickleDown);
            p.RegisterCallback<FocusOutEvent>(p.OnUnfocus, TrickleDown.TrickleDown);
            p.RegisterValueChangedCallback(p.ChangeEvent);
            p.RegisterCallback<BlurEvent>(p.OnBlur);
            p.RegisterCallback<FocusInEvent>(p.OnFocus);

            p.RegisterCallback<AttachToPanelEvent>(p.AttachToPanel);
            p.RegisterCallback<DetachFromPanelEvent>(p.DetachFromPanel);
        }
    }

    // ИНТЕРФЕЙС
    VisualElement main;
    public Action<float> onChange;
    public Action<float> onEndEdit;
    public Action onCancel;
    public Action onStartEdit;
    VisualElement buttonsBlok;
    public Label units;

    // СЛУЖЕБНЫЕ
    float waitForArrowsSubmitTime;

    // В ЗАВИСИМОСТИ ОТ ВЫБРАННЫХ ЮНИТОВ ПЕРЕСЧИТЫВАЕМ МАСШТАБЫ ХОДА ПОЛЗУНОВ И ПРЕДЕЛОВ ВВОДА В ПОЛЯ
    float MinValueInCurrentUnits {get{if (shoulCheckMetricSystem)return MinValue / MetricSystemManager.MetricCoef; return MinValue;}}
    /// <summary>
    /// Limits are stored as given and divided by MetricCoef when unit checking is on; for MinValue
    /// 0, MaxValue 10 and a coefficient of 2 the field accepts 0 to 5.
    /// </summary>
    float MaxValueInCurrentUnits {get{if (shoulCheckMetricSystem)return MaxValue / MetricSystemManager.MetricCoef; return MaxValue;}}

    // В ЗАВИСИМОСТИ ОТ ВЫБРАННЫХ ЮНИТОВ ПО ЗАПРОСУ КОНВЕРТИРУЕМ В МЕТРЫ ИЛИ ЗАПИСЫВАЕМ ВЕЛИЧИНУ КАК ЕСТЬ
    public float MetricValue{get{if (shoulCheckMetricSystem)return MetricSystemManager.ConvertMetersToUnits(value); return value ;} set {SetValueWithoutNotify(shoulCheckMetricSystem ? MetricSystemManager.ConvertUnitsToMeters(value) : value);}}

    // ДАЛЕЕ ИДУТ ОРГАНЫ УПРАВЛЕНИЯ

    // УСТАНОВКА МИНИМАЛЬНОГО ИЛИ МАКСИМАЛЬНОГО ЗНАЧЕНИЯ
    public override float value { 
		
        get => base.value; 
        set { 
            // Every assignment is clamped to the current-unit range before reaching the base
            // field, whose setter then raises ChangeEvent when the value differs.
            float val = Mathf.Clamp(value, MinValueInCurrentUnits, MaxValueInCurrentUnits);
            base.value = val;
        }
        
    }

    public void Init ()
    {
        units = main.Q<Label>("units");

        buttonsBlok = main.Q<VisualElement>("ButtonsBlok");

        // НАЖАТИЕ НА СТРЕЛОЧКИ
        Clickable uparrow_clickable = new Clickable(OnArrowUp);
        // Besides a plain left click, these filters let the arrows fire while Shift, Control or
        // Alt is held; Alt and Shift then scale the step.
        uparrow_clickable.activators.Add(new ManipulatorActivationFilter {button = MouseButton.LeftMouse, modifiers=EventModifiers.Shift});
        uparrow_clickable.activators.Add(new ManipulatorActivationFilter {button = MouseButton.LeftMouse, modifiers=EventModifiers.Control});
        uparrow_clickable.activators.Add(new ManipulatorActivationFilter {button = MouseButton.LeftMouse, modifiers=EventModifiers.Alt});

        Clickable downarrow_clickable = new Clickable(OnArrowDown);
        downarrow_clickable.activators.Add(new ManipulatorActivationFilter {button = MouseButton.LeftMouse, modifiers=EventModifiers.Shift});
        downarrow_clickable.activators.Add(new ManipulatorActivationFilter {button = MouseButton.LeftMouse, modifiers=EventModifiers.Control});
        downarrow_clickable.activators.Add(new ManipulatorActivationFilter {button = MouseButton.LeftMouse, modifiers=EventModifiers.Alt});
        
        buttonsBlok.Q<VisualElement>("ArrowDown").AddManipulator(downarrow_clickable);
        buttonsBlok.Q<VisualElement>("ArrowUp").AddManipulator(uparrow_clickable);

        // ОТОБРАЖЕНИЕ И СКРЫТИЕ
        main.RegisterCallback<PointerEnterEvent>(OnPointerEnter);
        main.RegisterCallback<PointerLeaveEvent>(OnPointerExit);

    }

    public void AttachToPanel (AttachToPanelEvent _ev)
    {
        // ОТСЛЕЖИВАНИЕ ИЗМЕНЕНИЯ МЕТРИЧЕСКОЙ СИСТЕМЫ
        UGlobalParameters.onNumTypeChange += OnChangeMetricSystem;
        // Called once on attach so the units label is right immediately, not only after the next
        // unit change; detaching unsubscribes so the static event stops reaching this field.
        OnChangeMetricSystem();
    }

    public void DetachFromPanel (DetachFromPanelEvent _ev)
    {
        UGlobalParameters.onNumTypeChange -= OnChangeMetricSystem;
    }

    void OnChangeMetricSystem()
    {
        if (shoulCheckMetricSystem && units != null) units.text = MetricSystemManager.NumEnding;
    }

    void OnBlur(BlurEvent _ev)
    {
    }


    public void OnFocus (FocusInEvent _ev)
    {
        onStartEdit?.Invoke();
    }

    public void OnUnfocus(FocusOutEvent _ev)
    {
        onEndEdit?.Invoke(MetricValue);
    }


    void OnPointerEnter(PointerEnterEvent _ev)
    {
        units.SetVisible(false);

        buttonsBlok.SetVisible(showArrows);

    }

    void OnPointerExit(PointerLeaveEvent _ev)
    {
        units.SetVisible(true);

        
        buttonsBlok.SetVisible(false);
    }
 
    void OnArrowDown()
    {
        ChangeFloatFieldWithSubmit(-arrowStep);
    }


    void OnArrowUp()
    {
        ChangeFloatFieldWithSubmit(arrowStep);
    }

    public void ChangeFloatFieldWithSubmit(float step)
    {
        // Alt takes priority over Shift: an arrowStep of 0.01 becomes 0.001 with Alt and 0.1 with
        // Shift.
        if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) step *= 0.1f;
        else if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) step *= 10;


        step = shoulCheckMetricSystem ? step / MetricSystemManager.MetricCoef : step;

        // The sum is rounded by FUtilities.RoundFloatFloat, and the value setter then clamps it
        // into range.
        value = FUtilities.RoundFloatFloat(value + step, 1000f);
        // A zero timer means no wait is running, so a coroutine starts; while one runs, each
        // further step only resets the timer to submitWaitLimit, so rapid clicks end in a single
        // onEndEdit.
        if (waitForArrowsSubmitTime == 0) 
        {
            waitForArrowsSubmitTime = submitWaitLimit;
            CommonHelper.RunCoroutine(WaitForSubmit());
        }

        else waitForArrowsSubmitTime = submitWaitLimit;
    }
    IEnumerator WaitForSubmit()
    {
        while (true) {
            waitForArrowsSubmitTime -= Time.deltaTime;
            if (waitForArrowsSubmitTime <= 0)
                break;

            yield return null;
        }

        // Resetting to zero lets the next step start a fresh wait.
        waitForArrowsSubmitTime = 0;
        onEndEdit?.Invoke(MetricValue);
    }

    public void ChangeEvent(ChangeEvent<float> _ev)
    {
        float val = Mathf.Clamp(_ev.newValue, MinValueInCurrentUnits, MaxValueInCurrentUnits);

        // Writing back without notify keeps the clamped value from raising another change event.
        SetValueWithoutNotify(val);

        onChange?.Invoke(MetricValue);
    }
}
