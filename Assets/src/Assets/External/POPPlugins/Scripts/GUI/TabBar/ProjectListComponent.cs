/*
 * Makes a list entry a Selectable that can be dragged: starting a drag clones it as a
 * half-transparent floating copy that follows the mouse, and ending the drag or clicking destroys
 * that copy. Enter, click and exit are passed to assignable delegates, and the static selected
 * slot is shared by every instance.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ProjectListComponent : Selectable, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerClickHandler, IPointerExitHandler
{
    public GUIHelpers.OnEvent pointerEnter, pointerClick, pointerExit;

    private RectTransform copyRT;

    /// <summary>
    /// Offset from the item to the mouse at drag start, so the copy keeps its grab point; a mouse
    /// at (110,60) over an item at (100,50) gives (10,10).
    /// </summary>
    private Vector3 delta;

    private Rect contentRect;

    private static ProjectListComponent selectedTemp;
    public static ProjectListComponent selected
    {
        get
        {
            return selectedTemp;
        }
        set
        {
            selectedTemp = value;
        }
    }

    public void OnBeginDrag(PointerEventData _p)
    {
        if (!GLobalUI.enableGlobalUI)
            return;

        //копия объекта
        GameObject copy = Instantiate(gameObject);
        copy.AddComponent<LayoutElement>().ignoreLayout = true;
        // Moving the copy three parents up, with its world position kept, takes it out of the
        // list's layout while leaving it in place on screen; being the last sibling draws it on
        // top.
        copy.transform.SetParent(transform.parent.parent.parent, true);
        copy.transform.SetAsLastSibling();
        copy.AddComponent<CanvasGroup>().alpha = 0.5f;
        copyRT = copy.transform as RectTransform;
        copyRT.sizeDelta = (transform as RectTransform).sizeDelta;
        delta = InputVCR.handler.mousePosition - (transform as RectTransform).position;

        StartCoroutine(WatchDragging());
    }

    public void OnDrag(PointerEventData _p)
    {
        if (!GLobalUI.enableGlobalUI)
            return;

        if (copyRT != null)
        {
            copyRT.position = InputVCR.handler.mousePosition - delta;
        }
    }

    public void OnEndDrag(PointerEventData _p)
    {
        if (!GLobalUI.enableGlobalUI)
            return;

        EndDrag();
   
    }

    public override void OnPointerEnter(PointerEventData _d)
    {
        // Overrides Selectable without calling the base method, so only the delegate reacts to
        // hover.
        if (!IsInteractable())
            return;

        pointerEnter?.Invoke();
    }

    public void OnPointerClick(PointerEventData _d)
    {   
         pointerClick?.Invoke();

        if (copyRT != null)
            Destroy(copyRT.gameObject);
    }

    public override void OnPointerExit(PointerEventData _d)
    {
        if (IsInteractable())
            pointerExit?.Invoke();
    }

    IEnumerator WatchDragging()
    {
        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
        }
    }

    public virtual void EndDrag()
    {
        if (copyRT != null)
            Destroy(copyRT.gameObject);
    }

    /// <summary>
    /// World-space rect built from the bottom-left corner and the local size times the lossy scale;
    /// a 100x50 rect at scale 2 gives 200x100.
    /// </summary>
    public static Rect GetWorldRect(RectTransform rt)
    {
        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        Vector3 bottomLeft = corners[0];
        Vector2 scale = new Vector2(rt.lossyScale.x * rt.rect.size.x,
                                    rt.lossyScale.y * rt.rect.size.y);
        return new Rect((Vector2)bottomLeft, scale);
    }
}
