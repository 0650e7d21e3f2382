/*
 * Two adapters expose one BaseLightSettings surface over different stores. MatLightSettings serves
 * a light-emitting material: colour and temperature live in the first ColorSet of its
 * ChangeMatContainer, while intensity, colour type and on/off state are kept on the
 * SurfacedObject, keyed by the container's mesh config id. ObjLightSettings forwards every
 * property to a LightSettings instance.
 */
using System;

using UnityEngine;

public class MatLightSettings : BaseLightSettings
{
    private readonly ColorSet colorSet;
    private readonly ChangeMatContainer changeMatContainer;
    private readonly SurfacedObject surfacedObject;

    /// <summary>
    /// Both arguments must be non-null, and the container's first colorsPropNames entry must also
    /// be non-null, or the constructor throws ArgumentNullException.
    /// </summary>
    public MatLightSettings(ChangeMatContainer _cmc, SurfacedObject _surfacedObject)
    {
        changeMatContainer = _cmc;
        surfacedObject = _surfacedObject;

        if (surfacedObject == null)
        {
            throw new ArgumentNullException("surfacedObject", "Can't be null.");
        }

        if (changeMatContainer == null)
        {
            throw new ArgumentNullException("changeMatContainer", "Can't be null.");
        }

        // Only the first ColorSet is used, and it is read once here, so later changes to what sits
        // at index 0 are not seen by this adapter.
        colorSet = changeMatContainer.colorsPropNames[0];

        if (colorSet == null)
        {
            throw new ArgumentNullException("colorSet", "Can't be null.");
        }
    }

    public override Color color
    {
        get { return colorSet.color; }
        // The colour is written to the ColorSet and then recorded in the container's mod under the
        // set's property name. mod is dereferenced without a check, so it must already exist when
        // this setter runs.
        set
        {
            colorSet.color = value;
            changeMatContainer.mod.AddColor(colorSet.propertyName, colorSet.color);
        }
    }

    public override int Temperature
    {
        get { return colorSet.Temperature; }
        // Temperature only updates the ColorSet; unlike color, it makes no call on
        // changeMatContainer.mod.
        set { colorSet.Temperature = value; }
    }

    /// <summary>
    /// Intensity, colour type and on/off state are read and written on the SurfacedObject by mesh
    /// config id. Two adapters whose containers share an id therefore share these three values.
    /// Each getter passes a fixed first argument along with the id.
    /// </summary>
    public override float Intensity
    {
        get
        {
            return surfacedObject.GetOptionLightCoef(
                710f,
                changeMatContainer.mmConfig.id);
        }
        set
        {
            surfacedObject.SetOptionLightCoef(
                value,
                changeMatContainer.mmConfig.id);
        }
    }

    public override LightColorType ColorType
    {
        get
        {
            return surfacedObject.GetOptionLightColorType(
                LightColorType.Kelvins,
                changeMatContainer.mmConfig.id);
        }
        set
        {
            surfacedObject.SetOptionLightColorType(
                value,
                changeMatContainer.mmConfig.id);
        }
    }

    public override bool SwitchedOn
    {
        get
        {
            return surfacedObject.GetOptionEnableLight(
                true,
                changeMatContainer.mmConfig.id);
        }
        set
        {
            surfacedObject.SetOptionEnableLight(
                value,
                changeMatContainer.mmConfig.id);
        }
    }

    /// <summary>
    /// Angle and Type are plain auto-properties held only in this adapter instance; they reach
    /// neither the container nor the surface object.
    /// </summary>
    public override float Angle { get; set; }
    public override LightSourceType Type { get; set; }
}

/// <summary>
/// A pure pass-through with no state of its own, so reads always reflect the wrapped LightSettings.
/// </summary>
public class ObjLightSettings : BaseLightSettings
{
    private readonly LightSettings lightSettings;

    public ObjLightSettings(LightSettings _lightSettings)
    {
        lightSettings = _lightSettings;

        if (lightSettings == null)
        {
            throw new ArgumentNullException("lightSettings", "Can't be null.");
        }
    }

    public override Color color
    {
        get { return lightSettings.LightColor; }
        set { lightSettings.LightColor = value; }
    }

    public override float Intensity
    {
        get { return lightSettings.Intensity; }
        set { lightSettings.Intensity = value; }
    }

    public override int Temperature
    {
        get { return lightSettings.Temperature; }
        set { lightSettings.Temperature = value; }
    }

    public override LightColorType ColorType
    {
        get { return lightSettings.ColorType; }
        set { lightSettings.ColorType = value; }
    }

    public override LightSourceType Type
    {
        get { return lightSettings.Type; }
        set { lightSettings.Type = value; }
    }

    public override float Angle
    {
        get { return lightSettings.Angle; }
        set { lightSettings.Angle = value; }
    }

    /// <summary>
    /// SwitchedOn maps onto the wrapped settings' LightEnabledByPobjOption flag.
    /// </summary>
    public override bool SwitchedOn
    {
        get { return lightSettings.LightEnabledByPobjOption; }
        set { lightSettings.LightEnabledByPobjOption = value; }
    }
}
