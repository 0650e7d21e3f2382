/*
 * Each frame, once a SimplePoint is found, moves this object and that point to the mouse's plane
 * position plus the shift offset. When move snapping is on and Control is not held, it then
 * adjusts the position: it aligns to another "UFPoint" collider found by axis raycasts, snaps onto
 * a nearby common point, wall or 2DDoom object, or, with Shift in Creator mode, locks the point to
 * one of eight directions from its single wall's other end. Alignment hints are queued as GL line
 * drawers. Finally the point's walls are recalculated.
 */
using UnityEngine;

public class UFDrawPoint : MonoBehaviour
{

    public SimplePoint draggedPoint;

    Transform thisTransform;
    Vector3 tempPos;
    Vector3 shift;
    Vector3 temp;
    RaycastHit xhit;
    RaycastHit zhit;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy.
    /// </summary>
    public static bool ufDrawPExists = false;
    /// <summary>
    /// Last direction from DragByAngle, in degrees; for example, a wall direction along +z gives
    /// +90 and along -z gives -90.
    /// </summary>
    public float angle;

  
    void Awake()
    {
        ufDrawPExists = true;
        thisTransform = transform;
        // Falls back to a SimplePoint on the same GameObject; if none exists the field stays null
        // and Update retries the lookup.
        if(draggedPoint == null)
        {
            draggedPoint = gameObject.GetComponent<SimplePoint>();
            if (draggedPoint == null)
            {
                return;
            }
        }
        
    }
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // DragThis dereferences draggedPoint throughout, so it runs only once a SimplePoint has
        // been found.
        if (draggedPoint == null)
        {
            draggedPoint = gameObject.GetComponent<SimplePoint>();
            if (draggedPoint == null)
            {
                return;
            }
        }
        DragThis();
    }

    public void DragThis()
    {
        // Record whether the z or x alignment succeeded; they choose the wall-intersection case
        // and which hint lines are drawn.
        bool xok = false, zok = false;
        

        
            // The object follows the unsnapped position at once, so the raycasts below start from
            // the raw mouse spot.
            tempPos= FUtilities.MouseRayToPlanePos + shift;
            thisTransform.position = tempPos;
            int mask = FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("2DDoom"), LayerMask.NameToLayer("SimplePoint") });
            float dist = 200f;
            // Without snapping, the raw position is written to the point unchanged.
            if (EditSettings.MoveSnaps && !HotKeysManager.ControlDown)
            {
                // The ray toward -x is cast only if the one toward +x misses. A hit within 0.08 in
                // z copies that point's z, e.g. z 2.05 against 2.0 differs by 0.05 and becomes
                // 2.0; y is zeroed.
                if (Physics.Raycast(new Ray(tempPos, Vector3.right), out zhit, dist, mask) || Physics.Raycast(new Ray(tempPos, -Vector3.right), out zhit, dist, mask))
                {
                    if (zhit.collider.CompareTag("UFPoint"))
                    {
                        if (zhit.transform != thisTransform)
                        {
                            if (Mathf.Abs(zhit.transform.position.z - tempPos.z) < 0.08f)
                            {
                                tempPos = new Vector3(tempPos.x, 0, zhit.transform.position.z);
                                zok = true;
                            }
                        }

                    }
                }
                // Runs after the z snap, so these rays start from the possibly adjusted position
                // and compare x instead.
                if (Physics.Raycast(new Ray(tempPos, Vector3.forward), out xhit, dist, mask) || Physics.Raycast(new Ray(tempPos, -Vector3.forward), out xhit, dist, mask))
                {
                    if (xhit.collider.CompareTag("UFPoint") && xhit.transform != thisTransform)
                    {
                        if(Mathf.Abs(xhit.transform.position.x - tempPos.x) < 0.08f)
                        {
                            tempPos = new Vector3(xhit.transform.position.x, 0, tempPos.z);
                            xok = true;
                        }
                    }
                    else if (xhit.transform == thisTransform)
                    {
                        Debug.LogWarning("DANGER: hit transform is own");
                    }
                }

                // Priority is common point, then wall, then 2DDoom object; landing exactly on a
                // common point drops both alignments so no hints are drawn.
                if (draggedPoint.commonPoint != null && Vector3.Distance(draggedPoint.commonPoint.thisTransform.position, FUtilities.MouseRayToPlanePos) < draggedPoint.commonPoint.thisTransform.localScale.x)
                {
                    tempPos = new Vector3(draggedPoint.commonPoint.thisTransform.position.x, 0, draggedPoint.commonPoint.thisTransform.position.z);
                    MouseControl.doomPos = tempPos;
                    xok = zok = false;
                }
                else if (draggedPoint.commonWall != null)
                {
                    // The wall snap applies only within the wall's width of this point; when both
                    // alignments succeeded, none of the branches below runs and the grid alignment
                    // is kept.
                    temp = FUtilities.MinDistToLinePos(draggedPoint.commonWall, tempPos);
                    if (Vector3.Distance(tempPos, temp) < draggedPoint.commonWall.width)
                    {
                        if(!xok && !zok)
                        {
                            tempPos = new Vector3(temp.x, 0, temp.z);
                            MouseControl.doomPos = tempPos;
                        }
                        else if(!zok)
                        {
                            Vector2 inter;
                            inter = FUtilities.LineIntersect(xhit.transform.position.x, xhit.transform.position.z, (xhit.transform.position + Vector3.forward).x, (xhit.transform.position + Vector3.forward).z,
                                draggedPoint.commonWall.pointEnd.thisTransform.position.x, draggedPoint.commonWall.pointEnd.thisTransform.position.z, 
                                draggedPoint.commonWall.pointStart.thisTransform.position.x, draggedPoint.commonWall.pointStart.thisTransform.position.z, true);
                            // An intersection whose x has magnitude 1000 is not used and tempPos
                            // stays as it was.
                            if (Mathf.Abs(inter.x) != 1000)
                            {
                                tempPos = new Vector3(inter.x, tempPos.y, inter.y);
                                MouseControl.doomPos = tempPos;
                            }
                        }
                        else if(!xok)
                        {
                            Vector2 inter;
                            inter = FUtilities.LineIntersect(zhit.transform.position.x, zhit.transform.position.z, (zhit.transform.position + Vector3.right).x, (zhit.transform.position + Vector3.right).z,
                                draggedPoint.commonWall.pointEnd.thisTransform.position.x, draggedPoint.commonWall.pointEnd.thisTransform.position.z,
                                draggedPoint.commonWall.pointStart.thisTransform.position.x, draggedPoint.commonWall.pointStart.thisTransform.position.z, true);
                            if (Mathf.Abs(inter.x) != 1000)
                            {
                                tempPos = new Vector3(inter.x, tempPos.y, inter.y);
                                MouseControl.doomPos = tempPos;
                            }
                        }
                    }                    
                }
                else if(draggedPoint.common2DDoom != null)
                {
                    // Unlike the common-point case, the alignment flags are kept, so hint lines
                    // can still appear.
                    if (Vector3.Distance(draggedPoint.common2DDoom.transform.position, FUtilities.MouseRayToPlanePos) < draggedPoint.common2DDoom.transform.localScale.x)
                    {
                        tempPos = new Vector3(draggedPoint.common2DDoom.transform.position.x, 0, draggedPoint.common2DDoom.transform.position.z);
                        MouseControl.doomPos = tempPos;
                    }
                }
                // Overrides every snap above. DragByAngle reads the point's transform, which has
                // not yet been given this frame's position.
                if(HotKeysManager.ShiftDown && MouseModeManager.currentMode == MouseMode.Creator)
                {
                    xok = zok = false;
                    tempPos = DragByAngle(draggedPoint); 
                    MouseControl.doomPos = tempPos;
                }
                if (xok)
                {                    
                    // Positions are copied into locals so the queued lambda draws this frame's
                    // values.
                    Vector3 pos1 = xhit.transform.position;
                    Vector3 pos2 = tempPos;
                    GLDrawer.AddDrawer(() =>
                    {
                        GL.Begin(GL.LINES);
                        GL.Color(UGlobalParameters.handler.dragHintColor);
                        GL.Vertex(pos1);
                        GL.Vertex(pos2);
                        GL.End();
                    });
                }
                if (zok)
                {
                    Vector3 pos1 = zhit.transform.position;
                    Vector3 pos2 = tempPos;
                    GLDrawer.AddDrawer(() =>
                    {
                        GL.Begin(GL.LINES);
                        GL.Color(UGlobalParameters.handler.dragHintColor);
                        GL.Vertex(pos1);
                        GL.Vertex(pos2);
                        GL.End();
                    });
                }
                
            }
            
            // Runs in both the snapping and the plain case.
            draggedPoint.thisTransform.position = tempPos;
            draggedPoint.CalculateWallsPPoints();            
    }

    /// <summary>
    /// Only a point with exactly one wall is constrained; otherwise its current position is
    /// returned. The direction from the wall's other end picks one of eight 45° sectors, and that
    /// sector's line through the other end is passed to MinDistToLinePos with the point's position.
    /// Example: other end at the origin and point at (1, 0, 1.1) gives about 47.7°, which picks the
    /// +x/+z diagonal.
    /// </summary>
    Vector3 DragByAngle(SimplePoint p)
    {
        if(p.walls.Count != 1)
        {
            return p.thisTransform.position;
        }

        Vector3 hpp = (p.thisTransform.position - p.walls[0].GetOtherPoint(p).thisTransform.position).normalized;
        Vector3 pp = p.walls[0].GetOtherPoint(p).transform.position;
        // Vector3.Angle is unsigned, so the sign is taken from the cross product's y: +z gives
        // cross y -1 and angle +90.
        angle = Vector3.Angle(Vector3.right, hpp) * -Mathf.Sign(Vector3.Cross(Vector3.right, hpp).y);

        if (angle > -22.5f && angle <= 22.5f)
        {
            return FUtilities.MinDistToLinePos(pp, pp + Vector3.right, p.thisTransform.position);            
        }
        else if (angle > 22.5f && angle <= 67.5f)
        {
            return FUtilities.MinDistToLinePos(pp, pp + Vector3.right + Vector3.forward, p.thisTransform.position);
        }
        else if (angle > 67.5f && angle <= 112.5f)
        {
            return FUtilities.MinDistToLinePos(pp, pp + Vector3.forward, p.thisTransform.position);
        }
        else if (angle > 112.5f && angle <= 157.5f)
        {
            return FUtilities.MinDistToLinePos(pp, pp - Vector3.right + Vector3.forward, p.thisTransform.position); 
        }
        else if ((angle > 157.5f && angle <= 180f) || (angle > -180f && angle <= -157.5f))
        {
            return FUtilities.MinDistToLinePos(pp, pp - Vector3.right, p.thisTransform.position);            
        }
        else if (angle > -157.5f && angle <= -112.5f)
        {
            return FUtilities.MinDistToLinePos(pp, pp - Vector3.right - Vector3.forward, p.thisTransform.position);            
        }
        else if (angle > -112.5f && angle <= -67.5f)
        {
            return FUtilities.MinDistToLinePos(pp, pp - Vector3.forward, p.thisTransform.position);
        }
        else if (angle > -67.5f && angle <= -22.5f)
        {            
            return FUtilities.MinDistToLinePos(pp, pp + Vector3.right - Vector3.forward, p.thisTransform.position);
        }
        return p.thisTransform.position;
    }

    void OnDestroy()
    {
        ufDrawPExists = false;
        // Flattens this object's height to 0 as it goes.
        thisTransform.position = new Vector3(thisTransform.position.x, 0, thisTransform.position.z);
    }

}
