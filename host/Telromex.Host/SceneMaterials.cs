// The start scene (see Scene.cs), what only the materials' paths read (materials and colours on surfaces, the eyedropper,
// the brush, paint sets and colour tables): URGui's eyedropper and brush cursors, the material row's template with its
// material types' menu, additional settings and light module, the apply buttons' block (the brush's), and the colour
// chooser's window (closed) with the controls POPColorChooser reads and the listeners the scene wires to its own methods:
// the hex field, the hue, saturation and brightness sliders, the colour field, the RGB fields, the table drop-down, the
// search, the saved colours' and a table's item templates.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

static partial class Program
{
    /// <summary>
    /// Needs roots named URGui and UGlobalParameters and one with a ShapesUI; Find gives null and
    /// the GetComponent after it throws when a name is missing.
    /// </summary>
    static void LoadSceneMaterials(List<GameObject> roots)
    {
        var canvas = new GameObject("MaterialsCanvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        roots.Add(canvas);

        // the cursors the eyedropper and the brush follow the mouse with (Pipetka.WaitForPipetka), hidden until used
        var urGui = roots.Find(r => r.name == "URGui").GetComponent<URGui>();
        urGui.pipetteObject = UIObject(canvas, "Pipette");
        urGui.pipetteObject.SetActive(false);
        urGui.brushObject = UIObject(canvas, "Brush");
        urGui.brushObject.SetActive(false);

        // the wall size label's material, until the walls' scene gives it (the walls drawn here build their size labels)
        var label = roots.Find(r => r.name == "UGlobalParameters").GetComponent<UGlobalParameters>().simpleLabel.GetComponent<Renderer>();
        // Only when unset, so a material already there stays.
        if (label.sharedMaterial == null) label.sharedMaterial = new Material(Shader.Find("TextMeshPro/Distance Field"));

        // the old settings window's (the walls' scene) material of a surface: a row each (MatContGUI, from its template)
        // with its colour (opens the colour chooser) and its eyedropper
        var materials = roots.Find(r => r.name == "UGlobalParameters").GetComponent<UGlobalParameters>().planObjectGUI.materialsUIModule;
        materials.cgMats = UIObject(materials.gameObject, "Materials").AddComponent<CanvasGroup>();
        var row = materials.matContGUIPrefab = Template(materials.cgMats.gameObject, "MatCont");
        var cont = row.AddComponent<MatContGUI>();
        // GetFields() without flags gives public fields only; a field of any type but these is
        // left as it is. TextMeshProUGUI is added here, a type Fill would skip.
        foreach (var field in typeof(MatContGUI).GetFields())
        {
            var type = field.FieldType;
            if (type == typeof(GameObject)) field.SetValue(cont, UIObject(row, field.Name));
            else if (type == typeof(RectTransform)) field.SetValue(cont, UIObject(row, field.Name).transform);
            else if (type == typeof(Image) || type == typeof(Toggle) || type == typeof(TMPro.TextMeshProUGUI) || type == typeof(CanvasGroup))
                field.SetValue(cont, UIObject(row, field.Name).AddComponent(type));
        }
        // A SceneCall rather than an onClick listener, since the rows are clones of the template;
        // nameof turns a renamed method into a compile error instead of a message with no
        // receiver.
        cont.colorImage.gameObject.AddComponent<SceneCall>().method = nameof(MatContGUI.ChooseColor);   // kept in each row
        cont.pickerButton.AddComponent<SceneCall>().method = nameof(MatContGUI.StartPipetka);
        cont.applyButtonsBlokButton.gameObject.AddComponent<SceneCall>().method = nameof(MatContGUI.OnShowApplyButtonsBlok);
        cont.matTypeImage.gameObject.AddComponent<SceneCall>().method = nameof(MatContGUI.OpenMatTypeSetter);
        cont.settingsButton.AddComponent<SceneCall>().method = nameof(MatContGUI.OpenAdditionalSettings);
        cont.previewImage.gameObject.AddComponent<SceneCall>().method = nameof(MatContGUI.CreateMatCatObj);
        // a light-emitting (self-luminous) material's light: the row's light module (its temperature and intensity) and its
        // toggle, which switches the surface's light (wired in the template, so each row's calls its own row)
        cont.lightSourceUIModule = (LightSourceUIModule)Module(row, typeof(LightSourceUIModule));
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
        var onLight = cont.enableMatLight.onValueChanged;
        ((List<System.Delegate>)typeof(UnityEventBase).GetField("persistent", flags).GetValue(onLight)).Add((UnityAction<bool>)cont.OnEnableMatLight);
        ((List<UnityEventCallState>)typeof(UnityEventBase).GetField("states", flags).GetValue(onLight)).Add(UnityEventCallState.RuntimeOnly);

        // the material types' menu (closed) the row's type image opens where the mouse is: a type each (MatTypesGUI's template,
        // in a row of 60 pixels each), its image sets the side's material type
        var typesMenu = UIObject(canvas, "MatTypes");
        typesMenu.SetActive(false);
        var types = cont.matTypesSetter = UIObject(typesMenu, "Types").AddComponent<MatTypesGUI>();
        ((RectTransform)types.transform).sizeDelta = new Vector2(120f, 60f);
        types.gameObject.AddComponent<HorizontalLayoutGroup>();
        types.previewPrefab = Template(types.gameObject, "Type");
        ((RectTransform)types.previewPrefab.transform).sizeDelta = new Vector2(60f, 60f);
        types.previewPrefab.AddComponent<GUIElementSetter>();
        var typeImage = UIObject(types.previewPrefab, "Image");
        ((RectTransform)typeImage.transform).sizeDelta = new Vector2(60f, 60f);
        typeImage.AddComponent<Image>();
        typeImage.AddComponent<SceneImageCall>().method = nameof(MatTypesGUI.SetMatType);
        // The caption lies over the image; with raycastTarget off the click reaches the image and
        // its SceneImageCall.
        UIText(types.previewPrefab, "Caption").GetComponent<Text>().raycastTarget = false;

        // the row's additional settings (closed): the texture's size and offset in per cent, its rotation
        var addsWindow = UIObject(canvas, "AdditionalSettings");
        addsWindow.SetActive(false);
        var adds = cont.addSettings = addsWindow.AddComponent<MaterialAdditionalSettingsGUI>();
        adds.matGUICG = materials.cgMats;
        adds.size_x = UIInput(adds.gameObject, "SizeX");
        adds.size_x.onEndEdit.AddListener(adds.OnSizeXSubmit);
        adds.size_y = UIInput(adds.gameObject, "SizeY");
        adds.size_y.onEndEdit.AddListener(adds.OnSizeYSubmit);
        adds.offset_x = UIInput(adds.gameObject, "OffsetX");
        adds.offset_x.onEndEdit.AddListener(adds.OnOffsetXSubmit);
        adds.offset_y = UIInput(adds.gameObject, "OffsetY");
        adds.offset_y.onEndEdit.AddListener(adds.OnOffsetYSubmit);
        adds.rotation = UIInput(adds.gameObject, "Rotation");
        adds.rotation.onEndEdit.AddListener(adds.OnRotationSubmit);
        UIButton(adds.gameObject, "Close", "Text", adds.Close);

        // the apply buttons' block (closed) that a material row's and the furniture material module's brush button open:
        // apply to the analogs, to the whole object, to other surfaces (the brush)
        var apply = UIObject(canvas, "ApplyButtonsBlok");
        apply.SetActive(false);
        // One block, shared by the row template and UGlobalParameters.
        var blok = cont.applyButonBlok = roots.Find(r => r.name == "UGlobalParameters").GetComponent<UGlobalParameters>().applyButonBlok = apply.AddComponent<ApplyButtonsBlok>();
        blok.applyToAnalogsButton = UIButton(apply, "ApplyToAnalogs", "Text", blok.OnApplyToAll);
        UIButton(apply, "ApplyToWhole", "Text", blok.OnApplyToWhole);
        UIButton(apply, "ApplyToOtherSurface", "Text", blok.OnApplyToOtherSurface);
        // First throws InvalidOperationException when no root has a ShapesUI.
        var shapes = roots.Select(r => r.GetComponent<ShapesUI>()).First(c => c != null);   // its shapes' menu, in its closed window
        shapes.shapeMenu = UIObject(shapes.shapesUI, "ShapeMenu").AddComponent<ShapeMenu>();

        var go = new GameObject("POPColorChooser", typeof(RectTransform));
        // Inactive before POPColorChooser is added, so its Awake and OnEnable wait until it is
        // activated, after every field below is set. SetParent with false keeps the local layout
        // values.
        go.SetActive(false);
        go.transform.SetParent(canvas.transform, false);
        var chooser = go.AddComponent<POPColorChooser>();
        // The scaler goes on the shared canvas, which is made without one.
        chooser.scaler = canvas.AddComponent<CanvasScaler>();
        var window = chooser.colorPickerObject = UIObject(go, "ColorPicker");
        window.SetActive(false);
        chooser.cg = window.AddComponent<CanvasGroup>();
        chooser.leftHalf = UIObject(window, "OldColor").AddComponent<Image>();
        chooser.rightHalf = UIObject(window, "NewColor").AddComponent<Image>();
        chooser.smallImage = UIObject(window, "SmallImage").AddComponent<Image>();
        chooser.fieldImage = UIObject(window, "Field").AddComponent<Image>();
        chooser.pickerField = (RectTransform)chooser.fieldImage.transform;
        chooser.pickerCircle = (RectTransform)UIObject(chooser.fieldImage.gameObject, "Circle").transform;
        chooser.hueSlider = UIObject(window, "Hue").AddComponent<Slider>();
        chooser.hueSlider.onValueChanged.AddListener(chooser.OnHueChange);
        // the field (saturation left to right, brightness bottom to top) takes a press and a drag, right of the screen's centre
        // (x 1260-1460, y 540-740); its saturation and brightness sliders below the centre (x 860-1060, y 230-250 and 190-210)
        chooser.pickerField.pivot = Vector2.zero;
        chooser.pickerField.sizeDelta = new Vector2(200f, 200f);
        // The pivot is the lower-left corner, so (300, 0) puts that corner 300 right of the
        // centre: with the centre at (960, 540), x 1260-1460 and y 540-740.
        chooser.pickerField.anchoredPosition = new Vector2(300f, 0f);
        chooser.fieldImage.gameObject.AddComponent<ScenePickerField>();
        // The explicit tuple type gives the method groups a delegate type.
        foreach (var (name, y, onChange) in new (string, float, UnityEngine.Events.UnityAction<float>)[] {
            ("Saturation", -300f, chooser.OnSaturationChange), ("Brightness", -340f, chooser.OnBrightnessChange) })
        {
            var slider = UIObject(window, name);
            ((RectTransform)slider.transform).sizeDelta = new Vector2(200f, 20f);
            ((RectTransform)slider.transform).anchoredPosition = new Vector2(0f, y);
            slider.AddComponent<Image>();
            slider.AddComponent<Slider>().onValueChanged.AddListener(onChange);
        }
        chooser.hexInp = UIInput(window, "Hex");
        chooser.hexInp.onEndEdit.AddListener(chooser.OnHexChange);
        chooser.rInp = UIInput(window, "R");
        chooser.gInp = UIInput(window, "G");
        chooser.bInp = UIInput(window, "B");
        foreach (var (field, name) in new[] { (chooser.rInp, "r"), (chooser.gInp, "g"), (chooser.bInp, "b") })
            field.onEndEdit.AddListener(_ => chooser.OnRGBChange(name));
        UIButton(window, "Pipette", "Text", chooser.StartPipette);
        UIButton(window, "SaveColor", "Text", chooser.SaveCurrentColor);
        UIButton(window, "OK", "Text", chooser.Close);   // runs the caller's close (it keeps the colour), then closes
        // Listeners run in the order added: ApplyOldColor first, so Close, which keeps the colour,
        // keeps the old one.
        UIButton(window, "Cancel", "Text", chooser.ApplyOldColor).GetComponent<Button>().onClick.AddListener(chooser.Close);   // the old colour back, then closes

        chooser.colorTables = UIObject(window, "Tables").AddComponent<TMPro.TMP_Dropdown>();
        chooser.colorTables.onValueChanged.AddListener(chooser.OnChangeCurrentTable);
        chooser.myColorsParent = UIObject(window, "MyColors");
        chooser.savedColorPrefab = Template(chooser.myColorsParent, "SavedColor");
        chooser.savedColorPrefab.AddComponent<Image>();
        chooser.savedColorPrefab.AddComponent<GUIElementSetter>();
        // Inactive, so a clone's image takes no click until shown.
        var saved = UIObject(chooser.savedColorPrefab, "Image");   // a saved colour's image (shown with it) applies it, its remove button drops it
        saved.SetActive(false);
        saved.AddComponent<Image>();
        saved.AddComponent<SceneImageCall>().method = nameof(POPColorChooser.ApplyColorFromImage);
        // RemoveSavedColor gets the SavedColor clone, the parent of the Remove object.
        UIObject(chooser.savedColorPrefab, "Remove").AddComponent<SceneImageCall>().method = nameof(POPColorChooser.RemoveSavedColor);
        chooser.colorTablesParent = UIObject(window, "ColorTables");
        chooser.colorTablesParent.SetActive(false);
        chooser.tableContent = (RectTransform)UIObject(chooser.colorTablesParent, "Content").transform;
        chooser.tableLE = chooser.tableContent.gameObject.AddComponent<LayoutElement>();
        chooser.colorItem = Template(chooser.tableContent.gameObject, "ColorItem");
        var item = UIObject(chooser.colorItem, "Item");   // a table's colour: its image applies it
        item.AddComponent<Image>();
        item.AddComponent<SceneImageCall>().method = nameof(POPColorChooser.ApplyColorFromImage);
        UIText(chooser.colorItem, "Caption");
        chooser.colorItem.AddComponent<GUIElementSetter>();
        chooser.colorSearch = UIInput(window, "Search");
        chooser.colorSearch.onValueChanged.AddListener(chooser.OnSearchChange);
        // onValueChanged runs on each keystroke, onEndEdit once when editing ends.
        chooser.colorSearch.onEndEdit.AddListener(chooser.OnSearch);
        chooser.clearSearchButton = UIButton(window, "ClearSearch", "Text", chooser.CancelSearch);
        chooser.emptySearch = UIText(window, "EmptySearch");
        roots.Add(go);
    }
}

// A listener the scene sets on a template's control, which Unity keeps in its clones (a runtime listener is not cloned):
// a click calls the method of that name on the clone's row (its MatContGUI).
class SceneCall : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
{
    public string method;

