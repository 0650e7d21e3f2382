/*
 * Drives on-screen 3D transform gizmos for one selected object: the 3D target and its linked 2D
 * object (target2D). Selection changes from MultiselectManager reach SetTargetInternal, which
 * builds box-collider handles on the 3DControls layer, works out in CheckObject what the object
 * allows, and lays out the current mode. Each Update raycasts those handles for hover and presses,
 * and LateUpdate repositions them and queues GL drawing of move arrows, rotation rings or scale
 * cubes. A press starts a coroutine that drags along a large thin plane collider until release,
 * then syncs the 2D side and records undo. Static members share the handler instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A single scene component; static members reach it through handler, which CheckHandler fills by
/// searching the scene when it is null. The capability flags (canMove, canRotate, canUp, canScale
/// and the rest) decide both which gizmo is drawn and which drag coroutine a click on a handle may
/// start.
/// </summary>
public class Controls3DManager : MonoBehaviour
{
  /// <summary>
  /// Inspector colors for the three axes at rest. Awake copies them into colXAxis, colYAxis and
  /// colZAxis, and the end of a hover or drag restores those fields from here.
  /// </summary>
  public Color colXAxisDefault;
  public Color colYAxisDefault;
  public Color colZAxisDefault;
  /// <summary>
  /// Highlight color given to an axis or to the center handle while it is hovered or dragged.
  /// </summary>
  public Color selectedAxis;
  /// <summary>
  /// GUI panel refreshed during moves and hidden when the selection clears. Its zRotCG group is
  /// made interactable only when Z rotation is allowed.
  /// </summary>
  public Controls3DGUI control3dGUI;
  public MaterialGUI matGui;
  /// <summary>
  /// Degrees of rotation per unit of combined mouse-axis movement in RotateIE. With 10, a frame
  /// where Mouse X plus Mouse Y sums to 0.3 turns the helper by -3 degrees.
  /// </summary>
  public float rotInt = 10f;
  /// <summary>
  /// Written to this component's position when the target's renderer is not visible, giving a
  /// viewport value outside the 0..1 range.
  /// </summary>
  private Vector3 outOfScreen = -Vector3.one;
  /// <summary>
  /// Added to the target position before Update converts it to a viewport point.
  /// ShowControls(false) resets it to zero.
  /// </summary>
  private Vector3 shiftCenter = Vector3.zero;
  /// <summary>
  /// Raised with the new 2D object after a selection is applied, or with null when the selection is
  /// cleared.
  /// </summary>
  public static System.Action<GameObject> OnSetTarget;
  /// <summary>
  /// The selected 3D object that all gizmos are built around. target2D is the object2D of its
  /// Reference22D component, and rotTarget is a helper whose position is the rotation pivot.
  /// </summary>
  public GameObject target;
  public GameObject target2D;
  public GameObject rotTarget;
  /// <summary>
  /// POPObject of the selected target. Update and LateUpdate skip all work while it is null or
  /// Locked.
  /// </summary>
  private POPObject pobj;
  /// <summary>
  /// First Renderer found under the target. It is used only to decide whether the target is on
  /// screen.
  /// </summary>
  public Renderer targetRenderer;
  /// <summary>
  /// Bounds of the target hierarchy. Its center is a local offset that callers rotate by the
  /// target's rotation and add to the target's position to get the visual center.
  /// </summary>
  public Bounds targetBounds;
  /// <summary>
  /// Capability flags. ShowControls(false) resets them to move and clone on and everything else
  /// off; CheckObject recomputes them for each selection.
  /// </summary>
  private bool canMove = true;
  private bool canRotate;
  private bool canUp;
  private bool canScale;
  private bool canClone = true;
  private bool canSettings;
  private bool mouseUnderInput;
  /// <summary>
  /// When set, scale drags write the same value to X and Z, and Y scaling is disabled.
  /// </summary>
  private bool uniformSquareScale;
  private bool canPlay;
  private bool canScaleByY = true;
  private bool canRotateByX = true;
  private bool canRotateByZ = true;
  /// <summary>
  /// Layer mask for the 3DControls layer. It is built once in Awake and used by the hover raycast.
  /// </summary>
  private int mask3DControls;
  /// <summary>
  /// Handle collider hovered on the previous frame, kept so that enter and exit messages are sent
  /// only when the hovered handle changes.
  /// </summary>
  private Collider prevCollider;
  /// <summary>
  /// Tag of the target, compared with 3dRoof in CheckObject.
  /// </summary>
  private string targetTag = string.Empty;
  /// <summary>
  /// Shared instance used by all static members.
  /// </summary>
  public static Controls3DManager handler;
  public Lot myLot;
  public Edite3DMode mode;
  public Camera cam;
  /// <summary>
  /// The main axis handles serve move, rotate and scale. The *1 handles are the opposite-side scale
  /// handles, and goCenter is the free-move and uniform-scale handle. addGo is a large thin
  /// collider on the Additional layer that the drag coroutines reorient as a drag plane.
  /// </summary>
  private GameObject goXAxis;
  private GameObject goYAxis;
  private GameObject goZAxis;
  private GameObject addGo;
  private GameObject goXAxis1;
  private GameObject goYAxis1;
  private GameObject goZAxis1;
  private GameObject goCenter;
  /// <summary>
  /// The DI_ fields only store intermediate drag and snap values so that OnDrawGizmos can show them
  /// in the editor.
  /// </summary>
  private Vector3 DI_Rot_Begin_Point = Vector3.zero;
  private Vector3 DI_Rot_End_Point = Vector3.zero;
  private Color colXAxis = Color.red;
  private Color colYAxis = Color.green;
  private Color colZAxis = Color.blue;
  private Color colCenterScale = Color.white;
  private Vector3 DI_CastPos = Vector3.zero;
  private Ray DI_CastR1;
  private Ray DI_CastR2;
  private Ray DI_CastR3;
  private Ray[] DI_CastRays;
  private Vector3 DI_MPPos = Vector3.zero;
  private Vector3 DI_HitPoint = Vector3.zero;
  /// <summary>
  /// Length of each snap probe ray in IEMoveByAxis, and the drawn length of the gizmo rays.
  /// </summary>
  private float snapSize = 0.1f;
  /// <summary>
  /// Multiplier applied to the sizes of the rotate-mode ring colliders.
  /// </summary>
  public float sCoef = 2f;
  /// <summary>
  /// Segments per ring in the circle drawers; 72 segments cover 5 degrees each.
  /// </summary>
  private int countSegments = 72;
  /// <summary>
  /// Sides of each drawn tube; 24 sides cover 15 degrees each.
  /// </summary>
  private int cylinderSides = 24;
  /// <summary>
  /// Offset added to the drawn scale gizmo center while an axis scale drag is in progress. It is
  /// reset to zero when the drag ends.
  /// </summary>
  private Vector3 centerShift = Vector3.zero;
  /// <summary>
  /// When true, move and rotate handles use world axes instead of the target's own axes. Awake sets
  /// it to false.
  /// </summary>
  private static bool GlobalAxis { get; set; }
  
  /// <summary>
  /// Null when no handler instance is registered.
  /// </summary>
  public static GameObject selectedObject
  {
    get
    {
      return !(bool) (UnityEngine.Object) handler ? (GameObject) null : handler.target;
    }
  }
  
  public static GameObject selected2DObject
  {
    get
    {
      return !(bool) (UnityEngine.Object) handler ? (GameObject) null : handler.target2D;
    }
  }
  
  /// <summary>
  /// ShowControls(false) resets the capability flags, then the axis colors are copied from the
  /// inspector defaults. The 3DControls mask is cached here because Update raycasts against it
  /// every frame.
  /// </summary>
  private void Awake()
  {
    HiddenControlPanel.useNewArrows = false;
    this.ShowControls(false);
    this.colXAxis = this.colXAxisDefault;
    this.colYAxis = this.colYAxisDefault;
    this.colZAxis = this.colZAxisDefault;
    Controls3DManager.GlobalAxis = false;
    this.mask3DControls = 1 << LayerMask.NameToLayer("3DControls");
  }
  
  /// <summary>
  /// Needs PrepareControls to have created the handle objects, since it dereferences them without
  /// null checks. It first resets the collider centers that DrawMoveModeControls offsets. The
  /// opposite-side handles are shown only in Scale mode, and the center handle only in Move and
  /// Scale. Rotate refreshes the pivot first; Scale recomputes the bounds so the handle layout
  /// matches the current size.
  /// </summary>
  public void OnModeChange(Edite3DMode _type)
  {
    this.goXAxis.GetComponent<BoxCollider>().center = Vector3.zero;
    this.goYAxis.GetComponent<BoxCollider>().center = Vector3.zero;
    this.goZAxis.GetComponent<BoxCollider>().center = Vector3.zero;
    this.goCenter.GetComponent<BoxCollider>().center = Vector3.zero;
    switch (_type)
    {
      case Edite3DMode.Move:
        this.mode = Edite3DMode.Move;
        this.ActivateAdditionaObjecs(false);
        this.goCenter.SetActive(true);
        break;
      case Edite3DMode.Rotate:
        this.mode = Edite3DMode.Rotate;
        this.UpdateRotateTarget();
        this.ActivateAdditionaObjecs(false);
        this.goCenter.SetActive(false);
        break;
      case Edite3DMode.Scale:
        this.mode = Edite3DMode.Scale;
        this.ActivateAdditionaObjecs(true);
        this.goCenter.SetActive(true);
        this.targetBounds = FUtilities.GetBoundsOfHierarchy(this.target, false);
        break;
    }
  }
  
  /// <summary>
  /// Places the pivot helper at the rotated bounds center. For a target at (2,0,0) with identity
  /// rotation and a bounds center of (0,0.5,0), the pivot lands at (2,0.5,0). The helper is created
  /// on first use and copies the target's rotation.
  /// </summary>
  private void UpdateRotateTarget()
  {
    if ((UnityEngine.Object) this.target == (UnityEngine.Object) null)
      return;
    if ((UnityEngine.Object) this.rotTarget == (UnityEngine.Object) null)
      this.rotTarget = new GameObject("rotation target");
    this.rotTarget.transform.rotation = this.target.transform.rotation;
    this.rotTarget.transform.position = this.target.transform.position + this.target.transform.rotation * this.targetBounds.center;
  }
  
  /// <summary>
  /// Shows or hides only the opposite-side scale handles.
  /// </summary>
  private void ActivateAdditionaObjecs(bool _active)
  {
    this.goXAxis1.SetActive(_active);
    this.goYAxis1.SetActive(_active);
    this.goZAxis1.SetActive(_active);
  }
  
  /// <summary>
  /// Creates each negative-side scale handle collider on the 3DControls layer if it does not exist
  /// yet, with hover callbacks that swap the matching axis color. The sizes set here are replaced
  /// every frame by DrawScaleModeControls.
  /// </summary>
  private void CreateAdditionalObjects()
  {
    if ((UnityEngine.Object) this.goXAxis1 == (UnityEngine.Object) null)
    {
      this.goXAxis1 = new GameObject("xAxisCollider");
      this.goXAxis1.AddComponent<BoxCollider>().size = new Vector3(1f, 0.1f, 0.1f);
      this.goXAxis1.layer = LayerMask.NameToLayer("3DControls");
      ObjectHoverrHelper xHover = this.goXAxis1.AddComponent<ObjectHoverrHelper>();
      xHover.onPointerEnter = (System.Action) (() => this.colXAxis = this.selectedAxis);
      xHover.onPointerExit = (System.Action) (() => this.colXAxis = this.colXAxisDefault);
    }
    if ((UnityEngine.Object) this.goYAxis1 == (UnityEngine.Object) null)
    {
      this.goYAxis1 = new GameObject("yAxisCollider");
      this.goYAxis1.AddComponent<BoxCollider>().size = new Vector3(0.1f, 1f, 0.1f);
      this.goYAxis1.layer = LayerMask.NameToLayer("3DControls");
      ObjectHoverrHelper yHover = this.goYAxis1.AddComponent<ObjectHoverrHelper>();
      yHover.onPointerEnter = (System.Action) (() => this.colYAxis = this.selectedAxis);
      yHover.onPointerExit = (System.Action) (() => this.colYAxis = this.colYAxisDefault);
    }
    if (!((UnityEngine.Object) this.goZAxis1 == (UnityEngine.Object) null))
      return;
    this.goZAxis1 = new GameObject("zAxisCollider");
    this.goZAxis1.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 1f);
    this.goZAxis1.layer = LayerMask.NameToLayer("3DControls");
    ObjectHoverrHelper zHover = this.goZAxis1.AddComponent<ObjectHoverrHelper>();
    zHover.onPointerEnter = (System.Action) (() => this.colZAxis = this.selectedAxis);
    zHover.onPointerExit = (System.Action) (() => this.colZAxis = this.colZAxisDefault);
  }
  
  /// <summary>
  /// Refreshes the plan-object input fields after a change to the target's transform.
  /// </summary>
  private void UpdateStringValues()
  {
    PlanObjectGUI.handler.inputModule.UpdateStrings();
  }
  
  /// <summary>
  /// Draws a wire box around target2D with its base at the object's pivot. Each side reaches half
  /// the X and Z scale plus 0.1, and the height is the Y scale plus 0.1. For a scale of (2,1,4) the
  /// box measures 2.2 by 1.1 by 4.2.
  /// </summary>
  private void DrawSelectBox()
  {
    Vector3 localScale = this.target2D.transform.localScale;
    Vector3 position = this.target2D.transform.position;
    Vector3 forward = this.target2D.transform.forward * (localScale.z * 0.5f + 0.1f);
    Vector3 right = this.target2D.transform.right * (localScale.x * 0.5f + 0.1f);
    Vector3 up = this.target2D.transform.up * (localScale.y + 0.1f);
    Vector3 top1 = position + forward + right + up;
    Vector3 top2 = position + forward - right + up;
    Vector3 top3 = position - forward - right + up;
    Vector3 top4 = position - forward + right + up;
    Vector3 bottom1 = position + forward + right;
    Vector3 bottom2 = position + forward - right;
    Vector3 bottom3 = position - forward - right;
    Vector3 bottom4 = position - forward + right;
    GLDrawer.DrawWCube(top1, top2, top3, top4, bottom1, bottom2, bottom3, bottom4);
  }
  
  /// <summary>
  /// Does nothing unless there is a target with an unlocked POPObject. It moves this component to
  /// the target's viewport position, or to outOfScreen when the first renderer is not visible.
  /// Handle presses are processed before hover, so a press uses the colliders placed in the
  /// previous LateUpdate.
  /// </summary>
  private void Update()
  {
    if (!((UnityEngine.Object) this.target != (UnityEngine.Object) null) || !((UnityEngine.Object) this.pobj != (UnityEngine.Object) null) || !((UnityEngine.Object) this.target != (UnityEngine.Object) null) || this.pobj.Locked)
      return;
    if ((UnityEngine.Object) this.targetRenderer != (UnityEngine.Object) null)
      this.transform.position = this.targetRenderer.isVisible ? CCamera.main.WorldToViewportPoint(this.target.transform.localPosition + this.shiftCenter) : this.outOfScreen;
    else
      this.transform.position = CCamera.main.WorldToViewportPoint(this.target.transform.localPosition + this.shiftCenter);
    this.Update3DControls();
    this.ControlCaster();
  }
  
  /// <summary>
  /// Collider placement and gizmo drawing run after all Update work, so they follow the target's
  /// final position for the frame.
  /// </summary>
  private void LateUpdate()
  {
    if (!((UnityEngine.Object) this.target != (UnityEngine.Object) null) || !((UnityEngine.Object) this.pobj != (UnityEngine.Object) null) || this.pobj.Locked)
      return;
    this.Draw3DControls();
  }
  
  /// <summary>
  /// Emulates pointer enter and exit for the handle colliders by raycasting the 3DControls layer up
  /// to 1000 units from the cursor. Messages go out only when the hit collider changes: the old one
  /// gets OnMouseExit and the new one OnMouseEnter. A miss sends exit to the previous collider and
  /// clears it.
  /// </summary>
  private void ControlCaster()
  {
    RaycastHit hitInfo;
    if (Physics.Raycast(CCamera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hitInfo, 1000f, this.mask3DControls))
    {
      if (!((UnityEngine.Object) hitInfo.collider != (UnityEngine.Object) this.prevCollider))
        return;
      if ((UnityEngine.Object) this.prevCollider != (UnityEngine.Object) null)
        this.prevCollider.gameObject.SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver);
      hitInfo.collider.gameObject.SendMessage("OnMouseEnter", SendMessageOptions.DontRequireReceiver);
      this.prevCollider = hitInfo.collider;
    }
    else
    {
      if ((UnityEngine.Object) this.prevCollider != (UnityEngine.Object) null)
        this.prevCollider.gameObject.SendMessage("OnMouseExit", SendMessageOptions.DontRequireReceiver);
      this.prevCollider = (Collider) null;
    }
  }
  
  /// <summary>
  /// Finds the instance in the scene on first use. It returns false when none exists, and callers
  /// then do nothing.
  /// </summary>
  private static bool CheckHandler()
  {
    if ((UnityEngine.Object) Controls3DManager.handler == (UnityEngine.Object) null)
      Controls3DManager.handler = UnityEngine.Object.FindObjectOfType(typeof (Controls3DManager)) as Controls3DManager;
    return (UnityEngine.Object) Controls3DManager.handler != (UnityEngine.Object) null;
  }
  
  /// <summary>
  /// Clears the selection at once. It tells the old 2D object to stop showing controls and to
  /// unparent, then resets the flags and clears the references. It destroys all handle objects
  /// through OnDestroy; PrepareControls recreates them because it null-checks each one. Finally it
  /// hides the GUI and raises OnSetTarget with null.
  /// </summary>
  public static void SetTargetToNullImmidliate()
  {
    if ((UnityEngine.Object) Controls3DManager.handler == (UnityEngine.Object) null)
      return;
    if ((UnityEngine.Object) Controls3DManager.handler.target2D != (UnityEngine.Object) null)
    {
      Controls3DManager.handler.target2D.BroadcastMessage("StopShow3DControls", SendMessageOptions.DontRequireReceiver);
      Controls3DManager.handler.target2D.SendMessage("UnParent3D", SendMessageOptions.DontRequireReceiver);
    }
    Controls3DManager.handler.ShowControls(false);
    Controls3DManager.handler.target = (GameObject) null;
    Controls3DManager.handler.targetRenderer = (Renderer) null;
    Controls3DManager.handler.target2D = (GameObject) null;
    Controls3DManager.handler.myLot = (Lot) null;
    Controls3DManager.handler.OnDestroy();
    Controls3DManager.handler.control3dGUI.gameObject.SetActive(false);
    if (Controls3DManager.OnSetTarget == null)
      return;
    Controls3DManager.OnSetTarget((GameObject) null);
  }
  
  public static void SetTarget(GameObject _target)
  {
  }
  
  /// <summary>
  /// Applies a new selection. The guard returns when there is no handler, an input is under the
  /// mouse, the mouse is not watched, or the handler is disabled. It also returns when undo is not
  /// replaying, the global UI is disabled and the target is non-null, so clearing the selection
  /// still works while the UI is busy. A ContourControl target clears the selection, and only
  /// targets with a Reference22D are adopted.
  /// </summary>
  private static void SetTargetInternal(GameObject _target)
  {
    if (!Controls3DManager.CheckHandler() || Controls3DManager.handler.mouseUnderInput || !MouseControl.watchMouse || !UndoRedo.Processing && !GLobalUI.enableGlobalUI && (UnityEngine.Object) _target != (UnityEngine.Object) null || !Controls3DManager.handler.enabled)
      return;
    if ((UnityEngine.Object) _target == (UnityEngine.Object) null)
    {
      Controls3DManager.SetTargetToNullImmidliate();
    }
    else
    {
      // Resolved before the Reference22D check, so pobj is replaced even when the target is not
      // adopted.
      POPObject popObject = CUtility.GetPOPObject(_target);
      if (popObject is ContourControl)
      {
        Controls3DManager.SetTargetToNullImmidliate();
      }
      else
      {
        Controls3DManager.handler.pobj = popObject;
        if ((UnityEngine.Object) _target.GetComponent<Reference22D>() != (UnityEngine.Object) null)
        {
          // The mode is downgraded only when the object itself changes, so selecting the same
          // object again keeps the current mode.
          bool targetChanged = false;
          if ((UnityEngine.Object) _target != (UnityEngine.Object) Controls3DManager.handler.target)
            targetChanged = true;
          Controls3DManager.handler.target = _target;
          Controls3DManager.handler.targetTag = _target.tag;
          Renderer[] componentsInChildren = _target.GetComponentsInChildren<Renderer>();
          // Only the first renderer is kept; it drives the on-screen test in Update.
          if (componentsInChildren != null && componentsInChildren.Length != 0)
            Controls3DManager.handler.targetRenderer = componentsInChildren[0];
          else
            Controls3DManager.handler.targetRenderer = (Renderer) null;
          // The handles must exist before CheckObject and OnModeChange touch them.
          Controls3DManager.handler.PrepareControls();
          // The previously selected 2D object is told to stop showing controls before target2D is
          // replaced.
          if ((UnityEngine.Object) Controls3DManager.handler.target2D != (UnityEngine.Object) null)
            Controls3DManager.handler.target2D.BroadcastMessage("StopShow3DControls", SendMessageOptions.DontRequireReceiver);
          Controls3DManager.handler.target2D = Controls3DManager.handler.target.GetComponent<Reference22D>().object2D;
          // Capability flags must be known before the mode fallback below reads canRotate and
          // canScale.
          Controls3DManager.handler.CheckObject();
          if (targetChanged)
          {
            // If the new object cannot rotate or scale, the mode falls back to Move. For example,
            // selecting an object without RotateOption while in Rotate mode lands in Move.
            if (Controls3DManager.handler.mode == Edite3DMode.Rotate && !Controls3DManager.handler.canRotate)
              Controls3DManager.handler.mode = Edite3DMode.Move;
            else if (Controls3DManager.handler.mode == Edite3DMode.Scale && !Controls3DManager.handler.canScale)
              Controls3DManager.handler.mode = Edite3DMode.Move;
          }
          Debug.Log((object) Controls3DManager.handler.mode);
          if (Controls3DManager.OnSetTarget != null)
            Controls3DManager.OnSetTarget(Controls3DManager.handler.target2D);
          // Activate runs Update and CheckObject again, then refreshes the strings.
          Controls3DManager.handler.Activate();
        }
        // Runs for every target that is not a contour, whether or not it was adopted above, and
        // lays out the current mode against the refreshed bounds and pivot.
        Controls3DManager.handler.targetBounds = FUtilities.GetBoundsOfHierarchy(Controls3DManager.handler.target, false);
        Controls3DManager.handler.UpdateRotateTarget();
        Controls3DManager.handler.OnModeChange(Controls3DManager.handler.mode);
      }
    }
  }

  /// <summary>
  /// Enables or disables every Collider that GetComponentsInChildren returns for the object, which
  /// by Unity's default covers active objects only.
  /// </summary>
  private static void EnableColliders(GameObject _target, bool _enable)
  {
    Collider[] componentsInChildren = _target.GetComponentsInChildren<Collider>();
    if (componentsInChildren == null)
      return;
    for (int index = 0; index < componentsInChildren.Length; ++index)
      componentsInChildren[index].enabled = _enable;
  }
  
  /// <summary>
  /// Clears the selection only when the given object is the current target. It expects handler to
  /// exist.
  /// </summary>
  public static void SetTargetNulIfSelected(GameObject go)
  {
    if (!((UnityEngine.Object) Controls3DManager.handler.target == (UnityEngine.Object) go))
      return;
    Controls3DManager.SetTargetToNullImmidliate();
  }
  
  /// <summary>
  /// Starts a free move of the current target from outside this class. This happens only in 3D
  /// view, with the global UI enabled, with no input under the mouse, and when the given object is
  /// the current target and has a 2D counterpart. The global UI is turned off for the drag and
  /// turned back on by the completion callback.
  /// </summary>
  public static void TryDrag(GameObject _target)
  {
    if (!Controls3DManager.CheckHandler() || !URGui.in3D || !GLobalUI.enableGlobalUI || Controls3DManager.handler.mouseUnderInput || !Controls3DManager.handler.enabled || (UnityEngine.Object) Controls3DManager.handler.target == (UnityEngine.Object) null || !((UnityEngine.Object) Controls3DManager.handler.target == (UnityEngine.Object) _target) || (UnityEngine.Object) Controls3DManager.handler.target2D == (UnityEngine.Object) null)
      return;
    GLobalUI.enableGlobalUI = false;
    CommonHelper.RunCoroutine(Controls3DManager.handler.MoveIE(), (System.Action) (() => GLobalUI.enableGlobalUI = true));
  }
  
  /// <summary>
  /// Works out what the selected object allows from the POPObject on target2D or its children and
  /// from marker components on target2D. A missing POPObject counts as transformable. Rotation
  /// needs RotateOption, vertical moves need COverFloorControl and scaling needs ResizeOption. The
  /// later rules only take permissions away, and a ContourControl at the end takes away almost all
  /// of them.
  /// </summary>
  private void CheckObject()
  {
    if ((UnityEngine.Object) this.target2D == (UnityEngine.Object) null)
      return;
    POPObject target2DpobjSave = this.target2D.GetComponentInChildren<POPObject>();
    if ((UnityEngine.Object) target2DpobjSave != (UnityEngine.Object) null)
    {
      // The lot is read from the 2D object's POPObject and used for scale gizmo sizes and for the
      // uniform-scale fallback.
      this.myLot = target2DpobjSave.lot;
      
      // For an object that is not transformable, this is the only place canMove is cleared. The
      // other three flags are recomputed below to the same false value.
      if (!target2DpobjSave.isTransformable)
      {
        this.canRotate = false;
        this.canUp = false;
        this.canMove = false;
        this.canScale = false;
      }
    }
    this.canRotate = ((UnityEngine.Object) target2DpobjSave == (UnityEngine.Object) null || target2DpobjSave.isTransformable) && (UnityEngine.Object) this.target2D.GetComponent<RotateOption>() != (UnityEngine.Object) null;
    this.canUp = ((UnityEngine.Object) target2DpobjSave == (UnityEngine.Object) null || target2DpobjSave.isTransformable) && (UnityEngine.Object) this.target2D.GetComponent<COverFloorControl>() != (UnityEngine.Object) null;

    this.canScale = ((UnityEngine.Object) target2DpobjSave == (UnityEngine.Object) null || target2DpobjSave.isTransformable) && (UnityEngine.Object) this.target2D.GetComponent<ResizeOption>() != (UnityEngine.Object) null;
    // Objects with a fixed width and length, or a fixed radius, scale uniformly in X and Z.
    // Without a POPObject, a ResizeSquareOption component or a ResizeRadiusOption lot modifier has
    // the same effect.
    if ((UnityEngine.Object) target2DpobjSave != (UnityEngine.Object) null)
      this.uniformSquareScale = target2DpobjSave.fixWidthAndLength || target2DpobjSave.fixRadius;
    else
    {
      this.uniformSquareScale = (UnityEngine.Object) this.target2D.GetComponent<ResizeSquareOption>() != (UnityEngine.Object) null;
      if (!this.uniformSquareScale && this.myLot != null)
        this.uniformSquareScale = this.myLot.HasModifier("ResizeRadiusOption");
    }
    // Objects with ResizeToAllHeight can neither scale in Y nor rotate around X or Z. The
    // POPObject can still override Z rotation.
    this.canScaleByY = this.canRotateByX = this.canRotateByZ = (UnityEngine.Object) this.target2D.GetComponent<ResizeToAllHeight>() == (UnityEngine.Object) null;
    if ((UnityEngine.Object) target2DpobjSave != (UnityEngine.Object) null)
      this.canRotateByZ = target2DpobjSave.canRotateByZ;
    this.control3dGUI.zRotCG.interactable = this.canRotateByZ;
    // A roof scales in Y only when it has a RoofObject whose tilt angle is not fixed.
    if (this.targetTag == "3dRoof")
    {
      if ((UnityEngine.Object) target2DpobjSave != (UnityEngine.Object) null && (UnityEngine.Object) (target2DpobjSave as RoofObject) != (UnityEngine.Object) null)
        this.canScaleByY = !(target2DpobjSave as RoofObject).fixTiltAngle;
      else
        this.canScaleByY = false;
    }
    // More Y-scale exclusions: uniform X/Z scaling, advanced contours (which also lose scaling
    // entirely), and disc or rectangle light sources.
    if (this.uniformSquareScale)
      this.canScaleByY = false;
    if ((UnityEngine.Object) target2DpobjSave != (UnityEngine.Object) null && target2DpobjSave is AdvContour)
      this.canScale = false;
    if ((UnityEngine.Object) target2DpobjSave != (UnityEngine.Object) null && target2DpobjSave.LightSettingsData != null && (target2DpobjSave.LightSettingsData.Type == LightSourceType.Disc || target2DpobjSave.LightSettingsData.Type == LightSourceType.Rect))
      this.canScaleByY = false;
    // Cloning is always allowed at this point. Settings need a MaterialSetter on the hint's target
    // object, and play needs an AnimationPlayer under the 3D target.
    this.canClone = true;
    this.canSettings = false;
    ShowHintClickMe showHintClickMe = this.target.GetComponent<ShowHintClickMe>();
    if ((UnityEngine.Object) showHintClickMe != (UnityEngine.Object) null)
      this.canSettings = (UnityEngine.Object) showHintClickMe.forGO.GetComponent<MaterialSetter>() != (UnityEngine.Object) null;
    this.canPlay = (UnityEngine.Object) this.target.GetComponentInChildren<AnimationPlayer>() != (UnityEngine.Object) null;
    // Contours keep only the settings permission.
    if (!((UnityEngine.Object) (target2DpobjSave as ContourControl) != (UnityEngine.Object) null))
      return;
    this.canRotate = false;
    this.canUp = false;
    this.canScale = false;
    this.canMove = false;
    this.canClone = false;
    this.canPlay = false;
  }
  
  /// <summary>
  /// Does nothing while the component is disabled. Calling Update first positions this component
  /// and handles pending input before the flags are recomputed.
  /// </summary>
  public void Activate()
  {
    if (!this.enabled)
      return;
    this.Update();
    this.CheckObject();
    this.ShowControls(true);
  }
  
  /// <summary>
  /// Each click handler starts the matching drag coroutine on this component.
  /// </summary>
  private void OnMoveClick()
  {
    Debug.Log((object) "OnMoveClick");
    this.StartCoroutine(this.MoveIE());
  }
  
  private void OnRotateClick()
  {
    Debug.Log((object) "OnRotateClick");
    this.StartCoroutine(this.RotateIE());
  }
  
  private void OnUpClick()
  {
    Debug.Log((object) "OnUpClick");
    this.StartCoroutine(this.UpIE());
  }

  private void OnScaleClick()
  {
    Debug.Log((object) "OnScaleClick");
    this.StartCoroutine(this.ScaleIE());
  }

  /// <summary>
  /// Sends PlayAnimationDO with RequireReceiver, so Unity logs an error if nothing on the target
  /// handles it. Then it re-enables the global UI.
  /// </summary>
  private void OnPlayClick()
  {
    Debug.Log((object) "OnPlayClick");
    this.target.SendMessage("PlayAnimationDO", SendMessageOptions.RequireReceiver);
    GLobalUI.enableGlobalUI = true;
  }

  /// <summary>
  /// DestroyIE is static but runs on this component's coroutine scheduler.
  /// </summary>
  private void OnDestroyClick()
  {
    Debug.Log((object) "OnDestroyClick");
    this.StartCoroutine(Controls3DManager.DestroyIE());
  }

  /// <summary>
  /// Opens the target's context menu, re-enables the global UI and hides the controls.
  /// </summary>
  private void OnSettingsClick()
  {
    Debug.Log((object) "OnSettingsClick");
    this.target.SendMessage("ContextClickOn");
    GLobalUI.enableGlobalUI = true;
    this.ShowControls(false);
  }

  /// <summary>
  /// ClonIE waits for the mouse to be released, so the UI is re-enabled and the controls hidden
  /// right away.
  /// </summary>
  private void OnCloneClick()
  {
    Debug.Log((object) "OnCloneClick");
    this.StartCoroutine(this.ClonIE());
    GLobalUI.enableGlobalUI = true;
    this.ShowControls(false);
  }
  
  /// <summary>
  /// Free move in which the POPObjects do the dragging. Every multiselected part is prepared for
  /// undo and notified. After one frame, the first part starts a drag and the others follow at
  /// their offset from it. Nothing moves unless the multiselect list holds parts. On release,
  /// layers are restored, each part is finalised, and all undo states are inserted as one b2d3d
  /// entry.
  /// </summary>
  private IEnumerator MoveIE()
  {
    Debug.Log((object) "Move");
    if (this.mode == Edite3DMode.Move)
    {
      if (!FUtilities.IsPointOnInterface())
      {
        GLobalUI.showGlobalUI = false;
        this.colCenterScale = this.selectedAxis;
        GLobalUI.enableGlobalUI = false;
        Vector3 posMain = new Vector3();
        List<POPObjectPart> saveMSGoses = new List<POPObjectPart>();
        if (MultiselectManager.HasSelected3D)
          saveMSGoses.AddRange((IEnumerable<POPObjectPart>) MultiselectManager.selectedObjectsList3D);
        // The selected parts are moved to an ignore-raycast layer so the drag's own raycasts do
        // not hit them. The returned map is used to restore their layers.
        Dictionary<GameObject, int> colliders = FurnitureControl.SetupIgnoreRaycastLayer(saveMSGoses);
        List<ICommand> stateAfterChange;
        for (int index = 0; index < saveMSGoses.Count; ++index)
        {
          POPObject po3d = saveMSGoses[index].myPObject;
          if ((UnityEngine.Object) po3d != (UnityEngine.Object) null)
          {
            po3d.InitURState();
            po3d.SendMessage("OnBeginMove3D", SendMessageOptions.DontRequireReceiver);
          }
        }
        // The one-frame wait separates the begin-move notifications from the start of the drag.
        yield return (object) null;
        for (int index = 0; index < saveMSGoses.Count; ++index)
        {
          POPObject po3d = saveMSGoses[index].myPObject;
          if ((UnityEngine.Object) po3d != (UnityEngine.Object) null)
          {
            if (index == 0)
            {
              // The first part leads and the others keep their local offset from it. A part at
              // (3,0,1) with the leader at (1,0,1) follows at an offset of (2,0,0).
              po3d.StartDragMan();
              posMain = po3d.transform.localPosition;
            }
            else
              po3d.StartDragOffset(saveMSGoses[index].transform.localPosition - posMain);
          }
        }
        // Refreshes the GUI for as long as the left button is held; the parts themselves drive the
        // motion.
        while (InputVCR.handler.GetMouseButton(0))
        {
          this.control3dGUI.UpdateGUIElements();
          yield return (object) null;
        }
        if (colliders != null)
          FurnitureControl.RestoreLayers(colliders);
        for (int index = 0; index < saveMSGoses.Count; ++index)
        {
          POPObject po3d = saveMSGoses[index].myPObject;
          if ((UnityEngine.Object) po3d != (UnityEngine.Object) null)
            po3d.SendMessage("OnEndMove3D", SendMessageOptions.DontRequireReceiver);
        }
        stateAfterChange = new List<ICommand>();
        for (int index = 0; index < saveMSGoses.Count; ++index)
        {
          POPObject po3d = saveMSGoses[index].myPObject;
          if ((UnityEngine.Object) po3d != (UnityEngine.Object) null)
          {
            po3d.SendMessage("Reinstall", SendMessageOptions.DontRequireReceiver);
            po3d.SendMessage("UpdateSizes", SendMessageOptions.DontRequireReceiver);
            po3d.SendMessage("StopDraggingThis");
            FUtilities.AddIfNotNull(stateAfterChange, po3d.GetUR());
          }
        }
        // All the parts' undo states go into one entry, so a single undo reverts the whole group
        // move.
        if (stateAfterChange.Count > 0)
          UndoRedo.InsertIntoUndoRedo((ICommand) new URList(stateAfterChange.ToArray())
          {
            sType = UndoRedoStateType.b2d3d
          });
        // If the target or its 2D object disappeared during the drag, only the global UI flags are
        // restored.
        if ((UnityEngine.Object) this.target == (UnityEngine.Object) null || (UnityEngine.Object) this.target.transform == (UnityEngine.Object) null)
        {
          GLobalUI.enableGlobalUI = true;
          GLobalUI.showGlobalUI = true;
        }
        else if ((UnityEngine.Object) this.target2D == (UnityEngine.Object) null || (UnityEngine.Object) this.target2D.transform == (UnityEngine.Object) null)
        {
          GLobalUI.enableGlobalUI = true;
          GLobalUI.showGlobalUI = true;
        }
        else
        {
          this.UpdateStringValues();
          GLobalUI.enableGlobalUI = true;
          this.colCenterScale = Color.white;
          GLobalUI.showGlobalUI = true;
        }
      }
    }
    else
      yield break;
  }
  
  /// <summary>
  /// Free move on a horizontal plane for groups and multiselections. Parts that cannot move in 3D
  /// are dropped. Holding Alt first clones each part in place, so the originals are the ones
  /// dragged. Each frame the cursor is raycast against addGo, and the world delta from the last
  /// accepted point is applied to every part unless any part would leave the SpaceLimiter area.
  /// </summary>
  private IEnumerator MoveIE1()
  {
    Debug.Log((object) "Move1");
    if (this.mode != Edite3DMode.Move || FUtilities.IsPointOnInterface())
      yield break;
    GLobalUI.showGlobalUI = false;
    this.colCenterScale = this.selectedAxis;
    GLobalUI.enableGlobalUI = false;
    Vector3 savePosC = this.target.transform.localPosition;
    List<POPObjectPart> saveMSGoses = new List<POPObjectPart>();
    if (MultiselectManager.HasSelected3D)
      saveMSGoses.AddRange((IEnumerable<POPObjectPart>) MultiselectManager.selectedObjectsList3D);
    Dictionary<GameObject, int> colliders = FurnitureControl.SetupIgnoreRaycastLayer(saveMSGoses);
    for (int index = 0; index < saveMSGoses.Count; ++index)
    {
      POPObject po3d = saveMSGoses[index].myPObject;
      if ((UnityEngine.Object) po3d != (UnityEngine.Object) null)
      {
        // Removing an entry shifts the later ones down, so the index steps back to check the same
        // slot again.
        if (!po3d.CanMoveIn3D)
        {
          saveMSGoses.RemoveAt(index);
          --index;
        }
        else
        {
          po3d.InitURState();
          po3d.SendMessage("OnBeginMove3D", SendMessageOptions.DontRequireReceiver);
        }
      }
    }
    // LookRotation(up, forward) points the collider's thin Z side upward, turning the 1000 by 1000
    // box into a horizontal plane through the center handle.
    this.addGo.transform.rotation = Quaternion.LookRotation(Vector3.up, Vector3.forward);
    this.addGo.transform.position = this.goCenter.transform.position;
    this.addGo.GetComponent<BoxCollider>().size = new Vector3(1000f, 1000f, 0.001f);
    Vector3 bPoint = this.goCenter.transform.position;
    bool bPointSetuped = false;
    int maskAd = 1 << LayerMask.NameToLayer("Additional");
    bool cloned = false;
    List<ICommand> urs = new List<ICommand>();
    // With Alt held, a clone is made at each part's current position and its undo commands are
    // gathered into urs. The copies stay behind while the originals move.
    if (HotKeysManager.AltDown && !cloned)
    {
      for (int i = 0; i < saveMSGoses.Count; ++i)
      {
        POPObject staggedPopobject = saveMSGoses[i].myPObject;
        if (!((UnityEngine.Object) staggedPopobject == (UnityEngine.Object) null))
        {
          Vector3 localPosition = saveMSGoses[i].transform.localPosition;
          Vector3 localEulerAngles = saveMSGoses[i].transform.localEulerAngles;
          Action<POPObject> actionOnCloneDone = (Action<POPObject>) (clon => {});
          Action<List<ICommand>> stateAfterClone = (Action<List<ICommand>>) (_urs => urs.AddRange((IEnumerable<ICommand>) _urs));
          yield return staggedPopobject.OnlyCloneThis(localPosition, localEulerAngles, actionOnCloneDone, stateAfterClone);
          cloned = true;
        }
      }
    }
    while (InputVCR.handler.GetMouseButton(0))
    {
      yield return (object) null;
      // Ends the drag early if the target was destroyed while waiting.
      if ((UnityEngine.Object) this.target == (UnityEngine.Object) null)
        break;
      this.control3dGUI.UpdateGUIElements();
      RaycastHit hitInfo;
      if (Physics.Raycast(Camera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hitInfo, 1000f, maskAd))
      {
        // The first hit only sets the anchor, so the parts do not jump to the cursor.
        if (!bPointSetuped)
        {
          bPoint = hitInfo.point;
          bPointSetuped = true;
        }
        else
        {
          // If any part would leave the allowed space, nothing moves and the anchor stays put, so
          // the next frame measures from the same point. With an anchor at x=0, a rejected hit at
          // 0.4 and a next hit at 0.6, the delta is 0.6.
          Vector3 delta = hitInfo.point - bPoint;
          bool outOfLimit = false;
          for (int index = 0; index < saveMSGoses.Count; ++index)
          {
            if (SpaceLimiter.OutOfLimit(saveMSGoses[index].transform.position + delta, false))
            {
              outOfLimit = true;
              break;
            }
          }
          if (!outOfLimit)
          {
            for (int index = 0; index < saveMSGoses.Count; ++index)
              saveMSGoses[index].transform.position += delta;
            bPoint = hitInfo.point;
            this.UpdateStringValues();
          }
        }
      }
    }
    if (colliders != null)
      FurnitureControl.RestoreLayers(colliders);
    for (int index = 0; index < saveMSGoses.Count; ++index)
    {
      POPObject po3d = saveMSGoses[index].myPObject;
      if ((UnityEngine.Object) po3d != (UnityEngine.Object) null)
        po3d.SendMessage("OnEndMove3D", SendMessageOptions.DontRequireReceiver);
    }
    for (int index = 0; index < saveMSGoses.Count; ++index)
    {
      POPObject popObject = saveMSGoses[index].myPObject;
      if ((UnityEngine.Object) popObject != (UnityEngine.Object) null)
      {
        Controls3DManager.UpdatePObjectData(popObject);
        FUtilities.AddIfNotNull(urs, popObject.GetUR());
      }
    }
    if (urs.Count > 0)
      UndoRedo.InsertIntoUndoRedo((ICommand) new URList(urs.ToArray())
      {
        sType = UndoRedoStateType.b2d3d
      });
    if ((UnityEngine.Object) this.target == (UnityEngine.Object) null || (UnityEngine.Object) this.target.transform == (UnityEngine.Object) null)
    {
      GLobalUI.enableGlobalUI = true;
      GLobalUI.showGlobalUI = true;
    }
    else if ((UnityEngine.Object) this.target2D == (UnityEngine.Object) null || (UnityEngine.Object) this.target2D.transform == (UnityEngine.Object) null)
    {
      GLobalUI.enableGlobalUI = true;
      GLobalUI.showGlobalUI = true;
    }
    else
    {
      // After an Alt clone, the distance the target travelled from its start is stored in the
      // clipboard.
      if (cloned)
        ClipboardManager.AddToClipBoard(this.target.transform.localPosition - savePosC);
      PlanObjectGUI.handler.inputModule.UpdateStrings();
      this.control3dGUI.UpdateStrings();
      this.UpdateStringValues();
      GLobalUI.enableGlobalUI = true;
      this.colCenterScale = Color.white;
      GLobalUI.showGlobalUI = true;
    }
  }

  /// <summary>
  /// Spins target2D around world up while the button is held. A helper object accumulates the raw
  /// rotation. target2D gets the helper's Euler angles after FUtilities.ClampVector(..., 5f), then
  /// receives Update3D so the 3D side follows. The helper is destroyed one frame after release.
  /// </summary>
  private IEnumerator RotateIE()
  {
    GameObject rotationHelper = new GameObject("TempGO");
    rotationHelper.transform.position = this.target2D.transform.position;
    rotationHelper.transform.rotation = this.target2D.transform.rotation;
    while (InputVCR.handler.GetMouseButton(0))
    {
      yield return (object) null;
      // Both mouse axes count with a negative sign and are scaled by rotInt degrees.
      rotationHelper.transform.Rotate(Vector3.up, (-InputVCR.handler.GetAxis("Mouse X") - InputVCR.handler.GetAxis("Mouse Y")) * this.rotInt);
      this.target2D.transform.eulerAngles = FUtilities.ClampVector(rotationHelper.transform.eulerAngles, 5f);
      this.target2D.SendMessage("Update3D", (object) Vector3.zero);
      this.UpdateStringValues();
    }
    yield return (object) null;
    UnityEngine.Object.Destroy((UnityEngine.Object) rotationHelper);
    GLobalUI.enableGlobalUI = true;
    this.UpdateStringValues();
  }
  
  /// <summary>
  /// Vertical drag. A temporary collider on the Additional layer stands upright through the target
  /// and faces the camera horizontally. The height of the cursor's hit sets the object's height
  /// above the floor through SetupOverFloor.
  /// </summary>
  private IEnumerator UpIE()
  {
    GameObject colGO = new GameObject("Additional collider", new System.Type[1]
    {
      typeof (BoxCollider)
    });
    colGO.layer = LayerMask.NameToLayer("Additional");
    (colGO.GetComponent<Collider>() as BoxCollider).size = new Vector3(10f, 10f, 0.01f);
    colGO.transform.position = this.target.transform.localPosition;
    Vector3 toCamera = CCamera.current.transform.position - this.target.transform.localPosition;
    Vector3 normalized = toCamera.normalized;
    // Zeroing Y keeps the plane vertical whatever the camera's pitch.
    normalized.y = 0.0f;
    colGO.transform.rotation = Quaternion.LookRotation(normalized, Vector3.up);
    int layerMask = 1 << colGO.layer;
    float additionalDelta = 0.0f;
    GLobalUI.enableGlobalUI = false;
    RaycastHit hitInfo;
    // The grab offset stops the object from jumping. With the object at y=1.0 and the first hit at
    // 1.3, the offset is -0.3, so a later hit at 1.8 sets y=1.5.
    if (Physics.Raycast(CCamera.current.ScreenPointToRay(InputVCR.handler.mousePosition), out hitInfo, 1000f, layerMask))
      additionalDelta = this.target2D.transform.position.y - hitInfo.point.y;
    while (InputVCR.handler.GetMouseButton(0))
    {
      yield return (object) null;
      float y = this.target2D.transform.position.y;
      if (Physics.Raycast(CCamera.current.ScreenPointToRay(InputVCR.handler.mousePosition), out hitInfo, 1000f, layerMask))
        y = hitInfo.point.y + additionalDelta;
      // A message is sent only when the height actually changes; a frame with no hit keeps the
      // current height.
      if ((double) y != (double) this.target2D.transform.position.y)
        this.target2D.SendMessage("SetupOverFloor", (object) y);
    }
    GLobalUI.enableGlobalUI = true;
    this.UpdateStringValues();
    UnityEngine.Object.Destroy((UnityEngine.Object) colGO);
  }
  
  /// <summary>
  /// Uniform scale from vertical mouse motion. Each frame the factor is 1 + Mouse Y x deltaTime x
  /// 3; a Mouse Y of 0.5 at 50 fps gives 1.03. goCenter's local scale holds the factor and is reset
  /// to one afterwards. The target's scale and the cached bounds grow together. Mesh colliders stay
  /// off during the drag, and on release the 2D side takes the new bounds size and undo is
  /// recorded.
  /// </summary>
  private IEnumerator ScaleIE()
  {
    this.colCenterScale = this.selectedAxis;
    this.SwitchStateOffColliders(this.target, false);
    POPObject pObj = CUtility.GetPOPObject(this.target2D);
    if ((UnityEngine.Object) pObj != (UnityEngine.Object) null)
      pObj.InitURState();
    while (InputVCR.handler.GetMouseButton(0))
    {
      yield return (object) null;
      if ((UnityEngine.Object) this.target2D == (UnityEngine.Object) null || (UnityEngine.Object) this.target2D.transform == (UnityEngine.Object) null)
        yield break;
      this.goCenter.transform.localScale *= 1f + InputVCR.handler.GetAxis("Mouse Y") * Time.deltaTime * 3f;
      Matrix4x4 scaleMatrix = Matrix4x4.Scale(this.goCenter.transform.localScale);
      this.target.transform.localScale = scaleMatrix.MultiplyVector(this.target.transform.localScale);
      Vector3 newSize = scaleMatrix.MultiplyVector(this.targetBounds.size);
      this.goCenter.transform.localScale = Vector3.one;
      // The bounds center and the target position move by the same projected half-growth, in
      // opposite directions.
      this.targetBounds.center += Vector3.Project((newSize - this.targetBounds.size) / 2f, this.targetBounds.center);
      this.target.transform.localPosition -= Vector3.Project((newSize - this.targetBounds.size) / 2f, this.targetBounds.center);
      this.targetBounds.size = newSize;
      this.UpdateStringValues();
    }
    // Bounds are recomputed from the hierarchy before being copied into the 2D scale, so any
    // difference from the per-frame estimate is discarded.
    this.targetBounds = FUtilities.GetBoundsOfHierarchy(this.target, false);
    this.target2D.transform.localScale = this.targetBounds.size;
    this.target2D.SendMessage("Update2DFrom3D", SendMessageOptions.DontRequireReceiver);
    // Roofs and light sources get their own size update. Composite lots also resize their 2D
    // composite before the undo state is checked.
    if ((UnityEngine.Object) pObj as RoofObject != (UnityEngine.Object) null)
      (pObj as RoofObject).UpdateSizeAfterScaleIn3D();
    if ((UnityEngine.Object) pObj as LightSourceControl != (UnityEngine.Object) null)
      (pObj as LightSourceControl).UpdateSizeAfterScaleIn3D();
    if ((UnityEngine.Object) pObj != (UnityEngine.Object) null)
    {
      if (pObj.lot != null && pObj.lot.isComposite)
        this.target2D.SendMessage("UpdateCompositeSize");
      pObj.CheckAddUR();
    }
    this.targetBounds = FUtilities.GetBoundsOfHierarchy(this.target, false);
    this.UpdateStringValues();
    GLobalUI.enableGlobalUI = true;
    this.SwitchStateOffColliders(this.target, true);
    this.colCenterScale = Color.white;
  }

  /// <summary>
  /// Waits until the left button is released and does nothing else.
  /// </summary>
  private IEnumerator TryFreeMove()
  {
    while (InputVCR.handler.GetMouseButton(0))
      yield return (object) null;
  }
  
  /// <summary>
  /// Removes the multiselected parts that can be deleted now: each is dropped from the
  /// multiselection and then sent DestroyThisMan. Without a multiselection, the 2D target gets the
  /// message instead. The controls are hidden one frame later, and no undo entry is recorded here.
  /// </summary>
  public static IEnumerator ReturnToObjectsPool()
  {
    List<POPObjectPart> saveMSGoses = new List<POPObjectPart>();
    if (MultiselectManager.HasSelected3D)
      saveMSGoses.AddRange((IEnumerable<POPObjectPart>) MultiselectManager.selectedObjectsList3D);
    if (saveMSGoses.Count > 0)
    {
      for (int index = 0; index < saveMSGoses.Count; ++index)
      {
        if ((UnityEngine.Object) saveMSGoses[index] != (UnityEngine.Object) null && (UnityEngine.Object) saveMSGoses[index].myPObject != (UnityEngine.Object) null && saveMSGoses[index].myPObject.CanBeDeleteNow)
        {
          MultiselectManager.RemoveFromMultiSelect3D(saveMSGoses[index].gameObject);
          saveMSGoses[index].myPObject.SendMessage("DestroyThisMan");
        }
      }
    }
    else if ((UnityEngine.Object) Controls3DManager.handler.target2D != (UnityEngine.Object) null)
      Controls3DManager.handler.target2D.SendMessage("DestroyThisMan");
    yield return (object) null;
    Controls3DManager.handler.ShowControls(false);
    Controls3DManager.handler.control3dGUI.gameObject.SetActive(false);
  }
  
  /// <summary>
  /// Deletes the selection with undo. The controls are hidden first. For every deletable
  /// multiselected part, the undo commands are collected before the object is destroyed:
  /// deselection, removal from the multiselection, group bookkeeping and the removal itself. All
  /// commands are inserted as one entry at the end.
  /// </summary>
  public static IEnumerator DestroyIE()
  {
    List<POPObjectPart> saveMSGoses = new List<POPObjectPart>();
    if (MultiselectManager.HasSelected3D)
      saveMSGoses.AddRange((IEnumerable<POPObjectPart>) MultiselectManager.selectedObjectsList3D);
    Controls3DManager.handler.ShowControls(false);
    Controls3DManager.handler.control3dGUI.gameObject.SetActive(false);
    List<ICommand> urs = new List<ICommand>();
    // The primary selection gets an unselect command; the other parts get a
    // remove-from-multiselect command instead.
    if ((UnityEngine.Object) MultiselectManager.Selected != (UnityEngine.Object) null && MultiselectManager.Selected.CanBeDeleteNow)
      urs.Add((ICommand) new URUnSelectObject(MultiselectManager.Selected));
    if (saveMSGoses.Count > 0)
    {
      for (int index = 0; index < saveMSGoses.Count; ++index)
      {
        if ((UnityEngine.Object) saveMSGoses[index] != (UnityEngine.Object) null && (UnityEngine.Object) saveMSGoses[index].myPObject != (UnityEngine.Object) null && saveMSGoses[index].myPObject.CanBeDeleteNow)
        {
          if ((UnityEngine.Object) saveMSGoses[index].myPObject != (UnityEngine.Object) MultiselectManager.Selected)
            urs.Add((ICommand) new URRemoveFromMSObject(saveMSGoses[index].myPObject));
          // A group collects the undo commands for its own destruction.
          if (saveMSGoses[index].myPObject is GroupControl)
          {
            urs.AddRange((IEnumerable<ICommand>) (saveMSGoses[index].myPObject as GroupControl).CollectURForDestroy());
          }
          else if (saveMSGoses[index].myPObject.inGroup && (UnityEngine.Object) saveMSGoses[index].myPObject.myGroup != (UnityEngine.Object) null)
          {
            // For a part inside a group, the group's state is captured and the part removed. A
            // group left with one member or none is ungrouped and removed as well; otherwise the
            // group's updated state is recorded.
            GroupControl myGroup = saveMSGoses[index].myPObject.myGroup;
            myGroup.InitURState();
            myGroup.RemoveFurniture(saveMSGoses[index].myPObject);
            if (myGroup.Furnitures.Count <= 1)
            {
              urs.Add((ICommand) new URUnGroup(myGroup));
              urs.Add((ICommand) new URRemovePOPObj((POPObject) myGroup));
              myGroup.ClearFurnitures();
              myGroup.myFloor.RemoveGroup(myGroup);
            }
            else
              FUtilities.AddIfNotNull(urs, myGroup.GetUR());
            // The part's removal is recorded after its group's changes.
            urs.Add((ICommand) new URRemovePOPObj(saveMSGoses[index].myPObject));
          }
          else
            urs.Add((ICommand) new URRemovePOPObj(saveMSGoses[index].myPObject));
          MultiselectManager.RemoveFromMultiSelect3D(saveMSGoses[index].gameObject);
          saveMSGoses[index].myPObject.DestroyThis();
        }
      }
    }
    else if ((UnityEngine.Object) Controls3DManager.handler.target2D != (UnityEngine.Object) null)
      Controls3DManager.handler.target2D.SendMessage("DestroyThisMan");
    // A single entry covers every deletion made in this pass.
    if (urs.Count > 0)
      UndoRedo.InsertIntoUndoRedo((ICommand) new URList(urs, false));
    yield return (object) null;
  }
  
  /// <summary>
  /// Clones once the press is over. The 2D target is captured first, then the coroutine waits for
  /// release plus one frame. With more than one selected part, the first part's 2D object clones in
  /// place and each other one sends CloneThisManWShift with its world offset from the first; parts
  /// at (1,0,0) and (3,0,2) give (2,0,2). Otherwise only the captured 2D target clones.
  /// </summary>
  private IEnumerator ClonIE()
  {
    List<POPObjectPart> saveMSGoses = new List<POPObjectPart>();
    if (MultiselectManager.HasSelected3D)
      saveMSGoses.AddRange((IEnumerable<POPObjectPart>) MultiselectManager.selectedObjectsList3D);
    GameObject saveTarget2D = this.target2D;
    while (InputVCR.handler.GetMouseButton(0))
      yield return (object) null;
    yield return (object) null;
    if (saveMSGoses.Count > 1)
    {
      Vector3 zero = Vector3.zero;
      for (int index = 0; index < saveMSGoses.Count; ++index)
      {
        Reference22D component = saveMSGoses[index].GetComponent<Reference22D>();
        if ((UnityEngine.Object) component != (UnityEngine.Object) null && (UnityEngine.Object) component.object2D != (UnityEngine.Object) null)
        {
          if (index == 0)
          {
            zero = saveMSGoses[index].transform.position;
            component.object2D.SendMessage("CloneThisMan");
          }
          else
            component.object2D.SendMessage("CloneThisManWShift", (object) (saveMSGoses[index].transform.position - zero));
        }
      }
    }
    else
      saveTarget2D.SendMessage("CloneThisMan");
  }
  
  /// <summary>
  /// Hiding resets the flags to move and clone only and clears shiftCenter. Showing only refreshes
  /// the input strings; the flags come from CheckObject.
  /// </summary>
  public void ShowControls(bool show)
  {
    if (!show)
    {
      this.canMove = true;
      this.canClone = true;
      this.canRotate = false;
      this.canUp = false;
      this.canScale = false;
      this.canSettings = false;
      this.canPlay = false;
      this.shiftCenter = Vector3.zero;
    }
    else
      this.UpdateStringValues();
  }
  
  /// <summary>
  /// Falls back to CCamera.current when no camera is assigned. It subscribes to multiselect
  /// changes, so every selection change updates the gizmo's target.
  /// </summary>
  private void Start()
  {
    if ((UnityEngine.Object) this.cam == (UnityEngine.Object) null)
      this.cam = CCamera.current;
    MultiselectManager handler = MultiselectManager.handler;
    handler.SelectionChangeHappened = (UnityEngine.Events.UnityAction<int>) System.Delegate.Combine((System.Delegate) handler.SelectionChangeHappened, (System.Delegate) new UnityEngine.Events.UnityAction<int>(this.ShowInfoSelectedObjs));
  }

  /// <summary>
  /// The most recently added selected part becomes the target, passed through
  /// FUtilities.GetItIfIsFurniture. An empty list, a result that is not a List, or a null last
  /// entry clears the selection.
  /// </summary>
  private void ShowInfoSelectedObjs(int selectedCount)
  {
    List<POPObjectPart> genericList = MultiselectManager.GetSelected3D as List<POPObjectPart>;
    if (genericList != null && genericList.Count > 0 && (UnityEngine.Object) genericList[genericList.Count - 1] != (UnityEngine.Object) null)
      Controls3DManager.SetTargetInternal(FUtilities.GetItIfIsFurniture(genericList[genericList.Count - 1].gameObject));
    else
      Controls3DManager.SetTargetInternal((GameObject) null);
  }
  
  /// <summary>
  /// When the current mode is not allowed for the target, only a plain bounding box is drawn, with
  /// light gray edges and faces at 15% alpha, around the rotated bounds center. Otherwise the
  /// mode's own gizmo is drawn, which also repositions the handle colliders. All drawing is queued
  /// through GLDrawer.AddDrawer as callbacks that run later.
  /// </summary>
  private void Draw3DControls()
  {
    if (this.mode == Edite3DMode.Move && !this.canMove || this.mode == Edite3DMode.Rotate && !this.canRotate || this.mode == Edite3DMode.Scale && !this.canScale)
    {
      // These values are captured by the callback when it is queued, not when it draws.
      Vector3 tPos = this.target.transform.position + this.target.transform.rotation * this.targetBounds.center + this.centerShift;
      Vector3 size = this.targetBounds.size * 0.5f;
      GLDrawer.AddDrawer((System.Action) (() =>
      {
        GL.LoadPixelMatrix();
        GL.Viewport(new Rect(0.0f, 0.0f, (float) Screen.width, (float) Screen.height));
        if ((UnityEngine.Object) this.target != (UnityEngine.Object) null)
          this.DrawBox(tPos, this.target.transform, size.x, size.z, size.y, new Color(0.9f, 0.9f, 0.9f), new Color(0.9f, 0.9f, 0.9f, 0.15f));
      }));
    }
    else
    {
      switch (this.mode)
      {
        case Edite3DMode.Move:
          this.DrawMoveModeControls();
          break;
        case Edite3DMode.Rotate:
          this.DrawRotateModeControls();
          break;
        case Edite3DMode.Scale:
          this.DrawScaleModeControls();
          break;
      }
    }
  }
  
  /// <summary>
  /// Starts a handle drag on the frame the left button goes down, ignoring clicks over the
  /// interface. The hit collider's object tells which handle was pressed.
  /// </summary>
  private void Update3DControls()
  {
    if (!InputVCR.handler.GetMouseButtonDown(0) || FUtilities.IsPointOnInterface())
      return;
    RaycastHit hitInfo;
    if (!Physics.Raycast(Camera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hitInfo, 1000f, 1 << LayerMask.NameToLayer("3DControls")))
      return;

    switch (this.mode)
    {
      case Edite3DMode.Move:
        this.OnChildrenMoveMouseDown(hitInfo.collider.gameObject);
        break;
      case Edite3DMode.Rotate:
        this.OnChildrenRotateMouseDown(hitInfo.collider.gameObject);
        break;
      case Edite3DMode.Scale:
        this.OnChildrenScaleMouseDown(hitInfo.collider.gameObject);
        break;
    }
  }
  
  /// <summary>
  /// Sets the mode without laying out the handles, unlike OnModeChange.
  /// </summary>
  private void SwitchToMode(Edite3DMode m)
  {
    this.mode = m;
  }
  
  /// <summary>
  /// Destroys every helper object. SetTargetToNullImmidliate also calls it directly, and
  /// PrepareControls then creates fresh objects on the next selection.
  /// </summary>
  private void OnDestroy()
  {
    UnityEngine.Object.Destroy((UnityEngine.Object) this.goXAxis);
    UnityEngine.Object.Destroy((UnityEngine.Object) this.goYAxis);
    UnityEngine.Object.Destroy((UnityEngine.Object) this.goZAxis);
    UnityEngine.Object.Destroy((UnityEngine.Object) this.goXAxis1);
    UnityEngine.Object.Destroy((UnityEngine.Object) this.goYAxis1);
    UnityEngine.Object.Destroy((UnityEngine.Object) this.goZAxis1);
    UnityEngine.Object.Destroy((UnityEngine.Object) this.addGo);
    UnityEngine.Object.Destroy((UnityEngine.Object) this.goCenter);
  }
  
  /// <summary>
  /// Editor-only view of the last snap probe: the cast center, the last mouse point, the probe rays
  /// at snapSize length, the snap hit and the rotation drag line.
  /// </summary>
  private void OnDrawGizmos()
  {
    Gizmos.color = Color.red;
    Gizmos.DrawSphere(this.DI_CastPos, 0.016f);
    Gizmos.color = Color.gray;
    Gizmos.DrawSphere(this.DI_MPPos, 0.01f);
    Gizmos.color = Color.magenta;
    if (this.DI_CastRays != null)
    {
      for (int index = 0; index < this.DI_CastRays.Length; ++index)
      {
        Gizmos.DrawSphere(this.DI_CastRays[index].origin, 0.02f);
        Gizmos.DrawLine(this.DI_CastRays[index].origin, this.DI_CastRays[index].origin + this.DI_CastRays[index].direction * this.snapSize);
      }
    }
    Gizmos.color = Color.red;
    Gizmos.DrawSphere(this.DI_HitPoint, 0.05f);
    Gizmos.color = Color.yellow;
    Gizmos.DrawLine(this.DI_Rot_Begin_Point, this.DI_Rot_End_Point);
  }
  
  /// <summary>
  /// Creates any handle object that is missing: three axis colliders and a center collider on the
  /// 3DControls layer, each with hover callbacks that swap its highlight color. It also creates the
  /// opposite-side scale handles, hidden here until OnModeChange shows them for Scale, and addGo on
  /// the Additional layer, parked 1000 units below the origin until a drag moves it. Repeated calls
  /// create nothing new while the objects exist.
  /// </summary>
  public void PrepareControls()
  {
    if ((UnityEngine.Object) this.goXAxis == (UnityEngine.Object) null)
    {
      this.goXAxis = new GameObject("xAxisCollider");
      this.goXAxis.AddComponent<BoxCollider>().size = new Vector3(1f, 0.1f, 0.1f);
      this.goXAxis.layer = LayerMask.NameToLayer("3DControls");
      ObjectHoverrHelper xHover = this.goXAxis.AddComponent<ObjectHoverrHelper>();
      xHover.onPointerEnter = (System.Action) (() => this.colXAxis = this.selectedAxis);
      xHover.onPointerExit = (System.Action) (() => this.colXAxis = this.colXAxisDefault);
    }
    if ((UnityEngine.Object) this.goYAxis == (UnityEngine.Object) null)
    {
      this.goYAxis = new GameObject("yAxisCollider");
      this.goYAxis.AddComponent<BoxCollider>().size = new Vector3(0.1f, 1f, 0.1f);
      this.goYAxis.layer = LayerMask.NameToLayer("3DControls");
      ObjectHoverrHelper yHover = this.goYAxis.AddComponent<ObjectHoverrHelper>();
      yHover.onPointerEnter = (System.Action) (() => this.colYAxis = this.selectedAxis);
      yHover.onPointerExit = (System.Action) (() => this.colYAxis = this.colYAxisDefault);
    }
    if ((UnityEngine.Object) this.goZAxis == (UnityEngine.Object) null)
    {
      this.goZAxis = new GameObject("zAxisCollider");
      this.goZAxis.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 1f);
      this.goZAxis.layer = LayerMask.NameToLayer("3DControls");
      ObjectHoverrHelper zHover = this.goZAxis.AddComponent<ObjectHoverrHelper>();
      zHover.onPointerEnter = (System.Action) (() => this.colZAxis = this.selectedAxis);
      zHover.onPointerExit = (System.Action) (() => this.colZAxis = this.colZAxisDefault);
    }
    if ((UnityEngine.Object) this.goCenter == (UnityEngine.Object) null)
    {
      this.goCenter = new GameObject("CenterCollider");
      this.goCenter.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 1f);
      this.goCenter.layer = LayerMask.NameToLayer("3DControls");
      ObjectHoverrHelper centerHover = this.goCenter.AddComponent<ObjectHoverrHelper>();
      centerHover.onPointerEnter = (System.Action) (() => this.colCenterScale = this.selectedAxis);
      centerHover.onPointerExit = (System.Action) (() => this.colCenterScale = Color.white);
    }
    this.CreateAdditionalObjects();
    this.ActivateAdditionaObjecs(false);
    if (!((UnityEngine.Object) this.addGo == (UnityEngine.Object) null))
      return;
    this.addGo = new GameObject("Additional");
    this.addGo.transform.position = Vector3.up * -1000f;
    this.addGo.AddComponent<BoxCollider>();
    this.addGo.layer = LayerMask.NameToLayer("Additional");
  }
  
  /// <summary>
  /// Refreshes the cached bounds; does nothing without a target.
  /// </summary>
  public void UpdateTargetBounds()
  {
    if (!((UnityEngine.Object) this.target != (UnityEngine.Object) null))
      return;
    this.targetBounds = FUtilities.GetBoundsOfHierarchy(this.target, false);
  }
  
  /// <summary>
  /// Arrows keep a constant on-screen length. sizeEl is the world distance covered by 100 screen
  /// pixels at the target's depth, and sizeEl01 is a fifth of it. Handle colliders are placed along
  /// each arrow and rotated with target2D. A GL callback then draws a small corner cube as the
  /// free-move handle, plus a tube shaft and a four-triangle arrowhead for each axis. The Y arrow
  /// is gray when the object cannot move vertically.
  /// </summary>
  private void DrawMoveModeControls()
  {
    if (!this.canMove || (UnityEngine.Object) this.target == (UnityEngine.Object) null || ((UnityEngine.Object) this.target.transform == (UnityEngine.Object) null || (UnityEngine.Object) this.target2D == (UnityEngine.Object) null) || ((UnityEngine.Object) this.target2D.transform == (UnityEngine.Object) null || (UnityEngine.Object) this.cam == (UnityEngine.Object) null || ((UnityEngine.Object) this.goXAxis == (UnityEngine.Object) null || (UnityEngine.Object) this.goYAxis == (UnityEngine.Object) null) || (UnityEngine.Object) this.goZAxis == (UnityEngine.Object) null))
      return;
    float magnitude = (this.cam.transform.position - this.target.transform.position).magnitude;
    // If 100 pixels cover 0.5 world units at that distance, the arrows are 0.5 long and sizeEl01
    // is 0.1.
    float sizeEl = (this.cam.ScreenToWorldPoint(new Vector3(100f, 0.0f, magnitude)) - this.cam.ScreenToWorldPoint(new Vector3(0.0f, 0.0f, magnitude))).magnitude;
    float sizeEl01 = sizeEl * 0.2f;
    Vector3 tPos = this.target.transform.position;
    Vector3 tF = (Controls3DManager.GlobalAxis ? Vector3.forward : this.target2D.transform.forward) * sizeEl;
    Vector3 tR = (Controls3DManager.GlobalAxis ? Vector3.right : this.target2D.transform.right) * sizeEl;
    Vector3 tU = (Controls3DManager.GlobalAxis ? Vector3.up : this.target2D.transform.up) * sizeEl;
    Quaternion rotation = this.target2D.transform.rotation;
    Vector3 vPos = this.cam.WorldToScreenPoint(tPos);
    // Depth is dropped because the GL pass draws in pixel coordinates.
    vPos.z = 0.0f;
    Vector3 p1 = this.cam.WorldToScreenPoint(tPos + tR);
    p1.z = 0.0f;
    Vector3 p2 = this.cam.WorldToScreenPoint(tPos + tU);
    p2.z = 0.0f;
    Vector3 p3 = this.cam.WorldToScreenPoint(tPos + tF);
    p3.z = 0.0f;
    // The base points of the X arrowhead sit at 80% of the arrow's length, offset by half of
    // sizeEl01 up, down, forward and back. With the tip p1 they form four triangles. The Y and Z
    // arrowheads below follow the same pattern.
    Vector3 p1_1 = this.cam.WorldToScreenPoint(tPos + tR.normalized * (sizeEl - sizeEl01) + tU.normalized * sizeEl01 * 0.5f);
    p1_1.z = 0.0f;
    Vector3 p2_1 = this.cam.WorldToScreenPoint(tPos + tR.normalized * (sizeEl - sizeEl01) - tU.normalized * sizeEl01 * 0.5f);
    p2_1.z = 0.0f;
    Vector3 p3_1 = this.cam.WorldToScreenPoint(tPos + tR.normalized * (sizeEl - sizeEl01) + tF.normalized * sizeEl01 * 0.5f);
    p3_1.z = 0.0f;
    Vector3 p4 = this.cam.WorldToScreenPoint(tPos + tR.normalized * (sizeEl - sizeEl01) - tF.normalized * sizeEl01 * 0.5f);
    p4.z = 0.0f;
    Vector3 p1_2 = this.cam.WorldToScreenPoint(tPos + tU.normalized * (sizeEl - sizeEl01) + tR.normalized * sizeEl01 * 0.5f);
    p1_2.z = 0.0f;
    Vector3 p2_2 = this.cam.WorldToScreenPoint(tPos + tU.normalized * (sizeEl - sizeEl01) - tR.normalized * sizeEl01 * 0.5f);
    p2_2.z = 0.0f;
    Vector3 p3_2 = this.cam.WorldToScreenPoint(tPos + tU.normalized * (sizeEl - sizeEl01) + tF.normalized * sizeEl01 * 0.5f);
    p3_2.z = 0.0f;
    Vector3 p4_1 = this.cam.WorldToScreenPoint(tPos + tU.normalized * (sizeEl - sizeEl01) - tF.normalized * sizeEl01 * 0.5f);
    p4_1.z = 0.0f;
    Vector3 p1_3 = this.cam.WorldToScreenPoint(tPos + tF.normalized * (sizeEl - sizeEl01) + tR.normalized * sizeEl01 * 0.5f);
    p1_3.z = 0.0f;
    Vector3 p2_3 = this.cam.WorldToScreenPoint(tPos + tF.normalized * (sizeEl - sizeEl01) - tR.normalized * sizeEl01 * 0.5f);
    p2_3.z = 0.0f;
    Vector3 p3_3 = this.cam.WorldToScreenPoint(tPos + tF.normalized * (sizeEl - sizeEl01) + tU.normalized * sizeEl01 * 0.5f);
    p3_3.z = 0.0f;
    Vector3 p4_2 = this.cam.WorldToScreenPoint(tPos + tF.normalized * (sizeEl - sizeEl01) - tU.normalized * sizeEl01 * 0.5f);
    p4_2.z = 0.0f;
    // The collider sits at the arrow's midpoint, is sizeEl minus sizeEl01 long, and is shifted by
    // sizeEl01 along its axis. With sizeEl 0.5 it is 0.4 long and spans 0.15 to 0.55 from the
    // target. Its rotation follows target2D even when GlobalAxis is set.
    this.goXAxis.transform.position = tPos + tR * 0.5f;
    BoxCollider xCollider = this.goXAxis.GetComponent<BoxCollider>();
    if ((UnityEngine.Object) xCollider != (UnityEngine.Object) null)
    {
      xCollider.size = new Vector3(sizeEl - sizeEl01, sizeEl01, sizeEl01);
      xCollider.center = Vector3.right * sizeEl01;
    }
    this.goXAxis.transform.rotation = rotation;
    this.goYAxis.transform.position = tPos + tU * 0.5f;
    BoxCollider yCollider = this.goYAxis.GetComponent<BoxCollider>();
    if ((UnityEngine.Object) yCollider != (UnityEngine.Object) null)
    {
      yCollider.size = new Vector3(sizeEl01, sizeEl - sizeEl01, sizeEl01);
      yCollider.center = Vector3.up * sizeEl01;
    }
    this.goYAxis.transform.rotation = rotation;
    this.goZAxis.transform.position = tPos + tF * 0.5f;
    BoxCollider zCollider = this.goZAxis.GetComponent<BoxCollider>();
    if ((UnityEngine.Object) zCollider != (UnityEngine.Object) null)
    {
      zCollider.size = new Vector3(sizeEl01, sizeEl01, sizeEl - sizeEl01);
      zCollider.center = Vector3.forward * sizeEl01;
    }
    this.goZAxis.transform.rotation = rotation;
    this.goCenter.transform.position = tPos;
    this.goCenter.transform.rotation = rotation;
    BoxCollider centerCollider = this.goCenter.GetComponent<BoxCollider>();
    // The center box fills the first sizeEl01-sized cube in the positive corner, from 0 to
    // sizeEl01 along each local axis.
    if ((UnityEngine.Object) centerCollider != (UnityEngine.Object) null)
    {
      centerCollider.size = new Vector3(sizeEl01, sizeEl01, sizeEl01);
      centerCollider.center = Vector3.one * sizeEl01 * 0.5f;
    }
    GLDrawer.AddDrawer((System.Action) (() =>
    {
      // The references are checked again at draw time because the callback runs later than it is
      // queued. Drawing is skipped when the target's screen position is outside the window.
      if ((UnityEngine.Object) this.target == (UnityEngine.Object) null || (UnityEngine.Object) this.target2D == (UnityEngine.Object) null || (UnityEngine.Object) this.goCenter == (UnityEngine.Object) null)
        return;
      Rect rect = new Rect(0.0f, 0.0f, (float) Screen.width, (float) Screen.height);
      if (!rect.Contains(vPos))
        return;
      GL.LoadPixelMatrix();
      GL.Viewport(rect);

      Vector3 cOrigin = this.cam.WorldToScreenPoint(tPos);
      cOrigin.z = 0.0f;
      Vector3 cUp = this.cam.WorldToScreenPoint(tPos + this.goCenter.transform.up * sizeEl01);
      cUp.z = 0.0f;
      Vector3 cRightUp = this.cam.WorldToScreenPoint(tPos + this.goCenter.transform.right * sizeEl01 + this.goCenter.transform.up * sizeEl01);
      cRightUp.z = 0.0f;
      Vector3 cRight = this.cam.WorldToScreenPoint(tPos + this.goCenter.transform.right * sizeEl01);
      cRight.z = 0.0f;
      Vector3 cForwardRight = this.cam.WorldToScreenPoint(tPos + this.goCenter.transform.forward * sizeEl01 + this.goCenter.transform.right * sizeEl01);
      cForwardRight.z = 0.0f;
      Vector3 cForward = this.cam.WorldToScreenPoint(tPos + this.goCenter.transform.forward * sizeEl01);
      cForward.z = 0.0f;
      Vector3 cForwardUp = this.cam.WorldToScreenPoint(tPos + this.goCenter.transform.forward * sizeEl01 + this.goCenter.transform.up * sizeEl01);
      cForwardUp.z = 0.0f;
      // GL mode 7 is QUADS: three quads form the visible faces of the small corner cube in the
      // center color. Mode 1 (LINES) then outlines it in black.
      GL.Begin(7);
      GL.Color(this.colCenterScale);
      GL.Vertex(cOrigin);
      GL.Vertex(cUp);
      GL.Vertex(cRightUp);
      GL.Vertex(cRight);
      GL.Vertex(cOrigin);
      GL.Vertex(cRight);
      GL.Vertex(cForwardRight);
      GL.Vertex(cForward);
      GL.Vertex(cOrigin);
      GL.Vertex(cForward);
      GL.Vertex(cForwardUp);
      GL.Vertex(cUp);
      GL.End();
      GL.Begin(1);
      GL.Color(Color.black);
      GL.Vertex(cUp);
      GL.Vertex(cRightUp);
      GL.Vertex(cRight);
      GL.Vertex(cRightUp);
      GL.Vertex(cRight);
      GL.Vertex(cForwardRight);
      GL.Vertex(cForward);
      GL.Vertex(cForwardRight);
      GL.Vertex(cForward);
      GL.Vertex(cForwardUp);
      GL.Vertex(cUp);
      GL.Vertex(cForwardUp);
      GL.Vertex(cUp);
      GL.Vertex(cOrigin);
      GL.Vertex(cRight);
      GL.Vertex(cOrigin);
      GL.Vertex(cForward);
      GL.Vertex(cOrigin);
      GL.End();
      // Each shaft runs from sizeEl01 away from the target to half of sizeEl01 short of the arrow
      // tip, with a radius of a tenth of sizeEl01.
      GL.Begin(7);
      GL.Color(this.colXAxis);
      this.DrawNormalCilynder(tPos + tR - this.target2D.transform.right * (sizeEl - sizeEl01), tPos + tR - this.target2D.transform.right * sizeEl01 * 0.5f, this.target2D.transform.up, sizeEl01 * 0.1f);
      if (this.canUp)
        GL.Color(this.colYAxis);
      else
        GL.Color(Color.gray);
      this.DrawNormalCilynder(tPos + tU - this.target2D.transform.up * (sizeEl - sizeEl01), tPos + tU - this.target2D.transform.up * sizeEl01 * 0.5f, this.target2D.transform.right, sizeEl01 * 0.1f);
      GL.Color(this.colZAxis);
      this.DrawNormalCilynder(tPos + tF - this.target2D.transform.forward * (sizeEl - sizeEl01), tPos + tF - this.target2D.transform.forward * sizeEl01 * 0.5f, this.target2D.transform.up, sizeEl01 * 0.1f);
      GL.End();
      // Mode 4 is TRIANGLES; each arrowhead is four triangles that share the tip.
      GL.Begin(4);
      GL.Color(this.colXAxis);
      GL.Vertex(p1);
      GL.Vertex(p1_1);
      GL.Vertex(p3_1);
      GL.Vertex(p1);
      GL.Vertex(p2_1);
      GL.Vertex(p4);
      GL.Vertex(p1);
      GL.Vertex(p2_1);
      GL.Vertex(p3_1);
      GL.Vertex(p1);
      GL.Vertex(p1_1);
      GL.Vertex(p4);
      if (this.canUp)
        GL.Color(this.colYAxis);
      else
        GL.Color(Color.gray);
      GL.Vertex(p2);
      GL.Vertex(p1_2);
      GL.Vertex(p3_2);
      GL.Vertex(p2);
      GL.Vertex(p2_2);
      GL.Vertex(p4_1);
      GL.Vertex(p2);
      GL.Vertex(p2_2);
      GL.Vertex(p3_2);
      GL.Vertex(p2);
      GL.Vertex(p1_2);
      GL.Vertex(p4_1);
      GL.Color(this.colZAxis);
      GL.Vertex(p3);
      GL.Vertex(p1_3);
      GL.Vertex(p3_3);
      GL.Vertex(p3);
      GL.Vertex(p2_3);
      GL.Vertex(p4_2);
      GL.Vertex(p3);
      GL.Vertex(p2_3);
      GL.Vertex(p3_3);
      GL.Vertex(p3);
      GL.Vertex(p1_3);
      GL.Vertex(p4_2);
      GL.End();
    }));
  }
  
  /// <summary>
  /// Move drags are ignored while another drag holds the global UI.
  /// </summary>
  private void OnChildrenMoveMouseDown(GameObject go)
  {
    if (!this.canMove || !GLobalUI.enableGlobalUI)
      return;
    this.StartCoroutine(this.IEMoveByAxis(go));
  }
  
  /// <summary>
  /// Moves the target along one handle axis, with optional snapping. A click on the center handle
  /// is passed to MoveIE1 for groups and multiselections, or to MoveIE otherwise. For an axis, a
  /// plane that contains the axis and faces the camera is placed, and cursor motion on it is
  /// projected onto the axis. The target's bounds center moves by that amount unless it would leave
  /// the SpaceLimiter area. Other selected parts follow, and undo is recorded as one entry on
  /// release.
  /// </summary>
  private IEnumerator IEMoveByAxis(GameObject go)
  {
    List<ICommand> urs = new List<ICommand>();
    if ((UnityEngine.Object) go == (UnityEngine.Object) this.goCenter)
    {
      if (CUtility.GetPOPObject(this.target2D) is GroupControl || MultiselectManager.HasSelected3D)
        this.StartCoroutine(this.MoveIE1());
      else
        this.StartCoroutine(this.MoveIE());
      yield break;
    }
    GLobalUI.showGlobalUI = false;
    Vector3 savePosTarget = this.target.transform.localPosition;
    bool cloned = false;
    List<POPObjectPart> saveMSGoses = new List<POPObjectPart>();
    if (MultiselectManager.HasSelected3D)
      saveMSGoses.AddRange((IEnumerable<POPObjectPart>) MultiselectManager.selectedObjectsList3D);
    // Holding Alt clones every selected part in place first and collects the clones' undo commands
    // into urs.
    if (HotKeysManager.AltDown && !cloned)
    {
      for (int i = 0; i < saveMSGoses.Count; ++i)
      {
        POPObject staggedPopobject = saveMSGoses[i].myPObject;
        if (!((UnityEngine.Object) staggedPopobject == (UnityEngine.Object) null))
        {
          Vector3 localPosition = saveMSGoses[i].transform.localPosition;
          Vector3 localEulerAngles = saveMSGoses[i].transform.localEulerAngles;
          Action<POPObject> actionOnCloneDone = (Action<POPObject>) (clon => {});
          Action<List<ICommand>> stateAfterClone = (Action<List<ICommand>>) (_urs => urs.AddRange((IEnumerable<ICommand>) _urs));
          yield return staggedPopobject.OnlyCloneThis(localPosition, localEulerAngles, actionOnCloneDone, stateAfterClone);
          cloned = true;
        }
      }
    }
    Vector3 castOffset = Vector3.up;
    Vector3 moveAxis = Vector3.up;
    Vector3 castNormal = Vector3.up;
    Vector3 castHalfUp = Vector3.forward;
    Vector3 castHalfRight = -Vector3.right;
    // Groups use their group bounds centered on the pivot; other targets use the hierarchy bounds.
    Bounds moveBounds = !(this.pobj is GroupControl) ? FUtilities.GetBoundsOfHierarchy(this.target, false) : new Bounds(Vector3.zero, (this.pobj as GroupControl).groupBounds.size);
    // movedCenter tracks the bounds center in local coordinates for the limit test; castPos tracks
    // it in world space for the snap probes.
    Vector3 movedCenter = this.target.transform.localPosition + moveBounds.center;
    Vector3 castPos = this.target.transform.position + this.target.transform.rotation * moveBounds.center;
    // A negative X scale mirrors the object, so the world center moves to the other side of the
    // pivot along target2D's right axis.
    if ((double) this.target.transform.localScale.x < 0.0)
      castPos += 2f * moveBounds.center.x * this.target2D.transform.right;
    Vector3 size = moveBounds.size;
    // For each axis, castOffset reaches from the center to the two faces perpendicular to the
    // axis, and castNormal points the probes along the axis. castHalfUp and castHalfRight span
    // those faces, shrunk by 0.001 so the probes start just inside the edges. moveAxis is used
    // only as a direction, for projection and as the plane's up, so its length does not matter.
    if ((UnityEngine.Object) go == (UnityEngine.Object) this.goXAxis)
    {
      this.colXAxis = this.selectedAxis;
      castOffset = (Controls3DManager.GlobalAxis ? Vector3.right : this.target.transform.right) * size.x * 0.5f;
      castNormal = go.transform.right;
      moveAxis = (Controls3DManager.GlobalAxis ? Vector3.right : this.target2D.transform.right) * size.x * 0.5f;
      castHalfUp = (Controls3DManager.GlobalAxis ? Vector3.forward : this.target.transform.forward) * (size.z * 0.5f - 0.001f);
      castHalfRight = (Controls3DManager.GlobalAxis ? Vector3.up : this.target.transform.up) * (size.y * 0.5f - 0.001f);
    }
    else if ((UnityEngine.Object) go == (UnityEngine.Object) this.goYAxis)
    {
      // Vertical moves are refused for objects without COverFloorControl.
      if (!this.canUp)
      {
        GLobalUI.showGlobalUI = true;
        yield break;
      }
      this.colYAxis = this.selectedAxis;
      castOffset = (Controls3DManager.GlobalAxis ? Vector3.up : this.target.transform.up) * size.y * 0.5f;
      castNormal = go.transform.up;
      moveAxis = (Controls3DManager.GlobalAxis ? Vector3.up : this.target2D.transform.up) * size.x * 0.5f;
      castHalfUp = (Controls3DManager.GlobalAxis ? Vector3.right : this.target.transform.right) * (size.x * 0.5f - 0.001f);
      castHalfRight = (Controls3DManager.GlobalAxis ? Vector3.forward : this.target.transform.forward) * (size.z * 0.5f - 0.001f);
    }
    else if ((UnityEngine.Object) go == (UnityEngine.Object) this.goZAxis)
    {
      this.colZAxis = this.selectedAxis;
      castOffset = (Controls3DManager.GlobalAxis ? Vector3.forward : this.target.transform.forward) * size.z * 0.5f;
      castNormal = go.transform.forward;
      moveAxis = (Controls3DManager.GlobalAxis ? Vector3.forward : this.target2D.transform.forward) * size.x * 0.5f;
      castHalfUp = (Controls3DManager.GlobalAxis ? Vector3.up : this.target.transform.up) * (size.y * 0.5f - 0.001f);
      castHalfRight = (Controls3DManager.GlobalAxis ? Vector3.right : this.target.transform.right) * (size.x * 0.5f - 0.001f);
    }
    // The drag plane contains moveAxis and faces the camera as closely as it can: its forward is
    // the camera direction with the axis component removed.
    this.addGo.transform.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(CCamera.current.transform.position - this.target.transform.position, moveAxis).normalized, moveAxis);
    this.addGo.transform.position = this.goXAxis.transform.position;
    this.addGo.GetComponent<BoxCollider>().size = new Vector3(1000f, 1000f, 0.001f);
    Vector3 beginPoint = Vector3.zero;
    bool beginPointSet = false;
    GLobalUI.enableGlobalUI = false;
    // Snap probes hit regular scene layers and SnapPoint objects, but not objects on Ignore
    // Raycast or the handles themselves.
    int snapMask = FUtilities.RemoveLayersFromMask(URGui.mask3D, new int[2]
    {
      LayerMask.NameToLayer("Ignore Raycast"),
      LayerMask.NameToLayer("3DControls")
    }) | 1 << LayerMask.NameToLayer("SnapPoint");
    int additionalMask = 1 << LayerMask.NameToLayer("Additional");
    // The gizmo's probe ray list starts empty for this drag and is replaced whenever snap probes
    // are cast.
    this.DI_CastRays = new Ray[14];
    // Parts that cannot move in 3D are dropped before their layers change and before their undo
    // states are captured.
    for (int index = 0; index < saveMSGoses.Count; ++index)
    {
      POPObject po3d = saveMSGoses[index].myPObject;
      if ((UnityEngine.Object) po3d != (UnityEngine.Object) null)
      {
        if (!po3d.CanMoveIn3D)
        {
          saveMSGoses.RemoveAt(index);
          --index;
        }
        else
        {
          po3d.InitURState();
          po3d.SendMessage("OnBeginMove3D", SendMessageOptions.DontRequireReceiver);
        }
      }
    }
    // Hides the moving parts from raycasts so the snap probes do not hit them.
    Dictionary<GameObject, int> colliders = FurnitureControl.SetupIgnoreRaycastLayer(saveMSGoses);
    while (InputVCR.handler.GetMouseButton(0))
    {
      yield return (object) null;
      if ((UnityEngine.Object) this.target == (UnityEngine.Object) null || (UnityEngine.Object) this.target.transform == (UnityEngine.Object) null)
        break;
      RaycastHit hitInfo;
      if (Physics.Raycast(Camera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hitInfo, 1000f, additionalMask))
      {
        if (!beginPointSet)
        {
          beginPoint = hitInfo.point;
          beginPointSet = true;
        }
        else
        {
          Vector3 point = hitInfo.point;
          Vector3 snapPos = Vector3.zero;
          this.DI_MPPos = point;
          // The limit is tested on the proposed center. A rejected frame leaves castPos,
          // movedCenter and beginPoint unchanged.
          if (!SpaceLimiter.OutOfLimit(movedCenter + Vector3.Project(point - beginPoint, moveAxis), false))
          {
            castPos += Vector3.Project(point - beginPoint, moveAxis);
            this.DI_CastPos = castPos;
            movedCenter += Vector3.Project(point - beginPoint, moveAxis);
            bool snapped = false;
            // Snapping is on when it is enabled in settings and Control is not held. Probe grids
            // are cast outward from both faces perpendicular to the axis, at 10 rays per meter and
            // snapSize long each, and the nearest hit wins.
            if (!HotKeysManager.ControlDown && EditSettings.MoveSnaps)
            {
              List<Ray> rayList = new List<Ray>();
              rayList.AddRange((IEnumerable<Ray>) Controls3DManager.GetPlaneRays(castPos + castOffset, castNormal, castHalfUp, castHalfRight, 10f));
              rayList.AddRange((IEnumerable<Ray>) Controls3DManager.GetPlaneRays(castPos - castOffset, -castNormal, castHalfUp, castHalfRight, 10f));
              this.DI_CastRays = rayList.ToArray();
              Ray resRay;
              if (Controls3DManager.GetNearestRaycast(this.DI_CastRays, this.snapSize, snapMask, out hitInfo, out resRay))
              {
                this.DI_HitPoint = hitInfo.point;
                // snapPos is the bounds center moved so the winning ray's origin lands on its hit
                // point. With the center at (0,0,0), a ray origin at (0.5,0,0) and a hit at
                // (0.56,0,0), snapPos is (0.06,0,0), which closes the gap.
                snapPos = hitInfo.point - (resRay.origin - castPos);
                snapped = true;
              }
            }
            Vector3 prevPosition = this.target.transform.localPosition;
            // Without a snap, the pivot follows the tracked center. With a snap, the pivot is
            // placed so that the rotated bounds center lands on snapPos.
            if (!snapped)
              this.target.transform.localPosition = movedCenter - moveBounds.center;
            else
              this.target.transform.position = snapPos - this.target.transform.rotation * moveBounds.center;
            // The same mirrored-X correction as above, now applied to the pivot.
            if ((double) this.target.transform.localScale.x < 0.0)
              this.target.transform.localPosition -= 2f * moveBounds.center.x * this.target.transform.right;
            // Every other selected instance is shifted by the target's position change this frame.
            for (int index = 0; index < saveMSGoses.Count; ++index)
            {
              if (!((UnityEngine.Object) saveMSGoses[index].myPObject.instanceGO == (UnityEngine.Object) this.target) && !((UnityEngine.Object) saveMSGoses[index].myPObject.instanceGO == (UnityEngine.Object) null))
                saveMSGoses[index].myPObject.instanceGO.transform.position += this.target.transform.localPosition - prevPosition;
            }
            beginPoint = point;
            this.UpdateStringValues();
          }
        }
      }
    }
    // If the 2D object disappeared, the drag ends without undo or end-of-move messages, but the
    // layers and UI flags are restored.
    if ((UnityEngine.Object) this.target2D == (UnityEngine.Object) null || (UnityEngine.Object) this.target2D.transform == (UnityEngine.Object) null)
    {
      GLobalUI.showGlobalUI = true;
      GLobalUI.enableGlobalUI = true;
      if (colliders != null)
        FurnitureControl.RestoreLayers(colliders);
      yield break;
    }
    for (int index = 0; index < saveMSGoses.Count; ++index)
    {
      POPObject po3d = saveMSGoses[index].myPObject;
      if ((UnityEngine.Object) po3d != (UnityEngine.Object) null)
        po3d.SendMessage("OnEndMove3D", SendMessageOptions.DontRequireReceiver);
    }
    if ((UnityEngine.Object) go == (UnityEngine.Object) this.goXAxis)
      this.colXAxis = this.colXAxisDefault;
    else if ((UnityEngine.Object) go == (UnityEngine.Object) this.goYAxis)
      this.colYAxis = this.colYAxisDefault;
    else if ((UnityEngine.Object) go == (UnityEngine.Object) this.goZAxis)
      this.colZAxis = this.colZAxisDefault;
    for (int index = 0; index < saveMSGoses.Count; ++index)
    {
      POPObject popObject = saveMSGoses[index].myPObject;
      if ((UnityEngine.Object) popObject != (UnityEngine.Object) null)
      {
        Controls3DManager.UpdatePObjectData(popObject);
        FUtilities.AddIfNotNull(urs, popObject.GetUR());
      }
    }
    if (urs.Count > 0)
      UndoRedo.InsertIntoUndoRedo((ICommand) new URList(urs.ToArray())
      {
        sType = UndoRedoStateType.b2d3d
      });
    if (cloned)
      ClipboardManager.AddToClipBoard(this.target.transform.localPosition - savePosTarget);
    this.UpdateStringValues();
    GLobalUI.enableGlobalUI = true;
    if (colliders != null)
      FurnitureControl.RestoreLayers(colliders);
    GLobalUI.showGlobalUI = true;
  }
  
  /// <summary>
  /// Pushes a 3D move back to the model: first the 2D representation, then the owning room, then
  /// the height above the floor from the object's world Y, and last its group if it has one.
  /// </summary>
  private static void UpdatePObjectData(POPObject pobj)
  {
    pobj.Update2DFrom3D();
    pobj.UpdateMyRoom();
    pobj.SendMessage("UpdateOF", (object) pobj.transform.position.y, SendMessageOptions.DontRequireReceiver);
    pobj.UpdateMyGroupIfExist();
  }
  
  /// <summary>
  /// Builds a grid of parallel rays over the rectangle center plus or minus halfUp and halfRight,
  /// all pointing along normal, starting at the corner center - halfRight - halfUp. Each count is
  /// the side length times countOnMeter, rounded up, and the step puts the first and last rays on
  /// the edges. A halfUp of 0.25 at 10 per meter gives 5 rows 0.125 apart.
  /// </summary>
  public static Ray[] GetPlaneRays(Vector3 center, Vector3 normal, Vector3 halfUp, Vector3 halfRight, float countOnMeter = 10f)
  {
    int countUp = Mathf.CeilToInt(halfUp.magnitude * 2f * countOnMeter);
    Vector3 stepUp = halfUp * 2f / (float) (countUp - 1);
    int countRight = Mathf.CeilToInt(halfRight.magnitude * 2f * countOnMeter);
    Vector3 stepRight = halfRight * 2f / (float) (countRight - 1);
    Ray[] rayArray = new Ray[countUp * countRight];
    Vector3 rowStart = center - halfRight - halfUp;
    int index = 0;
    for (int row = 0; row < countUp; ++row)
    {
      Vector3 shift = Vector3.zero;
      for (int column = 0; column < countRight; ++column)
      {
        rayArray[index] = new Ray(rowStart + shift, normal);
        shift += stepRight;
        ++index;
      }
      rowStart += stepUp;
    }
    return rayArray;
  }
  
  /// <summary>
  /// Builds the same grid, with each ray paired with the given cast distance. A countOnMeter of
  /// zero or less uses a fixed 3 by 3 grid, so a halfUp of 0.2 gives rows at -0.2, 0 and +0.2.
  /// </summary>
  public static KeyValuePair<Ray, float>[] GetPlaneRays(Vector3 center, Vector3 normal, Vector3 halfUp, Vector3 halfRight, float dist, float countOnMeter = 10f)
  {
    int countUp = (double) countOnMeter > 0.0 ? Mathf.CeilToInt(halfUp.magnitude * 2f * countOnMeter) : 3;
    Vector3 stepUp = halfUp * 2f / (float) (countUp - 1);
    int countRight = (double) countOnMeter > 0.0 ? Mathf.CeilToInt(halfRight.magnitude * 2f * countOnMeter) : 3;
    Vector3 stepRight = halfRight * 2f / (float) (countRight - 1);
    KeyValuePair<Ray, float>[] keyValuePairArray = new KeyValuePair<Ray, float>[countUp * countRight];
    Vector3 rowStart = center - halfRight - halfUp;
    int index = 0;
    for (int row = 0; row < countUp; ++row)
    {
      Vector3 shift = Vector3.zero;
      for (int column = 0; column < countRight; ++column)
      {
        keyValuePairArray[index] = new KeyValuePair<Ray, float>(new Ray(rowStart + shift, normal), dist);
        shift += stepRight;
        ++index;
      }
      rowStart += stepUp;
    }
    return keyValuePairArray;
  }
  
  /// <summary>
  /// Casts every ray up to dist against mask and keeps the closest hit together with its ray. It
  /// returns false for an empty array or when nothing hits. Hits at 1000 or farther are ignored
  /// because the search starts from that distance.
  /// </summary>
  public static bool GetNearestRaycast(Ray[] rays, float dist, int mask, out RaycastHit res, out Ray resRay)
  {
    res = new RaycastHit();
    resRay = new Ray();
    if (rays.Length == 0)
      return false;
    float nearest = 1000f;
    for (int index = 0; index < rays.Length; ++index)
    {
      RaycastHit hitInfo;
      if (Physics.Raycast(rays[index], out hitInfo, dist, mask) && (double) hitInfo.distance < (double) nearest)
      {
        res = hitInfo;
        resRay = rays[index];
        nearest = hitInfo.distance;
      }
    }
    return (double) nearest < 1000.0;
  }
  
  /// <summary>
  /// Works like the overload above, but each ray has its own distance and a null array also returns
  /// false.
  /// </summary>
  public static bool GetNearestRaycast(KeyValuePair<Ray, float>[] rays, int mask, out RaycastHit res, out Ray resRay)
  {
    res = new RaycastHit();
    resRay = new Ray();
    if (rays == null || rays.Length == 0)
      return false;
    float nearest = 1000f;
    for (int index = 0; index < rays.Length; ++index)
    {
      RaycastHit hitInfo;
      if (Physics.Raycast(rays[index].Key, out hitInfo, rays[index].Value, mask) && (double) hitInfo.distance < (double) nearest)
      {
        res = hitInfo;
        resRay = rays[index].Key;
        nearest = hitInfo.distance;
      }
    }
    return (double) nearest < 1000.0;
  }
  
  /// <summary>
  /// Only furniture and advanced contours can be cloned.
  /// </summary>
  public static bool CanBeCloned(POPObject pobj)
  {
    return pobj is FurnitureControl || pobj is AdvContour;
  }
  
  /// <summary>
  /// Clones the object at the given position and angles through a coroutine. Once the clone exists,
  /// an add-object command goes to urAction, or straight into undo when no action is given. cloned
  /// is set before the coroutine finishes. A null object leaves cloned unchanged.
  /// </summary>
  public static void CloneTarget(POPObject pobj, Vector3 savePos, Vector3 saveEuler, ref bool cloned, System.Action<ICommand> urAction = null)
  {
    if ((UnityEngine.Object) pobj == (UnityEngine.Object) null)
      return;
    CommonHelper.RunCoroutine(pobj.OnlyCloneThis(savePos, saveEuler, (Action<POPObject>) (clon =>
    {
      if (urAction != null)
        urAction((ICommand) new URAddPOPObj(clon, true));
      else
        UndoRedo.InsertIntoUndoRedo((ICommand) new URAddPOPObj(clon, true));
    }), (Action<List<ICommand>>) null), (System.Action) null);
    cloned = true;
  }
  
  /// <summary>
  /// Rotation gizmo sized to the screen. halfSizeEl is 75% of the world span of 100 pixels and is
  /// the ring radius. The ring colliders are thin square slabs centered on the pivot, each thin
  /// along its own axis; with a span of 1 and sCoef 2, the X slab is 0.1 by 1.5 by 1.5. The
  /// callback draws axis rods, a translucent disc facing the camera and the near halves of the
  /// rings, graying X and Z when those rotations are disabled.
  /// </summary>
  private void DrawRotateModeControls()
  {
    if (!this.canRotate || (UnityEngine.Object) this.target == (UnityEngine.Object) null || (UnityEngine.Object) this.target.transform == (UnityEngine.Object) null || (UnityEngine.Object) this.cam == (UnityEngine.Object) null)
      return;
    float magnitude = (this.cam.transform.position - this.target.transform.position).magnitude;
    float sizeEl = (this.cam.ScreenToWorldPoint(new Vector3(100f, 0.0f, magnitude)) - this.cam.ScreenToWorldPoint(new Vector3(0.0f, 0.0f, magnitude))).magnitude;
    float thickness = sizeEl * 0.05f;
    float halfSizeEl = sizeEl * 0.75f;
    // The gizmo is centered on the pivot helper, not on the target's origin.
    Vector3 tPos = this.rotTarget.transform.position;
    Vector3 tF = Controls3DManager.GlobalAxis ? Vector3.forward : this.target.transform.forward;
    Vector3 tR = Controls3DManager.GlobalAxis ? Vector3.right : this.target.transform.right;
    Vector3 tU = Controls3DManager.GlobalAxis ? Vector3.up : this.target.transform.up;
    // The pivot's screen position decides, inside the callback, whether anything is drawn.
    Vector3 vPos = this.cam.WorldToScreenPoint(tPos);
    vPos.z = 0.0f;
    Quaternion quaternion = Controls3DManager.GlobalAxis ? Quaternion.identity : this.target.transform.rotation;
    this.goXAxis.transform.position = tPos;
    this.goXAxis.GetComponent<BoxCollider>().size = new Vector3(thickness, halfSizeEl, halfSizeEl) * this.sCoef;
    this.goXAxis.transform.rotation = quaternion;
    this.goYAxis.transform.position = tPos;
    this.goYAxis.GetComponent<BoxCollider>().size = new Vector3(halfSizeEl, thickness, halfSizeEl) * this.sCoef;
    this.goYAxis.transform.rotation = quaternion;
    this.goZAxis.transform.position = tPos;
    this.goZAxis.GetComponent<BoxCollider>().size = new Vector3(halfSizeEl, halfSizeEl, thickness) * this.sCoef;
    this.goZAxis.transform.rotation = quaternion;
    GLDrawer.AddDrawer((System.Action) (() =>
    {
      if ((UnityEngine.Object) this.target == (UnityEngine.Object) null)
        return;
      Rect rect = new Rect(0.0f, 0.0f, (float) Screen.width, (float) Screen.height);
      if (!rect.Contains(vPos))
        return;
      GL.LoadPixelMatrix();
      GL.Viewport(rect);
      GL.Begin(7);
      if (this.canRotateByX)
        GL.Color(this.colXAxis);
      else
        GL.Color(Color.gray);
      // Rods reach 40% of the radius each way from the pivot, along the target's own axes even
      // when GlobalAxis is set.
      this.DrawNormalCilynder(tPos + this.target.transform.right * halfSizeEl * 0.4f, tPos - this.target.transform.right * halfSizeEl * 0.4f, this.target.transform.up, halfSizeEl * 0.02f);
      GL.Color(this.colYAxis);
      this.DrawNormalCilynder(tPos + this.target.transform.up * halfSizeEl * 0.4f, tPos - this.target.transform.up * halfSizeEl * 0.4f, this.target.transform.right, halfSizeEl * 0.02f);
      if (this.canRotateByZ)
        GL.Color(this.colZAxis);
      else
        GL.Color(Color.gray);
      this.DrawNormalCilynder(tPos + this.target.transform.forward * halfSizeEl * 0.4f, tPos - this.target.transform.forward * halfSizeEl * 0.4f, this.target.transform.up, halfSizeEl * 0.02f);
      GL.End();
      GL.Begin(4);
      GL.Color(new Color(0.75f, 0.75f, 0.75f, 0.3f));
      this.DrawSimpleCircle(halfSizeEl, tPos);
      GL.End();
      GL.Begin(7);
      if (this.canRotateByX)
        GL.Color(this.colXAxis);
      else
        GL.Color(Color.gray);
      // The X ring lies in the plane of tU and tF, so it circles the X axis; the Y and Z rings
      // follow the same rule. The last argument is the ring's axis and orients the tube
      // cross-sections.
      this.DrawComplexCircle(halfSizeEl, tU, tF, tPos, this.colXAxis, this.target.transform.right);
      GL.Color(this.colYAxis);
      this.DrawComplexCircle(halfSizeEl, tR, tF, tPos, this.colYAxis, this.target.transform.up);
      if (this.canRotateByZ)
        GL.Color(this.colZAxis);
      else
        GL.Color(Color.gray);
      this.DrawComplexCircle(halfSizeEl, tU, tR, tPos, this.colZAxis, this.target.transform.forward);
      GL.End();
    }));
  }
  
  /// <summary>
  /// A triangle fan around the camera's forward axis, so the disc always faces the camera. Each of
  /// the countSegments triangles joins two rim points with the center. Every screen Z is multiplied
  /// by -0.1, the same change the other circle and tube helpers make.
  /// </summary>
  private void DrawSimpleCircle(float _radius, Vector3 _pos)
  {
    Vector3 center = this.cam.WorldToScreenPoint(_pos);
    center.z *= -0.1f;
    for (int index = 0; index < this.countSegments; ++index)
    {
      // f1 and f2 are the segment's start and end angles in radians: 6.2831855 is 2 pi and
      // 57.29578 converts to degrees.
      float f1 = 6.2831855f * (float) index / (float) this.countSegments;
      float f2 = 6.2831855f * (float) (index + 1) / (float) this.countSegments;
      Vector3 p1 = Quaternion.AngleAxis(f1 * 57.29578f, this.cam.transform.forward) * this.cam.transform.right * _radius + _pos;
      Vector3 p2 = Quaternion.AngleAxis(f2 * 57.29578f, this.cam.transform.forward) * this.cam.transform.right * _radius + _pos;
      p1 = this.cam.WorldToScreenPoint(p1);
      p1.z *= -0.1f;
      p2 = this.cam.WorldToScreenPoint(p2);
      p2.z *= -0.1f;
      GL.Vertex(p1);
      GL.Vertex(p2);
      GL.Vertex(center);
    }
  }
  
  /// <summary>
  /// Emits line-segment vertex pairs around the ring spanned by xShift and yShift. If either end of
  /// a segment is farther from the camera than the center, the segment is drawn at 25% alpha. It
  /// expects an open GL line batch.
  /// </summary>
  private void DrawCircle(float radius, Vector3 xShift, Vector3 yShift, Vector3 tPos, Color _c)
  {
    for (int index = 0; index < this.countSegments; ++index)
    {
      GL.Color(_c);
      float f1 = 6.2831855f * (float) index / (float) this.countSegments;
      float f2 = 6.2831855f * (float) (index + 1) / (float) this.countSegments;
      Vector3 p1 = tPos + Mathf.Sin(f1) * radius * yShift + Mathf.Cos(f1) * radius * xShift;
      if ((this.cam.transform.position - p1).magnitude > (this.cam.transform.position - tPos).magnitude)
        GL.Color(new Color(_c.r, _c.g, _c.b, 0.25f));
      p1 = this.cam.WorldToScreenPoint(p1);
      p1.z *= -0.1f;
      Vector3 p2 = tPos + Mathf.Sin(f2) * radius * yShift + Mathf.Cos(f2) * radius * xShift;
      if ((this.cam.transform.position - p2).magnitude > (this.cam.transform.position - tPos).magnitude)
        GL.Color(new Color(_c.r, _c.g, _c.b, 0.25f));
      p2 = this.cam.WorldToScreenPoint(p2);
      p2.z *= -0.1f;
      GL.Vertex(p1);
      GL.Vertex(p2);
    }
  }
  
  /// <summary>
  /// Fills only the near half of a ring. Triangles join consecutive rim points with a point 75% of
  /// the way from the ring center to the camera. A segment is skipped unless both of its ends are
  /// no farther from the camera than the center.
  /// </summary>
  private void DrawRound(float radius, Vector3 xShift, Vector3 yShift, Vector3 tPos)
  {
    Vector3 center = this.cam.WorldToScreenPoint(Vector3.Lerp(tPos, this.cam.transform.position, 0.75f));
    center.z *= -0.1f;
    for (int index = 0; index < this.countSegments; ++index)
    {
      float f1 = 6.2831855f * (float) index / (float) this.countSegments;
      float f2 = 6.2831855f * (float) (index + 1) / (float) this.countSegments;
      Vector3 p1 = tPos + Mathf.Sin(f1) * radius * yShift + Mathf.Cos(f1) * radius * xShift;
      if ((this.cam.transform.position - p1).magnitude <= (this.cam.transform.position - tPos).magnitude)
      {
        p1 = this.cam.WorldToScreenPoint(p1);
        p1.z *= -0.1f;
        Vector3 p2 = tPos + Mathf.Sin(f2) * radius * yShift + Mathf.Cos(f2) * radius * xShift;
        if ((this.cam.transform.position - p2).magnitude <= (this.cam.transform.position - tPos).magnitude)
        {
          p2 = this.cam.WorldToScreenPoint(p2);
          p2.z *= -0.1f;
          GL.Vertex(p1);
          GL.Vertex(center);
          GL.Vertex(p2);
        }
      }
    }
  }
  
  /// <summary>
  /// Draws the near half of a ring as tube segments. The tube radius grows with distance: width is
  /// 0.0005 per unit and the radius is five times that, so at 10 units the radius is 0.025. The
  /// second endpoint is tested with a 0.9 factor, so a segment that crosses the halfway line is
  /// still drawn.
  /// </summary>
  private void DrawComplexCircle(float radius, Vector3 xShift, Vector3 yShift, Vector3 tPos, Color _c, Vector3 _norm)
  {
    float width = (tPos - this.cam.transform.position).magnitude * 0.0005f;
    for (int index = 0; index < this.countSegments; ++index)
    {
      float f1 = 6.2831855f * (float) index / (float) this.countSegments;
      float f2 = 6.2831855f * (float) (index + 1) / (float) this.countSegments;
      Vector3 p1 = tPos + Mathf.Sin(f1) * radius * yShift + Mathf.Cos(f1) * radius * xShift;
      Vector3 p2 = tPos + Mathf.Sin(f2) * radius * yShift + Mathf.Cos(f2) * radius * xShift;
      if ((this.cam.transform.position - p1).magnitude <= (this.cam.transform.position - tPos).magnitude && (this.cam.transform.position - p2).magnitude * 0.9f <= (this.cam.transform.position - tPos).magnitude)
        this.DrawCylinder(p1, p2, tPos, _norm, width * 5f);
    }
  }
  
  /// <summary>
  /// Draws a tube section between two ring points as cylinderSides quads. At each end, the
  /// direction from the ring center is rotated around its cross product with _norm, which is the
  /// ring's tangent. This sweeps a circle of _radius in the plane of the radial direction and the
  /// ring axis. It expects an open GL QUADS batch.
  /// </summary>
  private void DrawCylinder(Vector3 _p1, Vector3 _p2, Vector3 tPos, Vector3 _norm, float _radius)
  {
    Vector3 normalized1 = (_p1 - tPos).normalized;
    Vector3 normalized2 = (_p2 - tPos).normalized;
    for (int index = 0; index < this.cylinderSides; ++index)
    {
      float angle1 = (float) (6.2831854820251465 * (double) index / (double) this.cylinderSides * 57.295780181884766);
      float angle2 = (float) (6.2831854820251465 * (double) (index + 1) / (double) this.cylinderSides * 57.295780181884766);
      Vector3 offset1a = Quaternion.AngleAxis(angle1, Vector3.Cross(normalized1, _norm)) * normalized1 * _radius;
      Vector3 offset1b = Quaternion.AngleAxis(angle2, Vector3.Cross(normalized1, _norm)) * normalized1 * _radius;
      Vector3 offset2a = Quaternion.AngleAxis(angle1, Vector3.Cross(normalized2, _norm)) * normalized2 * _radius;
      Vector3 offset2b = Quaternion.AngleAxis(angle2, Vector3.Cross(normalized2, _norm)) * normalized2 * _radius;
      Vector3 screenPoint = this.cam.WorldToScreenPoint(_p1 + offset1a);
      screenPoint.z *= -0.1f;
      GL.Vertex(screenPoint);
      screenPoint = this.cam.WorldToScreenPoint(_p1 + offset1b);
      screenPoint.z *= -0.1f;
      GL.Vertex(screenPoint);
      screenPoint = this.cam.WorldToScreenPoint(_p2 + offset2b);
      screenPoint.z *= -0.1f;
      GL.Vertex(screenPoint);
      screenPoint = this.cam.WorldToScreenPoint(_p2 + offset2a);
      screenPoint.z *= -0.1f;
      GL.Vertex(screenPoint);
    }
  }
  
  /// <summary>
  /// Draws a straight tube from _p1 to _p2 as cylinderSides quads by rotating _norm around the
  /// segment direction at both ends. _norm must be perpendicular to the segment to give the full
  /// radius. It expects an open GL QUADS batch.
  /// </summary>
  private void DrawNormalCilynder(Vector3 _p1, Vector3 _p2, Vector3 _norm, float _radius)
  {
    for (int index = 0; index < this.cylinderSides; ++index)
    {
      float angle1 = (float) (6.2831854820251465 * (double) index / (double) this.cylinderSides * 57.295780181884766);
      float angle2 = (float) (6.2831854820251465 * (double) (index + 1) / (double) this.cylinderSides * 57.295780181884766);
      Vector3 start1 = Quaternion.AngleAxis(angle1, _p2 - _p1) * _norm * _radius + _p1;
      Vector3 start2 = Quaternion.AngleAxis(angle2, _p2 - _p1) * _norm * _radius + _p1;
      Vector3 end1 = Quaternion.AngleAxis(angle1, _p2 - _p1) * _norm * _radius + _p2;
      Vector3 end2 = Quaternion.AngleAxis(angle2, _p2 - _p1) * _norm * _radius + _p2;
      Vector3 screenPoint = this.cam.WorldToScreenPoint(start1);
      screenPoint.z *= -0.1f;
      GL.Vertex(screenPoint);
      screenPoint = this.cam.WorldToScreenPoint(start2);
      screenPoint.z *= -0.1f;
      GL.Vertex(screenPoint);
      screenPoint = this.cam.WorldToScreenPoint(end2);
      screenPoint.z *= -0.1f;
      GL.Vertex(screenPoint);
      screenPoint = this.cam.WorldToScreenPoint(end1);
      screenPoint.z *= -0.1f;
      GL.Vertex(screenPoint);
    }
  }
  
  /// <summary>
  /// Rotate drags are ignored while another drag holds the global UI.
  /// </summary>
  private void OnChildrenRotateMouseDown(GameObject go)
  {
    if (!this.canRotate || !GLobalUI.enableGlobalUI)
      return;
    this.StartCoroutine(this.IERotateByAxis(go));
  }
  
  /// <summary>
  /// Rotates the target around one axis through the pivot helper while the button is held. A plane
  /// perpendicular to the chosen axis is placed at the pivot. Cursor motion on it is projected onto
  /// the direction perpendicular to both the view and the axis, and each world unit of that motion
  /// turns the target by one radian, about 57.3 degrees, with the sign flipped. On release the 2D
  /// side is updated and undo is recorded.
  /// </summary>
  private IEnumerator IERotateByAxis(GameObject go)
  {
    POPObject tgPopbj = CUtility.GetPOPObject(this.target2D);
    if ((UnityEngine.Object) tgPopbj != (UnityEngine.Object) null)
      tgPopbj.InitURState();
    this.target2D.SendMessage("OnBeginRotate3D", SendMessageOptions.DontRequireReceiver);
    this.addGo.transform.position = this.goZAxis.transform.position;
    // The plane has zero thickness, and its orientation is set below for each axis.
    this.addGo.GetComponent<BoxCollider>().size = new Vector3(1000f, 1000f, 0.0f);
    Vector3 iPoint = Vector3.zero;
    bool bPointSetuped = false;
    Vector3 forward = Controls3DManager.GlobalAxis ? Vector3.forward : this.target.transform.forward;
    Vector3 right = Controls3DManager.GlobalAxis ? Vector3.right : this.target.transform.right;
    Vector3 up = Controls3DManager.GlobalAxis ? Vector3.up : this.target.transform.up;
    Vector3 axisDirection = Vector3.one;
    if ((UnityEngine.Object) go == (UnityEngine.Object) this.goXAxis)
    {
      // A disabled X or Z rotation ends the rotate notification at once. Y rotation is always
      // allowed here.
      if (!this.canRotateByX)
      {
        this.target2D.SendMessage("OnEndRotate3D", SendMessageOptions.DontRequireReceiver);
        yield break;
      }
      this.colXAxis = this.selectedAxis;
      // axisDirection is perpendicular both to the camera-to-target line and to the axis; drags
      // are measured along it.
      axisDirection = Vector3.Cross(this.cam.transform.position - this.target.transform.localPosition, right).normalized;
      // LookRotation(axis, ...) points the plane's thin Z side along the rotation axis.
      this.addGo.transform.rotation = Quaternion.LookRotation(right, up);
    }
    else if ((UnityEngine.Object) go == (UnityEngine.Object) this.goYAxis)
    {
      this.colYAxis = this.selectedAxis;
      axisDirection = Vector3.Cross(this.cam.transform.position - this.target.transform.localPosition, up).normalized;
      this.addGo.transform.rotation = Quaternion.LookRotation(up, forward);
    }
    else if ((UnityEngine.Object) go == (UnityEngine.Object) this.goZAxis)
    {
      if (!this.canRotateByZ)
      {
        this.target2D.SendMessage("OnEndRotate3D", SendMessageOptions.DontRequireReceiver);
        yield break;
      }
      this.colZAxis = this.selectedAxis;
      axisDirection = Vector3.Cross(this.cam.transform.position - this.target.transform.localPosition, forward).normalized;
      this.addGo.transform.rotation = Quaternion.LookRotation(forward, up);
    }
    GLobalUI.enableGlobalUI = false;
    while (InputVCR.handler.GetMouseButton(0))
    {
      yield return (object) null;
      if ((UnityEngine.Object) this.target2D == (UnityEngine.Object) null || (UnityEngine.Object) this.target2D.transform == (UnityEngine.Object) null)
        break;
      RaycastHit hitInfo;
      if (Physics.Raycast(Camera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hitInfo, 1000f, 1 << LayerMask.NameToLayer("Additional")))
      {
        if (!bPointSetuped)
        {
          iPoint = hitInfo.point;
          bPointSetuped = true;
          this.DI_Rot_Begin_Point = iPoint;
        }
        else
        {
          this.DI_Rot_End_Point = hitInfo.point;
          // A drag of 0.1 units along axisDirection gives an angle of -5.73 degrees. The anchor
          // then moves to the new hit point, so each frame uses only its own motion.
          float magnitude = Vector3.Project(hitInfo.point - iPoint, axisDirection).magnitude;
          float angle = (float) -((double) magnitude * (double) Mathf.Sign(Vector3.Dot(Vector3.Project(hitInfo.point - iPoint, axisDirection), axisDirection))) * 57.29578f;
          if ((double) angle != 0.0)
          {
            iPoint = hitInfo.point;
            if ((UnityEngine.Object) go == (UnityEngine.Object) this.goXAxis)
              this.target.transform.RotateAround(this.rotTarget.transform.localPosition, right, angle);
            else if ((UnityEngine.Object) go == (UnityEngine.Object) this.goYAxis)
              this.target.transform.RotateAround(this.rotTarget.transform.localPosition, up, angle);
            else if ((UnityEngine.Object) go == (UnityEngine.Object) this.goZAxis)
              this.target.transform.RotateAround(this.rotTarget.transform.localPosition, forward, angle);
            // Keeps the pivot helper's rotation in step with the target.
            this.rotTarget.transform.rotation = this.target.transform.rotation;
          }
        }
      }
    }
    if ((UnityEngine.Object) go == (UnityEngine.Object) this.goXAxis)
      this.colXAxis = this.colXAxisDefault;
    else if ((UnityEngine.Object) go == (UnityEngine.Object) this.goYAxis)
      this.colYAxis = this.colYAxisDefault;
    else if ((UnityEngine.Object) go == (UnityEngine.Object) this.goZAxis)
      this.colZAxis = this.colZAxisDefault;
    GLobalUI.enableGlobalUI = true;
    // If the 2D object disappeared, the end messages and undo are skipped; colors and the UI were
    // already restored above.
    if ((UnityEngine.Object) this.target2D == (UnityEngine.Object) null || (UnityEngine.Object) this.target2D.transform == (UnityEngine.Object) null)
    {
      yield break;
    }
    this.target2D.SendMessage("OnEndRotate3D", SendMessageOptions.DontRequireReceiver);
    this.target2D.SendMessage("UpdateEulerFor3D");
    this.target2D.SendMessage("Update2DFrom3D", SendMessageOptions.DontRequireReceiver);
    if ((UnityEngine.Object) tgPopbj != (UnityEngine.Object) null)
    {
      tgPopbj.CheckAddUR();
      tgPopbj.UpdateMyGroupIfExist();
    }
    this.UpdateStringValues();
  }
  
  /// <summary>
  /// Places six face handles and a center handle around the bounds center and queues their drawing.
  /// handleSize is 10.85% of the world span of 100 pixels at the target's depth. Half extents come
  /// from the cached bounds or, for objects with a lot, from the light or roof Size or the lot
  /// size, times the local scale. Each face handle sits one handleSize beyond its face, so a half
  /// extent of 1 and a handleSize of 0.1 put the +X handle 1.1 from the center.
  /// </summary>
  private void DrawScaleModeControls()
  {
    if (!this.canScale || (UnityEngine.Object) this.target == (UnityEngine.Object) null || (UnityEngine.Object) this.target.transform == (UnityEngine.Object) null || (UnityEngine.Object) this.cam == (UnityEngine.Object) null)
      return;
    float magnitude = (this.cam.transform.position - this.target.transform.position).magnitude;
    float worldPer100Px = (this.cam.ScreenToWorldPoint(new Vector3(100f, 0.0f, magnitude)) - this.cam.ScreenToWorldPoint(new Vector3(0.0f, 0.0f, magnitude))).magnitude;
    float handleSize = worldPer100Px * 0.1085f;
    Vector3 size = this.targetBounds.size * 0.5f;
    if (this.myLot != null)
    {
      if ((UnityEngine.Object) this.pobj != (UnityEngine.Object) null && this.pobj is LightSourceControl || this.pobj is RoofObject)
      {
        size = this.pobj.Size * 0.5f;
        size.x *= this.target.transform.localScale.x;
        size.y *= this.target.transform.localScale.y;
        size.z *= this.target.transform.localScale.z;
      }
      else
        size = new Vector3(this.target.transform.localScale.x * this.myLot.size.x, this.target.transform.localScale.y * this.myLot.size.y, this.target.transform.localScale.z * this.myLot.size.z) * 0.5f;
    }
    // centerShift moves the gizmo along with the bounds center during an axis scale drag.
    Vector3 tPos = this.target.transform.position + this.target.transform.rotation * this.targetBounds.center + this.centerShift;
    Vector3 tF = this.target.transform.forward * (size.z + handleSize);
    Vector3 tR = this.target.transform.right * (size.x + handleSize);
    Vector3 tU = this.target.transform.up * (size.y + handleSize);
    this.goXAxis.transform.position = tPos + tR;
    this.goXAxis.GetComponent<BoxCollider>().size = Vector3.one * handleSize * 2f;
    this.goXAxis.transform.rotation = this.target.transform.rotation;
    if ((UnityEngine.Object) this.goXAxis1 != (UnityEngine.Object) null)
    {
      this.goXAxis1.transform.position = tPos - tR;
      this.goXAxis1.GetComponent<BoxCollider>().size = Vector3.one * handleSize * 2f;
      this.goXAxis1.transform.rotation = this.target.transform.rotation;
    }
    this.goYAxis.transform.position = tPos + tU;
    this.goYAxis.GetComponent<BoxCollider>().size = Vector3.one * handleSize * 2f;
    this.goYAxis.transform.rotation = this.target.transform.rotation;
    if ((UnityEngine.Object) this.goYAxis1 != (UnityEngine.Object) null)
    {
      this.goYAxis1.transform.position = tPos - tU;
      this.goYAxis1.GetComponent<BoxCollider>().size = Vector3.one * handleSize * 2f;
      this.goYAxis1.transform.rotation = this.target.transform.rotation;
    }
    this.goZAxis.transform.position = tPos + tF;
    this.goZAxis.GetComponent<BoxCollider>().size = Vector3.one * handleSize * 2f;
    this.goZAxis.transform.rotation = this.target.transform.rotation;
    if ((UnityEngine.Object) this.goZAxis1 != (UnityEngine.Object) null)
    {
      this.goZAxis1.transform.position = tPos - tF;
      this.goZAxis1.GetComponent<BoxCollider>().size = Vector3.one * handleSize * 2f;
      this.goZAxis1.transform.rotation = this.target.transform.rotation;
    }
    // goCenter is created without a parent, so its local and world positions are the same.
    this.goCenter.transform.localPosition = tPos;
    BoxCollider component = this.goCenter.GetComponent<BoxCollider>();
    if ((UnityEngine.Object) component != (UnityEngine.Object) null)
      component.size = new Vector3(handleSize, handleSize, handleSize);
    this.goCenter.transform.rotation = this.target.transform.rotation;
    // The callback draws the center cube in the center color with black edges, then the plain
    // bounding box, then the six handle cubes.
    GLDrawer.AddDrawer((System.Action) (() =>
    {
      if ((UnityEngine.Object) this.target == (UnityEngine.Object) null)
        return;
      GL.LoadPixelMatrix();
      GL.Viewport(new Rect(0.0f, 0.0f, (float) Screen.width, (float) Screen.height));
      Vector3 tfr = this.cam.WorldToScreenPoint(tPos + this.goCenter.transform.forward * handleSize + this.goCenter.transform.right * handleSize + this.goCenter.transform.up * handleSize);
      tfr.z = 0.0f;
      Vector3 tbr = this.cam.WorldToScreenPoint(tPos - this.goCenter.transform.forward * handleSize + this.goCenter.transform.right * handleSize + this.goCenter.transform.up * handleSize);
      tbr.z = 0.0f;
      Vector3 tbl = this.cam.WorldToScreenPoint(tPos - this.goCenter.transform.forward * handleSize - this.goCenter.transform.right * handleSize + this.goCenter.transform.up * handleSize);
      tbl.z = 0.0f;
      Vector3 tfl = this.cam.WorldToScreenPoint(tPos + this.goCenter.transform.forward * handleSize - this.goCenter.transform.right * handleSize + this.goCenter.transform.up * handleSize);
      tfl.z = 0.0f;
      Vector3 bfr = this.cam.WorldToScreenPoint(tPos + this.goCenter.transform.forward * handleSize + this.goCenter.transform.right * handleSize - this.goCenter.transform.up * handleSize);
      bfr.z = 0.0f;
      Vector3 bbr = this.cam.WorldToScreenPoint(tPos - this.goCenter.transform.forward * handleSize + this.goCenter.transform.right * handleSize - this.goCenter.transform.up * handleSize);
      bbr.z = 0.0f;
      Vector3 bbl = this.cam.WorldToScreenPoint(tPos - this.goCenter.transform.forward * handleSize - this.goCenter.transform.right * handleSize - this.goCenter.transform.up * handleSize);
      bbl.z = 0.0f;
      Vector3 bfl = this.cam.WorldToScreenPoint(tPos + this.goCenter.transform.forward * handleSize - this.goCenter.transform.right * handleSize - this.goCenter.transform.up * handleSize);
      bfl.z = 0.0f;
      GL.Begin(7);
      GL.Color(this.colCenterScale);
      GL.Vertex(tfr);
      GL.Vertex(tbr);
      GL.Vertex(tbl);
      GL.Vertex(tfl);
      GL.Vertex(bfr);
      GL.Vertex(bbr);
      GL.Vertex(bbl);
      GL.Vertex(bfl);
      GL.Vertex(tfr);
      GL.Vertex(tbr);
      GL.Vertex(bbr);
      GL.Vertex(bfr);
      GL.Vertex(tbl);
      GL.Vertex(tfl);
      GL.Vertex(bfl);
      GL.Vertex(bbl);
      GL.Vertex(tfr);
      GL.Vertex(tfl);
      GL.Vertex(bfl);
      GL.Vertex(bfr);
      GL.Vertex(tbl);
      GL.Vertex(tbr);
      GL.Vertex(bbr);
      GL.Vertex(bbl);
      GL.End();
      GL.Begin(1);
      GL.Color(Color.black);
      GL.Vertex(tfr);
      GL.Vertex(tbr);
      GL.Vertex(tbl);
      GL.Vertex(tbr);
      GL.Vertex(tbl);
      GL.Vertex(tfl);
      GL.Vertex(tfr);
      GL.Vertex(tfl);
      GL.Vertex(bfr);
      GL.Vertex(bbr);
      GL.Vertex(bbl);
      GL.Vertex(bbr);
      GL.Vertex(bbl);
      GL.Vertex(bfl);
      GL.Vertex(bfr);
      GL.Vertex(bfl);
      GL.Vertex(tfr);
      GL.Vertex(bfr);
      GL.Vertex(tbl);
      GL.Vertex(bbl);
      GL.Vertex(tfl);
      GL.Vertex(bfl);
      GL.Vertex(tbr);
      GL.Vertex(bbr);
      GL.End();
      this.DrawBox(tPos, this.target.transform, size.x, size.z, size.y, new Color(0.9f, 0.9f, 0.9f), new Color(0.9f, 0.9f, 0.9f, 0.15f));
      GL.Begin(7);
      
      GL.Color(this.colXAxis);
      
      // A handle more than two handle sizes farther from the camera than the center is drawn in
      // translucent gray, which marks it as behind the object.
      if ((tPos - cam.transform.position).magnitude + handleSize * 2f < (tPos + tR - cam.transform.position).magnitude)
        GL.Color(new Color(0.75f, 0.75f, 0.75f, 0.5f));
      this.DrawCube(tPos + tR, handleSize);

      GL.Color(this.colXAxis);
      
      if ((tPos - cam.transform.position).magnitude + handleSize * 2f < (tPos - tR - cam.transform.position).magnitude)
        GL.Color(new Color(0.75f, 0.75f, 0.75f, 0.5f));

      this.DrawCube(tPos - tR, handleSize);
      

      // The Y handles are gray when Y scaling is disabled; the depth test below can still replace
      // that with translucent gray.
      if (!this.canScaleByY)
        GL.Color(Color.gray);
      else
        GL.Color(this.colYAxis);

      if ((tPos - cam.transform.position).magnitude + handleSize * 2f < (tPos + tU - cam.transform.position).magnitude)
        GL.Color(new Color(0.75f, 0.75f, 0.75f, 0.5f));

      this.DrawCube(tPos + tU, handleSize);

      if (!this.canScaleByY)
        GL.Color(Color.gray);
      else
        GL.Color(this.colYAxis);
      
      if ((tPos - cam.transform.position).magnitude + handleSize * 2f < (tPos - tU - cam.transform.position).magnitude)
        GL.Color(new Color(0.75f, 0.75f, 0.75f, 0.5f));
      
      this.DrawCube(tPos - tU, handleSize);

      GL.Color(this.colZAxis);

      if ((tPos - cam.transform.position).magnitude + handleSize * 2f < (tPos + tF - cam.transform.position).magnitude)
        GL.Color(new Color(0.75f, 0.75f, 0.75f, 0.5f));

      this.DrawCube(tPos + tF, handleSize);

      GL.Color(this.colZAxis);
      
      if ((tPos - cam.transform.position).magnitude + handleSize * 2f < (tPos - tF - cam.transform.position).magnitude)
        GL.Color(new Color(0.75f, 0.75f, 0.75f, 0.5f));
      
      this.DrawCube(tPos - tF, handleSize);
      GL.End();
    }));
  }
  
  /// <summary>
  /// Draws a cube of half-width size aligned to the target's axes into an open GL QUADS batch.
  /// </summary>
  public void DrawCube(Vector3 _pos, float size)
  {
    this.DrawCube(_pos, this.target.transform.forward, this.target.transform.right, this.target.transform.up, size);
  }
  
  /// <summary>
  /// Projects the eight corners of a box with the given half extents along _t's right, forward and
  /// up axes. It fills the box's faces in _rectColor with QUADS and outlines its twelve edges in
  /// _lineColor with LINES. The half extents come in the order right, forward, up.
  /// </summary>
  public void DrawBox(Vector3 _center, Transform _t, float _rSize, float _fSize, float _uSize, Color _lineColor, Color _rectColor)
  {
    Vector3 tfr = this.cam.WorldToScreenPoint(_center + _t.forward * _fSize + _t.right * _rSize + _t.up * _uSize);
    tfr.z = 0.0f;
    Vector3 tbr = this.cam.WorldToScreenPoint(_center - _t.forward * _fSize + _t.right * _rSize + _t.up * _uSize);
    tbr.z = 0.0f;
    Vector3 tbl = this.cam.WorldToScreenPoint(_center - _t.forward * _fSize - _t.right * _rSize + _t.up * _uSize);
    tbl.z = 0.0f;
    Vector3 tfl = this.cam.WorldToScreenPoint(_center + _t.forward * _fSize - _t.right * _rSize + _t.up * _uSize);
    tfl.z = 0.0f;
    Vector3 bfr = this.cam.WorldToScreenPoint(_center + _t.forward * _fSize + _t.right * _rSize - _t.up * _uSize);
    bfr.z = 0.0f;
    Vector3 bbr = this.cam.WorldToScreenPoint(_center - _t.forward * _fSize + _t.right * _rSize - _t.up * _uSize);
    bbr.z = 0.0f;
    Vector3 bbl = this.cam.WorldToScreenPoint(_center - _t.forward * _fSize - _t.right * _rSize - _t.up * _uSize);
    bbl.z = 0.0f;
    Vector3 bfl = this.cam.WorldToScreenPoint(_center + _t.forward * _fSize - _t.right * _rSize - _t.up * _uSize);
    bfl.z = 0.0f;
    
    GL.Begin(7);
    GL.Color(_rectColor);
    GL.Vertex(tfr);
    GL.Vertex(tbr);
    GL.Vertex(tbl);
    GL.Vertex(tfl);
    GL.Vertex(bfr);
    GL.Vertex(bbr);
    GL.Vertex(bbl);
    GL.Vertex(bfl);
    GL.Vertex(tfr);
    GL.Vertex(tbr);
    GL.Vertex(bbr);
    GL.Vertex(bfr);
    GL.Vertex(tbl);
    GL.Vertex(tbr);
    GL.Vertex(bbr);
    GL.Vertex(bbl);
    GL.Vertex(tbl);
    GL.Vertex(tfl);
    GL.Vertex(bfl);
    GL.Vertex(bbl);
    GL.Vertex(tfr);
    GL.Vertex(tfl);
    GL.Vertex(bfl);
    GL.Vertex(bfr);
    GL.End();
    GL.Begin(1);
    GL.Color(_lineColor);
    GL.Vertex(tfr);
    GL.Vertex(tbr);
    GL.Vertex(tbl);
    GL.Vertex(tbr);
    GL.Vertex(tbl);
    GL.Vertex(tfl);
    GL.Vertex(tfr);
    GL.Vertex(tfl);
    GL.Vertex(bfr);
    GL.Vertex(bbr);
    GL.Vertex(bbl);
    GL.Vertex(bbr);
    GL.Vertex(bbl);
    GL.Vertex(bfl);
    GL.Vertex(bfr);
    GL.Vertex(bfl);
    GL.Vertex(tfr);
    GL.Vertex(bfr);
    GL.Vertex(tbl);
    GL.Vertex(bbl);
    GL.Vertex(tfl);
    GL.Vertex(bfl);
    GL.Vertex(tbr);
    GL.Vertex(bbr);
    GL.End();
  }
  
  /// <summary>
  /// Emits six quads, 24 vertices in all, for a cube of half-width size along the given axes. The
  /// caller must open a GL QUADS batch before and close it after.
  /// </summary>
  public void DrawCube(Vector3 _pos, Vector3 _f, Vector3 _r, Vector3 _u, float size)
  {
    Vector3 tfr = this.cam.WorldToScreenPoint(_pos + (_f + _r + _u) * size);
    tfr.z = 0.0f;
    Vector3 tbr = this.cam.WorldToScreenPoint(_pos + (-_f + _r + _u) * size);
    tbr.z = 0.0f;
    Vector3 tbl = this.cam.WorldToScreenPoint(_pos + (-_f - _r + _u) * size);
    tbl.z = 0.0f;
    Vector3 tfl = this.cam.WorldToScreenPoint(_pos + (_f - _r + _u) * size);
    tfl.z = 0.0f;
    Vector3 bfr = this.cam.WorldToScreenPoint(_pos + (_f + _r - _u) * size);
    bfr.z = 0.0f;
    Vector3 bbr = this.cam.WorldToScreenPoint(_pos + (-_f + _r - _u) * size);
    bbr.z = 0.0f;
    Vector3 bbl = this.cam.WorldToScreenPoint(_pos + (-_f - _r - _u) * size);
    bbl.z = 0.0f;
    Vector3 bfl = this.cam.WorldToScreenPoint(_pos + (_f - _r - _u) * size);
    bfl.z = 0.0f;
    GL.Vertex(tfr);
    GL.Vertex(tbr);
    GL.Vertex(tbl);
    GL.Vertex(tfl);
    GL.Vertex(bfr);
    GL.Vertex(bbr);
    GL.Vertex(bbl);
    GL.Vertex(bfl);
    GL.Vertex(tfr);
    GL.Vertex(bfr);
    GL.Vertex(bbr);
    GL.Vertex(tbr);
    GL.Vertex(tbl);
    GL.Vertex(tbr);
    GL.Vertex(bbr);
    GL.Vertex(bbl);
    GL.Vertex(tbl);
    GL.Vertex(tfl);
    GL.Vertex(bfl);
    GL.Vertex(bbl);
    GL.Vertex(tfr);
    GL.Vertex(tfl);
    GL.Vertex(bfl);
    GL.Vertex(bfr);
  }
  
  /// <summary>
  /// Scale drags are ignored while another drag holds the global UI.
  /// </summary>
  private void OnChildrenScaleMouseDown(GameObject go)
  {
    if (!this.canScale || !GLobalUI.enableGlobalUI)
      return;
    this.StartCoroutine(this.IEScaleByAxis(go));
  }
  
  /// <summary>
  /// Scales along one axis from a face handle, or passes the center handle to the uniform ScaleIE
  /// and waits for it. An axis drag measures cursor motion on a camera-facing plane along the
  /// handle's outward direction and turns it into a scale relative to the size when the drag began,
  /// keeping the opposite face in place. On release the scale is clamped, the 2D side and undo are
  /// updated, and the bounds are read again three frames later.
  /// </summary>
  private IEnumerator IEScaleByAxis(GameObject go)
  {
    GLobalUI.enableGlobalUI = false;
    if ((UnityEngine.Object) go == (UnityEngine.Object) this.goCenter)
    {
      // Yielding the started coroutine waits for ScaleIE to finish before the global UI is
      // re-enabled.
      yield return (object) this.StartCoroutine(this.ScaleIE());
      GLobalUI.enableGlobalUI = true;
    }
    else
    {
      this.targetBounds = FUtilities.GetBoundsOfHierarchy(this.target, false);
      this.centerShift = Vector3.zero;
      POPObject pObj = CUtility.GetPOPObject(this.target2D);
      Vector3 startpos = this.target.transform.localPosition;
      if ((UnityEngine.Object) pObj != (UnityEngine.Object) null)
        pObj.InitURState();
      // Unit direction pointing out from the bounds center to the pressed handle, so the +X and -X
      // handles give opposite directions.
      Vector3 direction = (go.transform.position - (this.target.transform.position + this.target.transform.rotation * this.targetBounds.center)).normalized;
      if ((UnityEngine.Object) go == (UnityEngine.Object) this.goXAxis || (UnityEngine.Object) go == (UnityEngine.Object) this.goXAxis1)
        this.colXAxis = this.selectedAxis;
      else if ((UnityEngine.Object) go == (UnityEngine.Object) this.goYAxis || (UnityEngine.Object) go == (UnityEngine.Object) this.goYAxis1)
      {
        if (!this.canScaleByY)
        {
          GLobalUI.enableGlobalUI = true;
          yield break;
        }
        this.colYAxis = this.selectedAxis;
      }
      else if ((UnityEngine.Object) go == (UnityEngine.Object) this.goZAxis || (UnityEngine.Object) go == (UnityEngine.Object) this.goZAxis1)
        this.colZAxis = this.selectedAxis;
      this.addGo.transform.position = this.goXAxis.transform.position;
      // The plane's thin axis is Y. LookRotation(direction, toward the camera) lays the plane
      // along the drag direction and tilts it toward the camera.
      this.addGo.GetComponent<BoxCollider>().size = new Vector3(1000f, 0.001f, 1000f);
      this.addGo.transform.rotation = Quaternion.LookRotation(direction, (Camera.main.transform.position - this.target.transform.localPosition).normalized);
      Vector3 bPoint = Vector3.zero;
      bool bPointSetuped = false;
      float rbScale = 1f;
      float borderScale = 1f;
      // Mesh colliders are turned off for the drag and turned back on at the end.
      this.SwitchStateOffColliders(this.target, false);
      GameObject saveTarget = this.target;
      while (InputVCR.handler.GetMouseButton(0))
      {
        yield return (object) null;
        if ((UnityEngine.Object) this.target == (UnityEngine.Object) null || (UnityEngine.Object) this.target.transform == (UnityEngine.Object) null)
        {
          break;
        }
        RaycastHit hitInfo;
        if (Physics.Raycast(Camera.main.ScreenPointToRay(InputVCR.handler.mousePosition), out hitInfo, 1000f, 1 << LayerMask.NameToLayer("Additional")))
        {
          if (!bPointSetuped)
          {
            // The first hit records the starting scale on the dragged axis and the bounds size
            // along it.
            bPoint = hitInfo.point;
            if ((UnityEngine.Object) go == (UnityEngine.Object) this.goXAxis || (UnityEngine.Object) go == (UnityEngine.Object) this.goXAxis1)
            {
              rbScale = this.target.transform.localScale.x;
              borderScale = this.targetBounds.size.x;
            }
            else if ((UnityEngine.Object) go == (UnityEngine.Object) this.goYAxis || (UnityEngine.Object) go == (UnityEngine.Object) this.goYAxis1)
            {
              rbScale = this.target.transform.localScale.y;
              borderScale = this.targetBounds.size.y;
            }
            else if ((UnityEngine.Object) go == (UnityEngine.Object) this.goZAxis || (UnityEngine.Object) go == (UnityEngine.Object) this.goZAxis1)
            {
              rbScale = this.target.transform.localScale.z;
              borderScale = this.targetBounds.size.z;
            }
            bPointSetuped = true;
          }
          else
          {
            Vector3 point = hitInfo.point;
            // Projecting onto direction gives an angle of 0 or 180. Mathf.Cos of those values
            // gives 1 and a negative number, so sign is +1 for outward drags and -1 for inward
            // ones.
            float sign = Mathf.Sign(Mathf.Cos(Vector3.Angle(direction, Vector3.Project(point - bPoint, direction))));
            float magnitude = Vector3.Project(point - bPoint, direction).magnitude;
            // With bounds 2 long at scale 1, an outward drag of 0.5 gives (2 + 0.5) / 2 x 1 =
            // 1.25, and an inward drag of 0.5 gives 0.75.
            float newScale = (borderScale + magnitude * sign) / borderScale * rbScale;
            if (this.uniformSquareScale)
            {
              // Uniform objects set X and Z together and keep their position.
              this.target.transform.localScale = new Vector3(newScale, this.target.transform.localScale.y, newScale);
            }
            else
            {
              if ((UnityEngine.Object) go == (UnityEngine.Object) this.goXAxis || (UnityEngine.Object) go == (UnityEngine.Object) this.goXAxis1)
                this.target.transform.localScale = new Vector3(newScale, this.target.transform.localScale.y, this.target.transform.localScale.z);
              else if ((UnityEngine.Object) go == (UnityEngine.Object) this.goYAxis || (UnityEngine.Object) go == (UnityEngine.Object) this.goYAxis1)
                this.target.transform.localScale = new Vector3(this.target.transform.localScale.x, newScale, this.target.transform.localScale.z);
              else if ((UnityEngine.Object) go == (UnityEngine.Object) this.goZAxis || (UnityEngine.Object) go == (UnityEngine.Object) this.goZAxis1)
                this.target.transform.localScale = new Vector3(this.target.transform.localScale.x, this.target.transform.localScale.y, newScale);
              // Moving by half the growth keeps the opposite face fixed: growing from 2 to 2.5
              // moves the position 0.25 outward. The subtracted term corrects for a bounds center
              // that is offset from the pivot.
              this.target.transform.localPosition = startpos + direction * sign * magnitude * 0.5f - Vector3.Project(this.target.transform.rotation * this.targetBounds.center, direction) * (magnitude * sign / borderScale);
            }
            // Offsets the drawn gizmo center by the same correction so it follows the scaled box.
            this.centerShift = Vector3.Project(this.target.transform.rotation * this.targetBounds.center, direction) * sign * magnitude / borderScale;
          }
        }
      }
      if ((UnityEngine.Object) go == (UnityEngine.Object) this.goXAxis || (UnityEngine.Object) go == (UnityEngine.Object) this.goXAxis1)
        this.colXAxis = this.colXAxisDefault;
      else if ((UnityEngine.Object) go == (UnityEngine.Object) this.goYAxis || (UnityEngine.Object) go == (UnityEngine.Object) this.goYAxis1)
        this.colYAxis = this.colYAxisDefault;
      else if ((UnityEngine.Object) go == (UnityEngine.Object) this.goZAxis || (UnityEngine.Object) go == (UnityEngine.Object) this.goZAxis1)
        this.colZAxis = this.colZAxisDefault;
      // If the target or its 2D object disappeared, only the UI and colliders are restored.
      if ((UnityEngine.Object) this.target == (UnityEngine.Object) null || (UnityEngine.Object) this.target.transform == (UnityEngine.Object) null)
      {
        GLobalUI.enableGlobalUI = true;
        this.SwitchStateOffColliders(saveTarget, true);
      }
      else if ((UnityEngine.Object) this.target2D == (UnityEngine.Object) null || (UnityEngine.Object) this.target2D.transform == (UnityEngine.Object) null)
      {
        GLobalUI.enableGlobalUI = true;
        this.SwitchStateOffColliders(saveTarget, true);
      }
      else
      {
        // The absolute scale values go through FUtilities.ClampVector with limits 0.001 and 100,
        // and each axis gets its original sign back, so mirroring is kept.
        Vector3 clamped = FUtilities.ClampVector(new Vector3(Mathf.Abs(this.target.transform.localScale.x), Mathf.Abs(this.target.transform.localScale.y), Mathf.Abs(this.target.transform.localScale.z)), new Vector3(0.001f, 0.001f, 0.001f), new Vector3(100f, 100f, 100f));
        this.target.transform.localScale = new Vector3(Mathf.Sign(this.target.transform.localScale.x) * clamped.x, Mathf.Sign(this.target.transform.localScale.y) * clamped.y, Mathf.Sign(this.target.transform.localScale.z) * clamped.z);
        this.centerShift = Vector3.zero;
        GLobalUI.enableGlobalUI = true;
        // A non-composite 2D object takes the scale times the lot size; a composite one takes the
        // actual hierarchy bounds.
        if ((UnityEngine.Object) pObj != (UnityEngine.Object) null && pObj.lot != null)
        {
          if (!pObj.lot.isComposite)
            this.target2D.transform.localScale = new Vector3(this.target.transform.localScale.x * pObj.lot.size.x, this.target.transform.localScale.y * pObj.lot.size.y, this.target.transform.localScale.z * pObj.lot.size.z);
          else
            this.target2D.transform.localScale = FUtilities.GetBoundsOfHierarchy(this.target, false).size;
        }
        this.target2D.SendMessage("Update2DFrom3D", SendMessageOptions.DontRequireReceiver);
        if ((UnityEngine.Object) pObj as RoofObject != (UnityEngine.Object) null)
          (pObj as RoofObject).UpdateSizeAfterScaleIn3D();
        if ((UnityEngine.Object) pObj as LightSourceControl != (UnityEngine.Object) null)
          (pObj as LightSourceControl).UpdateSizeAfterScaleIn3D();
        if ((UnityEngine.Object) pObj != (UnityEngine.Object) null)
        {
          pObj.CheckAddUR();
          if (pObj is FurnitureControl && pObj.lot != null && pObj.lot.isComposite)
            (pObj as FurnitureControl).UpdateCompositeSize();
          pObj.UpdateMyGroupIfExist();
        }
        // The bounds and strings are refreshed only after three frames pass.
        yield return (object) null;
        yield return (object) null;
        yield return (object) null;
        this.targetBounds = FUtilities.GetBoundsOfHierarchy(this.target, false);
        Debug.Log((object) ("targetBounds size " + (object) this.targetBounds.size));
        this.UpdateStringValues();
        if ((UnityEngine.Object) this.matGui != (UnityEngine.Object) null)
          this.matGui.UpdateOptionStrings();
        this.SwitchStateOffColliders(this.target, true);
      }
    }
  }
  
  /// <summary>
  /// Toggles only the MeshColliders under the object, which by GetComponentsInChildren's default
  /// means active ones. A null object is ignored.
  /// </summary>
  private void SwitchStateOffColliders(GameObject go, bool en)
  {
    if ((UnityEngine.Object) go == (UnityEngine.Object) null)
      return;
    foreach (MeshCollider componentsInChild in go.GetComponentsInChildren<MeshCollider>())
    {
      if (componentsInChild != (UnityEngine.Object) null)
        componentsInChild.enabled = en;
    }
  }
}
