/*
 * Clicking this object's collider broadcasts PlayAnimation with clip "Take 001" to it and its
 * children.
 */
using UnityEngine;
public class SimpleAnimationPlayerTester : MonoBehaviour
{
	void OnMouseDown()
	{
		Debug.Log( "SimpleAnimationPlayer PLay animation OnMouseDown" );
		gameObject.BroadcastMessage( "PlayAnimation", "Take 001", SendMessageOptions.DontRequireReceiver );
	}
}
