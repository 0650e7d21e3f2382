/*
 * Drag handle that resizes a door or window hole's width in the 2D view. OnMouseDown records the
 * size and position, disables camera control and takes the width limit from the largest of three
 * wall lengths. OnMouseDrag converts mouse movement to the parent's local x, clamps the width
 * between 0.1 and that limit and applies it to the hole. OnMouseUp records undo, marks the wall
 * for rebuilding and removes the tooltip. Update keeps the handle on its corner in screen space
 * and shows the width.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
/**	Resize options in 2D view.
 */
public class WidthOptionController : MonoBehaviour
{
	Vector3 prevPos;
	Vector3 temp;

	bool dragging;
	float maxWidth;
	public Transform myParent;
	public UFHole uHole;

	public ControlPositionType posType;

	Vector3 currScale;
	Vector3 mousePos;
	Vector3 oldSize;
	Vector3 oldPos;

	public void SetParent(Transform _p)
	{
		this.myParent = _p;
		this.myParent = _p;
		// Caches the parent's real size so the tooltip has a value before any drag.
		this.currScale = ResizeOption.GetRealSize(this.myParent);
	}
	Text tooltip;
	public void OnMouseDown()
	{
		this.StartCoroutine(this.OnMouseDownIE());
	}
	System.Collections.IEnumerator OnMouseDownIE()
	{
		if (this.uHole != null)
		{
			this.uHole.InitURState();
		}
		this.prevPos = FUtilities.MouseRayToPlanePos;
		this.oldSize = ResizeOption.GetRealSize(this.myParent);
		this.oldPos = this.myParent.position;
		this.dragging = true;
		UGlobalParameters.controlCamera = false;
		UFDoor door = myParent.GetComponent<UFDoor>();

		tooltip = UGlobalParameters.handler.GetTooltipCopy();

		if (door != null)
		{
			// When the parent is neither a door nor a window, maxWidth keeps whatever value it had
			// before.
			this.maxWidth = Mathf.Max(Mathf.Max(door.myWall.length, door.myWall.length1), door.myWall.length2);
			yield break;
		}
		UFWindow window = this.myParent.GetComponent<UFWindow>();
		if (window != null)
		{
			this.maxWidth = Mathf.Max(Mathf.Max(window.myWall.length, window.myWall.length1), window.myWall.length2);
			yield break;
		}

		yield break;
	}

	public void OnMouseUp()
	{
		if (this.uHole != null)
		{
			// InitURState at mouse down and GetUR here bracket the drag as one undo step.
			UndoRedo.InsertIntoUndoRedo(this.uHole.GetUR());
			this.uHole.myWall.NeedReduild3D = true;
		}
		if (tooltip != null)
		{
			// The tooltip copy sits under its own parent object, which is destroyed to remove it.
			Destroy(tooltip.transform.parent.gameObject);
		}



		this.dragging = false;
		UGlobalParameters.controlCamera = true;
		this.currScale = ResizeOption.GetRealSize(this.myParent);
	}

	public void OnMouseDrag()
	{
		if (dragging)
		{
			PlanObjectGUI.handler.UpdateStrings();
		}
		Vector3 mousePos = FUtilities.MouseRayToPlanePos;
		Vector3 diff = mousePos - this.prevPos;
		this.temp = this.myParent.InverseTransformDirection(diff);
		// On left handles, dragging left should widen the hole. Example: width 0.9 and a local
		// move of -0.1 on TopLeft give 1.0.
		if (posType == ControlPositionType.BottomLeft || posType == ControlPositionType.TopLeft)
		{
			this.temp.x = -this.temp.x;
		}

		this.currScale = ResizeOption.GetRealSize(this.myParent);

		this.temp = new Vector3(this.currScale.x + this.temp.x, this.currScale.y, this.currScale.z);
		if (this.temp.x < 0.1F)
		{
			this.temp = new Vector3(0.1F, this.temp.y, this.temp.z);
		}
		else if (this.temp.x > this.maxWidth)
		{
			this.temp = new Vector3(this.maxWidth, this.temp.y, this.temp.z);
		}
		// Half the drag is used because one edge moves, so the hole's midpoint shifts by half the
		// movement.
		this.uHole.CalculateStartDist(myParent.transform.position + diff*0.5f);
		DI_Point = myParent.transform.position + diff*0.5f;
		this.uHole.SetupSize(this.temp );
		this.prevPos = mousePos;
	}


	Vector3 DI_Point = Vector3.zero;
	void OnDrawGizmos()
	{
		Gizmos.DrawSphere(DI_Point, 0.1f);
	}

	Vector3 bPos;
	Vector3 parentSize;
	Vector3 corner;
	void Update()
	{
		this.parentSize = ResizeOption.GetRealSize(this.myParent);

		// Each case offsets the parent position by half the size along ± right and ± forward. For
		// example, size (1,_,0.2) at TopRight lands at right×0.5 + forward×0.1.
		switch (this.posType)
		{
			case ControlPositionType.TopRight:
				this.corner = this.myParent.position + (myParent.right * this.parentSize.x + this.myParent.forward * this.parentSize.z) * 0.5F;
				this.bPos = this.corner;
				break;
			case ControlPositionType.TopLeft:
				this.corner = this.myParent.position + (-myParent.right * this.parentSize.x + this.myParent.forward * this.parentSize.z) * 0.5F;
				this.bPos = this.corner;
				break;
			case ControlPositionType.BottomLeft:
				this.corner = this.myParent.position - (myParent.right * this.parentSize.x + this.myParent.forward * this.parentSize.z) * 0.5F;
				this.bPos = this.corner;
				break;
			case ControlPositionType.BottomRight:
				this.corner = this.myParent.position + (myParent.right * this.parentSize.x - this.myParent.forward * this.parentSize.z) * 0.5F;
				this.bPos = this.corner;
				break;
		}
		this.bPos = CCamera.current.WorldToScreenPoint(this.bPos);
		this.transform.position = this.bPos;
		// dir is the on-screen direction of the parent's forward; the handle's up is set opposite
		// to it.
		Vector3 dir = (CCamera.current.WorldToScreenPoint(corner + myParent.forward) - bPos).normalized;
		this.transform.rotation = Quaternion.LookRotation(Vector3.forward, -dir);
		if (tooltip != null)
		{
			// currScale is refreshed during drags and on release, so the tooltip follows the
			// current width and the mouse position.
			tooltip.text = "x: " + FUtilities.FloatToString(currScale.x, "f2", true, "#0.###") + MetricSystemManager.NumEnding;
			tooltip.transform.parent.position = InputVCR.handler.mousePosition;

		}
	}
}
