/*
 * Turns Unity UI events on its GameObject into parameterless delegate calls, and relays raw enter,
 * exit, down and up events to the listed Selectables so they show their own transitions. With
 * shouldCheckInteractable set, most handlers first require an interactable hierarchy and an
 * interactable Selectable on the same object. A flag held from the start to the end of a drag
 * swallows clicks during that time, and disabling the object fires OnDisableEvent and then
 * PointerExit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.UI;

public class PointerGUIHelper : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler,
    ISelectHandler, IDeselectHandler, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public bool shouldCheckInteractable;
    /// <summary>
    /// Cached in Start; until then, or when the object has no Selectable, only the hierarchy check
    /// applies.
    /// </summary>
    private Selectable mySelectable;
    /// <summary>
    /// Receivers for relayed enter, exit, down and up events; select, click and drag events are not
    /// relayed.
    /// </summary>
    public List<Selectable> selectables = new List<Selectable>();

    void Start()
    {
        mySelectable = gameObject.GetComponent<Selectable>();
    }

    public delegate void OnPointerEnterDelegate();
    public GUIHelpers.OnEvent PointerEnter;
    public GUIHelpers.OnEvent PointerDown;
    public GUIHelpers.OnEvent PointerUp;
    public GUIHelpers.OnEvent PointerExit;
    public GUIHelpers.OnEvent PointerClick;
    public GUIHelpers.OnEvent Select;
    public GUIHelpers.OnEvent Deselect;
    public GUIHelpers.OnEvent onBeginDrag;
    public GUIHelpers.OnEvent onDrag;
    public GUIHelpers.OnEvent onEndDrag;
    public GUIHelpers.OnEvent OnDisableEvent;

    /// <summary>
    /// True from OnBeginDrag to OnEndDrag; OnPointerClick skips the click delegate while it is set.
    /// </summary>
    bool isDragged;

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Both guards apply only with shouldCheckInteractable: one asks
        // GUtilities.interactableInHierarchy about this transform, the other checks the own
        // Selectable's interactable flag; if either fails, the event is dropped.
        if (shouldCheckInteractable && !GUtilities.interactableInHierarchy(transform))
            return;
        if (shouldCheckInteractable && mySelectable != null && !mySelectable.interactable)
            return;
        if (PointerEnter != null)
            PointerEnter();
        if (selectables != null)
        {
            foreach (var select in selectables)
            {
                select.OnPointerEnter(eventData);
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (shouldCheckInteractable && !GUtilities.interactableInHierarchy(transform))
            return;
        if (shouldCheckInteractable && mySelectable != null && !mySelectable.interactable)
            return;
        if (PointerExit != null)
            PointerExit();
        if (selectables != null)
        {
            foreach (var select in selectables)
            {
                select.OnPointerExit(eventData);
            }
        }
    }

    public void OnPointerClick(PointerEventData _data)
    {
        // this == null uses Unity's overloaded equality and is true once the component has been
        // destroyed, so a late event on a destroyed helper is dropped.
        if (this == null || shouldCheckInteractable && !GUtilities.interactableInHierarchy(transform))
            return;
        if (shouldCheckInteractable && mySelectable != null && !mySelectable.interactable)
            return;
        if (PointerClick != null) {
            // The click is dropped while isDragged is set, so a drag does not also fire
            // PointerClick.
            if (!isDragged)
            PointerClick();
        }
    }

    public void OnSelect(BaseEventData _data)
    {
        if (this == null || shouldCheckInteractable && !GUtilities.interactableInHierarchy(transform))
            return;
        if (shouldCheckInteractable && mySelectable != null && !mySelectable.interactable)
            return;
        if (Select != null)
            Select();
    }

    public void OnDeselect(BaseEventData _data)
    {
        if (this == null || shouldCheckInteractable && !GUtilities.interactableInHierarchy(transform))
            return;
        if (shouldCheckInteractable && mySelectable != null && !mySelectable.interactable)
            return;
        if (Deselect != null)
            Deselect();
    }

    public void OnPointerDown(PointerEventData _data)
    {
        if (shouldCheckInteractable && !GUtilities.interactableInHierarchy(transform))
            return;
        if (shouldCheckInteractable && mySelectable != null && !mySelectable.interactable)
            return;
        if (PointerDown != null)
            PointerDown();
        if (selectables != null)
        {
            foreach (var select in selectables)
            {
                select.OnPointerDown(_data);
            }
        }
    }

    public void OnPointerUp(PointerEventData _data)
    {
        if (shouldCheckInteractable && !GUtilities.interactableInHierarchy(transform))
            return;
        if (shouldCheckInteractable && mySelectable != null && !mySelectable.interactable)
            return;
        if (PointerUp != null)
            PointerUp();
        if (selectables != null)
        {
            foreach (var select in selectables)
            {
                select.OnPointerUp(_data);
            }
        }
    }

    public void OnBeginDrag(PointerEventData _data)
    {
        if (shouldCheckInteractable && !GUtilities.interactableInHierarchy(transform))
            return;
        if (shouldCheckInteractable && mySelectable != null && !mySelectable.interactable)
            return;
        if (onBeginDrag != null)
            onBeginDrag();
        // Set after the delegate runs; OnEndDrag clears it again.
        isDragged = true;
    }

    public void OnDrag(PointerEventData _data)
    {
        if (shouldCheckInteractable && !GUtilities.interactableInHierarchy(transform))
            return;
        if (shouldCheckInteractable && mySelectable != null && !mySelectable.interactable)
            return;
        if (onDrag != null)
            onDrag();
    }

    public void OnEndDrag(PointerEventData _data)
    {
        if (shouldCheckInteractable && !GUtilities.interactableInHierarchy(transform))
            return;
        if (shouldCheckInteractable && mySelectable != null && !mySelectable.interactable)
            return;
        if (onEndDrag != null)
            onEndDrag();
        isDragged = false;
    }

    /// <summary>
    /// Lets other code fire the exit delegate directly; it skips the hierarchy check and does not
    /// relay to selectables.
    /// </summary>
    public void CallPointerExit()
    {
        if (shouldCheckInteractable && mySelectable != null && !mySelectable.interactable)
            return;
        if (PointerExit != null)
            PointerExit();
    }

    void OnDisable()
    {
        // Runs without the interactable guards, so hover reactions are reset whenever the object
        // is disabled, after OnDisableEvent.
        if (OnDisableEvent != null) OnDisableEvent();
        if (PointerExit != null) PointerExit();
    }
}
