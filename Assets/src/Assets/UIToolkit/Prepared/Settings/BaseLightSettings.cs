/*
 * Abstract contract for a light's editable settings (colour, temperature, intensity, colour mode,
 * on/off, source type, angle), with storage left to subclasses.
 */
using Color = UnityEngine.Color;

public abstract class BaseLightSettings
{
    public abstract Color color { get; set; }

    public abstract int Temperature { get; set; }

    public abstract float Intensity { get; set; }

    public abstract LightColorType ColorType { get; set; }

    public abstract bool SwitchedOn { get; set; }

    public abstract LightSourceType Type { get; set; }

    public abstract float Angle { get; set; }
}