    /// <summary>
    /// GetComponentInParent starts at this object and walks up. SendMessage calls the method on
    /// every component of the row's object, and with no receiver Unity logs an error.
    /// </summary>
    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData data) => GetComponentInParent<MatContGUI>().SendMessage(method);
}

// The same for a template's image whose method takes it: a click hands the image (or, to RemoveSavedColor, the clone it is in)
// to the material types' menu above it or to the colour chooser.
class SceneImageCall : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
{
    public string method;

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData data)
    {
        // The types' menu is checked first, so inside it the method name is never read; elsewhere
        // only RemoveSavedColor differs, and any other name applies the image.
        var types = GetComponentInParent<MatTypesGUI>();
        if (types != null) types.SetMatType(GetComponent<Image>());
        else if (method == nameof(POPColorChooser.RemoveSavedColor)) POPColorChooser.handler.RemoveSavedColor(transform.parent.gameObject);
        else POPColorChooser.handler.ApplyColorFromImage(GetComponent<Image>());
    }
}

// The colour field's pointer events, as the prefab's trigger wires them: a press starts a change of the colour and picks the
// point, a drag picks on, the release ends the change.
class ScenePickerField : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IDragHandler, UnityEngine.EventSystems.IPointerUpHandler
{
    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData data)
    {
        // The change starts before the first pick. The press picks too, since OnDrag only comes
        // once the pointer passes the drag threshold; a click without a move still sets the
        // colour.
        POPColorChooser.handler.OnStartChangeColor();
        POPColorChooser.handler.OnDragPicker();
    }

    public void OnDrag(UnityEngine.EventSystems.PointerEventData data) => POPColorChooser.handler.OnDragPicker();

    public void OnPointerUp(UnityEngine.EventSystems.PointerEventData data) => POPColorChooser.handler.OnEndChangeColor();
}
