/// <summary>
/// Older names of the units of MetricType, as the VR utilities compare MetricSystemManager.MetricSystem with them.
/// </summary>
public static class MetricSystemType
{
    public const MetricType FT = MetricType.Foot;
}
