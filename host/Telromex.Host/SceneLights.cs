// The start scene (see Scene.cs), what only the lights, the sun and the environments read: the sun (SunPositionManager
// turning the sun's directional light to the project's sun rotation) and its settings panel (SunControlGUI, closed, in the
// screen's right-hand column: the date and time fields with the listeners its prefab wires to ApplyDateTime and their step
// buttons, the blocks its tariff check shows or hides, the intensity and north fields and sliders, the azimuth and altitude
// handles that a press drags, the presets' template and tooltip), EnvLoader's sphere and panorama material that
// PanoramaControl builds an environment from, and the environments window's controls (PanoramaUI: the list's item with its
// delete and reload buttons, the catalogue's card, the compass toggle, the settings and upload buttons).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static partial class Program
{
    static void LoadSceneLights(List<GameObject> roots)
    {
        var canvas = new GameObject("LightsCanvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        roots.Add(canvas);

        // the sun: its light turns with the object SunPositionManager and the panel rotate
        var sun = new GameObject("Sun");
        sun.SetActive(false);
        sun.AddComponent<SunPositionManager>();
        var sunLight = new GameObject("SunLight").AddComponent<Light>();
        sunLight.type = LightType.Directional;
        sunLight.transform.SetParent(sun.transform, false);
        roots.Add(sun);

        var panel = UIObject(canvas, "SunPanel");   // where the panel shows (MoveToParent), closed: the right-hand column (x 1520-1920)
        panel.SetActive(false);
        Place(panel, new Vector2(1f, 0f), Vector2.one, new Vector2(400f, 0f), Vector2.zero);
        ((RectTransform)panel.transform).pivot = new Vector2(1f, 0.5f);
        var go = UIObject(canvas, "SunControl");
        go.SetActive(false);
        Place(go, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);   // fills the column it is moved into
        var gui = go.AddComponent<SunControlGUI>();
        gui.sunParent = (RectTransform)UIObject(panel, "Content").transform;
        Place(gui.sunParent.gameObject, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
        gui.sParent = sun.transform;
        gui.sunObj = sunLight.transform;
        gui.sunLight = sunLight;
        gui.myCG = go.AddComponent<CanvasGroup>();
        var azimut = UIObject(go, "Azimut");   // the compass, centre (1720, 920): its handle on the circle, a press drags it round
        Place(azimut, Half, Half, new Vector2(100f, 100f), new Vector2(0f, 380f));
        gui.azimutCG = azimut.AddComponent<CanvasGroup>();
        gui.sunAzimutBG = (RectTransform)azimut.transform;
        gui.sunAzimut = Handle(azimut, gui.StartSettingSunRot);
        gui.altitudeBlok = UIObject(go, "Altitude");   // the quarter circle, centre (1670, 740): its handle 100 away at the sun's altitude
        Place(gui.altitudeBlok, Half, Half, new Vector2(100f, 100f), new Vector2(-50f, 200f));
        gui.sunRiseBG = (RectTransform)gui.altitudeBlok.transform;
        gui.sunRise = Handle(gui.altitudeBlok, gui.StartSettingAltitude);
        gui.accurateSettings = UIObject(go, "AccurateSettings");   // the date, time and place
        gui.accurateToggle = UIObject(gui.accurateSettings, "Accurate").AddComponent<Toggle>();
        gui.accurateToggle.onValueChanged.AddListener(gui.OnAccurateToggleChange);
        gui.i_year = UIInput(gui.accurateSettings, "Year"); gui.i_month = UIInput(gui.accurateSettings, "Month");
        gui.i_day = UIInput(gui.accurateSettings, "Day"); gui.i_hour = UIInput(gui.accurateSettings, "Hour");
        gui.i_min = UIInput(gui.accurateSettings, "Minute");
        foreach (var field in new[] { gui.i_year, gui.i_month, gui.i_day, gui.i_hour, gui.i_min })
            field.onEndEdit.AddListener(_ => gui.ApplyDateTime());
        gui.i_lat = UIInput(gui.accurateSettings, "Latitude"); gui.i_long = UIInput(gui.accurateSettings, "Longitude");
        gui.i_lat.onEndEdit.AddListener(_ => gui.ApplyPos());
        gui.i_long.onEndEdit.AddListener(_ => gui.ApplyPos());
        Steps(gui.accurateSettings, "Hour", () => gui.ChangeTime(60), () => gui.ChangeTime(-60));   // the fields' step buttons
        Steps(gui.accurateSettings, "Minute", () => gui.ChangeTime(1), () => gui.ChangeTime(-1));
        Steps(gui.accurateSettings, "Day", () => gui.ChangeDay(1), () => gui.ChangeDay(-1));
        Steps(gui.accurateSettings, "Latitude", () => gui.ChangeLattitude(1f), () => gui.ChangeLattitude(-1f));
        Steps(gui.accurateSettings, "Longitude", () => gui.ChangeLongitude(1f), () => gui.ChangeLongitude(-1f));
        gui.intensityBlok = UIObject(go, "Intensity");   // the sliders (0-1, the north's 0-360) lie across the column, a press sets them
        gui.i_intens = UIInput(gui.intensityBlok, "Value");
        gui.i_intens.onEndEdit.AddListener(gui.OnIntensityStringChange);
        gui.intensitySlider = UISlider(gui.intensityBlok, 200f, 50f, gui.OnIntensityChange);   // x 1620-1820, y 590
        gui.envIntensityBlok = UIObject(go, "EnvIntensity");   // the paid blocks, hidden unless the tariff holds them
        gui.i_envIntens = UIInput(gui.envIntensityBlok, "Value");
        gui.i_envIntens.onEndEdit.AddListener(gui.OnEnvIntensityStringChange);
        gui.envIntensitySlider = UISlider(gui.envIntensityBlok, 200f, -100f, gui.OnEnvIntensityChange);   // y 440
        gui.addEnvIntensityBlok = UIObject(go, "AddEnvIntensity");
        gui.addEnvIntensityBlok.AddComponent<CanvasGroup>();   // the auto coefficients lock it
        gui.i_AddEnvIntens = UIInput(gui.addEnvIntensityBlok, "Value");
        gui.i_AddEnvIntens.onEndEdit.AddListener(gui.OnAddEnvIntensityStringChange);
        gui.addEnvIntensitySlider = UISlider(gui.addEnvIntensityBlok, 200f, -150f, gui.OnAddEnvIntensityChange);   // y 390
        gui.autoEnvKofsBlock = UIObject(go, "AutoEnvKofs");   // the added intensity's auto coefficients: off, 0.5, 1, 2
        var kofs = gui.autoEnvKofsBlock.AddComponent<ToggleGroup>();
        gui.addIntensToggles = new Toggle[4];
        for (int i = 0; i < 4; i++)
        {
            gui.addIntensToggles[i] = UIObject(gui.autoEnvKofsBlock, "Kof" + new[] { "0", "0.5", "1", "2" }[i]).AddComponent<Toggle>();
            gui.addIntensToggles[i].group = kofs;
            gui.addIntensToggles[i].onValueChanged.AddListener(gui.OnAddEnvAutoKoefChange);
        }
        gui.i_north = UIInput(go, "North");
        gui.i_north.onEndEdit.AddListener(gui.OnNorthStringChange);
        gui.northRotSlider = UISlider(go, 360f, -50f, gui.OnNorthDirChange);   // x 1540-1900 (0-360), y 490
        gui.northRotSlider.name = "NorthSlider";
        gui.northRotSlider.maxValue = 360f;
        var presets = UIObject(go, "Presets");
        Place(presets, Half, Half, new Vector2(400f, 100f), new Vector2(0f, -240f));   // y 250-350, a preset at (1720, 300)
        gui.sRect = presets.AddComponent<ScrollRect>();
        gui.sRect.viewport = (RectTransform)presets.transform;
        gui.sRect.content = (RectTransform)UIObject(presets, "Content").transform;
        gui.sRect.content.gameObject.AddComponent<HorizontalLayoutGroup>();   // in a row from x 1670: the presets (the first at 1720), then Custom
        gui.presetPrefab = Template(gui.sRect.content.gameObject, "Preset");   // a banner of /promo/'s lighting_presets each
        gui.presetPrefab.AddComponent<GUIElementSetter>();
        gui.presetPrefab.AddComponent<Image>();
        gui.presetPrefab.AddComponent<Button>();
        gui.presetPrefab.AddComponent<EventTrigger>();
        gui.presetPrefab.AddComponent<SunPreset>().gui = gui;
        UIText(gui.presetPrefab, "Caption");
        gui.userPreset = UIButton(gui.sRect.content.gameObject, "Custom", "Text", () => gui.OnPresetClick(gui.userPreset));   // the user's own settings
        gui.presetTooltip = Template(go, "PresetTooltip");   // a hovered preset's description and parameters, left of the list; the pointer goes through it
        ((RectTransform)gui.presetTooltip.transform).pivot = new Vector2(1f, 0.5f);
        gui.presetTooltip.AddComponent<GUIElementSetter>().shouldCollectElements = true;
        UIText(gui.presetTooltip, "Description").GetComponent<Text>().raycastTarget = false;
        UIText(gui.presetTooltip, "Params").GetComponent<Text>().raycastTarget = false;
        var urGui = roots.Find(r => r.name == "URGui").GetComponent<URGui>();
        urGui.sunGUI = gui;
        urGui.sunLight = sunLight;

        // the environment's shapes and material
        var env = new GameObject("EnvLoader");
        env.SetActive(false);
        var loader = env.AddComponent<EnvLoader>();
        loader.sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        loader.sphere.transform.SetParent(env.transform, false);
        loader.sphere.SetActive(false);
        loader.hemisphere = loader.sphere;
        loader.panomatcontainer = new MaterialContainer(new Material(Shader.Find("Unlit/Texture")));
        roots.Add(env);

        // the environments window: the project's environments (an item each) and the catalogue's panoramas (a card each)
        var ui = roots.Find(r => r.name == "MaterialSetterGUI").GetComponent<MaterialSetterGUI>().panoramaUI;
        ui.showCompasToggle = UIObject(ui.gameObject, "ShowCompas").AddComponent<Toggle>();
        ui.showCompasToggle.onValueChanged.AddListener(ui.OnSidesEnable);
        UIButton(ui.gameObject, "PanoSettings", "Text", ui.OnShowsettings);
        GameObject upload = null;   // a new panorama from the user's image (the menu beside the button)
        upload = UIButton(ui.gameObject, "UploadPano", "Text", () => ui.SetLoadMenuToTransform((RectTransform)upload.transform));
        ui.showPanoTab = UIObject(ui.gameObject, "PanoTab").AddComponent<Toggle>();
        ui.sRect = UIObject(ui.gameObject, "List").AddComponent<ScrollRect>();
        ui.sRect.viewport = (RectTransform)ui.sRect.transform;
        ui.sRect.content = (RectTransform)UIObject(ui.sRect.gameObject, "Content").transform;   // the render window moves it into its own
        var item = Template(ui.sRect.content.gameObject, "Environment");
        ui.envUIPrefab = item.AddComponent<EnvUIController>();
        ui.envUIPrefab.myToggle = UIObject(item, "Toggle").AddComponent<Toggle>();
        ui.envUIPrefab.eye_toggle = UIObject(item, "Eye").AddComponent<Toggle>();
        ui.envUIPrefab.caption = UIObject(item, "Caption").AddComponent<TMPro.TextMeshProUGUI>();
        ui.envUIPrefab.preview = UIObject(item, "Preview").AddComponent<Image>();
        UIButton(item, "Delete", "Text", () => { });   // EnvironmentItem wires them in each copy
        UIButton(item, "Reload", "Text", () => { });   // another image for it
        item.AddComponent<EnvironmentItem>().ui = ui;
        var cards = UIObject(ui.gameObject, "Cards");
        ui.cardPrefab = Template(cards, "PanoramaCard");
        ui.cardPrefab.AddComponent<Button>();
        ui.cardPrefab.AddComponent<PanoramaCard>().ui = ui;
        UIObject(ui.cardPrefab, "Frame").AddComponent<GUIElementSetter>();
        ui.transpCard = UIButton(cards, "Transparent", "Text", () => ui.OnTranspOrDefalutCardClick(true)).AddComponent<GUIElementSetter>();
        ui.defPano = UIButton(cards, "Default", "Text", () => ui.OnTranspOrDefalutCardClick(false)).AddComponent<GUIElementSetter>();
    }

    static readonly Vector2 Half = new Vector2(0.5f, 0.5f);

    static void Place(GameObject go, Vector2 anchorMin, Vector2 anchorMax, Vector2 size, Vector2 position)
    {
        var rect = (RectTransform)go.transform;
        rect.anchorMin = anchorMin; rect.anchorMax = anchorMax; rect.sizeDelta = size; rect.anchoredPosition = position;
    }

    // A sun handle (20x20): the press on it starts the handler's drag, which follows the mouse until the button is let go.
    static RectTransform Handle(GameObject parent, UnityAction startDrag)
    {
        var handle = UIObject(parent, "Handle");
        Place(handle, Half, Half, new Vector2(20f, 20f), Vector2.zero);
        handle.AddComponent<Image>();
        var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
        entry.callback.AddListener(_ => startDrag());
        handle.AddComponent<EventTrigger>().triggers.Add(entry);
        return (RectTransform)handle.transform;
    }

    // A slider of the panel (20 high, across the column at a height), its listener wired in the scene: Slider.SetValue mutes it.
    static Slider UISlider(GameObject parent, float width, float y, UnityAction<float> onValueChanged)
    {
        var go = UIObject(parent, "Slider");
        Place(go, Half, Half, new Vector2(width, 20f), new Vector2(0f, y));
        go.AddComponent<Image>();
        var slider = go.AddComponent<Slider>();
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
        ((List<System.Delegate>)typeof(UnityEventBase).GetField("persistent", flags).GetValue(slider.onValueChanged)).Add(onValueChanged);
        ((List<UnityEventCallState>)typeof(UnityEventBase).GetField("states", flags).GetValue(slider.onValueChanged)).Add(UnityEventCallState.RuntimeOnly);
        return slider;
    }

    // A field's step buttons: NAMEUp and NAMEDown.
    static void Steps(GameObject parent, string name, UnityAction up, UnityAction down)
    {
        UIButton(parent, name + "Up", "Text", up);
        UIButton(parent, name + "Down", "Text", down);
    }
}

// A lighting preset: a click applies it (SunControlGUI.OnPresetClick), the pointer over it shows its tooltip, as the preset
// prefab's listeners do in each copy (the stand-in's Instantiate copies no listeners, so each copy wires its own).
sealed class SunPreset : MonoBehaviour
{
    public SunControlGUI gui;

    void Awake()
    {
        GetComponent<Button>().onClick.AddListener(() => gui.OnPresetClick(gameObject));
        var trigger = GetComponent<EventTrigger>();
        var enter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
        enter.callback.AddListener(_ => gui.OnPresetHover(gameObject));
        var exit = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
        exit.callback.AddListener(_ => gui.OnPresetUnhover());
        trigger.triggers.Add(enter);
        trigger.triggers.Add(exit);
    }
}

// An environment of the list: its Delete and Reload buttons (PanoramaUI.DestroyPano, ReloadPanoImage with the item), wired
// in each copy as PanoramaCard is.
sealed class EnvironmentItem : MonoBehaviour
{
    public PanoramaUI ui;

    void Awake()
    {
        var item = GetComponent<EnvUIController>();
        transform.Find("Delete").GetComponent<Button>().onClick.AddListener(() => ui.DestroyPano(item));
        transform.Find("Reload").GetComponent<Button>().onClick.AddListener(() => ui.ReloadPanoImage(item));
    }
}

// A panorama's card: a click builds its lot around the house (PanoramaUI.OnCatalogLotClick with the card), as the card
// prefab's listener does in each copy (the stand-in's Instantiate copies no listeners, so each copy wires its own).
sealed class PanoramaCard : MonoBehaviour
{
    public PanoramaUI ui;

    void Awake() => GetComponent<Button>().onClick.AddListener(() => ui.OnCatalogLotClick(gameObject));
}
