// The start scene (see Scene.cs), what only the doors' and windows' job reads: the caption of each room side in the settings
// window's belonging module (the room on either side of the selected door or window), and its size fields wired to the
// input module's methods as the scene wires them.
using System.Collections.Generic;
using UnityEngine;

static partial class Program
{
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
    }
}
