using UnityEngine;

/// <summary>
/// A camera view kept with an undo/redo command: where the camera stood, its rotation, the point it looked at,
/// its field of view and its orthographic size (2D plan). URGui.MoveCameraToPos goes back to it.
/// </summary>
public class CamPoint
{
    public Vector3 pos;
    public Vector3 rot;
    public Vector3 target;
    public float fov;
    public float orthSize;
    /// <summary>Taken in the 3D view (a 2D plan's view is no place for the 3D camera, nor the other way).</summary>
    public bool in3D;

    /// <summary>The view of the main camera now; null when there is no camera.</summary>
    public static CamPoint FromCurrentCamera()
    {
        // Without a camera no view is kept, and the command's camPoint stays null.
        Camera cam = CCamera.main;
        if (cam == null)
            return null;
        Transform tr = cam.transform;
        CamPoint point = new CamPoint
        {
            pos = tr.position,
            rot = tr.eulerAngles,
            fov = cam.fieldOfView,
            orthSize = cam.orthographicSize,
            in3D = URGui.in3D
        };
        // The orbit target is the point looked at when there is one; otherwise it is taken 5 units
        // in front of the camera.
        point.target = MouseOrbit.handler != null && MouseOrbit.handler.target != null
            ? MouseOrbit.handler.target.position
            : tr.position + tr.forward * 5f;
        return point;
    }
}
