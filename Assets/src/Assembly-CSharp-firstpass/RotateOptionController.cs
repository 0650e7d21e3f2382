/*
 * Drives a rotation handle for either one selected object or a multi-selection. A mouse press
 * starts a drag in BeginRotate, which captures undo state and, for a group, creates a temporary
 * pivot at the shared selection centre. Each drag frame turns the target by the angle the cursor
 * sweeps around the pivot. Release sends end notifications, destroys the pivot and pushes one
 * combined undo entry. LateUpdate keeps the handle in screen space next to the object's bounds,
 * and it reads its pivot, axes and sizes from the parent's SettingsOption.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RotateOptionController : MonoBehaviour
{
	public Vector3 parentSize;

	private Vector3 prevPos;

	private Vector3 mousePos;

	private Vector3 tempEulerAngle;

	private Vector3 prev;

	private List<POPObject> myObjs;

	public ControlPositionType posType;

	public Transform myParent;

	public UILines line;

	private Transform tempParent;

	private bool dragging;

	private bool isTempGroup;

	private SettingsOption sOption;

	public POPObject pobj;

	private Text tooltip;

	private Vector3 tempForward;

	private Vector3 bPos;

	private Vector3 corner;

	public void Init()
	{
		// More than one object in the 2D multi-selection switches every method into group mode.
		// For a group, rotation goes through the temporary pivot and sOption.currentRot instead of
		// the parent's own transform.
		isTempGroup = MultiselectManager.selectedObjectsList2D.Count > 1;
		sOption = myParent.GetComponent<SettingsOption>();
		if (!isTempGroup && (pobj is DimensionLine || pobj is PolygonalChain || pobj is NoteObject || pobj is DrawedTable))
		{
			base.gameObject.SetActive(value: false);
		}
		else
		{
			base.gameObject.SetActive(value: true);
		}
		// This check runs after the branch above, so DrawedTable hides the handle even when a
		// group is selected.
		if (pobj is DrawedTable)
		{
			base.gameObject.SetActive(value: false);
		}
	}

	public void OnMouseDown()
	{
		BeginRotate();
	}

	public void OnMouseUp()
	{
		EndRotate();
	}

	private void BeginRotate()
	{
		// Each object records its undo state before anything moves, so the GetUR calls in
		// EndRotate can describe the change.
		prevPos = FUtilities.MouseRayToPlanePos;
		myObjs = new List<POPObject>();
		if (isTempGroup)
		{
			myObjs.AddRange(MultiselectManager.selectedObjectsList2D);
		}
		else
		{
			myObjs.Add(myParent.GetComponent<POPObject>());
		}
		for (int i = 0; i < myObjs.Count; i++)
		{
			myObjs[i].InitURState();
		}
		tempEulerAngle = myParent.eulerAngles;
		dragging = true;
		if (isTempGroup)
		{
			// The pivot is created under the parent's parent, at the selection centre and with the
			// selection's current rotation. Group drag angles are measured against this pivot.
			tempParent = new GameObject("Temp group transform").transform;
			tempParent.SetParent(myParent.parent);
			tempParent.position = sOption.center;
			tempParent.rotation = sOption.currentRot;
			tempEulerAngle = sOption.currentRot.eulerAngles;
			for (int j = 0; j < MultiselectManager.selectedObjectsList2D.Count; j++)
			{
				if (MultiselectManager.selectedObjectsList2D[j].CanRotateInMultiselect && MultiselectManager.selectedObjectsList2D[j] is GroupControl)
				{
					MultiselectManager.selectedObjectsList2D[j].SendMessage("OnBeginRotation", SendMessageOptions.RequireReceiver);
				}
			}
		}
		else
		{
			myParent.SendMessage("OnBeginRotation", SendMessageOptions.RequireReceiver);
		}
		// Camera control is suspended for the length of the drag and restored in EndRotate.
		UGlobalParameters.controlCamera = false;
		tooltip = UGlobalParameters.handler.GetTooltipCopy();
	}

	private void EndRotate()
	{
		myParent.SendMessage("RecountSunRotation", SendMessageOptions.RequireReceiver);
		if (isTempGroup)
		{
			for (int i = 0; i < MultiselectManager.selectedObjectsList2D.Count; i++)
			{
				if (MultiselectManager.selectedObjectsList2D[i] is GroupControl)
				{
					MultiselectManager.selectedObjectsList2D[i].SendMessage("OnEndRotation", SendMessageOptions.RequireReceiver);
				}
				MultiselectManager.selectedObjectsList2D[i].BroadcastMessage("UpdateSizes", SendMessageOptions.RequireReceiver);
			}
			Object.Destroy(tempParent.gameObject);
		}
		else
		{
			myParent.SendMessage("OnEndRotation", SendMessageOptions.RequireReceiver);
		}
		// myObjs is null only if BeginRotate has never run. Null undo results are skipped, and one
		// URList lets a single undo reverse the rotation of every object.
		if (myObjs != null)
		{
			List<ICommand> list = new List<ICommand>();
			for (int j = 0; j < myObjs.Count; j++)
			{
				myObjs[j].UpdateMyRoom();
				FUtilities.AddIfNotNull(list, myObjs[j].GetUR());
				myObjs[j].UpdateMyGroupIfExist();
			}
			if (list.Count > 0)
			{
				UndoRedo.InsertIntoUndoRedo(new URList(LanguageManager.GetTranslateWord("undo.object.rotate"), list)
				{
					proceedInOneFrame = true
				});
			}
		}
		dragging = false;
		DestroyTooltip();
		UGlobalParameters.controlCamera = true;
	}

	public void OnMouseDrag()
	{
		if (isTempGroup)
		{
			// Both cursor offsets are flattened onto the horizontal plane around the pivot, and
			// the cross product's Y gives the turn direction. For example, from (0,0,1) to (1,0,0)
			// gives cross y = +1 and an angle of +90°.
			Vector3 from = prevPos - tempParent.position;
			from.y = 0f;
			Vector3 to = FUtilities.MouseRayToPlanePos - tempParent.position;
			to.y = 0f;
			tempEulerAngle += Quaternion.FromToRotation(from, to).eulerAngles;
			tempParent.eulerAngles = FUtilities.ClampVector(tempEulerAngle, 5f);
			// sOption.currentRot still holds last frame's rotation here, so this is only this
			// frame's change. RotateMultiselectByAngle then stores the new rotation for the next
			// frame.
			float angle = Quaternion.Angle(tempParent.rotation, sOption.currentRot) * Mathf.Sign(Vector3.Cross(from, to).y);
			RotateMultiselectByAngle(angle);
			prevPos = FUtilities.MouseRayToPlanePos;
			return;
		}
		Vector3 from2 = prevPos - myParent.position;
		// In single mode the offsets are scaled by the Ycoef and Zcoef values from SettingsOption
		// before the rotation between them is computed.
		from2 = new Vector3(from2.x, from2.y * sOption.Ycoef, from2.z * sOption.Zcoef);
		Vector3 to2 = FUtilities.MouseRayToPlanePos - myParent.position;
		to2 = new Vector3(to2.x, to2.y * sOption.Ycoef, to2.z * sOption.Zcoef);
		tempEulerAngle += Quaternion.FromToRotation(from2, to2).eulerAngles;
		myParent.eulerAngles = FUtilities.ClampVector(tempEulerAngle, 5f);
		myParent.SendMessage("UpdateSizes", SendMessageOptions.RequireReceiver);
		prevPos = FUtilities.MouseRayToPlanePos;
	}

	private void RotateMultiselectByAngle(float angle)
	{
		sOption.currentRot = tempParent.rotation;
		for (int i = 0; i < MultiselectManager.selectedObjectsList2D.Count; i++)
		{
			if (MultiselectManager.selectedObjectsList2D[i].CanRotateInMultiselect)
			{
				MultiselectManager.selectedObjectsList2D[i].RotateThisAround(tempParent.position, Vector3.up, angle);
			}
		}
	}

	/// <summary>
	/// Runs a whole press-turn-release cycle in one call, so a programmatic turn gets the same
	/// notifications and undo entry as a mouse drag. It relies on the temporary pivot that
	/// BeginRotate creates in group mode.
	/// </summary>
	public void Rotate(float angle)
	{
		BeginRotate();
		RotateMultiselectByAngle(angle);
		EndRotate();
	}

	public void OnMouseEnter()
	{
		FUtilities.pointOnInterface = true;
	}

	public void OnMouseExit()
	{
		FUtilities.pointOnInterface = false;
	}

	private void OnDisable()
	{
		// Clearing the flag here and in OnDestroy stops pointOnInterface from staying true when
		// the handle disappears under the cursor without an exit event.
		FUtilities.pointOnInterface = false;
		DestroyTooltip();
	}

	private void DestroyTooltip()
	{
		// Unity's overloaded comparison treats a destroyed object as null, so later calls after
		// the tooltip container is destroyed skip this.
		if (null != tooltip)
		{
			Object.Destroy(tooltip.transform.parent.gameObject);
		}
	}

	private void OnDestroy()
	{
		FUtilities.pointOnInterface = false;
	}

	private void LateUpdate()
	{
		if (dragging)
		{
			PlanObjectGUI.handler.UpdateStrings();
		}
		parentSize = sOption.boundsSize;
		Vector3 rotationAxis;
		string text;
		// The Y working axis swaps the bounds' Y and Z and shows the Z Euler angle; otherwise the
		// Y angle is shown.
		if (sOption.workingAxisIs_Y)
		{
			rotationAxis = sOption.up;
			text = (isTempGroup ? sOption.currentRot.eulerAngles.z.ToString("f0") : myParent.transform.eulerAngles.z.ToString("f0"));
		}
		else
		{
			rotationAxis = sOption.forward;
			text = (isTempGroup ? sOption.currentRot.eulerAngles.y.ToString("f0") : myParent.transform.eulerAngles.y.ToString("f0"));
		}
		if (sOption.workingAxisIs_Y)
		{
			parentSize = new Vector3(sOption.boundsSize.x, sOption.boundsSize.z, sOption.boundsSize.y);
		}
		Vector3 screenAxis;
		switch (posType)
		{
		case ControlPositionType.TopRight:
			corner = sOption.center + (parentSize.x * sOption.right + sOption.forward * parentSize.z) * 0.5f;
			bPos = corner + (sOption.right + sOption.forward) * SettingsOption.conSize * 0.5f;
			break;
		case ControlPositionType.TopLeft:
			corner = sOption.center + (-parentSize.x * sOption.right + sOption.forward * parentSize.z) * 0.5f;
			bPos = corner + (-sOption.right + sOption.forward) * SettingsOption.conSize * 0.5f;
			break;
		case ControlPositionType.BottomLeft:
			corner = sOption.center - (parentSize.x * sOption.right + sOption.forward * parentSize.z) * 0.5f;
			bPos = corner - (sOption.right + sOption.forward) * SettingsOption.conSize * 0.5f;
			break;
		case ControlPositionType.BottomRight:
			corner = sOption.center + (parentSize.x * sOption.right - sOption.forward * parentSize.z) * 0.5f;
			bPos = corner + (sOption.right - sOption.forward) * SettingsOption.conSize * 0.5f;
			break;
		case ControlPositionType.UpForward:
			// UpForward puts the anchor half the depth along the rotation axis from the centre.
			// For example, a depth of 2 gives 1 unit. The other cases use a box corner pushed out
			// diagonally by half of conSize.
			corner = sOption.center + rotationAxis * (parentSize.z * 0.5f);
			bPos = corner;
			break;
		}
		float z = (sOption.workingAxisIs_Y ? base.transform.lossyScale.z : base.transform.lossyScale.y);
		// Projecting the anchor and the anchor plus the axis gives the axis direction on screen.
		// The handle then sits 29 pixels along that direction, scaled by the handle's own scale.
		screenAxis = CCamera.current.WorldToScreenPoint(bPos + rotationAxis) - CCamera.current.WorldToScreenPoint(bPos);
		Vector3 screenDirection = screenAxis.normalized;
		bPos = CCamera.current.WorldToScreenPoint(bPos) + screenDirection * 29f * z;
		bPos = new Vector3(bPos.x, bPos.y, bPos.z * sOption.Zcoef + sOption.Ycoef);
		base.transform.position = bPos;
		line.points[0] = base.transform.InverseTransformPoint(bPos);
		// The connecting line runs from the handle to the projected anchor, in the handle's local
		// space.
		line.points[1] = base.transform.InverseTransformPoint(CCamera.current.WorldToScreenPoint(sOption.center + rotationAxis * parentSize.z * 0.5f));
		line.Recalc();
		if (null != tooltip)
		{
			// Code point 176 is the degree sign.
			tooltip.text = LanguageManager.GetTranslateWord("angle") + ": " + text + char.ConvertFromUtf32(176);
			tooltip.transform.parent.position = InputVCR.handler.mousePosition;
		}
	}
}
