// The start scene (see Scene.cs), its managers: the MonoBehaviours whose static handler the editing paths read and that
// no code creates, the cameras, the 2D plan's "MainPlane", and the serialized fields the plan's paths read without a check,
// each in its plainest working form (a uGUI window as plain GameObjects, a prefab as an inactive template).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

static partial class Program
{
    // One scene object each; their Awake sets the handler that the editing paths read.
    static readonly System.Type[] SceneManagers =
    {
        typeof(ErrorManager), typeof(PlanManager), typeof(MouseControl), typeof(MouseModeManager), typeof(MultiselectManager),
        typeof(HotKeysManager), typeof(FloorsManager), typeof(EndDragLotFunctions), typeof(LoadManager), typeof(MaterialsManager),
        typeof(SubstrateControl), typeof(ShapesUI), typeof(DragManager), typeof(Controls3DManager), typeof(SpaceLimiter),
        typeof(UITHintManager), typeof(ProgressBarManager), typeof(ReleaseNoteManager), typeof(ScreenShotManager), typeof(POPGui),
        typeof(CustomPlanColors), typeof(UploadCallbackHandler), typeof(CamerasManager),
    };

    // The managers' objects and the main camera's scripts, added to the scene's roots (all still inactive).
    static void LoadSceneManagers(List<GameObject> roots, GameObject camera)
    {
        var cam = camera.GetComponent<Camera>();   // the 2D plan's view: orthographic, looking down on the floor plane
        cam.orthographic = true;
        cam.orthographicSize = 10f;
        camera.transform.SetPositionAndRotation(new Vector3(0f, 50f, 0f), Quaternion.LookRotation(-Vector3.up, Vector3.forward));
        camera.AddComponent<CameraControl>();
        camera.AddComponent<MouseOrbit>().enabled = false;   // the 3D orbit, on in 3D only (URGui.ActivateCameraControl)

        // the floor plane that FUtilities.ScreenPointToPlanePos raycasts; GraphicSetting.ShowGrid shows or hides its renderer
        var plane = new GameObject("MainPlane") { tag = "MainPlane", layer = LayerMask.NameToLayer("MainPlane") };
        plane.AddComponent<BoxCollider>().size = new Vector3(1000f, 0f, 1000f);
        plane.AddComponent<MeshRenderer>();
        roots.Add(plane);

        var ui = roots.Find(r => r.name == "UITMain");   // the main document's panel settings, shared with the action windows' document
        var panelSettings = ScriptableObject.CreateInstance<UnityEngine.UIElements.PanelSettings>();
        ui.GetComponent<UnityEngine.UIElements.UIDocument>().panelSettings = panelSettings;
        ui.GetComponent<UITMain>().actWindows.panelSettings = panelSettings;   // the action windows' document (Scene.cs)
        GlobalParameters(roots.Find(r => r.name == "UGlobalParameters").GetComponent<UGlobalParameters>(), roots);

        foreach (var type in SceneManagers)
        {
            var go = new GameObject(type.Name);
            go.SetActive(false);
            ManagerObjects(go.AddComponent(type), roots);   // may put the object under a parent of its own
            roots.Add(go);
        }
    }

