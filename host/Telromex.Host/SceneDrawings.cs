// The start scene (see Scene.cs), the drawings on the plan: DrawingManager with its cursor, the ruler (RulerTool) with
// its screen marks, line and distance label, each in its plainest working form (uGUI as plain GameObjects).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

static partial class Program
{
    static void LoadSceneDrawings(List<GameObject> roots)
    {
        var planUI = roots.Find(r => r.name == "PlanUI");   // the screen canvas over the plan (SceneManagers.cs)

        var drawings = new GameObject("DrawingManager");
        drawings.SetActive(false);
        var manager = drawings.AddComponent<DrawingManager>();
        manager.cursor = (RectTransform)Template(planUI, "DrawingCursor").transform;   // the point a drawing starts from, hidden
        manager.cursor.gameObject.AddComponent<Image>();
        roots.Add(drawings);

        // RulerTool: off until the mouse mode is Ruler (its Awake); its group shows the marks, the line and the distance
        var ruler = new GameObject("RulerTool");
        ruler.SetActive(false);
        var tool = ruler.AddComponent<RulerTool>();
        var group = tool.rulerGroup = Template(planUI, "Ruler");
        tool.currentTransform = (RectTransform)UIObject(group, "Current").transform;
        tool.currImage = tool.currentTransform.gameObject.AddComponent<Image>();
        tool.square = UIObject(tool.currentTransform.gameObject, "Square");
        tool.circle = UIObject(tool.currentTransform.gameObject, "Circle");
        tool.target = UIObject(tool.currentTransform.gameObject, "Target");
        tool.startTransform = (RectTransform)Template(group, "Start").transform;
        tool.startImage = tool.startTransform.gameObject.AddComponent<Image>();
        tool.line = Template(group, "Line").AddComponent<UILine>();
        tool.rulerText = UIObject(Template(group, "RulerLabel"), "RulerText").AddComponent<TMPro.TextMeshProUGUI>();
        roots.Add(ruler);

        var prefabs = new GameObject("DrawingPrefabs");   // inactive holder (not a root the scene activates): its children are templates, their clones active
        prefabs.SetActive(false);
        var globals = roots.Find(r => r.name == "UGlobalParameters").GetComponent<UGlobalParameters>();
        globals.canvas3DPrefabForFloorLines = UIObject(prefabs, "FloorLinesCanvas");   // a floor's world canvas for its lines
        globals.canvas3DPrefabForFloorLines.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        var ui = roots.Find(r => r.name == "GLobalUI").GetComponent<GLobalUI>();
        globals.settingsFrame = UIObject(planUI, "SettingsFrame").AddComponent<UILines>();   // the selected object's frame
        globals.settingsFrame.gameObject.SetActive(false);

        // the line the ruler leaves on the plan: its points, its length label over an anchor
        var polyLine = ui.polyLinePrefab = UIObject(prefabs, "PolyLine");
        polyLine.AddComponent<UI3DLines>();
        var line = polyLine.AddComponent<PolyLineControl>();
        line.myCg = polyLine.AddComponent<CanvasGroup>();
        line.textAnchor = UIObject(polyLine, "TextAnchor").transform;
        line.text = UIObject(line.textAnchor.gameObject, "Text").AddComponent<TMPro.TextMeshProUGUI>();
        line.inEditorSizeText = line.text.gameObject;
        line.onPlanText = UIObject(line.textAnchor.gameObject, "OnPlanText").AddComponent<TMPro.TextMeshProUGUI>();
        line.goPoint = Template(polyLine, "Point");
        line.goPoint3D = Template(polyLine, "Point3D");

        // a dimension line: its two tails and the measure line, the arrows, the size text, a collider each to pick it by
        var dimension = ui.dimensionLinePrefab = UIObject(prefabs, "DimensionLine");
        dimension.AddComponent<Rigidbody>().isKinematic = true;   // its child colliders' mouse events (hover, press) go to it
        var dim = dimension.AddComponent<DimensionLine>();
        dim.p1 = new FSPolyLinePoint();
        dim.p2 = new FSPolyLinePoint();
        dim.L1 = UIObject(dimension, "L1").AddComponent<UI3DLine>();
        dim.L2 = UIObject(dimension, "L2").AddComponent<UI3DLine>();
        dim.L3 = UIObject(dimension, "L3").AddComponent<UI3DLine>();
        dim.a1 = (RectTransform)UIObject(dimension, "A1").transform;
        dim.a2 = (RectTransform)UIObject(dimension, "A2").transform;
        dim.text = UIObject(dimension, "Text").AddComponent<TMPro.TextMeshProUGUI>();
        dim.text.transform.localScale = Vector3.one * 0.01f;
        dim.textCollider = dim.text.gameObject.AddComponent<BoxCollider>();
        dim.l1Col = UIObject(dimension, "L1Collider").AddComponent<BoxCollider>();
        dim.l2Col = UIObject(dimension, "L2Collider").AddComponent<BoxCollider>();
        dim.l3Col = UIObject(dimension, "L3Collider").AddComponent<BoxCollider>();

        // a polyline: its line, the arrows at its ends, the collider it is picked by
        var chainObject = ui.polygonalChainPrefab = UIObject(prefabs, "PolygonalChain");
        chainObject.AddComponent<Rigidbody>().isKinematic = true;   // its child colliders' mouse events (hover, press) go to it
        var chain = chainObject.AddComponent<PolygonalChain>();
        chain.uiPolyLine = chainObject.AddComponent<UI3DLines>();
        chain.linePoints = new List<FSPolyLinePoint>();   // serialized lists are empty, not null
        chain.myCg = chainObject.AddComponent<CanvasGroup>();
        chain.a1 = (RectTransform)UIObject(chainObject, "A1").transform;
        chain.a2 = (RectTransform)UIObject(chainObject, "A2").transform;
        chain.lineCol = UIObject(chainObject, "LineCollider").AddComponent<MeshCollider>();

        // a label: the text the user types, picked by its box
        var labelObject = ui.labelPrefab = UIObject(prefabs, "Label");
        labelObject.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);   // lying on the floor, as the figure
        labelObject.AddComponent<Rigidbody>().isKinematic = true;   // its child colliders' mouse events (hover, press) go to it
        var label = labelObject.AddComponent<LabelControl>();
        label.myCg = labelObject.AddComponent<CanvasGroup>();
        label.input = TextInput(labelObject);
        label.input.gameObject.AddComponent<BoxCollider>();
        label.input.gameObject.AddComponent<DrawingText>();
        label.input.transform.localScale = Vector3.one * 0.01f;   // its pixels to metres (a 20-point letter 0.1 m wide), as the dimension line's and note's text

