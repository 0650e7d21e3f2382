using System.Collections.Generic;

/// <summary>
/// The finish of a room (options, surfaces, plinths) with the masks of its walls and points,
/// to give it back to the room that is built again on the same walls.
/// </summary>
public class SimpleRoom
{
    public int id;
    public string roomSMask;
    public string roomPointsMask;
    public string options;
    public List<FSSurface> colors;
    public Lot plinthLot;
    public Lot plinthCeilLot;

    /// <summary>
    /// Everything is read at construction, so later edits of the room do not change what undo gives
    /// back.
    /// </summary>
    public SimpleRoom(Room room)
    {
        id = room.id;
        roomSMask = room.roomSMask;
        roomPointsMask = room.roomPointsMask;
        options = room.GetOptions();
        colors = room.GetColors();
        plinthLot = room.plinthLot;
        plinthCeilLot = room.plinthCeilLot;
    }

    /// <summary>The room of the floor on the same walls (or the same points), or null.</summary>
    public Room FindOn(Floor floor)
    {
        if (floor == null || floor.rooms == null)
            return null;
        // The wall mask is tried first; the points mask is used only when the wall mask finds no
        // room. An empty mask never matches.
        Room room = string.IsNullOrEmpty(roomSMask) ? null : floor.GetRoomBySMask(roomSMask);
        if (room != null)
            return room;
        for (int i = 0; i < floor.rooms.Count; i++)
            if (!string.IsNullOrEmpty(roomPointsMask) && floor.rooms[i].roomPointsMask == roomPointsMask)
                return floor.rooms[i];
        return null;
    }
}
