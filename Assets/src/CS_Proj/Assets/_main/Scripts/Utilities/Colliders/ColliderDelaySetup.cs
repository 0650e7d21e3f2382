/*
 * Waits one frame; then, for the Mesh type, adds a MeshCollider with the chosen convex setting. It
 * then waits one more frame and removes this component.
 */
using System.Collections;
using UnityEngine;

public class ColliderDelaySetup : MonoBehaviour
{
	public enum TypeOfCollider
	{
		Box = 1,
		Mesh
	}

	public TypeOfCollider typeOfCollider = TypeOfCollider.Box;
	public Vector3 center = Vector3.zero;
	public Vector3 size = Vector3.one;
	public bool convex;

	IEnumerator Start()
	{
		yield return null;

		if (typeOfCollider == TypeOfCollider.Mesh)
		{
			var col = this.gameObject.AddComponent<MeshCollider>();
			col.convex = convex;
		}
		yield return null;
		Destroy(this);
	}
}
