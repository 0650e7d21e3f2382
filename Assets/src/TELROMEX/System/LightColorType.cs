/// <summary>
/// How the colour of a light is set; stored in the option "i_lightcolortype".
/// The light panel passes its dropdown index + 1 (0 temperature, 1 colour); Kelvins is the older name of Temperature.
/// </summary>
public enum LightColorType
{
    Temperature = 1,
    /// <summary>
    /// Same value as Temperature, so a stored 1 reads back under either name.
    /// </summary>
    Kelvins = Temperature,
    RGB = 2
}
