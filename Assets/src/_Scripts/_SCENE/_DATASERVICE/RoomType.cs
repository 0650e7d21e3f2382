/// <summary>
/// Kind of a room; stored in projects as a number ("roomType").
/// </summary>
public enum RoomType
{
}
