/*
 * Each LateUpdate places this object at one corner of mparent's footprint: half of mparent's local
 * x and z scale along its right and forward axes, and 0.1 above. It then rescales the object so it
 * keeps a constant size on screen. Nothing happens while mparent is null.
 */
using UnityEngine;

public class PositionToCorner : MonoBehaviour
{
    public ControlPositionType posType;

    public Transform mparent;
    
    float contSize;

    private void LateUpdate()
    {
        if (mparent == null)
            return;

        switch (posType)
        {
            case ControlPositionType.BottomLeft:
                {
                    // mparent's local scale is taken as the footprint size, so scale inherited
                    // from mparent's own parents is not included.
                    transform.position = mparent.position +
                    mparent.right * -mparent.localScale.x * 0.5f +
                    mparent.forward * -mparent.localScale.z * 0.5f +
                    Vector3.up * 0.1f; 

                } break;
            case ControlPositionType.BottomRight:
                {
                    transform.position = mparent.position +
                    mparent.right * mparent.localScale.x * 0.5f +
                    mparent.forward * -mparent.localScale.z * 0.5f +
                    Vector3.up * 0.1f;
                    

                } break;
            case ControlPositionType.TopLeft:
                {
                    transform.position = mparent.position +
                    mparent.right * -mparent.localScale.x * 0.5f +
                    mparent.forward * mparent.localScale.z * 0.5f +
                    Vector3.up * 0.1f;
                    

                } break;
            case ControlPositionType.TopRight:
                {
                    transform.position = mparent.position +
                    mparent.right * mparent.localScale.x * 0.5f +
                    mparent.forward * mparent.localScale.z * 0.5f +
                    Vector3.up * 0.1f;
                    
                } break;
        }

        // The world length of 13 screen pixels, measured between screen points (0,0) and (0,13) of
        // the current camera and multiplied by the global UI scale.
        contSize = GLobalUI.GlobalUIScale * (CCamera.current.ScreenToWorldPoint(Vector3.zero) - CCamera.current.ScreenToWorldPoint(Vector3.up * 13)).magnitude;
        // Only x and y follow the screen size; z keeps its current value.
        transform.localScale = new Vector3(contSize, contSize, transform.localScale.z);
    }

    /// <summary>
    /// Private, so it is reachable only from this class or by a SendMessage call naming it.
    /// </summary>
    void SetCornerParent(Transform tr)
    {
        mparent = tr;
    }

}
