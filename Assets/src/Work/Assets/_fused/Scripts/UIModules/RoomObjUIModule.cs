/*
 * Room settings panel that covers ceiling, floor and lower-ceiling visibility, closing the room,
 * the type label, floor and ceiling plinths, auto lights, replaceable-material strings, saving the
 * room as a design and copying settings to the floor's other rooms. Each single-room edit is
 * wrapped in InitURState and CheckAddUR so it becomes one undo step, and most also set
 * needRebuild3D. Edits to several rooms collect each room's GetUR into one URList. The
 * language-change handler is subscribed in OnEnable and removed in CloseModule. A replacements
 * catalog opened for plinths returns a close action, which is invoked when the panel is disabled
 * or the room changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// RoomObjUIModule.
/// </summary>
public class RoomObjUIModule : ObjUIModule
{
    /// <summary>
    /// Static, so every instance of this module shares the room; CloseModule sets it to null.
    /// </summary>
    private static Room myRoom;

    public Toggle t_showCeil, t_showFloor, t_showDownCeil, t_closeRoom, t_showTypeLabel, disableAutoLight;
    public GameObject applyToAllButton;
    public GameObject removePlinth;
    public GameObject removeCeilPlinth;

    public GameObject autoDesignButton;

    public GameObject saveDesignBlok;

    public Image plinthImage;
    public Image ceilPlinthImage;

    public Sprite noPlinth;
	
	public CanvasGroup cgRoot;

    public InputField floorMats;
    public InputField wallsMats;
    
    private Action closeReplacementsCallback;

    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        if (!(_pobj is Room) || MultiselectManager.hasMultiSelectedGroups)
        {
            CloseModule();
            return;
        }


        base.SetObject(_pobj, _myParent, enable);
        SetupRoom(pobj as Room);
    }

    public override void CloseModule()
    {
        base.CloseModule();
        myRoom = null;
        LanguageManager.OnLanguageChange -= OnLanguageChange;
    }

    public void UpdateValues(Room r)
    {
        // Refreshes only when r is the room this panel currently shows.
        if (r == myRoom)
        {
            SetupRoom(r);
        }
    }

    public void SetupRoom(Room _r)
    {
        saveDesignBlok.SetActive(!URGui.in3D);
        
        // Switching to a different room closes any plinth catalog opened for the previous one.
        if(myRoom != _r)
        {
            CallReplacementsClose();
        }
        
        myRoom = _r;
        myRoom.typeId = _r.typeId;
        // A room without a type string is given "living room" and the default type id, and this
        // writes to the room itself.
        if (string.IsNullOrEmpty(myRoom.sType))
        {
            myRoom.sType = "living room";
            myRoom.typeId = UGlobalParameters.DefaultRoomTypeId;
        }

        // When UGlobalParameters.isUgol is set these toggles are hidden, but UpdateStrings below
        // sets t_showDownCeil's visibility again from administrator mode.
        if (UGlobalParameters.isUgol)
        {
            t_showFloor.gameObject.SetActive(false);
            t_showDownCeil.gameObject.SetActive(false);
            t_showCeil.gameObject.SetActive(false);
        }

        t_showTypeLabel.SetValue(_r.showTypeLabel);

        UpdateStrings();
        EventSystem.current.SetSelectedGameObject(null);

        UpdatePlinthUI();
        UpdateCeilPlinthUI();

        // The toggle shows the inverse of b_disableAutoLight, so checked means auto light is on; a
        // missing option reads as false, which leaves the toggle checked.
        disableAutoLight.SetValue(!myRoom.GetOption("b_disableAutoLight", false));
    }
	
	public void OnSaveDesign()
	{
        AnalitycsSender.AddAction("uiobjsettings.savedesign", "", true);
		StartCoroutine(SaveDesignIE());
	}
	
	private IEnumerator SaveDesignIE()
	{
		Category path = UGlobalParameters.CurrentUser.CurrentElibrary.CommonObjects;
		// The editable library of the CommonObjects category is used only when every link in that
		// chain is non-null; otherwise the current library is used.
		BaseLibrary lib = (path == null || path.Lib == null || path.Lib.EditableLibrary == null) ? UGlobalParameters.CurrentUser.CurrentElibrary : path.Lib.EditableLibrary;
		UGlobalParameters.Busy = true;
		BaseLibrary ppOb = lib;
        // The room is copied to a local because the static myRoom can be changed or nulled while
        // CreateLot is running.
        Room saveRoom = myRoom;

		Action<Lot> onLotCreated = delegate(Lot l)
		{
			UITHintManager.ShowHintFromTranslation("designs.save.success");
		};
		
		Action<string> onError = (err) =>
		{
		    // An error containing "Out of limit" shows a balloon whose wording depends on
		    // isPartner; any other error shows the generic save-error hint.
		    if(err.Contains("Out of limit"))
		    {
			    URGui.ShowBaloonCreateRenderLate("", LanguageManager.GetTranslateWord(UGlobalParameters.isPartner? "out_of_cash" : "out_of_count"));
                UITHintManager.ShowHintFromTranslation("designs.save.outoflimit");
		    }
            else
            {
                UITHintManager.ShowHintFromTranslation("designs.save.error");		        
            }
		};
		
		yield return ppOb.CreateLot(onLotCreated, onError, category: path, room: saveRoom);
		// Busy is cleared after CreateLot finishes, whichever callback ran.
		UGlobalParameters.Busy = false;
	}

    private void UpdateCeilPlinthUI()
    {
        if(myRoom.plinthCeilLot != null)
        {
            CommonHelper.RunCoroutine(myRoom.plinthCeilLot.LoadPreviewImage(50),
                () =>
                {
                    // The room is checked again because it can change or be nulled while the
                    // preview loads, and the current room's lot is the one drawn.
                    if(myRoom != null && myRoom.plinthCeilLot != null)
                    {
                        ceilPlinthImage.SetTextureToImage(myRoom.plinthCeilLot.GetPreviewImage(50) as Texture2D);
                    }
                });

        }
        else
        {
            ceilPlinthImage.sprite = noPlinth;
        }
    }

    private void UpdatePlinthUI()
    {
        if(myRoom.plinthLot != null)
        {
            CommonHelper.RunCoroutine(myRoom.plinthLot.LoadPreviewImage(50),
                () =>
                {
                    if(myRoom != null && myRoom.plinthLot != null)
                    {
                        plinthImage.SetTextureToImage(myRoom.plinthLot.GetPreviewImage(50) as Texture2D);
                    }
                });
            

        }
        else
        {
            plinthImage.sprite = noPlinth;

        }
    }

    public void ShowPlnthTooltip(int _type)
    {
        // A type of 0 means the floor plinth and 1 the ceiling plinth; any other value shows
        // nothing.
        if (_type == 0)
        {
            if(myRoom.plinthLot != null)
            {
                TooltipGUI.handler.SetTextTooltip(string.Format("ID:{0} {1}", myRoom.plinthLot.id, myRoom.plinthLot.caption), gameObject);
            }
        }
        else if (_type == 1)
        {
            if(myRoom.plinthCeilLot != null)
            {
                TooltipGUI.handler.SetTextTooltip(string.Format("ID:{0} {1}", myRoom.plinthCeilLot.id, myRoom.plinthCeilLot.caption), gameObject);
            }
        }
    }

    public void HidePlinthTooltip()
    {
        TooltipGUI.handler.RemoveTextTooltip();
    }
    
    private void OnEnable()
    {
        // Subscribed here and removed in CloseModule.
        LanguageManager.OnLanguageChange += OnLanguageChange;
    }

    private void OnDisable()
    {
        CallReplacementsClose();
    }

    private void CallReplacementsClose()
    {
	    closeReplacementsCallback?.Invoke();
	    closeReplacementsCallback = null;
    }

    public void OnPointerEnter(int _type)
    {
        if(_type == 0 && myRoom.plinthLot != null)
        {
            TooltipGUI.handler.SetTextTooltip(myRoom.plinthLot.caption, gameObject);

        }

        if(_type == 1 && myRoom.plinthCeilLot != null)
        {
            TooltipGUI.handler.SetTextTooltip(myRoom.plinthCeilLot.caption, gameObject);

        }
    }

    private void SetShowRoomTypeToggle(bool _value)
    {
        t_showTypeLabel.SetValue(_value);

        myRoom.showTypeLabel = _value;
        myRoom.UpdateTypeLabel();
    }

    private void SetShowCeilToggle(bool _value)
    {
        t_showCeil.SetValue(_value);
    }
    
    public void OnPointerExit()
    {
        if(TooltipGUI.handler != null)
        {
            TooltipGUI.handler.RemoveTextTooltip();
        }
    }
    
    private void OnLanguageChange()
    {
        UpdateStrings();
    }

    private void UpdateNumericText()
    {
        UpdateStrings();
    }

    private void UpdateStrings()
    {
        if (myRoom == null)
        {
            return;
        }

        // The toggles are synced from the room's state, and the remove buttons are shown only when
        // the matching lot is set.
        t_showCeil.SetValue(myRoom.showCeiling);
        t_showFloor.SetValue(myRoom.showFloor);
        t_showDownCeil.SetValue(myRoom.showDownCeil);
        t_showDownCeil.gameObject.SetActive(HiddenControlPanel.AdministaratorModeEnabled);
        t_closeRoom.SetValue(myRoom.closeCeil);
        applyToAllButton.SetActive(true);
        autoDesignButton.SetActive(false);
        removePlinth.SetActive(myRoom.plinthLot != null);
        removeCeilPlinth.SetActive(myRoom.plinthCeilLot != null);
    }


    public void ApplyToAllRooms()
    {
        List<ICommand> urList = new List<ICommand>();
        // The source room is skipped by id, and rooms with closeCeil are left unchanged.
        foreach (Room r in myRoom.myFloor.rooms)
        {
            if (r.id != myRoom.id)
            {
                if (!r.closeCeil)
                {
                    r.InitURState();
                    r.sType = myRoom.sType;
                    r.showTypeLabel = myRoom.showTypeLabel;
                    r.UpdateTypeLabel();
                    // Only a "floor" entry is copied; its mod is passed through Clone rather than
                    // handed over as the same reference.
                    Dictionary<string, MatModContainer> furMats = myRoom.GetMatsOfFurniture();
                    if(furMats != null)
                    {
                        if(furMats.ContainsKey("floor"))
                        {
                            MatModContainer matCond = myRoom.GetMatsOfFurniture()["floor"];
                            SetterInfo info = new SetterInfo("floor", matCond.lot);
							if(matCond.mod != null)
							{
								info.mod = matCond.mod.Clone();
							}
                                                              
                            if (r != null)
                            {
                                r.SendMessage("OnlySetupMatConfigFromLot", info, SendMessageOptions.DontRequireReceiver);

                            }

                        }

                    }

                    // Rooms whose GetUR returns null add nothing, and the undo list is inserted
                    // only if at least one room recorded a change.
                    FUtilities.AddIfNotNull(urList, r.GetUR());
                }
            }
        }
        if (urList.Count > 0)
        {
            UndoRedo.InsertIntoUndoRedo(new URList(urList));
        }
    }
    
    public void ShowAutoDesigner()
    {
        AutodesignManager.Show();
    }

    public void ShowAnalogs(int _type)
    {
	    // The panel stays non-interactable until the catalog's close callback turns it back on.
	    cgRoot.interactable = false;
	    
	    // A type of 0 opens floor plinths; any other value opens ceiling plinths.
	    closeReplacementsCallback = UITMain.CatalogController.ShowReplacements(OnAnalogLotClick, () =>
	    {
		    OnAnalogsClose("");
		    closeReplacementsCallback = null;
		    cgRoot.interactable = true;
	    }, null, null, null, _type == 0 ? CatalogType.Plinths : CatalogType.PlinthsCeiling);
    }

    private void OnAnalogLotClick(Lot _l)
    {
        // The kind is derived from the lot: a Plinths group maps to 0, and every other group maps
        // to 1, the ceiling plinth.
        OnAnalogLotClick(_l, _l.groupType == CatalogType.Plinths ? 0 : 1);
        CallReplacementsClose();
    }

    private void OnAnalogLotClick(Lot _l, int _type)
    {
        // Busy is cleared in the setup completion callback, or at once when the type matches
        // neither plinth.
        UGlobalParameters.Busy = true;
        
        if (_type == 0)
        {
            myRoom.SetupLot(_l, () =>
            {
                UpdatePlinthUI();
                UGlobalParameters.Busy = false;
            }, true);
        }
        else if (_type == 1)
        {
            myRoom.SetupPlinthCeilLot(_l, () =>
            {
                UpdateCeilPlinthUI();
                UGlobalParameters.Busy = false;
            }, true);
        }
        else
        {
            UGlobalParameters.Busy = false;
        }

        // The lots display is closed whatever the type.
        LotsDisplayGUI.Close();
    }

    private void OnAnalogsClose(string _s)
    {
        cgRoot.interactable = true;
    }

    private void OnDefaultLotClick(int _type)
    {
        if (_type == 0)
        {
            myRoom.SetupLot(null);
        }
        else if (_type == 1)
        {
            myRoom.SetupPlinthCeilLot(null);
        }
    }

    public void ShowTypeLabel(bool _val)
    {
        // InitURState captures the state before the change, and CheckAddUR after it turns the
        // difference into an undo step.
        myRoom.InitURState();
        myRoom.showTypeLabel = _val;
        myRoom.UpdateTypeLabel();
        myRoom.CheckAddUR();
        myRoom.needRebuild3D = true;
    }

    public void ShowCeil(bool _v)
    {
        myRoom.InitURState();
        myRoom.showCeiling = _v;
        myRoom.Update3DGOsActivity();
        myRoom.CheckAddUR();
        myRoom.needRebuild3D = true;
    }

    public void ShowFloor(bool _v)
    {
        myRoom.InitURState();
        myRoom.showFloor = _v;
        myRoom.Update3DGOsActivity();
        // The floor flag also changes the plan view, so the 2D mesh is rebuilt as well as the 3D
        // objects.
        myRoom.Update2DMesh(Vector3.zero);
        myRoom.CheckAddUR();
        myRoom.needRebuild3D = true;
    }

    public void ShowDownCeil(bool _v)
    {
        myRoom.InitURState();
        myRoom.showDownCeil = _v;
        myRoom.CheckAddUR();
        myRoom.needRebuild3D = true;
    }

    public void OnShowAllTypeLabels()
    {
        List<ICommand> addToUR = new List<ICommand>();

        // Unlike ApplyToAllRooms, this includes the source room and rooms with closeCeil.
        foreach(Room r in myRoom.myFloor.rooms)
        {
            r.InitURState();
            r.showTypeLabel = myRoom.showTypeLabel;
            r.UpdateTypeLabel();

            ICommand cmd = r.GetUR();
            if(cmd != null)
            {
                addToUR.Add(cmd);
            }
        }

        // The list is inserted even when no room returned a command.
        UndoRedo.InsertIntoUndoRedo(new URList(addToUR));
    }

    public void CloseRoom(bool _val)
    {
        myRoom.InitURState();
        myRoom.closeCeil = _val;
        // Closing the ceiling changes the room's 2D colour, so it is reapplied before the undo
        // step is recorded.
        myRoom.Apply2dColor();
        myRoom.CheckAddUR();
        myRoom.needRebuild3D = true;
    }

    public void OnDisableAutoLights(bool _val)
    {
        myRoom.InitURState();
        // The option is stored inverted to the toggle, matching how SetupRoom reads it.
        myRoom.SetOption("b_disableAutoLight", !_val);
        myRoom.CheckAddUR();

    }

    public void RemovePlintLot()
    {
        myRoom.SetupLot(null);

    }
    public void RemoveCeilPlinthLot()
    {
        myRoom.SetupPlinthCeilLot(null);
    }

    public void SetFloorMats(string _s)
    {
        // The raw input text is stored as a room option with no parsing.
        myRoom.SetOption("s_ReplaceableMaterials_Floor", _s);

    }
    public void SetWallsMats(string _s)
    {
        myRoom.SetOption("s_ReplaceableMaterials_Walls", _s);

    }
}
