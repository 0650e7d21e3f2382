/*
 * Builds a four-point rectangular contour in the local XY plane from the attached BoxCollider's
 * size, or a unit square when there is no collider.
 */
using UnityEngine;
using System.Collections.Generic;

public class ContourContainer : MonoBehaviour 
{
	public List<Vector3> points;

	public void ResetToSquare()
	{
		BoxCollider box = this.transform.GetComponent<BoxCollider>();

		points = new List<Vector3>();
		Vector3 s = Vector3.one;

		if (box!=null)
		{
			s = box.size;
		}

		points = new List<Vector3>();
		// The corners are ordered (+,+), (+,−), (−,−), (−,+) at z 0; the box centre and depth are
		// not used.
		points.Add(new Vector3(s.x*0.5f, s.y*0.5f, 0.0f));
		points.Add(new Vector3(s.x*0.5f, -s.y*0.5f, 0.0f));
		points.Add(new Vector3(-s.x*0.5f, -s.y*0.5f, 0.0f));
		points.Add(new Vector3(-s.x*0.5f, s.y*0.5f, 0.0f));
	}
}
