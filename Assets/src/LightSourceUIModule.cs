/*
 * Drives a light-settings panel in one of two modes: editing a selected object's
 * LightSettingsData, entered through SetObject, or editing a material's light color and intensity,
 * entered through SetMaterial. Each handler picks its mode by checking lightSourceControl first
 * and cmc second. Slider drags only refresh previews and text fields, while end-of-slider and
 * text-field handlers commit values, either to every selected object through MultiselectManager or
 * by re-applying the material through MaterialSetterGUI. Material edits are wrapped in InitURState
 * and CheckAddUR calls on the surfaced object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LightSourceUIModule : ObjUIModule
{
    public InputField i_light_temp;
    public InputField i_light_intens;
    public InputField i_light_angle;

    public Slider s_lightTemp;
    public Slider s_lightIntens;
    public Slider s_lightAngle;

    public Image lightSourceColor;
    public Image lightHandleColor;

    public Toggle lightColorKelvins;
    public Toggle lightColorRGB;

    public GameObject angleGroup;

    public CanvasGroup myCg;
    private ChangeMatContainer cmc;
    private ColorSet colorSet;

    private LightSettings lightSourceControl;

    private Action<Color> onChangeColor;

    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        // The module closes when the object has no light data, when multiselected groups exist, or
        // when the light type is None. In that case base.SetObject is not reached, so
        // lightSourceControl keeps whatever it held before.
        if (_pobj.LightSettingsData == null || MultiselectManager.hasMultiSelectedGroups || _pobj.LightSettingsData.Type == LightSourceType.None)
        {
            CloseModule();
            return;
        }

        base.SetObject(_pobj, _myParent, enable);
        lightSourceControl = _pobj.LightSettingsData;

        // Only the toggle that matches the stored color type is switched on here.
        if (lightSourceControl.ColorType == LightColorType.Kelvins)
        {
            lightColorKelvins.isOn = true;
        }
        else
        {
            lightColorRGB.isOn = true;
        }

        // Angle controls apply only to Disc and Rect lights.
        angleGroup.SetActive(lightSourceControl.Type == LightSourceType.Disc || lightSourceControl.Type == LightSourceType.Rect);
        LayoutElement component = base.gameObject.GetComponent<LayoutElement>();

        if (component != null)
        {
            // The taller height, 248 instead of 183, makes room for the angle row that is shown
            // for the same two light types.
            component.preferredHeight = ((lightSourceControl.Type == LightSourceType.Disc || lightSourceControl.Type == LightSourceType.Rect) ? 248 : 183);
        }

        // Text fields show values with no decimals ("f0"), so an intensity of 812.6 is displayed
        // as "813".
        s_lightTemp.SetValue(lightSourceControl.Temperature);
        i_light_temp.SetText(lightSourceControl.Temperature.ToString("f0"), true);
        s_lightIntens.SetValue(lightSourceControl.Intensity);
        i_light_intens.SetText(lightSourceControl.Intensity.ToString("f0"), true);
        s_lightAngle.SetValue(lightSourceControl.Angle);
        i_light_angle.SetText(lightSourceControl.Angle.ToString("f0"), true);
        lightSourceColor.color = lightHandleColor.color = lightSourceControl.LightColor;
    }

    public void SetMaterial(ChangeMatContainer _cmc, POPObject _pobj, Action<Color> _onChangeColor)
    {
        pobj = _pobj;
        surfObj = pobj as SurfacedObject;
        cmc = _cmc;
        // Only the container's first color set is edited by this module.
        colorSet = cmc.colorsPropNames[0];
        // Material mode has no opening angle, so its controls are hidden.
        angleGroup.SetActive(false);
        base.gameObject.SetActive(true);
        onChangeColor = _onChangeColor;
        SetMaterialStartData();
    }

    private void SetMaterialStartData()
    {
        s_lightTemp.SetValue(colorSet.Temperature);
        i_light_temp.SetText(colorSet.Temperature.ToString("f0"), true);

        // Intensity is read from the surfaced object using the fixed 710f argument and the
        // container's config id. It is not read from the color set.
        float optionLightCoef = surfObj.GetOptionLightCoef(710f, cmc.mmConfig.id);
        s_lightIntens.SetValue(optionLightCoef);
        i_light_intens.SetText(optionLightCoef.ToString("f0"), true);
        lightSourceColor.color = lightHandleColor.color = colorSet.color;
    }

    /// <summary>
    /// Does nothing in material mode. Switching to Kelvins restores the slider and handle from the
    /// stored temperature and color. Switching to RGB only changes the stored type.
    /// </summary>
    public void OnChangeLightColorType()
    {
        if (lightSourceControl == null)
        {
            return;
        }

        if (lightColorKelvins.isOn)
        {
            if (lightSourceControl != null)
            {
                s_lightTemp.SetValue(lightSourceControl.Temperature);
                lightHandleColor.color = lightSourceControl.LightColor;
            }

            lightSourceControl.ColorType = LightColorType.Kelvins;
        }
        else
        {
            lightSourceControl.ColorType = LightColorType.RGB;
        }
    }

    /// <summary>
    /// Live drag handler. In light mode it updates only the current light and its preview. In
    /// material mode it updates the color set and forwards the resulting color to onChangeColor.
    /// Other selected lights are updated only by OnEndLightTempSlider.
    /// </summary>
    public void OnLightTempSlider(int _val)
    {
        if (lightSourceControl != null)
        {
            lightSourceControl.Temperature = _val;
            lightSourceColor.color = lightSourceControl.LightColor;
        }
        else if (cmc != null)
        {
            colorSet.Temperature = _val;
            lightSourceColor.color = colorSet.color;

            onChangeColor?.Invoke(colorSet.color);
        }
    }

    public void OnEndLightTempSlider()
    {
        if (cmc != null)
        {
            MaterialSetterGUI.handler.UpdateMats();
        }
        else
        {
            MultiselectManager.ApplyToSelectedPOPObjects(delegate (POPObject go)
            {
                if (go.LightSettingsData != null)
                {
                    // The slider value is truncated to int, so 3499.9 becomes 3499.
                    go.LightSettingsData.Temperature = (int)s_lightTemp.value;
                }
            }, "Change temperature of lights");
        }
    }

    public void OnLightColorChange(Image _im)
    {
        // The first callback previews each picked color on the image and, in material mode,
        // forwards it. The second callback commits the change, reading back the image color that
        // the first callback set last.
        POPColorChooser.CreateColorChooser(_im.color, delegate (Color _c)
        {
            _im.color = _c;

            if (cmc != null)
            {
                onChangeColor?.Invoke(_c);
            }
        }, delegate
        {
            if (cmc != null)
            {
                MaterialSetterGUI.handler.UpdateMats();
            }
            else
            {
                MultiselectManager.ApplyToSelectedPOPObjects(delegate (POPObject go)
                {
                    if (go.LightSettingsData != null)
                    {
                        go.LightSettingsData.LightColor = _im.color;
                    }
                }, "Change color of lights");
            }
        }, false);
    }

    public void OnLightSourceKelvinStringChange(string _val)
    {
        // The text is limited to the range from the slider minimum to 15000 before parsing. Text
        // that cannot be parsed is ignored. The parsed value is then snapped with
        // GetNearTemperature before being shown and stored.
        _val = HiddenControlPanel.LimitFloatString(_val, s_lightTemp.minValue, 15000f);
        if (!float.TryParse(_val, out var result))
        {
            return;
        }

        result = ColorHelper.GetNearTemperature(result);
        i_light_temp.SetText(result.ToString("f0"), true);
        s_lightTemp.SetValue(result);

        if (lightSourceControl != null)
        {
            MultiselectManager.ApplyToSelectedPOPObjects(delegate (POPObject go)
            {
                if (go.LightSettingsData != null)
                {
                    go.LightSettingsData.Temperature = (int)result;
                }
            }, "Change temperature of lights");
            lightHandleColor.color = lightSourceControl.LightColor;
            lightSourceColor.color = lightSourceControl.LightColor;
        }
        else if (cmc != null)
        {
            // When no slider or color change is in progress, the edit is bracketed here by
            // InitURState and CheckAddUR. During a slider drag those calls come from OnStartSlider
            // and OnEndSlider instead.
            if (!FloatInputUIHelper.SliderOrColorChangeInProcess)
            {
                surfObj.InitURState();
            }

            colorSet.Temperature = (int)result;
            lightHandleColor.color = colorSet.color;
            lightSourceColor.color = colorSet.color;
            // The new color is written into the container under the color set's property name
            // before the material is re-applied to setupedLot.
            cmc.mod.AddColor(colorSet.propertyName, colorSet.color);
            MaterialSetterGUI.handler.ApplyMatToGO(cmc.setupedLot, cmc);

            if (!FloatInputUIHelper.SliderOrColorChangeInProcess)
            {
                surfObj.CheckAddUR();
            }
        }
    }

    /// <summary>
    /// Slider handler. It snaps the value, mirrors it into the text field, converts the temperature
    /// to RGB for both previews and onChangeColor, and writes no light data.
    /// </summary>
    public void OnLightSourceKelvinChange(float _v)
    {
        int temperature = ColorHelper.GetNearTemperature(_v);
        s_lightTemp.SetValue(temperature);
        i_light_temp.SetText(temperature.ToString("f0"), true);
        Color color = ColorHelper.RGBFromTemp(temperature);
        lightHandleColor.color = color;
        lightSourceColor.color = color;
        onChangeColor?.Invoke(color);
    }

    public void OnLightSourceIntensStringChange(string _val)
    {
        if (!float.TryParse(_val, out var result))
        {
            return;
        }

        // The upper bound is fixed at 100000. For example, 250000 is clamped to 100000, and
        // anything below the slider minimum is raised to that minimum.
        result = Mathf.Clamp(result, s_lightIntens.minValue, 100000f);
        s_lightIntens.SetValue(result);
        i_light_intens.SetText(result.ToString("f0"), true);
        if (lightSourceControl != null)
        {
            MultiselectManager.ApplyToSelectedPOPObjects(delegate (POPObject go)
            {
                if (go.LightSettingsData != null)
                {
                    go.LightSettingsData.Intensity = result;
                }
            }, "Change intensity of lights");
        }
        else if (cmc != null)
        {
            surfObj.InitURState();
            // Uses the slider's value, which is the clamped result after SetValue.
            surfObj.SetOptionLightCoef(s_lightIntens.value, cmc.mmConfig.id);
            MaterialSetterGUI.handler.ApplyMatToGO(cmc.setupedLot, cmc);
            surfObj.CheckAddUR();
        }
    }

    /// <summary>
    /// Only mirrors the slider into the text field. The value is committed in
    /// OnLightSourceIntensStringChange or OnEndLightIntensSlider.
    /// </summary>
    public void OnLightSourceIntensChange(float _v)
    {
        i_light_intens.SetText(_v.ToString("f0"), true);
    }

    /// <summary>
    /// Starts the material-mode state capture that OnEndSlider completes. Neither call does
    /// anything in light mode.
    /// </summary>
    public void OnStartSlider()
    {
        if (cmc != null)
        {
            surfObj.InitURState();
        }
    }

    public void OnEndSlider()
    {
        if (cmc != null)
        {
            surfObj.CheckAddUR();
        }
    }

    public void OnEndLightIntensSlider()
    {
        if (lightSourceControl != null)
        {
            MultiselectManager.ApplyToSelectedPOPObjects(delegate (POPObject go)
            {
                if (go.LightSettingsData != null)
                {
                    // The intensity is truncated to int, so 812.7 becomes 812. The light's preview
                    // color is refreshed afterwards.
                    go.LightSettingsData.Intensity = (int)s_lightIntens.value;
                    go.LightSettingsData.ApplyPreviewColor();
                }
            }, "Change temperature of lights");
        }
        else if (cmc != null)
        {
            // In material mode the intensity is stored per config id on the surfaced object, and
            // the material is then re-applied.
            surfObj.SetOptionLightCoef(s_lightIntens.value, cmc.mmConfig.id);
            MaterialSetterGUI.handler.ApplyMatToGO(cmc.setupedLot, cmc);
        }
    }

    public void OnLightSourceAngleStringChange(string _val)
    {
        if (!float.TryParse(_val, out var result))
        {
            return;
        }

        // The typed angle is clamped to the slider's own bounds. It is then committed to every
        // selected light as the truncated slider value.
        result = Mathf.Clamp(result, s_lightAngle.minValue, s_lightAngle.maxValue);
        s_lightAngle.SetValue(result);
        i_light_angle.SetText(result.ToString("f0"), true);
        MultiselectManager.ApplyToSelectedPOPObjects(delegate (POPObject go)
        {
            if (go.LightSettingsData != null)
            {
                go.LightSettingsData.Angle = (int)s_lightAngle.value;
            }
        }, "Change open angle of lights");
    }

    public void OnLightSourceAngleChange(float _v)
    {
        // Only mirrors the slider into the text field. The value is committed in
        // OnEndLightAngleSlider.
        i_light_angle.SetText(_v.ToString("f0"), true);
    }

    public void OnEndLightAngleSlider()
    {
        MultiselectManager.ApplyToSelectedPOPObjects(delegate (POPObject go)
        {
            if (go.LightSettingsData != null)
            {
                go.LightSettingsData.Angle = (int)s_lightAngle.value;
            }
        }, "Change open angle of lights");
    }

    public void StartToDefaultMats()
    {
        // Resets the materials of each selected object to their defaults, passing URGui.in3D to
        // the reset.
        MultiselectManager.ApplyToSelectedPOPObjects(async delegate (POPObject pobj)
        {
            await pobj.ResetToDefault(URGui.in3D, ResetObjectType.Materials);
        }, "");
    }
}
