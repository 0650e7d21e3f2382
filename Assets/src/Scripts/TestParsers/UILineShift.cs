/// <summary>
/// Where a drawn line lies against its points.
/// </summary>
public enum UILineShift
{
    Middle,
    InLine
}
