/*
 * Enlarges the object by the scale fraction while the pointer is over it, and on click sends
 * ClickedOnMe with this GameObject to its parent.
 */
using UnityEngine;

public class ScaleByHover : MonoBehaviour
{
    public float scale = 0.1f;

    Vector3 bScale = Vector3.one;

    private void Awake()
    {
        bScale = transform.localScale;
    }

    void OnMouseEnter()
    {
        // With scale 0.1, a base of (1,1,1) becomes (1.1,1.1,1.1).
        transform.localScale = bScale + bScale * scale;
    }

    void OnMouseExit()
    {
        transform.localScale = bScale;
    }

    void OnMouseDown()
    {
        // RequireReceiver logs an error if nothing on the parent handles the message.
        transform.parent.SendMessage("ClickedOnMe", this.gameObject, SendMessageOptions.RequireReceiver);
    }
}
