/*
 * Lets one element of a group highlight itself inside that group while the pointer is over it.
 * SetupContainer stores the element's own object and its group's object. Pointer enter and exit
 * then message the group object to switch the alternate colour on or off for a one-item list
 * holding that element.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class GroupElementContGUI : MonoBehaviour,IPointerEnterHandler, IPointerExitHandler {

	private GameObject groupInstanceGO;
	private GameObject thisInstanceGO;

    public void SetupContainer(POPObject child)
    {
        // Must run before any pointer event; until then groupInstanceGO is null and both handlers
        // do nothing.
        groupInstanceGO = child.myGroup.instanceGO;
        thisInstanceGO = child.instanceGO;
    }

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (groupInstanceGO != null) {
			// DontRequireReceiver makes the call a no-op when no script on the group object
			// handles "AltColorGoOn", instead of logging an error.
			groupInstanceGO.SendMessage("AltColorGoOn", new List<GameObject>(){thisInstanceGO},SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public void OnPointerExit(PointerEventData eventData)
	{
		if (groupInstanceGO != null) {
			groupInstanceGO.SendMessage("AltColorGoOff", new List<GameObject>(){thisInstanceGO},SendMessageOptions.DontRequireReceiver);
		}
	}
}
