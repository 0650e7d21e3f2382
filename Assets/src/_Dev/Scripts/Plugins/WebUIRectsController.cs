/*
 * Tells the browser side whether the mouse is over any web-UI rectangle, so raycasts there can be
 * blocked. SetUIRectsForControl stores the rects in static state and creates a controller object
 * when none exists; its Awake registers it as handler. Update tests the mouse each frame and calls
 * BrowserAPI only when the result changes.
 */
using System.Collections;
using UnityEngine;

public class WebUIRectsController : MonoBehaviour {

    static Rect[] webUIBlokingRects;
    static WebUIRectsController handler;
    bool block;
    bool prevBlock;

    /// <summary>
    /// Flips Y so the origin is top-left; e.g. on a 1080-high screen, mouse y 1000 becomes 80.
    /// </summary>
    Vector2 ScreenMousePosition { get { return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y); } }

    public static void SetUIRectsForControl(Hashtable hRects)
    {
        var arRects = CUtility.TryGetArray(hRects, "rects");
        if (arRects == null)
            return;

        webUIBlokingRects = new Rect[arRects.Count];
        for (int i = 0; i < arRects.Count; i++)
        {
            var r = arRects[i] as Hashtable;
            // Entries that are not Hashtables stay as zero-sized default Rects.
            if (r != null)
            {
                webUIBlokingRects[i] = new Rect(CUtility.TryGetFloat(r, "x", 0), CUtility.TryGetFloat(r, "y", 0), CUtility.TryGetFloat(r, "w", 0), CUtility.TryGetFloat(r, "h", 0));
            }
        }

        if (handler == null)
        {
            new GameObject("Web UI rects controller", typeof(WebUIRectsController));
        }
    }

    private void Awake()
    {
        handler = this;
    }

    void Update()
    {
        block = false;
        if(webUIBlokingRects != null)
        {
            for (int i = 0; i < webUIBlokingRects.Length; i++)
            {
                if (webUIBlokingRects[i].Contains(ScreenMousePosition))
                {
                    block = true;
                    break;
                }
            }
        }
        
        if (prevBlock != block)
        {
            BrowserAPI.BlokingRaycastsByScreenRects(block);
            prevBlock = block;
        }
    }
}
