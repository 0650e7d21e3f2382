using System.Collections.Generic;

/// <summary>
/// A node of the catalogue tree (a library or a category) as the catalogue lists show it.
/// </summary>
public interface IBaseCatalogStructure
{
    /// <summary>
    /// Compared by string equality when reopening the last opened node.
    /// </summary>
    string s_id { get; }
    string Caption { get; }
    string IconURL { get; }
    List<Category> categories { get; set; }
}
