/*
 * Highlights the scene object under the mouse in 3D mode, and highlights the current selection
 * again whenever it changes. An object is highlighted by adding an HOObject component with the
 * chosen colors, and removing that component clears the highlight. A coroutine raycasts every
 * frame and passes hits to SetHited, which tracks a single prevHitedGO so repeated hits on the
 * same object do nothing. The static Highlight and Dislight methods go through the instance stored
 * in Start, so Highlight is ignored until Start has run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HighlightManager : MonoBehaviour
{
    /// <summary>
    /// Optional hook run on every candidate in SetHited; its return value, which may be null, is
    /// the object that gets highlighted.
    /// </summary>
    public delegate GameObject CheckHighlightObject(GameObject go);
    public static CheckHighlightObject checkMethod;

    public static bool isActivated = false;

    static HighlightManager handler;

    public float changeColorSpeed = 2;
    public Color hightlightColor = Color.green;

    int mask;
    GameObject prevHitedGO;

    public static void Highlight(GameObject go, bool dislightPrevious = true) {
        Highlight(go, UGlobalParameters.handler.selectedColor, UGlobalParameters.handler.altSelectedColor, dislightPrevious);
    }

    public static void Highlight(GameObject go, Color color, Color altColor, bool dislightPrevious = true)
    {
        if (handler != null)
        {
            handler.SetHited(go, color, altColor, dislightPrevious);
        }
    }

    public static void Dislight(GameObject go = null)
    {
        // Called without an argument, it removes every HOObject in the scene. Clearing prevHitedGO
        // lets the next SetHited highlight the same object again instead of stopping at its
        // equality check.
        HOObject[] hoObj = (go != null) ? go.GetComponentsInChildren<HOObject>() : FindObjectsOfType<HOObject>();

        if (hoObj != null)
        {
            for (int i = 0; i < hoObj.Length; i++)
            {
                Destroy(hoObj[i]);
            }
        }
        if (handler != null)
        {
            handler.prevHitedGO = null;
        }
    }

    void Start()
    {
        StartCoroutine(UnderMouseChecker());
        handler = this;

        MultiselectManager.handler.SelectionChangeHappened += ShowInfoSelectedObjs;
    }

    void ShowInfoSelectedObjs(int selectedCount)
	{
		// Each Highlight call passes dislightPrevious as false so every selected object stays lit;
		// in 2D only Room selections are highlighted.
		Dislight();
        if (URGui.in3D)
        {

            List<POPObjectPart> selected = MultiselectManager.GetSelected3D;
            if (selected != null)
            {
                for (int i = 0; i < selected.Count; i++)
                {
                    Highlight(selected[i].gameObject, false);
                }
            }
        } else
        {
            List<POPObject> selected = MultiselectManager.GetSelected;
            if (selected != null)
            {
                for (int i = 0; i < selected.Count; i++)
                {
                    if(selected[i] is Room)
                        Highlight(selected[i].gameObject, false);
                }
            }
        }
    }

    IEnumerator UnderMouseChecker()
    {
        // The ray cast below reaches up to 100 units and uses the 3D mask without the control,
        // substrate, plane and ignore-raycast layers.
        mask = FUtilities.RemoveLayersFromMask(URGui.mask3D,
            new int[] { LayerMask.NameToLayer("3DControls"),
                LayerMask.NameToLayer("Substrate"),
                LayerMask.NameToLayer("MainPlane"),
                LayerMask.NameToLayer("Ignore Raycast"),
                LayerMask.NameToLayer("Ignore Raycast 3D")});

        while (enabled)
        {
			// A view-only project disables the component, which ends this loop for good.
			if (ProjectsManager.CurrentProject != null && ProjectsManager.CurrentProject.ViewOnly)
			{
				enabled = false;
				break;
			}
             
			yield return null;
            if (URGui.in3D && isActivated)
            {
                if (!GLobalUI.enableGlobalUI || UGlobalParameters.OnScreenShotButton || FUtilities.IsPointOnInterface())
                {
                    SetHited(null);
                }
                else
                {
                    RaycastHit hit;
                    if (Physics.Raycast(CCamera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 100, mask))
                    {
                        // Hits on objects tagged Hightlighted are skipped, which leaves the
                        // current highlight unchanged.
                        if (!hit.collider.gameObject.tag.Equals("Hightlighted"))
                        {
                            SetHited(hit.collider.gameObject);
                        }
                    }
                    else
                    {
                        SetHited(null);
                    }
                }
            }
        }
    }

    void SetHited(GameObject hitedGO)
    {
        SetHited(hitedGO, UGlobalParameters.handler.selectedColor, UGlobalParameters.handler.altSelectedColor);
    }

    void SetHited(GameObject hitedGO, Color color, Color altColor, bool unhitPrevious = true)
    {
        if (prevHitedGO == hitedGO)
            return;

        if (checkMethod != null)
        {
            hitedGO = checkMethod(hitedGO);
            if (prevHitedGO == hitedGO)
                return;
        }

        if (hitedGO != null)
        {
            // The old HOObject is destroyed immediately so AddComponent does not stack a second
            // one and the new colors take effect.
            if (hitedGO.GetComponent<HOObject>() != null)
            {
                DestroyImmediate(hitedGO.GetComponent<HOObject>());
            }
            HOObject hoObject = hitedGO.AddComponent<HOObject>();
            hoObject.color = color;
            hoObject.altColor = altColor;
        }

        // With unhitPrevious false the old highlight stays, yet prevHitedGO still moves to the new
        // object, so the old one is no longer tracked here.
        if (unhitPrevious && prevHitedGO != null && prevHitedGO.GetComponent<HOObject>() != null)
        {
            DestroyImmediate(prevHitedGO.GetComponent<HOObject>());
        }
        prevHitedGO = hitedGO;
    }
}
