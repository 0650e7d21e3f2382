/*
 * Edits the surface sets of one PaintItem. ShowForPaint starts a coroutine that preloads every lot
 * id listed under each surface's "lots", then creates one SurfacePaintItem row per surface,
 * ordered by room id, plus a delete, apply and caption button for each set column. Columns are
 * addressed by index: the three button lists and each row's lots stay aligned, so adding or
 * deleting a set changes every row and all three lists at the same position. OnClose writes the
 * rows back into the paint's surfacesSets with an "order" key and destroys the generated objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PaintSetsUI : MonoBehaviour {
  /// <summary>
  /// Template row, cloned under its own parent once for each surface key.
  /// </summary>
  public GameObject goSurfaceLine;

  /// <summary>
  /// Templates for the per-set buttons; each clone is placed under the same parent as its template.
  /// </summary>
  public GameObject goDeleteSetButton;
  public GameObject goApplySetButton;
  public GameObject goCaptionSetButton;
  public CanvasGroup cgThis;
  /// <summary>
  /// Paint being edited; it is set by the show coroutine and cleared by OnClose, so the caption
  /// callback checks it for null.
  /// </summary>
  PaintItem currPaint;
  public void ShowForPaint(PaintItem paint) {
    CommonHelper.RunCoroutine(ShowForpaintIE(paint));
  }

  /// <summary>
  /// Lowest sibling index among the created surface rows, lowered with Mathf.Min as each row is
  /// added.
  /// </summary>
  public int minSiblingIndex = 1000;
  IEnumerator ShowForpaintIE(PaintItem paint) {
    currPaint = paint;

    // Keys are surface ids and each value should be a Hashtable holding a "lots" ArrayList; a null
    // table leaves the panel hidden.
    Hashtable ht = paint.surfacesSets;
    if (ht == null) {
      yield break;
    }
    gameObject.SetActive(true);
    // Input stays blocked while lots load and rows are built, and is re-enabled at the end of the
    // coroutine.
    cgThis.interactable = false;
    surfItems = new List<SurfacePaintItem>();
    List<string> lotIds = new List<string>();
    foreach (string surId in ht.Keys) {
      Hashtable surHt = ht[surId] as Hashtable;
      if (surHt == null)
        continue;
      ArrayList lots = CUtility.TryGetValue(surHt, "lots", null) as ArrayList;
      if (lots != null) {
        for (int i = 0; i < lots.Count; i++) {
          // Empty entries are skipped, so only real lot ids are requested.
          if (!string.IsNullOrEmpty(lots[i].ToString()))
            lotIds.Add(lots[i].ToString());
        }
      }
    }

    // Waits for the catalog lookup of all gathered ids before any row is built.
    yield return CatalogObjectStatic.GetLotsByIds(lotIds);
    int maxCount = 0;
    List<string> keys = new List<string>();
    foreach (string key in ht.Keys) {
      keys.Add(key);
    }
    // Sorts by the id of the room holding each surface's 3D part. A pair where either object can't
    // be resolved compares as equal, and a part with no room counts as room 0; for example, rooms
    // 5, none and 2 sort as none, 2, 5.
    keys.Sort((string a, string b) => {
      POPObject p1 = UGlobalParameters.GetPopObjectById(a);
      POPObject p2 = UGlobalParameters.GetPopObjectById(b);
      if (p1 == null || p2 == null) {
        return 0;
      }
      int roomid1 = 0;
      int roomid2 = 0;
      GameObject go1 = CUtility.GetInstance3d(p1, a);
      Room r1 = p1.GetRoomForPart(go1);
      if (r1) {
        roomid1 = r1.id;
      }
      GameObject go2 = CUtility.GetInstance3d(p2, b);
      Room r2 = p2.GetRoomForPart(go2);
      if (r2) {
        roomid2 = r2.id;
      }
      return roomid1.CompareTo(roomid2);
    });
    foreach (string key in keys) {
      GameObject goNew = GameObject.Instantiate(goSurfaceLine);
      goNew.transform.SetParent(goSurfaceLine.transform.parent, false);
      goNew.SetActive(true);
      SurfacePaintItem pi = goNew.GetComponent<SurfacePaintItem>();
      pi.Init(key, ht[key] as Hashtable);
      pi.paintSetsUI = this;
      surfItems.Add(pi);
      maxCount = pi.lotsCount;
      minSiblingIndex = Mathf.Min(minSiblingIndex, goNew.transform.GetSiblingIndex());
    }

    // Old buttons are removed first, then one button triple is created per set, using the lot
    // count of the last row built.
    ClearButtons();
    for (int i = 0; i < maxCount; i++) {
      AddDeleteSetButton();
      AddApplySetButton();
      AddCaptionSetInput();
    }
    cgThis.interactable = true;
  }
  /// <summary>
  /// Items not owned by this panel are ignored; a removed row is also left out of the data that
  /// OnClose writes back.
  /// </summary>
  public void DeleteSurfaceItem(SurfacePaintItem item) {
    if (surfItems == null || !surfItems.Contains(item))
      return;
    surfItems.Remove(item);
    Destroy(item.gameObject);
  }
  public List<SurfacePaintItem> surfItems;
  private List<GameObject> deletButtons;
  private List<GameObject> applyButtons;
  private List<GameObject> captionEditButtons;
  /// <summary>
  /// Destroys every generated button and empties the lists but keeps the list objects, which the
  /// Add methods reuse.
  /// </summary>
  void ClearButtons() {
    if(deletButtons != null) {
      for (int i = 0; i < deletButtons.Count; i++) {
        if (deletButtons[i] != null)
          Destroy(deletButtons[i]);
      }
      deletButtons.Clear();
    }
    if(applyButtons != null) {
      for (int i = 0; i < applyButtons.Count; i++) {
        if (applyButtons[i] != null)
          Destroy(applyButtons[i]);
      }
      applyButtons.Clear();
    }
    if (captionEditButtons != null) {
      for (int i = 0; i < captionEditButtons.Count; i++) {
        if (captionEditButtons[i] != null)
          Destroy(captionEditButtons[i]);
      }
      captionEditButtons.Clear();
    }
  }

  public void OnClose() {
    if (currPaint != null) {
      if(surfItems != null) {
        // Rebuilds surfacesSets in the rows' current list order and stores each position as
        // "order"; Hashtable.Add throws if two rows share a surfpoobjId.
        Hashtable htHands = new Hashtable();
        for (int i = 0; i < surfItems.Count; i++) {
          Hashtable sethandData = surfItems[i].GetData();
          CUtility.TrySetValue(sethandData, "order", i);
          htHands.Add(surfItems[i].surfpoobjId, sethandData);
          Destroy(surfItems[i].gameObject);
        }
        currPaint.surfacesSets = htHands;
      }
      currPaint.OnCloseEditPaint();
    }
    ClearButtons();
    currPaint = null;
    minSiblingIndex = 100;
    gameObject.SetActive(false);
  }
  /// <summary>
  /// Appends an empty lot to every row so each row gains one new column, then adds the matching
  /// button triple at the end of each list.
  /// </summary>
  public void OnAddSet() {
    if (surfItems == null)
      return;
    for (int i = 0; i < surfItems.Count; i++) {
      surfItems[i].AddLot(string.Empty);
    }
    AddDeleteSetButton();
    AddApplySetButton();
    AddCaptionSetInput();
  }

  void AddDeleteSetButton() {
    if (deletButtons == null)
      deletButtons = new List<GameObject>();
    GameObject currLI = GameObject.Instantiate(goDeleteSetButton);
    currLI.transform.SetParent(goDeleteSetButton.transform.parent, false);
    currLI.SetActive(true);
    // The lambda captures the created object rather than an index, so the handler looks up its
    // current column by list position and stays correct after earlier columns are deleted.
    currLI.GetComponent<Button>().onClick.AddListener(() => { OnDeleteSetClick(currLI); });
    deletButtons.Add(currLI);
  }

  void AddApplySetButton() {
    if(applyButtons == null) {
      applyButtons = new List<GameObject>();
    }
    GameObject currLI = GameObject.Instantiate(goApplySetButton, goApplySetButton.transform.parent);
    currLI.SetActive(true);
    currLI.GetComponent<Button>().onClick.AddListener(() => { OnApplySetClick(currLI); });
    applyButtons.Add(currLI);
  }
  void AddCaptionSetInput() {
    if (captionEditButtons == null) {
      captionEditButtons = new List<GameObject>();
    }
    GameObject currLI = GameObject.Instantiate(goCaptionSetButton);
    currLI.transform.SetParent(goCaptionSetButton.transform.parent, false);
    currLI.SetActive(true);
    currLI.GetComponent<Button>().onClick.AddListener(() => { OnCaptionChange(currLI); });
    captionEditButtons.Add(currLI);
  }
  void OnDeleteSetClick(GameObject btn) {
    if (deletButtons == null || !deletButtons.Contains(btn))
      return;
    // The position in the delete list is the set column. For example, the second delete button
    // gives idx 1, which removes lot 1 from every row, the second apply and caption buttons, and
    // caption 1 of the paint.
    int idx = deletButtons.IndexOf(btn);
    for (int i = 0; i < surfItems.Count; i++) {
      surfItems[i].DeleteLot(idx);
      
    }
    deletButtons.RemoveAt(idx);
    Destroy(btn);
    Destroy(applyButtons[idx]);
    applyButtons.RemoveAt(idx);
    Destroy(captionEditButtons[idx]);
    captionEditButtons.RemoveAt(idx);
    currPaint.RemoveCaptionByIdx(idx);
  }

  void OnCaptionChange(GameObject btn) {
    if (captionEditButtons == null || !captionEditButtons.Contains(btn))
      return;
    int idxToApply = captionEditButtons.IndexOf(btn);
    // The translation panel blocks the paint list; its callback unblocks it and stores the edited
    // data at the index taken when the button was clicked.
    Hashtable currCaption = currPaint.GetCaptionByIdx(idxToApply);
    currPaint.paintList.cg.interactable = false;
    TranslateSetupUI.Init(currCaption, (Hashtable data) => {
      if (currPaint == null)
        return;
      currPaint.paintList.cg.interactable = true;
      currPaint.SetCaptionByIdx(idxToApply, data);
    });
  }

  void OnApplySetClick(GameObject btn) {
    if (applyButtons == null || !applyButtons.Contains(btn))
      return;
    StartCoroutine(OnApplySetClickIE(btn));
  }
  /// <summary>
  /// Sets the global busy flag for the whole run and applies the chosen set to the rows in turn,
  /// waiting for each row's apply to finish before starting the next.
  /// </summary>
  IEnumerator OnApplySetClickIE(GameObject btn) {
    UGlobalParameters.Busy = true;
    int idxToApply = applyButtons.IndexOf(btn);
    for (int i = 0; i < surfItems.Count; i++) {
      yield return surfItems[i].ApplyLot(idxToApply);
    }
    UGlobalParameters.Busy = false;
  }
}
