/// <summary>
/// Which borders of a drawn table are drawn.
/// </summary>
public enum BorderType
{
    All,
    /// <summary>
    /// Plain is what Visible = true stores; Invisible is what false stores.
    /// </summary>
    Plain,
    Invisible
}
