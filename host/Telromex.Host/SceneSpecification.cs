// The start scene (see Scene.cs), the specification's objects: a room's specification in the object settings window that rooms show
// (PlanObjectGUI, its SpecUIModule made in SceneWalls.cs): the module's button, locked as the new window's specification
// button is (editor.createspecification: a LockedElementController, whose lock opens the quick store), its dialog of the
// three kinds of table (named as the new window's: objects, objects and materials, materials) and the rows' grey; and
// the room captions of the door module's toggles (the door put in the room is selected).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

static partial class Program
{
    static void LoadSceneSpecification(List<GameObject> roots)
    {
        var gui = roots.Find(r => r.name == "UGlobalParameters").GetComponent<UGlobalParameters>().planObjectGUI;
        foreach (var toggle in new[] { gui.holeBelongModule.belongingToggle1, gui.holeBelongModule.belongingToggle2 })
            UIObject(toggle.gameObject, "RoomCaption").AddComponent<GUIElementSetter>();   // a door's rooms, named when it is selected
        var spec = gui.specUIModule;
        spec.greyColor = new Color(0.9f, 0.9f, 0.9f);   // the scene's value is not in the code: a plain light grey
        var button = UIButton(spec.gameObject, "SpecButton", "Text", spec.OnShowExportMenu);
        var locked = button.AddComponent<LockedElementController>();
        locked.alias = "editor.createspecification";
        locked.bannerAlias = "locked.createspecification";
        locked.graphicToLock = button.GetComponent<Button>();
        // The lock's own button sits inside the specification button, so its click goes to the
        // lock controller and not to the export menu.
        locked.myGraphic = UIButton(button, "SpecLock", "Text", locked.OnPointerClick);
        var dialog = spec.exportDialog;
        // The dialog stays hidden until the export menu opens it, and each choice passes its kind
        // and hides it again.
        dialog.SetActive(false);
        // The codes do not follow the buttons' order: objects passes 1, objects and materials 0,
        // and materials 2.
        UIButton(dialog, "objects", "Text", () => { spec.OnChooseExportType(1); dialog.SetActive(false); });
        UIButton(dialog, "objectsandmaterials", "Text", () => { spec.OnChooseExportType(0); dialog.SetActive(false); });
        UIButton(dialog, "materials", "Text", () => { spec.OnChooseExportType(2); dialog.SetActive(false); });
    }
}
