/*
 * Edits one plan wall (UFWallsPlan) in 2D: its height, width, two side lengths, center length,
 * shift and several flags. SetObject binds only outside 3D and without multi-selected groups,
 * stores the wall in myWall and fills the controls through SetupWall and UpdateStrings.
 * CloseModule and OnDisable both release the wall through OnCloseSettings. Flag, height and width
 * edits go to every selected wall. Side-length and shift edits act on myWall alone, turning the
 * typed absolute value into a delta before calling the wall and recording undo. While a slider or
 * color drag runs, length edits are deferred to a single WaitForSliderEnd coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WallObjUIModule : ObjUIModule
{
    
    public CanvasGroup canvGroup;
    public CanvasGroup widthCG;

    public Toggle dontCutToggle;
    public Toggle buildToRoofToggle;
    public Toggle peregorodkaToggle;
    public Toggle drawOnPlanToggle;
    public InputField heightInp;
    public InputField widthInp;

    public InputField length_1;
    public InputField length_2;

    /// <summary>
    /// One toggle per length mode. The index of the first toggle that is on becomes
    /// currentLengthType.
    /// </summary>
    public Toggle[] lengthTypes;
    /// <summary>
    /// Mode index passed to every ChangeLength call and WallLengthChange command. It keeps its last
    /// value when no toggle is on.
    /// </summary>
    private int currentLengthType = 1;

    private UFWallsPlan myWall;

    /// <summary>
    /// Set while a deferred length coroutine is waiting, so a drag schedules at most one.
    /// </summary>
    private bool waitForSlider;

    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        // Any non-wall object, 3D view or multi-selected group closes the module instead of
        // binding.
        if (!(_pobj is UFWallsPlan) || URGui.in3D || MultiselectManager.hasMultiSelectedGroups)
        {
            CloseModule();
            return;
        }

        base.SetObject(_pobj, _myParent, enable);

        myWall = pobj as UFWallsPlan;

        SetupWall();
    }

    public override void CloseModule()
    {
        base.CloseModule();
        // The wall is released once and then cleared, so the later OnDisable does not call
        // OnCloseSettings a second time.
        if (myWall != null)
        {
            myWall.OnCloseSettings();
            myWall = null;
        }
    }

    /// <summary>
    /// Covers the module being deactivated without CloseModule, so the wall still gets
    /// OnCloseSettings.
    /// </summary>
    void OnDisable()
    {
        if (myWall != null)
        {
            myWall.OnCloseSettings();
            myWall = null;
        }
    }

    public void SetupWall()
    {
        // The peregorodka toggle is admin-only. Draw-on-plan is shown only for unlinkable walls,
        // matching OnDrawOnPlan, which ignores all other walls.
        peregorodkaToggle.gameObject.SetActive(HiddenControlPanel.AdministaratorModeEnabled);
        dontCutToggle.SetValue(myWall.DontCut);
        buildToRoofToggle.SetValue(myWall.buildtoroof);
        peregorodkaToggle.SetValue(myWall.unlinkable);
        drawOnPlanToggle.gameObject.SetActive(myWall.unlinkable);
        drawOnPlanToggle.SetValue(myWall.includeToPlan);
        UpdateStrings();
        // Railing walls keep their width field locked.
        widthCG.interactable = !myWall.isRailing;
        if (UGlobalParameters.isUgol)
        {
            buildToRoofToggle.gameObject.SetActive(false);
        }
    }

    public void UpdateStrings()
    {
        // The "0.##" format keeps at most two decimals, e.g. 2.456 shows as "2.46" and 2.5 as
        // "2.5".
        heightInp.text = FUtilities.FloatToString(myWall.height, "0.##", true);
        widthInp.text = FUtilities.FloatToString(myWall.width, "0.##", true);
        length_1.SetText(FUtilities.FloatToString(myWall.length1, "0.##", true), true);
        length_2.SetText(FUtilities.FloatToString(myWall.length2, "0.##", true), true);
        // Width can be typed only while the wall has a positive height.
        widthInp.interactable = myWall.height > 0;
    }

    void OnWallReset()
    {
        UpdateStrings();
    }

    public void OnLTypeChange(bool _v)
    {
        // Turning one toggle off also raises a false event, which is ignored. Only the event for
        // the newly checked toggle rescans the group.
        if (!_v || lengthTypes == null)
        {
            return;
        }

        for (int i = 0; i < lengthTypes.Length; i++)
        {
            if (lengthTypes[i].isOn)
            {
                currentLengthType = i;
                break;
            }
        }
    }

    public void OnDrawOnPlan(bool _val)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((System.Action<POPObject>) ((POPObject go) =>
        {
            UFWallsPlan go2D = go as UFWallsPlan;
            // Non-unlinkable walls are skipped. Only one attached room is re-meshed, with part 1
            // preferred over part 2.
            if (go2D == null || go2D.unlinkable == false)
            {
                return;
            }
            go2D.includeToPlan = _val;

            if (go2D.roomForPart1 != null)
            {
                go2D.roomForPart1.Update2DMesh(Vector3.zero, true);
            }
            else if (go2D.roomForPart2 != null)
            {
                go2D.roomForPart2.Update2DMesh(Vector3.zero, true);
            }
        }), LanguageManager.GetTranslateWord("undo.actions"));
    }



    public void OnHeightChange(string _h)
    {
        
        // Height has no range check here, so any parsed value goes to SetupHeight on each selected
        // wall.
        if (FUtilities.TryStringToFloat(ref _h, out float fVal))
        {
            MultiselectManager.ApplyToSelectedPOPObjects((System.Action<POPObject>) ((POPObject go) =>
            {
                UFWallsPlan go2D = go as UFWallsPlan;
                if (go2D == null)
                {
                    return;
                }

                go2D.SetupHeight(fVal);

            }), LanguageManager.GetTranslateWord("undo.actions"));
            // Refreshes the fields and lets WallSizesManager merge sizes on the wall's flat after
            // the change.
            UpdateStrings();
            WallSizesManager.CheckForCombine(myWall.myFlat);
        }
    }

    public void OnWidthChange(string _w)
    {
        
        if (FUtilities.TryStringToFloat(ref _w, out float fVal))
        {
            // Width must lie strictly between 0 and 10, e.g. 12 is rejected. The fields are still
            // refreshed, which puts back the current width.
            if (fVal > 0 && fVal < 10)
            {
                MultiselectManager.ApplyToSelectedPOPObjects((System.Action<POPObject>) ((POPObject go) =>
                {
                    UFWallsPlan go2D = go as UFWallsPlan;
                    if (go2D == null)
                    {
                        return;
                    }
                    go2D.SetupWidth(fVal);
                }), LanguageManager.GetTranslateWord("undo.actions"));
            }

            UpdateStrings();
            WallSizesManager.CheckForCombine(myWall.myFlat);
        }
    }

    /// <summary>
    /// Exits at once if another wait is pending. Otherwise it polls once per frame until the drag
    /// ends, runs the action and clears the flag.
    /// </summary>
    public IEnumerator WaitForSliderEnd(System.Action _event)
    {
        if (waitForSlider)
        {
            yield break;
        }

        waitForSlider = true;

        while (FloatInputUIHelper.SliderOrColorChangeInProcess)
        {
            yield return null;
        }

        _event?.Invoke();
        waitForSlider = false;
    }

    public void SetLength_1(string _val)
    {
        
        if (FUtilities.TryStringToFloat(ref _val, out float l1Val))
        {
            // Clamped to 0.1..1000, e.g. 0 becomes 0.1 and 5000 becomes 1000.
            l1Val = Mathf.Clamp(l1Val, 0.1f, 1000);
            if (FloatInputUIHelper.SliderOrColorChangeInProcess)
            {
                if (!waitForSlider)
                {
                    // The deferred action reads length_1.text when the drag ends. It therefore
                    // applies the last value written into the field, not this call's value,
                    // measured against the wall's length at that moment.
                    CommonHelper.RunCoroutine(WaitForSliderEnd(() =>
                    {
                        float lengthDelta = FUtilities.StringToFloat(length_1.text) - myWall.length1;
                        myWall.ChangeLength1(lengthDelta, currentLengthType);
                        UndoRedo.InsertIntoUndoRedo(new WallLengthChange(myWall, lengthDelta, currentLengthType, WallLengthChange.WallLength.Length1));
                        UpdateStrings();
                    }));

                }

                length_1.SetText(FUtilities.FloatToString(l1Val, "0.##", true), true);
                
            }
            else
            {
                // The typed absolute length becomes a delta, e.g. typing 3.5 with length1 at 3.0
                // passes +0.5 to ChangeLength1 and to the undo command.
                l1Val -= myWall.length1;
                myWall.ChangeLength1(l1Val, currentLengthType);
                UndoRedo.InsertIntoUndoRedo(new WallLengthChange(myWall, l1Val, currentLengthType, WallLengthChange.WallLength.Length1));
            }
            // Skipped during a drag so the field keeps the dragged text instead of snapping back
            // to the wall's value.
            if (!FloatInputUIHelper.SliderOrColorChangeInProcess) UpdateStrings();
        }
    }

    /// <summary>
    /// Mirrors SetLength_1 for the second side, using length2, ChangeLength2 and the Length2 undo
    /// target.
    /// </summary>
    public void SetLength_2(string _val)
    {
        
        if (FUtilities.TryStringToFloat(ref _val, out float l2Val))
        {
            l2Val = Mathf.Clamp(l2Val, 0.1f, 1000);

            if (FloatInputUIHelper.SliderOrColorChangeInProcess)
            {
                if (!waitForSlider)
                {
                    CommonHelper.RunCoroutine(WaitForSliderEnd(() =>
                    {
                        float lengthDelta = FUtilities.StringToFloat(length_2.text) - myWall.length2;
                        myWall.ChangeLength2(lengthDelta, currentLengthType);
                        UndoRedo.InsertIntoUndoRedo(new WallLengthChange(myWall, lengthDelta, currentLengthType, WallLengthChange.WallLength.Length2));
                        UpdateStrings();
                    }));
                }

                length_2.SetText(FUtilities.FloatToString(l2Val, "0.##", true), true);
                
            }
            else
            {
                l2Val -= myWall.length2;
                myWall.ChangeLength2(l2Val, currentLengthType);
                UndoRedo.InsertIntoUndoRedo(new WallLengthChange(myWall, l2Val, currentLengthType, WallLengthChange.WallLength.Length2));
            }
            if (!FloatInputUIHelper.SliderOrColorChangeInProcess) UpdateStrings();
        }
    }


    public void OnSubmitLength(string _val)
    {
        
        // Accepts lengths strictly between 0 and 1000. Other input only refreshes the fields at
        // the end.
        if (FUtilities.TryStringToFloat(ref _val, out float lVal) && lVal > 0 && lVal < 1000)
        {
            lVal -= myWall.length;
            // When the wall is part of the selection, every selected wall gets the same delta, not
            // the same length. E.g. typing 4 while myWall is 3 lengthens each selected wall by 1,
            // as one URList recorded before the message applies it.
            if (MultiselectManager.SelectedContains(myWall.gameObject))
            {
                List<ICommand> c_list = new List<ICommand>();
                for (int i = 0; i < MultiselectManager.selectedObjectsList2D.Count; i++)
                {
                    UFWallsPlan _uw = MultiselectManager.selectedObjectsList2D[i].GetComponent<UFWallsPlan>();
                    if (_uw != null)
                    {
                        c_list.Add( new WallLengthChange(_uw, lVal, currentLengthType,
                            WallLengthChange.WallLength.Center));
                    }
                }

                UndoRedo.InsertIntoUndoRedo(new URList(c_list));
                MultiselectManager.SendAllMessage("ChangeLength", new KeyValuePair<float,int>(lVal, currentLengthType));

            }
            else
            {
                float oldVal = myWall.length;
                ICommand wlc = new WallLengthChange(myWall, lVal, currentLengthType,
                    WallLengthChange.WallLength.Center);
                myWall.ChangeLength(new KeyValuePair<float, int>(lVal, currentLengthType));
                // The single-wall undo entry is kept only when the length actually changed beyond
                // 1e-6.
                if (!oldVal.Approximately(myWall.length, 1e-06f))
                {
                    UndoRedo.InsertIntoUndoRedo(wlc);
                }
            }
        }

        UpdateStrings();
    }

    /// <summary>
    /// The step is already a delta, so it is passed through unchanged. Undo is recorded without
    /// checking whether the length changed.
    /// </summary>
    public void OnChangeLength(float _step)
    {
        if (MultiselectManager.SelectedContains(myWall.gameObject))
        {
            List<ICommand> c_list = new List<ICommand>();
            for (int i = 0; i < MultiselectManager.selectedObjectsList2D.Count; i++)
            {
                UFWallsPlan _uw = MultiselectManager.selectedObjectsList2D[i].GetComponent<UFWallsPlan>();
                if (_uw != null)
                {
                    c_list.Add( new WallLengthChange(_uw, _step, currentLengthType, WallLengthChange.WallLength.Center));
                }
            }

            UndoRedo.InsertIntoUndoRedo(new URList(c_list));
            MultiselectManager.SendAllMessage("ChangeLength", new KeyValuePair<float, int>(_step, currentLengthType));
        }
        else
        {
            UndoRedo.InsertIntoUndoRedo(new WallLengthChange(myWall, _step, currentLengthType,
                WallLengthChange.WallLength.Center));
            myWall.ChangeLength(new KeyValuePair<float, int>(_step, currentLengthType));
        }
    }

    public void OnChangeShift(float _step)
    {
        // Only the sign of the input is kept. Base step 0.01, Shift gives 0.1, Alt gives 0.001,
        // and both together stay 0.01. Unity's Mathf.Sign returns 1 for 0, so a zero step moves
        // +0.01.
        _step = 0.01f * Mathf.Sign(_step);
        if (HotKeysManager.ShiftDown)
        {
            _step *= 10;
        }

        if (HotKeysManager.AltDown)
        {
            _step /= 10;
        }

        // InitURState before SetupShift and GetUR after it capture the change. Undo is recorded
        // only when GetUR returns a command, bundled with a RecalculateConstruct for this wall.
        myWall.InitURState();
        myWall.SetupShift(_step);
        ICommand c = myWall.GetUR();
        if (c != null)
        {
            RecalculateConstruct rc = new RecalculateConstruct(new List<UFWallsPlan>(){myWall});
            UndoRedo.InsertIntoUndoRedo(new URList(LanguageManager.GetTranslateWord("undo.actions"), new List<ICommand>(){c}, rc));
        }
        WallSizesManager.CheckForCombine(myWall.myFlat);
    }

    public void OnDontCut(bool _b)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((System.Action<POPObject>) ((POPObject go) =>
        {
            UFWallsPlan go2D = go as UFWallsPlan;
            if (go2D == null)
            {
                return;
            }
            go2D.SetDontCut(_b);
        }), LanguageManager.GetTranslateWord("undo.actions"));
    }

    public void OnBuildToRoof(bool _b)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((System.Action<POPObject>) ((POPObject go) =>
        {
            UFWallsPlan go2D = go as UFWallsPlan;
            if (go2D == null)
            {
                return;
            }
            go2D.SetBuildToRoof(_b);
        }), LanguageManager.GetTranslateWord("undo.actions"));
    }

    public void OnPeregorodka(bool _b)
    {
        // Change events are ignored while the toggle is not interactable.
        if (!peregorodkaToggle.interactable)
        {
            return;
        }

        MultiselectManager.ApplyToSelectedPOPObjects((System.Action<POPObject>) ((POPObject go) =>
        {
            UFWallsPlan go2D = go as UFWallsPlan;
            if (go2D == null)
            {
                return;
            }
            go2D.SetUnlinkable(_b);
        }), LanguageManager.GetTranslateWord("undo.actions"));
    }
}
