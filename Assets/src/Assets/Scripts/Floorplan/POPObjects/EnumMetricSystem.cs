/// <summary>
/// The older two unit systems over the same numbers as MetricType: imperial (feet) or metric (metres).
/// </summary>
public enum EnumMetricSystem
{
    /// <summary>
    /// The values are taken from MetricType, so casts between the two enums keep their meaning.
    /// </summary>
    Imperial = MetricType.Foot,
    Metric = MetricType.Meters
}
