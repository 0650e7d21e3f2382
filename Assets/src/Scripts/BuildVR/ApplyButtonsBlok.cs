/*
 * A popup that offers three apply choices. ShowApplyButtonsBlok activates it, stores the callbacks
 * and an anchor, and Update then moves it to that anchor each frame. Each choice runs its callback
 * and deactivates the object, and OnDisable then runs onClose and clears every callback, so
 * callbacks last for one showing only.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ApplyButtonsBlok : MonoBehaviour 
{
	#region C# Actions
	public Action onApplyToAnalogs;										//  Applying To Analogs Callback
	public Action onApplyToWholeObject;									//  Applying To Whole Object Callback
	public Action onApplyToOtherSurface;								//  Applying To Other Surface Callback
	public Action onClose;												//  Close Callback
	#endregion

	#region Public Fields
	public GameObject applyToAnalogsButton;								//  Apply To Analogs  Button
	#endregion

	#region Private Fields
	private RectTransform myRT;											//  Window RectTransform
	private VisualElement myVisualElement;								//  Visual Element ang Which Window Is Placed
	private RectTransform prevParent;									//  Previous Plase of Window
	#endregion

	#region Public Fields & Properties
	public bool IsActive { get { return gameObject.activeSelf; } }
	#endregion

	#region Public Methods
	//  Close Window
	public void Close()
	{
		gameObject.SetActive(false);
	}

	//  Show Window
	public void ShowApplyButtonsBlok(Action _onApplyToAnalogs, Action _onApplyToWhole, 
		Action _onApplyToOtherSurface, Action _onClose = null, 
		RectTransform parentRect = null, VisualElement parentElement = null) {

		// myRT is cached only here; CountPos needs it, and Update calls CountPos only once an
		// anchor has been set here.
		myRT = transform as RectTransform;
		gameObject.SetActive(true);
		prevParent = null;
		myVisualElement = null;
		// A RectTransform anchor wins over a VisualElement; with neither, the popup stays where it
		// is.
		if (parentRect != null) {
			prevParent = parentRect;
		} else if (parentElement != null) {
			myVisualElement = parentElement;
		}

		// Calling this while the popup is already shown replaces the callbacks without running the
		// earlier onClose.
		onApplyToAnalogs = _onApplyToAnalogs;
		onApplyToWholeObject = _onApplyToWhole;
		onApplyToOtherSurface = _onApplyToOtherSurface;
		// The analogs button is hidden when no analogs callback is supplied.
		applyToAnalogsButton.SetActive(onApplyToAnalogs != null);
		onClose = _onClose;
	}
	#endregion
	#region Unity lifecycle Methods
    private void Update() {
		if (prevParent != null) {
			CountPos(prevParent);
			return;
		}
		if (myVisualElement != null) {
			CountPos(myVisualElement);
		}
    }

    private void CountPos(RectTransform rT)
	{
		transform.position = rT.position;
		// If the popup would reach below the screen bottom, it moves up by its own height plus the
		// anchor's: popup height 100, anchor height 30, scale 1 and anchor y 40 give y 170.
		if (transform.position.y < myRT.rect.height * transform.lossyScale.y)
		{
			myRT.position += Vector3.up * (myRT.rect.height + rT.rect.height) * transform.lossyScale.y;
		}
	}

	private void CountPos(VisualElement _element) {
		// worldBound is in y-down panel space; this maps it to y-up screen pixels through
		// UITMain.uiScale, subtracting the popup width before scaling.
		transform.position = new Vector3((_element.worldBound.x - myRT.rect.width) * UITMain.uiScale, Screen.height - _element.worldBound.y * UITMain.uiScale, 0);
		if (transform.position.y < myRT.rect.height * transform.lossyScale.y)
		{
			myRT.position += Vector3.up * (myRT.rect.height + _element.resolvedStyle.height) * transform.lossyScale.y;
		}
	}
	#endregion

	#region Callback Methods
	public void OnDisable()
	{
		if (onClose != null)
			onClose();

		// Cleared after onClose so a later showing never fires stale callbacks.
		onApplyToAnalogs = onApplyToWholeObject = onApplyToOtherSurface = onClose = null;
	}

	public void OnApplyToAll()
	{
		// Runs the analogs callback; the deactivation below then triggers OnDisable and onClose.
		if (onApplyToAnalogs != null)
			onApplyToAnalogs();

		gameObject.SetActive(false);
	}

	public void OnApplyToWhole()
	{
		if (onApplyToWholeObject != null)
			onApplyToWholeObject();

		gameObject.SetActive(false);
	}

	public void OnApplyToOtherSurface()
	{
		if (onApplyToOtherSurface != null)
			onApplyToOtherSurface();

		gameObject.SetActive(false);
	}
	#endregion
}
