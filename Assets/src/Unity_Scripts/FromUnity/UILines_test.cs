/*
 * Builds a UI mesh for a polyline whose points are fractions of the RectTransform size. The points
 * are scaled to pixels and stroked into quads by GUtilities. When filled is set, the polygon is
 * also triangulated and drawn in fillColor.
 */
using UnityEngine;
using URCommon;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Events;

public class UILines_test : UIBase {

	public Vector2[] points;

	public bool filled;
	public Color fillColor;

	public bool closed = true;
	public float radius;

	protected override void OnPopulateMesh(VertexHelper vh) {
		base.OnPopulateMesh(vh);

		Vector2[] pts = points;

		vh.Clear();
		if (pts == null)
		{
			return;
		}

		int count = pts.Length;
		if (!closed)
			count--;

		Vector3[] newPts = new Vector3[pts.Length];
		for (int i = 0; i < pts.Length; i++)
		{
			// Points are fractions of the rect, with no pivot offset. For example, (0.5, 1) on a
			// 200x100 rect becomes (100, 100).
			newPts[i] = new Vector3(pts[i].x * rectTransform.rect.width, pts[i].y * rectTransform.rect.height, 0);
		}
		// The result holds four corners per stroke piece, which the final loop consumes in groups
		// of four.
		Vector3[] quadCords = GUtilities.GetQuadsForUILine(newPts, lineWidthForBuildMesh, lineWidth, -Vector3.forward, closed, UILineType.Solid, UILineShift.Middle, 0f);

		if (filled) {
			// Triangulation runs on the unscaled points. newPts keeps the same order and positive
			// scaling keeps orientation, so the indices apply to the scaled vertices.
			Triangulator tr = new Triangulator (pts);
			int[] indices = tr.Triangulate ();
			for (int i = 0; i < indices.Length; i += 3) {
				AddTriangle (vh, new Vector3[] { 
					newPts[indices[i]], newPts[indices [i + 1]], newPts[indices [i + 2]]
				}, (Color32)fillColor,
				new Vector3[] { new Vector2 (0, 0.5f), new Vector2 (0, 0.5f), new Vector2 (1, 0.5f), new Vector2 (1, 0.5f) }
				);
			}
		}

		// Outline quads are added after the fill triangles, so they follow them in the vertex
		// stream.
		for (int i = 0; i < quadCords.Length; i+=4) {
			AddQuad (vh, new Vector3[] { quadCords [i], quadCords [i + 1], quadCords [i + 2], quadCords [i + 3] }, color,
				new Vector3[] { new Vector2 (0, 0.5f), new Vector2 (0, 0.5f), new Vector2 (1, 0.5f), new Vector2 (1, 0.5f) }
			);
		}
	} 

	Vector2[] GetRoundedPoints(Vector2[] pts, bool _closed)
	{
		return null;
	}
}
