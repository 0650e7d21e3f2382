/*
 * Draws a screen-space selection frame around one Figure2D. Each LateUpdate projects the figure's
 * four corners through CCamera.current onto the corner handles, turns the handles with the
 * figure's yaw, places a rotation handle beyond the top edge, and rebuilds the outline and the
 * rotation line. ResizeIE and RotateIE change the figure while mouse button 0 is held, bracketed
 * by InitURState and CheckAddUR. SetFigure must be called first, because updating dereferences
 * figure and fTransform.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShapeFrameDrawer : MonoBehaviour {
	public UILines line;
	public UILines rotLine;
	public RectTransform topleft;
	public RectTransform topright;
	public RectTransform botleft;
	public RectTransform botright;
	public RectTransform rotation;

	public Figure2D figure;
	private Vector3 size;

	private Transform fTransform;


	public void SetFigure( Figure2D _f ) {
		figure = _f;
		gameObject.SetActive( true );
		fTransform = figure.transform;
		UpdatePositions();
	}

	public void HideFrame( Figure2D _f ) {
		// Only the currently framed figure can hide the frame, so a call for another figure leaves
		// it in place.
		if( figure == _f ) {
			gameObject.SetActive( false );
			figure = null;
		}
	}


	void LateUpdate() {
		UpdatePositions();
	}

	void UpdatePositions() {
		// Half extents are taken as x along the figure's right axis and z along its up axis;
		// Size.y is not used.
		size = figure.Size * 0.5f;
		topleft.position = CCamera.current.WorldToScreenPoint(fTransform.position - fTransform.right * size.x + fTransform.up * size.z);
		topright.position = CCamera.current.WorldToScreenPoint(fTransform.position + fTransform.right * size.x + fTransform.up * size.z);
		botright.position = CCamera.current.WorldToScreenPoint(fTransform.position + fTransform.right * size.x - fTransform.up * size.z);
		botleft.position = CCamera.current.WorldToScreenPoint(fTransform.position - fTransform.right * size.x - fTransform.up * size.z);

		Transform t0 = topleft.transform;
		Transform t1 = topright.transform;
		Transform t2 = botleft.transform;
		Transform t3 = botright.transform;

		// All four handles get a z rotation equal to the negated y euler angle of the figure.
		t3.eulerAngles = t2.eulerAngles = t1.eulerAngles = t0.eulerAngles = new Vector3(0,0,-fTransform.eulerAngles.y);
		
		// This is the screen direction of the figure's up axis. The rotation handle sits 29 units
		// along it, scaled by the handle's world x scale, beyond the midpoint of the top edge.
		Vector3 dir = CCamera.current.WorldToScreenPoint(fTransform.position + fTransform.up) - CCamera.current.WorldToScreenPoint(fTransform.position);
		Vector3 up = dir.normalized;
		
		this.rotation.position = CCamera.current.WorldToScreenPoint(fTransform.position + fTransform.up * size.z) + up*29*rotation.lossyScale.x;
		
		// UILines points are local, so the screen positions are converted into this object's local
		// space.
		line.points[0] = this.transform.InverseTransformPoint(new Vector2( topleft.position.x, topleft.position.y ));
		line.points[1] = this.transform.InverseTransformPoint(new Vector2( topright.position.x, topright.position.y ));
		line.points[2] = this.transform.InverseTransformPoint(new Vector2( botright.position.x, botright.position.y ));
		line.points[3] = this.transform.InverseTransformPoint(new Vector2( botleft.position.x, botleft.position.y ));
		line.Recalc();
		// The rotation line lives in the handle's own space: it runs from the handle's origin to
		// the midpoint of the top edge.
		rotLine.points[0] = rotation.InverseTransformPoint(new Vector2( rotation.position.x, rotation.position.y ));
		Vector2 pos = CCamera.current.WorldToScreenPoint( fTransform.position + fTransform.up * size.z );
		rotLine.points[1] = rotation.InverseTransformPoint( new Vector2( pos.x, pos.y ) );
		rotLine.Recalc();
	}

	public void OnStartResize( int _type ) {
		StartCoroutine( ResizeIE( _type ) );
	}

	IEnumerator ResizeIE( int _type ) {
		figure.InitURState();
		Vector3 prevpos, pos, delta, localDelta;
		prevpos = pos = FUtilities.MouseRayToPlanePos;

		// Corner signs: type 0 gives x -1, z +1; type 1 gives +1, +1; type 2 gives +1, -1; any
		// other type gives -1, -1. With these signs, dragging a corner outward makes the figure
		// larger.
		float xSign = ( _type == 1 || _type == 2 ) ? 1 : -1;
		float zSign = ( _type == 0 || _type == 1 ) ? 1 : -1;

		while( InputVCR.handler.GetMouseButton( 0 ) ) {
			yield return null;
			pos = FUtilities.MouseRayToPlanePos;
			delta = pos - prevpos;
			localDelta = fTransform.InverseTransformDirection( delta );
			localDelta.x *= xSign;
			localDelta.y *= zSign;
			// If either size would drop below 0.1, the frame's move is ignored and prevpos is
			// kept, so the next delta is measured from the last accepted position. This check
			// comes before the Shift adjustment.
			if( figure.Width + localDelta.x < 0.1f ||
				figure.Height + localDelta.y < 0.1f ) {
			} else {
				if( HotKeysManager.ShiftDown ) {
					// With Shift held, both components take the value of the larger one; for
					// example, (0.3, -0.1) becomes (0.3, 0.3).
					if( Mathf.Abs( localDelta.x ) > Mathf.Abs( localDelta.y ) ) {
						localDelta.y = localDelta.x;
					} else {
						localDelta.x = localDelta.y;
					}
				}
				// The centre moves by half of the raw world delta on x and z, because the size
				// grows on only one side. The Shift adjustment does not affect this move.
				fTransform.position += new Vector3( delta.x * 0.5f, 0, 0 );
				fTransform.position += new Vector3( 0, 0, delta.z * 0.5f );
				figure.Width += localDelta.x;
				figure.Height += localDelta.y;
				figure.UpdateParams();
				prevpos = pos;
			}
		}

		figure.CheckAddUR();
	}

	public void OnStartRotate() {
		StartCoroutine( RotateIE() );
	}

	IEnumerator RotateIE() {
		figure.InitURState();
		// The angle is accumulated in euler rather than read back from the transform. Each frame
		// adds the rotation between the previous and current mouse vectors, both flattened onto
		// the horizontal plane.
		Vector3 euler = fTransform.eulerAngles;
		Vector3 prevPos =  FUtilities.MouseRayToPlanePos;
		Vector3 current = prevPos - fTransform.position;
		current.y = 0;
		while( InputVCR.handler.GetMouseButton( 0 ) ) {
			yield return null;
			current = prevPos - fTransform.position;
			current.y = 0;
			Vector3 next = FUtilities.MouseRayToPlanePos - fTransform.position;
			next.y = 0;
			euler += Quaternion.FromToRotation( current, next ).eulerAngles;
			fTransform.eulerAngles = FUtilities.ClampVector( euler, 5 );
			prevPos = FUtilities.MouseRayToPlanePos;
		}

		figure.CheckAddUR();
	}
}
