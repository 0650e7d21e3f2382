/*
 * Turns the Up and Down arrow keys into clicks on two assigned buttons, such as stepping a value
 * up or down. Keys are read through InputVCR.handler each frame, either while this object is
 * selected or at all times when checkActive is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class KeyInputHelper : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    public Button up;
    public Button down;
    public bool checkActive;
    bool isSelected = false;
    public void OnDeselect(BaseEventData eventData)
    {
        isSelected = false;
    }

    public void OnSelect(BaseEventData eventData)
    {
        isSelected = true;
    }

    void Update()
    {
        // Keys are ignored only when the object is unselected and checkActive is off; either
        // condition alone enables them.
        if(!isSelected && !checkActive)
        {
            return;
        }
        if (InputVCR.handler.GetKeyDown(KeyCode.UpArrow) && up != null)
        {
            up.onClick.Invoke();
        }
        if (InputVCR.handler.GetKeyDown(KeyCode.DownArrow) && down != null)
        {
            down.onClick.Invoke();
        }
    }
}
