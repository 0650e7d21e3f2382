/*
 * Orbits the camera around a target transform using mouse and keyboard input read through
 * InputVCR.handler. Drag coroutines and public setters change the wanted yaw x, pitch y and
 * distance. Each LateUpdate eases the applied values xS, yS and dS toward them, then places the
 * camera on a sphere around the target. Panning moves tempos instead, and LerpTargetPos eases the
 * target toward it, so the orbit centre glides. LateUpdate does nothing while the listed UI states
 * hold.
 */
using System.Collections;
using UnityEngine;

public class SimpleMouseOrbit : MonoBehaviour
{
	public Transform target;

	/// <summary>
	/// Zero unlocks pitch, restoring the limits saved in Awake and setting pitch to 30 degrees. Any
	/// other value pins pitch and both limits to that value.
	/// </summary>
	public float ConstantYAngle
	{
		set
		{
			if ( value == 0 )
			{
				yMinLimit = saveYMinLimit;
				yMaxLimit = saveYMaxLimit;
				y = 30f;
			}
			else
				y = yMaxLimit = yMinLimit = value;
		}
	}
	public float rSpeed = 12.0f;
	public float scrollSpeed = 400.0f;
	public float moveSpeed = 5.0f;
	public float damp = 10;
	public float xSpeed = 500;
	public float ySpeed = 500;
	public float yMinLimit = 0f;
	public float yMaxLimit = 80f;
	public float distMaxDeltaLimit = 20.0f;
	public float distMinDeltaLimit = 20.0f;
	public float distance = 10.0f;

	float x = 0.0f;
	float y = 0.0f;
	float xS = 0.0f;
	float yS = 0.0f;
	float saveYMinLimit;
	float saveYMaxLimit;
	
	float dS = 0.0f;

	float beginDistance = 0;

	Transform thisTransform;

	Vector3 tempos;
 
	public void SetYRotation( float _y )
	{
		y = _y;
	}
	public void SetXRotation( float _x )
	{
		x = _x;
	}
	void Awake()
	{
		saveYMaxLimit = yMaxLimit;
		saveYMinLimit = yMinLimit;
		thisTransform = transform;
	}
 
	/// <summary>
	/// Seeds both the wanted and smoothed angles from the current view, so enabling causes no jump.
	/// Setting distMinDeltaLimit to the start distance makes the lower zoom bound beginDistance -
	/// distance = 0. For example, a camera 10 units away zooms between 0 and 30 with
	/// distMaxDeltaLimit 20.
	/// </summary>
	void OnEnable()
	{	
		transform.LookAt( target );
 
		var angles = thisTransform.eulerAngles;
		xS = x = angles.y;
		yS = y = angles.x;

		beginDistance = dS = distance = ( target.position - thisTransform.position ).magnitude;

		distMinDeltaLimit = distance;

		tempos = target.position; //fly
	}

	void ReLookToTarget()
	{
		transform.LookAt( target );
	}

	public void ChangeDistance( float _delta )
	{
		distance += _delta;
	}

	/// <summary>
	/// Moves only tempos. Horizontal shifts go along the camera's right axis, others along its
	/// normalized forward+up diagonal.
	/// </summary>
	public void SetShift( bool _horizontal, float _shift )
	{
		if ( _horizontal == true )
		{
			tempos += transform.right * _shift * URGui.scaleDist;
		}
		else
		{
			tempos += ( transform.forward + transform.up ).normalized * _shift * URGui.scaleDist;
		}
	}

	void LateUpdate()
	{
		if ( GLobalUI.FocusInInputField == true && CamerasManager.inCamera == false )
			return;
		if ( GLobalUI.enableGlobalUI == false || ShapesUI.isActive == true || HotKeysManager.AltDown == true || GLobalUI.PointerOnHTMLInterface == true )
			return;

		// A right-button press starts panning, which lasts until the button is released.
		if ( InputVCR.handler.GetMouseButtonDown(1) )
			StartCoroutine(MoveTarget());

		//клавиатурный шифт
		if ( InputVCR.handler.GetKey( KeyCode.LeftArrow ) || InputVCR.handler.GetKey( KeyCode.RightArrow ) )
		{
			tempos += InputVCR.handler.GetAxis("Horizontal") * transform.right * Time.deltaTime * URGui.scaleDist * 5;
		}
		if ( InputVCR.handler.GetKey( KeyCode.DownArrow ) || InputVCR.handler.GetKey( KeyCode.UpArrow ) )
		{
			tempos += InputVCR.handler.GetAxis("Vertical") * ( transform.forward + transform.up ).normalized * Time.deltaTime * URGui.scaleDist * 5;
		}

		Smooth();
		LerpTargetPos();
	}