    // The scene objects a manager's paths read (the manager is not awake yet).
    static void ManagerObjects(Component manager, List<GameObject> roots)
    {
        switch (manager)
        {
            case SubstrateControl substrate:
                Substrate(substrate, roots);
                break;
            case FloorsManager floors:
                Floors(floors);
                break;
            case Controls3DManager controls:   // the 3D gizmo's panel (closed): position, rotation and size fields, arrows
                var gui = controls.control3dGUI = UIObject(manager.gameObject, "Controls3DGUI").AddComponent<Controls3DGUI>();
                gui.gameObject.SetActive(false);
                gui.xPos = UIInput(gui.gameObject, "xPos"); gui.yPos = UIInput(gui.gameObject, "yPos"); gui.zPos = UIInput(gui.gameObject, "zPos");
                gui.xRot = UIInput(gui.gameObject, "xRot"); gui.yRot = UIInput(gui.gameObject, "yRot"); gui.zRot = UIInput(gui.gameObject, "zRot");
                gui.xSize = UIInput(gui.gameObject, "xSize"); gui.ySize = UIInput(gui.gameObject, "ySize"); gui.zSize = UIInput(gui.gameObject, "zSize");
                gui.zRotCG = gui.zRot.gameObject.AddComponent<CanvasGroup>();
                gui.GUIArrows = gui.arrowsParent = UIObject(gui.gameObject, "Arrows");
                gui.xTr = UIArrow(gui.arrowsParent, "xMove"); gui.yTr = UIArrow(gui.arrowsParent, "yMove"); gui.zTr = UIArrow(gui.arrowsParent, "zMove");
                gui.xScale = UIArrow(gui.arrowsParent, "xScale"); gui.yScale = UIArrow(gui.arrowsParent, "yScale"); gui.zScale = UIArrow(gui.arrowsParent, "zScale");
                var rotation = UIObject(gui.arrowsParent, "Rotation");
                gui.xRotation = UIArrow(rotation, "xRotation"); gui.yRotation = UIArrow(rotation, "yRotation"); gui.zRotation = UIArrow(rotation, "zRotation");
                break;
            case ShapesUI shapes:   // the surface shapes editor's window, closed
                shapes.shapesUI = UIObject(manager.gameObject, "ShapesWindow");
                shapes.cg = shapes.shapesUI.AddComponent<CanvasGroup>();
                shapes.shapesUI.SetActive(false);
                break;
            case UITHintManager hints:   // hints show in the main UI document
                hints.myDoc = roots.Find(r => r.name == "UITMain").GetComponent<UnityEngine.UIElements.UIDocument>();
                hints.elements = UXMLElements.DefaultElements;
                break;
            case ProgressBarManager progress:   // the progress window: its caption and the step images it clones
                progress.n_Parent = UIObject(manager.gameObject, "Progress");
                progress.n_Parent.SetActive(false);
                progress.n_Text = UIText(progress.n_Parent, "Caption").GetComponent<Text>();
                progress.n_Image = UIObject(progress.n_Parent, "Step");
                progress.n_Image.AddComponent<Image>();
                break;
        }
    }

    // SubstrateControl: in the plan, beside its two scale points, the link line and the controls; its panel (closed) with
    // the about text, the plan recognition button, the eye toggle, the preview, the rotation and scale fields.
    static void Substrate(SubstrateControl substrate, List<GameObject> roots)
    {
        var tool = new GameObject("SubstrateTool");
        tool.SetActive(false);
        roots.Add(tool);
        substrate.transform.SetParent(tool.transform, false);
        substrate.point1 = new GameObject("Point1").transform;
        substrate.point2 = new GameObject("Point2").transform;
        substrate.point1.SetParent(tool.transform, false);
        substrate.point2.SetParent(tool.transform, false);
        substrate.linkLine = UIObject(tool, "Link").AddComponent<UI3DLine>();
        substrate.controls = UIObject(tool, "Controls");
        var panel = substrate.substrateObj = UIObject(substrate.gameObject, "SubstratePanel");
        ((RectTransform)panel.transform).sizeDelta = new Vector2(300f, 300f);
        panel.SetActive(false);
        substrate.myCg = panel.AddComponent<CanvasGroup>();
        substrate.about = UIText(panel, "About");
        substrate.aiButton = UIObject(panel, "RecognizeButton");
        substrate.aiButton.AddComponent<Button>().onClick.AddListener(substrate.SendSubstrateToAI);
        UIObject(substrate.aiButton, "Caption").AddComponent<TMPro.TextMeshProUGUI>();
        substrate.showSubstr = UIObject(panel, "ShowSubstrate").AddComponent<Toggle>();
        substrate.prev = UIObject(UIObject(panel, "Preview"), "Image").AddComponent<Image>();
        substrate.i_rotation = UIObject(panel, "Rotation").AddComponent<InputField>();
        substrate.i_scale = UIObject(panel, "Scale").AddComponent<InputField>();
    }

    // FloorsManager's floors window (closed): the list's toggle group, the "whole house" toggle and a floor's button template.
    static void Floors(FloorsManager floors)
    {
        var window = UIObject(floors.gameObject, "Floors");
        window.SetActive(false);
        var list = UIObject(window, "FloorsList");
        floors.flTG = list.AddComponent<ToggleGroup>();
        floors.allHouse = UIObject(window, "AllHouse");
        floors.allHouseToggle = floors.allHouse.AddComponent<Toggle>();
        floors.allHouseToggle.onValueChanged.AddListener(floors.allHouse.AddComponent<FloorController>().OnShowAllHouse);
        var floor = floors.flObj = UIObject(list, "Floor");
        floor.SetActive(false);
        var button = floor.AddComponent<FloorController>();
        button.myToggle = floor.AddComponent<Toggle>();
        button.myField = UIObject(floor, "Name").AddComponent<TMPro.TMP_InputField>();
        button.up_b = UIObject(floor, "Up").AddComponent<Button>();
        button.down_b = UIObject(floor, "Down").AddComponent<Button>();
        button.delete_b = UIObject(floor, "Delete").AddComponent<Button>();
        FloorsControls(floors);   // SceneFloors.cs
    }

