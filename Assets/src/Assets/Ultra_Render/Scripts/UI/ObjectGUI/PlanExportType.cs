/// <summary>
/// File format of an exported plan; the same number as WallsPlanUI.exportType (1 is PNG).
/// </summary>
public enum PlanExportType
{
    /// <summary>
    /// Values match the export type dropdown indices: JPG, PNG, then SVG.
    /// </summary>
    JPG = 0,
    PNG = 1,
    SVG = 2
}
