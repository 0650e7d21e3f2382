/*
 * Mirrors the camera image on the axes set in flipHorizontal and flipVertical, which are read only
 * in Awake. Each frame the projection is reset and multiplied by a -1 scale, so the flip never
 * stacks. Culling is inverted during this camera's render when exactly one axis is flipped.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class InvertCamera : MonoBehaviour
{
	float g = 1f, v = 1f;

	public bool flipHorizontal = false;
	public bool flipVertical = false;

	private Camera thisCamera;

	void Awake()
	{
		if (flipHorizontal) g = -1f;
		if (flipVertical) v = -1f;

		thisCamera = GetComponent<Camera>();
	}

	void OnPreCull()
	{
		if (!thisCamera.enabled)
			return;

		thisCamera.ResetWorldToCameraMatrix();
		thisCamera.ResetProjectionMatrix();
		thisCamera.projectionMatrix = thisCamera.projectionMatrix * Matrix4x4.Scale(new Vector3(g, v, 1));
	}

	void OnPreRender()
	{
		if (!thisCamera.enabled)
			return;

		GL.invertCulling = g * v < 0f;
	}

	void OnPostRender()
	{
		if (!thisCamera.enabled)
			return;

		GL.invertCulling = false;
	}
}
