/*
 * Shows a UI image that follows the pointer and swaps its icon to match the current construct
 * mode. The last instance to wake is kept in a static field, so the static calls act on it and do
 * nothing before any instance has woken. Update moves the image only while it is active, offset by
 * cursorShift.
 */
using UnityEngine;
using UnityEngine.UI;

public class CursorManager : MonoBehaviour {
  public Image cursor;
  public Vector3 cursorShift;

  public Texture2D[] constructIcons;

  static CursorManager handler;
  void Awake() {
    handler = this;
  }

  public static void SetCursorActive(bool _value) {
    if (handler == null)
      return;
    handler.cursor.gameObject.SetActive(_value);
    Debug.Log($"OnConstructModeChange, SetCursorActive: {_value}");
  }

  public static void OnConstructModeChange() {
    Debug.Log($"OnConstructModeChange, mode: {URGui.currentConstructMode}");
    if (handler == null)
      return;
    // Modes outside the icon array, negative ones included, leave the current icon as it is.
    if (URGui.currentConstructMode >= 0 && URGui.currentConstructMode < handler.constructIcons.Length) {
      FUtilities.SetTextureToImage(handler.cursor, handler.constructIcons[URGui.currentConstructMode], false);
      Debug.Log($"OnConstructModeChange, icon: {handler.constructIcons[URGui.currentConstructMode]}");
    }
  }

  void Update() {
    if (cursor.gameObject.activeSelf)
      cursor.transform.position = InputVCR.handler.mousePosition + cursorShift;
  }
}
