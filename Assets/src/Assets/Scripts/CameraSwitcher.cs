/*
 * Sets CCamera.current to this object's Camera when enabled, and passes afterCamTag to
 * FUtilities.ChangeCameraByTag when disabled.
 */
using UnityEngine;

public class CameraSwitcher : MonoBehaviour
{
    public string afterCamTag = string.Empty;

    private void OnEnable()
    {
        CCamera.current = GetComponent<Camera>();
    }

    private void OnDisable()
    {
        FUtilities.ChangeCameraByTag(afterCamTag);
    }
}
