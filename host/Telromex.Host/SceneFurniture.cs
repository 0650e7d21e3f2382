// The start scene (see Scene.cs), what placing furniture from the catalogue reads: the UI documents' panel settings
// (UITMain.uiScale, read by the catalogue's lot drag), and the hidden control panel (closed) that UGlobalParameters.hcp
// names, with its custom favourites manager (the drop of a lot hands the new object to it) and its undo list.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

static partial class Program
{
    static void LoadSceneFurniture(List<GameObject> roots)
    {
        SceneManager<MaterialSetterGUI>(roots);   // the part of an object clicked (or selected after its 3D is built) in 3D
        var uitMain = roots.Find(r => r.name == "UITMain");
        var panelSettings = ScriptableObject.CreateInstance<PanelSettings>();   // one settings asset for the app's documents
        foreach (var doc in new[] { uitMain.GetComponent<UIDocument>(), uitMain.GetComponent<UITMain>().actWindows })
            if (doc.panelSettings == null) doc.panelSettings = panelSettings;

        var hcp = new GameObject("HiddenControlPanel", typeof(RectTransform));
        hcp.SetActive(false);
        var panel = hcp.AddComponent<HiddenControlPanel>();
        panel.customFavManager = UIObject(hcp, "CustomFavs").AddComponent<CustomFavManager>();
        panel.customFavManager.element = UIObject(panel.customFavManager.gameObject, "CustomFav");
        panel.urListObject = UIObject(hcp, "URList");
        var globals = roots.Find(r => r.name == "UGlobalParameters").GetComponent<UGlobalParameters>();
        globals.hcp = panel;   // stays closed (its OnEnable reads the panel's controls)

        // on a screen canvas over the plan: the selected object's frame, and the template of its size labels
        var canvas = new GameObject("PlanCanvas", typeof(RectTransform), typeof(Canvas));
        canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        globals.settingsFrame = UIObject(canvas, "SettingsFrame").AddComponent<UILines>();
        globals.settingsFrame.points = new Vector2[4];   // its four corners
        globals.settingsFrame.gameObject.SetActive(false);
        globals.furnSize = UIObject(canvas, "FurnSize");
        globals.furnSize.SetActive(false);
        UIObject(globals.furnSize, "Text").AddComponent<TMPro.TextMeshProUGUI>();
        roots.Add(canvas);

        // the old object settings window (closed; UGlobalParameters hands it on as PlanObjectGUI.handler): the modules
        // the new window's size and position fields and the 3D gizmo update
        if (globals.planObjectGUI == null)
        {
            var settings = UIObject(canvas, "PlanObjectGUI");
            settings.SetActive(false);
            var gui = globals.planObjectGUI = settings.AddComponent<PlanObjectGUI>();
            gui.contentRect = (RectTransform)UIObject(settings, "Content").transform;
            gui.inputModule = UIObject(settings, "InputModule").AddComponent<ObjInputUIModule>();
            gui.topButtonsModule = UIObject(settings, "TopButtons").AddComponent<ObjButtonsUIModule>();
            gui.topButtonsModule.areaBlok = UIText(gui.topButtonsModule.gameObject, "Area");
            gui.aligmentUIModule = UIObject(settings, "AligmentModule").AddComponent<AligmentUIModule>();
            gui.aligmentUIModule.distanceBlok = UIObject(gui.aligmentUIModule.gameObject, "Distance");
            var markers = UIObject(gui.aligmentUIModule.gameObject, "Markers");
            gui.aligmentUIModule.firstMarker = (RectTransform)UIObject(markers, "First").transform;
            gui.aligmentUIModule.lastMarker = (RectTransform)UIObject(markers, "Last").transform;
        }

        // the rooms' type labels (the view switch shows them in 2D, hides them in 3D): a template under its parent
        if (globals.typeLabelPrefab == null)
        {
            var labels = new GameObject("TypeLabels");
            globals.typeLabelPrefab = UIText(labels, "TypeLabel");
            globals.typeLabelPrefab.AddComponent<GUIElementSetter>();
            globals.typeLabelPrefab.SetActive(false);
            roots.Add(labels);
        }
    }

    // A scene manager of its own object, unless the scene has it already.
    static T SceneManager<T>(List<GameObject> roots) where T : Component
    {
        var go = roots.Find(r => r.GetComponent<T>() != null);
        if (go != null) return go.GetComponent<T>();
        go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        roots.Add(go);
        return go.AddComponent<T>();
    }
}
