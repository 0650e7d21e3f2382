/*
 * Builds a prism-like mesh from the inherited points outline by raising a copy of it by
 * extrudeValue along the up axis. Build creates a MeshCreator and fills it through BuildTo with a
 * top cap and one side quad per edge. It then adds a MeshRenderer if none is found and swaps the
 * MeshFilter mesh. IsUnderSurface casts rays down from each point to check that they rest on
 * mySurface, and OnDrawGizmos draws the outline.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Extruder : SurfaceHole {
    public float extrudeValue = 0.1f;


    /// <summary>
    /// Exturde direction is always to upper
    /// </summary>
    public Vector3 ExturdeDirection {
        // A negative extrudeValue points the offset downward; 0.1 gives (0, 0.1, 0).
        get {
            return Vector3.up * extrudeValue;
        }
    }

    private void Start1()
    {
        Build();
    }

    public void Build () {
        MeshCreator meshCreator = new MeshCreator();
        meshCreator.StartNew();

        
        BuildTo(meshCreator);

        if (GetComponent<Renderer>() as MeshRenderer == null) {
            gameObject.AddComponent<MeshRenderer>().sharedMaterial = MaterialsManager.GenerateMaterialFromProps();
        }

        
        //build mesh
        MeshFilter mf = gameObject.GetComponent<MeshFilter>();
        if (mf == null) {
            mf = gameObject.AddComponent<MeshFilter>();
            mf.sharedMesh = meshCreator.Export(false, null);
        } else {
            // The previous mesh is destroyed so repeated builds do not leave old meshes behind.
            Destroy(mf.sharedMesh);
            mf.sharedMesh = meshCreator.Export(false, null);
        }
    }

    public void BuildTo (MeshCreator mc) {
        List<Vector3> upPoints = new List<Vector3>();
        for (int i = 0; i < points.Count; i++) {
            upPoints.Add(points[i] + ExturdeDirection );
        }


        // Only the raised outline gets a cap; no face is added at the original height.
        mc.AddPolyD(upPoints, transform.up, transform.right, null);

        for (int i = 0; i < points.Count; i++) {
            int nextIndex = TriangulatorD.GetCircleIndex(i + 1, points.Count);

            Vector3 p0 = points[i];
            Vector3 p1 = points[i] + ExturdeDirection;
            Vector3 p2 = points[nextIndex] + ExturdeDirection;
            Vector3 p3 = points[nextIndex];

            // Vertices run top-current, bottom-current, bottom-next, top-next, forming the wall
            // between point i and the next index.
            mc.AddSquare(p1, p0, p3, p2, Vector3.Cross(p0, p1));

        }
    }

    /// <summary>
    /// Проверяем точки, что мы лежим на полу
    /// </summary>
    public bool IsUnderSurface () {

        RaycastHit hit;

        // Only colliders on the surface's own layer are considered.
        int layerMask = 1 << mySurface.gameObject.layer;

        for (int i = 0; i < points.Count; i++) {
            // Each point is moved into world space and cast down along -transform.up for up to
            // 1000 units. A miss, or a hit on an object without that exact surface instance, fails
            // the check.
            if (Physics.Raycast(new Ray(transform.TransformPoint(points[i]), -transform.up), out hit, 1000f, layerMask)) {
                if (hit.collider.gameObject.GetComponent(mySurface.GetType()) != mySurface) {
                    return false;
                }
            } else {
                return false;
            }
        }


        return true;
    }

    private void OnDrawGizmos()
    {
        if (points == null) {
            return;
        }

        // extrudeValue is clamped to [-1, 1] and mapped to [0, 1]: -1 draws red, 0 a mid
        // red-green, 1 green.
        Gizmos.color = Color.Lerp(Color.red, Color.green, (Mathf.Clamp(extrudeValue, -1,1) + 1) * 0.5f);

        for (int i = 0; i < points.Count; i++) {
            int nextIndex = TriangulatorD.GetCircleIndex(i + 1, points.Count);

            Gizmos.DrawLine(transform.TransformPoint(points[i] + ExturdeDirection), transform.TransformPoint(points[i]));
            Gizmos.DrawLine(transform.TransformPoint(points[nextIndex] + ExturdeDirection), transform.TransformPoint(points[i] + ExturdeDirection));
        }
    }
}
