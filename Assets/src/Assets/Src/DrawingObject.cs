/*
 * Represents a drawing on a floor defined by two points, p1 and p2. Its bounds, center, facing and
 * rotation are all computed from those points, raised by the floor's base height. Moving, rotating
 * and dragging rewrite both points and then call the virtual UpdatePosition hook. A drag runs as a
 * coroutine: DragIEMan builds an undo list, and DragIE follows the mouse each frame, may clone
 * once while Alt is held, and on release either destroys the object or stores the clone offset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Button = UnityEngine.UI.Button;

public class DrawingObject : SurfacedObject
{
    public FSPolyLinePoint p1;
    public FSPolyLinePoint p2;

    public Color lineColor;
    public Color fontColor;
    public int fontSize;
    public int sortIndex;
    public List<Graphic> lineGraphics;
    public CanvasGroup myCg;
    public readonly float indentText = 0.04f;

    public Vector3 GetSortedPos(Vector3 pos, Transform tr = null)
    {
        if (tr == null) tr = transform;
        // Uses this object's own transform when none is passed.
        return GetSortedPosStatic(pos, sortIndex, Root2DObject, myFloor, tr);
    }

    public override bool isHoverable { get { return true; } }

    #region PositionSize
    /// <summary>
    /// tr is dereferenced directly, so callers must supply it. The point is converted from tr's
    /// space into root's space, its height is replaced by the sort-index height for the floor, and
    /// it is converted back, so only the height relative to root changes.
    /// </summary>
    public static Vector3 GetSortedPosStatic(Vector3 pos, int sortIndex, GameObject root, Floor floor, Transform tr = null)
    {
        Vector3 childLocal = root.transform.InverseTransformPoint(tr.TransformPoint(pos));
        childLocal = new Vector3(childLocal.x, DrawingManager.GetColliderSortedYPosition(sortIndex, floor), childLocal.z);
        return tr.InverseTransformPoint(root.transform.TransformPoint(childLocal));
    }

    public virtual Bounds BB
    {
        get
        {
            // The box is a cube centered between the world points, with each edge equal to their
            // distance. For P1W (0,0,0) and P2W (4,0,0), the center is (2,0,0) and the size is
            // (4,4,4).
            return new Bounds((P1W + P2W) * 0.5f, Vector3.one * (P2W - P1W).magnitude);
        }
    }

    public override bool isSpecificable
    {
        get
        {
            return false;
        }
    }
    public virtual Bounds realBounds
    {
        get
        {
            return BB;
        }
    }
    public override Vector3 Size
    {
        get
        {
            Vector3 sz = realBounds.size;
            // Keeps the horizontal extent but fixes the height at 1.
            return new Vector3(sz.x, 1, sz.z);
        }
    }
    public override Vector3 Center
    {
        get
        {
            return realBounds.center;
        }
    }
    public Vector3 pointsCenter
    {
        get
        {
            // Uses the raw points without the base height, unlike Center.
            return Vector3.Lerp(p1.pos, p2.pos, 0.5f);
        }
    }

    public override Vector3 forward
    {
        get
        {
            // Coinciding points give no direction, so the transform's axis is used instead.
            if (p1.pos.EqualsAp(p2.pos))
            {
                return transform.forward;
            }
            else
            {
                // Gives the horizontal perpendicular of the segment. For p2-p1 = (1,0,0), this is
                // (0,0,1).
                return (Vector3.Cross(p2.pos - p1.pos, Vector3.up).normalized);
            }            
        }
    }

    public override Vector3 right
    {
        get
        {
            if (p1.pos.EqualsAp(p2.pos))
            {
                return transform.right;
            }
            else
            {
                return (p2.pos - p1.pos).normalized;
            }
        }
    }

    public override void SetYRotation(float _ange)
    {
        // Rebuilds both points about their center along the rotated X axis while keeping their
        // distance. At 0 degrees with length 4 around the origin, p1 becomes (2,0,0) and p2
        // becomes (-2,0,0).
        Vector3 direction = Quaternion.Euler(0, _ange, 0) * Vector3.right;                        
        Vector3 pc = pointsCenter;
        float mg = Vector3.Magnitude(p2.pos - p1.pos);
        p1.pos = pc + direction * 0.5f * mg;
        p2.pos = pc - direction * 0.5f * mg;
        UpdatePosition();
    }
    #endregion

    public override bool Hidden
    {
        get
        {
            return base.Hidden;
        }
        set
        {
            base.Hidden = value;
            // Hides the drawing by transparency when a CanvasGroup is assigned.
            if (myCg != null) myCg.alpha = value == true? 0 : 1;
        }
    }

    #region Root2DObject

    private GameObject root2DObject;

    public GameObject Root2DObject
    {
        get
        {
            // Resolved on first use. Unity's null check makes a destroyed root resolve again.
            if (root2DObject == null)
                root2DObject = GetRootDrawingObject(gameObject, myFloor);
            return root2DObject;
        }
    }

    public static GameObject GetRootDrawingObject(GameObject go, Floor myFloor)
    {
        // Falls back to the floor's root2DObject when no parent is found for "DrawingObjects".
        GameObject par = CUtility.GetParentByName(go, "DrawingObjects");
        if (par == null)
        {
            return myFloor.root2DObject;
        }
        else
        {
            return par;
        }
    }

    #endregion

    #region PointsAndBounds
    /// <summary>
    /// First line projection point
    /// </summary>
    public Vector3 P1W
    {
        get
        {
            return p1.pos + DrawingManager.BaseHeight(myFloor);
        }
    }

    /// <summary>
    /// Second line projection point
    /// </summary>
    public Vector3 P2W
    {
        get
        {
            return p2.pos + DrawingManager.BaseHeight(myFloor);
        }
    }

    public Vector3 P1Local
    {
        get
        {
            return transform.InverseTransformPoint(P1W);
        }
    }

    /// <summary>
    /// Second line projection point
    /// </summary>
    public Vector3 P2Local
    {
        get
        {
            return transform.InverseTransformPoint(P2W);
        }
    }
    #endregion

    #region VisualUpdates

    /// <summary>
    /// Identity mapping by default; subclasses can override it.
    /// </summary>
    public virtual int ListTypeIndexToType(int listIndex)
    {
        return listIndex;
    }

    /// <summary>
    /// Empty hook that runs after every change to the points.
    /// </summary>
    public virtual void UpdatePosition()
    {

    }
    #endregion

    #region PositionMovement
    public override void MoveToPosition(Vector3 pos)
    {
        // Moves the raw points' center to pos horizontally and never changes height. A center of
        // (1,0,1) with pos (3,5,1) gives a shift of (2,0,0).
        Vector3 shift = pos - pointsCenter;
        shift.y = 0;
        p1.pos += shift;
        p2.pos += shift;
        UpdatePosition();
    }

    public override void ShiftPosition(Vector3 _shift)
    {
        _shift.y = 0;
        p1.pos += _shift;
        p2.pos += _shift;
        UpdatePosition();
    }
    #endregion

    public void UpdatePointTypes(Transform _point, int _type)
    {
        // Index 3 selects an empty name, and any other unknown index falls back to "triangle".
        string type = "";
        switch (_type)
        {
            case 0:
                type = "triangle";
                break;
            case 1:
                type = "lines";
                break;
            case 2:
                type = "circle";
                break;
            case 3:
                type = "";
                break;
            default:
                type = "triangle"; //0
                break;
        }
        // The search includes inactive children and the point's own transform, which is skipped so
        // the point itself stays active.
        Transform[] childs = _point.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < childs.Length; i++)
        {
            if (childs[i] != _point) childs[i].gameObject.SetActive(childs[i].name.Equals(type));
        }
    }

    public override void BeforeSimpleDrag()
    {
        simpleDragDelta = Center - MouseOrbit.FramedScreenMousePosition;
    }

    public override void SimpleDrag(Vector3 pos)
    {
        // Both points shift by the same amount, so Center moves by that amount and lands at pos
        // horizontally.
        Drag(pos - Center);
        simpleDragDelta = pos;
    }

    public Vector3 simpleDragDelta = Vector3.zero;

    private void Drag(Vector3 _d)
    {
        _d.y = 0;
        p1.pos += _d;
        p2.pos += _d;
        UpdatePosition();
    }

    /// <summary>
    /// True while DragIE is following the mouse.
    /// </summary>
    public bool dragged;

    public override void StartDrag()
    {
        StartCoroutine(DragIEMan(Vector3.zero));
    }

    IEnumerator DragIEMan(Vector3 d)
    {
        // Collects the selection change and any clone in one undo entry, which is registered after
        // the drag ends.
        URList urs = new URList(new ICommand[] { });    
        InitURState();
        URList urs2 = new URList(MultiselectManager.CheckAddSelect(this, true, true, false));
        urs.Add(urs2);
        yield return DragIE(d, false, urs);
        CheckAddUR(urs);
    }

    public IEnumerator DragIE(Vector3 _d, bool checkSelected, URList urs = null)
    {
        // These early exits leave the dragged flag unchanged.
        if (UGlobalParameters.DisableDragAndDrop) yield break;
        if (checkSelected && !isSelected && !msSelected) yield break;

        dragged = true;
        bool cloned = false;
        Vector3 savePosC = transform.localPosition;
        Vector3 saveEuler = eulerOf3DObject;
        // The screen offset between the center and the cursor at the start is kept, so the object
        // does not jump to the cursor.
        Vector3 beginDelta = CCamera.main.WorldToScreenPoint(Center) - MouseOrbit.FramedScreenMousePosition;
        Vector3 beginMousePosition = MouseOrbit.FramedScreenMousePosition;
        BeforeSimpleDrag();
        
        while (true)
        {
            // Waits one frame first, so the release check begins on the next frame.
            yield return null;
            Vector3 cMP = MouseOrbit.FramedScreenMousePosition;
            if (HotKeysManager.ShiftDown)
            {
                // With Shift held, the cursor is constrained to a screen axis through the starting
                // mouse position.
                cMP = DragHelper.ProjectByScreenAxis(beginMousePosition, cMP, transform.position);
            }
            Vector3 pos = FUtilities.ScreenPointToPlanePos(cMP + beginDelta) + _d;
            // Unity reports a destroyed object as null, so the drag stops.
            if (this == null)
            {
                dragged = false;
                yield break;
            }

            // Makes at most one clone per drag, using the saved starting position and rotation,
            // and adds it to the undo list.
            if (HotKeysManager.AltDown && !cloned)
            {                
                yield return OnlyCloneThis(savePosC, saveEuler, (clon) => { if (urs != null) urs.Add(new URAddPOPObj(clon)); });
                cloned = true;
                yield return null;
            }

            // A release only counts while the global UI is enabled.
            if (InputVCR.handler.GetMouseButtonUp(0) && GLobalUI.enableGlobalUI)
            {
                if (IsOutOfLimit)
                {
                    DestroyThis();
                }
                break;
            }
            else
            {
                // Moves only while the mouse ray lands inside the space limit; otherwise the
                // object stays where it is.
                if (!SpaceLimiter.OutOfLimit(FUtilities.MouseRayToPlanePos,false)) SimpleDrag(pos);
            }            
        }
        if (IsOutOfLimit)
        {
            DestroyThis();
        }
        else if (cloned)
            ClipboardManager.AddToClipBoard(transform.localPosition - savePosC);

        AfterSimpleDrag();
        dragged = false;
    }

}
