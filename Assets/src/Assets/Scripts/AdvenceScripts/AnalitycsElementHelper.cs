/*
 * Base for the analytics helpers: SendEvent queues actionName with AnalitycsSender.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AnalitycsElementHelper : MonoBehaviour
{
	public string actionName;

    public void SendEvent()
    {
		AnalitycsSender.AddAction(actionName);
	}
}
