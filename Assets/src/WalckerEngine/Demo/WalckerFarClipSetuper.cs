/*
 * Sets the attached camera's far clip plane from GraphicSetting once, in Awake.
 */
using UnityEngine;
[RequireComponent(typeof(Camera))]
public class WalckerFarClipSetuper : MonoBehaviour
{
    void Awake()
    {
        this.GetComponent<Camera>().farClipPlane = GraphicSetting.walckerFarClipping;
    }
}
