/// <summary>
/// Units of a project; stored in the flat as a number (option "metricSystem", 1 by default: metres,
/// as MetricSystemManager also answers when no project is open). 0 is the older imperial system, see EnumMetricSystem.
/// </summary>
public enum MetricType
{
    Foot = 0,
    Meters = 1,
    Millimeters = 2,
    Inch = 3,
    /// <summary>
    /// MetricSystemManager has no case for this value, so it is handled like metres.
    /// </summary>
    Centimeters = 4
}