	void LerpTargetPos()
	{
		// Lerp with Time.deltaTime * damp closes a fixed share of the gap each frame, about a
		// sixth at 60 fps with damp 10. Within 0.005 units the target is left alone.
		if ( Vector3.Distance( tempos, target.position ) > 0.005f ) //дистанция настройка
			target.position = Vector3.Lerp( target.position, tempos, Time.deltaTime * damp );
	}

	//camera will always follow the “target”
	void Smooth()
	{
		bool isPointOnInterface = FUtilities.IsPointOnInterface();

		// Each left press off the interface starts a drag coroutine that updates x and y while the
		// button is held.
		if ( InputVCR.handler.GetMouseButtonDown(0) && isPointOnInterface == false )
			StartCoroutine( SmoofControlIE() );

		if ( isPointOnInterface == true )
			return;

		distance -= InputVCR.handler.GetAxis( "Mouse ScrollWheel" ) * scrollSpeed * Time.deltaTime;

		if ( InputVCR.handler.GetButton( "ZoomIn" ) )
			distance -= scrollSpeed * Time.deltaTime * 0.1f;
		if ( InputVCR.handler.GetButton( "ZoomOut" ) )
			distance += scrollSpeed * Time.deltaTime * 0.1f;

		distance = Mathf.Clamp( distance, beginDistance - distMinDeltaLimit, beginDistance + distMaxDeltaLimit );

		yS = Mathf.Lerp( yS, y, Time.deltaTime * damp );
		xS = Mathf.Lerp( xS, x, Time.deltaTime * damp );
		dS = Mathf.Lerp( dS, distance, Time.deltaTime * damp );

		var rotation = Quaternion.Euler( yS, xS,  0 );
		// Offsets the camera dS units back along the rotated forward axis, so it always faces the
		// target.
		var position = rotation * new Vector3( 0.0f, 0.0f, -dS ) + target.position;

		thisTransform.rotation = rotation;
		thisTransform.position = position;
	}

	IEnumerator SmoofControlIE()
	{
		while ( InputVCR.handler.GetMouseButton(0) )
		{
			x += InputVCR.handler.GetAxis( "Mouse X" ) * xSpeed * Time.deltaTime;
			y -= InputVCR.handler.GetAxis( "Mouse Y" ) * ySpeed * Time.deltaTime;

			y = ClampAngle( y, yMinLimit, yMaxLimit );
			yield return null;
		}
	}

	/// <summary>
	/// Wraps once by 360 and then clamps, so 370 becomes 10 and, with limits 0..80, stays 10.
	/// </summary>
	static float ClampAngle( float angle, float min, float max )
	{	
		if ( angle < -360F ) angle += 360F;
		if ( angle > 360F ) angle -= 360F;
		return Mathf.Clamp( angle, min, max );
	}

	IEnumerator MoveTarget()
	{
		var thisCamera = GetComponentInChildren<Camera>();
		if ( thisCamera == null )
			yield break;


		tempos = target.position; //fly

		var posb = thisCamera.ScreenToViewportPoint( InputVCR.handler.mousePosition );
		yield return null;
		// Viewport units are normalised per axis, so horizontal deltas are scaled by the aspect
		// ratio to match vertical ones.
		var kofAtt = (float)Screen.width / ( float )Screen.height;

		bool loop = true;
		while ( loop == true )
		{
			// The frame that sees the release still applies its delta before the loop ends.
			if ( InputVCR.handler.GetMouseButtonUp(1) ) loop = false;

			Vector3 posv = thisCamera.ScreenToViewportPoint( InputVCR.handler.mousePosition );
			Vector3 delta = posb - posv;
			posb = posv;

			Vector3 up = thisCamera.transform.up;
			Vector3 right = thisCamera.transform.right;

			// The viewport delta is scaled by distance (limited to 2..1000) over sin(fov). With
			// delta.y 0.01, distance 10 and fov 60, the target moves about 0.115 along up.
			tempos += (up * delta.y + right * delta.x * kofAtt) * Mathf.Clamp( distance, 2, 1000 ) / Mathf.Sin( Mathf.Deg2Rad * thisCamera.fieldOfView );

			yield return null;
		}
	}

	/// <summary>
	/// Aims at the box centre and picks the distance at which the box diagonal fills the vertical
	/// field of view. A diagonal of 4 with fov 60 gives 4 / (2 tan 30°) ≈ 3.46. A near-zero box is
	/// treated as diagonal 1, and Smooth still clamps the result.
	/// </summary>
	public void CenterCamera( Camera cam, Bounds bb )
	{
		tempos = bb.center;
 
		var bbMagnitude = bb.size.magnitude;
		if ( bbMagnitude.Approximately(0, 0.000001f ) == true )
			bbMagnitude = 1;

		distance = bbMagnitude / Mathf.Abs( 2 * Mathf.Tan( 0.5f * cam.fieldOfView * Mathf.Deg2Rad ) );
	}




}
