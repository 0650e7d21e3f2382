/// <summary>
/// A door as it was when a command was made: its wall and its saved state, to build it again.
/// </summary>
public class SimpleDoorInfo
{
    public int id;
    public int wallId;
    public FSDoor state;

    public SimpleDoorInfo(UFDoor door)
    {
        id = door.id;
        // A door with no wall keeps wall id 0.
        wallId = door.myWall != null ? door.myWall.id : 0;
        state = door.SerializeToFS();
    }
}
