/// <summary>
/// Product the application runs as; parsed by name from the start data ("AppType").
/// </summary>
public enum AppType
{
    /// <summary>
    /// Renaming a member changes which start data value selects it.
    /// </summary>
    telromex,
    pelmerel
}
