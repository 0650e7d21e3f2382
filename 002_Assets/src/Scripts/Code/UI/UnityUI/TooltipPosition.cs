/// <summary>
/// Side of an element a tooltip shows on.
/// </summary>
public enum TooltipPosition
{
    Bottom
}
