/*
 * Lets a user draw and edit a closed free-form outline on the 2D plan, and extrudes that outline
 * into a 3D solid. The outline is an ordered list of AdvPoint handles plus AdvNode edges that
 * refer to pairs of those points, and any edge can be bent through a curvePoint. While the contour
 * is selected, Update sends mouse input to coroutines that drag, snap, merge, split, delete or
 * curve these handles, and a small plane held in counter marks the object on the plan. Build3D
 * walks the points in list order, samples curved edges, and builds side quads plus bottom and top
 * caps into instanceGO. SerializeToFS and UpdateFromFS convert to and from FSAdvancedContour and
 * store node endpoints as indices into points, so both lists must stay consistent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ModelsEngine;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AdvContour : SurfacedObject, ISelectable
{
    /// <summary>
    /// Ordered loop of corner handles. Build3D, SplitNode and DeletePoint treat neighbours at
    /// circular indices as adjacent, and serialized nodes point into this list by index.
    /// </summary>
    public List<AdvPoint> points = new List<AdvPoint>();

    /// <summary>
    /// Edges of the outline, each holding references to two entries of points; edges are found
    /// again by endpoint through GetCommonNode or by collider, not by position in this list.
    /// </summary>
    public List<AdvNode> nodes = new List<AdvNode>();

    /// <summary>
    /// Footprint of the plan marker plane and of the box collider added in Start; Size reuses its x
    /// and z with the extrusion height.
    /// </summary>
    private Vector3 onPlanSize = new Vector3(0.3f, 0.3f, 0.3f);

    public List<FSSurface> colors;

    public float angle = 180;

    /// <summary>
    /// Base for Scale: 0.05 * PointScale * 10, so with a PointScale of 1 the curve-handle square
    /// drawn in TryCurveNode has a half-size of 0.5.
    /// </summary>
    private static float size = 0.05f;
    /// <summary>
    /// Plan-view plane created in Start. It is null until Start has run, which is why
    /// rendererEnabled, ChooseColor and LoadAndSetupTexture check it first.
    /// </summary>
    private GameObject counter;

    /// <summary>
    /// Extrusion height used by Build3D for the walls and the top cap; set by SetupHeight and
    /// UpdateFromFS and written by SerializeToFS.
    /// </summary>
    private float height = 1;

    private List<Vector3> botPoints = new List<Vector3>();

    private List<Vector3> topPoints = new List<Vector3>();

    /// <summary>
    /// Cleared when Build3D starts and set again only after SetupMatsTo has finished applying
    /// materials to the new instance.
    /// </summary>
    public bool loaded;

    /// <summary>
    /// When true, Update draws the node lines even if the contour is not selected.
    /// </summary>
    public bool alwaysDraw;

    public bool isRotationBody;

    public bool isTextureBody;

    public Texture2D tex;

    public string svgTex;

    /// <summary>
    /// Count of POPObjects selected at the last Select call; point handles are drawn and enabled
    /// only when it is one or less.
    /// </summary>
    private int selectedCount;

    /// <summary>
    /// Layer of the handle colliders, looked up from "2DDoom" once in Awake; 0 means not yet looked
    /// up, and every handle raycast masks with 1 &lt;&lt; ObjsLayer.
    /// </summary>
    public static int ObjsLayer { get; private set; } = 0;

    /// <summary>
    /// Shared by all contours. It is true while handles are active in the 2D view, and through
    /// CanUnselectNow it blocks Unselect until EnableCols(false) or AllowUnselect clears it.
    /// </summary>
    public static bool Editing { get; private set; } = false;

    public static float Scale => size * SimplePoint.PointScale * 10f;

    /// <summary>
    /// Keeps a second confirmation balloon from opening; it is set when a menu opens and cleared by
    /// either answer.
    /// </summary>
    private bool showMenu;

    public UFWallsPlan snapedWall;

    private Vector3 temp;

    private Vector3 raypos;

    private Vector3 center;

    private RaycastHit forwardHit;

    private RaycastHit rightHit;

    /// <summary>
    /// Colour of node lines; TryCurveNode sets a node back to it after the curve drag ends.
    /// </summary>
    public static Color drawColor = ColorHelper.RGBFromHex("4A90E2FF");

    public override bool Groupable => true;
    
    public override bool isSpecificable => false;

    /// <summary>
    /// Passes through to the plan marker's renderer and reports false while counter does not exist
    /// yet.
    /// </summary>
    public bool rendererEnabled
    {
        get
        {
            if (counter != null)
                return counter.GetComponent<Renderer>().enabled;
            return false;
        }
        set
        {
            if(counter != null)
                counter.GetComponent<Renderer>().enabled = value;
        }
    }

    /// <summary>
    /// Plan footprint on x and z, with the extrusion height on y.
    /// </summary>
    public override Vector3 Size => new Vector3(onPlanSize.x, height, onPlanSize.z);

    /// <summary>
    /// Syncs visibility with group hiding. The inner block runs only when counter's active state
    /// equals HiddenByGroup, that is when visibility is out of step, and then it toggles the
    /// collider, the marker and the 3D instance together, and builds the 3D instance if the 3D view
    /// has none yet.
    /// </summary>
    public override void ApplyVariables()
    {
        base.ApplyVariables();
        if (counter != null && counter.activeSelf == HiddenByGroup)
        {
            var select = GetComponent<Collider>();
            if (select != null)
                select.enabled = !HiddenByGroup;
            counter.SetActive(!HiddenByGroup);
            ActivateInstanceGO(!HiddenByGroup);
            if (URGui.in3D && instanceGO == null && !HiddenByGroup)
                Build3D();
        }
    }

    public void SetupHeight(Vector3 size)
    {
        // Only the y component is used; x and z of the argument are ignored.
        height = size.y;
    }

    /// <summary>
    /// Builds the default outline: four points at local (±0.5, 0, ±0.5), in turn front-right,
    /// front-left, back-left, back-right, so consecutive list entries go round a unit square. The
    /// four nodes join p1-p2, p1-p4, p3-p2 and p3-p4, which closes the loop.
    /// </summary>
    public void CreateStartPoints()
    {
        // Resets the vertical scale to 1; CreateFromPCont stores the height in the y scale, so
        // this undoes it before the default points are placed.
        transform.localScale = new Vector3(transform.localScale.x, 1f, transform.localScale.z);
        AdvPoint p1 = new AdvPoint();
        p1.myCol.transform.parent = transform;
        p1.myCol.transform.localPosition = (Vector3.forward + Vector3.right)*0.5f;
        points.Add(p1);
        AdvPoint p2 = new AdvPoint();
        p2.myCol.transform.parent = transform;
        p2.myCol.transform.localPosition = (Vector3.forward - Vector3.right) * 0.5f;
        points.Add(p2);
        AdvPoint p3 = new AdvPoint();
        p3.myCol.transform.parent = transform;
        p3.myCol.transform.localPosition = (-Vector3.forward - Vector3.right) * 0.5f;
        points.Add(p3);
        AdvPoint p4 = new AdvPoint();
        p4.myCol.transform.parent = transform;
        p4.myCol.transform.localPosition = (-Vector3.forward + Vector3.right) * 0.5f;
        points.Add(p4);
        AdvNode n1 = new AdvNode(p1, p2, transform);
        AdvNode n2 = new AdvNode(p1, p4, transform);
        AdvNode n3 = new AdvNode(p3, p2, transform);
        AdvNode n4 = new AdvNode(p3, p4, transform);
        n1.curved = true;
        // Bends the first edge: its curve point is the edge midpoint moved half a unit sideways in
        // the horizontal plane (the cross product with up), so a new contour starts with one
        // curved side.
        n1.curvePoint = Vector3.Lerp(n1.pe.position, n1.ps.position, 0.5f) + Vector3.Cross(n1.pe.position - n1.ps.position, Vector3.up).normalized*0.5f;
        n1.RebuildCollider();
        nodes.Add(n1);
        nodes.Add(n2);
        nodes.Add(n3);
        nodes.Add(n4);
    }

    public AdvPoint CreatePoint()
    {
        AdvPoint p = new AdvPoint();
        p.myCol.transform.parent = transform;
        return p;
    }

    /// <summary>
    /// Converts a world position to local space and flattens it to y = 0, so the point lies on the
    /// contour's base plane. The point is appended to points, and the caller has to create the
    /// nodes that connect it.
    /// </summary>
    public AdvPoint CreatePointByWorldPosition(Vector3 pos)
    {
        pos = transform.InverseTransformPoint(pos);
        pos.y = 0;
        var ap = CreatePoint();
        ap.myCol.transform.localPosition = pos;
        points.Add(ap);
        return ap;
    }

    IEnumerator LoadAndSetupTexture()
    {
        // Waits for the lot to preload; if the marker is gone by then, the texture is not applied.
        yield return StartCoroutine(lot.Preload());
        if (counter == null)
            yield break;
        counter.GetComponent<Renderer>().sharedMaterial.SetTexture("_MainTex", lot.sourceTexture);
    }
    
    /// <summary>
    /// Acts only on the string "CreateStartPoints"; any other value is ignored.
    /// </summary>
    void SetValue(string _val)
    {
        if (_val.Equals("CreateStartPoints"))
        {
            CreateStartPoints();
        }
    }

    private void Awake()
    {
        // Runs the layer lookup once for all instances, because ObjsLayer is static.
        if (ObjsLayer == 0)
        {
            ObjsLayer = LayerMask.NameToLayer("2DDoom");
        }
    }

    /// <summary>
    /// Builds the plan marker: a plane just above the origin, parented to this object, tinted white
    /// and scaled to onPlanSize, with the selection collider set up once the texture coroutine
    /// ends.
    /// </summary>
    private void Start()
    {
        var standartMaterial = new Material(MaterialsManager.ShColoredUnlitTransparentTexture);

        counter = FUtilities.CreatePlane(this.transform.position + Vector3.up * onPlanSize.y, Vector3.forward, standartMaterial, 0f, "2D View", "Generic");

        var mf = counter.GetComponent<MeshFilter>();
        if (mf != null && mf.sharedMesh != null)
            mf.sharedMesh.name = "dont_destroy_" + mf.sharedMesh.name;

        counter.transform.parent = transform;
        counter.transform.localRotation = Quaternion.identity;
        // This object and its marker both go on the Furniture layer, while handle raycasts use
        // ObjsLayer.
        this.gameObject.layer = counter.layer = LayerMask.NameToLayer("Furniture");
        counter.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", Color.white);
        counter.transform.localScale = onPlanSize;
        counter.AddComponent<MSHelper>().target = this.gameObject;
        // The box collider is added or reused only after the texture has loaded; it matches the
        // marker's footprint and is raised half a unit.
        CommonHelper.RunCoroutine(LoadAndSetupTexture(), () =>
        {
            BoxCollider myCol = gameObject.GetComponent<BoxCollider>();
            if (myCol == null)
            {
                myCol = gameObject.AddComponent<BoxCollider>();
            }
            
            myCol.size = onPlanSize;
            myCol.center = Vector3.up * 0.5f;
        });
        counter.SetActive(!HiddenByGroup);
    }

    /// <summary>
    /// Material settings go only to the 3D instance; when no instance exists, the call does
    /// nothing.
    /// </summary>
    public override void SetupMatConfigFromLot2D(SetterInfo _mat)
    {
        if (instanceGO != null)
        {
            instanceGO.SendMessage("SetupMatConfigFromLot", _mat);
        }
    }

    void UpdateSizes()
    {
        UpdateEulers();
    }

    void UpdateEulers()
    {
        eulerOf3DObject = transform.eulerAngles;
    }

    private void CloneThisManWShift(Vector3 _shift)
    {
        StartCoroutine(CloneThis(_shift, false));
    }

    private void CloneThisMan()
    {
        StartCoroutine(CloneThis());
    }

    public void SetDontCutValue(bool _dontCut)
    {
        DontCut = _dontCut;
    }

    IEnumerator CloneThis()
    {
        yield return StartCoroutine(CloneThis(Vector3.zero, true));
    }
    
    /// <summary>
    /// Copies this contour through its points and nodes rather than through serialization. Each
    /// node's endpoints are mapped by index in this points list onto the clone's points, so the
    /// clone's nodes refer only to the clone's own handles.
    /// </summary>
    IEnumerator CloneThis(Vector3 shift, bool _selectAfterDrag)
    {
        Debug.LogWarning("Adding new Advcontour");
        AdvContour ac = myFloor.myFlat.currentFloor.AddAdvancedContour(lot, POPObject.AllocateId, true);
        if (ac != null)
        {
            ac.transform.position = transform.localPosition;
            ac.transform.rotation = transform.rotation;
            ac.alwaysDraw = alwaysDraw;
            ac.transform.localScale = transform.localScale;
            ac.eulerOf3DObject = eulerOf3DObject;
            for (int i = 0; i < points.Count; i++)
            {
                AdvPoint p = ac.CreatePoint();
                p.myCol.transform.localPosition = points[i].myCol.transform.localPosition;
                ac.points.Add(p);
            }

            if (nodes != null)
                for (int i = 0; i < nodes.Count; i++)
                {
                    // Needs every node endpoint to be present in points, because the index found
                    // here is used directly on the clone's list.
                    AdvPoint p1 = ac.points[points.IndexOf(nodes[i].pe)];
                    AdvPoint p2 = ac.points[points.IndexOf(nodes[i].ps)];
                    if (p1 != null && p2 != null)
                    {
                        AdvNode n = new AdvNode(p1, p2, ac.transform);
                        n.myCol.name += i.ToString();
                        n.curved = nodes[i].curved;
                        n.curvePoint = nodes[i].curvePoint;
                        n.RebuildCollider();
                        ac.nodes.Add(n);
                    }
                }
            // One frame passes before materials are copied; the clone then follows the mouse at
            // this contour's height plus the shift until the button is released.
            yield return null;
            ac.SetMatsOFFurniture(GetMatsOfFurniture());
            yield return StartCoroutine(ac.DragCEIE(Vector3.up * transform.position.y + shift));
            yield return null;
            // Selection happens only for the no-shift clone, and only outside the 3D view.
            if (_selectAfterDrag && !URGui.in3D)
                MultiselectManager.SetSelectWithUR(ac);
        }
        else
        {
            Debug.LogError("Can't create clone of contour control!");
        }
    }

    /// <summary>
    /// Clones through a serialize round trip: the id is set to 0 so UpdateFromFS allocates a new
    /// one, position and rotation are replaced, and the coroutine waits on a flag until
    /// UpdateFromFS reports done. The callback also runs when the floor did not create a contour,
    /// and then receives null.
    /// </summary>
    public override IEnumerator OnlyCloneThis(Vector3 pos, Vector3 eul, System.Action<POPObject> callback, System.Action<List<ICommand>> urAction = null)
    {
        AdvContour ac = myFloor.myFlat.currentFloor.AddAdvancedContour(lot, true);
        if (ac != null)
        {
            bool end = false;
            var fs = SerializeToFS();
            fs.id = 0;
            fs.pos = pos;
            fs.rot = eul;
            ac.UpdateFromFS(fs, () => { end = true; });
            while (!end)
                yield return null;
        }

        if (callback != null)
            callback(ac);
    }

    protected override async System.Threading.Tasks.Task ResetTransformationToDefault()
    {
        // Destroys the handle objects first, because clearing the lists alone would leave them in
        // the scene, and then rebuilds the default square.
        DestroyCols();
        points.Clear();
        nodes.Clear();
        CreateStartPoints();
    }

    private void SetupSize(Vector3 _s)
    {
    }

    /// <summary>
    /// Changes only the local height above the floor and mirrors it onto the 3D instance in the 3D
    /// view.
    /// </summary>
    private void SetupOverFloor(float _of)
    {
        transform.localPosition = new Vector3(transform.localPosition.x, _of, transform.localPosition.z);
        if (URGui.in3D)
        {
            Update3DPosition(Vector3.zero);
        }
    }

    public override void Update3D()
    {
        base.Update3D();
        Update3DPosition(Vector3.zero);
    }
    
    /// <summary>
    /// The 3D instance copies this object's local position plus offset; without an instance nothing
    /// moves.
    /// </summary>
    public override void Update3DPosition(Vector3 offset)
    {
        if(instanceGO != null)
            instanceGO.transform.localPosition = transform.localPosition + offset;
    }

    /// <summary>
    /// Prefers the 3D instance's rotation so rotations made in 3D are kept; otherwise it takes the
    /// 2D transform.
    /// </summary>
    public override void UpdateEulerFor3D()
    {
        if (instanceGO != null)
            eulerOf3DObject = instanceGO.transform.eulerAngles;
        else
            eulerOf3DObject = transform.eulerAngles;
    }

    /// <summary>
    /// The delta is multiplied on the right of the stored rotation, so it is applied in the
    /// object's own frame.
    /// </summary>
    public override void Update3DRotation(Quaternion dRot)
    {
        if (instanceGO != null)
            instanceGO.transform.rotation = Quaternion.Euler(eulerOf3DObject) * dRot;
    }

    void Update3DRotation()
    {
        if (instanceGO != null)
            Update3DRotation(instanceGO);
    }
    
    void Update3DRotation(GameObject go)
    {
        if (go == null)
            return;
        go.transform.rotation = Quaternion.Euler(eulerOf3DObject);
    }

    void UpdateEulerFor3DFrom2D()
    {
        eulerOf3DObject = transform.eulerAngles;
    }

    /// <summary>
    /// Only yaw and position come back from 3D, so the plan object stays flat; the group's bounds
    /// are refreshed when the contour is grouped.
    /// </summary>
    public override void Update2DFrom3D()
    {
        if (instanceGO != null)
        {
            transform.eulerAngles = new Vector3(0, instanceGO.transform.eulerAngles.y, 0);
            transform.localPosition = instanceGO.transform.localPosition;
            if (inGroup && myGroup != null)
                myGroup.UpdateSize(true);
        }
    }

    /// <summary>
    /// Handles are disabled and the contour is removed from the floor's list before the 3D instance
    /// and this object are destroyed.
    /// </summary>
    public override void DestroyThis()
    {
        base.DestroyThis();
        EnableCols(false);
        myFloor.RemoveAdvCountour(this);
        if (instanceGO != null)
            Destroy(instanceGO);
        Destroy(gameObject);
    }

    /// <summary>
    /// Grouped contours are not removed on their own. An unselect record goes into undo before the
    /// removal record, and selection is cleared before the object is destroyed.
    /// </summary>
    public void DestroyThisMan()
    {
        if (inGroup)
            return;
        if (MultiselectManager.Selected == this)
            UndoRedo.InsertIntoUndoRedo(new URUnSelectObject(this));

        UndoRedo.InsertIntoUndoRedo(new URRemovePOPObj(this));
        if (MultiselectManager.Selected == this)
            MultiselectManager.Unselect();
        DestroyThis();
    }

    public void DestroyThisManWithOutRecalc()
    {
        DestroyThisMan();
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
    /// Multi-selected contours use the shared multi-select colour; all others go back to white.
    /// </summary>
    public override void ChooseColor()
    {
        if (msSelected)
            ChooseColor(UGlobalParameters.handler.multiSelectColor);
        else
            ChooseColor(Color.white);
    }
    
    public override void ChooseColor(Color col)
    {
        base.ChooseColor(col);
        if (counter == null)
            return;
        counter.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", col);
    }

    /// <summary>
    /// Handles are enabled only when this is at most the only POPObject selected; with two or more,
    /// editing stays off.
    /// </summary>
    public override void Select()
    {
        base.Select();
        selectedCount = MultiselectManager.SelectedCount<POPObject>();
        EnableCols(selectedCount <= 1);
    }

    /// <summary>
    /// Destroys the handle objects but keeps the lists, so callers must clear points and nodes
    /// afterwards.
    /// </summary>
    void DestroyCols()
    {
        for (int i = 0; i < points.Count; i++)
        {
            Destroy(points[i].myCol);
        }

        for (int i = 0; i < nodes.Count; i++)
        {
            Destroy(nodes[i].myCol);
        }

    }

    /// <summary>
    /// Editing follows _enable only in the 2D view; in 3D it is always cleared, so unselecting is
    /// never blocked there.
    /// </summary>
    void EnableCols(bool _enable)
    {
        for (int i = 0; i < points.Count; i++)
        {
            points[i].myCol.SetActive(_enable);
        }

        for (int i = 0; i < nodes.Count; i++)
        {
            nodes[i].myCol.SetActive(_enable);
        }

        Editing = URGui.in2D ? _enable : false;
    }

    /// <summary>
    /// Multi-selection is ignored outside SelectAndMove mode; a grouped contour passes the call to
    /// its group so the whole group is selected together.
    /// </summary>
    public override void SelectMS()
    {
        if (MouseModeManager.currentMode != MouseMode.SelectAndMove)
            return;
        if (inGroup)
        {
            myGroup.SelectMS();
            return;
        }
        base.SelectMS();
    }

    public override void UnselectMS()
    {
        if(inGroup)
        {
            myGroup.UnselectMS();
            return;
        }
        base.UnselectMS();
    }

    /// <summary>
    /// While handles are being edited in 2D, unselecting is refused, so clicks on handles do not
    /// drop the selection.
    /// </summary>
    public override bool CanUnselectNow
    {
        get
        {
            return !Editing;
        }
    }

    public override void Unselect()
    {
        if (!CanUnselectNow)
        {
            return;
        }
        base.Unselect();
        EnableCols(false);
    }

    /// <summary>
    /// Two saved contours count as equal when height, alwaysDraw, point count and node count match,
    /// points match pairwise by index, and nodes match on the curved flag and, for curved nodes
    /// only, on the curve point. Node endpoints are not compared, and a null argument always gives
    /// false.
    /// </summary>
    bool PContEquals(MainScene.PAdvancedContour _a, MainScene.PAdvancedContour _b)
    {
        if (_a == null || _b == null)
            return false;
        if (_a.height != _b.height)
            return false;
        if (_a.alwaysDraw != _b.alwaysDraw)
            return false;
        if (_a.points.Count != _b.points.Count)
            return false;
        if (_a.nodes.Count != _b.nodes.Count)
            return false;
        for (int i = 0; i < _a.points.Count; i++)
        {
            if (!_a.points[i].Equals(_b.points[i]))
                return false;
        }
        for (int i = 0; i < _a.nodes.Count; i++)
        {
            if (_a.nodes[i].curved != _b.nodes[i].curved)
                return false;
            if(_a.nodes[i].curved)
                if (!_a.nodes[i].curvedPoint.Equals(_b.nodes[i].curvedPoint))
                    return false;
        }
        return true;
    }

    /// <summary>
    /// All per-frame editing runs only in SelectAndMove mode.
    /// </summary>
    private void Update()
    {
        if (MouseModeManager.currentMode != MouseMode.SelectAndMove)
            return;

        if (isSelected || alwaysDraw)
        {
            if (!URGui.in3D)
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    nodes[i].DrawThis();
                }
                // Point markers are drawn only when this contour is the single selection; the
                // first point gets style 0, the last gets 2 and the rest get 1, so a list of one
                // point draws style 0.
                if (isSelected && selectedCount <= 1)
                    for (int i = 0; i < points.Count; i++)
                    {
                        int mtype = 1;
                        if (i == 0)
                            mtype = 0;
                        else if (i == points.Count - 1)
                            mtype = 2;
                        points[i].DrawThis(mtype);
                    }
            }
        }

        if (isSelected)
        {
            RaycastHit hit;
            // A right click on a handle opens the point delete menu or starts a node curve drag,
            // depending on the hit object's tag.
            if (InputVCR.handler.GetMouseButtonDown(1) && Physics.Raycast(CCamera.current.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 10000f, 1 << ObjsLayer))
            {
                if (hit.transform.CompareTag("advancedContourPoint"))
                {
                    StartCoroutine(ShowPointMenu());
                }
                else if (hit.transform.CompareTag("advancedContourNode"))
                {
                    StartCoroutine(TryCurveNode(hit.transform));
                }
            }
            // Handles are rescaled every frame while the contour is selected.
            RescalePoints();
        }

        if (isSelected && InputVCR.handler.GetMouseButtonDown(0))
        {
            CheckClicked();
        }

        // Ctrl+Shift+F4 asks for confirmation; the outline is rebuilt from the floor in the second
        // callback, and the first callback does nothing.
        if (isSelected && InputVCR.handler.GetKeyDown(KeyCode.F4) && HotKeysManager.ControlDown && HotKeysManager.ShiftDown)
        {
            ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("Reset by floor", "Reset free form by floor", "yes", "218_no", () =>
            {
            }, () =>
            {
                RestByFloor();
            }, null);
        }
    }

    /// <summary>
    /// Clears the shared Editing flag, so every contour can be unselected again.
    /// </summary>
    public static void AllowUnselect()
    {
        Editing = false;
    }

    public void ForceUnselect()
    {
        AllowUnselect();
        MultiselectManager.UnselectAll();
    }
    
    void RescalePoints()
    {
        if (points != null)
            for (int i = 0; i < points.Count; i++)
            {
                points[i].RescalePoint();
            }
    }

    /// <summary>
    /// Destroys the handle objects and empties both lists; nodes go first, then points.
    /// </summary>
    void ClearPointsAndNodes()
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            Destroy(nodes[i].myCol.gameObject);
        }
        nodes.Clear();
        for (int i = 0; i < points.Count; i++)
        {
            Destroy(points[i].myCol.gameObject);
        }
        points.Clear();
    }

    /// <summary>
    /// Replaces the outline with one traced from the first outline returned by
    /// myFloor.GetOutFloorPoints, passed through GUtilities.GetInnerPoints. One point is made per
    /// vertex, and nodes chain each point to the next and then close last-to-first; for 4 vertices
    /// that gives nodes 0-1, 1-2, 2-3 and 3-0.
    /// </summary>
    void RestByFloor()
    {
        ClearPointsAndNodes();

        Vector3[] arr = myFloor.GetOutFloorPoints()[0].ToArray();

        arr = GUtilities.GetInnerPoints(arr, transform.up, true);

        AdvPoint p0 = CreatePointByWorldPosition(arr[0]);
        AdvPoint pp = p0;

        for (int i = 1; i < arr.Length; i++)
        {
           AdvPoint p = CreatePointByWorldPosition(arr[i]);
           AdvNode an = new AdvNode(pp, p, transform);
            nodes.Add(an);
            pp = p;
        }

        AdvNode an1 = new AdvNode(pp, p0, transform);
        nodes.Add(an1);


    }

    public override void StartDrag()
    {
        TryDragSelected();
    }

    public override void SimpleDrag(Vector3 pos)
    {
        base.SimpleDrag(pos);
        transform.localPosition = pos;

        if (URGui.in3D)
        {
            Update3DPosition(Vector3.zero);
        }
    }

    /// <summary>
    /// Adds a vertical term so the dragged height stays put: DragCEIE sets position = plane hit +
    /// d, giving a y of plane y + (transform y − start plane y), which equals the current y while
    /// the plane height does not change.
    /// </summary>
    public void StartDragThis(Vector3 _delta)
    {
        Vector3 startPos = FUtilities.MouseRayToPlanePos;
        StartCoroutine(DragActivator(_delta + Vector3.up * (transform.position.y - startPos.y)));
    }

    /// <summary>
    /// Finds the node that owns the clicked collider, then waits for the mouse to move. If the
    /// right button is released first, the straighten menu opens for curved nodes only; otherwise
    /// the node is marked curved and its curve point follows the mouse until the button is let go.
    /// </summary>
    IEnumerator TryCurveNode(Transform _t)
    {
        AdvNode n = null;
        for (int i = 0; i < nodes.Count; i++)
        {
            if (nodes[i].myCol.transform == _t)
            {
                n = nodes[i];
                break;
            }
        }
        if (n == null)
            yield break;
        Vector3 mousePos = FUtilities.MouseRayToPlanePos;
        while (mousePos == FUtilities.MouseRayToPlanePos)
        {
            if (InputVCR.handler.GetMouseButtonUp(1))
            {
                if (n.curved)
                    StartCoroutine(ShowNodeMenu(n));
                yield break;
            }
            yield return null;
        }
        n.curved = true;
        // Edge length, used below as the limit on how far the curve handle may slide along the
        // edge.
        var length = (n.pe.myCol.transform.position - n.ps.myCol.transform.position).magnitude;
        n.lCol = UGlobalParameters.handler.shiftColor;
        while (InputVCR.handler.GetMouseButton(1))
        {
            mousePos = FUtilities.MouseRayToPlanePos;
            mousePos.y = transform.position.y;

            // p is the point MinDistToLinePos gives for the mouse against the edge line. While p
            // is within one edge length of both ends, the handle follows the mouse freely;
            // otherwise it is held on the perpendicular through the nearer end. With an edge of
            // length 2, a p lying 1 past the far end is 3 from the near end, so it snaps to the
            // far end's perpendicular.
            Vector3 p = FUtilities.MinDistToLinePos(n.ps.myCol.transform.position, n.pe.myCol.transform.position, mousePos);
            if ((n.ps.myCol.transform.position - p).magnitude < length && (n.pe.myCol.transform.position - p).magnitude < length)
            {
                n.curvePoint = mousePos;
            }
            else
            {
                if ((n.ps.myCol.transform.position - p).magnitude < (n.pe.myCol.transform.position - p).magnitude)
                    n.curvePoint = FUtilities.MinDistToLinePos(n.ps.myCol.transform.position,
                        n.ps.myCol.transform.position + Vector3.Cross(n.ps.myCol.transform.position - n.pe.myCol.transform.position, Vector3.up),
                        mousePos);
                else
                    n.curvePoint = FUtilities.MinDistToLinePos(n.pe.myCol.transform.position,
                        n.pe.myCol.transform.position + Vector3.Cross(n.ps.myCol.transform.position - n.pe.myCol.transform.position, Vector3.up),
                        mousePos);
            }
            // Draws the handle as a square of half-size Scale around the curve point, queued again
            // every frame.
            GLDrawer.AddDrawer(() =>
            {
                GL.Begin(GL.QUADS);
                GL.Color(UGlobalParameters.handler.hoverColor);
                GL.Vertex(n.curvePoint + (Vector3.right + Vector3.forward)* Scale);
                GL.Vertex(n.curvePoint + (Vector3.right - Vector3.forward) * Scale);
                GL.Vertex(n.curvePoint + (-Vector3.right - Vector3.forward) * Scale);
                GL.Vertex(n.curvePoint + (-Vector3.right + Vector3.forward) * Scale);
                GL.End();
            });
            yield return null;
        }
        // Colour is restored and the collider rebuilt once, after the drag, to match the final
        // curve.
        n.lCol = drawColor;
        n.RebuildCollider();
    }

    /// <summary>
    /// Waits for the right button to be released, then looks up which point is under the mouse at
    /// that moment. If none is found, no menu appears.
    /// </summary>
    IEnumerator ShowPointMenu()
    {
        if (showMenu)
            yield break;
        while (true)
        {
            if (InputVCR.handler.GetMouseButtonUp(1))
                break;
            yield return null;
        }
        AdvPoint p = null;
        GameObject go = ElementUnderMouse();
        for (int i = 0; i < points.Count; i++)
        {
            if (points[i].myCol == go)
            {
                p = points[i];
                break;
            }
        }
        if (p == null)
            yield break;
        // Automatic unselect checks are paused while the balloon is open; the first callback turns
        // them back on, and the second deletes the point.
        MultiselectManager.shouldCheckUnselect = false;
        showMenu = true;
        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "contour.point.delete", "217_yes", "218_no",
            InputVCR.handler.mousePosition,
            () =>
            {
                MultiselectManager.shouldCheckUnselect = true;
                showMenu = false;
            },
            () =>
            {
                DeletePoint(p);
                showMenu = false;
            },
            null);
    }

    /// <summary>
    /// Offers to straighten a curved edge: on the second callback the curve flag is cleared and the
    /// curve point is moved to the midpoint of its two ends.
    /// </summary>
    IEnumerator ShowNodeMenu(AdvNode _n)
    {
        if (showMenu)
            yield break;
        MultiselectManager.shouldCheckUnselect = false;
        showMenu = true;
        ConfirmBaloonGUI.handler.CreateConfirmationBaloonWithKeys("warning", "contour.line.todefault", "217_yes", "218_no",
            InputVCR.handler.mousePosition,
            () =>
            {
                MultiselectManager.shouldCheckUnselect = true;
                showMenu = false;
            },
            () =>
            {
                _n.curved = false;
                _n.curvePoint = 0.5f*(_n.ps.position + _n.pe.position);
                _n.RebuildCollider();
                showMenu = false;
            },
            null);
        yield return null;
    }

    /// <summary>
    /// Points take priority over nodes when both lie under the ray: a point hit starts a drag, a
    /// node hit splits that edge. Returns whether any handle was hit.
    /// </summary>
    bool CheckClicked()
    {
        RaycastHit hit;
        if (Physics.Raycast(FUtilities.MouseRay, out hit, 1000f, 1 << ObjsLayer))
        {
            for (int i = 0; i < points.Count; i++)
            {
                if (points[i].myCol == hit.collider.gameObject)
                {
                    StartCoroutine(DragPoint(points[i]));
                    return true;
                }
            }

            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].myCol == hit.collider.gameObject)
                {
                    SplitNode(nodes[i]);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Puts a new point at the spot on the edge that MinDistToLinePos gives for the mouse, at the
    /// contour's height, and inserts it into points between the edge's ends. The old node is
    /// shortened to end at the new point and made straight, and a new node joins the new point to
    /// the old end.
    /// </summary>
    void SplitNode(AdvNode _n)
    {
        if(_n == null)
            return;

        Vector3 crossPos = FUtilities.MinDistToLinePos(_n.pe.myCol.transform.position, _n.ps.myCol.transform.position, FUtilities.MouseRayToPlanePos);

        AdvPoint p = new AdvPoint();
        Vector3 newpos = crossPos;
        newpos.y = transform.position.y;
        p.myCol.transform.position = newpos;
        p.myCol.transform.parent = transform;

        AdvPoint p1 = _n.pe;
        AdvPoint p2 = _n.ps;
        for (int i = 0; i < points.Count; i++)
        {
            if (points[i] == p2)
            {
                // If pe follows ps in the list, the new point goes right after ps; otherwise it
                // goes at ps's index, just before it. For points [A,B,C,D] with ps = D and pe = A,
                // the wrapped index is 0, giving [P,A,B,C,D], which still reads D→P→A round the
                // loop.
                if (points[TriangulatorD.GetCircleIndex(i + 1, points.Count)] == p1)
                {
                    points.Insert(TriangulatorD.GetCircleIndex(i + 1, points.Count), p);
                    break;
                }
                else
                {
                    points.Insert(TriangulatorD.GetCircleIndex(i, points.Count), p);
                    break;
                }
            }
        }
        _n.pe = p;
        _n.curved = false;
        _n.RebuildCollider();

        AdvNode an = new AdvNode(p, p1, transform);


        nodes.Add(an);
    }

    /// <summary>
    /// At least four points are required, so a triangle always remains. The first two nodes
    /// touching the point are found; the first is rewired to join the point's list neighbours and
    /// the second is removed. Deleting B from [A,B,C,D] leaves [A,C,D], with one node from A to C.
    /// </summary>
    void DeletePoint(AdvPoint _p)
    {
        if (points.Count < 4)
        {
            UITHintManager.ShowHintFromTranslation("not enough points");
            return;
        }
        AdvNode n1 = null;
        AdvNode n2 = null;
        for (int i = 0; i < nodes.Count; i++)
        {
            if (n1 == null )
            {
                if (nodes[i].HasPoint(_p))
                    n1 = nodes[i];
                continue;
            }
            if (nodes[i].HasPoint(_p))
            {
                n2 = nodes[i];
                break;
            }
        }
        AdvPoint p1 = points[TriangulatorD.GetCircleIndex(points.IndexOf(_p) - 1, points.Count)];
        AdvPoint p2 = points[TriangulatorD.GetCircleIndex(points.IndexOf(_p) + 1, points.Count)];
        n1.ps = p1;
        n1.pe = p2;
        nodes.Remove(n2);
        Destroy(n2.myCol);
        points.Remove(_p);
        Destroy(_p.myCol);
        n1.RebuildCollider();
    }

    /// <summary>
    /// Keeps the grab offset so the point does not jump under the cursor, holds its height, and
    /// applies snapping every frame until the left button is released.
    /// </summary>
    IEnumerator DragPoint(AdvPoint _p)
    {
        var prevPos = _p.position;
        Vector3 mousePos = FUtilities.MouseRayToPlanePos;
        Vector3 delta = _p.position - mousePos;
        Vector3 finalPos = new Vector3();
        while (true)
        {
            mousePos = FUtilities.MouseRayToPlanePos;
            finalPos = mousePos + delta;
            finalPos.y = _p.position.y;

            finalPos = CheckDrag(finalPos, _p);

            _p.myCol.transform.position = new Vector3(finalPos.x, _p.myCol.transform.position.y, finalPos.z);
            if (InputVCR.handler.GetMouseButtonUp(0))
                break;
            yield return null;
        }
        // Waiting one physics step lets the collision detector register overlaps at the final
        // position before merges are checked.
        yield return new WaitForFixedUpdate();

        GameObject touchedPoint = null;
        for (int i = 0; i < _p.colDetector.cols.Count; i++)
        {
            var col = _p.colDetector.cols[i];
            if (col == null)
                continue;
            if (col.transform.parent == transform && col.tag.Equals("advancedContourPoint"))
            {
                touchedPoint = col.gameObject;
                break;
            }
        }
        // Dropping onto another point of this contour merges the two only when an edge joins them
        // and more than three points exist; otherwise the point returns to where it started.
        if (touchedPoint != null)
        {
            if (points.Count < 4)
            {
                _p.position = prevPos;
                UITHintManager.ShowHintFromTranslation("too less to merge");
                yield break;
            }
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].HasPoint(_p) && nodes[i].HasPoint(touchedPoint))
                {
                    DeletePoint(_p);
                    yield break;
                }
            }
            _p.position = prevPos;
            UITHintManager.ShowHintFromTranslation("too less to merge");
            yield break;
        }
        // Without a merge, only the edges attached to the moved point need new colliders.
        for (int i = 0; i < nodes.Count; i++)
        {
            if (nodes[i].HasPoint(_p))
                nodes[i].RebuildCollider();
        }
    }
    

    /// <summary>
    /// Snapping is off when MoveSnaps is disabled or Ctrl is held. A 200-unit ray along x through
    /// the position collects this contour's other points and takes z from an accepted one, and a
    /// ray along z takes x. A hit is accepted when its point is nearer than the threshold, which
    /// starts at 2000 for x and 200 for z and then becomes the accepted hit's ray distance; the
    /// last accepted hit wins.
    /// </summary>
    Vector3 CheckDrag(Vector3 _pos, AdvPoint _p)
    {
        if (!EditSettings.MoveSnaps || HotKeysManager.ControlDown)
            return _pos;
        Vector3 finPos = _pos;
        RaycastHit xHit = new RaycastHit();
        RaycastHit zHit = new RaycastHit();
        float inf = 2000f;
        bool xh = false;
        bool zh = false;
        var xraycast = Physics.RaycastAll(_pos - Vector3.right*100f, Vector3.right, 200f, 1 << ObjsLayer);
        for (int i = 0; i < xraycast.Length; i++)
        {
            if (!xraycast[i].transform.Equals(_p.myCol.transform) && IsMyPoint(xraycast[i].transform) && Vector3.Distance(_pos, xraycast[i].transform.position) < inf)
            {
                xHit = xraycast[i];
                inf = xraycast[i].distance;
                finPos.z = xraycast[i].transform.position.z;
                xh = true;
            }
        }

        var zraycast = Physics.RaycastAll(_pos - Vector3.forward * 100f, Vector3.forward, 200f, 1 << ObjsLayer);
        inf = 200f;
        for (int i = 0; i < zraycast.Length; i++)
        {
            if (!zraycast[i].transform.Equals(_p.myCol.transform) && IsMyPoint(zraycast[i].transform) && Vector3.Distance(_pos, zraycast[i].transform.position) < inf)
            {
                zHit = zraycast[i];
                inf = zraycast[i].distance;
                finPos.x = zraycast[i].transform.position.x;
                zh = true;
            }
        }
        // Guide lines run from the snapped position to each point that supplied a coordinate.
        Vector3 fromPoint = finPos;
        if (xh)
        {
           
            GLDrawer.AddDrawer(() =>
            {
                GL.Begin(GL.LINES);
                GL.Color(drawColor);
                GL.Vertex(fromPoint);
                GL.Vertex(xHit.transform.position);
                GL.End();
            });
        }
        if (zh)
        {
            GLDrawer.AddDrawer(() =>
            {
                GL.Begin(GL.LINES);
                GL.Color(drawColor);
                GL.Vertex(fromPoint);
                GL.Vertex(zHit.transform.position);
                GL.End();
            });
        }
        return finPos;
    }

    /// <summary>
    /// True only for handles of this contour, so snapping ignores other contours' points on the
    /// same layer.
    /// </summary>
    bool IsMyPoint(Transform _t)
    {
        for (int i = 0; i < points.Count; i++)
        {
            if (points[i].myCol.transform == _t)
                return true;
        }
        return false;
    }

    /// <summary>
    /// When the cursor is over any handle, the body is not dragged, so handle clicks are left to
    /// CheckClicked. With several objects selected, each one gets its own offset from the cursor,
    /// so the group keeps its spacing.
    /// </summary>
    public void TryDragSelected()
    {
        if (MouseOnContour())
            return;
        var pos = FUtilities.MouseRayToPlanePos;
        if (MultiselectManager.SelectedMoreThanThis(this))
        {
            var list = MultiselectManager.GetSelected;
            for (int i = 0; i < list.Count; i++)
            {
                var g = list[i];
                if (g == null)
                    continue;
                g.SendMessage("DragActivator", g.transform.localPosition - pos, SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            StartCoroutine(DragActivator(transform.localPosition - pos));
        }
    }
    
    /// <summary>
    /// Selects the contour if needed, runs the drag, and records an undo step only when the contour
    /// moved more than 0.01 units.
    /// </summary>
    IEnumerator DragActivator(Vector3 d)
    {
        if (!msSelected && !isSelected)
        {
            MultiselectManager.CheckAddSelect(this, true, true, false);
        }
        Vector3 oldPos = transform.localPosition;
        yield return StartCoroutine(DragCEIE(d));
        if ((transform.localPosition - oldPos).magnitude > 0.01f)
        {
            UndoRedo.InsertIntoUndoRedo(new URMoveContour(this, oldPos));
        }
        StopDraggingThis();
    }

    public void StopDraggingThis()
    {
    }

    bool fromCat = false;

    public void StartDragFromCatalog()
    {
        StartCoroutine(StartDragFromCatalogIE());
    }

    /// <summary>
    /// fromCat lets the catalog drag ignore the space limit; afterwards a contour outside the limit
    /// is destroyed. Otherwise the add command is put in front of the selection commands and both
    /// go in as one undo entry.
    /// </summary>
    IEnumerator StartDragFromCatalogIE()
    {
        fromCat = true;
        yield return DragCEIE(Vector3.zero);
        fromCat = false;
        if (IsOutOfLimit)
        {
            DestroyThis();
            yield break;
        }
        List<ICommand> urActions = null; 
        if (URGui.in2D)
        {
            urActions = MultiselectManager.CheckAddSelect(this, false, false, false);
        }  else
        {
            urActions = MultiselectManager.SelectObject(instanceGO);
        }
        urActions.Insert(0, new URAddPOPObj(this, true));
        UndoRedo.InsertIntoUndoRedo(new URList(urActions, false));
    }

    GameObject ElementUnderMouse()
    {
        RaycastHit hit;

        if (Physics.Raycast(FUtilities.MouseRay, out hit, 1000f, 1 << ObjsLayer))
        {
            return hit.collider.gameObject;
        }

        return null;
    }

    public bool MouseOnContour()
    {
        return ElementUnderMouse() != null;
    }

    /// <summary>
    /// The first loop waits until the mouse actually moves while the button is held; releasing
    /// without moving ends the drag with no change. Each later frame sets the position to the plane
    /// hit plus d, skipping frames outside the space limit unless fromCat is set, and OnEndDrag is
    /// sent at the end either way.
    /// </summary>
    public IEnumerator DragCEIE(Vector3 d)
    {
        bool collidWithWallF = false;
        bool collidWithWallR = false;

        bool mousemoved = false;
        Vector3 prev2 = InputVCR.handler.mousePosition;
        while (InputVCR.handler.GetMouseButton(0))
        {
            if (InputVCR.handler.mousePosition != prev2)
            {
                mousemoved = true;
                break;
            }

            yield return null;
        }

        while (mousemoved && InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
            if (fromCat || !SpaceLimiter.OutOfLimit(FUtilities.MouseRayToPlanePos + d, false))
            {
                transform.localPosition = FUtilities.MouseRayToPlanePos + d;
                if (collidWithWallF || collidWithWallR)
                    UpdateEulerFor3DFrom2D();
                if (URGui.in3D)
                    Update3DPosition(Vector3.zero);
            }
        }
        gameObject.SendMessage("OnEndDrag", SendMessageOptions.DontRequireReceiver);
    }
    public override bool includeToPlan
    {
        // Stored as an option that defaults to true when it has not been set.
        get { return GetOption("b_includeToPlan", true); }
        set { SetOption("b_includeToPlan", value); }
    }

    public override string Serialize()
    {
        return JSON.JsonEncodeH(SerializeToFS().GetHAdvancedContour());
    }

    /// <summary>
    /// Points are stored as local positions and node endpoints as indices into points, so the order
    /// of points must be kept for reloading; an endpoint missing from points is stored as -1. The
    /// colors field is refreshed as a side effect.
    /// </summary>
    public FSAdvancedContour SerializeToFS()
    {
        FSAdvancedContour _fs = new FSAdvancedContour();
        _fs.id = id;
        _fs.lotId = lot.id;
        _fs.height = height;
        _fs.pos = transform.localPosition;
        _fs.rot = eulerOf3DObject;
        _fs.alwaysDraw = alwaysDraw;
        _fs.colors = GetColors();
        _fs.options = GetOptions();
        colors = GetColors();
        _fs.points = new List<Vector3>();
        for (int i = 0; i < points.Count; i++)
        {
            _fs.points.Add(points[i].myCol.transform.localPosition);
        }
        _fs.nodes = new List<FSAdvNode>();
        for (int i = 0; i < nodes.Count; i++)
        {
            FSAdvNode _fsN = new FSAdvNode();
            _fsN.curved = nodes[i].curved;
            _fsN.curvedPoint = nodes[i].curvePoint;
            _fsN.pe = points.IndexOf(nodes[i].pe);
            _fsN.ps = points.IndexOf(nodes[i].ps);
            _fs.nodes.Add(_fsN);
        }
        return _fs;
    }

    /// <summary>
    /// The fan sum of cross-product y terms is twice the signed area in the XZ plane. For (0,0),
    /// (1,0), (1,1) it is 1·1 − 0·1 = 1, so the order is kept; the reversed order gives −1 and the
    /// list is flipped. Only point order changes, because nodes refer to points by reference.
    /// </summary>
    void CheckPointsDirection()
    {
        if (points == null || points.Count <= 0)
            return;
        float summ = 0;
        Vector3 p0 = points[0].position;
        for (int i = 1; i + 1 < points.Count; i++)
        {
            Vector3 cp0 = points[i].position - p0;
            Vector3 cp1 = points[i + 1].position - p0;
            summ += cp0.x*cp1.z - cp0.z*cp1.x;
        }
        if (summ < 0)
        {
            Debug.LogWarning("reverse points");
            points.Reverse();
        }
    }
    
    /// <summary>
    /// Rebuilds the 3D instance from scratch. The winding is fixed first so that wall normals and
    /// caps face consistently.
    /// </summary>
    public void Build3D()
    {
        if (instanceGO != null)
            Destroy(instanceGO);
        instanceGO = new GameObject("AdvancedContourElement_" + id.ToString());
        instanceGO.layer = LayerMask.NameToLayer("3DMoveObjects");
        instanceGO.transform.localPosition = transform.localPosition;
        instanceGO.transform.rotation = transform.rotation;
        CheckPointsDirection();
        MaterialsSetuped = false;
        loaded = false;
        botPoints = new List<Vector3>();
        topPoints = new List<Vector3>();
        MeshCreator mc = new MeshCreator();
        mc.StartNew();
        Vector3 vertHeight = transform.up * height;
        List<Vector3> _polyPoints = new List<Vector3>();
        List<Vector3> _polyPoints1 = new List<Vector3>();
        // Each pair of neighbours that shares a node adds outline samples: a straight edge adds
        // its start point, and a curved edge adds 50 curve samples at 0.02 steps. The direction, 0
        // up to 0.98 or 1 down to 0.02, is picked by comparing the curve tangent at 0.5 with the
        // direction to the next point, so samples follow list order. A pair with no shared node
        // adds nothing.
        for (int i = 0; i < points.Count; i++)
        {
            AdvPoint curPoss = points[i];
            AdvPoint nextPoss = points[TriangulatorD.GetCircleIndex(i + 1, points.Count)];
            AdvNode aNode = GetCommonNode(curPoss, nextPoss);
            if (aNode != null)
            {
                if (!aNode.curved)
                {
                    _polyPoints.Add(instanceGO.transform.InverseTransformPoint(myFloor.ToLocalPosition(curPoss.myCol.transform.position)));
                    _polyPoints1.Add(_polyPoints[_polyPoints.Count - 1] + vertHeight);
                }
                else
                {
                    float startA, forw;
                    if (Vector3.Dot((BezjeInterp.GetBInterp(aNode, 0.52f) - BezjeInterp.GetBInterp(aNode, 0.5f)).normalized, (nextPoss.myCol.transform.position - curPoss.myCol.transform.position).normalized) > 0)
                    {
                        startA = 0;
                        forw = 0.02f;
                    }
                    else
                    {
                        startA = 1;
                        forw = -0.02f;
                    }
                    for (int j = 0; j < 50; j++)
                    {
                        Vector3 v1 = BezjeInterp.GetBInterp(aNode, startA);
                        _polyPoints.Add(instanceGO.transform.InverseTransformPoint(v1));
                        _polyPoints1.Add(_polyPoints[_polyPoints.Count - 1] + vertHeight);
                        startA += forw;
                    }
                }
            }
        }
        Vector2 prevUV = Vector2.zero;
        Vector2 curUV = Vector2.zero;
        Vector2 prevUV1 = Vector2.zero;
        Vector2 curUV1 = Vector2.zero;
        // Each pair of neighbouring samples becomes a wall quad from bottom to top. The horizontal
        // UV runs on along the perimeter by edge length and the vertical UV spans 0 to height;
        // edges of length 2 and 3 get u ranges 0–2 and 2–5.
        for (int i = 0; i < _polyPoints.Count; i++)
        {
            Vector3 prevPos = _polyPoints[i];
            Vector3 prevPosP = prevPos + transform.up * height;
            Vector3 nextPos = _polyPoints[TriangulatorD.GetCircleIndex(i  + 1, _polyPoints.Count)];
            Vector3 nextPosP = nextPos + transform.up * height;
            if (i == 0)
            {
                prevUV = new Vector2(0, 0);
                curUV1 = new Vector2(0, height);
            }
            else
            {
                prevUV = curUV;
                curUV1 = prevUV1;
            }
            float mag = (nextPos - prevPos).magnitude;
            curUV = new Vector2(prevUV.x + mag, prevUV.y);
            prevUV1 = new Vector2(curUV1.x + mag, curUV1.y);
            mc.AddSquare(prevPosP, nextPosP, nextPos, prevPos, Vector3.Cross(nextPosP - prevPosP, nextPos - nextPosP).normalized, curUV1, prevUV1, curUV, prevUV);
        }
        // The bottom cap uses the reversed outline with a downward normal so it faces down; the
        // top cap keeps list order and faces up.
        _polyPoints.Reverse();
        mc.AddPolyD(_polyPoints, -transform.up, transform.right, GUtilities.PolyPointsToUVs(_polyPoints, -transform.up, -1f));
        mc.AddPolyD(_polyPoints1, transform.up, transform.right, GUtilities.PolyPointsToUVs(_polyPoints1, transform.up, 1f));
        Mesh msh = mc.Export();
        var mr = instanceGO.AddComponent<MeshRenderer>();
        MaterialBrokerStatic.SetSharedMaterialContainer(mr, MaterialsManager.GenerateMaterialFromProps());
        instanceGO.AddComponent<Reference22D>().object2D = gameObject;
        instanceGO.AddComponentIfNotExists<POPObjectPart>().myPObject = this;

        MeshFilter mf = instanceGO.AddComponent<MeshFilter>();
        mf.sharedMesh = msh;
        instanceGO.transform.rotation = Quaternion.Euler(eulerOf3DObject);
        MaterialSetter bg = instanceGO.AddComponent<MaterialSetter>();
        bg.confs = new List<MeshMatConfig>();
        var matConfig = new MeshMatConfig();
        matConfig.canBeColored = true;
        matConfig.caption = "Material";
        matConfig.id = "advanced_contour_element";
        matConfig.mr = instanceGO.GetComponent<Renderer>() as MeshRenderer;
        bg.confs.Add(matConfig);
        instanceGO.AddComponent<ShowHintClickMe>();
        instanceGO.AddComponent<MeshCollider>();

        if (GetOption("b_IsFloorable", false))
            instanceGO.name = string.Format("{0}_floor", instanceGO.name);

        // The loaded flags are set only after materials have been applied, which may be several
        // frames later.
        CommonHelper.RunCoroutine(SetupMatsTo(instanceGO, false), () =>
        {
            MaterialsSetuped = true;
            loaded = true;
        });
        myFloor.Place3DObjectUnderThis(instanceGO, false);
        ActivateInstanceGO(!HiddenByGroup);
    }

    /// <summary>
    /// Returns the first node that contains both points, or null when they are not joined.
    /// </summary>
    AdvNode GetCommonNode(AdvPoint p1, AdvPoint p2)
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            if (nodes[i].HasPoint(p1) && nodes[i].HasPoint(p2))
            {
                return nodes[i];
            }
        }
        return null;
    }

    void ExportToString(int _type)
    {
        CheckPointsDirection();
        var gg = new List<Vector2>();
            AdvPoint curPos;
        for (int i = points.Count - 1; i >= 0; i--)
        {
            curPos = points[i];
            AdvPoint prevPos = points[TriangulatorD.GetCircleIndex(i - 1, points.Count)];
            AdvNode anNode = GetCommonNode(curPos, prevPos);
            if (anNode == null)
            {
                Debug.LogWarning("Some bug");
                continue;
            }
            Vector3 curP = transform.InverseTransformPoint(curPos.position);
            gg.Add(new Vector2(curP.x, curP.z));
            if (anNode.curved)
            {
                gg.AddRange(anNode.Export(5f, transform, curPos));
            }
        }
        Vector2 v = new Vector2(1000000f,1000000f);
        if (_type == 2)
            v.y = -v.y;
        for (int i = 0; i < gg.Count; i++)
        {
            v.x = Mathf.Min(v.x, gg[i].x);
            if (_type == 1)
                v.y = Mathf.Min(v.y, gg[i].y);
            else if (_type == 2)
                v.y = Mathf.Max(v.y, gg[i].y);
        }
        gg = null;
    }

    /// <summary>
    /// Loads from a MainScene.PAdvancedContour. Old handles are removed with DestroyImmediate so
    /// they are gone right away, the height is stored in the y scale, only yaw is put on the plan
    /// transform while the full rotation is kept for 3D, and nodes are rebuilt from indices into
    /// the newly created points.
    /// </summary>
    public void CreateFromPCont(MainScene.PAdvancedContour _c)
    {
        for (int i = 0; i < points.Count; i++)
        {
            if (points[i] != null)
                if (points[i].myCol != null)
                    DestroyImmediate(points[i].myCol);
        }
        for (int i = 0; i < nodes.Count; i++)
        {
            if (nodes[i] != null)
                if (nodes[i].myCol != null)
                    DestroyImmediate(nodes[i].myCol);
        }
        points.Clear();
        nodes.Clear();
        transform.localScale = new Vector3(transform.localScale.x, CUtility.IntToFloat(_c.height), transform.localScale.z);
        transform.localPosition = FUtilities.CreateV3(_c.pos);
        eulerOf3DObject = FUtilities.CreateV3(_c.rot);
        alwaysDraw = _c.alwaysDraw;
        Vector3 newURot = new Vector3(0, eulerOf3DObject.y, 0);
        transform.rotation = Quaternion.Euler(newURot);
        lot = CatalogObjectStatic.FindLotById(_c.lotid);
        if (_c.colors != null)
        {
            colors = new List<FSSurface>();
            for (int i = 0; i < _c.colors.Count; i++)
                colors.Add(new FSSurface(_c.colors[i]));
            StartCoroutine(SetupColors(colors));
        }
        if (_c.points != null)
            for (int i = 0; i < _c.points.Count; i++)
            {
                AdvPoint p = CreatePoint();
                p.myCol.transform.localPosition = FUtilities.CreateV3(_c.points[i]);
                points.Add(p);
            }
        if (_c.nodes != null)
            for (int i = 0; i < _c.nodes.Count; i++)
            {
                AdvPoint p1 = points[_c.nodes[i].pe];
                AdvPoint p2 = points[_c.nodes[i].ps];
                if (p1 != null && p2 != null)
                {
                    AdvNode n = new AdvNode(p1, p2, transform);
                    n.myCol.name += i.ToString();
                    n.curved = _c.nodes[i].curved;
                    n.curvePoint = FUtilities.CreateV3(_c.nodes[i].curvedPoint);
                    n.RebuildCollider();
                    nodes.Add(n);
                }
            }
    }

    /// <summary>
    /// An object that already has an id gets a freshly allocated id, because the decoded id is
    /// cleared; an object with id 0 takes the id from the data. In 3D the new instance joins the
    /// multi-selection.
    /// </summary>
    public override void Deserialize(string data, Action onDone, List<string> ids = null)
    {
        if (ids == null)
            ids = new List<string>();
        FSAdvancedContour _fsObj = new FSAdvancedContour(JSON.JsonDecodeH(data), ref ids);
        if (id != 0)
            _fsObj.id = 0;
        UpdateFromFS(_fsObj, onDone);
        if (URGui.in3D)
            MultiselectManager.AddToMultiSelect3D(instanceGO, true);
    }

    /// <summary>
    /// Replaces the whole contour with the saved state: id, handles, transform, options and points,
    /// then nodes by index. The mesh is rebuilt unless the view is 2D. Saved colours, if any, are
    /// applied and then copied to the 3D instance; otherwise the lot's defaults are used. onDone
    /// and CallOnObjectChange run once, after the last step finishes.
    /// </summary>
    public void UpdateFromFS(FSAdvancedContour fsac, Action onDone = null)
    {
        if (fsac.id != 0)
            id = fsac.id;
        else
            id = POPObject.AllocateId;
        for (int i = 0; i < points.Count; i++)
        {
            if (points[i] != null)
                if (points[i].myCol != null)
                    DestroyImmediate(points[i].myCol);
        }
        for (int i = 0; i < nodes.Count; i++)
        {
            if (nodes[i] != null)
                if (nodes[i].myCol != null)
                    DestroyImmediate(nodes[i].myCol);
        }
        points.Clear();
        nodes.Clear();
        height = fsac.height;
        transform.localPosition = fsac.pos;
        eulerOf3DObject = fsac.rot;
        alwaysDraw = fsac.alwaysDraw;
        includeToPlan = fsac.includeToPlan;
        Vector3 newUrot = new Vector3(0, eulerOf3DObject.y, 0);
        transform.rotation = Quaternion.Euler(newUrot);
        lot = CatalogObjectStatic.FindLotById(fsac.lotId);
        SetupOptions(fsac.options);
        if (fsac.points != null)
            for (int i = 0; i < fsac.points.Count; i++)
            {
                AdvPoint p = CreatePoint();
                p.myCol.transform.localPosition = fsac.points[i];
                points.Add(p);
            }
        if (fsac.nodes != null)
            for (int i = 0; i < fsac.nodes.Count; i++)
            {
                AdvPoint p1 = points[fsac.nodes[i].pe];
                AdvPoint p2 = points[fsac.nodes[i].ps];
                if (p1 != null && p2 != null)
                {
                    AdvNode n = new AdvNode(p1, p2, transform);
                    n.myCol.name += i.ToString();
                    n.curved = fsac.nodes[i].curved;
                    n.curvePoint = fsac.nodes[i].curvedPoint;
                    n.RebuildCollider();
                    nodes.Add(n);
                }
            }
        if (!URGui.in2D)
            Build3D();
        ApplyVariables();
        if (fsac.colors != null && fsac.colors.Count > 0)
        {
            setsSetuped = true;
            CommonHelper.RunCoroutine(SetupColors(fsac.colors, true), () =>
            {
                if (instanceGO != null)
                    CommonHelper.RunCoroutine(SetupMatsTo(instanceGO), () =>
                    {
                        onDone?.Invoke();
                        CallOnObjectChange();
                    });
                else
                {
                    onDone?.Invoke();
                    CallOnObjectChange();
                }
            });
        } else
        {
            CommonHelper.RunCoroutine(SetupSets(lot), () =>
            {
                onDone?.Invoke();
                CallOnObjectChange();
            });
        }
    }
}
