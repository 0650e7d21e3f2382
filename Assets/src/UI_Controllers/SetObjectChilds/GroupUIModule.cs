/*
 * Drives the group panel. From the current selection it decides whether to offer grouping of
 * several groupable objects, list the members of one selected group, offer ungroup-all for several
 * selected groups, or show the caption of the group an object belongs to. For a single group,
 * ShowGroupMenu creates one row per member from groupFurniturePrefab and maps each row to its
 * member in groupFurnitures. EditFCFromGroup and RemoveFCFromGroup use that map to resolve a
 * clicked row. ActivateGroupUI swaps between the group menu and the regular panel controls by
 * broadcasting to myParent. Structural edits gather undo commands into one URList, often selecting
 * objects again one frame later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GroupUIModule : ObjUIModule
{
    public GUIElementSetter groupSettings;
    public GameObject ungroupButtonBlok;
    public GameObject ungroupAllButton;

    public GameObject groupFurniturePrefab;

    public GameObject groupButton;
    public GameObject groupMenu;
    public GameObject distanceBlok;
    public RectTransform firstMarker;
    public RectTransform lastMarker;
    public CanvasGroup cgRoot;

    public InputField marginInput;
    public List<Toggle> directions;

    /// <summary>
    /// Filled by CheckForMultiSelect from MultiselectManager and consumed by GroupSelectedObjects;
    /// reset to empty in OnDisable.
    /// </summary>
    private List<POPObject> selectedGroupableObjects = new List<POPObject>();
    /// <summary>
    /// Keys are the list rows created by ShowGroupMenu, and values are the members they stand for.
    /// The field stays null until ShowGroupMenu first runs.
    /// </summary>
    private Dictionary<GameObject, POPObject> groupFurnitures;
    /// <summary>
    /// Set only when one GroupControl is selected on its own. CreateLotFromThisGroup and
    /// UnGroupObject act on it.
    /// </summary>
    private GroupControl grControl;



    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        base.SetObject(_pobj, _myParent, enable);
        // Rows and the group reference from the previous object are discarded before the new
        // selection is examined.
        CleadGroupFurnitures();
        grControl = null;

        // With several groups selected, only the ungroup-all button is offered; the caption and
        // group menu stay hidden.
        if (MultiselectManager.hasMultiSelectedGroups)
        {
            groupSettings.gameObject.SetActive(false);
            ActivateGroupUI(false);
            ungroupAllButton.SetActive(true);
            return;
        }

        ungroupAllButton.SetActiveIfNot(false);

        // A single group's member list is shown only when the selection is not a valid
        // multi-selection of groupable objects.
        if (!CheckForMultiSelect(_pobj.gameObject, true))
        {
            if (pobj is GroupControl)
            {
                grControl = pobj as GroupControl;
                ShowGroupMenu(grControl);
            }
        }

        // Independently of the branches above, an object that belongs to a group shows that
        // group's name as its caption.
        if (pobj != null && pobj.inGroup)
        {
            groupSettings.gameObject.SetActive(true);
            groupSettings.SetTextWithName(new KeyValuePair<string, string>("gCaption", pobj.myGroup.Name));
        }
        else
        {
            groupSettings.gameObject.SetActive(false);
        }
    }


    void OnDisable()
    {
        // After this, GroupSelectedObjects does nothing until CheckForMultiSelect fills the list
        // again.
        selectedGroupableObjects = new List<POPObject>();
    }

    public override void CloseModule()
    {
        base.CloseModule();
        groupSettings.gameObject.SetActive(false);
        groupFurniturePrefab.transform.parent.gameObject.SetActive(false);
        ActivateGroupUI(false);
        CleadGroupFurnitures();
        grControl = null;
    }

    private void CleadGroupFurnitures()
    {
        // Destroys every row and starts a new map. The container is hidden even when no map exists
        // yet. The prefab itself is never a key, so it is not destroyed.
        if (groupFurnitures != null)
        {
            foreach (GameObject g in groupFurnitures.Keys)
            {
                Destroy(g);
            }
            groupFurnitures = new Dictionary<GameObject, POPObject>();
        }
        groupFurniturePrefab.transform.parent.gameObject.SetActive(false);
    }

    private void ShowGroupMenu(GroupControl _group)
    {
        // A group with no members leaves the menu unchanged.
        if (_group.Furnitures.Count < 1)
            return;
        ActivateGroupUI(true);
        groupFurnitures = new Dictionary<GameObject, POPObject>();
        // The group already exists, so the ungroup controls replace the group button.
        groupButton.gameObject.SetActive(false);
        ungroupButtonBlok.gameObject.SetActive(true);
        groupFurniturePrefab.transform.parent.gameObject.SetActive(true);
        List<POPObject> furnitures = _group.Furnitures;
        for (int i = 0; i < furnitures.Count; i++)
        {
            POPObject furniture = furnitures[i];
            GameObject furnitureItem = Instantiate(groupFurniturePrefab, groupFurniturePrefab.transform.parent);
            furnitureItem.SetActive(true);
            GUIElementSetter gsetter = furnitureItem.GetComponent<GUIElementSetter>();
            // Members without a lot get a row with no caption or preview.
            if (furnitures[i].lot != null)
            {
                gsetter.SetTextWithName(new KeyValuePair<string, string>("Caption", furnitures[i].lot.caption));
                // The preview loads asynchronously at size 54. The callback re-checks the row and
                // the member because CleadGroupFurnitures may destroy the row before loading
                // finishes, and destroyed Unity objects compare equal to null.
                CommonHelper.RunCoroutine(furnitures[i].lot.LoadPreviewImage(54), delegate
                {
                    if (gsetter != null && furniture != null)
                        gsetter.SetTextureWithName(new KeyValuePair<string, Texture>("preview", furniture.lot.GetPreviewImage(54)));
                });
            }
            GroupElementContGUI grContGUI = furnitureItem.GetComponent<GroupElementContGUI>();
            if (grContGUI != null)
            {
                grContGUI.SetupContainer(furniture);
            }
            groupFurnitures.Add(furnitureItem, furniture);
        }
    }

    private void ActivateGroupUI(bool _activate)
    {
        // Sends the negated flag to the four handlers that toggle the parent's regular controls,
        // and the flag itself to UpdateWindowCaptionForGroup. Receivers that lack a handler ignore
        // the broadcast.
        if (myParent != null)
        {
            myParent.BroadcastMessage("EnableCaption", !_activate, SendMessageOptions.DontRequireReceiver);
            myParent.BroadcastMessage("SetFavToggleActive", !_activate, SendMessageOptions.DontRequireReceiver);
            myParent.BroadcastMessage("SetShowIncatActive", !_activate, SendMessageOptions.DontRequireReceiver);
            myParent.BroadcastMessage("SetSaveButtonActive", !_activate, SendMessageOptions.DontRequireReceiver);
            myParent.BroadcastMessage("UpdateWindowCaptionForGroup", _activate, SendMessageOptions.DontRequireReceiver);
        }
        groupMenu.SetActive(_activate);
    }

    public void GroupSelectedObjects()
    {
        // Grouping needs at least two groupable objects and a visible group button, which only a
        // successful CheckForMultiSelect turns on.
        if (selectedGroupableObjects == null || selectedGroupableObjects.Count < 2 || !groupButton.activeSelf)
        {
            return;
        }

        MultiselectManager.GroupSelectedObjects(selectedGroupableObjects);
    }

    /// <summary>
    /// Returns true only when every selected object in the current view is groupable and there are
    /// at least two. For example, three selected 2D objects of which two are groupable give 2 != 3,
    /// so the call returns false and the menu is hidden. UpdateObjectPreview is broadcast whenever
    /// more than one groupable object is selected, even if the result is false.
    /// </summary>
    public bool CheckForMultiSelect(GameObject _g, bool _select)
    {
        if (_g == null)
        {
            return false;
        }
        selectedGroupableObjects = MultiselectManager.GetSelectedGroupableObjects();
        if (selectedGroupableObjects != null && selectedGroupableObjects.Count > 1)
        {
            myParent.BroadcastMessage("UpdateObjectPreview", SendMessageOptions.DontRequireReceiver);
        }
        POPObject temp = CUtility.GetPOPObject(_g);
        if (_select)
        {
            // When selecting, the object itself must be groupable. The list is emptied so that a
            // stale set cannot be grouped later.
            if (temp == null || !temp.Groupable)
            {
                ActivateGroupUI(false);
                selectedGroupableObjects = new List<POPObject>();
                return false;
            }
        }
        // The comparison uses the 3D or 2D selection list, depending on the view that is active.
        if (URGui.in3D)
        {
            if (selectedGroupableObjects.Count < 2 || (selectedGroupableObjects.Count != MultiselectManager.selectedObjectsList3D.Count))
            {
                ActivateGroupUI(false);
                return false;
            }
        }
        else
        {
            if (selectedGroupableObjects.Count < 2 || selectedGroupableObjects.Count != MultiselectManager.selectedObjectsList2D.Count)
            {
                ActivateGroupUI(false);
                return false;
            }
        }
        // On success, the menu shows the group button in place of the ungroup controls.
        ActivateGroupUI(true);
        ungroupButtonBlok.SetActive(false);
        groupButton.SetActive(true);
        return true;
    }

    public void CreateLotFromThisGroup()
    {
        // grControl must be set, which means a single group was selected; its size is refreshed
        // before the save starts.
        grControl.UpdateSize(true);
        StartCoroutine(CreateLotFromThisGroupIE(grControl));
    }
    IEnumerator CreateLotFromThisGroupIE(GroupControl grControl)
    {
        // Saving targets the user's CommonObjects category; nothing happens when it is null.
        Category cat = UGlobalParameters.CurrentUser.CurrentElibrary.CommonObjects;

        if (cat != null)
        {
            yield return SaveToNewUI(grControl, cat, cgRoot);
        }
    }

    internal static IEnumerator SaveToNewUI(GroupControl gc, Category cat, CanvasGroup cgRoot)
    {
        // Uses the category's editable library when there is one, otherwise the current user's
        // library.
        BaseLibrary lib = cat != null && cat.Lib != null && cat.Lib.EditableLibrary != null ? cat.Lib.EditableLibrary : UGlobalParameters.CurrentUser.CurrentElibrary;
        bool asNew = true;

        // For a group whose lot belongs to the user, a confirmation asks whether to overwrite or
        // save anew. The coroutine waits until either callback sets asNew and clears
        // waitForAnswer.
        if (gc.lot != null && gc.lot.isMyLot)
        {
            bool waitForAnswer = true;

            ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("save group", "save group description", "overwrite", "save new group", () =>
            {
                asNew = true;
                waitForAnswer = false;
            },
            () =>
            {
                asNew = false;
                waitForAnswer = false;
            });

            yield return new WaitWhile(() => waitForAnswer);
        }

        // The panel is blocked and Busy is set until both save branches finish; both are restored
        // at the end.
        cgRoot.interactable = false;
        UGlobalParameters.Busy = true;
        int countProgressSteps = 2;

        ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("create preview"), 0, countProgressSteps);
        Texture2D prev = null;
        yield return PreviewManager.CreatePreviewFor(gc, (Texture2D p) => prev = p, null);
        // The preview is saved as PNG bytes, or null when no preview was produced.
        byte[] screenshot = prev != null ? prev.EncodeToPNG() : null;
        ProgressBarManager.SetProgressStep(LanguageManager.GetTranslateWord("pay product"), 2, countProgressSteps);

        if (asNew)
        {
            yield return lib.CreateLot(delegate (Lot l)
            {
                gc.lot = l;
                UITHintManager.ShowHintFromTranslation("groups.save.success");
            },
            delegate (string err)
            {
                // An error containing "Out of limit" shows a limit balloon whose text depends on
                // isPartner; any other error shows the generic failure hint.
                if (err.Contains("Out of limit"))
                {
                    URGui.ShowBaloonCreateRenderLate("", LanguageManager.GetTranslateWord(UGlobalParameters.isPartner ? "out_of_cash" : "out_of_count"), null);
                    UITHintManager.ShowHintFromTranslation("groups.save.outoflimit");
                }
                else
                {
                    UITHintManager.ShowHintFromTranslation("groups.save.error");
                }
            }, null, cat, gc, false, null, null, null, null, null, "fbx", screenshot, "png", null, null, null, null, null, null, null, false);
        }
        else
        {
            // Overwriting saves over the group's existing lot instead of creating a new one.
            yield return lib.SaveLot(gc.lot, delegate
            {
                UITHintManager.ShowHintFromTranslation("groups.save.success");
            },
            delegate
            {
                UITHintManager.ShowHintFromTranslation("groups.save.error");
            }, cat, gc, false, false);
        }

        cgRoot.interactable = true;
        UGlobalParameters.Busy = false;
        ProgressBarManager.Hide();
    }

    public void EditFCFromGroup(GameObject _g)
    {
        CommonHelper.RunCoroutine(EditFCFromGroupIE(_g));
    }
    IEnumerator EditFCFromGroupIE(GameObject _g)
    {
        // Finds the clicked row and selects its member: in 3D its instanceGO, or its own
        // gameObject when that is null; in 2D through Selected.
        if (_g == null || groupFurnitures.Count == 0)
            yield break;

        foreach (GameObject fc in groupFurnitures.Keys)
        {
            if (fc == _g)
            {
                if (URGui.in3D)
                {
                    MultiselectManager.SelectObject(groupFurnitures[fc].instanceGO != null ? groupFurnitures[fc].instanceGO : groupFurnitures[fc].gameObject);
                }
                else
                {
                    MultiselectManager.Selected = groupFurnitures[fc];
                }
                break;
            }
        }
        yield break;
    }

    public void RemoveFCFromGroup(GameObject _g)
    {
        if (_g == null || groupFurnitures.Count == 0)
            return;

        foreach (GameObject fc in groupFurnitures.Keys)
        {
            if (fc == _g)
            {
                // Group undo state is captured before the member is removed.
                POPObject tValue = groupFurnitures[_g];
                GroupControl grControl = tValue.myGroup;
                grControl.InitURState();
                tValue.ChooseColor();
                // With two members, removing one would leave a single object, so the whole group
                // is dissolved: it is unselected, ungrouped and removed, with matching undo
                // commands.
                if (grControl.Furnitures.Count == 2)
                {
                    List<ICommand> urs = new List<ICommand>();
                    urs.Add(new URUnSelectObject(grControl));
                    urs.Add(new URUnGroup(grControl));
                    urs.Add(new URRemovePOPObj(grControl));

                    grControl.ClearFurnitures();
                    grControl.myFloor.RemoveGroup(grControl);

                    POPObject savedFC = tValue;
                    MultiselectManager.Unselect();

                    // The undo list insertion and the reselection of the freed member are deferred
                    // one frame, until after Unselect.
                    CommonHelper.WaitForFrame(() =>
                    {
                        urs.AddIfNotNull(new URSelectObject(savedFC));
                        UndoRedo.InsertIntoUndoRedo(new URList(urs, false));
                        if (URGui.in2D)
                        {
                            MultiselectManager.CheckAddSelect(savedFC, false, false, false);
                        }
                        else
                        {
                            MultiselectManager.SelectObject(savedFC.instanceGO, false, false);
                        }
                    });
                }
                else
                {
                    // In a larger group only this member leaves, CheckAddUR handles the undo
                    // entry, and the group's settings are shown again.
                    grControl.RemoveFurniture(tValue);
                    grControl.CheckAddUR();
                    if (URGui.in3D)
                    {
                        grControl.instanceGO.SendMessage("UpdateHightlight", SendMessageOptions.DontRequireReceiver);
                        // The material panel is opened between GoParent3D and UnParent3D.
                        grControl.GoParent3D();
                        MaterialSetterGUI.ShowMaterialForGO(grControl.instanceGO, true, true);
                        grControl.UnParent3D();
                    }
                    else
                    {
                        PlanObjectGUI.ShowSettingsFor(grControl);
                    }
                }
                break;
            }
        }
    }

    public void ShowGroupForEditedFC ()
    {
        // Clears the selection, then on the next frame selects the group of the current object:
        // its Root3D in 3D, or the group itself in 2D.
        MultiselectManager.UnselectAll(true, true);
        CommonHelper.WaitForFrame(() =>
        {
            if (pobj != null && pobj.inGroup && pobj.myGroup != null)
            {
                if (URGui.in3D)
                {
                    MultiselectManager.SelectObject(pobj.myGroup.Root3D);
                }
                else
                {
                    MultiselectManager.Selected = pobj.myGroup;
                }
            }
        });
    }

    public void RemoveEditedFCFromGroup()
    {
        if (pobj != null && pobj.inGroup && pobj.myGroup != null)
        {
            GroupControl myGr = pobj.myGroup;
            myGr.RemoveFurniture(pobj);
            // Here the group is dissolved once fewer than two members remain.
            if (myGr.Furnitures.Count < 2)
            {
                myGr.ClearFurnitures();
                myGr.myFloor.RemoveGroup(myGr);
            }
            if (URGui.in3D)
            {
                PlanObjectGUI.ShowSettingsFor(pobj);
            }
            else
            {
                // In 2D the removed object is unselected, then selected again on the next frame.
                POPObject savedFC = pobj;
                MultiselectManager.Unselect();
                CommonHelper.WaitForFrame(() =>
                {
                    Debug.Log(savedFC);
                    MultiselectManager.Selected = savedFC;
                });
            }
        }
    }

    public void UnGroupObject()
    {
        // After ungrouping, the parent is told to clear its group previews.
        MultiselectManager.UnGroupSelected(grControl, () => myParent.BroadcastMessage("ClearGroupPrevs", SendMessageOptions.DontRequireReceiver));
    }

    public void UngroupAll()
    {
        // Only GroupControl entries of the selection are collected; other selected objects are
        // ignored.
        List<GroupControl> selected = new List<GroupControl>();
        List<POPObject> pobjs = MultiselectManager.GetSelectedPOPobjects();
        for (int i = 0; i < pobjs.Count; i++)
        {
            if (pobjs[i] is GroupControl)
            {
                selected.Add(pobjs[i] as GroupControl);
            }
        }
        StartCoroutine(UnGroupAllIE(selected));
    }

    IEnumerator UnGroupAllIE(List<GroupControl> groups)
    {
        if (groups == null)
        {
            yield break;
        }
        myParent.BroadcastMessage("ClearGroupPrevs", SendMessageOptions.DontRequireReceiver);
        List<ICommand> urs = new List<ICommand>();
        // For each group: its members are copied into fcs before ClearFurnitures, so they can be
        // added to the multiselection afterwards. The group's removal, ungroup and deletion
        // commands are recorded first, followed by one add-to-selection command per member.
        for (int j = 0; j < groups.Count; j++)
        {
            List<POPObject> fcs = new List<POPObject>();
            GroupControl gc = groups[j];
            fcs.AddRange(gc.Furnitures);

            urs.Add(new URRemoveFromMSObject(gc));
            urs.Add(new URUnGroup(gc));
            urs.Add(new URRemovePOPObj(gc));
            gc.ClearFurnitures();
            for (int i = 0; i < fcs.Count; i++)
            {
                if (URGui.in2D)
                {
                    MultiselectManager.AddToMultiSelect(fcs[i]);
                }
                else
                {
                    MultiselectManager.AddToMultiSelect3D(fcs[i].instanceGO, false);
                }
                urs.Add(new URAddToMSObject(fcs[i]));
            }

            gc.myFloor.RemoveGroup(gc);
        }
        // Waits one frame before inserting all commands as a single URList.
        yield return null;
        UndoRedo.InsertIntoUndoRedo(new URList(urs, false));
    }
}
