/*
 * Keeps a UI object at a point given in a linked transform's local space, plus an adjustable
 * Shift, and sets its caption text. Setting LinkPoint repositions at once, so LinkedTransform must
 * be assigned first. Changing Shift or moving the linked transform takes effect only at the next
 * UpdatePosition call.
 */
using UnityEngine;
using TMPro;

public class CornerUI : MonoBehaviour
{
    //link info
    private Vector3 linkPoint = Vector3.zero;

    [SerializeField]
    private TextMeshProUGUI caption;

    public Vector3 Shift { get; set; } = Vector3.zero;

    public string Caption
    {
        set
        {
            caption.text = value;
        }
    }
    public Vector3 LinkPoint
    {
        set
        {
            linkPoint = value;
            UpdatePosition();
        }
    }
    public Transform LinkedTransform { get; set; }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
    public void Show()
    {
        gameObject.SetActive(true);
    }
    public void UpdatePosition()
    {
        // Point and Shift are added in local space before conversion, so Shift scales and rotates
        // with the linked transform.
        transform.position = LinkedTransform.TransformPoint(linkPoint + Shift);
    }
}
