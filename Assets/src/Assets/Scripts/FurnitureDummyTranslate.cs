/*
 * Reports its absolute local position as a size and shifts itself by the root-size difference via
 * FurnitureScaler, though it destroys itself on Awake.
 */
using UnityEngine;


public class FurnitureDummyTranslate : MonoBehaviour {
	
	void Awake(){
		Destroy(this);
	}
	
	public Vector3 currentSize{
		get{
			Vector3 _current = transform.localPosition;
			return new Vector3( Mathf.Abs(_current.x), Mathf.Abs(_current.y), Mathf.Abs(_current.z) );
		}
	} 
	
	void			SetScale(FurnitureScaler.SS oScale){
		Vector3 sizeDelta = oScale.newRootSize - oScale.rootSize;
		
		Transform t = transform;
		
		if(t.parent!=null)
			FurnitureScaler.TryShiftByName (t,sizeDelta);
	}
}
