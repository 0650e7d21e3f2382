/*
 * Forwards camera events to the assigned FSCameraHandler's GameObject through SendMessage, where a
 * missing receiver is not an error. SetupOverFloor writes the height into the camera position
 * directly.
 */
using UnityEngine;

public class UserCameraHandler : MonoBehaviour
{
    public FSCameraHandler camHandler;

    public void SetupCamHandler(FSCameraHandler _c)
    {
        camHandler = _c;
    }

	public void UpdateEulerFor3D()
	{
		if (camHandler != null)
			camHandler.gameObject.SendMessage("UpdateEulerFor3D", SendMessageOptions.DontRequireReceiver);
	}

	void OnEndMove3D()
	{
		camHandler.gameObject.SendMessage("OnEndMove3D", SendMessageOptions.DontRequireReceiver);
	}
	
	void SetupOverFloor(float _val)
	{
		camHandler.myCam.position.y = _val;
	}
	
	void StopShow3DControls()
	{
	}
}