    // A uGUI input field with its text child, which shows its value.
    static InputField UIInput(GameObject parent, string name)
    {
        var input = UIObject(parent, name).AddComponent<InputField>();
        Serialized(input, ("m_TextComponent", UIText(input.gameObject, "Text").GetComponent<Text>()));
        return input;
    }

    static RectTransform UIArrow(GameObject parent, string name)
    {
        var go = UIObject(parent, name);
        go.AddComponent<Button>();
        return (RectTransform)go.transform;
    }

    // UGlobalParameters' scene fields: the plan's UI (labels, option controls, drawers' controls), its prefabs and colours.
    static void GlobalParameters(UGlobalParameters p, List<GameObject> roots)
    {
        var prefabs = new GameObject("Prefabs");   // inactive holder: its children are templates, their clones active
        prefabs.SetActive(false);
        p.simpleLabel = new GameObject("SimpleLabel");   // a wall's size: world text
        p.simpleLabel.transform.SetParent(prefabs.transform, false);
        p.simpleLabel.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("TextMeshPro/Distance Field"));   // the text's material, which WallSizesManager colours
        p.simpleLabel.AddComponent<TMPro.TextMeshPro>();

        var planUI = new GameObject("PlanUI", typeof(RectTransform));   // the screen canvas over the plan
        planUI.SetActive(false);
        planUI.AddComponent<Canvas>();
        planUI.AddComponent<CanvasScaler>();
        planUI.AddComponent<GlobalUIScaleWatcher>();   // the settings' interface size scales it
        roots.Add(planUI);
        var labels = UIObject(planUI, "PlanLabels");   // URGui shows it in 2D
        p.typeLabelPrefab = Template(labels, "TypeLabel");
        p.typeLabelPrefab.AddComponent<GUIElementSetter>();
        UIText(p.typeLabelPrefab, "Text");
        p.tooltipPrefab = Template(planUI, "Tooltip");
        UIText(p.tooltipPrefab, "Text");
        var controls = UIObject(planUI, "PlanControls");   // the option controls of the selected plan object
        p.resizeOptionCPrefab = Template(controls, "ResizeOption");
        p.resizeOptionCPrefab.AddComponent<ResizeOptionController>();
        p.resizeOptionCPrefab_small = Template(controls, "ResizeOptionSmall");
        p.resizeOptionCPrefab_small.AddComponent<ResizeOptionController>();
        p.widthOptionCPrefab = Template(controls, "WidthOption");
        p.widthOptionCPrefab.AddComponent<WidthOptionController>();
        p.rotateOptionCPrefab = Template(controls, "RotateOption");
        var rotate = p.rotateOptionCPrefab.AddComponent<RotateOptionController>();
        rotate.line = UIObject(p.rotateOptionCPrefab, "Line").AddComponent<UILines>();
        rotate.line.points = new Vector2[2];
        controls.AddComponent<Canvas>();   // the resize handles (corner and edge) and the rotate handle take the pointer (the rest of
        controls.AddComponent<GraphicRaycaster>();   // the plan's UI lets it through): press, drag and release go to their controller's mouse handlers
        rotate.line.raycastTarget = false;   // the rotate handle's line only shows
        foreach (var handle in new[] { p.resizeOptionCPrefab, p.resizeOptionCPrefab_small, p.rotateOptionCPrefab })
        {
            handle.AddComponent<Image>();
            ((RectTransform)handle.transform).sizeDelta = new Vector2(16f, 16f);
            handle.AddComponent<SceneMouseHandle>();
        }
        p.openDirPrefab = Template(controls, "OpenDirOption");
        p.openDirPrefab.AddComponent<OpenDirectOptionController>();

