// The start scene (see Scene.cs), what placing furniture reads beside the plan's UI of SceneManagers.cs: the selected
// object's frame and the template of its size labels on the plan's canvas, and the modules of the closed old object
// settings window that the new window's position and size fields and the 3D gizmo update (PlanObjectGUI.handler).
using System.Collections.Generic;
using UnityEngine;

static partial class Program
{
    static void LoadSceneFurniture(List<GameObject> roots)
    {
        var globals = roots.Find(r => r.name == "UGlobalParameters").GetComponent<UGlobalParameters>();
        var planUI = roots.Find(r => r.name == "PlanUI");
        globals.settingsFrame = UIObject(planUI, "SettingsFrame").AddComponent<UILines>();
        globals.settingsFrame.points = new Vector2[4];   // its four corners
        globals.settingsFrame.gameObject.SetActive(false);
        globals.furnSize = Template(planUI, "FurnSize");
        UIObject(globals.furnSize, "Text").AddComponent<TMPro.TextMeshProUGUI>();

        var gui = globals.planObjectGUI;
        if (gui.contentRect != null) return;   // the window's modules are in the scene already
        gui.contentRect = (RectTransform)UIObject(gui.gameObject, "Content").transform;
        gui.inputModule = UIObject(gui.gameObject, "InputModule").AddComponent<ObjInputUIModule>();
        gui.topButtonsModule = UIObject(gui.gameObject, "TopButtons").AddComponent<ObjButtonsUIModule>();
        gui.topButtonsModule.areaBlok = UIText(gui.topButtonsModule.gameObject, "Area");
        gui.aligmentUIModule = UIObject(gui.gameObject, "AligmentModule").AddComponent<AligmentUIModule>();
        gui.aligmentUIModule.distanceBlok = UIObject(gui.aligmentUIModule.gameObject, "Distance");
        var markers = UIObject(gui.aligmentUIModule.gameObject, "Markers");
        gui.aligmentUIModule.firstMarker = (RectTransform)UIObject(markers, "First").transform;
        gui.aligmentUIModule.lastMarker = (RectTransform)UIObject(markers, "Last").transform;
    }
}
