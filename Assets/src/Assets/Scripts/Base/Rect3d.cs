/*
 * Describes a region spanned from a corner by two edge vectors and tests whether points lie inside
 * it.
 */
using UnityEngine;

public class Rect3D
{
    public Vector3 p { get; private set; } // top left corner
    public Vector3 v1 { get; private set; } // vector to right corner
    public Vector3 v2 { get; private set; } // vector to left corner
    public Vector3 v3 { get; private set; } // other corner

    public Rect3D(Vector3 p, Vector3 v1, Vector3 v2, Vector3 v3)
    {
        this.p = p;
        this.v1 = v1;
        this.v2 = v2;
    }
    /// <summary>
    /// Projects the offset onto each edge direction. For example, with the corner at the origin, v1
    /// (2,0,0) and v2 (0,0,3), point (1,5,1) gives 1 and 1, so the result is true and height is
    /// ignored.
    /// </summary>
    public bool Contains(Vector3 p)
    {
        Vector3 p2 = p - this.p;
        float dot1, dot2;
        if ((dot1 = Vector3.Dot(p2, v1.normalized)) > 0 &&
            (dot2 = Vector3.Dot(p2, v2.normalized)) > 0 &&
            dot1 <= v1.magnitude &&
            dot2 <= v2.magnitude)
        {
            return true;
        }
        return false;
    }
}
