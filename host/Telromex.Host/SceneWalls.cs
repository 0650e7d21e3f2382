// The start scene (see Scene.cs), what only the walls' paths read (draw walls and rooms, edit walls and points, snapping):
// the size label's material, the floor plane's height, the plan's screen canvas with the typed size input of contour mode (a Resources prefab).
// Prefabs are templates under an inactive holder: the template itself is active, as a prefab asset is, so Instantiate
// gives an active copy whose Awake runs, while the template stays out of the running scene.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

static partial class Program
{
    static void LoadSceneWalls(List<GameObject> roots)
    {
        var prefabs = new GameObject("WallsPrefabs");
        prefabs.SetActive(false);
        var ugp = roots.Find(r => r.name == "UGlobalParameters").GetComponent<UGlobalParameters>();

        // the size label's material, whose colour WallSizesManager.CreateWallSizeDrawer sets
        ugp.simpleLabel.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("TextMeshPro/Distance Field"));

        // the floor plane lies under the plan's walls (0 to -0.01) and rooms' floors (-0.1), so that the mouse meets them
        // first (their hover, selection and drag); the plane's own hits are taken at the floor's level (ScreenPointToPlanePos)
        roots.Find(r => r.name == "MainPlane").transform.position = new Vector3(0f, -0.2f, 0f);

        // PlanManager's canvas over the plan (screen space), where the typed size input of contour mode shows
        var canvas = new GameObject("PlanInputCanvas", typeof(RectTransform));
        // Overlay mode draws the inputs over the plan with no camera to assign.
        canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        // Without a raycaster the canvas's UI gets no pointer events, so the typed size input
        // could not be clicked.
        canvas.AddComponent<GraphicRaycaster>();
        roots.Find(r => r.name == "PlanManager").GetComponent<PlanManager>().parentOn3DCanvas = UIObject(canvas, "Inputs");
        roots.Add(canvas);

        // Resources "CapTextInput" (PlanManager.CreateInputForSize): the caption, the input field and its units
        var capInput = UIObject(prefabs, "CapTextInput");
        UIObject(capInput, "Caption").AddComponent<TMPro.TextMeshProUGUI>();
        var input = UIObject(capInput, "Input");
        input.AddComponent<Image>();
        input.AddComponent<InputField>();
        UIText(input, "Units").AddComponent<NumTypeChanger>();
        // The prefab is registered only once its children exist, so each copy holds the caption,
        // the input and its units.
        Resources.Prefabs["CapTextInput"] = capInput;

