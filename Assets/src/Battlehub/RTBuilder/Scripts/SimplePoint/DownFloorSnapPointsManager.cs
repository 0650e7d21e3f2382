/*
 * Shows the floor below while a multi-floor flat is edited in 2D. A single instance made by Init
 * listens for project and floor changes and rebuilds snap objects, copied from the lower floor's
 * points, under the current floor's 2D root. While they exist, Update registers a GL callback that
 * draws the lower floor's walls, doors, windows and points in the current floor's space, and keeps
 * the snap objects scaled to the point size. DestroySnapPoints clears the draw flag and the
 * objects, and it runs first in every rebuild.
 */
using System.Collections.Generic;
using UnityEngine;

public class DownFloorSnapPointsManager : MonoBehaviour {
    #region static

    /// <summary>
    /// Single instance created by Init; the static methods do nothing until it exists.
    /// </summary>
    private static DownFloorSnapPointsManager handler;
    /// <summary>
    /// Set only after snap points are built and cleared by DestroySnapPoints; Update draws only
    /// while it is true.
    /// </summary>
    public static bool drawDownFloorGL;

    private ProjectEventsSubscriber flatSubscriber;

    private List<GameObject> downFloorSnappoints;
    private Floor downFloor;

    /// <summary>
    /// Factor applied to the point scale, so PointScale 1 gives snap objects 0.225 wide.
    /// </summary>
    private const float scale = 0.225f;
    /// <summary>
    /// Segments per drawn circle; 16 gives 22.5 degree steps.
    /// </summary>
    private const int countSegments = 16;

    /// <summary>
    /// Repeated calls keep the first instance.
    /// </summary>
    public static void Init() {
        if (handler != null) {
            return;
        }

        var go = new GameObject("DownFloorSnapPointsManager");
        handler = go.AddComponent<DownFloorSnapPointsManager>();
    }

    /// <summary>
    /// Rebuilds from the subscriber's current flat, and does nothing before OnEnable has made the
    /// subscriber.
    /// </summary>
    public static void UpdateSnapPointsForCurrentFlat() {
        if (handler == null || handler.flatSubscriber == null) {
            return;
        }

        handler.CreateSnapPointForDownFloor(handler.flatSubscriber.CurrentFlat);
    }

    public static void DestroySnapPointsStatic() {
        if(handler == null) {
            return;
        }
        handler.DestroySnapPoints();
    }
    #endregion

    private void OnEnable() {
        if(flatSubscriber == null) {
            // Created once and reused across enable cycles; both project changes and floor changes
            // lead to a rebuild.
            flatSubscriber = new ProjectEventsSubscriber(OnCurrentProjectChange, OnFloorChange);
        }
        flatSubscriber.Subscribe(true);
    }

    private void OnDisable() {
        flatSubscriber.Unsubscribe();
    }

    private void OnCurrentProjectChange(Project project) {
        CreateSnapPointForDownFloor(project?.Flat);
    }

    private void OnFloorChange(Floor floor) {
        CreateSnapPointForDownFloor(floor.myFlat);        
    }

    /// <summary>
    /// Old snap objects are destroyed first, so every early exit below leaves none behind and the
    /// draw flag off. A rebuild needs at least two floors and a lower floor.
    /// </summary>
    private void CreateSnapPointForDownFloor(Flat flat) {
        DestroySnapPoints();
        if(flat == null) {
            return;
        }

        if(flat.floors.Count <= 1) {
            return;
        }

        downFloor = flat.DownFloor;
        if(downFloor == null) {
            return;
        }

        // The current floor's root is the parent of the snap objects, so it is created if missing.
        if(flat.currentFloor.root2DObject == null) {
            flat.currentFloor.CreateRoots();
        }

        for(int i = 0; i < downFloor.points.Count; i++) {
            SimplePoint _p = downFloor.points[i];
            if (_p == null)
                continue;

            GameObject go = new GameObject("SnapDownFloorPoint");
            // Each object gets the lower point's tag and local position on the "2DDoom" layer
            // under the current floor root, so it sits where that point falls on this floor.
            go.layer = LayerMask.NameToLayer("2DDoom");
            go.tag = _p.gameObject.tag;
            go.transform.parent = flat.currentFloor.root2DObject.transform;
            go.transform.localScale = _p.transform.localScale * scale;
            go.transform.localPosition = _p.transform.localPosition;
            downFloorSnappoints.Add(go);
            var bc = go.AddComponent<BoxCollider>();
            // The collider box is four times its default size, enlarging the hit area relative to
            // the scaled object.
            bc.size *= 4; 
        }

        drawDownFloorGL = true;

    }

