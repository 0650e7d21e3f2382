/*
 * Drives the plan-view icon panel that swaps a furniture object's 2D plan symbol for a catalog
 * lot. The toggle turns the replacement on or off for every selected FurnitureControl; the image
 * button opens the catalog's replacement list; flip and rotate change the mirror and angle stored
 * with the replacement. currentPlanElLot, planElementMirrored and planElementRotAngle hold the
 * replacement being edited and are filled from the object's stored view option when the panel is
 * shown. Each change is applied through MultiselectManager under the label "Change object icon".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Controller for PlanIcon Editor module (UI)
/// </summary>
public class UITPlanIconModule : UITObjCommonModule
{
    PSimpleToggle mainToggle;
    VisualElement mainBlok;
    VisualElement imageButton;
    /// <summary>
    /// Lot used as the plan symbol; null until a preview lookup or a catalog pick sets it, and flip
    /// and rotate do nothing while it is null.
    /// </summary>
    Lot currentPlanElLot = null;

    bool planElementMirrored = false;
    float planElementRotAngle = 0;

    FurnitureControl fc;

    /// <summary>
    /// Closes the open replacements list; kept so Hide can close it and cleared when the list
    /// closes itself.
    /// </summary>
    System.Action closeReplacementsCallback = null;

    public override void Init(VisualElement _parent)
    {
        if (inited)
        {
            return;
        }
        main = UXMLElements.DefaultElements.planIconModule.Instantiate().Q<VisualElement>("RootPanel");
        GetElements();
        base.Init(_parent);
    }

    void GetElements()
    {
        var diamond = LockedElementManager.BindElement(main, LockedElementManager.LockedElementType.diamondTopRight,
            "editor.svgobject", "locked.svgobject").Q<VisualElement>("Bg");
        diamond.style.top = 8;
        diamond.style.right = 14;

        // The toggle's state change also shows or hides the whole edit block; mainBlok is read
        // only when that handler runs, after it is assigned below.
        mainToggle = new PSimpleToggle();
        mainToggle.Init(main.Q<VisualElement>("ImageToggle"), false, OnChangeToggle, "plan view");
        mainToggle.onChangeState += () => mainBlok.SetVisible(mainToggle.Value);
        mainToggle.main.Q<PIconButton>("About-button").clicked += () => ReleaseNoteManager.ShowInfoPointBanner("planreplace");

        mainBlok = main.Q<VisualElement>("MainBlok");
        var iconB = mainBlok.Q<VisualElement>("IconBlok");
        UITTranslationsManager.BindLabel(iconB.Q<Label>("Caption"), "icon");
        imageButton = iconB.Q<VisualElement>("ImageButton");
        UITTranslationsManager.BindLabel(imageButton.Q<Label>(), "Replace");
        imageButton.AddManipulator(new Clickable(OnChooseIcon));

        var butB = mainBlok.Q<VisualElement>("ButtonsBlok");
        butB.Q<PIconButton>("flipbutton").clicked += OnFlip;
        butB.Q<PIconButton>("rotateButton").clicked += OnRotate;
    }

    /// <summary>
    /// Turning on reapplies the remembered lot, mirror and angle to each selected furniture;
    /// turning off removes the option. Both rebuild each object's 2D view through
    /// Create2DViewCounter.
    /// </summary>
    void OnChangeToggle(bool _value)
    {
        if (_value)
        {
            // Without a known lot, turning on changes no object until one is chosen from the
            // catalog.
            if (currentPlanElLot != null)
            {
                MultiselectManager.ApplyToSelectedPOPObjects((go) =>
                {
                    FurnitureControl fc = go as FurnitureControl;
                    if (fc == null)
                    {
                        return;
                    }
                    ViewManager.SetSVGViewOption(fc, currentPlanElLot.id, planElementMirrored, planElementRotAngle);
                    fc.Create2DViewCounter();
                }, "Change object icon");
            }
        }
        else
        {
            MultiselectManager.ApplyToSelectedPOPObjects((go) =>
            {
                FurnitureControl fc = go as FurnitureControl;
                if (fc == null)
                {
                    return;
                }
                ViewManager.RemoveSVGViewOption(fc);
                fc.Create2DViewCounter();
            }, "Change object icon");
        }
    }

    /// <summary>
    /// Hidden for anything that is not furniture, in 3D view, for objects from the PlanElements
    /// catalog group, and when the selection holds groups.
    /// </summary>
    public override void Show(POPObject pObject)
    {
        if (!(pObject is FurnitureControl) || URGui.in3D || pObject.CatalogGroup == CatalogType.PlanElements || MultiselectManager.hasMultiSelectedGroups)
        {
            Hide();
            return;
        }
        base.Show(pObject);
        // Cleared so the previous object's lot is not flipped or rotated before this object's own
        // option is read.
        currentPlanElLot = null;
        fc = pObject as FurnitureControl;
        UpdateValues();
    }

    public override void UpdateValues()
    {
        base.UpdateValues();
        UpdateIconPreview();
    }

    /// <summary>
    /// GetSVGViewOption fills the guid, mirror flag and angle from the object's stored option. When
    /// one exists the toggle is set without running OnChangeToggle and the lot is fetched
    /// asynchronously; an empty result clears the image and shows the label, otherwise the lot is
    /// remembered and its 48-pixel preview becomes the button background after loading.
    /// </summary>
    private void UpdateIconPreview()
    {
        string guid = "";
        if (ViewManager.GetSVGViewOption(fc, out guid, ref planElementMirrored, out planElementRotAngle))
        {
            mainToggle.SetValueWithoutNotify(true);

            CommonHelper.RunCoroutine(CatalogObjectStatic.GetLotsByIds(new List<string>() { guid }, (res) =>
            {
                if (res.lots == null || res.lots.Count <= 0)
                {
                    imageButton.style.backgroundImage = StyleKeyword.None;
                    imageButton.Q<Label>().SetVisible(true);
                    return;
                }
                currentPlanElLot = res.lots[0];
                CommonHelper.RunCoroutine(currentPlanElLot.LoadPreviewImage(48), () =>
                {
                    // Checked again because the preview finishes loading later and the lot may
                    // have been cleared by showing another object meanwhile.
                    if (currentPlanElLot != null)
                    {
                        imageButton.Q<Label>().SetVisible(false);
                        imageButton.style.backgroundImage = currentPlanElLot.GetPreviewImage(48) as Texture2D;
                    }
                });
            }));
        }
        else
        {
            mainToggle.SetValueWithoutNotify(false);
            imageButton.Q<Label>().SetVisible(true);
            imageButton.style.backgroundImage = StyleKeyword.None;
        }
    }

    void OnChooseIcon()
    {
        CommonHelper.RunCoroutine(WaitForCatalogInit());
    }

    /// <summary>
    /// Opens the replacements list one frame after the click; choosing a lot applies it with the
    /// current mirror and angle to each selected furniture, then refreshes the preview.
    /// </summary>
    IEnumerator WaitForCatalogInit()
    {
        yield return null;
        closeReplacementsCallback = UITMain.CatalogController.ShowReplacements(
            (_lot) =>
            {
                currentPlanElLot = _lot;
                MultiselectManager.ApplyToSelectedPOPObjects((go) =>
                {
                    FurnitureControl fc = go as FurnitureControl;
                    if (fc == null)
                    {
                        return;
                    }
                    ViewManager.SetSVGViewOption(fc, _lot.id, planElementMirrored, planElementRotAngle);
                    fc.Create2DViewCounter();
                }, "Change object icon");
                UpdateIconPreview();
            },
            () =>
            {
                closeReplacementsCallback = null;
            }, null, null, null, CatalogType.None, UGlobalParameters.CurrentUser.CatalogObject.elementsOfPlan);
    }

    void OnFlip()
    {
        if (currentPlanElLot == null)
        {
            return;
        }
        planElementMirrored = !planElementMirrored;
        // Copied into a local so every selected object receives the same new mirror state.
        bool mirror = planElementMirrored;
        MultiselectManager.ApplyToSelectedPOPObjects((go) =>
        {
            FurnitureControl fc = go as FurnitureControl;
            if (fc == null)
            {
                return;
            }
            fc.MirrorObject();
            ViewManager.UpdateSVGViewMirrorOption(fc, mirror);
            fc.Update2DView(mirror, 0);
        }, "Change object icon");
    }

    void OnRotate()
    {
        if (currentPlanElLot == null)
        {
            return;
        }
        // Each press adds a quarter turn, then FUtilities.ClampAngle keeps the stored angle in its
        // range; the 2D view is rotated by the 90-degree step, not the total.
        planElementRotAngle += 90;
        planElementRotAngle = FUtilities.ClampAngle(planElementRotAngle);
        MultiselectManager.ApplyToSelectedPOPObjects((go) =>
        {
            FurnitureControl fc = go as FurnitureControl;
            if (fc == null)
            {
                return;
            }
            ViewManager.UpdateSVGViewAngleOption(fc, planElementRotAngle);
            fc.Update2DView(planElementMirrored, 90);
        }, "Change object icon");
    }

    /// <summary>
    /// Hiding also closes a replacements list opened from this panel.
    /// </summary>
    public override void Hide()
    {
        base.Hide();
        CallReplacementsClose();
    }

    private void CallReplacementsClose()
    {
        if (closeReplacementsCallback != null)
        {
            closeReplacementsCallback();
            closeReplacementsCallback = null;
        }
    }
}
