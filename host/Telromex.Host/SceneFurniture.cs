// The start scene (see Scene.cs), what placing furniture reads beside the plan's UI of SceneManagers.cs: the selected
// object's frame and the template of its size labels on the plan's canvas, and the align buttons of the old object
// settings window (its modules are made by SceneWalls.cs).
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

        // the group panel's align buttons of the old object settings window (multiselected plan objects it shows, as two
        // roofs), each wired to the alignment module's method with its kind: left, centre, right, top, middle, bottom, spread
        var aligment = globals.planObjectGUI.aligmentUIModule;
        string[] aligns = { "AlignLeft", "AlignCenter", "AlignRight", "AlignTop", "AlignMiddle", "AlignBottom", "SpreadHorizontal", "SpreadVertical" };
        for (int i = 0; i < aligns.Length; i++)
        {
            int kind = i;
            UIButton(aligment.alignmentGroup, aligns[i], "Text", () => aligment.SetObjectsAlignment(kind));
        }
    }
}
