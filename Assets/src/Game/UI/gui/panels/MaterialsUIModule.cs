/*
 * Builds and maintains the materials panel for the selected object. SetObject binds to a POPObject
 * and subscribes to its change event, and every change reruns UpdateMats. UpdateMats asks the
 * shared MaterialSetterGUI for material containers and reconciles them with the existing
 * MatContGUI rows: rows with the same config id are reused, missing ones are created and leftovers
 * destroyed. UpdateElements then adds GroupElementGUI rows for the replaceable elements declared
 * on the lot. The catalog materials and replacements windows are opened with close callbacks kept
 * in fields, and commonCg is non-interactable while either is open until it closes or the module
 * is disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class MaterialsUIModule : ObjUIModule
{
    public GameObject matContGUIPrefab;
    public GameObject groupElementPrefab;
    public MaterialSetterGUI msg;
    public GroupElementBaloonGUI elementsBaloon;
    /// <summary>
    /// Holds both MatContGUI and GroupElementGUI rows, and CloseModule destroys all of them.
    /// </summary>
    public List<MonoBehaviour> containers;
    public CanvasGroup cgMats;
    public CanvasGroup commonCg;

    /// <summary>
    /// Filled asynchronously by GetDefaultLot and null until its search returns.
    /// </summary>
    Lot defLot;
    /// <summary>
    /// Close action returned by the catalog replacements window; it is invoked once and then
    /// cleared by CallReplacementsClose.
    /// </summary>
    Action closeReplacementsCallback;
    /// <summary>
    /// Close action of the catalog materials window, stored by ShowMaterials and invoked and
    /// cleared by CallMaterialsClose.
    /// </summary>
    Action closeMaterialsCallback;
    List<LotElement> lastDisplayedlots;
    /// <summary>
    /// Dummy name of the sub-furniture element whose replacements list is open, read later by
    /// OnSubFurnLotClick.
    /// </summary>
    string clickedSubFurnDumName = string.Empty;
    LotElement[] subFurnLEs;

    public override void SetObject(POPObject _pobj, GameObject _myParent = null, bool enable = true)
    {
        // Unsubscribing first means the early-close path leaves no handler on the old object, and
        // calling again with the same object does not subscribe twice.
        UnsubscribeFromPObjectChange();
        // The module closes in 2D mode, for light sources and when the multiselection contains
        // groups.
        if (!URGui.in3D || _pobj is LightSourceControl || MultiselectManager.hasMultiSelectedGroups)
        {
            CloseModule();
            return;
        }

        // A materials window opened for a different object is closed before rebinding.
        if (_pobj != pobj)
            CallMaterialsClose();

        base.SetObject(_pobj, _myParent, enable);

        // msg is re-read from the static handler on every bind.
        msg = MaterialSetterGUI.handler;
        _UpdateMats();

        if (pobj != null)
        {
            // Later changes to the bound object rebuild the rows through OnPObjectChange.
            pobj.OnObjectChange += OnPObjectChange;
        }
    }

    void OnPObjectChange()
    {
        _UpdateMats();
    }

    void UnsubscribeFromPObjectChange()
    {
        if (pobj != null)
        {
            pobj.OnObjectChange -= OnPObjectChange;
        }
    }

    public override void CloseModule()
    {
        UnsubscribeFromPObjectChange();
        base.CloseModule();
        if (containers != null)
        {
            for (int i = 0; i < containers.Count; i++)
            {
                GameObject.Destroy(containers[i].gameObject);
            }
            containers.Clear();
        }
        // Hides the shared parent of the group element rows; UpdateElements reactivates it when it
        // creates an element.
        groupElementPrefab.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Looks up the lot id stored in s_DefaultLotForAnalogs and fetches it by coroutine; defLot
    /// stays null when the option is absent or empty, or when the search returns no lots.
    /// </summary>
    void GetDefaultLot()
    {
        defLot = null;

        if (surfObj == null)
        {
            return;
        }

        if (surfObj.HasOption("s_DefaultLotForAnalogs"))
        {
            string id = surfObj.GetOption("s_DefaultLotForAnalogs", string.Empty);
            if (string.IsNullOrEmpty(id)) return;
            List<string> ids = new List<string>();
            ids.Add(id);
            StartCoroutine(CatalogObjectStatic.GetLotsByIds(ids, (SearchLotsResult res) => {
                if (res != null && res.lots != null)
                {
                    if (res.lots.Count > 0)
                    {
                        defLot = res.lots[0];
                        Debug.Log("Setup default lot to " + defLot.id);
                    }
                }
            }));
        }
    }

    void _UpdateMats()
    {
        UpdateMats(clickedGO);
    }

    /// <summary>
    /// Rebuilds the rows in place so that rows whose config still exists keep their GameObject,
    /// then rebuilds the element rows and refreshes dependent UI.
    /// </summary>
    public void UpdateMats(GameObject clickedGo)
    {
        if (msg != null)
        {
            msg.UpdateMats(clickedGo);
        }
        if (containers == null)
        {
            containers = new List<MonoBehaviour>();
        }

        Lot myLot = this.myLot;
        // Snapshot of the current rows; matched rows are removed from it, so whatever remains at
        // the end is stale.
        List<MonoBehaviour> oldConts = new List<MonoBehaviour>();
        oldConts.AddRange(containers);
        if (msg != null && msg.mats != null)
        {
            foreach (ChangeMatContainer matCont in msg.mats)
            {
                // When the lot uses only sets, configs that map to a set with lot ids get no row
                // at all.
                if (myLot != null && myLot.useOnlySets == true)
                {
                    SetItem set = myLot.GetSetById(matCont.mmConfig.id);
                    if (set != null && set.lotids != null && set.lotids.Count > 0)
                    {
                        Debug.LogFormat("WARNING: Creating Set item here, but no GUI for this.");
                        continue;
                    }
                }
                var exist = false;
                for (int i = 0; i < oldConts.Count; i++)
                {
                    var oldCont = oldConts[i] as MatContGUI;
                    if (oldCont == null)
                        continue;
                    if (oldCont.cmc == null || oldCont.cmc.mmConfig == null)
                        continue;
                    // Matching is by mmConfig.id: with rows A and B and configs B and C, B is
                    // updated in place, C is instantiated and A is destroyed.
                    if (oldCont.cmc.mmConfig.id.Equals(matCont.mmConfig.id))
                    {
                        oldCont.SetupMatContainer(matCont);
                        // Removing and then breaking at once keeps the index shift from skipping
                        // anything.
                        oldConts.RemoveAt(i);
                        exist = true;
                        break;
                    }
                }
                if (!exist)
                {
                    // New rows are cloned from the template prefab under the same parent as the
                    // template.
                    var go = GameObject.Instantiate(matContGUIPrefab, matContGUIPrefab.transform.parent);
                    go.SetActive(true);
                    var contGo = go.GetComponent<MatContGUI>();
                    if (contGo != null)
                    {
                        contGo.materialsUIModule = this;
                        contGo.SetupMatContainer(matCont);
                        containers.Add(contGo);
                    }
                    else
                        MonoBehaviour.Destroy(go);
                }
            }
        }
        // Leftovers include every GroupElementGUI row, since those never match a MatContGUI, so
        // UpdateElements below recreates them.
        for (int i = 0; i < oldConts.Count; i++)
        {
            containers.Remove(oldConts[i]);
            GameObject.Destroy(oldConts[i].gameObject);
        }
        if (surfObj != null)
        {
            // b_DisableCustomization locks the materials canvas group and disables the reset
            // buttons.
            var isMaterialsDisable = surfObj.GetOption("b_DisableCustomization", false);
            if (cgMats != null && isMaterialsDisable)
            {
                cgMats.interactable = false;
            }
            // Broadcast across myParent's hierarchy; DontRequireReceiver avoids errors when
            // nothing handles it.
            myParent.BroadcastMessage("SetResetButtonInteractable", !isMaterialsDisable, SendMessageOptions.DontRequireReceiver);
        }

        if (cgMats != null)
        {
            // Waits one frame because Unity destroys objects at the end of the frame, so
            // childCount read now would still count the removed rows; the panel stays visible only
            // with more than one child.
            CommonHelper.WaitForFrame(() => {
                cgMats.gameObject.SetActive(cgMats.transform.childCount > 1);
            });
        }
        UpdateElements();
        // Refreshes the shape menu's material type only while that menu is visible.
        if (ShapesUI.handler.shapeMenu.gameObject.activeInHierarchy)
            ShapesUI.handler.shapeMenu.GetMatType();
    }

    /// <summary>
    /// Each ReplaceableElement modifier value is a JSON object; an element is shown only if it has
    /// a type and a dumName, and if option s_re&lt;dumName&gt; holds a lot id that resolves in the
    /// catalog, e.g. dumName "handle" reads option "s_rehandle".
    /// </summary>
    public void UpdateElements()
    {
        if (myLot != null && myLot.HasModifier("ReplaceableElement"))
        {
            List<string> lStrs = myLot.Get2DModifierValues("ReplaceableElement");
            if (lStrs != null)
            {
                List<Hashtable> elements = new List<Hashtable>();
                for (int i = 0; i < lStrs.Count; i++)
                {
                    var match = JSON.JsonDecodeH(lStrs[i]);
                    if (match != null)
                        elements.Add(match);
                }
                // Sorted by the "order" key, where a missing key counts as 0 and fractions are
                // truncated by the int cast.
                elements.Sort((a, b) =>
                {
                    int first = (int)CUtility.TryGetFloat(a, "order", 0);
                    int second = (int)CUtility.TryGetFloat(b, "order", 0);
                    return first.CompareTo(second);
                });
                for (int i = 0; i < elements.Count; i++)
                {
                    Hashtable h = elements[i];
                    string type = CUtility.TryGetValue(h, "type", string.Empty).ToString();
					if (string.IsNullOrEmpty(type)) continue;
					string dumName = CUtility.TryGetValue(h, "dumName", string.Empty).ToString();
					if (string.IsNullOrEmpty(dumName)) continue;
					string id = surfObj.GetOption(string.Format("s_re{0}", dumName), string.Empty).ToString();
					if (string.IsNullOrEmpty(id)) continue;
					Lot l = CatalogObjectStatic.GetLotById(id);
					if (l == null) continue;
					GameObject go = GameObject.Instantiate(groupElementPrefab, groupElementPrefab.transform.parent);
					go.SetActive(true);
					// Reactivates the shared parent that CloseModule hid.
					go.transform.parent.gameObject.SetActive(true);
					GroupElementGUI ge = go.GetComponent<GroupElementGUI>();
					if (ge != null)
					{
						ge.SetElement(type, dumName, l, this);
						containers.Add(ge);
					}
					else
						MonoBehaviour.Destroy(go);
				}
            }
        }
    }

    /// <summary>
    /// Acts as a toggle: if the balloon is open it is closed and nothing else happens.
    /// </summary>
    public void OpenElementsBaloon(GroupElementGUI geg)
    {
        if (elementsBaloon.gameObject.activeSelf)
        {
            elementsBaloon.gameObject.SetActive(false);
            return;
        }

        if (geg.isSubFurniture)
        {
            // Busy is cleared only by the second callback passed to RunCoroutine.
            UGlobalParameters.Busy = true;
            List<string> organization = null;
            // Saved filters are comma separated; entries starting with "f_" are dropped and the
            // rest are used as the organization filter, while an absent option leaves it null.
            if (surfObj.HasOption(string.Format("s_SelectedFiltersFor_{0}", geg.dumName)))
            {
                organization = new List<string>();
                string savedFilters = surfObj.GetOption(string.Format("s_SelectedFiltersFor_{0}", geg.dumName), string.Empty).ToString();
                if (!string.IsNullOrEmpty(savedFilters))
                {
                    string[] strs = savedFilters.Split(',');
                    for (int i = 0; i < strs.Length; i++)
                    {
                        if (!strs[i].StartsWith("f_"))
                            organization.Add(strs[i]);
                    }
                }
            }
            CommonHelper.RunCoroutine(CatalogObjectStatic.GetLotsBy(string.Empty, null, null, organization, null, geg.searchType, string.Empty, 0, 0, Vector3.zero, Vector3.zero, (SearchLotsResult res) => {
                List<string> ids = new List<string>();
                string idsStr = surfObj.GetOption(string.Format("s_SelectedLotsFor_{0}", geg.dumName), string.Empty).ToString();
                if (!string.IsNullOrEmpty(idsStr))
                {
                    ids.AddRange(idsStr.Split(','));
                }
                // Unless in a master project, results not listed in s_SelectedLotsFor_<dumName>
                // are removed, so ids "a,b" against results a, c, b leave a and b; an empty list
                // keeps every result.
                if (!UGlobalParameters.MasterInMasterProject && ids.Count > 0)
                {
                    int i = 0;
                    // A while loop is used because RemoveAt shifts later items down, so the index
                    // advances only when an item is kept.
                    while (i < res.lots.Count)
                    {
                        if (!ids.Contains(res.lots[i].id))
                        {
                            res.lots.RemoveAt(i);
                        }
                        else
                            i++;
                    }
                }
                clickedSubFurnDumName = geg.dumName;
                commonCg.interactable = false;
                // The window's close handler clears the stored callback and re-enables commonCg.
                closeReplacementsCallback = UITMain.CatalogController.ShowReplacements(OnSubFurnLotClick,
                    () => {
                        closeReplacementsCallback = null;
                        commonCg.interactable = true;
                    }, res.lots);
            }), () => {
                UGlobalParameters.Busy = false;
            });
        }
        else
        {
            // Elements that are not sub-furniture open the balloon instead of the catalog.
            elementsBaloon.gameObject.SetActive(true);
            elementsBaloon.CreateBaloon(geg, () => { });
        }
    }

    /// <summary>
    /// InitURState is called before the change and CheckAddUR after SetupSubFurniture reports
    /// completion; only doors act on the chosen lot.
    /// </summary>
    void OnSubFurnLotClick(Lot l)
    {
        pobj.InitURState();
        if (pobj is UFDoor)
        {
            UGlobalParameters.Busy = true;
            (pobj as UFDoor).SetupSubFurniture(clickedSubFurnDumName, l, () => {
                UGlobalParameters.Busy = false;
                pobj.CheckAddUR();
            });
        }
    }

    /// <summary>
    /// Finds the SetItem with this id in pobj.lot.sets, or adds one (creating the list if needed),
    /// and sets overrideScale on its mapping, creating the mapping if it is missing.
    /// </summary>
    public void UpdateLotsSetsOverrideScaleValue(string id, bool val)
    {
        if (pobj == null || pobj.lot == null)
        {
            return;
        }

        if (pobj.lot.sets == null)
        {
            pobj.lot.sets = new List<SetItem>();
            SetItem set = new SetItem();

            set.id = id;
            set.mapping = new ComponentMapping();
            set.mapping.overrideScale = val;

            pobj.lot.sets.Add(set);
        }
        else
        {
            for (int i = 0; i < pobj.lot.sets.Count; i++)
            {
                if (pobj.lot.sets[i].id.Equals(id))
                {
                    if (pobj.lot.sets[i].mapping == null)
                    {
                        pobj.lot.sets[i].mapping = new ComponentMapping();
                    }
                    pobj.lot.sets[i].mapping.overrideScale = val;
                    return;
                }
            }
            SetItem newSet = new SetItem();
            newSet.id = id;
            newSet.mapping = new ComponentMapping();
            newSet.mapping.overrideScale = val;
            pobj.lot.sets.Add(newSet);
        }
    }

    /// <summary>
    /// Rooms refresh themselves, wall plans refresh only the room on the clicked wall side, and any
    /// other clicked object refreshes the room found under its position.
    /// </summary>
    public void UpdateGOReflect()
    {
        if (pobj as Room != null)
        {
            (pobj as Room).UpdateReflect(true);
        }
        else
        if (pobj as UFWallsPlan != null)
        {
            if((pobj as UFWallsPlan).roomForPart1 != null && clickedGO == (pobj as UFWallsPlan).solidWallPart1)
            {
                (pobj as UFWallsPlan).roomForPart1.UpdateReflect(true);
            }
            if ((pobj as UFWallsPlan).roomForPart2 != null && clickedGO == (pobj as UFWallsPlan).solidWallPart2)
            {
                (pobj as UFWallsPlan).roomForPart2.UpdateReflect(true);
            }
        }
        else
        if(clickedGO != null)
        {
            Room r = Room.GetRoomUnderPoint(clickedGO.transform.position, 1000);
            if(r != null)
            {
                r.UpdateReflect();
            }
        }
    }
    
    /// <summary>
    /// Refreshes the caption of the first MatContGUI row whose config id equals id exactly.
    /// </summary>
    public void UpdateAreaFor(string id)
    {
        for(int i = 0; i < containers.Count; i++)
        {
            MatContGUI g = containers[i].GetComponent<MatContGUI>();
            if (g == null) continue;
            if(g.cmc.mmConfig.id == id)
            {
                g.UpdateSetupedLotCaption();
                break;
            }
        }
    }

    /// <summary>
    /// Does nothing once the lot's sets are marked as set up; otherwise it copies the material
    /// props of the furniture material keyed by id, or an empty string if there is none, into the
    /// matching SetItem, which is created if absent.
    /// </summary>
    public void UpdateLotsSetsMaterialType(string id)
    {
        if(surfObj == null || surfObj.lot == null || surfObj._matsOfFurniture == null || surfObj.lot.setsSetuped)
        {
            return;
        }
        string matProp = "";
        foreach(string k in surfObj._matsOfFurniture.Keys)
        {
            if(k == id)
            {
                matProp = surfObj._matsOfFurniture[id].mod.props;
            }
        }

        if(surfObj.lot.sets == null)
        {
            surfObj.lot.sets = new List<SetItem>();
            SetItem set = new SetItem();
            set.id = id;
            set.mapping = new ComponentMapping();
            set.mapping.matProps = matProp;
            surfObj.lot.sets.Add(set);
        }
        else
        {
            for(int i = 0; i < surfObj.lot.sets.Count; i++)
            {
                if (surfObj.lot.sets[i].id.Equals(id))
                {
                    if(surfObj.lot.sets[i].mapping == null)
                    {
                        surfObj.lot.sets[i].mapping = new ComponentMapping();
                    }
                    surfObj.lot.sets[i].mapping.matProps = matProp;
                    return;
                }
            }
            SetItem newSet = new SetItem();
            newSet.id = id;
            newSet.mapping = new ComponentMapping();
            newSet.mapping.matProps = matProp;
            surfObj.lot.sets.Add(newSet);
        }
    }

    /// <summary>
    /// Returns the first MatContGUI row whose config id contains _matid as a substring, so "wood"
    /// also matches "wood_top", or null if none does.
    /// </summary>
    public MatContGUI GetContainerObject(string _matid,bool tryUpdateMatsIfNotFound = true)
    {
        if (containers == null)
        {
            return null;
        }
        for (int i = 0; i < containers.Count; i++)
        {
            if (containers[i] is MatContGUI)
            {
                if ((containers[i] as MatContGUI).cmc != null && (containers[i] as MatContGUI).cmc.mmConfig != null && (containers[i] as MatContGUI).cmc.mmConfig.id.Contains(_matid))
                {
                    return (containers[i] as MatContGUI);
                }
            }
        }
        return null;
    }

    public void ReturnMatContToParent(GameObject g)
    {
        if (g == null)
        {
            return;
        }
        // Reparents to the template's parent without keeping the world position, then restores the
        // row's order from its index in containers.
        g.transform.SetParent(matContGUIPrefab.transform.parent, false);

        MatContGUI m = g.GetComponent<MatContGUI>();
        if(m != null)
        {
            g.transform.SetSiblingIndex(containers.IndexOf(m));
        }
    }

    /// <summary>
    /// Starts the async reset without awaiting it.
    /// </summary>
    public void StartToDefaultMats()
    {
        AsyncToDefaultMats();
    }

    async Task AsyncToDefaultMats()
    {
        // The panel stays locked until every selected object has reset its materials, all recorded
        // under one undo entry.
        commonCg.interactable = false;
        await MultiselectManager.ApplyToSelectedPOPObjects(async (POPObject pobj) =>
        {
            await pobj.ResetToDefault(URGui.in3D, ResetObjectType.Materials);
        }, string.Empty, insertUndo: true);
        commonCg.interactable = true;
    }

    /// <summary>
    /// Wraps the catalog materials window, re-enabling commonCg on close before the caller's
    /// callback, and keeps the close action so CallMaterialsClose can close the window later.
    /// </summary>
    public Action ShowMaterials(Action<Lot> callBack, Action closeCallback)
    {
        commonCg.interactable = false;
        closeMaterialsCallback = UITMain.CatalogController.ShowMaterials(callBack, () => {
            commonCg.interactable = true;
            if (closeCallback != null)
                closeCallback();
        });
        return closeMaterialsCallback;
    }

    /// <summary>
    /// Disabling the module closes any catalog window it opened.
    /// </summary>
    void OnDisable()
    {
        CallMaterialsClose();
        CallReplacementsClose();
    }

    void CallReplacementsClose()
    {
        if(closeReplacementsCallback != null)
        {
            closeReplacementsCallback();
            closeReplacementsCallback = null;
        }
    }

    void CallMaterialsClose()
    {
        Debug.Log("CallMaterialsClose");
        // commonCg is re-enabled even when no window is open; clearing the field after invoking
        // makes repeated calls harmless.
        commonCg.interactable = true;
        if (closeMaterialsCallback != null)
        {
            closeMaterialsCallback();
            closeMaterialsCallback = null;
        }
    }
}
