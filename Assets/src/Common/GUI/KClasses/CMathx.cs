using UnityEngine;

public class CMathx
{

	/// <summary>
	/// Returns a new point which is a it of p2 through p3 lying on an imaginary curve defined by p1 and p4 where t = 0 returns p2 and t = 1 returns p3.
	/// </summary>
	/// <param name='p1'>
	/// The first point.
	/// </param>
	/// <param name='p2'>
	/// The second point.
	/// </param>
	/// <param name='p3'>
	/// The third point.
	/// </param>
	/// <param name='p4'>
	/// The fourth point.
	/// </param>
	/// <param name='t'>
	/// The float value between 0 and 1.
	/// </param>
	public static float CatmullRom(float p1, float p2, float p3, float p4, float t)
	{
		// At t = 0 this reduces to 0.5 * 2 * p2 = p2, and at t = 1 the terms sum to p3, so p1 and
		// p4 only shape the curve's tangents.
		return 0.5f * ((-p1 + 3.0f * p2 - 3.0f * p3 + p4) * t * t * t + (2.0f * p1 - 5.0f * p2 + 4.0f * p3 - p4) * t * t + (-p1 + p3) * t + 2.0f * p2);
	}

	public static Vector3 CatmullRom(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float t)
	{
		return 0.5f * ((-p1 + 3.0f * p2 - 3.0f * p3 + p4) * t * t * t + (2.0f * p1 - 5.0f * p2 + 4.0f * p3 - p4) * t * t + (-p1 + p3) * t + 2.0f * p2);
	}

	/// <summary>
	/// Each component is interpolated independently and the result is built from the raw values
	/// without renormalizing.
	/// </summary>
	public static Quaternion CatmullRom(Quaternion p1, Quaternion p2, Quaternion p3, Quaternion p4, float t)
	{
		float x = CatmullRom(p1.x, p2.x, p3.x, p4.x, t);
		float y = CatmullRom(p1.y, p2.y, p3.y, p4.y, t);
		float z = CatmullRom(p1.z, p2.z, p3.z, p4.z, t);
		float w = CatmullRom(p1.w, p2.w, p3.w, p4.w, t);

		return new Quaternion(x, y, z, w);
	}
}
