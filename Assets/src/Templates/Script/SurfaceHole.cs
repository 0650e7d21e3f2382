/*
 * Holds an outline as a list of points and its surface component.
 */
using System.Collections.Generic;
using UnityEngine;

public class SurfaceHole : MonoBehaviour {
    public Component mySurface;

    public List<Vector3> points;
}
