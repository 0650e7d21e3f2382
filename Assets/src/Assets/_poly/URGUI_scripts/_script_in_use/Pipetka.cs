/*
 * Runs a coroutine that shows a pipette object at the cursor until the user clicks or cancels. A
 * left click counts only if the button is released where it was pressed. Escape or a right click
 * cancels and runs _onCancel. Clearing waitingPipetka from outside ends the wait with neither
 * callback.
 */
using System;
using System.Collections;
using UnityEngine;

public static class Pipetka
{
	public static bool waitingPipetka;

	public static IEnumerator WaitForPipetka(Action _afterClick, Action _onCancel = null)
	{
		yield return WaitForPipetka(_afterClick, URGui.handler.pipetteObject, _onCancel);
	}

	public static IEnumerator WaitForPipetka(Action _afterClick, GameObject _pipetkaObject, Action _onCancel = null)
	{
		MouseControl.watchMouse = false;
		// Waits one frame before reading any input.
		yield return null;
		Vector3 downPosition = Vector3.zero;
		waitingPipetka = true;
		_pipetkaObject.SetActive(value: true);
		while (waitingPipetka)
		{
			_pipetkaObject.transform.position = InputVCR.handler.mousePosition;
			if (InputVCR.handler.GetMouseButtonDown(0))
			{
				downPosition = InputVCR.handler.mousePosition;
			}
			if (InputVCR.handler.GetMouseButtonUp(0) && downPosition.EqualsAp(InputVCR.handler.mousePosition, 1e-06f))
			{
				break;
			}
			if (InputVCR.handler.GetKeyDown(KeyCode.Escape) || InputVCR.handler.GetMouseButtonDown(1))
			{
				MouseControl.watchMouse = true;
				_pipetkaObject.SetActive(value: false);
				waitingPipetka = false;
				_onCancel?.Invoke();
				yield break;
			}
			yield return null;
		}
		MouseControl.watchMouse = true;
		_pipetkaObject.SetActive(value: false);
		// This is false only when the loop ended because waitingPipetka was cleared elsewhere.
		if (waitingPipetka)
		{
			_afterClick?.Invoke();
		}
		waitingPipetka = false;
	}
}
