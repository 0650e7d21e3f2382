// The start scene (see Scene.cs), what only contours, plinths, roofs and wall shapes read. ContourManager, the contour
// element's profile editor: its own orthographic camera over a 10 × 10 plane (tag ContourPlane), the profile's point
// template (tag ContourPoint), the selected point's mark and the size label template, far under the plan so that the
// plan's rays don't meet them (the profile is read from the points' x and z); its window (closed) with the picture (the
// camera's render texture, the pointer's events wired to the manager), the width and height marks and texts, the buttons
// wired to its methods as the scene wires them and the "include to plan" toggle. ShapesUI, the wall surface's shapes
// editor (its window in SceneManagers.cs, closed): its serialized objects, the shape templates (rectangle, ellipse,
// polygon: on the Furniture layer with a collider) under the shapes' parent, the resizer beside them, the shape dragger,
// the map's camera and wall line, its modules (shape menu, list) with theirs, the menu's fields and pattern controls wired
// to its setters, the Resources "CornerUI" template; the object window's wall design button that opens it, and the
// materials module its shape menu reads (MaterialSetterGUI's).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static partial class Program
{
    static void LoadSceneContours(List<GameObject> roots)
    {
        var editor = new GameObject("ContourEditor");
        editor.SetActive(false);
        editor.transform.position = new Vector3(0f, -1000f, 0f);
        roots.Add(editor);
        var plane = new GameObject("ContourPlane") { tag = "ContourPlane" };
        plane.transform.SetParent(editor.transform, false);
        plane.AddComponent<BoxCollider>().size = new Vector3(10f, 0f, 10f);

        var go = new GameObject("ContourManager");
        go.transform.SetParent(editor.transform, false);
        go.transform.localPosition = new Vector3(0f, 2f, 0f);
        go.transform.localRotation = Quaternion.LookRotation(-Vector3.up, Vector3.forward);
        var cam = go.AddComponent<Camera>();
        cam.orthographic = true;
        cam.orthographicSize = 5f;
        cam.enabled = false;   // it draws into the window's picture only while the window shows
        var manager = go.AddComponent<ContourManager>();

        var prefabs = new GameObject("ContourPrefabs");
        prefabs.SetActive(false);
        manager.point = new GameObject("ContourPoint") { tag = "ContourPoint" };
        manager.point.transform.SetParent(prefabs.transform, false);
        manager.point.AddComponent<SphereCollider>().radius = 0.5f;
        manager.point.AddComponent<MeshRenderer>();
        manager.selected = new GameObject("SelectedPoint");
        manager.selected.transform.SetParent(editor.transform, false);
        manager.size = new GameObject("SizeLabel");
        manager.size.transform.SetParent(prefabs.transform, false);
        manager.size.AddComponent<MeshRenderer>();
        manager.size.AddComponent<TMPro.TextMeshPro>();

        var canvas = new GameObject("ContourCanvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        roots.Add(canvas);
        var window = manager.contGUIObject = UIObject(canvas, "ContourWindow");
        window.SetActive(false);
        manager.texTransf = (RectTransform)UIObject(window, "ContourPicture").transform;
        manager.texTransf.sizeDelta = new Vector2(400f, 400f);
        manager.texTransf.pivot = Vector2.zero;   // the camera's pixels count from the picture's corner (mouseRectPos)
        manager.texTransf.anchoredPosition = new Vector2(-200f, -200f);
        manager.tex = cam.targetTexture = new RenderTexture(400, 400, 24);   // the camera draws the profile into the picture
        manager.texTransf.gameObject.AddComponent<RawImage>().texture = manager.tex;
        var trigger = manager.texTransf.gameObject.AddComponent<EventTrigger>();   // the picture's pointer: a press drags a point or adds one; over it the wheel zooms and a drag pans
        Trigger(trigger, EventTriggerType.PointerDown, manager.MouseDown);
        Trigger(trigger, EventTriggerType.PointerEnter, () => manager.SetCamOnMe(true));
        Trigger(trigger, EventTriggerType.PointerExit, () => manager.SetCamOnMe(false));
        UIButton(window, "ContourZoomIn", "Text", () => manager.ChangeScale(-1f));
        UIButton(window, "ContourZoomOut", "Text", () => manager.ChangeScale(1f));
        manager.widthRT = (RectTransform)UIObject(window, "ContourWidth").transform;
        manager.heightRT = (RectTransform)UIObject(window, "ContourHeight").transform;
        manager.t_width = UIObject(manager.widthRT.gameObject, "Text").AddComponent<TMPro.TextMeshProUGUI>();
        manager.t_height = UIObject(manager.heightRT.gameObject, "Text").AddComponent<TMPro.TextMeshProUGUI>();
        manager.t_width.raycastTarget = manager.t_height.raycastTarget = false;   // the size marks over the picture take no clicks
        manager.b_delPoint = UIButton(window, "ContourDeletePoint", "Text", manager.DeleteCurrentPoint).GetComponent<Button>();
        UIButton(window, "ContourDone", "Text", manager.OnDone);
        UIButton(window, "ContourDelete", "Text", manager.Destroy);
        UIButton(window, "ContourReset", "Text", manager.SetToDefault);
        manager.includeToPlan = UIObject(window, "ContourIncludeToPlan").AddComponent<Toggle>();
        manager.includeToPlan.onValueChanged.AddListener(manager.OnIncludeToPlan);

        var shapes = roots.Find(r => r.name == "ShapesUI").GetComponent<ShapesUI>();
        shapes.shapesParent = new GameObject("ShapesParent");
        shapes.shapesParent.SetActive(false);
        shapes.shapesParent.transform.position = new Vector3(0f, 0f, -10000f);   // where the edited surface stands, away from the floor
        roots.Add(shapes.shapesParent);
        shapes.squarePrefab = ShapeTemplate(shapes.shapesParent, "Square", Shape.ShapeType.Rectangle, 36f);
        shapes.ellipsePrefab = ShapeTemplate(shapes.shapesParent, "Ellipse", Shape.ShapeType.Ellipse, shapes.ellipseSegments);
        shapes.polygonPrefab = ShapeTemplate(shapes.shapesParent, "Polygon", Shape.ShapeType.Polygon, shapes.defaultPolygonSegments);
        shapes.tTransform = new GameObject("ShapeTransform");
        shapes.tTransform.transform.SetParent(shapes.shapesParent.transform, false);
        shapes.mapCam = UIObject(shapes.shapesUI, "MapCamera").AddComponent<Camera>();
        shapes.transparentShader = Shader.Find("Transparent/Diffuse");
        // the selected shape's resizer, placed as the shapes are: the plan's resize and rotate options draw its handles,
        // its corner and rotation marks follow the shape
        var resizer = new GameObject("ShapeResizer");
        resizer.SetActive(false);
        resizer.transform.SetParent(shapes.shapesParent.transform, false);
        resizer.AddComponent<POPObject>();
        resizer.AddComponent<SettingsOption>();
        resizer.AddComponent<RotateOption>();
        resizer.AddComponent<ResizeOption>();
        var changer = shapes.shapeResizer = resizer.AddComponent<ShapeSizeChanger>();
        changer.tl = ShapeMark(resizer, "tl"); changer.tr = ShapeMark(resizer, "tr");
        changer.bl = ShapeMark(resizer, "bl"); changer.br = ShapeMark(resizer, "br");
        changer.rotationIcon = ShapeMark(resizer, "RotationIcon");
        changer.frame = ShapeMark(resizer, "Frame").gameObject.AddComponent<UI3DLines>();
        shapes.gameObject.AddComponent<ShapeDragger>();   // a press on the selected shape drags it over the surface
        var menu = shapes.shapeMenu;   // its fields, each sending its edit to its setter
        (menu.inputX = UIInput(menu.gameObject, "ShapeX")).onEndEdit.AddListener(menu.SetupPosX);
        (menu.inputY = UIInput(menu.gameObject, "ShapeY")).onEndEdit.AddListener(menu.SetupPosY);
        (menu.inputWidth = UIInput(menu.gameObject, "ShapeWidth")).onEndEdit.AddListener(menu.SetupWidth);
        (menu.inputHeight = UIInput(menu.gameObject, "ShapeHeight")).onEndEdit.AddListener(menu.SetupHeight);
        (menu.inputRotation = UIInput(menu.gameObject, "ShapeRotation")).onEndEdit.AddListener(menu.SetupRotation);
        (menu.shapeSegments = UIInput(menu.gameObject, "ShapeSegments")).onEndEdit.AddListener(menu.SetSegments);
        (menu.inputP_width = UIInput(menu.gameObject, "PatternJointWidth")).onEndEdit.AddListener(menu.SetupPatternJointWidth);
        (menu.inputP_Rotation = UIInput(menu.gameObject, "PatternAngle")).onEndEdit.AddListener(menu.SetupPatternAngle);
        // a pattern material's row: the materials module's row (SceneMaterials.cs), its colour opening the pattern's chooser
        menu.patternGroup = UIObject(menu.gameObject, "patternGroup");
        var materialRow = roots.Find(r => r.name == "UGlobalParameters").GetComponent<UGlobalParameters>().planObjectGUI.materialsUIModule.matContGUIPrefab;
        menu.patternMatPrefab = Object.Instantiate(materialRow, menu.patternGroup.transform);
        var rowColor = menu.patternMatPrefab.GetComponent<MatContGUI>().colorImage.gameObject;
        Object.DestroyImmediate(rowColor.GetComponent<SceneCall>());
        rowColor.AddComponent<ScenePatternColor>();
        menu.patternMatPrefab.GetComponent<MatContGUI>().previewImage.GetComponent<SceneCall>().method = nameof(MatContGUI.CreateSimpleMatCatObj);   // its preview: a tile's material
        SceneFields(shapes, shapes.shapesUI, 2);
        SceneFields(menu, menu.gameObject, 1);   // the shape menu is made bare with the materials (SceneMaterials.cs)
        // the pattern's controls: paints or pattern, the pattern's list (its preview), its joint's colour, its shift arrows
        menu.patternToggle.onValueChanged.AddListener(menu.OnEnterPattern);
        menu.paintsToggle.onValueChanged.AddListener(menu.OnExitPattern);
        menu.patternPreviewImage.gameObject.AddComponent<Button>().onClick.AddListener(menu.ShowPattern);
        menu.jointColorImage.gameObject.AddComponent<Button>().onClick.AddListener(menu.ChooseJointColor);
        UIButton(menu.patternGroup, "ShiftLeft", "Text", () => menu.SetHorShift(-0.01f));
        UIButton(menu.patternGroup, "ShiftRight", "Text", () => menu.SetHorShift(0.01f));
        UIButton(menu.patternGroup, "ShiftDown", "Text", () => menu.SetVertShift(-0.01f));
        UIButton(menu.patternGroup, "ShiftUp", "Text", () => menu.SetVertShift(0.01f));
        // the window's walls plan button and its furniture toggle
        shapes.wallsPlanButtonCG.gameObject.AddComponent<Button>().onClick.AddListener(shapes.OnOpenWallsPlanMode);
        UIObject(shapes.shapesUI, "ShowFurniture").AddComponent<Toggle>().onValueChanged.AddListener(shapes.ShowFurnitureRoots);
        for (int i = 0; i < 9; i++)   // its pattern start corners, one a TextAnchor
        {
            var start = UIObject(menu.patternGroup, "PatternStart" + i).AddComponent<Toggle>();
            start.onValueChanged.AddListener(_ => menu.ChangePatternStart(start));
            menu.patternStartToggles.Add(start);
        }
        shapes.clickedGO = shapes.furnitureParent = null;   // the edited surface and its furniture's parent: set by ShowUI
        var line = shapes.wallOnMapPrefab.gameObject.AddComponent<UILineHoverChecker>();   // a wall of the room's map
        line.normalElemnt = shapes.wallOnMapPrefab;
        line.activeElement = UIObject(line.gameObject, "Active").AddComponent<UILines>();
        shapes.wallOnMapPrefab.gameObject.SetActive(false);
        var corner = UIObject(prefabs, "CornerUI");   // Resources "CornerUI": a corner's letter on the edited wall
        SceneFields(corner.AddComponent<CornerUI>(), corner, 0);
        Resources.Prefabs["CornerUI"] = corner;
        shapes.uiController.buttonPrefab.AddComponent<Toggle>();
        shapes.uiController.buttonPrefab.SetActive(false);
        shapes.shapeMenu.gameObject.SetActive(false);

        var setter = roots.Find(r => r.name == "MaterialSetterGUI").GetComponent<MaterialSetterGUI>();   // the shape menu's materials: the window's module
        if (setter.materialUIModule == null) setter.materialUIModule = roots.Find(r => r.name == "UGlobalParameters").GetComponent<UGlobalParameters>().planObjectGUI.materialsUIModule;

        // the object window's wall design button (its module is in the window, SceneWalls.cs), wired as the scene wires it
        var design = roots.Find(r => r.name == "UGlobalParameters").GetComponent<UGlobalParameters>().planObjectGUI.surfaceDesignUIModule;
        UIButton(design.designBlok, "WallDesignButton", "Text", design.OnEditModificableSurfacedObject);
    }

    static void Trigger(EventTrigger trigger, EventTriggerType id, UnityEngine.Events.UnityAction call)
    {
        var entry = new EventTrigger.Entry { eventID = id };
        entry.callback.AddListener(_ => call());
        trigger.triggers.Add(entry);
    }

    static GameObject ShapeTemplate(GameObject parent, string name, Shape.ShapeType type, float segments)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.SetActive(false);
        go.layer = LayerMask.NameToLayer("Furniture");   // the shapes' layer: a press on one picks it (ShapeDragger)
        go.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0.01f);
        var shape = go.AddComponent<Shape>();
        shape.shapeType = type;
        shape.segments = segments;
        return go;
    }

    static Transform ShapeMark(GameObject resizer, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(resizer.transform, false);
        return go.transform;
    }

    // The unset serialized fields of a scene object that hold UI: a GameObject, a transform, a uGUI, TMPro or the app's UI
    // component, each an object of the field's name under holder; the app's own modules get theirs (depth levels down);
    // not the shape a module shows, which it is given.
    static void SceneFields(MonoBehaviour target, GameObject holder, int depth)
    {
        foreach (var field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            var ft = field.FieldType;
            bool serialized = field.IsPublic ? (field.Attributes & FieldAttributes.NotSerialized) == 0 : field.IsDefined(typeof(SerializeField));
            if (!serialized || field.IsDefined(typeof(HideInInspector)) || field.GetValue(target) != null || ft == typeof(Shape)) continue;
            bool own = typeof(MonoBehaviour).IsAssignableFrom(ft) && ft.Assembly == typeof(ShapesUI).Assembly && !ft.IsAbstract;
            bool component = own || ft == typeof(CanvasGroup) || ft == typeof(Camera)
                || typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && (ft.Namespace == "UnityEngine.UI" || ft.Namespace == "TMPro");
            if (ft != typeof(GameObject) && ft != typeof(Transform) && ft != typeof(RectTransform) && !component) continue;
            if (own && depth == 0) continue;
            var go = UIObject(holder, field.Name);
            if (ft == typeof(GameObject)) field.SetValue(target, go);
            else if (!component) field.SetValue(target, go.transform);
            else
            {
                var c = go.AddComponent(ft);
                field.SetValue(target, c);
                if (own) SceneFields((MonoBehaviour)c, go, depth - 1);
            }
        }
    }
}

// A pattern material row's colour in the shape menu: a click opens the pattern's colour chooser for that row.
class ScenePatternColor : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData data) => ShapesUI.handler.shapeMenu.OnChooseMatColor(GetComponentInParent<MatContGUI>());
}
