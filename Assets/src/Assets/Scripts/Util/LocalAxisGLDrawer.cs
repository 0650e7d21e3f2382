/*
 * Each frame, registers a callback that draws this object's local axes as 50-unit world-space
 * lines.
 */
using UnityEngine;

public class LocalAxisGLDrawer : MonoBehaviour
{
	private void Update() {
		GLDrawer.AddDrawer(DrawLocalAxis);
	}

	private void DrawLocalAxis() {
		// Unity's overloaded == reports destroyed objects as null, so a stale callback returns
		// here.
		if (this == null || gameObject == null || transform == null) return;
		DrawLocalAxis(transform.position, transform.up, transform.right, transform.forward);
    }

    private void DrawLocalAxis(Vector3 pos, Vector3 up, Vector3 right, Vector3 forward) {
        // GL.LINES joins vertices in pairs, so each axis is a start and end vertex.
        GL.Begin(GL.LINES);
        GL.Color(Color.green);
        GL.Vertex(pos);
		GL.Vertex(pos + up * 50);
        GL.Color(Color.red);
		GL.Vertex(pos);
		GL.Vertex(pos + right * 50);
        GL.Color(Color.blue);
		GL.Vertex(pos);
		GL.Vertex(pos + forward * 50);
        GL.End();
    }
}
