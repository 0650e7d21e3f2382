/*
 * Edit option for an object's height, held as its local Y scale. SetStartData records the starting
 * scale so OnDone can report a change through the after-edit callback. SetupHeight hands the new
 * height to every multiselected door or window; other objects get their Y scale set directly.
 */
using UnityEngine;

public class CHeightOption : OptionBase
{
	GameObject optionObject;
	GameObject optionsParent;

	string currentH = "";
	float curH;
	string ts = "";

	Vector3 prevSize;

	void SetStartData(Transform _target)
	{
		currentH = _target.localScale.y.ToString();
		this.prevSize = _target.localScale;
	}

	void UpdateSizes()
	{
		currentH = this.transform.localScale.y.ToString();
	}

	void SetupHeight(Vector3 _size) 
	{
		if (this.CompareTag("UFDoor") && this.gameObject.GetComponent<UFDoor>() != null)
		{
			MultiselectManager.SendFloatToAllSelected("MSSetDoorsHeight", _size.y);			
			return;
		}
	
		if (this.CompareTag("UFWindow") && this.GetComponent<UFWindow>() != null)
		{
			MultiselectManager.SendFloatToAllSelected("MSSetWindowHeight", _size.y);
			return;
		}

		// Objects with an AdvContour keep their scale, so a height request changes nothing for
		// them.
		if (this.GetComponent<AdvContour>() != null)
			return;
		
		Vector3 size = this.transform.localScale;
		this.transform.localScale = new Vector3(size.x, _size.y, size.z);
	}

	public override void OnDone(GameObject target) { }

	public override void OnDone(AfterEditCallBackDelegate _cal)
	{
		// prevSize is zero unless SetStartData ran, in which case any nonzero height fires the
		// callback.
		if (this.transform.localScale.y != this.prevSize.y)
			_cal(null);
	}

}
