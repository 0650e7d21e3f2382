/// <summary>
/// A window as it was when a command was made: its wall and its saved state, to build it again.
/// </summary>
public class SimpleWindowInfo
{
    public int id;
    public int wallId;
    public FSWindow state;

    public SimpleWindowInfo(UFWindow window)
    {
        id = window.id;
        // A window with no wall keeps wall id 0.
        wallId = window.myWall != null ? window.myWall.id : 0;
        state = window.SerializeToFS();
    }
}
