/*
 * Draws a visual outline for the active snaps whenever SnapsManager raises currentSnapChange. Each
 * point or global snap gets a segment from the cursor position toward it plus a small X marker.
 * Each line snap gets the line itself plus markers at both ends. Mesh snaps use the points that
 * the snap supplies for the line drawer. The collected points go to a UI3DLines component and are
 * recalculated. In 2D mode with the walls plan off, every point is lifted to the height of the
 * current floor's drawings, which needs the flat that comes from the project-change subscription.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static SnapsManager;

public class SnapsLineDrawer : MonoBehaviour
{
    public UI3DLines line;
    private float outlineSize = 0.1f;

    private Flat currentFlat;

    /// <summary>
    /// currentSnapChange is accessed statically, so OnDestroy removes this handler to stop calls
    /// reaching a destroyed component.
    /// </summary>
    private void Start()
    {
        currentSnapChange += OnSnapsChange;
    }

    private void OnEnable()
    {
        ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange, callImmediately: true);
    }

    private void OnDisable()
    {
        ProjectsManager.UnSubscribeOnCurrentProjectChange(OnCurrentProjectChange);
    }

    /// <summary>
    /// Called right away on enable, so currentFlat is set before snaps are drawn; it becomes null
    /// when there is no project.
    /// </summary>
    private void OnCurrentProjectChange(Project project)
    {
        currentFlat = project?.Flat;
    }

    void OnSnapsChange(Vector3 pos, List<SnapInfo> snapObjects)
    {
        if (snapObjects == null || snapObjects.Count == 0)
        {
            line.enabled = false;
            return;
        }
        line.enabled = true;
        Vector3 offs;
        List<Vector3> points = new List<Vector3>();
        for (int i = 0; i < snapObjects.Count; i++)
        {
            if (snapObjects[i].obj.type == SnapObject.SnapObjectType.Point || snapObjects[i].obj.type == SnapObject.SnapObjectType.Global)
            {
                // Pushes both ends 0.1 units outward along the cursor-to-snap direction, so the
                // segment slightly overshoots both the cursor and the snap position.
                offs = (pos - snapObjects[i].obj.position).normalized * outlineSize;
                points.Add(pos + offs);
                points.Add(snapObjects[i].obj.position - offs);

                points.AddRange(AddPoint(snapObjects[i].obj.position));
            }
            else if (snapObjects[i].obj.type == SnapObject.SnapObjectType.Line)
            {
                offs = (snapObjects[i].obj.p2 - snapObjects[i].obj.p1).normalized * outlineSize;
                points.Add(snapObjects[i].obj.p1 - offs);
                points.Add(snapObjects[i].obj.p2 + offs);

                points.AddRange(AddPoint(snapObjects[i].obj.p1));
                points.AddRange(AddPoint(snapObjects[i].obj.p2));
            }
            else if (snapObjects[i].obj.type == SnapObject.SnapObjectType.Mesh)
            {
                // This reads pts[1] and pts[Count-2], so the list must hold at least two points.
                List<Vector3> pts = snapObjects[i].obj.PointsForLineDrawer(snapObjects[i].snapType);
                points.AddRange(AddPoint(pts[0]));
                points.AddRange(AddPoint(pts[pts.Count - 1]));

                offs = (pts[0] - pts[1]).normalized * outlineSize;
                points.Add(pts[0] + offs);
                points.Add(pts[0]);

                points.AddRange(pts);

                offs = (pts[pts.Count - 1] - pts[pts.Count - 2]).normalized * outlineSize;
                points.Add(pts[pts.Count - 1]);
                points.Add(pts[pts.Count - 1] + offs);
            }
        }

        if (URGui.in2D && !WallsPlansManager.Enabled)
        {
            Vector3 p;
            // Every point gets the same height: the floor's height plus the drawing-objects
            // collide height, which flattens the outline onto the drawing layer.
            float y = DrawingManager.TotalDrawingObjectsCollideHeight(currentFlat.currentFloor) + currentFlat.currentFloor.Height;
            for (int i = 0; i < points.Count; i++)
            {
                p = points[i];
                p.y = y;
                points[i] = p;
            }
        }
        line.points = points.ToArray();
        line.Recalc();
    }

    /// <summary>
    /// Returns two diagonal segments crossing at pos, each arm coef = snapCoef/2 along a diagonal.
    /// With snapCoef 1 the points are pos±(-0.5,0,0.5) and pos±(0.5,0,0.5).
    /// </summary>
    List<Vector3> AddPoint(Vector3 pos)
    {
        List<Vector3> points = new List<Vector3>();
        float coef = SnapsManager.snapCoef * 0.5f;
        points.Add(pos + (Vector3.forward - Vector3.right) * coef);
        points.Add(pos - (Vector3.forward - Vector3.right) * coef);

        points.Add(pos + (Vector3.right + Vector3.forward) * coef);
        points.Add(pos - (Vector3.right + Vector3.forward) * coef);
        return points;
    }

    private void OnDestroy()
    {
        currentSnapChange -= OnSnapsChange;
    }
}
