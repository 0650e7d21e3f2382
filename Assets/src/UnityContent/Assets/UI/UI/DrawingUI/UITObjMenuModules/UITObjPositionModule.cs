/*
 * Edits the position, rotation, height over the floor and lock state of the shown plan object, and
 * applies each edit to all objects in the current multiselection. Init builds the panel from a
 * template, binds each input field to its handler, and then calls base.Init. Show resets the shift
 * state when a different object is shown, and UpdateValues then fills and enables the fields by
 * object type. Each Setup handler applies the change through MultiselectManager with an undo
 * message and re-reads the displayed values. The fields are refilled with SetValueWithoutNotify,
 * so a refresh does not fire the handlers again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

public class UITObjPositionModule : UITObjCommonModule
{
    /// <summary>
    /// Used only by SetStartGroupData, where it disables the over-floor field for groups.
    /// </summary>
    bool isModelEditor;

    /// <summary>
    /// Looked up again on every UpdateValues. When the object has one among its children, its axes
    /// replace the object's own axes as the shift directions.
    /// </summary>
    SettingsOption sOption;

    /// <summary>
    /// Direction for X shifts; SetupXShift multiplies it by the change in the entered value.
    /// </summary>
    Vector3 shiftRight
    {
        get
        {
            if (sOption != null)
                return sOption.right;

            return myObj.right;
        }
    }

    /// <summary>
    /// Direction for Z shifts, chosen the same way as shiftRight.
    /// </summary>
    Vector3 shiftForward
    {
        get
        {
            if (sOption != null)
                return sOption.forward;

            return myObj.forward;
        }
    }

    PFloatInputBlok xShift;
    PFloatInputBlok zShift;
    PFloatInputBlok overFloor;
    PFloatInputBlok windowShift;

    PRotationInputBlok xRot;
    PRotationInputBlok yRot;
    PRotationInputBlok zRot;

    VisualElement captionBlok;
    PIconButton flipButton;
    PToggleContainer lockToggle;

    public bool ShowLockToggle
    {
        set
        {
            if (lockToggle != null)
                lockToggle.SetVisible(value);
        }
    }

    public bool ShowFlipButton
    {
        set
        {
            if (flipButton != null)
                flipButton.SetVisible(value);
        }
    }

    /// <summary>
    /// Stores the flag before building the panel. When the panel is already built, the call is
    /// ignored, so the flag keeps its first value.
    /// </summary>
    public void Init(VisualElement parent, bool isModelEditor)
    {
        if (inited)
            return;

        this.isModelEditor = isModelEditor;
        Init(parent);
    }

    public override void Init(VisualElement parent)
    {
        if (inited) return;

        // main must be set before GetElements, because every query there runs on it.
        main = UXMLElements.DefaultElements.objPositionModule.Instantiate().Q<VisualElement>("RootPanel");

        GetElements();

        base.Init(parent);
    }

    void GetElements()
    {
        captionBlok = main.Q<VisualElement>("CaptionBlok");
        UITTranslationsManager.BindLabel(captionBlok.Q<Label>("caption"), "position in space", false);

        flipButton = captionBlok.Q<PIconButton>("flipbutton");
        flipButton.clicked += MirrorObject;
        new UITTooltipObject(flipButton, "mirror_object");

        lockToggle = captionBlok.Q<PToggleContainer>("locktoggle");
        // Toggles the icon classes so that exactly one of lock-16 or unlock-16 is on, matching the
        // current value.
        lockToggle.onChangeState += () =>
        {
            lockToggle.Q<VisualElement>("icon").EnableInClassList("lock-16", lockToggle.Value);
            lockToggle.Q<VisualElement>("icon").EnableInClassList("unlock-16", !lockToggle.Value);
        };
        lockToggle.onValueChanged += OnLockedChange;
        
        xShift = new PFloatInputBlok(main.Q("xShift"));
        UITTranslationsManager.BindLabel(xShift.caption, "shift x", false);
        xShift.myField.onChange += SetupXShift;

        zShift = new PFloatInputBlok(main.Q("zShift"));
        UITTranslationsManager.BindLabel(zShift.caption, "shift z", false);
        zShift.myField.onChange += SetupZShift;

        overFloor = new PFloatInputBlok(main.Q("OverFloor"));
        UITTranslationsManager.BindLabel(overFloor.caption, "over floor", false);
        overFloor.myField.onChange += SetupOverFloor;

        xRot = new PRotationInputBlok(main.Q("XRotationInputBlok"));
        UITTranslationsManager.BindLabel(xRot.caption, "rotation x", false);
        xRot.myField.onChange += SetupXRotation;

        yRot = new PRotationInputBlok(main.Q("YRotationInputBlok"));
        UITTranslationsManager.BindLabel(yRot.caption, "rotation y", false);
        yRot.myField.onChange += SetupYRotation;

        zRot = new PRotationInputBlok(main.Q("ZRotationInputBlok"));
        UITTranslationsManager.BindLabel(zRot.caption, "rotation z", false);
        zRot.myField.onChange += SetupZRotation;
    }

    public override void Show(POPObject pObject, bool in3D)
    {
        // Taken before base.Show so that the check is against the object that was shown before
        // this call.
        bool isEquals = myObj == pObject;

        base.Show(pObject, in3D);

        // A different object starts with both shift fields at zero, and its stored f_xShift and
        // f_zShift options are removed.
        if (isEquals == false)
        {
            startShift = Vector3.zero;
            ClearShiftOption(surfObject);
        }

        UpdateValues();
    }

    public override void UpdateValues()
    {
        sOption = myObj.gameObject.GetComponentInChildren<SettingsOption>(true);
        lockToggle.SetValue(myObj.Locked, false);

        // Furniture-like types, groups and holes each have their own filling routine. Any other
        // type hides the panel.
        if (myObj is FurnitureControl || myObj is LightSourceControl || myObj is AdvContour || myObj is RoofObject)
            SetStartFurnitureData();
        else if (myObj is GroupControl)
            SetStartGroupData();
        else if (myObj is UFHole)
            SetUFHoleData();
        else
        {
            Hide();
        }
    }

    public void UpdateStrings()
    {
        // Does nothing while no object is shown or the panel is not in the visible hierarchy.
        if (myObj == null || !main.enabledInHierarchy) return;
        // In 3D the angles are read from the object's 3D instance, otherwise from the clicked
        // object.
        GameObject go = in3D ? myObj.instanceGO : clickedGO;

        UpdateXRotString(Mathf.RoundToInt(go.transform.localEulerAngles.x));
        UpdateYRotString(Mathf.RoundToInt(go.transform.localEulerAngles.y));
        UpdateZRotString(Mathf.RoundToInt(go.transform.localEulerAngles.z));

        UpdateOverFloorString(myObj.OverFloor);
    }

    /// <summary>
    /// Leaves the field as it is when any selected object's X angle differs from myObj's by more
    /// than 0.01; for example, 30 against 45 keeps the old text. With an empty selection the loop
    /// is skipped and the value is written.
    /// </summary>
    void UpdateXRotString(float _val)
    {
        List<POPObject> objs = MultiselectManager.GetSelectedPOPobjects();

        for (int i = 0; i < objs.Count; i++)
        {
            if (!myObj.eulerOf3DObject.x.Approximately(objs[i].eulerOf3DObject.x, 0.01f))
                return;
        }

        xRot.SetValueWithoutNotify(Mathf.RoundToInt(_val));
    }

    void UpdateZRotString(float _val)
    {
        List<POPObject> objs = MultiselectManager.GetSelectedPOPobjects();

        for (int i = 0; i < objs.Count; i++)
        {
            if (!myObj.eulerOf3DObject.z.Approximately(objs[i].eulerOf3DObject.z, 0.01f))
                return;
        }

        zRot.SetValueWithoutNotify(Mathf.RoundToInt(_val));
    }

    /// <summary>
    /// Unlike X and Z, this compares transform.localEulerAngles.y and not eulerOf3DObject.
    /// </summary>
    void UpdateYRotString(float _val)
    {
        List<POPObject> objs = MultiselectManager.GetSelectedPOPobjects();

        for (int i = 0; i < objs.Count; i++)
        {
            if (!myObj.transform.localEulerAngles.y.Approximately(objs[i].transform.localEulerAngles.y, 0.01f))
                return;
        }

        yRot.SetValueWithoutNotify(Mathf.RoundToInt(_val));
    }

    /// <summary>
    /// A mixed selection, with any height more than 0.001 away from myObj's, shows 0 rather than
    /// keeping the old value.
    /// </summary>
    void UpdateOverFloorString(float _val)
    {
        List<POPObject> objs = MultiselectManager.GetSelectedPOPobjects();

        for (int i = 0; i < objs.Count; i++)
        {
            if (!myObj.OverFloor.Approximately(objs[i].OverFloor, 0.001f))
            {
                overFloor.SetValueWithoutNotify(0);
                return;
            }
        }
        overFloor.SetValueWithoutNotify(_val);
    }

    /// <summary>
    /// For groups both shift fields and Y rotation are always enabled, X and Z rotation only in 3D,
    /// and the height field only outside the model editor. The angles come from world eulerAngles.
    /// </summary>
    void SetStartGroupData()
    {
        GameObject go = in3D ? myObj.instanceGO : clickedGO;

        if (go == null) return;

        xShift.main.SetEnabled(true);
        xShift.SetValueWithoutNotify(startShift.x);

        zShift.main.SetEnabled(true);
        zShift.SetValueWithoutNotify(startShift.z);

        overFloor.main.SetEnabled(!isModelEditor);
        UpdateOverFloorString(myObj.OverFloor);

        xRot.main.SetEnabled(in3D);
        UpdateXRotString(FUtilities.ClampAngle(Mathf.RoundToInt(go.transform.eulerAngles.x)));

        yRot.main.SetEnabled(true);
        UpdateYRotString(Mathf.RoundToInt(go.transform.eulerAngles.y));

        zRot.main.SetEnabled(in3D);
        UpdateZRotString(FUtilities.ClampAngle(Mathf.RoundToInt(go.transform.eulerAngles.z)));
    }

    /// <summary>
    /// The lot's modifiers decide which fields are enabled. During a multiselect drawing the height
    /// and X/Z fields keep their previous state, and only the shifts and Y are refreshed.
    /// </summary>
    void SetStartFurnitureData()
    {
        GameObject go = in3D ? myObj.instanceGO : clickedGO;

        if (go == null) return;

        xShift.main.SetEnabled(true);
        xShift.SetValueWithoutNotify(startShift.x);

        zShift.main.SetEnabled(true);
        zShift.SetValueWithoutNotify(startShift.z);

        if (MultiselectManager.hasMultiselectDrawing == false)
        {
            overFloor.main.SetEnabled(myLot.HasModifier("COverFloorControl"));
            UpdateOverFloorString(myObj.OverFloor);

            xRot.main.SetEnabled(myLot.HasModifier("RotateOption") && in3D);
            UpdateXRotString(FUtilities.ClampAngle(Mathf.RoundToInt(myObj.eulerOf3DObject.x)));

            zRot.main.SetEnabled(myLot.HasModifier("RotateOption") && in3D);
            UpdateZRotString(Mathf.RoundToInt(myObj.eulerOf3DObject.z));
        }

        yRot.main.SetEnabled(myLot.HasModifier("RotateOption"));
        UpdateYRotString(Mathf.RoundToInt(go.transform.eulerAngles.y));
    }

    /// <summary>
    /// The height field is enabled so that its value can be written, then its enabled state is set
    /// from the COverFloorControl modifier.
    /// </summary>
    void SetUFHoleData()
    {
        var myHole = myObj as UFHole;

        overFloor.main.SetEnabled(true);
        UpdateOverFloorString(myHole.OverFloor);
        overFloor.main.SetEnabled(myLot.HasModifier("COverFloorControl"));

        if (myHole is UFWindow && windowShift != null)
        {
            windowShift.main.SetEnabled(true);

            // shiftOnWall is a normalized centre position, from -1 at the wall start to 1 at the
            // wall end. It is turned into the distance from the wall start to the window edge:
            // with 0, a wall width of 4 and a size.z of 1, (0/2+0.5)*4 - 0.5 = 1.5.
            float _shift = ((myHole as UFWindow).shiftOnWall / 2f + 0.5f) * (myHole as UFWindow).myWall.width - (myHole as UFWindow).lot.size.z * 0.5f;

            windowShift.SetValueWithoutNotify(_shift);
        }
    }

    /// <summary>
    /// Last values entered in the shift fields (x and z). Each edit moves the objects by the
    /// difference from these values, not by the entered value itself.
    /// </summary>
    Vector3 startShift = Vector3.zero;

    void MirrorObject()
    {
        POPObjectUtils.MirrorObject(myObj);
    }

    void OnLockedChange(bool _value)
    {
        // Sets the lock on every selected object, not just the shown one.
        MultiselectManager.ApplyToSelectedPOPObjects((go) => { go.Locked = _value; }, "", false, true);
    }

    // если перемещали один, а удаляем другой, опция не будет очищена
    void ClearShiftOption(SurfacedObject _surf)
    {
        if (_surf != null)
        {
            _surf.DeleteOption("f_xShift");
            _surf.DeleteOption("f_zShift");
        }
    }

    /// <summary>
    /// Example: with startShift.x at 0.5, entering 2 moves the selection 1.5 along shiftRight and
    /// stores 2. The option keeps the absolute 2.
    /// </summary>
    public void SetupXShift(float _x)
    {
        float _shift = _x - startShift.x;
        startShift.x = _x;

        Vector3 _vectorShift = shiftRight * _shift;
        ShiftSelected(_vectorShift, "f_xShift", _x, "Change object shift X");
    }

    /// <summary>
    /// Skips wall plans and any object whose shifted local position SpaceLimiter reports as out of
    /// limit. Groups are moved to an absolute position. Other objects are shifted and, in 3D, their
    /// 3D view is updated.
    /// </summary>
    void ShiftSelected(Vector3 shift, string optionSetName = "", float optionSetValue = 0.0f, string urMess = "")
    {
        MultiselectManager.ApplyToSelectedPOPObjects(
            action: (go) =>
            {
                if (go is UFWallsPlan)
                    return;

                if (SpaceLimiter.OutOfLimit(go.transform.localPosition + shift) == false)
                {
                    if (go is GroupControl)
                        (go as GroupControl).MoveToPosition(go.transform.localPosition + shift);
                    else
                    {
                        go.ShiftPosition(shift);
                        if (in3D)
                            go.Update3D();
                    }

                    // The option is written to surfObject only when myObj itself was moved, so an
                    // out-of-limit myObj leaves the option unchanged.
                    if (go == myObj && string.IsNullOrEmpty(optionSetName) == false)
                        surfObject.SetOption(optionSetName, optionSetValue);
                }
            },
            urMess: urMess
            );

        // Sent to myObj after all objects have moved. DontRequireReceiver avoids an error when it
        // has no CountCenter method.
        myObj.SendMessage("CountCenter", SendMessageOptions.DontRequireReceiver);
    }

    public void SetupZShift(float _z)
    {
        float _shift = _z - startShift.z;
        startShift.z = _z;

        Vector3 _vectorShift = shiftForward * _shift;
        ShiftSelected(_vectorShift, "f_zShift", _z, "Change object shift Z");
    }

    /// <summary>
    /// Takes the typed distance from the wall start to the window edge. Text that is not a number
    /// is ignored. The value is clamped to 0 up to wall width minus window size, so the window
    /// stays on the wall.
    /// </summary>
    public void OnWinShiftChange(string val)
    {
        if (!(myObj is UFWindow))
            return;

        UFWindow window = myObj as UFWindow;
        float fVal;

        if (!FUtilities.TryStringToFloat(val, out fVal))
            return;

        fVal = Mathf.Clamp(fVal, 0, window.myWall.width - window.lot.size.z);
        if (windowShift != null)
            windowShift.SetValueWithoutNotify(fVal);

        MultiselectManager.ApplyToSelectedPOPObjects((go) =>
        {
            var wind = go as UFWindow;
            if (wind == null)
                return;

            // Inverse of the conversion in SetUFHoleData: 1.5 on a 4-wide wall with a 1-wide
            // window gives 2*((1.5+0.5)/4 - 0.5) = 0. Every selected window gets the value
            // computed from the shown window's wall and size.
            wind.shiftOnWall = 2f * ((fVal + window.lot.size.z * 0.5f) / window.myWall.width - 0.5f);
            wind.Update2DDrawer();
            wind.SetMyWallDirty();
        }, "Change POPObject", false, true);
    }

    public void SetupOverFloor(float _of)
    {
        // Limits the height to ±1000; for example, 1500 becomes 1000 before it is sent to the
        // selection.
        if (_of < -1000f || 1000f < _of)
        {
            _of = Mathf.Clamp(_of, -1000, 1000);
        }

        MultiselectManager.ApplyToSelectedPOPObjects(
            go => { go.SendMessage("SetupOverFloor", _of, SendMessageOptions.DontRequireReceiver); },
            "Change object overfloor", false, true);

        PlanObjectGUI.handler.aligmentUIModule.CheckForEqualDistance();
        UpdateOverFloorString(_of);
    }

    /// <summary>
    /// When myObj is not part of the selection, only myObj is rotated. Otherwise every selected
    /// object is rotated, as one undo step.
    /// </summary>
    public void SetupXRotation(int _angle)
    {
        if (myObj.isSelected == false)
        {
            SetupXRotation(myObj, _angle);
        }
        else
        {
            MultiselectManager.ApplyToSelectedPOPObjects(
                go =>
                {
                    SetupXRotation(go, _angle);
                }, "Change X rotation", false, true);
        }

        PlanObjectGUI.handler.aligmentUIModule.CheckForEqualDistance();

        UpdateStrings();

        Controls3DManager.handler.UpdateTargetBounds();
    }

    /// <summary>
    /// Groups are wrapped in OnBeginRotate3D and OnEndRotate3D even in 2D. The rotation is applied
    /// as a delta about rotationCenter around the object's own right axis; for example, a current X
    /// of 10 and a target of 30 give a turn of 20.
    /// </summary>
    void SetupXRotation(POPObject go, float angle)
    {
        if (go is GroupControl)
            (go as GroupControl).OnBeginRotate3D();

        GameObject targetGO = in3D ? go.instanceGO : go.gameObject;

        if (targetGO != null)
        {
            angle = FUtilities.ClampFloat(angle, 1);

            float _delta = angle - targetGO.transform.localEulerAngles.x;

            targetGO.transform.RotateAround(go.rotationCenter, targetGO.transform.right, _delta);
        }

        // Non-group objects refresh their stored 3D angles and, in 3D, their 2D state through
        // messages that they may not handle.
        if (go is GroupControl)
            (go as GroupControl).OnEndRotate3D();
        else
        {
            go.SendMessage("UpdateEulerFor3D", SendMessageOptions.DontRequireReceiver);

            if (in3D)
                go.SendMessage("Update2DFrom3D", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Turns every selected object by a relative amount instead of to an absolute angle. In 2D a
    /// current Y of 90 plus 15 gives SetYRotation(105).
    /// </summary>
    public void ChangeYRotationOnDegree(float _degree)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((go) =>
        {
            if (go is UFWallsPlan)
                return;

            if (go is GroupControl)
            {
                if (in3D)
                    (go as GroupControl).OnBeginRotate3D();
                else
                    (go as GroupControl).OnBeginRotation();
            }

            if (in3D && go.instanceGO != null)
            {
                go.instanceGO.transform.RotateAround(go.rotationCenter, go.instanceGO.transform.up, _degree);

                // Checks myObj, not go, so when the shown object is a group no selected object
                // gets Update2DFrom3D here.
                if (!(myObj is GroupControl))
                    go.Update2DFrom3D();
            }
            else
            {
                go.SetYRotation(go.transform.localEulerAngles.y + _degree);
            }

            if (go is GroupControl)
            {
                if(in3D)
                    (go as GroupControl).OnEndRotate3D();
                else 
                    (go as GroupControl).OnEndRotation();
            }
            else
            {
                go.SendMessage("UpdateEulerFor3D", SendMessageOptions.DontRequireReceiver);
            }

        }, "Change Y rotation", false, true);

        PlanObjectGUI.handler.aligmentUIModule.CheckForEqualDistance();

        if (!in3D)
            myObj.SendMessage("UpdateGroupSizes", myObj.transform.eulerAngles.y, SendMessageOptions.DontRequireReceiver);

        if (Controls3DManager.handler != null)
            Controls3DManager.handler.UpdateTargetBounds();

        UpdateStrings();
    }

    /// <summary>
    /// Sets an absolute Y angle on myObj alone, or on every selected object when myObj is selected.
    /// </summary>
    public void SetupYRotation(int _angle)
    {
        if (myObj.isSelected == false)
        {
            SetupYRotation(myObj, _angle);
        }
        else
        {
            MultiselectManager.ApplyToSelectedPOPObjects(
                go =>
                {
                    SetupYRotation(go, _angle);
                }, "Change Y rotation", false, true);
        }

        PlanObjectGUI.handler.aligmentUIModule.CheckForEqualDistance();

        if (!in3D)
            myObj.SendMessage("UpdateGroupSizes", _angle, SendMessageOptions.DontRequireReceiver);

        if (Controls3DManager.handler != null)
            Controls3DManager.handler.UpdateTargetBounds();

        UpdateStrings();
    }

    void SetupYRotation(POPObject go, float angle)
    {
        if (go is GroupControl)
        {
            if (in3D)
                (go as GroupControl).OnBeginRotate3D();
            else
                (go as GroupControl).OnBeginRotation();
        }

        if (in3D && go.instanceGO != null)
        {
            // The delta comes from the plan object's Y angle, while the rotation is applied to the
            // 3D instance; a current 30 and a target 90 turn the instance 60 degrees.
            float _delta = angle - go.transform.localEulerAngles.y;

            go.instanceGO.transform.RotateAround(go.rotationCenter, go.instanceGO.transform.up, _delta);

            if (!(myObj is GroupControl))
                go.Update2DFrom3D();
        }
        else
        {
            // In 2D, or when there is no 3D instance, the angle is set directly.
            go.SetYRotation(angle);
        }

        if (go is GroupControl)
        {
            if (in3D)
                (go as GroupControl).OnEndRotate3D();
            else
                (go as GroupControl).OnEndRotation();
        }
        else
        {
            go.SendMessage("UpdateEulerFor3D", SendMessageOptions.DontRequireReceiver);

            if (in3D)
                go.SendMessage("Update2DFrom3D", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Follows the same selection rules and refresh order as SetupXRotation.
    /// </summary>
    public void SetupZRotation(int _angle)
    {
        if (myObj.isSelected == false)
        {
            SetupZRotation(myObj, _angle);
        }
        else
        {
            MultiselectManager.ApplyToSelectedPOPObjects(
                go =>
                {
                    SetupZRotation(go, _angle);
                }, "Change Z rotation", false, true);
        }

        PlanObjectGUI.handler.aligmentUIModule.CheckForEqualDistance();

        UpdateStrings();
        Controls3DManager.handler.UpdateTargetBounds();
    }

    /// <summary>
    /// Same steps as the per-object X rotation, but the turn is around the target's forward axis
    /// and measured against its local Z angle.
    /// </summary>
    void SetupZRotation(POPObject go, float angle)
    {
        if (go is GroupControl)
            (go as GroupControl).OnBeginRotate3D();

        GameObject targetGO = in3D ? go.instanceGO : go.gameObject;

        if (targetGO != null)
        {
            angle = FUtilities.ClampFloat(angle, 1);

            float _delta = angle - targetGO.transform.localEulerAngles.z;

            targetGO.transform.RotateAround(go.rotationCenter, targetGO.transform.forward, _delta);
        }

        if (go is GroupControl)
            (go as GroupControl).OnEndRotate3D();
        else
        {
            go.SendMessage("UpdateEulerFor3D", SendMessageOptions.DontRequireReceiver);

            if (in3D)
                go.SendMessage("Update2DFrom3D", SendMessageOptions.DontRequireReceiver);
        }
    }
}
