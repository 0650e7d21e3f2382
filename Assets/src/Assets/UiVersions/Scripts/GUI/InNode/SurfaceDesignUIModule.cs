/*
 * Drives a panel for the surface design of a modifiable surfaced object. It shows or hides the
 * design buttons according to view mode and object kind, and it opens the shape editor, switching
 * to 3D first when needed. It can repeatedly copy the design template of the clicked part onto
 * parts of the same object type that the user picks, or save the clicked part as a new lot in the
 * user's library. SetObject subscribes OnUpdateStore to store updates and CloseModule unsubscribes
 * it, so the button states follow store changes only while the panel is open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SurfaceDesignUIModule : ObjUIModule
{
    /// <summary>
    /// GO with design changing buttons (not save nor apply)
    /// </summary>
    public GameObject designBlok;
    public Button saveDesign;
    public Button applyButton;

    /// <summary>
    /// Multiple selected groups, or a type that is not a ModificableSurfacedObject, close the
    /// panel. In 3D the part clicked in MaterialSetterGUI becomes the target part, and the button
    /// states are refreshed immediately.
    /// </summary>
    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        if (MultiselectManager.hasMultiSelectedGroups || !(_pobj is ModificableSurfacedObject))
        {
            CloseModule();
            return;
        }
        base.SetObject(_pobj, _myParent, enable);
        if (URGui.in3D && MaterialSetterGUI.ClickedGO != null)
        {
            clickedGO = MaterialSetterGUI.ClickedGO.gameObject;
        }
        StoreManager.OnUpdateStore += OnUpdateStore;
        OnUpdateStore();
    }

    /// <summary>
    /// Removing the handler here matches the subscription made in SetObject.
    /// </summary>
    public override void CloseModule()
    {
        base.CloseModule();
        StoreManager.OnUpdateStore -= OnUpdateStore;
        designBlok.SetActive(false);
        pobj = null;
    }

    /// <summary>
    /// Apply works only in 3D. In 2D the design block needs a Room with a visible floor. Curved
    /// walls, and walls that already carry a lot, also hide the block.
    /// </summary>
    void OnUpdateStore(Hashtable data = null)
    {
        applyButton.interactable = URGui.in3D;
        if (URGui.in2D && (!(pobj is Room) || !(pobj as Room).showFloor))
        {
            designBlok.SetActive(false);
            return;
        }
        else
        if (URGui.in3D && !(pobj is ModificableSurfacedObject))
        {
            designBlok.SetActive(false);
            return;
        }

        if (pobj != null && pobj is UFWallsPlan && (pobj as UFWallsPlan).curve)
            designBlok.SetActive(false);
        else
        {
            bool activeState = pobj != null && pobj is ModificableSurfacedObject;
            if (activeState && pobj is UFWallsPlan && pobj.lot != null)
                activeState = false;
            designBlok.SetActive(activeState);
        }
        UpdateSaveDesignButton();
    }
    /// <summary>
    /// Saving is enabled only when the clicked part has its own design option or pattern option
    /// set. Without a clicked part, the button is left unchanged.
    /// </summary>
    public void UpdateSaveDesignButton()
    {
        if (clickedGO == null)
            return;
        var opt = (surfObj as ModificableSurfacedObject).GetKeyOptionForPart(clickedGO);
        var pattOpt = (surfObj as ModificableSurfacedObject).GetKeyPatternOptionForPart(clickedGO);
        saveDesign.interactable = surfObj.HasOption(opt) || surfObj.HasOption(pattOpt);
    }
    #region BUTTONS
    /// <summary>
    /// From 2D the app is marked busy while it switches to 3D. The target part is then reset to the
    /// room's floor, or to the object's instance, before the shape editor opens.
    /// </summary>
    public void OnEditModificableSurfacedObject()
    {
        if (!(CUtility.GetPOPObject(clickedGO) is ModificableSurfacedObject))
            return;
        if (URGui.in2D)
        {
            UGlobalParameters.Busy = true;
            CommonHelper.RunCoroutine(WaitFor3d(), () =>
            {
                clickedGO = (pobj as Room) != null ? (pobj as Room).floorGO : pobj.instanceGO;
                ShowShapesUI();
                UGlobalParameters.Busy = false;
            });
        }
        else
            ShowShapesUI();
    }
    /// <summary>
    /// Waits for the switch to 3D and for all 3D floors to be built. It then samples the camera
    /// every 0.1 s and stops once two samples are within 1e-6, meaning the camera has stopped
    /// moving.
    /// </summary>
    IEnumerator WaitFor3d()
    {
        yield return URGui.handler.GoTo3D();
        while (!surfObj.myFlat.MyProject.Flat3DBuilder.All3DFloorsBuilded)
            yield return null;
        Vector3 prevPOs = CCamera.main.transform.position;
        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            if (prevPOs.EqualsAp(CCamera.main.transform.position, 1e-6f))
                break;
            prevPOs = CCamera.main.transform.position;
        }
    }
    void ShowShapesUI()
    {
        AnalitycsSender.AddAction("uiobjsettings.walldesign", "", true);
        HiddenControlPanel.SaveCameraTargetPosition();
        CommonHelper.RunCoroutine(ShapesUI.handler.ShowUI(clickedGO));
    }
    #endregion
    public void StartApplyWallDesign()
    {
        StartCoroutine(ApplyWallDesignIE());
    }
    /// <summary>
    /// Keeps picking targets. Each pick that reaches the callback applies the design and asks for
    /// another round, and a round that ends without the callback stops the loop.
    /// </summary>
    IEnumerator ApplyWallDesignIE()
    {
        bool doContinue = true;
        while (doContinue)
        {
            doContinue = false;
            bool end = false;
            CommonHelper.RunCoroutine(Pipetka.WaitForPipetka(delegate
            {
                ApplyDesignToWall();
                doContinue = true;
            }, URGui.handler.brushObject), () => { end = true; });
            while (!end)
                yield return null;
        }
    }
    /// <summary>
    /// Only hits within 1000 units on the clicked part's layer count. The hit must carry a
    /// ShowHintClickMe with a target part, and it must belong to an object of exactly the same
    /// type. InitURState and CheckAddUR bracket the change so that it can be undone, even when the
    /// template is empty and nothing is applied.
    /// </summary>
    void ApplyDesignToWall()
    {
        if (clickedGO == null)
            return;
        RaycastHit raycastHit;
        if (Physics.Raycast(CCamera.current.ScreenPointToRay(InputVCR.handler.mousePosition), out raycastHit, 1000f, 1 << clickedGO.layer))
        {
            var showHint = raycastHit.transform.GetComponent<ShowHintClickMe>();
            if (showHint == null || showHint.forGO == null)
                return;
            var selPO = CUtility.GetPOPObject(raycastHit.transform.gameObject);
            if (selPO == null || selPO as ModificableSurfacedObject == null || pobj as ModificableSurfacedObject == null)
                return;
            if (selPO.GetType() != pobj.GetType())
                return;
            selPO.InitURState();
            var currTemplate = (pobj as ModificableSurfacedObject).GetTemplateForPart(clickedGO);
            if (!string.IsNullOrEmpty(currTemplate))
                (selPO as ModificableSurfacedObject).ApplyTemplateForPart(showHint.forGO.gameObject, currTemplate, null);
            selPO.CheckAddUR();

        }

    }

    public void SaveDesign()
    {
        AnalitycsSender.AddAction("uiobjsettings.savedesign", "", true);
        StartCoroutine(SaveDesignIE());
    }

    /// <summary>
    /// Saves into the editable library of the user's common objects when one exists, and otherwise
    /// into the current library. A preview of the clicked part is rendered, treated as a ceiling
    /// when its name contains "ceil", and passed as PNG bytes, or null if rendering failed. The
    /// busy flag and the progress bar are cleared after CreateLot finishes, whether it succeeded or
    /// not.
    /// </summary>
    IEnumerator SaveDesignIE()
    {
        var userLibs = UGlobalParameters.CurrentUser.CurrentElibrary.CommonObjects;
        var createIn = userLibs != null && userLibs.Lib != null && userLibs.Lib.EditableLibrary != null ? userLibs.Lib.EditableLibrary : UGlobalParameters.CurrentUser.CurrentElibrary;
        UGlobalParameters.Busy = true;
        int stepCount = 2;
        ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("create preview"), 0, stepCount);
        var newPreview = PreviewManager.CreatePreviewFor(new List<Transform>() { clickedGO.transform }, out Vector3 camView, clickedGO.name.ToLower().Contains("ceil"));
        var screenShot = newPreview != null ? newPreview.EncodeToPNG() : null;
        ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("pay product"), 2, stepCount);
        yield return createIn.CreateLot((Lot l) =>
        {
            UITHintManager.ShowHintFromTranslation("designs.save.success");
            saveDesign.BroadcastMessage("UpdateLockedState", UnityEngine.SendMessageOptions.DontRequireReceiver);
        },
            (string err) =>
            {
                // A limit error shows a balloon whose text depends on whether the user is a
                // partner, followed by its own hint. Any other error shows a generic save error.
                if (err.Contains("Out of limit"))
                {
                    URGui.ShowBaloonCreateRenderLate("", LanguageManager.GetTranslateWord(UGlobalParameters.isPartner ? "out_of_cash" : "out_of_count"), null);
                    UITHintManager.ShowHintFromTranslation("designs.save.outoflimit");
                }
                else
                    UITHintManager.ShowHintFromTranslation("designs.save.error");
            },
            null,
            userLibs,
            null,
            false,
            pobj as ModificableSurfacedObject,
            clickedGO,
            null,
            null,
            null,
            "fbx",
            screenShot
            );
        UGlobalParameters.Busy = false;
        ProgressBarManager.Hide();
    }

}
