/// <summary>
/// Metric or imperial units, over the same number as MetricType.
/// </summary>
public enum EnumMetricSystem
{
    Metric = MetricType.Meters,
    Imperial = MetricType.Foot
}
