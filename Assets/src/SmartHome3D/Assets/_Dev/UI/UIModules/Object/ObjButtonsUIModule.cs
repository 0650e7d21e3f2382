/*
 * Drives the action-button panel for a selected plan object. SetObject lets the base module bind
 * the object, then shows or hides each button by the object's runtime type, the multiselection
 * state and whether the view is 3D. It then sets interactability and refreshes the area readout
 * and the save button. The other public methods are button handlers that act on the bound pobj or
 * on the current selection through MultiselectManager, ClipboardManager and HotKeysManager. The
 * apply-to-all handlers ask for confirmation, copy the bound object's style onto the other objects
 * of its kind and insert the resulting commands into UndoRedo as one URList. CloseModule makes the
 * main buttons non-interactable.
 */
#define FAST_MODE
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Unity.VectorGraphics;
public class ObjButtonsUIModule : ObjUIModule {

    public Toggle fav_toggle;
    public GameObject dimLineBlok;
    public GameObject areaBlok;
    public GameObject addRowButton;
    public GameObject addColumnButton;
    public GameObject topArrowButton;
    public GameObject bottomArrowButton;
    public Button cloneButton;
    public Button mirrorButton;
    public Button deleteButton;
    public Button showInCat;
    public Button resetButton;
    public Button saveToFavoriteButton;
    public Button animButton;