    /// <summary>
    /// Also creates the list on first use, so it must run before anything is added to
    /// downFloorSnappoints.
    /// </summary>
    private void DestroySnapPoints() {
        drawDownFloorGL = false;
        if (downFloorSnappoints != null) {
            for(int i = 0; i < downFloorSnappoints.Count; i++) {
                Destroy(downFloorSnappoints[i]);
            }
            downFloorSnappoints.Clear();
        }
        else {
            downFloorSnappoints = new List<GameObject>();
        }
    }

    void Update() {
        if (drawDownFloorGL) {
            // Drawing needs 2D mode, a lower floor with walls and a 2D root, and a current floor.
            if (flatSubscriber != null && !URGui.in3D
            && downFloor != null && downFloor.walls != null && downFloor.root2DObject != null && flatSubscriber.CurrentFlat != null && flatSubscriber.CurrentFlat.currentFloor != null) {

                if (flatSubscriber.CurrentFlat.currentFloor.root2DObject == null) {
                    flatSubscriber.CurrentFlat.currentFloor.CreateRoots();
                }

                Transform trCurr = flatSubscriber.CurrentFlat.currentFloor.root2DObject.transform;
                Transform trDown = downFloor.root2DObject.transform;
                // The callback checks 3D mode and the lower floor again when it is invoked, and
                // uses the two roots captured here.
                GLDrawer.AddDrawer(() => {
                    if (URGui.in3D || downFloor == null || downFloor.walls == null || downFloor.root2DObject == null)
                        return;

                    GL.Begin(GL.LINES);

                    foreach (UFWallsPlan _w in downFloor.walls) {
                        if (trCurr == null || trDown == null || _w == null || _w.pointEnd == null || _w.pointStart == null || _w.pointEnd.thisTransform == null || _w.pointStart.thisTransform == null)
                            continue;

                        Vector3 pointFirst = _w.pointStart.thisTransform.localPosition;
                        Vector3 pointSecond = _w.pointEnd.thisTransform.localPosition;

                        // получим нормаль
                        Vector3 normTransparent = pointSecond - pointFirst;
                        normTransparent = Vector3.Cross(normTransparent.normalized, Vector3.up).normalized;

                        GL.Color(UGlobalParameters.handler.downWallsColor);

                        // A straight wall draws its two long sides p1–p4 and p2–p3, and flags b1
                        // to b4 add end edges from the corners to the start or end point.
                        if (!_w.curve) {
                            Vector3 part1 = _w.p1;
                            Vector3 part2 = _w.p2;
                            Vector3 part3 = _w.p3;
                            Vector3 part4 = _w.p4;

                            GL.Vertex(trCurr.TransformPoint(part1)); GL.Vertex(trCurr.TransformPoint(part4));
                            GL.Vertex(trCurr.TransformPoint(part2)); GL.Vertex(trCurr.TransformPoint(part3));

                            // рёбра
                            if (_w.b1) {
                                GL.Vertex(trCurr.TransformPoint(part1)); GL.Vertex(trCurr.TransformPoint(pointFirst));
                            }
                            if (_w.b2) {
                                GL.Vertex(trCurr.TransformPoint(part2)); GL.Vertex(trCurr.TransformPoint(pointFirst));
                            }
                            if (_w.b3) {
                                GL.Vertex(trCurr.TransformPoint(part3)); GL.Vertex(trCurr.TransformPoint(pointSecond));
                            }
                            if (_w.b4) {
                                GL.Vertex(trCurr.TransformPoint(part4)); GL.Vertex(trCurr.TransformPoint(pointSecond));
                            }
                        }
                        else {
                            // A curved wall is drawn as consecutive segments along its left and
                            // right border lists, using the left list's length for both.
                            if (_w.leftBorder != null && _w.rightBorder != null) {
                                for (int i = 0; i < _w.leftBorder.Count - 1; i++) {
                                    // от старта к концу
                                    GL.Vertex(_w.leftBorder[i]); GL.Vertex(_w.leftBorder[i + 1]);
                                    GL.Vertex(_w.rightBorder[i]); GL.Vertex(_w.rightBorder[i + 1]);
                                }
                            }
                        }
                    }

                    GL.End();

                    // двери и окна
                    if (downFloor.walls != null) {
                        for(int i = 0; i < downFloor.walls.Count; i++) {
                            UFWallsPlan wall = downFloor.walls[i];
                            if (wall == null)
                                continue;

                            for (int ii = 0; ii < wall.Doors.Count; ii++) {
                                var d = wall.Doors[ii];
                                if (d == null || d.opObject == null || d.transform == null)
                                    continue;
                                // Doors and windows keep their own transform but are placed at
                                // their local position mapped through the current floor root.
                                OPDrawer.DrawPrev(d.opObject, d.transform, 
                                    trCurr.TransformPoint(d.transform.localPosition), 
                                    UGlobalParameters.handler.downWallsColor);
                            }

                            for (int ii = 0; ii < wall.Windows.Count; ii++) {
                                var d = wall.Windows[ii];
                                if (d == null || d.opObject == null || d.transform == null)
                                    continue;
                                OPDrawer.DrawPrev(d.opObject, d.transform, 
                                    trCurr.TransformPoint(d.transform.localPosition),
                                    UGlobalParameters.handler.downWallsColor);
                            }
                        }
                    }

                    // точки
                    if(downFloor.points != null) {
                        GL.Begin(GL.TRIANGLES);
                        GL.Color(UGlobalParameters.handler.downWallsColor);

                        foreach (var _p in downFloor.points) {
                            // Each lower-floor point becomes a filled circle in the horizontal
                            // plane with radius 0.25 times the point scale.
                            DrawCircle(trCurr.TransformPoint(_p.Position), 0.25f * SimplePoint.PointScale, Vector3.up, Vector3.right);
                        }

                        GL.End();
                    }
                });
            }
            WatchScale();
        }
    }

