/*
 * Keeps the user's custom favourites, each a catalog lot id with a name, surface colors and a
 * size, as one protobuf message encoded in Base64 in a single profile setting. GetCustomFavs
 * decodes that setting and asks the catalog for the lots by id, then pairs each favourite with its
 * lot. CreateObjects clones a template UI row for every paired favourite and records in objs which
 * row belongs to which favourite. Adding, removing and saving all write the whole list back
 * through UpdateCustomFavs, which also rebuilds the rows. Dragging a row places furniture in the
 * scene, and the SetDraggedlot overloads copy the colors of the pending favourite, plus the size
 * for doors and windows, onto a placed object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using ProtoBuf;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runtime form of one favourite. The PCustomFavElement constructor and GetPEl convert it to and
/// from the serialized message.
/// </summary>
[Serializable]
public class CustomFavElement {
    public string lotId = string.Empty;
    public string name = string.Empty;
    public FSSurface[] colors = new FSSurface[0];
    /// <summary>
    /// For furniture this is the local scale. For doors and windows x is realWidth, y is height and
    /// z is over_floor, as AddCustomFav fills it.
    /// </summary>
    public Vector3 size;

    public CustomFavElement() { }

    /// <summary>
    /// Leaves size at zero; AddCustomFav sets it afterwards according to the lot type.
    /// </summary>
    public CustomFavElement(Lot _l, string _name) {
      colors = new FSSurface[0];
      name = _name;
      lotId = _l.id;
    }

    public CustomFavElement(MainScene.PCustomFavElement _p) {
      lotId = _p.lotid;
      name = _p.name;
      size = FUtilities.CreateV3(_p.size);
      List<FSSurface> newColorsList = new List<FSSurface>();
      for (int i = 0; i < _p.colors.Count; ++i) {
        newColorsList.Add(new FSSurface(_p.colors[i]));
      }
      colors = newColorsList.ToArray();
    }

    /// <summary>
    /// Does the reverse of the PCustomFavElement constructor, converting each color with
    /// GetPSurface.
    /// </summary>
    public MainScene.PCustomFavElement GetPEl() {
      MainScene.PCustomFavElement p = new MainScene.PCustomFavElement();
      p.name = name;
      p.lotid = lotId;
      p.size = FUtilities.CreatePVector3(size);
      for (int i = 0; i < colors.Length; ++i) {
        p.colors.Add(colors[i].GetPSurface());
      }
      return p;
    }
}

public class CustomFavManager : MonoBehaviour
{
    public List < CustomFavElement> cFavs = new List <CustomFavElement>();
    /// <summary>
    /// Keyed by object reference, because CustomFavElement does not override equality. A favourite
    /// whose lot the catalog did not return has no entry here and gets no row.
    /// </summary>
    Dictionary<CustomFavElement, Lot> lots = new Dictionary<CustomFavElement, Lot>();

  static public SurfacedObject lastAddedObject;

  public GameObject element;

  private string settingName = "custom_favourite_lots";


  public void GetCustomFavs() {
    GetCustomFavs(true);
  }

  /// <summary>
  /// Both lists are replaced before reading, so an empty or undecodable setting leaves them empty.
  /// Passing false for _update refreshes the data without rebuilding the rows.
  /// </summary>
  public void GetCustomFavs(bool _update) {
    lots = new Dictionary<CustomFavElement, Lot>();
    cFavs = new List<CustomFavElement>();
    string setting = ProfileManager.GetSetting(settingName, "");
    if (string.IsNullOrEmpty(setting)) return;

    Debug.LogWarning("Cutom favs response: " + setting);

    MainScene.PCustomFavs pCustomFavs;
    // Any decode failure is logged, and the method returns with the lists left empty.
    try {
      Stream res = new MemoryStream(Convert.FromBase64String(setting));
      pCustomFavs = Serializer.Deserialize<MainScene.PCustomFavs>(res);
      res.Close();
    }
    catch (Exception e) {
      Debug.LogWarning(e);
      return;
    }
    if (pCustomFavs == null || pCustomFavs.favs == null)
      return;
    for (int i = 0; i < pCustomFavs.favs.Count; ++i) {
        cFavs.Add(new CustomFavElement(pCustomFavs.favs[i]));
    }

    if (cFavs != null) {
      List<string> lotIds = new List<string>();

      for (int i = 0; i < cFavs.Count; i++) {
        lotIds.Add(cFavs[i].lotId);
      }

      // Global UI stays disabled until the catalog callback below turns it back on.
      GLobalUI.enableGlobalUI = false;
      StartCoroutine(CatalogObjectStatic.GetLotsByIds(lotIds, (SearchLotsResult sres) => {
        // Every returned lot is compared with every favourite. Two favourites with the same lot id
        // both get that lot, and the ContainsKey check stops a favourite already paired, such as
        // one added by AddCustomFav, from being added twice.
        for (int x = 0; x < sres.lots.Count; x++) {
          for (int j = 0; j < cFavs.Count; j++) {
            Lot l = sres.lots[x];
            if (l != null) {
              if (l.id == cFavs[j].lotId && !lots.ContainsKey(cFavs[j]))
                lots.Add(cFavs[j], l);
            }
            else
              Debug.LogWarning($"No lot {cFavs[j].lotId}");
          }
        }
        if (_update)
          CreateObjects();
        GLobalUI.enableGlobalUI = true;
      }, null, true, null));
    }
  }


  /// <summary>
  /// Destroys the previous rows first, then clones element under the same parent once for each
  /// entry in lots. Rows are filled through SendMessage, so a template that has no receiver for a
  /// name simply skips that value.
  /// </summary>
  void CreateObjects() {
    foreach (GameObject g in objs.Keys) {
      Destroy(g);
    }
    objs = new Dictionary<GameObject, CustomFavElement>();
    foreach (CustomFavElement cfel in lots.Keys) {
      GameObject newElement = Instantiate(element);
      newElement.SetActive(true);
      newElement.transform.SetParent(element.transform.parent, false);

      Lot l = lots[cfel];
      // l and newElement are locals of this iteration, so each finished preview load updates its
      // own row.
      CommonHelper.RunCoroutine(lots[cfel].LoadPreviewImage(POPGui.handler.lotBigSize), () => {
        if (l.GetPreviewImage(POPGui.handler.lotBigSize) != null)
          newElement.SendMessage("SetTextureWithName", new KeyValuePair<string, Texture>("Preview", l.GetPreviewImage(POPGui.handler.lotBigSize)), SendMessageOptions.DontRequireReceiver);
      });

      // The caption shows the lot caption followed by the number of stored colors.
      newElement.SendMessage("SetTextWithName", new KeyValuePair<string, string>("Caption", lots[cfel].caption + "; cols: " + cfel.colors.Length), SendMessageOptions.DontRequireReceiver);
      newElement.SendMessage("SetInputTextWithName", new KeyValuePair<string, string>("InputField", cfel.name), SendMessageOptions.DontRequireReceiver);

      objs.Add(newElement, cfel);
    }
  }

  public void CloseThis() {
    foreach (GameObject g in objs.Keys) {
      Destroy(g);
    }
    objs = new Dictionary<GameObject, CustomFavElement>();
    gameObject.SetActive(false);
  }
  /// <summary>
  /// Writes all of cFavs, favourites without a lot included, back to the profile, then rebuilds the
  /// rows from lots.
  /// </summary>
  public void UpdateCustomFavs() {
    MainScene.PCustomFavs pCustomFavs = new MainScene.PCustomFavs();
    pCustomFavs.favs = new List<MainScene.PCustomFavElement>();
    for (int i = 0; i < cFavs.Count; ++i) {
      pCustomFavs.favs.Add(cFavs[i].GetPEl());
    }
    MemoryStream file = new MemoryStream();
    Serializer.Serialize(file, pCustomFavs);
    byte[] data = new byte[file.Length];
    data = file.ToArray();
    ProfileManager.SetSetting(settingName, Convert.ToBase64String(data));

    CreateObjects();
  }

  /// <summary>
  /// Reloads the saved list without rows before appending, so the new favourite joins the stored
  /// state. It is paired with _l at once, because the reply to the reload arrives later.
  /// </summary>
  public void AddCustomFav(Lot _l, string _name, GameObject _ref) {
    if (_l == null || _ref == null)
      return;
    if (cFavs == null)
      cFavs = new List<CustomFavElement>();

    var catalogedObject = _ref.GetComponent<SurfacedObject>();
    if (catalogedObject == null) {
      UITHintManager.ShowHint("Failed saving new custom favourite element.");
      return;
    }
    GetCustomFavs(false);
    CustomFavElement newEl = new CustomFavElement(_l, _name);
    if (catalogedObject.GetColors() != null)
      newEl.colors = catalogedObject.GetColors().ToArray();

    // Other lot types keep a zero size.
    if (_l.type == CatalogType.Furniture) {
      newEl.size = _ref.transform.localScale;
    }
    else if (_l.type == CatalogType.Doors) {
      UFDoor d = _ref.GetComponent<UFDoor>();
      if (d != null)
        newEl.size = new Vector3(d.realWidth, d.height, d.over_floor);
    }
    else if(_l.type == CatalogType.Windows) {
      UFWindow d = _ref.GetComponent<UFWindow>();
      if (d != null)
        newEl.size = new Vector3(d.realWidth, d.height, d.over_floor);
    }

    cFavs.Add(newEl);
    UGlobalParameters.handler.temp = cFavs;
    lots.Add(newEl, _l);

    UpdateCustomFavs();
    UITHintManager.ShowHint("New custom favourite element saved.");
  }

  /// <summary>
  /// The input field is a child of the row, so its parent is the key in objs. Only the in-memory
  /// name changes; SaveFavs persists it.
  /// </summary>
  public void RenameCustomFav(InputField _i) {
    if (objs.ContainsKey(_i.transform.parent.gameObject))
      objs[_i.transform.parent.gameObject].name = _i.text;
  }

  public void RemoveCustomFav(GameObject _g) {
    if (objs.ContainsKey(_g))
      RemoveCustomFav(objs[_g]);
  }
  public void RemoveCustomFav(CustomFavElement _element) {
    if (_element == null)
      return;
    for (int i = 0; i < cFavs.Count; i++) {
      // Matches by reference, so only the exact element from cFavs is removed.
      if (cFavs[i] == _element) {
        RemoveCustomFav(i);
        return;
      }
    }
  }
  public void RemoveCustomFav(int _index) {
    // An index at or beyond Count does nothing.
    if (cFavs.Count > _index) {
      if(lots.ContainsKey(cFavs[_index]))
        lots.Remove(cFavs[_index]);
      cFavs.RemoveAt(_index);
      UpdateCustomFavs();
    }
  }

  public void SaveFavs() {
    UpdateCustomFavs();
  }

  /// <summary>
  /// Maps each UI row to its favourite, so rename, remove and drag callbacks can find the element
  /// behind the row.
  /// </summary>
  Dictionary<GameObject, CustomFavElement> objs = new Dictionary<GameObject, CustomFavElement>();
  
  public void StartDrag(GameObject _g) {
    if (objs.ContainsKey(_g)) {
      var el = objs[_g];
      StartCoroutine(DragLot(lots[el], el));
    }
  }

  public void CreateBaloon() {
    gameObject.SetActive(true);
    GetCustomFavs();
  }

  /// <summary>
  /// Static, so SetDraggedlot on any instance can read the favourite being placed. Each overload
  /// clears it once applied.
  /// </summary>
  static private CustomFavElement lastDraggedLot;
  /// <summary>
  /// The first loop waits until the pointer leaves its press position; a release before any
  /// movement ends without placing anything. The second loop runs until release and places the item
  /// once, on the first frame the pointer is off the interface.
  /// </summary>
  public IEnumerator DragLot(Lot lot, CustomFavElement _el) {
    Vector3 mousePos = InputVCR.handler.mousePosition;
    // Skips the press frame so that frame's input is not read again.
    yield return null;
    while (true) {
      if (mousePos != InputVCR.handler.mousePosition) break;
      if (InputVCR.handler.GetMouseButtonUp(0)) {
        yield break;
      }
      yield return null;
    }
    lastDraggedLot = _el;
    DoomPointsManager.OnStartDragLot(lot);
    if (!String.IsNullOrEmpty(lot.props))
      HighlightManager.isActivated = true;

    bool waitMouse = true;
    bool invoked = false;
    while (waitMouse) {
      if (InputVCR.handler.GetMouseButtonUp(0)) {
        DoomPointsManager.StopDragLot();
        waitMouse = false;
        // Reached when the pointer is back at exactly the press position on release.
        if (InputVCR.handler.mousePosition == mousePos) UITHintManager.ShowHintFromTranslation("184_lot_drag_hint");
      }
      if (!invoked && !FUtilities.IsPointOnInterface()) {
        MouseModeManager.SetupMode(MouseMode.SelectAndMove);
      
        // Only furniture is placed here. For other types the else-if condition always holds at
        // this point, so only the mouse mode is set.
        if (lot.type == CatalogType.Furniture) {
          FurnitureControl furni = ProjectsManager.CurrentFlat.currentFloor.AddFurniture(lot, true, true, false);
          furni.transform.localScale = _el.size;
          // In 3D the item faces the camera position projected onto the floor, and its Euler
          // angles are then passed through ClampVector with 90.
          if (URGui.in3D) {
            Vector3 target = CCamera.main.transform.position;
            target.y = 0;
            furni.transform.LookAt(target);
            furni.transform.eulerAngles = FUtilities.ClampVector(furni.transform.eulerAngles, 90);
          }
          furni.gameObject.SendMessage("StartDragFromCatalog");
          UndoRedo.InsertIntoUndoRedo(new URAddPOPObj(furni, true));
          StartCoroutine(furni.SetupSets(lot));
          Debug.LogWarning("Start setting colors from favs");
          SetDraggedlot(lot, (SurfacedObject)furni);
        }
        else if (!invoked && !FUtilities.IsPointOnInterface()) {
          MouseModeManager.SetupMode(MouseMode.SelectAndMove);
        }
        invoked = true;
      }
      yield return null;
    }

    HighlightManager.isActivated = false;
  }

  public void SetDraggedlot(Lot _l, SurfacedObject _obj) {
    // Returns when no favourite is pending or the pending one has no paired lot.
    if (lastDraggedLot == null || !lots.ContainsKey(lastDraggedLot)) return;
    if (lastDraggedLot.colors != null) {
      CommonHelper.RunCoroutine(_obj.SetupColors(lastDraggedLot.colors.ToList(), true), () => { });
      lastDraggedLot = null;
    }
  }
  public void SetDraggedlot(Lot _l, UFDoor _obj) {
    if (lastDraggedLot == null || !lots.ContainsKey(lastDraggedLot)) return;
    if (lastDraggedLot.colors != null) {
      CommonHelper.RunCoroutine(_obj.SetupColors(lastDraggedLot.colors.ToList(), true), () => { });
    }
    Debug.LogWarning("Setting door size");
    // Reverses the packing done in AddCustomFav, then CalculateVerts rebuilds the door from the
    // new dimensions.
    _obj.realWidth = lastDraggedLot.size.x;
    _obj.height = lastDraggedLot.size.y;
    _obj.over_floor = lastDraggedLot.size.z;
    _obj.CalculateVerts();
    _obj.SendMessage("CreateEditBaloon", SendMessageOptions.DontRequireReceiver);
    lastDraggedLot = null;
  }
  public void SetDraggedlot(Lot _l, UFWindow _obj) {
    if (lastDraggedLot == null || !lots.ContainsKey(lastDraggedLot)) return;
    if (lastDraggedLot.colors != null) {
      CommonHelper.RunCoroutine(_obj.SetupColors(lastDraggedLot.colors.ToList(), true), () => { });
    }
    Debug.LogWarning("Setting window size");
    // Same unpacking as for doors: x, y and z go back to realWidth, height and over_floor.
    _obj.realWidth = lastDraggedLot.size.x;
    _obj.height = lastDraggedLot.size.y;
    _obj.over_floor = lastDraggedLot.size.z;
    _obj.CalculateVerts();
    _obj.SendMessage("CreateEditBaloon", SendMessageOptions.DontRequireReceiver);
    lastDraggedLot = null;
  }
}
