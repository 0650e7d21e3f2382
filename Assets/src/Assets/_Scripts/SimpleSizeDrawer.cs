/*
 * A user-placed dimension line between two endpoint transforms, p1 and p2. It is drawn with GL
 * lines that include end ticks and arrowheads, and a flat TextMeshPro label shows its length. A
 * BoxCollider sized to the length is used for picking. The object lives under a parent transform.
 * Moving the line moves that parent, while the endpoints define the length and direction.
 * Selection, drag, undo/redo entries and the side UI panel are wired through the POPObject
 * overrides and shared managers. For saving, the object is stored as an FSSSize whose points are
 * in the local space of the floor's root2DObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SimpleSizeDrawer : POPObject, ISelectable, IDragable
{
    public Transform p1, p2;
    public TextMeshPro tm;
    public float noteSize = 0.1f;
    public Color myColor;
    public Color currentColor;

    Vector3 norm;

    public bool mirrored;

    BoxCollider bc;
    float prevDist;

    public override bool isHoverable
    {
        get
        {
            return false;
        }
    }

    void Awake()
    {
        myColor = new Color(0.15f, 0.61f, 1);
        // Flattens the parent onto the y=0 plane.
        transform.parent.position = new Vector3(transform.parent.position.x, 0, transform.parent.position.z);
        bc = gameObject.GetComponent<BoxCollider>();
        bc.center = Vector3.forward * -0.1f;
        tm = SizeDrawerManager.CreateTextmesh(gameObject);
        LabelControl.SetFontSize(tm, URGui.textSizeInt);
        // Without a label, the component turns itself off, so Update never runs.
        if (tm == null)
        {
            this.enabled = false;
            return;
        }
        
        noteSize = 0.1f;
        // Initial text orientation, perpendicular to the p1→p2 direction. UpdateTMPos later
        // replaces it.
        tm.transform.rotation = Quaternion.LookRotation(Vector3.Cross(Vector3.forward, -(p2.position - p1.position).normalized));
        tm.gameObject.layer = LayerMask.NameToLayer("WallObjects");
        ChooseColor();
    }

    public void DestroyThisManWithOutRecalc()
    {
        DestroyThisMan();
    }
    /// <summary>
    /// When the object is selected, an unselect command is recorded before the removal command. The
    /// object is then unselected and destroyed.
    /// </summary>
    public void DestroyThisMan()
    {
        if (MultiselectManager.Selected == this)
            UndoRedo.InsertIntoUndoRedo(new URUnSelectObject(this));

        UndoRedo.InsertIntoUndoRedo(new URRemovePOPObj(this));
        if (MultiselectManager.Selected == this)
            MultiselectManager.Unselect();
        DestroyThis();
    }
    public override void DestroyThis()
    {
        base.DestroyThis();
        if (MultiselectManager.Selected == this)
            MultiselectManager.Unselect();
        // Destroying the parent removes the whole dimension object, not just this component.
        Destroy(transform.parent.gameObject);
    }
    /// <summary>
    /// Removes this size from the floor's list.
    /// </summary>
    private void OnDestroy()
    {
        if (myFloor != null)
        {
            myFloor.RemoveSSize(this);
        }
    }
    public override void StartDrag()
    {
        TryDragSelected();
    }
    /// <summary>
    /// The getter gives the unsigned angle (0–180) between world X and p1→p2, so which way the line
    /// runs is lost. The setter keeps the midpoint and length and puts the endpoints on opposite
    /// sides. Example: value 90, length 2, midpoint at the origin puts p1 at (0,0,−1) and p2 at
    /// (0,0,1).
    /// </summary>
    public float myRotation
    {
        get
        {
            return Vector3.Angle(Vector3.right, p2.transform.position - p1.transform.position);
        }
        set
        {
            Vector3 pos = myPos;
            float len = length;
            p1.transform.position = pos + Quaternion.AngleAxis(value, Vector3.up) * Vector3.right * len * 0.5f;
            p2.transform.position = pos + Quaternion.AngleAxis(180 + value, Vector3.up) * Vector3.right * len * 0.5f;
        }
    }
    public Vector3 myNormal
    {
        get {
            
            // Horizontal unit vector perpendicular to the line.
            return Vector3.Cross(p1.position - p2.position, Vector3.up).normalized;
        }
    }
    public Vector3 myPos
    {
        get
        {
            return Vector3.Lerp(p1.transform.position, p2.transform.position, 0.5f);
        }
        // Moves the parent so the endpoints' midpoint lands on value in x and z. Because dif.y is
        // zeroed, the parent's y becomes value.y.
        set
        {
            var dif = transform.parent.position - Vector3.Lerp(p1.transform.position, p2.transform.position, 0.5f);
            dif.y = 0;
            transform.parent.position =  value+dif;
        }
    }
    public float length
    {
        get
        {
            return Vector3.Distance(p1.transform.position, p2.transform.position);
        }
        // Keeps the midpoint and direction and moves both ends by half the new length. If the ends
        // coincide, the direction is zero and both collapse onto the center.
        set
        {
            Vector3 norma = (p1.transform.position - p2.transform.position).normalized;
            Vector3 cent = Vector3.Lerp(p1.transform.position, p2.transform.position, 0.5f);
            p1.transform.position = cent + norma * value * 0.5f;
            p2.transform.position = cent - norma * value * 0.5f;
            UpdateTMPos();
        }
    }
    public override bool IsOutOfLimit
    {
        get
        {
            return SpaceLimiter.OutOfLimit(transform.parent.localPosition);
        }
    }

    /// <summary>
    /// Dimensions can only be placed in 2D. In 3D the object is discarded after one frame with a
    /// hint. In 2D it is placed at the mouse point, and adding and selecting are recorded as a
    /// single undo step.
    /// </summary>
    public void OnEndDragLot()
    {
        if (URGui.in3D)
        {
            StartCoroutine(WaitForFrame());
            return;
        }
        transform.parent.position = new Vector3(FUtilities.MouseRayToPlanePos.x, transform.parent.position.y, FUtilities.MouseRayToPlanePos.z);
        UndoRedo.InsertIntoUndoRedo(new URList(new ICommand[] { new URAddPOPObj(this, true), new URSelectObject(this) }));
        MultiselectManager.Selected = this;
    }
    IEnumerator WaitForFrame()
    {
        yield return null;
        UITHintManager.ShowHintFromTranslation("212_only_in_2d");
        Destroy(this.transform.parent.gameObject);
    }
    /// <summary>
    /// Without a floor, nothing is drawn or updated.
    /// </summary>
    void Update()
    {
        if (myFloor == null)
            return;

        DrawNote();
        // The normal is flipped so it always points into the +z half-plane. When it lies exactly
        // on the x axis, Cross(forward, norm).y equals norm.x, and a positive x is flipped. For
        // example, (1,0,0) becomes (−1,0,0). This keeps the label on the same side whichever end
        // is p1.
        norm = Vector3.Cross(p2.position - p1.position, Vector3.up).normalized;
        if (Vector3.Angle(norm, Vector3.forward) > 90)
            norm = -norm;
        else if (Vector3.Angle(norm, Vector3.forward) == 90)
            if (Mathf.Sign(Vector3.Cross(Vector3.forward, norm).y) == 1)
                norm = -norm;
        // The label and collider are rebuilt only when the length has changed since the last
        // frame.
        if (length != prevDist)
        {
            prevDist = length;
            UpdateTMPos(length);
        }
    }
    void UpdateNumericText()
    {
        UpdateTMPos();
    }
    public void UpdateTMPos()
    {
        UpdateTMPos(length);
    }
    /// <summary>
    /// Sets the text, stretches the collider along the line (depth 0.35), and faces this transform
    /// along norm. It then offsets both this transform and the label from the midpoint by noteSize
    /// along norm, or against norm when mirrored.
    /// </summary>
    public void UpdateTMPos(float currDist)
    {
        tm.text = FUtilities.FloatToString(currDist, "", true, "#0.###");
        bc.size = new Vector3(length, bc.size.y, 0.35f);
        transform.forward = norm;
        if (mirrored)
        {
            transform.position = Vector3.Lerp(p1.transform.position, p2.transform.position, 0.5f) - norm * noteSize;
            tm.transform.position = Vector3.Lerp(p1.transform.position, p2.transform.position, 0.5f) - norm * noteSize;
        }
        else
        {
            transform.position = Vector3.Lerp(p1.transform.position, p2.transform.position, 0.5f) + norm * noteSize;
            tm.transform.position = Vector3.Lerp(p1.transform.position, p2.transform.position, 0.5f) + norm * noteSize;
        }
        tm.transform.rotation = Quaternion.LookRotation(-Vector3.up, norm);
    }

    /// <summary>
    /// Queues a GL callback with GLDrawer on every Update. Mode 1 draws line pairs: ticks across
    /// each end, the main line, and two strokes at each end forming arrowheads that point outward.
    /// The callback reads norm when it runs but keeps the right vector from when it was queued.
    /// </summary>
    void DrawNote()
    {
        var right = (p2.position-p1.position).normalized;
        GLDrawer.AddDrawer(() =>
        {
            // The callback may run after the endpoints are destroyed.
            if(p1==null)
                return;
            GL.Begin(1);
            GL.Color(currentColor);
            GL.Vertex(p1.position - norm * noteSize);
            GL.Vertex(p1.position + norm * noteSize);
            GL.Vertex(p1.position);
            GL.Vertex(p2.position);
            GL.Vertex(p2.position + norm * noteSize);
            GL.Vertex(p2.position - norm * noteSize);
            GL.Vertex(p1.position);
            GL.Vertex(p1.position + (norm * 0.5f + right) * noteSize);
            GL.Vertex(p1.position);
            GL.Vertex(p1.position - (norm * 0.5f - right) * noteSize);
            GL.Vertex(p2.position);
            GL.Vertex(p2.position + (norm * 0.5f - right) * noteSize);
            GL.Vertex(p2.position);
            GL.Vertex(p2.position - (norm * 0.5f + right) * noteSize);
            GL.End();
        });
    }

    /// <summary>
    /// Does nothing when the pointer is over the interface. With a selection, every selected object
    /// gets DragActivator with its offset from the mouse, so they keep their layout. Otherwise only
    /// this size drags, keeping its midpoint's offset.
    /// </summary>
    public void TryDragSelected()
    {
        if (FUtilities.IsPointOnInterface())
            return;
        Vector3 mousePos = FUtilities.MouseRayToPlanePos;
        if (MultiselectManager.HasSelected)
        {
            var allPieces = MultiselectManager.GetSelected;
            for (int i = 0; i < allPieces.Count; i++)
            {
                var curPart = allPieces[i];
                if (curPart == null)
                    continue;
                curPart.SendMessage("DragActivator", curPart.transform.position - mousePos, SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            StartCoroutine(DragActivator(myPos - mousePos));
        }
    }
    public void DragClonedSize()
    {
        StartCoroutine(DragClonedSizeIE());
    }
    /// <summary>
    /// Wraps the drag in InitURState and CheckAddUR so that the whole drag is handled as one undo
    /// step.
    /// </summary>
    IEnumerator DragActivator(Vector3 d)
    {
        Vector3 prevPos = this.transform.parent.position;
        InitURState();
        yield return StartCoroutine(DragFurniture(d));
        CheckAddUR();
    }
    /// <summary>
    /// While the left button is held, the midpoint follows the mouse plus shift. Frames where the
    /// mouse is outside the space limit are skipped, so the object stays at its last valid
    /// position.
    /// </summary>
    IEnumerator DragFurniture(Vector3 shift)
    {
        

        while(InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
            if (!SpaceLimiter.OutOfLimit(FUtilities.MouseRayToPlanePos))
            {
                myPos = new Vector3(FUtilities.MouseRayToPlanePos.x + shift.x, myPos.y, FUtilities.MouseRayToPlanePos.z + shift.z);
            }
        }
    }
    /// <summary>
    /// Makes a freshly cloned size follow the mouse with no offset until a click, then selects it.
    /// </summary>
    IEnumerator DragClonedSizeIE()
    {
        while (true)
        {
            if(InputVCR.handler.GetMouseButtonDown(0))
            {
                break;
            }
            yield return null;
            if (!SpaceLimiter.OutOfLimit(FUtilities.MouseRayToPlanePos))
            {
                myPos = new Vector3(FUtilities.MouseRayToPlanePos.x, myPos.y, FUtilities.MouseRayToPlanePos.z);
            }
        }
        MultiselectManager.Selected = this;
    }

    /// <summary>
    /// Refreshes the size panel's text only when the panel is showing this object.
    /// </summary>
    public void UpdateStrings()
    {
        if (UGlobalParameters.handler.simpleSizeUI.mySize == this)
            UGlobalParameters.handler.simpleSizeUI.UpdateStrings();
    }

    public override void Select()
    {
        base.Select();
        UGlobalParameters.handler.simpleSizeUI.SetupSize(this);
    }
    public override void Unselect()
    {
        base.Unselect();
        UGlobalParameters.handler.simpleSizeUI.CloseThis();
    }
    public override void ChooseColor()
    {
        base.ChooseColor();
        if (hovered)
            currentColor = UGlobalParameters.handler.hoverColor;
        else
            currentColor = myColor;
    }
    public override void Hover()
    {
        base.Hover();
        ChooseColor();
    }
    public override void UnHover()
    {
        base.UnHover();
        ChooseColor();
    }

    /// <summary>
    /// Points are stored in the floor's root2DObject space with y forced to 0. The id is not
    /// written here.
    /// </summary>
    public FSSSize SerializeToFS()
    {
        FSSSize fss = new FSSSize
        {
            p1 = myFloor.root2DObject.transform.InverseTransformPoint(p1.position),
            p2 = myFloor.root2DObject.transform.InverseTransformPoint(p2.position)
        };
        fss.p1.y = 0;
        fss.p2.y = 0;
        fss.myColor = myColor;
        fss.mirrored = mirrored;
        return fss;
    }

    public override string Serialize()
    {
        return SerializeToFS().GetHSSize().JsonEncodeH(true);
    }

    public override void Deserialize(string data,Action onDone,List<string> ids=null)
    {
        FSSSize fss = new FSSSize(data.JsonDecodeH());
        UpdateFromFS(fss,onDone);
    }

    public void UpdateFromFS(FSSSize fss, Action onDone = null)
    {
        // A stored id of zero or less leaves the current id unchanged.
        if (fss.id > 0)
        {
            this.id = fss.id;
        }
        var pnt11 = myFloor.root2DObject.transform.TransformPoint(fss.p1);
        var pnt22 = myFloor.root2DObject.transform.TransformPoint(fss.p2);
        // The parent is placed at the midpoint first. The endpoints are set afterwards, so they
        // end up exactly at the stored points wherever the parent move carried them.
        transform.parent.position = Vector3.Lerp(pnt11, pnt22, 0.5f);
        p1.position = pnt11;
        p2.position = pnt22;
        myColor = fss.myColor;
        mirrored = fss.mirrored;
        UpdateTMPos();
        onDone?.Invoke();
        CallOnObjectChange();
    }
}
