/*
 * Measures the distance between two points, p1 and p2, on a floor plan. It draws an extension line
 * at each point, a dimension line offset by indent along forward, two end markers, and a text
 * label, each with a collider. UpdatePosition is the central layout pass: it places the transform,
 * recomputes every line, the label, the colliders and the room under the label. Most setters and
 * edits end by calling it. OnDrag and OnDragIndent are coroutines that move an endpoint or the
 * indent each frame through SnapsManager. SerializeToFS and UpdateFromFS convert to and from
 * FSDimensionLine for saving, cloning and the last-selected snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class DimensionLine : DrawingObject
{
    public UI3DLine L1;
    public UI3DLine L2;
    public UI3DLine L3;

    public static FSDimensionLine LastSelectedDimensionLine { get; private set; }

    public TextMeshProUGUI text;
    public RectTransform a1;
    public RectTransform a2;
    public int p1Type;
    public int p2Type;

    #region Additions

    /// <summary>
    /// Returns an empty string when the option was never set. The setter stores the text and then
    /// runs UpdateParams, which ends in UpdateText, so the label changes at once.
    /// </summary>
    public string altText
    {
        get
        {
            return HasOption("s_altText") ? GetOption("s_altText", "") : string.Empty;
        }
        set
        {
            SetOption("s_altText", value);
            UpdateParams();
        }
    }

    /// <summary>
    /// Defaults to false when unset. The setter only stores the flag, so the label changes on the
    /// next UpdateText.
    /// </summary>
    public bool useAltText
    {
        get
        {
            return HasOption("b_useAltText") ? GetOption("b_useAltText", false) : false;
        }
        set
        {
            SetOption("b_useAltText", value);
        }
    }

    /// <summary>
    /// The marker type is returned as stored. In UpdatePosition, type 2 makes that extension line
    /// run from the point exactly to the indent.
    /// </summary>
    public int P1TypeUIIndex
    {
        get
        {
            return p1Type;
        }
    }

    public int P2TypeUIIndex
    {
        get
        {
            return p2Type;
        }
    }

    #endregion

    public bool showUnits;
    public bool flipText;
    public float indent;

    public override Vector3 Size
    {
        get { return realBounds.size; }
    }

    /// <summary>
    /// The line is out of limit as soon as either world endpoint fails SpaceLimiter.
    /// </summary>
    public override bool IsOutOfLimit
    {
        get
        {
            if (SpaceLimiter.OutOfLimit(P1W)) return true;
            if (SpaceLimiter.OutOfLimit(P2W)) return true;
            return false;
        }
    }

    public override Bounds BBounds
    {
        get { return FUtilities.GetBoundsByColliders(gameObject); }
    }

    public override Bounds realBounds
    {
        get { return FUtilities.GetBoundsByColliders(gameObject, true); }
    }


    /// <summary>
    /// realBounds.center is treated as a local point and converted to world space.
    /// </summary>
    public override Vector3 Center
    {
        get
        {
            return transform.TransformPoint(realBounds.center);
        }
    }

    public override string SuperTypeAlias
    {
        get
        {
            return "drawings";
        }
    }

    private Vector3 tempEul;

    public BoxCollider textCollider;
    public BoxCollider l1Col;
    public BoxCollider l2Col;
    public BoxCollider l3Col;
    /// <summary>
    /// Mathf.Sign returns 1 for zero, so sign is 1 for indent &gt;= 0 and -1 for a negative indent.
    /// </summary>
    public float sign
    {
        get
        {
            return Mathf.Sign(indent);
        }
    }

    /// <summary>
    /// Collects both endpoints of every dimension line except _l, which keeps a dragged line from
    /// snapping to itself. The list comes from WallsPlansManager when it is enabled, otherwise from
    /// the floor. With neither available, an empty array is returned.
    /// </summary>
    public static Vector3[] GetOtherLinesPoints(DimensionLine _l = null, Floor floor = null)
    {
        List<Vector3> r = new List<Vector3>();

        List<DimensionLine> srcDLines = null;

        if (WallsPlansManager.Enabled)
        {
            srcDLines = WallsPlansManager.DimensionLines;
        }
        else
        {
            srcDLines = floor != null ? floor.dimensionLines : null;
        }

        if (srcDLines == null)
            return r.ToArray();
        

        for (int i = 0; i < srcDLines.Count; i++)
        {
            if (srcDLines[i] == _l) continue;

            r.Add(srcDLines[i].p1.pos);
            r.Add(srcDLines[i].p2.pos);
        }

        return r.ToArray();
    }

    public string stringSize
    {
        get
        {
                return FUtilities.FloatToString(length, "", true);                
        }
    }
    /// <summary>
    /// For example, with p1 (0,0,0), p2 (2,0,0), forward (0,0,1) and indent 0.5, the result is
    /// (1,0,0.5).
    /// </summary>
    public Vector3 indentPointPos
    {
        get
        {
            return Vector3.Lerp(p1.pos, p2.pos, 0.5f) + forward * indent;
        }
    }

    /// <summary>
    /// The colliders are shifted for the new index, which also re-runs the layout.
    /// </summary>
    void SetSortingIndex(int val)
    {
        sortIndex = val;
        UpdateColliderPosBySorting();
    }

    public float length
    {
        get
        {
            return Vector3.Magnitude(p2.pos - p1.pos);
        }
        // p1 stays fixed and p2 is re-placed along right. For example, a value of 3 puts p2 at p1
        // + right*3, whatever direction p2 had before.
        set
        {
            p2.pos = p1.pos + right * value;

            UpdatePosition();
        }
    }

    /// <summary>
    /// Reaches 0.075 past the dimension line on the indent's side. Indent 0.5 gives 0.575, -0.5
    /// gives -0.575, and 0 gives 0.075.
    /// </summary>
    private float tailSize
    {
        get
        {
            return indent + 0.075f * sign;
        }
    }

    public void UpdateParams()
    {
        UpdateParams(true);
    }

    /// <summary>
    /// Applies font size, colours and marker types. Pass false to skip the full layout pass.
    /// </summary>
    public void UpdateParams(bool updatePopsition)
    {
        if (text != null)
        {
            text.fontSize = fontSize;
            text.color = fontColor;
        }

        UpdateLineColor();


        UpdatePointTypes(a1, p1Type);
        UpdatePointTypes(a2, p2Type);

        if (updatePopsition)
            UpdatePosition();
    }

    void UpdateNumericText()
    {
        UpdateText();
    }

    public void UpdateText()
    {
        if (useAltText)
        {
            text.text = altText;
        }
        else
        {
            // Uses the formatted length, followed by the metric unit ending when showUnits is set.
            text.text = showUnits ? string.Format("{0} {1}", stringSize, MetricSystemManager.NumEnding) : stringSize;
        }
    }

    public void UpdatePositionDelay(float delay)
    {
        // The coroutine runs on this component, so the object must be active when this is called.
        StartCoroutine(UpdatePositionIE(delay));
    }

    public IEnumerator UpdatePositionIE(float delay)
    {
        yield return new WaitForSeconds(delay);
        UpdatePosition();
    }
    public override void UpdatePosition()
    {
        // The midpoint of the points, raised by the floor's base height, is converted into
        // Root2DObject's local space.
        transform.localPosition = Root2DObject.transform.InverseTransformPoint(pointsCenter + DrawingManager.BaseHeight(myFloor));
        transform.right = right;
        transform.forward = forward;

        Vector3 _forward = forward;
        Vector3 tf = _forward;
        // tf is the label's up vector. It is flipped into the half of directions facing +Z. At
        // exactly 90 degrees the sign of the cross product decides. Lines facing opposite ways
        // therefore get the same label orientation.
        if (Vector3.Angle(tf, Vector3.forward) > 90) //y 0-90
        {
            tf = -tf;
        }
        else if (Vector3.Angle(tf, Vector3.forward) == 90)  //x 90
        {
            if (Mathf.Sign(Vector3.Cross(Vector3.forward, tf).y) == 1) //x 90-180
            {
                tf = -tf;
            }
        }

        // With type 2 the extension runs from the point to the indent. Otherwise it ends at
        // tailSize, and when indent is about zero it also starts tailSize behind the point. With
        // indent 0 that gives a tick from -0.075 to +0.075.
        L1.point1 = P1Local - Vector3.forward * ((p1Type == 2) ? 0 : (indent.Approximately(0) ? tailSize : 0));
        L1.point2 = P1Local + Vector3.forward * ((p1Type == 2) ? indent : tailSize);
        L1.Recalc();

        L2.point1 = P2Local - Vector3.forward * ((p2Type == 2) ? 0 : (indent.Approximately(0) ? tailSize : 0));
        L2.point2 = P2Local + Vector3.forward * ((p2Type == 2) ? indent : tailSize);
        L2.Recalc();

        // The markers and the dimension line L3 all sit at the indent distance from the measured
        // points.
        a1.localPosition = P1Local + Vector3.forward * (indent);
        a2.localPosition = P2Local + Vector3.forward * (indent);

        L3.point1 = P1Local + Vector3.forward * (indent);
        L3.point2 = P2Local + Vector3.forward * (indent);

        L3.Recalc();

        // The label sits past the dimension line by indentText plus half its world height, on the
        // other side when flipText is set. It is also lifted 0.001 per sibling index, so the
        // fourth sibling (index 3) rises 0.003.
        text.transform.localPosition = Vector3.Lerp(P1Local, P2Local, 0.5f) + Vector3.forward * (indent + (indentText + text.transform.lossyScale.y * text.bounds.size.y * 0.5f) * (flipText ? -1 : 1)) + Vector3.up * 0.001f * transform.GetSiblingIndex();

        text.transform.rotation = Quaternion.LookRotation(-Vector3.up, tf);
        UpdateText();
        // Only x and y follow the label bounds. The z centre keeps whatever
        // UpdateColliderPosBySorting set.
        textCollider.center = new Vector3(text.bounds.center.x, text.bounds.center.y, textCollider.center.z);
        textCollider.size = text.bounds.size;

        l1Col.transform.rotation = Quaternion.LookRotation(_forward);
        // The collider is thin and reaches 0.1 past the indent. For example, indent 0.5 gives a
        // depth of 0.6.
        l1Col.size = new Vector3(0.1f, 0, indent + 0.1f * sign);
        l1Col.transform.localPosition = Vector3.Lerp(L1.point1, L1.point2, 0.5f);

        l2Col.transform.rotation = Quaternion.LookRotation(_forward);
        l2Col.size = new Vector3(0.1f, 0, indent + 0.1f * sign);
        l2Col.transform.localPosition = Vector3.Lerp(L2.point1, L2.point2, 0.5f);

        // The dimension-line collider is oriented along the measured segment and is exactly as
        // long as it.
        l3Col.transform.rotation = Quaternion.LookRotation(p1.pos - p2.pos);
        l3Col.size = new Vector3(0.1f, 0, (p1.pos - p2.pos).magnitude);
        l3Col.transform.localPosition = Vector3.Lerp(L3.point1, L3.point2, 0.5f);

        a1.rotation = Quaternion.LookRotation(Vector3.up, -_forward);
        a2.rotation = Quaternion.LookRotation(Vector3.up, -_forward);

        UpdateMyRoom();
    }

    /// <summary>
    /// Each of the four collider centres is passed through GetSortedPos before the full layout
    /// runs.
    /// </summary>
    public void UpdateColliderPosBySorting()
    {
        textCollider.center = GetSortedPos(textCollider.center, null);
        l1Col.center = GetSortedPos(l1Col.center, null);
        l2Col.center = GetSortedPos(l2Col.center, null);
        l3Col.center = GetSortedPos(l3Col.center, null);
        UpdatePosition();
    }

    private void UpdateLineColor()
    {
        if (lineGraphics != null)
        {
            for (int i = 0; i < lineGraphics.Count; i++)
            {
                if (lineGraphics[i] != null)
                {
                    lineGraphics[i].color = lineColor;
                }
            }
        }
    }

    public override void UpdateMyRoom()
    {
        if (null == transform)
            return;

        RaycastHit hit;
        // The ray is cast straight down from 1 unit above the label, up to 100 units, against the
        // "floor" layer only.
        if (Physics.Raycast((text.transform.position + Vector3.up), -Vector3.up, out hit, 100f, 1 << LayerMask.NameToLayer("floor")))
        {
            Room cRoom = CUtility.GetPOPObject(hit.collider.gameObject) as Room;
            if (cRoom != null && cRoom.myFloor != null && cRoom.myFloor.id != this.myFloor.id)
            {//комната из hit принадлежит другому этажу
                cRoom = null;
            }

            // A missed raycast or a room on another floor leaves myRoom null.
            myRoom = cRoom;
        }else
        {
            myRoom = null;
        }
    }

    public override void Hover()
    {
        base.Hover();

        UpdateParams();
    }

    public override void RotateByPlan(Vector3 pos, Vector3 eul, Vector3 direction, float an)
    {
        // Only the change in eul.y since the last call is applied, so tempEul must hold the
        // previous angle. For example, 30 then 45 rotates by 15 degrees.
        RotateThisAround(Center, direction, eul.y - tempEul.y);
        // Moves to pos but keeps the current local height.
        MoveToPosition(new Vector3(pos.x, transform.localPosition.y, pos.z));
        UpdateParams();
        tempEul = eul;
    }
    public override void FlipByPlan(Vector3 pointCenter, Vector3 normal, bool skipInGroup = true)
    {
        if (inGroup && skipInGroup) return;

        // Mirrors the line across the plane through pointCenter with this normal. If forward is
        // perpendicular to the normal (90 degrees), the rotation is 0. If it is parallel (0
        // degrees), the rotation is 180.
        float angl = Vector3.Angle(transform.forward, normal);
        angl = 2 * (90 - angl) * Mathf.Sign(Vector3.Cross(normal, transform.forward).y);

        RotateThisAround(Center, Vector3.up, angl);
        // The centre moves by twice its offset along the normal, which lands it on the mirrored
        // side.
        ShiftPosition(2 * Vector3.Project(pointCenter - Center, normal));
        UpdateParams();
    }

    public override void Select()
    {
        base.Select();

        // View-only flats select the line without opening settings or controls.
        if (myFloor.myFlat.ViewOnly) return;

        PlanObjectGUI.ShowSettingsFor(this);

        // The on-plan line controls appear only when this is the sole selected object.
        if (MultiselectManager.SelectedOnlyContains(this))
            UGlobalParameters.handler.dimLineControlDrawer.ShowLineControls(this);
    }

    public override void SelectMS()
    {
        // Multi-selection works only in SelectAndMove mode on editable flats. The single-line
        // controls are hidden first.
        if (MouseModeManager.currentMode != MouseMode.SelectAndMove) return;
        if (myFloor.myFlat.ViewOnly) return;

        UGlobalParameters.handler.dimLineControlDrawer.HideLineControls(this);
        base.SelectMS();
    }

    public override void UnselectMS()
    {
        base.UnselectMS();
    }

    public override void Unselect()
    {
        base.Unselect();

        UGlobalParameters.handler.dimLineControlDrawer.HideLineControls(this);
        // The snapshot of the last unselected line is kept in the static
        // LastSelectedDimensionLine.
        LastSelectedDimensionLine = SerializeToFS();
    }

    public override void DestroyThis()
    {
        base.DestroyThis();
        myFloor.RemoveDimensionLine(this);
        if (MultiselectManager.Selected == this)
        {
            MultiselectManager.Unselect();
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Records an undo entry before destroying: an unselect step when this line is selected, then
    /// the removal, grouped as one URList.
    /// </summary>
    public void DestroyThisMan()
    {
        List<ICommand> cList = new List<ICommand>();

        if (MultiselectManager.Selected == this)
        {
            cList.Add(new URUnSelectObject(this));
        }

        cList.Add(new URRemovePOPObj(this));
        UndoRedo.InsertIntoUndoRedo(new URList(cList));

        DestroyThis();
    }

    void OnEnable()
    {
        ResourceCollector.OnFreeMeshResourceDone += OnFreeResourceDone;
    }

    void OnDestroy()
    {
        ResourceCollector.OnFreeMeshResourceDone -= OnFreeResourceDone;
    }

    /// <summary>
    /// Switching the label off and on re-runs its enable cycle after ResourceCollector reports that
    /// mesh resources were freed.
    /// </summary>
    void OnFreeResourceDone()
    {
        if(text == null)
        {
            return;
        }

        text.enabled = false;
        text.enabled = true;
    }

    public override void RotateThisAround(Vector3 _center, Vector3 _axis, float _angle)
    {
        // Both points turn about _center by _angle degrees around _axis. The layout follows them.
        p1.pos = Quaternion.AngleAxis(_angle, _axis) * (p1.pos - _center) + _center;
        p2.pos = Quaternion.AngleAxis(_angle, _axis) * (p2.pos - _center) + _center;
        UpdatePosition();
    }

    public IEnumerator OnDragIndent()
    {
        // Snap targets are the indent points of the other lines. saveIndent lets Escape restore
        // the starting offset.
        Vector3 dir = (p2.pos - p1.pos).normalized;
        SnapsManager.ClearSnaps();
        SnapsManager.CreateSnaps(DrawingManager.GetOtherIndentPoints(this, false, null, myFloor), (List<Vector3>)null);
        float saveIndent = this.indent;

        // delta keeps the offset between the cursor and the current dimension line along forward,
        // so the line does not jump to the cursor when the drag starts.
        Vector3 delta = Vector3.Project(((p2.pos + p1.pos) * 0.5f + forward * indent) - FUtilities.MouseRayToPlanePos, forward);
        while (true)
        {
            Vector3 point = SnapsManager.GetSnapPointByDirection(FUtilities.MouseRayToPlanePos + delta, dir, forward * sign, !WallsPlansManager.Enabled);
            point = new Vector3(point.x, p1.pos.y, point.z);
            // Points outside SpaceLimiter are ignored for that frame, and the indent keeps its
            // last value.
            if (SpaceLimiter.OutOfLimit(point))
            {
                yield return null;
                continue;
            }
            Vector3 delt = Vector3.Project(point - p1.pos, forward);
            // The magnitude is the distance along forward. The cross product's y with p1->p2 gives
            // the side, which matches the sign convention used for forward * indent.
            indent = delt.magnitude * Mathf.Sign(Vector3.Cross(delt, p2.pos - p1.pos).y);


            if (InputVCR.handler.GetMouseButtonUp(0))
            {
                break;
            }
            if (InputVCR.handler.GetKeyDown(KeyCode.Escape))
            {
                // Escape puts back the indent saved at the start.
                indent = saveIndent;
                break;
            }

            yield return null;

            UpdatePosition();
        }

        SnapsManager.ClearSnaps();
    }

    public override void MoveToWorldPosition(Vector3 pos)
    {
        base.MoveToPosition(pos);
        UpdatePosition();
    }
    public override void ShiftWorldPosition(Vector3 _shift)
    {
        base.ShiftPosition(_shift);
        UpdatePosition();
    }

    /// <summary>
    /// Update <c>pos</c> of specified <c>_p</c> according to mouse position using snaps
    /// </summary>
    /// <param name="_p">specified polyline point <c>{p1, p2}</c></param>
    public IEnumerator OnDrag(FSPolyLinePoint _p)
    {
        // Snaps include the other lines' endpoints plus this line's opposite endpoint.
        SnapsManager.CreateSnaps(myFloor, GetOtherLinesPoints(this, myFloor));
        // snap to a pplanpoint
        SnapsManager.AddGlobalPoint(_p == p1 ? p2.pos : p1.pos);

        while (InputVCR.handler.GetMouseButton(0))
        {
            Vector3 point = SnapsManager.GetSnapPoint();
            // The point keeps its height, and a position outside the limit leaves it where it was.
            point = new Vector3(point.x, _p.pos.y, point.z);
            if (!SpaceLimiter.OutOfLimit(point)) _p.pos = point;

            // The coroutine yields before UpdatePosition, so the layout runs once per frame while
            // the button is held.
            yield return true;
            UpdatePosition();
        }

        // When the settings panel is showing this line, its fields are refreshed after release.
        if (PlanObjectGUI.handler.dimensionLineUIModule.pobj == this)
        {
            PlanObjectGUI.handler.dimensionLineUIModule.UpdateData();
        }

        SnapsManager.ClearSnaps();

    }

    public override IEnumerator OnlyCloneThis(Vector3 pos, Vector3 eul, Action<POPObject> callback, Action<List<ICommand>> urAction = null)
    {
        // The clone is added to the flat's current floor. When no clone is created, callback
        // receives null.
        DimensionLine newDimLine = myFloor.myFlat.currentFloor.AddDimensionLine();

        if (newDimLine != null)
        {
            bool end = false;
			FSDimensionLine dimLineObj = SerializeToFS();
			dimLineObj.id = 0; //будет создан новый id
			// createNewPoints gives the clone its own point objects. The loop waits until
			// UpdateFromFS reports done.
			newDimLine.UpdateFromFS(dimLineObj, () => {
                end = true;
            }, true);

			while (end == false)
			{
				yield return null;
			}
		}

        if (callback != null) callback(newDimLine);
        if(urAction != null)
        {
            urAction(new List<ICommand> {
                new URAddPOPObj(newDimLine)
            });
        }
    }

    public override bool GetFrame(out UnityEngine.Vector3 forward, out UnityEngine.Vector3 right, out UnityEngine.Vector3 frameSize, out UnityEngine.Transform trans)
    {
        if (!base.GetFrame(out forward, out right, out frameSize, out trans)) return false;

        // The frame uses half the collider bounds size and this line's own axes. It returns false
        // while the line is being dragged or when the base rejects it.
        frameSize = Size * 0.5f;
        forward = this.forward;
        right = this.right;
        if (dragged) return false;
        return true;
    }

    public override void UpdateFrameDirection(out Vector3 forward, out Vector3 right)
    {
        if (this == null)
        {
            forward = Vector3.forward;
            right = Vector3.right;
        }

        forward = this.forward;
        right = this.right;
    }

    /// <summary>
    /// Copies only style: units, colours, marker types and font size. Points, indent, flipText and
    /// options are left as they are.
    /// </summary>
    public void CopyFrom(DimensionLine _l)
    {
        if (_l == null) return;
        showUnits = _l.showUnits;
        lineColor = _l.lineColor;
        fontColor = _l.fontColor;
        p1Type = _l.p1Type;
        p2Type = _l.p2Type;
        fontSize = _l.fontSize;

        UpdateParams();
    }

    public override string Serialize()
    {
       return JSON.JsonEncodeH(SerializeToFS().CreateHDimLine(), true);
    }

	public FSDimensionLine SerializeToFS()
	{
		return new FSDimensionLine
		{
			showUnits = this.showUnits,
			lineColor = this.lineColor,
			fontColor = this.fontColor,
			p1Type = this.p1Type,
			p2Type = this.p2Type,
			fontSize = this.fontSize,
			p1 = this.p1,
			p2 = this.p2,
			id = this.id,
			flipText = this.flipText,
			indent = this.indent,
			sortIndex = this.sortIndex,
			options = GetOptions()
		};
	}

	public override void Deserialize(string data, Action OnDone, List<string> ids = null)
    {
        FSDimensionLine _data = new FSDimensionLine(JSON.JsonDecodeH(data));
        UpdateFromFS(_data, OnDone);
    }

    public void UpdateFromFS(FSDimensionLine _d, Action _onDone = null, bool createNewPoints = false)
    {
        // An id of 0 allocates a fresh one, which is how clones get new ids.
        id = _d.id != 0 ? _d.id : POPObject.AllocateId;
        lineColor = _d.lineColor;
        fontColor = _d.fontColor;
        p1Type = _d.p1Type;
        p2Type = _d.p2Type;

        // Without createNewPoints, the point objects from _d are assigned directly.
        if (createNewPoints)
        {
            p1 = new FSPolyLinePoint(_d.p1);
            p2 = new FSPolyLinePoint(_d.p2);
        }
        else
        {
            p1 = _d.p1;
            p2 = _d.p2;
        }

        showUnits = _d.showUnits;
        fontSize = _d.fontSize;
        flipText = _d.flipText;
        indent = _d.indent; 
        sortIndex = _d.sortIndex;
        SetupOptions(_d.options);
        UpdateText();
        UpdateColliderPosBySorting();
        // A second UpdateParams pass runs 0.1 seconds later, after the immediate layout done by
        // UpdateColliderPosBySorting.
        CommonHelper.WaitForSeconds(0.1f, UpdateParams);
        myFloor.ApplyDrawingObjectsSortingIndex(false);

        // _onDone runs before CallOnObjectChange and before the delayed UpdateParams.
        if (_onDone != null)
            _onDone();

        CallOnObjectChange();
    }
}
