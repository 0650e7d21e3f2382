/*
 * Closes a panel when the user clicks outside it. Update records where the left button went down.
 * On release it counts a click only if the pointer barely moved, then builds this RectTransform's
 * screen rectangle. If the pointer is outside that rectangle, it invokes the close button and then
 * closeEvents.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CloseButtonHelper : MonoBehaviour
{
	#region Cached Fields
	public Button closeButton;
	#endregion

	#region Public Fields
	public bool considerInterface = false;                  //  CONSIDER INTERTFACE
	public bool shouldCheckForClose = true;                 //  SHOULD CHECK FOR CLOSE
	#endregion

	#region Public Unity Events
	public UnityEvent closeEvents;                          //  CLOSE EVENTS
	#endregion

	#region Private Fields
	private RectTransform tr;								//  REACT TRANSFORM
	private Vector3 clickedPos = Vector3.zero;				//  CLICKED POSITION
	private Canvas canv;									//  CANVAS
	#endregion

	#region Unity lifecycle methods
	// Update is called once per frame
	void Update () {
		if (InputVCR.handler.GetMouseButtonDown(0))
		{
			clickedPos = InputVCR.handler.mousePosition;
		}
		if (shouldCheckForClose && InputVCR.handler.GetMouseButtonUp(0))
		{
			// With considerInterface false, releases over any UI are ignored, so clicks on other
			// controls do not close the panel.
			if (!considerInterface && FUtilities.IsPointOnInterface()) {
				return;
			}

			// Movement over 0.01 pixels between press and release counts as a drag, not a click.
			if ((clickedPos - InputVCR.handler.mousePosition).magnitude > 0.01f) {
				return;
			}

			if (tr == null) {
				tr = transform as RectTransform;
			}

			canv = GetComponentInParent<Canvas>();

			//  Get Rectangle
			Rect rectBounds = tr.rect;
			// The canvas scaleFactor turns rect units into screen pixels.
			if (canv != null) {
				rectBounds.x *= canv.scaleFactor;
				rectBounds.y *= canv.scaleFactor;
				rectBounds.width *= canv.scaleFactor;
				rectBounds.height *= canv.scaleFactor;
			}
			rectBounds.x += tr.position.x;
			// Flips to a y-down rectangle: screen height 1080, position y 500, rect y -100 and
			// height 200 give y 480.
			rectBounds.y = Screen.height - (tr.position.y + rectBounds.y) - rectBounds.height;

			//  Closer
			if (!rectBounds.Contains(FUtilities.RealMousePosition)) {
				InvokeClose();
			}
		}
	}
	#endregion

	#region Private Methods
	//  Invoke Close Functions
	private void InvokeClose() {
		if (closeButton != null) {
			closeButton.onClick.Invoke();
		}
		if (closeEvents != null) {
			closeEvents.Invoke();
		}
	}
	#endregion

	#region Service
	/// <summary>
	/// While false, presses are still recorded but Update never closes the panel.
	/// </summary>
	private void EnableCloseHelper() {
		shouldCheckForClose = true;
	}

	private void DisableCloseHelper() {
		shouldCheckForClose = false;
	}
	#endregion
}
