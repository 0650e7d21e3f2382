/*
 * Converts a mesh and its renderer's materials to list-based data and back. The constructor reads
 * a MeshFilter's shared mesh arrays, its per-submesh triangles and one KSMaterial per renderer
 * material slot. CreateMesh adds a MeshFilter and MeshRenderer to a GameObject and rebuilds the
 * mesh from the stored lists. It adds a disabled MirrorReflection when any rebuilt material has
 * "_ReflectionTex".
 */
using UnityEngine;
using System.Collections.Generic;

public class KSMesh
{
    public string name = "";
    public List<Vector3> vertex = new List<Vector3>();
    public List<Vector3> normals = new List<Vector3>();
    public List<Vector2> uv = new List<Vector2>();
    public List<Vector2> uv1 = new List<Vector2>();
    public List<Vector2> uv2 = new List<Vector2>();
    public List<int> triangles = new List<int>();
    public int subsCount;
    public List<List<int>> submTriangles = new List<List<int>>();
    public List<KSMaterial> materials = new List<KSMaterial>();

    public KSMesh() { }

    /// <summary>
    /// A null filter or a filter without a shared mesh leaves every list empty and subsCount zero.
    /// </summary>
    public KSMesh(MeshFilter _mf)
    {
        if (_mf == null) return;
        Mesh mesh = _mf.sharedMesh;
        if (mesh == null) return;
        name = mesh.name;
        subsCount = mesh.subMeshCount;
        vertex = new List<Vector3>();
        vertex.AddRange(mesh.vertices);
        normals = new List<Vector3>();
        normals.AddRange(mesh.normals);
        uv = new List<Vector2>();
        uv.AddRange(mesh.uv);
        uv1 = new List<Vector2>();
        uv1.AddRange(mesh.uv2);
        uv2 = new List<Vector2>();
        uv2.AddRange(mesh.uv2);
        triangles = new List<int>();
        triangles.AddRange(mesh.triangles);
        // submTriangles[i] holds submesh i's indices, so list position encodes the submesh index.
        for (int i = 0; i < subsCount; i++)
        {
            List<int> tris = new List<int>();
            tris.AddRange(mesh.GetTriangles(i));
            submTriangles.Add(tris);
        }
        // Materials are created with an empty folder, and their order matches the renderer's
        // slots, which line up with the submeshes.
        for (int i = 0; i < _mf.gameObject.GetComponent<Renderer>().sharedMaterials.Length; i++)
        {
            materials.Add(new KSMaterial(_mf.gameObject.GetComponent<Renderer>().sharedMaterials[i], string.Empty));
        }
    }

    public void CreateMesh(GameObject _go)
    {
        if (_go == null) return;
        MeshFilter mf = _go.AddComponent<MeshFilter>();
        MeshRenderer mr = _go.AddComponent<MeshRenderer>();
        Mesh mesh = new Mesh();
        mesh.name = name;
        // Vertices are set before triangles because Unity checks triangle indices against the
        // current vertex count.
        mesh.vertices = vertex.ToArray();
        mesh.normals = normals.ToArray();
        mesh.uv = uv.ToArray();
        mesh.uv2 = uv1.ToArray();
        mesh.uv2 = uv2.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateNormals();
        // The submesh count is set after the flat triangle list, and each submesh's own indices
        // are then applied by index.
        mesh.subMeshCount = subsCount;
        for (int i = 0; i < submTriangles.Count; i++)
        {
            mesh.SetTriangles(submTriangles[i].ToArray(), i);
        }
        Material[] mats = new Material[materials.Count];
        bool addrefl = false;
        for (int i = 0; i < materials.Count; i++)
        {
            mats[i] = materials[i].CreateMat();
            // addrefl turns true once any material has the property and then stays true.
            addrefl |= mats[i].HasProperty("_ReflectionTex");
        }
        mr.sharedMaterials = mats;
        mf.sharedMesh = mesh;
        if (addrefl)
        {
            _go.AddComponent<MirrorReflection>().enabled = false;
        }
    }
}
