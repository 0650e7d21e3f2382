/*
 * Manages a contour element: a plan-view marker quad (`counter`) plus an editable polygon of point
 * markers (`gos`) that is swept along a path to build a 3D mesh. UpdateFromFS/Deserialize rebuild
 * the points and parameters and then run colour or set coroutines. SerializeToFS writes the same
 * state back out. DragCEIE moves the marker under the mouse and snaps it to nearby walls,
 * recording `snapedWall` and the orientation. Build3D picks the sweep path from `type` (a free
 * segment, a room outline, or one face of the snapped wall) and orients the polygon before
 * meshing. The point-editing methods keep `tris` and the selection in step with `gos`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;

using UnityEngine;



public class ContourControl : SurfacedObject, ISelectable
{
    public override bool isSpecificable => false;

    /// <summary>
    /// Footprint of the plan marker, also used as the drag footprint in DragCEIE and as the box
    /// collider size set in Start.
    /// </summary>
    private Vector3 onPlanSize = new Vector3(0.3f, 0.3f, 0.3f);

    /// <summary>
    /// Last string passed to SetValue, replayed by ResetTransformationToDefault.
    /// </summary>
    private string saveDefaultValue = string.Empty;

    /// <summary>
    /// Plan-view quad created in Start; null until then, so every member that touches it checks for
    /// null first.
    /// </summary>
    private GameObject counter;

    private Vector3 temp;

    private Vector3 size;

    private Vector3 raypos;

    private Vector3 center;

    private RaycastHit forwardHit;

    private RaycastHit rightHit;

    /// <summary>
    /// Wall found by the last drag snap, or null; serialized as its id and used by Build3D for the
    /// OnWall path.
    /// </summary>
    public UFWallsPlan snapedWall;

    /// <summary>
    /// Kept after Build3D so OnDrawGizmos can draw the last sweep path and profile.
    /// </summary>
    private List<Vector3> splinePoints;

    private List<Vector2> contourPoints;

    /// <summary>
    /// Length of the straight sweep segment used when type is Free, centred on the element.
    /// </summary>
    public float length;

    public float v_orientation;

    public float h_orientation;

    public override void ApplyVariables()
    {
        base.ApplyVariables();
        if (counter != null)
        {
            if (counter.activeSelf != !HiddenByGroup)
            {
                Collider c = GetComponent<Collider>();
                if (c != null)
                    c.enabled = !HiddenByGroup;
                counter.SetActive(!HiddenByGroup);
                ActivateInstanceGO(!HiddenByGroup);
            }
        }
    }

    public bool rendererEnabled
    {
        get
        {
            // Reports false before Start has created the marker.
            return counter != null ? counter.GetComponent<Renderer>().enabled : false;
        }
        set
        {
            if (counter != null)
                counter.GetComponent<Renderer>().enabled = value;
        }
    }

    public override string Serialize()
    {
        return JSON.JsonEncodeH(SerializeToFS().CreateHCont(), true);
    }

    public FSContourElement SerializeToFS()
    {
        // Points are stored as the world x/z of each marker; UpdateFromFS puts them back as local
        // x/z without the OnPlanePos mapping.
        FSContourElement fs = new FSContourElement();
        fs.points = new List<Vector2>();
        for (int i = 0; i < gos.Count; i++)
            fs.points.Add(new Vector2(gos[i].transform.position.x, gos[i].transform.position.z));

        fs.type = type;

        fs.width = width;
        fs.height = height;
        fs.length = length;
        fs.v_orientation = v_orientation;
        fs.h_orientation = h_orientation;

        fs.lotid = lot.id;
        fs.controlId = id;
        fs.ccPos = transform.localPosition;
        fs.ccRot = transform.localEulerAngles;
        // -1 marks "not snapped"; UpdateFromFS passes it to myFloor.GetWall on load.
        fs.wallId = snapedWall != null ? snapedWall.id : -1;
        fs.options = GetOptions();
        fs.colors = GetColors();
        fs.includeToPlan = includeToPlan;

        return fs;
    }


    public override void Deserialize(string data, Action onDone, List<string> ids = null)
    {
        if (ids == null)
            ids = new List<string>();
        // The same id list is passed for both ref parameters.
        FSContourElement fs = new FSContourElement(JSON.JsonDecodeH(data), ref ids, ref ids);
        UpdateFromFS(fs, onDone);
    }

    public void UpdateFromFS(FSContourElement fs, Action onDone = null)
    {
        // An empty or missing point list falls back to Reset's default four-point profile instead
        // of leaving no polygon.
        if (fs.points != null && fs.points.Count > 0)
        {
            for (int i = 0; i < gos.Count; i++)
                Destroy(gos[i]);
            gos = new List<GameObject>();
            for (int i = 0; i < fs.points.Count; i++)
                AddNewPoint(fs.points[i], false);
        }
        else
            Reset();

        type = fs.type;

        width = fs.width;
        height = fs.height;
        length = fs.length;
        v_orientation = fs.v_orientation;
        h_orientation = fs.h_orientation;

        // A controlId of 0 means a new id is allocated; CloneThis relies on this to give the copy
        // its own id.
        id = (fs.controlId != 0) ? fs.controlId : POPObject.AllocateId;
        transform.localPosition = fs.ccPos;
        transform.localEulerAngles = fs.ccRot;
        includeToPlan = fs.includeToPlan;
        SetupOptions(fs.options);
        lot = CatalogObjectStatic.FindLotById(fs.lotid);
        snapedWall = myFloor.GetWall(fs.wallId);
        // Saved colours take priority over the lot's default sets; with an instance present,
        // materials are reapplied to it afterwards. onDone and CallOnObjectChange run only when
        // these coroutines finish, not when this method returns.
        if (fs.colors != null && fs.colors.Count > 0)
        {
            setsSetuped = true;
            CommonHelper.RunCoroutine(SetupColors(fs.colors, true), delegate ()
            {
                if (instanceGO != null)
                {
                    CommonHelper.RunCoroutine(SetupMatsTo(instanceGO, false), delegate ()
                    {
                        onDone?.Invoke();
                        CallOnObjectChange();
                    });
                }
                else
                {
                    onDone?.Invoke();
                    CallOnObjectChange();
                }
            });
        }
        else
            CommonHelper.RunCoroutine(SetupSets(lot), delegate () {
                onDone?.Invoke();
                CallOnObjectChange();
            });
        // Keeps the open editor's include-to-plan toggle in step when the loaded element is the
        // one being edited.
        if (ContourManager.handler.cont == this)
        {
            ContourManager.handler.includeToPlan.SetValue(includeToPlan);
        }
    }

    private void Start()
    {
        Material m = new Material(MaterialsManager.ShColoredUnlitTransparentTexture);
        // The quad is placed 0.3 above the element, with localScale set below to onPlanSize.
        counter = FUtilities.CreatePlane(transform.position + Vector3.up * onPlanSize.y, Vector3.forward, m, 0, "2D View", "Generic", 0.5f, 0.5f);
        counter.transform.parent = transform;
        counter.transform.localRotation = Quaternion.identity;
        gameObject.layer = counter.layer = LayerMask.NameToLayer("Furniture");
        counter.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", Color.white);
        counter.transform.localScale = onPlanSize;
        // MSHelper points back to this object so clicks on the quad reach the element.
        counter.AddComponent<MSHelper>().target = gameObject;

        // The box collider is added only after the lot texture has loaded. It is 0.3 on each axis,
        // centred at local y 0.5.
        CommonHelper.RunCoroutine(LoadAndSetupTexture(), delegate {
            BoxCollider c = gameObject.GetComponent<BoxCollider>();
            if (c == null)
                c = gameObject.AddComponent<BoxCollider>();
            c.size = onPlanSize;
            c.center = Vector3.up * 0.5f;
        }, false);
        // Runs last so the hidden-by-group state applies to the marker that now exists.
        ApplyVariables();
    }

    /// <summary>
    /// Parses a '|' separated list of key:value entries; for example "p:0,0,1,0|w:2" adds points
    /// (0,0) and (1,0) and sets width to 2. Keys t and sy are parsed into locals only.
    /// </summary>
    private void SetValue(string _val)
    {
        saveDefaultValue = _val;
        gos = new List<GameObject>();
        int _t = 0;
        float _y = 0;
        string[] vals = _val.Split('|');
        for (int i = 0; i < vals.Length; i++)
        {
            string[] p = vals[i].Split(':');
            if (p[0] == "p")
            {
                string[] points = p[1].Split(',');
                Vector2 pos = Vector2.zero;
                // Numbers are read in x,y pairs; a value that fails to parse keeps the previous
                // point's coordinate.
                for (int j = 0; j < points.Length; j += 2)
                {
                    float t = 0;
                    if (float.TryParse(points[j], out t))
                        pos.x = t;
                    if (float.TryParse(points[j + 1], out t))
                        pos.y = t;
                    // Points are placed with recountPos false, so x/y become local x/z directly.
                    AddNewPoint(pos, false);
                }
            }
            else if (p[0] == "t")
                int.TryParse(p[1], out _t);
            else if (p[0] == "sy")
                float.TryParse(p[1], out _y);
            else if (p[0] == "w")
                float.TryParse(p[1], out width);
            else if (p[0] == "h")
                float.TryParse(p[1], out height);
            else if (p[0] == "l")
                float.TryParse(p[1], out length);
        }
    }


    private IEnumerator LoadAndSetupTexture()
    {
        yield return StartCoroutine(lot.Preload(false));
        // The object may be destroyed while the lot preloads, so the marker is checked again after
        // the wait.
        if (counter == null)
            yield break;
        counter.GetComponent<Renderer>().sharedMaterial.SetTexture("_MainTex", lot.sourceTexture);
    }

    /// <summary>
    /// Reached by name through SendMessage in TryDragSelected, so renaming it silently stops group
    /// drags.
    /// </summary>
    private IEnumerator DragActivator(Vector3 d)
    {
        yield return StartCoroutine(DragCEIE(d));
        StopDraggingThis();
    }
    public void StopDraggingThis()
    {

    }
    public void TryDragSelected()
    {
        Vector3 dif = FUtilities.MouseRayToPlanePos;
        // With several objects selected, each is sent its own offset from the mouse point so the
        // group keeps its layout while dragged.
        if (MultiselectManager.SelectedMoreThanThis(this))
        {
            List<POPObject> mas = MultiselectManager.GetSelected;
            for (int i = 0; i < mas.Count; i++)
            {
                POPObject f = mas[i];
                if (f == null)
                    continue;
                f.SendMessage("DragActivator", f.transform.position - dif, SendMessageOptions.DontRequireReceiver);
            }
        }
        else
            StartCoroutine(DragActivator(transform.position - dif));
    }

    public override void StartDrag()
    {
        // The offset between the object and the mouse hit point keeps the grab point under the
        // cursor; y is zeroed so only the horizontal offset is kept.
        Vector3 last = transform.position - FUtilities.MouseRayToPlanePos;
        last.y = 0;
        StartCoroutine(DragCEIE(last));
    }
    public void StartDragFromCatalog()
    {
        StartCoroutine(DragCEIE(Vector3.zero));
    }
    void DragCE()
    {
        transform.position = FUtilities.MouseRayToPlanePos + Vector3.up * 0.6f;
    }

    /// <summary>
    /// Runs once per frame while the left button is held. d is added to the mouse hit point, so the
    /// object follows with that offset.
    /// </summary>
    public IEnumerator DragCEIE(Vector3 d)
    {
        InitURState();
        bool collidWithWallF = false;
        bool collidWithWallR = false;
        size = onPlanSize;
        // Probe directions come from the rotation at drag start, so snapping to one wall does not
        // turn the probes mid-drag.
        Vector3 saveForw = transform.forward, saveRight = transform.right;
        Vector3 newForw = saveForw;
        int wallLayerMask = FUtilities.GetMaskForLayers(new int[] { LayerMask.NameToLayer("Wall3D"), LayerMask.NameToLayer("2DWalls") });

        while (InputVCR.handler.GetMouseButton(0))
        {
            Vector3 last = FUtilities.MouseRayToPlanePos + d;
            raypos = new Vector3(last.x, 0, last.z);
            // Probes forward, then backward, up to glueCoef plus half the depth. A hit counts only
            // if its layer is in the wall mask and the right axis is not already snapped, so only
            // one axis can hold a snap at a time.
            if (FurnitureControl.FRayCastHit(new Ray(raypos, saveForw), new Ray(raypos + Vector3.up * transform.position.y, saveForw), UGlobalParameters.handler.glueCoef + size.z * 0.5f, out forwardHit, size))
            {
                // (bit & mask) == bit tests whether the hit collider's layer belongs to
                // wallLayerMask.
                int wallLayer2 = 1 << forwardHit.collider.gameObject.layer;
                if (((wallLayer2 & wallLayerMask) == wallLayer2) && collidWithWallR == false)
                    collidWithWallF = true;
            }
            else
              if (FurnitureControl.FRayCastHit(new Ray(raypos, -saveForw), new Ray(raypos + Vector3.up * transform.position.y, -saveForw), UGlobalParameters.handler.glueCoef + size.z * 0.5f, out forwardHit, size))
            {
                int wallLayer2 = 1 << forwardHit.collider.gameObject.layer;
                if (((wallLayer2 & wallLayerMask) == wallLayer2) && collidWithWallR == false)
                    collidWithWallF = true;
            }
            else
                collidWithWallF = false;

            // Same test along the right axis. It uses half the width for range, but the snap
            // offset below still uses half the depth.
            if (FurnitureControl.FRayCastHit(new Ray(raypos, saveRight), new Ray(raypos + Vector3.up * transform.position.y, saveRight), UGlobalParameters.handler.glueCoef + size.x * 0.5f, out rightHit, size))
            {
                int wallLayer2 = 1 << rightHit.collider.gameObject.layer;
                if (((wallLayer2 & wallLayerMask) == wallLayer2) && collidWithWallF == false)
                    collidWithWallR = true;
            }
            else
              if (FurnitureControl.FRayCastHit(new Ray(raypos, -saveRight), new Ray(raypos + Vector3.up * transform.position.y, -saveRight), UGlobalParameters.handler.glueCoef + size.x * 0.5f, out rightHit, size))
            {
                int wallLayer2 = 1 << rightHit.collider.gameObject.layer;
                if (((wallLayer2 & wallLayerMask) == wallLayer2) && collidWithWallF == false)
                    collidWithWallR = true;
            }
            else
                collidWithWallR = false;


            if (collidWithWallF)
            {
                center = new Vector3(forwardHit.point.x, transform.position.y, forwardHit.point.z);
                // The element sits half its depth in front of the wall along the wall normal; with
                // onPlanSize z 0.3 that is 0.15 from the hit point.
                last = center + forwardHit.normal * size.z * 0.5f;
                // newForw is not reset when the snap is lost, so after leaving a wall the element
                // keeps facing the last wall's normal.
                newForw = forwardHit.normal;
                snapedWall = forwardHit.collider.gameObject.GetComponent<UFWallsPlan>();
            }
            else
            if (collidWithWallR)
            {
                center = new Vector3(rightHit.point.x, transform.position.y, rightHit.point.z);
                last = center + rightHit.normal * size.z * 0.5f;
                newForw = rightHit.normal;
                snapedWall = rightHit.collider.gameObject.GetComponent<UFWallsPlan>();
            }
            else
            {
                snapedWall = null;
                // Unsnapped movement keeps the current height rather than the plane height.
                last.y = transform.position.y;
            }
            transform.position = last;
            transform.rotation = Quaternion.LookRotation(newForw, Vector3.up);

            if (collidWithWallF || collidWithWallR)
            {
                // While snapped, the 2D rotation is copied into the stored 3D euler used by
                // Build3D.
                UpdateEulerFor3DFrom2D();
            }
            yield return null;
        }
        // Pairs with InitURState at the start so the whole drag becomes one undo step.
        CheckAddUR();
        gameObject.SendMessage("OnEndDrag", SendMessageOptions.DontRequireReceiver);
    }

    public override void SimpleDrag(Vector3 pos)
    {
        base.SimpleDrag(pos);
        transform.localPosition = pos;
        // In 3D view the instance is moved along with the plan position.
        if (URGui.in3D)
        {
            Update3DPosition(Vector3.zero);
        }
    }

    void OnEndDrag()
    {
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

    public override void ChooseColor()
    {
        if (counter == null)
            return;
        if (msSelected)
        {
            // The marker tint is the only selection feedback here: the multi-select colour when
            // selected, white otherwise.
            counter.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", UGlobalParameters.handler.multiSelectColor);
        }
        else
        {
             counter.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", Color.white);
        }
    }

    void ShowEditDialog()
    {
        MultiselectManager.SetSelectWithUR(this);
    }

    void ShowSettingsBaloon()
    {
        MultiselectManager.SetSelectWithUR(this);
    }

    public override void UpdateEulerFor3D()
    {
        // Reads the built 3D instance, so instanceGO must exist.
        eulerOf3DObject = instanceGO.transform.eulerAngles;
    }

    void UpdateEulerFor3DFrom2D()
    {
        eulerOf3DObject = transform.eulerAngles;
    }

    public override void Select()
    {
        base.Select();
        CreateEditor();
    }

    public override void SelectMS()
    {
        // Selection is ignored outside SelectAndMove mode; grouped elements hand selection to
        // their group instead.
        if (MouseModeManager.currentMode != MouseMode.SelectAndMove)
            return;
        if (inGroup)
        {
            myGroup.SelectMS();
            return;
        }
        base.SelectMS();
    }

    public override void Unselect()
    {
        base.Unselect();
        ShowPoints(false);
        if (selectedGO != null)
            selectedGO = null;
    }

    public override void UnselectMS()
    {
        base.UnselectMS();
        // Clears the shared contour editor and hides the point markers.
        ContourManager.handler.cont = null;
        ContourManager.handler.contGUIObject.SetActive(false);
        ShowPoints(false);
    }

    public float overFloor = 0;

    public bool loaded = false;

    /// <summary>
    /// loaded stays false until materials finish applying, or until the build is abandoned. Any
    /// earlier instance is destroyed either way.
    /// </summary>
    public void Build3D()
    {
        loaded = false;
        splinePoints = new List<Vector3>();
        contourPoints = ExportPoints();
        switch (type)
        {
            case ContourType.Free:
                // Free: a straight segment of `length` along the element's right axis, centred on
                // it.
                splinePoints.Add(transform.localPosition + transform.right * 0.5f * length);
                splinePoints.Add(transform.localPosition - transform.right * 0.5f * length);
                break;
            case ContourType.OnRoom:
                RaycastHit h = new RaycastHit();
                // OnRoom: casts down onto the floor layer and follows that room's outline, raised
                // to the element's height; no room hit leaves the path empty.
                if (Physics.Raycast(new Ray(transform.localPosition, -Vector3.up), out h, 10000f, 1 << LayerMask.NameToLayer("floor")))
                {
                    Room room = h.collider.gameObject.GetPOPObject() as Room;
                    if (room != null)
                    {
                        for (int i = 0; i < room.realRightPoints.Count; i++)
                            splinePoints.Add(room.realRightPoints[i] + Vector3.up * transform.localPosition.y);
                    }
                }
                break;
            case ContourType.OnWall:
                if (snapedWall != null)
                {
                    if (snapedWall != null)
                    {
                        // The sign of the cross product's y picks the wall side the element stands
                        // on, and so which pair of wall corners forms the path. Curved walls
                        // produce no path.
                        bool left = Vector3.Cross(snapedWall.EndPointWithShift - snapedWall.StartPointWithShift, transform.position - snapedWall.StartPointWithShift).y > 0;
                        if (!snapedWall.curve)
                            if (left)
                            {
                                splinePoints.Add(snapedWall.p1 + Vector3.up * transform.localPosition.y);
                                splinePoints.Add(snapedWall.p4 + Vector3.up * transform.localPosition.y);
                            }
                            else
                            {
                                splinePoints.Add(snapedWall.p3 + Vector3.up * transform.localPosition.y);
                                splinePoints.Add(snapedWall.p2 + Vector3.up * transform.localPosition.y);
                            }
                    }
                }
                break;
        }

        if (instanceGO != null)
            Destroy(instanceGO);

        // A path needs 2 points and a profile needs 3; otherwise no mesh is built and loaded is
        // set true so waiting code does not hang.
        if (splinePoints.Count < 2 || contourPoints.Count < 3)
        {
            Debug.LogWarning("Contour build error!");
            loaded = true;
            return;
        }

        instanceGO = new GameObject("ContourElement_" + id);
        instanceGO.transform.localPosition = transform.localPosition;
        // The Free rotation is applied before vertices are converted to local space, so the mesh
        // is built relative to the 2D rotation.
        if (type == ContourType.Free)
            instanceGO.transform.rotation = transform.rotation;

        // Adds the turn sign of every corner; a positive total means mostly left turns. For the
        // square (0,0),(1,0),(1,1),(0,1) every cross z is +1, a = 4, and the list is reversed into
        // the opposite winding before meshing.
        float a = 0f;
        for (int i = 0; i < contourPoints.Count; i++)
        {
            Vector3 para = contourPoints[TriangulatorD.GetCircleIndex(i - 1, contourPoints.Count)];
            Vector3 curr = contourPoints[(i)];
            Vector3 next = contourPoints[TriangulatorD.GetCircleIndex(i + 1, contourPoints.Count)];
            Vector3 ab = curr - para;
            Vector3 bc = next - curr;
            float sum = Vector3.Cross(ab.normalized, bc.normalized).z;
            a += Mathf.Sign(sum);
        }
        if (a > 0)
            contourPoints.Reverse();
        Mesh msh = GUtilities.BuildContourElementByPoints(splinePoints, contourPoints);
        Vector3[] verts = msh.vertices;
        // Vertices are converted from world space into the instance's local space so they follow
        // its transform.
        for (int i = 0; i < verts.Length; i++)
            verts[i] = instanceGO.transform.InverseTransformPoint(verts[i]);
        msh.vertices = verts;
		msh.RecalculateBounds();
		msh.RecalculateNormals ();

        // After meshing, the Free instance is turned to the stored 3D euler, which DragCEIE and
        // UpdateEulerFor3D keep.
        if (type == ContourType.Free)
            instanceGO.transform.rotation = Quaternion.Euler(eulerOf3DObject);

        instanceGO.layer = LayerMask.NameToLayer("3DMoveObjects");
        instanceGO.AddComponent<MeshRenderer>().SetSharedMaterialContainer(MaterialsManager.GenerateMaterialFromProps());
        instanceGO.AddComponent<Reference22D>().object2D = gameObject;
        instanceGO.AddComponent<POPObjectPart>().myPObject = this;
        instanceGO.AddComponent<MeshFilter>().sharedMesh = msh;
        GUtilities.SetWorldMapping(instanceGO);

        // One colourable slot with id contour_element covers the whole mesh.
        MaterialSetter ms = instanceGO.AddComponent<MaterialSetter>();
        ms.confs = new List<MeshMatConfig>();
        MeshMatConfig conf = new MeshMatConfig();
        conf.canBeColored = true;
        conf.caption = "Material";
        conf.id = "contour_element";
        conf.mr = instanceGO.GetComponent<Renderer>() as MeshRenderer;
        ms.confs.Add(conf);

        instanceGO.AddComponent<ShowHintClickMe>();
        instanceGO.AddComponent<MeshCollider>();
        CommonHelper.RunCoroutine(SetupMatsTo(instanceGO, false), delegate () { loaded = true; });
        myFloor.Place3DObjectUnderThis(instanceGO, false);
        instanceGO.SetActive(!HiddenByGroup);
    }

    void OnDrawGizmos()
    {
        // Editor-only drawing for Free: each path point is drawn with the profile laid out on the
        // element's forward/up plane.
        if (splinePoints == null || contourPoints == null)
            return;
        if (type == ContourType.Free)
            for (int i = 0; i < splinePoints.Count; i++)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawSphere(splinePoints[i], 0.01f);
                if (i > 0)
                    Gizmos.DrawLine(splinePoints[i], splinePoints[i - 1]);
                Gizmos.color = Color.gray;
                for (int j = 0; j < contourPoints.Count; j++)
                {
                    Vector3 from = splinePoints[i] + transform.forward * contourPoints[j].x + transform.up * contourPoints[j].y;
                    Vector3 to = splinePoints[i] + transform.forward * contourPoints[TriangulatorD.GetCircleIndex(j + 1, contourPoints.Count)].x + transform.up * contourPoints[TriangulatorD.GetCircleIndex(j + 1, contourPoints.Count)].y;
                    Gizmos.DrawSphere(from, 0.01f);
                    Gizmos.DrawLine(from, to);
                }
            }
    }

    protected override async Task ResetTransformationToDefault()
    {
        // Replays the last SetValue input as the default shape.
        SetValue(saveDefaultValue);
    }

    void CloneThisManWShift(Vector3 shift)
    {
        StartCoroutine(CloneThis(shift));
    }

    void CloneThisMan()
    {
        StartCoroutine(CloneThis());
    }

    IEnumerator CloneThis()
    {
        yield return StartCoroutine(CloneThis(Vector3.zero));
    }

    IEnumerator CloneThis(Vector3 shift, bool _selectAfterDrag = true)
    {
        // The clone copies this element's state with controlId 0, so UpdateFromFS gives it a new
        // id. It then waits a frame, copies materials, and goes straight into a drag from the
        // mouse position.
        ContourControl cc = myFloor.myFlat.currentFloor.AddContourElement(lot, true);
        if (cc != null)
        {
            FSContourElement cloneFs = SerializeToFS();
            cloneFs.controlId = 0;
            cc.UpdateFromFS(cloneFs, null);
            cc.transform.position = (Vector3.up * transform.position.y + (shift)) + FUtilities.MouseRayToPlanePos;
            cc.transform.rotation = transform.rotation;
            yield return null;
			cc.SetMatsOFFurniture (GetMatsOfFurniture ());
			yield return StartCoroutine (cc.DragCEIE (Vector3.up * transform.position.y + (shift)));
            yield return null;
            // The clone is selected after the drag unless the view is 3D.
            if (_selectAfterDrag && !URGui.in3D)
                MultiselectManager.SetSelectWithUR(cc);
        }
        else
            Debug.LogError("Can't create clone of contour control!");
    }

    public override void DestroyThis()
    {
        base.DestroyThis();
        // Removes the element from its floor before destroying the point markers, the 3D instance
        // and the object itself.
        myFloor.RemoveCountourElement(this);
        if (gos != null)
            for (int i = 0; i < gos.Count; i++)
                Destroy(gos[i]);

        gos = new List<GameObject>();

        if (instanceGO != null)
            Destroy(instanceGO);

        if (MultiselectManager.Selected == this)
            MultiselectManager.Unselect();
        Destroy(gameObject);
    }

    public void DestroyThisMan()
    {
        ContourManager.handler.cont = null;
        ContourManager.handler.contGUIObject.SetActive(false);
        // Undo records are inserted as unselect first, then removal, ahead of the actual destroy.
        if (MultiselectManager.Selected == this)
            UndoRedo.InsertIntoUndoRedo(new URUnSelectObject(this));
        UndoRedo.InsertIntoUndoRedo(new URRemovePOPObj(this));
        DestroyThis();
    }

    public void DestroyThisManWithOutRecalc()
    {
        DestroyThisMan();
    }

    public void CreateEditor()
    {
        // Does nothing without a ContourManager. Otherwise it becomes the edited contour and its
        // point markers are shown.
        if (ContourManager.handler == null)
            return;
        ContourManager.handler.cont = this;
        ShowPoints(true);
        ContourManager.handler.ShowContGUI();
    }

    public void Reset()
    {
        InitURState();
        selectedGO = null;
        for (int i = 0; i < gos.Count; i++)
            Destroy(gos[i]);
        gos = new List<GameObject>();
        // Default profile with recountPos true. With width and height 1, (0,-0.2) goes to local
        // (-5,0,3) and (0.5,0) to (0,0,5).
        AddNewPoint(new Vector2(0f, -0.2f));
        AddNewPoint(new Vector2(0f, 0f));
        AddNewPoint(new Vector2(0.5f, 0f));
        AddNewPoint(new Vector2(0.5f, -0.2f));
        CheckAddUR();
    }

    public void AddPoints(List<Vector2> _p)
    {
        for (int i = 0; i < _p.Count; i++)
        {
            AddNewPoint(_p[i]);
        }
    }


    public List<GameObject> gos = new List<GameObject>();
    public GameObject selectedGO;

    public int selectedPoint = -1;

    private Triangulator tr = new Triangulator();

    /// <summary>
    /// Leaves the selection unchanged when the transform is not one of this element's markers.
    /// </summary>
    public void Selectpoint(Transform _p)
    {
        if (_p == null)
            return;
        for (int i = 0; i < gos.Count; i++)
        {
            if (gos[i].transform == _p)
            {
                selectedGO = gos[i];
                break;
            }
        }
    }

    public void DeleteGO(GameObject go)
    {
        if (!gos.Contains(go))
            return;
        // At least three points are always kept, so the profile stays a polygon.
        if (gos.Count > 3)
        {
            gos.Remove(go);
            Destroy(go);
            if (selectedGO == go)
                selectedGO = null;
            Triangulate();
        }
        else
            UITHintManager.ShowHintFromTranslation("not enough points");
    }

    public void Triangulate()
    {
        // Indices in tris refer to positions in gos, so this must rerun after any insert or
        // removal.
        if (gos.Count < 3)
            return;
        List<Vector2> list = new List<Vector2>();
        for (int i = 0; i < gos.Count; i++)
        {
            list.Add(new Vector2(gos[i].transform.position.x, gos[i].transform.position.z));
        }
        tris = tr.Triangulate(list);
    }
    private int[] tris;

    /// <summary>
    /// Draws the filled triangulation at 0.2 alpha, then a thin quad for every edge, including the
    /// closing edge from last back to first. Quads are 0.02 below the markers and as wide as the
    /// marker scale times 0.1 on each side.
    /// </summary>
    public void DrawLines()
    {
        if (gos.Count < 2)
            return;
        GL.Begin(GL.TRIANGLES);
        GL.Color(new Color(UGlobalParameters.handler.selectedColor.r, UGlobalParameters.handler.selectedColor.g, UGlobalParameters.handler.selectedColor.b, 0.2f));
        if (tris != null)
            for (int i = 0; i < tris.Length; i++)
                GL.Vertex(gos[tris[i]].transform.position);
        GL.End();
        GL.Begin(GL.QUADS);
        GL.Color(new Color(UGlobalParameters.handler.wallColor.r, UGlobalParameters.handler.wallColor.g, UGlobalParameters.handler.wallColor.b, 0.2f));
        if (gos.Count > 0)
        {
            Vector3 dir;
            for (int i = 0; i<gos.Count-1; i++)
            {
                dir = Vector3.Cross(gos[i + 1].transform.position - gos[i].transform.position, Vector3.up).normalized * gos[i].transform.localScale.x * 0.1f;
                GL.Vertex(gos[i].transform.position - Vector3.up * 0.02f + dir);
                GL.Vertex(gos[i].transform.position - Vector3.up * 0.02f - dir);
                GL.Vertex(gos[i+1].transform.position - Vector3.up * 0.02f - dir);
                GL.Vertex(gos[i+1].transform.position - Vector3.up * 0.02f + dir);
            }
            dir = Vector3.Cross(gos[gos.Count-1].transform.position - gos[0].transform.position, Vector3.up).normalized * gos[0].transform.localScale.x * 0.1f;
            GL.Vertex(gos[0].transform.position - Vector3.up * 0.02f + dir);
            GL.Vertex(gos[0].transform.position - Vector3.up * 0.02f - dir);
            GL.Vertex(gos[gos.Count - 1].transform.position - Vector3.up * 0.02f - dir);
            GL.Vertex(gos[gos.Count - 1].transform.position - Vector3.up * 0.02f + dir);
        }
        GL.End();
    }

    public void ShowPoints(bool _show)
    {
        for (int i = 0; i < gos.Count; i++)
            gos[i].SetActive(_show);
    }

    /// <summary>
    /// Labels the two edges next to the selected point, wrapping to the other end for the first and
    /// last points. Lengths are multiplied by 0.1, so a distance of 10 shows as "1.00".
    /// </summary>
    public void DrawSizes(TextMeshPro _l, TextMeshPro _r)
    {
        if (gos == null || gos.Count == 0)
            return;
        int idx = gos.IndexOf(selectedGO);
        if (idx == 0)
        {
            _l.transform.position = Vector3.Lerp(selectedGO.transform.position, gos[gos.Count - 1].transform.position, 0.5f);
            _l.text = ((selectedGO.transform.position - gos[gos.Count - 1].transform.position).magnitude * 0.1f).ToString("f2");
            _r.transform.position = Vector3.Lerp(selectedGO.transform.position, gos[1].transform.position, 0.5f);
            _r.text = ((selectedGO.transform.position - gos[1].transform.position).magnitude * 0.1f).ToString("f2");
        }
        else if (idx == gos.Count - 1)
        {
            _l.transform.position = Vector3.Lerp(selectedGO.transform.position, gos[gos.Count - 2].transform.position, 0.5f);
            _l.text = ((selectedGO.transform.position - gos[gos.Count - 2].transform.position).magnitude * 0.1f).ToString("f2");
            _r.transform.position = Vector3.Lerp(selectedGO.transform.position, gos[0].transform.position, 0.5f);
            _r.text = ((selectedGO.transform.position - gos[0].transform.position).magnitude * 0.1f).ToString("f2");
        }
        else
        {
            _l.transform.position = Vector3.Lerp(selectedGO.transform.position, gos[idx - 1].transform.position, 0.5f);
            _l.text = ((selectedGO.transform.position - gos[idx - 1].transform.position).magnitude * 0.1f).ToString("f2");
            _r.transform.position = Vector3.Lerp(selectedGO.transform.position, gos[idx + 1].transform.position, 0.5f);
            _r.text = ((selectedGO.transform.position - gos[idx + 1].transform.position).magnitude * 0.1f).ToString("f2");
        }
        _l.transform.localScale = new Vector3(selectedGO.transform.localScale.x * 0.25f, selectedGO.transform.localScale.x * 0.25f, 1f);
        _r.transform.localScale = new Vector3(selectedGO.transform.localScale.x * 0.25f, selectedGO.transform.localScale.x * 0.25f, 1f);
    }

    public float width = 1f;

    public float height = 1f;

    Vector3 OnPlanePos(Vector2 _pos)
    {
        // Inverse of ExportPoints. With width 1, x 0.5 maps to 0.5*10-5 = 0, and ExportPoints maps
        // 0 back to (0+5)*0.1 = 0.5.
        return new Vector3(_pos.x / width * 10f - 5f, 0, _pos.y / height * 10f + 5f);
    }

    public ContourType type = ContourType.OnRoom;

    public Bounds realSize
    {
        get
        {
            // Expects at least one marker, since it starts from gos[0].
            Bounds b = new Bounds(gos[0].transform.position, Vector3.zero);
            for (int i = 1; i < gos.Count; i++)
                b.Encapsulate(gos[i].transform.position);
            return b;
        }
    }

    float currScale = 1f;

    public UnityEngine.Rect boxRect;

	public bool camOnMe = false;

    public void RecountGosScale(Camera cam)
    {
        if (gos != null)
        { 
            // Scales markers by orthographic size over the box width so they keep their on-screen
            // size; with size 5 and width 300 the scale is 0.5.
            currScale = cam.orthographicSize * 30f / boxRect.width;
            for (int i = 0; i < gos.Count; i++)
                gos[i].transform.localScale = new Vector3(currScale, 0.01f, currScale);
        }
    }
    /// <summary>
    /// Tests the click against a band around each edge, half-width marker scale times 0.2, and
    /// inserts the point between that edge's ends. If no edge matches, the selection is cleared.
    /// </summary>
    public void TryAddNewPoint(Vector2 _pos)
    {
        for (int i = 0; i < gos.Count - 1; i++)
        {
            List<Vector2> poss = new List<Vector2>();
            Vector2 d = (new Vector2(gos[i + 1].transform.position.x, gos[i + 1].transform.position.z) - new Vector2(gos[i].transform.position.x, gos[i].transform.position.z)).normalized * gos[i].transform.localScale.x * 0.2f;
            // Rotating (x,y) to (y,-x) gives the edge normal that widens the band.
            d = new Vector2(d.y, -d.x);
            poss.Add(new Vector2(gos[i].transform.position.x, gos[i].transform.position.z) - d);
            poss.Add(new Vector2(gos[i + 1].transform.position.x, gos[i + 1].transform.position.z) - d);
            poss.Add(new Vector2(gos[i + 1].transform.position.x, gos[i + 1].transform.position.z) + d);
            poss.Add(new Vector2(gos[i].transform.position.x, gos[i].transform.position.z) + d);
            if (poss.PointInRect(_pos))
            {
                AddNewPoint(_pos, i + 1, false);
                return;
            }
        }
        // The closing edge from last to first is tested last; appending at the end places the
        // point between those two.
        List<Vector2> posse = new List<Vector2>();
        Vector2 last = (new Vector2(gos[0].transform.position.x, gos[0].transform.position.z) - new Vector2(gos[gos.Count - 1].transform.position.x, gos[gos.Count - 1].transform.position.z)).normalized * gos[0].transform.localScale.x * 0.2f;
        last = new Vector2(last.y, -last.x);
        posse.Add(new Vector2(gos[gos.Count - 1].transform.position.x, gos[gos.Count - 1].transform.position.z) - last);
        posse.Add(new Vector2(gos[0].transform.position.x, gos[0].transform.position.z) - last);
        posse.Add(new Vector2(gos[0].transform.position.x, gos[0].transform.position.z) + last);
        posse.Add(new Vector2(gos[gos.Count - 1].transform.position.x, gos[gos.Count - 1].transform.position.z) + last);
        if (posse.PointInRect(_pos))
        {
            AddNewPoint(_pos, false);
            return;
        }
        selectedGO = null;
    }

    public void AddNewPoint(Vector2 _pos, int _idx)
    {
        AddNewPoint(_pos, _idx, true);
    }

    public void AddNewPoint(Vector2 _pos)
    {
        AddNewPoint(_pos, gos.Count, true);
    }
    public void AddNewPoint(Vector2 _pos, bool _recountPos)
    {
        AddNewPoint(_pos, gos.Count, _recountPos);
    }
    public void AddNewPoint(Vector2 _pos, int _idx1, bool _recountPos)
    {
        // Profiles are capped at 20 points; the hint is shown only in the web player. Triangulate
        // runs whether or not a point was added, and a new point becomes the selection.
        if (gos.Count < 20)
        {
            GameObject go1 = MonoBehaviour.Instantiate<GameObject>(ContourManager.handler.point);
            go1.transform.parent = ContourManager.handler.transform.parent;
            if (_recountPos)
            {
                go1.transform.localPosition = OnPlanePos(_pos);
            }
            else
            {
                go1.transform.localPosition = new Vector3(_pos.x, 0f, _pos.y);
            }
            gos.Insert(_idx1, go1);
            Selectpoint(go1.transform);
        }
        else
        {
            if (CApplication.IsWebPlayer)
                UITHintManager.ShowHintFromTranslation("too many points");
        }
        Triangulate();
    }

    public List<Vector2> ExportPoints()
    {
        List<Vector2> gos1 = new List<Vector2>();
        for (int i = 0; i < gos.Count; i++)
        {
            // Maps marker positions to profile coordinates in the width/height scale used by
            // Build3D.
            gos1.Add(new Vector2((gos[i].transform.position.x + 5f) * width * 0.1f, (gos[i].transform.position.z - 5f) * height * 0.1f));
        }
        return gos1;
    }
}
