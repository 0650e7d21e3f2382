/*
 * Runs a text label placed on a floor plan: it handles creation, selection, editing, dragging with
 * cloning, and saving to and loading from FSLabel records. The label's width is kept in world
 * units and turned into the input field's pixel width through the field's lossy scale. A
 * BoxCollider on the input is rebuilt one physics step and one frame after each change, so it
 * matches the text's laid-out bounds. Edits are bracketed by InitURState and CheckAddUR for undo.
 * Drag coroutines follow the mouse each frame until the button is released, then destroy the label
 * if it ended out of limits.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LabelControl : SurfacedObject
{
    public Color fontColor;
    public TMP_InputField input;
    public CanvasGroup myCg;
    private float defaultSize;
    private string defaultText = "";
    /// <summary>
    /// Shared by all labels: Init applies it to every new label, so each new one gets the last size
    /// set through MSSetLabelSize.
    /// </summary>
    public static int lastEnteredFontSize = 20;
    /// <summary>
    /// Holds the label under the pointer, set in Hover and cleared in UnHover.
    /// </summary>
    public static LabelControl currentHovered = null;
    /// <summary>
    /// Text width in world units; 0 means it has not been measured yet and is measured from the
    /// text on load.
    /// </summary>
    public float width = 0;
    /// <summary>
    /// Offset from the mouse's plane hit point to the label, kept so the label does not jump to the
    /// cursor when a drag starts.
    /// </summary>
    Vector3 delta = Vector3.zero;
    private TMP_SelectionCaret caret;
    /// <summary>
    /// When set, DestroyThis and DestroyThisMan do nothing, leaving removal to the owning parent.
    /// </summary>
    public bool destroyByParent = false;
    public bool calculateAreaAllSections = false;

    /// <summary>
    /// True only for labels that got a CalcAreaFromPoint component, which Create adds when the lot
    /// has the "CalculateArea" modifier.
    /// </summary>
    public bool isArea
    {
        get
        {
            return GetComponent<CalcAreaFromPoint>() != null;
        }
    }

    /// <summary>
    /// Instantiates the label prefab under the parent and sets it up. It returns null if the prefab
    /// has no LabelControl.
    /// </summary>
    public static LabelControl Create(Lot lot, Transform _parent, int id = -1)
    {
        GameObject _surface = GameObject.Instantiate(GLobalUI.LabelPrefab, _parent) as GameObject;
        _surface.SetActive(true);
        LabelControl sc = _surface.GetComponent<LabelControl>();
        if (sc == null)
        {
            return null;
        }
        // Only a positive id is kept as given; 0 and -1 both get a freshly allocated id. The
        // object is then named, e.g. "Label_12".
        if (id > 0)
        {
            sc.id = id;
        }
        else
        {
            sc.id = POPObject.AllocateId;
        }
        _surface.name = string.Format("Label_{0}", sc.id);
        sc.lot = lot;
        sc.text.alignment = TextAlignmentOptions.TopLeft;
        sc.Init();
        if (lot != null && lot.HasModifier("CalculateArea"))
        {
            _surface.AddComponent<CalcAreaFromPoint>().labelControl = sc;
        }
        // TryAddComponent adds the settings, resize and rotate option components.
        CUtility.TryAddComponent<SettingsOption>(_surface);
        CUtility.TryAddComponent<ResizeOption>(_surface);
        CUtility.TryAddComponent<RotateOption>(_surface);
        return sc;
    }

    /// <summary>
    /// Maps the stored align index to a TMP alignment: 0 gives TopLeft, 1 Top and 2 TopRight. Any
    /// other index falls back to TopLeft.
    /// </summary>
    public static TextAlignmentOptions GetAlignMent(int _index)
    {
        switch (_index)
        {
            case 0:
                return TextAlignmentOptions.TopLeft;
            case 1:
                return TextAlignmentOptions.Top;
            case 2:
                return TextAlignmentOptions.TopRight;
        }
        return TextAlignmentOptions.TopLeft;
    }

    /// <summary>
    /// Inverse of GetAlignMent. Any alignment other than the three top ones is saved as 0, so e.g.
    /// Center reloads as TopLeft.
    /// </summary>
    public static int GetAlignMentIndex(TextAlignmentOptions _al)
    {
        switch (_al)
        {
            case TextAlignmentOptions.TopLeft:
                return 0;
            case TextAlignmentOptions.Top:
                return 1;
            case TextAlignmentOptions.TopRight:
                return 2;
        }
        return 0;
    }

    public override bool Hidden 
    {
        get
        {
            return base.Hidden;
        }
        set
        {
            base.Hidden = value;
            if(myCg != null)
            { 
                // Hiding uses the CanvasGroup alpha, so the label becomes invisible without being
                // deactivated.
                myCg.alpha = (value) ? 0 : 1;
            }
        }
    }

    public TMP_Text text
    {
        get
        {
            return input.textComponent;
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
    /// x is the stored world width and y is 0. z is the text's preferred height, at least 0.01,
    /// scaled to world units by the input's x scale.
    /// </summary>
    public override Vector3 Size
    {
        get
        {
            return new Vector3(width, 0, Mathf.Max(textBoundsSize.y,0.01f)*inputRT.lossyScale.x);
        }
    }

    public Vector3 textBoundsSize
    {
        get
        {
            // Both preferred sizes are clamped to 0.01–1000, so empty text still gives a non-zero
            // box.
            return new Vector3(Mathf.Clamp(text.preferredWidth,0.01f,1000f), Mathf.Clamp(text.preferredHeight, 0.01f, 1000f), input.textComponent.textBounds.size.z); 
        }
    }

    private RectTransform inputRT_local = null;
    /// <summary>
    /// Caches the input's RectTransform on first use.
    /// </summary>
    private RectTransform inputRT
    {
        get
        {
            if(inputRT_local == null)
            {
                inputRT_local = input.transform as RectTransform;
            }
            return inputRT_local;
        }
    }

    public override string SuperTypeAlias
    {
        get
        {
            return "drawings";
        }
    }

    public Vector3 lPosition
    {
        get
        {
            return transform.localPosition;
        }
        set
        {
            // The Unity null check guards a destroyed label, since this setter can still be
            // reached from coroutines and delegated calls.
            if (this == null || transform == null)
            {
                return;
            }
            transform.localPosition = value;
            if (input != null)
            {
                // The input field is placed at the world point of the same local position, so it
                // moves with the label wherever it sits in the hierarchy.
                input.transform.position = transform.parent.TransformPoint(value);
            }
        }
    }

    /// <summary>
    /// For example, a preferred width of 40 with a scale of 0.01 and padding gives (40+5)*0.01 =
    /// 0.45 world units. UpdateTextWidth turns this back into 45 for sizeDelta.x.
    /// </summary>
    public void CountWidth(bool addPixelsForNew = false)
    {
        width = (textBoundsSize.x + (addPixelsForNew ? 5f : 0f)) * inputRT.lossyScale.x;
        UpdateTextWidth();
    }
    
    /// <summary>
    /// Waits one frame so TMP has laid out the new text before it is measured.
    /// </summary>
    public IEnumerator CountWidthAfterFrame()
    {
        yield return null;
        CountWidth(true);
    }

    /// <summary>
    /// Only the width of sizeDelta changes; the height is left as it is.
    /// </summary>
    public void UpdateTextWidth()
    {
        Vector2 _d = inputRT.sizeDelta;
        _d.x = width / inputRT.lossyScale.x;
        inputRT.sizeDelta = _d;
    }

    public int sortIndex = 0;
    private void SetSortingIndex(int val)
    {
        sortIndex = val;
        UpdateColliderPosBySorting();
    }


    /// <summary>
    /// Scans every loaded LabelControl in turn and returns the first one with the id, or null.
    /// </summary>
    public static LabelControl GetById(int id)
    {
        LabelControl[] _surfaces = FindObjectsOfType(typeof(LabelControl)) as LabelControl[];
        for(int i = 0; i < _surfaces.Length; i++)
        {
            if(_surfaces[i].id == id)
            {
                return _surfaces[i];
            }
        }
        return null;
    }
    public override void MoveToPosition(Vector3 pos)
    {
        base.MoveToPosition(pos);
        // Sends OnEndDrag so components that react when a drag ends also run after a move made in
        // code.
        gameObject.SendMessage("OnEndDrag", SendMessageOptions.DontRequireReceiver);
    }

    public void SetRotation(float an)
    {
        transform.eulerAngles = new Vector3(transform.transform.eulerAngles.x, an, transform.transform.eulerAngles.z);
    }

    public static void SetFontSize(TextMeshPro _tm, int _size)
    {
        if(_tm == null)
        {
            return;
        }
        _tm.fontSize = _size;

    }

    public static void SetFontSize(TextMeshProUGUI _tm, int _size)
    {
        if (_tm == null)
        {
            return;
        }
        _tm.fontSize = _size;
    }

    public static void SetFontSize(TMP_Text _tm, int _size)
    {
        if (_tm == null)
        {
            return;
        }
        _tm.fontSize = _size;
    }


    public static float GetFontSize(TextMeshPro _tm)
    {
        if (_tm == null)
        {
            return 0;
        }
        return _tm.fontSize;
    }

    public static float GetFontSize(TextMeshProUGUI _tm)
    {
        if (_tm == null)
        {
            return 0;
        }
        return _tm.fontSize;
    }

    public static float GetFontSize(TMP_Text _tm)
    {
        if (_tm == null)
        {
            return 0;
        }
        return _tm.fontSize;
    }

    /// <summary>
    /// Records the prefab's font size and text as the defaults used by
    /// ResetTransformationToDefault, before the last entered size replaces them.
    /// </summary>
    public void Init()
    {
        if (input != null)
        {
            defaultSize = GetFontSize(input.textComponent);
            defaultText = input.text;
            SetFontSize(input.textComponent, lastEnteredFontSize);
        }
        // The sibling index is the starting draw order, used by the collider's sorting offset.
        sortIndex = transform.GetSiblingIndex();
        fontColor = PlanSettingsGUI.lastAppliedScheme.label;
        input.textComponent.font = UGlobalParameters.handler.tmproFont;
        isSelected = false;
        caret = GetComponentInChildren<TMP_SelectionCaret>();
        // The caret stays non-raycastable outside editing so it does not catch clicks;
        // OnSelectInput turns it on.
        caret.raycastTarget = false;

    }

    void Start()
    {
        ResetCollider();
    }

    public override void Hover()
	{
        base.Hover();
        currentHovered = this;
        ChooseColor();
    }
	
	public override void UnHover()
    {
        base.UnHover();
        currentHovered = null;
        ChooseColor();
   }

    private void ShowEditDialog()
    {
        MultiselectManager.SetSelectWithUR(this);
    }

    /// <summary>
    /// Clamps to 1–100 and remembers the result for later labels, e.g. 150 becomes 100.
    /// </summary>
    public void MSSetLabelSize(int _size)
    {
        lastEnteredFontSize = Mathf.Clamp(_size, 1, 100);
        SetFontSize(input.textComponent, lastEnteredFontSize);
    }

    /// <summary>
    /// Moves the label to the average of its room's corner points, keeping its height. For example,
    /// corners (0,0),(4,0),(4,2),(0,2) in x,z give (2, y, 1).
    /// </summary>
    public void MSLabelToCenter()
    {
        UdpateRoomPoints();
        if(points != null && points.Count > 0)
        {
            Vector3 _v = points[0].thisTransform.localPosition;
            for(int i = 1; i < points.Count; i++)
            {
                _v += points[i].thisTransform.localPosition;
            }
            _v = _v / points.Count;
            lPosition = new Vector3(_v.x, lPosition.y, _v.z);
        }
    }

    /// <summary>
    /// Appends a square-metre unit to the current text.
    /// </summary>
    public void MSAddSqaureMeterToText()
    {
        input.SetText(input.text + " м²");
    }
    public void MSSetTextAligment(int al)
    {
        input.textComponent.alignment = GetAlignMent(al);
    }

    /// <summary>
    /// Multiselect is blocked when the flat is view-only.
    /// </summary>
    public override void SelectMS()
    {
        if (myFloor.myFlat.ViewOnly == true)
        {
            return;
        }
        base.SelectMS();
    }

    /// <summary>
    /// Selection colour takes priority over the label's own font colour.
    /// </summary>
    public override void ChooseColor()
	{	
		if(msSelected){
            SetupColor(UGlobalParameters.handler.selectedColor);
            return;
        }
        SetupColor(fontColor);
    }
	
    private void PrepareForPlan(bool _prepare)
    {
    }

	/// <summary>
	/// Assigning the same local position runs the setter again, which re-places the input field.
	/// </summary>
	private void Hide2DFloor(bool hide)
	{
        lPosition = transform.localPosition;
    }
	
	/// <summary>
	/// Only the x and z of pos are applied; the label keeps its height and ignores the rotation
	/// arguments. The group's size is then refreshed.
	/// </summary>
	public override void RotateByPlan(Vector3 pos, Vector3 eul, Vector3 direction, float an)
	{
        transform.localPosition = new Vector3(pos.x, transform.localPosition.y, pos.z);
        if (inGroup && myGroup != null)
        {
            myGroup.UpdateSize(true);
        }
    }

    private void OnDestroy()
    {
        if (input != null)
        {
            Destroy(input.gameObject);
        }
    }

    public override void StartDrag()
    {
        delta = lPosition - FUtilities.MouseRayToPlanePos;
        // Zeroing y keeps the offset on the ground plane, so dragging never changes the height.
        delta.y = 0f;
        StartCoroutine(DragActivator(delta));
    }

    void SetupColor(Color col)
    {
        input.textComponent.color = col;
    }

    void SetupSize(Vector3 size)
    {
        width = size.x;
        UpdateTextWidth();
    }

    public override void Select()
    {
        base.Select();
        PlanObjectGUI.ShowSettingsFor(this);
        // The input becomes editable and focused only when this label is the whole selection.
        if (MultiselectManager.SelectedOnlyContains(this))
        {
            input.interactable = true;
            input.Select();
        }
    }


    public override void Unselect()
    {
        base.Unselect();
        SetupColor(fontColor);
        ResetCollider();
        input.interactable = false;
    }

    bool fromCat = false; 
    /// <summary>
    /// fromCat lets a label that was just dropped from the catalog follow the mouse even outside
    /// the limits. Undo records its creation only if it survived and ended inside the limits.
    /// </summary>
    public IEnumerator StartDragFromCatalog()
    {
        fromCat = true;
        StartCoroutine(CountWidthAfterFrame());
        yield return DragLabelIE(Vector3.zero, false);
        fromCat = false;
        if (this != null && !IsOutOfLimit)
        {
            UndoRedo.InsertIntoUndoRedo(new URAddPOPObj(this,true));
        }
    }

    /// <summary>
    /// The undo list collects the selection change, any clone made during the drag, and then the
    /// state change that CheckAddUR compares against InitURState.
    /// </summary>
    IEnumerator DragActivator(Vector3 d)
    {
        URList urs = new URList();
        InitURState();
        URList mss = new URList(MultiselectManager.CheckAddSelect(this, true, true, false),false);
        urs.Add(mss);
        yield return DragLabelIE(d, false, urs);
        CheckAddUR(urs);
    }

    public bool dragged = false;
    public override void SimpleDrag(Vector3 pos)
    {
        // The label keeps its current height; only x and z follow pos.
        base.SimpleDrag(new Vector3(pos.x,lPosition.y,pos.z));
        UdpateRoomPoints();
    }

    /// <summary>
    /// _d is a position in the root drawing object's space, raised by the floor's base height.
    /// </summary>
    void DragLabel(Vector3 _d)
    {
        lPosition = DrawingManager.BaseHeight(myFloor) + _d;
    }

    public IEnumerator DragLabelIE()
    {
        yield return DragLabelIE(delta);
    }

    public IEnumerator DragLabelIE(Vector3 _d)
    {
        yield return DragLabelIE(_d, false);
    }

    /// <summary>
    /// Drags the label each frame until the left mouse button is released. With checkSelected, it
    /// drags only when the label is selected or multiselected. urs, when given, receives the undo
    /// entry for an Alt clone.
    /// </summary>
    public IEnumerator DragLabelIE(Vector3 _d, bool checkSelected, URList urs = null)
    {
        if (UGlobalParameters.DisableDragAndDrop)
        {
            yield break;
        }
        if (checkSelected)
        {
            if (!isSelected && !msSelected)
            {
                yield break;
            }
        }
        bool cloned = false;
        Vector3 savePosC = transform.localPosition;
        Vector3 saveEuler = eulerOf3DObject;
        // Mouse position at the start, used as the origin for the Shift axis lock.
        Vector3 bMP = MouseOrbit.FramedScreenMousePosition;
        dragged = true;
        while (true)
        {
            yield return null;
            Vector3 screenS = MouseOrbit.FramedScreenMousePosition;
            // With Shift held, the movement is projected onto a screen axis from the starting
            // mouse position.
            if (HotKeysManager.ShiftDown)
            {
                screenS = DragHelper.ProjectByScreenAxis(bMP, screenS, transform.position, true);
            }
            Vector3 pos = FUtilities.ScreenPointToPlanePos(screenS) + _d;
            // The label may be destroyed between frames; the drag then ends and clears the dragged
            // flag.
            if (this == null)
            {
                dragged = false;
                yield break;
            }
            // With Alt held, one clone is left at the starting position and rotation while this
            // label keeps moving. cloned stops a second copy.
            if (HotKeysManager.AltDown && !cloned)
            {
                yield return OnlyCloneThis(savePosC, saveEuler, delegate (POPObject clon)
                {
                    if (urs != null)
                    {
                        urs.Add(new URAddPOPObj(clon, true));
                    }
                }, null);
                cloned = true;
            }
            // The release is only accepted while the global UI is enabled.
            if (InputVCR.handler.GetMouseButtonUp(0) && GLobalUI.enableGlobalUI)
            {
                UdpateRoomPoints();
                if (IsOutOfLimit)
                {
                    DestroyThis();
                }
                break;
            }
            // A target outside the limits is skipped and the label stays put, except during a
            // catalog drop.
            if(SpaceLimiter.OutOfLimit(pos))
            {
                if (!fromCat)
                {
                    continue;
                }
            }
            // The world point is turned into the root drawing object's local space before being
            // applied.
            DragLabel(DrawingObject.GetRootDrawingObject(this.gameObject, myFloor).transform.InverseTransformPoint(pos));
        }
        UdpateRoomPoints();
        if (IsOutOfLimit)
        {
            DestroyThis();
        }
        else if (cloned)
        {
            // After an Alt clone, the offset between copy and original goes to the clipboard.
            ClipboardManager.AddToClipBoard(transform.localPosition - savePosC);
        }
        gameObject.SendMessage("OnEndDrag", SendMessageOptions.DontRequireReceiver);
        dragged = false;
    }

    /// <summary>
    /// Besides the base destruction, it clears the selection if it pointed here and removes the
    /// label from its floor's list.
    /// </summary>
    public override void DestroyThis()
    {
        if (destroyByParent == true)
        {
            return;
        }
        base.DestroyThis();
        if (MultiselectManager.Selected == this)
        {
            MultiselectManager.Unselect();
        }
        myFloor.RemoveLabel(this);
    }

    public List<SimplePoint> points = null;
    void UdpateRoomPoints()
    {
        // myRoom becomes null when no room is found, but points then keeps its previous list.
        Room r = Room.GetRoomUnderPoint(transform.position, 1000f);
        myRoom = r;
        if(r != null)
        {
            points = r.points;
        }
    }

    void DestroyThisManWithOutRecalc()
    {
        DestroyThisMan();
    }

    /// <summary>
    /// Clears destroyByParent first so the destruction goes ahead even for labels owned by a
    /// parent.
    /// </summary>
    void DestroyThisImmediate()
    {
        destroyByParent = false;
        DestroyThis();
    }

    /// <summary>
    /// Records the removal for undo before destroying, so it can be reversed.
    /// </summary>
    void DestroyThisMan()
    {
        if (destroyByParent == true)
        {
            return;
        }
        UndoRedo.InsertIntoUndoRedo(new URRemovePOPObj(this));
        DestroyThis();
    }

    void CloneThisMan()
    {
        CloneThisManWShift(Vector3.zero);
    }

    void CloneThisManWShift(Vector3 _shift)
    {
        StartCoroutine(CloneThis(_shift));
    }

    protected override async Task ResetTransformationToDefault()
    { 
        input.textComponent.fontSize = defaultSize;
        input.SetText(defaultText);
        SetRotation(0);
    }

    /// <summary>
    /// Creates a copy on the current floor from this label's serialized state. After one frame it
    /// selects the copy and starts dragging it by shift.
    /// </summary>
    IEnumerator CloneThis(Vector3 shift)
    {
        LabelControl lc = myFloor.myFlat.currentFloor.AddLabel(lot, -1, true);
        if (lc != null)
        {
            lc.UpdateFromFS(SerializeToFS(), null);
            yield return null;
            MultiselectManager.Selected = lc;
            yield return StartCoroutine(lc.DragLabelIE(shift, false));
        }
    }

    /// <summary>
    /// The copy is made with id 0 and placed at pos. UpdateFromFS invokes OnDone before it returns,
    /// so the wait loop ends on its first check. If AddLabel fails, callback and urAction receive
    /// null.
    /// </summary>
    public override IEnumerator OnlyCloneThis(Vector3 pos, Vector3 eul, System.Action<POPObject> callback, System.Action<List<ICommand>> urAction = null)
    {
        LabelControl pobj = myFloor.myFlat.currentFloor.AddLabel(lot, -1, true);
        if (pobj != null)
        {
            bool end = false;
            var _l = SerializeToFS();
            _l.id = 0;
            _l.position = pos;
            pobj.UpdateFromFS(_l, () => end = true);
            while (!end)
            {
                yield return null;
            }
        }
        
        callback?.Invoke(pobj);
        urAction?.Invoke(new List<ICommand>() { new URAddPOPObj(pobj, true) });
    }

    /// <summary>
    /// reseting folds repeated requests into one pending rebuild.
    /// </summary>
    IEnumerator ResetColliderIE()
    {
        if(reseting)
        {
            yield break;
        }
        reseting = true;
        // Waits for a physics step and then a frame, so the text bounds reflect the latest text
        // before the collider is sized.
        yield return new WaitForFixedUpdate();
        yield return null;
        BoxCollider bc = input.gameObject.GetComponent<BoxCollider>();
        Vector3 _size = textBoundsSize;
        // The collider takes the text box size with a depth of 1 and is centred on the text along
        // x only.
        _size.z = 1;
        bc.size = _size;
        bc.center = new Vector3(input.textComponent.textBounds.center.x, bc.center.y, bc.center.z);
        reseting = false;
    }

    /// <summary>
    /// Copies only font size, alignment and colour; text, position and width stay as they are.
    /// </summary>
    public void CopyFrom(LabelControl _l)
    {
        if(_l == null)
        {
            return;
        }
        input.textComponent.fontSize = _l.input.textComponent.fontSize;
        input.textComponent.alignment = _l.input.textComponent.alignment;
        fontColor = _l.fontColor;
        ChooseColor();
        ResetCollider();
    }

    bool reseting = false;


    public void ResetCollider()
    {
        StartCoroutine(ResetColliderIE());
    }

    /// <summary>
    /// Captures the undo state when editing starts; OnEndEdit commits the difference.
    /// </summary>
    public void OnSelectInput()
    {
        InitURState();
        caret.raycastTarget = true;
    }

    public void OnEndEdit(string _value)
    {
        caret.raycastTarget = false;
        CheckAddUR(null);
    }

    /// <summary>
    /// Keeps the settings panel's text field in step while this label is the selected object.
    /// </summary>
    public void OnChangeText(string _value)
    {
        ResetCollider();
        if(PlanObjectGUI.SelectedPOBJ == this)
        {
            PlanObjectGUI.handler.labelUIModule.i_main.SetText(_value);
        }
    }

    public void SetTextWithoutNotify(string text)
    {
        input.SetTextWithoutNotify(text);
    }

    public FSLabel SerializeToFS()
    {
        FSLabel fslabel = new FSLabel();
        fslabel.caption = XmlParser.CleanInvalidXmlChars(input.textComponent.text);
        // The font size is truncated to an int, e.g. 20.7 is saved as 20.
        fslabel.size = (int)input.textComponent.fontSize;
        // Alignments other than the three top ones are saved as 0.
        fslabel.align = GetAlignMentIndex(input.textComponent.alignment);
        fslabel.position = lPosition;
        fslabel.width = width;
        if (lot != null)
        {
            fslabel.lotId = lot.id;
        }
        fslabel.angle = transform.eulerAngles.y;
        fslabel.color = fontColor;
        fslabel.calculateAreaAllSections = calculateAreaAllSections;
        fslabel.sortIndex = sortIndex;
        fslabel.options = GetOptions();
        return fslabel;
    }

    public override string Serialize()
    {
        return JSON.JsonEncodeH(SerializeToFS().GetHLabel(), true);
    }

    /// <summary>
    /// Empty data returns without calling OnDone.
    /// </summary>
    public override void Deserialize(string data, System.Action OnDone, List<string> ids = null)
    {
        if (string.IsNullOrEmpty(data))
        {
            return;
        }
        FSLabel fslabel = new FSLabel(JSON.JsonDecodeH(data));
        UpdateFromFS(fslabel, OnDone);
        
    }

    /// <summary>
    /// Applies a saved label. Height is forced to the floor's height, and the width is measured
    /// from the text when the saved width is 0 (within 1e-6). The saved colour is shown unless the
    /// label is selected. Sorting is reapplied across the floor, and OnDone runs before the change
    /// notification.
    /// </summary>
    public void UpdateFromFS(FSLabel fsLabel, System.Action OnDone)
    {
        SetRotation(fsLabel.angle);
        fsLabel.position.y = myFloor.Height;
        lPosition = fsLabel.position;
        input.SetText(fsLabel.caption);
        calculateAreaAllSections = fsLabel.calculateAreaAllSections;
        width = fsLabel.width;
        // A zero width is measured a frame later with padding; otherwise the stored width is
        // applied a frame later, once the input layout exists.
        if(Extensions.Approximately(width,0,0.000001f))
        {
            CommonHelper.WaitForFrame(delegate() 
            {
                CountWidth(true);
            });
        }
        else
        {
            CommonHelper.WaitForFrame(UpdateTextWidth);
        }
        input.textComponent.alignment = GetAlignMent(fsLabel.align);
        SetFontSize(input.textComponent, fsLabel.size);
        ResetCollider();
        input.textComponent.color = fontColor = fsLabel.color;
        ChooseColor();
        sortIndex = fsLabel.sortIndex;
        UpdateColliderPosBySorting();
        SetupOptions(fsLabel.options);
        myFloor.ApplyDrawingObjectsSortingIndex(false);
        if(OnDone != null)
        {
            OnDone();
        }
        CallOnObjectChange();
    }

    /// <summary>
    /// Offsets the collider centre by the label's sort index, so labels drawn later are hit first.
    /// </summary>
    void UpdateColliderPosBySorting()
    {
        BoxCollider c = input.gameObject.GetComponent<BoxCollider>();
        c.center = DrawingObject.GetSortedPosStatic(c.center, sortIndex, DrawingObject.GetRootDrawingObject(this.gameObject, myFloor), myFloor, c.transform);
    }

    public override bool GetFrame(out Vector3 forward, out Vector3 right, out Vector3 frameSize, out Transform trans)
    {
        if(!base.GetFrame(out forward, out right, out frameSize, out trans))
        {
            return false;
        }
        // The frame uses half of Size, with the input's up and right as its axes.
        frameSize = Size * 0.5f;
        forward = input.transform.up;
        right = input.transform.right;
        return true;
    }

    public override void UpdateFrameDirection(out Vector3 forward, out Vector3 right)
    {
        if(transform == null)
        {
            forward = Vector3.forward;
            right = Vector3.right;
        }
        forward = input.transform.up;
        right = input.transform.right;
    }
}
