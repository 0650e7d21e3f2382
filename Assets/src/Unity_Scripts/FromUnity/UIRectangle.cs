/*
 * Draws the outline of the whole RectTransform as four stroked edges between the unit square's
 * corners. The corners are placed relative to the pivot and scaled to the rect size.
 */
using UnityEngine;
using UnityEngine.UI;
using URCommon;
using UnityEngine.Events;

public class UIRectangle : UIBase {

	Vector2[] points = new Vector2[] {
		new Vector2(0, 0),
		new Vector2(0, 1),
		new Vector2(1, 1),
		new Vector2(1, 0),
	};

	protected override void OnPopulateMesh(VertexHelper vh) {
		base.OnPopulateMesh(vh);
		vh.Clear ();

		for (int i = 0; i < points.Length; i++) {
			var a = points [i] - rectTransform.pivot;
			var b = points [TriangulatorD.GetCircleIndex (i + 1, points.Length)] - rectTransform.pivot;
			float shift = 0;
			// Axis-aligned edges are lengthened by half the line width at each end, so
			// neighbouring strokes overlap at the corners. Example: a 100x50 rect with pivot (0.5,
			// 0.5) and width 4. Edge 0 runs (-50, -25) to (-50, 25), grows to (-50, -27) to (-50,
			// 27), and its quad spans x from -52 to -48.
			if (a.x == b.x || a.y == b.y)
				shift = lineWidthForBuildMesh * 0.5f;
			a.x *= rectTransform.rect.width;
			b.x *= rectTransform.rect.width;
			a.y *= rectTransform.rect.height;
			b.y *= rectTransform.rect.height;
			var vec = (Vector2)Vector3.Normalize (b - a);
			a -= vec * shift;
			b += vec * shift;

			// This is perpendicular to the edge and offsets both sides of the stroke by half the
			// width.
			var per = new Vector2 (vec.y, -vec.x);
			AddQuad(vh, new Vector3[] {
					a - per * lineWidthForBuildMesh * 0.5f, 
					b - per * lineWidthForBuildMesh * 0.5f, 
					b + per  * lineWidthForBuildMesh * 0.5f,
					a + per  * lineWidthForBuildMesh * 0.5f
				}, color,
				new Vector3[] { new Vector2 (0, 0.5f), new Vector2 (0, 0.5f), new Vector2 (1, 0.5f), new Vector2 (1, 0.5f) }
			);
		}
	}
}
