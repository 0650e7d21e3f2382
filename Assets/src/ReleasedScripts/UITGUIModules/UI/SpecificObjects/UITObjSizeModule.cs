/*
 * Builds the size panel for a selected plan object from a UXML template. It holds width, height,
 * length and, for roofs only, thickness fields, plus a proportional-constrain toggle and buttons
 * that add dimension lines or reset sizes. Show calls UpdateValues, which caches the object's
 * fixRadius and fixWidthAndLength flags, picks a setup routine by object type and fills the
 * fields. Each field's onChange either scales the object proportionally through SetupScale when
 * constrain is on, or runs a per-axis setter. A setter acts on the lone object inside an undo
 * bracket, or on every selected object through MultiselectManager. Setters reach objects with
 * SendMessage, so an object without a matching receiver is left unchanged.
 */
using System;
using UnityEngine;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

using UnityEngine.UIElements;

public class UITObjSizeModule : UITObjCommonModule
{
    //CAPTION
    //SIZE
    private PFloatInputBlok widthInput;
    private PFloatInputBlok heightInput;
    private PFloatInputBlok lengthInput;
    private PFloatInputBlok thicknessInput;
    private PToggleContainer constrainToggle;
    private PIconButton addSizesButton;
    private PIconButton resetButton;

    private VisualElement captionBlok;
    /// <summary>
    /// Guarded by inited so the template is instantiated only once; main and all field bindings are
    /// set up before base.Init receives the parent.
    /// </summary>
    public override void Init(VisualElement _parent) 
    {
        if (inited)
            return;

        main = UXMLElements.DefaultElements.objSizeModule.Instantiate().Q<VisualElement>("RootPanel");
        GetElements();

        base.Init(_parent);
    }

    /// <summary>
    /// Write-only; the null check lets callers set it before Init has created the button.
    /// </summary>
    public bool ShowResetButton
    {
        set
        {
            if (resetButton != null)
                resetButton.SetVisible(value);
        }
    }
    
    public bool ShowSizesButton
    {
        set
        {
            if (addSizesButton != null)
                addSizesButton.SetVisible(value);
        }
    }

    /// <summary>
    /// Cached from the object by UpdateValues and read by the setters later, so they reflect the
    /// object as of the last UpdateValues call.
    /// </summary>
    private bool fixedScale;
    private bool setupRadius;
    
    private void GetElements()
    {
        //caption
        captionBlok = main.Q<VisualElement>("CaptionBlok");
        UITTranslationsManager.BindLabel(captionBlok.Q<Label>("caption"), "50_sizes");
        
        //width
        widthInput = new PFloatInputBlok(main.Q<VisualElement>("WidthInput"));
        UITTranslationsManager.BindLabel(widthInput.caption, "32_width");
        widthInput.myField.onChange += OnChangeWidth;
        // Each size field is limited to 0.001..1000, so the field itself never hands a zero or
        // negative value to the change handlers.
        widthInput.myField.MinValue = 0.001f;
        widthInput.myField.MaxValue = 1000;
        
        //height
        heightInput = new PFloatInputBlok(main.Q<VisualElement>("HeightInput"));
        UITTranslationsManager.BindLabel(heightInput.caption, "31_height");
        heightInput.myField.onChange += OnChangeHeight;
        heightInput.myField.MinValue = 0.001f;
        heightInput.myField.MaxValue = 1000;
        
        //length
        lengthInput = new PFloatInputBlok(main.Q<VisualElement>("LengthInput"));
        UITTranslationsManager.BindLabel(lengthInput.caption, "78_length");
        lengthInput.myField.onChange += OnChangeLength;
        lengthInput.myField.MinValue = 0.001f;
        lengthInput.myField.MaxValue = 1000;
        
        //thickness
        thicknessInput = new PFloatInputBlok(main.Q<VisualElement>("ThicknessInput"));
        UITTranslationsManager.BindLabel(thicknessInput.caption, "thickness");
        thicknessInput.myField.onChange += OnChangeThickness;
        thicknessInput.myField.MinValue = 0.001f;
        thicknessInput.myField.MaxValue = 1000;
        
        //constrain
        constrainToggle = main.Q<PToggleContainer>("constraintoggle");
        var icon = constrainToggle.Q<VisualElement>("icon");
        // Swaps the two icon classes so exactly one of constrainoff-16 and constrainon-16 is
        // active, matching the toggle state.
        constrainToggle.onChangeState += () =>
        {
            icon.EnableInClassList("constrainoff-16", !constrainToggle.Value);
            icon.EnableInClassList("constrainon-16", constrainToggle.Value);
        };
        // The constrain state is stored on the surfaced object as option b_constrain, so it
        // survives reselecting the object.
        constrainToggle.onValueChanged += OnConstrain;
        
        //Add sizes
        addSizesButton = captionBlok.Q<PIconButton>("addsizesbutton");
        addSizesButton.clicked += AddSizes;
        
        //Reset sizes
        resetButton = captionBlok.Q<PIconButton>("resetsizesbutton");
        resetButton.clicked += ResetSizes;
    }

