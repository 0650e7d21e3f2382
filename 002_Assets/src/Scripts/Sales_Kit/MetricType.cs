/// <summary>
/// Units of a project; stored in the flat as a number (option "metricSystem", 1 by default).
/// </summary>
public enum MetricType
{
    Meters = 0,
    Millimeters = 1,
    Foot = 2,
    Inch = 3,
    Centimeters = 4
}
