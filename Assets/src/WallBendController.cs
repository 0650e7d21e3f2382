using UnityEngine;

// Bends a wall on the plan: shows a handle at the wall's spline point; dragging the handle moves that point,
// and the bend is put into undo/redo (CurveWall) when the drag ends.
public class WallBendController : MonoBehaviour
{
    public GameObject handle;
    // how near (in pixels) to the handle a click takes it
    public float grabDistance = 12f;

    UFWallsPlan myWall;
    bool dragging;
    bool startCurve;
    Vector3 startSplinePoint;

    public void SetupWall(UFWallsPlan _wall)
    {
        // Ends any drag on the previous wall first, so that bend goes into undo/redo before myWall
        // is replaced.
        StopBendWall();
        if (_wall == null || !_wall.PointsNotNull)
            return;
        myWall = _wall;
        // Saved before curve is forced on, so the first drag's undo entry can return the wall to
        // straight.
        startCurve = myWall.curve;
        startSplinePoint = myWall.splinePoint;
        if (!myWall.curve)
        {
            myWall.curve = true;
            // A straight wall gets its spline point at the midpoint of its two ends, so the handle
            // starts on the wall itself.
            myWall.splinePoint = (myWall.pointStart.thisTransform.localPosition + myWall.pointEnd.thisTransform.localPosition) * 0.5f;
            Recalculate();
        }
        if (handle != null)
            handle.SetActive(true);
        enabled = true;
    }

    public void StopBendWall()
    {
        if (dragging)
            EndDrag();
        myWall = null;
        dragging = false;
        if (handle != null)
            handle.SetActive(false);
        enabled = false;
    }

    void Update()
    {
        if (myWall == null || !myWall.PointsNotNull)
        {
            StopBendWall();
            return;
        }
        Transform parent = myWall.pointStart.thisTransform.parent;
        // splinePoint is local to the wall points' parent; the handle and the grab test need it in
        // world space.
        Vector3 worldSpline = parent != null ? parent.TransformPoint(myWall.splinePoint) : myWall.splinePoint;
        if (handle != null && CCamera.current != null)
            handle.transform.position = CCamera.current.WorldToScreenPoint(worldSpline);   // a screen handle, as the plan's other handles

        if (!dragging && InputVCR.handler.GetMouseButtonDown(0) && CCamera.current != null)
        {
            Vector3 sp = CCamera.current.WorldToScreenPoint(worldSpline);
            Vector2 mouse = InputVCR.handler.mousePosition;
            if ((new Vector2(sp.x, sp.y) - mouse).magnitude <= grabDistance)
            {
                dragging = true;
                // Re-taken at press time because earlier drags on this wall have already changed
                // it.
                startCurve = myWall.curve;
                startSplinePoint = myWall.splinePoint;
            }
        }
        if (dragging)
        {
            Vector3 pos = FUtilities.MouseRayToPlanePos;
            Vector3 local = parent != null ? parent.InverseTransformPoint(pos) : pos;
            // Holds the point at the wall start's height, so only the plan position follows the
            // mouse.
            local.y = myWall.pointStart.thisTransform.localPosition.y;
            myWall.splinePoint = local;
            Recalculate();
            // The release frame still applies the last mouse position before the bend is recorded.
            if (InputVCR.handler.GetMouseButtonUp(0))
                EndDrag();
        }
    }

    void EndDrag()
    {
        dragging = false;
        if (myWall == null)
            return;
        UndoRedo.InsertIntoUndoRedo(new CurveWall(myWall.id, startSplinePoint, myWall.splinePoint, startCurve, myWall.curve));
        // The next drag's undo entry starts from this result, not from the state at SetupWall.
        startCurve = myWall.curve;
        startSplinePoint = myWall.splinePoint;
    }

    void Recalculate()
    {
        myWall.pointStart.RecalculateAllWalls();
        myWall.pointEnd.RecalculateAllWalls();
    }
}
