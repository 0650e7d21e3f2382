/*
 * Shows a popup built from a UXML template. Init instantiates it once, and Show attaches it under
 * the shared ActionWindowsParent element, places it at the cursor and starts an Escape watcher.
 * OnClose detaches and disables it, which also ends the watcher's loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class ActionsWindow {

    public VisualElement main;
    public VisualElement window;

    public UITCatalogSettings catSettings;

    public bool inited;

    public virtual void Init (VisualTreeAsset _vta) {
        if (inited) return;

        if (main == null) {
            main = _vta.Instantiate().Q<VisualElement>("Background");
            // A pointer press that reaches the background is stopped there and closes the window.
            main.RegisterCallback<PointerDownEvent>(_ev => {
                _ev.StopImmediatePropagation();
                OnClose();
            });
        }

        main.SetEnabled(false);
        window = main.Q<VisualElement>("Window");
        // The Clickable's action is empty, and it only responds to left clicks held with Shift or
        // Control on the window.
        var drag = new Clickable(() => { });

        drag.activators.Add(new ManipulatorActivationFilter {
            button = MouseButton.LeftMouse,
            modifiers = EventModifiers.Shift
        });
        drag.activators.Add(new ManipulatorActivationFilter {
            button = MouseButton.LeftMouse,
            modifiers = EventModifiers.Control
        });
        window.AddManipulator(drag);
        inited = true;
    }

    public virtual void Show(bool _setPosition = true) {
        UITMain.ActionWindowsRootVisualElement.Q<VisualElement>("ActionWindowsParent").Add(main);
        main.SetEnabled(true);

        if (_setPosition) {
            CommonHelper.WaitForFrame(() => {
                // Input.mousePosition counts y from the bottom and UI Toolkit from the top, so y
                // is flipped and divided by the UI scale. At scale 1 with screen height 1000,
                // mouse y 100 and window height 300, the result is 900. That exceeds 700, so the
                // window opens above the cursor at 600.
                float tPos = (Screen.height - Input.mousePosition.y) / UITMain.uiScale;
                if (tPos > Screen.height / UITMain.uiScale - window.resolvedStyle.height) tPos = Mathf.Max(0, tPos - window.resolvedStyle.height);

                window.style.top = tPos;
                window.style.left = Mathf.Min(Input.mousePosition.x / UITMain.uiScale, Screen.width / UITMain.uiScale - window.resolvedStyle.width);
            });
        }

        CommonHelper.RunCoroutine(WaitForEscape());
    }

    private IEnumerator WaitForEscape() {
        yield return null;
        while (main.enabledInHierarchy) {
            yield return null;
            if (!UGlobalParameters.Busy && Input.GetKeyDown(KeyCode.Escape)) {
                // Escape blurs a focused element one frame later, and it closes the window only
                // when nothing is focused.
                if (main.panel.focusController.focusedElement != null) {
                    yield return null;
                    main.panel.focusController.focusedElement.Blur();
                } else if (main.panel.focusController.focusedElement == null || !(main.panel.focusController.focusedElement is TextField)) {
                    OnClose();
                }
            }
        }
    }

    public virtual void OnClose(){
        main.RemoveFromHierarchy();
        main.SetEnabled(false);
    }
}
