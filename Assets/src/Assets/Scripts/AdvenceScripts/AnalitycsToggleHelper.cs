/*
 * Records the action name with the Toggle's new state, as "True" or "False", each time the
 * assigned or local Toggle changes value.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class AnalitycsToggleHelper : AnalitycsElementHelper
{
	public Toggle myToggle;

	private void Start()
	{
		if (myToggle == null)
			myToggle = gameObject.GetComponent<Toggle>();

		if (myToggle != null)
			myToggle.onValueChanged.AddListener(OnToggleChange);
	}

	public void OnToggleChange(bool _val)
	{
		AnalitycsSender.AddAction(actionName, _val.ToString());
	}

}
