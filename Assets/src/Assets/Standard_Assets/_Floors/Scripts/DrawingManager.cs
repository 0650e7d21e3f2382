/*
 * Lets the user place 2D drawing objects (dimension lines, notes, labels, figures, textured
 * figures, tables, polygonal lines) on the current project's floor through mouse-driven
 * coroutines. The instance registered in Awake runs the coroutines, and the static Start* entry
 * points reject 3D mode, a missing instance or a tariff without 2D drawings before handing off.
 * Each coroutine first yields BreakDrawing, which clears the static Drawing flag for a frame, so a
 * coroutine already polling DoBreak sees it cleared and quits. The coroutine then raises Drawing
 * and reports its type through CurrentDrawingTypeChange. Snap targets come from other dimension
 * lines, notes or chains, and the static height helpers place sorted colliders just above the
 * floor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;

public class DrawingManager : MonoBehaviour
{
    /// <summary>
    /// Screen-space marker shown while the first point is being picked; LateUpdate moves it to the
    /// screen projection of p1 while it is active.
    /// </summary>
    public RectTransform cursor;

    private Flat currentFlat;
    /// <summary>
    /// Set by Awake to the last instance that woke; the static Start* methods use it to start
    /// coroutines, and do nothing while it is null.
    /// </summary>
    private static DrawingManager handler;
    /// <summary>
    /// First point picked by a coroutine; it is written every frame while picking so that
    /// LateUpdate can track it with the cursor.
    /// </summary>
    private Vector3 p1;

    /// <summary>
    /// In this class it is raised only when a label placement finishes normally.
    /// </summary>
    public static UnityAction DrawingFinish { get; set; }
    /// <summary>
    /// Offset to just above the floor surface, e.g. a floor Height of 3 gives (0, 3.01, 0).
    /// </summary>
    public static Vector3 BaseHeight(Floor floor) => Vector3.up * (floor.Height + 0.01f);

    /// <summary>
    /// Height of the collider stack with one spare step: 4 sorted objects give (4 + 1) * 0.005 =
    /// 0.025. A null floor gives 0.
    /// </summary>
    public static float TotalDrawingObjectsCollideHeight(Floor floor) 
    {
        if (floor == null) return 0;
        return ((float)floor.SortedDrawingObjectsCount + 1) * SortingColliderStep;
    }
    public static float SortingColliderStep => 0.005f;
    /// <summary>
    /// Each sort index lifts the collider by one step above BaseHeight's level, e.g. index 3 on a
    /// floor of height 2 gives 3 * 0.005 + 2 + 0.01 = 2.025. Index 0 sits exactly at BaseHeight.
    /// </summary>
    public static float GetColliderSortedYPosition(int sortIndex, Floor floor) => ((float)sortIndex) * SortingColliderStep + floor.Height + 0.01f;

    private void Awake()
    {
        handler = this;
    }
    private void OnEnable()
    {
        // The subscription keeps currentFlat tracking the active project while the component is
        // enabled; OnDisable removes the same handler.
        ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange, true);
    }
    private void OnDisable()
    {
        ProjectsManager.UnSubscribeOnCurrentProjectChange(OnCurrentProjectChange);
    }
    void OnCurrentProjectChange(Project project)
    {
        currentFlat = project?.Flat;
    }

    private void LateUpdate()
    {
        // Coroutines resumed by yield return null run before LateUpdate, so the cursor shows the
        // p1 written in the same frame.
        if (cursor.gameObject.activeSelf)
        {
            cursor.position = CCamera.main.WorldToScreenPoint(p1);
        }
    }
    private void DrawCursor(bool draw)
    {
        cursor.gameObject.SetActive(draw);
    }


    /// <summary>
    /// Like the other Start* methods, this shows a hint in 3D mode, stays silent without an
    /// instance, shows a tariff hint when 2D drawings are not allowed, and otherwise starts the
    /// instance coroutine.
    /// </summary>
    public static void StartAddDimensionLine()
    {
        if (URGui.in3D)
        {
            UITHintManager.ShowHintFromTranslation("action_only_for_2d");
            return;
        }

        if (handler == null || URGui.in3D) return;
        if (!StoreManager.Tariff.AllowDrawings2D)
        {
            UITHintManager.ShowHintFromTranslation("Not allowed on user tariff");
            return;

        }
        handler.AddDimensionLine();
    }
    public static void StartAddPolygonalLine()
    {
        if (URGui.in3D)
        {
            UITHintManager.ShowHintFromTranslation("action_only_for_2d");
            return;
        }

        if (handler == null || URGui.in3D) return;
        if (!StoreManager.Tariff.AllowDrawings2D)
        {
            UITHintManager.ShowHintFromTranslation("Not allowed on user tariff");
            return;
        }
        handler.AddPolygonalLine();
    }
    public static void StartAddNoteObject()
    {
        if (URGui.in3D)
        {
            UITHintManager.ShowHintFromTranslation("action_only_for_2d");
            return;
        }

        if (handler == null || URGui.in3D) return;
        if (!StoreManager.Tariff.AllowDrawings2D)
        {
            UITHintManager.ShowHintFromTranslation("Not allowed on user tariff");
            return;
        }
        handler.AddNoteObject();
    }
    public static void StartAddLabel()
    {
        if (URGui.in3D)
        {
            UITHintManager.ShowHintFromTranslation("action_only_for_2d");
            return;
        }

        if (handler == null) return;
        if (!StoreManager.Tariff.AllowDrawings2D)
        {
            UITHintManager.ShowHintFromTranslation("Not allowed on user tariff");
            return;
        }

        handler.CreateLabel();
    }
    public static void StartAddFigure2D()
    {
        if (URGui.in3D)
        {
            UITHintManager.ShowHintFromTranslation("action_only_for_2d");
            return;
        }

        if (handler == null || URGui.in3D) return;
        if (!StoreManager.Tariff.AllowDrawings2D)
        {
            UITHintManager.ShowHintFromTranslation("Not allowed on user tariff");
            return;
        }
        handler.CreateFigure2D();
    }
    public static void StartAddTable()
    {
        if (URGui.in3D)
        {
            UITHintManager.ShowHintFromTranslation("action_only_for_2d");
            return;
        }

        if (handler == null || URGui.in3D) return;
        // Tables need both the 2D drawing flag and the table flag on the tariff.
        if (!StoreManager.Tariff.AllowDrawings2D || !StoreManager.Tariff.AllowAddTables)
        {
            UITHintManager.ShowHintFromTranslation("Not allowed on user tariff");
            return;
        }
        handler.AddTab();
    }


    public static void StartAddUserTexture()
    {
        if (URGui.in3D)
        {
            UITHintManager.ShowHintFromTranslation("action_only_for_2d");
            return;
        }

        if (handler == null || URGui.in3D) return;
        // User textures need both the 2D drawing flag and the figure texture flag.
        if (!StoreManager.Tariff.AllowDrawings2D || !StoreManager.Tariff.AllowFigureTexture)
        {
            UITHintManager.ShowHintFromTranslation("Not allowed on user tariff");
            return;
        }
        handler.CreateUserTexture();

    }
    /// <summary>
    /// Clearing this flag is how a running placement is cancelled, because DoBreak treats false as
    /// a break. Only the clear broadcasts DrawingTypes.None; each coroutine announces its own type
    /// after it sets the flag to true.
    /// </summary>
    public static bool Drawing
    {
        get => drawing_local; set
        {
            drawing_local = value;
            if (!value)
            {
               CurrentDrawingTypeChange?.Invoke(DrawingTypes.None);
            }
        }
    }
    static bool drawing_local;
    /// <summary>
    /// The int payload carries DrawingTypes values, including None when Drawing is cleared.
    /// </summary>
    public static Action<int> CurrentDrawingTypeChange;


    
    public void AddDimensionLine() => StartCoroutine(CreateDimensionLine(currentFlat.currentFloor));
    /// <summary>
    /// Builds a dimension line without any interaction and returns it. UpdateParams is deferred by
    /// one frame through WaitForFrame, and no undo entry is recorded here.
    /// </summary>
    public static DimensionLine AddDimensionLineByPoints(Vector3 point1, Vector3 point2, float indent, Floor floor)
    {
        DimensionLine newLine = floor.AddDimensionLine();
        newLine.p1.pos = point1;
        newLine.p2.pos = point2;
        newLine.indent = indent;
        newLine.UpdateText();
        CommonHelper.WaitForFrame(newLine.UpdateParams);
        return newLine;
    }
    /// <summary>
    /// Three clicks make one line: start point, end point, then indent. The outer loop then starts
    /// again for the next line, so the mode stays active until DoBreak ends it, and every exit path
    /// clears Drawing.
    /// </summary>
    IEnumerator CreateDimensionLine(Floor floor)
    {
        MouseModeManager.SetupMode(MouseMode.SelectAndMove);
        MultiselectManager.UnselectAll(true, true);
        yield return BreakDrawing();
        Drawing = true;
        CurrentDrawingTypeChange?.Invoke(DrawingTypes.DimensionLine);
        UITHintManager.ShowHintFromTranslation("choose first point");

        while (true)
        {
            DrawCursor(true);
            yield return null;
            // Snap candidates are gathered after one frame; they are the offset endpoints of every
            // dimension line and the endpoints of every note.
            SnapsManager.CreateSnaps(floor, GetOtherIndentPoints(null, false, null, floor).ToArray(), null, 1, true, true);

            while (true)
            {
                p1 = SnapsManager.GetSnapPoint();
                // A left-button release counts only when it is not over interface and the snapped
                // point lies inside the SpaceLimiter bounds.
                if ((InputVCR.handler.GetMouseButtonUp(0) && !FUtilities.IsPointOnInterface() && !SpaceLimiter.OutOfLimit(p1, true)))
                {
                    break;
                }
                if (DoBreak())
                {
                    SnapsManager.ClearSnaps();
                    Drawing = false;
                    DrawCursor(false);
                    yield break;
                }
                yield return null;
            }

            DrawCursor(false);

            DimensionLine line = floor.AddDimensionLine();

            // Both endpoints start at the first point, so the line has zero length until the
            // second point moves.
            line.p1.pos = line.p2.pos = p1;
            line.UpdatePosition();
            // Registers the first point as an extra snap target for choosing the second.
            SnapsManager.AddGlobalPoint(line.p1.pos);

            yield return null;
            while (true)
            {
                Vector3 snapPoint = SnapsManager.GetSnapPoint();
                // Keeps the second point at the first point's height so the line stays level.
                snapPoint.y = line.p1.pos.y;
                line.p2.pos = snapPoint;
                if ((InputVCR.handler.GetMouseButtonUp(0) && !FUtilities.IsPointOnInterface() && !SpaceLimiter.OutOfLimit(line.p2.pos, true)))
                {

                    break;
                }
                line.UpdatePosition();
                if (DoBreak())
                {
                    line.DestroyThis();
                    SnapsManager.ClearSnaps();
                    Drawing = false;
                    yield break;
                }
                yield return null;
            }

            yield return null;
            // World position of the line root's local origin. Both endpoints are flattened to its
            // height, so the direction and indent math below works in a horizontal plane.
            Vector3 localZeroPosToWorldPos = line.Root2DObject.transform.TransformPoint(Vector3.zero);
            line.p1.pos = new Vector3(line.p1.pos.x, localZeroPosToWorldPos.y, line.p1.pos.z);
            line.p2.pos = new Vector3(line.p2.pos.x, localZeroPosToWorldPos.y, line.p2.pos.z);
            var direction = (line.p2.pos - line.p1.pos);
            Vector3 dir = direction.normalized;

            SnapsManager.ClearSnaps();
            SnapsManager.CreateSnaps(GetOtherIndentPoints(null, false, null, floor), null);
            Vector3 PointOnAxisNorm, pProject;

            while (true)
            {
                // Snaps the mouse plane position using the line direction and the current indent
                // side; the last argument is true only when WallsPlansManager is disabled.
                PointOnAxisNorm = SnapsManager.GetSnapPointByDirection(FUtilities.MouseRayToPlanePos, dir, line.forward * Mathf.Sign(line.indent), WallsPlansManager.Enabled?false:true);

                PointOnAxisNorm = new Vector3(PointOnAxisNorm.x, localZeroPosToWorldPos.y, PointOnAxisNorm.z);

                // Indent is the signed length of the mouse offset projected onto line.forward.
                // Example: with pProject (0,0,0.5) and p2 - p1 = (2,0,0), the cross product's y is
                // 1, so indent is +0.5.
                pProject = Vector3.Project(PointOnAxisNorm - line.p1.pos, line.forward);
                line.indent = pProject.magnitude * Mathf.Sign(Vector3.Cross(pProject, line.p2.pos - line.p1.pos).y);

                line.UpdatePosition();
                if (InputVCR.handler.GetMouseButtonUp(0) && !SpaceLimiter.OutOfLimit(PointOnAxisNorm, true))
                {
                    break;
                }
                if (DoBreak())
                {
                    line.DestroyThis();
                    SnapsManager.ClearSnaps();
                    Drawing = false;
                    yield break;
                }
                yield return null;
            }
            SnapsManager.ClearSnaps();
            // Records the finished line for undo; the outer loop then asks for the next line's
            // first point.
            UndoRedo.InsertIntoUndoRedo(new URAddPOPObj(line, true));
        }
    }

    public void AddNoteObject() => StartCoroutine(CreateNoteObject(currentFlat.currentFloor));
    /// <summary>
    /// Two snapped clicks set the note's two points. The coroutine then selects the note, calls
    /// Select on the note UI module's i_main, and ends the drawing mode after this single note.
    /// </summary>
    IEnumerator CreateNoteObject(Floor floor)
    {
        MouseModeManager.SetupMode(MouseMode.SelectAndMove);
        MultiselectManager.UnselectAll(true, true);
        yield return BreakDrawing();
        Drawing = true;
        CurrentDrawingTypeChange?.Invoke(DrawingTypes.NoteObject);
        UITHintManager.ShowHintFromTranslation("choose first point");

        DrawCursor(true);
        yield return null;
        SnapsManager.CreateSnaps(floor, GetOtherIndentPoints(null, false, null, floor).ToArray(), null, 1, true, true);
        while (true)
        {
            p1 = SnapsManager.GetSnapPoint();
            if ((InputVCR.handler.GetMouseButtonUp(0) && !FUtilities.IsPointOnInterface() && !SpaceLimiter.OutOfLimit(p1, true)))
            {
                break;
            }
            if (DoBreak())
            {
                SnapsManager.ClearSnaps();
                Drawing = false;
                DrawCursor(false);
                yield break;
            }
            yield return null;
        }

        DrawCursor(false);

        NoteObject note = floor.AddNoteObject();

        // Both points start at the click so the note has zero size until the second point follows
        // the mouse.
        note.p1.pos = note.p2.pos = p1;
        note.UpdatePosition();
        SnapsManager.AddGlobalPoint(note.p1.pos);

        yield return null;
        while (true)
        {
            note.p2.pos = SnapsManager.GetSnapPoint();
            if ((InputVCR.handler.GetMouseButtonUp(0) && !FUtilities.IsPointOnInterface() && !SpaceLimiter.OutOfLimit(note.p2.pos, true)))
            {
                break;
            }
            note.UpdatePosition();
            if (DoBreak())
            {
                note.DestroyThis();
                SnapsManager.ClearSnaps();
                Drawing = false;
                yield break;
            }
            yield return null;
        }

        yield return null;
        SnapsManager.ClearSnaps();

        MultiselectManager.Selected = note;
        PlanObjectGUI.handler.noteObjectUIModule.i_main.Select();
        // Adding and selecting go into one URList, so a single undo reverts both.
        UndoRedo.InsertIntoUndoRedo(new URList(new URAddPOPObj(note, true), new URSelectObject(note)));

        Drawing = false;
    }

    public void CreateLabel()
    {
        if (URGui.in3D) return;
        StartCoroutine(AddLabelIE(currentFlat.currentFloor));
    }

    /// <summary>
    /// Creates the label at once and lets lc.DragLabelIE move it with the mouse; placement is
    /// finished when lc.dragged turns false, and cancelled by DoBreak, which destroys the label.
    /// </summary>
    IEnumerator AddLabelIE(Floor floor)
    {
        MouseModeManager.SetupMode(MouseMode.SelectAndMove);
        MultiselectManager.UnselectAll(true, true);
        yield return BreakDrawing();

        LabelControl lc = floor.AddLabel((Lot)null);

        if (lc != null)
        {
            StartCoroutine(lc.DragLabelIE(Vector3.zero));
            yield return null;
            // Runs one frame after the drag coroutine has started.
            lc.CountWidth(true);
        }
        Drawing = true;
        
        CurrentDrawingTypeChange?.Invoke(DrawingTypes.Label);
        while (true)
        {
            if (DoBreak())
            {
                lc.DestroyThis();
                Drawing = false;
                yield break;
            }

            if (!lc.dragged)
            {
                break;
            }
            yield return null;
        }
        MultiselectManager.Selected = lc;
        // Undo records the add together with the selection; DrawingFinish fires only on this
        // normal completion path.
        UndoRedo.InsertIntoUndoRedo(new URList(new URAddPOPObj(lc, true), new URSelectObject(lc)));
        Drawing = false;
        DrawingFinish?.Invoke();
    }
    
    public void CreateFigure2D()
    {
        if (URGui.in3D) return;
        StartCoroutine(AddFigure2DIE(currentFlat.currentFloor));

    }

    /// <summary>
    /// Places a new figure by dragging. When a lot is given, its texture is applied and the figure
    /// is marked as a texture, which selects the Figure2DTexture drawing type. A null figure from
    /// the floor ends the coroutine at once.
    /// </summary>
    IEnumerator AddFigure2DIE(Floor floor, Lot _l = null)
    {
        MouseModeManager.SetupMode(MouseMode.SelectAndMove);
        MultiselectManager.UnselectAll(true, true);
        yield return BreakDrawing();


        Figure2D fig = floor.AddFigure2D();
        if (fig == null) yield break;

        bool lotSetuped = false;
        // Busy stays true from the texture request until its callback reports completion in the
        // wait loop below.
        UGlobalParameters.Busy = true;
        fig.AddTextureFromLot(_l, () =>
        {
            if (_l != null)
            {
                fig.isTexture = true;
            }
            lotSetuped = true;
            fig.SetupBeginSize();
        });

        // Waits frame by frame for the AddTextureFromLot callback; DoBreak is not checked while
        // waiting.
        while (!lotSetuped)
        {
            yield return null;
        }
        UGlobalParameters.Busy = false;
        // Drag starts only after SetupBeginSize has run in the callback.
        StartCoroutine(fig.DragIE(Vector3.zero, false));
        Drawing = true;

        if (fig.isTexture)
        {
            CurrentDrawingTypeChange?.Invoke(DrawingTypes.Figure2DTexture);
        } else
        {
            CurrentDrawingTypeChange?.Invoke(DrawingTypes.Figure2D);
        }

        while (true)
        {
            if (DoBreak())
            {
                fig.DestroyThis();
                Drawing = false;
                yield break;
            }
            // The figure is placed once its drag coroutine clears dragged; selection and undo
            // follow.
            if (!fig.dragged)
            {
                break;
            }
            yield return null;
        }
        MultiselectManager.Selected = fig;
        UndoRedo.InsertIntoUndoRedo(new URList(new URAddPOPObj(fig, true), new URSelectObject(fig)));
        Drawing = false;

    }

    /// <summary>
    /// Opens the image upload helper; a chosen texture reaches OnChooseTexture.
    /// </summary>
    public void CreateUserTexture()
    {
        UGlobalParameters.handler.imageUploadHelper.ShowHelper(OnChooseTexture, InputVCR.handler.mousePosition, "jpg, jpeg, 4K", false, StartAddUserTexture, true);
    }

    void OnChooseTexture(Texture2D _t)
    {
        // A null texture is ignored, so nothing is created.
        if(_t != null)
        {
            // The lot created for the texture is passed to StartAddUserTexture(Lot), which places
            // a textured figure.
            CommonHelper.RunCoroutine(UserLotManager.CreateLotForUserTexture(_t, _t.name, StartAddUserTexture));
        }
    }

    /// <summary>
    /// Runs the figure placement with the lot, so the figure is built with that lot's texture.
    /// </summary>
    void StartAddUserTexture(Lot _l)
    {
        CommonHelper.RunCoroutine(AddFigure2DIE(currentFlat.currentFloor, _l));

    }

    public void AddPolygonalLine() => StartCoroutine(CreatePolygonalLine(currentFlat.currentFloor));
    public void AddTab() => StartCoroutine(CreateTableUI(currentFlat.currentFloor));


    /// <summary>
    /// One click on the raw mouse plane position, with no snapping, places a table. Settings are
    /// copied from TableUIModule.LastSelectedFSTable when there is one. The table is then selected
    /// and recorded for undo.
    /// </summary>
    IEnumerator CreateTableUI(Floor floor)
    {
        MouseModeManager.SetupMode(MouseMode.SelectAndMove);
        MultiselectManager.UnselectAll(true, true);


        yield return BreakDrawing();
        Drawing = true;
        CurrentDrawingTypeChange?.Invoke(DrawingTypes.TableUI);
        UITHintManager.ShowHintFromTranslation("choose first point");

        DrawCursor(true);
        yield return null;

        while (true)
        {
            p1 = FUtilities.MouseRayToPlanePos;
            if ((InputVCR.handler.GetMouseButtonUp(0) && !FUtilities.IsPointOnInterface() && !SpaceLimiter.OutOfLimit(p1, true)))
            {
                break;
            }
            if (DoBreak())
            {
                Drawing = false;
                DrawCursor(false);
                yield break;
            }
            yield return null;
        }

        DrawCursor(false);

        yield return null;
        DrawedTable table = floor.AddDrawedTable(0, 3, 4);
        if(TableUIModule.LastSelectedFSTable != null)
        {
            table.UpdateFromFS(TableUIModule.LastSelectedFSTable);
        }
        // Lifts the clicked point to just above the floor, e.g. floor Height 3 adds 3.01 to p1.y.
        table.transform.position = BaseHeight(floor) + p1;
        table.UpdateColliderPosBySorting();

        MultiselectManager.Selected = table;
        UndoRedo.InsertIntoUndoRedo(new URList(new URAddPOPObj(table, true), new URSelectObject(table)));

        Drawing = false;

    }

    /// <summary>
    /// Two snapped clicks, using points from other chains as snap targets, make a two-point
    /// polygonal chain. It is then selected and recorded for undo.
    /// </summary>
    IEnumerator CreatePolygonalLine(Floor floor)
    {
        MouseModeManager.SetupMode(MouseMode.SelectAndMove);
        MultiselectManager.UnselectAll(true, true);


        yield return BreakDrawing();
        Drawing = true;
        CurrentDrawingTypeChange?.Invoke(DrawingTypes.PolygonalLine);
        UITHintManager.ShowHintFromTranslation("choose first point");

        DrawCursor(true);
        yield return null;
        SnapsManager.CreateSnaps(floor, PolygonalChain.GetOtherChainPoints(null, null, floor), null, 1, true, true);
        while (true)
        {
            p1 = SnapsManager.GetSnapPoint();
            if ((InputVCR.handler.GetMouseButtonUp(0) && !FUtilities.IsPointOnInterface() && !SpaceLimiter.OutOfLimit(p1, true)))
            {
                break;
            }
            if (DoBreak())
            {
                SnapsManager.ClearSnaps();
                Drawing = false;
                DrawCursor(false);
                yield break;
            }
            yield return null;
        }

        DrawCursor(false);


        PolygonalChain line = floor.AddPolygonalChain();

        // Both points start at the click; only the second follows the mouse, and UpdateParams
        // redraws the chain each frame.
        line.linePoints = new List<FSPolyLinePoint>()
        {
            new FSPolyLinePoint() {pos = p1},
            new FSPolyLinePoint() {pos = p1}
        };
        SnapsManager.AddGlobalPoint(line.linePoints[0].pos);
        yield return null;

        while (true)
        {
            line.linePoints[1].pos = SnapsManager.GetSnapPoint();
            line.UpdateParams();
            if ((InputVCR.handler.GetMouseButtonUp(0) && !FUtilities.IsPointOnInterface() && !SpaceLimiter.OutOfLimit(line.linePoints[1].pos, true)))
            {

                break;
            }
            if (DoBreak())
            {
                line.DestroyThis();
                SnapsManager.ClearSnaps();
                Drawing = false;
                yield break;
            }
            yield return null;
        }

        yield return null;
        // A chain whose two points are equal by EqualsAp is destroyed instead of recorded.
        if(line.linePoints[0].pos.EqualsAp(line.linePoints[1].pos))
        {
            line.DestroyThis();
            SnapsManager.ClearSnaps();
            Drawing = false;
            yield break;
        }

        SnapsManager.ClearSnaps();

        

        MultiselectManager.Selected = line;
        UndoRedo.InsertIntoUndoRedo(new URList(new URAddPOPObj(line, true), new URSelectObject(line)));

        Drawing = false;
    }

    /// <summary>
    /// Clears Drawing and waits one frame, so a placement coroutine polling DoBreak in that frame
    /// exits before a new one raises the flag.
    /// </summary>
    public static IEnumerator BreakDrawing()
    {
        Drawing = false;
        yield return null;
    }


    /// <summary>
    /// Ends a placement on a switch to 3D, a right-button release, Escape, or when Drawing was
    /// cleared elsewhere, for example by BreakDrawing.
    /// </summary>
    bool DoBreak()
    {
        if (URGui.in3D) return true;
        if (InputVCR.handler.GetMouseButtonUp(1)) return true;
        if (InputVCR.handler.GetKeyDown(KeyCode.Escape)) return true;
        if (!Drawing) return true;
        return false;
    }


    /// <summary>
    /// Snap candidates: dimension line points first, then note points; a null floor contributes
    /// nothing unless WallsPlansManager is enabled.
    /// </summary>
    public static List<Vector3> GetOtherIndentPoints(DimensionLine _l = null, bool addMiddle = false, NoteObject _n = null, Floor floor = null)
    {
        List<Vector3> points = new List<Vector3>();
        points.AddRange(GetOtherLinesIndentPoints(_l, addMiddle, floor));
        points.AddRange(GetOtherNotesPoints(_n, floor));
        return points;
    }
    static List<Vector3> GetOtherLinesIndentPoints(DimensionLine _l = null, bool addMiddle = false, Floor floor = null)
    {
        List<Vector3> points = new List<Vector3>();

        List<DimensionLine> _lines = null;
        // In walls-plan mode the global collections replace the floor's lists.
        if (WallsPlansManager.Enabled) _lines = WallsPlansManager.DimensionLines;
        else _lines = floor?.dimensionLines;

        if (_lines == null) return points;

        for (int i = 0; i < _lines.Count; i++)
        {
            DimensionLine line = _lines[i];
            if (line == null) continue;
            // The line passed as _l gives its raw endpoints, and every other line gives its
            // indent-shifted endpoints. Example: p1 (0,0,0), p2 (4,0,0), forward (0,0,1), indent
            // 0.5 give (0,0,0.5) and (4,0,0.5), plus (2,0,0.5) when addMiddle is set.
            if (line == _l)
            {
                points.Add(line.p1.pos);
                points.Add(line.p2.pos);
            }
            else
            {
                points.Add(line.p1.pos + line.forward * line.indent);
                points.Add(line.p2.pos + line.forward * line.indent);
                if (addMiddle)
                    points.Add((line.p2.pos + line.p1.pos) * 0.5f + line.forward * line.indent);
            }
        }
        return points;
    }

    static Vector3[] GetOtherNotesPoints(NoteObject _l = null, Floor floor = null)
    {
        List<Vector3> points = new List<Vector3>();
        List<NoteObject> _lines = null;
        if (WallsPlansManager.Enabled) _lines = WallsPlansManager.Notes;
        else _lines = floor?.noteObjects;

        if (_lines == null) return points.ToArray();

        for (int i = 0; i < _lines.Count; i++)
        {
            // The note passed as _l is left out entirely; every other note adds both of its
            // points.
            if (_lines[i] == _l) continue;
            points.Add(_lines[i].p1.pos);
            points.Add(_lines[i].p2.pos);
        }
        return points.ToArray();
    }

    /// <summary>
    /// Uses the walls-plan collections when that mode is enabled, otherwise the floor's own lists.
    /// </summary>
    public static List<KeyValuePair<int,Transform>> GetSortedDrawingObjects(Floor floor)
    {
        if(WallsPlansManager.Enabled)
            return GetSortedDrawingObjects(WallsPlansManager.DimensionLines, WallsPlansManager.Notes, WallsPlansManager.Figures, WallsPlansManager.PolygonalChains, WallsPlansManager.Labels, WallsPlansManager.Tables);
        return GetSortedDrawingObjects(floor.dimensionLines, floor.noteObjects, floor.figures, floor.polygonalChains, floor.labels, floor.tables);
    }

    /// <summary>
    /// Collects sortIndex/transform pairs from the six lists, skipping null lists, and sorts them
    /// by ascending sortIndex.
    /// </summary>
    public static List<KeyValuePair<int, Transform>> GetSortedDrawingObjects(List<DimensionLine> dimensionLines, List<NoteObject> noteObjects, List<Figure2D> figures, List<PolygonalChain> polygonalChains, List<LabelControl> labels, List<DrawedTable> tables)
    {
        List<KeyValuePair<int, Transform>> objects = new List<KeyValuePair<int, Transform>>();

        if (dimensionLines != null)
        {
            for (int i = 0; i < dimensionLines.Count; i++)
            {
                objects.Add(new KeyValuePair<int, Transform>(dimensionLines[i].sortIndex, dimensionLines[i].transform));
            }
        }
        if (noteObjects != null)
        {
            for (int i = 0; i < noteObjects.Count; i++)
            {
                objects.Add(new KeyValuePair<int, Transform>(noteObjects[i].sortIndex, noteObjects[i].transform));
            }
        }
        if (figures != null)
        {
            for (int i = 0; i < figures.Count; i++)
            {
                objects.Add(new KeyValuePair<int, Transform>(figures[i].sortIndex, figures[i].transform));
            }
        }
        if (polygonalChains != null)
        {
            for (int i = 0; i < polygonalChains.Count; i++)
            {
                objects.Add(new KeyValuePair<int, Transform>(polygonalChains[i].sortIndex, polygonalChains[i].transform));
            }
        }
        if (labels != null)
        {
            for (int i = 0; i < labels.Count; i++)
            {
                objects.Add(new KeyValuePair<int, Transform>(labels[i].sortIndex, labels[i].transform));
            }
        }

        if (tables != null)
        {
            for (int i = 0; i < tables.Count; i++)
            {
                objects.Add(new KeyValuePair<int, Transform>(tables[i].sortIndex, tables[i].transform));
            }
        }


        // List.Sort is not stable, so objects that share a sortIndex keep no guaranteed order.
        objects.Sort((a, b) => { return a.Key.CompareTo(b.Key); });

        return objects;
    }
}
