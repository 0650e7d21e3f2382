/*
 * Draws the hierarchy's bounds, computed once in Start, as a green wire cube and exposes their
 * size expressed in the object's local axes.
 */
using UnityEngine;

public class DisplayBB : MonoBehaviour
{
    Bounds bb;
    public Vector3 orientSize;
    void Start()
    {
        bb = FUtilities.GetBoundsOfHierarchy(this.gameObject, false);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(bb.center, bb.size);
        orientSize = transform.InverseTransformVector(bb.size);
    }
}
