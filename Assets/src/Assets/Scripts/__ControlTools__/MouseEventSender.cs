/*
 * Forwards mouse press and release on this object to its parent as messages carrying this
 * GameObject; a parent with no receiver is ignored.
 */
using UnityEngine;

public class MouseEventSender : MonoBehaviour
{
   
    void OnMouseDown()
    {
        transform.parent.SendMessage("OnChildrenMouseDown", gameObject, SendMessageOptions.DontRequireReceiver);
    }

    void OnMouseUp()
    {
        transform.parent.SendMessage("OnChildrenMouseUp", gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