        // a note: the leader line to the point, the line under the text, the arrow, the text, a collider each
        var noteObject = ui.noteObjectPrefab = UIObject(prefabs, "NoteObject");
        noteObject.AddComponent<Rigidbody>().isKinematic = true;   // its child colliders' mouse events (hover, press) go to it
        var note = noteObject.AddComponent<NoteObject>();
        note.p1 = new FSPolyLinePoint();
        note.p2 = new FSPolyLinePoint();
        note.L1 = UIObject(noteObject, "L1").AddComponent<UI3DLine>();
        note.L2 = UIObject(noteObject, "L2").AddComponent<UI3DLine>();
        note.a1 = (RectTransform)UIObject(noteObject, "A1").transform;
        note.input = TextInput(noteObject);
        note.input.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);   // the text lying on the floor, in metres as the label's
        note.input.transform.localScale = Vector3.one * 0.01f;
        note.fitter = note.input.gameObject.AddComponent<ContentSizeFitter>();
        note.input.gameObject.AddComponent<DrawingText>();
        note.textCollider = note.input.gameObject.AddComponent<BoxCollider>();
        note.l1Col = UIObject(noteObject, "L1Collider").AddComponent<BoxCollider>();
        note.l2Col = UIObject(noteObject, "L2Collider").AddComponent<BoxCollider>();

        // a figure (or an image): its outline, the shape the image is cut by with the image in it, the box it is picked by
        var figureObject = ui.figure2DPrefab = UIObject(prefabs, "Figure2D");
        figureObject.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);   // lying on the floor, seen from above
        var figure = figureObject.AddComponent<Figure2D>();
        figure.myCg = figureObject.AddComponent<CanvasGroup>();
        figure.boxCol = figureObject.AddComponent<BoxCollider>();
        figure.polygon = UIObject(figureObject, "Polygon").AddComponent<UIPolygon>();
        figure.textPolygon = UIObject(figureObject, "TexturePolygon").AddComponent<UIPolygon>();
        figure.texImage = UIObject(figure.textPolygon.gameObject, "Texture").AddComponent<Image>();

        // a table: its box, the scaler over the grid (TableUI, its cell template and "Borders"), the pivots of the "+"
        // builders, the selection frame; the row and column handles and builders are GLobalUI's, one each (hidden)
        var tableObject = ui.drawedTablePrefab = UIObject(prefabs, "DrawedTable");
        tableObject.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);   // lying on the floor, as the figure
        tableObject.AddComponent<BoxCollider>();
        var table = tableObject.AddComponent<DrawedTable>();
        var scaler = UIObject(tableObject, "Scaler");
        scaler.transform.localScale = Vector3.one * 0.0025f;   // its pixels to metres: a 200-pixel column 0.5 m
        scaler.AddComponent<CanvasGroup>();
        var grid = UIObject(scaler, "Table").AddComponent<TableUI>();
        UIObject(grid.gameObject, "Borders");
        var cell = grid.templateCellPrefab = Template(grid.gameObject, "Cell");
        ((RectTransform)cell.transform).sizeDelta = new Vector2(DrawedTable.MinWidth * 2f, DrawedTable.MinHeight);
        var cellInput = TextInput(cell);
        Serialized(cell.AddComponent<TableCell>(), ("background", cell.AddComponent<Image>()), ("inputField", cellInput),
            ("textComponent", cellInput.textComponent), ("selectedFrame", Template(cell, "Selected")));
        Serialized(table, ("_scaler", scaler.transform), ("_rectTransform", grid.transform), ("_canvasGroup", scaler.GetComponent<CanvasGroup>()),
            ("rowBuilderPivot", UIObject(tableObject, "RowBuilderPivot").transform), ("colBuilderPivot", UIObject(tableObject, "ColBuilderPivot").transform),
            ("selectionFrame", Template(tableObject, "SelectionFrame").transform));
        ui.rowController = Template(planUI, "RowController").AddComponent<TableCellClusterController>();
        ui.columnController = Template(planUI, "ColumnController").AddComponent<TableCellClusterController>();
        ui.columnController.isRow = false;
        ui.rowBuilder = Template(planUI, "RowBuilder").AddComponent<TableBuilder>();
        ui.columnBuilder = Template(planUI, "ColumnBuilder").AddComponent<TableBuilder>();

        // the settings window's (the walls' scene) shape of a figure: a toggle each, as ObjPreviewModule numbers the shapes
        var preview = globals.planObjectGUI.objPreviewModule;
        var shapes = preview.figurePreview.AddComponent<ToggleGroup>();
        foreach (var shape in new[] { "Rectangle", "Triangle", "Ellipse", "Arrow" })
        {
            var toggle = UIObject(preview.figurePreview, "Shape" + shape).AddComponent<Toggle>();
            toggle.group = shapes;
            toggle.onValueChanged.AddListener(_ => preview.OnChangeShapeType(toggle));
            preview.shapeTypeToggles.Add(toggle);
        }

        // and the figure's and polyline's line: solid, dashed, dotted (UILineType)
        var figureModule = globals.planObjectGUI.figure2DUIModule;
        var lineTypes = UIObject(figureModule.gameObject, "LineTypes").AddComponent<ToggleGroup>();
        figureModule.lineTypes = new[] { "Solid", "Dashed", "Dotted" }.Select(type =>
        {
            var toggle = UIObject(lineTypes.gameObject, "Line" + type).AddComponent<Toggle>();
            toggle.group = lineTypes;
            toggle.onValueChanged.AddListener(_ => figureModule.OnSetLineType());
            return toggle;
        }).ToArray();
        figureModule.lineColButton.onClick.AddListener(figureModule.ChangeLineColor);   // its colours, in the colour chooser
        figureModule.fillColButton.onClick.AddListener(figureModule.OnChangeInnerColor);

        // the preview of a selected table (table, row, column, cell: blank pictures) and the note's text alignments
        for (int i = 0; i < 4; i++) preview.tablePreviews.Add(new Texture2D(1, 1));
        var noteModule = globals.planObjectGUI.noteObjectUIModule;
        noteModule.aligns = Aligns(noteModule.gameObject);
        noteModule.i_main = TextInput(noteModule.gameObject);
        var labelModule = globals.planObjectGUI.labelUIModule;   // and the label's
        labelModule.aligns = Aligns(labelModule.gameObject);
        labelModule.i_main = TextInput(labelModule.gameObject);
        var tableModule = globals.planObjectGUI.tableUIModule;   // and the table's cell text alignments
        System.Func<string, string[], List<Toggle>> toggles = (name, values) =>
            values.Select(value => UIObject(tableModule.gameObject, name + value).AddComponent<Toggle>()).ToList();
        var horAligns = toggles("Hor", new[] { "Left", "Center", "Right" });
        var vertAligns = toggles("Vert", new[] { "Top", "Middle", "Bottom" });
        Serialized(tableModule, ("horAligns", horAligns), ("vertAligns", vertAligns));

        // the other drawings' settings wired to their modules: a number field on its end (Return), a text field as typed,
        // a colour's image clicked to its colour chooser, toggles and drop-downs on change
        var dimModule = globals.planObjectGUI.dimensionLineUIModule;
        dimModule.lengthInput.onEndEdit.AddListener(dimModule.ChangeLength);
        dimModule.fontSize.onEndEdit.AddListener(dimModule.ChangeFontSize);
        dimModule.showUnits.onValueChanged.AddListener(dimModule.OnShowUnits);
        Options(dimModule.leftArrow, "Triangle", "Lines", "Circle", "None").onValueChanged.AddListener(dimModule.OnSetLeftArrow);
        Options(dimModule.rightArrow, "Triangle", "Lines", "Circle", "None").onValueChanged.AddListener(dimModule.OnSetRightArrow);
        ColorButton(dimModule.lineColor, dimModule.ChangeLineColor);
        ColorButton(dimModule.fontColor, dimModule.ChangeFontColor);
        labelModule.i_main.onValueChanged.AddListener(labelModule.SetupText);
        labelModule.i_main.onEndEdit.AddListener(_ => labelModule.OnEndEditText());
        labelModule.i_size.onEndEdit.AddListener(labelModule.SetSize);
        labelModule.i_rotation.onEndEdit.AddListener(labelModule.SetRotation);
        ColorButton(labelModule.colorImage, labelModule.ChangeColor);
        foreach (var toggle in labelModule.aligns) toggle.onValueChanged.AddListener(_ => labelModule.SetAlignment());
        noteModule.i_main.onValueChanged.AddListener(noteModule.SetupText);
        noteModule.fontSize.onEndEdit.AddListener(noteModule.SetSize);
        Options(noteModule.leftArrow, "Arrow", "Line", "Square").onValueChanged.AddListener(noteModule.OnSetLeftArrow);
        ColorButton(noteModule.lineColor, noteModule.ChangeLineColor);
        ColorButton(noteModule.fontColor, noteModule.ChangeFontColor);
        foreach (var toggle in noteModule.aligns) toggle.onValueChanged.AddListener(_ => noteModule.SetAlignment());
        tableModule.widthInput.onEndEdit.AddListener(tableModule.OnChangeColWidth);
        tableModule.heightInput.onEndEdit.AddListener(tableModule.OnChangeRowHeight);
        tableModule.textSizeInput.onEndEdit.AddListener(tableModule.OnTextSizeChange);
        tableModule.marginInput.onEndEdit.AddListener(tableModule.OnMarginChange);
        tableModule.textInput.onEndEdit.AddListener(tableModule.OnChangeText);
        tableModule.cellColorVisible.onValueChanged.AddListener(tableModule.OnSetCellBGVisible);
        tableModule.borderVisible.onValueChanged.AddListener(tableModule.OnSetLinesVisible);
        foreach (var toggle in horAligns) toggle.onValueChanged.AddListener(_ => tableModule.OnHorAlignChange(toggle));
        foreach (var toggle in vertAligns) toggle.onValueChanged.AddListener(_ => tableModule.OnVertAlignChange(toggle));
        ColorButton(tableModule.borderColorImage, tableModule.OnChangeBorderColor);
        ColorButton(tableModule.cellBGColorImage, tableModule.OnChangeBGColor);
        ColorButton(tableModule.textColorImage, tableModule.OnChangeTextColor);

        // the polyline's points and middle points (clones of the templates of SceneManagers.cs), on the plan under a raycaster of
        // their own: a press on a point drags it, a press on a middle point adds a point there and drags it
        globals.pLineControlDrawer.gameObject.AddComponent<Canvas>();
        globals.pLineControlDrawer.gameObject.AddComponent<GraphicRaycaster>();
        foreach (var handle in new[] { globals.pLineControlDrawer.pointControlPrefab, globals.pLineControlDrawer.middleControlPrefab })
        {
            handle.AddComponent<Image>();
            ((RectTransform)handle.transform).sizeDelta = new Vector2(16f, 16f);
        }
        globals.pLineControlDrawer.pointControlPrefab.AddComponent<PointPress>();
        globals.pLineControlDrawer.middleControlPrefab.AddComponent<MiddlePointPress>();
        // the dimension line's (or note's) end handles and its indent handle, under a raycaster of their own too: a drag begun on
        // one goes to DimLineControlDrawer.OnBeginDrag with it
        var dimControls = globals.dimLineControlDrawer;
        dimControls.gameObject.AddComponent<Canvas>();
        dimControls.gameObject.AddComponent<GraphicRaycaster>();
        foreach (var handle in new[] { dimControls.p1, dimControls.p2, dimControls.indentPoint })
        {
            handle.gameObject.AddComponent<Image>();
            handle.sizeDelta = new Vector2(16f, 16f);
            handle.gameObject.AddComponent<DimHandleDrag>();
        }

        foreach (var t in prefabs.GetComponentsInChildren<Transform>(true))   // UI objects: on the UI layer the plan's view picks
            t.gameObject.layer = LayerMask.NameToLayer("UI");
    }

    // A component's serialized private fields, as the scene holds them.
    static void Serialized(Component component, params (string name, object value)[] fields)
    {
        foreach (var (name, value) in fields)
            component.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(component, value);
    }

    // A drop-down's choices, in the order its handler numbers them.
    static TMPro.TMP_Dropdown Options(TMPro.TMP_Dropdown dropdown, params string[] options)
    {
        dropdown.options = options.Select(o => new TMPro.TMP_Dropdown.OptionData(o)).ToList();
        return dropdown;
    }

    // A colour's image, clicked to open its colour chooser.
    static void ColorButton(Image image, UnityEngine.Events.UnityAction onClick) => image.gameObject.AddComponent<Button>().onClick.AddListener(onClick);

    // A text's alignments: left, centre, right, one toggle on.
    static Toggle[] Aligns(GameObject module)
    {
        var aligns = UIObject(module, "Aligns").AddComponent<ToggleGroup>();
        return new[] { "Left", "Center", "Right" }.Select(align =>
        {
            var toggle = UIObject(aligns.gameObject, "Align" + align).AddComponent<Toggle>();
            toggle.group = aligns;
            return toggle;
        }).ToArray();
    }

    // A drawing's text field: its text and the caret, the text's area stretched over the field.
    static TMPro.TMP_InputField TextInput(GameObject parent)
    {
        var input = UIObject(parent, "Input").AddComponent<TMPro.TMP_InputField>();
        var area = Stretched(UIObject(input.gameObject, "TextArea"));
        UIObject(area, "Caret").AddComponent<TMPro.TMP_SelectionCaret>();
        input.textComponent = Stretched(UIObject(area, "Text")).AddComponent<TMPro.TextMeshProUGUI>();
        return input;
    }

    static GameObject Stretched(GameObject go)
    {
        var rect = (RectTransform)go.transform;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        return go;
    }
}

