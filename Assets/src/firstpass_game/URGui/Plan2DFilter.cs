/// <summary>
/// Global display switches for the 2D plan. All start on and are read and written directly as
/// static fields.
/// </summary>
public static class Plan2DFilter
{
    public static bool showFurniture = true;
    public static bool showSize = true;
    public static bool showWindows = true;
    public static bool showLabels = true;
    public static bool showDoors = true;
    public static bool showSubstrate = true;
}
