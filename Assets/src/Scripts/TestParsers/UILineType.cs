/// <summary>
/// Dash pattern of a drawn line; stored in projects as a number ("lineType", 0 by default). Normal is the solid line.
/// </summary>
public enum UILineType
{
    Solid = 0,
    Normal = Solid,
    Dashed = 1,
    Dotted = 2
}
