/*
 * Builds an additional-settings panel with five toggles for plan inclusion, render visibility,
 * render cutting, camera visibility and splitting in the specification. UpdateValues loads each
 * toggle without firing its handler. Each handler writes the choice back, either to a lone object
 * inside an undo bracket or to every selected object through MultiselectManager. Two toggles show
 * the inverse of the stored flags DontCut and DontShowOnReder.
 */
using UnityEngine;

using UnityEngine.UIElements;

public class UITObjTogglesModule : UITObjCommonModule
{
    private PSimpleToggle showOnPlan;
    private PSimpleToggle showOnRender;
    private PSimpleToggle dontCut;
    private PSimpleToggle camVisibility;
    private PSimpleToggle splitInSpec;

    /// <summary>
    /// Unlike the size module, base.Init runs before main is created from the template.
    /// </summary>
    public override void Init(VisualElement _parent)
    {
        if (inited)
            return;
        
        base.Init(_parent);
        
        main = UXMLElements.DefaultElements.objTogglesModule.Instantiate().Q<VisualElement>("RootPanel");
        GetElements();
    }

    private void GetElements()
    {
        //caption
        UITTranslationsManager.BindLabel(main.Q<Label>("Caption"), "additional settings");
        
        //toggles
        showOnPlan = new PSimpleToggle();
        showOnPlan.Init(main.Q<VisualElement>("showOnPlan"), false, OnShowOnPlan, "include to plan");
        
        showOnRender = new PSimpleToggle();
        showOnRender.Init(main.Q<VisualElement>("showOnRender"), false, OnShowOnRender, "show on render");
        
        dontCut = new PSimpleToggle();
        // The "cut on render" toggle is the inverse of DontCut, so OnDontCut stores the negated
        // value.
        dontCut.Init(main.Q<VisualElement>("dontCut"), false, OnDontCut, "cut on render");
        
        camVisibility = new PSimpleToggle();
        camVisibility.Init(main.Q<VisualElement>("camVisibility"), false, OnCameraVisibility, "Camera visibility");
        
        splitInSpec = new PSimpleToggle();
        splitInSpec.Init(main.Q<VisualElement>("splitInSpec"), false, OnSplitInSpec, "split in specification");
        
        // The info button next to the split toggle opens a banner keyed "info.splitinspec".
        splitInSpec.main.Q<PIconButton>("About-button").clicked += () => {  ReleaseNoteManager.ShowInfoPointBanner("info.splitinspec");};
    }

    public override void Show(POPObject pObject)
    {
        base.Show(pObject);
        UpdateValues();
    }

    /// <summary>
    /// SetValueWithoutNotify keeps loading from firing handlers and adding undo steps. Camera
    /// visibility appears only in administrator mode and never for holes. The split toggle appears
    /// only for groups with a lot, and it reads as true when the option is absent.
    /// </summary>
    public override void UpdateValues()
    {
        base.UpdateValues();
        showOnPlan.SetValueWithoutNotify(myObj.includeToPlan);
        dontCut.SetValueWithoutNotify(myObj.DontCut == false);
        showOnRender.SetValueWithoutNotify(surfObject.DontShowOnReder == false);
        
        camVisibility.main.SetVisible(HiddenControlPanel.AdministaratorModeEnabled && !(myObj is UFHole));
        camVisibility.SetValueWithoutNotify(surfObject.CameraVisibility);
        
        splitInSpec.main.SetVisible(myObj is GroupControl && (myObj as GroupControl).lot != null);
        splitInSpec.SetValueWithoutNotify(surfObject.GetOption("b_splitInSpec", true));
    }

    private void OnShowOnPlan(bool _value)
    {
        if(!myObj.isSelected)
        {
            myObj.InitURState();
            myObj.includeToPlan = _value;
            myObj.CheckAddUR();
        }
        else
        {
            MultiselectManager.ApplyToSelectedPOPObjects(go => go.includeToPlan = _value, "Change POPObject");
        }
    }
    
    private void OnShowOnRender(bool _value)
    {
        if(!myObj.isSelected)
        {
            myObj.InitURState();
            surfObject.DontShowOnReder = !_value;
            myObj.CheckAddUR();
        }
        else
        {
            // With a selection, the change goes through OnDontShowOnRednerChange on each object
            // cast to SurfacedObject, rather than setting the property directly.
            MultiselectManager.ApplyToSelectedPOPObjects(go => (go as SurfacedObject).OnDontShowOnRednerChange(!_value), "Change POPObject");
        }
    }
    
    
    /// <summary>
    /// Split and camera visibility always go through the selection path, with no single-object undo
    /// bracket.
    /// </summary>
    private void OnSplitInSpec(bool _value)
    {
        MultiselectManager.ApplyToSelectedPOPObjects(go => (go as SurfacedObject).SetOption("b_splitInSpec", _value), "Change POPObject");
    }
    
    private void OnDontCut(bool _value)
    {
        if(!myObj.isSelected)
        {
            myObj.InitURState();
            myObj.DontCut = !_value;
            myObj.CheckAddUR();
        }
        else
        {
            // With a selection, the change is sent as a SetDontCutValue message, so objects
            // without that receiver keep their value.
            MultiselectManager.ApplyToSelectedPOPObjects(go => go.SendMessage("SetDontCutValue", !_value, SendMessageOptions.DontRequireReceiver), "Change POPObject");
        }
    }
    
    private void OnCameraVisibility(bool _value)
    {
        MultiselectManager.ApplyToSelectedPOPObjects(go => (go as SurfacedObject).CameraVisibility = _value, "Change POPObject");
    }
}
