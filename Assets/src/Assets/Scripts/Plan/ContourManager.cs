/*
 * Drives its own orthographic camera for editing the outline of one ContourControl, held in cont,
 * inside an area spanning -5 to 5 on x and z around the origin. Pointer positions are first mapped
 * into the render-texture rect by mouseRectPos, then cast as rays from this camera. A press on a
 * point starts DragPoint, and a click on the plane without movement adds a point. While a point is
 * dragged it snaps to the x or z of a nearby point, and OnPostRender draws orange guide lines to
 * the points it snapped to. Update pans, zooms and bounds the camera and places the width and
 * height rulers from cont.realSize. Each edit sits between cont.InitURState and cont.CheckAddUR.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using TMPro;

public class ContourManager : MonoBehaviour {
  /// <summary>
  /// Last instance to wake; the static mouseRectPos reads it.
  /// </summary>
  public static ContourManager handler;

  public GameObject point;
  public GameObject selected;
  public GameObject size;

  public GameObject contGUIObject;
  public RectTransform texTransf;

  public RectTransform widthRT;
  public RectTransform heightRT;
  public TextMeshProUGUI t_width;
  public TextMeshProUGUI t_height;

  public Button b_delPoint;
  public Toggle includeToPlan;

  /// <summary>
  /// Cloned from the size prefab in Awake and passed to cont.DrawSizes while a point is selected.
  /// </summary>
  TextMeshPro leftsize;
  TextMeshPro rightsize;

  [HideInInspector]
  public ContourControl cont;
  Camera thisCamera;

  public RenderTexture tex;
  private bool draggingPoint;

  /// <summary>
  /// Snap target of the current drag, which OnPostRender reads together with zhit, xhit and the zh
  /// and xh flags.
  /// </summary>
  private Vector3 tempPointPos;
  private RaycastHit zhit;
  private RaycastHit xhit;
  private bool zh;
  private bool xh;
  Vector3 beginpos;
  float scrollVal;
  private Material lineMaterial;

  public void ShowContGUI() {
    cont.boxRect = texTransf.rect;
    contGUIObject.SetActive(true);
    includeToPlan.isOn = cont.includeToPlan;
  }

  public void OnDone() {
    contGUIObject.SetActive(false);
    
    // The unselect is recorded for undo before the selection is actually cleared.
    UndoRedo.InsertIntoUndoRedo(new URUnSelectObject(cont));
    if (MultiselectManager.Selected == cont) {
      MultiselectManager.Unselect();
    }

    if (URGui.in3D) {
      MultiselectManager.DeselectAll3D();
    }
  }

  /// <summary>
  /// When cont is part of the multiselection, every selected object receives DestroyThisMan;
  /// otherwise only cont does.
  /// </summary>
  public void Destroy() {
    contGUIObject.SetActive(false);
    if (MultiselectManager.SelectedContains(cont.gameObject)) {
      MultiselectManager.SendMessageToAllSelected("DestroyThisMan");
    }
    else {
      cont.DestroyThisMan();
    }
  }

  public void SetCamOnMe(bool _v) {
    if (cont != null)
      cont.camOnMe = _v;
  }

  public void DeleteCurrentPoint() {
    if (cont != null && cont.selectedGO != null) {
      cont.InitURState();
      cont.DeleteGO(cont.selectedGO);
      cont.CheckAddUR();
    }
  }

  /// <summary>
  /// With orthographicSize 5 the clamp in Update pins the camera centre to 0, so the whole area is
  /// in view.
  /// </summary>
  public void SetToDefault() {
    thisCamera.transform.localPosition = new Vector3(0, 2, 0);
    thisCamera.orthographicSize = 5;
    if (cont != null) {
      cont.Reset();
    }
  }

  public void OnIncludeToPlan(bool _incl) {
    if (cont != null) {
      cont.InitURState();
      cont.includeToPlan = _incl;
      cont.CheckAddUR();
    }
  }

  private void Awake() {
    handler = this;
    CreateLineMaterial();
    leftsize = Instantiate(size, transform.parent).GetComponent<TextMeshPro>();
    LabelControl.SetFontSize(leftsize, 25);
    leftsize.color = new Color(0.2f, 0.2f, 0.2f);

    rightsize = Instantiate(size, transform.parent).GetComponent<TextMeshPro>();
    LabelControl.SetFontSize(rightsize, 25);
    rightsize.color = new Color(0.2f, 0.2f, 0.2f);

    thisCamera = GetComponent<Camera>();
  }

  Color col = new Color(1f, 0.5f, 0);
  /// <summary>
  /// Runs after this camera renders. It draws the contour lines with the shared GL material, then
  /// one line from each snapped point to the dragged point.
  /// </summary>
  void OnPostRender() {
    if (cont != null) {
      GL.PushMatrix();
      lineMaterial.SetPass(0);
      cont.DrawLines();
      if (zh) {
        Vector3 from = zhit.transform.position;
        Vector3 to = tempPointPos;
        GL.Begin(GL.LINES);
        GL.Color(col);
        GL.Vertex(from);
        GL.Vertex(to);
        GL.End();
      }

      if (xh) {
        Vector3 from = xhit.transform.position;
        Vector3 to = tempPointPos;
        GL.Begin(GL.LINES);
        GL.Color(col);
        GL.Vertex(from);
        GL.Vertex(to);
        GL.End();
      }
      GL.PopMatrix();
    }
  }

  public void MouseDown() {
    MouseDown(mouseRectPos);
  }

  /// <summary>
  /// Example: pointer x 500, rect position x 300 and lossyScale 1 give x 200. The setter discards
  /// its value.
  /// </summary>
  public static Vector3 mouseRectPos {
    get {
      return new Vector3((InputVCR.handler.mousePosition.x - handler.texTransf.position.x) / handler.texTransf.lossyScale.x,
                         (InputVCR.handler.mousePosition.y - handler.texTransf.position.y) / handler.texTransf.lossyScale.y, 0);
    }
    set {
    }
  }

  public void MouseDown(Vector3 _pos) {
    RaycastHit hit;
    // Rays reach 100 units. A hit tagged ContourPoint selects and drags that point; any other
    // press waits for release instead.
    if (Physics.Raycast(thisCamera.ScreenPointToRay(new Vector3(_pos.x, _pos.y, _pos.z)), out hit, 100) && hit.transform.CompareTag("ContourPoint")) {
      cont.Selectpoint(hit.transform);
      StartCoroutine(DragPoint(hit.transform));
    }
    else {
      StartCoroutine(WaitForMouseUp(_pos));
    }
  }

  /// <summary>
  /// Uses the first hit tagged ContourPlane, flattened to y 0. Without one it falls back to
  /// ScreenToWorldPoint.
  /// </summary>
  private Vector3 ScreenPointOnPlane(Vector3 _pos) {
    RaycastHit[] hits = Physics.RaycastAll(thisCamera.ScreenPointToRay(new Vector3(_pos.x, _pos.y, _pos.z)), 100);
    for (int i = 0; i < hits.Length; i++) {
      if (hits[i].transform.CompareTag("ContourPlane")) {
        return new Vector3(hits[i].point.x, 0, hits[i].point.z);
      }
    }

    return thisCamera.ScreenToWorldPoint(_pos);
  }


  private IEnumerator DragPoint(Transform _point) {
    draggingPoint = true;
    // Keeps the point's offset from the pointer, so it does not jump to the cursor when the drag
    // starts.
    Vector3 prevPos = _point.transform.localPosition - ScreenPointOnPlane(mouseRectPos);
    if (cont == null || cont.selectedGO == null) {
      Debug.Log("cont || cont.selected == null!");
      yield break;
    }

    cont.InitURState();
    while (InputVCR.handler.GetMouseButton(0)) {
      zh = false;
      xh = false;

      cont.selectedGO.transform.localPosition = ScreenPointOnPlane(mouseRectPos) + prevPos;
      // Keeps the point inside the -5 to 5 area on x and z.
      cont.selectedGO.transform.localPosition = new Vector3(
        Mathf.Clamp(cont.selectedGO.transform.localPosition.x, -5, 5), cont.selectedGO.transform.localPosition.y,
        Mathf.Clamp(cont.selectedGO.transform.localPosition.z, -5, 5));
      tempPointPos = cont.selectedGO.transform.position;
      // If the right ray hits anything, the left ray is not tried. The z snap applies only when
      // the hit is another point whose z is within half of the point scale, for example within 0.1
      // when the scale is 0.2.
      if (Physics.Raycast(new Ray(tempPointPos, Vector3.right), out zhit, 100) ||
        Physics.Raycast(new Ray(tempPointPos, -Vector3.right), out zhit, 100)) {
        if (zhit.transform.CompareTag("ContourPoint")) {
          if (zhit.transform != cont.selectedGO.transform) {
            if (Mathf.Abs(zhit.transform.position.z - tempPointPos.z) < cont.selectedGO.transform.localScale.x * 0.5f) {
              tempPointPos = new Vector3(tempPointPos.x, tempPointPos.y, zhit.transform.position.z);
              zh = true;
            }
          }
        }
      }

      // Same check along z, aligning x with a point straight ahead or behind.
      if (Physics.Raycast(new Ray(tempPointPos, Vector3.forward), out xhit, 100) ||
        Physics.Raycast(new Ray(tempPointPos, -Vector3.forward), out xhit, 100)) {
        if (xhit.transform.CompareTag("ContourPoint")) {
          if (xhit.transform != cont.selectedGO.transform) {
            if (Mathf.Abs(xhit.transform.position.x - tempPointPos.x) < cont.selectedGO.transform.localScale.x * 0.5f) {
              tempPointPos = new Vector3(xhit.transform.position.x, tempPointPos.y, tempPointPos.z);
              xh = true;
            }
          }
        }
      }

      // Writes the snapped position and retriangulates on every frame of the drag.
      cont.selectedGO.transform.position = tempPointPos;
      cont.Triangulate();
      yield return null;
    }

    cont.CheckAddUR();
    zh = false;
    xh = false;
    draggingPoint = false;
  }

  /// <summary>
  /// Any pointer movement between press and release, such as a pan, cancels the add. The raycast
  /// uses the press position _pos.
  /// </summary>
  private IEnumerator WaitForMouseUp(Vector3 _pos) {
    Vector3 mouseBeginPos = InputVCR.handler.mousePosition;
    while (InputVCR.handler.GetMouseButton(0))
      yield return null;

    if (mouseBeginPos != InputVCR.handler.mousePosition)
      yield break;

    RaycastHit hit;

    if (Physics.Raycast(thisCamera.ScreenPointToRay(new Vector3(_pos.x, _pos.y, _pos.z)), out hit, 100)) {
      if (hit.transform.CompareTag("ContourPlane") && cont != null) {
        cont.InitURState();
        cont.TryAddNewPoint(new Vector2(hit.point.x, hit.point.z));
        cont.CheckAddUR();
      }
    }
  }

  void Update() {
    // Parks the labels and the selection marker out of view each frame; they come back only while
    // a point is selected.
    leftsize.transform.localPosition = -Vector3.right * 100;
    rightsize.transform.localPosition = -Vector3.right * 100;
    selected.transform.localPosition = -Vector3.up;
    if (cont != null) {
      b_delPoint.interactable = cont.selectedGO != null;
      if (cont.selectedGO != null && cont.gos != null && cont.gos.Count > 0) {
        selected.transform.position = cont.selectedGO.transform.position + Vector3.up * 0.1f;
        selected.transform.localScale = cont.selectedGO.transform.localScale;
        cont.DrawSizes(leftsize, rightsize);
      }

      cont.RecountGosScale(thisCamera);

      // The wheel is ignored while the pointer is over the HTML interface.
      scrollVal = InputVCR.handler.GetAxis("Mouse ScrollWheel");
      if (GLobalUI.PointerOnHTMLInterface)
        scrollVal = 0;
      if (cont.camOnMe) {
        // Scrolling changes orthographicSize directly, kept between 0.1 and 5.
        thisCamera.orthographicSize -= scrollVal;
        thisCamera.orthographicSize = Mathf.Clamp(thisCamera.orthographicSize, 0.1f, 5);

        if (InputVCR.handler.GetMouseButtonDown(0))
          beginpos = thisCamera.ScreenToWorldPoint(InputVCR.handler.mousePosition);

        // Pans by the world-space pointer delta since the last frame, except while a point is
        // being dragged.
        if (InputVCR.handler.GetMouseButton(0) && !draggingPoint) {
          Vector3 dif = thisCamera.ScreenToWorldPoint(InputVCR.handler.mousePosition) - beginpos;
          transform.position -= dif;
          beginpos = thisCamera.ScreenToWorldPoint(InputVCR.handler.mousePosition);
        }
      }

      // Bounds the camera centre by its size: with orthographicSize 2, x and z stay within -3 to
      // 3.
      transform.position = new Vector3(Mathf.Clamp(transform.position.x, -5F + thisCamera.orthographicSize, 5F - thisCamera.orthographicSize), transform.position.y,
        Mathf.Clamp(transform.position.z, -5F + thisCamera.orthographicSize, 5F - thisCamera.orthographicSize));

      Bounds bounds = cont.realSize;
      // Sizes are scaled by 10, and the format ".#" drops the leading zero: 0.35 gives 3.5 but
      // 0.04 gives .4.
      t_width.text = (bounds.size.x * 10).ToString(".#");
      t_height.text = (bounds.size.z * 10).ToString(".#");

      // rectLeft is the screen point of the left far corner of the bounds. The 53 and -310 offsets
      // shift the rulers from it, and their lengths are the screen distances to the right far
      // corner and the left near corner.
      Vector3 rectLeft = thisCamera.WorldToScreenPoint(bounds.center - Vector3.right * bounds.size.x * 0.5f + Vector3.forward * bounds.size.z * 0.5f);
      widthRT.anchoredPosition = new Vector2(53 + rectLeft.x, widthRT.anchoredPosition.y);
      heightRT.anchoredPosition = new Vector2(heightRT.anchoredPosition.x, -310 + rectLeft.y);
      Vector3 rectRight = thisCamera.WorldToScreenPoint(bounds.center + Vector3.right * bounds.size.x * 0.5f + Vector3.forward * bounds.size.z * 0.5f);
      Vector3 rectRight2 = thisCamera.WorldToScreenPoint(bounds.center - Vector3.right * bounds.size.x * 0.5f - Vector3.forward * bounds.size.z * 0.5f);
      widthRT.sizeDelta = new Vector2((rectRight - rectLeft).magnitude, widthRT.sizeDelta.y);
      heightRT.sizeDelta = new Vector2((rectRight2 - rectLeft).magnitude, heightRT.sizeDelta.y);
    }
    else {
      b_delPoint.interactable = false;
    }
  }

  void OnDrawGizmos() {
    if (cont == null)
      return;

    Gizmos.color = Color.green;
    Gizmos.DrawCube(cont.realSize.center, cont.realSize.size);
    Gizmos.color = Color.red;
    Gizmos.DrawSphere(thisCamera.ScreenToWorldPoint(Vector3.zero), 0.5f);
  }

  /// <summary>
  /// Same range as wheel zoom, 0.1 to 5.
  /// </summary>
  public void ChangeScale(float _step) {
    thisCamera.orthographicSize += _step;
    thisCamera.orthographicSize = Mathf.Clamp(thisCamera.orthographicSize, 0.1f, 5);
  }

  void CreateLineMaterial() {
    // Takes the shared GL line material only if none is set yet.
    if (!lineMaterial) {
      lineMaterial = UGlobalParameters.GLLineMaterial;
    }
  }
}
