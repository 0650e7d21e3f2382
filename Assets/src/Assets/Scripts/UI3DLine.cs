/*
 * Builds the UI mesh for one segment from point1 to point2. The quads face lookTargt when it is
 * set; otherwise they face against the camera's forward for an orthographic camera, or toward the
 * camera's position from the segment's midpoint. GUtilities.GetQuadsForUILine returns vertices in
 * fours, and each group is added as one quad in the line colour.
 */
using UnityEngine;
using UnityEngine.UI;
using URCommon;

public class UI3DLine : UIBase {
	public Vector3 point1;
	public Vector3 point2;
	public Transform lookTargt;

	protected override void OnPopulateMesh( VertexHelper vh ) {
		base.OnPopulateMesh( vh );
		// The base mesh is cleared so only the segment's quads remain.
		vh.Clear();
		Vector3 dir;
		Vector3 v = Vector3.Lerp( point1, point2, 0.5f );
		if( lookTargt != null ) {
			dir = ( lookTargt.position - v ).normalized;
		} else if( CCamera.current.orthographic ) {
			dir = -CCamera.current.transform.forward;
		} else {
			dir = ( CCamera.current.transform.position - v ).normalized;
		}

		Vector3[] verts = GUtilities.GetQuadsForUILine( new Vector3[] {point1, point2}, lineWidthForBuildMesh, lineWidth, dir, false, UILineType.Solid, UILineShift.Middle );
		for( int i = 0; i < verts.Length; i += 4 ) {
			AddQuad( vh, new Vector3[] { verts[ i ], verts[ i + 1 ], verts[ i + 2 ], verts[ i + 3 ] }, color, new Vector3[] { new Vector2( 0.0f, 0.5f ), new Vector2( 0.0f, 0.5f ), new Vector2( 1.0f, 0.5f ), new Vector2( 1.0f, 0.5f ) } );
		}
	}
}
