/// <summary>
/// Drawing tool in use, as the int passed to DrawingManager.CurrentDrawingTypeChange (UITDrawingsPanel compares these numbers).
/// </summary>
public static class DrawingTypes
{
    /// <summary>
    /// Zero means no tool. Callers pass and compare these raw ints, so keep each value unchanged.
    /// </summary>
    public const int None = 0;
    public const int DimensionLine = 1;
    public const int PolygonalLine = 2;
    public const int Figure2D = 3;
    public const int NoteObject = 4;
    public const int Label = 5;
    public const int TableUI = 6;
    public const int Figure2DTexture = 7;
}
