using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

// A point of the walk mode's plan (a view point or a link) that the user clicks or drags over the plan;
// OnClick and OnEndDrag hand over the point's object.
public class DragablePoint : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
	[System.Serializable]
	public class PointEvent : UnityEvent<GameObject> { }

	public PointEvent OnClick = new PointEvent();
	public PointEvent OnEndDrag = new PointEvent();

	private bool dragged = false;

	public void OnPointerDown(PointerEventData eventData)
	{
		// A press with no drag event before release counts as a click.
		dragged = false;
	}

	public void OnDrag(PointerEventData eventData)
	{
		dragged = true;
		Vector3 pos = FUtilities.MouseRayToPlanePos;
		// Only x and z follow the mouse; the point keeps its height.
		transform.position = new Vector3(pos.x, transform.position.y, pos.z);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (dragged)
			OnEndDrag.Invoke(gameObject);
		else
			OnClick.Invoke(gameObject);
		dragged = false;
	}
}
