using UnityEngine;
using UnityEngine.UI;
using URCommon;

/// <summary>
/// Polyline of a screen UI: points in fractions of the element's rect (as UIPolygon's).
/// </summary>
public class UILines : UIBase
{
	public Vector2[] points;
	public bool closed = true;
	public UILineShift lineShift = UILineShift.Middle;

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		base.OnPopulateMesh(vh);
		if (vh == null || points == null || points.Length < 2)
			return;
		Rect r = rectTransform.rect;
		Vector3[] pts = new Vector3[points.Length];
		for (int i = 0; i < points.Length; i++)
			pts[i] = new Vector3(points[i].x * r.width, points[i].y * r.height, 0f);
		Vector3[] quads = GUtilities.GetQuadsForUILine(pts, lineWidthForBuildMesh, lineWidth, -Vector3.forward, closed, lineType, lineShift);
		if (quads == null)
			return;
		for (int i = 0; i + 3 < quads.Length; i += 4)
			AddQuad(vh, new Vector3[] { quads[i], quads[i + 1], quads[i + 2], quads[i + 3] }, color, QuadUVs);
	}
}
