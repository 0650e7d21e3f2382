/*
 * Option that shows an on-screen handle for a door's or window's opening direction. The first call
 * to DrawOptionControl instantiates the handler's openDirPrefab under the prefab's own parent and
 * points it at this transform, at the bottom-right corner. Later calls only reactivate the handle
 * and broadcast Init to it. StopDrawOptionControl hides the handle and OnDestroy destroys it.
 */
using UnityEngine;

public class OpenDirectOption: OptionBase
{
	GameObject optionObject = null;
	void Start()
	{
		
	}

	void SetStartData(Transform tr)
	{
	}

	public override void Draw(Rect rect, ref Vector2 pos, GameObject target)
	{
	}
	
	public override void OnDone(GameObject target)
	{
	}

	public override void OnDone(AfterEditCallBackDelegate _cal)
	{
	}

	private void DrawOptionControl()
	{
		if (this.optionObject == null)
		{
			this.optionObject = GameObject.Instantiate(UGlobalParameters.handler.openDirPrefab, UGlobalParameters.handler.openDirPrefab.transform.parent);
			this.optionObject.SetActive (true);
			if (this.tag == "UFDoor" || this.tag == "UFWindow") {
				OpenDirectOptionController odoc = this.optionObject.GetComponent<OpenDirectOptionController> ();
				odoc.myParent = this.transform;
				odoc.posType = ControlPositionType.BottomRight;
			} else {
				// On objects tagged neither UFDoor nor UFWindow the component removes itself; the
				// instance already stored in optionObject is then destroyed by OnDestroy.
				GameObject.Destroy (this);
				return;
			}
			
			this.optionObject.transform.forward = Vector3.forward;
		}
		else
		{
			this.optionObject.SetActive(true);
			this.optionObject.BroadcastMessage("Init", SendMessageOptions.DontRequireReceiver);
		}
	}

	private void StopDrawOptionControl()
	{
		if (this.optionObject != null)
		{
			this.optionObject.SetActive(false);
		}
	}

	void OnDestroy()
	{
		if (this.optionObject != null)
		{
			Destroy(this.optionObject);
		}
	}

}
