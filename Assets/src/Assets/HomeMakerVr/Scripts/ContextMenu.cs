/*
 * Shows a UI Toolkit context menu for the object under the mouse when a middle click happens in
 * administrator mode. Update starts WaitForShowContextMenu, which waits for the button release and
 * checks that the cursor did not move. It then picks the nearest object from MouseControl, else
 * the hovered object, else none. ShowContextMenu re-enables the document, chooses a handler, fills
 * the caption and places the window at the cursor. A left or right click outside the window closes
 * the current handler and hides the root element.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class ContextMenu : MonoBehaviour
{
    [SerializeField]
    UIDocument
        uiDocument;

    private VisualElement
        mainWindow;

    private Label
        caption;

    /// <summary>
    /// Looked up by exact runtime type, so a subclass of a registered type finds no handler.
    /// </summary>
    Dictionary<System.Type, BaseContextHendler>
        contextByTypeHendlers;

    BaseContextHendler
        currentContextMenuHendler;

    bool UIEnable
    {
        get
        {
            if (uiDocument.rootVisualElement == null) return false;
            return uiDocument.rootVisualElement.style.display == DisplayStyle.Flex;
        }
        set
        {
            if (uiDocument.rootVisualElement != null)
            {
                uiDocument.rootVisualElement.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }
    }

    IEnumerator Initialize()
    {
        uiDocument.enabled = true;

        // Defers the element queries below by one frame after enabling the document.
        yield return null;

        mainWindow = uiDocument.rootVisualElement.Q("window");
        caption = uiDocument.rootVisualElement.Q("caption") as Label;
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(2) && HiddenControlPanel.AdministaratorModeEnabled)
        {
            StartCoroutine(WaitForShowContextMenu());
        }

        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            if (mainWindow != null)
            {
                if (!mainWindow.worldBound.Contains(Pixel2ScreenMousePosition))
                {
                    CloseContextMenu();
                }
            }
        }
    }


    Vector2 Pixel2ScreenMousePosition
    {
        get
        {
            var mousePos = (Vector2)Input.mousePosition;
            // Input.mousePosition counts y from the bottom; flipping gives a top-down y for
            // worldBound and window placement, e.g. y=100 on a 1080-pixel screen becomes 980.
            mousePos.y = Screen.height - mousePos.y;
            return mousePos;
        }
    }

    IEnumerator WaitForShowContextMenu()
    {
        var spos = Input.mousePosition;

        while (Input.GetMouseButton(2))
        {
            yield return null;
        }

        // Opens the menu only if the press and release positions match under EqualsAp, so a
        // middle-button drag does not open it.
        if (spos.EqualsAp(Input.mousePosition))
        {
            List<GameObject> distanceList = new List<GameObject>();

            List<POPObject> hits = MouseControl.GetPopObjectsUnderMouseByDistance(ref distanceList);

            if (hits.Count > 0)
            {
                yield return ShowContextMenu(hits[0]);
            }
            else if (HoverManager.Hovered != null)
            {
                yield return ShowContextMenu(HoverManager.Hovered);
            }
            else
            {
                yield return ShowContextMenu();
            }
        }
    }


    IEnumerator ShowContextMenu(POPObject pobj = null)
    {
        yield return Initialize();

        if (currentContextMenuHendler != null)
        {
            currentContextMenuHendler.Close();
        }

        if (pobj != null)
        {
            // With an object of an unregistered type the handler becomes null and nothing is
            // shown; with no object the previous handler is kept and re-initialised with null.
            currentContextMenuHendler = contextByTypeHendlers.ContainsKey(pobj.GetType()) ? contextByTypeHendlers[pobj.GetType()] : null;
        }

        if (currentContextMenuHendler == null) yield break;

        // A null object shows "-" in place of a name.
        caption.text = currentContextMenuHendler.Caption + ": " + (pobj != null ? pobj.name : "-");
        currentContextMenuHendler.Init(pobj, mainWindow);

        mainWindow.transform.position = Pixel2ScreenMousePosition;
        UIEnable = true;

    }

    void CloseContextMenu()
    {
        currentContextMenuHendler?.Close();
        UIEnable = false;
    }

    public ContextMenu()
    {
        // Only UFWallsPlan objects get a menu; other types need an entry here.
        contextByTypeHendlers = new Dictionary<System.Type, BaseContextHendler>()
        {
        { typeof(UFWallsPlan), new WallContextHendler() }
        };
    }

}
