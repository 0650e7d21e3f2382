// The start scene (see Scene.cs), what only the lights, the sun and the environments read: the sun (SunPositionManager
// turning the sun's directional light to the project's sun rotation) and its settings panel (SunControlGUI, closed: the
// date and time fields with the listeners its prefab wires to ApplyDateTime, the blocks its tariff check shows or hides,
// the azimuth and altitude handles, the presets' template), EnvLoader's sphere and panorama material that PanoramaControl
// builds an environment from, and the environments window's controls (PanoramaUI: the list's item, the catalogue's card).
using System.Collections.Generic;
using UnityEngine;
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

        var panel = UIObject(canvas, "SunPanel");   // where the panel shows (MoveToParent), closed
        panel.SetActive(false);
        var go = UIObject(canvas, "SunControl");
        go.SetActive(false);
        var gui = go.AddComponent<SunControlGUI>();
        gui.sunParent = (RectTransform)UIObject(panel, "Content").transform;
        gui.sParent = sun.transform;
        gui.sunObj = sunLight.transform;
        gui.sunLight = sunLight;
        gui.myCG = go.AddComponent<CanvasGroup>();
        var azimut = UIObject(go, "Azimut");
        gui.azimutCG = azimut.AddComponent<CanvasGroup>();
        gui.sunAzimutBG = (RectTransform)azimut.transform;
        gui.sunAzimut = (RectTransform)UIObject(azimut, "Handle").transform;
        gui.altitudeBlok = UIObject(go, "Altitude");
        gui.sunRiseBG = (RectTransform)gui.altitudeBlok.transform;
        gui.sunRise = (RectTransform)UIObject(gui.altitudeBlok, "Handle").transform;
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
        gui.intensityBlok = UIObject(go, "Intensity");
        gui.i_intens = UIInput(gui.intensityBlok, "Value");
        gui.i_intens.onEndEdit.AddListener(gui.OnIntensityStringChange);
        gui.intensitySlider = UIObject(gui.intensityBlok, "Slider").AddComponent<Slider>();
        gui.envIntensityBlok = UIObject(go, "EnvIntensity");   // the paid blocks, hidden unless the tariff holds them
        gui.i_envIntens = UIInput(gui.envIntensityBlok, "Value");
        gui.envIntensitySlider = UIObject(gui.envIntensityBlok, "Slider").AddComponent<Slider>();
        gui.addEnvIntensityBlok = UIObject(go, "AddEnvIntensity");
        gui.i_AddEnvIntens = UIInput(gui.addEnvIntensityBlok, "Value");
        gui.addEnvIntensitySlider = UIObject(gui.addEnvIntensityBlok, "Slider").AddComponent<Slider>();
        gui.autoEnvKofsBlock = UIObject(go, "AutoEnvKofs");
        gui.addIntensToggles = new Toggle[0];
        gui.i_north = UIInput(go, "North");
        gui.northRotSlider = UIObject(go, "NorthSlider").AddComponent<Slider>();
        gui.northRotSlider.maxValue = 360f;
        var presets = UIObject(go, "Presets");
        gui.sRect = presets.AddComponent<ScrollRect>();
        gui.sRect.viewport = (RectTransform)presets.transform;
        gui.sRect.content = (RectTransform)UIObject(presets, "Content").transform;
        gui.presetPrefab = Template(gui.sRect.content.gameObject, "Preset");
        gui.presetPrefab.AddComponent<GUIElementSetter>();
        gui.userPreset = UIObject(gui.sRect.content.gameObject, "Custom");
        gui.presetTooltip = Template(go, "PresetTooltip");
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
        var cards = UIObject(ui.gameObject, "Cards");
        ui.cardPrefab = Template(cards, "PanoramaCard");
        ui.cardPrefab.AddComponent<Button>();
        ui.cardPrefab.AddComponent<PanoramaCard>().ui = ui;
        UIObject(ui.cardPrefab, "Frame").AddComponent<GUIElementSetter>();
        ui.transpCard = UIButton(cards, "Transparent", "Text", () => ui.OnTranspOrDefalutCardClick(true)).AddComponent<GUIElementSetter>();
        ui.defPano = UIButton(cards, "Default", "Text", () => ui.OnTranspOrDefalutCardClick(false)).AddComponent<GUIElementSetter>();
    }
}

// A panorama's card: a click builds its lot around the house (PanoramaUI.OnCatalogLotClick with the card), as the card
// prefab's listener does in each copy (the stand-in's Instantiate copies no listeners, so each copy wires its own).
sealed class PanoramaCard : MonoBehaviour
{
    public PanoramaUI ui;

    void Awake() => GetComponent<Button>().onClick.AddListener(() => ui.OnCatalogLotClick(gameObject));
}