    /// <summary>
    /// Keeps snap objects in step with the current point size: x and z become PointScale*0.225, and
    /// y is copied from the first object, or stays 1 if that slot is null. PointScale 2 gives 0.45.
    /// </summary>
    private void WatchScale() {
        if(downFloorSnappoints == null) { return; }
        Vector3 scale = new Vector3(SimplePoint.PointScale * DownFloorSnapPointsManager.scale, 1, SimplePoint.PointScale * DownFloorSnapPointsManager.scale);
        for(int i = 0; i < downFloorSnappoints.Count; i++) {
            if (downFloorSnappoints[i] == null) { continue; }
            if(i == 0) {
                scale.y = downFloorSnappoints[i].transform.localScale.y;
            }
            downFloorSnappoints[i].transform.localScale = scale;
        }
    }

    /// <summary>
    /// Emits each of the 16 segments as a separate triangle of two rim vertices and the centre, 48
    /// vertices per circle, inside the caller's GL.TRIANGLES block.
    /// </summary>
    private void DrawCircle(Vector3 pos, float radius, Vector3 up, Vector3 right) {
        for (int i = 0; i < countSegments; i++) {
            float angle = Mathf.PI * 2.0f * i / DownFloorSnapPointsManager.countSegments;
            float next_angle = Mathf.PI * 2.0f * (i + 1) / DownFloorSnapPointsManager.countSegments;

            Vector3 pos1 = Quaternion.AngleAxis(Mathf.Rad2Deg * angle, up) * right * radius + pos;
            Vector3 pos2 = Quaternion.AngleAxis(Mathf.Rad2Deg * next_angle, up) * right * radius + pos;

            GL.Vertex(pos1);
            GL.Vertex(pos2);
            GL.Vertex(pos);
        }
    }
}
