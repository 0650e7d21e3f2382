/*
 * Lazily creates two child transforms, one for 2D roots and one for 3D roots, under this component
 * at local origin with no rotation.
 */
using UnityEngine;

public class ProjectBuilder : MonoBehaviour
{
	public UProject projectData;
	private Flat flat;

	private Transform root2DTransform;
	private Transform root3DTransform;

	public Transform Root2D {
		get {
			if(root2DTransform == null) {
				root2DTransform = CreateDummy("Root 2D Object");
			}
			return root2DTransform;
		}
	}

	public Transform Root3D {
		get {
			if(root3DTransform == null) {
				root3DTransform = CreateDummy("Root 3D Object");
			}
			return root3DTransform;
		}
	}

	/// <summary>
	/// Parents to this component unless a parent is given; SetParent with false keeps local values,
	/// which are then zeroed.
	/// </summary>
	private Transform CreateDummy(string _name, Transform _parent = null) {
		Transform newTransform = new GameObject(_name).transform;
		newTransform.SetParent(_parent ?? transform, false);
		newTransform.localPosition = Vector3.zero;
		newTransform.localRotation = Quaternion.identity;
		return newTransform;
	}
}
