/// <summary>
/// Output resolution of a render.
/// </summary>
public enum ResolutionType
{
    /// <summary>
    /// Members take implicit values 0 to 5 in declaration order, so reordering them changes each
    /// member's integer value.
    /// </summary>
    VGA,
    HD,
    FULLHD,
    UHD,
    UHDTV,
    Custom
}