// A label's or note's text field: its edits go to the drawing's OnChangeText (its box and its settings' field follow the
// text), as the prefab's listener does in each copy (the stand-in's Instantiate copies no listeners, so each copy wires its own).
sealed class DrawingText : MonoBehaviour
{
    void Awake()
    {
        var drawing = GetComponentInParent<POPObject>();
        GetComponent<TMPro.TMP_InputField>().onValueChanged.AddListener(text => drawing.SendMessage("OnChangeText", text));
    }
}

// The scene's listener on the polyline's middle point template, which Unity keeps in its clones (a runtime listener is not
// cloned): a press on a clone calls PolyLineControlDrawer.OnStartDragMiddlePoint with it.
class MiddlePointPress : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler
{
    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData data) => GetComponentInParent<PolyLineControlDrawer>().OnStartDragMiddlePoint(gameObject);
}

// The same on the polyline's point template: a press on a clone calls PolyLineControlDrawer.OnStartDragPoint with it.
class PointPress : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler
{
    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData data) => GetComponentInParent<PolyLineControlDrawer>().OnStartDragPoint(gameObject);
}

// The scene's trigger on a dimension line's handle: the drag's start calls DimLineControlDrawer.OnBeginDrag with the handle
// (the drawer then follows the mouse until the button is released). While a drawing is being drawn the handle lets the
// pointer through: the line being drawn is selected by the press on it and its end, under the mouse, must take the click.
class DimHandleDrag : MonoBehaviour, UnityEngine.EventSystems.IBeginDragHandler, UnityEngine.EventSystems.IDragHandler
{
    void Update() => GetComponent<Image>().raycastTarget = !DrawingManager.Drawing;
    public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData data) => GetComponentInParent<DimLineControlDrawer>().OnBeginDrag((RectTransform)transform);
    public void OnDrag(UnityEngine.EventSystems.PointerEventData data) { }
}
