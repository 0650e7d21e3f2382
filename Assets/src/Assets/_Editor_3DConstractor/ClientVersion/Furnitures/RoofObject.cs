/*
 * Represents a roof on a floor plan in two forms: a small textured marker plane, with a dotted
 * outline drawn each frame in the 2D view, and a 3D GameObject that is either generated from the
 * roof's dimensions or built from a catalog lot. Width, length, thickness and tilt angle are the
 * stored shape, and each of their setters marks the 3D mesh stale; the roof's height is always
 * derived from tilt, or from scale for a model, and never stored. The Setup* handlers change the
 * shape, write the matching f_ options that GetStartData reads back after loading, and call
 * Build3D when the 3D view is active. Dragging, cloning and deletion feed the undo stack and send
 * UpdateConnectedObjects so attached objects can follow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OLDE;

#region Core
/// <summary>
/// Generated shapes use the roof's local frame: forward carries length, right carries width and up
/// carries height. The footprint is centred on the origin, so every vertex the builders and
/// DrawThis produce is a sum of ±width/2 along right, ±length/2 along forward and a height.
/// </summary>
public class RoofObject : SurfacedObject, ISelectable, IDestroyable
{
    #region Fields&Props
    /// <summary>
    /// SerializeToFS stores the numeric value of this enum, and SetValue also accepts it as a
    /// number, so these values tie saved data to shapes. Renumbering them would change which shape
    /// an existing save loads as.
    /// </summary>
    public enum RoofType
    {
        oneramp = 1,
        tworamp = 2,
        fourramp = 3,
        tworwithfracture = 4,
        model = 5
    };

    /// <summary>
    /// Scale of the 2D marker plane and size of its box collider. Start also uses its y to place
    /// the marker 0.3 above the roof origin.
    /// </summary>
    Vector3 onPlanSize = new Vector3(0.3f, 0.3f, 0.3f);

    /// <summary>
    /// Cached in Awake. The GL drawing closures and the limit checks test or use it, and the
    /// closures return early once it is null.
    /// </summary>
    Transform tTransform;
    BoxCollider bCol;
    /// <summary>
    /// botObj and sideObj are created on the first generated build and then reused, so later
    /// rebuilds only replace their meshes. modelObj is destroyed and recreated on every rebuild of
    /// a model roof.
    /// </summary>
    GameObject botObj;
    GameObject sideObj;
    GameObject modelObj;
    /// <summary>
    /// Set only inside the mouse-move loop of DragCEIE and cleared when that drag ends. DrawThis
    /// uses it so the out-of-limit colour shows only while the roof is being moved.
    /// </summary>
    bool dragged = false;
    /// <summary>
    /// True only during StartDragFromCatalogIE. While it is set, DragCEIE moves the roof even where
    /// IsOutOfLimitWhole reports the footprint outside the space.
    /// </summary>
    bool fromCat = false;
    public UFWallsPlan snapedWall;

    #region Save Properties

    /// <summary>
    /// The shape values use plain backing fields and public setters that also set needRebuild3D.
    /// Code that writes a backing field directly, as SetupSize does with _tilt_angle, does not set
    /// the flag through that write.
    /// </summary>
    RoofType _type = RoofType.oneramp;
    public RoofType type
    {
        get
        {
            return _type;
        }
        set
        {
            _type = value;
            needRebuild3D = true;
        }
    }

    /// <summary>
    /// Extent along the local right axis. For the two-ramp, four-ramp and fracture shapes the ridge
    /// height is computed from half of this value.
    /// </summary>
    float _width = 0f;
    public float width
    {
        get
        {
            return _width;
        }
        set
        {
            _width = value;
            needRebuild3D = true;
        }
    }

    /// <summary>
    /// Extent along the local forward axis. For a one-ramp roof the slope rises along this axis,
    /// from thickness at the back edge to full height at the front edge.
    /// </summary>
    float _length = 0f;
    public float length
    {
        get
        {
            return _length;
        }
        set
        {
            _length = value;
            needRebuild3D = true;
        }
    }

    /// <summary>
    /// Vertical depth of the roof slab. getHeight adds it on top of the slope rise, and
    /// GetTiltAngleForHeight subtracts it before working out the angle.
    /// </summary>
    float _thickness = 0f;
    public float thickness
    {
        get
        {
            return _thickness;
        }
        set
        {
            _thickness = value;
            needRebuild3D = true;
        }
    }

    /// <summary>
    /// Angle in degrees. getHeight and the builders convert it with Deg2Rad before taking its
    /// tangent.
    /// </summary>
    float _tilt_angle = 0f;
    public float tilt_angle
    {
        get
        {
            return _tilt_angle;
        }
        set
        {
            _tilt_angle = value;
            needRebuild3D = true;
        }
    }

    /// <summary>
    /// alwaysDraw makes Update draw the outline even when the roof is not selected. isBlocked makes
    /// DragCEIE wait for mouse-up without moving the roof. fixTiltAngle makes height edits in
    /// SetupHeight change the footprint instead of the angle.
    /// </summary>
    public bool alwaysDraw = true;
    public bool isBlocked = false;
    public bool fixTiltAngle = false;
    #endregion
    #region Redeclared Props
    /// <summary>
    /// Height comes from getHeight. The reported size therefore changes whenever tilt, thickness or
    /// the relevant footprint side changes, even though no height value is stored.
    /// </summary>
    public override Vector3 Size
    {
        get
        {
            return new Vector3(width, getHeight, length);
        }
    }
    public override bool isSpecificable
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Hides or shows the 2D marker together with the object. The null check covers calls made
    /// before Start has created the marker.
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
            if (counter != null)
            {
                counter.SetActive(!value);
            }
        }
    }
    #endregion
    #endregion


    #region Stantard Methods
    /// <summary>
    /// Caches the transform before Start and before any Update. The tag set here marks the plan
    /// object, and the 3D parts get their own tag in Build3D.
    /// </summary>
    void Awake() //Called when script is starting to work
    {
        tTransform = transform;
        gameObject.tag = "2dRoof";
    }
    /// <summary>
    /// Waits for the lot to preload and then puts its source texture on the marker's material. The
    /// marker is shown only after that, according to Hidden. If the marker is gone by then, nothing
    /// is changed.
    /// </summary>
    IEnumerator LoadAndSetupTexture()
    {
        yield return StartCoroutine(lot.Preload());
        if (counter == null)
        {
            yield break;
        }
        counter.GetComponent<Renderer>().sharedMaterial.SetTexture("_MainTex", lot.sourceTexture);
        if (counter != null)
        {
            counter.SetActive(!Hidden);
        }
    }
    /// <summary>
    /// A numeric string is cast directly to the enum through SetRoofType. Any other string is
    /// parsed by member name, and that parse is case-sensitive. For example, "fourramp" gives the
    /// four-ramp shape, while "FourRamp" throws, logs a warning and falls back to oneramp.
    /// </summary>
    void SetValue(string _val)
    {
        int iT;
        if (int.TryParse(_val, out iT))
        {
            SetRoofType(iT);
        }
        else
        {
            try
            {
                type = (RoofType)System.Enum.Parse(typeof(RoofType), _val);
            }
            catch (System.Exception e)
            {
                Debug.LogWarningFormat("Parce roof type error: {0} err: {1}", _val, e.Message);
                type = RoofType.oneramp;
            }
        }
    }
    void SetRoofType(int _t)
    {
        type = (RoofType)_t;
    }
    /// <summary>
    /// Builds the 2D marker with a new Material for this roof only. Colour and texture changes made
    /// later through sharedMaterial therefore stay on this roof's marker.
    /// </summary>
    void Start()
    {
        Material oMat = new Material(MaterialsManager.ShColoredUnlitTransparentTexture);
        // The marker starts onPlanSize.y above the roof origin. UpdatePositionCounter later lifts
        // it to the roof's computed height.
        counter = FUtilities.CreatePlane(transform.position + Vector3.up * onPlanSize.y, Vector3.forward, oMat, 0, "2D View", "Generic", 0.5f, 0.5f);
        counter.transform.parent = transform;
        counter.transform.localRotation = Quaternion.identity;
        // The roof and its marker share the Furniture layer, so anything that filters by that
        // layer sees both.
        gameObject.layer = counter.layer = LayerMask.NameToLayer("Furniture");
        counter.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", Color.white);

        counter.transform.localScale = onPlanSize;
        counter.AddComponent<MSHelper>().target = gameObject;

        // The handler is added before the first UpdateConnectedObjects message is sent.
        CUtility.TryAddComponent<ObjectTransformChangeHandler>(gameObject);
        gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);

        // The box collider is set up only after the texture load finishes. If that has not
        // happened when UpdatePositionCounter runs below, bCol is still null there, and the
        // collider keeps a centre 0.5 up until the next UpdatePositionCounter call.
        CommonHelper.RunCoroutine(LoadAndSetupTexture(), () =>
        {
            bCol = gameObject.GetComponent<BoxCollider>();
            if (bCol == null)
            {
                bCol = gameObject.AddComponent<BoxCollider>();
            }
            bCol.size = onPlanSize;
            bCol.center = Vector3.up * 0.5f;
        });

        UpdateMyRoom();
        UpdatePositionCounter();
        // Forces the first Build3D into a full build, even if an instanceGO was assigned before
        // Start ran.
        needRebuild3D = true;
    }
    /// <summary>
    /// Only the marker's renderer is switched off, so the marker GameObject stays active and keeps
    /// its settings. OnEnable turns the renderer back on.
    /// </summary>
    void OnDisable()
    {
        if ((counter != null) && (counter.GetComponent<Renderer>() != null))
        {
            counter.GetComponent<Renderer>().enabled = false;
        }
    }
    void OnEnable()
    {
        if ((counter != null) && (counter.GetComponent<Renderer>() != null))
        {
            counter.GetComponent<Renderer>().enabled = true;
        }
    }

    #endregion

    #region Own
    /// <summary>
    /// Records this roof as added, so undo can remove it. StartDragFromCatalogIE calls it only
    /// after the drop has landed inside the limits.
    /// </summary>
    public void CreateURAddRoof()
    {
        UndoRedo.InsertIntoUndoRedo(new URAddPOPObj(this, true));
    }
    /// <summary>
    /// Loads the shape from the options table, using defaults of 4, 4 and 0.3 when width, length or
    /// thickness are absent. Width, length and thickness are read first because the angle
    /// conversion below depends on them.
    /// </summary>
    public void GetStartData()
    {
        width = GetOption("f_Width", 4f);
        length = GetOption("f_Length", 4f);
        thickness = GetOption("f_Thickness", 0.3f);
        if (HasOption("f_Tilt_angle"))
        {
            tilt_angle = GetOption("f_Tilt_angle", 30f);
        }
        else
        {
            // When options hold a height but no angle, the height is turned into an angle and the
            // option is replaced. For example, a one-ramp roof with f_Height 2, thickness 0.3 and
            // length 4 gets atan(1.7/4), about 23.03°. Type must already be set, because the
            // conversion branches on it.
            tilt_angle = GetTiltAngleForHeight(GetOption("f_Height", 2f));
            DeleteOption("f_Height");
            SetOption("f_Tilt_angle", tilt_angle);
        }
        // A model roof takes its footprint from the lot's size and ignores the saved width and
        // length.
        if (type == RoofType.model)
        {
            width = lot.size.x;
            length = lot.size.z;
        }
    }

    /// <summary>
    /// Applies a new total height. Normally the height is turned into a tilt angle, which goes
    /// through the 1–89° check in SetupTilAngle. With fixTiltAngle set, or for a model roof, the
    /// footprint or the scale is changed instead.
    /// </summary>
    void SetupHeight(Vector3 _size)
    {
        if (!fixTiltAngle && type != RoofType.model)
        {
            float tilt_angle = GetTiltAngleForHeight(_size.y);
            SetupTilAngle(tilt_angle);
        }
        else
        {
            switch (type)
            {
                case RoofType.oneramp:
                    // Solves getHeight for length. With height 2.609, thickness 0.3 and tilt 30°,
                    // the new length is 2.309 / 0.577 = 4.0.
                    length = (_size.y - thickness) / Mathf.Tan(_tilt_angle * Mathf.Deg2Rad);
                    break;
                case RoofType.model:
                    // Scales the model vertically so that getHeight, which is scale × lot height,
                    // equals the request. For example, a lot 2 high with a request of 3 gets y
                    // scale 1.5.
                    transform.localScale = new Vector3(transform.localScale.x, _size.y / lot.size.y, transform.localScale.z);
                    break;
                default:
                    // Used by the two-ramp, four-ramp and fracture shapes, where the ridge rises
                    // over half the width. With height 1.455, thickness 0.3 and tilt 30°, the new
                    // width is 2 × 1.155 / 0.577 = 4.0.
                    width = 2 * (_size.y - thickness) / Mathf.Tan(_tilt_angle * Mathf.Deg2Rad);
                    break;
            }
        }
        if (URGui.in3D)
        {
            StartCoroutine(Build3D());
        }
        gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Applies a size from an editor or a 3D scale. Width and length are set first because the
    /// angle calculation below depends on them. The angle goes straight into the backing field, and
    /// unlike SetupTilAngle, no 1–89° range is applied here. The width and length setters have
    /// already marked the mesh stale.
    /// </summary>
    void SetupSize(Vector3 _size)
    {
        width = _size.x;
        length = _size.z;
        SetOption("f_Width", width);
        SetOption("f_Length", length);
        if (!fixTiltAngle)
        {
            _tilt_angle = GetTiltAngleForHeight(_size.y);
            float _height = getHeight;
            SetOption("f_Tilt_angle", _tilt_angle);
        }
        if (URGui.in3D)
        {
            StartCoroutine(Build3D());
        }
        gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
    }
    /// <summary>
    /// Only refreshes the stored 3D Euler angles from the plan transform.
    /// </summary>
    void UpdateSizes()
    {
        UpdateEulers();
    }
    void UpdateEulers()
    {
        eulerOf3DObject = transform.eulerAngles;
    }

    /// <summary>
    /// Sets height over the floor as a local y. UpdateOF below sets world y instead, so the two
    /// differ whenever the parent is offset.
    /// </summary>
    void SetupOverFloor(float _of)
    {
        transform.localPosition = new Vector3(transform.localPosition.x, _of, transform.localPosition.z);
        if (URGui.in3D)
        {
            Update3DPosition(Vector3.zero);
        }
        UpdatePositionCounter();
        gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
    }
    /// <summary>
    /// After the base update, the 3D object is moved back onto the plan's local position.
    /// </summary>
    public override void Update3D()
    {
        base.Update3D();
        Update3DPosition(Vector3.zero);
    }

    /// <summary>
    /// Places the 3D object at the plan's local position plus the offset. It does nothing until
    /// Build3D has created the object.
    /// </summary>
    public override void Update3DPosition(Vector3 offset)
    {
        if (instanceGO != null)
        {
            instanceGO.transform.localPosition = transform.localPosition + offset;
        }
    }

    /// <summary>
    /// Prefers the angles of the 3D object, because they can include tilt that the flat plan
    /// transform does not hold.
    /// </summary>
    public override void UpdateEulerFor3D()
    {
        if (instanceGO != null)
        {
            eulerOf3DObject = instanceGO.transform.eulerAngles;
        }
        else
        {
            eulerOf3DObject = transform.eulerAngles;
        }
    }
    void Update3DRotation()
    {
        if (instanceGO != null)
        {
            Update3DRotation(instanceGO);
        }
    }
    /// <summary>
    /// Applies the stored 3D angles to any given object. A null object is ignored.
    /// </summary>
    void Update3DRotation(GameObject go)
    {
        if(go == null)
        {
            return;
        }
        go.transform.rotation = Quaternion.Euler(eulerOf3DObject);
    }
    void UpdateEulerFor3DFrom2D()
    {
        eulerOf3DObject = transform.eulerAngles;
    }
    /// <summary>
    /// Copies only the yaw and the local position back to the plan, so any pitch or roll on the 3D
    /// object stays out of the 2D transform. A grouped roof also asks its group to recompute its
    /// size.
    /// </summary>
    public override void Update2DFrom3D()
    {
        if (instanceGO != null)
        {
            transform.eulerAngles = new Vector3(0, instanceGO.transform.eulerAngles.y, 0);
            transform.localPosition = instanceGO.transform.localPosition;
            if (inGroup)
            {
                myGroup.UpdateSize(true);
            }
        }
    }
    void UpdateOF(float _of)
    {
        transform.position = new Vector3(transform.position.x, _of, transform.position.z);
        UpdatePositionCounter();
    }
    /// <summary>
    /// The undo record is created before DestroyThis so it can capture the roof while it still
    /// exists.
    /// </summary>
    public void DestroyThisMan()
    {
        UndoRedo.InsertIntoUndoRedo(new URRemovePOPObj(this));
        DestroyThis();
    }
    /// <summary>
    /// Unregisters from the floor, removes the 3D object, clears the selection if it points here,
    /// notifies connected objects and then destroys the plan object.
    /// </summary>
    public override void DestroyThis()
    {
        myFloor.RemoveRoof(this);
        if (instanceGO != null)
        {
            Destroy(instanceGO);
        }
        if (MultiselectManager.Selected == this)
        {
            MultiselectManager.Unselect();
        }
        gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
        Destroy(gameObject);
    }

	/// <summary>
	/// Polls each frame until the roof has left its starting position, and stops early if the left
	/// mouse button is released first.
	/// </summary>
	public IEnumerator WatchForTrashBin()
	{
        Vector3 savePos = transform.position;
		while ((savePos - transform.position).magnitude == 0f)
		{
			yield return null;
			if (!InputVCR.handler.GetMouseButton(0))
				yield break;
		}
		InputVCR.handler.GetMouseButton(0);
	}
    public void DestroyThisManWithOutRecalc()
    {
        DestroyThisMan();
    }
    public void SetDontCutValue(bool _dontCut)
    {
        DontCut = _dontCut;
    }

    /// <summary>
    /// Clones with an offset from the cursor, drags the clone, and does not select it afterwards.
    /// </summary>
    void CloneThisManWShift(Vector3 _shift)
    {
        StartCoroutine(CloneThis(_shift,false,true));
    }

   void CloneThisMan()
    {
        StartCoroutine(CloneThis());
    }
    IEnumerator CloneThis()
    {
        yield return StartCoroutine(CloneThis(Vector3.zero, true));
    }
    /// <summary>
    /// Creates a roof from the same lot on the floor currently shown, then copies transform, flags,
    /// options and shape into it. The shape setters mark the clone's mesh stale. If the floor
    /// cannot create it, only an error is logged.
    /// </summary>
    IEnumerator CloneThis(Vector3 shift, bool _selectAfterDrag, bool _dragCloned = true)
    {
        RoofObject ro = myFloor.myFlat.currentFloor.AddRoof(lot, true);
        if (ro != null)
        {
            ro.transform.position = transform.position;
            ro.transform.rotation = transform.rotation;
            ro.alwaysDraw = alwaysDraw;
            ro.transform.localScale = transform.localScale;
            ro.eulerOf3DObject = eulerOf3DObject;
            // Hashtable.Clone gives the copy its own table, though any reference-type values
            // inside it are shared with the source.
            ro.options = options.Clone() as Hashtable;
            ro.type = type;
            ro.fixTiltAngle = fixTiltAngle;
            ro.width = width;
            ro.length = length;
            ro.tilt_angle = tilt_angle;
            ro.thickness = thickness;
            // Waiting one frame lets the clone's own Start run, which creates its marker, before
            // the materials are copied.
            yield return null;
            ro.SetMatsOFFurniture(GetMatsOfFurniture());
			if (_dragCloned)
			{
				// The offset passed to DragCEIE is added to the cursor's plane point. DragCEIE
				// uses only its x and z, so the shift decides where the clone sits relative to the
				// cursor.
				yield return StartCoroutine(ro.DragCEIE((Vector3.up * transform.position.y + shift), false));
				yield return null;
				if (_selectAfterDrag && !URGui.in3D)
					MultiselectManager.SetSelectWithUR(ro);
				// isBlocked is copied only after the drag, because a blocked roof would make
				// DragCEIE wait without moving the clone.
				ro.isBlocked = isBlocked;
			}
        }
        else
        {
            Debug.LogError("Can't create clone of contour control!");
        }
    }



    #region Hovering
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
    /// The marker turns the multiselect colour when this roof is in the multiselection, and white
    /// otherwise. Each roof owns its marker material, so this affects no other object.
    /// </summary>
    public override void ChooseColor()
    {
        if (counter == null)
        {
            return;
        }
        if (msSelected)
        {
            counter.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", UGlobalParameters.handler.multiSelectColor);
            return;
        }
        else
        {
            counter.GetComponent<Renderer>().sharedMaterial.SetColor("_Color", Color.white);
            return;
        }
    }
    #endregion
    #region Selection
    public override void Select()
    {
        base.Select();
    }


    /// <summary>
    /// Multiselection is ignored outside SelectAndMove mode. The colour is refreshed only when the
    /// selection is accepted.
    /// </summary>
    public override void SelectMS()
    {
        if (MouseModeManager.currentMode != MouseMode.SelectAndMove)
        {
            return;
        }
        base.SelectMS();
        ChooseColor();
    }
    #endregion
    #region Drag
    /// <summary>
    /// Sets the full local position, including y, and keeps the 3D object on it. The guard covers
    /// calls that arrive after the object has been destroyed.
    /// </summary>
    public override void SimpleDrag(Vector3 pos)
    {
        if (transform == null)
        {
            return;
        }
        base.SimpleDrag(pos);
        transform.localPosition = pos;
        Update3DPosition(Vector3.zero);
    }

    public override void AfterSimpleDrag()
    {
        base.AfterSimpleDrag();
        gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
        UpdateMyRoom();
    }


    /// <summary>
    /// Starts a drag without requiring the roof to be selected.
    /// </summary>
    public IEnumerator DragCEIE(Vector3 d)
    {
        yield return StartCoroutine(DragCEIE(d, false));
    }
    /// <summary>
    /// Runs one mouse drag. d is the grab offset from the cursor to the roof. If checkSelected is
    /// set, an unselected roof returns at once.
    /// </summary>
    public IEnumerator DragCEIE(Vector3 d, bool checkSelected)
    {
        if (HiddenByGroup)
        {
            yield break;
        }
        // A blocked roof never moves: it waits for mouse-up, then reports the end of the drag and
        // becomes the selection.
        if (isBlocked)
        {
            while (true)
            {
                if (InputVCR.handler.GetMouseButtonUp(0))
                {
                    gameObject.SendMessage("OnEndDrag", SendMessageOptions.DontRequireReceiver);
                    MultiselectManager.Selected = this;
                    yield break;
                }
                else
                {
                    yield return null;
                }
            }
        }
        if (checkSelected && !isSelected && !msSelected)
        {
            yield break;
        }

        bool collidWithWallF = false;
        bool collidWithWallR = false;
        bool mousemoved = false;
        Vector3 mpos = InputVCR.handler.mousePosition;

        // Waits for the cursor to move while the button is held. A click released without movement
        // skips the movement loop, but still runs the selection and notifications after it.
        while (InputVCR.handler.GetMouseButton(0))
        {
            if (InputVCR.handler.mousePosition != mpos)
            {
                mousemoved = true;
                break;
            }
            yield return null;
        }
        // Each frame, the roof follows the cursor's plane point plus the grab offset in x and z
        // and keeps its own height. Positions whose footprint falls outside the limits are
        // skipped, so the roof stays at its last valid spot, unless it came from the catalog.
        while (mousemoved && InputVCR.handler.GetMouseButton(0))
        {
            yield return null;
            dragged = true;
            Vector3 v3 = FUtilities.MouseRayToPlanePos + d;
            if (fromCat || !IsOutOfLimitWhole(v3))
            {
                transform.localPosition = new Vector3(v3.x, transform.localPosition.y, v3.z);
                if (collidWithWallF || collidWithWallR)
                {
                    UpdateEulerFor3DFrom2D();
                }
                if (URGui.in3D)
                {
                    Update3DPosition(Vector3.zero);
                }
            }
        }

		// Runs after every unblocked drag, moved or not: the roof becomes the selection with undo,
		// the drag-end message goes out, and connected objects and the room are refreshed.
		MultiselectManager.SetSelectWithUR(this);
        gameObject.SendMessage("OnEndDrag", SendMessageOptions.DontRequireReceiver);
        dragged = false;
        gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
        UpdateMyRoom();
    }

    /// <summary>
    /// The offset stored here keeps the point under the cursor fixed during the drag. For example,
    /// a roof at x 5 grabbed at x 4 stays 1 unit to the right of the cursor. With a multiselection,
    /// each selected object gets its own offset through the DragActivator message.
    /// </summary>
    public void TryDragSelected()
    {
        Vector3 md = FUtilities.MouseRayToPlanePos;
        bool selectedMoreThanThis = MultiselectManager.SelectedMoreThanThis(this);
        if (!selectedMoreThanThis)
        {
            StartCoroutine(DragActivator(transform.position - md));
        }
        else
        {
            List<POPObject> mSlist = MultiselectManager.GetSelected;
            for (int i = 0; i < mSlist.Count; i++)
            {
                POPObject pp = mSlist[i];
                if (pp == null)
                {
                    continue;
                }
                pp.SendMessage("DragActivator", pp.transform.position - md, SendMessageOptions.DontRequireReceiver);
            }
        }
    }


    /// <summary>
    /// The undo record captures the state before the drag and is updated with the new state after
    /// it.
    /// </summary>
    IEnumerator DragActivator(Vector3 d)
    {
        Vector3 savePos = transform.position;
        URChangePOPObj ur = new URChangePOPObj(this);

        if (HotKeysManager.AltDown)
            yield return CloneThis(Vector3.zero, false, false);
        {
            yield return StartCoroutine(DragCEIE(d));
            StopDraggingThis();
            UpdatePositionCounter();
            ur.UpdateNewState();
		}
		// A drag that ends where it started adds nothing to the undo stack.
		if (savePos != transform.position)
		{
			UndoRedo.InsertIntoUndoRedo(ur);
		}
    }


    /// <summary>
    /// Lifts the marker to the top of the roof and moves the box collider's centre to that height.
    /// For example, a roof at y 3 with height 2.609 puts the marker at y 5.609.
    /// </summary>
    void UpdatePositionCounter()
    {
        if (counter != null)
        {
            counter.transform.position = new Vector3(counter.transform.position.x, transform.position.y + getHeight, counter.transform.position.z);
        }
        if (bCol != null)
        {
            bCol.center = new Vector3(0, getHeight, 0);
        }
    }
    public void StopDraggingThis()
    {
    }

    #endregion
    public void StartDragFromCatalog()
    {
        StartCoroutine(StartDragFromCatalogIE());
    }
    /// <summary>
    /// GetStartData runs first so that the limit checks and the outline use real dimensions during
    /// the drag. A roof dropped outside the limits is destroyed, and no undo entry is made.
    /// </summary>
    public IEnumerator StartDragFromCatalogIE()
    {
        GetStartData();
        fromCat = true;
        yield return DragCEIE(Vector3.zero, false);
        fromCat = false;
        if (IsOutOfLimit == true)
        {
            DestroyThis();
            yield break;
        }
        CreateURAddRoof();
        yield break;
    }


    /// <summary>
    /// Outlines are drawn only in the 2D view, and only for visible roofs that are selected or set
    /// to alwaysDraw. The this != null test catches a destroyed component that Unity still calls.
    /// </summary>
    void Update()
    {
        if (!URGui.in3D)
        {
            if (isSelected || alwaysDraw)
            {
                if (this != null && tTransform != null && !Hidden)
                {
                    DrawThis();
                }
            }
        }
    }

    public override void StartDrag()
    {
        TryDragSelected();
    }


    /// <summary>
    /// Tests the four corners of the footprint, using the current forward and right directions, so
    /// a rotated roof is checked at its real corners. For example, an unrotated roof 4 wide and 6
    /// long at the origin checks (±2, ±3) in x and z.
    /// </summary>
    public bool IsOutOfLimitWhole(Vector3 _p)
    {
        if (SpaceLimiter.OutOfLimit(_p + tTransform.forward * length * 0.5f + tTransform.right * width * 0.5f))
        {
            return true;
        }
        if (SpaceLimiter.OutOfLimit(_p + tTransform.forward * length * 0.5f - tTransform.right * width * 0.5f))
        {
            return true;
        }
        if (SpaceLimiter.OutOfLimit(_p - tTransform.forward * length * 0.5f - tTransform.right * width * 0.5f))
        {
            return true;
        }
        if (SpaceLimiter.OutOfLimit(_p - tTransform.forward * length * 0.5f + tTransform.right * width * 0.5f))
        {
            return true;
        }
        return false;
    }
    public bool IsOutOfLimitWhole()
    {
        return IsOutOfLimitWhole(tTransform.localPosition);
    }
    /// <summary>
    /// Registers a GL closure for this frame. The colour is chosen now and captured, while corner
    /// positions are read from the transform when the closure runs. Model roofs share the plain
    /// rectangle with one-ramp roofs.
    /// </summary>
    void DrawThis()
    {
        Color col;
        if (IsOutOfLimitWhole() && dragged)
        {
            col = UGlobalParameters.handler.wrongColor;
        }
        else
        {
            col = UGlobalParameters.handler.selectedColor;
        }
        switch (type)
        {
            case RoofType.oneramp:
            case RoofType.model:
                GLDrawer.AddDrawer(() =>
                {
                    if (tTransform == null)
                    {
                        return;
                    }
                    GL.Begin(GL.LINES);
                    GL.Color(col);
                    GLDrawer.DrawGLDottedLine(transform.position + transform.right * 0.5f * width + transform.forward * 0.5f * length, transform.position + transform.right * 0.5f * width - transform.forward * 0.5f * length);
                    GLDrawer.DrawGLDottedLine(transform.position + transform.right * 0.5f * width - transform.forward * 0.5f * length, transform.position - transform.right * 0.5f * width - transform.forward * 0.5f * length);
                    GLDrawer.DrawGLDottedLine(transform.position - transform.right * 0.5f * width - transform.forward * 0.5f * length, transform.position - transform.right * 0.5f * width + transform.forward * 0.5f * length);
                    GLDrawer.DrawGLDottedLine(transform.position - transform.right * 0.5f * width + transform.forward * 0.5f * length, transform.position + transform.right * 0.5f * width + transform.forward * 0.5f * length);
                    GL.End();
                });
                return;
            // A rectangle with the ridge drawn along the centre line. The back and front edges are
            // drawn as two halves that meet at the ridge ends.
            case RoofType.tworamp:
                GLDrawer.AddDrawer(() =>
                {
                    if (tTransform == null)
                    {
                        return;
                    }
                    GL.Begin(GL.LINES);
                    GL.Color(col);
                    GLDrawer.DrawGLDottedLine(transform.position + transform.right * 0.5f * width + transform.forward * 0.5f * length, transform.position + transform.right * 0.5f * width - transform.forward * 0.5f * length);
                    GLDrawer.DrawGLDottedLine(transform.position - transform.forward * 0.5f * length, transform.position - transform.right * 0.5f * width - transform.forward * 0.5f * length);
                    GLDrawer.DrawGLDottedLine(transform.position + transform.right * 0.5f * width - transform.forward * 0.5f * length, transform.position - transform.forward * 0.5f * length);
                    GLDrawer.DrawGLDottedLine(transform.position - transform.right * 0.5f * width - transform.forward * 0.5f * length, transform.position - transform.right * 0.5f * width + transform.forward * 0.5f * length);
                    GLDrawer.DrawGLDottedLine(transform.position - transform.right * 0.5f * width + transform.forward * 0.5f * length, transform.position + transform.forward * 0.5f * length);
                    GLDrawer.DrawGLDottedLine(transform.position + transform.forward * 0.5f * length, transform.position + transform.right * 0.5f * width + transform.forward * 0.5f * length);
                    GLDrawer.DrawGLDottedLine(transform.position - transform.forward * 0.5f * length, transform.position + transform.forward * 0.5f * length);
                    GL.End();
                });
                return;
            // The ridge runs between ±diff/2 on the forward axis, and four hip lines join it to
            // the corners. For example, length 6 and width 4 give a ridge 2 long. With length at
            // or below width, diff stays at 0.01 and the hips meet almost at one point.
            case RoofType.fourramp:
                float diff = Mathf.Max(0.01f, length - width);
                GLDrawer.AddDrawer(() =>
                {
                    if (tTransform == null)
                    {
                        return;
                    }
                    GL.Begin(GL.LINES);
                    GL.Color(col);
                    GLDrawer.DrawGLDottedLine(transform.position + transform.right * 0.5f * width + transform.forward * 0.5f * length, transform.position + transform.right * 0.5f * width - transform.forward * 0.5f * length);
                    GLDrawer.DrawGLDottedLine(transform.position + transform.right * 0.5f * width - transform.forward * 0.5f * length, transform.position - transform.right * 0.5f * width - transform.forward * 0.5f * length);
                    GLDrawer.DrawGLDottedLine(transform.position - transform.right * 0.5f * width - transform.forward * 0.5f * length, transform.position - transform.right * 0.5f * width + transform.forward * 0.5f * length);
                    GLDrawer.DrawGLDottedLine(transform.position - transform.right * 0.5f * width + transform.forward * 0.5f * length, transform.position + transform.right * 0.5f * width + transform.forward * 0.5f * length);
                    GLDrawer.DrawGLDottedLine(transform.position - transform.right * 0.5f * width + transform.forward * 0.5f * length, transform.position + transform.forward * 0.5f * diff);
                    GLDrawer.DrawGLDottedLine(transform.position + transform.right * 0.5f * width + transform.forward * 0.5f * length, transform.position + transform.forward * 0.5f * diff);
                    GLDrawer.DrawGLDottedLine(transform.position - transform.right * 0.5f * width - transform.forward * 0.5f * length, transform.position - transform.forward * 0.5f * diff);
                    GLDrawer.DrawGLDottedLine(transform.position + transform.right * 0.5f * width - transform.forward * 0.5f * length, transform.position - transform.forward * 0.5f * diff);
                    GLDrawer.DrawGLDottedLine(transform.position + transform.forward * 0.5f * diff, transform.position - transform.forward * 0.5f * diff);
                    GL.End();
                });
                return;
            case RoofType.tworwithfracture:
                GLDrawer.AddDrawer(() => { DrawTwoRampWithFracture(col); });
                return;
        }
    }
    /// <summary>
    /// Outline of a two-slope roof whose slopes break at 0.333 of the width on each side of the
    /// centre. Lines along the length mark both breaks and the ridge.
    /// </summary>
    void DrawTwoRampWithFracture(Color col)
    {
        if (tTransform == null)
        {
            return;
        }
        GL.Begin(GL.LINES);
        GL.Color(col);
        GLDrawer.DrawGLDottedLine(transform.position + transform.right * 0.5f * width + transform.forward * 0.5f * length, transform.position + transform.right * 0.5f * width - transform.forward * 0.5f * length);
        GLDrawer.DrawGLDottedLine(transform.position + transform.right * 0.5f * width - transform.forward * 0.5f * length, transform.position + transform.right * 0.333f * width - transform.forward * 0.5f * length);
        GLDrawer.DrawGLDottedLine(transform.position + transform.right * 0.333f * width - transform.forward * 0.5f * length, transform.position - transform.forward * 0.5f * length);
        GLDrawer.DrawGLDottedLine(transform.position - transform.forward * 0.5f * length, transform.position - transform.right * 0.333f * width - transform.forward * 0.5f * length);
        GLDrawer.DrawGLDottedLine(transform.position - transform.right * 0.5f * width - transform.forward * 0.5f * length, transform.position - transform.right * 0.333f * width - transform.forward * 0.5f * length);
        GLDrawer.DrawGLDottedLine(transform.position - transform.right * 0.5f * width - transform.forward * 0.5f * length, transform.position - transform.right * 0.5f * width + transform.forward * 0.5f * length);
        GLDrawer.DrawGLDottedLine(transform.position - transform.right * 0.333f * width - transform.forward * 0.5f * length, transform.position - transform.right * 0.333f * width + transform.forward * 0.5f * length);
        GLDrawer.DrawGLDottedLine(transform.position + transform.right * 0.333f * width - transform.forward * 0.5f * length, transform.position + transform.right * 0.333f * width + transform.forward * 0.5f * length);
        GLDrawer.DrawGLDottedLine(transform.position - transform.right * 0.5f * width + transform.forward * 0.5f * length, transform.position - transform.right * 0.333f * width + transform.forward * 0.5f * length);
        GLDrawer.DrawGLDottedLine(transform.position - transform.right * 0.333f * width + transform.forward * 0.5f * length, transform.position + transform.forward * 0.5f * length);
        GLDrawer.DrawGLDottedLine(transform.position + transform.forward * 0.5f * length, transform.position + transform.right * 0.333f * width + transform.forward * 0.5f * length);
        GLDrawer.DrawGLDottedLine(transform.position + transform.right * 0.333f * width + transform.forward * 0.5f * length, transform.position + transform.right * 0.5f * width + transform.forward * 0.5f * length);
        GLDrawer.DrawGLDottedLine(transform.position - transform.forward * 0.5f * length, transform.position + transform.forward * 0.5f * length);
        GL.End();
    }
    /// <summary>
    /// Zero and negative thickness are ignored, so the slab never becomes flat or inverted through
    /// this path.
    /// </summary>
    void SetupThickness(float _thickness)
    {
        if (_thickness > 0)
        {
            thickness = _thickness;
            SetOption("f_Thickness", thickness);
            if (URGui.in3D)
            {
                StartCoroutine(Build3D());
            }
        }
    }

    /// <summary>
    /// Only angles strictly between 1° and 89° are kept. For example, 0.5° or 89° leave the angle
    /// and the option unchanged and do not rebuild.
    /// </summary>
    void SetupTilAngle(float _tilt)
    {
        if (_tilt > 1 && _tilt < 89)
        {
            tilt_angle = _tilt;
            SetOption("f_Tilt_angle", tilt_angle);
            if (URGui.in3D)
            {
                StartCoroutine(Build3D());
            }
        }
    }

#endregion

    #region OtherMethods
    /// <summary>
    /// Set by every shape setter and by Start, and cleared at the end of a full Build3D. While it
    /// is false and the 3D object exists, Build3D only updates the pose.
    /// </summary>
    private bool needRebuild3D = true;

    /// <summary>
    /// Tilt is in degrees. With tilt 30° and thickness 0.3: a one-ramp roof with length 4 is 0.577
    /// × 4 + 0.3 = 2.609 high, and a two-ramp roof with width 4 is 0.577 × 2 + 0.3 = 1.455 high.
    /// Four-ramp roofs use the same width-based default branch.
    /// </summary>
    public float getHeight
    {
        get
        {
            switch (type)
            {
                case RoofType.model:
                    return transform.localScale.y * lot.size.y;
                case RoofType.oneramp:
                    return Mathf.Tan(_tilt_angle * Mathf.Deg2Rad) * length + thickness;
                case RoofType.tworamp:
                case RoofType.tworwithfracture:
                default:
                    return Mathf.Tan(_tilt_angle * Mathf.Deg2Rad) * width * 0.5f + thickness;
            }
        }
        set
        {

        }
    }
    /// <summary>
    /// The inverse of getHeight. For thickness 0.3 and h 2: a one-ramp roof of length 4 gives
    /// atan(1.7/4), about 23.03°, and a two-ramp roof of width 4 gives atan(0.85), about 40.36°. A
    /// height at or below thickness yields 0° or a negative angle, which SetupTilAngle rejects.
    /// </summary>
    public float GetTiltAngleForHeight(float h)
    {
        switch (type)
        {
            case RoofType.model:
                return 0;
            case RoofType.oneramp:
                return Mathf.Atan((h - thickness) / length) * Mathf.Rad2Deg;
            case RoofType.tworamp:
            case RoofType.tworwithfracture:
            default:
                return Mathf.Atan(2 * (h - thickness) / width) * Mathf.Rad2Deg;
        }
    }

    /// <summary>
    /// The roof goes through FSRoof and its hashtable form, which is then JSON-encoded.
    /// </summary>
    public override string Serialize()
    {
        return JSON.JsonEncodeH(SerializeToFS().GetHRoof(), true);
    }
    /// <summary>
    /// A missing id list is replaced with an empty one before FSRoof reads the data with it.
    /// </summary>
    public override void Deserialize(string data, System.Action onDone, List<string> ids = null)
    {
        if (ids == null)
        {
            ids = new List<string>();
        }
        FSRoof fsR = new FSRoof(JSON.JsonDecodeH(data), ref ids);
        UpdateFromFS(fsR, onDone);
    }

    /// <summary>
    /// Restores the roof from saved data. Options must be set before GetStartData, because width,
    /// length, thickness and tilt are read back from them. Type is set earlier still, because the
    /// angle conversion and the model footprint depend on it. onDone runs only after colours or
    /// material sets have finished applying.
    /// </summary>
    public void UpdateFromFS(FSRoof fsRoof, System.Action onDone)
    {
        transform.localPosition = fsRoof.pos;
        eulerOf3DObject = fsRoof.rot;
        type = (RoofType)fsRoof.type;
        alwaysDraw = fsRoof.alwaysDraw;
        isBlocked = fsRoof.isBlocked;
        // The plan keeps only the yaw, while the full saved angles stay in eulerOf3DObject for the
        // 3D object.
        Vector3 eul = new Vector3(0, eulerOf3DObject.y, 0);
        transform.rotation = Quaternion.Euler(eul);
        lot = CatalogObjectStatic.FindLotById(fsRoof.lotid);
        fixTiltAngle = fsRoof.fixTiltAngle;
        SetupOptions(fsRoof.options);
        GetStartData();
        UpdateMyRoom();
        // Connected objects are notified one frame later.
        CommonHelper.WaitForFrame(() => gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver));
        if (URGui.in3D)
        {
            StartCoroutine(Build3D());
        }
        // Saved colours take priority. They are applied and then pushed onto the 3D object if one
        // exists. Without saved colours, the lot's default material sets are applied instead.
        if(fsRoof.colors != null && fsRoof.colors.Count > 0)
        {
            setsSetuped = true;
            CommonHelper.RunCoroutine(SetupColors(fsRoof.colors, true), () =>
            {
                if (instanceGO != null)
                {
                    CommonHelper.RunCoroutine(SetupMatsTo(instanceGO), () => {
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
        {
            CommonHelper.RunCoroutine(SetupSets(lot), () =>{
                onDone?.Invoke();
                CallOnObjectChange();
            });
        }
    }

    /// <summary>
    /// Width, length, thickness and tilt have no fields of their own here. They are saved through
    /// the options table, which the Setup* handlers keep up to date, and restored from it by
    /// GetStartData.
    /// </summary>
    public FSRoof SerializeToFS()
    {
        FSRoof fsR = new FSRoof();

        fsR.id = id;
        fsR.pos = transform.localPosition;
        fsR.rot = eulerOf3DObject;
        fsR.type = (int)type;
        fsR.alwaysDraw = alwaysDraw;
        fsR.isBlocked = isBlocked;
        fsR.lotid = lot.id;
        fsR.fixTiltAngle = fixTiltAngle;
        fsR.colors = GetColors();
        fsR.options = GetOptions();
        return fsR;
    }

    /// <summary>
    /// Creates or refreshes the 3D roof. Colliders are enabled first. Then the pose is refreshed if
    /// nothing is stale, or the geometry is rebuilt for the current type, followed by snap points
    /// and materials.
    /// </summary>
    public IEnumerator Build3D()
    {
        DevDebug.Log("Build roof 3d");
        EnableColliders(true);
        // Fast path: when nothing is stale, only the position and the stored 3D angles are
        // applied.
        if (instanceGO != null && !needRebuild3D)
        {
            instanceGO.transform.localPosition = transform.localPosition;
            instanceGO.transform.rotation = Quaternion.Euler(eulerOf3DObject);
            yield break;
        }
        // Both flags stay false for the whole rebuild, including the material step. Code that
        // checks them sees the roof as not ready until the last lines run.
        MaterialsSetuped = false;
        loaded = false;

        // The 3D object is created once and keeps links back to the plan object and to this roof.
        // The floor then takes it as a child.
        if (instanceGO == null)
        {
            instanceGO = new GameObject("Roof_" + id.ToString());
            instanceGO.tag = "3dRoof";
            instanceGO.layer = LayerMask.NameToLayer("3DMoveObjects");
            instanceGO.AddComponentIfNotExists<Reference22D>().object2D = gameObject;
            instanceGO.AddComponentIfNotExists<POPObjectPart>().myPObject = this;
            myFloor.Place3DObjectUnderThis(instanceGO, false);
        }
        EnableColliders(true);

        // A renderer with a generated material is added only if none exists, so rebuilds keep the
        // current renderer.
        if (instanceGO.GetComponent<MeshRenderer>() == null)
        {
            MaterialBrokerStatic.SetSharedMaterialContainer(instanceGO.AddComponentIfNotExists<MeshRenderer>(),
                MaterialsManager.GenerateMaterialFromProps());
        }

        instanceGO.transform.localPosition = transform.localPosition;
        // The plan rotation is in place while the geometry is built. The VectorToPolygon calls in
        // the builders receive instanceGO.transform during this time, before the stored 3D angles
        // are applied below.
        instanceGO.transform.rotation = transform.rotation;

        switch (type)
        {
            // The lot model is built and attached at zero local offset under the 3D object. Every
            // part of it gets the 3D roof tag, and the click hint is pointed at the 3D object.
            case RoofType.model:
                if (modelObj != null)
                {
                    Destroy(modelObj);
                }
                yield return BuildLotsManager.BuildLot(lot, transform.localPosition, transform.rotation, lo =>
                {
                    modelObj = lo;
                    lo.layer = LayerMask.NameToLayer("3DMoveObjects");
                    lo.transform.parent = instanceGO.transform;
                    lo.ApplyToAllHierarchy(g2 =>
                    {
                        g2.tag = "3dRoof";
                    });
                    lo.transform.localPosition = Vector3.zero;
                    lo.transform.localRotation = Quaternion.identity;
                    lo.AddComponentIfNotExists<POPObjectPart>().myPObject = this;
                    ShowHintClickMe shcm = lo.GetComponent<ShowHintClickMe>();
                    if(shcm != null)
                    {
                        shcm.forGO = instanceGO;
                    }
                }, false, null, true);
                break;
            case RoofType.oneramp:
                BuildOneRamp();
                break;
            case RoofType.tworamp:
                BuildTwoRamp();
                break;
            case RoofType.fourramp:
                BuildFourRamp();
                break;
            case RoofType.tworwithfracture:
                BuildTwoRampWithFracture();
                break;
        }
        // Any tilt kept from 3D editing replaces the plan rotation here.
        instanceGO.transform.rotation = Quaternion.Euler(eulerOf3DObject);
		GUtilities.BuildSnapPoints(instanceGO);
        yield return SetupMatsTo(instanceGO);
        MaterialsSetuped = true;
        loaded = true;
        needRebuild3D = false;
    }
    /// <summary>
    /// Applies materials through the first MaterialSetter found under the given object, on the
    /// GameObject that carries it. If there is none, as with a model that lacks one, nothing is
    /// applied.
    /// </summary>
    public IEnumerator SetupMatsTo(GameObject go, bool dropLots = false)
    {
        MaterialSetter ms = go.GetComponentInChildren<MaterialSetter>();
        if(ms == null)
        {
            yield break;
        }
        GameObject mGo = ms.gameObject;
        yield return base.SetupMatsTo(mGo, dropLots);
    }


    /// <summary>
    /// Reaches every collider under the 3D object, including the side and bottom parts and any
    /// model parts.
    /// </summary>
    void EnableColliders(bool en)
    {
        if (instanceGO == null)
        {
            return;
        }
        Collider[] cls = instanceGO.GetComponentsInChildren<Collider>();
        foreach (Collider c in cls)
        {
            c.enabled = en;
        }
    }
    /// <summary>
    /// Turns a 3D scale into real dimensions and resets the scale to 1. For example, a two-ramp
    /// roof 4 wide, tilt 30° and thickness 0.3, scaled by 1.5, becomes 6 wide with a requested
    /// height of 2.183. If the tilt is not fixed, that gives atan(2 × 1.883 / 6), about 32.1°.
    /// </summary>
    public void UpdateSizeAfterScaleIn3D()
    {
        Vector3 sc = instanceGO.transform.localScale;
        instanceGO.transform.localScale = Vector3.one;
        SetupSize(new Vector3(width * sc.x, getHeight * sc.y, length * sc.z));
    }

    public CSG csgRoof;
    List<Polygon> csgPolygons = null;

    /// <summary>
    /// Turns the outer polygons gathered by the last generated build into a CSG solid in the 3D
    /// object's frame. Before any build, the list is null and nothing happens.
    /// </summary>
    void BuildCSG()
    {
        if (csgPolygons == null)
        {
            return;
        }
        csgRoof = OLDE.Extensions.Poly2CSG(csgPolygons.ToArray(), instanceGO);
    }

    private GameObject counter;
    public bool loaded = false;

    /// <summary>
    /// Projects the polygon into a frame at pos, oriented by rot, and uses the local x and z as UV.
    /// With the builders' rotations, y is the face normal, so UVs are in-plane distances in world
    /// units. For example, a point 2 units from the anchor along the look direction maps to (0, 2).
    /// Fewer than three points give null.
    /// </summary>
    private Vector2[] UvsFromPoligon(List<Vector3> poly, Vector3 pos, Quaternion rot)
    {
        if (poly == null || poly.Count < 3)
        {
            return null;
        }

        Vector2[] uvs = new Vector2[poly.Count];
        Matrix4x4 trs = Matrix4x4.TRS(pos, rot, Vector3.one);
        trs = trs.inverse;

        for (int i = 0; i < poly.Count; i++)
        {
            Vector3 p = trs.MultiplyPoint(poly[i]);
            uvs[i] = new Vector2(p.x, p.z);
        }

        return uvs;
    }

    /// <summary>
    /// Builds a single slope rising along forward: the top runs from thickness at the back edge to
    /// mHeight at the front edge. The underside lies thickness lower, from 0 at the back to mHeight
    /// − thickness at the front. The top, side and bottom meshes go to the 3D object, sideObj and
    /// botObj.
    /// </summary>
    void BuildOneRamp()
    {
        csgPolygons = new List<Polygon>();
        // Same formula as getHeight for this type. Length 4, tilt 30° and thickness 0.3 give
        // 2.609.
        float mHeight = Mathf.Tan(tilt_angle * Mathf.Deg2Rad) * length + thickness;
        MeshCreator mc = new MeshCreator();
        mc.StartNew();
        //top
        List<Vector3> elements = new List<Vector3>();
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * mHeight - Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * mHeight + Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * thickness + Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * thickness - Vector3.right * 0.5f * width);
        // The CSG list describes the solid from the ground up: the top, the low band at the back,
        // a full-height front face, two side trapezoids and a base. The space under the slab
        // counts as part of that solid.
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        mc.AddPolyD(elements, Vector3.up, Vector3.right, UvsFromPoligon(elements, elements[1], Quaternion.LookRotation((-(elements[2] - elements[1]).normalized),
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        Mesh cm = mc.Export(false);
        instanceGO.AddComponentIfNotExists<MeshFilter>().mesh = cm;
        // The config list is recreated on each build and filled with three entries, for the top,
        // the sides and the bottom, in that order.
        MaterialSetter ms = instanceGO.AddComponentIfNotExists<MaterialSetter>();
        ms.confs = new List<MeshMatConfig>();
        MeshMatConfig mmc = new MeshMatConfig()
        {
            canBeColored = true,
            caption = LanguageManager.GetTranslateWord("material") + " 1",
            id = "roof_top_element",
            subId = "roof_top",
            mr = instanceGO.GetComponent<MeshRenderer>()
        };
        ms.confs.Add(mmc);
        instanceGO.AddComponentIfNotExists<ShowHintClickMe>();
        instanceGO.AddComponentIfNotExists<MeshCollider>().sharedMesh = cm;
        //side
        if (sideObj == null)
        {
            sideObj = new GameObject("Side part");
            sideObj.layer = LayerMask.NameToLayer("3DMoveObjects");
            sideObj.tag = "3dRoof";
            sideObj.transform.parent = instanceGO.transform;
            sideObj.transform.localPosition = Vector3.zero;
            sideObj.transform.localEulerAngles = Vector3.zero;
        }
        // Side and bottom parts get a renderer and generated material only on the first build.
        AddMeshRendererAndSharedContainer(sideObj);
        MeshCreator mc2 = new MeshCreator();
        mc2.StartNew();
        //far
        elements = new List<Vector3>();
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * mHeight + Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * mHeight - Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness) - Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness) + Vector3.right * 0.5f * width);
        mc2.AddPolyD(elements, Vector3.forward, Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(elements[3] - elements[2]).normalized),
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        //left
        elements = new List<Vector3>();
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * mHeight - Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * thickness - Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length - Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness) - Vector3.right * 0.5f * width);
        mc2.AddPolyD(elements, -Vector3.right, Vector3.forward, UvsFromPoligon(elements, elements[1], Quaternion.LookRotation((elements[0] - elements[1]).normalized,
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        //right
        elements = new List<Vector3>();
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * mHeight + Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness) + Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * thickness + Vector3.right * 0.5f * width);
        mc2.AddPolyD(elements, Vector3.right, -Vector3.forward, UvsFromPoligon(elements, elements[0], Quaternion.LookRotation((-(elements[3] - elements[0]).normalized),
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        //near
        elements = new List<Vector3>();
        elements.Add(-Vector3.forward * 0.5f * length - Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * thickness - Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * thickness + Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.right * 0.5f * width);
        // Of the side faces, only this low back band is also part of the CSG solid. The other CSG
        // faces below use ground-level vertices.
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        mc2.AddPolyD(elements, -Vector3.forward, -Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((elements[1] - elements[2]).normalized,
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        Mesh cm2 = mc2.Export(false);
        sideObj.AddComponentIfNotExists<MeshFilter>().mesh = cm2;
        mmc = new MeshMatConfig()
        {
            canBeColored = true,
            caption = LanguageManager.GetTranslateWord("material") + " 2",
            id = "roof_side_element",
            subId = "roof_side",
            mr = sideObj.GetComponent<MeshRenderer>()
        };
        ms.confs.Add(mmc);
        sideObj.AddComponentIfNotExists<ShowHintClickMe>().forGO = instanceGO;
        sideObj.AddComponentIfNotExists<MeshCollider>().sharedMesh = cm2;
        //back far
        elements = new List<Vector3>();
        // Full-height front face of the CSG solid, from the ground to mHeight, behind the thin
        // high band used in the visible mesh.
        elements.Add(Vector3.forward * 0.5f * length + Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * mHeight + Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * mHeight - Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length - Vector3.right * 0.5f * width);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        elements = new List<Vector3>();
        elements.Add(Vector3.forward * 0.5f * length - Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * mHeight - Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * thickness - Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length - Vector3.right * 0.5f * width);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        elements = new List<Vector3>();
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * thickness + Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * mHeight + Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.right * 0.5f * width);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        if (botObj == null)
        {
            botObj = new GameObject("Bottom part");
            botObj.layer = LayerMask.NameToLayer("3DMoveObjects");
            botObj.tag = "3dRoof";
            botObj.transform.parent = instanceGO.transform;
            botObj.transform.localPosition = Vector3.zero;
            botObj.transform.localEulerAngles = Vector3.zero;
        }
        AddMeshRendererAndSharedContainer(botObj);
        MeshCreator mc3 = new MeshCreator();
        mc3.StartNew();
        elements = new List<Vector3>();
        // The underside slopes parallel to the top, thickness lower, reaching the ground at the
        // back edge.
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness) - Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness) + Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length - Vector3.right * 0.5f * width);
        mc3.AddPolyD(elements, -Vector3.up, Vector3.right, UvsFromPoligon(elements, elements[1], Quaternion.LookRotation((-(elements[2] - elements[1]).normalized),
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        Mesh cm3 = mc3.Export(false);
        botObj.AddComponentIfNotExists<MeshFilter>().mesh = cm3;
        mmc = new MeshMatConfig()
        {
            canBeColored = true,
            caption = LanguageManager.GetTranslateWord("material") + " 3",
            id = "roof_bottom_element",
            subId = "roof_bottom",
            mr = botObj.GetComponent<MeshRenderer>()
        };
        ms.confs.Add(mmc);
        botObj.AddComponentIfNotExists<ShowHintClickMe>().forGO = instanceGO;
        botObj.AddComponentIfNotExists<MeshCollider>().sharedMesh = cm3;
        // Ground rectangle that closes the CSG solid.
        elements = new List<Vector3>();
        elements.Add(Vector3.forward * 0.5f * length - Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length - Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.right * 0.5f * width);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
    }

    /// <summary>
    /// Adds a renderer with a generated material only when the object has none yet.
    /// </summary>
    void AddMeshRendererAndSharedContainer(GameObject go)
    {
        if (!go.HasComponent<MeshRenderer>())
        {
            MaterialBrokerStatic.SetSharedMaterialContainer(go.AddComponentIfNotExists<MeshRenderer>(), MaterialsManager.GenerateMaterialFromProps());
        }
    }


    /// <summary>
    /// Builds a gable roof with the ridge along forward at x 0 and eaves at ±width/2. The top is
    /// two slopes from thickness at the eaves to mHeight at the ridge. The sides are eave bands
    /// plus thin gable strips, and the bottom is two faces rising from 0 to mHeight − thickness.
    /// </summary>
    void BuildTwoRamp()
    {
        csgPolygons = new List<Polygon>();
        // Same as getHeight for this type. Width 4, tilt 30° and thickness 0.3 give a ridge at
        // 1.455.
        float mHeight = Mathf.Tan(tilt_angle * Mathf.Deg2Rad) * width * 0.5f + thickness;
        MeshCreator mc = new MeshCreator();
        mc.StartNew();
        //left
        List<Vector3> elements = new List<Vector3>();
        elements.Add(Vector3.up * thickness - Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.up * mHeight + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.up * mHeight - Vector3.forward * 0.5f * length);
        elements.Add(Vector3.up * thickness - Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        mc.AddPolyD(elements, Vector3.up, Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(elements[3] - elements[2]).normalized),
            -Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        //right
        elements = new List<Vector3>();
        elements.Add(Vector3.up * mHeight - Vector3.forward * 0.5f * length);
        elements.Add(Vector3.up * mHeight + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.up * thickness + Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.up * thickness + Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        mc.AddPolyD(elements, Vector3.up, Vector3.right, UvsFromPoligon(elements, elements[0], Quaternion.LookRotation((elements[0] - elements[3]).normalized,
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        Mesh cm = mc.Export(false);
        instanceGO.AddComponentIfNotExists<MeshFilter>().mesh = cm;
        MaterialSetter ms = instanceGO.AddComponentIfNotExists<MaterialSetter>();
        ms.confs = new List<MeshMatConfig>();
        MeshMatConfig mmc = new MeshMatConfig()
        {
            canBeColored = true,
            caption = LanguageManager.GetTranslateWord("material") + " 1",
            id = "roof_top_element",
            subId = "roof_top",
            mr = instanceGO.GetComponent<MeshRenderer>()
        };
        ms.confs.Add(mmc);
        instanceGO.AddComponentIfNotExists<ShowHintClickMe>();
        instanceGO.AddComponentIfNotExists<MeshCollider>().sharedMesh = cm;
        if (sideObj == null)
        {
            sideObj = new GameObject("Side part");
            sideObj.layer = LayerMask.NameToLayer("3DMoveObjects");
            sideObj.tag = "3dRoof";
            sideObj.transform.parent = instanceGO.transform;
            sideObj.transform.localPosition = Vector3.zero;
            sideObj.transform.localEulerAngles = Vector3.zero;
        }
        AddMeshRendererAndSharedContainer(sideObj);
        MeshCreator mc2 = new MeshCreator();
        mc2.StartNew();
        // Left eave band, from the ground to thickness along the whole length. It is also a face
        // of the CSG solid.
        elements = new List<Vector3>();
        elements.Add(-Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(-Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length + Vector3.up * thickness);
        elements.Add(-Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length + Vector3.up * thickness);
        elements.Add(-Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        mc2.AddPolyD(elements, -Vector3.right, Vector3.forward, UvsFromPoligon(elements, elements[1], Quaternion.LookRotation((elements[2] - elements[1]).normalized,
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        elements = new List<Vector3>();
        elements.Add(-Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness));
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * mHeight);
        elements.Add(-Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length + Vector3.up * thickness);
        mc2.AddPolyD(elements, Vector3.forward, Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation(-(elements[3] - elements[2]).normalized,
            -Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        elements = new List<Vector3>();
        elements.Add(-Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        elements.Add(-Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length + Vector3.up * thickness);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * mHeight);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness));
        mc2.AddPolyD(elements, -Vector3.forward, -Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(elements[1] - elements[2]).normalized),
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        elements = new List<Vector3>();
        elements.Add(Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        elements.Add(Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length + Vector3.up * thickness);
        elements.Add(Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length + Vector3.up * thickness);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        mc2.AddPolyD(elements, Vector3.right, -Vector3.forward, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((elements[3] - elements[2]).normalized,
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        elements = new List<Vector3>();
        elements.Add(Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length + Vector3.up * thickness);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * mHeight);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness));
        mc2.AddPolyD(elements, Vector3.forward, Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(elements[1] - elements[2]).normalized),
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        elements = new List<Vector3>();
        elements.Add(Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness));
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * mHeight);
        elements.Add(Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length + Vector3.up * thickness);
        mc2.AddPolyD(elements, -Vector3.forward, -Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation(-(elements[3] - elements[2]).normalized,
            -Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        Mesh cm2 = mc2.Export(false);
        sideObj.AddComponentIfNotExists<MeshFilter>().mesh = cm2;
        mmc = new MeshMatConfig()
        {
            canBeColored = true,
            caption = LanguageManager.GetTranslateWord("material") + " 2",
            id = "roof_side_element",
            subId = "roof_side",
            mr = sideObj.GetComponent<MeshRenderer>()
        };
        ms.confs.Add(mmc);
        sideObj.AddComponentIfNotExists<ShowHintClickMe>().forGO = instanceGO;
        sideObj.AddComponentIfNotExists<MeshCollider>().sharedMesh = cm2;
        // The CSG solid's back and front faces are full gable pentagons from the ground to the
        // ridge, unlike the thin strips in the visible side mesh.
        elements = new List<Vector3>();
        elements.Add(Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length + Vector3.up * thickness);
        elements.Add(Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        elements.Add(-Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        elements.Add(-Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length + Vector3.up * thickness);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * mHeight);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        elements = new List<Vector3>();
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * mHeight);
        elements.Add(-Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length + Vector3.up * thickness);
        elements.Add(-Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length + Vector3.up * thickness);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        if (botObj == null)
        {
            botObj = new GameObject("Bottom part");
            botObj.layer = LayerMask.NameToLayer("3DMoveObjects");
            botObj.tag = "3dRoof";
            botObj.transform.parent = instanceGO.transform;
            botObj.transform.localPosition = Vector3.zero;
            botObj.transform.localEulerAngles = Vector3.zero;
        }
        AddMeshRendererAndSharedContainer(botObj);
        MeshCreator mc3 = new MeshCreator();
        mc3.StartNew();
        // Two underside faces meet below the ridge at mHeight − thickness and reach the ground at
        // the eaves.
        elements = new List<Vector3>();
        elements.Add(-Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(-Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness));
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness));
        mc3.AddPolyD(elements, -Vector3.up, Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(elements[1] - elements[2]).normalized),
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        elements = new List<Vector3>();
        elements.Add(Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness));
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness));
        elements.Add(Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        mc3.AddPolyD(elements, -Vector3.up, Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(elements[3] - elements[2]).normalized),
            -Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        Mesh cm3 = mc3.Export(false);
        botObj.AddComponentIfNotExists<MeshFilter>().mesh = cm3;
        mmc = new MeshMatConfig()
        {
            canBeColored = true,
            caption = LanguageManager.GetTranslateWord("material") + " 3",
            id = "roof_bottom_element",
            subId = "roof_bottom",
            mr = botObj.GetComponent<MeshRenderer>()
        };
        ms.confs.Add(mmc);
        botObj.AddComponentIfNotExists<ShowHintClickMe>().forGO = instanceGO;
        botObj.AddComponentIfNotExists<MeshCollider>().sharedMesh = cm3;
        // Ground rectangle that closes the CSG solid.
        elements = new List<Vector3>();
        elements.Add(Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(-Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(-Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        elements.Add(Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
    }

    /// <summary>
    /// Builds a hip roof. The two long slopes reach a ridge along forward, the two ends are
    /// triangular hips, the sides are thickness-high bands all round, and the bottom mirrors the
    /// top thickness lower, starting from the ground.
    /// </summary>
    void BuildFourRamp()
    {
        csgPolygons = new List<Polygon>();
        float mHeight = Mathf.Tan(tilt_angle * Mathf.Deg2Rad) * width * 0.5f + thickness;
        // Ridge length, the same value DrawThis uses as diff. For example, length 6 and width 4
        // give 2. A square footprint gives 0.01, and the hips meet almost at a point.
        float mHeight2 = Mathf.Max(0.01f, length - width);
        MeshCreator mc = new MeshCreator();
        mc.StartNew();
        //top left
        List<Vector3> elements = new List<Vector3>();
        elements.Add(-Vector3.right * width * 0.5f + Vector3.up * thickness + Vector3.forward * length * 0.5f);
        elements.Add(Vector3.up * mHeight + Vector3.forward * mHeight2 * 0.5f);
        elements.Add(Vector3.up * mHeight - Vector3.forward * mHeight2 * 0.5f);
        elements.Add(-Vector3.right * width * 0.5f + Vector3.up * thickness - Vector3.forward * length * 0.5f);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        mc.AddPolyD(elements, Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized, Vector3.forward,
            UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(FUtilities.MinDistToLinePos(elements[0], elements[3],
            elements[2]) - elements[2]).normalized), Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        //top right
        elements = new List<Vector3>();
        // The front hip is written as a quad whose first vertex is the midpoint of the front eave.
        // The face is therefore a triangle, split at that midpoint.
        elements.Add(Vector3.forward * length * 0.5f + Vector3.up * thickness);
        elements.Add(Vector3.right * width * 0.5f + Vector3.up * thickness + Vector3.forward * length * 0.5f);
        elements.Add(Vector3.up * mHeight + Vector3.forward * mHeight2 * 0.5f);
        elements.Add(-Vector3.right * width * 0.5f + Vector3.up * thickness + Vector3.forward * length * 0.5f);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        mc.AddPolyD(elements, Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized, Vector3.right, UvsFromPoligon(elements, elements[2],
            Quaternion.LookRotation((-(elements[0] - elements[2]).normalized), Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        //bot right
        elements = new List<Vector3>();
        elements.Add(Vector3.right * width * 0.5f + Vector3.up * thickness + Vector3.forward * length * 0.5f);
        elements.Add(Vector3.right * width * 0.5f + Vector3.up * thickness - Vector3.forward * length * 0.5f);
        elements.Add(Vector3.up * mHeight - Vector3.forward * mHeight2 * 0.5f);
        elements.Add(Vector3.up * mHeight + Vector3.forward * mHeight2 * 0.5f);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        mc.AddPolyD(elements, Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized, -Vector3.forward,
            UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(FUtilities.MinDistToLinePos(elements[0], elements[1],
            elements[2]) - elements[2]).normalized), -Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        //bot left
        elements = new List<Vector3>();
        elements.Add(-Vector3.forward * length * 0.5f + Vector3.up * thickness);
        elements.Add(-Vector3.right * width * 0.5f + Vector3.up * thickness - Vector3.forward * length * 0.5f);
        elements.Add(Vector3.up * mHeight - Vector3.forward * mHeight2 * 0.5f);
        elements.Add(Vector3.right * width * 0.5f + Vector3.up * thickness - Vector3.forward * length * 0.5f);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        mc.AddPolyD(elements, Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized, -Vector3.right, UvsFromPoligon(elements, elements[2],
            Quaternion.LookRotation((-(elements[0] - elements[2]).normalized), Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        Mesh cm = mc.Export(false);
        instanceGO.AddComponentIfNotExists<MeshFilter>().mesh = cm;
        MaterialSetter ms = instanceGO.AddComponentIfNotExists<MaterialSetter>();
        ms.confs = new List<MeshMatConfig>();
        MeshMatConfig mmc = new MeshMatConfig()
        {
            canBeColored = true,
            caption = LanguageManager.GetTranslateWord("material") + " 1",
            id = "roof_top_element",
            subId = "roof_top",
            mr = instanceGO.GetComponent<MeshRenderer>()
        };
        ms.confs.Add(mmc);
        instanceGO.AddComponentIfNotExists<ShowHintClickMe>();
        instanceGO.AddComponentIfNotExists<MeshCollider>().sharedMesh = cm;
        //side
        if (sideObj == null)
        {
            sideObj = new GameObject("Side part");
            sideObj.layer = LayerMask.NameToLayer("3DMoveObjects");
            sideObj.tag = "3dRoof";
            sideObj.transform.parent = instanceGO.transform;
            sideObj.transform.localPosition = Vector3.zero;
            sideObj.transform.localEulerAngles = Vector3.zero;
        }
        AddMeshRendererAndSharedContainer(sideObj);
        MeshCreator mc2 = new MeshCreator();
        mc2.StartNew();
        //front
        elements = new List<Vector3>();
        // Four eave bands from the ground to thickness, one on each edge of the footprint. Each
        // band is also a CSG face.
        elements.Add(Vector3.forward * 0.5f * length - Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * thickness + Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * thickness - Vector3.right * 0.5f * width);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        mc2.AddPolyD(elements, Vector3.forward, Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(elements[3] - elements[2]).normalized),
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        //right
        elements = new List<Vector3>();
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * thickness - Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * thickness - Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length - Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length - Vector3.right * 0.5f * width);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        mc2.AddPolyD(elements, -Vector3.right, Vector3.forward, UvsFromPoligon(elements, elements[1], Quaternion.LookRotation((elements[0] - elements[1]).normalized,
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        //left
        elements = new List<Vector3>();
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * thickness + Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * thickness + Vector3.right * 0.5f * width);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        mc2.AddPolyD(elements, Vector3.right, -Vector3.forward, UvsFromPoligon(elements, elements[0], Quaternion.LookRotation((elements[3] - elements[0]).normalized,
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        //back
        elements = new List<Vector3>();
        elements.Add(-Vector3.forward * 0.5f * length - Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * thickness - Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * thickness + Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.right * 0.5f * width);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
        mc2.AddPolyD(elements, -Vector3.forward, -Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((elements[1] - elements[2]).normalized,
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        Mesh cm2 = mc2.Export(false);
        sideObj.AddComponentIfNotExists<MeshFilter>().mesh = cm2;
        mmc = new MeshMatConfig()
        {
            canBeColored = true,
            caption = LanguageManager.GetTranslateWord("material") + " 2",
            id = "roof_side_element",
            subId = "roof_side",
            mr = sideObj.GetComponent<MeshRenderer>()
        };
        ms.confs.Add(mmc);
        sideObj.AddComponentIfNotExists<ShowHintClickMe>().forGO = instanceGO;
        sideObj.AddComponentIfNotExists<MeshCollider>().sharedMesh = cm2;
        if (botObj == null)
        {
            botObj = new GameObject("Bottom part");
            botObj.layer = LayerMask.NameToLayer("3DMoveObjects");
            botObj.tag = "3dRoof";
            botObj.transform.parent = instanceGO.transform;
            botObj.transform.localPosition = Vector3.zero;
            botObj.transform.localEulerAngles = Vector3.zero;
        }
        AddMeshRendererAndSharedContainer(botObj);
        MeshCreator mc3 = new MeshCreator();
        mc3.StartNew();
        //front-left
        elements = new List<Vector3>();
        // The underside faces run from the ground edges up to the ridge line at mHeight −
        // thickness.
        elements.Add(-Vector3.right * width * 0.5f + Vector3.forward * length * 0.5f);
        elements.Add(-Vector3.right * width * 0.5f - Vector3.forward * length * 0.5f);
        elements.Add(Vector3.up * (mHeight - thickness) - Vector3.forward * mHeight2 * 0.5f);
        elements.Add(Vector3.up * (mHeight - thickness) + Vector3.forward * mHeight2 * 0.5f);
        mc3.AddPolyD(elements, Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized, Vector3.forward,
            UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(FUtilities.MinDistToLinePos(elements[0], elements[1],
            elements[2]) - elements[2]).normalized), Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        //front-right
        elements = new List<Vector3>();
        elements.Add(Vector3.forward * length * 0.5f);
        elements.Add(-Vector3.right * width * 0.5f + Vector3.forward * length * 0.5f);
        elements.Add(Vector3.up * (mHeight - thickness) + Vector3.forward * mHeight2 * 0.5f);
        elements.Add(Vector3.right * width * 0.5f + Vector3.forward * length * 0.5f);
        mc3.AddPolyD(elements, Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized, Vector3.right,
            UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(elements[0] - elements[2]).normalized),
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        //bot-right
        elements = new List<Vector3>();
        elements.Add(Vector3.right * width * 0.5f + Vector3.forward * length * 0.5f);
        elements.Add(Vector3.up * (mHeight - thickness) + Vector3.forward * mHeight2 * 0.5f);
        elements.Add(Vector3.up * (mHeight - thickness) - Vector3.forward * mHeight2 * 0.5f);
        elements.Add(Vector3.right * width * 0.5f - Vector3.forward * length * 0.5f);
        mc3.AddPolyD(elements, Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized, -Vector3.forward,
            UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(FUtilities.MinDistToLinePos(elements[0], elements[3],
            elements[2]) - elements[2]).normalized), Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        //bot-left
        elements = new List<Vector3>();
        elements.Add(-Vector3.forward * length * 0.5f);
        elements.Add(Vector3.right * width * 0.5f - Vector3.forward * length * 0.5f);
        elements.Add(Vector3.up * (mHeight - thickness) - Vector3.forward * mHeight2 * 0.5f);
        elements.Add(-Vector3.right * width * 0.5f - Vector3.forward * length * 0.5f);
        mc3.AddPolyD(elements, Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized, -Vector3.right,
            UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(elements[0] - elements[2]).normalized),
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        Mesh cm3 = mc3.Export(false);
        botObj.AddComponentIfNotExists<MeshFilter>().mesh = cm3;
        mmc = new MeshMatConfig()
        {
            canBeColored = true,
            caption = LanguageManager.GetTranslateWord("material") + " 3",
            id = "roof_bottom_element",
            subId = "roof_bottom",
            mr = botObj.GetComponent<MeshRenderer>()
        };
        ms.confs.Add(mmc);
        botObj.AddComponentIfNotExists<ShowHintClickMe>().forGO = instanceGO;
        botObj.AddComponentIfNotExists<MeshCollider>().sharedMesh = cm3;
        // Ground rectangle that closes the CSG solid, together with the four top faces and the
        // four bands.
        elements = new List<Vector3>();
        elements.Add(-Vector3.forward * 0.5f * length - Vector3.right * 0.5f * width);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.right * 0.5f * width);
        elements.Add(Vector3.forward * 0.5f * length - Vector3.right * 0.5f * width);
        csgPolygons.Add(OLDE.Extensions.VectorToPolygon(elements, instanceGO.transform));
    }

    /// <summary>
    /// Builds a gable roof whose slopes each break once, so each side has a lower and an upper
    /// segment. The top, sides and bottom go to the same three parts and material entries as the
    /// other generated shapes.
    /// </summary>
    void BuildTwoRampWithFracture()
    {
        float mHeight = Mathf.Tan(tilt_angle * Mathf.Deg2Rad) * width * 0.5f + thickness;
        MeshCreator mc = new MeshCreator();
        mc.StartNew();
        //left
        List<Vector3> elements = new List<Vector3>();
        elements.Add(Vector3.up * thickness - Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        // The break sits at 0.333 of the width from the centre and 0.666 of the ridge height. For
        // example, width 4 and a ridge of 1.455 put it at x ±1.332, y 0.969.
        elements.Add(Vector3.up * mHeight * 0.666f - Vector3.right * width * 0.333f + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.up * mHeight * 0.666f - Vector3.right * width * 0.333f - Vector3.forward * 0.5f * length);
        elements.Add(Vector3.up * thickness - Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        mc.AddPolyD(elements, Vector3.up, Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(elements[3] - elements[2]).normalized),
            -Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        //middle
        elements = new List<Vector3>();
        elements.Add(Vector3.up * mHeight * 0.666f - Vector3.right * 0.333f * width + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.up * mHeight + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.up * mHeight - Vector3.forward * 0.5f * length);
        elements.Add(Vector3.up * mHeight * 0.666f - Vector3.right * 0.333f * width - Vector3.forward * 0.5f * length);
        mc.AddPolyD(elements, Vector3.up, Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(elements[3] - elements[2]).normalized),
            -Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        //right
        elements = new List<Vector3>();
        elements.Add(Vector3.up * mHeight - Vector3.forward * 0.5f * length);
        elements.Add(Vector3.up * mHeight + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.up * mHeight * 0.666f + Vector3.right * 0.333f * width + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.up * mHeight * 0.666f + Vector3.right * 0.333f * width - Vector3.forward * 0.5f * length);
        mc.AddPolyD(elements, Vector3.up, Vector3.right, UvsFromPoligon(elements, elements[0], Quaternion.LookRotation((elements[0] - elements[3]).normalized,
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        //right far
        elements = new List<Vector3>();
        elements.Add(Vector3.up * mHeight * 0.666f + Vector3.right * 0.333f * width - Vector3.forward * 0.5f * length);
        elements.Add(Vector3.up * mHeight * 0.666f + Vector3.right * 0.333f * width + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.up * thickness + Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.up * thickness + Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        mc.AddPolyD(elements, Vector3.up, Vector3.right, UvsFromPoligon(elements, elements[0], Quaternion.LookRotation((elements[0] - elements[3]).normalized,
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        Mesh cm = mc.Export(false);
        instanceGO.AddComponentIfNotExists<MeshFilter>().mesh = cm;
        MaterialSetter ms = instanceGO.AddComponentIfNotExists<MaterialSetter>();
        ms.confs = new List<MeshMatConfig>();
        MeshMatConfig mmc = new MeshMatConfig()
        {
            canBeColored = true,
            caption = LanguageManager.GetTranslateWord("material") + " 1",
            id = "roof_top_element",
            subId = "roof_top",
            mr = instanceGO.GetComponent<MeshRenderer>()
        };
        ms.confs.Add(mmc);
        instanceGO.AddComponentIfNotExists<ShowHintClickMe>();
        instanceGO.AddComponentIfNotExists<MeshCollider>().sharedMesh = cm;
        //side
        if (sideObj == null)
        {
            sideObj = new GameObject("Side part");
            sideObj.layer = LayerMask.NameToLayer("3DMoveObjects");
            sideObj.tag = "3dRoof";
            sideObj.transform.parent = instanceGO.transform;
            sideObj.transform.localPosition = Vector3.zero;
            sideObj.transform.localEulerAngles = Vector3.zero;
        }
        AddMeshRendererAndSharedContainer(sideObj);
        MeshCreator mc2 = new MeshCreator();
        mc2.StartNew();
        // Eave bands along both sides, and on each gable end a strip that follows the top
        // thickness lower, drawn separately for the lower and the upper segment.
        elements = new List<Vector3>();
        elements.Add(-Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(-Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length + Vector3.up * thickness);
        elements.Add(-Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length + Vector3.up * thickness);
        elements.Add(-Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        mc2.AddPolyD(elements, -Vector3.right, Vector3.forward, UvsFromPoligon(elements, elements[1], Quaternion.LookRotation((elements[2] - elements[1]).normalized,
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        elements = new List<Vector3>();
        elements.Add(-Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f - thickness) - Vector3.right * width * 0.333f);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f) - Vector3.right * width * 0.333f);
        elements.Add(-Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length + Vector3.up * thickness);
        mc2.AddPolyD(elements, Vector3.forward, Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation(-(elements[3] - elements[2]).normalized,
            -Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        elements = new List<Vector3>();
        elements.Add(-Vector3.right * 0.333f * width + Vector3.up * (mHeight * 0.666f - thickness) + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness));
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * mHeight);
        elements.Add(-Vector3.right * 0.333f * width + Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f));
        mc2.AddPolyD(elements, Vector3.forward, Vector3.right, UvsFromPoligon(elements, elements[3], Quaternion.LookRotation(-(elements[3] - elements[2]).normalized,
            -Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        elements = new List<Vector3>();
        elements.Add(-Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        elements.Add(-Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length + Vector3.up * thickness);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f) - Vector3.right * width * 0.333f);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f - thickness) - Vector3.right * width * 0.333f);
        mc2.AddPolyD(elements, -Vector3.forward, -Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(elements[1] - elements[2]).normalized),
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        elements = new List<Vector3>();
        elements.Add(-Vector3.right * 0.333f * width + Vector3.up * (mHeight * 0.666f - thickness) - Vector3.forward * 0.5f * length);
        elements.Add(-Vector3.right * 0.333f * width + Vector3.up * (mHeight * 0.666f) - Vector3.forward * 0.5f * length);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * (mHeight));
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness));
        mc2.AddPolyD(elements, -Vector3.forward, -Vector3.right, UvsFromPoligon(elements, elements[1], Quaternion.LookRotation((-(elements[1] - elements[2]).normalized),
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        elements = new List<Vector3>();
        elements.Add(Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        elements.Add(Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length + Vector3.up * thickness);
        elements.Add(Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length + Vector3.up * thickness);
        mc2.AddPolyD(elements, Vector3.right, -Vector3.forward, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((elements[3] - elements[2]).normalized,
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        elements = new List<Vector3>();
        elements.Add(Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length + Vector3.up * thickness);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f) + Vector3.right * width * 0.333f);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f - thickness) + Vector3.right * width * 0.333f);
        mc2.AddPolyD(elements, Vector3.forward, Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(elements[1] - elements[2]).normalized),
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        elements = new List<Vector3>();
        elements.Add(Vector3.right * 0.333f * width + Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f - thickness));
        elements.Add(Vector3.right * 0.333f * width + Vector3.forward * 0.5f * length + Vector3.up * mHeight * 0.666f);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * mHeight);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness));
        mc2.AddPolyD(elements, Vector3.forward, Vector3.right, UvsFromPoligon(elements, elements[1], Quaternion.LookRotation((-(elements[1] - elements[2]).normalized),
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        elements = new List<Vector3>();
        elements.Add(Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f - thickness) + Vector3.right * width * 0.333f);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * mHeight * 0.666f + Vector3.right * width * 0.333f);
        elements.Add(Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length + Vector3.up * thickness);
        mc2.AddPolyD(elements, -Vector3.forward, -Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation(-(elements[3] - elements[2]).normalized,
            -Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        elements = new List<Vector3>();
        elements.Add(Vector3.right * 0.333f * width - Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f - thickness));
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness));
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * mHeight);
        elements.Add(Vector3.right * 0.333f * width - Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f));
        mc2.AddPolyD(elements, -Vector3.forward, -Vector3.right, UvsFromPoligon(elements, elements[3], Quaternion.LookRotation(-(elements[3] - elements[2]).normalized,
            -Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        Mesh cm2 = mc2.Export(false);
        sideObj.AddComponentIfNotExists<MeshFilter>().mesh = cm2;
        mmc = new MeshMatConfig()
        {
            canBeColored = true,
            caption = LanguageManager.GetTranslateWord("material") + " 2",
            id = "roof_side_element",
            subId = "roof_side",
            mr = sideObj.GetComponent<MeshRenderer>()
        };
        ms.confs.Add(mmc);
        sideObj.AddComponentIfNotExists<ShowHintClickMe>().forGO = instanceGO;
        sideObj.AddComponentIfNotExists<MeshCollider>().sharedMesh = cm2;
        if (botObj == null)
        {
            botObj = new GameObject("Bottom part");
            botObj.layer = LayerMask.NameToLayer("3DMoveObjects");
            botObj.tag = "3dRoof";
            botObj.transform.parent = instanceGO.transform;
            botObj.transform.localPosition = Vector3.zero;
            botObj.transform.localEulerAngles = Vector3.zero;
        }
        AddMeshRendererAndSharedContainer(botObj);
        MeshCreator mc3 = new MeshCreator();
        mc3.StartNew();
        // Four underside faces, thickness below the four top faces. The outer pair starts at
        // ground level at the eaves.
        elements = new List<Vector3>();
        elements.Add(-Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(-Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f - thickness) - Vector3.right * width * 0.333f);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f - thickness) - Vector3.right * width * 0.333f);
        mc3.AddPolyD(elements, -Vector3.up, Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(elements[1] - elements[2]).normalized),
        Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        elements = new List<Vector3>();
        elements.Add(-Vector3.right * 0.333f * width + Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f - thickness));
        elements.Add(-Vector3.right * 0.333f * width - Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f - thickness));
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness));
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness));
        mc3.AddPolyD(elements, -Vector3.up, Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(elements[1] - elements[2]).normalized),
            Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        elements = new List<Vector3>();
        elements.Add(Vector3.right * 0.5f * width + Vector3.forward * 0.5f * length);
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f - thickness) + Vector3.right * width * 0.333f);
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f - thickness) + Vector3.right * width * 0.333f);
        elements.Add(Vector3.right * 0.5f * width - Vector3.forward * 0.5f * length);
        mc3.AddPolyD(elements, -Vector3.up, Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(elements[3] - elements[2]).normalized),
            -Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        elements = new List<Vector3>();
        elements.Add(Vector3.right * 0.333f * width + Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f - thickness));
        elements.Add(Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness));
        elements.Add(-Vector3.forward * 0.5f * length + Vector3.up * (mHeight - thickness));
        elements.Add(Vector3.right * 0.333f * width - Vector3.forward * 0.5f * length + Vector3.up * (mHeight * 0.666f - thickness));
        mc3.AddPolyD(elements, -Vector3.up, Vector3.right, UvsFromPoligon(elements, elements[2], Quaternion.LookRotation((-(elements[3] - elements[2]).normalized),
            -Vector3.Cross(elements[1] - elements[0], elements[2] - elements[0]).normalized)));
        Mesh cm3 = mc3.Export(false);
        botObj.AddComponentIfNotExists<MeshFilter>().mesh = cm3;
        mmc = new MeshMatConfig()
        {
            canBeColored = true,
            caption = LanguageManager.GetTranslateWord("material") + " 3",
            id = "roof_bottom_element",
            subId = "roof_bottom",
            mr = botObj.GetComponent<MeshRenderer>()
        };
        ms.confs.Add(mmc);
        botObj.AddComponentIfNotExists<ShowHintClickMe>().forGO = instanceGO;
        botObj.AddComponentIfNotExists<MeshCollider>().sharedMesh = cm3;
    }
    #endregion
}
#endregion
