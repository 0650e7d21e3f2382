/*
 * Lets the user swap the 2D plan icon of a selected furniture piece for a plan-element lot.
 * SetObject refuses anything that is not a FurnitureControl, and it also refuses in 3D mode, for
 * plan elements themselves and while groups are multi-selected. Otherwise it resets the preview
 * and reads the current icon option through ViewManager.GetSVGViewOption. If an option is found,
 * it fetches the lot by id and loads its 54-pixel preview asynchronously. The toggle and the
 * catalog picker write the option to every selected object under the undo label "Change object
 * icon", while mirror and rotate change only fc. currentPlanElLot, the mirror flag and the angle
 * are shared by all these handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PlanIconUIModule : ObjUIModule
{
    public LayoutElement planIconElement;
    public Toggle       replacePlanIcon;
    public Image        planIconPreview;
    public GameObject   choosePlanReplacementButton;
    public GameObject   settingsRoot;
    
    private FurnitureControl fc;
	private bool planElementMirrored           = false;
    private float planElementRotAngle           = 0;

	private Lot currentPlanElLot = null;
	
	/// <summary>
	/// Close action returned by the replacements catalog; it is non-null only while that window is
	/// open from this panel.
	/// </summary>
	private Action closeReplacementsCallback;

    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        if (!(_pobj is FurnitureControl) || URGui.in3D || _pobj.CatalogGroup == CatalogType.PlanElements ||
            MultiselectManager.hasMultiSelectedGroups)
        {
            CloseModule();
            return;
        }

        // Clearing before the base call drops the lot of the previously shown object, so the
        // handlers below act on nothing until the lookup in UpdateFCPlanPreview fills it again.
        ClearData();
        base.SetObject(_pobj, _myParent, enable);
        fc = _pobj as FurnitureControl;
        UpdateFCPlanPreview();
    }

    public override void CloseModule()
    {
        base.CloseModule();
        ClearData();
    }

    private void ClearData()
    {
	    currentPlanElLot = null;
	    planIconPreview.gameObject.SetActive(false);
	    choosePlanReplacementButton.SetActive(true);
    }

    public void UpdateFCPlanPreview()
    {
	    string uid = "";
	    // planElementMirrored is passed by ref, so the call receives its current value, while uid
	    // and the angle are pure outputs.
	    if (ViewManager.GetSVGViewOption(fc, out uid, ref planElementMirrored, out planElementRotAngle))
	    {
		    replacePlanIcon.SetValue(true);
		    settingsRoot.SetActive(true);
		    // 107 is the expanded height that fits the icon settings; 43 is the collapsed height
		    // used when no replacement is set.
		    planIconElement.minHeight = 107;
		    planIconPreview.gameObject.SetActive(false);
		    choosePlanReplacementButton.SetActive(true);
		    
		    CommonHelper.RunCoroutine(CatalogObjectStatic.GetLotsByIds
		    (
			    new List<string>() { uid },
			    delegate (SearchLotsResult _res)
			    {
				    // An empty lookup leaves the preview hidden and the choose button visible, as
				    // ClearData set them.
				    if (_res.lots == null || _res.lots.Count <= 0)
				    {
					    return;
				    }
				    
                    currentPlanElLot = _res.lots[0];
                    CommonHelper.RunCoroutine(currentPlanElLot.LoadPreviewImage(54),
					    () =>
					    {
						    planIconPreview.gameObject.SetActive(true);
						    choosePlanReplacementButton.SetActive(false);
                            // The field is checked again because ClearData can null it while the
                            // preview is still loading.
                            if(currentPlanElLot != null)
                            {
                                planIconPreview.SetTextureToImage(currentPlanElLot.GetPreviewImage(54) as Texture2D);
							}
					    }
					);
			    }
		    ));
        }
	    else
	    {
		    replacePlanIcon.SetValue(false);
		    settingsRoot.SetActive(false);
		    planIconElement.minHeight = 43;
	    }
    }

    public void OnChangeReplacePlanIcon(bool _val)
    {
	    if (_val)
	    {
		    planIconElement.minHeight = 107;
		    // With no lot chosen yet, turning the toggle on only expands the panel; nothing is
		    // written until a lot is picked in OnChooseIconForPlan.
		    if (currentPlanElLot != null)
		    {
			    MultiselectManager.ApplyToSelectedPOPObjects((POPObject go) =>
			    {
				    FurnitureControl ufc = go as FurnitureControl;
				    if (ufc == null)
				    {
					    return;
				    }
                    
				    ViewManager.SetSVGViewOption(ufc,  currentPlanElLot.id, planElementMirrored, planElementRotAngle);
				    ufc.Create2DViewCounter();
				    
			    }, "Change object icon");
			    UpdateFCPlanPreview();
		    }
	    }
	    else
	    {
		    planIconElement.minHeight = 43;
		    
		    // Turning the toggle off removes the option from every selected FurnitureControl and
		    // skips other selected object types.
		    MultiselectManager.ApplyToSelectedPOPObjects((POPObject go) =>
		    {
			    FurnitureControl ufc = go as FurnitureControl;
			    if (ufc == null)
			    {
				    return;
			    }

			    ViewManager.RemoveSVGViewOption(ufc);
			    ufc.Create2DViewCounter();
		    }, "Change object icon");
	    }
    }

    public void OnChooseIconForPlan()
    {
	    StartCoroutine(WaitForCatalogInit());
    }

    private IEnumerator WaitForCatalogInit()
    {
	    // Opening the replacements catalog is deferred by one frame.
	    yield return null;

	    // The on-close delegate clears the stored action, so CallReplacementsClose does not invoke
	    // a window that is already closed.
	    closeReplacementsCallback = UITMain.CatalogController.ShowReplacements(delegate (Lot _lot)
	    {
		    currentPlanElLot = _lot;
		    MultiselectManager.ApplyToSelectedPOPObjects((POPObject go) =>
		    {
			    FurnitureControl ufc = go as FurnitureControl;
			    if (ufc == null)
			    {
				    return;
			    }

			    ViewManager.SetSVGViewOption(ufc,  _lot.id, planElementMirrored, planElementRotAngle);
			    ufc.Create2DViewCounter();
		    }, "Change object icon");
		    
		    UpdateFCPlanPreview();
	    }, () => closeReplacementsCallback = null, library: UGlobalParameters.CurrentUser.CatalogObject.elementsOfPlan);
    }

    public void OnMirrorPlanIcon()
    {
	    if (currentPlanElLot != null)
	    {
		    planElementMirrored = !planElementMirrored;
		    // Only fc is mirrored and updated here, not the other selected objects.
		    fc.MirrorObject();
		    ViewManager.SetSVGViewOption(fc, currentPlanElLot.id, planElementMirrored, planElementRotAngle);
		    fc.Update2DView(planElementMirrored);
	    }
    }

    public void OnRotatePlanIcon()
    {
	    if (currentPlanElLot != null)
	    {
		    // The angle grows in 90-degree steps and is normalized by FUtilities.ClampAngle, while
		    // Update2DView receives the 90-degree step rather than the total.
		    planElementRotAngle += 90;
		    planElementRotAngle = FUtilities.ClampAngle(planElementRotAngle);
		    ViewManager.SetSVGViewOption(fc, currentPlanElLot.id, planElementMirrored, planElementRotAngle);
		    fc.Update2DView(planElementMirrored, 90f);
	    }
    }

    private void OnDisable()
    {
	    // Disabling the panel closes any replacements window opened from it.
	    CallReplacementsClose();
    }

    private void CallReplacementsClose()
    {
	    closeReplacementsCallback?.Invoke();
	    closeReplacementsCallback = null;
    }
}
