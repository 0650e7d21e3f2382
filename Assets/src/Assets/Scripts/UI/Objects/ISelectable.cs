/// <summary>
/// Marks plan objects that can be selected on their own.
/// </summary>
public interface ISelectable
{
}
