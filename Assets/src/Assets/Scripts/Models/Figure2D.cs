/*
 * Represents a flat drawing shape (rectangle, triangle, ellipse, arrow) on a floor plan, drawn by
 * a UI polygon with an optional textured overlay. UpdateParams rebuilds the outline in unit
 * coordinates for the shape type, sizes it to Width by Height through the polygon's sizeDelta and
 * resizes the collider; most setters and loaders end by calling it. FSFigure2D snapshots carry the
 * state for JSON, cloning and LastSelected, and UpdateFromFS restores it. Dragging is a per-frame
 * coroutine that follows the mouse on the plan plane, can clone on Alt and collects undo commands.
 * A texture is remembered by a lot id in the options and loaded asynchronously.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class Figure2D : SurfacedObject
{
    public Color LineColor { get; set; } = Color.black;
    public Color FillColor { get; set; } = Color.white;

    /// <summary>
    /// Thickness is mapped in UpdateParams: screen-width mode uses twice the value, world mode a
    /// hundredth, e.g. 2 gives 4 or 0.02.
    /// </summary>
    public float LineThinckness { get; set; } = 2f;
    public float Width { get; set; } = 1f;
    public float Height { get; set; } = 1f;
    public Shape.ShapeType ShapeType { get; set; } = Shape.ShapeType.Rectangle;

    [HideInInspector]
    public UIPolygon polygon;
    [HideInInspector]
    public UIPolygon textPolygon;
    [HideInInspector]
    public Image texImage;

    [HideInInspector]
    public RectTransform texTransform;

    [HideInInspector]
    public CanvasGroup myCg;

    public Lot textureLot;

    [HideInInspector]
    public int sortIndex;

    private Vector3 prevSize = Vector3.zero;

    [HideInInspector]
    public BoxCollider boxCol;

    public override bool Groupable => false;
    public override bool CanRotateInMultiselect => true;
    /// <summary>
    /// Kept in the options dictionary so it travels with GetOptions in serialization.
    /// </summary>
    public bool isTexture
    {
        get
        {
            return GetOption("b_isTexture", false);
        }
        set
        {
            SetOption("b_isTexture", value);
        }
    }

    /// <summary>
    /// World bounds of the outline, seeded from the first point with a 0.05 box so a degenerate
    /// shape still has size; with no points it returns an empty Bounds at the origin.
    /// </summary>
    public override Bounds BBounds
    {
        get
        {
            Bounds bounds = new Bounds();
            Vector3[] pointsGlobal = GlobalPoints;
            for (int i = 0; i < pointsGlobal.Length; i++)
            {
                if (i == 0)
                {
                    bounds = new Bounds(pointsGlobal[i], Vector3.one * 0.05f);
                }
                else
                {
                    bounds.Encapsulate(pointsGlobal[i]);
                }
            }
            return bounds;
        }
    }

    /// <summary>
    /// Height maps onto z because the figure lies in the plan's horizontal plane.
    /// </summary>
    public override Vector3 Size => new Vector3(Width, 1f, Height);

    /// <summary>
    /// The plan-space axes are the figure's local axes remapped: local up serves as forward, local
    /// forward as up, and right is negated.
    /// </summary>
    public override Vector3 right => -transform.right;

    public override Vector3 forward => transform.up;

    public override Vector3 up => transform.forward;

    public bool dragged = false;

    /// <summary>
    /// Also hides the drawing visually through the canvas group alpha, 0 when hidden and 1
    /// otherwise.
    /// </summary>
    public override bool Hidden
    {
        get
        {
            return base.Hidden;
        }
        set
        {
            base.Hidden = value;
            if (myCg != null)
            {
                myCg.alpha = value ? 0f : 1f;
            }
        }
    }

    public override string SuperTypeAlias => "drawings";

    public override string Caption => LanguageManager.GetTranslateWord(CaptionKey);

    /// <summary>
    /// Polygon points are in a unit box (±0.5); the matrix scales them by sizeDelta (Width,
    /// Height), then rotates and moves them by the transform. Example: point (0.5, 0.5) with size 4
    /// by 2 becomes local (2, 1, 0) before rotation. The transform's own scale is not applied.
    /// </summary>
    public Vector3[] GlobalPoints
    {
        get
        {
            Vector3[] points = new Vector3[polygon.points.Length];
            Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(polygon.rectTransform.sizeDelta.x, polygon.rectTransform.sizeDelta.y, 1f));
            for (int i = 0; i < polygon.points.Length; i++)
            {
                points[i] = m.MultiplyPoint(polygon.points[i]);
            }
            return points;
        }
    }

    public UILineType LineType { get; set; }

    /// <summary>
    /// Translation keys for Caption; unknown shape types fall back to "shape".
    /// </summary>
    public string CaptionKey
    {
        get
        {
            switch (ShapeType)
            {
                case Shape.ShapeType.Rectangle:
                    return "Rectangle";
                case Shape.ShapeType.Triangle:
                    return "triangle";
                case Shape.ShapeType.Ellipse:
                    return "Ellipse";
                case Shape.ShapeType.Arrow:
                    return "arrow";
                default:
                    return "shape";
            }
        }
    }

    void SetSortingIndex(int val)
    {
        sortIndex = val;
        UpdateColliderPosBySorting();
    }

    /// <summary>
    /// Outlines are built in the unit box: the triangle has its apex at the top, the arrow's head
    /// spans y 0.1667..0.5 and its shaft is 0.3334 wide, the default is the rectangle's four
    /// corners.
    /// </summary>
    public void UpdateParams()
    {
        List<Vector2> points = new List<Vector2>();

        switch (ShapeType)
        {
            case Shape.ShapeType.Ellipse:
                points = GetCircleShapePoints(0.5f);
                break;
            case Shape.ShapeType.Triangle:
                points.Add(new Vector2(0f, 0.5f));
                points.Add(new Vector2(0.5f, -0.5f));
                points.Add(new Vector2(-0.5f, -0.5f));
                break;
            case Shape.ShapeType.Arrow:
                points.Add(new Vector2(0f, 0.5f));
                points.Add(new Vector2(0.5f, 0.1667f));
                points.Add(new Vector2(0.1667f, 0.1667f));
                points.Add(new Vector2(0.1667f, -0.5f));
                points.Add(new Vector2(-0.1667f, -0.5f));
                points.Add(new Vector2(-0.1667f, 0.1667f));
                points.Add(new Vector2(-0.5f, 0.1667f));
                break;
            default:
                points.Add(new Vector2(-0.5f, -0.5f));
                points.Add(new Vector2(-0.5f, 0.5f));
                points.Add(new Vector2(0.5f, 0.5f));
                points.Add(new Vector2(0.5f, -0.5f));
                break;
        }
        polygon.points = points.ToArray();
        if (polygon.UpdateWidthByScreen)
        {
            polygon.screenLineWidth = LineThinckness * 2f;
        }
        else
        {
            polygon.lineWidth = LineThinckness * 0.01f;
        }
        polygon.color = LineColor;

        polygon.fillColor = FillColor;
        polygon.lineType = LineType;

        polygon.rectTransform.sizeDelta = new Vector2(Width, Height);
        // Zero depth keeps the collider flat, matching the drawing's plane.
        boxCol.size = new Vector3(Width, Height, 0f);

        // The texture polygon is shown only in texture mode, given the same outline and size, and
        // filled only when the fill colour isn't fully transparent; the main polygon goes unfilled
        // there so the texture shows through.
        textPolygon.gameObject.SetActiveIfNot(isTexture);
        if (isTexture)
        {
            FUtilities.FitImageToRect(textPolygon.rectTransform, texImage);

            textPolygon.points = points.ToArray();
            textPolygon.rectTransform.sizeDelta = new Vector2(Width, Height);
            textPolygon.Recalc();
            if (FillColor.a == 0f)
            {
                textPolygon.filled = false;
            }
            else
            {
                textPolygon.filled = true;
            }
        }

        polygon.filled = !isTexture;
        polygon.closed = true;

        polygon.Recalc();

        // Runs last because it may replace the fill colour just set with the multiselect colour.
        ChooseColor();
    }

    /// <summary>
    /// With 72 segments points are 5 degrees apart; x is negated, so the first point is (-radius,
    /// 0) and the next ones go up towards (0, radius). anShift is in degrees.
    /// </summary>
    List<Vector2> GetCircleShapePoints(float radius, int countSegments = 72, float anShift = 0f)
    {
        List<Vector2> tempPoints = new List<Vector2>();
        for (int i = 0; i < countSegments; i++)
        {
            float rad = Mathf.PI * 2f / countSegments * i + Mathf.Deg2Rad * anShift;
            Vector2 point = new Vector2(-Mathf.Cos(rad) * radius, Mathf.Sin(rad) * radius);
            tempPoints.Add(point);
        }

        return tempPoints;
    }

    /// <summary>
    /// Drops the vertical part and adds the floor's drawing base height so the figure stays on its
    /// floor's plane.
    /// </summary>
    public override void SimpleDrag(Vector3 pos)
    {
        pos.y = 0f;
        base.SimpleDrag(DrawingManager.BaseHeight(myFloor) + pos);
    }

    public override void StartDrag()
    {
        // Keeps the horizontal offset between the object and the mouse hit so the figure doesn't
        // jump under the cursor.
        Vector3 d = transform.position - FUtilities.MouseRayToPlanePos;
        d.y = 0f;
        StartCoroutine(DragIEMan(d));
    }

    IEnumerator DragIEMan(Vector3 d)
    {
        // One undo list gathers the selection change, any Alt clone and the drag itself, and
        // CheckAddUR commits it after the drag ends.
        URList urs = new URList();
        InitURState();
        URList msUr = new URList(MultiselectManager.CheckAddSelect(this));

        urs.Add(msUr);
        yield return DragIE(d, false, urs);
        CheckAddUR(urs);
    }

    /// <summary>
    /// Loops once per frame until the mouse is released while global UI is enabled; positions that
    /// SpaceLimiter rejects are skipped, leaving the figure at its last accepted spot.
    /// </summary>
    public IEnumerator DragIE(Vector3 _d, bool checkSelected, URList urs = null)
    {
        if (UGlobalParameters.DisableDragAndDrop)
        {
            yield break;
        }
        if (checkSelected && !isSelected && !msSelected)
        {
            yield break;
        }
        dragged = true;

        bool cloned = false;
        Vector3 savePosC = transform.localPosition;
        Vector3 saveEuler = eulerOf3DObject;

        Vector3 bMP = MouseOrbit.FramedScreenMousePosition;
        while (true)
        {
            yield return null;
            Vector3 mp = MouseOrbit.FramedScreenMousePosition;
            bool useShiftConstrainedDrag = HotKeysManager.ShiftDown;
            if (useShiftConstrainedDrag)
            {
                // Shift constrains the mouse to a screen axis measured from where the drag began.
                mp = DragHelper.ProjectByScreenAxis(bMP, mp, transform.position);
            }

            Vector3 pos = FUtilities.ScreenPointToPlanePos(mp) + _d;

            // Unity's overloaded equality makes this true once the object is destroyed mid-drag.
            if (this == null)
            {
                dragged = false;
                yield break;
            }

            // The first Alt press leaves a clone at the starting position and rotation while this
            // figure keeps moving; it happens once per drag.
            if (HotKeysManager.AltDown && !cloned)
            {
                yield return OnlyCloneThis(savePosC, saveEuler, (POPObject clon) =>
                {
                    if (urs != null)
                    {
                        urs.Add(new URAddPOPObj(clon));
                    }
                });
                cloned = true;
            }

            if (InputVCR.handler.GetMouseButtonUp(0) && GLobalUI.enableGlobalUI)
            {
                if (IsOutOfLimit)
                {
                    DestroyThis();
                }
                break;
            }
            bool outOfLimit = SpaceLimiter.OutOfLimit(pos);

            if (!outOfLimit)
            {
                SimpleDrag(pos);
            }
        }
        if (IsOutOfLimit)
        {
            DestroyThis();
        }
        else if (cloned)
        {
            
            // After a cloning drag the clipboard gets the move offset, e.g. from (1,0,1) to
            // (4,0,1) gives (3,0,0).
            ClipboardManager.AddToClipBoard(transform.localPosition - savePosC);
        }
        dragged = false;
    }

    public void MSSetupLineThickness(float _t)
    {
        LineThinckness = _t;
        UpdateParams();
    }

    public void MSSetupLineType(int _type)
    {
        LineType = (UILineType)_type;
        UpdateParams();
    }

    #region AddTexture
    /// <summary>
    /// A null lot only runs the callback. The lot id is saved in the options so the texture is
    /// found again after deserialization.
    /// </summary>
    public void AddTextureFromLot(Lot _l, Action _callBack = null)
    {
        if (_l == null)
        {
            if (_callBack != null)
            {
                _callBack();
            }
            return;
        }
        textureLot = _l;
        SetOption("s_textureLot", textureLot.id);

        SetupTextureFromLot(_callBack);
    }

    void SetupTextureFromLot(Action _callBack)
    {
        if (textureLot == null)
        {
            if (_callBack != null)
            {
                _callBack();
            }
            return;
        }
        // The callback runs whether or not the source texture loaded; geometry is refreshed only
        // when it did.
        CommonHelper.RunCoroutine(textureLot.LoadSourceTex(), () =>
        {
            if (textureLot.sourceTexture != null)
            {
                FUtilities.SetTextureToImage(texImage, textureLot.sourceTexture);
                UpdateParams();
            }

            if (_callBack != null)
            {
                _callBack();
            }
        });
    }

    /// <summary>
    /// Looks up the lot by the id saved in options; with no option, or an empty lookup result, only
    /// the callback runs.
    /// </summary>
    void SetupTextureLot(Action _callback = null)
    {
        if (!HasOption("s_textureLot"))
        {
            if (_callback != null)
            {
                _callback();
            }
            return;
        }
        string lotId = GetOption("s_textureLot", "");
        CommonHelper.RunCoroutine(CatalogObjectStatic.GetLotsByIds(new List<string>() { lotId },
            (res) =>
            {
                if (res != null && res.lots != null && res.lots.Count > 0)
                {
                    AddTextureFromLot(res.lots[0], _callback);
                }
                else
                {
                    if (_callback != null)
                    {
                        _callback();
                    }
                }
            }));
    }

    /// <summary>
    /// Fits the texture's aspect with the longer side 2: a 1000 by 500 texture gives asp 0.5 and
    /// size 2 by 1, a 500 by 1000 one gives asp 2 and size 1 by 2.
    /// </summary>
    public void SetupBeginSize()
    {
        if (textureLot == null || textureLot.sourceTexture == null)
        {
            return;
        }
        float asp = (float)textureLot.sourceTexture.height / textureLot.sourceTexture.width;
        if (asp <= 1f)
        {
            Width = 2f;
            Height = 2f * asp;
        }
        else
        {
            Height = 2f;
            Width = 2f / asp;
        }
        UpdateParams();
    }

    #endregion

    void CloneThisMan()
    {
        CloneThisManWShift(Vector3.zero);
    }

    void CloneThisManWShift(Vector3 _shift)
    {
        StartCoroutine(CloneThis(_shift));
    }

    /// <summary>
    /// The snapshot's id is zeroed so UpdateFromFS keeps the new figure's own id; the copy then
    /// follows the mouse as a fresh drag.
    /// </summary>
    IEnumerator CloneThis(Vector3 _shift)
    {
        Figure2D f = myFloor.myFlat.currentFloor.AddFigure2D();
        if (f != null)
        {
            FSFigure2D fs = SerializeToFS();
            fs.id = 0;
            f.UpdateFromFS(fs, null);
            yield return null;
            yield return f.DragIE(Vector3.zero, false);
        }
    }

    /// <summary>
    /// Waits for UpdateFromFS to signal completion before handing the clone to the callback and
    /// undo action; the snapshot's position is replaced with pos.
    /// </summary>
    public override IEnumerator OnlyCloneThis(Vector3 pos, Vector3 eul, Action<POPObject> callback, Action<List<ICommand>> urAction = null)
    {
        Figure2D pobj = myFloor.myFlat.currentFloor.AddFigure2D();
        if (pobj != null)
        {
            bool end = false;
            FSFigure2D fcs = SerializeToFS();
            fcs.id = 0;
            fcs.position = pos;
            pobj.UpdateFromFS(fcs, () => { end = true; });
            while (!end)
            {
                yield return null;
            }
        }
        if (callback != null)
        {
            callback(pobj);
        }
        if (urAction != null)
        {
            urAction(new List<ICommand>() { new URAddPOPObj(pobj, true) });
        }
    }

    /// <summary>
    /// Copies style and size only; shape type, position and options are kept.
    /// </summary>
    public void CopyFrom(Figure2D _l)
    {
        if (_l == null)
        {
            return;
        }
        FillColor = _l.FillColor;
        LineColor = _l.LineColor;
        LineThinckness = _l.LineThinckness;
        Width = _l.Width;
        Height = _l.Height;
        LineType = _l.LineType;

        UpdateParams();
    }

    /// <summary>
    /// Records unselect (when selected) and removal as one undo step, then destroys.
    /// </summary>
    public void DestroyThisMan()
    {
        List<ICommand> urs = new List<ICommand>();
        if (MultiselectManager.Selected == this)
        {
            urs.Add(new URUnSelectObject(this));
        }
        urs.Add(new URRemovePOPObj(this));
        UndoRedo.InsertIntoUndoRedo(new URList(urs));
        DestroyThis();
    }
    /// <summary>
    /// Besides the base teardown, clears the selection if it pointed here and removes the figure
    /// from its floor's list.
    /// </summary>
    public override void DestroyThis()
    {
        base.DestroyThis();
        if (MultiselectManager.Selected == this)
        {
            MultiselectManager.Unselect();
        }
        myFloor.RemoveFigure2D(this);
    }

    #region HighLight
    /// <summary>
    /// Multiselection takes priority over the figure's own fill colour.
    /// </summary>
    public override void ChooseColor()
    {
        if (msSelected)
        {
            ChooseColor(UGlobalParameters.handler.multiSelectColor);
            return;
        }
        ChooseColor(FillColor);
    }

    /// <summary>
    /// The null check allows calls before the polygon is assigned.
    /// </summary>
    public override void ChooseColor(Color col)
    {
        base.ChooseColor(col);
        if (polygon != null)
        {
            polygon.fillColor = col;
            polygon.Recalc();
        }
    }
    #endregion

    #region Selecting
    public override void Select()
    {
        base.Select();
        if (myFloor.myFlat.ViewOnly)
        {
            return;
        }
    }

    /// <summary>
    /// Multiselect is allowed only in select-and-move mode and on editable flats.
    /// </summary>
    public override void SelectMS()
    {
        if (MouseModeManager.currentMode != MouseMode.SelectAndMove) return;
        if (myFloor.myFlat.ViewOnly) return;
        base.SelectMS();
    }

    public override void UnselectMS()
    {
        base.UnselectMS();
    }

    public override void Unselect()
    {
        base.Unselect();
        UGlobalParameters.handler.shapeFrameDrawer.HideFrame(this);
        // A static snapshot shared by all figures, updated each time any figure is unselected.
        LastSelected = SerializeToFS();
    }

    #endregion

    public override string Serialize()
    {
        return JSON.JsonEncodeH(SerializeToFS().CreateHFigure2D());
    }

    public static FSFigure2D LastSelected { get; private set; }

    /// <summary>
    /// Angle is the world y rotation while position is local, matching how UpdateFromFS applies
    /// them.
    /// </summary>
    public FSFigure2D SerializeToFS()
    {
        FSFigure2D f = new FSFigure2D
        {
            id = id,
            lineColor = LineColor,
            fillColor = FillColor,
            type = (int)ShapeType,
            lineType = (int)LineType,
            sortIndex = sortIndex,
            lineWidth = LineThinckness,
            width = Width,
            height = Height,
            angle = transform.eulerAngles.y,
            position = transform.localPosition,
            options = GetOptions()
        };
        return f;
    }

    public override void Deserialize(string data, Action OnDone, List<string> ids = null)
    {
        FSFigure2D d = new FSFigure2D(JSON.JsonDecodeH(data));
        UpdateFromFS(d, OnDone);
    }

    /// <summary>
    /// The id is overwritten only when positive, so clone snapshots with id 0 keep the receiver's
    /// id. Options must be set before SetupTextureLot, which reads the lot id from them.
    /// UpdateParams runs in the SetupTextureLot callback, while _onDone is invoked here
    /// independently of when that callback runs.
    /// </summary>
    public void UpdateFromFS(FSFigure2D _d, Action _onDone)
    {
        if (_d.id > 0)
        {
            id = _d.id;
        }
        LineColor = _d.lineColor;
        FillColor = _d.fillColor;
        ShapeType = (Shape.ShapeType)_d.type;
        LineType = (UILineType)_d.lineType;
        sortIndex = _d.sortIndex;
        LineThinckness = _d.lineWidth;
        Width = _d.width;
        Height = _d.height;
        sortIndex = _d.sortIndex;
        // The collider offset and the floor's sorting of drawings both depend on sortIndex, so
        // they follow its assignment.
        UpdateColliderPosBySorting();
        myFloor.ApplyDrawingObjectsSortingIndex();
        transform.eulerAngles = new Vector3(transform.eulerAngles.x, _d.angle, transform.eulerAngles.z);
        transform.localPosition = _d.position;

        SetupOptions(_d.options);
        SetupTextureLot(() =>
        {
            UpdateParams();
        });
        if (_onDone != null)
        {
            _onDone();
        }
        CallOnObjectChange();
    }

    void SetupSize(Vector3 size)
    {
        Width = size.x;
        Height = size.z;
        UpdateParams();
    }

    /// <summary>
    /// Gathers points of every figure on the floor except _l: all outline points plus each figure's
    /// LocalPosition. A null floor or figure list gives an empty list.
    /// </summary>
    public static List<Vector3> GetOtherFiguresPoints(Figure2D _l = null, Floor floor = null)
    {
        List<Vector3> points = new List<Vector3>();
        if (floor != null && floor.figures != null)
        {
            for (int i = 0; i < floor.figures.Count; i++)
            {
                if (floor.figures[i] != _l)
                {
                    if (floor.figures[i].ShapeType == Shape.ShapeType.Rectangle)
                    {
                        Vector3[] pts = floor.figures[i].GlobalPoints;
                        for (int j = 0; j < pts.Length; j++)
                        {
                            points.Add(pts[j]);
                        }
                    }
                    else
                    {
                        points.AddRange(floor.figures[i].GlobalPoints);
                    }
                    points.Add(floor.figures[i].LocalPosition);
                }
            }
        }
        return points;
    }

    public void UpdateColliderPosBySorting()
    {
        // Offsets the collider centre according to sortIndex so overlapping drawings are hit in
        // sorting order.
        boxCol.center = DrawingObject.GetSortedPosStatic(boxCol.center, sortIndex, DrawingObject.GetRootDrawingObject(gameObject, myFloor), myFloor, boxCol.transform);
    }

    public override void RotateByPlan(Vector3 pos, Vector3 eul, Vector3 direction, float an)
    {
        // After the base call the figure is turned about world up around its centre by an degrees.
        base.RotateByPlan(pos, eul, Vector3.forward, an);
        RotateThisAround(Center, Vector3.up, an);
        UpdateParams();
    }

    public override void FlipByPlan(Vector3 pointCenter, Vector3 normal, bool skipInGroup = true)
    {
        if (inGroup && skipInGroup)
        {
            return;
        }
        // Mirroring a direction across a plane rotates it by twice its angle to the plane: with
        // local up at 60 degrees to the normal it turns 2 × 30 = 60 degrees, at 90 degrees not at
        // all; the cross product's y picks the turn direction.
        float an = Vector3.Angle(transform.up, normal);
        an = 2f * (90f - an) * Mathf.Sign(Vector3.Cross(normal, transform.up).y);
        RotateThisAround(Center, Vector3.up, an);

        // Reflects the position: an object 2 units from the plane along the normal moves 4, ending
        // 2 units on the other side.
        transform.position += 2f * Vector3.Project(pointCenter - transform.position, normal);
        UpdateParams();
    }

    public override bool GetFrame(out Vector3 forward, out Vector3 right, out Vector3 frameSize, out Transform trans)
    {
        if (!base.GetFrame(out forward, out right, out frameSize, out trans))
        {
            return false;
        }
        // The frame uses half the size and the figure's flat axes, and is reported unavailable
        // while dragging.
        frameSize = Size * 0.5f;
        forward = transform.up;
        right = transform.right;
        if (dragged)
        {
            return false;
        }
        return true;
    }

    public override void UpdateFrameDirection(out Vector3 forward, out Vector3 right)
    {
        // Falls back to world axes when the transform is gone, e.g. after destruction.
        if (transform == null)
        {
            forward = Vector3.forward;
            right = Vector3.right;
            return;
        }
        forward = transform.up;
        right = transform.right;
    }
}
