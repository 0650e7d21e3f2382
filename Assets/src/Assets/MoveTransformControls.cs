/*
 * Steers a camera from input each frame. Holding the left mouse button rotates it by the mouse
 * deltas, unless the pointer is over the interface; otherwise the straight axes rotate it. The
 * zoom buttons widen or narrow the field of view and also dolly the camera along its forward axis,
 * and the Horizontal and Vertical axes pan it along its own right and up. Rotation is kept as
 * accumulated yaw and pitch angles applied on top of the rotation captured in Start.
 */
using UnityEngine;

public class MoveTransformControls : MonoBehaviour 
{
    public Transform camTransform;

    public float sensitivity = 4f;

    private Quaternion originalCamRotation;
    private float rotationX = 0.0f;
    private float rotationY = 0.0f;

    private Camera thisTrCamera;
    void Awake()
    {
        // camTransform must carry a Camera; Awake runs before Start, so the camera is cached
        // before any rotation is recorded.
        thisTrCamera = camTransform.GetComponent<Camera>();
    }
	// Use this for initialization
	void Start () 
    {
        originalCamRotation = camTransform.localRotation;

        rotationX = 0.0f;
        rotationY = 0.0f;
	}

	// Update is called once per frame
	void Update () 
    {
		if (!this.enabled || !GLobalUI.enableGlobalUI || !URGui.in3D) return;
        if (InputVCR.handler.GetMouseButton(0) && FUtilities.IsPointOnInterface()) return;
        if (InputVCR.handler.GetMouseButton(0))
        {
            RotateByXY(InputVCR.handler.GetAxis("Mouse X"), InputVCR.handler.GetAxis("Mouse Y"));            
        }
        else
        {
            if (InputVCR.handler.GetAxis("VerticalStraght") != 0 || InputVCR.handler.GetAxis("HorizontalStraght") != 0)
            {
                // Keyboard axes are scaled by deltaTime, mouse deltas are not, so keys rotate at a
                // steady rate per second.
                RotateByXY(InputVCR.handler.GetAxis("HorizontalStraght")*Time.deltaTime, InputVCR.handler.GetAxis("VerticalStraght") * Time.deltaTime);
            }
        }
        
        float addZoom = 0;

        if (InputVCR.handler.GetButton("ZoomOut"))
		{
			addZoom = -1;
		}
        // ZoomIn is tested second, so it wins when both buttons are held.
        if (InputVCR.handler.GetButton("ZoomIn"))
		{
			addZoom = 1;
		}
        if (addZoom != 0)
        {
            // With ZoomIn held, addZoom is 1, so the field of view grows by one degree per second
            // while the translation below moves the camera one unit per second forward.
            thisTrCamera.fieldOfView += Time.deltaTime * addZoom;
        }
        camTransform.Translate(
            InputVCR.handler.GetAxis("Horizontal") * camTransform.right * Time.deltaTime + 
            InputVCR.handler.GetAxis("Vertical") * camTransform.up * Time.deltaTime + 
            addZoom * camTransform.forward * Time.deltaTime, Space.World);
	}
    private void RotateByXY(float valX, float valY)
    {
        // Angles accumulate without bounds; with sensitivity 4, a mouse X delta of 0.5 adds 2
        // degrees of yaw.
        rotationX += valX *sensitivity;
        rotationY += valY *sensitivity;

        Quaternion x1 = Quaternion.AngleAxis(rotationX, Vector3.up);
        Quaternion x2 = Quaternion.AngleAxis(rotationY, -Vector3.right);
        Quaternion xOut = x1 * x2;
        // Yaw about up is applied before pitch about negative right, both relative to the start
        // rotation rather than the current one.
        camTransform.localRotation = originalCamRotation * xOut;
    }

}
