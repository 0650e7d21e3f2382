using UnityEngine;

// Draws the oriented box of a furniture that is still loading (the dummy placed instead of it).
// The box has the object's scale; dirKof = 1 puts it above the pivot, -1 below (DummyShiftToDown).
public class OBBDrawer : MonoBehaviour
{
	public float dirKof = 1f;
	public Color color = Color.gray;

	void Update()
	{
		Vector3 half = transform.lossyScale * 0.5f;
		Vector3 center = transform.position + transform.up * half.y * dirKof;
		Vector3 r = transform.right * half.x, u = transform.up * half.y, f = transform.forward * half.z;
		Vector3[] c = new Vector3[8];
		for (int i = 0; i < 8; i++)
		{
			// Bit 0 of i picks the right side, bit 1 up and bit 2 forward. So 5 is +r, -u, +f.
			c[i] = center + ((i & 1) == 0 ? -r : r) + ((i & 2) == 0 ? -u : u) + ((i & 4) == 0 ? -f : f);
		}
		// Copied so the drawer uses this frame's colour.
		Color col = color;
		GLDrawer.AddWorldDrawer(() =>
		{
			GL.Begin(GL.LINES);
			GL.Color(col);
			// Twelve edges, each joining two corners that differ in one bit.
			int[] edges = { 0, 1, 2, 3, 4, 5, 6, 7, 0, 2, 1, 3, 4, 6, 5, 7, 0, 4, 1, 5, 2, 6, 3, 7 };
			for (int i = 0; i < edges.Length; i++)
			{
				GL.Vertex(c[edges[i]]);
			}
			GL.End();
		});
	}
}
