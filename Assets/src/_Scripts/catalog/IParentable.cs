/// <summary>
/// Something categories can be added to (a library or a category).
/// </summary>
public interface IParentable
{
    /// <summary>
    /// By default the structure change is reported and idx is -1.
    /// </summary>
    void AddCategory(Category cat, bool callOnStructureChange = true, int idx = -1);
}
