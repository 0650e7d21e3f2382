/*
 * Wraps a door or window opening that sits on a plan wall. It keeps the opening's place as a
 * coordinate along its owning wall (startPointDist) and draws its plan symbol from a preset
 * OPObject on a child "shower" mesh. It also supplies the cut contour, the CSG hole and the floor
 * patches that adjoining rooms use when they rebuild. Start waits for PresetManager before it
 * builds the drawing. StartDrag, DragIE, SimpleDrag and OnEndDrag share the drag state fields:
 * they can move the hole onto another wall, then either roll it back on collision or push one undo
 * entry. Most members assume myWall and myFloor are already set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OLDE;
using UnityEngine;

using UnityEngine.UI;
using Random = UnityEngine.Random;

// класс-обертка для дырки ( пока дверь и окно ) 
// по основному функционалу - возвращаемая CSG-дырка и контур сечения
public class UFHole : SurfacedObject
{
    /// <summary>
    /// UpdateMyRoom copies one of these two into myRoom according to belongingRoom, and
    /// CountDirection turns the hole's right axis depending on which of them myRoom equals.
    /// </summary>
    public Room room1;
    public Room room2;

    /// <summary>
    /// UpdateContourPoints rebuilds both lists from the cut contour, shifted by half the wall width
    /// along the contour normal to one face or the other, and reverses each to a winding that is
    /// consistent for its face.
    /// </summary>
    public List<Vector3> poHolesr; // контур сечения c --- стороны
    public List<Vector3> poHolesl; // контур сечения c ++ стороны

    /// <summary>
    /// CollectForRoomParts builds these floor patches. RecalcDrawerMesh nulls them when
    /// Room.buildByPolys, which forces a rebuild, because CollectForRoomParts returns early only
    /// when both are non-null.
    /// </summary>
    public List<Vector3> polyForRoom1;
    public List<Vector3> polyForRoom2;

    /// <summary>
    /// Maps each adjoining room to its floor patch. GetPolyForRoom hands out copies with the height
    /// replaced.
    /// </summary>
    public Dictionary<Room, List<Vector3>> polysForRooms;

    /// <summary>
    /// Set by StartDrag and cleared by OnEndDrag. ChooseColor reads it.
    /// </summary>
    public bool dragging = false;

    /// <summary>
    /// UpdateOPO passes this to the plan preset, and windows scale their ShiftDoorPolotno by it;
    /// for example, 1 on a 0.2-wide wall moves the window 0.1 along its forward axis.
    /// </summary>
    public float shiftOnWall = 0; //смешение -1 .. 1 относительно стены

    /// <summary>
    /// Backing field for collided, whose setter also recolours the drawing.
    /// </summary>
    private bool _collided = false;

    /// <summary>
    /// Hole in floor-local space. The *RealPos fields cache copies lifted by the floor height; the
    /// CSGHole and CSGHoleStrong setters clear them.
    /// </summary>
    private CSG _csg; // CSG-дырка  
    private CSG _csgRealPos;
    private CSG _csgStrong;
    private CSG _csgRealPosStrong;

    /// <summary>
    /// Plan-view preset fetched in Start. It stays null until PresetManager is initialised, and
    /// RecalcDrawerMesh and UpdateOPO do nothing while it is null.
    /// </summary>
    public OPObject opObject;

    protected Material mat;

    /// <summary>
    /// Child object that carries the plan drawing mesh. RecalcDrawerMesh creates it on first use,
    /// and DestroyThis destroys its code-created material and mesh.
    /// </summary>
    public GameObject shower;

    /// <summary>
    /// startDiff is the offset between the hole and the cursor's projection at drag start, added at
    /// every drag step so the hole does not jump under the cursor. startPos is the coordinate at
    /// drag start, restored if the drop collides.
    /// </summary>
    protected float startDiff = 0;
    protected float startPos;

    /// <summary>
    /// Size drawer shown while dragging, the undo record of the move, and the wall the hole had
    /// when the drag started (used to roll back).
    /// </summary>
    private SizeDrawerCommon sdc;
    private URChangePOPObj changePOPObj;
    private UFWallsPlan prewWall;

    /// <summary>
    /// Distance by which a floor patch is pushed past the wall face into the room when
    /// Room.buildByPolys is on.
    /// </summary>
    private const float extendToRoom = 0.2f;

    /// <summary>
    /// Set by UpdateAnimationState and SetDoState. PortalDirections reads it on doors to decide
    /// whether the opening counts as open.
    /// </summary>
    public bool doState = true;

    /// <summary>
    /// Coordinate along myWall from CoefOnThis, or CoefBOnThis on curved walls. SimpleDrag clamps
    /// it to 0..1.
    /// </summary>
    public float startPointDist { get; set; }

    public float width { get; set; } // ширина дырки
    public float height { get; set; } // высота дырки
    public float over_floor { get; set; } // высота от уровня пола	
    /// <summary>
    /// Set by SetupSize from size.x. UpdateContourPoints uses it for the half-width on each side of
    /// the hole.
    /// </summary>
    public float realWidth { get; set; }

    public GameObject holeBorder { get; set; }

    public Transform thisTransform { get; set; }

    /// <summary>
    /// ChangeMyWall, SimpleDrag and OnEndDrag change this only together with RemoveHole/AddHole, so
    /// the wall's list of holes stays in step.
    /// </summary>
    public UFWallsPlan myWall
    {
        get;
        set;
    } // указатель на стену-хозяйку

    public override bool CanAddToFavorite => true;

    public override float OverFloor => over_floor;

    public override bool isSpecificable => false;

    public override bool CameraVisibility
    {
        get { return true; }
        set { }
    }

    public override bool CutOn360
    {
        get { return false; }
        set { }
    }

    public override bool CutOn3D
    {
        get { return false; }
        set { }
    }

    public override bool isDuplicatable => false;

    /// <summary>
    /// Broadcasts UpdateConnectedObjects to the components on this GameObject. DontRequireReceiver
    /// means nothing fails when no component handles it.
    /// </summary>
    public void SetMyWallDirty()
    {
        gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
    }
    public override bool CanMoveIn3D => false;
    /// <summary>
    /// Deletion is allowed only while the 2D view is active.
    /// </summary>
    public override bool CanBeDeleteNow => URGui.in2D;

    /// <summary>
    /// A platband counts as present if the lot has an AddPlatband modifier or any
    /// ReplaceableElement value contains "platband". With a ParametricDoor, the result depends on
    /// whether the hole faces the same way as its wall. Without a ParametricDoor a fixed fallback
    /// width is returned. With no platband at all, the width is measured from the door mesh.
    /// </summary>
    public float LeftPladbandLineWidth
    {
        get
        {
            var onPlanPlatband = this.lot.HasModifier("AddPlatband");
            if (!onPlanPlatband)
            {
                var replacedElements = this.lot.Get2DModifierValues("ReplaceableElement");
                if (replacedElements != null && replacedElements.Count > 0)
                    for (int i = 0; i < replacedElements.Count; i++)
                        if (replacedElements[i].Contains("platband"))
                        {
                            onPlanPlatband = true;
                            break;
                        }
            }

            if (onPlanPlatband)
            {
                var parametricDoor = instanceGO.GetComponent<ParametricDoor>();
                if (parametricDoor != null)
                    if (Vector3.Dot(myWall.thisTransform.forward, thisTransform.forward) > 0f)
                    {
                        if (parametricDoor.platbandLocation !=
                            ParametricDoor.PlatbandLocationType.SingleBackSide) return parametricDoor.platbandLineWidth;
                        else return 0f;
                    }
                    else
                    {
                        if (parametricDoor.platbandLocation !=
                            ParametricDoor.PlatbandLocationType.SingleFrontSide) return parametricDoor.platbandLineWidth;
                        else return 0f;
                    }
                // Fallback when a platband is present but the instance has no ParametricDoor.
                return 0.065f;
            }
            else return TryGetMeshPlatbandLineWidth();
        }
    }

    /// <summary>
    /// Mirror of LeftPladbandLineWidth. The SingleFrontSide and SingleBackSide checks are swapped,
    /// so a one-sided platband shows on exactly one of the two sides.
    /// </summary>
    public float RightPladbandLineWidth
    {
        get
        {
            var onPlanPlatband = this.lot.HasModifier("AddPlatband");
            if (!onPlanPlatband)
            {
                var replacedElements = this.lot.Get2DModifierValues("ReplaceableElement");
                if (replacedElements != null && replacedElements.Count > 0)
                    for (int i = 0; i < replacedElements.Count; i++)
                        if (replacedElements[i].Contains("platband"))
                        {
                            onPlanPlatband = true;
                            break;
                        }
            }

            if (onPlanPlatband)
            {
                var parametricDoor = instanceGO.GetComponent<ParametricDoor>();
                if (parametricDoor != null)
                    if (Vector3.Dot(myWall.thisTransform.forward, thisTransform.forward) > 0f)
                    {
                        if (parametricDoor.platbandLocation !=
                            ParametricDoor.PlatbandLocationType.SingleFrontSide) return parametricDoor.platbandLineWidth;
                        else return 0f;
                    }
                    else
                    {
                        if (parametricDoor.platbandLocation != ParametricDoor.PlatbandLocationType.SingleBackSide)
                            return parametricDoor.platbandLineWidth;
                        else return 0f;
                    }
                return 0.065f;
            }
            else return TryGetMeshPlatbandLineWidth();
        }
    }

    /// <summary>
    /// Takes the first platband child whose name contains "onwall" and returns half of how much
    /// wider its bounds are than the cut profile at the current width; for example, bounds 1.0 and
    /// profile 0.86 give 0.07. Returns 0 when there is no instance, no DoorRootChanger or no
    /// matching child.
    /// </summary>
    float TryGetMeshPlatbandLineWidth()
    {
        if (instanceGO == null) return 0f;

        var doorRootChanger = instanceGO.GetComponent<DoorRootChanger>();
        if (doorRootChanger == null) return 0f;

        var platbands = CUtility.GetObjectsByContainsName(doorRootChanger.root, "platband");
        Vector3 posSaver = doorRootChanger.root.transform.position;
        Quaternion rotSaver = doorRootChanger.root.transform.rotation;

        // The root is moved to the origin with no rotation so the bounds are measured along its
        // own axes. Without this a rotated door would report a wrong x size.
        doorRootChanger.root.transform.position = Vector3.zero;
        doorRootChanger.root.transform.rotation = Quaternion.identity;

        float r = 0f;

        for (int i = 0; i < platbands.Count; i++)
        {
            if (platbands[i].name.Contains("onwall"))
            {
                var bnds = FUtilities.GetBoundsOfHierarchy(platbands[i]);
              
                var contourCut = GetCutoutContourLocal();
                //enlarge contour
                for (int k = 0; k < contourCut.Count; k++)
                    contourCut[k] = new Vector3(contourCut[k].x * (width / lot.size.x), contourCut[k].y, contourCut[k].z);
               
                var prCount = TestWBuild.ProfileSize(contourCut.ToArray());

                r = (bnds.size.x - prCount.x) * 0.5f;

                break;
            }
        }

        // Puts the root back where it was before the measurement.
        doorRootChanger.root.transform.position = posSaver;
        doorRootChanger.root.transform.rotation = rotSaver;
        
        return r;
    }

    /// <summary>
    /// Each read decodes a new object from the JSON stored in the ParametricHole modifier. Returns
    /// null when that value is missing or empty.
    /// </summary>
    public FSParametricHole ParametricHole
    {
        get
        {
            var data = lot.Get2DModifierValue("ParametricHole", "");
            if (string.IsNullOrEmpty(data)) return null;

            return new FSParametricHole(JSON.JsonDecodeH(data));
        }

    }

    /// <summary>
    /// Stored inverted as the option i_hideSill: setting false writes 1, setting true deletes the
    /// option.
    /// </summary>
    public bool showSill
    {
        get { return !HasOption("i_hideSill"); }
        set
        {
            if (!value) SetOption("i_hideSill", 1);
            else if (HasOption("i_hideSill")) DeleteOption("i_hideSill");
        }
    }


    /// <summary>
    /// Half-extents come from Size for x and y, but z is half the wall thickness rather than the
    /// lot depth. Returns false if the base frame cannot be built.
    /// </summary>
    public override bool GetFrame(out Vector3 forward, out Vector3 right, out Vector3 frameSize,
        out Transform trans)
    {
        if (!base.GetFrame(out forward, out right, out frameSize, out trans)) return false;

        frameSize = Size * 0.5f;
        forward = transform.forward;
        right = transform.right;
        frameSize.z = myWall.width * 0.5f;

        return true;
    }


    /// <summary>
    /// Acts only when the shower's active state disagrees with the group's hidden state. It then
    /// notifies connected objects and shows or hides both the drawing and the 3D instance.
    /// </summary>
    public override void ApplyVariables()
    {
        base.ApplyVariables();
        if (shower != null && shower.activeSelf != !HiddenByGroup)
        {
            gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
            shower.SetActive(!HiddenByGroup);
            if (instanceGO != null) instanceGO.SetActive(!HiddenByGroup);
        }
    }

    public override bool IsOutOfLimit
    {
        get
        {
            // The hole is out of limits if its own local position is, or if its wall is.
            return SpaceLimiter.OutOfLimit(transform.localPosition, false) || myWall.IsOutOfLimit;
        }
    }

    public bool collided
    {
        get
        {
            return _collided;
        }
        set
        {
            _collided = value;
            ChooseColor();
        }
    }

    /// <summary>
    /// Ignored while HoleManager is inactive or door selection is disabled. Otherwise the hole
    /// registers itself as the hovered hole and recolours.
    /// </summary>
    public override void Hover()
    {
        if (!HoleManager.isActive)
            return;
        if (UGlobalParameters.DisableSelectDoors)
            return;
        base.Hover();
        HoleManager.hoveredHole = this;
        ChooseColor();
    }

    /// <summary>
    /// Width and height are the current ones, but depth is the catalog depth.
    /// </summary>
    public override Vector3 Size
    {
        get
        {
            return new Vector3(width, height, lot.size.z);
        }
    }

    public CSG CSGHole
    {
        get { return _csg; }
        set { _csg = value; _csgRealPos = null; }
    }

    public CSG CSGHoleStrong
    {
        get { return _csgStrong; }
        set { _csgStrong = value; _csgRealPosStrong = null; }
    }

    /// <summary>
    /// Null when no lot is assigned.
    /// </summary>
    public string PlanViewFormula => lot?.planViewFormula;

    // Start is called before the first frame update
    private void Awake()
    {
        // Caches the transform before any Start or drag code uses thisTransform.
        thisTransform = transform;
        mat = UGlobalParameters.GLLineMaterial;
    }

    /// <summary>
    /// Coroutine that waits frame by frame for PresetManager, then fetches the plan preset by the
    /// lot's plan type and formula and applies the lot's flips. It sizes the preset to the wall,
    /// builds the drawing, and locks transformation or customisation when the matching options are
    /// set.
    /// </summary>
    private IEnumerator Start()
    {
        while (!PresetManager.isInit) yield return null;

        opObject = PresetManager.GetPreset(this.lot.typeOnPlan.ToString(), PlanViewFormula);
        if (opObject != null && this.lot.flipOnPlanByX) opObject.FlipByX();
        if (opObject != null && this.lot.flipOnPlanByY) opObject.FlipByY();
        UpdateOPO();
        RecalcDrawerMesh();
        if (GetOption("b_DisableTransformation", false)) isTransformable = false;
        if (GetOption("b_DisableCustomization", false)) isCustomable = false;

        ChooseColor();

        CUtility.TryAddComponent<ObjectTransformChangeHandler>(gameObject);
        gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Clears the room patches first so they are rebuilt. The shower, with its own material
    /// instance and mesh, is created only once; later calls only refill the mesh from the preset.
    /// </summary>
    protected void RecalcDrawerMesh()
    {
        if (Room.buildByPolys)
        {
            polyForRoom1 = null;
            polyForRoom2 = null;
        }
        if (opObject == null) return;
        if (shower == null)
        {
            shower = new GameObject("shower");
            shower.layer = gameObject.layer;
            shower.transform.parent = gameObject.transform;
            shower.transform.localPosition = Vector3.zero;
            shower.transform.localRotation = Quaternion.identity;
            shower.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Custom/Pop2DShower"));
            MeshFilter mf = shower.AddComponent<MeshFilter>();
            mf.sharedMesh = new Mesh();
            opObject.UpdateMesh(mf.sharedMesh);
        }
        else
        {
            opObject.UpdateMesh(shower.GetComponent<MeshFilter>().sharedMesh);
        }
        // Cancels the parent scale on x and z. x uses the absolute value, so a mirrored parent
        // still mirrors the drawing; for example, parent x -1.2 gives child 0.833, which is -1 in
        // world space.
        shower
            .transform.localScale = new Vector3(1f / Mathf.Abs(transform.localScale.x), 1f,
                1f / transform.localScale.z);
        shower.SetActive(!HiddenByGroup);
    }
    /// <summary>
    /// The preset's height is the wall thickness and its width is the hole width, so the symbol
    /// spans the wall. Does nothing until both the preset and the wall exist.
    /// </summary>
    protected void UpdateOPO()
    {
        if (opObject == null || myWall == null) return;

        opObject.height = myWall.width;
        opObject.width = width;
        opObject.shift = shiftOnWall;
        opObject.Recalc();
    }
    private void SetupCSG(CSG csg)
    {
        CSGHole = csg;
    }

    /// <summary>
    /// Every read with a floor makes a new clone lifted by the floor's TotalYPosition and stores it
    /// in _csgRealPos. Without a floor, an unshifted clone is returned.
    /// </summary>
    public CSG CSGRealHole
    {
        get
        {
            if (CSGHole == null) return null;
            if (myFloor == null) return CSGHole.Clone();
            _csgRealPos = CSGHole.CloneWithShift(Vector3.up * myFloor.TotalYPosition);
            return _csgRealPos;
        }
    }
    public CSG CSGRealHoleStrong
    {
        get
        {
            if (CSGHoleStrong == null) return null;
            if (myFloor == null) return CSGHoleStrong.Clone();
            _csgRealPosStrong = CSGHoleStrong.CloneWithShift(Vector3.up * myFloor.TotalYPosition);
            return _csgRealPosStrong;
        }
    }

    /// <summary>
    /// Only the x component is used. The vertices are then recomputed.
    /// </summary>
    public void SetupSize(Vector3 size)
    {
        realWidth = size.x;
        CalculateVerts();
    }

    /// <summary>
    /// Projects the current position onto the wall line before converting it to a wall coordinate.
    /// </summary>
    public void CalculateStartDist()
    {
        CalculateStartDist(FUtilities.MinDistToLinePos(myWall, thisTransform.position));
    }

    public void CalculateStartDist(Vector3 _pos)
    {
        if (myWall.curve)
            startPointDist = myWall.CoefBOnThis(_pos);
        else
            startPointDist = myWall.CoefOnThis(_pos);
    }

    /// <summary>
    /// Empty here. Subclasses build their geometry from startPointDist and the wall.
    /// </summary>
    public virtual void CalculateVerts()
    {

    }

    protected virtual void GetMyRoom(bool val)
    {

    }

    /// <summary>
    /// GetMyRoom(false) runs first. If the stored belonging is still None, GetMyRoom(true) runs and
    /// myRoom is not assigned here; otherwise myRoom is taken from the stored room.
    /// </summary>
    public override void UpdateMyRoom()
    {
        GetMyRoom(false);
        if (belongingRoom == BelongingRoom.None)
        {
            GetMyRoom(true);

            return;
        }
        else if (belongingRoom == BelongingRoom.Room1)
        {
            myRoom = room1;
        }
        else if (belongingRoom == BelongingRoom.Room2)
        {
            myRoom = room2;
        }
    }

    public BelongingRoom belongingRoom
    {
        get
        {
            // Stored as the integer option i_belongRoom. A missing option reads as 0, cast to
            // BelongingRoom.
            return (BelongingRoom)GetOption("i_belongRoom", 0);
        }
        set
        {
            SetOption("i_belongRoom", (int)value);
        }
    }

    public void CountDirection()
    {
        Vector3 needDirection = Vector3.right;
        // Straight walls use their shift direction. Curved walls approximate the tangent by a
        // central difference of the Bezier curve at plus and minus 0.005 around the hole.
        if (!myWall.curve)
            needDirection = myWall.ShiftDirection;
        else
            needDirection = BezjeInterp.GetBInterp(myWall, startPointDist + 0.005f) -
                            BezjeInterp.GetBInterp(myWall, startPointDist - 0.005f);
        if (myRoom == room1)
            thisTransform.right = -needDirection;    // направление на ту сторону, с которой будет открыт
        if (myRoom == room2)
            thisTransform.right = needDirection;
        // Keeps the belonging module of the plan-object panel in step when this hole is the one
        // being edited.
        if (UGlobalParameters.PlanObjectGUI != null && UGlobalParameters.PlanObjectGUI.pobj == this)
            UGlobalParameters.PlanObjectGUI.holeBelongModule.RecountBelongings(this);
    }

    public void Destroy3D()
    {
        if (instanceGO != null)
            Destroy(instanceGO);

        if (holeBorder != null)
            Destroy(holeBorder);
    }

    /// <summary>
    /// Locked holes cannot be deleted. The shower's material and mesh were created in code, and
    /// Unity does not free such assets when the GameObject is destroyed, so they are destroyed here
    /// explicitly.
    /// </summary>
    public override void DestroyThis()
    {
        if (!isTransformable) return;

        if (MultiselectManager.Selected == this)
            MultiselectManager.Unselect();

        LoadManager.DestroyObject(lot.unity3dURL, lot.unity3dURLmd5);
        if (myWall != null)
            myWall.RemoveHole(this);

        if (shower != null)
        {
            Destroy(shower.GetComponent<Renderer>().sharedMaterial);
            Destroy(shower.GetComponent<MeshFilter>().sharedMesh);
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Besides removing the 3D parts and the size drawer, this turns the wall's size display back
    /// on, since StartDrag turns it off.
    /// </summary>
    private void OnDestroy()
    {
        Destroy3D();
        Clear();
        if (sdc != null)
            Destroy(sdc.gameObject);

        if (myWall != null)
        {
            myWall.showSize = true;
        }
    }

    void UpdateAnimationState(string _name)
    {
        // True when the name contains "un_" at any position.
        doState = _name.IndexOf("un_") >= 0;
    }

    void SetDoState(bool val)
    {
        doState = val;
    }

    //так как класс-врапер, то получаем цвет для двери-обертки
    public override void ChooseColor()
    {
        if (_collided)
        {
            SetupColor(UGlobalParameters.handler.wrongColor, "_Color");
        }
        else if (msSelected)
        {
            SetupColor(UGlobalParameters.handler.multiSelectColor, "_Color");
        }
        else if (isSelected || msSelected || hovered || dragging)
        {
            if (this is UFWindow)
                SetupColor(UGlobalParameters.handler.windowColor, "_Color");
            else
                SetupColor(UGlobalParameters.handler.doorColor, "_Color");
        }
        else
        {
            if (this is UFWindow)
                SetupColor(UGlobalParameters.handler.windowColor, "_Color");
            else
                SetupColor(UGlobalParameters.handler.doorColor, "_Color");
        }

        SetupColor(UGlobalParameters.handler.wallColor, "_Color2");
    }

    /// <summary>
    /// Writes into the shower's material. Does nothing if the shower, its renderer or its material
    /// is missing.
    /// </summary>
    public void SetupColor(Color col, string _property)
    {
        if (shower != null && shower.GetComponent<Renderer>() != null && shower.GetComponent<Renderer>().sharedMaterial != null)
            shower.GetComponent<Renderer>().sharedMaterial.SetColor(_property, col);
    }

    //need to set up overFloor from inspector
    public void SetupOverFloor(float _of)
    {
        SetOF(_of);
    }

    /// <summary>
    /// Changing the height over the floor moves the cutout, so connected objects are told to
    /// update.
    /// </summary>
    public void SetOF(float _of)
    {
        over_floor = _of;
        gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Waits until the 3D instance exists. If a MaterialSetterGUI is in the scene, it moves the
    /// camera over the instance at its current height, aims it at the hole and asks the setter to
    /// open a balloon for the instance.
    /// </summary>
    protected IEnumerator WaitForInstanceGO()
    {
        while (instanceGO == null) yield return null;

        MaterialSetterGUI matsetter = FindObjectOfType(typeof(MaterialSetterGUI)) as MaterialSetterGUI;

        if (matsetter != null && instanceGO != null)
        {
            CCamera.current.transform.position = new Vector3(instanceGO.transform.position.x, CCamera.current.transform.position.y, instanceGO.transform.position.z);
            CCamera.current.transform.LookAt(transform);
            CCamera.current.SendMessage("MoveTargetToPos", transform.position, SendMessageOptions.DontRequireReceiver);
            matsetter.SendMessage("CreateBaloonForGO", instanceGO, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Whether the wall's plinth points changed decides if each adjoining room rebuilds its floor
    /// and ceiling plinths, in that order. With shouldRebuild, each room then rebuilds its geometry
    /// and the extra polygons for holes. myWall must not be null.
    /// </summary>
    public IEnumerator CheckUpdatePlinth(bool shouldRebuild = true)
    {
        var updatePlinth = myWall.UpdatePlinthPoints();
        if (myWall.roomForPart1 != null)
        {
            if (updatePlinth)
            {
                myWall.roomForPart1.UpdatePlinthPoints();
                yield return myWall.roomForPart1.RebuildPlinth();
                yield return myWall.roomForPart1.RebuildPlinthCeil();
            }
        }
        if (myWall.roomForPart2 != null)
        {
            if (updatePlinth)
            {
                myWall.roomForPart2.UpdatePlinthPoints();
                yield return myWall.roomForPart2.RebuildPlinth();
                yield return myWall.roomForPart2.RebuildPlinthCeil();
            }
        }

        if (shouldRebuild)
        {
            if (myWall.roomForPart1 != null)
            {
                yield return myWall.roomForPart1.BuildGOs(Vector3.zero, true);
                myWall.roomForPart1.CreateAdditionalPolysForHoles();
            }
            if (myWall.roomForPart2 != null)
            {
                yield return myWall.roomForPart2.BuildGOs(Vector3.zero, true);
                myWall.roomForPart2.CreateAdditionalPolysForHoles();
            }
        }
    }

    void SetCollided()
    {
        collided = true;
    }

    void SetUnCollided()
    {
        collided = false;
    }

    public void UpdatePosition()
    {
        // When an end point of this wall is being dragged, the hole keeps its distance from the
        // other, fixed end.
        if (myWall.HasPoint(MouseControl.dPoint))
        {
            CountPos(MouseControl.dPoint);
        }
        else if (MouseControl.dWall != null && myWall != MouseControl.dWall && myWall.HasCommonPoint(MouseControl.dWall))
        {
            // When a neighbouring wall is dragged instead, the shared end of this wall is treated
            // as the moving one.
            if (MouseControl.dWall.HasPoint(myWall.pointEnd))
            {
                CountPos(myWall.pointEnd);
            }
            else if (MouseControl.dWall.HasPoint(myWall.pointStart))
            {
                CountPos(myWall.pointStart);
            }
        }
    }

    public override void MoveToPosition(Vector3 pos)
    {
        // реализация проигнорирована
        //во избежание прокруток всей инфраструктуры MoveToPosition для Surfaces
    }

    /// <summary>
    /// Measures the distance from the fixed end to the hole, then puts the hole that same distance
    /// along the direction toward the moved end; for example, 1.5 from the fixed end stays 1.5
    /// after the wall changes. Vertices are not recomputed here.
    /// </summary>
    public void CountPos(SimplePoint _p)
    {
        if (_p == null || thisTransform == null || myWall == null) return;
        if (!myWall.HasPoint(_p)) return;
        var lngth = Vector3.Distance(myWall.GetOtherPoint(_p).GetShiftPos(myWall), thisTransform.position);
        CalculateStartDist(myWall.GetOtherPoint(_p).GetShiftPos(myWall) + (_p.GetShiftPos(myWall) - myWall.GetOtherPoint(_p).GetShiftPos(myWall)).normalized * lngth);
    }

    private void ShowEditDialog()
    {
        MultiselectManager.SetSelectWithUR(this);
    }

    private void ShowSettingsBaloon()
    {
        MultiselectManager.SetSelectWithUR(this);
    }

    public void ToCenter()
    {
        startPointDist = FUtilities.FindCenterOfTheWall(myWall, thisTransform.position);

        CalculateVerts();
    }

    public override void SelectMS()
    {
        // Holes in a view-only flat cannot be multi-selected. myFloor and its flat must be set.
        if (myFloor.myFlat.ViewOnly) return;
        base.SelectMS();
    }

    public void DragThis()
    {
        SimpleDrag(FUtilities.MouseRayToPlanePos);
    }

    public void DropDragStartPos()
    {
        startPos = startPointDist;
    }

    public override void SimpleDrag(Vector3 pos)
    {
        float t = 0;
        SimpleDrag(pos, ref t);
    }

    /// <summary>
    /// A ray cast down from one unit above pos finds the wall under the cursor. A different wall
    /// with positive height within limits adopts the hole, and startDiff is reset for it. The
    /// cursor is then projected onto the current wall and the offset is added.
    /// </summary>
    public void SimpleDrag(Vector3 pos, ref float _t)
    {
        if (!isTransformable) return;
        if (myWall.drawedFlag)
            myWall.drawedFlag = false;

        if (Physics.Raycast(pos + Vector3.up * 1.0f, -Vector3.up, out var hit, Mathf.Infinity,
            LayerMask.GetMask("2DWalls")))
        {
            UFWallsPlan thisWall = hit.collider.GetComponent<UFWallsPlan>();

            if (thisWall != null && thisWall != myWall && thisWall.height > 0 && !thisWall.IsOutOfLimit)
            {
                myWall.RemoveHole(this);
                myWall = thisWall;
                thisWall.AddHole(this);
                CalculateStartDiff(ref _t);
                RecalcDrawerMesh();
            }
        }

        CalculateStartDist(FUtilities.MinDistToLinePos(myWall, pos));
        // For example, startDiff -0.1 with a projection of 0.05 gives -0.05, which is clamped to
        // 0, the start of the wall.
        startPointDist = Mathf.Clamp01(startPointDist + startDiff);
        CalculateVerts();
    }

    public void ChangeMyWall(UFWallsPlan _w)
    {
        if (_w == null) return;
        if (myWall != null)
        {
            myWall.RemoveHole(this);
        }
        myWall = _w;
        _w.AddHole(this);
        CalculateStartDist();
        CalculateVerts();
    }

    public void CalculateStartDiff(ref float _t)
    {
        // _t is a running offset in wall-length units. For example, _t 0 on a 4-long wall gives
        // startDiff 0.0125, capped at 0.9, and _t then grows by width plus 0.05. The
        // single-argument SimpleDrag starts _t at 0 on every call.
        startDiff = Mathf.Min((_t + 0.05f) / myWall.length, 0.9f);
        _t += width + 0.05f;
    }

    /// <summary>
    /// Undo commands collected during one drag and sent as one URList when the drag ends.
    /// </summary>
    private List<ICommand> commands = new List<ICommand>();

    public override void StartDrag()
    {
        if (sdc != null) Destroy(sdc.gameObject);
        if (!isTransformable) return;
        // The selection command goes first. An Alt-drag clone appends its command through the
        // callback, so the selection, the clone and the move undo together.
        commands = new List<ICommand>(); //  во избежании добавленния в панельку последовательно двух URList
        var _ur = new URList(MultiselectManager.CheckAddSelect(this), false);
        commands.Add(_ur);
        sdc = SizeDrawerManager.CreateSizeDrawer(this);

        bool b = false;

        //alt-клик - дублируем объект и теперь его двигаем!!!
        if (HotKeysManager.AltDown && !b)
        {
            CloneThisMan(false, cloneCommand => { commands.AddIfNotNull(cloneCommand); });
            b = true;
        }

        dragging = true;
        myWall.showSize = false;
        changePOPObj = new URChangePOPObj(this);
        startPos = startPointDist;
        // startDiff becomes the hole coordinate minus the cursor coordinate; for example, hole 0.6
        // and cursor 0.55 give 0.05.
        startDiff = startPointDist;
        CalculateStartDist(FUtilities.MinDistToLinePos(myWall, FUtilities.MouseRayToPlanePos));
        startDiff -= startPointDist;
        ChooseColor();
        prewWall = myWall;
        StartCoroutine(DragIE());
    }

    /// <summary>
    /// Do-while, so at least one DragThis runs one frame later even if the button is already up.
    /// OnEndDrag follows when the button is released.
    /// </summary>
    IEnumerator DragIE()
    {
        do
        {
            yield return null;
            DragThis();
        } while (InputVCR.handler.GetMouseButton(0));
        OnEndDrag();
    }

    /// <summary>
    /// Unity calls this on mouse release over the collider. It may run besides DragIE's OnEndDrag;
    /// the second call finds dragging false and only resets state.
    /// </summary>
    void OnMouseUp()
    {
        if (!HoleManager.isActive || MouseModeManager.currentMode != MouseMode.SelectAndMove)
            return;
        if (!GLobalUI.enableGlobalUI || UGlobalParameters.DisableEditWalls) return;

        OnEndDrag();
    }

    void OnEndDrag()
    {
        if (sdc != null) Destroy(sdc.gameObject);
        if (dragging)
        {
            dragging = false;

            if (collided)
            {
                // A collided drop rolls back to the starting wall and coordinate, keeping both
                // walls' hole lists consistent.
                if (myWall != prewWall)
                {
                    myWall.RemoveHole(this);
                    myWall = prewWall;
                    prewWall.AddHole(this);
                }
                else
                {
                    gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
                }
                startPointDist = startPos;
                CalculateVerts();
                collided = false;
            }
            else
            {
                // Undo is recorded only when the coordinate actually moved and the record reports
                // changes.
                if (Mathf.Abs(startPointDist - startPos) > 0 && changePOPObj != null)
                {
                    changePOPObj.UpdateNewState();
                    if (changePOPObj.HasChanges())
                    {
                        commands.AddIfNotNull(changePOPObj);
                        UndoRedo.InsertIntoUndoRedo(new URList(commands));
                        gameObject.SendMessage("UpdateConnectedObjects", SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            
            if (!hovered)
            {
                HoleManager.hoveredHole = null;
            }
        }
        // Runs whether or not a drag was active, so the size display and the command list are
        // always reset.
        myWall.showSize = true;
        changePOPObj = null;
       
        commands = new List<ICommand>();
        
        ChooseColor();
    }

    public void UpdateContourPoints()
    {
        // Wall direction crossed with up gives a horizontal wall normal. start_pos and end_pos are
        // the two faces at plus and minus half the thickness.
        Vector3 direction = Vector3.Cross(myWall.EndPointWithShift - myWall.StartPointWithShift, Vector3.up).normalized;

        Vector3 start_pos = -direction * myWall.width * 0.5f;
        Vector3 end_pos = direction * myWall.width * 0.5f;

        Vector3 nb = Vector3.one;
        List<Vector3> _vc = GetCutoutContour(out nb);

        poHolesr = new List<Vector3>();
        poHolesl = new List<Vector3>();

        for (int i = 0; i < _vc.Count; i++)
        {
            // The test uses only nb and start_pos, so the whole contour is shifted one way:
            // poHolesr always lands on the start_pos face and poHolesl on the other.
            if (Vector3.Dot(nb, start_pos) < 0)
            {
                poHolesr.Add(_vc[i] - nb * myWall.width * 0.5f);
                poHolesl.Add(_vc[i] + nb * myWall.width * 0.5f);
           }
            else
            {
                poHolesr.Add(_vc[i] + nb * myWall.width * 0.5f);
                poHolesl.Add(_vc[i] - nb * myWall.width * 0.5f);
            }
        }

        // Reversal gives each face's contour a fixed winding relative to its own face direction.
        if (CutManager.CheckDirection(poHolesr, start_pos) > 0)
        {
            poHolesr.Reverse();
        }

        if (CutManager.CheckDirection(poHolesl, end_pos) > 0)
        {
            poHolesl.Reverse();
        }

        var partOfWall_shiftShild =
            GetPointsForPolygon(thisTransform.localPosition + thisTransform.right * realWidth * 0.5f,
                thisTransform.localPosition - thisTransform.right * realWidth * 0.5f, nb);
        partOfWall_shiftShild.Add(thisTransform.localPosition + thisTransform.forward * myWall.width * 0.5f);
        partOfWall_shiftShild.Add(thisTransform.localPosition - thisTransform.forward * myWall.width * 0.5f);

        float maxHPoss = 0;
        float minHPoss = 0;

            var matrix1 = Matrix4x4.TRS(thisTransform.localPosition, thisTransform.rotation, Vector3.one).inverse;
            for (int i = 0; i < partOfWall_shiftShild.Count; i++)
            {
                var point = matrix1.MultiplyPoint(partOfWall_shiftShild[i]);
                maxHPoss = Mathf.Max(maxHPoss, point.z);
                minHPoss = Mathf.Min(minHPoss, point.z);
            }
    }
    
    /// <summary>
    /// Returns a copy with every height replaced by the floor's 3D root local y. Returns null when
    /// no map exists or the room has no entry.
    /// </summary>
    public List<Vector3> GetPolyForRoom(Room _r)
    {
        if (polysForRooms == null) return null;

        if (polysForRooms.ContainsKey(_r))
        {
            List<Vector3> resPoly = new List<Vector3>();

            for(int i = 0; i < polysForRooms[_r].Count; i++)
            {
                Vector3 v = polysForRooms[_r][i];
                v.y = myFloor.root3DObject.transform.localPosition.y;
                resPoly.Add(v);
            }
            return resPoly;
        }

        return null;
    }

    

    /// <summary>
    /// Registers the patch as a floor part named with this hole's id.
    /// </summary>
    public void AddPolygonForRoom(Room _r)
    {
        var poly = GetPolyForRoom(_r);
        if (poly != null)
        {
            _r.AddPartOfFloor(poly, $"pfloor_{id}");
        }
    }

    public List<Vector3> GetCutoutContour(out Vector3 nb)
    {
        return GetCutoutContour(Vector3.zero, out nb);
    }

    /// <summary>
    /// The catalog contour is scaled to the current size, placed with the hole's transform and
    /// raised by over_floor plus half the height, then moved into the floor's 2D root space. For
    /// example, lot height 2 with height 2.1 and over_floor 0 turns y of plus or minus 1 into
    /// 0..2.1. nb is the reverse of forward.
    /// </summary>
    public List<Vector3> GetCutoutContour(Vector3 shift, out Vector3 nb)
    {
        var cntr = GetCutoutContourLocal();

        Matrix4x4 cutoutMatrix = Matrix4x4.TRS(transform.position, transform.rotation,
            new Vector3(width / lot.size.x, height / lot.size.y, 1));

        for (int i = cntr.Count - 1; i >= 0; i--)
        {
            cntr[i] = cutoutMatrix.MultiplyPoint(cntr[i]) + shift + Vector3.up * (over_floor + height * 0.5f);
            cntr[i] = myFloor.root2DObject.transform.InverseTransformPoint(cntr[i]);
        }

        nb = -thisTransform.forward;
        // Reversal forces one winding relative to the hole's forward axis, whichever order the
        // source data had.
        if (CutManager.CheckDirection(cntr, thisTransform.forward) >= 0)
        {
            cntr.Reverse();
        }

        return cntr;
    }

    public virtual void CloneThisMan(bool startDrag = true, Action<ICommand> _urCallback = null)
    {
        
    }

    /// <summary>
    /// Points come from generated parametric data or else from the CutContourData modifier, as
    /// numbers separated by '|' read in x,y pairs. Pairs that fail to parse are skipped. With no
    /// data the lot's box is used, centred on the origin. Data of four entries or fewer gives an
    /// empty list.
    /// </summary>
    public List<Vector3> GetCutoutContourLocal()
    {
        string contourOnPlan = null;
        var polyPoints = new List<Vector3>();

        FSParametricHole pHole = ParametricHole;
        if (pHole != null)
        {

            contourOnPlan = TestWBuild.GetParametricHoleCutoutData(pHole);
        }
        else
            contourOnPlan = lot.Get2DModifierValue("CutContourData", "");

        if (!string.IsNullOrEmpty(contourOnPlan))
        {
            var cutoutStringData = contourOnPlan.Split('|'); //split polygon points from one string

            if (cutoutStringData.Length > 4)
            {
                // x is flipped by the sign of the local x scale, or always for a mirrored window;
                // for example, "0|0|1|0|1|1" gives (0,0), (1,0) and (1,1) when the scale is
                // positive.
                var shiftXabsolute =
                    Mathf.Sign(thisTransform.localScale.x);

                if (this is UFWindow && (this as UFWindow).mirrored) shiftXabsolute = -1f;

                for (int c = 0; c < cutoutStringData.Length; c += 2)
                {
                    var x = 0f;
                    var y = 0f;

                    if (float.TryParse(cutoutStringData[c], out x) && float.TryParse(cutoutStringData[c + 1], out y))
                    {
                        //vector2 to vector3
                        polyPoints.Add(new Vector3(x * shiftXabsolute,
                            this is UFWindow ? (y) : (y),
                            0f));
                    }
                }
            }
        }
        else //if there's no modifier - box is used
        {
            polyPoints.Add(new Vector3(lot.size.x * .5f, lot.size.y * .5f, 0f));
            polyPoints.Add(new Vector3(lot.size.x * .5f, -lot.size.y * .5f, 0f));
            polyPoints.Add(new Vector3(-lot.size.x * .5f, -lot.size.y * .5f, 0f));
            polyPoints.Add(new Vector3(-lot.size.x * .5f, lot.size.y * .5f, 0f));
        }

        return polyPoints;
    }

    /// <summary>
    /// Returns null unless the opening counts as see-through: any renderer has a transparent
    /// material, there are no renderers, or a door's state is the opposite of its animation
    /// default. Each side is then probed one wall width out, and each returned vector points
    /// opposite to the side it was probed on, scaled by that side's free fraction.
    /// </summary>
    public Vector3[] PortalDirections
    {
        get
        {
            if (instanceGO == null) return null;
            var alwaysPortal = false;

            var mrs = new List<MeshRenderer>();

            var meshRenderers = instanceGO.GetComponentsInChildren<MeshRenderer>();
            if (meshRenderers != null && meshRenderers.Length > 0)
                mrs.AddRange(meshRenderers);

            var doorRootChanger = instanceGO.GetComponent<DoorRootChanger>();
            if (doorRootChanger != null && doorRootChanger.root != null)
            {
                meshRenderers = doorRootChanger.root.GetComponentsInChildren<MeshRenderer>();
                if (meshRenderers != null && meshRenderers.Length > 0)
                    mrs.AddRange(meshRenderers);
            }

            if (mrs.Count > 0)
            {
                for (int i = 0; i < mrs.Count; i++)
                {
                    if (mrs[i].sharedMaterial != null && mrs[i].SharedMaterialContainer().IsTransparent())
                    {
                        alwaysPortal = true;
                        break;
                    }
                }
            }
            else alwaysPortal = true;

            if (!alwaysPortal && this is UFDoor)
            {
                var animationPlayer = instanceGO.GetComponent<AnimationPlayer>();
                if (animationPlayer != null)
                {
                    var doState = (this as UFDoor).doState;
                    if (doState && animationPlayer.defaultIsClose)
                        alwaysPortal = true;
                    else if (!doState && !animationPlayer.defaultIsClose)
                        alwaysPortal = true;
                }
            }

            if (!alwaysPortal)
                return null;

            var hasFreeOutX = HasFreeOut(instanceGO.transform.position + (myWall.width * instanceGO.transform.forward),
                instanceGO.transform.forward, Vector3.up);
            var hasFreeOutInvX = HasFreeOut(instanceGO.transform.position - (myWall.width * instanceGO.transform.forward),
                -instanceGO.transform.forward, Vector3.up);

            if (hasFreeOutInvX > 0 && hasFreeOutX > 0) return new Vector3[]
                {instanceGO.transform.forward * hasFreeOutInvX, -instanceGO.transform.forward * hasFreeOutX};
            else if (hasFreeOutInvX > 0) return new Vector3[] {instanceGO.transform.forward * hasFreeOutInvX};
            else if (hasFreeOutX > 0) return new Vector3[] {-instanceGO.transform.forward * hasFreeOutX};
            else return null;
        }
    }

    /// <summary>
    /// p1 and p2 are snapped to the wall line along _n, falling back to themselves when no
    /// intersection is found, and keep their own heights. addSideType 0 collects both borders, 1
    /// only the _n border (reversed) and 2 only the -_n border.
    /// </summary>
    public List<Vector3> GetPointsForPolygon(Vector3 p1, Vector3 p2, Vector3 _n, int addSideType = 0)
    {
        var points = new List<Vector3>();
        var wallLine = new PLine(myWall, true);

        var startCutLine = new PLine(p1 - _n, p1, p1 + _n, false);
        if (!Intersections.LinesIntersect(wallLine, startCutLine, 0f, out Vector3 startOnWall))
            startOnWall = p1;
        startOnWall.y = p1.y;

        var endCutLine = new PLine(p2 - _n, p2, p2 + _n, false);
        if (!Intersections.LinesIntersect(wallLine, endCutLine, 0f, out Vector3 endOnWall))
            endOnWall = p2;
        endOnWall.y = p2.y;

        if (addSideType == 0 || addSideType == 1)
        {
            points.AddRange(myWall.PointsOnBorder(startOnWall, endOnWall, _n, startPointDist, myWall.rightBorder, myWall.leftBorder));
            points.Reverse();
        }

        if (addSideType == 0 || addSideType == 2)
            points.AddRange(myWall.PointsOnBorder(startOnWall, endOnWall, -_n, startPointDist, myWall.rightBorder, myWall.leftBorder));

        return points;
    }

    //условие того, что есть смысл расположить даверь в дырке, не вынося ее за периметр
    private float HasFreeOut(Vector3 pos, Vector3 n, Vector3 u)
    {
        // Ground, UI, ignored and substrate layers are removed so that only real geometry blocks
        // the probe rays.
        var mask = URGui.mask3D;
        mask = FUtilities.RemoveLayersFromMask(mask,
            LayerMask.NameToLayer("MainPlane"),
            LayerMask.NameToLayer("UI"),
            LayerMask.NameToLayer("Ignore Raycast"),
            LayerMask.NameToLayer("Substrate")
        );
        float l = 0;
        float p = 0;
        Vector3 q = Vector3.Cross(n, u);
        // alpha takes 12 values and beta 13, so 156 samples. A sample is free if any of its four
        // mirrored directions misses everything within 110 units; later directions are tried only
        // while the earlier ones hit. The result is the free fraction, from 0 to 1.
        for (float alpha = 0; alpha < 60; alpha += 5)
        {
            Vector3 n1 = Quaternion.AngleAxis(alpha, q) * n;
            Vector3 n2 = Quaternion.AngleAxis(-alpha, q) * n;
            for (float beta = 0; beta <= 60; beta += 5)
            {
                Vector3 n3 = Quaternion.AngleAxis(beta, u) * n1;
                bool b = Physics.Raycast(pos, n3, 110f, mask);
                if (b)
                {
                    n3 = Quaternion.AngleAxis(beta, u) * n2;
                    b = Physics.Raycast(pos, n3, 110f, mask);
                }
                if (b)
                {
                    n3 = Quaternion.AngleAxis(-beta, u) * n1;
                    b = Physics.Raycast(pos, n3, 110f, mask);
                }
                if (b)
                {
                    n3 = Quaternion.AngleAxis(-beta, u) * n2;
                    b = Physics.Raycast(pos, n3, 110f, mask);
                }
                if (!b) p++;
                l++;
            }
        }

        return (p / l);
    }
    /// <summary>
    /// Offset applied to the cut contour in CollectForRoomParts. Doors use half the wall width
    /// along forward for ShiftOnWall, or OpenDirectionShift for ShiftToOpenDirection or
    /// DoorPattern, checked in that order. Windows scale half the wall width by shiftOnWall.
    /// Anything else gives zero.
    /// </summary>
    public Vector3 ShiftDoorPolotno
    {
        get
        {
            var _val = Vector3.zero;
            if (this is UFDoor)
            {
                if (lot.HasModifier("ShiftOnWall"))
                    _val = transform.forward * myWall.width * 0.5f;
                else if (lot.HasModifier("ShiftToOpenDirection"))
                    _val = (this as UFDoor).OpenDirectionShift;
                else if (lot.HasModifier("DoorPattern"))
                    _val = (this as UFDoor).OpenDirectionShift;
            }
            else if (this is UFWindow)
            {
                _val = transform.forward * shiftOnWall * myWall.width * 0.5f;
            }
            return _val;
        }
    }

    /// <summary>
    /// Does nothing while both patches exist. For every cutout edge at floor level, it builds for
    /// each side a quad between that wall face and the edge moved by ShiftDoorPolotno. Each such
    /// edge resets the map, so the last floor-level edge wins.
    /// </summary>
    public void CollectForRoomParts()
    {
        if (polyForRoom1 != null && polyForRoom2 != null) return;
        Vector3 nb;
        List<Vector3> cutOut = GetCutoutContour(out nb);

        for (int i = 0; i < cutOut.Count; i++)
        {
            // s and e lie on the face at minus nb, and s1 and e1 on the opposite face; for
            // example, width 0.2, nb (0,0,1) and point (1,0,0) give s (1,0,-0.1) and s1 (1,0,0.1).
            // Negative heights are clamped to 0.
            Vector3 s = cutOut[i] - nb * myWall.width * 0.5f;
            Vector3 e = cutOut[TriangulatorD.GetCircleIndex(i + 1, cutOut.Count)] - nb * myWall.width * 0.5f;
            if (s.y < 0) s = new Vector3(s.x, 0, s.z);
            if (e.y < 0) e = new Vector3(e.x, 0, e.z);
            Vector3 s1 = s + nb * myWall.width;
            Vector3 e1 = e + nb * myWall.width;

            // When the wall's forward axis points along nb, the rooms are swapped so that r1 is
            // always the room on the s side.
            bool turned = Vector3.Dot(myWall.transform.forward, nb) > 0;
            var r1 = turned ? myWall.roomForPart2 : myWall.roomForPart1;
            var r2 = turned ? myWall.roomForPart1 : myWall.roomForPart2;

            // Only edges lying on the floor, within 0.005, produce patches.
            if (s.y <= 0.005f && e.y <= 0.005f)
            {
                s = new Vector3(s.x, 0, s.z);
                e = new Vector3(e.x, 0, e.z);

                var shiftOnWall = ShiftDoorPolotno;
                polyForRoom1 = null;
                polyForRoom2 = null;
                polysForRooms = new Dictionary<Room, List<Vector3>>();
                Vector3 s_ = cutOut[i] + shiftOnWall;
                Vector3 e_ = cutOut[TriangulatorD.GetCircleIndex(i + 1, cutOut.Count)] + shiftOnWall;
                if (s_.y < 0)
                    s_ = new Vector3(s_.x, 0, s_.z);
                if (e_.y < 0)
                    e_ = new Vector3(e_.x, 0, e_.z);

                // A patch is made only if the shifted edge really differs from this face and the
                // room exists; otherwise the quad would have no area.
                if (!Extensions.EqualsAp(s_, s) && r1 != null)
                {
                    // With buildByPolys, the face edge is pushed a further 0.2 into the room along
                    // the direction from the shifted edge to the face.
                    Vector3 toRoomShift = Room.buildByPolys ? extendToRoom * (s - s_).normalized : Vector3.zero;

                    r1.PlinthFloorShift(out var offsetVal);
                    // The room's plinth shift widens the quad along the edge at both ends. All
                    // heights are set to the floor's 3D root level, and repeated points are
                    // dropped.
                    var vecOffset = offsetVal * (e - s).normalized;

                    polyForRoom1 = new List<Vector3>();
                    polyForRoom1.AddIfNotContains(new Vector3(e.x,
                        myFloor.root3DObject.transform.localPosition.y, e.z) + toRoomShift + vecOffset);
                    polyForRoom1.AddIfNotContains(new Vector3(s.x,
                        myFloor.root3DObject.transform.localPosition.y, s.z) + toRoomShift - vecOffset);
                    polyForRoom1.AddIfNotContains(new Vector3(s_.x,
                        myFloor.root3DObject.transform.localPosition.y, s_.z) - vecOffset);
                    polyForRoom1.AddIfNotContains(new Vector3(e_.x,
                        myFloor.root3DObject.transform.localPosition.y, e_.z) + vecOffset);

                    if (!polysForRooms.ContainsKey(r1))
                        polysForRooms.Add(r1, polyForRoom1);
                    else
                        polysForRooms[r1] = polyForRoom1;
                }

                if (!Extensions.EqualsAp(s_, s1) && r2 != null)
                {
                    // Same as for the first room, but measured against the opposite face s1 and
                    // e1.
                    Vector3 toRoomShift = Room.buildByPolys ? extendToRoom * (s1 - s_).normalized : Vector3.zero;

                    r2.PlinthFloorShift(out var offsetVal);
                    var vecOffset = offsetVal * (e1 - s1).normalized;

                    polyForRoom2 = new List<Vector3>();
                    polyForRoom2.AddIfNotContains(new Vector3(e1.x,
                        myFloor.root3DObject.transform.localPosition.y, e1.z) + toRoomShift + vecOffset);
                    polyForRoom2.AddIfNotContains(new Vector3(s1.x,
                        myFloor.root3DObject.transform.localPosition.y, s1.z) + toRoomShift - vecOffset);
                    polyForRoom2.AddIfNotContains(new Vector3(s_.x,
                        myFloor.root3DObject.transform.localPosition.y, s_.z) - vecOffset);
                    polyForRoom2.AddIfNotContains(new Vector3(e_.x,
                        myFloor.root3DObject.transform.localPosition.y, e_.z) + vecOffset);

                    if (!polysForRooms.ContainsKey(r2))
                        polysForRooms.Add(r2, polyForRoom2);
                    else
                        polysForRooms[r2] = polyForRoom2;
                }
            }
        }
    }
}
