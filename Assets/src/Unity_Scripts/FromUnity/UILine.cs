using UnityEngine;
using UnityEngine.UI;
using URCommon;

/// <summary>
/// Straight line through the middle of its rect, along its longer side (rulers, guides).
/// </summary>
public class UILine : UIBase
{
	/// <summary>
	/// Screen UI: screenLineWidth is in canvas pixels, kept as on the (possibly overridden) screen height.
	/// </summary>
	public override float lineWidthForBuildMesh
	{
		get { return UpdateWidthByScreen ? screenLineWidth * Screen.height / UIBase.ScreenHeight : lineWidth; }
	}

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		base.OnPopulateMesh(vh);
		if (vh == null)
			return;
		Rect r = rectTransform.rect;
		bool horizontal = r.width >= r.height;
		Vector3 a = horizontal ? new Vector3(r.xMin, r.center.y, 0f) : new Vector3(r.center.x, r.yMin, 0f);
		Vector3 b = horizontal ? new Vector3(r.xMax, r.center.y, 0f) : new Vector3(r.center.x, r.yMax, 0f);
		Vector3[] quads = GUtilities.GetQuadsForUILine(new Vector3[] { a, b }, lineWidthForBuildMesh, lineWidth, -Vector3.forward, false, lineType, UILineShift.Middle);
		if (quads == null)
			return;
		for (int i = 0; i + 3 < quads.Length; i += 4)
			AddQuad(vh, new Vector3[] { quads[i], quads[i + 1], quads[i + 2], quads[i + 3] }, color, QuadUVs);
	}
}
