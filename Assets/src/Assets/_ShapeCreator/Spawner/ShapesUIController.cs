/*
 * Keeps a list of toggle buttons, one per shape, in step with the shapes, and passes selection and
 * reordering on to ShapesUI.handler. AddShape clones a template button for each shape and maps the
 * shape to its toggle, while RemoveShape, Reset and OnDisable destroy those buttons. Selection
 * runs both ways: a picked object switches its toggle on, and a toggle switched on selects its
 * shape. Reordering by buttons or by dragging sits between ShapesUI.InitURState and
 * ShapesUI.CheckAddUR calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShapesUIController : MonoBehaviour
{
    public GameObject buttonPrefab;
    public Text sizeTooltip;
    public ShapeSizeDrawer horSizeDrawer, vertSizeDrawer;
    public ToggleGroup tg;
    public Toggle wallToggle;
    private Dictionary<Shape, Toggle> shapes;

    void OnEnable()
    {
        shapes = new Dictionary<Shape, Toggle>();
    }
    void OnDisable()
    {
        // Only the button objects are destroyed here; OnEnable then starts from an empty map.
        foreach (Shape key in shapes.Keys)
            Destroy(shapes[key].gameObject);
    }

    public void Reset()
    {
        foreach (Shape key in shapes.Keys)
            Destroy(shapes[key].gameObject);
        shapes = new Dictionary<Shape, Toggle>();
    }

    public void AddShape(Shape _s)
    {
        // The clone goes under the template's parent and is moved to the top, so the newest shape
        // is listed first.
        GameObject go = Instantiate(buttonPrefab, buttonPrefab.transform.parent);
        go.name = _s.gameObject.name;
        go.SetActive(true);
        go.transform.SetAsFirstSibling();
        go.BroadcastMessage("SetTextWithName", new KeyValuePair<string, string>("Name", string.Format("{0} {1}", LanguageManager.GetTranslateWord(_s.shapeType.ToString()), _s.id)), SendMessageOptions.DontRequireReceiver);
        // Each shape can be added once; Dictionary.Add throws on a duplicate key.
        shapes.Add(_s, go.GetComponent<Toggle>());
    }
    public void RemoveShape(Shape _s)
    {
        if (shapes.ContainsKey(_s))
        {
            Destroy(shapes[_s].gameObject);
            shapes.Remove(_s);
        }
    }
    public void OnSelectGO(GameObject _g)
    {
        Shape s = _g.GetComponent<Shape>();
        if (shapes.ContainsKey(s))
            shapes[s].SetValue(true);
    }
    public void OnSelectWall()
    {
        wallToggle.SetValue(true);
    }
    /// <summary>
    /// The toggle is found by scanning the map's keys, because the map is keyed by shape.
    /// </summary>
    public void OnSelectShape(Toggle _s)
    {
        if (_s.isOn)
        {
            if (_s == wallToggle)
                ShapesUI.handler.SelectWall();
            else if (shapes.ContainsValue(_s))
            {
                foreach (Shape s in shapes.Keys)
                {
                    if (shapes[s] == _s)
                    {
                        ShapesUI.handler.SelectShape(s.gameObject);
                        return;
                    }
                }
            }
        }
        else if (!tg.AnyTogglesOn())
            ShapesUI.handler.DeselectShape();
    }
    public void MoveUp(Toggle _t)
    {

        ShapesUI.InitURState();
        MoveShape(_t, 1);
        ShapesUI.CheckAddUR();
    }
    public void MoveDown(Toggle _t)
    {

        ShapesUI.InitURState();
        MoveShape(_t, -1);
        ShapesUI.CheckAddUR();
    }
    public void MoveShape(Toggle _t, int _step)
    {
        if (shapes.ContainsValue(_t))
        {
            foreach (Shape s in shapes.Keys)
            {
                if (shapes[s] == _t)
                {
                    int shapeIndex = ShapesUI.handler.ShapeIndex(s);
                    // Stops at either end: with 3 shapes, index 0 with step -1 or index 2 with
                    // step 1 does nothing.
                    if ((shapeIndex == 0 && _step == -1) || (shapeIndex == shapes.Count - 1 && _step == 1))
                        return;
                    // The list runs opposite to shape index, so a step of 1 moves the button from
                    // sibling 3 to 2.
                    _t.transform.SetSiblingIndex(_t.transform.GetSiblingIndex() - _step);
                    ShapesUI.handler.MoveShapeUp(s, _step);
                    break;
                }
            }
        }
    }

    public void ShowSizeTooltip(bool _show)
    {
        sizeTooltip.transform.parent.gameObject.SetActive(_show);
    }
    public void UpdateSizeTooltip(Vector3 _size)
    {
        // Sits 15 pixels right of and 15 below the mouse.
        sizeTooltip.transform.parent.position = InputVCR.handler.mousePosition + new Vector3(15, -15, 0);
        // Shows each label before its value, width then height on two lines, with at most two
        // decimals.
        sizeTooltip.text = string.Format("{2}:{0}\n{3}:{1}", _size.x.FloatToString("0.##"), _size.y.FloatToString("0.##"), LanguageManager.GetTranslateWord("121_width_short"), LanguageManager.GetTranslateWord("120_height_short"));
    }
    public void UpdateGOSizeTooltip(Camera _c, Bounds _b)
    {
    }

    public void OnStartDragToggle(RectTransform _rt)
    {
        // Dragging needs at least two shapes to reorder.
        if (shapes != null && shapes.Count > 1)
            StartCoroutine(DragToggle(_rt));
    }
    /// <summary>
    /// While mouse button 0 is held, each 38 pixels of vertical travel moves the toggle one place,
    /// checked once per frame. From y 100, reaching 138 moves it up and resets the mark to 138, so
    /// the next move needs 176.
    /// </summary>
    IEnumerator DragToggle(RectTransform _rt)
    {
        ShapesUI.InitURState();
        float mouseY = InputVCR.handler.mousePosition.y;
        while (InputVCR.handler.GetMouseButton(0))
        {
            if (InputVCR.handler.mousePosition.y >= mouseY + 38)
            {
                Toggle t = _rt.GetComponent<Toggle>();
                if (t != null)
                {
                    MoveUp(t);
                    mouseY += 38;
                }
            }
            if (InputVCR.handler.mousePosition.y <= mouseY - 38)
            {
                Toggle t = _rt.GetComponent<Toggle>();
                if (t != null)
                {
                    MoveDown(t);
                    mouseY -= 38;
                }
            }
            yield return null;
        }
        ShapesUI.CheckAddUR();
    }
}
