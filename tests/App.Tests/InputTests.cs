using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Button = UnityEngine.UI.Button;
using Xunit;

// The user's input reaching the app's own handlers as the start scene joins them: the EventSystem with its input module
// (as host/Telromex.Host's Scene.cs adds it), uGUI under a canvas, the app's UI Toolkit views in a UIDocument, file dialogs
// answered as the host's `file` line answers them, and the input axes.
public class InputTests : IDisposable
{
    /// <summary>
    /// Every root object a test creates. Dispose destroys all of them, so each test starts with a
    /// scene that has only its own EventSystem.
    /// </summary>
    readonly List<GameObject> scene = new List<GameObject>();

    public InputTests()
    {
        // Without an EventSystem and an input module, uGUI sees no pointer or keyboard events and
        // no handler runs.
        scene.Add(new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule)));
    }

    public void Dispose()
    {
        foreach (var go in scene) UnityEngine.Object.DestroyImmediate(go);
        // One frame passes after the objects are destroyed, before the next test builds its scene.
        Player.Frame(1f / 60f);
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Player.Frame(1f / 60f);
    }

    // The host's `click X Y`: the button is down for one frame and up the next.
    static void Click(Vector2 screen)
    {
        Input.SetMousePosition(screen);
        Input.SetMouseButton(0, true);
        Frames(1);
        // The release comes one frame after the press, so the module sees the press and the
        // release in separate frames.
        Input.SetMouseButton(0, false);
        Frames(1);
    }

    // The host's `type TEXT` then `key Return`.
    static void TypeAndReturn(string text)
    {
        // The text is queued in the same frame that Return goes down, so the field takes the text
        // before the submit.
        Input.AddInputString(text);
        Input.SetKey(KeyCode.Return, true);
        Frames(1);
        Input.SetKey(KeyCode.Return, false);
        Frames(1);
    }

    GameObject Canvas()
    {
        // The GraphicRaycaster is what lets the event system find uGUI targets under the pointer.
        // Without it, clicks hit nothing.
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        scene.Add(canvas);
        return canvas;
    }

    static GameObject UIObject(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // The false argument keeps the child's local layout relative to the canvas rather than its
        // world position.
        go.transform.SetParent(parent.transform, false);
        foreach (var c in components) go.AddComponent(c);
        return go;
    }

    UIDocument Document()
    {
        var go = new GameObject("Document");
        scene.Add(go);
        var doc = go.AddComponent<UIDocument>();
        // The root is sized to the screen so its children get a layout, and with it screen
        // positions that can be clicked.
        doc.rootVisualElement.style.width = Screen.width;
        doc.rootVisualElement.style.height = Screen.height;
        return doc;
    }

    /// <summary>
    /// worldBound counts y down from the top, while Input's mouse position counts y up from the
    /// bottom. For example, on a screen 1080 high, a centre at y 100 becomes 980.
    /// </summary>
    static Vector2 ScreenPoint(VisualElement e) => new Vector2(e.worldBound.center.x, Screen.height - e.worldBound.center.y);

    [Fact]
    public void ClicksRunTheHandlersOfAUGuiButtonAndOfAUIToolkitButton()
    {
        // uGUI: ConfirmBaloonGUI's balloon, its Confirm button wired to ConfirmAction as the scene wires it
        var confirm = UIObject(Canvas(), "ConfirmBaloonGUI").AddComponent<ConfirmBaloonGUI>();
        var baloon = UIObject(confirm.gameObject, "ConfirmBaloon");
        var window = UIObject(baloon, "Window");
        ((RectTransform)window.transform).sizeDelta = new Vector2(300, 150);
        UIObject(window, "Confirm", typeof(Image), typeof(Button)).GetComponent<Button>().onClick.AddListener(confirm.ConfirmAction);
        confirm.baloon = baloon;
        confirm.baloonObject = (RectTransform)window.transform;
        bool confirmed = false;
        // The balloon is placed at (400, 300), which is where the second click lands.
        confirm.CreateConfirmationBaloon("Delete", "Delete the wall?", "Yes", null, new Vector3(400, 300), null, () => confirmed = true);
        Click(new Vector2(900, 900));   // off the balloon: nothing
        Assert.False(confirmed);
        Click(new Vector2(400, 300));
        Assert.True(confirmed);
        Assert.False(ConfirmBaloonGUI.Showed);

        // UI Toolkit: the app's window view; its close button hides the window (UITWindow.HideWindow)
        var doc = Document();
        var uitWindow = new UITWindow();
        uitWindow.Init(doc.rootVisualElement);
        doc.rootVisualElement.Add(uitWindow.main);
        // The close button is given a size so its worldBound is not empty and a click can land
        // inside it.
        uitWindow.closeWindowButton.style.width = 20;
        uitWindow.closeWindowButton.style.height = 20;
        // Two frames let UI Toolkit compute the layout before worldBound is read.
        Frames(2);
        Click(ScreenPoint(uitWindow.closeWindowButton));
        Assert.Null(uitWindow.main.parent);
    }

    [Fact]
    public void TypingFillsTheClickedFieldAndReturnSubmitsIt()
    {
        // uGUI: an InputField with the app's SubmitInputHelper
        var field = UIObject(Canvas(), "NameField", typeof(Image), typeof(InputField), typeof(SubmitInputHelper));
        ((RectTransform)field.transform).sizeDelta = new Vector2(200, 30);
        string submitted = null;
        var helper = field.GetComponent<SubmitInputHelper>();
        helper.OnSubmit = new ButtonHelper.DataSendEvent();
        helper.OnSubmit.AddListener(v => submitted = v);
        Frames(1);
        // A new RectTransform sits at its parent's centre, so a click at the screen's centre lands
        // on the field.
        Vector2 center = new Vector2(Screen.width / 2f, Screen.height / 2f);
        Click(center);
        TypeAndReturn("Kitchen");
        Assert.Equal("Kitchen", submitted);
        Click(center);   // still selected after Return: the click activates it again
        TypeAndReturn("Bedroom");
        Assert.Equal("Bedroom", submitted);

        // UI Toolkit: the app's text input module (PInputField); Return ends the edit with the typed value
        var doc = Document();
        var module = new UITTextfieldModule();
        module.Init(doc.rootVisualElement);
        module.Show();
        string ended = null;
        module.onEndEdit += v => ended = v;
        var input = doc.rootVisualElement.Q<PInputField>();
        input.style.width = 200;
        input.style.height = 30;
        // The layout is computed before ScreenPoint reads the field's bounds.
        Frames(2);
        Click(ScreenPoint(input));
        TypeAndReturn("Hall");
        Assert.Equal("Hall", ended);
    }

    [Fact]
    public void ASaveDialogWritesWhereTheUserAnswersAndNothingOnCancel()
    {
        string dir = Path.Combine(Path.GetTempPath(), "telromex-file-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string path = Path.Combine(dir, "plan.pdf");
            // Each dialog takes the next queued answer. An empty array answers like a cancel.
            Crosstales.FB.FileBrowser.Instance.Answers.Enqueue(new[] { path });   // the host's `file PATH`
            FileSaveManager.SaveDataOnDisk(new byte[] { 1, 2, 3 }, "plan.pdf", ".pdf");
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));
            Assert.Equal(dir, UGlobalParameters.lastOpenedFolder);

            Crosstales.FB.FileBrowser.Instance.Answers.Enqueue(new string[0]);    // the host's `file`: cancel
            FileSaveManager.SaveDataOnDisk(new byte[] { 4 }, "other.pdf", ".pdf");
            Assert.Single(Directory.GetFiles(dir));
            Assert.False(UGlobalParameters.Busy);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void TheWheelAndTheZoomKeysZoomThePlanCamera()
    {
        // The object is kept inactive while its components are added. CameraControl's Awake then
        // runs only on SetActive(true), after the camera is already orthographic with size 10. The
        // MainCamera tag is what lets Camera.main find it.
        var go = new GameObject("Main Camera") { tag = "MainCamera" };
        go.SetActive(false);
        go.AddComponent<Camera>().orthographic = true;
        go.GetComponent<Camera>().orthographicSize = 10f;
        go.AddComponent<CameraControl>();
        scene.Add(go);
        go.SetActive(true);
        Frames(2);
        Input.SetMousePosition(new Vector3(500, 500, 0));
        Frames(1);

        float before = CameraControl.tempOSize;
        Input.SetScrollDelta(new Vector2(0, 1));   // wheel up: closer
        Frames(1);
        Assert.True(CameraControl.tempOSize < before);

        before = CameraControl.tempOSize;
        Input.SetKey(KeyCode.Minus, true);          // ZoomOut held: further
        Frames(30);
        Input.SetKey(KeyCode.Minus, false);
        Frames(1);
        Assert.True(CameraControl.tempOSize > before);
        // After the key is up and one frame has passed, the ZoomOut axis reads 0, so the zoom
        // stops.
        Assert.Equal(0f, Input.GetAxis("ZoomOut"));
    }
}
