/*
 * Tracks hover over this object, raising enter and exit callbacks and setting a static flag shared
 * by all instances. An exit that happens while the left button is held is deferred until the
 * button is released.
 */
using UnityEngine;
using System.Collections;
using System;

public class ObjectHoverrHelper : MonoBehaviour
{
    public static bool mouseOnMoveAxis;
    public Action onPointerEnter;
    public Action onPointerExit;
    
    private bool waiting;

    public void OnMouseEnter()
    {
        if (InputVCR.handler.GetMouseButton(0)) return;
        if (FUtilities.IsPointOnInterface()) return;
        onPointerEnter?.Invoke();
        mouseOnMoveAxis = true;
    }

    public void OnMouseExit()
    {
        // waiting stops a second WaitMouse from starting while one is already pending.
        if (waiting) return;
        if (InputVCR.handler.GetMouseButton(0))
        {
            waiting = true;
            StartCoroutine(WaitMouse());
            return;
        }
        onPointerExit?.Invoke();
        mouseOnMoveAxis = false;
    }

    public void OnMouseDown()
    {
        if (FUtilities.IsPointOnInterface()) return;
        // Enter runs before exit, so while the button is still down the exit waits in WaitMouse.
        OnMouseEnter();
        OnMouseExit();
    }

    public void OnDisable()
    {
        mouseOnMoveAxis = false;
        waiting = false;
    }

    private IEnumerator WaitMouse()
    {
        while (InputVCR.handler.GetMouseButton(0)) yield return null;
        onPointerExit?.Invoke();
        mouseOnMoveAxis = false;
        waiting = false;

    }
}
