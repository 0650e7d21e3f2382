/*
 * Each frame, raycasts the UI under the mouse and publishes the tag and POPObject of the topmost
 * hit through static properties that other code can read. The values are recomputed only when the
 * topmost object changes. They are cleared when nothing is hit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class UISystem : MonoBehaviour
{
    public static string CurentObjectTag { get; private set; } = "";
    public static POPObject CurentPOPObject { get; private set; } = null;

    public List<RaycastResult> raycastHits = new List<RaycastResult>();
    private const string EmptyTag = "";
    private GameObject prevGO = null;

    /// <summary>
    /// Returns true when no tag is recorded, either because nothing is under the pointer or because
    /// the hit object's tag is empty; otherwise it needs an exact match.
    /// </summary>
    public static bool CurrentObjectTagEqualOrEmpty(string _tag)
    {
        if (string.IsNullOrEmpty(CurentObjectTag)) return true;
        return CurentObjectTag.Equals(_tag);
    }

    void Update()
    {
        var pointer = new PointerEventData(EventSystem.current);

        pointer.position = Input.mousePosition;

        // An IndexOutOfRangeException from the raycast is swallowed, so the frame goes on with
        // whatever the list then holds.
        try
        {
            EventSystem.current.RaycastAll(pointer, raycastHits);
        }
        catch (System.IndexOutOfRangeException)
        { }

        if (raycastHits != null && raycastHits.Count > 0)
        {
            // Skipping an unchanged topmost object keeps the CUtility.GetPOPObject lookup to once
            // per change rather than once per frame.
            if (prevGO != raycastHits[0].gameObject)
            {
                prevGO = raycastHits[0].gameObject;
                CurentObjectTag = (raycastHits[0].gameObject != null) ? raycastHits[0].gameObject.tag : EmptyTag;
                if (raycastHits[0].gameObject != null)
                {
                    CurentPOPObject = CUtility.GetPOPObject(raycastHits[0].gameObject);
                }
                else
                {
                    CurentPOPObject = null;
                }
            }
            return;
        }

        CurentObjectTag = EmptyTag;
        CurentPOPObject = null;
        // Clearing prevGO makes the next hit recompute its values, even when it lands on the same
        // object as before.
        prevGO = null;
    }
}