        var dim = p.dimLineControlDrawer = UIObject(planUI, "DimLineControls").AddComponent<DimLineControlDrawer>();
        dim.gameObject.SetActive(false);
        dim.p1 = (RectTransform)UIObject(dim.gameObject, "P1").transform;
        dim.p2 = (RectTransform)UIObject(dim.gameObject, "P2").transform;
        dim.indentPoint = (RectTransform)UIObject(dim.gameObject, "Indent").transform;
        var pLine = p.pLineControlDrawer = UIObject(planUI, "PolyLineControls").AddComponent<PolyLineControlDrawer>();
        pLine.gameObject.SetActive(false);
        pLine.pointControlPrefab = Template(pLine.gameObject, "Point");
        pLine.middleControlPrefab = Template(pLine.gameObject, "Middle");
        var frame = p.shapeFrameDrawer = UIObject(planUI, "ShapeFrame").AddComponent<ShapeFrameDrawer>();
        frame.gameObject.SetActive(false);
        frame.line = UIObject(frame.gameObject, "Line").AddComponent<UILines>();
        frame.rotLine = UIObject(frame.gameObject, "RotLine").AddComponent<UILines>();
        frame.topleft = UIArrow(frame.gameObject, "TopLeft"); frame.topright = UIArrow(frame.gameObject, "TopRight");
        frame.botleft = UIArrow(frame.gameObject, "BotLeft"); frame.botright = UIArrow(frame.gameObject, "BotRight");
        frame.rotation = UIArrow(frame.gameObject, "Rotation");
        p.tableFrameDrawer = UIObject(planUI, "TableFrame").AddComponent<TableFrameDrawer>();
        var upload = p.imageUploadHelper = UIObject(planUI, "ImageUpload").AddComponent<ImageUploadHelper>();
        upload.gameObject.SetActive(false);
        upload.caption = UIObject(upload.gameObject, "Caption").AddComponent<TMPro.TextMeshProUGUI>();
        UIButton(upload.gameObject, "FromPC", "Text", upload.UploadFromPC);
        upload.fromCatButton = UIButton(upload.gameObject, "FromCatalog", "Text", upload.UploadFromCatalog);
        UIButton(upload.gameObject, "ByLink", "Text", upload.UploadByLink);
        UIButton(upload.gameObject, "Close", "Text", upload.OnClose);

        p.planObjectGUI = UIObject(planUI, "PlanObjectGUI").AddComponent<PlanObjectGUI>();   // the object settings window, closed
        p.planObjectGUI.gameObject.SetActive(false);
        p.hcp = UIObject(planUI, "HiddenControlPanel").AddComponent<HiddenControlPanel>();   // the developer panel, closed
        p.hcp.gameObject.SetActive(false);
        p.hcp.urListObject = UIObject(p.hcp.gameObject, "URList");

        // "living room" is the room colour the code falls back to, "custom" the entry RoomTypeSelector treats apart;
        // the server's room types replace the list (ProjectInicializator)
        p.planColorsNames = new List<string> { "living room", "custom" };
        p.eWallHeight = 1f;   // a balcony's wall: a plain 1 m
        var plan = new PlanColorSet();   // the plan's colours as the default colour set holds them (CustomPlanColors.ApplyPlanColorSet)
        p.wallColor = plan.walls; p.doorColor = plan.doors; p.windowColor = plan.windows; p.balkonWall = plan.balkonWalls;
        p.furnitureColor = plan.furniture; p.floorPlanColor = plan.floor;
        // the rest, plain values: a blue for selection and hover, a red for wrong places, greys
        p.commonBlue = p.selectedColor = p.hoverColor = p.multiSelectColor = new Color(0.2f, 0.6f, 1f);
        p.altSelectedColor = p.shiftColor = p.dragHintColor = new Color(0.1f, 0.4f, 0.8f);
        p.wrongColor = p.wrongInputColor = new Color(0.9f, 0.2f, 0.2f);
        p.commonGrey = p.disabledColor = p.downWallsColor = p.downWallObjectsColor = p.uncutedColor = new Color(0.5f, 0.5f, 0.5f);
        p.light_grey = new Color(0.85f, 0.85f, 0.85f);
        p.pointColor = Color.black;
    }

    // A scene template: inactive, its clones are activated by the code that makes them.
    static GameObject Template(GameObject parent, string name)
    {
        var go = UIObject(parent, name);
        go.SetActive(false);
        return go;
    }
}

// A plan option handle's pointer, as its prefab's trigger hands it on: press, drag and release to the controller's
// OnMouseDown, OnMouseDrag and OnMouseUp.
class SceneMouseHandle : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IDragHandler, UnityEngine.EventSystems.IPointerUpHandler
{
    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData data) => SendMessage("OnMouseDown");
    public void OnDrag(UnityEngine.EventSystems.PointerEventData data) => SendMessage("OnMouseDrag");
    public void OnPointerUp(UnityEngine.EventSystems.PointerEventData data) => SendMessage("OnMouseUp");
}
