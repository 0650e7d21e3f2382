/*
 * Shows a pop-up of buttons, one per room type from UGlobalParameters.roomTypes or, when that list
 * is null, one per plan colour name. CreateTypeButtons destroys the previous buttons, moves the
 * selector onto the given rect, clones buttonPrefab next to it and records each clone's id or name
 * in objs. Text and colour are pushed to the clones through SendMessage with DontRequireReceiver,
 * so a missing handler is silently skipped. SetType takes a button object, reports its recorded
 * value through onClick and hides the selector. Disabling the selector destroys the buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RoomTypeSelector : MonoBehaviour
{
	public GameObject buttonPrefab;

	public Action<string> onClick;

	/// <summary>
	/// Maps each cloned button to the room type id or colour name that SetType reports.
	/// </summary>
	private Dictionary<GameObject, string> objs = new Dictionary<GameObject, string>();

	public void CreateTypeButtons(RectTransform _rt, Room _myRoom)
	{
		ClearNames();
		base.transform.position = _rt.position;
		base.gameObject.SetActive(value: true);
		if (UGlobalParameters.roomTypes != null)
		{
			for (int i = 0; i < UGlobalParameters.roomTypes.Count; i++)
			{
				string text = UGlobalParameters.roomTypes[i].id.ToString();
				GameObject button = UnityEngine.Object.Instantiate(buttonPrefab, buttonPrefab.transform.parent);
				button.SetActive(value: true);
				button.SendMessage("SetText_GES", UGlobalParameters.roomTypes[i].Caption, SendMessageOptions.DontRequireReceiver);
				// Room types with the "SetupRealMaterialOnPlan" option show the room's actual
				// material colour. Other types use the last applied scheme's floor colour if it
				// has one, and otherwise the type's own colour.
				if (UGlobalParameters.roomTypes[i].options.Contains("SetupRealMaterialOnPlan"))
				{
					// Without a room, such a button keeps the prefab's colour.
					if (_myRoom != null)
					{
						Debug.LogWarning("Set roomfloor");
						button.SendMessage("SetTextureColorWithName", new KeyValuePair<string, Color>("Color", _myRoom.GetComponent<Renderer>().sharedMaterial.color), SendMessageOptions.DontRequireReceiver);
					}
				}
				else if (PlanSettingsGUI.lastAppliedScheme.ContainsColorCaption(text))
				{
					button.SendMessage("SetTextureColorWithName", new KeyValuePair<string, Color>("Color", PlanSettingsGUI.lastAppliedScheme.GetFloorColor(text)), SendMessageOptions.DontRequireReceiver);
				}
				else
				{
					button.SendMessage("SetTextureColorWithName", new KeyValuePair<string, Color>("Color", UGlobalParameters.roomTypes[i].color), SendMessageOptions.DontRequireReceiver);
				}
				objs.Add(button, UGlobalParameters.roomTypes[i].id.ToString());
			}
			// The colour-name buttons are built only when no room types are defined.
			return;
		}
		for (int j = 0; j < UGlobalParameters.handler.planColorsNames.Count; j++)
		{
			GameObject button = UnityEngine.Object.Instantiate(buttonPrefab);
			button.SetActive(value: true);
			button.transform.SetParent(buttonPrefab.transform.parent, false);
			button.SendMessage("SetText_GES", LanguageManager.GetTranslateWord(UGlobalParameters.handler.planColorsNames[j]), SendMessageOptions.DontRequireReceiver);
			// The "custom" entry mirrors the room's material colour and, when present, its main
			// texture. Other names take the scheme colour only when the scheme lists them.
			if (UGlobalParameters.handler.planColorsNames[j].Equals("custom"))
			{
				if (_myRoom != null)
				{
					Debug.LogWarning("Set roomfloor");
					button.SendMessage("SetTextureColorWithName", new KeyValuePair<string, Color>("Color", _myRoom.GetComponent<Renderer>().sharedMaterial.color), SendMessageOptions.DontRequireReceiver);
					if (_myRoom.GetComponent<Renderer>().sharedMaterial.mainTexture != null)
					{
						button.SendMessage("SetTextureWithName", new KeyValuePair<string, Texture>("Color", _myRoom.GetComponent<Renderer>().sharedMaterial.mainTexture), SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			else if (PlanSettingsGUI.lastAppliedScheme.ContainsColorCaption(UGlobalParameters.handler.planColorsNames[j]))
			{
				button.SendMessage("SetTextureColorWithName", new KeyValuePair<string, Color>("Color", PlanSettingsGUI.lastAppliedScheme.GetFloorColor(UGlobalParameters.handler.planColorsNames[j])), SendMessageOptions.DontRequireReceiver);
			}
			objs.Add(button, UGlobalParameters.handler.planColorsNames[j]);
		}
	}

	/// <summary>
	/// Destroys every button and starts a fresh map, so repeated CreateTypeButtons calls never
	/// stack buttons.
	/// </summary>
	private void ClearNames()
	{
		foreach (GameObject key in objs.Keys)
		{
			UnityEngine.Object.Destroy(key);
		}
		objs = new Dictionary<GameObject, string>();
	}

	private void OnDisable()
	{
		ClearNames();
	}

	public void SetType(GameObject _g)
	{
		// An unknown button or a missing handler reports nothing, but the selector still closes.
		if (objs.ContainsKey(_g) && onClick != null)
		{
			onClick(objs[_g]);
		}
		base.gameObject.SetActive(value: false);
	}
}
