// The start scene (see Scene.cs), what only the doors' and windows' job reads: the caption of each room side in the settings
// window's belonging module (the room on either side of the selected door or window), its size fields wired to the input
// module's methods as the scene wires them, and the window editor (WECommonGUI, its closed editor window with WEditorUI,
// its camera, dragger and the templates of its points, lines and sections), whose create-lot window saves the window.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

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

        var editor = new GameObject("WindowEditor", typeof(RectTransform));
        var we = editor.AddComponent<WECommonGUI>();
        we.editorUI = UIObject(editor, "EditorUI");
        we.editorUI.SetActive(false);
        we.weditorUI = we.editorUI.AddComponent<WEditorUI>();
        Fill(we.weditorUI);
        UIButton(we.editorUI, "CreateLotButton", "Text", we.weditorUI.OnCreateLot);   // the editor's save: the create-lot window
        UIButton(we.weditorUI.createLotWindow, "OkButton", "Text", we.weditorUI.CreateLot);
        we.weditorUI.lotTypeDD.onValueChanged.AddListener(we.weditorUI.OnTypeChange);
        var camera = new GameObject("WindowEditorCamera");
        camera.SetActive(false);
        we.myCam = camera.AddComponent<Camera>();
        we.myCam.orthographic = true;
        camera.transform.position = new Vector3(0f, 0f, -10f);
        we.dragger = editor.AddComponent<WEDragger>();
        we.dragger.enabled = false;
        we.objectsGo = UIObject(editor, "Objects");   // templates: the new points, lines and sections are their copies beside them
        we.point = Template(UIObject(we.objectsGo, "Points"), "Point");
        we.lines = UIObject(we.objectsGo, "Lines");
        we.line = Template(we.lines, "Line");
        Fill(we.line.AddComponent<WELine>());
        we.sections = UIObject(we.objectsGo, "Sections");
        we.sectionPrefab = Template(we.sections, "Section");
        Fill(we.sectionPrefab.AddComponent<WESection>());
        we.sUnionPrefab = Template(we.sections, "Union");
        Fill(we.sUnionPrefab.AddComponent<WESection>());
        var maldings = UIObject(we.objectsGo, "Maldings");
        we.h_maldingGO = Template(maldings, "HMalding");
        we.v_maldingGO = Template(maldings, "VMalding");
        we.sillGO = Template(maldings, "Sill");
        Fill(we);
        we.windowGO = null;   // the built window, none yet
        roots.Add(editor);
        roots.Add(camera);
    }

    // A scene object's unset serialized fields of a UI type (a GameObject, a transform, a canvas group, a uGUI component, the
    // app's 3D lines) as objects of the field's name under it, with that component.
    static void Fill(MonoBehaviour owner)
    {
        foreach (var field in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            var ft = field.FieldType;
            bool serialized = field.IsPublic ? (field.Attributes & FieldAttributes.NotSerialized) == 0 : field.IsDefined(typeof(SerializeField));
            if (!serialized || field.GetValue(owner) is Object o && o != null) continue;
            bool component = ft == typeof(CanvasGroup) || ft == typeof(UI3DLines) || ft == typeof(MeshRenderer)
                || typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && ft.Namespace == "UnityEngine.UI";
            if (ft != typeof(GameObject) && ft != typeof(Transform) && ft != typeof(RectTransform) && !component) continue;
            var go = UIObject(owner.gameObject, field.Name);
            if (ft == typeof(GameObject)) field.SetValue(owner, go);
            else if (!component) field.SetValue(owner, go.transform);
            else field.SetValue(owner, go.AddComponent(ft));
        }
    }
}
