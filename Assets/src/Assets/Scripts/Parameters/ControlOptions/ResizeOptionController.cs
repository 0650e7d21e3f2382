/*
 * Runs one on-screen resize handle bound to an object through myParent and pobj. Each frame,
 * LateUpdate puts the handle at the screen point of its corner or edge and turns it to follow the
 * object's forward axis. A press records the start point, size and position. Each drag frame turns
 * the mouse offset into a new size for this handle's position, with optional snapping,
 * proportional mode and minimum clamps. Walls are resized through SetupWidthAndShift with a
 * snapping coroutine; other objects are moved and sent SetupSize. Releasing records undo and
 * refreshes the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class ResizeOptionController : MonoBehaviour
{
    private Vector3 prevPos;
    private Vector3 temp;
    private Vector3 currScale;
    private Vector3 currentVector3Forward = Vector3.forward;
    /// <summary>
    /// Size at press. Every drag frame starts again from this value rather than from the previous
    /// frame, so the result depends only on the current mouse position.
    /// </summary>
    private Vector3 startScale;
    private Vector3 startPos;

    private URChangePOPObj fm; // furniture manipulator
    public POPObject pobj;
    public bool canSnap = true;
    public ControlPositionType posType;

    public Transform myParent = null;
    public bool fixedScale = false;
    public bool autoHide;
    private bool dragging;
    private GameObject tempSize;

    bool isFurniture { get { return myParent.gameObject.layer == LayerMask.NameToLayer("Furniture"); } }
    /// <summary>
    /// Depth along the working axis: size.y when SettingsOption works on Y, else size.z. It feeds
    /// the proportional ratio and the auto-hide test.
    /// </summary>
    float currentValue;
    Vector3 currentpobjForward;
    Vector3 objCenter;
    SettingsOption sOption;
    TextMeshProUGUI tempSizeText;
    /// <summary>
    /// Called by ResizeOption after myParent and pobj are assigned. currentVector3Forward becomes
    /// (0, Ycoef, Zcoef), the local axis that is treated as depth.
    /// </summary>
    public void Init()
    {
        sOption = myParent.GetComponent<SettingsOption>();
        wall = myParent.GetComponent<UFWallsPlan>();
        SetupBeginValues(pobj.Size, new Vector3(0, sOption.Ycoef, sOption.Zcoef));
    }
    UFWallsPlan wall;
    /// <summary>
    /// Smallest depth allowed during a drag; it is reset to 0.01 on each press and raised for wall
    /// Top and Bottom handles.
    /// </summary>
    float minZSize = 0.01f;
    void SetupBeginValues(Vector3 size, Vector3 forw)
    {
        if (sOption.workingAxisIs_Y)
        {
            currentValue = size.y;
        }
        else
        {
            currentValue = size.z;
        }
        currentVector3Forward = forw;
    }
    public void OnMouseDown()
    {
        prevPos = FUtilities.MouseRayToPlanePos;// точка в которой мы начинаем двигать  контрол
        if (pobj != null)
        {
            pobj.InitURState();
        }
        setupedByCollide = false; // init
        // Camera control stays off until OnMouseUp, so the drag does not also move the view.
        UGlobalParameters.controlCamera = false;
        dragging = true;

        startScale = pobj != null ? pobj.Size : Vector3.one;
        startPos = myParent.position;

        myParent.SendMessage("OnStartResize", SendMessageOptions.DontRequireReceiver);

        minZSize = 0.01f;
        if (wall != null)
        {
            // The width label is updated in LateUpdate and destroyed by OnMouseUp or OnDisable.
            tempSize = GameObject.Instantiate(UGlobalParameters.handler.furnSize, UGlobalParameters.handler.furnSize.transform.parent);
            tempSize.SetActive(true);
            tempSizeText = tempSize.GetComponentInChildren<TextMeshProUGUI>();
            // For a wall, the minimum depth is the distance from the wall line to the far face:
            // half the width along the facing direction plus startShift. Example: width 0.2,
            // forward (0,0,1) and zero startShift give 0.1.
            switch (posType)
            {
                case ControlPositionType.Top:
                    minZSize = (0.5f * wall.width * -wall.transform.forward + wall.startShift).magnitude;
                    break;
                case ControlPositionType.Bottom:
                    minZSize = (0.5f * wall.width * wall.transform.forward + wall.startShift).magnitude;
                    break;
                default:
                    minZSize = 0.01f;
                    break;
            }

            wall.OnStartChangeWidth(true);
            StartCoroutine(UpdateSnappedPosition());
        }
    }
    bool setupedByCollide = false;
    void OnDrag()
    {
        // Ignores mouse positions outside the allowed space in the 2D view, so the object keeps
        // its last size.
        if (SpaceLimiter.OutOfLimit(FUtilities.MouseRayToPlanePos, false) && URGui.in2D)
            return;
        float Ycoef = sOption.Ycoef;
        float Zcoef = sOption.Zcoef;

        if (sOption.workingAxisIs_Y)
        {
            currentpobjForward = pobj.up;
        }
        else
        {
            currentpobjForward = pobj.forward;
        }
        // Refreshes currentValue and the depth axis from startScale and the current settings on
        // every frame.
        SetupBeginValues(startScale, new Vector3(0, Ycoef, Zcoef));
        if (dragging)
        {
            PlanObjectGUI.handler.UpdateStrings();
        }
        
        temp = FUtilities.MouseRayToPlanePos;
        bool Iscollider = false;
        // Holding Control turns snapping off.
        if (!HotKeysManager.ControlDown && canSnap)
        {
            Vector3 point = temp;
            // The mouse offset is split along the object's forward and right axes, and each part
            // is raycast separately for an obstacle.
            Vector3 projFur = Vector3.Project(temp - myParent.position, pobj.forward);
            Vector3 projFur2 = Vector3.Project(temp - myParent.position, pobj.right);

            RaycastHit hit;
            if (FurnitureControl.FRayCastHit(new Ray(new Vector3(point.x, 0, point.z), projFur), new Ray(point + Vector3.up * myParent.position.y, projFur), UGlobalParameters.handler.glueCoef, out hit, currScale))
            {
                float mag = Vector3.Project(hit.point - myParent.position, projFur).magnitude;
                temp += projFur.normalized * (mag - pobj.Size.z * 0.5f);
                point = temp;
                Debug.Log((hit.collider.gameObject).name);
                Iscollider = true;
            }
            if (FurnitureControl.FRayCastHit(new Ray(new Vector3(point.x, 0, point.z), projFur2), new Ray(point + Vector3.up * myParent.position.y, projFur2), UGlobalParameters.handler.glueCoef, out hit, currScale))
            {
                float mag = Vector3.Project(hit.point - myParent.position, projFur2).magnitude;
                temp += projFur2.normalized * (mag - pobj.Size.x * 0.5f);
                
                Debug.Log((hit.collider.gameObject).name);
                Iscollider = true;

            }
            if (wall != null)
            {
                // For walls, the coroutine's snapped point replaces the mouse point entirely,
                // including any furniture snap made above.
                temp = snappedPositionForWallResize;
            }
        }


        if (sOption.workingAxisIs_Y)
        {
            currentValue = startScale.y;
        }
        else
        {
            currentValue = startScale.z;
        }

        // temp becomes the mouse displacement since the press. It is then rotated so that the
        // object's working axis maps onto currentVector3Forward, which puts width on x.
        temp -= prevPos;
        replace =  Quaternion.FromToRotation(currentpobjForward, currentVector3Forward) * temp;

        bool fixedWL = fixedScale || HotKeysManager.ShiftDown;
        // Width-to-depth ratio at press, for example 2 for an object 2 wide and 1 deep.
        float widthValue = startScale.x / currentValue;

        Vector3 formate = replace;
        float dirX = 1;
        float dirY = 1;
        float dirZ = 1;
        // Equals -1 only when the two axes point exactly opposite, and it only affects x.
        float invert = Vector3.Angle(currentpobjForward, currentVector3Forward) == 180 ? -1 : 1;
        // dirX, dirY and dirZ are -1 for left, bottom or back handles, so dragging away from the
        // object grows it on every side. Edge handles project the displacement onto one axis;
        // corner handles keep both.
        switch (posType)
        {
            case ControlPositionType.Left:
                dirX = -1;
                replace = Vector3.Project(replace, Vector3.right);
                formate = replace;
                if (fixedWL)
                {
                    // Example for a proportional Left drag: x = -0.4 with ratio 2, Zcoef 1 and
                    // Ycoef 0 gives formate (-0.4, 0, 0.2). After dirX, the size grows by 0.4 in
                    // width and 0.2 in depth, which keeps the ratio.
                    formate = new Vector3(formate.x, -formate.x / widthValue * Ycoef, -formate.x / widthValue * Zcoef);
                }
                break;
            case ControlPositionType.TopLeft:
                dirX = -1;
                if (fixedWL)
                {
                    formate = new Vector3(formate.x, -formate.x / widthValue * Ycoef, -formate.x / widthValue * Zcoef);
                    replace = new Vector3(replace.x, -replace.x / widthValue * Ycoef, -replace.x / widthValue * Zcoef);
                }
                break;
            case ControlPositionType.BottomLeft:
                dirX = -1;
                dirZ = -1;
                dirY = -1;
                if (fixedWL)
                {
                    formate = new Vector3(formate.x, formate.x / widthValue * Ycoef, formate.x / widthValue * Zcoef);
                    replace = new Vector3(replace.x, replace.x / widthValue * Ycoef, replace.x / widthValue * Zcoef);
                }
                break;
            case ControlPositionType.Right:
                replace = Vector3.Project(replace, Vector3.right);
                formate = replace;
                if (fixedWL)
                {
                    formate = new Vector3(formate.x, formate.x / widthValue * Ycoef, formate.x / widthValue * Zcoef);
                }
                break;
            case ControlPositionType.Top:
                replace = Vector3.Project(replace, currentVector3Forward);
                formate = replace;
                if (fixedWL)
                {
                    // Top and Bottom handles work the other way round in proportional mode: the
                    // width change follows from the depth change.
                    formate.x = formate.z * widthValue * Zcoef + formate.y * widthValue * Ycoef;
                }
                break;
            case ControlPositionType.Bottom:
                dirZ = -1;
                dirY = -1;
                replace = Vector3.Project(replace, currentVector3Forward);
                formate = replace;
                if (fixedWL)
                {
                    formate.x = -formate.z * widthValue * Zcoef + -formate.y * widthValue * Ycoef;
                }
                break;
            case ControlPositionType.TopRight:
                if (fixedWL)
                {
                    formate = new Vector3(formate.x, formate.x / widthValue * Ycoef, formate.x / widthValue * Zcoef);
                    replace = new Vector3(replace.x, replace.x / widthValue * Ycoef, replace.x / widthValue * Zcoef);
                }
                break;
            case ControlPositionType.BottomRight:
                dirZ = -1;
                dirY = -1;
                if (fixedWL)
                {
                    formate = new Vector3(formate.x, -formate.x / widthValue * Ycoef, -formate.x / widthValue * Zcoef);
                    replace = new Vector3(replace.x, -replace.x / widthValue * Ycoef, -replace.x / widthValue * Zcoef);
                }
                break;
        }
        formate = startScale + new Vector3(formate.x * dirX * invert, formate.y * dirY, formate.z * dirZ);

        // Once a snapped frame has been applied, later snapped frames return here, so the size
        // stays where it first snapped until a non-snapped frame is applied and clears the flag.
        if (Iscollider && setupedByCollide)
        {
            return;
        }

        // Each axis is clamped to its minimum, and the matching replace component is set so that
        // the position shift below agrees with the clamped size.
        if (formate.x < 0.01f) { replace.x = -(startScale.x - 0.01f) * dirX * invert; formate = new Vector3(0.01f, formate.y, formate.z); }
        if (formate.z < minZSize) { replace.z = -(startScale.z - 0.01f) * dirZ; formate = new Vector3(formate.x, formate.y, minZSize); }
        if (formate.y < 0.01f) { replace.y = -(startScale.y - 0.01f) * dirY; formate = new Vector3(formate.x, 0.01f, formate.z); }
        if (wall != null)
        {
            // Walls change their width and shift instead of scale and position; dirZ tells which
            // side moves.
            wall.SetupWidthAndShift(formate.z, dirZ);
        }
        else
        {
            // Moving the center by half the displacement keeps the opposite face in place. For
            // example, widening by 0.4 with the Right handle moves the center 0.2 to the right.
            replace = startPos + Quaternion.FromToRotation(currentVector3Forward, currentpobjForward) * replace * 0.5f;
            myParent.transform.position = replace;
            // ResizeOption.SetupSize receives this; without options, SendMessage expects a
            // receiver.
            myParent.SendMessage("SetupSize", formate);
        }
        myParent.SendMessage("UpdateSizes", SendMessageOptions.DontRequireReceiver);

        // Remembers whether this frame snapped, for the early return above.
        setupedByCollide = Iscollider;
    }

    /// <summary>
    /// Commits the drag. A wall ends width editing and pushes one undo entry that also recalculates
    /// the construction. Other objects add their own undo entry and refresh their 2D view, room and
    /// group. Both paths restore camera control and remove the label.
    /// </summary>
    public void OnMouseUp()
    {
        if (pobj != null)
        {
            if (wall != null)
            {
                wall.OnStartChangeWidth(false);
                RecalculateConstruct subCommand = new RecalculateConstruct(new List<UFWallsPlan>() { wall });

                var command = wall.GetUR();
                // Nothing is recorded when GetUR returns null.
                if(command != null)
                {
                    List<ICommand> commandsList = new List<ICommand>() { command };
                    UndoRedo.InsertIntoUndoRedo(new URList(command.Message, commandsList, subCommand));
                }
            }
            else
            {
                pobj.CheckAddUR(null);
                pobj.SendMessage ( "Update2DView", SendMessageOptions.DontRequireReceiver );
                pobj.UpdateMyRoom();
                pobj.UpdateMyGroupIfExist();
            }   
        }
        dragging = false;
        UGlobalParameters.controlCamera = true;
        myParent.SendMessage("UpdateCompositeSize", SendMessageOptions.DontRequireReceiver);
        Destroy(tempSize);
    }

    /// <summary>
    /// Builds snap points for the wall on its floor and on the floor below. Each frame it stores
    /// the snap point plus the starting offset between the mouse and the handle, so the grab offset
    /// is kept. When dragging ends, it clears the snaps and checks the flat's walls for combining.
    /// </summary>
    private IEnumerator UpdateSnappedPosition() {
        SnapsManager.CreateSnaps(wall.myFloor, null, new List<UFWallsPlan>() { wall }, 1, true, false);
        SnapsManager.CreateSnaps(wall.myFlat.DownFloor, null, new List<UFWallsPlan>() { wall }, 1, true, false);
        Vector3 delta = FUtilities.MouseRayToPlanePos - FUtilities.ScreenPointToPlanePos(transform.position);

        while (dragging) {
            yield return null;
            snappedPositionForWallResize = SnapsManager.GetSnapPoint() + delta;
            PlanManager.WatchScale();
        }

        SnapsManager.ClearSnaps();
        WallSizesManager.CheckForCombine(wall.myFlat);
    }

    Vector3 snappedPositionForWallResize;
    Vector3 replace;

    Vector3 bPos, parentSize, corner;
    /// <summary>
    /// Unbinds the wall and removes a label left by an interrupted drag; Init sets the wall again
    /// on the next activation.
    /// </summary>
    private void OnDisable()
    {
        wall = null;
        if (tempSize != null)
        {
            Destroy(tempSize);
        }
    }

    public void OnMouseDrag()
    {
        OnDrag();
    }

    /// <summary>
    /// Runs after the object has moved this frame, so the handle tracks its current size and pose.
    /// </summary>
    private void LateUpdate()
    {
        if (pobj == null) return;
        parentSize = pobj.Size;
        // For walls, the center is the midpoint of the shifted wall line and the depth is the wall
        // width.
        if (wall != null)
        {
            objCenter = wall.PointOnThisWShift(0.5f);
            parentSize.z = wall.width;
        }
        else
        {
            objCenter = myParent.position;
        }
        // Offsets from the center by half the size along right, up and forward, signed for this
        // handle. Top and Bottom use only up and forward; Left and Right use only right.
        switch (posType)
        {
            case ControlPositionType.TopRight:
                corner = objCenter + (parentSize.x * pobj.right + pobj.up * parentSize.y + pobj.forward * parentSize.z) * 0.5f;
                break;
            case ControlPositionType.TopLeft:
                corner = objCenter + (-parentSize.x * pobj.right + pobj.up * parentSize.y + pobj.forward * parentSize.z) * 0.5f;
                break;
            case ControlPositionType.BottomLeft:
                corner = objCenter - (parentSize.x * pobj.right + pobj.up * parentSize.y + pobj.forward * parentSize.z) * 0.5f;
                break;
            case ControlPositionType.BottomRight:
                corner = objCenter + (parentSize.x * pobj.right - pobj.up * parentSize.y - pobj.forward * parentSize.z) * 0.5f;
                break;
            case ControlPositionType.Left:
                corner = objCenter - parentSize.x * pobj.right * 0.5f;
                break;
            case ControlPositionType.Right:
                corner = objCenter + parentSize.x * pobj.right * 0.5f;
                break;
            case ControlPositionType.Top:
                corner = objCenter + (pobj.up * parentSize.y + pobj.forward * parentSize.z) * 0.5f;
                break;
            case ControlPositionType.Bottom:
                corner = objCenter - (pobj.up * parentSize.y + pobj.forward * parentSize.z) * 0.5f;
                break;
        }

        bPos = CCamera.current.WorldToScreenPoint(corner);
        transform.position = bPos;
        // Rotates the handle so that its down direction follows the screen projection of the
        // object's forward axis.
        Vector3 upRot = (CCamera.current.WorldToScreenPoint(corner + pobj.forward) - bPos).normalized;
        transform.rotation = Quaternion.LookRotation(Vector3.forward, -upRot);
        // Hides the handle by zero scale when the width, or the depth along the working axis,
        // spans under 24 interface-scaled pixels on screen, measured from the world origin. This
        // never happens while dragging or with autoHide off.
        if ((autoHide && !dragging) && ((CCamera.current.WorldToScreenPoint(parentSize.x * Vector3.right) - CCamera.current.WorldToScreenPoint(Vector3.zero)).magnitude < 24 * GLobalUI.InterfaceScale || (CCamera.current.WorldToScreenPoint(currentValue * currentVector3Forward) - CCamera.current.WorldToScreenPoint(Vector3.zero)).magnitude < 24 * GLobalUI.InterfaceScale))
        {
            transform.localScale = Vector3.zero;
        }
        else
        {
            transform.localScale = Vector3.one;
        }
        if (wall != null)
        {
            // Curved walls get no resize handles.
            if (wall.curve) gameObject.SetActive(false);
            if (tempSize != null)
            {
                if (tempSizeText != null)
                {
                    tempSizeText.text = FUtilities.FloatToString(wall.width, "", true, "#0.###");
                }
                // Keeps the label just up and to the right of the handle, scaled with the
                // interface.
                tempSize.transform.position = transform.position + (Vector3.right * 20 + Vector3.up * 15) * GLobalUI.InterfaceScale;
            }
        }
    }
}
