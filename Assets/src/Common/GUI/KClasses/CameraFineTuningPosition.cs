/*
 * Draws a column of IMGUI buttons at the right edge that nudge the camera. They pitch it 1 degree
 * around rotatePoint about its own right axis, move it 0.1 along its local forward, or shift
 * rotatePoint 0.05 up or down and re-aim at it.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraFineTuningPosition : MonoBehaviour
{
	public Vector3 rotatePoint = Vector3.zero;

	void OnGUI()
	{
		GUILayout.BeginArea(new Rect(Screen.width - 100, Screen.height * 0.5f, 100, 160));
		if (GUILayout.Button("up"))
		{
			RotateVertical(1);
		}

		if (GUILayout.Button("down"))
		{
			RotateVertical(-1);
		}

		if (GUILayout.Button("zoom+"))
		{
			Zoom(0.1f);
		}

		if (GUILayout.Button("zoom-"))
		{
			Zoom(-0.1f);
		}

		if (GUILayout.Button("target up"))
		{
			TargetMove(0.05f);
		}

		if (GUILayout.Button("target down"))
		{
			TargetMove(-0.05f);
		}

		GUILayout.EndArea();
	}

	void RotateVertical(float an)
	{
		transform.RotateAround(rotatePoint, transform.right, an);
	}

	void Zoom(float val)
	{
		transform.Translate(Vector3.forward * val, Space.Self);
	}

	void TargetMove(float val)
	{
		rotatePoint = rotatePoint + Vector3.up * val;
		transform.LookAt(rotatePoint);
	}
}
