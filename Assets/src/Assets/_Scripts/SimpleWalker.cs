/*
 * Lets the user walk a body around in first person with the keyboard and look with the mouse.
 * Movement uses the body's local frame. Mouse look adds up yaw on the body and pitch on the
 * camera, both measured from the local rotations captured in Start.
 */
using UnityEngine;

public class SimpleWalker : MonoBehaviour
{
    public Transform tBody;
    public Transform tCamera;

    public float speedWalk = 5;
    public float speedLook = 1;

    private float rotationX = 0;
    private float rotationY = 0;

    private Quaternion originalRotation;
    private Quaternion originalCamRotation;

    void Update()
    {
        // The horizontal and vertical input axes move the body along its own x and z at speedWalk
        // units per second, with no vertical movement.
        tBody.Translate(new Vector3(Input.GetAxis("Horizontal") * speedWalk * Time.deltaTime, 0, Input.GetAxis("Vertical") * speedWalk * Time.deltaTime), Space.Self);
        if (Input.GetMouseButton(0))
        {
            rotationX += Input.GetAxis("Mouse X") * speedLook;
            Quaternion xQuaternion = Quaternion.AngleAxis(rotationX, Vector3.up);
            // Yaw is rebuilt from the total angle each frame, not added step by step, so it cannot
            // drift.
            tBody.localRotation = originalRotation * xQuaternion;

            rotationY += Input.GetAxis("Mouse Y") * speedLook;
            // Pitch turns around −right, so a positive Mouse Y tilts the camera upward. No limit
            // is applied.
            Quaternion yQuaternion = Quaternion.AngleAxis(rotationY, -Vector3.right);
            tCamera.localRotation = originalCamRotation * yQuaternion;
        }
    }
    /// <summary>
    /// Captures the starting local rotations that all later look angles are applied to.
    /// </summary>
    void Start()
    {
        originalRotation = tBody.localRotation;
        originalCamRotation = tCamera.localRotation;
        rotationX = 0f;
        rotationY = 0f;
    }
}
