/*
 * Draws an IMGUI Open/Close button that toggles an AnimationPlayer animation, adding "_mirror" for
 * mirrored objects. Removes itself when no AnimationPlayer is present.
 */
using UnityEngine;


public class ShowRoomAnimationButton : MonoBehaviour 
{
	AnimationPlayer ap;
	bool doState;
	
	void Start () 
	{
		ap=GetComponent<AnimationPlayer>();
		if(ap==null)
		{
			Destroy(this);
			return;
		}
		// Starts as the inverse of the current "do" state, which sets the first label shown.
		doState=!ap.GetAnimationState("do");
	}
	
	void OnGUI()
	{
		if(GUI.Button(new Rect(5,(Screen.height*0.5f)-15,70,30),(doState?"Close":"Open")))
		{
			doState=!doState;
			var prefix="do";
			if(name.Contains("MIRRORED"))
				prefix+="_mirror";
			
			SendMessage("PlayAnimation", ((doState?"un_":"")+prefix) as object, SendMessageOptions.DontRequireReceiver); 
		}
	}
}
