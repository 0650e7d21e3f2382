/*
 * Hooks end-of-edit on a legacy InputField, a TextMesh Pro field, or both, found on the object if
 * unassigned. Each finished edit records the action name together with the entered text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class AnalitycsInputHelper : AnalitycsElementHelper
{
	public InputField myInput;
	public TMP_InputField tmpInput;

	private void Start()
	{
		if (myInput == null)
			myInput = gameObject.GetComponent<InputField>();

		if (myInput != null)
			myInput.onEndEdit.AddListener(OnEndEdit);

		if (tmpInput == null)
			tmpInput = gameObject.GetComponent<TMP_InputField>();

		if (tmpInput != null)
			tmpInput.onEndEdit.AddListener(OnEndEdit);

	}

	public void OnEndEdit(string _val)
	{
		AnalitycsSender.AddAction(actionName, _val);
	}

}
