/*
 * Records the inherited action name whenever the event system reports a pointer click on this
 * object, so no Button is needed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;


public class AnalitycsClickHelper : AnalitycsElementHelper, IPointerClickHandler
{
    

    #region IPointerClickHandler implementation

	public void OnPointerClick(PointerEventData _d)
	{
		SendEvent();
	}

    #endregion
}
