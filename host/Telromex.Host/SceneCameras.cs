// The start scene (see Scene.cs), the objects of the views and cameras that only their paths read: the walker that
// URGui.GoToWalk places on the plan (a prefab), and CamerasManager's panel of the user's cameras (ProPanelGUI: the list,
// its add button under the tariff's lock, a camera's item; the render window's frame that a shown camera's ratio sets).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

static partial class Program
{
    static void LoadSceneCameras(List<GameObject> roots)
    {
        var prefabs = new GameObject("CameraPrefabs");   // inactive holder: its children are templates, their clones active
        prefabs.SetActive(false);
        var walker = new GameObject("Walker");   // CWalker walks it with the keys, MouseLook turns it; the camera rides on its eyes
        walker.transform.SetParent(prefabs.transform, false);
        walker.AddComponent<CWalker>();
        walker.AddComponent<MouseLook>();
        new GameObject("CameraSurrogate") { tag = "CameraSurrogate" }.transform.SetParent(walker.transform, false);
        roots.Find(r => r.name == "URGui").GetComponent<URGui>().walker = walker;

        var manager = roots.Find(r => r.name == nameof(CamerasManager)).GetComponent<CamerasManager>();
        var panel = UIObject(manager.gameObject, "CamerasPanel");
        var pro = manager.proPanelGUI = panel.AddComponent<ProPanelGUI>();
        pro.clipping = UIObject(panel, "Clipping").AddComponent<Toggle>();
        pro.cutWalls = UIObject(panel, "CutWalls").AddComponent<Toggle>();
        manager.focusIcon = UIObject(panel, "FocusIcon").transform;
        manager.focusIcon.gameObject.SetActive(false);
        pro.camsList = manager.camsListParent = UIObject(panel, "CamsList");   // closed: the render window shows it (ShowCamsList)
        pro.camsList.SetActive(false);

        // the add button saves the current view as a user camera while the tariff allows one more, then the list shows it and
        // the lock follows the count (the tariff's count of cameras locks it)
        var add = UIButton(pro.camsList, "AddCameraButton", "Text", () =>
        {
            if (CamerasManager.canAddCamera)
                CamerasManager.AddCameraFrom(ProjectsManager.CurrentFlat, CCamera.current, "Camera");
        });
        add.GetComponent<Button>().onClick.AddListener(pro.ShowCamsList);
        var locked = add.AddComponent<LockedElementController>();
        locked.alias = "editor.maxCamerasCount";
        locked.graphicToLock = add.GetComponent<Button>();
        locked.myGraphic = UIButton(add, "AddCameraLocked", "Text", locked.OnPointerClick);   // the lock over it offers the store
        UIButton(pro.camsList, "SelectAllCameras", "Text", manager.SelectAllCameras);
        UIButton(pro.camsList, "SaveSelectedCameras", "Text", manager.SaveAllSelectedCameras);
        UIButton(pro.camsList, "UpdateCurrentCamera", "Text", manager.UpdateCurrentCam);
        UIButton(pro.camsList, "RenderFromCameras", "Text", manager.OnCreateRenderFromCams);

        // a camera's row: shown by its toggle, selected for renders, its name; the rows one under the other in the list's
        // order on the list's own canvas (x 160-560, 40 px each from y 940 down: the first row's ShowCam at 180 920, its
        // Caption over x 240-440, its Delete at 540 920)
        pro.camsList.AddComponent<Canvas>().sortingOrder = 10;
        pro.camsList.AddComponent<GraphicRaycaster>();
        foreach (var label in pro.camsList.GetComponentsInChildren<Text>(true)) label.raycastTarget = false;   // the list's buttons (by name) leave the view its pointer
        var item = Template(DevColumn(pro.camsList, "Rows", 400f, 40f, 360f, 740f), "CameraItem");
        item.AddComponent<Image>();   // the row's background takes the pointer over all of it (its buttons hidden too), as a list row's
        var cam = pro.camPrefab = item.AddComponent<FSCameraHandler>();
        cam.showCam = DevPlaced(UIObject(item, "ShowCam"), 40f, 40f, -180f, 0f).gameObject.AddComponent<Toggle>();
        cam.selected = DevPlaced(UIObject(item, "Selected"), 40f, 40f, -140f, 0f).gameObject.AddComponent<Toggle>();
        cam.i_caption = DevPlaced(UIObject(item, "Caption"), 200f, 40f, -20f, 0f).gameObject.AddComponent<TMPro.TMP_InputField>();
        cam.i_caption.textComponent = UIObject(cam.i_caption.gameObject, "Text").AddComponent<TMPro.TextMeshProUGUI>();   // the name it shows
        cam.i_caption.textComponent.raycastTarget = false;
        cam.prev = DevPlaced(UIObject(item, "Preview"), 40f, 40f, 100f, 0f);
        cam.noPrev = UIObject(item, "NoPreview");
        cam.updateCamera = UIObject(item, "UpdateCamera");
        cam.bottomButtons = UIObject(item, "BottomButtons");
        Place(cam.bottomButtons, Half, Half, new Vector2(80f, 40f), new Vector2(160f, 0f));
        cam.updateCamera.AddComponent<Button>();
        DevPlaced(UIObject(cam.bottomButtons, "Reset"), 40f, 40f, -20f, 0f).gameObject.AddComponent<Button>();
        DevPlaced(UIObject(cam.bottomButtons, "Delete"), 40f, 40f, 20f, 0f).gameObject.AddComponent<Button>();
        item.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        RowListeners(item, row =>   // the pointer over it shows its buttons; the name typed, the selection for renders, the camera updated, reset or deleted
        {
            var handler = row.GetComponent<FSCameraHandler>();
            var hover = row.GetComponent<UnityEngine.EventSystems.EventTrigger>();
            Trigger(hover, UnityEngine.EventSystems.EventTriggerType.PointerEnter, handler.OnPointerEnter);
            Trigger(hover, UnityEngine.EventSystems.EventTriggerType.PointerExit, handler.OnPointerExit);
            handler.i_caption.onEndEdit.AddListener(handler.SubmitCamName);
            handler.selected.onValueChanged.AddListener(handler.OnSelect);
            handler.updateCamera.GetComponent<Button>().onClick.AddListener(handler.UpdateThisCamera);
            handler.bottomButtons.transform.Find("Reset").GetComponent<Button>().onClick.AddListener(handler.ResetThisCam);
            handler.bottomButtons.transform.Find("Delete").GetComponent<Button>().onClick.AddListener(handler.DeleteCamera);
        });

        var render = UIObject(panel, "RenderSettings");   // the render window (closed): the frame of the render's ratio
        render.SetActive(false);
        var renderGUI = manager.renderSettingsGUI = render.AddComponent<RenderSettingsGUI>();
        renderGUI.camsManager = pro;
        renderGUI.renderViewControl = UIObject(render, "RenderView").AddComponent<RenderViewControl>();
    }

    // Listeners the scene wires on a template's controls: Unity keeps them in the clones, a runtime listener is not cloned,
    // so each clone wires its own when it wakes (SceneRow).
    static void RowListeners(GameObject template, System.Action<GameObject> wire)
    {
        template.AddComponent<SceneRow>().wiring = SceneRow.Wirings.Count;
        SceneRow.Wirings.Add(wire);
    }
}

class SceneRow : MonoBehaviour
{
    internal static readonly List<System.Action<GameObject>> Wirings = new List<System.Action<GameObject>>();
    public int wiring;

    void Awake() => Wirings[wiring](gameObject);
}
