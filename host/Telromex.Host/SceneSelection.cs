// The start scene (see Scene.cs), what selecting, editing and undoing plan objects read beside the walls' window of
// SceneWalls.cs: the captions of the door and window module's two room toggles (the rooms on either side of the hole).
using System.Collections.Generic;
using UnityEngine;

static partial class Program
{
    static void LoadSceneSelection(List<GameObject> roots)
    {
        var holes = roots.Find(r => r.name == "UGlobalParameters").GetComponent<UGlobalParameters>().planObjectGUI.holeBelongModule;
        foreach (var toggle in new[] { holes.belongingToggle1, holes.belongingToggle2 })   // HoleBelonginsUIModule.UpdateHoleRoomsNames
            UIText(toggle.gameObject, "roomcaption").AddComponent<GUIElementSetter>();
    }
}
