/*
 * Draws every triangle of the object's shared mesh as yellow gizmo lines while it is selected.
 * Each triangle is lifted along world up so that stacked faces separate.
 */
using UnityEngine;

public class DI_DrawTriangles : MonoBehaviour
{
    public float step = 0.1f;

    MeshContainer mc;

    void OnEnable()
    {
        mc = new MeshContainer(gameObject.GetComponent<MeshFilter>().sharedMesh);
    }

    void OnDrawGizmosSelected()
    {
        if (mc.vertices == null) return;
        Gizmos.color = Color.yellow;
        for (int i = 0; i < mc.triangles.Length; i += 3)
        {
            // Triangle n (i = 3n) is raised by step * n. With step 0.1, the triangle at i = 9 sits
            // 0.3 units higher.
            var sv = step * i / 3f * Vector3.up;
            Gizmos.DrawLine(transform.TransformPoint(mc.vertices[mc.triangles[i]]) + sv, transform.TransformPoint(mc.vertices[mc.triangles[i + 1]]) + sv);
            Gizmos.DrawLine(transform.TransformPoint(mc.vertices[mc.triangles[i + 1]]) + sv, transform.TransformPoint(mc.vertices[mc.triangles[i + 2]]) + sv);
            Gizmos.DrawLine(transform.TransformPoint(mc.vertices[mc.triangles[i + 2]]) + sv, transform.TransformPoint(mc.vertices[mc.triangles[i]]) + sv);
        }
    }
}
