/*
 * Converts a field of view between its vertical and horizontal angles for a given aspect ratio,
 * defaulting to the current screen's.
 */
using UnityEngine;

public static class FOV
{
	public static float UnityToLuxFov(float fov, float widthByHeight) {		
		// For a portrait aspect below 1, or a NaN aspect, the fov is returned unchanged.
		if (!(widthByHeight >= 1)) return fov;
		return Vert2Hor(fov, widthByHeight);
	}

	public static float Vert2Hor(float vFov) {
		return Vert2Hor(vFov, (float)Screen.width/Screen.height);
	}

	public static float Vert2Hor(float vFov, float widthByHeight) {
		// Example: vFov 90 with aspect 2 gives tan 45° = 1, then atan(2) ≈ 63.43°, so about
		// 126.87°.
		return 2 * Mathf.Atan(Mathf.Tan(Mathf.Deg2Rad * vFov / 2) * widthByHeight) * Mathf.Rad2Deg;
	}

	public static float Hor2Vert(float hFov) {		
		return Hor2Vert (hFov, (float)Screen.height/Screen.width);
	}

	public static float Hor2Vert(float hFov, float heightByWidth) {		
		return 2 * Mathf.Atan(Mathf.Tan(Mathf.Deg2Rad * hFov / 2) * heightByWidth) * Mathf.Rad2Deg;
	}
}
