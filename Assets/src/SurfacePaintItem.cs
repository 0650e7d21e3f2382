/*
 * Shows one surface row in a paint-set list and keeps its settings in a Hashtable. Init finds the
 * scene object and its 3D instance from a colon-separated id, builds the caption, creates one lot
 * InputField per stored lot id and sets the toggles; GetData writes the current state back into
 * the same table. Every way of filling a lot field (catalog click, 3D picker, typed id, apply to
 * all) ends in SetupLotItem, which sets text and color at once and loads the preview image later.
 * cgParent is made non-interactive while a lot is being chosen and turned back on by
 * OnCloseCatalog or when the picker finishes.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

 
public class SurfacePaintItem : MonoBehaviour
{
    public CanvasGroup cgParent;
    public GameObject goLotItem;
    public Toggle tgFixMapping;
    public Toggle tgToEstimate;
    public Toggle tgToShowList;
    public Text caption;
    /// <summary>
    /// The table handed to Init; GetData changes and returns this same instance, so the caller sees
    /// the changes in place.
    /// </summary>
    private Hashtable data;
    /// <summary>
    /// Order matches the "lots" array in data, and the index into this list is what DeleteLot,
    /// ApplyLot, SetupLotItem(int) and OnApplyTo use.
    /// </summary>
    private List<InputField> ifsLots;
    public string surfpoobjId;
    public PaintSetsUI paintSetsUI;
    /// <summary>
    /// Set by OnSelect, OnSelectFromPicker or OnApply; OnLotClick and the null-lot branch of
    /// SetupLotItem read it, so one of those must run first.
    /// </summary>
    private InputField selectedLotItem;
    private string SetupedLot { get; set; } = "";
    /// <summary>
    /// Stays -1 when the object has no room.
    /// </summary>
    public int RoomId { get; private set; }

    private POPObject Pobj { get; set; }
    private GameObject Instance3D { get; set; }
    /// <summary>
    /// True only for a "-root-" id whose object has a lot; OnApplyTo copies lots only between items
    /// with the same value.
    /// </summary>
    private bool IsRootObject { get; set; }

    public int lotsCount
    {
        get
        {
            if(ifsLots == null)
                return 0;
            return ifsLots.Count;
        }
    }

    public void Init(string _surfpoobjId, Hashtable _data)
    {
        data = _data;
        surfpoobjId = _surfpoobjId;
        Pobj = UGlobalParameters.GetPopObjectById(surfpoobjId);
        caption.text = surfpoobjId;
        if (Pobj != null)
        {
            // For an id such as "a:b", ids is {"a","b"} and idPart is "a"; an id with two or more
            // colons skips the 3D lookup and the caption stays the raw id.
            var ids = surfpoobjId.Split(':');

            var idPart = ids[0];
            string customName = string.Empty;

            if (Pobj as SurfacedObject != null)
            {
                customName = (Pobj as SurfacedObject).GetOption("s_customName", string.Empty).ToString();
            }
            // Objects with no room get the caption prefix "Out floor" and RoomId -1.
            var roomname = Pobj.myRoom != null ? LanguageManager.GetTranslateWord(Pobj.myRoom.translateKeySType) : "Out floor";
            RoomId = Pobj.myRoom != null ? Pobj.myRoom.id : -1;

            if (idPart.Equals("-root-") && Pobj.lot != null)
            {
                caption.text = $"{roomname} / [{Pobj.id}]{(string.IsNullOrEmpty(customName) ? Pobj.lot.caption : customName)}";
                Instance3D = Pobj.instanceGO;
                IsRootObject = true;
            }
            else if (ids.Length <= 2)
            {
                // Doors use their own instance; every other object has its instance resolved from
                // the full id.
                if (Pobj is UFDoor) 
                {
                    Instance3D = Pobj.instanceGO;
                }else
                    Instance3D = CUtility.GetInstance3d(Pobj, surfpoobjId);

                if (Instance3D != null)
                {
                    var matSetter = Instance3D.GetComponent<MaterialSetter>();
                    // When the instance has no MaterialSetter, the one on the object its
                    // ShowHintClickMe points to is used.
                    if (matSetter == null)
                    {
                        var shcmgo = Instance3D.GetComponent<ShowHintClickMe>();
                        if(shcmgo != null && shcmgo.forGO != null)
                        {
                            matSetter = shcmgo.forGO.GetComponent<MaterialSetter>(); 
                        }
                    } // if(matSetter == null)

                    if (matSetter != null && matSetter.confs != null)
                    {
                        for (int i = 0; i < matSetter.confs.Count; i++)
                        {
                            // The caption comes from the first config whose id equals idPart;
                            // break stops at that match.
                            if (matSetter.confs[i].id.Equals(idPart))
                            {
                                // For a walls plan, the room is taken from the wall part itself;
                                // if none is found, roomname and RoomId keep their earlier values.
                                if (Pobj is UFWallsPlan)
                                {
                                    var curRoom = (Pobj as UFWallsPlan).GetRoomForPart(Instance3D);
                                    if (curRoom != null)
                                        roomname = LanguageManager.GetTranslateWord(curRoom.translateKeySType);
                                    RoomId = curRoom != null ? curRoom.id : RoomId;
                                }

                                caption.text = $"{roomname} /{customName} {matSetter.confs[i].caption}[{Pobj.id}]";
                                break;
                            }
                        }
                    }
                } //if(Instance3D != null)
            }
        }

        // With no "lots" entry, ifsLots stays null and lotsCount is 0; an empty entry in the list
        // makes AddLot look up a default lot.
        var lots = CUtility.TryGetValue(data, "lots", null) as ArrayList;
        if(lots != null)
        {
            ifsLots = new List<InputField>();
            for(int i = 0; i < lots.Count; i++)
            {
                AddLot(lots[i].ToString());
            }
        }
        
        SetupedLot = CUtility.TryGetString(data,"setupedLot","");

        // isMaterial defaults to true. When it is false the fix-mapping toggle is hidden, and
        // GetData then saves isMaterial as false and leaves fixMapping unwritten, so the hidden
        // state survives a save and reload.
        if((bool)CUtility.TryGetValue(data, "isMaterial", true))
        {
            tgFixMapping.SetValue((bool)CUtility.TryGetValue(data, "fixMapping", false));
        }else
            tgFixMapping.gameObject.SetActive(false);

        // Missing keys default to toEstimate false and toShowList true.
        tgToEstimate.SetValue((bool)CUtility.TryGetValue(data, "toEstimate", false));
        tgToShowList.SetValue((bool)CUtility.TryGetValue(data, "toShowList", true));
    }
    
    public Hashtable GetData()
    {
        if(data == null)
        { 
            data = new Hashtable();
        }
        
        // Rebuilt from the current field texts in list order, so deleted fields drop out and empty
        // fields are saved as "".
        var lots = new ArrayList();
        if(ifsLots != null)
        {
            for(int i = 0; i < ifsLots.Count; i++)
            {
                lots.Add(ifsLots[i].text);
            }
        }
        CUtility.TrySetValue(data, "lots", lots);
        CUtility.TrySetValue(data, "isMaterial", tgFixMapping.gameObject.activeSelf);

        if(tgFixMapping.gameObject.activeSelf)
        {
            CUtility.TrySetValue(data, "fixMapping", tgFixMapping.isOn);
        }

        CUtility.TrySetValue(data, "toEstimate", tgToEstimate.isOn);
        CUtility.TrySetValue(data, "toShowList", tgToShowList.isOn);
        CUtility.TrySetValue(data, "setupedLot", SetupedLot);

        return data;
    }

    public void AddLot(string lotId)
    {
        // An empty id takes the lot already set on the instance's MaterialSetter config for
        // idPart; unlike Init, there is no ShowHintClickMe fallback here.
        if(string.IsNullOrEmpty(lotId))
        {
            var idPart = surfpoobjId.Split(':')[0];
            if (Instance3D != null)
            {
                var matSetter = Instance3D.GetComponent<MaterialSetter>();
                if (matSetter != null)
                {
                    var conf = matSetter.GetConfigById(idPart);
                    if(conf != null)
                    {
                        lotId = conf.setupedLot != null ? conf.setupedLot.id : string.Empty;
                    }
                }
            }
        }

        // The clone goes under the template's own parent and copies its active state, so it is
        // switched on explicitly.
        GameObject go = GameObject.Instantiate(goLotItem);
        // The instance id gives each clone a distinct name.
        go.name = go.GetInstanceID().ToString();
        go.transform.SetParent(goLotItem.transform.parent, false);
        go.SetActive(true);
        var ifItem = go.GetComponent<InputField>();
        if (ifItem != null)
        {
            ifItem.SetText(lotId, true);

            // A preview is shown only when the catalog knows the id; an unknown id keeps its text
            // but gets no image.
            if (!string.IsNullOrEmpty(ifItem.text))
            {
                Lot lot = CatalogObjectStatic.GetLotById(ifItem.text);
                if (lot != null)
                {
                    SetupLotItem(ifItem, lot);
                }
            }

            if (ifsLots == null)
                ifsLots = new List<InputField>();
            ifsLots.Add(ifItem);
        }
    }

    public void DeleteLot(int idx)
    {
        // Indexes outside the list are ignored; after a removal, every later lot moves down by one
        // index.
        if(ifsLots != null && idx < ifsLots.Count && idx >= 0)
        {
            GameObject.Destroy(ifsLots[idx].gameObject);
            ifsLots.RemoveAt(idx);
        }
    }
    
    private void OnDisable()
    {
        if(ifsLots == null)
            return;
        // Releases the preview image of each lot in the fields when the row is disabled.
        for(int i = 0; i < ifsLots.Count; i++)
        {
            UnloadPreview(ifsLots[i].text);
        }
    }

    public void OnSelect(InputField obj)
    {
        selectedLotItem = obj;
        cgParent.interactable = false;
    }

    /// <summary>
    /// Waits for a pick in the 3D view and copies that surface's lot into obj. Clicks over UI are
    /// ignored, and the ray skips the SnapPoint layer and reaches 1000 units. The hit must carry a
    /// ShowHintClickMe with a target and a MeshRenderer. The matching config is the one whose
    /// renderer is the hit one. The last callback turns cgParent back on once the wait ends.
    /// </summary>
    public void OnSelectFromPicker(InputField obj)
    {
        selectedLotItem = obj;
        cgParent.interactable = false;

        CommonHelper.RunCoroutine(
        Pipetka.WaitForPipetka(() =>
        {
            if (FUtilities.IsPointOnInterface())
                return;
            RaycastHit hit;
            int mask = FUtilities.RemoveLayersFromMask(URGui.mask3D, new int[] { LayerMask.NameToLayer("SnapPoint") });
            if (Physics.Raycast(FUtilities.MouseRay, out hit, 1000, mask))
            {
                Debug.LogWarning(hit.transform.name);
                var shcmgo = hit.transform.GetComponent<ShowHintClickMe>();
                var reac = hit.transform.GetComponent<MeshRenderer>();
                if (shcmgo != null && shcmgo.forGO != null && reac != null)
                {
                    var matSetter = shcmgo.forGO.GetComponent<MaterialSetter>();
                    if (matSetter != null && matSetter.confs != null)
                    {
                        for (int i = 0; i < matSetter.confs.Count; i++)
                        {
                            if (matSetter.confs[i].mr == reac)
                            {
                                // A surface with no lot but a textured material cannot be copied,
                                // so a hint is shown and nothing changes; a surface with no lot
                                // and no texture clears the field through SetupLotItem.
                                if(matSetter.confs[i].setupedLot == null && matSetter.confs[i].mr.sharedMaterial != null && matSetter.confs[i].mr.sharedMaterial.mainTexture != null)
                                {
                                    UITHintManager.ShowHintFromTranslation("action is impossible");
                                    return;
                                }
                                SetupLotItem(obj, matSetter.confs[i].setupedLot);
                            }
                        }
                    }
                }
            }
        }, null)
        , () =>
        {
            cgParent.interactable = true;
        }
        );
    }

    void OnCloseCatalog()
    {
        cgParent.interactable = true;
    }
    
    public void OnDeleteThis()
    {
        paintSetsUI.DeleteSurfaceItem(this);              
    }
    
    public void ResetTexture()
    {}

    public void OnSelectItem()
    {
        MaterialSetterGUI.ShowMaterialForGO(Instance3D);
    }
    
    public void OnLotClick(LotElement _le)
    {
        if(_le == null || _le.myLot == null)
            return;

        // The old lot's preview is released before the field switches to the new lot.
        UnloadPreview(selectedLotItem.text);
        SetupLotItem(selectedLotItem, _le.myLot);
    }
    public void OnApplyToAll(InputField ifLot)
    {
        OnApplyTo(ifLot, false);
    }

    public void OnApplyToAllInRoom(InputField ifLot)
    {
        OnApplyTo(ifLot, true);
    }

    /// <summary>
    /// Finds the index of ifLot in this row, then sets the same lot at that index in every other
    /// SurfacePaintItem under the same parent. Rows in another room are skipped when inRoom is set,
    /// and so are rows with a different IsRootObject. For example, with ifLot at index 1, a row
    /// holding only one lot is left as is, because SetupLotItem(int) ignores an index that is out
    /// of range.
    /// </summary>
    void OnApplyTo(InputField ifLot, bool inRoom = false)
    {
        if (ifsLots != null)
        {
            for (int i = 0; i < ifsLots.Count; i++)
            {
                if(ifLot == ifsLots[i])
                {
                    Debug.LogFormat("Apply to all in room bt idx: {0}, lot: {1}", i, ifLot.text);
                    var items = transform.parent.gameObject.GetComponentsInChildren<SurfacePaintItem>();
                    var lot = CatalogObjectStatic.GetLotById(ifLot.text);
                    if (lot != null)
                    {   
                        for (int j = 0; j < items.Length; j++)
                        {
                            if (items[j] == this)
                                continue;
                            if(inRoom && items[j].RoomId != RoomId )
                                continue;
                            if(items[j].IsRootObject != IsRootObject)
                                continue;
                            items[j].SetupLotItem(i, lot);
                        }
                    }
                    else
                        Debug.Log($"Lot {ifLot.text} not found!");

                    // Stops after the first matching field; a ifLot that is not in this row does
                    // nothing.
                    return;
                }
            }
        }
    }

    public void OnApply(InputField obj)
    {
        selectedLotItem = obj;
        cgParent.interactable = false;
    }

    /// <summary>
    /// Coroutine that applies the lot in field idx to the 3D instance. It stops quietly on a bad
    /// index, an unknown lot id or a missing instance. SetupedLot is recorded before the preload.
    /// The material message is sent only after lot.Preload has finished, so the receiver works with
    /// loaded data.
    /// </summary>
    public IEnumerator ApplyLot(int idx)
    {
        if (ifsLots == null || idx < 0 || idx >= ifsLots.Count)
            yield break;

        var ifLot = ifsLots[idx];
        if (ifLot == null)
            yield break;

        var lot = CatalogObjectStatic.GetLotById(ifLot.text);
        if (lot == null)
            yield break;

        var idPart = surfpoobjId.Split(':')[0];
        if (Instance3D == null)
            yield break;

        SetupedLot = lot.id;
        SetterInfo si = new SetterInfo(idPart, lot);
        yield return lot.Preload(false);
        Instance3D.SendMessage("OnlySetupMatConfigFromLot", si, SendMessageOptions.DontRequireReceiver);
    }

    public void OnMoveUp()
    {
        Move(-1);
    }

    public void OnMoveDown()
    {
        Move(1);
    }

    private void Move(int step)
    {
        // List index equals sibling index minus minSiblingIndex. With minSiblingIndex 2 and three
        // items, sibling indexes 2 to 4 are valid: moving up from 2 gives 1 and is refused, and
        // moving down from 3 gives 4, which becomes list index 2.
        var max = paintSetsUI.surfItems.Count + paintSetsUI.minSiblingIndex;
        var idx = transform.GetSiblingIndex() + step;
        if (idx >= paintSetsUI.minSiblingIndex && idx < max )
        {
            transform.SetSiblingIndex(idx);

            // The list is updated after the transform so that surfItems order keeps matching the
            // on-screen order.
            paintSetsUI.surfItems.Remove(this);
            paintSetsUI.surfItems.Insert(idx - paintSetsUI.minSiblingIndex, this);
        }
    }

    void UnloadPreview(string lotId)
    {
        if(!string.IsNullOrEmpty(lotId))
        {
            var lot = CatalogObjectStatic.GetLotById(lotId);
            if (lot != null)
            {
                lot.UnloadPreviewImage();
            }
        }
    }

    /// <summary>
    /// Looks up the typed id; the field is filled from the first result only when at least one lot
    /// comes back, otherwise the typed text stays.
    /// </summary>
    public void OnEndLotChange(InputField ifLot)
    {
        CommonHelper.RunCoroutine(
            CatalogObjectStatic.GetLotsByIds(new List<string>() { ifLot.text }, 
            (SearchLotsResult sres) =>
            {
                if(sres != null && sres.lots != null && sres.lots.Count > 0)
                    SetupLotItem(ifLot, sres.lots[0]);                
            })
        );
    }

    public void SetupLotItem(int idx, Lot lot)
    {
        if(ifsLots != null && (idx >= 0 && idx < ifsLots.Count))
        {
            var ifLot = ifsLots[idx];
            SetupLotItem(ifLot, lot);
        }
    }
    
    public void SetupLotItem(InputField item, Lot lot)
    {
        var instId = gameObject.GetInstanceID();
        
        // The RawImage on the field shows the lot preview and color.
        var img = item.GetComponent<RawImage>();

        if (lot != null)
        {
            // Text and color change at once; the texture is set when LoadPreviewImage finishes,
            // with a white texture when no preview came back.
            CommonHelper.RunCoroutine(
                lot.LoadPreviewImage(),
                () =>
                {
                    if (lot.GetPreviewImage() != null)
                    {
                        img.texture = lot.GetPreviewImage();
                    }
                    else
                    {
                        img.texture = UGlobalParameters.WhiteTexture;
                    }
                });
            img.color = lot.color;
            item.text = lot.id;
        }
        else
        {
            // A null lot clears the field, but the image reset is done on selectedLotItem, not on
            // item, so selectedLotItem must be set.
            img = selectedLotItem.GetComponent<RawImage>();
            img.texture = UGlobalParameters.WhiteTexture;
            img.color = UnityEngine.Color.white;
            item.text = string.Empty;
        }

    }
}
