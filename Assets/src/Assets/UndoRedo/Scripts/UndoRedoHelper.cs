using System.Collections.Generic;

/// <summary>
/// Snapshots of a floor's walls, doors, windows and rooms for the wall commands, and the steps that bring
/// a floor back to them after an undo or redo.
/// </summary>
public static class UndoRedoHelper
{
    /// <summary>Recalculates the geometry of every wall of the floor from its points.</summary>
    public static void RecalculateAllWalls(Floor floor)
    {
        // Without a floor or its point list there is nothing to recalculate, and the call does
        // nothing.
        if (floor == null || floor.points == null)
            return;
        // The loop walks a copy taken before any point is recalculated, so changes to floor.points
        // during RecalculateAllWalls do not shift the iteration.
        List<SimplePoint> points = new List<SimplePoint>(floor.points);
        // Null entries in the point list are skipped.
        for (int i = 0; i < points.Count; i++)
            if (points[i] != null)
                points[i].RecalculateAllWalls();
    }

    /// <summary>
    /// Snapshots every wall in floor.walls order. Returns an empty list, never null, when the floor
    /// or its wall list is missing.
    /// </summary>
    public static List<SimpleWallInfo> CreateAllWalls(Floor floor)
    {
        List<SimpleWallInfo> list = new List<SimpleWallInfo>();
        if (floor == null || floor.walls == null)
            return list;
        for (int i = 0; i < floor.walls.Count; i++)
            list.Add(new SimpleWallInfo(floor.walls[i]));
        return list;
    }

    /// <summary>
    /// Snapshots each door that GetDoors returns; a null floor gives an empty list.
    /// </summary>
    public static List<SimpleDoorInfo> CreateAllDoors(Floor floor)
    {
        List<SimpleDoorInfo> list = new List<SimpleDoorInfo>();
        if (floor == null)
            return list;
        foreach (UFDoor door in floor.GetDoors())
            list.Add(new SimpleDoorInfo(door));
        return list;
    }

    /// <summary>
    /// Snapshots each window that GetWindows returns; a null floor gives an empty list.
    /// </summary>
    public static List<SimpleWindowInfo> CreateAllWindows(Floor floor)
    {
        List<SimpleWindowInfo> list = new List<SimpleWindowInfo>();
        if (floor == null)
            return list;
        foreach (UFWindow window in floor.GetWindows())
            list.Add(new SimpleWindowInfo(window));
        return list;
    }

    /// <summary>
    /// Snapshots the rooms in floor.rooms order. Returns an empty list when the floor or its room
    /// list is missing.
    /// </summary>
    public static List<SimpleRoom> CreateRooms(Floor floor)
    {
        List<SimpleRoom> list = new List<SimpleRoom>();
        if (floor == null || floor.rooms == null)
            return list;
        for (int i = 0; i < floor.rooms.Count; i++)
            list.Add(new SimpleRoom(floor.rooms[i]));
        return list;
    }

    /// <summary>
    /// Rebuilds one wall from its snapshot on the given floor and returns it, or null when either
    /// argument is null.
    /// </summary>
    public static UFWallsPlan CreateWallFromSimple(SimpleWallInfo info, Floor floor)
    {
        if (info == null || floor == null)
            return null;
        // The snapshot itself is changed: its floorId is overwritten with this floor's id before
        // the wall is built, so the wall belongs to the floor passed in.
        info.floorId = floor.id;
        return info.CreateThisWall();
    }

    /// <summary>
    /// Builds again the doors and windows of the snapshot that are gone from the floor (removed because
    /// they no longer fitted their wall), on their walls.
    /// </summary>
    public static void CreateCollidedWD(List<SimpleDoorInfo> doors, List<SimpleWindowInfo> windows, Floor floor)
    {
        if (floor == null)
            return;
        if (doors != null)
            foreach (SimpleDoorInfo d in doors)
            {
                // A door already on the floor is left as it is, so running this twice builds no
                // duplicates.
                if (floor.GetDoor(d.id) != null)
                    continue;
                UFWallsPlan wall = floor.GetWall(d.wallId);
                // When the snapshot's wall is not on the floor, the door is skipped without error.
                if (wall == null)
                    continue;
                // The door keeps its snapshot id, so later lookups by id (GetDoor,
                // DeleteCollidedWD) find it.
                UFDoor door = HoleManager.CreateDoor(d.id, wall, d.state);
                if (door != null)
                    door.UpdateFromFS(d.state);
            }
        if (windows != null)
            foreach (SimpleWindowInfo w in windows)
            {
                // Same rules as for doors: ids already present are kept, and windows whose wall is
                // gone are skipped.
                if (floor.GetWindow(w.id) != null)
                    continue;
                UFWallsPlan wall = floor.GetWall(w.wallId);
                if (wall == null)
                    continue;
                UFWindow window = HoleManager.CreateWindow(w.id, wall, w.state);
                if (window != null)
                    window.UpdateFromFS(w.state);
            }
    }

    /// <summary>
    /// Removes the doors and windows of the floor that the snapshot does not hold: the ones the action
    /// had removed because they no longer fitted, and that an undo had built again.
    /// </summary>
    public static void DeleteCollidedWD(List<SimpleDoorInfo> doors, List<SimpleWindowInfo> windows, Floor floor)
    {
        if (floor == null)
            return;
        // Ids the snapshot holds; every door or window of the floor outside this set is destroyed.
        // A null or empty snapshot list destroys all doors, or all windows, of the floor.
        HashSet<int> keep = new HashSet<int>();
        if (doors != null)
            foreach (SimpleDoorInfo d in doors) keep.Add(d.id);
        foreach (UFDoor door in floor.GetDoors())
            if (!keep.Contains(door.id))
                door.DestroyThis();
        // The set is reused for windows. Clearing it keeps a door id from sparing a window with
        // the same number.
        keep.Clear();
        if (windows != null)
            foreach (SimpleWindowInfo w in windows) keep.Add(w.id);
        foreach (UFWindow window in floor.GetWindows())
            if (!keep.Contains(window.id))
                window.DestroyThis();
    }

    /// <summary>Gives the rooms of the floor the finish of the snapshot rooms on the same walls.</summary>
    public static void RestoreRoomMaterials(Floor floor, List<SimpleRoom> rooms)
    {
        if (floor == null || rooms == null)
            return;
        foreach (SimpleRoom sr in rooms)
        {
            // Snapshot rooms with no match on the floor are skipped.
            Room room = sr.FindOn(floor);
            if (room == null)
                continue;
            room.SetupOptions(sr.options);
            room.plinthLot = sr.plinthLot;
            room.plinthCeilLot = sr.plinthCeilLot;
            // Colors are applied in a coroutine, so they may land after this method returns. A
            // snapshot without colors leaves the room's current colors.
            if (sr.colors != null)
                CommonHelper.RunCoroutine(room.SetupColors(sr.colors, true));
        }
    }
}
