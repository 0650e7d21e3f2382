/// <summary>
/// Kind of a light source; stored in the option "i_type" and parsed by name from light configs.
/// </summary>
public enum LightSourceType
{
    None = 0,
    Model = 1,
    Bulbs = 2,
    Rect = 3,
    Disc = 4
}
