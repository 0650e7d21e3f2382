/*
 * Shows a room's area, its floor height and its type selector in the 2D view only. SetObject
 * refuses 3D mode, non-rooms and multi-selected groups, then rebuilds the type dropdown from
 * UGlobalParameters.roomTypes, using colours from the last applied scheme. Choosing a type by
 * index or through roomTypeSelector ends in SetTypeWithColor, which updates the room inside one
 * undo step. It then broadcasts messages so that sibling modules under myParent, such as
 * RoomObjUIModule, update their toggles.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;

public class RoomTypesUIModule : ObjUIModule
{
    /// <summary>
    /// Static, and separate from the static room held by RoomObjUIModule.
    /// </summary>
    private static Room myRoom;
    public TextMeshProUGUI t_square, ceilHeight;
    public RoomTypeSelector roomTypeSelector;
    public TMP_Dropdown roomTypeDD;
    public Image floorTypeImage;
    
    
    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        if(URGui.in3D || !(_pobj is Room) || MultiselectManager.hasMultiSelectedGroups)
        {
            CloseModule();
            return;
        }


        base.SetObject(_pobj, _myParent, enable);
        myRoom = pobj as Room;
        roomTypeDD.interactable = !UGlobalParameters.DisableTypeRoomSelector;
        UpdateStrings();
    }

    public override void CloseModule()
    {
        // The dropdown is hidden and cleared only when the panel was actually open.
        if (!gameObject.activeSelf)
            return;
        base.CloseModule();
        roomTypeDD.Hide();
        roomTypeDD.ClearOptions();
    }

    public void UpdateStrings()
    {
        Debug.Log($"RoomTypesUIModule UpdateStrings {myRoom.area}");
        // Update ceil heights
        ceilHeight.text = $"{pobj.myFloor.Height.ToString("f2")}m";
        // Update area value
        t_square.text = $"{myRoom.area.ToString("f2")}m²";

        floorTypeImage.color = PlanSettingsGUI.lastAppliedScheme.GetFloorColor(myRoom.sType);

        // Update text in options
        if (UGlobalParameters.roomTypes != null)
        {
            // The options are rebuilt on each call, and the selection moves to the entry whose id
            // matches typeId; with no match the dropdown value is left as it was.
            roomTypeDD.ClearOptions();
            roomTypeDD.options = new List<TMP_Dropdown.OptionData>();
            for (int i = 0; i < UGlobalParameters.roomTypes.Count; i++)
            {
                string text = UGlobalParameters.roomTypes[i].Caption;
                Color col = UGlobalParameters.roomTypes[i].color;
                // A scheme colour, when present for the caption, replaces the type's own colour.
                if (PlanSettingsGUI.lastAppliedScheme.ContainsColorCaption(text))
                {
                    col = PlanSettingsGUI.lastAppliedScheme.GetFloorColor(text);
                }
                TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData(text, col.CreateSpriteWithColor());
                roomTypeDD.options.Add(optionData);
                if (myRoom.typeId == UGlobalParameters.roomTypes[i].id)
                {
                    roomTypeDD.SetValue(i);
                }
            }
        }

        // Update type name
        roomTypeDD.captionText.text = LanguageManager.GetTranslateWord(myRoom.translateKeySType);
    }

    public void ShowFloorHeight()
    {
        FloorsManager.ShowFloorsMenu();
    }

	public void AddMyWallsSizes()
	{
		DevDebug.Log("Call create walls sizes");
        myRoom.GenerateDimensionLinesForWalls();
    }

    public void ShowTypesWindow(RectTransform _rt)
    {
        roomTypeSelector.CreateTypeButtons(_rt, myRoom);
        // The click handler is attached after the buttons are created.
        roomTypeSelector.onClick = SetTypeWithColor;
    }

    public void SetRoomType(int _n)
    {
        // The index selects a type whose id is passed as text; for example, index 2 with id 7
        // sends "7", which parses back to typeId 7.
        SetTypeWithColor(UGlobalParameters.roomTypes[_n].id.ToString());
    }

    private void SetTypeWithColor(string _name)
    {
        myRoom.InitURState();
        myRoom.sType = _name;
        
        int typeId = 0;
        // A name that does not parse as a number still becomes sType, but typeId keeps its
        // previous value.
        if (int.TryParse(_name, out typeId))
        {
            myRoom.typeId = typeId;
        }

        myRoom.showCeiling = !myRoom.sType.Equals("lawn");
        
        // A type with the DisableCeil option forces the ceiling off, overriding the "lawn" check
        // above.
        if (myRoom.typeId > 0 && UGlobalParameters.RoomTypeHasOption(myRoom.typeId, "DisableCeil"))
        {
            myRoom.showCeiling = false;
            myParent.BroadcastMessage("SetShowCeilToggle", true, SendMessageOptions.DontRequireReceiver);
        }
        
        // A room without an s_showTypeLabel option is sent SetShowRoomTypeToggle, which in
        // RoomObjUIModule sets and redraws the label; a room that has the option only has its
        // label redrawn.
        if(!myRoom.HasOption("s_showTypeLabel"))
        {
            myParent.BroadcastMessage("SetShowRoomTypeToggle", true, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            myRoom.UpdateTypeLabel();
        }

        // The 2D colour is applied before CheckAddUR, so it falls within the same undo step.
        myRoom.Apply2dColor();
        myRoom.CheckAddUR();
        floorTypeImage.color = PlanSettingsGUI.lastAppliedScheme.GetFloorColor(myRoom.sType);
    }
}
