/*
 * Relays Unity's mouse callbacks on this object's collider. Each callback fires the matching
 * inspector-assigned UnityEvent, then sends the same message to the reciever object when one is
 * set. Drag only fires its event, and SelectMS only relays to reciever.
 */
using UnityEngine;
using UnityEngine.Events;
public class ObjectEventHandler : MonoBehaviour
{
    public GameObject reciever;
    public UnityEvent onMouseEnter;
    public UnityEvent onMouseExit;
    public UnityEvent onMouseDown;
    public UnityEvent onMouseUp;
    public UnityEvent onMouseDrag;

    void OnMouseEnter()
    {
        if (onMouseEnter != null)
            onMouseEnter.Invoke();
        if (reciever != null)
        {
            // DontRequireReceiver lets the message pass silently when nothing on reciever has a
            // method of that name.
            reciever.SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver);
        }
    }
    void OnMouseExit()
    {
        if (onMouseExit != null)
            onMouseExit.Invoke();
        if (reciever != null)
        {
            reciever.SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver);
        }
    }
    void OnMouseDown()
    {
        if (onMouseDown != null)
            onMouseDown.Invoke();
        if (reciever != null)
        {
            reciever.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
        }
    }
    void OnMouseUp()
    {
        if (onMouseUp != null)
            onMouseUp.Invoke();
        if (reciever != null)
        {
            reciever.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
        }
    }
    /// <summary>
    /// Has no UnityEvent, so a SelectMS message sent here only reaches reciever.
    /// </summary>
    void SelectMS()
    {
        if (reciever != null)
        {
            reciever.SendMessage("SelectMS", SendMessageOptions.DontRequireReceiver);
        }
    }
    void OnMouseDrag()
    {
        if (onMouseDrag != null)
            onMouseDrag.Invoke();
    }
}
