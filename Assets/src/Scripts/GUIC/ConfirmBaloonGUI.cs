/*
 * Shows one shared confirmation balloon, reached through the static handler set in Awake. One
 * family of Create methods takes literal texts and the other takes localisation keys. Both
 * activate the balloon, clamp its position to the screen, broadcast messages to its children to
 * toggle the No and Cancel buttons and fill their texts, and store the callbacks. NoAction,
 * CancelAction, NoOrCancel and ConfirmAction each run at most one stored callback, clear it, hide
 * the balloon and reset its local position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmBaloonGUI : MonoBehaviour
{
	#region Cached Fields & Properties
	/// <summary>
	/// Set by the last instance to run Awake; TryCancleByEscape and outside callers depend on it.
	/// </summary>
	public static ConfirmBaloonGUI handler;
	public GameObject baloon;
	public RectTransform baloonObject;
	/// <summary>
	/// Kept in step with the balloon's active state by ShowWindow.
	/// </summary>
	public static bool Showed { get; private set; }
	#endregion

	#region Private Fields
	/// <summary>
	/// Callback of the No button; NoOrCancel may run it instead of cancel.
	/// </summary>
	private Action no;
	/// <summary>
	/// When false, NoOrCancel only hides the balloon.
	/// </summary>
	private bool invokeCancel = true;
	/// <summary>
	/// When true, NoOrCancel prefers no over cancel.
	/// </summary>
	private bool invokeNoOnClose = true;
	private Action confirm;
	/// <summary>
	/// Callback of the separate Cancel button; the literal-text Create always clears it.
	/// </summary>
	private Action cancel;
	#endregion

	#region Unity lifecycle methods
	private void Awake()
	{
		handler = this;
	}
	#endregion

	#region Public Methods
	#region Basic Methods Versions
	/// <summary>
	/// Centres the balloon on screen.
	/// </summary>
	public void CreateConfirmationBaloon(string _captionText, string _descriptionText, Action _cancel, Action _confirm, bool _invokeCancel = true)
	{
		CreateConfirmationBaloon(_captionText, _descriptionText,
			new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0), _cancel, _confirm, _invokeCancel);
	}

	/// <summary>
	/// Uses the localised confirm and cancel captions from LanguageManager.
	/// </summary>
	public void CreateConfirmationBaloon(string _captionText, string _descriptionText, Vector3 _pos, Action _cancel, Action _confirm, bool _invokeCancel = true, bool _invokeNoOnClose = true)
	{
		CreateConfirmationBaloon(_captionText, _descriptionText,
			LanguageManager.GetTranslateWord("confirm"), LanguageManager.GetTranslateWord("33_cancel"), _pos, _cancel, _confirm, _invokeCancel, _invokeNoOnClose);
	}

	/// <summary>
	/// closeOnOutClick is passed by name, so _invokeNoOnClose keeps its default of true.
	/// </summary>
	public void CreateConfirmationBaloon(string _captionText, string _descriptionText, string _confirmText, string _cancelText, Action _cancel, Action _confirm, bool _invokeCancel = true, bool closeOnOutClick = true)
	{
		CreateConfirmationBaloon(_captionText, _descriptionText, _confirmText, _cancelText, new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0), _cancel, _confirm, _invokeCancel, closeOnOutClick: closeOnOutClick);
	}

	public void CreateConfirmationBaloon(string _captionText, string _descriptionText, string _confirmText, string _cancelText, Vector3 _pos, Action _cancel, Action _confirm, bool _invokeCancel = true, bool _invokeNoOnClose = true, bool closeOnOutClick = true)
	{
		ShowWindow(true);

		// Keeps the balloon on screen, 10 pixels clear of top and bottom: width 300 on a 1920 wide
		// screen limits x to 150..1770.
		_pos.x = Mathf.Clamp(_pos.x, baloonObject.rect.width * 0.5f, Screen.width - baloonObject.rect.width * 0.5f);
		_pos.y = Mathf.Clamp(_pos.y, baloonObject.rect.height * 0.5f + 10, Screen.height - (baloonObject.rect.height * 0.5f + 10));
		baloonObject.position = _pos;

		// This family always hides the Cancel button, matching cancel being cleared below.
		baloon.BroadcastMessage(
			"ActivateObjectWithName",
			new KeyValuePair< string, bool >("Cancel", false),
			SendMessageOptions.DontRequireReceiver
		);

		// No is shown only for non-empty cancel text.
		baloon.BroadcastMessage(
			"ActivateObjectWithName",
			new KeyValuePair<string, bool>("No", !String.IsNullOrEmpty(_cancelText)),
			SendMessageOptions.DontRequireReceiver
		);

		baloon.BroadcastMessage(
			"SetTextWithName",
			new KeyValuePair<string, string>("Caption", _captionText),
			SendMessageOptions.DontRequireReceiver
		);

		baloon.BroadcastMessage(
			"SetTextWithName",
			new KeyValuePair<string, string>("Description", _descriptionText),
			SendMessageOptions.DontRequireReceiver
		);

		// _confirmText must be non-null since it is upper-cased directly, while a null cancel text
		// becomes an empty string.
		baloon.BroadcastMessage(
			"SetTextWithName",
			new KeyValuePair<string, string>("_confirmText", _confirmText.ToUpper()),
			SendMessageOptions.DontRequireReceiver
		);

		baloon.BroadcastMessage(
			"SetTextWithName",
			new KeyValuePair<string, string>("_noText", _cancelText == null ? "" : _cancelText.ToUpper()),
			SendMessageOptions.DontRequireReceiver
		);

		// Replaces any earlier callbacks without running them.
		no = _cancel;
		cancel = null;
		confirm = _confirm;
		invokeCancel = _invokeCancel;
		invokeNoOnClose = _invokeNoOnClose;

		// With closeOnOutClick false, the Button on the balloon root stops responding.
		var button = baloon.GetComponent<Button>();
		if (button != null)
		{
			button.interactable = closeOnOutClick;
		}
	}

	/// <summary>
	/// The key-based overloads default to the confirm and 33_cancel keys and pass no Cancel
	/// callback, except the three-callback one.
	/// </summary>
	public void CreateConfirmationBaloonWithKeys(string _captionKey, string _descriptionKey, Action _cancel, Action _confirm, bool _invokeCancel = true, bool _invokeNoOnClose = true)
	{
		CreateConfirmationBaloonWithKeys(_captionKey, _descriptionKey, "confirm", "33_cancel",
			new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0), _cancel, _confirm, null, _invokeCancel, _invokeNoOnClose);
	}

	public void CreateConfirmationBaloonWithKeys(string _captionKey, string _descriptionKey, Vector3 _pos, Action _cancel, Action _confirm, bool _invokeCancel = true)
	{
		CreateConfirmationBaloonWithKeys(_captionKey, _descriptionKey, "confirm", "33_cancel", _pos, _cancel, _confirm, null, _invokeCancel);
	}

	public void CreateConfirmationBaloonWithKeys(string _captionKey, string _descriptionKey, string _confirmKey, string _cancelKey, Action _cancel, Action _confirm, bool _invokeCancel = true)
	{
		CreateConfirmationBaloonWithKeys(_captionKey, _descriptionKey, _confirmKey, _cancelKey, new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0), _cancel, _confirm, null, _invokeCancel);
	}

	public void CreateConfirmationBaloonWithKeys(string _captionKey, string _descriptionKey, string _confirmKey, string _cancelKey, Action _no, Action _yes, Action _cancel, bool _invokeCancel = true, bool _invokeNoOnClose = true)
	{
		CreateConfirmationBaloonWithKeys(_captionKey, _descriptionKey, _confirmKey, _cancelKey, new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0), _no, _yes, _cancel, _invokeCancel, _invokeNoOnClose);
	}
	#endregion

	/// <summary>
	/// Texts are sent as keys for the receivers to resolve. Cancel appears only when _cancel is set
	/// and _noKey is non-empty, and _cancelKey sets its caption only when non-empty.
	/// </summary>
	public void CreateConfirmationBaloonWithKeys(string _captionKey, string _descriptionKey, string _yesKey, string _noKey, Vector3 _pos, Action _no, Action _yes, Action _cancel, bool _invokeCancel = true, bool _invokeNoOnClose = true, string _cancelKey = null)
	{
		ShowWindow(true);

		_pos.x = Mathf.Clamp(_pos.x, baloonObject.rect.width * 0.5f, Screen.width - baloonObject.rect.width * 0.5f);
		_pos.y = Mathf.Clamp(_pos.y, baloonObject.rect.height * 0.5f + 10, Screen.height - (baloonObject.rect.height * 0.5f + 10));
		baloonObject.position = _pos;

		baloon.BroadcastMessage(
			"ActivateObjectWithName",
			new KeyValuePair<string, bool>("No", !String.IsNullOrEmpty(_noKey)),
			SendMessageOptions.DontRequireReceiver
		);

		baloon.BroadcastMessage(
			"SetTextWithKey",
			new KeyValuePair<string, string>("Caption", _captionKey),
			SendMessageOptions.DontRequireReceiver
		);

		baloon.BroadcastMessage(
			"SetTextWithKey",
			new KeyValuePair<string, string>("Description", _descriptionKey),
			SendMessageOptions.DontRequireReceiver
		);

		baloon.BroadcastMessage(
			"SetTextWithKeyUpper",
			new KeyValuePair<string, string>("_confirmText", _yesKey),
			SendMessageOptions.DontRequireReceiver
		);

		baloon.BroadcastMessage(
			"SetTextWithKeyUpper",
			new KeyValuePair<string, string>("_noText", _noKey),
			SendMessageOptions.DontRequireReceiver
		);

		if (_cancel != null)
		{
			baloon.BroadcastMessage(
				"ActivateObjectWithName",
				new KeyValuePair<string, bool>("Cancel", !String.IsNullOrEmpty(_noKey)),
				SendMessageOptions.DontRequireReceiver
			);

			if (!string.IsNullOrEmpty(_cancelKey))
			{
				baloon.BroadcastMessage(
					"SetTextWithKeyUpper",
					new KeyValuePair<string, string>("_cancelText", _cancelKey),
					SendMessageOptions.DontRequireReceiver
				);
			}
			cancel = _cancel;
		}
		else
		{
			baloon.BroadcastMessage(
				"ActivateObjectWithName",
				new KeyValuePair<string, bool>("Cancel", false),
				SendMessageOptions.DontRequireReceiver
			);
		}

		// Overwrites all callbacks, so the callbacks of an unanswered earlier balloon never run.
		no = _no;
		cancel = _cancel;
		confirm = _yes;
		invokeCancel = _invokeCancel;
		invokeNoOnClose = _invokeNoOnClose;
	}

	//  No Action
	public void NoAction()
	{
		// Runs no once; confirm and cancel stay stored until the next Create replaces them. A zero
		// local position moves the balloon back to its parent's origin.
		if (no != null)
		{
			no();
			no = null;
		}
		ShowWindow(false);
		baloonObject.localPosition = Vector3.zero;
	}

	//  Cancel Action
	public void CancelAction()
	{
		// Runs cancel once; on literal-text balloons cancel is null, so this only hides.
		if (cancel != null)
		{
			cancel();
			cancel = null;
		}
		ShowWindow(false);
		baloonObject.localPosition = Vector3.zero;
	}

	//  On 'No' or 'Cancel'
	public void NoOrCancel()
	{
		// If invokeCancel is false or both callbacks are null, this only hides. Otherwise no runs
		// when set and invokeNoOnClose is true, else cancel runs. With no set, invokeNoOnClose
		// false and cancel null, nothing runs.
		if (!invokeCancel)
		{
			ShowWindow(false);
			baloonObject.localPosition = Vector3.zero;
			return;
		}

		if (no == null && cancel == null)
		{
			ShowWindow(false);
			baloonObject.localPosition = Vector3.zero;
			return;
		}

		if (no != null && invokeNoOnClose)
		{
			no();
			no = null;
		}
		else if (cancel != null)
		{
			cancel();
			cancel = null;
		}
		ShowWindow(false);
		baloonObject.localPosition = Vector3.zero;
	}

	//  Confirm Action
	public void ConfirmAction()
	{
		// Runs confirm once, then hides.
		if (confirm != null)
		{
			confirm();
			confirm = null;
		}
		ShowWindow(false);
		baloonObject.localPosition = Vector3.zero;
	}
	#endregion

	#region Static Methods
	//  Cancel By 'Escape'
	public static void TryCancleByEscape()
	{
		// Does nothing without an instance or a visible balloon. Escape goes through CancelAction,
		// not NoOrCancel, so the No callback never runs from Escape.
		if (handler == null || !handler.baloon.activeSelf)
		{
			return;
		}
		handler.CancelAction();
	}
	#endregion

	#region Service
	private void ShowWindow(bool val)
	{
		// The only place Showed changes.
		baloon.SetActive(val);
		Showed = val;
	}
	#endregion
}