    public override void Show(POPObject pObject, bool in3D)
    {
        base.Show(pObject, in3D);
        UpdateValues();
        
    }
    /// <summary>
    /// Field values are refreshed before the type branch. The constrain toggle is disabled whenever
    /// the object is fixed-scale. Thickness is hidden here and only SetRoofData shows it again. Any
    /// object type not listed hides the whole module.
    /// </summary>
    public override void UpdateValues()
    {
        UpdateStrings();
        
        setupRadius = myObj.fixRadius;
        fixedScale = myObj.fixWidthAndLength;
        
        if (surfObject != null)
        {
            // The toggle shows on only when the stored option is true and the object is not
            // fixed-scale.
            constrainToggle.SetValue(surfObject.GetOption("b_constrain", false) && !fixedScale, false);
        }

        constrainToggle.SetEnabled(!fixedScale);
        thicknessInput.main.SetVisible(false);

        if (myObj is FurnitureControl || myObj is LightSourceControl || myObj is AdvContour)
        {
            SetStartFurnitureData();
        }
        else
        if (myObj is GroupControl)
        {
            SetStartGroupData();
        }
        else
        if (myObj is UFHole)
        {
            SetUFHoleData();
            // Hole sizes can only be edited in 2D; in 3D the whole panel is disabled.
            main.SetEnabled(!URGui.in3D);
        }
        else
        if (myObj is RoofObject)
        {
            SetRoofData();
        }
        else
            Hide();
        
        // Runs after the type branch, so it overrides the button state set in
        // SetStartFurnitureData. For example, an AdvContour in 2D with a single selection ends up
        // enabled here.
        addSizesButton.SetEnabled(URGui.in2D && MultiselectManager.GetSelectedPOPobjects().Count < 2);
    }

