/*
 * Copies a mesh's triangles, vertices, normals, both UV sets, colours and name into a plain struct
 * so the data can be held apart from a live Mesh. ToMesh writes the arrays back into a given mesh,
 * and ExportToMesh does the same into a fresh, renamed one.
 */
using UnityEngine;

public struct MeshContainer
{
    public int[]     triangles;
    public Vector3[] vertices;
    public Vector3[] normals;
    public Vector2[] uv;
    public Vector2[] uv2;
    public Color[]   colors;
    public string    name;

    public MeshContainer(Mesh mesh)
    {
        triangles = mesh.triangles;
        vertices  = mesh.vertices;
        normals   = mesh.normals;
        uv        = mesh.uv;
        uv2       = mesh.uv2;
        colors    = mesh.colors;
        name      = mesh.name;
    }

    public bool IsEmprty
    {
        get
        {
            return vertices == null || vertices.Length == 0;
        }
    }

    public Mesh ExportToMesh(string _name = "Mesh")
    {
        Mesh mesh = new Mesh();
        ToMesh(mesh, true);
        mesh.name = _name;
        return mesh;
    }

    public void ToMesh(Mesh mesh, bool recalculate)
    {
        // Clearing first and then setting vertices before triangles keeps every triangle index
        // within the vertex count when the new data is smaller than the old.
        mesh.Clear();
        mesh.vertices  = vertices;
        mesh.triangles = triangles;
        mesh.normals   = normals;
        mesh.uv   = uv;
        mesh.uv2  = uv2;
        mesh.colors = colors;
        mesh.name = name;
        if (recalculate)
        {
            mesh.RecalculateBounds();
            mesh.RecalculateTangents();
        }
    }
}
