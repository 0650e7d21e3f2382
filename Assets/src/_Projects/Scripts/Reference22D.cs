/*
 * Links a 3D object to its 2D counterpart and forwards animation, CSG and material messages to it
 * through SendMessage; setting object2D also caches its POPObject, through which the flat is
 * reached. Start adds a viewer animation player in view-only flats when an AnimationPlayer is
 * present.
 */
using UnityEngine;
using OLDE;

public class Reference22D : MonoBehaviour
{
	public POPObject pobj;
	GameObject _object2D;
	public GameObject wall
	{
		get
		{
			return _object2D;
		}
	}

	public GameObject object2D
	{
		set
		{
			_object2D = value;
			pobj = _object2D.GetComponent<POPObject>();
		}
		get
		{
			return _object2D;
		}
	}

	Flat myFlat
	{
		get
		{
			return pobj?.myFlat;
		}
	}
	
	void PlayAnimation(string _name) {
		UpdateAnimationState(_name);
	}

	void UpdateAnimationState(string _name) {
		if (object2D != null) {
			object2D.SendMessage("UpdateAnimationState",_name,SendMessageOptions.DontRequireReceiver);
		}
	}

	void SetupCSG(OLDE.CSG csg) {
		if (object2D != null) {
			// Unlike the other forwards, this one requires a receiver, so Unity logs an error if
			// none handles it.
			object2D.SendMessage("SetupCSG",csg);
		}
	}

	void Start() {
		if (myFlat.ViewOnly && gameObject.GetComponent<AnimationPlayer>() != null) {
			gameObject.AddComponent<AnimationPlayerForViewer>();
		}
	}

	void ResetupMatByIdFrom3D(string _id) {
		object2D.SendMessage("ResetupMatById", _id, SendMessageOptions.DontRequireReceiver);
	}
}
