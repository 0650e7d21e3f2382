/*
 * Singleton that slides the rig horizontally so its camera lands over a given world point.
 */
using UnityEngine;


public class VRRigController : MonoBehaviour
{
    public GameObject goCamera;

    public static VRRigController handler;

    void Awake()
    {
        handler = this;
    }

    public static void MoveToPosition(Vector3 pos)
    {
        Vector3 camLocPos = handler.goCamera.transform.localPosition;
        // Camera local position (0.3,1.6,-0.2) and pos (5,0,5) put the rig at (4.7, y, 5.2); the
        // rig's y is kept.
        handler.gameObject.transform.position = new Vector3(pos.x - camLocPos.x, handler.gameObject.transform.position.y, pos.z - camLocPos.z);
    }
}
