/*
 * Prepares a visual element for dragging: it stores the element and its end callback in static
 * fields, disables the element, switches it to absolute positioning and makes it ignore pointer
 * picking. Drag waits frame by frame while the left mouse button is held, then calls OnPointerUp.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class UItDragger
{
	/// <summary>
	/// Static fields hold one drag at a time; a new call replaces the previous element and
	/// callback.
	/// </summary>
	private static Action endDrag;
	private static VisualElement element;
	public static void DragVisualElement(VisualElement _element, Action _onEndDrag)
	{
		endDrag = _onEndDrag;
		element = _element;
		//готовим
		//DISABLE visual element

		element.SetEnabled(false);

		element.style.position = Position.Absolute;

		element.pickingMode = PickingMode.Ignore;
	}
	private static IEnumerator Drag()
	{
		while(Input.GetMouseButton(0))
		{
			yield return null;
		}
		OnPointerUp();
	}
	private static void OnPointerUp()
	{
	}
}
