/*
 * Draggable 3D handle that changes how high a window, door or other object sits above the floor.
 * Every frame, Update places it just outside the corner of the parent's footprint chosen by
 * posType, keeps it a constant size on screen, and refreshes a centimetre tooltip. Mouse down
 * records the handle's distance to the point on its forward line nearest the mouse-plane point.
 * Each OnMouseDrag turns the change in that distance into a height change, clamps it between floor
 * and wall top, and keeps the new distance as the next baseline. Hover and drag tint the handle
 * and set FUtilities.pointOnInterface.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class OverFloorOptionController : MonoBehaviour
{
	Vector3 mousePos;
	Vector3 oldPos;
	bool dragging = false;

	public ControlPositionType posType;
	public Transform myParent;
	UFWindow window;
	UFDoor	 door;

	float diff;
	float currDist;
	Text tooltip;

	void OnDestroy()
	{
		FUtilities.pointOnInterface = false;
	}

	private void OnDisable()
	{
		// Drops the cached window so that RePlaceWindow fetches it again on its next call.
		window = null;
		FUtilities.pointOnInterface = false;
	}

	IEnumerator OnMouseDown()
	{
		// Baseline for the drag: the distance from the handle to the closest point on its forward
		// line to the mouse-plane point.
		currDist = (transform.position - FUtilities.MinDistToLinePos(transform.position, transform.position + transform.forward, FUtilities.MouseRayToPlanePos)).magnitude;

		oldPos = myParent.position;
		dragging = true;

		// The tooltip copy lives until mouse up, which destroys its parent object.
		tooltip = UGlobalParameters.handler.GetTooltipCopy();

		yield return null;
	}

	void OnMouseEnter()
	{
		GetComponent<Renderer>().material.SetColor("_Color", Color.green);
		FUtilities.pointOnInterface = true;
	}

	void OnMouseExit()
	{
		// Keeps the green tint during a drag, so leaving the handle mid-drag does not reset it.
		if(!dragging)
			GetComponent<Renderer>().material.SetColor("_Color", Color.white);
		FUtilities.pointOnInterface = false;
	}

	void OnMouseUp()
	{
		GetComponent<Renderer>().material.SetColor("_Color", Color.white);
		if (tooltip != null)
		{
			Destroy(tooltip.transform.parent.gameObject);
		}

		dragging = false;
	}

	void OnMouseDrag()
	{
		// Dispatches by the parent's tag; windows and doors change their over_floor field,
		// everything else goes through SetupOverFloor.
		if (myParent.CompareTag("UFWindow"))
		{
			RePlaceWindow();
            return;
		}

        if (myParent.CompareTag("UFDoor"))
        {
            RePlaceDoor();
            return;
        }

		RePlaceObject();
	}

	void RePlaceObject()
	{
		diff =
			(transform.position -
			FUtilities.MinDistToLinePos(transform.position, transform.position + transform.forward, FUtilities.MouseRayToPlanePos)).magnitude;

		// The nearest point lies on the handle's own forward line, so the cosine is 1 or -1 and
		// only gives the change a sign. For example, height 0.5 with the baseline moving from 0.3
		// to 0.45 ahead gives 0.65.
		currDist =
			COverFloorControl.GetOF(myParent) +
			(diff - currDist) *	Mathf.Cos(Vector3.Angle(transform.forward,
			FUtilities.MinDistToLinePos(transform.position, transform.position + transform.forward, FUtilities.MouseRayToPlanePos) - transform.position) * Mathf.Deg2Rad);

		// Clamped to between 0 and wallHeight minus real height minus 0.1; for example, wall 2.7
		// and height 0.8 cap the value at 1.8.
		if (currDist < 0)
		{
			currDist = 0;
		} else if (currDist > UGlobalParameters.wallHeight - ResizeOption.GetRealSize(myParent).y - 0.1f)
		{
			currDist = UGlobalParameters.wallHeight - ResizeOption.GetRealSize(myParent).y - 0.1f;
		}

		myParent.SendMessage("SetupOverFloor", currDist, SendMessageOptions.DontRequireReceiver);

		// currDist first holds the target height and is then reset to the new distance for the
		// next frame.
		currDist = diff;
	}

	void RePlaceWindow()
	{
		if (window != null)
		{
			diff =
				(transform.position -
				FUtilities.MinDistToLinePos(transform.position, transform.position + transform.forward, FUtilities.MouseRayToPlanePos)).magnitude;
			window.over_floor += (diff - currDist) *
				Mathf.Cos(Vector3.Angle(transform.forward,
					FUtilities.MinDistToLinePos(transform.position, transform.position + transform.forward, FUtilities.MouseRayToPlanePos) - transform.position) * Mathf.Deg2Rad);
			// Windows are capped at wall height minus their height minus 0.05, a smaller margin
			// than the 0.1 used for other objects.
			if (window.over_floor < 0)
			{
				window.over_floor = 0;
			} else if (window.over_floor > UGlobalParameters.wallHeight - 0.05f - window.height)
			{
				window.over_floor = UGlobalParameters.wallHeight - 0.05f - window.height;
			}
			currDist = diff;
		} else
		{
			// The first drag frame only caches the UFWindow and movement starts on the next frame;
			// without that component the window never moves.
			window = myParent.GetComponent<UFWindow>();
		}
	}

    void RePlaceDoor()
    {
        if (door != null)
        {
            diff =
                (transform.position -
                FUtilities.MinDistToLinePos(transform.position, transform.position + transform.forward, FUtilities.MouseRayToPlanePos)).magnitude;
            door.over_floor += (diff - currDist) *
                Mathf.Cos(Vector3.Angle(transform.forward,
                    FUtilities.MinDistToLinePos(transform.position, transform.position + transform.forward, FUtilities.MouseRayToPlanePos) - transform.position) * Mathf.Deg2Rad);
            if (door.over_floor < 0)
            {
                door.over_floor = 0;
            }
            else if (door.over_floor > UGlobalParameters.wallHeight - 0.05f - door.height)
            {
                door.over_floor = UGlobalParameters.wallHeight - 0.05f - door.height;
            }
            currDist = diff;
        }
        else
        {
            // Same caching as for windows: the first frame only finds the UFDoor.
            door = myParent.GetComponent<UFDoor>();
        }
    }

	Vector3 parentSize; 
	Vector3 corner;
	Vector3 bPos;
	float conSize;

	void Update()
	{
		parentSize = ResizeOption.GetRealSize(this.myParent);
		// World length of optionControlSize pixels, found by projecting two screen points onto the
		// plane; scaling by it keeps the handle a steady size on screen.
		conSize = (FUtilities.ScreenToPointOnPlane(Vector3.zero) - FUtilities.ScreenToPointOnPlane(new Vector3(UGlobalParameters.optionControlSize, 0, 0))).magnitude;

		switch (posType)
		{
			case ControlPositionType.TopRight:
				// corner is half the footprint along right and forward (size 1 by 2 gives 0.5
				// right and 1 forward). bPos moves a quarter of conSize further out diagonally,
				// and the handle sits 0.2 above the parent.
				corner = this.myParent.position + (parentSize.x * this.myParent.right + this.myParent.forward * parentSize.z) * .5f;
				bPos = corner + (this.myParent.right + this.myParent.forward) * conSize * 0.25f;
				this.transform.position = new Vector3(bPos.x, this.myParent.position.y + 0.2f, bPos.z);
				break;
			case ControlPositionType.TopLeft:
				corner = this.myParent.position + (- parentSize.x * this.myParent.right + this.myParent.forward * parentSize.z) * .5f;
				bPos = corner + ( - this.myParent.right + this.myParent.forward) * conSize * 0.25f;
				this.transform.position = new Vector3(bPos.x, this.myParent.position.y + 0.2f, bPos.z);
				break;
			case ControlPositionType.BottomLeft:
				corner = this.myParent.position - (parentSize.x * this.myParent.right + this.myParent.forward * parentSize.z) * .5f;
				bPos = corner - (this.myParent.right + this.myParent.forward) * conSize * 0.25f;
				this.transform.position = new Vector3(bPos.x, this.myParent.position.y + 0.2f, bPos.z);
				break;
			case ControlPositionType.BottomRight:
				corner = this.myParent.position + (parentSize.x * this.myParent.right - this.myParent.forward * parentSize.z) * .5f;
				bPos = corner + (this.myParent.right - this.myParent.forward) * conSize * 0.25f;
				this.transform.position = new Vector3(bPos.x, this.myParent.position.y + 0.2f, bPos.z);
				break;
		}
		this.transform.localScale = new Vector3(conSize, 1, conSize);

		if (tooltip != null)
		{
			if (this.myParent.CompareTag ("UFWindow")) {
				if (window != null) {
					// Metres are shown as whole centimetres: 0.853 becomes "85" followed by the
					// translated unit word.
					tooltip.text = "OverFl: " + (window.over_floor * 100).ToString ("f0") + LanguageManager.GetTranslateWord ("68_santimeters");
				} 
			} else if (this.myParent.CompareTag ("UFDoor")) {
				if (door != null) {
					tooltip.text = "OverFl: " + (door.over_floor * 100).ToString ("f0") + LanguageManager.GetTranslateWord ("68_santimeters");
				}
			} else {
				// Other objects show their world Y, not COverFloorControl.GetOF, which
				// RePlaceObject uses.
				tooltip.text = "OverFl: " + (this.myParent.position.y * 100).ToString ("f0") + LanguageManager.GetTranslateWord ("68_santimeters");
			}
			// The tooltip panel follows the mouse every frame.
			tooltip.transform.parent.position = InputVCR.handler.mousePosition;
		}
	}
}
