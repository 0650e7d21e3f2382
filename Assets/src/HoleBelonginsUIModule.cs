/*
 * Lets the user choose which of a hole's two adjacent rooms the hole belongs to, and recenter it.
 * The panel only opens for a single UFHole outside 3D mode when no groups are multiselected.
 * SetObject stores the hole, switches on the toggle matching its myRoom and captions both toggles
 * with room names. The other handlers act on that stored hole, so SetObject must have run first,
 * and each edit sits between hole.InitURState and hole.CheckAddUR.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HoleBelonginsUIModule : ObjUIModule
{
    public Toggle belongingToggle1;
    public Toggle belongingToggle2;

    private UFHole hole;

    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        // Any other object, 3D mode or a group multiselection closes the module, and hole keeps
        // whatever an earlier call stored.
        if (_pobj is not UFHole || URGui.in3D || MultiselectManager.hasMultiSelectedGroups)
        {
            CloseModule();
        }
        else
        {
            base.SetObject(_pobj, _myParent, enable);
            hole = pobj as UFHole;
            RecountBelongings(hole);
            UpdateHoleRoomsNames(hole);
        }
    }

    /// <summary>
    /// Only switches toggles on, never off, so if myRoom matches neither room both toggles keep
    /// their previous state.
    /// </summary>
    public void RecountBelongings(UFHole w)
    {
        if (w.myRoom == w.room1)
        {
            belongingToggle1.SetValue(true);
        }

        if (w.myRoom == w.room2)
        {
            belongingToggle2.SetValue(true);
        }
    }

    public void UpdateHoleRoomsNames(UFHole _h)
    {
        GUIElementSetter component = belongingToggle1.GetComponentInChildren<GUIElementSetter>(true);
        GUIElementSetter component2 = belongingToggle2.GetComponentInChildren<GUIElementSetter>(true);

        // Each caption shows the translated room type, or the "no_room" translation when that side
        // has no room.
        if (_h.room1 != null)
        {
            component.SetAllTextsWithName(new KeyValuePair<string, string>("roomcaption", LanguageManager.GetTranslateWord(_h.room1.translateKeySType)));
        }
        else
        {
            component.SetAllTextsWithName(new KeyValuePair<string, string>("roomcaption", LanguageManager.GetTranslateWord("no_room")));
        }

        if (_h.room2 != null)
        {
            component2.SetAllTextsWithName(new KeyValuePair<string, string>("roomcaption", LanguageManager.GetTranslateWord(_h.room2.translateKeySType)));
        }
        else
        {
            component2.SetAllTextsWithName(new KeyValuePair<string, string>("roomcaption", LanguageManager.GetTranslateWord("no_room")));
        }
    }

    public void ToCenter()
    {
        hole.InitURState();
        hole.ToCenter();
        hole.CheckAddUR();
    }

    public void SetRoom1(bool _val)
    {
        // A false value, from the toggle switching off, does nothing, so only the newly chosen
        // room is applied.
        if (!_val)
        {
            return;
        }

        hole.InitURState();

        // Windows also recompute their direction after the room change, while doors only update
        // the two fields. A hole that is neither gets just the InitURState/CheckAddUR pair.
        if (hole is UFWindow)
        {
            UFWindow uFWindow = hole as UFWindow;
            uFWindow.myRoom = uFWindow.room1;
            uFWindow.belongingRoom = BelongingRoom.Room1;
            uFWindow.CountDirection();
        }

        if (hole is UFDoor)
        {
            UFDoor uFDoor = hole as UFDoor;
            uFDoor.myRoom = uFDoor.room1;
            uFDoor.belongingRoom = BelongingRoom.Room1;
        }

        hole.CheckAddUR();
    }

    public void SetRoom2(bool _val)
    {
        if (!_val)
        {
            return;
        }

        // Mirrors SetRoom1, but points the hole at room2 instead.
        hole.InitURState();

        if (hole is UFWindow)
        {
            UFWindow uFWindow = hole as UFWindow;
            uFWindow.myRoom = uFWindow.room2;
            uFWindow.belongingRoom = BelongingRoom.Room2;
            uFWindow.CountDirection();
        }

        if (hole is UFDoor)
        {
            UFDoor uFDoor = hole as UFDoor;
            uFDoor.myRoom = uFDoor.room2;
            uFDoor.belongingRoom = BelongingRoom.Room2;
        }

        hole.CheckAddUR();
    }
}
