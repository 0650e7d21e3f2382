/*
 * Sends a completed pointer click on this object to one of three inspector-assigned events, chosen
 * by the mouse button that made the click.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

#pragma warning disable 0649
public class ClickHandler : MonoBehaviour, IPointerClickHandler
{
    public UnityEvent leftMouseClick;
    public UnityEvent rightMouseClick;
    public UnityEvent middleMouseClick;

    private Button thisButton;

    private void Awake()
    {
        thisButton = base.GetComponent<Button>();
    }

    /// <summary>
    /// The EventSystem calls this once per completed click; a button other than left, right or
    /// middle raises none of the three events.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            leftMouseClick.Invoke();
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            rightMouseClick.Invoke();
        }
        else if (eventData.button == PointerEventData.InputButton.Middle)
        {
            middleMouseClick.Invoke();
        }
    }
}
