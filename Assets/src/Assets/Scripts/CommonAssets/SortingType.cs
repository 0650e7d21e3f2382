/// <summary>
/// Order of lots asked from the catalogue.
/// </summary>
public enum SortingType
{
    /// <summary>
    /// Member order fixes the int values. Inserting a member shifts every one that follows.
    /// </summary>
    None,
    Unsorting,
    NameAsc,
    NameDesc,
    SizeAsc,
    SizeDesc,
    WidthAsc,
    WidthDesc,
    HeightAsc,
    HeightDesc,
    DepthAsc,
    DepthDesc,
    DateCreateAsc,
    DateCreateDesc
}
