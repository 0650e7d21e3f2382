/*
 * Places a light source on a floor plan and keeps its two views in step: a small textured marker
 * plane for the 2D plan, and an optional 3D instance that is either a loaded model or a generated
 * rect or disc mesh with outline lines. Awake builds the marker; the Start coroutine waits for the
 * texture, adds the collider and builds the 3D view when 3D mode is on. LightSize is the shared
 * size state: setting it stores an option and redraws the lines, and UpdateParams turns it into
 * the 3D view's scale. Dragging runs through DragCEIE, which follows the mouse until release and
 * feeds undo commands. Saving and loading go through FSLightSource, and UpdateFromFS reapplies
 * options, colors and size.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;

public class LightSourceControl : SurfacedObject
{
    /// <summary>
    /// Material container for the generated rect/disc mesh, set in CreateMeshByType; it stays null
    /// for Model lights, so DummyColor and UpdateDummyMaterialColor skip it there.
    /// </summary>
    MaterialContainer dummyMaterial;
    /// <summary>
    /// Spread outline drawn on instanceGO; its points are rebuilt by UpdateDummyLinePoints, and
    /// while it is null both that method and the gizmo toggling in Update do nothing.
    /// </summary>
    UI3DLines dummyContour;
    /// <summary>
    /// Lines drawn by pairs on a child of instanceGO: corner-to-spread connectors plus the short
    /// stub pointing down from the centre.
    /// </summary>
    UI3DLines dummyLines;

    /// <summary>
    /// Set false at the start of Build3D and true when it ends, including the early exit when the
    /// model source is missing.
    /// </summary>
    public bool loaded = false;
    /// <summary>
    /// Height above the floor, not counting the room's shiftUp; SetupOverFloor adds that shift to
    /// get the world y, and UpdateOF(float) removes it again.
    /// </summary>
    float overFloor;

    // Materials
    public Color DummyColor
    {
        set
        {
            // Setter only; each target is null-checked because the mesh material and both line
            // sets exist only after Build3D has run for a non-model light.
            if (dummyMaterial != null) dummyMaterial.color = value;

            if (dummyContour != null)
            {
                dummyContour.color = value;
            }
            if (dummyLines != null)
            {
                dummyLines.color = value;
            }
        }
    }

    public override bool FlipableInGroup { get { return true; } }

    #region Variables
    private Vector3 lightSize = Vector3.one;
    public Vector3 LightSize
    {
        get { return lightSize;}
        set
        {
            // Order matters: store the field, write it as an option with four decimals, e.g. (1.5,
            // 0.1, 2) becomes "(1.5000, 0.1000, 2.0000)", then redraw the gizmo lines. The marker
            // and the 3D scale are not touched here; SetupSize does that.
            lightSize = value;
            SetOption("s_LightSize", value.ToString("f4"));
            UpdateDummyLinePoints();
        }
    }
    /// <summary>
    /// Base-class sizing reads the light's own size instead of any mesh bounds.
    /// </summary>
    public override Vector3 Size { get { return LightSize; } }

    public override bool IsLight { get { return true; } }
    public override bool CanRotateInMultiselect { get { return true; } }
    public override bool CanAddToFavorite
    {
        get
        {
            // A grouped light can't be added to favorites on its own.
            if(inGroup)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
    public override bool Groupable { get { return true; } }
    #endregion Variables

    GameObject counter;

    #region MonoBehaviour
    void Awake()
    {
        // Must come before onPlanSize is read below; with type None, onPlanSize gives 0.1 on each
        // axis, so the marker starts 0.1 units above the object.
        LightSettingsData = new LightSettings(this, LightSourceType.None);

        Material counterMat = new Material(MaterialsManager.ShColoredUnlitTransparentTexture);

        counter = FUtilities.CreatePlane(transform.position + Vector3.up * onPlanSize.y,
            Vector3.forward, counterMat, 0, "2D View", "Generic", 0.5f, 0.5f);

        MeshFilter mf = counter.GetComponent<MeshFilter>();

        // The mesh name gets the prefix only when the plane really has a filter and mesh, so a
        // plane without them causes no null reference.
        if (mf != null && mf.sharedMesh != null)
            mf.sharedMesh.name = "dont_destroy_" + mf.sharedMesh.name;

        counter.transform.parent = this.transform;
        counter.transform.localRotation = Quaternion.identity;
        // The object and its marker share the Furniture layer, so both are picked like furniture.
        this.gameObject.layer = counter.layer = LayerMask.NameToLayer("Furniture");
        // Starts white; ChooseColor in Start and on hover replaces this tint with the preview or
        // selection color.
        counter.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", Color.white);
        counter.transform.localScale = onPlanSize;

        counter.AddComponent<MSHelper>().target = this.gameObject;
    }

    BoxCollider bCol;

    Transform lightDummy;
    Transform viewTr;
    Transform lightDummy2D;

    /// <summary>
    /// The texture preload is awaited first, so the collider, the 2D direction dummy and the 3D
    /// view only appear once the marker texture is set.
    /// </summary>
    IEnumerator Start()
    {
        yield return LoadAndSetupTexture();
        bCol = gameObject.GetComponent<BoxCollider>();
        if (bCol == null)
        {
            bCol = this.gameObject.AddComponent<BoxCollider>();
        }
        // Centre at half height; Update2DView then sets the collider size to onPlanSize.
        bCol.center = Vector3.up * 0.5f;

        lightDummy2D = new GameObject("LightDummy2D").transform;
        lightDummy2D.parent = transform;
        lightDummy2D.localPosition = Vector3.zero;
        // A 90° turn about X points the dummy's forward straight down and lays its right/up axes
        // flat, which the rect and disc gizmos draw in.
        lightDummy2D.localRotation = Quaternion.Euler(90f, 0f, 0f);

        // Color, name and group visibility are applied before sizing the marker, using the options
        // loaded so far.
        ChooseColor ();
        UpdateName();
        ApplyVariables ();
        Update2DView();

        // In 2D mode no 3D instance is built here; ApplyVariables can build it later when the
        // object is shown again in 3D.
        if (URGui.in3D)
            StartCoroutine(Build3D());
    }

    /// <summary>
    /// Marker plane and click collider share one size, so what is drawn on the plan matches what
    /// can be clicked.
    /// </summary>
    void Update2DView()
    {
        if (counter != null)
            counter.transform.localScale = onPlanSize;
        if (bCol != null)
            bCol.size = onPlanSize;
    }

    /// <summary>
    /// Model lights show their real footprint; rect and disc lights show a fixed 0.1 marker, e.g. a
    /// 2×1 rect still gets a 0.1 cube.
    /// </summary>
    Vector3 onPlanSize
    {
        get
        {
            return LightSettingsData.Type == LightSourceType.Model ? LightSize : Vector3.one * 0.1f;
        }
    }

    void UpdateCounterSize()
    {
        Update2DView();
    }

    /// <summary>
    /// A value under the lowercase key "s_lightSize" holds a Vector2 and is moved to "s_LightSize"
    /// as a Vector3 with y 0.1, e.g. "(2, 3)" becomes (2, 0.1, 3); the old key is then deleted.
    /// </summary>
    void InitOptions()
    {
        if(HasOption("s_lightSize"))
        {
            Vector2 LS2 = GetOption("s_lightSize", "(1, 1)").ParseVector2(Vector2.one);
            SetOption("s_LightSize", new Vector3(LS2.x, 0.1f, LS2.y).ToString("f4"));
            DeleteOption("s_lightSize");
        }

        // Writes the field directly rather than LightSize, so the option is not rewritten and the
        // lines are not redrawn; "(1, 1, 1)" is used when the option is missing.
        lightSize = GetOption("s_LightSize", "(1, 1, 1)").ParseVector();
    }

    public override void ApplyVariables ()
	{
        base.ApplyVariables();
        // Acts only when the marker's active state matches HiddenByGroup, i.e. is out of step:
        // hidden but active, or shown but inactive. Otherwise nothing changes.
        if (counter != null && counter.activeSelf == HiddenByGroup)
        {
            Collider col = GetComponent<Collider>();
            if (col != null) col.enabled = !HiddenByGroup;

            counter.SetActive (!HiddenByGroup);
			ActivateInstanceGO (!HiddenByGroup);
            // A light shown again in 3D without an instance gets one built now.
            if (URGui.in3D && instanceGO == null && !HiddenByGroup)
                StartCoroutine(Build3D());
        }
    }

    IEnumerator LoadAndSetupTexture()
    {
        yield return StartCoroutine(lot.Preload());
        // The marker may be destroyed while the preload is in progress; the texture is applied
        // only if it still exists.
        if (counter == null) yield break;
        counter.GetComponent<Renderer>().sharedMaterial.SetTexture("_MainTex", lot.sourceTexture);
    }

    void ApplyLightColor()
    {
        // Color comes from the options, so reapplying them is all this does.
        InitOptions();
    }

    public void SetupOverFloor(float _of)
    {
        overFloor = _of;
        // World y is shiftUp plus the given height, clamped to ±1000; e.g. shiftUp 3 and _of 0.5
        // give y 3.5. Without a room the height is used as is.
        transform.position = new Vector3(transform.position.x, Mathf.Clamp(myRoom == null ? _of : myRoom.shiftUp + _of, -1000f, 1000f), transform.position.z);
        Update3D(Vector3.zero);
    }

    public void UpdateOF()
	{
        // Uses the local y as the height to convert.
        UpdateOF(this.transform.localPosition.y);
    }

	public void UpdateOF(float _of)
	{
        // Inverse of SetupOverFloor: y 3.5 with shiftUp 3 stores overFloor 0.5.
        overFloor = myRoom == null ? _of : _of - myRoom.shiftUp;
    }
    #endregion MonoBehaviour

    #region Update Functions

    Transform FurnitureTransform
    {
        get
        {
            // The 3D instance when it exists, otherwise this 2D object.
            return instanceGO != null ? instanceGO.transform : transform;
        }
    }


    public override void Update3D()
    {
        base.Update3D();
        Update3D(Vector3.zero);
    }

    public void Update3D (Vector3 offset)
	{
        if (instanceGO != null)
		{
			// The instance copies this object's local position plus the offset, and its rotation
			// comes from the stored 3D euler angles rather than the 2D yaw.
			instanceGO.transform.localPosition = transform.localPosition + offset;
			instanceGO.transform.rotation = Quaternion.Euler(eulerOf3DObject);
		}
	}

    void SetupSize(Vector3 _s)
    {
        // The setter stores and redraws lines; the next two calls rescale the 3D view and resize
        // the marker and collider.
        LightSize = _s;
		UpdateParams();
		UpdateCounterSize();
    }

    void SetupHeight(Vector3 _s)
    {
       SetupSize(_s);
    }

    public void SetDontCutValue(bool _dontCut)
	{
        DontCut = _dontCut;
    }
	 

    public override void UpdateEulerFor3D()
    {
        // Takes the full 3D angles from the instance when it exists, otherwise from the 2D
        // transform.
        if (instanceGO != null)
            eulerOf3DObject = instanceGO.transform.eulerAngles;
        else
            UpdateEulers();
    }

    public void UpdateEulers()
    {
        eulerOf3DObject = transform.eulerAngles;
    }

    void UpdateSizes()
    {
        UpdateEulers();
    }

    public override void Update2DFrom3D()
    {
        // Without a 3D instance there is nothing to copy back.
        if (instanceGO == null) return;
        Update2DFrom3D(instanceGO.transform.localPosition, instanceGO.transform.localEulerAngles);
    }

    public void Update2DFrom3D(Vector3 pos, Vector3 eul)
    {
        // Only the yaw is kept on the 2D transform: eul (10, 45, 0) gives a 45° turn about up.
        transform.rotation = Quaternion.AngleAxis(eul.y, Vector3.up);

        transform.localPosition = pos;
        overFloor = transform.localPosition.y;
        // A group's bounds depend on its members, so a grouped light asks its group to refresh
        // after moving.
        if (inGroup && myGroup != null)
            myGroup.UpdateSize(true);
    }
    #endregion Update Functions

    #region Drag Functions


    public override void StartDrag()
    {
        TryDragSelected();
    }

    public override void SimpleDrag(Vector3 pos)
    {
        base.SimpleDrag(pos);
        transform.localPosition = pos;
        if (URGui.in3D) Update3DPosition(Vector3.zero);
    }

    public void TryDragSelected()
    {
        // Each dragged object keeps its offset from the mouse hit point, so several selected
        // objects move together without jumping to the cursor.
        Vector3 mousePos = FUtilities.MouseRayToPlanePos;
        if (MultiselectManager.SelectedMoreThanThis(this))
        {
            var list = MultiselectManager.GetSelected;
            for (int i = 0; i < list.Count; i++)
            {
                var sel = list[i];
                // Each selected object receives the drag with its own offset; objects without a
                // DragActivator ignore the message.
                if (sel != null)
                    ((POPObject)sel).SendMessage("DragActivator", sel.transform.localPosition - mousePos, SendMessageOptions.DontRequireReceiver);
            }
        }
        else
            StartCoroutine(DragActivator(transform.localPosition - mousePos));
    }

    /// <summary>
    /// Remembers the start position and the selection commands, runs the drag, and records undo
    /// only if the object moved more than 0.01 units; a 0.005 move leaves no undo entry.
    /// </summary>
    IEnumerator DragActivator(Vector3 d)
    {
        URList urs = new URList();
        Vector3 oldPos = transform.localPosition;
        urs.Add(new URList(MultiselectManager.CheckAddSelect(this)));
        yield return StartCoroutine(DragCEIE(d, urs));

        if ((transform.localPosition - oldPos).magnitude > 0.01f)
        {
            var oneCommand = new URMoveContour(this, oldPos) as ICommand;
            if (urs.commands != null)
            {
                urs.Add(oneCommand);
                oneCommand = urs;
            }

            UndoRedo.InsertIntoUndoRedo(oneCommand);
        }

        StopDraggingThis();
    }
    public void StartDragThis(Vector3 _delta)
    {
        Vector3 mPos = FUtilities.MouseRayToPlanePos;
        // Adds the height between the object and the mouse plane hit to the offset, e.g. object y
        // 2 and hit y 0 add 2, so the drag keeps the current height.
        StartCoroutine(DragActivator(_delta + Vector3.up * (transform.position.y - mPos.y)));
    }
    public void StopDraggingThis()
    {

    }

    public void StartDragFromCatalog()
    {
        StartCoroutine(StartDragFromCatalogIE());
    }

    bool fromCat = false;

    IEnumerator StartDragFromCatalogIE()
    {
        // While set, DragCEIE moves the light even outside SpaceLimiter; the up offset keeps it
        // overFloor above the mouse plane.
        fromCat = true;
        yield return DragCEIE(Vector3.up * overFloor);
        fromCat = false;

        // A light dropped outside the limits is destroyed; otherwise adding and selecting are
        // recorded as one undo step.
        if(IsOutOfLimit)
        {
            DestroyThis();
        }
        else
        {
            List<ICommand> cmd = null;
            // In 2D the light itself is selected; in 3D the selection goes through its instance.
            if (URGui.in2D) 
                cmd = MultiselectManager.CheckAddSelect(this, false);
            else
                cmd = MultiselectManager.SelectObject(instanceGO);

            // The add command goes first in the list, before the selection commands.
            cmd.Insert(0, new URAddPOPObj(this, true));
            UndoRedo.InsertIntoUndoRedo(new URList(cmd));
        }
    }

    /// <summary>
    /// Works in two phases: while the button is held it waits for the mouse to move, and if
    /// released without moving it ends without moving the object. Then it follows the mouse each
    /// frame until release.
    /// </summary>
    public IEnumerator DragCEIE(Vector3 d, URList urs = null)
    {
        bool mousemoved = false;
        Vector3 mpos = InputVCR.handler.mousePosition;

        Vector3 savePosC = transform.localPosition;
        Vector3 saveEuler = eulerOf3DObject;

        bool cloned = false;

        while (InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
            if (InputVCR.handler.mousePosition != mpos)
            {
                mousemoved = true;
                break;
            }
        }

        while (mousemoved)
        {
            yield return null;

            if (HotKeysManager.AltDown && !cloned)
            {
                // On the first frame with Alt held, a copy is left at the saved start position and
                // angles, and this object keeps moving; the copy's add command joins urs when one
                // was given.
                yield return OnlyCloneThis(savePosC, saveEuler, (clon) => {
                    if (urs != null) urs.Add(new URAddPOPObj(clon, true));
                });
                cloned = true;
            }
            
                // Catalog drags skip the limit check. While the target is outside the limit the
                // object stays put and the release is not checked, so the loop keeps running until
                // the pointer comes back inside.
                if (fromCat || !SpaceLimiter.OutOfLimit(FUtilities.MouseRayToPlanePos + d))
                {
                    transform.localPosition = FUtilities.MouseRayToPlanePos + d;
                    if (URGui.in3D) Update3DPosition(Vector3.zero);

                    // The drag ends only on release with the pointer off the interface and the
                    // global UI enabled; a release over the UI keeps it going.
                    if (!InputVCR.handler.GetMouseButton(0) && !FUtilities.IsPointOnInterface() && GLobalUI.enableGlobalUI)
                    {
                        if (IsOutOfLimit)
                        {
                            DestroyThis();
                        }
                        break;
                    }
                }
        }

        if(cloned)
        {
            // After an Alt clone, the distance moved from the start is given to the clipboard
            // manager.
            ClipboardManager.AddToClipBoard(transform.localPosition - savePosC);
        }

        SendMessage("OnEndDrag", SendMessageOptions.DontRequireReceiver);
        // Room membership is recomputed from the final position.
        UpdateMyRoom();
    }

    public override void Update3DPosition(Vector3 offset)
    {
        if (instanceGO != null)
            instanceGO.transform.localPosition = transform.localPosition + offset;
    }

    public override void Update3DRotation(Quaternion dRot)
    {
        Update3DPosition(Vector3.zero);
        // The rotation change is applied on top of the current one, e.g. a 90° yaw on (0, 30, 0)
        // gives (0, 120, 0).
        eulerOf3DObject = (dRot * Quaternion.Euler(eulerOf3DObject)).eulerAngles;
    }

    #endregion Drag Functions

    #region 3D Prepare

    public IEnumerator Build3D()
    {
        // Any old instance goes first; its line components go with it, and since destroyed Unity
        // objects compare equal to null, AddUILine rebuilds them below.
        if(instanceGO!=null)
            DestroyImmediate(instanceGO);

        // Unity's null check catches a component destroyed during the previous yield.
        if (this == null || transform == null)
            yield break;

        loaded = false;

        instanceGO = new GameObject("LightSource_" + id);
        instanceGO.layer = LayerMask.NameToLayer("3DMoveObjects");

        // The floor chooses the parent, then the local position and world rotation are copied from
        // the 2D state.
        myFloor.Place3DObjectUnderThis(instanceGO);
        instanceGO.transform.localPosition = transform.localPosition;
        instanceGO.transform.rotation = Quaternion.Euler(eulerOf3DObject);
        instanceGO.AddComponent<Reference22D>().object2D = this.gameObject;
        instanceGO.AddComponentIfNotExists<POPObjectPart>().myPObject = this;

        if (LightSettingsData.Type == LightSourceType.Model)
        {
            yield return lot.LoadObjects();

            // With no model source, loaded still becomes true and the instance stays an empty
            // holder without UpdateParams or activation.
            if (lot.sourceGO == null)
            {
                Debug.LogError("Build source light error: sourceGo is NULL!");
                loaded = true;
                yield break;
            }
            Task<GameObject> tInst = lot.sourceGO.Instantiate(Vector3.zero, Quaternion.identity, true);

            yield return tInst;

            GameObject newInstance = tInst.Result;

            // The loaded source may be inactive, so the copy is switched on before being placed
            // under the instance.
            if (!newInstance.activeSelf)
                newInstance.SetActive(true);

            newInstance.transform.parent = instanceGO.transform;
            newInstance.transform.localPosition = Vector3.zero;
            newInstance.transform.localRotation = Quaternion.identity;
            viewTr = newInstance.transform;

            MaterialsManager.SetupRealShadersByMatName(newInstance, false);

            // Shaders are set from material names first, then the object is prepared and its
            // material sets are read, and finally the materials are applied.
            LoadManager.PrepareObjectToPOP(instanceGO, lot);

            InitSetsFromInstace3D();

            yield return SetupMatsTo(instanceGO, false);
        }
        else
        {
            // Rect and disc lights get a unit-sized flat mesh on this child; UpdateParams scales
            // it to LightSize.
            GameObject dummy = new GameObject("LightView_skip_on_local_render");
            dummy.transform.parent = instanceGO.transform;
            dummy.transform.localPosition = Vector3.zero;
            dummy.transform.localRotation = Quaternion.identity;

            dummy.AddComponent<ShowHintClickMe>().forGO = instanceGO;
            dummy.AddComponent<BoxCollider>();


            // Line sets are created once per instance; after a rebuild they compare as null and
            // are made again.
            if (dummyContour == null)
                AddUILine(instanceGO);
            viewTr = dummy.transform;
            CreateMeshByType(dummy);
            lightDummy = new GameObject("LightDummy").transform;
            lightDummy.parent = instanceGO.transform;
            lightDummy.localPosition = Vector3.zero;
            // Same downward orientation as lightDummy2D; this dummy carries the VRLight that
            // UpdateParams fills.
            lightDummy.localRotation = Quaternion.Euler(90f, 0f, 0f);

            lightDummy.gameObject.AddComponent<VRLight>();
        }

        // Applies the size to viewTr and refreshes the VRLight data before the instance is shown.
        UpdateParams();

        ActivateInstanceGO(!HiddenByGroup);
        MaterialsSetuped = true;
        loaded = true;
    }

    void AddUILine(GameObject _g)
    {
        // The contour draws on the instance itself; the pair lines need a child, since the code
        // adds one UI3DLines per object.
        var cRend = _g.AddComponentIfNotExists<CanvasRenderer>();

        if (dummyContour == null) dummyContour = _g.AddComponent<UI3DLines>();

        if (dummyLines == null)
        {
            var dummyLinesG = new GameObject("dummyLines");
            dummyLinesG.transform.parent = _g.transform;
            dummyLinesG.transform.localPosition = Vector3.zero;
            dummyLinesG.transform.localRotation = Quaternion.identity;
            dummyLinesG.AddComponentIfNotExists<CanvasRenderer>();
            dummyLines = dummyLinesG.AddComponent<UI3DLines>();
            // Both sets start hidden; Update switches them on only while this light is the
            // selected one.
            dummyLines.enabled = false;
        }
        dummyContour.raycastTarget = dummyLines.raycastTarget = false;
        dummyContour.color = dummyLines.color = LightSettingsData.LightColor;
        dummyContour.AA = dummyLines.AA = true;
        dummyContour.lineWidth = dummyLines.lineWidth = 0.01f;

        dummyContour.enabled = false;

        // Points in dummyLines are read two at a time as separate segments, which is why every lv
        // entry below comes in pairs.
        dummyLines.linesByPair = true;

        UpdateDummyLinePoints();
    }

    //gizmos
    void EnableGizmoLines(bool _enable)
	{
        if (dummyLines != null)
            dummyLines.enabled = _enable;
        if (dummyContour != null)
            dummyContour.enabled = _enable;
	}

    /// <summary>
    /// Draws the light's spread as seen one unit along the down direction: each edge point is
    /// pushed outward by sin and down by cos of half the angle. For Angle 90 both are about 0.707,
    /// so a 2×1 rect corner (1, 0, 0.5) maps to (1.707, -0.707, 1.207).
    /// </summary>
    public void UpdateDummyLinePoints()
    {
        if (dummyContour == null) return;

        float xSize = LightSize.x * 0.5f;
        float zSize = LightSize.z * 0.5f;

        List<Vector3> av = new List<Vector3>();
        List<Vector3> lv = new List<Vector3>();

        float sin = Mathf.Sin(LightSettingsData.Angle * 0.5f * Mathf.Deg2Rad);
        float cos = Mathf.Cos(LightSettingsData.Angle * 0.5f * Mathf.Deg2Rad);

        switch (LightSettingsData.Type)
        {
            case LightSourceType.Rect:
                Vector3 p1_1 = Vector3.right * (xSize + sin) + Vector3.forward * (zSize + sin) - Vector3.up * cos;
                Vector3 p2_1 = Vector3.right * (xSize + sin) - Vector3.forward * (zSize + sin) - Vector3.up * cos;

                Vector3 p1_2 = -Vector3.right * (xSize + sin) - Vector3.forward * (zSize + sin) - Vector3.up * cos;
                Vector3 p2_2 = -Vector3.right * (xSize + sin) + Vector3.forward * (zSize + sin) - Vector3.up * cos;


                // Each call rounds one corner, the middle point, between its two neighbours, going
                // round p2_1, p1_2, p2_2 and p1_1 in turn.
                av.AddRange(GetSmoothPoints(p1_1, p2_1, p1_2, sin));
                lv.Add(Vector3.right * xSize - Vector3.forward * zSize);
                // Pair from the flat corner of the light to the midpoint of that corner's rounded
                // spread curve.
                lv.Add(
                    BezjeInterp.GetBInterp(
                    Vector3.Lerp(p2_1, p1_1, sin * 0.5f),
                    p2_1,
                    Vector3.Lerp(p2_1, p1_2, sin * 0.5f), 0.5f));
                av.AddRange(GetSmoothPoints(p2_1, p1_2, p2_2, sin));
                lv.Add(-Vector3.right * xSize - Vector3.forward * zSize);
                lv.Add(
                    BezjeInterp.GetBInterp(
                    Vector3.Lerp(p1_2, p2_1, sin * 0.5f),
                    p1_2,
                    Vector3.Lerp(p1_2, p2_2, sin * 0.5f), 0.5f));
                av.AddRange(GetSmoothPoints(p1_2, p2_2, p1_1, sin));
                lv.Add(-Vector3.right * xSize + Vector3.forward * zSize);
                lv.Add(
                    BezjeInterp.GetBInterp(
                    Vector3.Lerp(p2_2, p1_2, sin * 0.5f),
                    p2_2,
                    Vector3.Lerp(p2_2, p1_1, sin * 0.5f), 0.5f));
                av.AddRange(GetSmoothPoints(p2_2, p1_1, p2_1, sin));
                lv.Add(Vector3.right * xSize + Vector3.forward * zSize);
                lv.Add(
                    BezjeInterp.GetBInterp(
                    Vector3.Lerp(p1_1, p2_2, sin * 0.5f),
                    p1_1,
                    Vector3.Lerp(p1_1, p2_1, sin * 0.5f), 0.5f));
                break;
            case LightSourceType.Disc:
                // 36 steps of 10°; each adds its start and end point, so the contour holds 72
                // points.
                int palka = 36;
                float rad = LightSize.x * 0.5f;

                for (int i = 0; i < palka; i++)
                {
                    float angs = i * 2f * Mathf.PI / palka;
                    float angse = (i + 1) * 2f * Mathf.PI / palka;

                    Vector3 c = Quaternion.AngleAxis(angs * Mathf.Rad2Deg, Vector3.up) * Vector3.right;
                    av.Add(c * (rad + sin) - Vector3.up * cos);

                    // Steps 0, 9, 18 and 27 lie at 0°, 90°, 180° and 270°, giving four
                    // rim-to-spread connectors.
                    switch (i)
                    {
                        case 0:
                        case 9:
                        case 18:
                        case 27:
                            lv.Add(c * (rad));
                            lv.Add(c * (rad + sin) - Vector3.up * cos);
                            break;
                    }

                    c = Quaternion.AngleAxis(angse * Mathf.Rad2Deg, Vector3.up) * Vector3.right;
                    av.Add(c * (rad + sin) - Vector3.up * cos);
                }
                break;
            default:
                break;
        }

        // Every type ends with a stub from the centre straight down, its length being the size
        // magnitude clamped to 0.1–0.5; LightSize (2, 1, 1) gives about 2.45, so 0.5. Model and
        // None lights get only this stub.
        lv.Add(Vector3.zero);
        lv.Add(-Vector3.up * Mathf.Clamp(Size.magnitude, 0.1f, 0.5f));

        dummyContour.points = av.ToArray();
        dummyContour.Recalc();

        dummyLines.points = lv.ToArray();
        dummyLines.Recalc();
    }

    /// <summary>
    /// Rounds the corner at _p2: the curve starts and ends at points moved from the corner toward
    /// each neighbour by half the smoothing factor of that edge, with the corner itself passed as
    /// the middle control point.
    /// </summary>
    List<Vector3> GetSmoothPoints(Vector3 _p1, Vector3 _p2, Vector3 _p3, float _smoothCoef)
    {
        float st = 0f;

        Vector3 p1 = Vector3.Lerp(_p2, _p1, _smoothCoef * 0.5f);
        Vector3 p2 = Vector3.Lerp(_p2, _p3, _smoothCoef * 0.5f);
        List<Vector3> av = new List<Vector3>();

        // Step size aims at about 0.01 units per sample: a control path of 0.5 gives a step of
        // 0.02, so about 51 samples; the Max keeps a zero-length path from dividing by zero.
        float divider = 0.01f / Mathf.Max((p1 - _p2).magnitude + (p2 - _p2).magnitude, 0.01f);

        av.Add(p1);
        do
        {

            av.Add(BezjeInterp.GetBInterp(p1, _p2, p2, st));
            st += divider;

        } while (st <= 1f);
        return av;
    }

    void CreateMeshByType(GameObject _g)
    {
        // Half-sizes of 0.5 make a 1×1 square or a diameter-1 disc; the real size comes from
        // viewTr.localScale.
        float xSize = 0.5f;
        float zSize = 0.5f;

        MeshCreator creator = new MeshCreator();

        creator.StartNew();

        Vector3 v1;
        Vector3 v2;
        Vector3 v3;
        Vector3 v4;

        int vc;

        Vector3 vec;

        switch (LightSettingsData.Type)
        {
            case LightSourceType.Rect:
                v1 = Vector3.right * xSize + Vector3.forward * zSize;
                v2 = Vector3.right * xSize - Vector3.forward * zSize;
                v3 = -Vector3.right * xSize - Vector3.forward * zSize;
                v4 = -Vector3.right * xSize + Vector3.forward * zSize;

                // The square faces down, the side the light shines to.
                creator.AddSquare(v1, v2, v3, v4, -Vector3.up);

                break;
            case LightSourceType.Disc:
                // 36 fan triangles from the rim to the centre, all facing down.
                vc = 36;

                for (int i = 0; i < vc; i++)
                {
                    float angs = i * 2f * Mathf.PI / vc;
                    float angse = (i + 1) * 2f * Mathf.PI / vc;

                    List<Vector3> triangle = new List<Vector3>();

                    vec = Quaternion.AngleAxis(angs * Mathf.Rad2Deg, Vector3.up) * Vector3.right * 0.5f;
                    triangle.Add(vec);

                    vec = Quaternion.AngleAxis(angse * Mathf.Rad2Deg, Vector3.up) * Vector3.right * 0.5f;
                    triangle.Add(vec);

                    triangle.Add(Vector3.zero);
                    creator.AddTriangle(triangle, -Vector3.up);
                }
                break;
            default:
                break;
        }

        // Types other than Rect and Disc reach here with nothing added, so they get an empty mesh.
        _g.AddComponent<MeshFilter>().sharedMesh = creator.Export();
        dummyMaterial = MaterialsManager.LightSourceDummyMatCont;
        dummyMaterial.color = LightSettingsData.LightColorPreview;
        _g.AddComponent<MeshRenderer>().SetSharedMaterialContainer(dummyMaterial);
    }

    public void UpdateSizeAfterScaleIn3D()
    {
        // Moves a 3D scale into LightSize and resets both scales to one: LightSize (1, 0.1, 2)
        // scaled (2, 1, 0.5) becomes (2, 0.1, 1). The instance must exist.
        Vector3 cangedScale = instanceGO.transform.localScale;

        instanceGO.transform.localScale = Vector3.one;
        transform.localScale = Vector3.one;
        Vector3 newSize = LightSize;
        newSize.z *= cangedScale.z;
        newSize.y *= cangedScale.y;
        newSize.x *= cangedScale.x;
        SetupSize(newSize);
    }

    public void UpdateParams()
    {
        if(instanceGO == null)
        {
            return;
        }

        if (viewTr != null && LightSettingsData != null && lot != null)
        {
            // Model lights scale the model by the ratio of wanted size to model size, e.g. 0.6
            // over 0.3 gives 2; flat lights scale the unit mesh to x and z with y squashed to
            // 0.001.
            viewTr.localScale = LightSettingsData.Type == LightSourceType.Model ?
                  new Vector3(LightSize.x / lot.size.x, LightSize.y / lot.size.y, LightSize.z / lot.size.z) :
                  new Vector3(LightSize.x, 0.001f, LightSize.z);
        }

        if (lightDummy != null)
        {
            // vray
            VRLight ls = lightDummy.gameObject.GetComponent<VRLight>();
            // lightDummy exists only for non-model lights built by Build3D, which also added this
            // VRLight, so the component is there.
            ls.VRayData = CreateVRayDataString();
            ls.VRayHash = CreateDataHash();
        }
    }

    // vray
    string CreateVRayDataString()
    {
        // Model lights carry no V-Ray string.
        if (LightSettingsData.Type == LightSourceType.Model)
        {
            return string.Empty;
        }

        bool isClipped = false;
        if (instanceGO != null && instanceGO.name.Contains("vraysliced"))
        {
            isClipped = false;
        }
        else
        {
            isClipped = CameraVisibility;
        }

        return "";
    }

    Hashtable CreateDataHash()
    {
        // Model lights have no V-Ray data; UpdateParams never reaches here for them, since they
        // have no lightDummy.
        if (LightSettingsData.Type == LightSourceType.Model)
        {
            return null;
        }

        bool isClipped = true;
        // Instances whose name contains "vraysliced" are marked not visible; others use the
        // current camera visibility.
        if (instanceGO != null && instanceGO.name.Contains("vraysliced"))
        {
            isClipped = false;
        }
        else
        {
            isClipped = CameraVisibility;
        }

        // Reached from UpdateParams only after lightDummy was found, so the dummy's position and
        // angles are the ones sent.
        Transform target = lightDummy != null ? lightDummy : instanceGO.transform;
        return CreateVrayDataHash(
            name,
            LightSettingsData.Type == LightSourceType.Rect ? "VRLightRectangle" : (LightSettingsData.Type == LightSourceType.Disc ? "VRLightDisc" : "VRLight"),
            LightSettingsData.LightColor.linear,
            LightSettingsData.IntensityPreview,
            myRoom != null ? myRoom.id : 0,
            new Vector2(LightSize.x, LightSize.z),
            target.position,
            target.eulerAngles,
            true,
            isClipped,
            LightSettingsData.Temperature,
            (LightSettingsData.ColorType == LightColorType.Kelvins ? true : false),
            LightSettingsData.Angle
            );
    }

    public static Hashtable CreateVrayDataHash(string name, string type, Color color, float intensity, int roomId,
        Vector2 size, Vector3 position, Vector3 eulerAngles, bool inLumens = false, bool visible = true, int temperature = -1,
        bool inKelvin = false, float theta = 90f)
    {
        return new Hashtable();
    }
    #endregion 3D Prepare

    #region Destroy & Clone
    public void DestroyThisMan()
    {
        // Grouped lights are not removed on their own.
        if (inGroup) return;

        // The unselect and removal are recorded in this order before the selection is cleared and
        // the object destroyed.
        if (MultiselectManager.Selected == this)
            UndoRedo.InsertIntoUndoRedo(new URUnSelectObject(this));

        UndoRedo.InsertIntoUndoRedo(new URRemovePOPObj(this));

        if (MultiselectManager.Selected == this)
            MultiselectManager.Unselect();

        DestroyThis();
    }

    public override void DestroyThis ()
	{
        // Base cleanup first, then the floor's light list, the 3D instance and finally this
        // object.
        base.DestroyThis();

        myFloor.RemoveLightSource(this);

        if(instanceGO!=null)
			Destroy(instanceGO);
        Destroy(this.gameObject);
    }
    public override IEnumerator OnlyCloneThis(Vector3 pos, Vector3 eul, Action<POPObject> callback, Action<List<ICommand>> urAction = null)
    {
        // The copy is added to the currently active floor with the same source item.
        LightSourceControl clon = myFloor.myFlat.currentFloor.AddLightSource(lot, 0, true);
        if (clon != null)
        {
            bool end = false;
            FSLightSource fs = SerializeToFS();
            // The id is zeroed so UpdateFromFS keeps the clone's own id; position and angles are
            // replaced with the ones given.
            fs.id = 0;
            fs.position = pos;
            fs.rotationEuler = eul;
            clon.UpdateFromFS(fs, () => { end = true; });
            while (!end) yield return null;
        }

        // Both callbacks run even when the floor returned no clone, passing null; CloneThis checks
        // for that.
        callback?.Invoke(clon);
        urAction?.Invoke(new List<ICommand>() { new URAddPOPObj(clon, true) });
    }

    void CloneThisMan()
    {
        StartCoroutine(CloneThis());
    }

    void CloneThisManWShift(Vector3 _shift)
    {
        // Same as CloneThisMan but with an offset and no selection afterwards.
        StartCoroutine(CloneThis(_shift, false));
    }

    protected override async Task ResetTransformationToDefault()
    {
        // Contains no await, so it runs to the end synchronously: rotation and 3D angles are
        // cleared, options reset, and size and light values reloaded from the source item.
        transform.rotation = Quaternion.identity;
        eulerOf3DObject = Vector3.zero;

        gameObject.SendMessage("ResetOption", SendMessageOptions.DontRequireReceiver);
        InitParamsFromLot(true);
        UpdateCounterSize();
    }

    protected override async Task ResetMaterialsToDefault()
    {
        // Reloads only the light values and material sets; the current size stays.
        InitParamsFromLot(false);
    }

    IEnumerator CloneThis()
    {
        yield return StartCoroutine(CloneThis(Vector3.zero, true));
    }

    IEnumerator CloneThis(Vector3 shift, bool _selectAfterDrag)
    {
        Debug.Log("Clone this with shift: " + shift.ToString());
        LightSourceControl fc = null;

        // The clone appears at the mouse hit plus the shift, with this light's 3D angles, and is
        // then dragged with the shift as its offset.
        yield return OnlyCloneThis(shift + FUtilities.MouseRayToPlanePos, eulerOf3DObject, (_fc) => { fc = _fc as LightSourceControl; });

        if (fc != null)
        {
            yield return null;
            yield return StartCoroutine(fc.DragCEIE(shift));
            // The add command is recorded after the drag has ended.
            UndoRedo.InsertIntoUndoRedo(new URAddPOPObj(fc, true));
            yield return null;

            if (_selectAfterDrag && !URGui.in3D)
                MultiselectManager.SetSelectWithUR(fc);

            if (URGui.in3D) yield return StartCoroutine(fc.SetupMatsTo(fc.instanceGO, false));
        }
        else
            Debug.LogError("Can't create clone of furniture!");
    }
    #endregion Destroy & Clone

    #region Params
    public void InitParamsFromLot(bool dropSize = true)
    {
        // Defaults come from the JSON stored under "InitParameters"; if it doesn't decode, only
        // the material sets are applied.
        Hashtable hfs = JSON.JsonDecodeH(lot.Get2DModifierValue("InitParameters", ""));
        if (hfs != null)
        {
            try
            {
                // An unknown type name throws, is logged as a warning, and the current type stays.
                LightSettingsData.Type = (LightSourceType)Enum.Parse(typeof(LightSourceType), hfs.TryGetString("type", "Rect"));
            }
            catch (Exception ex)
            {
                Debug.LogWarningFormat("Error convert platbanLocation from {0}, err: {1}", hfs.TryGetString("type", "Rect"), ex.Message);
            }

            if (dropSize)
            {
                // Model lights take the model's size; Disc with "diameter" gets a uniform size,
                // e.g. 0.6 gives (0.6, 0.6, 0.6); otherwise "size" (x, y) becomes (x, 1, y),
                // defaulting to 1×1.
                if(LightSettingsData.Type == LightSourceType.Model)
                {
                    LightSize = lot.size;
                }
                else
                {
                    if (LightSettingsData.Type == LightSourceType.Disc && hfs.ContainsKey("diameter"))
                    {
                        LightSize = Vector3.one * hfs.TryGetFloat("diameter", 1f);
                    }
                    else
                    {
                        Vector2 sz = hfs.TryGetVector2("size", Vector2.one);
                        LightSize = new Vector3(sz.x, 1f, sz.y);
                    }
                }
            }

            // Missing keys fall back to intensity 710, angle 90 and white.
            LightSettingsData.Intensity = hfs.TryGetFloat("intensity", 710f);
            LightSettingsData.Angle = hfs.TryGetFloat("angle", 90f);
            LightSettingsData.LightColor = hfs.TryGetColorOrTemp("color", Color.white).gamma;
        }

        SetupSetsNow(lot, true, true);
    }
    #endregion Params

    #region Over functions

    #region Hover 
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
    #endregion Hover

    void RestoreLightSettingsData()
    {
        if (LightSettingsData != null)
        {
            LightSettingsData.LightColor = LightSettingsData.RestoreLightColor();
        }
    }

    public override void ChooseColor()
    {
        // Multiselected lights show the shared selection color; otherwise the light's preview
        // color, or white before settings exist.
        if (msSelected)
            ChooseColor(UGlobalParameters.handler.multiSelectColor);
        else
            ChooseColor(LightSettingsData != null ? LightSettingsData.LightColorPreview : Color.white);
    }

    public override void ChooseColor(Color col)
    {
        base.ChooseColor(col);
        // The base class gets the color even when there is no marker to tint.
        if (counter == null)
            return;
        counter.GetComponent<Renderer>().sharedMaterial.SetColor ("_Color", col);
    }

    public void UpdateDummyMaterialColor()
    {
        // Only rect and disc lights have a dummy material and view; for others nothing happens.
        if (dummyMaterial == null || viewTr == null)
            return;
        dummyMaterial.color = LightSettingsData.LightColorPreview;
        viewTr.gameObject.GetComponent<MeshRenderer>().SetSharedMaterialContainer(dummyMaterial);
    }

    #region Select
    public override void Select()
    {
        base.Select();
    }

    public override void SelectMS()
    {
        // Multiselect works only in select-and-move mode; a grouped light hands it to its group.
        if (MouseModeManager.currentMode != MouseMode.SelectAndMove)
            return;

        if (inGroup)
        {
            myGroup.SelectMS();
        }
        else
            base.SelectMS();
    }

    public override void UnselectMS()
    {
        // Unlike SelectMS there is no mouse-mode check here.
        if (inGroup)
        {
            myGroup.UnselectMS();
        }
        else
            base.UnselectMS();
    }
    #endregion Select

    #region Serialization
    public FSLightSource SerializeToFS()
    {
        // Position is local to the parent; overFloor is saved as is, without the room shift.
        FSLightSource hfs = new FSLightSource();
        hfs.lotId = lot.id;
        hfs.id = id;
        hfs.overFloor = overFloor;
        if (transform != null)
            hfs.position = transform.localPosition;
        hfs.includeToPlan = includeToPlan;
        hfs.rotationEuler = eulerOf3DObject;
        hfs.colors = GetColors();
        hfs.options = GetOptions();

        // Without a room the id is saved as 0.
        if (myRoom != null && myRoom != null)
            hfs.roomId = myRoom.id;
        else
            hfs.roomId = 0;

        return hfs;
    }

    public override string Serialize()
    {
        return JSON.JsonEncodeH(SerializeToFS().GetHLightSource(), true);
    }

    public override void Deserialize(string data, Action onDone, List<string> ids = null)
    {
        if (ids == null)
            ids = new List<string>();
        // The same list is passed for both ref arguments.
        FSLightSource hfs = new FSLightSource(JSON.JsonDecodeH(data), ref ids, ref ids);
        UpdateFromFS(hfs, onDone);
    }

    public void UpdateFromFS(FSLightSource fsf, Action onDone = null)
    {
        includeToPlan = fsf.includeToPlan;
        // A zero id keeps the current one, which is how clones made by OnlyCloneThis keep their
        // own id.
        if (fsf.id != 0)
        {
            id = fsf.id;
        }

        GameObject g_this = gameObject;
        g_this.transform.localPosition = fsf.position;
        overFloor = fsf.overFloor;
        eulerOf3DObject = fsf.rotationEuler;
        // The full angles are kept for 3D, while the 2D transform keeps only the yaw: (30, 45, 0)
        // leaves a 45° turn.
        g_this.transform.rotation = Quaternion.Euler(eulerOf3DObject);
        Vector3 rot = new Vector3(0, g_this.transform.eulerAngles.y, 0);
        g_this.transform.rotation = Quaternion.Euler(rot);

        // Options must be set before InitOptions so the saved size is read from them; the room is
        // then recomputed from the new position.
        SetupOptions(fsf.options);
        SetupColors(fsf.colors);
        InitOptions();
        UpdateMyRoom();

        RestoreLightSettingsData();

        ChooseColor();
        UpdateName();
        UpdateParams();
        UpdateCounterSize();

        // With a 3D instance, onDone and the change notice wait for materials; otherwise they run
        // at once.
        if (URGui.in3D && instanceGO != null)
        {
            CommonHelper.RunCoroutine(SetupMatsTo(instanceGO), () =>
            {
                if (onDone != null)
                    onDone();

                CallOnObjectChange();
            });
        }
        else
        {
            if (onDone != null)
                onDone();
            CallOnObjectChange();
        }
    }

    void UpdateName()
    {
        // Gives names like "Light_7_12_Rect" for id 7, source item 12, type Rect.
        this.name = string.Format("Light_{2}_{0}_{1}", lot.id, LightSettingsData.Type.ToString(), id);
    }
    #endregion Serialization

    private void Update()
    {
        if (dummyContour != null)
        {
            // While selected, the lines are shown and their points are rebuilt every frame, so
            // size and angle edits show at once; deselecting hides them.
            if (MultiselectManager.Selected == this)
            {
                if (!dummyContour.enabled)
                    EnableGizmoLines(true);

                UpdateDummyLinePoints();
            }
            else if (dummyContour.enabled)
                EnableGizmoLines(false);
        }

        // Per frame in 2D only, so gizmos reached from here draw as outlines.
        if(URGui.in2D)
            DrawGizmos();
    }

    public override void DrawGizmos()
    {
        // Hidden and Model lights draw no gizmo.
        if (HiddenByGroup)
            return;
        if (LightSettingsData.Type == LightSourceType.Model)
        {
            return;
        }

        // 2D uses the dummy made in Start, 3D the one under the instance; a missing or inactive
        // dummy draws nothing.
        Transform lDumm = URGui.in2D ? lightDummy2D : lightDummy;
        if (lDumm == null || !lDumm.gameObject.activeInHierarchy)
        {
            return;
        }

        switch (LightSettingsData.Type)
        {
            case LightSourceType.Rect:
                // Filled shapes in 3D, outlines in 2D.
                DrawGizmosRect(lDumm, URGui.in3D);
                break;
            case LightSourceType.Disc:
                DrawGizmosDisc(lDumm, URGui.in3D);
                break;
            default:
                break;
        }
    }

    void DrawGizmosRect(Transform lDumm, bool fill)
    {
        if (lDumm == null)
            return;

        // Half-sizes are taken when the drawer is added; the corners use the dummy's transform at
        // draw time.
        float xSize = LightSize.x * 0.5f;
        float zSize = LightSize.z * 0.5f;

        GLDrawer.AddWorldDrawer(() =>
        {
            // The dummy may be destroyed before the drawer runs.
            if (lDumm == null)
                return;

            // Corners lie in the dummy's right/up plane, which the 90° X turn lays flat.
            Vector3 p1e = lDumm.TransformPoint(Vector3.right * xSize + Vector3.up * zSize);
            Vector3 p2e = lDumm.TransformPoint(Vector3.right * xSize - Vector3.up * zSize);
            Vector3 p3e = lDumm.TransformPoint(-Vector3.right * xSize - Vector3.up * zSize);
            Vector3 p4e = lDumm.TransformPoint(-Vector3.right * xSize + Vector3.up * zSize);

            if (fill)
            {
                GL.Begin(GL.QUADS);
                GL.Color(LightSettingsData.LightColorPreview);
                GL.Vertex(p1e);
                GL.Vertex(p2e);
                GL.Vertex(p3e);
                GL.Vertex(p4e);
                GL.End();
            }
            else
            {
                GL.Begin(GL.LINES);
                GL.Color(LightSettingsData.LightColorPreview);
                // Twelve vertices make six segments: the four edges plus both diagonals.
                GL.Vertex(p1e);
                GL.Vertex(p2e);
                GL.Vertex(p2e);
                GL.Vertex(p3e);
                GL.Vertex(p3e);
                GL.Vertex(p4e);
                GL.Vertex(p4e);
                GL.Vertex(p1e);
                GL.Vertex(p1e);
                GL.Vertex(p3e);
                GL.Vertex(p2e);
                GL.Vertex(p4e);
                GL.End();
            }

            // A 0.3-unit stub along the dummy's forward marks the direction the light points.
            GL.Begin(GL.LINES);
            GL.Color(LightSettingsData.LightColorPreview);
            GL.Vertex(lDumm.position);
            GL.Vertex(lDumm.position + lDumm.forward * 0.3f);
            GL.End();
        });
    }

    void DrawGizmosDisc(Transform lDumm, bool fill)
    {
        if (lDumm == null)
            return;

        // The centre is captured when the drawer is added, while the rim directions follow the
        // dummy at draw time.
        Vector3 tPos = lDumm.position;

        int countSegments = 36;
        float radius = LightSize.x * 0.5f;

        GLDrawer.AddWorldDrawer(() =>
        {
            if (lDumm == null)
                return;
            for (int i = 0; i < countSegments; i++)
            {
                float angs = i * 2f * Mathf.PI / countSegments;
                float angse = (i + 1) * 2f * Mathf.PI / countSegments;

                // Rim points turn the dummy's right axis around its forward, 10° apart for 36
                // segments, at radius half of LightSize.x.
                Vector3 p1e = Quaternion.AngleAxis(angs * Mathf.Rad2Deg, lDumm.forward) * lDumm.right * radius + tPos;
                Vector3 p2e = Quaternion.AngleAxis(angse * Mathf.Rad2Deg, lDumm.forward) * lDumm.right * radius + tPos;

                if (fill)
                {
                    // Fill mode draws each segment as a triangle to the centre; outline mode draws
                    // only the rim edge.
                    GL.Begin(GL.TRIANGLES);
                    GL.Color(LightSettingsData.LightColorPreview);
                    GL.Vertex(p1e);
                    GL.Vertex(p2e);
                    GL.Vertex(tPos);
                    GL.End();
                }
                else
                {
                    GL.Begin(GL.LINES);
                    GL.Color(LightSettingsData.LightColorPreview);
                    GL.Vertex(p1e);
                    GL.Vertex(p2e);
                    GL.End();
                }
            }

            GL.Begin(GL.LINES);
            GL.Color(LightSettingsData.LightColorPreview);
            GL.Vertex(lDumm.position);
            GL.Vertex(lDumm.position + lDumm.forward * 0.3f);
            GL.End();
        });
    }

    #endregion Over functions
} // LSC
