/*
 * Turns a left-mouse press, while the shapes UI is active and enabled, into a coroutine that
 * handles one click or drag until release. The coroutine raycasts the Furniture layer under the
 * cursor, and only the currently selected shape can be dragged. The drag moves it in its own XY
 * plane, keeping the click offset and optionally snapping to the grid and to neighbouring edges.
 * On release, a moved shape triggers a wall slice and CheckAddUR, while a stationary click selects
 * a shape, steps to another overlapping one, or selects the wall. Fields carry the hits, offset
 * and dragged shape across the coroutine's frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShapeDragger : MonoBehaviour
{
    /// <summary>
    /// Length, in world units, of each edge probe ray in GetSnapPoint, so only neighbours this
    /// close attract the shape.
    /// </summary>
    private static float snapCoef = 0.1f;
    /// <summary>
    /// shift keeps the shape's centre at a fixed offset from the cursor's hit point so it does not
    /// jump on grab; startPos is the screen position at press, used to tell a click from a drag.
    /// </summary>
    private Vector3 shift, startPos;
    private RaycastHit[] hits;
    private RaycastHit hit;
    Shape draggedShape;
    private RaycastHit hHit;

    void Update()
    {
        if (ShapesUI.isActive && (InputVCR.handler.GetMouseButtonDown(0)) && ShapesUI.enableUI)
            StartCoroutine(OnMouseDown());

    }

    IEnumerator OnMouseDown()
    {
        // Presses over the interface, or while Pipetka.waitingPipetka is set, end the coroutine
        // before anything is hit-tested.
        if (FUtilities.IsPointOnInterface() || Pipetka.waitingPipetka)
            yield break;
        startPos = InputVCR.handler.mousePosition;
        // RaycastAll returns colliders in no guaranteed order, so which hit counts as first or
        // previous below depends on Unity's ordering.
        hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(InputVCR.handler.mousePosition), 100, 1 << LayerMask.NameToLayer("Furniture"));
        
        // Only the already selected shape becomes draggable; an unselected Shape found before it
        // resets draggedShape, and the release branch then handles selection instead.
        for (int i = 0; i < hits.Length; i++)
        {
            Shape shape = hits[i].transform.GetComponent<Shape>();

            if (shape != null)
            {
                if (ShapesUI.selectedShape == shape)
                {
                    draggedShape = shape;
                    break;
                }
                else
                {
                    draggedShape = null;
                }
            }
        }
        if (draggedShape != null)
        {
            if (Physics.Raycast(Camera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 100, URGui.mask3D))
            {
                // E.g. centre (2,1) grabbed at wall point (1.5,1.2) gives shift (0.5,-0.2), kept
                // for the whole drag.
                shift = draggedShape.transform.position - hit.point;
                
            }
        }
        // Axis-aligned box around the shape's four corners, taken from local scale along its right
        // and up axes, so a rotated shape gets a larger box; only its size is used, for snapping.
        Bounds bounds = new Bounds();
        if (draggedShape != null)
        {
            bounds.center = draggedShape.transform.position;
            bounds.Encapsulate(draggedShape.transform.position - draggedShape.transform.right * draggedShape.transform.localScale.x * 0.5f - draggedShape.transform.up * draggedShape.transform.localScale.y * 0.5f);
            bounds.Encapsulate(draggedShape.transform.position + draggedShape.transform.right * draggedShape.transform.localScale.x * 0.5f - draggedShape.transform.up * draggedShape.transform.localScale.y * 0.5f);
            bounds.Encapsulate(draggedShape.transform.position + draggedShape.transform.right * draggedShape.transform.localScale.x * 0.5f + draggedShape.transform.up * draggedShape.transform.localScale.y * 0.5f);
            bounds.Encapsulate(draggedShape.transform.position - draggedShape.transform.right * draggedShape.transform.localScale.x * 0.5f + draggedShape.transform.up * draggedShape.transform.localScale.y * 0.5f);
        }
        Vector3 newPosition=new Vector3();
        ShapesUI.InitURState();
        // One iteration per frame until the button is released; the yield at the end returns
        // control to Unity each frame.
        while (InputVCR.handler.GetMouseButton(0))
        {
            if ((draggedShape != null) && (Physics.Raycast(Camera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 100, URGui.mask3D)))
            {
                if(EditSettings.MoveSnaps)
                {
                    // Grid clamping via FUtilities.ClampVector comes first, then edge snapping
                    // adjusts that result; z stays at the shape's current depth.
                    newPosition=GetSnapPoint(FUtilities.ClampVector(new Vector3(hit.point.x + shift.x, hit.point.y + shift.y, draggedShape.transform.position.z), ShapesUI.SnapGridStep), bounds.size);
                }
                else
                {
                    newPosition=new Vector3(hit.point.x + shift.x, hit.point.y + shift.y, draggedShape.transform.position.z);
                }
                   
                // Full-height shapes keep their y and full-width shapes keep their x, so they
                // slide along one axis only.
                if (draggedShape.fullHeight)
                    newPosition.y = draggedShape.transform.position.y;
                if (draggedShape.fullWidth)
                    newPosition.x = draggedShape.transform.position.x;
                draggedShape.transform.position = newPosition;                
                // Resize handles and menu text are refreshed only while the resizer is shown.
                if (ShapesUI.handler.shapeResizer.gameObject.activeSelf)
                {
                    ShapesUI.handler.shapeResizer.UpdateControlPosition();
                    ShapesUI.handler.shapeMenu.UpdateStrings();
                }
            }
            yield return null;
        }
        // Any cursor movement at all counts as a drag; only exactly zero movement is treated as a
        // click.
        if ((startPos - InputVCR.handler.mousePosition).magnitude > 0)
        {
            if (draggedShape != null)
            {
                ShapesUI.handler.SliceWall(null);
                ShapesUI.CheckAddUR();
            }
        }
        else
        {           
            // A click not on the selected shape selects the first furniture hit, which need not
            // carry a Shape, or the wall when no furniture was hit.
            if (draggedShape == null)
            {
                if (hits.Length > 0)
                {
                    ShapesUI.handler.SelectShape(hits[0].transform.gameObject);
                    ShapesUI.CheckAddUR();
                }
                else
                {
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 100, URGui.mask3D))
                    {
                        ShapesUI.handler.SelectWall();
                        ShapesUI.CheckAddUR();
                    }
                }
            }
            else
            {    
                // A click on the selected shape hands selection to the hit at index i - 1 through
                // TriangulatorD.GetCircleIndex; e.g. if the selected shape is hits[0], the index
                // passed is -1.
                if (hits.Length > 0)
                {
                    for (int i = 0; i < hits.Length; i++)
                    {
                        if (ShapesUI.selectedShape.transform == hits[i].transform)
                        {
                            ShapesUI.handler.SelectShape(hits[TriangulatorD.GetCircleIndex(i - 1, hits.Length)].transform.gameObject);
                            ShapesUI.CheckAddUR();
                            break;
                        }
                    }
                }
            }

        }
        // Cleared after every completed gesture so the next press starts with no dragged shape.
        draggedShape = null;
    }

    /// <summary>
    /// Pushes the shape's box edges flush against nearby Furniture or WallLimit colliders. For X,
    /// outward rays of length snapCoef are cast from the left and right edge midpoints, then from
    /// the top and bottom corners, and the first hit on another object aligns that edge with the
    /// hit point. Y is handled the same way with up and down rays, independently of X. A ray whose
    /// nearest hit is the dragged shape itself gives no snap, and the next ray is tried.
    /// </summary>
    Vector3 GetSnapPoint(Vector3 _pos,Vector3 size)
    {
        Vector3 retPos = _pos;

        bool snappedX = false;
        bool snappedY = false;
        
        int maskMoveSnap = FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("Furniture"), LayerMask.NameToLayer("WallLimit")});
        
        FUtilities.DrawSize(_pos - Vector3.right * size.x * 0.5f, _pos - Vector3.right * size.x * 0.5f - Vector3.right * snapCoef);

        if (Physics.Raycast(new Ray(_pos - Vector3.right * size.x * 0.5f, -Vector3.right), out hHit, snapCoef, maskMoveSnap))
            if (hHit.transform != draggedShape.transform)
            {
                snappedX = true;
                // E.g. width 2, left edge at 5.1 and a face hit at x=5.05: centre becomes
                // 5.05+1=6.05, putting the left edge on the face.
                retPos.x = hHit.point.x + size.x * 0.5f;                
            }

        if (!snappedX && Physics.Raycast(new Ray(_pos + Vector3.right * size.x * 0.5f, Vector3.right), out hHit, snapCoef, maskMoveSnap))
            if (hHit.transform != draggedShape.transform)
            {
                snappedX = true;
                // Right-side hits place the centre half a width to the left of the hit point.
                retPos.x = hHit.point.x - size.x * 0.5f;                
            }

        if (!snappedX && Physics.Raycast(new Ray(_pos + Vector3.right * size.x * 0.5f + Vector3.up * size.y * 0.5f, Vector3.right), out hHit, snapCoef, maskMoveSnap))
            if (hHit.transform != draggedShape.transform)
            {
                snappedX = true;
                retPos.x = hHit.point.x - size.x * 0.5f;                
            }

        if (!snappedX && Physics.Raycast(new Ray(_pos - Vector3.right * size.x * 0.5f + Vector3.up * size.y * 0.5f, -Vector3.right), out hHit, snapCoef, maskMoveSnap))
            if (hHit.transform != draggedShape.transform)
            {
                snappedX = true;
                retPos.x = hHit.point.x + size.x * 0.5f;                
            }

        if (!snappedX && Physics.Raycast(new Ray(_pos + Vector3.right * size.x * 0.5f - Vector3.up * size.y * 0.5f, Vector3.right), out hHit, snapCoef, maskMoveSnap))
            if (hHit.transform != draggedShape.transform)
            {
                snappedX = true;
                retPos.x = hHit.point.x - size.x * 0.5f;                
            }

        if (!snappedX && Physics.Raycast(new Ray(_pos - Vector3.right * size.x * 0.5f - Vector3.up * size.y * 0.5f, -Vector3.right), out hHit, snapCoef, maskMoveSnap))
            if (hHit.transform != draggedShape.transform)
            {
                snappedX = true;
                retPos.x = hHit.point.x + size.x * 0.5f;                
            }

        // The Y probes run regardless of the X result, so a shape can snap on both axes at once.
        if (Physics.Raycast(new Ray(_pos + Vector3.up * size.y * 0.5f, Vector3.up), out hHit, snapCoef, maskMoveSnap))
            if (hHit.transform != draggedShape.transform)
            {
                snappedY = true;
                // E.g. height 1 with a hit at y=3 above: centre becomes 2.5, top edge at 3.
                retPos.y = hHit.point.y - size.y * 0.5f;               
            }

        if (!snappedY && Physics.Raycast(new Ray(_pos - Vector3.up * size.y * 0.5f, -Vector3.up), out hHit, snapCoef, maskMoveSnap))
            if (hHit.transform != draggedShape.transform)
            {
                snappedY = true;
                retPos.y = hHit.point.y + size.y * 0.5f;               
            }

        if (!snappedY && Physics.Raycast(new Ray(_pos + Vector3.right * size.x * 0.5f + Vector3.up * size.y * 0.5f, Vector3.up), out hHit, snapCoef, maskMoveSnap))
            if (hHit.transform != draggedShape.transform)
            {
                snappedY = true;
                retPos.y = hHit.point.y - size.y * 0.5f;               
            }

        if (!snappedY && Physics.Raycast(new Ray(_pos - Vector3.right * size.x * 0.5f + Vector3.up * size.y * 0.5f, Vector3.up), out hHit, snapCoef, maskMoveSnap))
            if (hHit.transform != draggedShape.transform)
            {
                snappedY = true;
                retPos.y = hHit.point.y - size.y * 0.5f;                
            }

        if (!snappedY && Physics.Raycast(new Ray(_pos + Vector3.right * size.x * 0.5f - Vector3.up * size.y * 0.5f, -Vector3.up), out hHit, snapCoef, maskMoveSnap))
            if (hHit.transform != draggedShape.transform)
            {
                snappedY = true;
                retPos.y = hHit.point.y + size.y * 0.5f;                
            }

        if (!snappedY && Physics.Raycast(new Ray(_pos - Vector3.right * size.x * 0.5f - Vector3.up * size.y * 0.5f, -Vector3.up), out hHit, snapCoef, maskMoveSnap))
            if (hHit.transform != draggedShape.transform)
            {
                snappedY = true;
                retPos.y = hHit.point.y + size.y * 0.5f;                
            }

        // With no qualifying hits, the position passed in is returned unchanged.
        return retPos; 
    }

}
