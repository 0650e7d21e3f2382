/*
 * Pins the object's world Y to the wall height at Start and on every OnDrag call.
 */
using UnityEngine;

public class CeilSnapper : MonoBehaviour
{
    void OnDrag()
    {
        transform.position = new Vector3( transform.position.x, UGlobalParameters.wallHeight, transform.position.z);
    }

    void Start ()
    {
        this.OnDrag();
    }
}
