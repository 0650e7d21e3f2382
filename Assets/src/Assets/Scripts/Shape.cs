/*
 * Tags a scene object as a shape and gives it a type, full-height/full-width flags, a segment
 * count and an id taken from one static counter.
 */
using System.Collections.Generic;
using UnityEngine;

public class Shape : MonoBehaviour
{
    public enum ShapeType { Ellipse, Polygon, Rectangle, Triangle, Path, Arrow, FullHeight, FullWidth }
    public bool fullHeight;
    public bool fullWidth;
    public GameObject myPart;
    public ShapeType shapeType;
    public float segments = 36;
    List<Vector3> polyVertices;

    static int _idNum;
    int _id;
    public static int AllocateId
    {
        get { return _idNum = _idNum + 1; }
        private set { _idNum = Mathf.Max(_idNum, value); }
    }
    public int id 
    {
        get { return _id; }
        // Setting id raises the shared counter to at least that value, so ids allocated later
        // never repeat it; e.g. counter 3, id set to 7, next AllocateId returns 8.
        set { _id = value; AllocateId = _id; }
    } 
}
