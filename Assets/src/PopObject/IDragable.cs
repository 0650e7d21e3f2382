/// <summary>
/// Marks objects that can be dragged on the plan.
/// </summary>
public interface IDragable
{
}
