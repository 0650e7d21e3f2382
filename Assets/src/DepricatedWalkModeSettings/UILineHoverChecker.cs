/*
 * Restricts UI raycast hits on a line element to a polygon. SetupPoints converts the given local
 * points to world positions and keeps their x and y. IsRaycastLocationValid accepts a screen point
 * only once those points exist and the polygon test passes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class UILineHoverChecker : MonoBehaviour, ICanvasRaycastFilter
{
	public UILines normalElemnt;
	public UILines activeElement;

	[HideInInspector]
	public WallPlanControl myWPC;

	[HideInInspector]
	public POPObject myPobj;

	public List<Vector2> pts;

	RectTransform rt;

	public void SetupPoints(List<Vector3> _pts)
	{
		rt = transform as RectTransform;
		if (_pts == null) return;
		pts = new List<Vector2>();
		for (int i = 0; i < _pts.Count; i++)
		{
			// Writes the transformed point back into the caller's list, so the caller's points
			// change too.
			_pts[i] = rt.TransformPoint(_pts[i]);
			pts.Add(new Vector2(_pts[i].x, _pts[i].y));
		}
	}

	public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
	{
		if (pts == null)	return false;
		return FUtilities.PointInRect(pts, screenPoint);
	}

	//Options
	public void SetActiveElement(bool _active)
	{
		activeElement.gameObject.SetActive(_active);
	}
}
