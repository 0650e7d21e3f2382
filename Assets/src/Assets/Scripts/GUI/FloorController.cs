/*
 * Drives one row of the floor list: name field, height and thickness inputs, a toggle that makes
 * the floor current, and buttons to move, copy and delete it. Init must run first; it stores the
 * FloorsManager, binds the floor (which also sets the flat and subscribes to project view-mode
 * changes, removed in OnDestroy), assigns the toggle group and syncs the toggle. Height edits go
 * to undo/redo; a slider drag is merged into one undo entry by a coroutine that waits for the drag
 * to end. Reordering waits for a server reply and deletion for the manager's permission, with the
 * global UI disabled meanwhile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FloorController : MonoBehaviour {

	public Floor myFloor;
    public Toggle myToggle;

    public Button delete_b, up_b, down_b;

    public InputField height, floorThickness;
    public TMP_InputField myField;

    public CanvasGroup heightInputCG;

    private Flat currentFlat;

    private FloorsManager floorsManager;

    /// <summary>
    /// Order matters: SetFloor sets currentFlat, which ChooseToggleColor and the button updates
    /// need and otherwise skip.
    /// </summary>
    public void Init(FloorsManager flsManager, Floor fl, ToggleGroup tg)
    {
        SetFloorsManager(flsManager);
        SetFloor(fl);
        SetMyTG(tg);
        ChooseToggleColor();
    }

    public void SetFloorsManager(FloorsManager flsManager)
    {
        floorsManager = flsManager;
    }

    void SetFloor(Floor _f)
    {
        myFloor = _f;
        currentFlat = myFloor.myFlat;
        myField.text = myFloor.name;
        UpdateButtons();
        // The default caption uses the floor count, not this floor's index, e.g. a third floor
        // added to the flat shows the translated word followed by 3.
        if (string.IsNullOrEmpty(myFloor.name))
        {
            myField.SetText(LanguageManager.GetTranslateWord("def.floor.name") + " " + currentFlat.floors.Count.ToString());
        }
        UpdateValues();
        currentFlat.MyProject.OnProjectViewModeChange += OnProjectViewModeChange;
    }

    void OnProjectViewModeChange(ProjectViewMode mode)
    {
        if(mode == ProjectViewMode.In2D || mode == ProjectViewMode.In3D)
        {
            UpdateValues();
        }
    }

    void UpdateValues()
    {
        // Without the height input group nothing is refreshed, neither the fields nor the up/down
        // buttons.
        if(heightInputCG == null)
        {
            return;
        }
        height.SetText(FUtilities.FloatToString(myFloor.Height), true);
        floorThickness.SetText(FUtilities.FloatToString(myFloor.FloorThickness), true);
        // In 3D view height editing is locked and the reorder buttons are hidden, matching the
        // early return in PlaceFloor.
        heightInputCG.interactable = !URGui.in3D;
        up_b.gameObject.SetActive(!URGui.in3D);
        down_b.gameObject.SetActive(!URGui.in3D);
    }

    void UpdateNumericText()
    {
        UpdateValues();
    }

    void OnDestroy()
    {
        if(currentFlat != null)
        {
            currentFlat.MyProject.OnProjectViewModeChange -= OnProjectViewModeChange;
        }
    }

    void UpdateButtons()
    {
        if (currentFlat == null)
        {
            return;
        }
        // The floor at index 0 can't move down and the last one can't move up; a single floor
        // disables both.
        if (currentFlat.floors.IndexOf(myFloor) == 0)
        {
            down_b.interactable = false;
        }
        else
        {
            down_b.interactable = true;
        }
        if (currentFlat.floors.IndexOf(myFloor) == currentFlat.floors.Count - 1)
        {
            up_b.interactable = false;
        }
        else
        {
            up_b.interactable = true;
        }
    }

    public void ChooseToggleColor()
    {
        if (currentFlat == null)
        {
            return;
        }
        // Floors are matched by id, not by reference.
        if (currentFlat.currentFloor.id == myFloor.id)
        {
            myToggle.SetValue(true);
        }
        else
        {
            myToggle.SetValue(false);
        }
    }

    /// <summary>
    /// Toggle binding: the getter always reports true and a false assignment is ignored; only
    /// turning the toggle on refreshes values, asks the manager to switch to this floor and clears
    /// the full-house export flag.
    /// </summary>
    public bool onSwitchToggle
    {
        get { return true; }
        set
        {
            if (value)
            {
                UpdateValues();
                floorsManager.StartSwitchToFloor(this);
                HiddenControlPanel.exportFullHouse = false;
            }
        }
    }

    public void OnShowAllHouse(bool _value)
    {
        if (floorsManager == null || !_value)
        {
            return;
        }
        floorsManager.ShowAllHouse();
    }

    public void DestroyFloor()
    {
        // Deletion happens only through the confirmation callback StartDestroyFloor.
        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "delete floor confirmation", null, StartDestroyFloor, true);
    }

	public void StartDestroyFloor()
    {
        StartCoroutine(StartDestroyFloorIE());
    }

    IEnumerator StartDestroyFloorIE()
    {
        // Global UI stays disabled until the coroutine reaches its end, including the path where
        // deletion is refused.
        GLobalUI.enableGlobalUI = false;

        bool allowDelete = false;
        yield return FloorsManager.RequestForDeleteFloor(myFloor.id, (allow) =>
        {
            allowDelete = allow;
        });

        if (allowDelete)
        {
            // With one floor left the whole project is cleared instead of removing the floor, and
            // no undo entry is recorded.
            if (currentFlat.floors.Count <= 1)
            {
                currentFlat.MyProject.Clear();
            }
            else
            {
                List<ICommand> urs = new List<ICommand>();
                // Deleting the current floor first switches to the floor below it, or the one
                // above when it is the lowest: for floors A, B, C deleting A goes to B, deleting C
                // goes to B. The switch is recorded before the removal so undo replays them in
                // order.
                if (myFloor.id == currentFlat.CurrentFloorID)
                {
                    int idx = currentFlat.IndexOfFloor(myFloor);
                    if (idx > 0)
                    {
                        idx--;
                    }
                    else
                    {
                        idx++;
                    }
                    Floor fTo = currentFlat.floors[idx];
                    yield return currentFlat.SwitchToFloor(fTo);
                    urs.Add(new FloorSwitch(myFloor.id, fTo.id));
                }
                urs.Add(new FloorRemove(myFloor));
                floorsManager.DestroyFloor(this);
                // The optional switch and the removal form a single undo step.
                UndoRedo.InsertIntoUndoRedo(new URList(urs));
            }
        }

        GLobalUI.enableGlobalUI = true;
    }

    public void UpdateFloorName(string _val)
    {
        myFloor.name = _val;
    }

    void SetMyTG(ToggleGroup tg)
    {
        myToggle.group = tg;
    }

    /// <summary>
    /// Moves this floor by _way positions in the flat's list; the list is searched by reference.
    /// Bounds example: 3 floors, i = 2, _way = 1 gives 3 &gt; 2, so nothing happens.
    /// </summary>
    public void PlaceFloor(int _way)
    {
        if (myFloor == null || URGui.in3D)
        {
            return;
        }
        for (int i = currentFlat.floors.Count - 1; i >= 0; i--)
        {
            if (currentFlat.floors[i] == myFloor)
            {
                if (i + _way < 0 || i + _way > currentFlat.floors.Count - 1)
                {
                    return;
                }
                GLobalUI.enableGlobalUI = false;
                // The server takes 1-based indices, e.g. moving the floor at index 0 up sends from
                // "1" to "2".
                Dictionary<string, object> data = new Dictionary<string, object>
                {
                    { "id", UGlobalParameters.ProjectId },
                    { "floorIndexFrom", (i + 1).ToString() },
                    { "floorIndexTo", (i + _way + 1).ToString() },
                    { "floorsOrder", currentFlat.FloorsOrder }
                };

                CommonHelper.RunCoroutine(WWWHelper.WWWPop("/projects/changefloor", data, (string resp) =>
                {
                    // The local list is reordered only after the server accepts; the current floor
                    // is kept by reference and its index looked up again because the move shifts
                    // indices. On error only the UI is re-enabled.
                    Floor f = currentFlat.currentFloor;
                    currentFlat.floors.Remove(myFloor);
                    currentFlat.floors.Insert(i + _way, myFloor);
                    currentFlat.SetCurrentFloorIndex(currentFlat.IndexOfFloor(f));
                    currentFlat.CallOnFlatChange();
                    GLobalUI.enableGlobalUI = true;
                }, (err) =>
                {
                    GLobalUI.enableGlobalUI = true;
                }), null);
                return;
            }
        }
        // Reached only when myFloor isn't found in the list; asks every sibling row to refresh its
        // up/down buttons.
        transform.parent.BroadcastMessage("UpdateButtons", SendMessageOptions.DontRequireReceiver);
    }

    public void CopyThisFloor()
    {
        floorsManager.StartCopyFloor(this);
    }

    /// <summary>
    /// Parsed values are clamped to 0.1..100, e.g. "150" becomes 100 and the fields are rewritten
    /// to show it. During a slider drag no per-change undo entry is made; one waiting coroutine
    /// records the whole drag.
    /// </summary>
    public void SetupHeight(string _height)
    {
        float _newHeight = 0f;
        if(FUtilities.TryStringToFloat(_height, out _newHeight))
        {
            float _newHeightBeforeClamp = _newHeight;
            _newHeight = Mathf.Clamp(_newHeight, 0.1f, 100f);
            if (FloatInputUIHelper.SliderOrColorChangeInProcess)
            {
                if (!waitForSlider)
                {
                    CommonHelper.RunCoroutine(WaitForSliderFloorHeightEnd());
                }
            }
            else
            {
                UndoRedo.InsertIntoUndoRedo(new URChangeFloorHeight(myFloor, myFloor.Height, _newHeight));
            }
            myFloor.ApplyNewHeight(_newHeight);
            if (_newHeight != _newHeightBeforeClamp)
            {
                UpdateValues();
            }
        }
    }

    /// <summary>
    /// Guard so only one coroutine waits for a drag at a time; checked both before starting it and
    /// inside it.
    /// </summary>
    bool waitForSlider = false;
    IEnumerator WaitForSliderFloorHeightEnd()
    {
        if(waitForSlider)
        {
            yield break;
        }
        waitForSlider = true;
        // The starting height is read when the coroutine first runs and is the "before" value of
        // the single undo entry.
        float startHeight = myFloor.Height;
        while (FloatInputUIHelper.SliderOrColorChangeInProcess)
        {
            yield return null;
        }
        UndoRedo.InsertIntoUndoRedo(new URChangeFloorHeight(myFloor, startHeight, myFloor.Height));
        waitForSlider = false;
    }    

    /// <summary>
    /// Thickness is not clamped and not recorded for undo; unparseable text is ignored.
    /// </summary>
    public void SetupFloorThickness(string floorThickness)
    {
        float _floorThickness = 0f;
        if(FUtilities.TryStringToFloat(floorThickness, out _floorThickness))
        {
            myFloor.FloorThickness = _floorThickness;
        }
    }

    /// <summary>
    /// Copies this floor's height and thickness to every other floor, but only the height changes
    /// go into the undo entry. With one floor the list stays empty and nothing is recorded.
    /// </summary>
    public void ApplyToAll()
    {
        List<ICommand> urs = new List<ICommand>();
        for (int i = 0; i < currentFlat.floors.Count; i++)
        {
            if (currentFlat.floors[i].id != myFloor.id)
            {
                urs.Add(new URChangeFloorHeight(currentFlat.floors[i], currentFlat.floors[i].Height, myFloor.Height));
                currentFlat.floors[i].ApplyNewHeight(myFloor.Height);
                currentFlat.floors[i].FloorThickness = myFloor.FloorThickness;
            }
        }
        if (urs.Count > 0)
        {
            UndoRedo.InsertIntoUndoRedo(new URList(urs));
        }
    }
}