    private void SetStartFurnitureData()
    {
        addSizesButton.SetEnabled(!(myObj is AdvContour));
        
        // Height is only shown and unlocked when no multiselect drawing is active; otherwise the
        // height field keeps its previous state.
        if (MultiselectManager.hasMultiselectDrawing == false)
        {
            heightInput.main.SetEnabled(myLot.HasModifier("CHeightOption"));
            UpdateHeightString(myObj.Size.y);
            
            if (myObj is AdvContour && URGui.in3D == true)
                heightInput.main.SetEnabled(false);
        }

        widthInput.main.SetEnabled(myLot.HasModifier("ResizeOption"));
        lengthInput.main.SetEnabled(myLot.HasModifier("ResizeOption"));

        UpdateWidthString(myObj.Size.x);
        UpdateLengthString(myObj.Size.z);

        // Radius objects keep length equal to width. For example, width 0.6 shows length 0.6, and
        // the length field is locked.
        if (setupRadius == true)
        {
            lengthInput.main.SetEnabled(false);
            UpdateLengthString(myObj.Size.x);
        }

        if (fixedScale == true)
        {
            lengthInput.main.SetEnabled(false);
        }
    }
    private void SetStartGroupData()
    {
        // Without a 3D instance or a clicked object, the method returns early and the fields keep
        // the values from UpdateStrings. Otherwise all sizes are shown read-only, because groups
        // are not resized here.
        if ((URGui.in3D ? myObj.instanceGO : clickedGO) == null)
            return;

        constrainToggle.SetEnabled(false);
        widthInput.main.SetEnabled(false);
        lengthInput.main.SetEnabled(false);
        heightInput.main.SetEnabled(false);

        UpdateWidthString(myObj.Size.x);
        UpdateLengthString(myObj.Size.z);
        UpdateHeightString(myObj.Size.y);
    }
    private void SetUFHoleData()
    {
        var ufHole = myObj as UFHole;
        
        widthInput.main.SetEnabled(true);
        UpdateWidthString(ufHole.realWidth);
        
        heightInput.main.SetEnabled(true);
        UpdateHeightString(ufHole.height);
        
        // These modifier checks override the unconditional enables just above.
        widthInput.main.SetEnabled(myLot.HasModifier("ResizeOption"));
        heightInput.main.SetEnabled(myLot.HasModifier("CHeightOption"));
    }
    /// <summary>
    /// Reuses the furniture setup, then replaces the height with the roof's own height. Model roofs
    /// lock both height and thickness; other roofs lock height only when the tilt angle is fixed.
    /// </summary>
    private void SetRoofData()
    {
        SetStartFurnitureData();
        var roofObject = myObj as RoofObject;
        
        //thickness data
        thicknessInput.main.SetVisible(true);
        thicknessInput.myField.MetricValue = roofObject.thickness;
        
        UpdateHeightString(roofObject.getHeight);
        if (roofObject.type == RoofObject.RoofType.model)
        {
            heightInput.main.SetEnabled(false);
            thicknessInput.main.SetEnabled(false);
        }
        else
        {
            heightInput.main.SetEnabled(!roofObject.fixTiltAngle);
            thicknessInput.main.SetEnabled(true);
        }
    }

    private void UpdateStrings()
    {
        if (myObj is UFHole)
        {
            UFHole hole = myObj as UFHole;
            UpdateWidthString(hole.realWidth);
            UpdateHeightString(hole.height);
        }
        else
        {
            UpdateHeightString(myObj.Size.y);
            UpdateWidthString(myObj.Size.x);
            UpdateLengthString(myObj.Size.z);
        }
    }

    //FLOAT FIELD VALUES
    private void UpdateWidthString(float _val)
    {
        var selectedObjects = MultiselectManager.GetSelectedPOPobjects();
        for (var i = 0; i < selectedObjects.Count; i++)
            if (!Extensions.Approximately(myObj.Size.x, selectedObjects[i].Size.x, 0.001f))
            {
                widthInput.myField.showMixedValue = true;
                DevDebug.Log("Need to set MIXED");
                return;
            }

        widthInput.myField.showMixedValue = false;
        widthInput.myField.MetricValue = _val;
    }
    private void UpdateHeightString(float _val)
    {
        var selectedObjects = MultiselectManager.GetSelectedPOPobjects();
        for (var i = 0; i < selectedObjects.Count; i++)
            if (!Extensions.Approximately(myObj.Size.y, selectedObjects[i].Size.y, 0.001f))
            {
                heightInput.myField.showMixedValue = true;
                return;
            }

        heightInput.myField.showMixedValue = false;
        heightInput.myField.MetricValue = _val;
    }
    private void UpdateLengthString(float _val)
    {
        var selectedObjects = MultiselectManager.GetSelectedPOPobjects();
        for (var i = 0; i < selectedObjects.Count; i++)
            if (!Extensions.Approximately(myObj.Size.z, selectedObjects[i].Size.z, 0.001f))
            {
                lengthInput.myField.showMixedValue = true;
                return;
            }

        lengthInput.myField.showMixedValue = false;
        lengthInput.myField.MetricValue = _val;
    }
    
