using System.Collections.Generic;
using UnityEngine;

public static class CSG2DUtils
{
	/// <summary>
	/// Convert vector3 points to vector2. Take only x and z values.
	/// </summary>
	/// <param name="pts">3d points</param>
	public static List<Vector2> ListV3ToV2ByY(List<Vector3> pts)
	{
		List<Vector2> res = new List<Vector2>();

		foreach (var p in pts)
		{
			res.Add(new Vector2(p.x, p.z));
		}

		return res;
	}

	/// <summary>
	/// Convert vectors form 2d to 3d by y coordinate (y = height)
	/// </summary>
	/// <param name="pts">2d Pooitns</param>
	/// <param name="y">Height</param>
	public static List<Vector3> ListV2ToV3ByY(List<Vector2> pts, float y = 0f)
	{
		List<Vector3> res = new List<Vector3>();

		foreach (var p in pts)
		{
			res.Add(new Vector3(p.x, y, p.y));
		}

		return res;
	}
}
