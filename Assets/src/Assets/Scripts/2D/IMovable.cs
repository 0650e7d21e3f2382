/// <summary>
/// Marks objects that can be moved along their wall.
/// </summary>
public interface IMovable
{
}
