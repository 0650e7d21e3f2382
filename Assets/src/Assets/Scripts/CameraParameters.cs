/*
 * Snapshots a camera's world position, Euler rotation, culling mask, projection mode, background
 * colour, clear flags and viewport rect, and can later write them back onto a camera.
 */
using UnityEngine;

public class CameraParameters
{
    public Vector3 rot;
    public Vector3 pos;
    public int cullingMask;
    public bool orth;
    public Color bgCol;
    public CameraClearFlags flags;
    public Rect rect;

    public CameraParameters(Camera _cam)
    {
        pos = _cam.transform.position;
        rot = _cam.transform.eulerAngles;
        cullingMask = _cam.cullingMask;
        orth = _cam.orthographic;
        bgCol = _cam.backgroundColor;
        flags = _cam.clearFlags;
        rect=_cam.rect;
    }

    public void SetCamParams(Camera _cam)
    {
        // World-space position and rotation are restored, so a camera under a different parent
        // still lands at the captured pose.
        _cam.transform.position = pos;
        _cam.transform.eulerAngles = rot;
        _cam.cullingMask=cullingMask;
        _cam.orthographic=orth;
        _cam.backgroundColor=bgCol;
        _cam.clearFlags=flags;
        _cam.rect=rect;
    }
}
