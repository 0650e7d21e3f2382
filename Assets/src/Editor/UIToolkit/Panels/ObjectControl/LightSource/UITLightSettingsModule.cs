/*
 * Light panel module that edits either an object's light (ObjLightSettings) or a material's light
 * (MatLightSettings) through the single BaseLightSettings wrapper in lightSettings. It builds a
 * kelvin/RGB switch, an on/off toggle, a color button, and three integer slider modules for
 * temperature, brightness and open angle. Change handlers that run during a drag only write
 * lightSettings and raise onChangeMat for a live preview. End handlers either apply the final
 * value to the selected objects through MultiselectManager when an object is bound, or write
 * lightSettings directly. UpdateValues and the angle handlers use lightSettings without a null
 * check, so a Show overload that sets it must run first.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Rendering;

public class UITLightSettingsModule : UITObjCommonModule
{

    VisualElement controlsBlok;
    VisualElement temperatureBlok;
    VisualElement brightnessBlok;
    VisualElement colorBlok;

    UITColorButtonModule colorButton;
    UITIntInputSliderModule tempModule;
    UITIntInputSliderModule brightnessModule;
    UITIntInputSliderModule angleModule;

    BaseLightSettings lightSettings;

    PToggleGroupElement colorTypeControl;

    PToggleContainer materialLightToggle;

    public Action onChangeMat;

    public override void Init(VisualElement _parent)
    {
        if (inited)
            return;

        main = UXMLElements.DefaultElements.lightSourceModule.Instantiate().Q<VisualElement>("RootPanel");
        GetElements();
        base.Init(_parent);
    }

    void GetElements()
    {
        UITTranslationsManager.BindLabel(main.Q<VisualElement>("CaptionBlok").Q<Label>("caption"), "light");

        controlsBlok = main.Q<VisualElement>("ControlBlok");
        UITTranslationsManager.BindLabel(controlsBlok.Q<Label>("Caption"), "light color");


        colorTypeControl = controlsBlok.Q<PToggleGroupElement>();
        // The handlers treat group index 0 as kelvins (temperature block) and index 1 as RGB
        // (color block), which matches the order the toggles are added below.
        colorTypeControl.AllowSwitchOff = false;

       PToggleContainer kelvins = colorTypeControl.AddToggle(UXMLElements.DefaultElements.toggleTextBorder);
        UITTranslationsManager.BindLabel(kelvins.Q<Label>(), "kelvins");
        kelvins.style.flexGrow = 1;

        // Each toggle swaps between the plain and the active border class, so only the selected
        // one looks active.
        kelvins.onChangeState += () =>
        {
            kelvins.EnableInClassList("text-border-element", !kelvins.Value);
            kelvins.EnableInClassList("text-border-element-active", kelvins.Value);
        };

       PToggleContainer rgb = colorTypeControl.AddToggle(UXMLElements.DefaultElements.toggleTextBorder);
        rgb.Q<Label>().text = "RGB";
        rgb.style.flexGrow = 1;

        rgb.onChangeState += () =>
        {
            rgb.EnableInClassList("text-border-element", !rgb.Value);
            rgb.EnableInClassList("text-border-element-active", rgb.Value);
        };

        // This toggle turns the light on or off through OnSwitchLight, and its state handler shows
        // the active icon only while it is on.
        materialLightToggle = controlsBlok.Q<PToggleContainer>("light-toggle");
        materialLightToggle.onValueChanged += OnSwitchLight;
        materialLightToggle.onChangeState += () => 
        { 
            materialLightToggle.Q<VisualElement>("icon").SetVisible(!materialLightToggle.Value);
            materialLightToggle.Q<VisualElement>("icon-active").SetVisible(materialLightToggle.Value);
        };


        colorTypeControl.onValueChanged += OnColorSettingsTypeChange;

        colorBlok = main.Q<VisualElement>("ColorBlok");

        colorButton = new UITColorButtonModule();
        colorButton.Init(colorBlok);
        colorButton.onStartChangeColor += OnStartChangeColor;
        colorButton.onChangeColor += OnColorChange;
        colorButton.onEndChooseColor += OnEndChooseColor;
        colorButton.colButton.style.width = 80;
        // The color block starts hidden. OnColorSettingsTypeChange shows it only for RGB (index
        // 1).
        colorBlok.SetVisible(false);

        temperatureBlok = main.Q<VisualElement>("TemperatureBlok");

        tempModule = new UITIntInputSliderModule();
        tempModule.Init(temperatureBlok);
        // The slider spans 800–8000 K, but typed values may reach 15000 K. The order matters:
        // MaxValue also sets the input limit, so it must come before the 15000 override.
        tempModule.MaxValue = 8000;
        tempModule.MinValue = 800;
        tempModule.pIntInputBlok.MaxLimit = 15000;
        tempModule.unitsCaption = "K";
        tempModule.pIntInputBlok.sliderStep = 100;
        tempModule.pIntInputBlok.myField.arrowStep = 100;
        tempModule.pSlider.AddToClassList("slider-gradient");
        tempModule.pSlider.Thumb.AddToClassList("slider-thumb");
        tempModule.pSlider.ShowActiveArea = false;
        tempModule.onStartChange += OnStartChangeTemperature;
        tempModule.onChange += OnChangeTemperature;
        tempModule.onEndChange += OnEndChangeTemperature;
        UITTranslationsManager.BindLabel(tempModule.inputCaption, "temperature");

        tempModule.aboutAlias = "light_temperature";

        brightnessBlok = main.Q<VisualElement>("IntensityBlok");

        brightnessModule = new UITIntInputSliderModule();
        brightnessModule.Init(brightnessBlok);
        // Same split as temperature: the slider covers 0–15000 lm, while typed input goes up to
        // 100000 lm.
        brightnessModule.MaxValue = 15000;
        brightnessModule.MinValue = 0;
        brightnessModule.pIntInputBlok.MaxLimit = 100000;
        brightnessModule.unitsCaption = "lm";
        brightnessModule.pIntInputBlok.sliderStep = 10;
        brightnessModule.pIntInputBlok.myField.arrowStep = 10;
        brightnessModule.onStartChange += OnStartChangeBrightness;
        brightnessModule.onChange += OnChangeBrightness;
        brightnessModule.onEndChange += OnEndChangeBrightness;
        UITTranslationsManager.BindLabel(brightnessModule.inputCaption, "intensity");

        brightnessModule.aboutAlias = "light_intensity";

        angleModule = new UITIntInputSliderModule();
        angleModule.Init(main.Q<VisualElement>("AngleBlok"));
        // For the angle, the slider and the typed input share the same 0–180 degree range.
        angleModule.MaxValue = 180;
        angleModule.MinValue = 0;
        angleModule.pIntInputBlok.MaxLimit = 180;
        angleModule.unitsCaption = "°";
        angleModule.pIntInputBlok.sliderStep = 1;
        angleModule.pIntInputBlok.myField.arrowStep = 1;
        angleModule.onStartChange += OnStartChangeAngle;
        angleModule.onChange += OnChangeAngle;
        angleModule.onEndChange += OnEndChangeAngle;
        UITTranslationsManager.BindLabel(angleModule.inputCaption, "open angle");

        angleModule.aboutAlias = "light_open_angle";
    }

    public void ShowCaptionBlok(bool _show)
    {
        // Skipped until the module is initialized, because the caption lookup needs main.
        if (!inited)
            return;

        main.Q<VisualElement>("CaptionBlok").SetVisible(_show);

    }

    public void Show(LightSettings _lightSettings)
    {
        // A new wrapper is built on each call, so all later edits go to the light passed here.
        lightSettings = new ObjLightSettings(_lightSettings);

        Show();
        colorButton.Show();
        brightnessModule.Show();
        tempModule.Show();

        // Only Disc and Rect lights show the open-angle control; every other type hides it.
        if (lightSettings.Type == LightSourceType.Disc || lightSettings.Type == LightSourceType.Rect)
            angleModule.Show();
        else
            angleModule.Hide();

        UpdateValues();

    }

    /// <summary>
    /// This overload shows the controls for a material's light. It neither shows nor hides
    /// angleModule, so the angle control keeps whatever visibility an earlier Show gave it.
    /// </summary>
    public void Show(ChangeMatContainer changeMatContainer, SurfacedObject surfacedObject)
    {
        lightSettings = new MatLightSettings(changeMatContainer, surfacedObject);

        Show();
        colorButton.Show();
        brightnessModule.Show();
        tempModule.Show();

        UpdateValues();
    }

    public override void Show(POPObject pObject)
    {
        // The module hides when the object has no light data, when multi-selected groups exist, or
        // when the light type is None. The null test comes first so that reading Type cannot
        // throw.
        if (pObject.LightSettingsData == null || MultiselectManager.hasMultiSelectedGroups || pObject.LightSettingsData.Type == LightSourceType.None)
        {
            Hide();
            return;
        }

        base.Show(pObject);

        Show(myObj.LightSettingsData);

    }

    public override void  UpdateValues()
    {
        // Intensity is rounded to the nearest integer for the control, so 1234.6 shows as 1235.
        tempModule.SetValue(lightSettings.Temperature);
        brightnessModule.SetValue(Mathf.RoundToInt(lightSettings.Intensity));

        // LightColorType is one-based while the toggle group is zero-based, so a ColorType of 2
        // selects index 1 (RGB). The comparison skips re-setting a selection that has not changed.
        if (colorTypeControl.Value != (int)lightSettings.ColorType - 1)
            colorTypeControl.SetValue((int)lightSettings.ColorType - 1);
        
        UpdateView();

        colorButton.currentColor = lightSettings.color;

        materialLightToggle.SetValue(lightSettings.SwitchedOn, false);
        angleModule.SetValue((int)lightSettings.Angle);
    }

    void UpdateView()
    {
        // The temperature slider's thumb is tinted with the current light color, so it previews
        // the color from either mode.
        tempModule.pSlider.Thumb.style.backgroundColor = lightSettings.color;
    }

    void OnSwitchLight(bool _value)
    {
        // With a bound object, the on/off state goes to every selected object that has light data;
        // otherwise only the wrapper changes.
        if (myObj != null)
            MultiselectManager.ApplyToSelectedPOPObjects(
                (go) => 
                {            
                    if (go.LightSettingsData != null)
                        go.LightSettingsData.LightEnabledByPobjOption = _value;
                }, "Change color of lights");
        else
            lightSettings.SwitchedOn = _value;

    }

    void OnColorSettingsTypeChange(int type)
    {
        temperatureBlok.SetVisible(type == 0);
        colorBlok.SetVisible(type == 1);

        // The toggle index is turned back into a LightColorType by adding 1, so kelvins (index 0)
        // is stored as 1.
        lightSettings.ColorType = (LightColorType)type + 1;
    }

    void OnStartChangeBrightness()
    {
        if (myObj != null)
            myObj.InitURState();
    }

    void OnChangeBrightness(int val)
    {
        // During a drag only the wrapper changes. Selected objects are updated once, in
        // OnEndChangeBrightness.
        if (lightSettings != null)
            lightSettings.Intensity = val;

        onChangeMat?.Invoke();
    }

    void OnEndChangeBrightness(int val)
    {
        // The final value is applied to each selected object with light data as one named
        // multiselect operation. With no bound object it is written to lightSettings instead.
        if (myObj != null)
            MultiselectManager.ApplyToSelectedPOPObjects(
                (go) =>
                {
                    if (go.LightSettingsData != null)
                        go.LightSettingsData.Intensity = val;
                }, "Change intensity of lights", false, true, myObj);
        else
        {
            if (lightSettings != null)
                lightSettings.Intensity = val;
            
            if (myObj != null)
                myObj.CheckAddUR();
        }

        onChangeMat?.Invoke();
    }

    void OnStartChangeTemperature()
    {
        if (myObj != null)
            myObj.InitURState();
    }

    void OnChangeTemperature(int val)
    {
        // Temperature events are ignored while the temperature block is not drawn, which is the
        // case while RGB mode hides it.
        if (!temperatureBlok.IsDrawn()) return;

        // The raw value is snapped with GetNearTemperature and turned into an RGB color, so the
        // live preview changes color while leaving Temperature as it was.
        int calctemp = ColorHelper.GetNearTemperature(val);
        if (lightSettings != null)
            lightSettings.color = ColorHelper.RGBFromTemp(calctemp, Color.white);

        onChangeMat?.Invoke();

        // UpdateValues rewrites every control from lightSettings, including the thumb tint, so the
        // thumb takes on the newly computed color.
        UpdateValues();
    }

    void OnEndChangeTemperature(int val)
    {
        if (!temperatureBlok.IsDrawn()) return;

        // What gets stored is the snapped temperature, not the raw slider value.
        int calctemp = ColorHelper.GetNearTemperature(val);

        if (myObj != null)
            MultiselectManager.ApplyToSelectedPOPObjects(
                (go) =>
                {
                    if (go.LightSettingsData != null)
                        go.LightSettingsData.Temperature = calctemp;
                }, "Change temperature of lights", false, true, myObj);
        else
        {
            if (lightSettings != null)
                lightSettings.Temperature = calctemp;

            if (myObj != null)
                myObj.CheckAddUR();

        }

        onChangeMat?.Invoke();
    }

    void OnStartChangeAngle()
    {
        if (myObj != null)
            myObj.InitURState();
    }

    void OnChangeAngle(int _value)
    {
        lightSettings.Angle = _value;

        onChangeMat?.Invoke();

        UpdateValues();

    }

    void OnEndChangeAngle(int _value)
    {
        // lightSettings gets the angle in both branches. With a bound object this handler does not
        // raise onChangeMat, unlike the other end handlers.
        lightSettings.Angle = _value;

        if (myObj != null)
        {
            MultiselectManager.ApplyToSelectedPOPObjects(
                (go) =>
                {
                    if (go.LightSettingsData != null)
                        go.LightSettingsData.Angle = _value;
                }, "Change angle of lights", false, true, myObj);

        }
        else
        {
            onChangeMat?.Invoke();

            if (myObj != null)
                myObj.CheckAddUR();
        }
    }

    void OnStartChangeColor()
    {
        if (myObj != null)
            myObj.InitURState();
    }

    void OnColorChange(Color color)
    {
        if (lightSettings != null)
            lightSettings.color = color;

        UpdateView();
        onChangeMat?.Invoke();
    }

    void OnEndChooseColor(Color color)
    {
        // Selected objects receive the color as LightColor, while without a bound object it goes
        // to the wrapper's color.
        if (myObj != null)
            MultiselectManager.ApplyToSelectedPOPObjects(
                (go) =>
                {
                    if (go.LightSettingsData != null)
                        go.LightSettingsData.LightColor = color;
                }, "Change color of lights", false, true, myObj);
        else
        {
            if (lightSettings != null)
                lightSettings.color = color;

            if (myObj != null)
                myObj.CheckAddUR();
        }

        // The thumb tint is refreshed from lightSettings.color after the final pick.
        UpdateView();
        onChangeMat?.Invoke();
    }
}
