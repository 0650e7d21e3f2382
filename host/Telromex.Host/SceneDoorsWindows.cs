// The start scene (see Scene.cs), what only the doors' and windows' paths read: the caption of each room side in the settings
// window's belonging module (the room on either side of the selected door or window), its size fields wired to the input
// module's methods as the scene wires them, and the window editor (WECommonGUI, its closed editor window with WEditorUI,
// its camera, dragger and the templates of its points, lines, sections, moldings and sill; its tool buttons, preset, size
// fields, 2D/3D toggles, undo, redo and close buttons, profiles' list, a pane's type and opening menu, a molding's size
// fields and the molding net's window wired to the editor's methods), whose create-lot window saves or updates the window.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

static partial class Program
{
    /// <summary>
    /// Needs a root named UGlobalParameters with that component; Find gives null without it and
    /// this first line throws. The editor and its camera join the roots only at the end.
    /// </summary>
    static void LoadSceneDoorsWindows(List<GameObject> roots)
    {
        var gui = roots.Find(r => r.name == "UGlobalParameters").GetComponent<UGlobalParameters>().planObjectGUI;
        foreach (var toggle in new[] { gui.holeBelongModule.belongingToggle1, gui.holeBelongModule.belongingToggle2 })
        {
            var caption = UIObject(toggle.gameObject, "Caption");
            caption.AddComponent<GUIElementSetter>().shouldCollectElements = true;
            UIText(caption, "roomcaption");
        }
        var input = gui.inputModule;
        input.widthInput.onEndEdit.AddListener(input.SetupWidth);
        input.heightInput.onEndEdit.AddListener(input.SetupHeight);
        input.overFloorInput.onEndEdit.AddListener(input.SetupOverFloor);

        var editor = new GameObject("WindowEditor", typeof(RectTransform));
        var we = editor.AddComponent<WECommonGUI>();
        we.editorUI = UIObject(editor, "EditorUI");
        we.editorUI.SetActive(false);
        // Added while EditorUI is inactive, so WEditorUI's Awake waits until the editor opens and
        // finds the fields set below already in place.
        we.weditorUI = we.editorUI.AddComponent<WEditorUI>();
        var typeWindow = UIObject(we.editorUI, "SectionTypeWindow");   // a pane's type menu, opened by a right click on the pane
        typeWindow.SetActive(false);
        // Set before Fill(we.weditorUI), which skips fields that already hold an object, so the
        // menu stays the one in SectionTypeWindow; the same holds for every field set between here
        // and Fill.
        we.weditorUI.sectionTypeMenu = (RectTransform)UIObject(typeWindow, "SectionTypeMenu").transform;
        var ui = we.weditorUI;
        ui.createLotWindow = UIObject(we.editorUI, "createLotWindow");
        ui.updateLotButton = UIButton(ui.createLotWindow, "UpdateLotButton", "Text", ui.UpdateCurrentLot);   // shown for the lot the editor opened
        ui.uButton = UIButton(we.editorUI, "UndoButton", "Text", we.Undo).GetComponent<Button>();   // the editor's own undo stack
        ui.rButton = UIButton(we.editorUI, "RedoButton", "Text", we.Redo).GetComponent<Button>();
        ui.maldingEditor = UIObject(we.editorUI, "MaldingEditor");   // a molding's size fields, opened by a click on the molding
        ui.maldingEditor.SetActive(false);
        (ui.maldingWidth = UIInput(ui.maldingEditor, "MaldingWidth")).onEndEdit.AddListener(ui.SetMaldingWidth);
        (ui.maldingDepth = UIInput(ui.maldingEditor, "MaldingDepth")).onEndEdit.AddListener(ui.SetMaldingDepth);
        var profiles = UIObject(we.editorUI, "Profiles");   // the profiles' list: a button for each, which passes itself
        profiles.SetActive(false);
        ui.profButton = Template(profiles, "Profile");
        // A persistent listener, since the list's buttons are copies of this template and a
        // listener added with AddListener is not copied with it.
        PersistentListener(ui.profButton.AddComponent<Button>().onClick, ui.profButton.ChooseThisProfile);
        // The list starts with this one profile.
        ui.profiles = new List<WEditorUI.WEProfile> { new WEditorUI.WEProfile { alias = "pvc70", tex = Resources.Load<Texture2D>("Icons/blank") } };
        // After the fields set above, which it keeps, and before lotTypeDD, t_2d and t_3d are read
        // below, which are left for it to make.
        Fill(we.weditorUI);
        // Each pass of a foreach has its own loop variables, so each lambda keeps its own type:
        // WindowSection 0, DoorSection 1. These and the opening buttons share one menu, and each
        // button closes it after setting.
        foreach (var (name, type) in new[] { ("WindowSection", 0), ("DoorSection", 1) })
            UIButton(we.weditorUI.sectionTypeMenu.gameObject, name, "Text", () => { we.weditorUI.SetSectionType(type); we.weditorUI.CloseSectionTypeMenu(); });
        foreach (var (name, type) in new[] { ("OpenClosed", 0), ("OpenTop", 1), ("OpenLeft", 2), ("OpenRight", 3), ("OpenTopLeft", 4), ("OpenTopRight", 5) })
            UIButton(ui.sectionTypeMenu.gameObject, name, "Text", () => { ui.SetSectionOpenType(type); ui.CloseSectionTypeMenu(); });   // how the pane opens
        UIButton(we.editorUI, "ChooseProfileButton", "Text", ui.ChooseProfile);
        UIButton(we.editorUI, "CreateLotButton", "Text", we.weditorUI.OnCreateLot);   // the editor's save: the create-lot window
        UIButton(we.weditorUI.createLotWindow, "OkButton", "Text", we.weditorUI.CreateLot);
        UIButton(we.editorUI, "ExitEditorButton", "Text", we.ExitFromEditor);   // asks first when the window changed since its save
        we.weditorUI.lotTypeDD.onValueChanged.AddListener(we.weditorUI.OnTypeChange);
        var camera = new GameObject("WindowEditorCamera");
        camera.SetActive(false);
        // Orthographic for the 2D view; from z -10 the camera looks along +z at the window, whose
        // points lie at z 0, as in the preset.
        we.myCam = camera.AddComponent<Camera>();
        we.myCam.orthographic = true;
        camera.transform.position = new Vector3(0f, 0f, -10f);
        we.dragger = editor.AddComponent<WEDragger>();
        // Off until the editor needs it; a disabled behaviour gets no Update.
        we.dragger.enabled = false;
        // templates: the new points, lines and sections are their copies beside them; the 3D view hides the 2D view's own
        // objects (objectsGo) and builds the window from the points and lines, so these stay beside it
        we.objectsGo = UIObject(editor, "Objects");
        var window = UIObject(editor, "Window");
        we.point = Template(UIObject(window, "Points"), "Point");
        we.lines = UIObject(window, "Lines");
        we.line = Template(we.lines, "Line");
        Fill(we.line.AddComponent<WELine>());
        we.sections = UIObject(window, "Sections");
        we.sectionPrefab = Template(we.sections, "Section");
        we.sUnionPrefab = Template(we.sections, "Union");
        foreach (var section in new[] { we.sectionPrefab.AddComponent<WESection>(), we.sUnionPrefab.AddComponent<WESection>() })
        {
            Fill(section);
            // Fill(section) must come first: it makes sizeHint and the three shapes these lines
            // use.
            UIText(section.sizeHint, "Text");   // the size shown while its lines are dragged
            section.leftShape.points = section.rightShape.points = section.topShape.points = new Vector3[3];   // the opening's mark, a triangle
        }
        var maldings = UIObject(we.objectsGo, "Maldings");
        we.h_maldingGO = Template(maldings, "HMalding");
        we.v_maldingGO = Template(maldings, "VMalding");
        foreach (var (molding, along) in new[] { (we.h_maldingGO, Vector3.right), (we.v_maldingGO, Vector3.up) })
        {   // a molding: its ends, and the strip between them that takes the section under it and stretches to its lines
            var strip = UIObject(molding, "Malding").AddComponent<WEMalding>();
            strip.tTransform = strip.transform;
            strip.start = UIObject(molding, "Start");
            // The start sits one unit along the molding's axis and the end one unit back: (1, 0,
            // 0) and (-1, 0, 0) for a horizontal one, (0, 1, 0) and (0, -1, 0) for a vertical one.
            strip.start.transform.localPosition = along;
            strip.end = UIObject(molding, "End");
            strip.end.transform.localPosition = -along;
            // Persistent for the same reason as the profile button, so copies of the template keep
            // it.
            PersistentListener(strip.gameObject.AddComponent<Button>().onClick, strip.ShowUI);   // a click on it opens its size fields
            Fill(strip);
        }
        we.sillGO = Template(maldings, "Sill");
        var sill = we.sillGO.AddComponent<WESill>();
        sill.tTransform = sill.transform;
        sill.boxCollider = we.sillGO.AddComponent<BoxCollider>();
        Fill(sill);
        // After Fill(sill), which makes the frame these points go on.
        sill.frame.points = new Vector3[4];
        // The project must define these layer names; NameToLayer gives -1 for an unknown name,
        // outside the 0-31 a layer can take.
        we.point.layer = LayerMask.NameToLayer("SimplePoint");   // the layers the editor's raycasts take them on; a point is a small ball
        // SphereCollider's default radius of 0.5, scaled by 0.05, gives 0.025: a ball 0.05 across.
        we.point.transform.localScale = Vector3.one * 0.05f;
        we.point.AddComponent<SphereCollider>();
        we.line.layer = LayerMask.NameToLayer("2DWalls");
        we.sectionPrefab.layer = we.sUnionPrefab.layer = LayerMask.NameToLayer("Additional");
        // After the templates above are set, which it keeps, and before horInpit and vertInput,
        // which it makes, get their listeners.
        Fill(we);
        // Fill also gives an unset serialized GameObject field an object of its name; null puts
        // this one back to no window built.
        we.windowGO = null;   // the built window, none yet
        we.horInpit.onEndEdit.AddListener(we.SetHorSize);
        we.vertInput.onEndEdit.AddListener(we.SetVertSize);
        // the tool buttons: a line's pressed, then a click where it goes; a molding's or the sill's pressed with the mouse where
        // it goes (their drag from the button ends when the mouse button is up)
        var tools = UIObject(we.editorUI, "Tools");
        GameObject verticalIcon = UIObject(tools, "VerticalLineIcon"), horizontalIcon = UIObject(tools, "HorizontalLineIcon"), sillIcon = UIObject(tools, "SillIcon");
        // The icon is declared inside the loop, so each button's lambda keeps its own; VertMalding
        // gives VertMaldingIcon and VertMaldingButton.
        foreach (var name in new[] { "VertMalding", "HorMalding" })   // a molding's icon: its guide line shows while it is dragged
        {
            var icon = UIObject(tools, name + "Icon");
            icon.AddComponent<Image>();
            UIObject(icon, "Guide").AddComponent<UILine>().gameObject.SetActive(false);
            UIButton(tools, name + "Button", "Text", () => we.OnStartCreateMalding(icon));
        }
        UIButton(tools, "VerticalLineButton", "Text", () => we.StartCreateVerticalLine(verticalIcon));
        UIButton(tools, "HorizontalLineButton", "Text", () => we.StartCreateHorizontalLine(horizontalIcon));
        UIButton(tools, "SillButton", "Text", () => we.OnStartCreateSill(sillIcon));
        var netIcon = UIObject(tools, "MaldingNetIcon");   // the molding net: pressed with the mouse in a pane, its window's counts fill the pane
        UIButton(tools, "MaldingNetButton", "Text", () => we.OnStartCreateMaldingNet(netIcon));
        var net = UIObject(we.editorUI, "MaldingNetWindow");
        net.SetActive(false);
        we.createMaldingnetUI = net.AddComponent<CreateMaldingNetUI>();
        we.createMaldingnetUI.vertInput = UIInput(net, "NetVertInput");
        we.createMaldingnetUI.horInput = UIInput(net, "NetHorInput");
        UIButton(net, "CreateNetButton", "Text", we.createMaldingnetUI.CreateNet);
        // Declared first because a lambda can't read a local in its own initializer; by the time
        // of a click it holds the button.
        GameObject preset = null;   // a preset: clicked, it replaces the window (after the balloon)
        preset = UIButton(tools, "PresetTwoPanes", "Text", () => we.weditorUI.OnClickPreset(preset));
        // The one preset, TwoPanes: its points lie at x -0.6, 0 and 0.6 and y -0.7 and 0.7, so 1.2
        // wide and 1.4 high, split at x 0 by the line from point 3 to point 6.
        we.weditorUI.presets = new List<WEditorUI.WEPreset> { new WEditorUI.WEPreset { _g = preset, _s = TwoPanes } };
        var views = we.editorUI.AddComponent<ToggleGroup>();   // the 2D and 3D view toggles, one of them on
        // The cast gives the first method group a delegate type, so the tuple array's element type
        // can be inferred.
        foreach (var (toggle, onChange, on) in new[] { (we.weditorUI.t_2d, (UnityEngine.Events.UnityAction<bool>)we.weditorUI.On2DToggleChange, true), (we.weditorUI.t_3d, we.weditorUI.On3DToggleChange, false) })
        {
            // Set before the listener is added, so setting it doesn't run On2DToggleChange.
            toggle.isOn = on;
            toggle.group = views;
            toggle.onValueChanged.AddListener(onChange);
        }
        we.orbit = camera.AddComponent<MouseOrbit>();   // the 3D view's orbit about the window and its shading, on in 3D only
        we.orbit.enabled = false;
        we.orbit.target = new GameObject("WindowEditorTarget").transform;
        we.ssao = camera.AddComponent<SSAOEffect>();
        we.ssao.enabled = false;
        roots.Add(editor);
        roots.Add(camera);
    }

