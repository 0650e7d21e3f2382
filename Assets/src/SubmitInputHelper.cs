/*
 * Raises OnSubmit with the field text when editing ends through Return or keypad Enter. EndEdit
 * raises it with no key check.
 */
using UnityEngine;
 
using UnityEngine.UI;

[RequireComponent(typeof(InputField))]
public class SubmitInputHelper : MonoBehaviour
{
	public ButtonHelper.DataSendEvent OnSubmit;
	public InputField inputField;

	private void Start()
	{
		inputField = GetComponent<InputField>();
		if(inputField == null)
			return;
		
		inputField.onEndEdit.AddListener(
			(val) =>
			{
				// onEndEdit also fires on focus loss, so the key check tells a real submit apart
				// from clicking away.
				if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
				{
					if(OnSubmit != null)
						OnSubmit.Invoke(inputField.text);
				}
			}
			);
	}
	
	public void EndEdit()
	{
		if(OnSubmit != null)
			OnSubmit.Invoke(inputField.text);
	}
}
