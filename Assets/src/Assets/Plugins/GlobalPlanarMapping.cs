/*
 * Rebuilds this object's UVs from its world transform. While enabled, it checks every 0.1 seconds
 * whether the position differs from where the coroutine started. If it does, it either projects
 * the original UVs through the transform (usePlanar) or flattens each triangle onto a plane facing
 * its averaged normal.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(MeshFilter))]
public class GlobalPlanarMapping : MonoBehaviour {

	public bool usePlanar = false;

	Vector2[] initUVs;
	Mesh ms;

	void Start () 
	{
		// Uses a per-object mesh copy and disables the component when there is no mesh.
		ms = GetComponent<MeshFilter>().sharedMesh != null ? GetComponent<MeshFilter>().mesh : null;
        if (ms == null) {
			enabled = false;
            return;
        }
		initUVs = ms.uv;
		
	}

    void OnEnable() {
        StartCoroutine(SetupMapping());
    }

	IEnumerator SetupMapping() {
        // The reference position is taken once, when the coroutine starts.
        Vector3 savedPos = transform.position; 
		while (enabled) {
			yield return new WaitForSeconds(0.1f);
			if (savedPos != transform.position) {
				if (usePlanar) {
					PlanarMapping();
				}
				else {
					SetupWorldSpaceUVMap();
				}
			}
		}
	}

	void PlanarMapping() {
		var nuvs = new Vector2[ms.vertexCount];

		for (int i = 0; i < ms.vertexCount; i++) {
			// Each original UV is placed as a negated local XZ point, and its world XZ becomes the
			// new UV.
			var worldPoint = transform.TransformPoint(new Vector3(-initUVs[i].x, 0f, -initUVs[i].y));
			nuvs[i] = new Vector2(worldPoint.x, worldPoint.z);
		}

		ms.uv = nuvs;
	}

	void SetupWorldSpaceUVMap() {
		var vert = ms.vertices;
		var normals = ms.normals;
		var uvs = new Vector2[vert.Length];
		var tr = ms.triangles;
		for (int i = 0; i < tr.Length; i+=3) {
			var v1 = transform.TransformPoint(vert[tr[i]]);
			var v2 = transform.TransformPoint(vert[tr[i + 1]]);
			var v3 = transform.TransformPoint(vert[tr[i + 2]]);

			var n1 = normals[tr[i]];
			var n2 = normals[tr[i + 1]];
			var n3 = normals[tr[i + 2]];

			var nAvg = transform.TransformDirection((n1 + n2 + n3) / 3f);

			// Vertices shared by several triangles keep the value from the last one.
			v1 = Quaternion.LookRotation(nAvg) * v1;
			v2 = Quaternion.LookRotation(nAvg) * v2;
			v3 = Quaternion.LookRotation(nAvg) * v3;

			uvs[tr[i]] = new Vector2(v1.x, v1.y);
			uvs[tr[i + 1]] = new Vector2(v2.x, v2.y);
			uvs[tr[i + 2]] = new Vector2(v3.x, v3.y);
		}

		ms.uv = uvs;
	}
}