        // The window is built after the canvas, since the bend handle is placed on it.
        PlanObjectWindow(ugp.planObjectGUI, prefabs, canvas);
    }

    // PlanObjectGUI, the settings window of walls and rooms (and of the other plan objects the new window leaves to it):
    // its scroll, caption and icon, and its modules, each showing for its kind of object; the toggles, the wall's length,
    // width and height fields and its bend button wired to their modules' methods as the scene wires them
    static void PlanObjectWindow(PlanObjectGUI gui, GameObject prefabs, GameObject planCanvas)
    {
        var window = gui.gameObject;
        gui.cgRoot = window.AddComponent<CanvasGroup>();
        gui.windowCaption = UIObject(window, "Caption").AddComponent<TMPro.TextMeshProUGUI>();
        gui.favIcon = UIObject(window, "FavIcon").AddComponent<Image>();
        var scroll = UIObject(window, "Scroll");
        gui.contentScroll = scroll.AddComponent<ScrollRect>();
        gui.contentRect = (RectTransform)UIObject(scroll, "Content").transform;
        gui.contentScroll.content = gui.contentRect;
        UIButton(window, "CloseButton", "Text", gui.OnTryToClose);   // the window's close: the object unselected
        // Every public field of a module type gets a new module under the content, so a module
        // field added to PlanObjectGUI is built with no change here. The toggles and inputs wired
        // below exist only because this loop made them.
        foreach (var field in typeof(PlanObjectGUI).GetFields())
            if (typeof(ObjUIModule).IsAssignableFrom(field.FieldType))
                field.SetValue(gui, Module(gui.contentRect.gameObject, field.FieldType));
        Resources.Prefabs["WidgetOptionsModule"] = Module(prefabs, typeof(WidgetObjectUIModule)).gameObject;   // PlanObjectGUI loads it

        // the object panel's toggles, each wired to its module's handler as the scene wires them
        var t = gui.togglesUIModule;
        foreach (var (toggle, handler) in new (Toggle, UnityEngine.Events.UnityAction<bool>)[] { (t.includeToPlan, t.OnIncludeToPlan),
            (t.dontCut, t.OnDontCut), (t.tggDontShowOnRender, t.OnDontShowOnRedner), (t.tgDontCut360, t.OnDontCut360),
            (t.alwaysDraw, t.OnAlwaysDraw), (t.showSillToggle, t.OnShowSill), (t.disableTransformationToogle, t.OnDisableTransformationChange),
            (t.disableCustomizationToogle, t.OnDisableCustomizationChange), (t.fixScaleAnalogsToggle, t.OnFixScaleAnalogsChange),
            (t.tgCameraVisibility, t.OnCameraVisibility), (t.tgCutOn360, t.OnCut360), (t.tgCutOn3D, t.OnCut3D),
            (t.tgDisableOnTour, t.OnDontShowOnTour), (t.splitInSpec, t.OnSplitInSpec), (t.tgBuildInPlinth, t.OnBuildInPlinth) })
            toggle.onValueChanged.AddListener(handler);
        UIObject(t.gameObject, "blockedToggle").AddComponent<Toggle>().onValueChanged.AddListener(t.OnBlockedToggle);   // a roof's lock (no field)

        var wall = gui.wallObjUIModule;
        wall.heightInp.onEndEdit.AddListener(wall.OnHeightChange);
        wall.widthInp.onEndEdit.AddListener(wall.OnWidthChange);
        wall.length_1.onEndEdit.AddListener(wall.SetLength_1);
        wall.length_2.onEndEdit.AddListener(wall.SetLength_2);
        // WallLength has no field either, so Module never makes it, and it is made and wired here.
        UIObject(wall.gameObject, "WallLength").AddComponent<InputField>().onEndEdit.AddListener(wall.OnSubmitLength);
        var types = gui.wallTypesUIModule;
        types.bendButton.onClick.AddListener(types.OnBend);
        types.bendController = UIObject(types.gameObject, "BendController").AddComponent<WallBendController>();
        // The handle lives on the plan canvas, not in the window, and starts hidden.
        var handle = types.bendController.handle = UIObject(planCanvas, "BendHandle");   // on the plan, at the bend's point
        ((RectTransform)handle.transform).sizeDelta = new Vector2(16f, 16f);
        handle.AddComponent<Image>();
        handle.SetActive(false);
    }

    // A module of the window: its object, and each of its unset serialized fields of a UI type (a GameObject, a transform,
    // a canvas group, a uGUI or TMPro component, the app's UI lines and element setter) as an object of the field's name with
    // that component, in a block of its own as the window's rows are; lists stay empty.
    static ObjUIModule Module(GameObject parent, System.Type type)
    {
        var module = (ObjUIModule)UIObject(parent, type.Name).AddComponent(type);
        // The cast above ensures the type derives from ObjUIModule, so the walk ends there and
        // ObjUIModule's own fields are left alone. DeclaredOnly keeps an inherited field from
        // being visited once per level.
        for (var t = type; t != typeof(ObjUIModule); t = t.BaseType)
            foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var ft = field.FieldType;
                // This follows Unity's rule: a public field is serialized unless marked
                // NonSerialized, and a private one only with SerializeField.
                bool serialized = field.IsPublic ? (field.Attributes & FieldAttributes.NotSerialized) == 0 : field.IsDefined(typeof(SerializeField));
                // A field that already holds a value keeps it, and hidden fields are skipped.
                if (!serialized || field.IsDefined(typeof(HideInInspector)) || field.GetValue(module) != null) continue;
                // Abstract types such as Graphic are left out, since AddComponent cannot make
                // them.
                bool component = ft == typeof(CanvasGroup) || ft == typeof(UILines) || ft == typeof(GUIElementSetter)
                    || typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && (ft.Namespace == "UnityEngine.UI" || ft.Namespace == "TMPro");
                // Lists, numbers, strings and other types stay as they are.
                if (ft != typeof(GameObject) && ft != typeof(Transform) && ft != typeof(RectTransform) && !component) continue;
                var row = UIObject(module.gameObject, field.Name + "Block");
                row.AddComponent<CanvasGroup>();   // its own group: the code locks a field's row (CUtility.SetMyCanvasGroupInteractable), not the window
                var go = UIObject(row, field.Name);
                // A GameObject field gets the inner object, not its row.
                if (ft == typeof(GameObject)) field.SetValue(module, go);
                else if (!component) field.SetValue(module, go.transform);
                else
                {
                    var control = go.AddComponent(ft);
                    if (control is TMPro.TMP_Dropdown dropdown)   // a dropdown shows its choice in its caption
                        dropdown.captionText = UIObject(go, "Label").AddComponent<TMPro.TextMeshProUGUI>();
                    if (control is InputField input)   // a field shows its value in its text
                        Serialized(input, ("m_TextComponent", UIText(go, "Text").GetComponent<Text>()));
                    field.SetValue(module, control);
                }
            }
        return module;
    }
}
