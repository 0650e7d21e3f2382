/*
 * Lists the paints and paint groups of the current project's flat and keeps them in step with the
 * project data. On enable it reads the "paints" and "paintGroups" option lists and builds a
 * PaintItem or PaintGroup element for each entry; before the project serializes, or on Close, it
 * writes the serialized items back to those options. A second panel builds a checklist of surfaces
 * from the 3D selection (furniture lots, replaceable elements and material configs). The checked
 * entries then create a new paint or update the paint that asked for the list. A static handler
 * set in Awake backs IsActive and CloseStatic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PaintsListUI : MonoBehaviour {
  public enum PaintType {
    None,
    Wall,
    Floor,
    Door,
    Multi
  }

  /// <summary>
  /// True only when an instance has awoken and its own GameObject is active; it uses activeSelf, so
  /// an inactive parent is not taken into account.
  /// </summary>
  public static bool IsActive {
    get {
      return handler != null && handler.gameObject.activeSelf;
    }
  }
  public static void CloseStatic() {
    if (handler == null)
      return;
    handler.Close();
  }
  /// <summary>
  /// Saves before deactivating, because OnPreProjectSave returns early once the object is inactive.
  /// </summary>
  void Close() {
    OnPreProjectSave();
    gameObject.SetActive(false);
  }

  public GameObject paintItemGo;
  public GameObject surfacesList;
  public GameObject goSurfaceItem;
  public GameObject paintGroupGo;
  public CanvasGroup cg;

  Project currentProject;

  public List<PaintItem> paintsGos = new List<PaintItem>();
  public List<PaintGroup> paintGroups = new List<PaintGroup>();
  ArrayList arlPaints;
  ArrayList arlGroups;
  /// <summary>
  /// Lowest sibling indices among the built paint and group elements; clearing a list resets its
  /// value to 100.
  /// </summary>
  public int minSiblingIndexForPaint = 100, minSiblingIndexForGroup = 100;
  static PaintsListUI handler;

  void Awake() {
    handler = this;
  }

  /// <summary>
  /// The subscription comes before the option reads because currentProject is only assigned in the
  /// project-change callback; the serialize hook added here is removed in OnDisable.
  /// </summary>
  void OnEnable() {
    ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange, true);
    arlPaints   = currentProject.Flat.GetOptionA("paints");
    arlGroups   = currentProject.Flat.GetOptionA("paintGroups");
    BuildUI();
    currentProject.OnPreProjectSerialize += OnPreProjectSave;
  }

  void OnDisable() {
    ProjectsManager.UnSubscribeOnCurrentProjectChange(OnCurrentProjectChange);
    currentProject.OnPreProjectSerialize -= OnPreProjectSave;
    // The built elements are destroyed, so the next enable rebuilds them from the saved options.
    ClearPaints();
    ClearGroups();
  }
  void OnCurrentProjectChange(Project project) {
    currentProject = project;
  }

  /// <summary>
  /// Serializes the non-null items in list order. It is skipped while the panel is hidden, because
  /// the lists emptied by OnDisable would otherwise overwrite the saved options with empty lists.
  /// </summary>
  void OnPreProjectSave() {
    if (!enabled || !gameObject.activeSelf)
      return;
    ArrayList arl = new ArrayList();
    for (int i = 0; i < paintsGos.Count; i++) {
      if (paintsGos[i] == null)
        continue;
      arl.Add(paintsGos[i].Serialize());
    }
    currentProject.Flat.SetOption("paints", arl);
    ArrayList arlgroups = new ArrayList();
    for (int i = 0; i < paintGroups.Count; i++) {
      if (paintGroups[i] == null)
        continue;
      arlgroups.Add(paintGroups[i].Serialize());
    }
    currentProject.Flat.SetOption("paintGroups", arlgroups);
  }

  #region PainSetsUI
  public void OnSurfacesListClose() {
    cg.interactable = true;
    CloseSurfacesList();
  }

  /// <summary>
  /// Adds 3D parts under the current floor's root to the multiselection. With Alt held, only
  /// furniture that has a lot qualifies; otherwise parts of closed-ceiling rooms or on the "ceil"
  /// layer are skipped, leaving only doors, rooms, and wall plans that belong to a room. Parts with
  /// no POPObject are added without filtering.
  /// </summary>
  public void OnClickSelectAll() {
    if (!URGui.in3D)
      return;
    if (currentProject == null || currentProject.Flat.currentFloor == null || currentProject.Flat.currentFloor.root3DObject == null)
      return;
    ShowHintClickMe[] gos = currentProject.Flat.currentFloor.root3DObject.GetComponentsInChildren<ShowHintClickMe>();
    for (int i = 0; i < gos.Length; i++) {
      if (gos[i].forGO == null)
        continue;
      POPObject pop = CUtility.GetPOPObject(gos[i].forGO);
      if (pop != null) {
        if (HotKeysManager.AltDown) {
          if (!(pop is FurnitureControl)) continue;
          if (pop.lot == null) continue;
        } else {
          Room room = pop.GetRoomForPart(gos[i].forGO);
          // Because && binds tighter than ||, this reads as (room is closed-ceiling) or (part is
          // on the ceil layer).
          if (room != null && room.closeCeil || gos[i].forGO.layer == LayerMask.NameToLayer("ceil")) continue;
          if (!(pop is UFDoor || pop is Room || pop is UFWallsPlan)) continue;
          if (pop is UFWallsPlan && room == null) continue;
        }
        
      }
      MultiselectManager.AddToMultiSelect3D(gos[i].forGO, false);
    }

  }

  /// <summary>
  /// Toggles and sConfs are paired by position. AddSurfacesToPaint must run before
  /// CloseSurfacesList, because closing clears paintForUpdate, which decides between updating a
  /// paint and creating one.
  /// </summary>
  public void OnAplySelectedSurfaces() {
    int idx = 0;
    List<SelObjConfig> aplyied = new List<SelObjConfig>();
    if (sConfs != null) {
      for (int i = 0; i < sConfs.Count; i++) {
        if (surfacesItemsToggles[idx].isOn) {
          aplyied.Add(sConfs[i]);
        }
        idx++;
      }
    }
    AddSurfacesToPaint(aplyied);
    cg.interactable = true;
    CloseSurfacesList();
  }
  /// <summary>
  /// With the paint remembered, the checklist preselects the paint's existing surfaces and the
  /// result goes to UpdateSurfaces instead of to a new paint.
  /// </summary>
  public void UpdatePaintFromSelection(PaintItem paint) {
    paintForUpdate = paint;
    AddSelectedToPaint();
  }
  List<SelObjConfig> sConfs;
  PaintItem paintForUpdate;
  List<Toggle> surfacesItemsToggles;
  /// <summary>
  /// Builds the surface checklist from the 3D multiselection, where a group contributes its
  /// furniture instances, or else from the object last clicked in the material setter. If nothing
  /// is found, it shows a hint and forgets any pending paint.
  /// </summary>
  public void AddSelectedToPaint() {
    // A selection that is only non-null in Selected passes this check but adds nothing below, so
    // the empty-list check further down catches it.
    if (!MultiselectManager.HasSelected3D && MultiselectManager.Selected == null && MaterialSetterGUI.handler.clickedGO == null) {
      UITHintManager.ShowHint("Nothing to add. Select objects");
      paintForUpdate = null;
      return;
    }
    bool forceADD = HotKeysManager.AltDown;
    List<GameObject> goSelected = null;
    if (MultiselectManager.HasSelected3D) {
      List<POPObjectPart> forChnage3d = MultiselectManager.GetSelected3D;
      goSelected = new List<GameObject>();
      for (int i = 0; i < forChnage3d.Count; i++) {
        POPObject pop = forChnage3d[i].myPObject;
        if (pop == null)
          continue;
        if (pop is GroupControl) {
          GroupControl group = pop as GroupControl;
          if (group != null) {
            List<POPObject> furns = group.Furnitures;
            if (furns != null) {
              for (int j = 0; j < furns.Count; j++) {
                if (furns[j].instanceGO != null) {
                  goSelected.Add(furns[j].instanceGO);
                }
              }
            }
          }
        } else {
          goSelected.Add(forChnage3d[i].gameObject);
        }
      }
    } else {

      goSelected = new List<GameObject>();
      if (MaterialSetterGUI.handler.clickedGO != null) {
        goSelected.Add(MaterialSetterGUI.handler.clickedGO.gameObject);
      }

    }

    // Catches selections that produced no objects, such as groups with no instances.
    if (goSelected == null || goSelected.Count <= 0) {
      UITHintManager.ShowHint("Nothing to add. Select objects");
      paintForUpdate = null;
      return;
    }
    cg.interactable = false;
    surfacesList.SetActive(true);
    List<string> usedMeshs = new List<string>();
    List<MeshMatConfig> selectedConfigs = new List<MeshMatConfig>();
    List<SelObjConfig> surfaceSetsItems = new List<SelObjConfig>();
    surfacesItemsToggles = new List<Toggle>();

    // Room membership is refreshed first, so the sort and the room captions below use current
    // rooms.
    for (int i = 0; i < goSelected.Count; i++) {
      POPObject pop = CUtility.GetPOPObject(goSelected[i]);
      if (pop == null)
        continue;
      pop.UpdateMyRoom();
    }
    // Same room-id ordering as the surface rows in PaintSetsUI: unresolved pairs compare as equal
    // and a part with no room counts as room 0.
    goSelected.Sort((GameObject a,GameObject b) => {
      POPObject p1 = CUtility.GetPOPObject(a);
      POPObject p2 = CUtility.GetPOPObject(b);
      if(p1 == null || p2 == null) {
        return 0;
      }
      int roomid1 = 0;
      int roomid2 = 0;
      Room r1 = p1.GetRoomForPart(a);
      if(r1) {
        roomid1 = r1.id;
      }
      Room r2 = p2.GetRoomForPart(b);
      if (r2) {
        roomid2 = r2.id;
      }
      return roomid1.CompareTo(roomid2);
    });
    for (int i = 0; i < goSelected.Count; i++) {
      POPObject pop = CUtility.GetPOPObject(goSelected[i]);
      if (pop == null)
        continue;
      string type = string.Empty;
      string name = string.Empty;
      Room room = pop.GetRoomForPart(goSelected[i]);
      string roomCaption = room != null ? LanguageManager.GetTranslateWord(room.translateKeySType) : "Out floor";
      // Furniture with a lot gives one row keyed "popId:groupType", for example "12:<type>" for
      // object 12; the paint's surfacesSets is checked for this key to preselect the row.
      if (pop is FurnitureControl && pop.lot != null) {
        type = ((FurnitureControl)pop).lot.groupType.ToString();
        string lotId = ((FurnitureControl)pop).lot.id.ToString();
        string id = string.Format("{0}:{1}", pop.id, type);
        GameObject rowItem = GameObject.Instantiate(goSurfaceItem);
        rowItem.transform.SetParent(goSurfaceItem.transform.parent, false);
        rowItem.SetActive(true);
        rowItem.BroadcastMessage("SetText_GES", string.Format("{0} / O_[{1}] {2}", roomCaption, pop.id, ((FurnitureControl)pop).lot.caption));
        Toggle tgl = rowItem.GetComponent<Toggle>();
        tgl.SetValue(false);
        surfacesItemsToggles.Add(tgl);
        if (paintForUpdate != null) {
          tgl.SetValue(paintForUpdate.surfacesSets.ContainsKey(id));
        }
        if (forceADD)
          tgl.SetValue(true);
        surfaceSetsItems.Add(new SelObjConfig(pop, goSelected[i], type));
      }
      // Each ReplaceableElement value is decoded as JSON, and every element with both dumName and
      // type gives a row keyed "name:popId:type". A lot with no such modifiers hits continue,
      // which also skips the material configs below for that object.
      if (pop.lot != null) {
        List<string> repEls = pop.lot.Get2DModifierValues("ReplaceableElement");
        if (repEls == null)
          continue;
        for (int j = 0; j < repEls.Count; j++) {
          Hashtable replaceableElement = JSON.JsonDecodeH(repEls[j]);
          if (replaceableElement != null) {
            name = CUtility.TryGetValue(replaceableElement, "dumName", string.Empty).ToString();
            type = CUtility.TryGetValue(replaceableElement, "type", string.Empty).ToString();
            string lotId = string.Empty;
            if (replaceableElement.ContainsKey("lotId")) {
              lotId = CUtility.TryGetValue(replaceableElement, "lotId", string.Empty).ToString();
            } else {
              lotId = CUtility.TryGetValue(replaceableElement, "default", string.Empty).ToString();
            }
            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(type)) {
              string id = string.Format("{0}:{1}:{2}", name, pop.id, type);
              GameObject rowItem = GameObject.Instantiate(goSurfaceItem);
              rowItem.transform.SetParent(goSurfaceItem.transform.parent, false);
              rowItem.SetActive(true);
              rowItem.BroadcastMessage("SetText_GES", string.Format("{0} / R_[{1}] {2}", roomCaption, pop.id, name));
              Toggle tgl = rowItem.GetComponent<Toggle>();
              tgl.SetValue(false);
              surfacesItemsToggles.Add(tgl);
              if (paintForUpdate != null) {
                tgl.SetValue(paintForUpdate.surfacesSets.ContainsKey(id));
              }
              if (forceADD)
                tgl.SetValue(false);
              surfaceSetsItems.Add(new SelObjConfig(pop, goSelected[i], name, type));
            }
          }

        }
      }
      // Material configs are deduplicated by "confId:popId" across the whole selection, so two
      // selected parts of one object sharing a config give a single row; the label falls back to
      // the config id when the caption is empty.
      MaterialSetter ms = goSelected[i].GetComponent<MaterialSetter>();
      if (ms != null && ms.confs != null) {
        for (int k = 0; k < ms.confs.Count; k++) {
          string confId = string.Format("{0}:{1}", ms.confs[k].id, pop.id);
          if (!usedMeshs.Contains(confId)) {
            usedMeshs.Add(confId);
            surfaceSetsItems.Add(new SelObjConfig(pop, ms.confs[k]));
            GameObject rowItem = GameObject.Instantiate(goSurfaceItem);
            rowItem.transform.SetParent(goSurfaceItem.transform.parent, false);
            rowItem.SetActive(true);
            rowItem.BroadcastMessage("SetText_GES", string.Format("{0} / M_[{1}] {2}", roomCaption, pop.id, string.IsNullOrEmpty(ms.confs[k].caption) ? ms.confs[k].id : ms.confs[k].caption));
            Toggle tgl = rowItem.GetComponent<Toggle>();
            surfacesItemsToggles.Add(tgl);
            if (paintForUpdate != null) {
              tgl.SetValue(paintForUpdate.surfacesSets.ContainsKey(confId));
            }
            if (forceADD)
              tgl.SetValue(false);
          }
        }
      }
    }

    // Kept for OnAplySelectedSurfaces, which pairs its entries with the toggles by position.
    sConfs = surfaceSetsItems;
  }

  /// <summary>
  /// Requires the toggle list built by AddSelectedToPaint; it destroys the rows, drops the list and
  /// forgets the pending paint.
  /// </summary>
  void CloseSurfacesList() {
    surfacesList.SetActive(false);
    for (int i = 0; i < surfacesItemsToggles.Count; i++) {
      Destroy(surfacesItemsToggles[i].gameObject);
    }
    surfacesItemsToggles.Clear();
    surfacesItemsToggles = null;
    paintForUpdate = null;
  }

  /// <summary>
  /// A null list counts as empty. With a pending paint, the surfaces go to that paint; otherwise a
  /// new PaintItem element is created and added to paintsGos so that it is saved.
  /// </summary>
  public void AddSurfacesToPaint(List<SelObjConfig> objs) {
    if (objs == null)
      objs = new List<SelObjConfig>();
    if (objs.Count <= 0) {
      UITHintManager.ShowHint("Nothing to add. Select objects");
      paintForUpdate = null;
      return;
    }
    if (paintForUpdate != null) {
      paintForUpdate.UpdateSurfaces(objs);
      paintForUpdate = null;
      return;
    }
    PaintItem pItem = AddPaint();
    pItem.Init(objs);
    paintsGos.Add(pItem);
  }

  /// <summary>
  /// Remove paintItem
  /// </summary>
  public void RemovePaint(PaintItem pi) {
    // The element is destroyed even when it is not in the list.
    if(paintsGos != null && paintsGos.Contains(pi)) {
      paintsGos.Remove(pi);
    }
    Destroy(pi.gameObject);
  }
  #endregion

  public void AddNewGroup() {
    PaintGroup newPaintGroup = AddPaintGroup();
    newPaintGroup.Init("Group");
    paintGroups.Add(newPaintGroup);
  }

  /// <summary>
  /// Paints in the removed group are moved to group id 0 through OnGroupChange before the group
  /// element is destroyed.
  /// </summary>
  public void RemoveGroup(PaintGroup pg) {
    if (paintGroups != null && paintGroups.Contains(pg)) {
      paintGroups.Remove(pg);
    }
    if (paintsGos != null) {
      for(int i = 0; i < paintsGos.Count; i++) {
        if(paintsGos[i].groupId == pg.id) {
          paintsGos[i].OnGroupChange(0);
        }
      }
    }
    Destroy(pg.gameObject);
  }

  private void ClearPaints() {
    if (paintsGos == null || paintsGos.Count <= 0)
      return;
    for (int i = 0; i < paintsGos.Count; i++) {
      Destroy(paintsGos[i].gameObject);
    }
    paintsGos.Clear();
    minSiblingIndexForPaint = 100;
  }
  private void ClearGroups() {
    if (paintGroups == null || paintGroups.Count <= 0)
      return;
    for (int i = 0; i < paintGroups.Count; i++) {
      Destroy(paintGroups[i].gameObject);
    }
    paintGroups.Clear();
    minSiblingIndexForGroup = 100;
  }
  /// <summary>
  /// Rebuilds both lists from the saved options, groups first. Each entry must be a Hashtable, or
  /// the foreach cast throws.
  /// </summary>
  void BuildUI() {
    if (arlGroups != null) {
      paintGroups = new List<PaintGroup>();
      foreach (Hashtable ht in arlGroups) {
        PaintGroup pgNew = AddPaintGroup();
        pgNew.Init(ht);
        paintGroups.Add(pgNew);
        minSiblingIndexForGroup = Mathf.Min(minSiblingIndexForGroup, pgNew.transform.GetSiblingIndex());
      }
    }
    if (arlPaints != null) {
      paintsGos = new List<PaintItem>();
      foreach (Hashtable ht in arlPaints) {
        PaintItem pi = AddPaint();
        pi.Init(ht);
        paintsGos.Add(pi);
        minSiblingIndexForPaint = Mathf.Min(minSiblingIndexForPaint, pi.transform.GetSiblingIndex());
      }
    }
  }

  /// <summary>
  /// Clones the paint template under the template's parent, keeping local layout, and returns its
  /// PaintItem without adding it to any list.
  /// </summary>
  PaintItem AddPaint() {
    GameObject itemGo = GameObject.Instantiate(paintItemGo);
    itemGo.transform.SetParent(paintItemGo.transform.parent, false);
    itemGo.SetActive(true);
    return itemGo.GetComponent<PaintItem>();
  }
  PaintGroup AddPaintGroup() {
    GameObject go = FUtilities.InctanceUIElement(paintGroupGo);
    return go.GetComponent<PaintGroup>();
  }
}
