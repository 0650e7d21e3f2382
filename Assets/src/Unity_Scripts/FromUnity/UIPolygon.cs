/*
 * Draws the same fraction-of-rect polygon as the line test: points are scaled to pixels, stroked
 * into quads and optionally filled by triangulation. Here the line type, the shift side and an
 * extra serialized offset come from the component, and a missing helper or a null quad list is
 * tolerated.
 */
using UnityEngine;
using URCommon;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Events;

public class UIPolygon : UIBase {

	public Vector2[] points;

	public bool filled;
	public Color fillColor;

	public bool closed = true;
	public UILineShift lineShift;
	[SerializeField]
	float addShift;

	protected override void OnPopulateMesh(VertexHelper vh) {
		base.OnPopulateMesh(vh);

		if (vh == null)
			return;

		vh.Clear();
		if (points == null)
		{
			return;
		}

		int count = points.Length;
		if (!closed)
			count--;

		Vector3[] newPts = new Vector3[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			newPts[i] = new Vector3(points[i].x * rectTransform.rect.width, points[i].y * rectTransform.rect.height, 0);
		}
		// A null result only skips the outline. Any fill is still drawn.
		Vector3[] quadCords = GUtilities.GetQuadsForUILine(newPts, lineWidthForBuildMesh, lineWidth, -Vector3.forward, closed, lineType, lineShift, addShift);

		if (filled) {
			// The indices follow the point order, which newPts shares, so they are applied to the
			// scaled coordinates.
			Triangulator tr = new Triangulator (points);
			int[] indices = tr.Triangulate ();
			for (int i = 0; i < indices.Length; i += 3) {
				AddTriangle (vh, new Vector3[] { 
					newPts[indices[i]], newPts[indices [i + 1]], newPts[indices [i + 2]]
				}, (Color32)fillColor,
				new Vector3[] { new Vector2 (0.5f, 0.5f), new Vector2 (0.5f, 0.5f), new Vector2 (0.5f, 0.5f), new Vector2 (0.5f, 0.5f) }
				);
			}
		}

		if (quadCords != null) {
			for (int i = 0; i < quadCords.Length; i+=4) {
				AddQuad (vh, new Vector3[] { quadCords [i], quadCords [i + 1], quadCords [i + 2], quadCords [i + 3] }, color, QuadUVs);
			}
		}
	}
}