    // The preset: a 1.2 × 1.4 m window of two panes, as FSParametricHole.Serialize writes it.
    const string TwoPanes = "{\"version\":2,\"profileAlias\":\"sid\",\"sections\":[{\"id\":14,\"pids\":[2,1,6,3],\"lids\":[7,12,13,8]},{\"id\":15,\"pids\":[4,3,6,5],\"lids\":[9,13,11,10]}],\"outContourIDS\":[1,2,3,4,5,6]," +
        "\"points\":[{\"id\":1,\"pos\":{\"x\":-0.6,\"y\":-0.7,\"z\":0}},{\"id\":2,\"pos\":{\"x\":-0.6,\"y\":0.7,\"z\":0}},{\"id\":3,\"pos\":{\"x\":0,\"y\":0.7,\"z\":0}}," +
        "{\"id\":4,\"pos\":{\"x\":0.6,\"y\":0.7,\"z\":0}},{\"id\":5,\"pos\":{\"x\":0.6,\"y\":-0.7,\"z\":0}},{\"id\":6,\"pos\":{\"x\":0,\"y\":-0.7,\"z\":0}}]," +
        "\"lines\":[{\"id\":7,\"type\":0,\"sID\":1,\"eID\":2},{\"id\":8,\"type\":1,\"sID\":2,\"eID\":3},{\"id\":9,\"type\":1,\"sID\":3,\"eID\":4},{\"id\":10,\"type\":0,\"sID\":4,\"eID\":5}," +
        "{\"id\":11,\"type\":1,\"sID\":5,\"eID\":6},{\"id\":12,\"type\":1,\"sID\":6,\"eID\":1},{\"id\":13,\"type\":0,\"sID\":3,\"eID\":6}]}";