    /// <summary>
    /// Visibility is set in layers: first the per-type branch, then the multiselected-groups
    /// override, then the selection-count check at the end, so a later block wins over an earlier
    /// one for the same button. For example, a DrawedTable with only a cell selected hides delete,
    /// but with several groups selected delete is shown again.
    /// </summary>
    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true) {
        // Later checks read pobj, not _pobj, so they depend on the state this call leaves.
        base.SetObject(_pobj, _myParent, enable);

        // Defaults are reset on every call so that the row, column and dimension-line controls
        // from a previously bound table or drawing do not stay visible; the branches below
        // re-enable them where they apply.
        dimLineBlok.SetActive(false);
        addRowButton.SetActive(false);
        addColumnButton.SetActive(false);
        topArrowButton.SetActive(true);
        bottomArrowButton.SetActive(true);
        // Rooms and wall plans never offer clone, mirror, catalog or favourite; a wall plan can be
        // deleted only outside 3D, while a room offers reset only in 3D.
        if (_pobj is Room || _pobj is UFWallsPlan) {
            cloneButton.gameObject.SetActive(false);
            mirrorButton.gameObject.SetActive(false);
            showInCat.gameObject.SetActive(false);
            fav_toggle.gameObject.SetActive(false);
            if (pobj is UFWallsPlan) {
                deleteButton.gameObject.SetActive(!URGui.in3D);
                resetButton.gameObject.SetActive(true);
            } else {
                deleteButton.gameObject.SetActive(false);
                resetButton.gameObject.SetActive(URGui.in3D);
            }
        } else if (_pobj is AdvContour ) {
            mirrorButton.gameObject.SetActive(false);
        }else if (_pobj is DrawingObject) {
            cloneButton.gameObject.SetActive(true);
            mirrorButton.gameObject.SetActive(true);
            showInCat.gameObject.SetActive(false);
            fav_toggle.gameObject.SetActive(false);
            resetButton.gameObject.SetActive(false);
            deleteButton.gameObject.SetActive(true);
            dimLineBlok.SetActive(true);
            // With DontRequireReceiver nothing fails if no component on dimLineBlok handles
            // ActivateObjectWithName; the pair carries the child's name and the flag.
            dimLineBlok.SendMessage("ActivateObjectWithName", new KeyValuePair<string, bool>("Apply To All", true),
                SendMessageOptions.DontRequireReceiver);
        } else if (_pobj is LabelControl || _pobj is Figure2D || pobj is PolygonalChain ) {
            cloneButton.gameObject.SetActive(true);
            mirrorButton.gameObject.SetActive(false);
            showInCat.gameObject.SetActive(false);
            fav_toggle.gameObject.SetActive(false);
            resetButton.gameObject.SetActive(false);
            deleteButton.gameObject.SetActive(true);
            dimLineBlok.SetActive(true);
            if (_pobj is LabelControl) //set as togle whem Applay to all
            {
                dimLineBlok.SendMessage("ActivateObjectWithName", new KeyValuePair<string, bool>("Apply To All", true),
                    SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                dimLineBlok.SendMessage("ActivateObjectWithName", new KeyValuePair<string, bool>("Apply To All", false),
                    SendMessageOptions.DontRequireReceiver);
            }
           
        }
        else if (pobj is DrawedTable) {
            DrawedTable table = pobj as DrawedTable;
            cloneButton.gameObject.SetActive(false);
            mirrorButton.gameObject.SetActive(false);
            showInCat.gameObject.SetActive(false);
            fav_toggle.gameObject.SetActive(false);
            resetButton.gameObject.SetActive(true);
            deleteButton.gameObject.SetActive(table.State == DrawedTable.TableState.TableSelected
                || table.State == DrawedTable.TableState.RowSelected
                || table.State == DrawedTable.TableState.ColumnSelected);
            dimLineBlok.SetActive(true);
            dimLineBlok.SendMessage("ActivateObjectWithName", new KeyValuePair<string, bool>(
                "Apply To All", (table.State == DrawedTable.TableState.TableSelected)), SendMessageOptions.DontRequireReceiver);
            addRowButton.SetActive(table.State == DrawedTable.TableState.TableSelected);
            addColumnButton.SetActive(table.State == DrawedTable.TableState.TableSelected);
            topArrowButton.SetActive(table.State == DrawedTable.TableState.TableSelected);
            bottomArrowButton.SetActive(table.State == DrawedTable.TableState.TableSelected);
        } else {
            if (pobj is GroupControl) {
                showInCat.gameObject.SetActive((pobj as GroupControl).lot != null);
            } else {
                showInCat.gameObject.SetActive(true);
            }
            resetButton.gameObject.SetActive(true);
            deleteButton.gameObject.SetActive(true);
            cloneButton.gameObject.SetActive(true);
            mirrorButton.gameObject.SetActive(true);
            fav_toggle.gameObject.SetActive(true);
        }
        // Several selected groups override the per-type choices: the edit actions are forced on
        // and catalog and favourite are forced off.
        if(MultiselectManager.hasMultiSelectedGroups)
        {
            resetButton.gameObject.SetActive(true);
            deleteButton.gameObject.SetActive(true);
            cloneButton.gameObject.SetActive(true);
            mirrorButton.gameObject.SetActive(true);
            showInCat.gameObject.SetActive(false);
            fav_toggle.gameObject.SetActive(false);
        }
        

        UpdateTotalSquare();
        CheckEnableSaveFavoriteButon();


        // Visibility is settled above; from here on only interactability changes. In 3D a UFHole
        // makes mirror, delete and clone inert through actionsIn3d.
        mirrorButton.interactable = pobj.isMirrorable && actionsIn3d;
        deleteButton.interactable = actionsIn3d;
        cloneButton.interactable = actionsIn3d;
        saveToFavoriteButton.interactable = pobj.CanAddToFavorite;
        // animButton may be unassigned. It is shown only in 3D, and only when the object's
        // instance carries an AnimationPlayer.
        if (animButton != null) {

            if (URGui.in3D && pobj.instanceGO != null) {
                AnimationPlayer player = pobj.instanceGO.GetComponent<AnimationPlayer>();
                animButton.gameObject.SetActive(player != null);
            } else {
                animButton.gameObject.SetActive(false);
            }
        }
        // Re-enables the controls that CloseModule disables and syncs the toggle with the lot's
        // favourite flag; with no lot they keep their previous interactable state.
        if (myLot != null) {
            fav_toggle.interactable = true;
            resetButton.interactable = true;
            showInCat.interactable = true;
            fav_toggle.SetValue(myLot.InFav);
        }
        // Runs last so that with more than one selected object, save and catalog stay hidden
        // whatever the branches above chose.
        if (MultiselectManager.GetSelectedPOPobjects().Count > 1)
        {
            saveToFavoriteButton.gameObject.SetActive(false);
            showInCat.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// True outside 3D or with nothing bound; in 3D it is false only for UFHole objects.
    /// </summary>
    bool actionsIn3d {
        get {
            if (!URGui.in3D || pobj == null)
                return true;
            if (pobj is UFHole)
                return false;
            

            return true;
        }
    }
    /// <summary>
    /// Buttons are disabled but stay visible, except the animation button, which is hidden.
    /// SetObject always restores mirror, delete and clone, and restores the rest only when a lot is
    /// present.
    /// </summary>
    public override void CloseModule () {
		base.CloseModule ();

        fav_toggle.interactable = false;
        cloneButton.interactable = false;
        mirrorButton.interactable = false;
        deleteButton.interactable = false;
        showInCat.interactable = false;
        resetButton.interactable = false;
        if (animButton != null)
            animButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Unity's SendMessage can reach these private setters by name from other objects.
    /// </summary>
    void SetMirrorButtonInteractable(bool _val) {
        mirrorButton.interactable = _val;
    }

    void SetDeleteButtonInteractable(bool _val) {
        deleteButton.interactable = _val;
    }

    void SetCloneButtonInteractable(bool _val) {
        cloneButton.interactable = _val;
    }

    void SetResetButtonInteractable(bool _val) {
        resetButton.interactable = _val;
    }

    /// <summary>
    /// Excludes rooms, wall plans, drawings, labels, figures, polygonal chains and multiselected
    /// groups. SetFavToggleActive ANDs this with the requested state, so those kinds can never show
    /// the toggle through it.
    /// </summary>
    bool favToggleEnabled {
        get {
            if (pobj == null)
                return false;
            if (pobj is Room || pobj is UFWallsPlan
                || pobj is DrawingObject || pobj is LabelControl || pobj is Figure2D || pobj is PolygonalChain ||
                MultiselectManager.hasMultiSelectedGroups)
                return false;
            return true;
        }
    }

    void SetFavToggleActive(bool _val) {
        fav_toggle.gameObject.SetActive(_val && favToggleEnabled);
    }

    /// <summary>
    /// Uses the same exclusion list as favToggleEnabled, gating SetShowIncatActive the same way.
    /// </summary>
    bool showInCatEnabled {
        get {
            if (pobj == null)
                return false;
            if (pobj is Room || pobj is UFWallsPlan
                || pobj is DrawingObject || pobj is LabelControl || pobj is Figure2D || pobj is PolygonalChain ||
                MultiselectManager.hasMultiSelectedGroups)
                return false;
            
            return true;
        }
    }

    void SetShowIncatActive(bool _val) {
        showInCat.gameObject.SetActive(_val && showInCatEnabled);
    }


    /// <summary>
    /// Uses the same exclusion list again, gating SetSaveButtonActive.
    /// </summary>
    bool saveButtonEnadled {
        get {
            if (pobj == null)
                return false;
            if (pobj is Room || pobj is UFWallsPlan || pobj is DrawingObject || pobj is LabelControl|| pobj is Figure2D
                || pobj is PolygonalChain || MultiselectManager.hasMultiSelectedGroups)
                return false;
            return true;
        }
    }

    void SetSaveButtonActive(bool _val) {
        saveToFavoriteButton.gameObject.SetActive(_val && saveButtonEnadled);
    }


    /// <summary>
    /// Shows area only for a ModificableSurfacedObject outside 2D with no group multiselection, and
    /// never for a BalkonSimple wall plan.
    /// </summary>
    public void UpdateTotalSquare()
    {

        if (!(pobj is ModificableSurfacedObject) || URGui.in2D || MultiselectManager.hasMultiSelectedGroups) {
            areaBlok.SetActive(false);
            return;
        }
        if (pobj is UFWallsPlan && (pobj as UFWallsPlan).type == WallType.BalkonSimple) {
            areaBlok.SetActive(false);
            return;
        }
        areaBlok.SetActive(true);

        // With 3D parts selected, the area is the sum of GetTotalArea over every part whose owner
        // is surfaced; parts with no owner are skipped. For example, parts of 12.5 and 3.25 give
        // "15.75m²".
        List<POPObjectPart> gos = MultiselectManager.GetSelected3D;
        if (gos.Count > 0) {
            float area = 0;

            for (int i = 0; i < gos.Count; i++) {
                POPObject obj = gos[i].myPObject;
                if (obj == null)
                    continue;
                if (obj is ModificableSurfacedObject) {
                    area += (obj as ModificableSurfacedObject).GetTotalArea(gos[i].gameObject);

                }
            }
            // BroadcastMessage reaches areaBlok and all its children, and "f2" fixes the value to
            // two decimals.
            areaBlok.BroadcastMessage("SetText_GES", string.Format("{0}m²", area.ToString("f2")),
                    SendMessageOptions.DontRequireReceiver);
        } else {
            // With no selected 3D parts, only the GameObject clicked in the surface design module
            // is measured.
            areaBlok.BroadcastMessage("SetText_GES",
                string.Format("{0}m²",
                   (((pobj as ModificableSurfacedObject).GetTotalArea(PlanObjectGUI.handler.surfaceDesignUIModule.clickedGO)).ToString("f2"))),
                SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Nothing happens when no component on instanceGO handles PlayAnimationDO.
    /// </summary>
    public void PlayAnimation() {
        if (instanceGO != null) {
            instanceGO.SendMessage("PlayAnimationDO", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Save is offered only for a single FurnitureControl whose SuperTypeAlias is not "drawings"
    /// and with no group multiselection. A team member also needs ACL_CATALOG in the team's access
    /// mask, while a user outside a team always gets the button.
    /// </summary>
    public void CheckEnableSaveFavoriteButon()
    {
        if(MultiselectManager.GetSelectedPOPobjects().Count > 1 || !(pobj is FurnitureControl) || pobj.SuperTypeAlias.Equals("drawings") || MultiselectManager.hasMultiSelectedGroups)
        {
            saveToFavoriteButton.gameObject.SetActive(false);
        }
        else
        {
            if(UGlobalParameters.CurrentUser.InTeam)
            {
                if(!TeamObject.CanAccess(UGlobalParameters.CurrentUser.CurrentTeam.AccessMask, TeamObject.AccesRules.ACL_CATALOG))
                {
                    saveToFavoriteButton.gameObject.SetActive(false);
                }
                else
                {
                    saveToFavoriteButton.gameObject.SetActive(true);
                }
            }
            else
            {
                saveToFavoriteButton.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Does nothing when the bound object has no lot.
    /// </summary>
    public void ShowInCatalog()
    {
        if(myLot != null)
        {
            UITMain.CatalogController.ShowLotInfo(myLot);
        }
    }

    public void AddToFavorite()
    {
        StartCoroutine(AddToFavoriteIE());
    }

    /// <summary>
    /// Nothing happens when the user's CommonObjects category is null. Otherwise the progress bar
    /// stays up until CreateLot finishes, and the two callbacks report success or failure by hint.
    /// The new lot receives the object's current lot and its serialized state.
    /// </summary>
    IEnumerator AddToFavoriteIE()
    {
        Category cat = UGlobalParameters.CurrentUser.CurrentElibrary.CommonObjects;
        if(cat != null)
        {
            ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("83_saving"), 0, 1);
            yield return UGlobalParameters.CurrentUser.CurrentElibrary.CreateLot((Lot l) => { UITHintManager.ShowHintFromTranslation("successfull saving model"); }, (string err) => { UITHintManager.ShowHintFromTranslation("error saving model"); },
                        null  , cat, null, true, null, null, null, null, null, "fbx", null, "jpg", null, null, null, pobj.lot, pobj.Serialize());
            ProgressBarManager.Hide();
        }
    }

    /// <summary>
    /// Copies the selection to the clipboard and pastes it onto the owning flat's current floor one
    /// frame later through WaitForFrame. When clickedGO is null and not in the selection, nothing
    /// is cloned.
    /// </summary>
    public void CloneThisMan() {
        if (MultiselectManager.SelectedContains(clickedGO)) {

            ClipboardManager.Copy();
            CommonHelper.WaitForFrame(delegate () {
                ClipboardManager.Paste(pobj.myFlat.currentFloor, null, true);
            });

        } else if (clickedGO != null) {

            ClipboardManager.Copy();
            CommonHelper.WaitForFrame(delegate () {
                ClipboardManager.Paste(pobj.myFlat.currentFloor, null, true);
            });
        }

    }

    public void MirrorObject() {
        POPObjectUtils.MirrorObject(pobj);
    }

    /// <summary>
    /// Deletes the selection on the object's floor, then asks the parent panel to close. When the
    /// selection is a DrawedTable, it closes only if CanUnselectNow; otherwise the panel stays
    /// open.
    /// </summary>
    public void DestroyThisMan() {

        HotKeysManager.DestroySelected(pobj.myFloor, false);
        if (myParent != null) {
			if(MultiselectManager.Selected is DrawedTable)
			{
				if((MultiselectManager.Selected as DrawedTable).CanUnselectNow)
					myParent.SendMessage("Close", SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				myParent.SendMessage("Close", SendMessageOptions.DontRequireReceiver);
			}
            
        }
    }

    /// <summary>
    /// The toggle's new value is not read; myLot.InFav picks the direction, so a lot already in
    /// favourites is removed and any other lot is added.
    /// </summary>
    public void ChangeFav(bool _fav) {


        if (myLot == null) return;


        if (myLot.InFav) {
            UGlobalParameters.CurrentUser.Library.RemoveFromFavorites(myLot);
            UITHintManager.ShowHintFromTranslation("remove from fav");
        } else {
            UGlobalParameters.CurrentUser.Library.AddToFavorites(myLot);
            UITHintManager.ShowHintFromTranslation("added to fav");
        }
    }

    /// <summary>
    /// Resets each selected object to its defaults, passing whether the view is 3D.
    /// </summary>
    public void TodefaultThis() {

        MultiselectManager.ApplyToSelectedPOPObjects(
            async (pobj) => { await pobj.ResetToDefault(URGui.in3D); }
        , "", false, true);
    }

    /// <summary>
    /// Adds one row to each selected table, ignores other selected kinds, then calls UpdateFrame
    /// once after the loop.
    /// </summary>
    public void OnAddRow()
    {
        MultiselectManager.ApplyToSelectedPOPObjects((go) =>
        {
            if (go is DrawedTable)
            {
                DrawedTable curGo = (go as DrawedTable);

                if (curGo != null)
                {
                    curGo.Rows++;
                }
            }
        }, "", false, true);
        SettingsOption.UpdateFrame();
        
    }

    /// <summary>
    /// Same as OnAddRow, but adds one column to each selected table.
    /// </summary>
    public void OnAddColumn()
    {
        MultiselectManager.ApplyToSelectedPOPObjects((go) =>
        {
            if (go is DrawedTable)
            {
                DrawedTable curGo = (go as DrawedTable);

                if (curGo != null)
                {
                    curGo.Columns++;
                }
            }
        }, "", false, true);
        SettingsOption.UpdateFrame();
    }

    /// <summary>
    /// Updates the toggle only when the changed lot matches the bound lot by id, so any Lot
    /// instance with the same id counts.
    /// </summary>
    public void UpdateMyFav (Lot _l)
    {
        if (myLot != null && myLot.id.Equals(_l.id) && fav_toggle != null) {
            fav_toggle.SetValue(_l.InFav);
        }

    }

    /// <summary>
    /// _type 0 moves the drawing to the last sibling with the floor's LastDrawingSortingIndex; any
    /// other value moves it to the first sibling with FirstDrawingSortingIndex. InitURState before
    /// and CheckAddUR after bracket the change, and then the floor reapplies the sorting indices of
    /// all its drawings.
    /// </summary>
    public void SetDrawingPosInRow(int _type) {
        pobj.InitURState();
        if (_type == 0) {
            pobj.transform.SetAsLastSibling();
        } else {
            pobj.transform.SetAsFirstSibling();
        }
        pobj.SendMessage("SetSortingIndex", (_type == 0 ? pobj.myFloor.LastDrawingSortingIndex : pobj.myFloor.FirstDrawingSortingIndex),
            SendMessageOptions.DontRequireReceiver);

        pobj.CheckAddUR();
        pobj.myFloor.ApplyDrawingObjectsSortingIndex();
    }

    /// <summary>
    /// Dispatches by type in this order, with DimensionLine first; objects of none of these kinds
    /// do nothing.
    /// </summary>
    public void OnSetToAllDrawings() {
        if (pobj is DimensionLine) {
            OnSetToAllDimLines();
        } else if (pobj is LabelControl) {
            OnSetToAllLabels();
        }else if (pobj is NoteObject) {
            OnSetToAllNoteObjects();
        } else if (pobj is Figure2D) {
            OnSetToAllShapes();
        } else if (pobj is DrawedTable) {
            OnSetToAllTables();
        }
    }

    /// <summary>
    /// After confirmation, the targets come from WallsPlansManager when it is enabled, otherwise
    /// from the object's floor. Each target records its state with InitURState before CopyFrom and
    /// gives its command afterwards; the non-null commands go in as one URList, and nothing is
    /// inserted when there are none.
    /// </summary>
    public void OnSetToAllTables() {

        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "apply style to all tables", null, () => {
            List<DrawedTable> tables = null;
            if (WallsPlansManager.Enabled) {
                tables = WallsPlansManager.Tables;
            } else {
                tables = pobj.myFloor.tables;
            }
            if (tables != null) {
                List<ICommand> commands = new List<ICommand>();
                for (int i = 0; i < tables.Count; i++) {
                    // Skipping the source by id keeps it from being copied onto itself.
                    if (tables[i].id != pobj.id) {
                        tables[i].InitURState();
                        tables[i].CopyFrom(pobj as DrawedTable);
                        commands.AddIfNotNull(tables[i].GetUR());
                    }
                }
                if (commands.Count > 0) {
                    UndoRedo.InsertIntoUndoRedo(new URList(commands.ToArray()) { message = "Apply to all figures" });
                }
            }
        }, true, true);
    }

    /// <summary>
    /// Same flow as OnSetToAllTables, applied to Figure2D shapes.
    /// </summary>
    public void OnSetToAllShapes() {

        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "apply style to all shapes", null, () => {
            List<Figure2D> figures = null;
            if (WallsPlansManager.Enabled) {
                figures = WallsPlansManager.Figures;
            } else {
                figures = pobj.myFloor.figures;
            }
            if (figures != null) {
                List<ICommand> commands = new List<ICommand>();
                for (int i = 0; i < figures.Count; i++) {
                    if (figures[i].id != pobj.id) {
                        figures[i].InitURState();
                        figures[i].CopyFrom(pobj as Figure2D);
                        commands.AddIfNotNull(figures[i].GetUR());
                    }
                }
                if (commands.Count > 0) {
                    UndoRedo.InsertIntoUndoRedo(new URList(commands.ToArray()) { message = "Apply to all figures" });
                }
            }
        }, true, true);
    }

    /// <summary>
    /// Same flow as OnSetToAllTables, applied to labels.
    /// </summary>
    public void OnSetToAllLabels() {

        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "apply style to all labels", null, () => {
            List<LabelControl> labels = null;
            if (WallsPlansManager.Enabled) {
                labels = WallsPlansManager.Labels;
            } else {
                labels = pobj.myFloor.labels;
            }
            if (labels != null) {
                List<ICommand> commands = new List<ICommand>();
                for (int i = 0; i < labels.Count; i++) {
                    if (labels[i].id != pobj.id) {
                        labels[i].InitURState();
                        labels[i].CopyFrom(pobj as LabelControl);
                        commands.AddIfNotNull(labels[i].GetUR());
                    }
                }
                if (commands.Count > 0) {
                    UndoRedo.InsertIntoUndoRedo(new URList(commands.ToArray()) { message = "Apply to all Labels" });
                }
            }
        }, true, true);
    }

    /// <summary>
    /// Same flow as OnSetToAllTables, applied to dimension lines.
    /// </summary>
    public void OnSetToAllDimLines() {

        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "apply style to all sizes", null, () => {
            List<DimensionLine> dimlines = null;
            if (WallsPlansManager.Enabled) {
                dimlines = WallsPlansManager.DimensionLines;
            } else {
                dimlines = pobj.myFloor.dimensionLines;
            }
            if (dimlines != null) {
                List<ICommand> commands = new List<ICommand>();
                for (int i = 0; i < dimlines.Count; i++) {
                    if (dimlines[i].id != pobj.id) {
                        dimlines[i].InitURState();
                        dimlines[i].CopyFrom(pobj as DimensionLine);
                        commands.AddIfNotNull(dimlines[i].GetUR());
                    }
                }
                if (commands.Count > 0) {
                    UndoRedo.InsertIntoUndoRedo(new URList(commands.ToArray()) { message = "Apply to all DimLines" });
                }
            }
        }, true, true);
    }

    /// <summary>
    /// Same flow as OnSetToAllTables, applied to note objects.
    /// </summary>
    public void OnSetToAllNoteObjects() {

        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "apply style to all notes", null, () => {
            List<NoteObject> notes = null;
            if (WallsPlansManager.Enabled) {
                notes = WallsPlansManager.Notes;
            } else {
                notes = pobj.myFloor.noteObjects;
            }
            if (notes != null) {
                List<ICommand> commands = new List<ICommand>();
                for (int i = 0; i < notes.Count; i++) {
                    if (notes[i].id != pobj.id) {
                        notes[i].InitURState();
                        notes[i].CopyFrom(pobj as NoteObject);
                        commands.AddIfNotNull(notes[i].GetUR());
                    }
                }
                if (commands.Count > 0) {
                    UndoRedo.InsertIntoUndoRedo(new URList(commands.ToArray()));
                }
            }
        }, true, true);
    }
}