    //BUTTON ACTIONS
    private void ResetSizes()
    {
        // Sends ToDefaultThisMan to every selected object under one undo label, then refreshes the
        // frame so the change is drawn.
        MultiselectManager.ApplyToSelectedPOPObjects(go => { go.SendMessage(@"ToDefaultThisMan", SendMessageOptions.DontRequireReceiver); },
            LanguageManager.GetTranslateWord(@"undo.actions"));
        
        SettingsOption.UpdateFrame();
    }
    private void AddSizes()
    {
        if(myObj != null)
        {
            myObj.GenerateDimensionLinesForThisObject();
        }
    }

    //sizes---------!
    private void OnConstrain(bool val)
    {
        if (surfObject != null)
        {
            surfObject.SetOption("b_constrain", val);
        }
    }
    /// <summary>
    /// With constrain on, the new width is turned into a ratio against the current width: 2 → 3
    /// gives a coefficient of 1.5, applied to every enabled axis. All fields are then refreshed.
    /// Otherwise an unselected object is changed between InitURState and CheckAddUR so one undo
    /// step is recorded, while a selected one applies the width to the whole selection.
    /// </summary>
    private void OnChangeWidth(float _width)
    {
        if (constrainToggle.Value)
        {
            SetupScale(_width / myObj.Size.x);
            UpdateStrings();
            return;
        }

        if(!myObj.isSelected)
        {
            myObj.InitURState();
            SetupWidthToObject(myObj, _width);
            myObj.CheckAddUR();
        }
        else
        {
            MultiselectManager.ApplyToSelectedPOPObjects(go => { SetupWidthToObject(go, _width); }, "Change object width");
        }

        if (setupRadius == true)
        {
            UpdateLengthString(_width);
        }
    }
    /// <summary>
    /// Objects whose lot lacks ResizeOption are skipped; a null lot is allowed through. Size is
    /// read from the transform so untouched axes keep their real values. Radius objects get the
    /// width on both x and z. Fixed-scale objects scale length with width: real z 2, Size.x 1, new
    /// width 1.5 gives z = 2 × 1.5 = 3.
    /// </summary>
    private void SetupWidthToObject(POPObject go, float _width)
    {
        if (go.lot != null && !go.lot.HasModifier("ResizeOption"))
            return;

        var realSize = ResizeOption.GetRealSize(go.transform);
        if(setupRadius == true)
        {
            go.SendMessage("SetupSize", new Vector3(_width, realSize.y, _width), SendMessageOptions.DontRequireReceiver);
        }
        else if (fixedScale == true)
        {
            realSize.z *= _width / go.Size.x;
            go.SendMessage("SetupSize", new Vector3(_width, realSize.y, realSize.z), SendMessageOptions.DontRequireReceiver);
            UpdateLengthString(realSize.z);
        }
        else
        {
            go.SendMessage("SetupSize", new Vector3(_width, realSize.y, realSize.z), SendMessageOptions.DontRequireReceiver);
        }
        // Both views are refreshed and the enclosing group recomputes its size, so group bounds
        // follow the child.
        go.SendMessage("Update3DScaleSimple", SendMessageOptions.DontRequireReceiver);
        go.SendMessage("Update2DView", SendMessageOptions.DontRequireReceiver);
        if (go.inGroup)
            go.myGroup.UpdateSize();
    }

    private void OnChangeHeight(float _height)
    {
        if (constrainToggle.Value)
        {
            SetupScale(_height / myObj.Size.y);
            UpdateStrings();
            return;
        }

        if (!myObj.isSelected)
        {
            myObj.InitURState();
            SetupHeightToObject(myObj, _height);
            myObj.CheckAddUR();
        }
        else
        {
            MultiselectManager.ApplyToSelectedPOPObjects(go => SetupHeightToObject(go, _height), "Change object height");
        }

        // After a height change the alignment module rechecks equal distances; the width handler
        // does not do this.
        PlanObjectGUI.handler.aligmentUIModule.CheckForEqualDistance();
    }

