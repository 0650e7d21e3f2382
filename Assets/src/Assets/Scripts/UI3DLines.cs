using UnityEngine;
using UnityEngine.UI;
using URCommon;

/// <summary>
/// Polyline drawn in the 3D scene as a UI mesh facing the camera (or lookTargt): its width in scene units,
/// or in screen pixels when UpdateWidthByScreen; linesByPair draws separate segments point pair by pair.
/// </summary>
public class UI3DLines : UIBase
{
	public Vector3[] points;
	public bool closed = true;
	public bool linesByPair;
	public bool AA;
	public Transform lookTargt;
	public UILineShift lineShift = UILineShift.Middle;

	public float ScreenLineWidth
	{
		get { return screenLineWidth; }
		set
		{
			screenLineWidth = value;
			// Marks the mesh dirty so a new screen width is applied at the next rebuild.
			SetVerticesDirty();
		}
	}

	/// <summary>
	/// Every vertex sits at the texture centre, so lines without AA show no UV gradient.
	/// </summary>
	static readonly Vector3[] flatUVs = new Vector3[] {
		new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f) };

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		base.OnPopulateMesh(vh);
		// Fewer than two points builds no mesh at all.
		if (vh == null || points == null || points.Length < 2)
			return;
		Vector3 dir;
		Camera cam = CCamera.current;
		// The facing direction is turned into this transform's local space. With neither target
		// nor camera, local -Z is used.
		if (lookTargt != null)
			dir = transform.InverseTransformDirection((lookTargt.position - transform.position).normalized);
		else if (cam != null)
			dir = transform.InverseTransformDirection(cam.orthographic ? -cam.transform.forward : (cam.transform.position - transform.position).normalized);
		else
			dir = -Vector3.forward;
		float w = lineWidthForBuildMesh;
		Vector3[] uvs = AA ? QuadUVs : flatUVs;
		if (linesByPair)
		{
			// Points pair up as 0-1, 2-3 and so on, and closed is ignored. An odd last point is
			// dropped: 5 points give 2 segments.
			for (int i = 0; i + 1 < points.Length; i += 2)
				AddQuads(vh, GUtilities.GetQuadsForUILine(new Vector3[] { points[i], points[i + 1] }, w, lineWidth, dir, false, lineType, lineShift), uvs);
		}
		else
			AddQuads(vh, GUtilities.GetQuadsForUILine(points, w, lineWidth, dir, closed, lineType, lineShift), uvs);
	}

	void AddQuads(VertexHelper vh, Vector3[] quads, Vector3[] uvs)
	{
		if (quads == null)
			return;
		// A trailing group of fewer than four vertices is skipped.
		for (int i = 0; i + 3 < quads.Length; i += 4)
			AddQuad(vh, new Vector3[] { quads[i], quads[i + 1], quads[i + 2], quads[i + 3] }, color, uvs);
	}
}
