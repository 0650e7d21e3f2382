/*
 * Forwards mouse-down on this object to a target object: the ExtSetAsClickableObject target if
 * there is one, otherwise itself.
 */
using UnityEngine;

public class ShowHintClickMe : MonoBehaviour
{
	public GameObject forGO;
	private void Awake()
	{
		var exssco = gameObject.GetComponent<ExtSetAsClickableObject>();
		if(exssco != null)
		{
			forGO = exssco.target;
		}
		if(forGO == null)
			forGO = gameObject;
	}
	
	public void ContextClickOn()
	{}
	
	private void OnMouseDown()
	{
		// Sending to itself would re-enter this same OnMouseDown and recurse, so the message is
		// only forwarded to another object.
		if(forGO != gameObject)
		{
			forGO.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
		}
	}
}
