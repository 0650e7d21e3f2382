/*
 * Holds a static list of points shared by every instance, which sits on a camera. AddPointToDraw
 * ignores a point already listed, and RemovePointToDraw drops only the first match.
 */
using System.Collections.Generic;
using UnityEngine;
 
[RequireComponent(typeof(Camera))]

public class UFDrawLine : MonoBehaviour
{
	public Material lineMaterial;
	public bool drag;
	public static List<SimplePoint> pointsToDraw = new List<SimplePoint>();

    void OnPostRender()
	{
	} 

	public static void AddPointToDraw(SimplePoint _point)
	{
		if (!pointsToDraw.Contains(_point))
			pointsToDraw.Add(_point);
	}

	public static void RemovePointToDraw(SimplePoint _point)
	{
		for (int i = pointsToDraw.Count, j = 0; j < i; j++)
		{
			if (pointsToDraw[j] == _point)
			{
				pointsToDraw.RemoveAt(j);
				return;
			}
		}
	}

}
