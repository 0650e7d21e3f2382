/*
 * Lets the user pick rooms by clicking floors and then paint them one colour. StartSelect runs a
 * per-frame loop: each left click not over the interface raycasts the "floor" layer, resolves a
 * Room, and adds it to the list with a cloned name label. A right click ends the loop and swaps
 * endText for selectButton. ApplyColorToRooms pushes currentColor into every MaterialSetter config
 * on each room and its direct children. ChooseColor updates the colour live and stores it in
 * EnterColors through the chooser's second callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ApartmentSelector : MonoBehaviour 
{
	List<GameObject> roomObjs = new List<GameObject>();
	public Image colImage;
	public GameObject selectButton;
	public GameObject endText;
	public GameObject roomName;
	public List<Room> rooms;

	public Color currentColor;

	public void Run()
	{
		gameObject.SetActive(true);
	}

	#region Monobehaviour
	void Start()
	{		
		// Alpha is forced to 1 so the swatch and the applied colour are opaque.
		currentColor = EnterColors.GetLast();
		currentColor.a = 1;
		colImage.color = currentColor;
	}
	#endregion

	#region Public

	public void Close()
	{
		ClearObjs();
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Destroys only the labels; the rooms list stays until selection restarts.
	/// </summary>
	void ClearObjs()
	{
		for (int i = 0; i < roomObjs.Count; i++)
			Destroy(roomObjs[i]);
		roomObjs = new List<GameObject>();
	}

	IEnumerator StartSelectRooms()
	{
		ClearObjs();
		rooms = new List<Room>();
		int mask = 1 << LayerMask.NameToLayer("floor");
		// Mouse button 1 (right) ends selection, and button 0 (left) picks; input is read through
		// InputVCR once per frame.
		while (!InputVCR.handler.GetMouseButtonDown(1))
		{
			
			if(InputVCR.handler.GetMouseButtonDown(0))
                if (!FUtilities.IsPointOnInterface())
                {
					RaycastHit hit;
					if (Physics.Raycast(CCamera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 1000f, mask))
					{
						// Floor hits that don't resolve to a Room are ignored. AddRoom doesn't
						// check for repeats, so a room clicked twice is listed and coloured twice.
						Room r = CUtility.GetPOPObject(hit.collider.gameObject) as Room;
						if (r != null)
						{
							AddRoom(r);
						}
					}
				}
			
			yield return null;				
		}
		endText.SetActive(false);
		selectButton.SetActive(true);
	}

	void AddRoom(Room _rf)
	{
		rooms.Add(_rf);
		// The clone sits under the template's parent with its local layout kept. SetText_GES gets
		// the room's name, and the message is ignored if no component receives it.
		GameObject go = Instantiate(roomName);
		go.SetActive(true);
		go.transform.SetParent(roomName.transform.parent, false);
		go.SendMessage("SetText_GES", _rf.gameObject.name, SendMessageOptions.DontRequireReceiver);
		roomObjs.Add(go);
	}

	public void StartSelect()
	{
		StartCoroutine(StartSelectRooms());
	}

	public void ApplyColorToRooms()
    {
		// A null or empty selection leaves all materials unchanged.
		if (rooms == null || rooms.Count <= 0)
			return;

		foreach (Room r in rooms)
		{
			// Only direct children are coloured, not deeper descendants.
			foreach (Transform sr in r.transform)
			{
                FillObjectToColor(sr.gameObject, currentColor);
			}
			FillObjectToColor(r.gameObject, currentColor);
		}
	}

	private void FillObjectToColor(GameObject go, Color col)
	{
		if (go == null)
			return;

		MaterialSetter matSetter = go.GetComponent<MaterialSetter>();
		if (matSetter == null)
			return;

		// Every config on the setter gets the same colour modifier under its own id.
		foreach (var m in matSetter.confs)
		{
			SetterInfo setterInfo = new SetterInfo();
			setterInfo.id = m.id;
			setterInfo.mod = new MatMod(col);
			matSetter.SetupMatConfigFromLot(setterInfo);
		}
	}

	public void ChooseColor(Image _im)
	{
		POPColorChooser.CreateColorChooser(currentColor, delegate (Color _c)
		{
			_im.color = _c;
			currentColor = _c;
		}, delegate ()
		{
			EnterColors.AddColor(currentColor);
		}, true, null, null);
	}

	#endregion


}
