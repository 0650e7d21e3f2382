/*
 * Drives a UI Toolkit panel that previews the selected scene object and can swap it for a catalog
 * analog. Show and UpdateValues route through UpdatePreview, which picks one of three views by the
 * object's type: a lot image for walls, a normalized outline for rooms, or a single image or grid
 * of thumbnails for other objects. A selection hash stops the object view from being rebuilt when
 * the selection has not changed, and Hide resets it. The Replace button opens the catalog
 * replacement list, and a chosen lot runs a coroutine that builds the new object, copies the old
 * object's settings onto it, destroys the old one and records one undo entry for the whole swap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

public class UITObjPreviewModule : UITObjCommonModule
{
    /// <summary>
    /// Pixel size requested for the main preview image, truncated to an int; at uiScale 1.5 it is
    /// 126.
    /// </summary>
    private int previewSize => (int) (UITMain.uiScale * 84);

    /// <summary>
    /// Thumbnail size for group previews, half the main size; at uiScale 1.5 it is 63.
    /// </summary>
    private int smallPrevSize => (int) (UITMain.uiScale * 42);

    /// <summary>
    /// Builds the element tree once; a later call returns at once while inited is set.
    /// </summary>
    public override void Init(VisualElement _parent)
    {
        if (inited)
            return;
        var obj = UXMLElements.DefaultElements.objPreviewModule.Instantiate();
        main = obj.Q<VisualElement>("RootPanel");
        preview = main.Q<VisualElement>("Preview");
        groupPreview = main.Q<VisualElement>("GroupPreview");
        replaceButton = main.Q<VisualElement>("ReplaceButton");
        
        // Clicking Replace opens the analog catalog through ShowAnalogs.
        replaceButton.AddManipulator(new Clickable(ShowAnalogs));
        
        UITTranslationsManager.BindLabel(replaceButton.Q<Label>(), "Replace");
        
        // Outline element for rooms, hidden until CreateFloorPreview fills in its points.
        roomPreview = new UITLines();
        roomPreview.style.color = Color.white;
        roomPreview.color = new Color(0.29f, 0.29f, 0.29f);
        roomPreview.filled = roomPreview.closed = true;
        roomPreview.fillColor = new Color(0.5f, 0.5f, 0.5f, 0.33f);
        roomPreview.style.flexGrow = 1;
        roomPreview.lineWidth = 4;
        roomPreview.style.marginLeft = roomPreview.style.marginTop = roomPreview.style.marginRight = roomPreview.style.marginBottom = 4;
        main.Add(roomPreview);
        roomPreview.SetVisible(false);
        // Runs after every child element and handler has been set up.
        base.Init(_parent);
    }

    VisualElement preview;
    VisualElement groupPreview;
    VisualElement replaceButton;
    UITLines roomPreview;

    public override void Show(POPObject pObject)
    {
        base.Show(pObject);
        UpdateValues();
    }

    public override void Hide()
    {
        base.Hide();
        // Resetting the hash makes the next Show rebuild the object preview even when the
        // selection is the same.
        prevPreviewHash = default;
    }

    public override void UpdateValues()
    {
        base.UpdateValues();
        UpdatePreview();
    }

    Lot defLot = null;
    
    /// <summary>
    /// A null texture clears the background instead of leaving the previous image.
    /// </summary>
    void SetPreview(Texture2D prevTexture)
    {
        if(prevTexture != null)
            preview.style.backgroundImage = prevTexture;
        else
            preview.style.backgroundImage = StyleKeyword.None;
    }

    /// <summary>
    /// Clears defLot at once and fills it later from an async catalog lookup, so it stays null
    /// until that lookup returns. Only the first lot of the result is kept.
    /// </summary>
    void GetDefaultLot()
    {
        defLot = null;
        if (surfObject != null && surfObject.HasOption("s_DefaultLotForAnalogs"))
        {
            string idLot = surfObject.GetOption("s_DefaultLotForAnalogs", string.Empty);
            if (!string.IsNullOrEmpty(idLot))
            {
                CommonHelper.RunCoroutine(CatalogObjectStatic.GetLotsByIds(new List<string> {idLot}, (sres) =>
                {
                    if (sres != null && sres.lots != null && sres.lots.Count > 0)
                    {
                        defLot = sres.lots[0];
                        Debug.Log($"Setup default lot to {defLot.id}");
                    }
                }));
            }
        }
    }
    
    /// <summary>
    /// Each call first starts the default-lot lookup, then shows the view that fits the object
    /// type: walls, then rooms, then everything else.
    /// </summary>
    void UpdatePreview()
    {
        GetDefaultLot();
        
        if (myObj is UFWallsPlan)
        {
            roomPreview.SetVisible(false);
            groupPreview.SetVisible(false);
            preview.SetVisible(true);
            UpdateWallPreview();
            return;
        }

        if (myObj is Room)
        {
            groupPreview.SetVisible(false);
            preview.SetVisible(false);
            CreateFloorPreview(myObj as Room);
            return;
        }
        roomPreview.SetVisible(false);
        UpdateObjectPreview();
    }
    
    /// <summary>
    /// With a lot, the image loads asynchronously and is applied in the callback. Without one, the
    /// unlinkable flag picks one of two built-in wall images.
    /// </summary>
    void UpdateWallPreview()
    {
        if (!(myObj is UFWallsPlan))
            return;
        UFWallsPlan myWall = myObj as UFWallsPlan;
        if (myWall.lot != null)
        {
            CommonHelper.RunCoroutine(myWall.lot.LoadPreviewImage(previewSize), () =>
            {
                // Checked again because the wall's lot can change while the image loads.
                if (myWall != null && myWall.lot != null)
                {
                    SetPreview(myWall.lot.GetPreviewImage(previewSize) as Texture2D);
                }
            });
        }
        else
        {
            if (myWall.unlinkable)
                SetPreview(UXMLElements.DefaultElements.dryWallPrev);
            else
                SetPreview(UXMLElements.DefaultElements.simpleWallPreview);
        }
    }

    /// <summary>
    /// Maps the room's points into a 0..1 square scaled by the larger bounding side so the aspect
    /// ratio holds. With bounds center (2,1) on x/z and sizes 4 by 2, maxV is 4, so point (0,0)
    /// becomes (0,0.75) and (4,2) becomes (1,0.25). Larger z gives a smaller y. An empty point list
    /// gives an empty outline.
    /// </summary>
    void CreateFloorPreview(Room _r)
    {
        if (_r == null)
            return;
        List<Vector3> pts = _r.realRightsWTLine;
        List<Vector2> vecs2d = new List<Vector2>();
        Bounds b = new Bounds();
        for(int i = 0; i < pts.Count; i++)
        {
            // The bounds start at the first point, because a default Bounds would pull the origin
            // into the box.
            if (i == 0)
                b = new Bounds(pts[i], Vector3.zero);
            b.Encapsulate(pts[i]);
        }

        float maxV = Mathf.Max(b.size.x, b.size.z);
        for(int i = 0; i < pts.Count; i++)        
        {
            vecs2d.Add(new Vector2(0.5f - (b.center.x-pts[i].x)/maxV, (b.center.z-pts[i].z)/maxV + 0.5f));
        }
        roomPreview.points = vecs2d.ToArray();
        roomPreview.Repaint();
        roomPreview.SetVisible(true);
    }
    
    /// <summary>
    /// Rebuilds only when the ids of the selected objects, in their order, differ from the last
    /// build. An empty selection hashes to default, which equals the reset value, so it does not
    /// trigger a rebuild.
    /// </summary>
    public void UpdateObjectPreview()
    {
        List<POPObject> pobjs = MultiselectManager.GetSelectedPOPobjects();
        var hash = GetPOBjsHash(pobjs);
        if (hash.Equals(prevPreviewHash))
            return;
        prevPreviewHash = hash;
        
        // Several selected objects get the thumbnail grid; a single one gets the large image
        // loaded by UpdatePreviewIE.
        if (pobjs.Count > 1)
        {
            groupPreview.SetVisible(true);
            preview.SetVisible(false);
            CreateGroupPreview(pobjs);
        }
        else
        {
            groupPreview.SetVisible(false);
            preview.SetVisible(true);
            CommonHelper.RunCoroutine(UpdatePreviewIE());
        }
    }

    /// <summary>
    /// Hash of the last previewed selection; default after Hide.
    /// </summary>
    Hash128 prevPreviewHash;
    /// <summary>
    /// Appends every object id in list order, so the same objects in a different order give a
    /// different hash.
    /// </summary>
    Hash128 GetPOBjsHash(List<POPObject> pobjs)
    {
        if(pobjs == null || pobjs.Count <= 0)
            return default;
        Hash128 hash = new Hash128();
        foreach (POPObject pobj in pobjs)
        {
            hash.Append(pobj.id);
        }
        return hash;
    }

    /// <summary>
    /// Shows the lot image if there is a lot; otherwise a group shows its furniture thumbnails, and
    /// anything else clears the image.
    /// </summary>
    IEnumerator UpdatePreviewIE()
    {
        if (myLot != null)
        {
            yield return myLot.LoadPreviewImage(previewSize);
            // myLot is read again after the load yields, because the shown object can change while
            // the image loads.
            if (myLot == null)
                yield break;
            if (myLot.GetPreviewImage(previewSize) != null)
            {
                SetPreview(myLot.GetPreviewImage(previewSize) as Texture2D);
            }
            else
            {
                SetPreview(null);
            }
        }
        else if (myObj is GroupControl)
        {
            groupPreview.SetVisible(true);
            preview.SetVisible(false);
            CreateGroupPreview((myObj as GroupControl).Furnitures);
        }
        else
        {
            SetPreview(null);
        }
    }
    
    /// <summary>
    /// Thumbnails from the last group build, kept so the next build can detach them.
    /// </summary>
    List<VisualElement> gPrevs = new List<VisualElement>();

    /// <summary>
    /// Shows up to four thumbnails. A group that has its own lot counts as one object; a group
    /// without a lot is replaced by its furniture, one level deep. Objects with no lot are skipped.
    /// </summary>
    void CreateGroupPreview(List<POPObject> _pOPObjects)
    {
        for (int i = 0; i < gPrevs.Count; i++)
        {
            gPrevs[i].RemoveFromHierarchy();
        }

        List<POPObject> fullObjs = new List<POPObject>();
        for (int i = 0; i < _pOPObjects.Count; i++)
        {
            if (_pOPObjects[i] is GroupControl)
            {
                if (_pOPObjects[i].lot != null)
                {
                    fullObjs.Add(_pOPObjects[i]);
                }
                else
                {
                    fullObjs.AddRange((_pOPObjects[i] as GroupControl).Furnitures);
                }    
            }
            else
            {
                fullObjs.Add(_pOPObjects[i]);
            }
        }
        
        gPrevs = new List<VisualElement>();
        List<string> usedIds = new List<string>();
        int count = 0;

        // First pass: one thumbnail per distinct lot id, keyed "lotId_objectId" and matched by the
        // "lotId_" prefix. For A and B on lot L1 and C on L2, this adds A and C.
        for (int i = 0; i < fullObjs.Count; i++)
        {
            POPObject pobj = fullObjs[i];
            if (pobj.lot != null)
            {
                if (count >= 4)
                    break;
                
                bool contain = false;
                for (int k = 0; k < usedIds.Count; k++)
                {
                    if (usedIds[k].StartsWith($"{pobj.lot.id}_"))
                    {
                        contain = true;
                        break;
                    }
                }
                
                if (!contain)
                {
                    usedIds.Add($"{pobj.lot.id}_{pobj.id}");
                    gPrevs.Add(CreateSmallPreview(pobj));
                    count++;
                }
            }
        }

        // Second pass fills free slots with objects whose lot is already shown. In the example it
        // adds B, and count 3 equals the object total, so the loop stops.
        for (int i = 0; i < fullObjs.Count; i++)
        {
            if (count == fullObjs.Count || count >= 4)
                break;

            POPObject pobj = fullObjs[i];
            if (pobj.lot != null)
            {
                string pobjid = $"{pobj.lot.id}_{pobj.id}";
                if (!usedIds.Contains(pobjid))
                {
                    gPrevs.Add(CreateSmallPreview(pobj));
                    count++;
                    usedIds.Add(pobjid);
                }
            }
        }
    }

    /// <summary>
    /// Adds an empty styled tile to the grid right away and sets its image when the lot preview has
    /// loaded.
    /// </summary>
    VisualElement CreateSmallPreview(POPObject o)
    {
        VisualElement res = new VisualElement();
        res.AddToClassList("smallPrevStyle");
        groupPreview.Add(res);
        CommonHelper.RunCoroutine(o.lot.LoadPreviewImage(smallPrevSize),()=>{
            if (res != null)
            {
                res.style.backgroundImage = o.lot.GetPreviewImage(smallPrevSize) as Texture2D;
            }
        });
        return res;
    }

    /// <summary>
    /// Needs both a lot and an options source. Analog filters from s_analogsfilters are sent only
    /// when not in the master project and no explicit s_analogs list exists. If the lookup returns
    /// no ids, no search terms and no catalog type, a hint is shown instead of the catalog.
    /// </summary>
    public void ShowAnalogs()
    {
        if (myLot == null || surfObject == null)
            return;

        string analogsListIds = surfObject.GetOption("s_analogs", string.Empty);
        
        List<string> analogsFilterIds = null;

        if (!UGlobalParameters.MasterInMasterProject && string.IsNullOrEmpty(analogsListIds))
        {
            analogsFilterIds = GetSelectedFilters();
        }
        
        UGlobalParameters.CurrentUser.CatalogObject.GetAnalogsSearchParamsForLot(myLot, analogsFilterIds, out int[] cIds,
            out List<string> searchParam, out CatalogType cType);
        
        if (cIds != null || searchParam != null || cType != CatalogType.None)
        {
            // The returned callback is kept so the list can be closed, and the close handler
            // clears it.
            closeReplacementsCallback = UITMain.CatalogController.ShowReplacements(ReplaceThisMan, () => { closeReplacementsCallback = null; }, null, searchParam, cIds, cType);
        }
        else
        {
            UITHintManager.ShowHintFromTranslation("no analogs");
        }
    }

    Action closeReplacementsCallback;
    /// <summary>
    /// Picking the lot that is already shown does nothing.
    /// </summary>
    void ReplaceThisMan(Lot lot)
    {
        if (myLot != null && myLot.id != lot.id)
        {
            CommonHelper.RunCoroutine(ReplaceThisManIE(lot));
        }
    }

    /// <summary>
    /// The object built by the most recent replacement.
    /// </summary>
    POPObject replacedPobj;
    /// <summary>
    /// Marks the app busy while it runs, and collects undo commands so one undo entry reverts the
    /// whole swap. Each branch builds the new object, copies transform flags and analog options,
    /// waits frames, selects the new object and destroys the old one last. An unsupported type
    /// shows a hint and records no undo entry.
    /// </summary>
    IEnumerator ReplaceThisManIE(Lot lot)
    {
        UGlobalParameters.Busy = true;
        List<ICommand> urs = new List<ICommand>();
        
        if (lot.type == CatalogType.Furniture || lot.type == CatalogType.Light || lot.type == CatalogType.PlanElements)
        {
            FurnitureControl fcOld = myObj as FurnitureControl;
            Debug.Log("Replace furniture on "+lot.id);
            FurnitureControl fcNew = ProjectsManager.CurrentFlat.currentFloor.AddFurniture(lot, true, true);
            FurnitureControl oldFC = fcOld;
            replacedPobj = fcNew;

            GameObject newFur = fcNew.gameObject;
            newFur.transform.rotation = fcOld.transform.rotation;
            // Moves the new object along the old forward axis by half the depth difference, so
            // with depths 0.6 and 0.8 it shifts 0.1 forward.
            newFur.transform.localPosition = fcOld.transform.localPosition + fcOld.transform.forward * (fcNew.lot.size.z - oldFC.lot.size.z) / 2;
            fcNew.isTransformable = fcOld.isTransformable;
            fcNew.isCustomable = fcOld.isCustomable;
            fcNew.eulerOf3DObject = fcOld.eulerOf3DObject;
            fcNew.SetOption("s_analogs", fcOld.GetOption("s_analogs", string.Empty));
            fcNew.SetOption("s_analogsfilters", fcOld.GetOption("s_analogsfilters", string.Empty));
            fcNew.SetOption("b_DisableTransformation", fcOld.GetOption("b_DisableTransformation", false));
            fcNew.SetOption("b_DisableCustomization", fcOld.GetOption("b_DisableCustomization", false));
            bool fixScaleAnalogs = fcOld.GetOption("b_FixScaleAnalogs", false);
            fcNew.SetOption("b_FixScaleAnalogs", fixScaleAnalogs);
            // The old scale is carried over only when b_FixScaleAnalogs is set.
            if (fixScaleAnalogs)
            {
                fcNew.gameObject.transform.localScale = fcOld.transform.localScale;
            }
            
            if (fcOld.HasOption("s_DefaultLotForAnalogs"))
            {
                fcNew.SetOption("s_DefaultLotForAnalogs", fcOld.GetOption("s_DefaultLotForAnalogs", string.Empty));
            }

            GroupControl gr = fcOld.myGroup;

            if (fcOld.inGroup && gr != null)
            {
                // Group state is captured before the membership swap so that GetUR below can
                // record the change.
                gr.InitURState();
                gr.AddFurniture(fcNew);
                gr.RemoveFurniture(fcOld);
            }

            // Two frames pass before the undo commands are built.
            yield return null;
            yield return null;
            // Order of the undo commands: add new, unselect old, select new, group change, remove
            // old.
            urs.Add(new URAddPOPObj(fcNew, true));
            urs.Add(new URUnSelectObject(fcOld));
            urs.Add(new URSelectObject(fcNew));
            
            if (gr != null)
            {
                urs.AddIfNotNull(gr.GetUR());
            }
            urs.Add(new URRemovePOPObj(fcOld));
            
            CommonHelper.RunCoroutine(fcNew.SetupSets(fcNew.lot));
            
            if (URGui.in3D)
            {
                // In 3D the new object is selected only after its materials are set up, because
                // selection uses instanceGO.
                while (!fcNew.MaterialsSetuped)
                {
                    yield return null;
                }
                MultiselectManager.SelectObject(fcNew.instanceGO, false, false);
            }
            else
            {
                MultiselectManager.CheckAddSelect(fcNew, false, false, false);
            }
            fcOld.DestroyThis();
        }
        else if (lot.type == CatalogType.Doors)
        {
            Debug.Log("Replace door on "+lot.id);
            UFDoor uFDoor = myObj as UFDoor;
            UFDoor oldDoor = uFDoor;
            // The new door keeps the old size, height above floor, place on the wall and open
            // type.
            float w = uFDoor.width, h = uFDoor.height, of = uFDoor.over_floor;
            float d = uFDoor.startPointDist;
            int ot = uFDoor.openType;
            
            var wall1 = uFDoor.myWall;
            var newDoor = HoleManager.CreateDoor(wall1, w, h, d, ot, lot.id, of);
            replacedPobj = newDoor;
            newDoor.isTransformable = oldDoor.isTransformable;
            newDoor.isCustomable = oldDoor.isCustomable;
            newDoor.UpdateState();
            newDoor.SetOption("s_analogs", oldDoor.GetOption("s_analogs", string.Empty));
            newDoor.SetOption("s_analogsfilters", oldDoor.GetOption("s_analogsfilters", string.Empty));
            newDoor.SetOption("b_DisableTransformation", oldDoor.GetOption("b_DisableTransformation", false));
            newDoor.SetOption("b_DisableCustomization", oldDoor.GetOption("b_DisableCustomization", false));
            
            if (oldDoor.HasOption("s_DefaultLotForAnalogs"))
            {
                newDoor.SetOption("s_DefaultLotForAnalogs", oldDoor.GetOption("s_DefaultLotForAnalogs", string.Empty));
            }
            
            newDoor.doState = oldDoor.doState;
            yield return null;
            yield return null;
            
            CommonHelper.RunCoroutine(newDoor.SetupSets(newDoor.lot));
            
            yield return Build3DAndSelect(newDoor, oldDoor);
            // The plinth counts as affected when either room polygon differs beyond 0.001.
            bool plintAffect = !Extensions.EqualsAp(newDoor.polyForRoom1, oldDoor.polyForRoom1, 0.001f) ||
                               !Extensions.EqualsAp(newDoor.polyForRoom2, oldDoor.polyForRoom2, 0.001f);
            urs.Add(new ReplaceHole(oldDoor, newDoor, true, plintAffect));

            // The old door leaves the wall before it is destroyed, after the undo command has been
            // created.
            wall1.RemoveDoor(oldDoor);
            oldDoor.DestroyThis();
            
            if (URGui.in3D)
            {
                yield return newDoor.CheckUpdatePlinth(plintAffect);
            }
        }
        else if (lot.type == CatalogType.Windows)
        {
            Debug.Log("Replace window on "+lot.id);
            UFWindow uFWindow = myObj as UFWindow;
            UFWindow oldWin = uFWindow;
            float w = uFWindow.width, h = uFWindow.height, of = uFWindow.over_floor;
            float d = uFWindow.startPointDist;
            
            var wall = uFWindow.myWall;
            // CreateWindow takes the height above floor before the distance on the wall, unlike
            // CreateDoor.
            var newWin = HoleManager.CreateWindow(wall, w, h, of, d, lot.id);
            replacedPobj = newWin;
            newWin.isTransformable = oldWin.isTransformable;
            newWin.isCustomable = oldWin.isCustomable;
            newWin.SetOption("s_analogs", oldWin.GetOption("s_analogs", string.Empty));
            newWin.SetOption("s_analogsfilters", oldWin.GetOption("s_analogsfilters", string.Empty));
            newWin.SetOption("b_DisableTransformation", oldWin.GetOption("b_DisableTransformation", false));
            newWin.SetOption("b_DisableCustomization", oldWin.GetOption("b_DisableCustomization", false));
            
            if (oldWin.HasOption("s_DefaultLotForAnalogs"))
            {
                newWin.SetOption("s_DefaultLotForAnalogs", oldWin.GetOption("s_DefaultLotForAnalogs", string.Empty));
            }
            
            newWin.doState = oldWin.doState;
            yield return null;
            yield return null;

            CommonHelper.RunCoroutine(newWin.SetupSets(newWin.lot));
            yield return Build3DAndSelect(newWin, oldWin);
            bool plintAffect = !Extensions.EqualsAp(newWin.polyForRoom1, oldWin.polyForRoom1, 0.001f) ||
                               !Extensions.EqualsAp(newWin.polyForRoom2, oldWin.polyForRoom2, 0.001f);
            urs.Add(new ReplaceHole(oldWin, newWin, true, plintAffect));

            wall.RemoveWindow(oldWin);
            oldWin.DestroyThis();
            
            if (URGui.in3D)
            {
                yield return newWin.CheckUpdatePlinth(plintAffect);
            }
        }
        else if (lot.type == CatalogType.LightSource)
        {
            // Creates the new light, then copies the old light's serialized state into it with a
            // new lot and position.
            LightSourceControl oldLightControl = myObj as LightSourceControl;
            Debug.Log("Replace light source on "+lot.id);
            LightSourceControl currentLight = ProjectsManager.CurrentFlat.currentFloor.AddLightSource(lot);
            currentLight.InitParamsFromLot();
            replacedPobj = currentLight;

            LightSourceControl poOld = oldLightControl;
            // Created before the old light's size and type are overwritten below.
            ICommand remOld = new URRemovePOPObj(poOld);
            
            // Writing the new light's size and type into the old one makes the serialized copy
            // carry the new values.
            poOld.LightSize = currentLight.LightSize;
            poOld.LightSettingsData.Type = currentLight.LightSettingsData.Type;
            FSLightSource fsls = poOld.SerializeToFS();
            // Id 0 keeps the copy from reusing the old light's id.
            fsls.id = 0;
            fsls.lotId = lot.id;
            // Offsets along the up axis by the difference of the lot heights, treating a height as
            // 0 when DummyShiftToDown is set. Old 0.3 and new 0.5 move the light down 0.2.
            fsls.position = poOld.transform.localPosition +
                            poOld.transform.up * ((poOld.DummyShiftToDown ? 0 : poOld.lot.size.y) -
                                                  (currentLight.DummyShiftToDown
                                                      ? 0
                                                      : currentLight.lot.size.y));
                
            bool end = false;
            currentLight.UpdateFromFS(fsls, () => { end = true; });
            // Waits for UpdateFromFS to report completion through its callback.
            while (!end)
            {
                yield return null;
            }

            GroupControl gr = poOld.myGroup;
            if (poOld.inGroup && gr != null)
            {
                gr.InitURState();
                gr.AddFurniture(currentLight);
                gr.RemoveFurniture(poOld);
            }

            yield return null;
            yield return null;

            urs.Add(new URAddPOPObj(currentLight, true));
            urs.Add(new URUnSelectObject(poOld));
            urs.Add(new URSelectObject(currentLight));

            if (gr != null)
            {
                urs.AddIfNotNull(gr.GetUR());
            }
            urs.Add(remOld);
            // The old light is removed from the selection list before the new one is selected.
            MultiselectManager.RemoveFromSelecteObjectsList(poOld, true);
            if (URGui.in3D)
            {
                while (!currentLight.MaterialsSetuped)
                {
                    yield return null;
                }
                MultiselectManager.SelectObject(currentLight.instanceGO, false, false);
            }
            else
            {
                MultiselectManager.CheckAddSelect(currentLight, false, false, false);
            }
            poOld.DestroyThis();
        }
        else
        {
            UITHintManager.ShowHintFromTranslation("not_supported");
        }

        // The undo entry is added only after Busy is cleared, and only when a branch added
        // commands.
        UGlobalParameters.Busy = false;
        if (urs.Count > 0)
            UndoRedo.InsertIntoUndoRedo(new URList(urs));
    }

    /// <summary>
    /// In 3D the hole's geometry is built into the wall before the hole's scene object is selected;
    /// in 2D the hole itself is added to the selection.
    /// </summary>
    IEnumerator Build3DAndSelect(UFHole hole, UFHole oldHole)
    {       
        if (URGui.in3D)
        {
            yield return UFWallsSolid.BuildUHole(hole, false);
            MultiselectManager.SelectObject(hole.instanceGO, false, false);
        }
        else
        {
            MultiselectManager.CheckAddSelect(hole, false, false, false);
        }
    }

    /// <summary>
    /// Splits s_analogsfilters on commas without trimming, so "a,b" gives ["a","b"] and an empty
    /// option gives an empty list.
    /// </summary>
    List<string> GetSelectedFilters()
    {
        List<string> selFilters = new List<string>();
        string analogsIds = surfObject.GetOption("s_analogsfilters", string.Empty);
        if(!String.IsNullOrEmpty(analogsIds))
            selFilters.AddRange(analogsIds.Split(','));
        return selFilters;
    }
    
    /// <summary>
    /// Same splitting as GetSelectedFilters, applied to the s_analogs option.
    /// </summary>
    List<string> GetSelectedLots()
    {
        List<string> selFilters = new List<string>();
        string analogsIds = surfObject.GetOption("s_analogs", string.Empty);
        if(!String.IsNullOrEmpty(analogsIds))
            selFilters.AddRange(analogsIds.Split(','));
        return selFilters;
    }
}