    /// <summary>
    /// Gated by CHeightOption rather than ResizeOption. It sends SetupHeight and, unlike the width
    /// and length setters, does not refresh the 2D view or the group size.
    /// </summary>
    private void SetupHeightToObject(POPObject go, float _height)
    {
        if (go.lot != null && !go.lot.HasModifier("CHeightOption"))
            return;

        var realSize = ResizeOption.GetRealSize(go.transform);
        go.SendMessage("SetupHeight", new Vector3(realSize.x, _height, realSize.z), SendMessageOptions.DontRequireReceiver);
        go.SendMessage("Update3DScaleSimple", SendMessageOptions.DontRequireReceiver);
    }

    private void OnChangeLength(float _length)
    {
        if (constrainToggle.Value)
        {
            SetupScale(_length / myObj.Size.z);
            UpdateStrings();
            return;
        }

        if(!myObj.isSelected)
        {
            myObj.InitURState();
            SetupLengthToObject(myObj, _length);
            myObj.CheckAddUR();
        }
        else
        {
            MultiselectManager.ApplyToSelectedPOPObjects(go => SetupLengthToObject(go, _length), "Change object length");
        }

        PlanObjectGUI.handler.aligmentUIModule.CheckForEqualDistance();
    }
    /// <summary>
    /// Same lot gate and refresh steps as the width setter, but only z changes, with no radius or
    /// fixed-scale handling.
    /// </summary>
    private void SetupLengthToObject(POPObject go, float _length)
    {
        if (go.lot != null && !go.lot.HasModifier("ResizeOption"))
            return;

        var realSize = ResizeOption.GetRealSize(go.transform);
        go.SendMessage("SetupSize", new Vector3(realSize.x, realSize.y, _length), SendMessageOptions.DontRequireReceiver);
        go.SendMessage("Update3DScaleSimple", SendMessageOptions.DontRequireReceiver);
        go.SendMessage("Update2DView", SendMessageOptions.DontRequireReceiver);
        if (go.inGroup)
            go.myGroup.UpdateSize();
    }

    /// <summary>
    /// Same undo pattern as the per-axis handlers: bracket a lone object, or apply to the whole
    /// selection under one label.
    /// </summary>
    private void SetupScale(float _coef)
    {
        if (!myObj.isSelected)
        {
            myObj.InitURState();
            SetupScaleToObject(myObj, _coef);
            myObj.CheckAddUR();
        }
        else
        {
            MultiselectManager.ApplyToSelectedPOPObjects(go => SetupScaleToObject(go, _coef), "Change object scale");
        }
    }
    
    /// <summary>
    /// Only axes whose field is currently enabled are multiplied, so locked axes keep their size.
    /// For example, Size (1,2,3) with coefficient 2 and height disabled becomes (2,2,6). The same
    /// vector goes to both SetupSize and SetupHeight, with no lot modifier check.
    /// </summary>
    private void SetupScaleToObject(POPObject go, float _coef)
    {
        var _vec = go.Size;
        if(heightInput.main.enabledSelf)
            _vec.y *= _coef;
        
        if(widthInput.main.enabledSelf)
            _vec.x *= _coef;
        
        if(lengthInput.main.enabledSelf)
            _vec.z *= _coef;
        
        go.SendMessage("SetupSize", _vec, SendMessageOptions.DontRequireReceiver);
        go.SendMessage("SetupHeight", _vec, SendMessageOptions.DontRequireReceiver);
        go.SendMessage("Update3DScaleSimple", SendMessageOptions.DontRequireReceiver);
        if (go.inGroup)
            go.myGroup.UpdateSize();
    }

    /// <summary>
    /// The value is clamped to 0..100 and written back so the field shows the clamped value. It is
    /// then always applied to the whole selection, with no single-object branch.
    /// </summary>
    private void OnChangeThickness(float _thickness)
    {
        _thickness = Mathf.Clamp(_thickness, 0, 100);
        thicknessInput.myField.MetricValue = _thickness;
        MultiselectManager.ApplyToSelectedPOPObjects(go => go.SendMessage("SetupThickness", _thickness, SendMessageOptions.DontRequireReceiver), "Change roof thickness");
    }
}
