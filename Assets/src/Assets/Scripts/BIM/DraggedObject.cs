/// <summary>
/// Identifies a dragged item by id and kind; the point and wall constructors copy that object's id
/// and set the matching kind.
/// </summary>
public class DraggedObject
{
    public long id;
    public DraggedObjectType type;

    public DraggedObject(long _id, DraggedObjectType _type)
    {
        id = _id;
        type = _type;
    }

    public DraggedObject(SimplePoint _point)
    {
        id = _point.id;
        type = DraggedObjectType.UFPoint;
    }

    public DraggedObject(UFWallsPlan _wall)
    {
        id = _wall.id;
        type = DraggedObjectType.UFWall;
    }
}
