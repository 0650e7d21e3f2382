/*
 * Draws a plan note: a leader line from anchor point p1 to elbow p2, a shelf line running sideways
 * from p2 under an editable TextMeshPro field, and an arrow, line or square marker at p1.
 * UpdatePosition rebuilds all of this geometry and the hit colliders from p1, p2 and the measured
 * text size. UpdateParams applies font and line styling first and then calls UpdatePosition and
 * UpdateMyRoom. Most text and style setters hand UpdateParams to CommonHelper.WaitForFrame instead
 * of calling it directly. State goes out through SerializeToFS and comes back through
 * UpdateFromFS, which both loading and cloning use. OnRoomChecker reports which floor object lies
 * under its transform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NoteObject : DrawingObject
{
	public UI3DLine L1;
	public UI3DLine L2;
	public TMP_InputField input;
	public RectTransform a1;
	public int p1Type;
	public Vector3 normal;
	public bool flipText;
	public ContentSizeFitter fitter;
	public BoxCollider textCollider;
	public BoxCollider l1Col;
	public BoxCollider l2Col;
	/// <summary>
	/// Set in Unselect to a serialized snapshot of the note that was just deselected.
	/// </summary>
	public static FSNoteObject LastSelectedNoteObject { get; private set; }
	public TMP_Text text
	{
		get { return input.textComponent; }
	}
	private Vector2 textBounds;
	private Vector3 tempEul;
	/// <summary>
	/// Converts p1Type to a dropdown index and is the inverse of ListTypeIndexToType: square maps
	/// to 2, and 2 maps back to square. Unknown types fall back to 0, which is arrow.
	/// </summary>
	public int P1TypeUIIndex
	{
		get
		{
			switch (p1Type)
			{
				case (int)DrawingTypeHint.arrow:
					return 0;
				case (int)DrawingTypeHint.line:
					return 1;
				case (int)DrawingTypeHint.square:
					return 2;
				default:
					return 0;
			}
		}
	}
	public override string SuperTypeAlias
	{
		get { return "drawings"; }
	}
	public override bool IsOutOfLimit
	{
		get
		{
			if (SpaceLimiter.OutOfLimit(P1W, false))
				return true;
			if (SpaceLimiter.OutOfLimit(P2W, false))
				return true;
			return false;
		}
	}
	public override Bounds BBounds
	{
		get
		{
			return FUtilities.GetBoundsByColliders(gameObject);
		}
	}

	/// <summary>
	/// Unlike BBounds, which takes every collider under the object, this is the union of only the
	/// text collider and the two line colliders.
	/// </summary>
	public override Bounds realBounds
	{
		get
		{
			Bounds b = textCollider.bounds;
			b.Encapsulate(l1Col.bounds);
			b.Encapsulate(l2Col.bounds);
			return b;
		}
	}
	void SetSortingIndex(int val)
	{
		sortIndex = val;
		UpdateColliderPosBySorting();
	}

	/// <summary>
	/// The fitter is switched off while font size, colour and marker type change, and switched back
	/// on before UpdatePosition measures the text.
	/// </summary>
	public void UpdateParams()
	{

		fitter.enabled = false;
		if (input != null)
		{
			input.textComponent.fontSize = fontSize;
			input.textComponent.color = fontColor;
		}
		UpdateLineColor();
		UpdatePointTypes(a1, p1Type);
		fitter.enabled = true;
		UpdatePosition();
		UpdateMyRoom();
	}
	void UpdateLineColor()
	{
		if (lineGraphics != null)
			for (int i = 0; i < lineGraphics.Count; i++)
				if (lineGraphics[i] != null)
					lineGraphics[i].color = lineColor;
	}
	public override int ListTypeIndexToType(int listIndex)
	{
		switch (listIndex)
		{
			case 0:
				return (int)DrawingTypeHint.arrow;
			case 1:
				return (int)DrawingTypeHint.line;
			case 2:
				return (int)DrawingTypeHint.square;
			default:
				return (int)DrawingTypeHint.arrow;
		}
	}
	/// <summary>
	/// End of the shelf line: start at P2W and move along world X by the text width. Cross(forward,
	/// d).y equals d.x, so the shelf runs the way p2 lies from p1. Example: p1 (0,0,0), p2 (2,0,1),
	/// width 1.5 gives (3.5,0,1). A p2 to the left of p1 sends the shelf left.
	/// </summary>
	public Vector3 P3W
	{
		get { return P2W + Vector3.right * textBounds.x * Mathf.Sign(Vector3.Cross(Vector3.forward, p2.pos - p1.pos).y); }
	}
	public Vector3 P3Local
	{
		get { return transform.InverseTransformPoint(P3W); }
	}

	void Start()
	{
		GetComponentInChildren<TMP_SelectionCaret>().raycastTarget = false;
	}

	/// <summary>
	/// Width is the rendered text width times lossyScale.x plus 0.025 padding. Height uses
	/// preferredHeight, also scaled by lossyScale.x.
	/// </summary>
	public override void UpdatePosition()
	{
		transform.localPosition = Root2DObject.transform.InverseTransformPoint(pointsCenter);
		var forward = this.forward;
		textBounds.x = input.textComponent.bounds.size.x * input.transform.lossyScale.x + 0.025f;
		textBounds.y = input.textComponent.preferredHeight * input.transform.lossyScale.x;
		L1.point1 = P1Local;
		L1.point2 = P2Local;
		L1.Recalc();
		L2.point1 = P2Local;
		L2.point2 = P3Local;
		L2.Recalc();
		a1.localPosition = P1Local;
		// Centres the text over the shelf and pushes it along local forward by half its height
		// plus indentText, or the other way when flipText is set. It also lifts it 0.001 per
		// sibling index so overlapping notes stack by hierarchy order.
		input.transform.localPosition = Vector3.Lerp(P2Local, P3Local, 0.5f) + Vector3.forward*(textBounds.y*0.5f+indentText)*(flipText?-1:1)+Vector3.up*0.001f*transform.GetSiblingIndex();
		textCollider.center = new Vector3(input.textComponent.bounds.center.x, 0, textCollider.center.z);
		textCollider.size = new Vector3(text.preferredWidth, text.preferredHeight, 0.1f);
		// Line collider thickness of 20 screen pixels in world units: with scale 1, orthographic
		// size 10 and a 1000 px screen, lw = 0.2.
		var lw = 20.0f * GLobalUI.GlobalUIScale * CCamera.current.orthographicSize / Screen.height;
		l1Col.transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
		l1Col.size = new Vector3((P1W - P2W).magnitude, 0, lw);
		l1Col.transform.localPosition = Vector3.Lerp(L1.point1, L1.point2, 0.5f);
		l2Col.size = new Vector3(textBounds.x, 0, lw);
		l2Col.transform.localPosition = Vector3.Lerp(L2.point1, L2.point2, 0.5f);
		a1.rotation = Quaternion.LookRotation(Vector3.up, -forward);
	}
	/// <summary>
	/// Casts down from 1 unit above p1, up to 100 units, on the "floor" layer. A room on a
	/// different floor id is rejected, and a miss also clears myRoom.
	/// </summary>
	public override void UpdateMyRoom()
	{
		if (transform == null)
			return;
		RaycastHit hit;
		if (Physics.Raycast(p1.pos + Vector3.up, -Vector3.up, out hit, 100f, 1<<LayerMask.NameToLayer ("floor")))
		{
			Room r = CUtility.GetPOPObject(hit.collider.gameObject) as Room;
			if (r!=null && r.myFloor!=null && r.myFloor.id!=myFloor.id)
				r = null;
			myRoom = r;
		}
		else
			myRoom = null;
	}
	/// <summary>
	/// Offsets the collider centres by sort index. UpdatePosition then resets the text collider's x
	/// and y but keeps its z, and it leaves the line collider centres alone.
	/// </summary>
	public void UpdateColliderPosBySorting()
	{
		textCollider.center = GetSortedPos(textCollider.center, textCollider.transform);
		l1Col.center = GetSortedPos(l1Col.center, l1Col.transform);
		l2Col.center = GetSortedPos(l2Col.center, l2Col.transform);

		UpdatePosition();
	}
	#region MS
	void MSSetLabelSize(int _size)
	{
		fontSize = _size;
		input.textComponent.fontSize = fontSize;

		CommonHelper.WaitForFrame(UpdateParams);
	}

	void MSAddSqaureMeterToText()
	{
		input.SetText(input.text+" м²");
		CommonHelper.WaitForFrame(UpdateParams);
	}

	public void MSSetTextAligment(int al)
	{
		input.textComponent.alignment = LabelControl.GetAlignMent(al);
		CommonHelper.WaitForFrame(UpdateParams);
	}

	/// <summary>
	/// Unlike the other setters, this calls UpdateParams right away.
	/// </summary>
	void MSSetLeftArrowType(int typeListIndex)
	{
		p1Type = ListTypeIndexToType(typeListIndex);
		UpdateParams();
	}
	public void MSSetNoteText(string _text)
	{
		input.SetText(_text);
		CommonHelper.WaitForFrame(UpdateParams);
	}

	void MSFlipNoteText(bool _flip)
	{
		flipText = _flip;
		CommonHelper.WaitForFrame(UpdateParams);
	}
	#endregion MS

	/// <summary>
	/// When this note is the selected object, the text is also mirrored into the settings panel's
	/// main field.
	/// </summary>
	public void OnChangeText(string _value)
	{
		MSSetNoteText(_value);
		if (PlanObjectGUI.SelectedPOBJ == this)
		{
			PlanObjectGUI.handler.noteObjectUIModule.i_main.SetText(_value);
		}
	}

	/// <summary>
	/// Pairs with CheckAddUR in OnEndEdit, so one editing session is bracketed for undo/redo.
	/// </summary>
	public void OnSelectInput()
	{
		InitURState();
	}

	public void OnEndEdit(string _value)
	{
		CheckAddUR();
	}
	#region POPObject
	#region Drag
	/// <summary>
	/// Coroutine for dragging point _p. Snaps come from other drawing points on the floor plus this
	/// note's other end. While mouse button 0 is held, any snap position outside SpaceLimiter is
	/// skipped and the point stays put. Snaps are cleared on release.
	/// </summary>
	public IEnumerator OnDrag(FSPolyLinePoint _p)
	{
		SnapsManager.CreateSnaps(myFloor, DrawingManager.GetOtherIndentPoints(null, false,this,myFloor).ToArray());
		SnapsManager.AddGlobalPoint(_p == p1 ? p2.pos : p1.pos);
		while (InputVCR.handler.GetMouseButton(0))
		{
			Vector3 pos = SnapsManager.GetSnapPoint();
			if (!SpaceLimiter.OutOfLimit(pos))
				_p.pos = pos;
			yield return true;
			UpdatePosition();
		}
		SnapsManager.ClearSnaps();
	}
	#endregion Drag
	public override void MoveToWorldPosition(Vector3 pos)
	{
		base.MoveToPosition(pos);
		UpdatePosition();
	}
	public override void ShiftWorldPosition(Vector3 _shift)
	{
		base.ShiftPosition(_shift);
		UpdatePosition();
	}
	/// <summary>
	/// View-only flats get only the base selection. The note controls and input focus appear only
	/// when this is the sole selected object.
	/// </summary>
	public override void Select()
	{
		base.Select();
		if (myFloor.myFlat.ViewOnly)
			return;

		text.raycastTarget = true;
		PlanObjectGUI.ShowSettingsFor(this);
		if (MultiselectManager.SelectedOnlyContains(this))
		{
			UGlobalParameters.handler.dimLineControlDrawer.ShowNoteControls(this);
			input.interactable = true;
			input.Select();
		}
	}

	public override void SelectMS()
	{
		if (MouseModeManager.currentMode != MouseMode.SelectAndMove)
			return;
		if (myFloor.myFlat.ViewOnly)
			return;

		UGlobalParameters.handler.dimLineControlDrawer.HideNoteControls(this);
		base.SelectMS();

	}
	public override void UnselectMS()
	{
		base.UnselectMS();
	}
	public override void Unselect()
	{
		input.interactable = false;
		text.raycastTarget = false;

		base.Unselect();
		UGlobalParameters.handler.dimLineControlDrawer.HideNoteControls(this);
		LastSelectedNoteObject = SerializeToFS();
	}

	public override void DestroyThis()
	{
		base.DestroyThis();
		myFloor.RemoveNoteObject(this);
		if (MultiselectManager.Selected == this)
			MultiselectManager.Unselect();
		Destroy(gameObject);
	}

	/// <summary>
	/// Records an unselect command if this note is selected, then the removal, and only then
	/// destroys it.
	/// </summary>
	public void DestroyThisMan()
	{
		if (MultiselectManager.Selected == this)
			UndoRedo.InsertIntoUndoRedo(new URUnSelectObject(this));
		UndoRedo.InsertIntoUndoRedo(new URRemovePOPObj(this));
		DestroyThis();
	}

	void OnEnable()
	{
		ResourceCollector.OnFreeResourceDone += OnFreeResourceDone;
	}

	void OnDestroy()
	{
		ResourceCollector.OnFreeResourceDone -= OnFreeResourceDone;
	}

	/// <summary>
	/// Toggles the text component off and on once resource freeing is done. It does nothing if the
	/// component is already gone.
	/// </summary>
	void OnFreeResourceDone()
	{
		if (input.textComponent == null)
			return;
		input.textComponent.enabled = false;
		input.textComponent.enabled = true;
	}

	/// <summary>
	/// The new note is taken from the flat's current floor. A zeroed id makes UpdateFromFS allocate
	/// a new id, and createNewPoints gives the clone its own point objects. The coroutine waits for
	/// the onDone signal, then calls callback and urAction with pobj whatever its value.
	/// </summary>
	public override IEnumerator OnlyCloneThis(Vector3 pos, Vector3 eul, Action<POPObject> callback, Action<List<ICommand>> urAction = null)
	{
		NoteObject pobj = myFloor.myFlat.currentFloor.AddNoteObject((int)DrawingTypeHint.arrow);
		if (pobj!=null)
		{
			bool end = false;
			FSNoteObject data = SerializeToFS();
			data.id = 0;
			pobj.UpdateFromFS(data, () => { end = true; }, true);

			while (!end)
				yield return null;
		}
		if (callback!=null)
			callback(pobj);

		if (urAction!=null)
			urAction(new List<ICommand>(){new URAddPOPObj(pobj)});
	}
	/// <summary>
	/// Copies only styling, marker type and alignment, not text or points.
	/// </summary>
	public void CopyFrom(NoteObject _n)
	{
		if (_n == null)
			return;
		lineColor = _n.lineColor;
		fontColor = _n.fontColor;
		p1Type = _n.p1Type;
		fontSize = _n.fontSize;
		input.textComponent.alignment = _n.input.textComponent.alignment;
		UpdateParams();
	}

	public override void RotateThisAround(Vector3 _center, Vector3 _axis, float _angle)
	{
		p1.pos = Quaternion.AngleAxis(_angle, _axis) * (p1.pos - _center) + _center;
		p2.pos = Quaternion.AngleAxis(_angle, _axis) * (p2.pos - _center) + _center;
		UpdatePosition();
	}

	/// <summary>
	/// Rotates by the change in eul.y since the last call: tempEul.y 30 followed by eul.y 45 turns
	/// the note by 15 degrees, and then tempEul is updated.
	/// </summary>
	public override void RotateByPlan(Vector3 pos, Vector3 eul, Vector3 direction, float an)
	{
		RotateThisAround(Center, direction, eul.y - tempEul.y);
		MoveToPosition(new Vector3(pos.x, transform.localPosition.y, pos.z));
		UpdateParams();
		tempEul = eul;
	}

	void MirrorThisAroundCenter(Vector3 center, Vector3 axis)
	{
		p1.pos = ReflectPointOverAxis(p1.pos, center, axis);
		p2.pos = ReflectPointOverAxis(p2.pos, center, axis);
		UpdateParams();
	}

	/// <summary>
	/// Vector3.Reflect treats axis as the normal of the mirror plane through center, not as the
	/// line to mirror across.
	/// </summary>
	Vector3 ReflectPointOverAxis(Vector3 point, Vector3 center, Vector3 axis)
	{
		Vector3 projectedPoint = Vector3.Reflect(point - center, axis.normalized);
		return center + projectedPoint;
	}

	/// <summary>
	/// Each point moves by twice its offset to pointCenter along normal, mirroring it across that
	/// plane. For example, normal +X, center x 5, point x 2: 2 + 2*3 = 8. The text side flips
	/// unless normal is within about 0.995 of +X.
	/// </summary>
	public override void FlipByPlan(Vector3 pointCenter, Vector3 normal, bool skipInGroup = true)
	{
		if (inGroup && skipInGroup)
			return;
		p1.pos += 2f * Vector3.Project(pointCenter - p1.pos, normal);
		p2.pos += 2f * Vector3.Project(pointCenter - p2.pos, normal);
		
		if (Vector3.Dot(normal, Vector3.right) < 0.995f)
			flipText = !flipText;
		CommonHelper.WaitForFrame(UpdateParams);
	}
	#endregion POPObject

	public override string Serialize()
	{
		return JSON.JsonEncodeH(SerializeToFS().CreateHNoteObject());
	}

	public FSNoteObject SerializeToFS()
	{
		return new FSNoteObject
		{
			lineColor = lineColor,
			fontColor = fontColor,
			p1Type = p1Type,
			fontSize = fontSize,
			p1 = p1,
			p2 = p2,
			id = id,
			text = XmlParser.CleanInvalidXmlChars(input.text),
			flipText = flipText,
			textAlign = (int)input.textComponent.alignment,
			sortIndex = sortIndex,
			options = GetOptions()
		};
	}

	public override void Deserialize(string data, System.Action OnDone, List<string> ids = null)
	{	
		UpdateFromFS(new FSNoteObject(JSON.JsonDecodeH(data)),OnDone);
	}

	/// <summary>
	/// An id of 0 allocates a new one. createNewPoints copies the points instead of sharing them.
	/// The lambda given to WaitForFrame reads sortIndex, which is only assigned after the lambda is
	/// passed. _onDone is called inside this method, after the lambda has been handed off.
	/// </summary>
	public void UpdateFromFS(FSNoteObject _d, Action _onDone = null, bool createNewPoints = false)
	{
		id = _d.id != 0 ? _d.id : AllocateId;
		lineColor = _d.lineColor;
		fontColor = _d.fontColor;
		p1Type = _d.p1Type;
		p1 = createNewPoints? new FSPolyLinePoint(_d.p1) : _d.p1;
		p2 = createNewPoints ? new FSPolyLinePoint(_d.p2) : _d.p2;
		fontSize = _d.fontSize;
		flipText = _d.flipText;
		input.textComponent.alignment = (TextAlignmentOptions)_d.textAlign;
		input.SetText(_d.text);
		input.textComponent.fontSize = fontSize;
		CommonHelper.WaitForFrame(() =>
		{
			UpdateParams();
			UpdateColliderPosBySorting();
			myFloor.ApplyDrawingObjectsSortingIndex(false);
		});
		sortIndex = _d.sortIndex;
		SetupOptions(_d.options);
		if (_onDone != null)
			_onDone();

		CallOnObjectChange();
	}
}

/// <summary>
/// Once a second, casts a ray 10000 units down from the transform on the "floor" layer. The static
/// callback, shared by every instance, fires only when the hit object differs from the last hit. A
/// miss leaves the last hit in place, so returning to the same floor does not fire again.
/// </summary>
public class OnRoomChecker : MonoBehaviour
{
	public delegate void OnRoomCheckCallback(GameObject newGO, GameObject oldGO);

	public static OnRoomCheckCallback callback;

	IEnumerator Start()
	{
		GameObject oldGO = null;
		while (enabled)
		{
			RaycastHit hit;
			if (Physics.Raycast(new Ray(transform.position, -Vector3.up), out hit, 10000, 1 << LayerMask.NameToLayer("floor")))
			{
				GameObject go = hit.collider.gameObject;
				if (go != oldGO)
				{
					if (callback != null)
						callback(go, oldGO);
					oldGO = go;
				}
			}
			yield return new WaitForSeconds(1);
		}
	}
}
