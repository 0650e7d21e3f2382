/*
 * Describes one snapping target and works out where a cursor position lands on it. The target is a
 * fixed point, a straight segment, a wall mesh, or a global or angle position with no collider.
 * The Init methods set the type and, for points, lines and walls, add a collider that myCollider
 * keeps; line and wall colliders sit on child objects in the SnapPoint layer tagged UFPoint. The
 * two PointOnThis overloads project a position onto the target, either to the nearest point or
 * along a given direction. PointsForLineDrawer returns pairs of segment ends for drawing the
 * chosen wall line.
 */
using System.Collections.Generic;
using UnityEngine;

public class SnapObject {
    /// <summary>
    /// Point is the first member, so a SnapObject that no Init method has set, including one from
    /// the (point, g) constructor, has type Point.
    /// </summary>
    public enum SnapObjectType { Point, Line, Global, Angle, Mesh };
    public SnapObjectType type;
    public Vector3 position;

    public Vector3 p1;
    public Vector3 p2;

    public SimplePoint myPoint;
    public UFWallsPlan myWall;
    public int lineType;
    public Collider myCollider;

    public SnapObject() {
    }

    /// <summary>
    /// True when the projected x and y fall inside the screen rectangle, edges included.
    /// </summary>
    public bool IsVisible() {
        Vector3 scrPoint = CCamera.current.WorldToScreenPoint(position);

        if (scrPoint.x >= 0f && scrPoint.x <= Screen.width && scrPoint.y >= 0f && scrPoint.y <= Screen.height) {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Adds a sphere collider of radius 0.1 directly on g, centred at the point's local position,
    /// which the collider reads in g's local space.
    /// </summary>
    public SnapObject(SimplePoint point, GameObject g) {
        SphereCollider sc = g.AddComponent<SphereCollider>();
        position = point.transform.localPosition;
        sc.center = position;
        sc.radius = 0.1f;
        myPoint = point;
        myCollider = sc;

    }

    /// <summary>
    /// Global targets get no collider, and myCollider is left as it was.
    /// </summary>
    public void InitGlobal(SimplePoint point) {
        type = SnapObjectType.Global;
        position = point.transform.localPosition;
        myPoint = point;
    }

    public void InitGlobal(Vector3 point) {
        type = SnapObjectType.Global;
        position = point;
    }

    public void InitPoint(GameObject g, Vector3 point) {
        type = SnapObjectType.Point;
        SphereCollider sc = g.AddComponent<SphereCollider>();
        position = point;
        sc.center = position;
        // A radius of 0.001 makes the collider almost a single point.
        sc.radius = 0.001f;
        myCollider = sc;

    }

    public void InitLine(GameObject g, Vector3 _p1, Vector3 _p2) {
        type = SnapObjectType.Line;
        p1 = _p1;
        p2 = _p2;
        // Each line gets its own child object, so the capsule can be turned to match the segment
        // without rotating g.
        GameObject gl = new GameObject("SnapLine");
        gl.transform.parent = g.transform;
        gl.layer = LayerMask.NameToLayer("SnapPoint");
        gl.tag = "UFPoint";
        CapsuleCollider col = gl.AddComponent<CapsuleCollider>();
        SetColliderSize(col);
        myCollider = col;

    }

    /// <summary>
    /// lineType chooses which wall line to use. In PointsForLineDrawer, 0 is the start–end line
    /// (the midline on curved walls), 1 is p1x–p4x or the left border, and 2 is p2x–p3x or the
    /// right border. The method returns this so the call can be chained.
    /// </summary>
    public SnapObject InitLine(UFWallsPlan wall, GameObject g, int _type) {
        type = SnapObjectType.Mesh;
        myWall = wall;
        GameObject gl = new GameObject("Snapfor_" + wall.name);
        gl.transform.parent = g.transform;
        // Copies the wall's local position, local scale and world rotation so the shared mesh is
        // placed the way the wall is.
        gl.transform.localPosition = wall.transform.localPosition;
        gl.transform.localScale = wall.transform.localScale;
        gl.transform.rotation = wall.transform.rotation;
        gl.layer = LayerMask.NameToLayer("SnapPoint");
        gl.tag = "UFPoint";
        lineType = _type;
        MeshFilter house_3dMeshFilter = wall.GetComponent<MeshFilter>();
        // If the wall has no mesh, no collider is added and myCollider stays null.
        if (house_3dMeshFilter != null && house_3dMeshFilter.sharedMesh != null) {
            MeshCollider mc = gl.AddComponent<MeshCollider>();
            mc.sharedMesh = house_3dMeshFilter.sharedMesh;
            myCollider = mc;
        }
        return this;
    }

    void SetColliderSize(CapsuleCollider col) {
        // Capsules run along local Y by default, so pointing up along the segment and setting the
        // height to its length spans it end to end. For example, p1 (0,0,0) and p2 (2,0,0) give
        // centre (1,0,0), up (1,0,0) and height 2.
        col.transform.position = Vector3.Lerp(p1, p2, 0.5f);
        col.transform.up = (p2 - p1).normalized;
        col.height = (p1 - p2).magnitude;
        col.radius = 0.001f;
    }

    public Vector3 PointOnThis(Vector3 _pos, out int snapType) {
        // snapType stays 0 unless a wall border case reports its own value from
        // ClosestPointOnBorder.
        snapType = 0;
        switch (type) {
            case SnapObjectType.Point:
                return position;
            case SnapObjectType.Line:
                return FUtilities.MinDistToLinePos3D(_pos, p1, p2);
            case SnapObjectType.Global:
                return position;
            case SnapObjectType.Angle:
                return position;
            case SnapObjectType.Mesh:
                // Cases 1 and 2 both snap to the closest border point; 0 and any other value use
                // the wall's own PointOnThis.
                switch (lineType) {
                    case 0:
                        return myWall.PointOnThis(_pos);
                    case 1:
                        return myWall.ClosestPointOnBorder(_pos, out snapType);
                    case 2:
                        return myWall.ClosestPointOnBorder(_pos, out snapType);
                    default:
                        return myWall.PointOnThis(_pos);

                }
            default:
                return position;

        }
    }

    /// <summary>
    /// Выдает точку пересечения с линией.
    /// </summary>
    public Vector3 PointOnThis(Vector3 pos, Vector3 normal, out bool pointFound, out int snapType) {
        // Searches along the line through pos in direction normal rather than for the nearest
        // point. pointFound false means no hit, and pos is then returned unchanged.
        pointFound = true;
        snapType = 0;
        switch (type) {
            case SnapObjectType.Point:
                return position;
            case SnapObjectType.Line:
                // The segment is passed as start p1 with direction p2 - p1.
                if (Intersections.LineLineIntersection(out Vector3 p, p1, p2 - p1, pos, normal)) {
                    return p;
                } else {
                    pointFound = false;
                    return pos;
                }

            case SnapObjectType.Global:
                return position;
            case SnapObjectType.Angle:
                return position;
            case SnapObjectType.Mesh:
                switch (lineType) {
                    case 0:
                        // The direction becomes a segment 2000 units long centred on pos, from pos
                        // - normal*1000 to pos + normal*1000, and is intersected with the wall
                        // line, so hits farther than 1000 away are not found.
                        if (Intersections.LinesIntersect(new PLine(myWall, false), new PLine(pos - normal * 1000, pos + normal * 1000), 0, out Vector3 point)) {
                            return point;
                        }
                        pointFound = false;
                        return pos;
                    case 1:
                        if (myWall.ClosestPointOnBorder(pos, normal, out point, out snapType)) {
                            return point;
                        }
                        pointFound = false;
                        return pos;

                    // lineType 2 and any other value land here and intersect with the wall line as
                    // case 0 does, with snapType 0.
                    default:
                        if (Intersections.LinesIntersect(new PLine(myWall, false), new PLine(pos - normal * 1000, pos + normal * 1000), 0, out point)) {
                            snapType = 0;
                            return point;
                        }
                        pointFound = false;
                        return pos;
                }
            default:
                return position;
        }
    }

    /// <summary>
    /// Выдает точки  для рисования дополнительных линий
    /// </summary>
    public List<Vector3> PointsForLineDrawer(int type) {
        List<Vector3> list = new List<Vector3>();
        // A straight wall gives exactly one pair.
        if (!myWall.curve) {
            switch (type) {
                case 0:
                    list.Add(myWall.pointStart.transform.localPosition);
                    list.Add(myWall.pointEnd.transform.localPosition);
                    break;
                case 1:
                    list.Add(myWall.p1x);
                    list.Add(myWall.p4x);
                    break;
                case 2:
                    list.Add(myWall.p2x);
                    list.Add(myWall.p3x);
                    break;
                default:
                    list.Add(myWall.pointStart.transform.localPosition);
                    list.Add(myWall.pointEnd.transform.localPosition);
                    break;

            }
        } else {
            // A curved wall gives one pair per border segment: border points b0, b1, b2 give b0,
            // b1, b1, b2. The centre line uses the midpoint of each left/right border pair, and an
            // unknown type returns an empty list.
            switch (type) {
                case 0:
                    for (int i = 0; i < myWall.leftBorder.Count - 1; i++) {
                        list.Add(Vector3.Lerp(myWall.leftBorder[i], myWall.rightBorder[i], 0.5f));
                        list.Add(Vector3.Lerp(myWall.leftBorder[i + 1], myWall.rightBorder[i + 1], 0.5f));
                    }
                    break;
                case 1:
                    for (int i = 0; i < myWall.leftBorder.Count - 1; i++) {
                        list.Add(myWall.leftBorder[i]);
                        list.Add(myWall.leftBorder[i + 1]);
                    }
                    break;
                case 2:
                    for (int i = 0; i < myWall.rightBorder.Count - 1; i++) {
                        list.Add(myWall.rightBorder[i]);
                        list.Add(myWall.rightBorder[i + 1]);
                    }
                    break;
                default:
                    break;

            }
        }
        return list;
    }
}
