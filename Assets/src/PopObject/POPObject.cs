/*
 * Base component for objects placed on a floor plan. It keeps a process-wide id counter and takes
 * the object's size from its local scale. It answers plan and 3D questions (caption, room, bounds,
 * visibility) from its catalog lot, its group and its tags. Selection and hover go through
 * HoverManager, and option controls are reached with SendMessage. A mouse drag runs as a coroutine
 * that waits for a few pixels of movement before it starts moving Center. Undo tracking starts
 * with InitURState and ends with CheckAddUR or GetUR, which compare the stored state with the
 * current one and fire OnObjectChange on a difference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ModelsEngine;

using System.Collections;
using System.Globalization;
using System.Threading.Tasks;

public class POPObject : MonoBehaviour, IFrameable, IDragable
{
    /// <summary>
    /// Read by ShowingOnPlan only while the object is not in a group; a grouped object uses the
    /// group's value instead.
    /// </summary>
    public virtual bool includeToPlan { get; set; } = true;

    /// <summary>
    /// Written only through the id setter, which also raises the shared counter behind AllocateId.
    /// </summary>
    private int _id;
    /// <summary>
    /// Subtracted along the up axis when Counter2DGlobalPosition places the counter.
    /// </summary>
    public float shiftCounter;
    public bool isMirrorable;

    public bool isTransformable = true;
    public bool isCustomable = true;
    public bool canRotateByZ = true;

    public int id
    {
        get { return _id; }

        // Feeding the value to AllocateId's setter keeps the shared counter at or above every id
        // assigned so far. For example, with the counter at 5, setting id to 12 raises it to 12,
        // and the next AllocateId read returns 13.
        set
        {
            _id = value;
            AllocateId = _id;
        }
    }

    public virtual LightSettings LightSettingsData { get; set; } = null;
    public virtual Lot lot { get; set; }

    /// <summary>
    /// True only when a lot exists and carries this modifier; it turns the upward offsets in
    /// Counter2DGlobalPosition and BBounds downward.
    /// </summary>
    public bool DummyShiftToDown
    {
        get
        {
            if (lot == null)
                return false;

            return lot.HasModifier("DummyShiftToDown");
        }
    }

    public Vector3 Counter2DGlobalPosition
    {
        // With Size.y 2 and shiftCounter 0.5 this gives position + up*1.5, or position + up*-0.5
        // when DummyShiftToDown is set.
        get { return transform.position + transform.up * (Size.y * (DummyShiftToDown ? 0 : 1) - shiftCounter); }
    }
    
    public virtual CatalogType CatalogGroup
    {
        get
        {
            if (lot == null)
                return CatalogType.None;

            return lot.groupType;
        }
    }

    /// <summary>
    /// The order of checks matters. Walls and groups are resolved before the lot, and a group still
    /// named "Group" shows its lot caption. Any lot caption outranks the type-specific translated
    /// names. The fallback is "POPObject " followed by the id.
    /// </summary>
    public virtual string Caption
    {
        get
        {
            if (this is UFWallsPlan)
                return LanguageManager.GetTranslateWord("obj.type.Wall3D");

            if (this is GroupControl)
            {
                if (lot != null && (this as GroupControl).Name.Equals("Group"))
                    return lot.caption;
                else
                    return (this as GroupControl).Name;
            }

            if (lot != null)
                return lot.caption;

            if (this is Room)
                return LanguageManager.GetTranslateWord((this as Room).translateKeySType);

            if (this is PolyLineControl)
                return LanguageManager.GetTranslateWord("ruler");

            if (this is DimensionLine)
                return LanguageManager.GetTranslateWord("dimension line");

            if (this is NoteObject)
                return LanguageManager.GetTranslateWord("callout");

            if (this is LabelControl)
                return LanguageManager.GetTranslateWord("47_text");

            return "POPObject " + id;
        }
    }

    /// <summary>
    /// A filter alias from the current user's super-type group wins whenever one is found. After
    /// that a light outranks door, window and furniture, and anything else is "model".
    /// </summary>
    public virtual string SuperTypeAlias 
    {
        get 
        {
            if (UGlobalParameters.CurrentUser.CatalogObject.SuperTypeGroupId != 0
                && lot != null)
            {
                var s = FiltersManager.GetLotFilters(lot, UGlobalParameters.CurrentUser.CatalogObject.SuperTypeGroupId);
                if (s != null)
                {
                    return s.alias;
                }
            }

            if (IsLight)
                return "light";

            if (lot != null && lot.groupType == CatalogType.Doors)
                return "door";
            if (lot != null && lot.groupType == CatalogType.Windows)
                return "window";

            if (lot != null && lot.groupType == CatalogType.Furniture)
                return "furniture";

            //-------- default

            return "model";
        }
    }

    public virtual Room myRoom { get; set; }

    /// <summary>
    /// The base version ignores part and returns the whole object's room.
    /// </summary>
    public virtual Room GetRoomForPart(GameObject part)
    {
        return myRoom;
    }

    public bool ShowingOnPlan
    {
        get
        {
            if (!inGroup)
                return includeToPlan;
            else
                return myGroup.includeToPlan;
        }
    }

    public virtual bool isDuplicatable { get { return true; } }

    public virtual bool CanMoveIn3D { get { return true; } }

    public virtual bool isSpecificable { get { return true; } }

    public virtual bool CanBeDeleteNow { get { return true; } }

    public virtual bool CanAddToFavorite { get { return false; } }

    /// <summary>
    /// Decided by whether a ResizeSquareOption component is present on the GameObject, not by the
    /// lot.
    /// </summary>
    public virtual bool fixWidthAndLength
    {
        get
        {
            if (gameObject.GetComponent<ResizeSquareOption>() != null)
                return true;
            else
                return false;
        }
    }

    public virtual bool fixRadius
    {
        get
        {
            if (lot != null && lot.HasModifier("ResizeRadiusOption"))
                return true;
            else
                return false;
        }
    }

    public virtual bool CanRotateInMultiselect { get { return false; } }

    /// <summary>
    /// Static, so one counter is shared by all POPObject instances.
    /// </summary>
    private static int _idNum;

    public static int AllocateId
    {
        // Pre-increment means every read uses up a new value: a fresh counter returns 1, then 2,
        // so read it once per object.
        get { return ++_idNum; }
        // Takes the maximum, so assigning a smaller id never lowers the counter.
        private set { _idNum = Mathf.Max(_idNum, value); }
    }
    
    public virtual GameObject instanceGO { get; set; }

    private GameObject selectedParfOfGameObjIn3D;

    /// <summary>
    /// Falls back to instanceGO while no part is set. Assigning null, or a part that has been
    /// destroyed, restores the fallback because Unity's == treats destroyed objects as null.
    /// </summary>
    public virtual GameObject SelectedParfOfGameObjIn3D
    {
        get 
        {
            if (selectedParfOfGameObjIn3D == null)
                return instanceGO;

            return selectedParfOfGameObjIn3D;
        }
        set { selectedParfOfGameObjIn3D = value; }
    }

    public virtual bool MaterialsSetuped { get; set; }

    public virtual Floor myFloor { get; set; }

    public virtual Flat myFlat { get { return myFloor?.myFlat; } }

    /// <summary>
    /// The world position relative to the floor's 2D root. It is plain world position when there is
    /// no floor or no root.
    /// </summary>
    public virtual Vector3 LocalPosition
    {
        get
        {
            if (myFloor == null || myFloor.root2DObject == null)
                return transform.position;

            return transform.position - myFloor.root2DObject.transform.position;
        }
    }

    /// <summary>
    /// Works in parent space, unlike MoveToWorldPosition, which sets the world position and logs a
    /// warning.
    /// </summary>
    public virtual void MoveToPosition(Vector3 pos)
    {
        transform.localPosition = pos;
    }

    public virtual void MoveToWorldPosition(Vector3 pos)
    {
        DevDebug.LogWarning("MoveToWorldPosition");
        transform.position = pos;
    }

    public virtual void ShiftPosition(Vector3 _shift)
    {
        transform.localPosition += _shift;
    }

    public virtual void ShiftWorldPosition(Vector3 _shift)
    {
        DevDebug.LogWarning("ShiftWorldPosition");
        transform.position += _shift;
    }

    /// <summary>
    /// Absolute values keep the size positive when an axis is mirrored with a negative scale.
    /// </summary>
    public virtual Vector3 Size
    {
        get { return new Vector3(Mathf.Abs(transform.localScale.x), Mathf.Abs(transform.localScale.y), Mathf.Abs(transform.localScale.z)); }
    }

    public virtual Vector3 right
    {
        get { return transform.right; }
    }

    public virtual Vector3 forward
    {
        get { return transform.forward; }
    }

    public virtual Vector3 up
    {
        get { return transform.up; }
    }

    /// <summary>
    /// Adds two dimension lines, along the right edge and along the bottom edge. Both go into one
    /// URList, so a single undo removes the pair.
    /// </summary>
    public virtual void GenerateDimensionLinesForThisObject()
    {
        // Height offset of 0.1 passed to both lines as dH.
        float z = 0.1f;
        float dH = 0f + z;

        var localVerticesInWorldDirections2D = LocalVerticesInWorldDirections2D;
        Vector3 r0 = localVerticesInWorldDirections2D.RightTopInWorldSpace;
        Vector3 r1 = localVerticesInWorldDirections2D.RightBottomInWorldSpace;
        Vector3 r2 = localVerticesInWorldDirections2D.LeftBottomInWorldSpace;

        DimensionLine dL1 = DrawingManager.AddDimensionLineByPoints(r0, r1, dH, this.myFloor);
        DimensionLine dL2 = DrawingManager.AddDimensionLineByPoints(r1, r2, dH, this.myFloor);

        UndoRedo.InsertIntoUndoRedo(new URList(new URAddPOPObj(dL1, true), new URAddPOPObj(dL2, true)));
    }
    
    public virtual LocalVerticesInWorldDirections2D LocalVerticesInWorldDirections2D
    {
        get
        {
            return new LocalVerticesInWorldDirections2D(transform, Size);
        }
    }

    public virtual Vector3 Center
    {
        get { return transform.localPosition; }
        set { transform.localPosition = value; }
    }

    public virtual Vector3 DragCenter
    {
        get => Center;
        set => Center = value;
    }

    /// <summary>
    /// Center is treated as the base, and the box is shifted half a height up, or down when
    /// DummyShiftToDown. The result is the world-axis box around the eight rotated corners, so it
    /// grows when the object is rotated. Example: unrotated Size (2,1,4) at Center (0,0,0) gives
    /// min (-1,0,-2) and max (1,1,2).
    /// </summary>
    public virtual Bounds BBounds
    {
        get
        {
            Vector3 halfSize = Size * 0.5f;
            Vector3 c = Center;
            if (DummyShiftToDown)
                c -= transform.up * halfSize.y;
            else
                c += transform.up * halfSize.y;
            // Starts as a zero-size box at one corner, so the result is made only of corner
            // points.
            Bounds b = new Bounds(c + forward * halfSize.z + transform.up * halfSize.y + right * halfSize.x, Vector3.zero);
            b.Encapsulate(c + forward * halfSize.z - transform.up * halfSize.y + right * halfSize.x);
            b.Encapsulate(c + forward * halfSize.z - transform.up * halfSize.y - right * halfSize.x);
            b.Encapsulate(c + forward * halfSize.z + transform.up * halfSize.y - right * halfSize.x);

            b.Encapsulate(c - forward * halfSize.z + transform.up * halfSize.y + right * halfSize.x);
            b.Encapsulate(c - forward * halfSize.z - transform.up * halfSize.y + right * halfSize.x);
            b.Encapsulate(c - forward * halfSize.z - transform.up * halfSize.y - right * halfSize.x);
            b.Encapsulate(c - forward * halfSize.z + transform.up * halfSize.y - right * halfSize.x);

            return b;
        }
    }

    public virtual bool isHoverable
    {
        get { return true; }
    }

    public virtual float OverFloor
    {
        get
        {
            return transform.localPosition.y;
        }
    }

    private Vector3 eulerOf3DObject_local;

    public Vector3 eulerOf3DObject
    {
        get { return eulerOf3DObject_local; }
        set { eulerOf3DObject_local = value; }
    }

    /// <summary>
    /// True until instanceGO has been assigned.
    /// </summary>
    public virtual bool Loading
    {
        get { return instanceGO == null; }
    }

    /// <summary>
    /// The base writes nothing; subclasses that persist data override this together with
    /// Deserialize.
    /// </summary>
    public virtual string Serialize()
    {
        return string.Empty;
    }

    /// <summary>
    /// The base invokes OnDone at once, so callers waiting on the callback continue.
    /// </summary>
    public virtual void Deserialize(string data, Action OnDone, List<string> ids = null)
    {
        if (OnDone != null)
            OnDone();
    }

    public virtual bool Destroyed { get; private set; }

    /// <summary>
    /// Unhovers first and sets Destroyed before the destroyed-component check, so the flag is set
    /// even on an already destroyed component.
    /// </summary>
    public virtual void DestroyThis()
    {
        if (hovered)
            HoverManager.UnHover(this);

        Destroyed = true;

        // Unity's overloaded == is true once the component is destroyed, and StopAllCoroutines
        // must not run on it.
        if (this == null)
            return;

        // Also ends a SimpleDragIE that is still running.
        StopAllCoroutines();
    }

    public virtual bool FlipableInGroup { get; } = false;

    /// <summary>
    /// Fired through CallOnObjectChange, which GetUR calls when the tracked state has changed.
    /// </summary>
    public Action OnObjectChange;

    /// <summary>
    /// Snapshot created by InitURState; while it is null, CheckAddUR and GetUR do nothing.
    /// </summary>
    private URChangePOPObj ur;

    public void CallOnObjectChange()
    {
        Debug.Log("CallOnObjectChange for " + name);
        OnObjectChange?.Invoke();
    }

    public virtual void MirrorObject()
    {
        return;
    }

    public virtual void InitURState()
    {
        ur = new URChangePOPObj(this);
    }

    /// <summary>
    /// Call InitURState before editing and this after. On a change it pushes the single command, or
    /// appends it to urs (when urs has a commands list) and pushes the whole list. It returns
    /// whether anything was pushed.
    /// </summary>
    public virtual bool CheckAddUR(URList urs = null)
    {
        if (ur == null)
            return false;

        var res = GetUR();
        if (res != null)
        {
            var t = res;
            if (urs != null && urs.commands != null)
            {
                urs.Add(res);
                t = urs;
            }

            UndoRedo.InsertIntoUndoRedo(t);

            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// Refreshes the new state on every call and returns the same command object when it differs,
    /// firing OnObjectChange as a side effect.
    /// </summary>
    public virtual ICommand GetUR()
    {
        if (ur != null)
        {
            ur.UpdateNewState();
            if (ur.HasChanges())
            {
                CallOnObjectChange();
                return ur;
            }
        }

        return null;
    }

    public bool hovered { get; set; }
    public bool isSelected { get; set; }
    public bool msSelected { get; set; }

    public virtual bool IsLight
    {
        // && binds tighter than ||, so any LightSettingsData makes the object a light even without
        // a lot.
        get { return lot != null && lot.IsLight || LightSettingsData != null; }
    }

    public virtual bool IsInited { get { return true; }}

    private bool _locked = false;
    /// <summary>
    /// ApplyVariables runs only when the value actually changes; assigning the current value does
    /// nothing. Hidden and DontCut follow the same rule.
    /// </summary>
    public virtual bool Locked
    {
        get { return _locked; }
        set
        {
            var ch = _locked != value;
            _locked = value;
            if (ch)
                ApplyVariables();
        }
    }

    private bool _hidden = false;
    public virtual bool Hidden
    {
        get { return _hidden; }
        set
        {
            var ch = _hidden != value;
            _hidden = value;
            if (ch)
                ApplyVariables();
        }
    }

    private bool _doncut = false;
    public virtual bool DontCut
    {
        get { return _doncut; }
        set
        {
            var ch = _doncut != value;
            _doncut = value;
            if (ch)
                ApplyVariables();
        }
    }

    /// <summary>
    /// Hidden when the group is hidden, when any of its tags is inactive, or when its own flag is
    /// set.
    /// </summary>
    public bool HiddenByGroup
    {
        get
        {
            if (myGroup != null && myGroup.Hidden)
                return true;

            if (HiddenByTag())
                return true;

            return Hidden;
        }
    }

    /// <summary>
    /// A group's flag replaces the member's own flag entirely, whereas LockedByGroup ORs the two.
    /// </summary>
    public bool DontCutByGroup
    {
        get
        {
            if (myGroup != null)
                return myGroup.DontCut;

            return DontCut;
        }
    }

    public static string TaskActionPrefix { get; set; }

    public bool LockedByGroup
    {
        get
        {
            if (myGroup != null)
                return myGroup.Locked || Locked;

            return Locked;
        }
    }

    public virtual bool CanBeSelect { get { return true; } }

    /// <summary>
    /// Casts a ray straight down from a point raised by the size's length, up to 100 units, against
    /// the floor layer. Each hit either sets myRoom or is skipped. A hit on a Room of another floor
    /// is skipped. A hit whose collider has no Room sets myRoom to null. The last accepted hit in
    /// the array wins.
    /// </summary>
    public virtual void UpdateMyRoom()
    {
        if (transform == null)
            return;

        myRoom = null;

        Vector3 myPosition = transform.position;
        Vector3 size = Size;
        RaycastHit[] hits = Physics.RaycastAll(myPosition + size.magnitude * Vector3.up,
            -Vector3.up, 100f, 1 << LayerMask.NameToLayer("floor"));
        foreach (RaycastHit r in hits)
        {
            Room hittedRoom = CUtility.GetPOPObject(r.collider.gameObject) as Room;
            if (hittedRoom == null || hittedRoom.myFloor == null || hittedRoom.myFloor.id == myFloor?.id)
                myRoom = hittedRoom;
        }
    }

    public virtual void ApplyVariables()
    {
    }

    /// <summary>
    /// Does nothing without an instance or when it is already in the requested state. On
    /// deactivation the shared meshes are renamed with a "dont_destroy_" prefix, and on activation
    /// the prefix is removed again. For example, "Chair" becomes "dont_destroy_Chair" and then
    /// "Chair".
    /// </summary>
    public virtual void ActivateInstanceGO(bool act)
    {
        if (instanceGO == null || instanceGO.activeSelf == act)
            return;

        // When activating, the object is switched on before the mesh names are restored.
        if (!instanceGO.activeSelf && act) // was inactive - now active
            instanceGO.SetActive(act);

        MeshFilter[] meshes = instanceGO.GetComponentsInChildren<MeshFilter>(true);
        for (int i = 0; i < meshes.Length; i++)
        {
            if (meshes[i].sharedMesh.name != null)
            {
                if (!act)
                    meshes[i].sharedMesh.name = string.Format("dont_destroy_{0}", meshes[i].sharedMesh.name);
                else if (meshes[i].sharedMesh.name.StartsWith("dont_destroy_"))
                    meshes[i].sharedMesh.name = meshes[i].sharedMesh.name.Substring("dont_destroy_".Length);
            }
        }

        instanceGO.SetActive(act);

    }

    public virtual void Update3D()
    {
    }

    /// <summary>
    /// Takes the hierarchy bounds' center as an offset, rotates it by the object's rotation and
    /// adds the position. It uses this GameObject while no instance exists.
    /// </summary>
    public virtual Vector3 rotationCenter
    {
        get
        {
            if (instanceGO == null)
            {
                Bounds bounds = FUtilities.GetBoundsOfHierarchy(gameObject, false);
                return transform.position + transform.rotation * bounds.center;
            }
            else
            {
                Bounds bounds = FUtilities.GetBoundsOfHierarchy(instanceGO, false);
                return instanceGO.transform.position + instanceGO.transform.rotation * bounds.center;
            }
        }
    }

    public virtual bool CanUnselectNow { get { return true; } }

    /// <summary>
    /// In 2D mode the option controls are asked to draw through InvokeDrawOptionControl.
    /// </summary>
    public virtual void Select()
    {
        isSelected = true;
        ChooseColor();

        HoverManager.UnHover(this);

        if (URGui.in2D)
            InvokeDrawOptionControl();
    }

    public void InvokeDrawOptionControl()
    {
        // Reaches every component on this GameObject that has the method; DontRequireReceiver
        // keeps a missing receiver from logging an error.
        if (isTransformable)
            SendMessage("DrawOptionControl", SendMessageOptions.DontRequireReceiver);
    }

    public void InvokeStopDrawOptionControl()
    {
        SendMessage("StopDrawOptionControl", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Refused entirely when CanUnselectNow is false, so the selected flag and colour stay as they
    /// are.
    /// </summary>
    public virtual void Unselect()
    {
        if (!CanUnselectNow)
            return;

        isSelected = false;
        UnHover();
        ChooseColor();

        InvokeStopDrawOptionControl();
    }

    /// <summary>
    /// Multi-selection changes colour and hover but, unlike Select, never draws the option
    /// controls.
    /// </summary>
    public virtual void SelectMS()
    {
        msSelected = true;
        ChooseColor();
        HoverManager.UnHover(this);
    }

    public virtual void UnselectMS()
    {
        msSelected = false;
        ChooseColor();

        InvokeStopDrawOptionControl();
    }

    /// <summary>
    /// Hidden objects ignore hover. The group, if any, is registered with HoverManager so the whole
    /// group highlights, while the hovered flag is set on this member.
    /// </summary>
    public virtual void Hover()
    {
        if (HiddenByGroup)
            return;

        hovered = true;
        HoverManager.Hover(myGroup ?? this);
    }

    public virtual void UnHover()
    {
        hovered = false;
        HoverManager.UnHover(this);
    }

    /// <summary>
    /// Unity sends these mouse messages only when the GameObject has a collider.
    /// </summary>
    private void OnMouseEnter() { Hover(); }

    private void OnMouseOver() { if (HoverManager.Hovered == null) Hover(); }   // still under the pointer, its hover dropped (by its selection)

    private void OnMouseExit() { UnHover(); }

    public virtual void ChooseColor() { }

    public virtual void ChooseColor(Color col) { }

    public virtual void DrawGizmos() { }

    /// <summary>
    /// Переопределять данный метод в классах наследниках, если 3Д модель должна вестись отдельно
    /// от 2Д (к примеру в объекте есть вращающиеся части и пр.)
    /// </summary>
    /// <param name="dRot"></param>
    /// Вращение на которое необходимо доврачивать 3Д объект
    public virtual void Update3DRotation(Quaternion dRot)
    { }

    /// <summary>
    /// Переопределять данный метод в классах наследниках, если 3Д модель должна вестись отдельно
    /// от 2Д (к примеру в объекте есть вращающиеся части и пр.)
    /// </summary>
    /// <param name="offset"></param>
    /// смещение, на которое необходимо пересчитать положение 3Д объекта соотвутственно 2Д.
    public virtual void Update3DPosition(Vector3 offset)
    { }

    public virtual void Update2DFrom3D()
    { }

    /// <summary>
    /// Переопределять данный метод в классах наследниках, если 3Д модель должна вестись отдельно
    /// от 2Д (к примеру в объекте есть вращающиеся части и пр.)
    /// 
    /// Вызывается, после того, как мы отредактировали положение и вращение на 2д плоскости,
    /// и 2д модели.
    /// </summary>
    public virtual void UpdateEulerFor3D()
    { }

    /// <summary>
    /// Rotates in world space about a world-space point and axis.
    /// </summary>
    public virtual void RotateThisAround(Vector3 _center, Vector3 _axis, float _angle)
    {
        transform.RotateAround(_center, _axis, _angle);
    }

    /// <summary>
    /// Replaces only the world Y Euler angle; X and Z keep their current values.
    /// </summary>
    public virtual void SetYRotation(float _ange)
    {
        Vector3 euls = transform.eulerAngles;
        euls.y = _ange;
        transform.eulerAngles = euls;
    }

    /// <summary>
    /// The base shows a "not supported" hint and ends without calling callback or urAction.
    /// </summary>
    public virtual System.Collections.IEnumerator OnlyCloneThis(Vector3 pos, Vector3 eul,
        Action<POPObject> callback, Action<List<ICommand>> urAction = null)
    {
        UITHintManager.ShowHint(LanguageManager.GetTranslateWord("not_supported"));

        yield break;
    }
    #region ms actions

    public bool inGroup { get { return myGroup != null; } }

    public GroupControl myGroup { get; set; }

    /// <summary>
    /// After a member changes, makes the group recompute its size and re-place its 3D with zero
    /// offset.
    /// </summary>
    public void UpdateMyGroupIfExist()
    {
        if (myGroup != null)
        {
            myGroup.UpdateSize(true);
            myGroup.Update3DPosition(Vector3.zero);
        }
    }

    public virtual bool Groupable { get { return false; } }

    #endregion

    public virtual void StartDragMan()
    {

    }

    public virtual void StartDrag()
    {
        StartCoroutine(SimpleDragIE());
    }
    
    /// <summary>
    /// Stays true from the press until release, including the phase that waits for movement.
    /// </summary>
    public bool InSimpleDrag { get; private set; }

    /// <summary>
    /// The first loop waits until the pointer has moved far enough; a release before that counts as
    /// a click and ends without Before/AfterSimpleDrag. The second loop keeps the grab offset so
    /// the object does not jump. Example: DragCenter (1,0,1) and a first plane hit at (1.5,0,1)
    /// give delta (0.5,0,0); a later hit at (3,0,1) drags to (2.5,0,1).
    /// </summary>
    IEnumerator SimpleDragIE()
    {
        InSimpleDrag = true;

        Vector3 mp = Input.mousePosition;

        while (Input.GetMouseButton(0))
        {
            // A squared distance over 4 means more than 2 pixels of movement.
            if ((Input.mousePosition - mp).sqrMagnitude > 4)
                break; // starting drag

            yield return null;
        }

        if (!Input.GetMouseButton(0))
        {
            InSimpleDrag = false;
            yield break;
        }

        BeforeSimpleDrag();

        var delta = FUtilities.MouseRayToPlanePos - DragCenter;
        while (Input.GetMouseButton(0))
        {
            SimpleDrag(FUtilities.MouseRayToPlanePos - delta);
            yield return null;
        }

        AfterSimpleDrag();

        InSimpleDrag = false;
    }

    public virtual void StartDragOffset(Vector3 d)
    {

    }

    #region Drop codes (PreDrag, PostDrag)
    /// <summary>
    /// Succeeds only with a droppable lot and a selection that has a drop receiver. On success it
    /// starts LotDragger's coroutine as a side effect.
    /// </summary>
    public virtual void PreDrag(out bool successToDrop)
    {
        successToDrop = CheckForDropable();
    }
    
    private bool CheckForDropable()
    {
        if (lot == null)
            return false;

        if (lot != null && !lot.CanBeDroped)
            return false;

        if (!MultiselectManager.SelectedHasDropReceiver)
            return false;
        
        CommonHelper.RunCoroutine(LotDragger.DragLot(lot));
        return true;
    }

    public virtual void PostDrag()
    {

    }
    #endregion

    /// <summary>
    /// Moves through Center, so the position is in parent space.
    /// </summary>
    public virtual void SimpleDrag(Vector3 pos)
    {
        Center = pos;
    }

    public virtual void AfterSimpleDrag()
    {

    }

    public virtual void BeforeSimpleDrag()
    {

    }

    /// <summary>
    /// Runs the same PreDrag, SimpleDrag, PostDrag sequence as a drag, with a parent-space shift.
    /// The drop result is ignored, but PreDrag may still start a lot drag.
    /// </summary>
    public virtual void Translate(Vector3 shift)
    {
        bool posible;
        PreDrag(out posible);
        SimpleDrag(transform.localPosition + shift);
        PostDrag();
    }

    /// <summary>
    /// Invariant culture makes "1.5" parse the same under any locale. res is 0 when the modifier is
    /// missing or does not parse.
    /// </summary>
    public bool TryGetFloatValueFromModifers(string vName, out float res)
    {
        res = 0;

        string sRes = null;
        if (!TryGetValueFromModifers(vName, out sRes))
            return false;

        return float.TryParse(sRes, NumberStyles.Float, CultureInfo.InvariantCulture, out res);
    }

    public bool TryGetValueFromModifers(string vName, out string res)
    {
        return CUtility.TryGetValueFromModifers(lot, vName, out res);
    }

    public virtual MaterialSetter[] GetMaterialSetters()
    {
        if (instanceGO == null)
            return null;
        return instanceGO.GetComponentsInChildren<MaterialSetter>();
    }

    public virtual bool IsOutOfLimit
    {
        get
        {
            if (this is DrawedTable)
                return false;

            if (this == null || transform == null)
                return false;

            return SpaceLimiter.OutOfLimit(transform.localPosition);
        }
    }

    #region Implement IHasTags
    
    /// <summary>
    /// One bit per tag id. C# masks int shift counts to five bits, so ids of 32 and above land on
    /// the same bits as id minus 32.
    /// </summary>
    public bool HasTag(TagManager.Tag _tag)
    {
        int mask = 1 << _tag.id;
        return (mask & tagsMask) == mask;
    }

    public void AddTag(TagManager.Tag _tag)
    {
        tagsMask |= 1 << _tag.id;
    }

    public void RemoveTag(TagManager.Tag _tag)
    {
        tagsMask = tagsMask & ~(1 << _tag.id);
    }

    public void ClearTags()
    {
        tagsMask = 0;
    }

    private int tagsMask = 0;

    /// <summary>
    /// True when TagManager reports any tag in this mask as inactive.
    /// </summary>
    private bool HiddenByTag()
    {
        return TagManager.AnyOfInactive(tagsMask);
    }
    #endregion

    #region Implement IFrameable

    public bool GetFrameSize(out Vector3 forward, out Vector3 right, out Vector3 frameSize, out Transform trans)
    {
        return GetFrame(out forward, out right, out frameSize, out trans);
    }

    /// <summary>
    /// frameSize is half of Size. All outputs are still filled when the object is not hoverable and
    /// false is returned. Fixed defaults are used when the transform is gone.
    /// </summary>
    public virtual bool GetFrame(out Vector3 forward, out Vector3 right, out Vector3 frameSize,
        out Transform trans)
    {
        if (transform == null)
        {
            forward = Vector3.forward;
            right = Vector3.right;
            frameSize = Vector3.one;
            trans = null;

            return false;
        }
        frameSize = Size * 0.5f;
        forward = transform.forward;
        right = transform.right;
        trans = transform;

        if (!isHoverable)
            return false;

        return true;
    }

    public virtual void UpdateFrameDirection(out Vector3 forward, out Vector3 right)
    {
        if (transform == null)
        {
            forward = Vector3.forward;
            right = Vector3.right;

            return;
        }

        forward = transform.forward;
        right = transform.right;
    }

    #endregion
    #region Reset
    /// <summary>
    /// Materials are reset before transformation. Each step runs only if CanResetByType allows it
    /// for in3D and resetType selects it; All selects both.
    /// </summary>
    public virtual async Task ResetToDefault(bool in3D, ResetObjectType resetType = ResetObjectType.All)
    {
        if (CanResetByType(in3D, ResetObjectType.Materials))
        { 
            if (resetType == ResetObjectType.All || resetType == ResetObjectType.Materials)
                await ResetMaterialsToDefault();
        }
        if (CanResetByType(in3D, ResetObjectType.Transformation))
        {
            if (resetType == ResetObjectType.All || resetType == ResetObjectType.Transformation)
                await ResetTransformationToDefault();
        }
    }

    /// <summary>
    /// The base has nothing to reset; subclasses override this and ResetMaterialsToDefault.
    /// </summary>
    protected virtual async Task ResetTransformationToDefault()
    {

    }

    protected virtual async Task ResetMaterialsToDefault()
    {
    }

    public virtual bool CanResetByType(bool in3D, ResetObjectType resetType)
    {
        return true;
    }
    #endregion
}