    // A scene object's unset serialized fields of a UI type (a GameObject, a transform, a canvas group, a uGUI component, the
    // app's 3D lines) as objects of the field's name under it, with that component.
    static void Fill(MonoBehaviour owner)
    {
        // With these flags GetFields leaves out private fields declared in base classes, so those
        // stay unset.
        foreach (var field in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            var ft = field.FieldType;
            // Unity's rule: a public field unless marked [NonSerialized], a non-public one only
            // with [SerializeField].
            bool serialized = field.IsPublic ? (field.Attributes & FieldAttributes.NotSerialized) == 0 : field.IsDefined(typeof(SerializeField));
            // UnityEngine.Object's != is overloaded, so a destroyed object counts as unset and is
            // replaced; a field holding a live object is left.
            if (!serialized || field.GetValue(owner) is Object o && o != null) continue;
            // Image, Button or InputField fields get their component; an abstract type such as
            // Graphic, and the TMPro types, are skipped, so those fields stay null.
            bool component = ft == typeof(CanvasGroup) || ft == typeof(UI3DLines) || ft == typeof(MeshRenderer)
                || typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && ft.Namespace == "UnityEngine.UI";
            if (ft != typeof(GameObject) && ft != typeof(Transform) && ft != typeof(RectTransform) && !component) continue;
            // The child takes the field's name, so a field sizeHint becomes an object named
            // "sizeHint".
            var go = UIObject(owner.gameObject, field.Name);
            if (ft == typeof(GameObject)) field.SetValue(owner, go);
            else if (!component) field.SetValue(owner, go.transform);
            else field.SetValue(owner, go.AddComponent(ft));
            if (ft == typeof(InputField)) Serialized(go.GetComponent<InputField>(), ("m_TextComponent", UIText(go, "Text").GetComponent<Text>()));   // it shows its value
        }
    }

    // A profile's button of the editor's list: the copy made for a profile passes itself (the prefab's listener with the button as its argument).
    static void ChooseThisProfile(this GameObject button) => WEditorUI.handler.OnProfileChoose(button);
}
