/*
 * Handle that flips a door's opening direction by dragging. Start keeps the handle only for a door
 * whose opObject has a doorPoint with a nonzero offset, and takes invX and invY from the signs of
 * that offset. When idle, Update keeps the handle on the door point projected to the screen. A
 * mouse press starts a coroutine that drags a hidden copy of the door's transform. The copy's
 * mirror and facing come from cross products with the vector to the mouse-plane point, and are
 * encoded as bits of an open type. On release, a changed type is committed through MSSetDoorsType
 * and the wall is marked for a 3D rebuild.
 */
using UnityEngine;
using System.Collections;

public class OpenDirectOptionController : MonoBehaviour 
{
	Vector3 currScale;
	Vector3 mousePos;

	public ControlPositionType posType;
	public Transform myParent;
	bool dragging = false;

	UFDoor	ud;

	public bool invX = false;
	public bool invY = false;

	Vector3 bPos;
	Vector3 parentSize;
	Vector3 corner;

	void Start()
	{
		// Stays disabled through the checks, so Update never positions a handle that is about to
		// be destroyed.
		this.enabled = false;

		ud = this.myParent.GetComponent <UFDoor>();

		if (!ud || !ud.opObject)
		{
            Destroy(gameObject);
            return;
		}

		if (ud.opObject.doorPoint == null)
		{
			Destroy(gameObject);
			return;
		}
		
		if (ud.opObject.doorPoint.fX == 0 && ud.opObject.doorPoint.fY == 0)
		{
			Destroy(gameObject);
			return;
		}

		this.enabled = true;

		invX = (ud.opObject.doorPoint.fX < 0);
		invY = (ud.opObject.doorPoint.fY < 0);
	}

	public void OnMouseDown()
	{	
		// Camera control is off for the duration of the drag and comes back in OnMouseUp.
		UGlobalParameters.controlCamera = false;
		dragging = true;
		StartCoroutine (OnMouseDrag1 ());
	}

	public void OnMouseUp()
	{
		dragging = false;
		UGlobalParameters.controlCamera = true;
	}

	private IEnumerator OnMouseDrag1()
	{
		dragging = true;

		int ot = ud.openType;
		int oldType = ud.openType;
		int prevOT = ud.openType;

		Vector3 saveScale = myParent.localScale;
		Vector3 saveForward = myParent.forward;

		//Creating temp object to not change correct MURs. 

		Transform tempGO = new GameObject ("Temp").transform;
		// The copy repeats the door's local position, rotation and scale under the same parent, is
		// hidden and unsaved, and is destroyed after the loop.
		tempGO.gameObject.hideFlags = HideFlags.HideAndDontSave;
		tempGO.parent = myParent.parent;
		tempGO.localPosition = myParent.localPosition;
		tempGO.localRotation = myParent.localRotation;
		tempGO.localScale = myParent.localScale;

		Vector3 size = Vector2.one;

		// The loop ends only when the left button is released, whatever the dragging flag says.
		while(InputVCR.handler.GetMouseButton(0))
		{
			yield return null;

			this.transform.position = InputVCR.handler.mousePosition;
			
			Vector3 wDistance = FUtilities.MouseRayToPlanePos - tempGO.position;
			
			if (invY) {
				if(!invX)
					this.dir2forw = Vector3.Cross (tempGO.forward, wDistance);
				else
					this.dir2forw = Vector3.Cross (wDistance, tempGO.forward);
			} else {
				if (invX)
					this.dir2forw = Vector3.Cross (wDistance, tempGO.forward);
				else
					this.dir2forw = Vector3.Cross (tempGO.forward, wDistance);
			}

			if (invX) {
				if (invY)
					this.dir2rght = Vector3.Cross (tempGO.right, wDistance);
				else
					this.dir2rght = Vector3.Cross (wDistance, tempGO.right);
			} else {
				this.dir2rght = Vector3.Cross (wDistance, tempGO.right);
			}

			size = tempGO.localScale;

			// The x scale takes the sign of the Y component of dir2forw, which mirrors the door;
			// for example, dir2forw.y = -0.3 with x scale 1.2 gives -1.2.
			size.x = Mathf.Sign(dir2forw.y) * Mathf.Abs(size.x); 

			tempGO.localScale = size;
			
			// Multiplying by -1 turns the copy to face the opposite way when the right-side cross
			// product points down.
			tempGO.forward *= Mathf.Sign(dir2rght.y);

			// Bit 0 follows whether the copy faces against its wall's forward, and bit 1 whether
			// it is mirrored.
			FUtilities.SetBit (ref ot, 0, (Vector3.Dot (tempGO.forward, ud.myWall.transform.forward) < 0) ? 1 : 0); 
			FUtilities.SetBit (ref ot, 1, (size.x < 0) ? 1 : 0); 

			// A type must hold on two consecutive frames before myParent changes; a type that
			// fails validation puts back the last accepted scale and forward.
			if (prevOT == ot) {
				if (ud.ValidateOpenType (ot)) {
					saveScale = myParent.localScale = tempGO.localScale; 
					saveForward = myParent.forward = tempGO.forward; 
				} else {		
					// re-placing old values in case of error.
					myParent.localScale = saveScale;
					myParent.forward = saveForward;
				}
			}

			prevOT = ot;
		}
			
		// Compares with the type at drag start. If MSSetDoorsType refuses, the last accepted scale
		// and forward are restored before CheckAddUR and the rebuild flag.
		if (ot != oldType) {
			ud.InitURState ();
			if( !ud.MSSetDoorsType(ot) ) { 
				myParent.localScale = saveScale;
				myParent.forward = saveForward;
			} 
			
			ud.CheckAddUR (null);

			if (ud != null)
				ud.myWall.NeedReduild3D = true;
		}

		GameObject.Destroy (tempGO.gameObject);
		
		dragging = false;
	}

	private Vector3 pointPosition
	{
		get
		{
			// Door point: fY along forward plus fX along right, mirrored by the sign of the x
			// scale; for example, fX 0.4 and fY 0.2 with x scale -1 land 0.2 forward and 0.4 to
			// the left.
			if (this.ud.opObject != null && this.ud.opObject.doorPoint != null)
				return CCamera.current.WorldToScreenPoint(this.myParent.position + this.myParent.forward * this.ud.opObject.doorPoint.fY + Mathf.Sign(this.myParent.localScale.x) * this.myParent.right * this.ud.opObject.doorPoint.fX);
			else
				return Vector3.zero;
		}
	}

	Vector3 dir2forw;
	Vector3 dir2rght;

	void Update () 
	{
		// During a drag the coroutine moves the handle to the mouse instead.
		if (!dragging)
		{
			this.transform.position = this.pointPosition;
		}
	}
}
