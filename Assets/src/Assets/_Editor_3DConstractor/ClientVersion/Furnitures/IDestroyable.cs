/// <summary>
/// Marks objects that can be destroyed by the user.
/// </summary>
public interface IDestroyable
{
}
