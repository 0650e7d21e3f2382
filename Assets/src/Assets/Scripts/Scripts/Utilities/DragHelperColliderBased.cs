/*
 * Forwards mouse-down, enter and exit events from this object's collider to optional callbacks, so
 * other code can start a drag or react to hover. Unset callbacks are skipped.
 */
using UnityEngine;


public class DragHelperColliderBased : MonoBehaviour
{
    public GUIHelpers.OnEvent OnStartDrag;
    public GUIHelpers.OnEvent _OnMouseEnter;
    public GUIHelpers.OnEvent _OnMouseExit;

    void OnMouseDown()
    {
        if (OnStartDrag != null)
        {
            OnStartDrag();
        }
    }

    void OnMouseEnter()
    {
        if (_OnMouseEnter != null) _OnMouseEnter();
    }

    void OnMouseExit()
    {
        if (_OnMouseExit != null) _OnMouseExit();
    }
}
