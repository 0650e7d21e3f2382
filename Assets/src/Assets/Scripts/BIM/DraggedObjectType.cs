/// <summary>
/// What is being dragged on the plan.
/// </summary>
public enum DraggedObjectType
{
    /// <summary>
    /// Used as the drag kind for plan dragging.
    /// </summary>
    UFPoint,
    UFWall
}
