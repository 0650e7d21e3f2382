/*
 * Shows a panel of per-object toggles for the selected POPObject and writes toggle changes back to
 * the objects. SetObject rejects object kinds the panel does not serve. Otherwise it hides the
 * toggles through DisableToggles and turns back on only those that fit the object's kind (hole,
 * window, roof, contour, group) and the current mode flags, loading each value from the object.
 * Most handlers push a new value to every selected object through
 * MultiselectManager.ApplyToSelectedPOPObjects under an undo label. The transformation and
 * customization handlers change only the bound object, bracketing the change with InitURState and
 * CheckAddUR. CheckActiveElements runs last, so the toggle container hides when no toggle in it is
 * active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TogglesUIModule : ObjUIModule
{
    /// <summary>
    /// Its interactable state follows the disable-transformation option. It may be left unassigned,
    /// since every use is null-checked.
    /// </summary>
    public CanvasGroup cgMainBody;

    public Toggle includeToPlan;
    public Toggle dontCut;
    public Toggle tggDontShowOnRender;
    public Toggle tgDontCut360;
    public Toggle alwaysDraw;
    public Toggle showSillToggle;
    public Toggle disableTransformationToogle;
    public Toggle disableCustomizationToogle;
    public Toggle fixScaleAnalogsToggle;
    public Toggle tgCameraVisibility;
    public Toggle tgCutOn360;
    public Toggle tgCutOn3D;
    public Toggle tgDisableOnTour;
    public Toggle splitInSpec;
    public Toggle tgBuildInPlinth;

    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        // Null objects, these kinds and plan-element catalog entries get no toggle panel.
        // CloseModule also hides the toggles through DisableToggles.
        if (_pobj == null || _pobj is Room || _pobj is UFWallsPlan || _pobj is DrawingObject ||
            _pobj is LabelControl || _pobj is Figure2D || _pobj is PolygonalChain
            || _pobj.CatalogGroup == CatalogType.PlanElements || _pobj is SimpleSizeDrawer ||
               _pobj is DrawedTable || _pobj is WallPlanControl)
        {
            CloseModule();
            return;
        }

        // The base binding runs first, and the values below are read from pobj and surfObj after
        // it.
        base.SetObject(_pobj, _myParent, enable);
        // Starting from hidden keeps toggles shown for a previously bound object from staying
        // visible for this one.
        DisableToggles();

        includeToPlan.gameObject.SetActive(true);
        includeToPlan.isOn = surfObj.includeToPlan;

        dontCut.gameObject.SetActive(true);
        dontCut.SetValue(surfObj.DontCut);

        tgDontCut360.gameObject.SetActive(false);

        tggDontShowOnRender.gameObject.SetActive(true);
        tggDontShowOnRender.SetValue(surfObj.DontShowOnReder);

        // Camera visibility is offered only in administrator mode and never for holes.
        tgCameraVisibility.gameObject.SetActive(HiddenControlPanel.AdministaratorModeEnabled && !(_pobj is UFHole));
        tgCameraVisibility.SetValue(surfObj.CameraVisibility);

        tgCutOn360.gameObject.SetActive(false);
        tgCutOn3D.gameObject.SetActive(false);
        tgDisableOnTour.gameObject.SetActive(false);

        // Shown only for groups that have a lot. An object without the option reads as true
        // because of the default passed to GetOption.
        splitInSpec.gameObject.SetActive(pobj is GroupControl && (pobj as GroupControl).lot != null);
        splitInSpec.SetValue(surfObj.GetOption("b_splitInSpec", true));

        // Holes keep none of the plan, cut or render toggles. Windows additionally show the sill
        // toggle, loaded from showSill.
        if (pobj is UFHole)
        {
            includeToPlan.gameObject.SetActive(false);

            dontCut.gameObject.SetActive(false);
            
            tggDontShowOnRender.gameObject.SetActive(false);
            if (pobj is UFWindow)
            {
                UFWindow win = pobj as UFWindow;
                showSillToggle.SetValue(win.showSill);
                showSillToggle.gameObject.SetActive(true);
            }


            
        }
        else if (pobj is RoofObject)
        {
            // Roofs drop includeToPlan and show alwaysDraw instead. Contours below show alwaysDraw
            // but keep includeToPlan.
            includeToPlan.gameObject.SetActive(false);
            alwaysDraw.gameObject.SetActive(true);
            alwaysDraw.SetValue((pobj as RoofObject).alwaysDraw);
        }
        else if (pobj is AdvContour)
        {
            alwaysDraw.SetValue((pobj as AdvContour).alwaysDraw);
            alwaysDraw.gameObject.SetActive(true);
        }
        // Visibility depends on the lot's AllowBuildInPlinth modifier. The checked state depends
        // on whether the option exists, not on its stored value.
        tgBuildInPlinth.gameObject.SetActive(pobj.lot != null && pobj.lot.HasModifier("AllowBuildInPlinth"));
        tgBuildInPlinth.SetValue(pobj is SurfacedObject && (pobj as SurfacedObject).HasOption("b_BuildPlinthIn"));

        // In a master-in-master project the lock options are shown and editable. A set
        // transformation lock also disables the main body and the mirror, delete and clone
        // buttons.
        if (UGlobalParameters.MasterInMasterProject)
        {
            if (disableCustomizationToogle != null)
            {
                disableCustomizationToogle.gameObject.SetActive(true);
                disableCustomizationToogle.isOn = surfObj.GetOption("b_DisableCustomization", false);
            }

            if (disableTransformationToogle != null)
            {
                disableTransformationToogle.gameObject.SetActive(true);
                disableTransformationToogle.isOn = surfObj.GetOption("b_DisableTransformation", false);
                if (cgMainBody != null)
                {
                    cgMainBody.interactable = (!disableTransformationToogle.isOn);
                }
                SetObjectButtonsInteractable(!disableTransformationToogle.isOn);
            }

            if (fixScaleAnalogsToggle != null && fixScaleAnalogsToggle.gameObject != null)
            {
                // With no lot the fix-scale toggle keeps the hidden state set by DisableToggles.
                // With a lot it is shown only for furniture.
                if (myLot != null)
                {
                    fixScaleAnalogsToggle.gameObject.SetActive(myLot.type == CatalogType.Furniture);
                    fixScaleAnalogsToggle.isOn = surfObj.GetOption("b_FixScaleAnalogs", false);
                }
            }
        }
        else
        {
            // Outside that mode the lock toggles are hidden, but a stored transformation lock
            // still takes effect. The buttons are touched here only when the option is set.
            if (disableCustomizationToogle != null)
            {
                disableCustomizationToogle.gameObject.SetActive(false);
            }

            if (disableTransformationToogle != null)
            {
                disableTransformationToogle.gameObject.SetActive(false);
                if (cgMainBody != null)
                {
                    cgMainBody.interactable = (!surfObj.GetOption("b_DisableTransformation", false));
                }

                if (surfObj.GetOption("b_DisableTransformation", false))
                {
                    SetObjectButtonsInteractable(false);
                }
            }

            if (fixScaleAnalogsToggle != null)
            {
                fixScaleAnalogsToggle.gameObject.SetActive(false);
            }
        }

        // Must come after every visibility change above, because it counts the toggles that ended
        // up active.
        CheckActiveElements();
    }

    public override void CloseModule()
    {
        base.CloseModule();
        DisableToggles();
    }

    /// <summary>
    /// Hides the toggles that SetObject turns on case by case. The camera, cut-on-360, cut-on-3D
    /// and tour toggles are set directly in SetObject.
    /// </summary>
    void DisableToggles()
    {
        includeToPlan.gameObject.SetActive(false);
        dontCut.gameObject.SetActive(false);
        tggDontShowOnRender.gameObject.SetActive(false);
        tgDontCut360.gameObject.SetActive(false);
        alwaysDraw.gameObject.SetActive(false);
        showSillToggle.gameObject.SetActive(false);
        disableTransformationToogle.gameObject.SetActive(false);
        disableCustomizationToogle.gameObject.SetActive(false);
        fixScaleAnalogsToggle.gameObject.SetActive(false);
        splitInSpec.gameObject.SetActive(false);

    }

    /// <summary>
    /// Broadcasts to the parent's hierarchy by method name. DontRequireReceiver keeps objects
    /// without these methods from raising an error. Does nothing when no parent is bound.
    /// </summary>
    void SetObjectButtonsInteractable(bool _enable)
    {
        if (myParent == null)
        {
            return;
        }

        myParent.BroadcastMessage("SetMirrorButtonInteractable", _enable, SendMessageOptions.DontRequireReceiver);
        myParent.BroadcastMessage("SetDeleteButtonInteractable", _enable, SendMessageOptions.DontRequireReceiver);
        myParent.BroadcastMessage("SetCloneButtonInteractable", _enable, SendMessageOptions.DontRequireReceiver);
    }

    void CheckActiveElements()
    {
        // The parent is activated first because GetComponentsInChildren without includeInactive
        // skips children of an inactive parent. Counting while it is hidden would always give zero
        // and keep the container hidden.
        includeToPlan.transform.parent.gameObject.SetActive(true);
        includeToPlan.transform.parent.gameObject.SetActive(
            includeToPlan.transform.parent.gameObject.GetComponentsInChildren<Toggle>().Length != 0);
    }

    /// <summary>
    /// Each handler like this applies the value to all selected objects as one undoable step
    /// labelled "Change POPObject".
    /// </summary>
    public void OnIncludeToPlan(bool _incl)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((System.Action<POPObject>) ((POPObject go) =>
        {
            go.includeToPlan = _incl;
        }), "Change POPObject");
    }

    /// <summary>
    /// Each selected object is cast to SurfacedObject before the call. The same holds for the later
    /// handlers that use this cast.
    /// </summary>
    public void OnDontShowOnRedner(bool _val)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((System.Action<POPObject>) ((POPObject go) =>
        {
            (go as SurfacedObject).OnDontShowOnRednerChange(_val);
        }), "Change POPObject");
    }

    public void OnSplitInSpec(bool _value)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((System.Action<POPObject>) ((POPObject go) =>
        {
            (go as SurfacedObject).SetOption("b_splitInSpec", _value);
        }), "Change POPObject");
    }

    /// <summary>
    /// The option key comes out as "b_dontShowOn_uploadtour".
    /// </summary>
    public void OnDontShowOnTour(bool _val)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((System.Action<POPObject>) ((POPObject go) =>
        {
            (go as SurfacedObject).SetOption(
                string.Format("b_dontShowOn_{0}", "uploadtour"), _val);
        }), "Change POPObject");
    }

    public void OnCameraVisibility(bool _val)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((System.Action<POPObject>) ((POPObject go) =>
        {
            (go as SurfacedObject).CameraVisibility = _val;
        }), "Change POPObject");
    }

    public void OnDontCut(bool _val)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((System.Action<POPObject>) ((POPObject go) =>
        {
            // SendMessage by name skips objects that have no SetDontCutValue handler, because of
            // DontRequireReceiver.
            go.SendMessage("SetDontCutValue", _val, SendMessageOptions.DontRequireReceiver);
        }), "Change POPObject");
    }

    public void OnDontCut360(bool _val)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((System.Action<POPObject>) ((POPObject go) =>
        {
            (go as SurfacedObject).OnDontCutOn360Change(_val);
        }), "Change POPObject");
    }

    public void OnCut360(bool _val)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((System.Action<POPObject>) ((POPObject go) =>
        {
            (go as SurfacedObject).CutOn360 = _val;
        }), "Change POPObject");
    }

    public void OnCut3D(bool _val)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((System.Action<POPObject>) ((POPObject go) =>
        {
            (go as SurfacedObject).CutOn3D = _val;
        }), "Change POPObject");
    }

    /// <summary>
    /// Works on selected holes whose lot carries AllowBuildInPlinth and ignores other selected
    /// objects. The undo command is inserted before the coroutine starts applying the change, even
    /// when the list is empty.
    /// </summary>
    public void OnBuildInPlinth(bool _val)
    {
        List<UFHole> holesList = new List<UFHole>();
        foreach (var u in MultiselectManager.GetSelectedPOPobjects())
        {
            if ((u as UFHole) != null && u.lot.HasModifier("AllowBuildInPlinth"))
            {
                holesList.Add(u as UFHole);
            }
        }

        UndoRedo.InsertIntoUndoRedo(new URChangeHoleBuildInPlinth(holesList, _val));
        CommonHelper.RunCoroutine(UFWallsSolid.SetBuildInPlinthForHoles(holesList, _val));
    }


    /// <summary>
    /// Only roofs and contours are changed, and only when their value differs. The undo label is
    /// the translated "undo.actions" word.
    /// </summary>
    public void OnAlwaysDraw(bool _val)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((System.Action<POPObject>) ((POPObject go) =>
        {
            if (go is RoofObject)
            {
                RoofObject rf1 = go as RoofObject;
                if (rf1.alwaysDraw != _val)
                {
                    rf1.alwaysDraw = _val;
                }
            }

            if (go is AdvContour)
            {
                AdvContour ct1 = go as AdvContour;
                if (ct1.alwaysDraw != _val)
                {
                    ct1.alwaysDraw = _val;
                }
            }
        }), LanguageManager.GetTranslateWord("undo.actions"));
    }

    public void OnShowSill(bool _show)
    {
        MultiselectManager.ApplyToSelectedPOPObjects((System.Action<POPObject>) ((POPObject go) =>
        {
            // BroadcastMessage reaches the object and its children, so a sill handler on a child
            // component also receives it.
            go.BroadcastMessage("OnShowSill", _show, SendMessageOptions.DontRequireReceiver);
        }), "Change show sill for window");
    }

    /// <summary>
    /// Acts only on the bound object, not the whole selection. InitURState before the changes and
    /// CheckAddUR after them wrap option, UI lock and isTransformable into one undo step.
    /// </summary>
    public void OnDisableTransformationChange(bool _b)
    {
        if (!(pobj is SurfacedObject))
        {
            return;
        }

        SurfacedObject furn = pobj as SurfacedObject;
        furn.InitURState();
        furn.SetOption("b_DisableTransformation", _b);
        if (cgMainBody != null)
        {
            cgMainBody.interactable = (!_b);
        }

        SetObjectButtonsInteractable(!_b);
        furn.isTransformable = (!_b);
        furn.CheckAddUR();
    }

    /// <summary>
    /// Same undo bracket as the transformation handler, and isCustomable is kept as the inverse of
    /// the option.
    /// </summary>
    public void OnDisableCustomizationChange(bool _b)
    {
        if (!(pobj is SurfacedObject))
        {
            return;
        }

        SurfacedObject furn = pobj as SurfacedObject;
        furn.InitURState();
        furn.SetOption("b_DisableCustomization", _b);
        furn.isCustomable = (!_b);
        furn.CheckAddUR();
    }

    public void OnFixScaleAnalogsChange(bool _b)
    {
        // The guard checks only the bound object, but the option is then written to every selected
        // object.
        if (!(pobj is SurfacedObject))
        {
            return;
        }

        MultiselectManager.ApplyToSelectedPOPObjects(go => (go as SurfacedObject).SetOption("b_FixScaleAnalogs", _b), "Change POPObject");
    }

    public void OnBlockedToggle(bool _val)
    {
        if (pobj is RoofObject)
        {
            RoofObject ro = pobj as RoofObject;
            // When the value is unchanged the undo bracket is skipped, so no undo state is
            // captured.
            if (ro.isBlocked != _val)
            {
                ro.InitURState();
                ro.isBlocked = _val;
                ro.CheckAddUR();
            }
        }
    }
    public void OnCanBeEdited(bool _val)
    {
        // Only furniture controls react. The change goes through OnCanBeEditedChange inside an
        // undo bracket.
        if (pobj is FurnitureControl)
        {
            FurnitureControl fc = pobj as FurnitureControl;
            fc.InitURState();
            fc.OnCanBeEditedChange(_val);
            fc.CheckAddUR();
        }
    }
}
