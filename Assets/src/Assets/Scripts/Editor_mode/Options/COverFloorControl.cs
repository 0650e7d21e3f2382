/*
 * Edit option for an object's height above the floor. SetStartData keeps the target's world Y both
 * as a number and as text in currentOF, and keeps its position so OnDone can report a move. New
 * heights reach the object, or the whole multiselection, as a SetupOverFloor message. Accepted
 * values must stay under wall height minus the object's real height minus a 0.1 margin.
 */
using UnityEngine;

public class COverFloorControl: OptionBase
{
	GameObject optionsParent;

	string currentOF = "";
	float currOF;
	string ts = "";

	Vector3 tSize;
	
	Vector3 prevPos;
    FurnitureControl fc;

    //-------------------------------------------------
    private void DrawOptionControl()
    {
        
    }

    //-------------------------------------------------
    private void SetStartData(Transform _target)
	{
		this.currOF	= _target.transform.position.y;
		this.currentOF = _target.transform.position.y.ToString();
		this.prevPos = _target.position;
        this.fc = _target.GetComponent<FurnitureControl>();
    }

    //-------------------------------------------------
    private void SetMyOF(float _of)
	{
		// For example, wall height 2.7 and real height 2.0 give a bound of 0.6, so 0.6 or more is
		// dropped without notice, as is any negative value.
		if( _of < 0 || _of >= UGlobalParameters.wallHeight - ResizeOption.GetRealSize(this.transform).y - 0.1f)
			return;
		
		if (MultiselectManager.SelectedContains(this.gameObject))
		{
			MultiselectManager.SendAllMessage("SetupOverFloor", (object)_of);
			return;
		}
		this.gameObject.SendMessage("SetupOverFloor", (object)_of, SendMessageOptions.RequireReceiver);
	}

	public override void OnDone(GameObject target)
	{
		if (!FUtilities.FloatTryParse(this.currentOF , out currOF))
			return;
		// Unlike SetMyOF, this also rejects zero, and the value comes from parsing the text in
		// currentOF.
		if (currOF <= 0)
			return;
		if (this.currOF >= UGlobalParameters.wallHeight - ResizeOption.GetRealSize(target.transform).y - 0.1f)
			return;
		this.gameObject.SendMessage("SetupOverFloor", (object)this.currOF, SendMessageOptions.RequireReceiver);
	}

	public override void OnDone(AfterEditCallBackDelegate _del)
	{
		if(this.transform.position != this.prevPos)
			_del(null);
    }

    /// <summary>
    /// Reads FurnitureControl.overFloor when that component is present; otherwise falls back to the
    /// world Y position.
    /// </summary>
    public static float GetOF(Transform _transform) {
        FurnitureControl fc = _transform.GetComponent<FurnitureControl>();

        if (fc != null){
            return fc.overFloor;
        }

        return _transform.position.y;
    }

    //----------------------------------------------------------
    void OnDestroy()
    {
       
    }

    //-----------------------------------------------
    private void StopDrawOptionControl()
    {
        
    }
}
